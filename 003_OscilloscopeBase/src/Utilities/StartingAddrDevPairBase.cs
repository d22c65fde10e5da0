namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// Base party for device address converters. 
    /// </summary>
    public class StartingAddrDevPairBase
    {
        /// <summary>
        /// All-ones marks a start as unset. Converters skip such entries or fall back to the other
        /// start.
        /// </summary>
        public const uint NotDefinedAddress = 0xffffffff;

        #region public properties

        /// <summary>
        /// Starting address without dot value.
        /// </summary>
        public uint StartAddrWithoutDot
        {
            get { return startAddrWithoutDot; }
            set { startAddrWithoutDot = value; }
        }

        /// <summary>
        /// Device name
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        /// <summary>
        /// Length of this set of address and device name.
        /// </summary>
        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        #endregion

        #region members

        private uint startAddrWithoutDot    = StartingAddrDevPairBase.NotDefinedAddress;
        private string deviceName           = "";
        /// <summary>
        /// Ranges are checked inclusively as start through start + Length.
        /// </summary>
        private int length                  = 0;

        #endregion
    }

    /// <summary>
    /// Adds a start for the "&lt;name&gt;&lt;word&gt;.&lt;bit&gt;" form, where each word spans 16
    /// bit addresses.
    /// </summary>
    public class StartingAddrDevPairCanDot : StartingAddrDevPairBase
    {
        #region public properties

        public uint StartAddrWithDot
        {
            get { return startAddrWithDot; }
            set { startAddrWithDot = value; }
        }
        #endregion

        #region members

        private uint startAddrWithDot = StartingAddrDevPairBase.NotDefinedAddress;

        #endregion
    }
}
