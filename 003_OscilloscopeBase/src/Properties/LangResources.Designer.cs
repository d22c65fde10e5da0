namespace OscilloscopeBase.Properties {
    /// <summary>
    ///   一個強型別的資源類別，用以尋找當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 這類工具，從 .ResX 檔中取得。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LangResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public LangResources() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OscilloscopeBase.Properties.LangResources", typeof(LangResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   會覆寫目前執行緒的 CurrentUICulture 屬性，對所有
        ///   使用這個強型別資源類別的資源查閱執行 ResourceManager 查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 Add 的當地語系化資源。
        /// </summary>
        public static string Btn_Add {
            get {
                return ResourceManager.GetString("Btn_Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化資源。
        /// </summary>
        public static string Btn_Cancel {
            get {
                return ResourceManager.GetString("Btn_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Modify 的當地語系化資源。
        /// </summary>
        public static string Btn_Modify {
            get {
                return ResourceManager.GetString("Btn_Modify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 OK 的當地語系化資源。
        /// </summary>
        public static string Btn_OK {
            get {
                return ResourceManager.GetString("Btn_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Add Sample Source 的當地語系化資源。
        /// </summary>
        public static string GB_Add_Sample_Source {
            get {
                return ResourceManager.GetString("GB_Add_Sample_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Curve Display Configuration 的當地語系化資源。
        /// </summary>
        public static string GB_Curve_Display {
            get {
                return ResourceManager.GetString("GB_Curve_Display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Background 的當地語系化資源。
        /// </summary>
        public static string Label_Background {
            get {
                return ResourceManager.GetString("Label_Background", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Base 的當地語系化資源。
        /// </summary>
        public static string Label_Base_Line {
            get {
                return ResourceManager.GetString("Label_Base_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Choose Symbol 的當地語系化資源。
        /// </summary>
        public static string Label_Choose_Symbol {
            get {
                return ResourceManager.GetString("Label_Choose_Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Device Name 的當地語系化資源。
        /// </summary>
        public static string Label_Device_Name {
            get {
                return ResourceManager.GetString("Label_Device_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Grid 的當地語系化資源。
        /// </summary>
        public static string Label_Grid_Line {
            get {
                return ResourceManager.GetString("Label_Grid_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Name 的當地語系化資源。
        /// </summary>
        public static string Label_Name {
            get {
                return ResourceManager.GetString("Label_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Symbol Name 的當地語系化資源。
        /// </summary>
        public static string Label_Symbol_Name {
            get {
                return ResourceManager.GetString("Label_Symbol_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Trigger 的當地語系化資源。
        /// </summary>
        public static string Label_Trigger_Point_Line {
            get {
                return ResourceManager.GetString("Label_Trigger_Point_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 X 1 的當地語系化資源。
        /// </summary>
        public static string Label_X1_Vertical_Line {
            get {
                return ResourceManager.GetString("Label_X1_Vertical_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 X 2 的當地語系化資源。
        /// </summary>
        public static string Label_X2_Vertical_Line {
            get {
                return ResourceManager.GetString("Label_X2_Vertical_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 X center 的當地語系化資源。
        /// </summary>
        public static string Label_Xc_Vertical_Line {
            get {
                return ResourceManager.GetString("Label_Xc_Vertical_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Y 1 的當地語系化資源。
        /// </summary>
        public static string Label_Y1_Horizontal_Line {
            get {
                return ResourceManager.GetString("Label_Y1_Horizontal_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Y 2 的當地語系化資源。
        /// </summary>
        public static string Label_Y2_Horizontal_Line {
            get {
                return ResourceManager.GetString("Label_Y2_Horizontal_Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Add Sample Source 的當地語系化資源。
        /// </summary>
        public static string Title_Add_Sample_Source {
            get {
                return ResourceManager.GetString("Title_Add_Sample_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Curve Display Configuration 的當地語系化資源。
        /// </summary>
        public static string Title_Curve_Display_Config {
            get {
                return ResourceManager.GetString("Title_Curve_Display_Config", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Modify Sample Source 的當地語系化資源。
        /// </summary>
        public static string Title_Modify_Sample_Source {
            get {
                return ResourceManager.GetString("Title_Modify_Sample_Source", resourceCulture);
            }
        }
    }
}
