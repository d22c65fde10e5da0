using System.Windows;
using System.Windows.Input;

namespace FENLATOR
{
    /// <summary>
    /// PermissionErrorWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PermissionErrorWindow : Window
    {
        /// <summary>
        /// Tells the user the import failed because the library path is missing or not writable;
        /// the text is PermissionErrorMessage from the active culture dictionary.
        /// </summary>
        public PermissionErrorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes on OK or on Escape, as SuccessfulImportWindow does.
        /// </summary>
        private void my_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
