/*
 * Picks the interface language at startup: the first command-line argument if there is one,
 * otherwise the current culture name such as "de-DE". It then loads the matching Culture resource
 * dictionary and opens the splash window. LoadLanguage swaps out any merged dictionaries, so only
 * one language set is active at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace FENLATOR
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // First try load setting from command line argument, then using System configured language...
            if (e.Args.Length >= 1)
            {
                LoadLanguage(e.Args[0]);
            }
            else
            {
                LoadLanguage(CultureInfo.CurrentCulture.Name);
            }

            // Setting StartupUri inside the Startup handler still works: after this handler
            // returns, the application creates InitialWindow as its first window.
            this.StartupUri = new System.Uri("InitialWindow.xaml", System.UriKind.Relative);

            // The application follows whichever window is App.MainWindow.
            // InitialWindow.EndInitialRoutine reassigns it to the main window before closing the
            // splash, so closing the splash does not end the program.
            this.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
        }


        public void LoadLanguage(string selectedLang)
        {
            ResourceDictionary dict = null;

            try
            {
                dict = Application.LoadComponent(new Uri(@"Culture\" + selectedLang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
                // For example, an argument "xx-YY" with no Culture\xx-YY.xaml falls back to
                // Culture\en-US.xaml; if that also fails, the exception is not caught.
                dict = Application.LoadComponent(new Uri(@"Culture\" + "en-US" + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }

            if (dict != null)
            {
                if (Application.Current.Resources.MergedDictionaries.Count > 0)
                {
                    // Clearing first stops the old language's keys from staying in the merged set
                    // alongside the new ones.
                    Application.Current.Resources.MergedDictionaries.Clear();
                }

                Application.Current.Resources.MergedDictionaries.Add(dict);
            }
        }
    }
}
