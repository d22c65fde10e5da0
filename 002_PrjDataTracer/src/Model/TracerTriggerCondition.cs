/*
 * Represents a trace trigger as a data type, a one-byte code and two numeric bounds, set either as
 * a bit condition or as a numeric comparison. ToString and GetInstanceFromIniConfig convert it to
 * and from four comma-separated fields. CompareTo tests two conditions for exact equality.
 */
using System;
using System.Globalization;
using OscilloscopeBase.General;

namespace Prj_DataTracer.Model
{
    public class TracerTriggerCondition
    {
        private DeviceInfo.DeviceDataType highByte = DeviceInfo.DeviceDataType.Type_Bit;
        public DeviceInfo.DeviceDataType HighByte { get { return highByte; } }

        /// <summary>
        /// Holds a BitTypeCondition code after SetBitTypeCondition and a NumericCompareOp code
        /// after SetNumericTypeCondition. The two code ranges overlap (2 is RisingEdgeTriggered or
        /// Equal), so the byte alone does not tell which kind of condition it is.
        /// </summary>
        private byte lowByte = (byte)BitTypeCondition.ON;
        public byte LowByte { get { return lowByte; } }

        private Double word1 = 0;
        public Double Word1 { get { return word1; } }

        private Double word2 = 0;
        public Double Word2 { get { return word2; } }

        public enum BitTypeCondition
        {
            ON,
            OFF,
            RisingEdgeTriggered,
            FallingEdgeTriggered,
            RisingOrFallingEdgeTriggered
        }

        public enum NumericCompareOp
        {
            MoreThan,
            LessThan,
            Equal,
            NotEqual,
            ClosedInterval,
            ExceptClosedInterval
        }

        /// <summary>
        /// Sets the type to Type_Bit but leaves Word1 and Word2 as they were, and CompareTo still
        /// compares them. A condition switched from numeric to bit can therefore differ from a
        /// fresh one with the same code.
        /// </summary>
        public void SetBitTypeCondition(BitTypeCondition condition)
        {
            highByte = DeviceInfo.DeviceDataType.Type_Bit;
            lowByte = (byte)condition;
        }

        public void SetNumericTypeCondition(DeviceInfo.DeviceDataType dataType, NumericCompareOp op, Double word1, Double word2)
        {
            highByte = dataType;
            lowByte = (byte)op;
            this.word1 = word1;
            this.word2 = word2;
        }

        /// <summary>
        /// The doubles are compared with ==, so the bounds must match exactly. Like
        /// TracerSamplingConfig.CompareTo, this returns only 0 or -1.
        /// </summary>
        public int CompareTo(TracerTriggerCondition condition)
        {
            if (condition == null)
                return -1;
            else
                return (highByte == condition.HighByte && lowByte == condition.LowByte && word1 == condition.Word1 && word2 == condition.Word2) ? 0 : -1;
        }

        /// <summary>
        /// Emits "type,code,word1,word2", which GetInstanceFromIniConfig reads back; word values
        /// are written round-trip in the invariant culture, so a comma decimal separator adds no
        /// fields.
        /// </summary>
        public override string ToString()
        {
            return ((short)highByte).ToString() + "," + lowByte.ToString() + "," + word1.ToString("R", CultureInfo.InvariantCulture) + "," + word2.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A ClosedInterval condition from 1.5 to 3 is written as "t,4,1.5,3", with t the type
        /// number, and it splits into four fields that read back to the same values. A null or
        /// blank string, or any field count other than four, throws here, and a field that Convert
        /// cannot parse throws from Convert.
        /// </summary>
        public static TracerTriggerCondition GetInstanceFromIniConfig(string iniItemValue)
        {
            if (iniItemValue == null || iniItemValue.Trim().Length == 0)
                throw new Exception("Ini File Error");
            TracerTriggerCondition condition = new TracerTriggerCondition();
            string[] items = iniItemValue.Split(',');
            if (items.Length != 4)
                throw new Exception("Ini File Error");
            condition.highByte = (DeviceInfo.DeviceDataType)Convert.ToUInt16(items[0]);
            condition.lowByte = Convert.ToByte(items[1]);
            // Words are read back as the doubles ToString wrote, so CompareTo after reload finds no
            // difference.
            condition.word1 = Convert.ToDouble(items[2], CultureInfo.InvariantCulture);
            condition.word2 = Convert.ToDouble(items[3], CultureInfo.InvariantCulture);
            return condition;
        }
    }
}
