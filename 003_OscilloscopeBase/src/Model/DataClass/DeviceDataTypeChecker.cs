/*
 * Classifies a device name by its prefix, both into a sampling category and into one of the
 * IspSoftDataTypes names.
 */
using System;
using System.Linq;

using OscilloscopeBase.Utilities;

namespace OscilloscopeBase.Model.DataClass
{
	public class DeviceDataTypeChecker
    {
        /// <summary>
        /// 只是用來檢查目前的DataType為何 (看看會驅動何種ActiveX)
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public SampleSrcDataTypes ChkDataType(string deviceName)
        {
            deviceName = deviceName.Trim();

            DeviceAddressConverter dc = new DeviceAddressConverter();
            // Names rejected by DeviceAddressConverter throw. Legal names are then matched
            // case-insensitively after ToUpper.
            if (!dc.IsLegalDeviceName(deviceName))
            {
                throw new Exception ("Cannot recognize " + deviceName);
            }
                        
            deviceName = deviceName.ToUpper();

            // The tests run in order. "m100" becomes "M100" and gives Type_Bit, and any name
            // containing a dot is also Type_Bit. Names starting with T, C or HC give
            // Type_BitAndWord, and everything else is Type_Word.
            if (deviceName.StartsWith("M") ||
               deviceName.StartsWith("SM") ||
               deviceName.Contains("."))
                return SampleSrcDataTypes.Type_Bit;
            else if ( deviceName.StartsWith("T") ||
                      deviceName.StartsWith("C") ||
                      deviceName.StartsWith("HC"))
                return SampleSrcDataTypes.Type_BitAndWord;
            else
                return SampleSrcDataTypes.Type_Word;

        }

        /// <summary>
        /// 用來給實際變數、常數時，所需要的DataType (存到Grid裡面，用作比較重要的資料)
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public string GetDataTypeByDeviceName(string deviceName)
        {
            deviceName = deviceName.ToUpper().Trim();

            // HC is tested separately because it doesn't start with C. Only names that pass the
            // three prefix tests reach ChkDataType, so only those can throw as unrecognized. A
            // Type_Word name such as "D10" yields DWORD.
            if (deviceName.StartsWith("T"))
                return IspSoftDataTypes.TIMER;
            else if (deviceName.StartsWith("C"))
                return IspSoftDataTypes.COUNTER;
            else if (deviceName.StartsWith("HC"))
                return IspSoftDataTypes.HCOUNTER;
            else if (ChkDataType(deviceName) == SampleSrcDataTypes.Type_Bit)
                return IspSoftDataTypes.BOOL;
            else
                return IspSoftDataTypes.DWORD;

        }
    }
}
