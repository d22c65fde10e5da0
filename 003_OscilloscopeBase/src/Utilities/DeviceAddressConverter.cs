/*
 * Converts between numeric device addresses and names such as "D100" or "X1.3", using start
 * addresses fixed in this class. Address-to-name lookups pick the start at or below the address
 * with the smallest distance, then fill the lowercase x and y placeholders of its template.
 * Name-to-address parsing checks the name against two fixed patterns and adds the parsed number to
 * the start of the first matching prefix. No device lengths are kept, so neither direction checks
 * an upper bound.
 */
using System;
using System.Text.RegularExpressions;

namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// Device address converter with a fixed device table.
    /// </summary>
    public class DeviceAddressConverter
    {
        #region specification constants

        private const uint X_START = 0x8000;
        private const uint DotX_START = 0x6000;

        private const uint Y_START = 0xA000;
        /// <summary>
        /// DotY_START equals Y_START, but the two never appear in the same table, so the shared
        /// value does not collide.
        /// </summary>
        private const uint DotY_START = 0xA000;

        private const uint D_START = 0x00000000;
        private const uint DotD_START = 0x10000000;

        private const uint W_START = 0x60000000;
        private const uint DotW_START = 0x50000000;

        private const uint U_START = 0x80000000;
        private const uint DotU_START = 0x70000000;

        private const uint M_START = 0x0000;
        private const uint SM_START = 0x4000;

        private const uint SR_START = 0xC000;
        private const uint T_START = 0xE000;
        private const uint C_START = 0xF000;
        private const uint HC_START = 0xFC00;

        #endregion

        #region public method

        /// <summary>
        /// Bit names take dotted forms for X, Y, D, W and U and plain forms for T, C, HC, M and SM.
        /// Example: 0x6013 is 19 above 0x6000 and further from every other start at or below it, so
        /// it becomes "X1.3".
        /// </summary>
        public string AddressToBitDevice(uint addr)
        {
            AddrDevPair[] startPos = new AddrDevPair[]
            {
                new AddrDevPair(DotX_START, "Xx.y"),
                new AddrDevPair(DotY_START, "Yx.y"),
                new AddrDevPair(DotD_START, "Dx.y"),
                new AddrDevPair(DotW_START, "Wx.y"),
                new AddrDevPair(DotU_START, "Ux.y"),
                new AddrDevPair(T_START, "Tx"),
                new AddrDevPair(C_START, "Cx"),
                new AddrDevPair(HC_START, "HCx"),
                new AddrDevPair(M_START, "Mx"),
                new AddrDevPair(SM_START, "SMx"),
            };

            return FindDeviceName(startPos, addr);
        }

        /// <summary>
        /// Word names use plain starts only. Example: 0xC005 is 5 above SR_START, closer than X, Y
        /// or D, so it becomes "SR5".
        /// </summary>
        public string AddressToWordDevice(uint addr)
        {
            AddrDevPair[] startPos = new AddrDevPair[]
            {
                new AddrDevPair(X_START, "Xx"),
                new AddrDevPair(Y_START, "Yx"),
                new AddrDevPair(D_START, "Dx"),
                new AddrDevPair(W_START, "Wx"),
                new AddrDevPair(U_START, "Ux"),
                new AddrDevPair(SR_START, "SRx"),
                new AddrDevPair(T_START, "Tx"),
                new AddrDevPair(C_START, "Cx"),
                new AddrDevPair(HC_START, "HCx"),
            };

            return FindDeviceName(startPos, addr);
        }

        public uint DeviceToAddress(string device)
        {
            if (device == null)
                throw new Exception("device is null");

            device = device.ToUpper().Trim();

            // X, Y, D, W and U accept both forms; M, SM, SR, T, C and HC accept only the plain
            // one.
            Regex regExWithDot = new Regex("^(X|Y|D|W|U)[\\d]+\\.[\\d]+$",
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Regex regExWithoutDot = new Regex("^(X|Y|D|W|U|M|SM|SR|T|C|HC)[\\d]+$",
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);

            uint retAddr = 0;

            if (regExWithDot.IsMatch(device))
            {
                AddrDevPair[] dotAddrs = new AddrDevPair[]
                {
                    new AddrDevPair(DotX_START, "X"),
                    new AddrDevPair(DotY_START, "Y"),
                    new AddrDevPair(DotD_START, "D"),
                    new AddrDevPair(DotW_START, "W"),
                    new AddrDevPair(DotU_START, "U"),
                };

                foreach (AddrDevPair objPair in dotAddrs)
                {
                    // No listed name is a prefix of another, so the first prefix hit is the
                    // device.
                    if (device.StartsWith(objPair.DevName))
                    {
                        int indexOfDot = device.IndexOf(".");
                        int devNameLength = objPair.DevName.Trim().Length;

                        // Parse throws on a number too large for uint, which IsLegalDeviceName
                        // turns into false.
                        uint firstPosition = UInt32.Parse(device.Substring(objPair.DevName.Trim().Length, indexOfDot - devNameLength));
                        uint secondPosition = UInt32.Parse(device.Substring(indexOfDot + 1));

                        if (secondPosition > 15)
                            throw new Exception("cannot recognize device (" + device + ")");

                        // Example: "X1.3" gives 0x6000 + 16 * 1 + 3 = 0x6013. The word number is
                        // not range-checked.
                        retAddr = objPair.Addr + 16 * firstPosition + secondPosition;
                        break;
                    }
                }
            }
            else if (regExWithoutDot.IsMatch(device))
            {
                AddrDevPair[] devAddrs = new AddrDevPair[]
                {
                    new AddrDevPair(X_START, "X"),
                    new AddrDevPair(Y_START, "Y"),
                    new AddrDevPair(D_START, "D"),
                    new AddrDevPair(W_START, "W"),
                    new AddrDevPair(U_START, "U"),
                    new AddrDevPair(M_START, "M"),
                    new AddrDevPair(SM_START, "SM"),
                    new AddrDevPair(SR_START, "SR"),
                    new AddrDevPair(T_START, "T"),
                    new AddrDevPair(C_START, "C"),
                    new AddrDevPair(HC_START, "HC"),
                };

                foreach (AddrDevPair objPair in devAddrs)
                {
                    if (device.StartsWith(objPair.DevName))
                    {
                        // Example: "D100" gives 100 and "SR5" gives 0xC005. The number is added
                        // without a range check.
                        retAddr = objPair.Addr + UInt32.Parse(device.Substring(objPair.DevName.Trim().Length));
                        break;
                    }
                }
            }
            else
            {
                throw new Exception("cannot recognize device (" + device + ")");
            }

            return retAddr;
        }

        /// <summary>
        /// Returns true only when DeviceToAddress returns; a null, unmatched or overflowing name
        /// returns false.
        /// </summary>
        public bool IsLegalDeviceName(string deviceName)
        {
            try
            {
                DeviceToAddress(deviceName);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Private method

        /// <summary>
        /// Keeps the entry with the smallest non-negative offset, and ties go to the earlier entry
        /// because the test is strict. The uint difference is cast to int. With these starts, an
        /// entry above addr gives a negative int and is skipped, and so does an entry 2^31 or more
        /// below addr.
        /// </summary>
        private string FindDeviceName(AddrDevPair[] startPos, uint addr)
        {
            int closestOffset = Int32.MaxValue;
            string closestDev = null;

            if (startPos != null)
            {
                foreach (AddrDevPair objStartPos in startPos)
                {
                    int offset = (int)(addr - objStartPos.Addr);

                    if (offset >= 0 && offset < closestOffset)
                    {
                        closestOffset = offset;
                        closestDev = objStartPos.DevName;
                    }
                }
            }

            if (closestDev != null)
            {
                uint numericPos = (uint)closestOffset;

                // A dotted template splits the offset into a word (offset >> 4) and a bit (offset
                // & 0xF).
                if (closestDev.IndexOf(".y") >= 0)
                {
                    numericPos = (uint)(closestOffset >> 4);
                    uint yPosition = (uint)(closestOffset & 0xF);
                    closestDev = closestDev.Replace("y", yPosition.ToString());
                }

                closestDev = closestDev.Replace("x", numericPos.ToString());
            }

            return closestDev;
        }

        #endregion

        /// <summary>
        /// Pairs a start address with a name or a name template; the template's placeholders are
        /// lowercase so that Replace leaves upper-case names alone.
        /// </summary>
        private class AddrDevPair
        {
            public uint Addr
            {
                get { return addr; }
                set { addr = value; }
            }

            public string DevName
            {
                get { return devName; }
                set { devName = value; }
            }

            public AddrDevPair(uint addr, string devName)
            {
                Addr = addr;
                DevName = devName;
            }

            private uint addr;
            private string devName;
        }
    }
}
