/*
 * A confirmation dialog for a completed import that closes on its OK button or the Escape key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FENLATOR
{
    /// <summary>
    /// SuccessfulImportWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SuccessfulImportWindow : Window
    {
        public SuccessfulImportWindow()
        {
            InitializeComponent();
        }



        private void my_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown bubbles up to the window, so Escape also closes it from a focused child
            // control, unless that control handles the key first.
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
