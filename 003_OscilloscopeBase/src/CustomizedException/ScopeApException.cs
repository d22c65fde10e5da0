using System;
using System.Reflection;
using System.Resources;

using OscilloscopeBase.Helper;

namespace OscilloscopeBase.CustomizedException
{
    /// <summary>
    /// Error shown to the user. It carries either plain text or a message key; a key's text is
    /// read from the Language resources of the program that owns the key (Prj_DataTracer or
    /// Prj_DataLogger), in the culture CulturesHelper has set for the UI.
    /// </summary>
    public class ScopeApException : Exception
    {
        /////****** Private Varibales ******/////
        private const string DataTracerAssemblyName = "Prj_DataTracer";
        private const string DataLoggerAssemblyName = "Prj_DataLogger";
        private const string LanguageResourcesName = ".Properties.Language";

        private static ResourceManager dataTracerResources = null;
        private static ResourceManager dataLoggerResources = null;

        private readonly ScopeExceptionType exceptionType;
        private readonly int langMsgKey = -1;
        private readonly string[] args = null;
        private readonly string plainText = null;

        /// <summary>
        /// Plain text, shown as given.
        /// </summary>
        public ScopeApException(string message)
        {
            exceptionType = ScopeExceptionType.PlainText;
            plainText = message;
        }

        /// <summary>
        /// Plain text made by string.Format(format, args).
        /// </summary>
        public ScopeApException(string format, params string[] args)
            : this(string.Format(format, args))
        {
        }

        public ScopeApException(ScopeDTracerLangMsgKey key)
            : this(key, null)
        {
        }

        /// <summary>
        /// args fill the {n} places of the key's text.
        /// </summary>
        public ScopeApException(ScopeDTracerLangMsgKey key, string[] args)
        {
            exceptionType = ScopeExceptionType.Scope_DataTracer;
            langMsgKey = (int)key;
            this.args = args;
        }

        public ScopeApException(ScopeDLoggerLangMsgKey key)
        {
            exceptionType = ScopeExceptionType.Scope_DataLogger;
            langMsgKey = (int)key;
        }

        /// <summary>
        /// The key as a number, to be cast back to the enum of the program that threw it; -1 for
        /// plain text, which matches no key.
        /// </summary>
        public int LangMsgKey
        {
            get { return langMsgKey; }
        }

        /// <summary>
        /// The text for the user. A key with no text in the resources gives the key's name.
        /// </summary>
        public string MsgInCurrentLanguage
        {
            get
            {
                switch (exceptionType)
                {
                    case ScopeExceptionType.Scope_DataTracer:
                        if (dataTracerResources == null)
                            dataTracerResources = GetLanguageResources(DataTracerAssemblyName);
                        return GetText(dataTracerResources, ((ScopeDTracerLangMsgKey)langMsgKey).ToString());
                    case ScopeExceptionType.Scope_DataLogger:
                        if (dataLoggerResources == null)
                            dataLoggerResources = GetLanguageResources(DataLoggerAssemblyName);
                        return GetText(dataLoggerResources, ((ScopeDLoggerLangMsgKey)langMsgKey).ToString());
                    default:
                        return plainText;
                }
            }
        }

        public override string Message
        {
            get { return MsgInCurrentLanguage; }
        }

        /// <summary>
        /// 003 cannot reference the programs, so their assembly is loaded by name; in the running
        /// program it is the one already loaded.
        /// </summary>
        private static ResourceManager GetLanguageResources(string assemblyName)
        {
            return new ResourceManager(assemblyName + LanguageResourcesName, Assembly.Load(assemblyName));
        }

        private string GetText(ResourceManager resources, string keyName)
        {
            // A null CurrentCulture (never set) makes ResourceManager use the thread's UI culture,
            // as the resx classes do.
            string text = resources.GetString(keyName, CulturesHelper.CurrentCulture) ?? keyName;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
