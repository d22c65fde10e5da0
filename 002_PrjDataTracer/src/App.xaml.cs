using OscilloscopeBase.Helper;
using System;
using System.Linq;
using System.Windows;

namespace Prj_DataTracer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /////************ Private Varibales ***********/////
        static CulturesHelper culturesHelper = null;

        /////************ Public Varibales ***********/////
        public static CulturesHelper CulturesHelper
        {
            get
            {
                // Returns null until Application_Startup has read the LanguageProvider resource,
                // so readers must not run before startup.
                return culturesHelper;
            }
            private set
            {
                culturesHelper = value;
            }
        }

        /////************ Private Functions ***********/////
        /// <summary>
        /// Application Start 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Any failure here, such as a missing resource or culture setting, is swallowed, so
            // the application still opens with the default UI culture.
            try
            {
                // get resource object from App.xaml as exact type, to get ObjectInstance
                System.Windows.Data.ObjectDataProvider provider = Current.Resources["LanguageProvider"] as System.Windows.Data.ObjectDataProvider;

                // CulturesHelper has no parameterless constructor, and Language's constructor is
                // internal, so the provider gets its constructor parameters here and creates it once.
                using (provider.DeferRefresh())
                {
                    provider.ConstructorParameters.Add(this);
                    provider.ConstructorParameters.Add(new Prj_DataTracer.Properties.Language());
                    provider.ConstructorParameters.Add("LanguageProvider");
                }
                CulturesHelper = provider.ObjectInstance as CulturesHelper;



                // set default culture for UI mode
                CulturesHelper.CurrentCulture = Prj_DataTracer.Properties.Settings.Default.DefaultCulture;
            }
            catch (Exception)
            {

            }
        }
    }
}
