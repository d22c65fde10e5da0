/*
 * Runs the splash screen. It fades in the image and does the start-up work away from the UI
 * thread, posting status text and progress values back to the window. Finally it swaps in the main
 * window. The work stops if another process with the same name is running. It also routes Trace
 * output to an error.log under the user's Documents folder, left open and kept in the application
 * properties.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;

namespace FENLATOR
{
    /// <summary>
    /// InitialWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InitialWindow : Window
    {
        private delegate void UpdateTextBlockDelegate(string textString);

        private delegate void UpdateProgressBarDelegate(double valueDouble);

        private delegate void InitialRoutineDelegate();

        private delegate void EndInitialRoutineDelegate();

        private delegate void EndAppDelegate();

        public InitialWindow()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.InitialWindow_Loaded);
        }

        private void InitialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initial...
            DoubleAnimation theDoubleAnimation = new DoubleAnimation(1, TimeSpan.Parse("0:0:2"));
            theImage.BeginAnimation(OpacityProperty, theDoubleAnimation);



            // Initial...
            InitialRoutineDelegate theInitialRoutineDelegate = new InitialRoutineDelegate(this.InitialRoutine);
            // BeginInvoke runs InitialRoutine on a thread-pool thread, so the splash keeps
            // animating; every UI change inside it must go through the Dispatcher. If it fails
            // (e.g. the error log cannot be opened), the splash shows why and the application
            // ends, as for a second instance.
            theInitialRoutineDelegate.BeginInvoke(delegate (IAsyncResult result)
            {
                try
                {
                    // EndInvoke rethrows any exception raised inside InitialRoutine here on the
                    // callback thread, where the catch below can report it.
                    theInitialRoutineDelegate.EndInvoke(result);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { ex.Message });
                    // This Sleep blocks only the pool thread, so the window stays responsive while
                    // the message is on screen.
                    Thread.Sleep(3000);
                    this.Dispatcher.BeginInvoke(new EndAppDelegate(this.EndAppRoutine));
                }
            }, null);
        }

        private void InitialRoutine()
        {
            // BeginInvoke only queues each update and returns at once. The Dispatcher runs queued
            // items in order, and the Sleep calls keep each stage visible for a moment.
            this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { "Initializing..." });
            this.Dispatcher.BeginInvoke(new UpdateProgressBarDelegate(this.UpdateProgressBar), new object[1] { 10.0 });
            Thread.Sleep(400);

            // Deny second instance
            Process _currentProcess = Process.GetCurrentProcess();
            // The result includes this process, so a count above 1 means another copy with the
            // same executable name is running.
            Process[] _existProcess = Process.GetProcessesByName(_currentProcess.ProcessName);

            if (_existProcess.Count() > 1)
            {
                this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { "Only Single Instance Application. DACP is Closing!" });
                this.Dispatcher.BeginInvoke(new UpdateProgressBarDelegate(this.UpdateProgressBar), new object[1] { 10.0 });
                Thread.Sleep(3000);

                // Kill ends this process at once, without Application.Shutdown, so nothing after
                // this point runs.
                _currentProcess.Kill();
            }



            this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { "Building Error Trace..." });
            this.Dispatcher.BeginInvoke(new UpdateProgressBarDelegate(this.UpdateProgressBar), new object[1] { 40.00 });
            Thread.Sleep(400);

            // Personal is the user's Documents folder. CreateDirectory builds any missing folders
            // along the nested path in one call.
            string _theUserDataDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string _theErrorLocation = _theUserDataDirectoryPath + Path.DirectorySeparatorChar + @"Northwind Controls" + Path.DirectorySeparatorChar + @"LORLERIA Studio-Data Importer";

            if (!Directory.Exists(_theErrorLocation))
                Directory.CreateDirectory(_theErrorLocation);

            _theErrorLocation += Path.DirectorySeparatorChar + @"error.log";

            FileStream _fileStream;

            // An existing log is appended to, otherwise a new one is created. The stream stays
            // open and is shared under the "error" application property.
            if (File.Exists(_theErrorLocation))
                _fileStream = File.Open(_theErrorLocation, FileMode.Append,FileAccess.Write);
            else
                _fileStream = File.Create(_theErrorLocation);

            App.Current.Properties["error"] = _fileStream;

            TextWriterTraceListener _theTextWriterTraceListen = new TextWriterTraceListener(_fileStream);
            // Removing the first listener, normally the default one, leaves the file as the only
            // Trace output.
            Trace.Listeners.RemoveAt(0);
            Trace.Listeners.Add(_theTextWriterTraceListen);
            // AutoFlush writes each line through to the file straight away, so entries survive an
            // abrupt exit.
            Trace.AutoFlush = true;
            Trace.WriteLine(System.DateTime.Now.ToString("s") + "\t" + @"Launch application");



            this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { "Completed..." });
            this.Dispatcher.BeginInvoke(new UpdateProgressBarDelegate(this.UpdateProgressBar), new object[1] { 90.0 });
            Thread.Sleep(400);

            this.Dispatcher.BeginInvoke(new UpdateTextBlockDelegate(this.UpdateTextBlock), new object[1] { "Start..." });
            this.Dispatcher.BeginInvoke(new UpdateProgressBarDelegate(this.UpdateProgressBar), new object[1] { 100.00 });
            Thread.Sleep(500);

            // Queued last, so it runs after the final text and progress updates.
            this.Dispatcher.BeginInvoke(new EndInitialRoutineDelegate(this.EndInitialRoutine));
        }

        private void UpdateTextBlock(string textString)
        {
            theTextBlock.Text = textString;
        }

        private void UpdateProgressBar(double valueDouble)
        {
            theProgressBar.Value = valueDouble;
        }

        private void EndInitialRoutine()
        {
            // MainWindow is reassigned before anything closes, for the OnMainWindowClose shutdown
            // mode set in App.
            App.Current.MainWindow = new MainWindow();
            theInitialWindow.Close();
            App.Current.MainWindow.Show();
        }

        private void EndAppRoutine()
        {
            // Ends the application through the normal shutdown path.
            App.Current.Shutdown();
        }
    }
}
