/*
 * Holds the settings for one session: driver name and ID, a PLC IP string, a three-letter language
 * code and a list of device rows. ScopeAppLang turns the language code into a .NET culture name.
 */
namespace OscilloscopeBase.Model.DataClass {
    public class ConfigFromISP {
        public string DriverName {
            get { return driverName; }
            set { driverName = value; }
        }

        public string DriverID {
            get { return driverID; }
            set { driverID = value; }
        }

        public string PLC_IP {
            get { return plc_IP; }
            set { plc_IP = value; }
        }

        public string IspLanguage {
            get { return ispLanguage; }
            set { ispLanguage = value; }
        }

        /// <summary>
        /// The match ignores case, so "eng" also gives "en-US". A null or unknown code returns
        /// whatever the field last held. That is "zh-TW" at first, or the last matched culture,
        /// because each match is written back to the field.
        /// </summary>
        public string ScopeAppLang {
            get {
                if (IspLanguage != null) {
                    if (IspLanguage.Equals("CHT", System.StringComparison.OrdinalIgnoreCase)) {
                        scopeAppLang = "zh-TW";
                    } else if (IspLanguage.Equals("CHS", System.StringComparison.OrdinalIgnoreCase)) {
                        scopeAppLang = "zh-CN";
                    } else if (IspLanguage.Equals("ENG", System.StringComparison.OrdinalIgnoreCase)) {
                        scopeAppLang = "en-US";
                    } else if (IspLanguage.Equals("POL", System.StringComparison.OrdinalIgnoreCase)) {
                        scopeAppLang = "pl-PL";
                    } else if (IspLanguage.Equals("SPN", System.StringComparison.OrdinalIgnoreCase)) {
                        scopeAppLang = "es-ES";
                    }
                }
                return scopeAppLang;
            }
        }

        /// <summary>
        /// This is a read-only reference to a list created with the object, so callers fill it in
        /// place.
        /// </summary>
        public System.Collections.Generic.List<DeviceTableData> DeviceTable {
            get { return table; }
        }

        private string driverName;
        private string driverID;
        private string plc_IP;
        private string ispLanguage;
        private string scopeAppLang = "zh-TW";
        private System.Collections.Generic.List<DeviceTableData> table = new System.Collections.Generic.List<DeviceTableData>();
    }
}
