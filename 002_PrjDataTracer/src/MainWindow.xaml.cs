/*
 * Loads the window's markup, then passes the window and its plotter control to the
 * MainWindowViewModel found in DataContext so it can initialize.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prj_DataTracer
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
            mainWndViewModel = this.DataContext as MainWindowViewModel;
            // Runs after InitializeComponent so that plotter already exists; a
            // non-MainWindowViewModel DataContext leaves null here and throws.
            mainWndViewModel.Init(this, plotter);

        }
    }
}
