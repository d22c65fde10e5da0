/*
 * String constants for data type names. GetDataTypeByDeviceName returns BOOL, DWORD, TIMER,
 * COUNTER or HCOUNTER from this set.
 */
namespace OscilloscopeBase.Model.DataClass
{
    public class IspSoftDataTypes
    {
        public const string BOOL = "BOOL";
        public const string WORD = "WORD";
        public const string DWORD = "DWORD";

        public const string INT = "INT";
        public const string DINT = "DINT";
        public const string REAL = "REAL";

        public const string COUNTER = "COUNTER";
        public const string HCOUNTER = "HCOUNTER";
        public const string TIMER = "TIMER";

    }

    
}
