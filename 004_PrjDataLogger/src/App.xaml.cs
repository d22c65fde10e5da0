using OscilloscopeBase.Helper;
using System;
using System.Windows;
using System.Windows.Data;

namespace Prj_DataLogger
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /////************ Private Varibales ***********/////
        static CulturesHelper culturesHelper = null;

        /////************ Public Varibales ***********/////
        /// <summary>
        /// Null until Application_Startup has created the LanguageProvider's CulturesHelper; DataLogger
        /// reads its message texts through it.
        /// </summary>
        public static CulturesHelper CulturesHelper
        {
            get
            {
                return culturesHelper;
            }
            private set
            {
                culturesHelper = value;
            }
        }

        /////************ Private Functions ***********/////
        /// <summary>
        /// Application Start: runs before the StartupUri window is created, so the window's label
        /// bindings find the provider's data in place.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ObjectDataProvider provider = Current.Resources["LanguageProvider"] as ObjectDataProvider;

            // CulturesHelper has no parameterless constructor, so the provider gets its constructor
            // parameters here and creates it once, when the deferral ends.
            using (provider.DeferRefresh())
            {
                provider.ConstructorParameters.Add(this);
                provider.ConstructorParameters.Add(new Prj_DataLogger.Properties.Language());
                provider.ConstructorParameters.Add("LanguageProvider");
            }
            CulturesHelper = provider.ObjectInstance as CulturesHelper;

            // A failure to read the culture setting is swallowed, so the application still opens
            // with the neutral (English) texts.
            try
            {
                // set default culture for UI mode; a culture without satellite resources is
                // ignored by CulturesHelper.
                CulturesHelper.CurrentCulture = Prj_DataLogger.Properties.Settings.Default.DefaultCulture;
            }
            catch (Exception)
            {

            }
        }
    }
}
