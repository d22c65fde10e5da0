/*
 * Describes one register item: its data type, symbol name, device name, and a numeric address that
 * DeviceAddressConverter derives from the device name when the object is built.
 */
using System;
using OscilloscopeBase.Utilities;


namespace OscilloscopeBase.General
{
    /// <summary>
    /// Register資料項目
    /// </summary>
    public class DeviceInfo
    {
        public enum DeviceDataType
        {
            Type_Bit,
            Type_Word,
            Type_DWord,
            Type_Real
        }

        public DeviceDataType DataType { get; set; }
        public String SymbolName { get; set; }

        private UInt32 deviceAddr = 0;
        public UInt32 DeviceAddr
        {
            get { return deviceAddr; }
            set { deviceAddr = value; }
        }

        public String DeviceName { get; set; }
        public Int16 DeviceIndex { get; set; }

        public DeviceInfo(DeviceDataType dataType, String symbolName, String deviceName)
        {
            DataType = dataType;
            SymbolName = symbolName;

            // The address is computed only here, so assigning DeviceName later leaves DeviceAddr
            // unchanged. DeviceIndex is not set by the constructor and stays 0.
            DeviceAddressConverter addrConverter = new DeviceAddressConverter();
            DeviceAddr = addrConverter.DeviceToAddress(deviceName);

            DeviceName = deviceName;
        }
    }
}
