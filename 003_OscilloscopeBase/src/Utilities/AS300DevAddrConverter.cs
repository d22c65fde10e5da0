namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// AS300 series device address converter
    /// </summary>
    public class AS300DevAddrConverter : DevAddrConverterBase
    {
        #region AS300 specification constants

        //--------------- Bit devices
        private const uint X_START = 0x8000;
        /// <summary>
        /// Dot ranges count bits at 16 per word. X and Y have 64 words, giving 1024 bits. D has
        /// 30000 words, giving 480000. W and U have 32768 words, giving 524288.
        /// </summary>
        private const uint DotX_START = 0x6000;

        private const uint Y_START = 0xA000;
        /// <summary>
        /// Y and its dot form share 0xA000. They stay apart because bit lookups use only the dot
        /// entry and value lookups only the dot-less one.
        /// </summary>
        private const uint DotY_START = 0xA000;

        /// <summary>
        /// D shares address 0 with M the same way: M is looked up only as a bit device, D only as a
        /// value.
        /// </summary>
        private const uint D_START = 0x00000000;
        private const uint DotD_START = 0x10000000;

        private const uint W_START = 0x60000000;
        private const uint DotW_START = 0x50000000;

        /// <summary>
        /// The high bit is set, so this start only fits in uint.
        /// </summary>
        private const uint U_START = 0x80000000;
        private const uint DotU_START = 0x70000000;

        /// <summary>
        /// M's 8192 entries end at 0x2000, below SM at 0x4000.
        /// </summary>
        private const uint M_START = 0x0000;
        private const uint SM_START = 0x4000;

        //--------------- Word devices
        private const uint SR_START = 0xC000;
        private const uint T_START = 0xE000;
        private const uint C_START = 0xF000;
        private const uint HC_START = 0xFC00;

        private const string Dev_M = "M";
        private const string Dev_SM = "SM";
        private const string Dev_X = "X";
        private const string Dev_Y = "Y";
        private const string Dev_D = "D";
        private const string Dev_W = "W";
        private const string Dev_U = "U";
        private const string Dev_SR = "SR";
        private const string Dev_T = "T";
        private const string Dev_C = "C";
        private const string Dev_HC = "HC";

        #endregion

        #region function

        #region Bit Device

       /// <summary>
       /// M and SM appear only in bit lookups.
       /// </summary>
       protected override StartingAddrDevPairBase[] GetBoolStartingAddrDevDef()
        {
            StartingAddrDevPairBase[] boolAddrs = new StartingAddrDevPairBase[]
            {
                new StartingAddrDevPairBase() { StartAddrWithoutDot = M_START, DeviceName = Dev_M, Length = 8192 },
                new StartingAddrDevPairBase() { StartAddrWithoutDot = SM_START, DeviceName = Dev_SM, Length = 4096 },
            };

            return boolAddrs;
        }

        /// <summary>
        /// Each device appears twice, once per addressing form. Each entry sets one start and
        /// leaves the other at NotDefinedAddress. Bit lookups read the dot entries and value
        /// lookups the dot-less ones.
        /// </summary>
        protected override StartingAddrDevPairCanDot[] GetValueCanDotStartingAddrDevDef()
        {
            StartingAddrDevPairCanDot[] valueCanDotAddrs = new StartingAddrDevPairCanDot[]
            {
                // X device which is without the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithoutDot = X_START, DeviceName = Dev_X, Length = 64 },

                // X device which is with the value of Dot 
                new StartingAddrDevPairCanDot() { StartAddrWithDot = DotX_START, DeviceName = Dev_X, Length = 1024 },

                // Y device which is without the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithoutDot = Y_START, DeviceName = Dev_Y, Length = 64 },

                // Y device which is with the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithDot = DotY_START, DeviceName = Dev_Y, Length = 1024 },

                // D device which is without the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithoutDot = D_START, DeviceName = Dev_D, Length = 30000 },

                // D device which is with the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithDot = DotD_START, DeviceName = Dev_D, Length = 480000 },

                // W device which is without the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithoutDot = W_START, DeviceName = Dev_W, Length = 32768 },

                // W device which is with the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithDot = DotW_START, DeviceName = Dev_W, Length = 524288 },

                // U device which is without the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithoutDot = U_START, DeviceName = Dev_U, Length = 32768 },

                // U device which is with the value of Dot
                new StartingAddrDevPairCanDot() { StartAddrWithDot = DotU_START, DeviceName = Dev_U, Length = 524288 },
            };

            return valueCanDotAddrs;
        }

        protected override StartingAddrDevPairBase[] GetValueStartingAddrDevDef()
        {
            StartingAddrDevPairBase[] valueAddrs = new StartingAddrDevPairBase[]
            {
                // SR device
                new StartingAddrDevPairBase() { StartAddrWithoutDot = SR_START, DeviceName = Dev_SR, Length = 2048 },
            };

            return valueAddrs;
        }

        /// <summary>
        /// T, C and HC are listed in both bit and value lookups. HC spans 0xFC00 to 0xFD00, above
        /// C's range ending at 0xF200.
        /// </summary>
        protected override StartingAddrDevPairBase[] GetBoolAndValueStartingAddrDevDef()
        {
            StartingAddrDevPairBase[] boolValueAddrs = new StartingAddrDevPairBase[]
            {
                // T device
                new StartingAddrDevPairBase() { StartAddrWithoutDot = T_START, DeviceName = Dev_T, Length = 512 },

                // C device
                new StartingAddrDevPairBase() { StartAddrWithoutDot = C_START, DeviceName = Dev_C, Length = 512 },

                // HC device
                new StartingAddrDevPairBase() { StartAddrWithoutDot = HC_START, DeviceName = Dev_HC, Length = 256 },
            };

            return boolValueAddrs;
        }

        #endregion
 
        #endregion

    }
}
