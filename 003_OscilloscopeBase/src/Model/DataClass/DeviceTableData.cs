/*
 * A plain record for one device-table row: an ID, an address, a data-type name, a comment and a
 * flag for automatic register allocation, all stored as given with no checks.
 */
namespace OscilloscopeBase.Model.DataClass {
    public class DeviceTableData {
        public DeviceTableData() {}
        /// <summary>
        /// The isAutoAllocDevice argument fills IsAutoAllocRegister. Comment defaults to an empty
        /// string and the flag to false.
        /// </summary>
        public DeviceTableData(string id, string addr, string dataType, string comment = "", bool isAutoAllocDevice = false) {
            ID = id;
            Addr = addr;
            DataType = dataType;
            Comment = comment;
            IsAutoAllocRegister = isAutoAllocDevice;
        }

        public string ID {
            get { return id; }
            set { id = value; }
        }

        public string Addr {
            get { return addr; }
            set { addr = value; }
        }

        public string DataType {
            get { return dataType; }
            set { dataType = value; }
        }

        public string Comment {
            get { return comment; }
            set { comment = value; }
        }

        public bool IsAutoAllocRegister {
            get { return isAutoAllocRegister; }
            set { isAutoAllocRegister = value; }
        }

        /// <summary>
        /// Fields start as empty strings, not null, so a row built with the parameterless
        /// constructor begins with empty text.
        /// </summary>
        private string id = "";
        private string addr = "";
        private string dataType = "";
        private string comment = "";
        private bool isAutoAllocRegister = false;
    }
}
