/*
 * An About dialog that closes on its OK button or the Escape key. Clicking its text block passes a
 * fixed web address to Process.Start, which opens it outside the application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FENLATOR
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void my_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.northwind.example");
        }
    }
}
