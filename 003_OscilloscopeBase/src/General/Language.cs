/*
 * Looks up localized strings from a named resource set through a ResourceManager, with one
 * language choice shared by every instance. Each constructed instance adds itself to a static
 * registry. The static SetFormat stores the shared format, rebuilds the shared CultureInfo and
 * then raises CultureChanged on each registered instance so subscribers can re-read their strings.
 * GetString(key) reads with the shared culture, while GetString(key, format) uses a culture cached
 * per instance and leaves the shared one untouched. A lookup that throws returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Threading;
using System.Reflection;
using System.Globalization;

namespace OscilloscopeBase.General
{
    public class Language
    {
        #region Locale

        // Locale Format Format
        public enum LanguageType
        {
            /// <summary>
            /// None means follow the current thread's culture. Every other member carries its
            /// culture name in a Description attribute, which is read through GetDescription.
            /// </summary>
            None,
            [System.ComponentModel.Description("en-us")]
            en_us,
            [System.ComponentModel.Description("en-es")]
            en_es,
            [System.ComponentModel.Description("zh-cn")]
            zh_cn,
            [System.ComponentModel.Description("zh-tw")]
            zh_tw,
            [System.ComponentModel.Description("ja-jp")]
            ja_jp,
            [System.ComponentModel.Description("ko-kr")]
            ko_kr,
            [System.ComponentModel.Description("de-de")]
            de_de
        }

        /// <summary>
        /// Although this is an instance property, it reads and writes the static format. Setting it
        /// on one instance switches every instance and raises all their CultureChanged events.
        /// </summary>
        public LanguageType Format
        {
            get
            {
                return format;
            }

            set
            {
                SetFormat(value);
            }
        }

        private string resourcesName;
        private ResourceManager resourceManager;
        /// <summary>
        /// Per-instance cache for GetString(key, format). It starts as None, paired with the thread
        /// culture captured when the instance is created.
        /// </summary>
        private LanguageType localFormat = Language.LanguageType.None;
        private CultureInfo localCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        private static LanguageType format = LanguageType.None;
        /// <summary>
        /// Shared culture. It stays null until SetFormat runs or the first GetString(key) fills it
        /// in lazily.
        /// </summary>
        private static CultureInfo cultureInfo;

        // Globalize with culture info (Default is system setting)
        public static void SetFormat(LanguageType format)
        {
            Language.format = format;
            if (format == LanguageType.None)
            {
                cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            }
            else
            {
                // GetDescription yields the attribute text, so zh_cn gives "zh-cn", and culture
                // names are matched case-insensitively.
                cultureInfo = new CultureInfo(format.GetDescription());
            }
            // Raised only after cultureInfo is replaced, so handlers that call GetString already
            // see the new culture.
            OnTotalCultureChanged();
        }

        #endregion

        #region Class

        /// <summary>
        /// Registry of live instances: the constructor adds to it and the finalizer removes from
        /// it.
        /// </summary>
        private static List<Language> totalLanguage = new List<Language>();

        #endregion

        #region Construct

        // Construct
        public Language(string resourcesName, Assembly assembly)
        {
            if (resourcesName.Length > 0)
                this.resourcesName = resourcesName;
            // The resource set is found by this base name in the given assembly. The
            // single-argument constructor passes the assembly that contains this class.
            resourceManager = new ResourceManager(this.resourcesName, assembly);
            // 維持全域性靜態欄位和函式之相依性及正確性
            if (totalLanguage == null)
                totalLanguage = new List<Language>();
            totalLanguage.Add(this);
        }

        // Construct
        public Language(string resourcesName)
            : this(resourcesName, System.Reflection.Assembly.GetExecutingAssembly())
        {
            
        }

        // Destruct
        ~Language()
        {
            // Finalizers run on the finalizer thread, and any exception from the removal is
            // discarded so it cannot escape.
            try
            {
                totalLanguage.Remove(this);
            }
            catch (Exception)
            {
                
            }
        }

        #endregion

        #region Change Culture

        public event EventHandler CultureChanged;

        public string GetString(string key)
        {
            if (cultureInfo == null)
            {
                // Format reads the static field, so the lazily built culture matches what
                // SetFormat would have built.
                if (Format == LanguageType.None)
                    cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                else
                    cultureInfo = new CultureInfo(Format.GetDescription());
            }
            string temp;
            try
            {
                // ResourceManager.GetString returns null for a key that isn't present. A missing
                // key therefore gives null, while a failed lookup gives an empty string.
                temp = resourceManager.GetString(key, cultureInfo);
            }
            catch (Exception)
            {
                temp = string.Empty;
            }
            return temp;
        }

        public string GetString(string key, LanguageType format)
        {   
            // A new CultureInfo is built only when the requested format differs from the last one.
            // For example, two calls with ja_jp build it once, and a later call with None switches
            // to the thread's culture at that moment.
            if (format != localFormat)
            {
                if (format == LanguageType.None)
                    localCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                else
                    localCultureInfo = new CultureInfo(format.GetDescription());
                localFormat = format;
            }
            string temp;
            try
            {
                temp = resourceManager.GetString(key, localCultureInfo);
            }
            catch (Exception)
            {
                temp = string.Empty;
            }
            return temp;
        }

        /// <summary>
        /// Raises only this instance's event, with null EventArgs, and swallows exceptions thrown
        /// by handlers.
        /// </summary>
        public void OnCultureChanged()
        {
            try
            {
                if (CultureChanged != null)
                    CultureChanged(this, null);
            }
            catch (Exception)
            {

            }
        }

        public static void OnTotalCultureChanged()
        {
            // Raises each registered instance's CultureChanged with that instance as sender.
            // Unlike OnCultureChanged, this method does not catch handler exceptions.
            foreach (Language language in totalLanguage)
            {
                if (language == null)
                {
                    totalLanguage.Remove(language);
                }
                else if (language.CultureChanged != null)
                    language.CultureChanged(language, null);
            }
        }

        #endregion
    }
}
