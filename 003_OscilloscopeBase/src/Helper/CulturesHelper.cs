/*
 * Switches the UI language of a WPF application whose strings come from resx objects that are read
 * by reflection. Each instance wraps one such object and registers it in a static dictionary
 * shared by all instances, together with the list of bindings made through BindingString. The
 * constructor that takes an Application also records the ObjectDataProvider resource key and fills
 * SupportedCultures by scanning the program folder for culture-named subfolders that hold a
 * satellite assembly. Setting the static CurrentCulture to a supported culture writes it into the
 * Culture property of every registered resx object. It then refreshes the data provider and
 * rewrites every bound property with the newly read string.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Linq.Expressions;
using System.Reflection;

namespace OscilloscopeBase.Helper
{
    public class CulturesHelper
    {
        private const string CULTURE = "Culture";
        /// <summary>
        /// Set only by the constructor that takes an Application; ObjectDataProvider needs it
        /// before it can resolve its resource.
        /// </summary>
        private static Application application = null;

        private object resxInstance = null;
        private Collection<LanguageData> storedLanguageData = new Collection<LanguageData>();  // 每個UI物件用來連接 ObservableDictionary.LanguageData
        private static ObjectDataProvider objectDataProvider = null;
        private static List<CultureInfo> supportedCultures = new List<CultureInfo>();  // 可以使用的語言 
        private static string providerKeyInResources = null;
        /// <summary>
        /// The values are the same collection objects each instance keeps in storedLanguageData, so
        /// bindings added later are seen here.
        /// </summary>
        private static Dictionary<object, Collection<LanguageData>> resources = new Dictionary<object, Collection<LanguageData>>();   // 每個Resource(.resx)都要有自己的LanguageData集合
        private static CultureInfo currentCulture = null;

        /// <summary>
        /// One recorded binding: the target object, an expression whose body names the property to
        /// write, the resx key and the format applied to the string. BindingString always uses the
        /// four-argument constructor, so StringFormat is set.
        /// </summary>
        private class LanguageData
        {
            public Expression<Func<object, string>> PropertyExpression;

            private object obj;
            public object Obj
            {
                get { return obj; }
                set { obj = value; }
            }

            private string key;
            public string Key
            {
                get { return key; }
                set { key = value; }
            }

            private string stringFormat;
            public string StringFormat
            {
                get { return stringFormat; }
                set { stringFormat = value; }
            }

            public LanguageData(object model, Expression<Func<object, string>> outExpr, string key)
            {
                this.Obj = model;
                this.PropertyExpression = outExpr;
                this.Key = key;
            }

            public LanguageData(object model, Expression<Func<object, string>> outExpr, string key, string stringFormat)
            {
                this.Obj = model;
                this.PropertyExpression = outExpr;
                this.Key = key;
                this.StringFormat = stringFormat;
            }
        }

        public static ObjectDataProvider ObjectDataProvider
        {
            get
            {
                // Resolved once, on the first access after the Application constructor has stored
                // a key. FindResource throws if the key isn't among the application's resources.
                if (objectDataProvider == null && providerKeyInResources != null)
                {
                    objectDataProvider = (ObjectDataProvider)application.FindResource(providerKeyInResources);
                }
                return objectDataProvider;
            }
        }

        public static List<CultureInfo> SupportedCultures
        {
            get
            {
                return supportedCultures;
            }
        }

        public static CultureInfo CurrentCulture
        {
            get
            {
                return currentCulture;
            }
            set
            {
                // The new value is stored even when ChangeCulture ignores it because it isn't in
                // SupportedCultures. Assigning the same instance again does nothing.
                if (currentCulture != value)
                {
                    currentCulture = value;
                    ChangeCulture(currentCulture);
                }
            }
        }

        public CulturesHelper(Application application,object resxInstance,string providerKeyInResources)
        {
            CulturesHelper.application = application; //設定Application.Current
            this.resxInstance = resxInstance;
            // Dictionary.Add throws ArgumentException if this resx object is already registered,
            // so each object can back only one helper.
            resources.Add(resxInstance, storedLanguageData);
            CulturesHelper.providerKeyInResources = providerKeyInResources;


            // 找支援的語言
            CultureInfo defaultCulture = new CultureInfo(""); // 使用者介面語言中找不到要使用的語言 將使用此語言替代
            CultureInfo[] allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);  // 取得所有語言

            // For example, if the executable is App.exe and a subfolder named zh-TW holds
            // App.resources.dll, zh-TW is added. A folder whose name matches no culture, or a
            // culture folder without that file, is skipped. Names are compared case-insensitively
            // through ToUpper.
            string[] dirNames = System.IO.Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory);
            foreach (string dirName in dirNames)
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(dirName);
                if (allCultures.FirstOrDefault(c => c.Name.ToUpper() == dirInfo.Name.ToUpper()) != null)
                {
                    defaultCulture = CultureInfo.GetCultureInfo(dirInfo.Name);

                    //子目錄檢查
                    if (dirInfo.GetFiles(System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ".resources.dll").Length > 0)
                    {
                        supportedCultures.Add(defaultCulture);           // 檢查符合後 再新增到支援的語言中 避免下CultureInfo.GetCultureInfo("en-US")卻沒有en-US子目錄檔案的狀況
                    }
                }
            }
        }

        public CulturesHelper(object resxInstance)
        {
            this.resxInstance = resxInstance;
            resources.Add(resxInstance, storedLanguageData);

            // Aligns the new resx object with the shared culture. If CurrentCulture was never set,
            // null is written.
            PropertyInfo info = resxInstance.GetType().GetProperty(CULTURE);           
            if (info != null)
            {
                info.SetValue(this.resxInstance, CulturesHelper.CurrentCulture, null);
            }
        }

        /// <summary>
        /// Returns null when the resx object has no property named key, and writes the miss to the
        /// debug output.
        /// </summary>
        public string GetString(string key)
        {
            
            return GetStringInResx(key);

        }

        public string GetString(string key, string stringFormat)
        {            
            // A missing key passes null, which string.Format renders as empty, so "Title: {0}"
            // becomes "Title: ".
            return string.Format(stringFormat, GetStringInResx(key));

        }

        /// <summary>
        /// Returns false both when the property is missing and when it holds null.
        /// </summary>
        public bool TryGetString(string key, out string value)
        {
            value = null;
            string propertyValue = GetStringInResx(key);
            if (propertyValue != null)
            {
                value = propertyValue;
                return true;
            }
            else
            {
                return false;
            }
        }

        public object GetResxInstance()
        {
            return resxInstance;
        }


        private static void ChangeCulture(CultureInfo culture)
        {
            if (supportedCultures.Contains(culture))            // 要設定的語言有在支援的語言
            {
                // The resx objects get the culture first, so the strings read by UpdateAllBindings
                // are already in the new language.
                SetCultureInfo(culture);
                if (ObjectDataProvider != null)
                    ObjectDataProvider.Refresh();  // 強制 XAML 部分重新繫結 (programResourceDictionary 中ObjectDataProvider的IsAsynInitializationEnabled屬性必須為True)
                
                UpdateAllBindings();        // 更新所有的Binding
            }
        }

        /// <summary>
        /// 綁定物件的屬性使其可以達到連動改變語言的結果
        /// </summary>
        /// <typeparam name="T">物件型別</typeparam>
        /// <param name="obj">物件</param>
        /// <param name="propertyExpression">object的屬性</param>
        /// <param name="key">Resxkey</param>
        public void BindingString<T>(T obj, Expression<Func<T, string>> propertyExpression, string key)
        {
            // The format "{0}" inserts the string unchanged.
            BindingString(obj, propertyExpression, key, "{0}");            
        }

        public void BindingString<T>(T obj, Expression<Func<T, string>> propertyExpression, string key, string stringFormat)
        {
            

            try
            {
                // The expression must be a direct property access such as x => x.Text. Any other
                // shape makes a cast throw, the message is shown in a MessageBox and nothing is
                // recorded. Otherwise the property is written at once with the current string and
                // then recorded, so UpdateAllBindings can rewrite it later.
                var mExp = (MemberExpression)propertyExpression.Body;
                var mi = (PropertyInfo)mExp.Member;
                mi.SetValue(obj, string.Format(stringFormat, GetString(key)), null);

                // The parameter name comes from the captured variable, so it is always "obj". Only
                // the expression body is read later, so the name has no effect.
                ParameterExpression ppe = System.Linq.Expressions.Expression.Parameter(typeof(object), GetMemberName<T>(() => obj)); //object parameter type = object
                // The stored lambda keeps the original body. UpdateAllBindings only reads the
                // property from Body.Member and never compiles the lambda.
                storedLanguageData.Add(new LanguageData(obj, System.Linq.Expressions.Expression.Lambda<Func<object, string>>(propertyExpression.Body, ppe), key, stringFormat));      //此Resx需要Bind的資料
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        


        private static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {           
            // Throws InvalidCastException unless the body is a member access.
            MemberExpression expressionBody = (MemberExpression)memberExpression.Body;
            return expressionBody.Member.Name;
        }


        //改以Resource-based靜態取得字串
        private static string GetString(object resx,string key)
        {
            return GetStringInResx(resx, key);
        }


        //以ResxBased方式取得字串
        private static string GetStringInResx(object resxInstance, string key)
        {
            string value = null;

            // Type.GetProperty without binding flags finds a public instance or static property.
            // The value is cast to string, so a property of another type throws.
            PropertyInfo propertyInfo = resxInstance.GetType().GetProperty(key);

            if (propertyInfo != null)
            {
                value = (string)propertyInfo.GetValue(resxInstance, null);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(String.Format("CulturesHelper can't get 「{0}」 from .resx", key));
            }
            return value;
        }

        //以ResxBased方式取得字串
        private string GetStringInResx(string key)
        {
            string value = null;

            // Same lookup as the static overload, run against this instance's resx object.
            PropertyInfo propertyInfo = resxInstance.GetType().GetProperty(key);

            if (propertyInfo != null)
            {
                value = (string)propertyInfo.GetValue(resxInstance, null);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(String.Format("CulturesHelper can't get 「{0}」 from .resx", key));
            }
            return value;
        }

        private static void SetCultureInfo(CultureInfo cultureInfo)
        {
            PropertyInfo propertyInfo;

            foreach (var item in resources.Keys)
            {
                // Registered objects without a Culture property are skipped.
                propertyInfo = item.GetType().GetProperty(CULTURE);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(item, cultureInfo, null);
                }
            }
        }

        private static void UpdateAllBindings()
        {
            // For example, a binding with key Title and format "[{0}]" sets its property to "["
            // plus Title read from its own resx object in the new culture. Nothing here catches
            // exceptions, so a failing setter propagates out of the CurrentCulture setter.
            foreach (KeyValuePair<object, Collection<LanguageData>> item in resources)
            {
                foreach (var value in item.Value)
                {
                    var mExp = (MemberExpression)value.PropertyExpression.Body;
                    var mi = (PropertyInfo)mExp.Member;
                    mi.SetValue(value.Obj, string.Format(value.StringFormat, GetString(item.Key, value.Key)), null);
                }
            }
        }
    }
}
