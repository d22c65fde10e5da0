using System.Windows;

namespace Prj_DataLogger
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /////************ Private Varibales ***********/////

        MainWindowViewModel mainWndViewModel = null;

        /////************ Public Functions ***********/////
        public MainWindow()
        {
            InitializeComponent();
            // The view model is created by the Window.DataContext element in XAML, and the named
            // plotter by InitializeComponent, so both exist only from here on.
            mainWndViewModel = this.DataContext as MainWindowViewModel;
            mainWndViewModel.Init(this, plotter);
        }
    }
}
