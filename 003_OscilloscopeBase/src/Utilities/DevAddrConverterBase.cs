/*
 * Converts between numeric device addresses and device names such as "D100" or "X1.3" in both
 * directions, using address tables that a subclass supplies through four abstract methods. The
 * address-to-name methods turn the relevant tables into name templates with lowercase x and y
 * placeholders and take the first template whose range holds the address. DeviceToAddress merges
 * every table and builds regular expressions from the table names to choose between dotted and
 * plain syntax. It then parses the number after the first matching prefix. The tables are fetched
 * again on every call, and the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// Device address converter abstract base. It should response directing and Bi-directional converting. 
    /// </summary>
    public abstract class DevAddrConverterBase : IDevAddrConverter
    {
        /// <summary>
        /// Placeholders are lowercase so that the case-sensitive Replace leaves upper-case device
        /// names untouched; a table name holding a lowercase x or y would be rewritten as well.
        /// </summary>
        private const string Str_X      = "x";
        private const string Str_Y      = "y";
        private const string Str_Dot    = ".";

        #region protected virtual/abstract method. need to override the virtual method in subclass

        /// <summary>
        /// Bit-only devices: only StartAddrWithoutDot is read, and they are named only by
        /// AddressToBoolDevice.
        /// </summary>
        protected abstract StartingAddrDevPairBase[] GetBoolStartingAddrDevDef();

        /// <summary>
        /// Each entry sets StartAddrWithoutDot for the plain word form, used for value names, or
        /// StartAddrWithDot for the word.bit form with 16 addresses per word, used for bool names.
        /// </summary>
        protected abstract StartingAddrDevPairCanDot[] GetValueCanDotStartingAddrDevDef();

        /// <summary>
        /// Word-only devices, named only by AddressToValueDevice.
        /// </summary>
        protected abstract StartingAddrDevPairBase[] GetValueStartingAddrDevDef();

        /// <summary>
        /// Devices named for both bool and value addresses, always in plain form.
        /// </summary>
        protected abstract StartingAddrDevPairBase[] GetBoolAndValueStartingAddrDevDef();

        #endregion
        
        #region public method

        /// <summary>
        /// Names a bit address. The templates are added in this order: the bool table, the dotted
        /// entries, then the both-kinds table. The first range hit wins, so where ranges overlap
        /// the earlier table takes the address. Example with a dotted X starting at 0x6000: 0x6013
        /// is offset 19, which is word 1 and bit 3, so the result is "X1.3". Returns null when no
        /// range holds the address.
        /// </summary>
        public string AddressToBoolDevice(uint addr)
        {
            // A null or empty table just contributes no templates.
            StartingAddrDevPairBase[]       boolAddrs = GetBoolStartingAddrDevDef();
            StartingAddrDevPairCanDot[]     valueCanDotAddrs = GetValueCanDotStartingAddrDevDef();
            StartingAddrDevPairBase[]       boolValueAddrs = GetBoolAndValueStartingAddrDevDef();
            List<StartingAddrDevPairCanDot> combinedPair = new List<StartingAddrDevPairCanDot>();

            if (boolAddrs != null && boolAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairBase objBool in boolAddrs)
                {
                    // An entry with no plain start cannot be placed, so it is left out.
                    if (objBool.StartAddrWithoutDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        string deviceName = (objBool.DeviceName.Trim() + Str_X);
                        combinedPair.Add(
                                new StartingAddrDevPairCanDot() 
                                {   StartAddrWithoutDot = objBool.StartAddrWithoutDot, 
                                    DeviceName = deviceName, 
                                    Length = objBool.Length 
                                });
                    }
                }
            } // end of if
 
            if (valueCanDotAddrs != null && valueCanDotAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairCanDot objValueCanDot in valueCanDotAddrs)
                {
                    // Only the dotted start is copied. The plain start stays NotDefinedAddress,
                    // which tells FindTheClosestDeviceName to use the dotted one.
                    if (objValueCanDot.StartAddrWithDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        // The template becomes name + "x.y", which is later filled in as word.bit.
                        string deviceName = (objValueCanDot.DeviceName.Trim() + Str_X + Str_Dot + Str_Y);
                        combinedPair.Add(
                                new StartingAddrDevPairCanDot()
                                {
                                    StartAddrWithDot = objValueCanDot.StartAddrWithDot,
                                    DeviceName = deviceName,
                                    Length = objValueCanDot.Length
                                });
                    }
                }
            } // end of if

            if (boolValueAddrs != null && boolValueAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairBase objBoolValue in boolValueAddrs)
                {
                    if (objBoolValue.StartAddrWithoutDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        string deviceName = (objBoolValue.DeviceName.Trim() + Str_X);
                        combinedPair.Add(
                                new StartingAddrDevPairCanDot()
                                {
                                    StartAddrWithoutDot = objBoolValue.StartAddrWithoutDot,
                                    DeviceName = deviceName,
                                    Length = objBoolValue.Length
                                });
                    }
                }
            } // end of if

            return FindTheClosestDeviceName(combinedPair.ToArray(), addr);
        }

        /// <summary>
        /// Names a word address from the plain starts of dotted-capable entries, then the
        /// both-kinds table, then the word-only table; dotted starts are ignored here. Example with
        /// D spanning 0 to 30000 and SR starting at 0xC000: 100 gives "D100", while 0xC005 lies
        /// outside D and gives "SR5". Returns null when nothing matches.
        /// </summary>
        public string AddressToValueDevice(uint addr)
        {
            StartingAddrDevPairCanDot[]     valueCanDotAddrs = GetValueCanDotStartingAddrDevDef();
            StartingAddrDevPairBase[]       valueAddrs = GetValueStartingAddrDevDef();
            StartingAddrDevPairBase[]       boolValueAddrs = GetBoolAndValueStartingAddrDevDef();
            List<StartingAddrDevPairCanDot> combinedPair = new List<StartingAddrDevPairCanDot>();

            if (valueCanDotAddrs != null && valueCanDotAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairCanDot objValueCanDot in valueCanDotAddrs)
                {
                    if (objValueCanDot.StartAddrWithoutDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        string deviceName = (objValueCanDot.DeviceName.Trim() + Str_X);
                        combinedPair.Add(new StartingAddrDevPairCanDot()
                                {
                                    StartAddrWithoutDot = objValueCanDot.StartAddrWithoutDot,
                                    DeviceName = deviceName,
                                    Length = objValueCanDot.Length
                                });
                    }
                }
            } // end of if

            if (boolValueAddrs != null && boolValueAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairBase objBoolValue in boolValueAddrs)
                {
                    if (objBoolValue.StartAddrWithoutDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        string deviceName = (objBoolValue.DeviceName.Trim() + Str_X);
                        combinedPair.Add(new StartingAddrDevPairCanDot()
                                {
                                    StartAddrWithoutDot = objBoolValue.StartAddrWithoutDot,
                                    DeviceName = deviceName,
                                    Length = objBoolValue.Length
                                });
                    }
                }
            } // end of if

            if (valueAddrs != null && valueAddrs.Length > 0)
            {
                foreach (StartingAddrDevPairBase objValue in valueAddrs)
                {
                    if (objValue.StartAddrWithoutDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        string deviceName = (objValue.DeviceName.Trim() + Str_X);
                        combinedPair.Add(new StartingAddrDevPairCanDot()
                                {
                                    StartAddrWithoutDot = objValue.StartAddrWithoutDot,
                                    DeviceName = deviceName,
                                    Length = objValue.Length
                                });
                    }
                }
            } // end of if

            return FindTheClosestDeviceName(combinedPair.ToArray(), addr);
        }

        /// <summary>
        /// Parses a name into an address and throws Exception for a null, unknown or out-of-range
        /// name. The input is upper-cased and trimmed first, so "d100 " and "D100" give the same
        /// result.
        /// </summary>
        public uint DeviceToAddress(string device)
        {
            if (device == null)
                throw new Exception("device is null");

            device = device.ToUpper().Trim();

            StartingAddrDevPairCanDot[]     valueCanDotAddrs        = GetValueCanDotStartingAddrDevDef();
            List<StartingAddrDevPairBase>   combinedPair            = new List<StartingAddrDevPairBase>();
            StartingAddrDevPairBase[]       boolStartingAddrDevDef  = GetBoolStartingAddrDevDef();
            StartingAddrDevPairBase[]       boolAndValueStartingAddrDevDef = GetBoolAndValueStartingAddrDevDef();
            StartingAddrDevPairBase[]       valueStartingAddrDevDef = GetValueStartingAddrDevDef();

            // The order here is the order in which prefixes are tried. The first entry whose name
            // prefixes the input and whose remainder parses decides the address.
            if (boolStartingAddrDevDef != null && boolStartingAddrDevDef.Length > 0)
                combinedPair.AddRange(boolStartingAddrDevDef);
            if (boolAndValueStartingAddrDevDef != null && boolAndValueStartingAddrDevDef.Length > 0)
                combinedPair.AddRange(boolAndValueStartingAddrDevDef);
            if (valueStartingAddrDevDef != null && valueStartingAddrDevDef.Length > 0)
                combinedPair.AddRange(valueStartingAddrDevDef);

            // converting StartingAddrDevPairCanDot to StartingAddrDevPairBase
            if (valueCanDotAddrs != null && valueCanDotAddrs.Length > 0)
            {
                // Every dotted-capable entry is added with only its plain start, so a dotted-only
                // entry carries NotDefinedAddress. An entry of the same name with a real plain
                // start must come earlier in the table to be the one used.
                foreach (StartingAddrDevPairCanDot objValueCanDot in valueCanDotAddrs)
                {
                    combinedPair.Add(new StartingAddrDevPairBase()
                            {
                                DeviceName = objValueCanDot.DeviceName,
                                Length = objValueCanDot.Length,
                                StartAddrWithoutDot = objValueCanDot.StartAddrWithoutDot
                            });
                }
            }

            StartingAddrDevPairBase[] deviceAddrs = combinedPair.ToArray();

            // Table names go into the pattern unescaped, so they must not contain regex
            // metacharacters. A missing or empty table gives an empty pattern, which matches
            // nothing here.
            string regExprWithDot = GetRegexStr(valueCanDotAddrs, true);
            Regex regExWithDot = new Regex(regExprWithDot,
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Because the pattern is built from the merged list, a name can repeat once per table
            // entry; repeated alternatives do not change what matches.
            string regExprWithoutDot = GetRegexStr(deviceAddrs, false);
            Regex regExWithoutDot = new Regex(regExprWithoutDot,
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // recognized separates a real result from this initial 0, since 0 is itself a valid
            // address (D0 when D starts at 0).
            uint retAddr = 0;
            bool recognized = false;

            // Dotted names are handled only here. If one fails this pattern it also fails the
            // plain one, whose digits cannot include a dot, and it lands in the final else.
            if (regExprWithDot.Length > 0 && regExWithDot.IsMatch(device))
            {
                foreach (StartingAddrDevPairCanDot objValueCanDot in valueCanDotAddrs)
                {
                    // Upper-cased to match the upper-cased input, since StartsWith compares case.
                    string devName = objValueCanDot.DeviceName.Trim().ToUpper();

                    // A prefix match whose remainder fails to parse falls through to the next
                    // entry. This lets names sharing a prefix still resolve. Entries without a dot
                    // start are skipped.
                    if (device.StartsWith(devName) && objValueCanDot.StartAddrWithDot != StartingAddrDevPairBase.NotDefinedAddress)
                    {
                        // find the index of the dot
                        int indexOfDot = device.IndexOf(Str_Dot);

                        // find the trimmed device name of value
                        int valueDevNameTrimmedLength = devName.Length;

                        uint firstPosition = 0, secondPosition = 0;

                        // The first number is the text between the name and the dot, and the
                        // second is everything after the dot. The pattern guarantees a single dot
                        // with digits on both sides. A failure here therefore means a number too
                        // large for uint, or a prefix that belongs to a longer name.
                        if (UInt32.TryParse(device.Substring(valueDevNameTrimmedLength, indexOfDot - valueDevNameTrimmedLength), out firstPosition) &&
                            UInt32.TryParse(device.Substring(indexOfDot + 1), out secondPosition))
                        {
                            string strErrorMsg = "cannot recognize device (" + device + ")";
                            // Each word has 16 bits, so a second number of 16 or more is rejected
                            // even when the total would fit.
                            if (secondPosition > 15)
                                throw new Exception(strErrorMsg);

                            // Example with the dotted start 0x6000: "X1.3" gives 0x6000 + 16 + 3 =
                            // 0x6013, which AddressToBoolDevice turns back into "X1.3".
                            retAddr = objValueCanDot.StartAddrWithDot + 16 * firstPosition + secondPosition;

                            // Checked in ulong so that a large word number cannot wrap. Offsets up
                            // to and including Length pass: with Length 1024, "X64.0" is accepted
                            // and "X64.1" is not.
                            if (16UL * firstPosition + secondPosition > (ulong)objValueCanDot.Length)
                                throw new Exception(strErrorMsg);

                            recognized = true;
                            break;
                        } // end of if
                    } // end of if
                } // end of for

            }
            else if (regExprWithoutDot.Length > 0 && regExWithoutDot.IsMatch(device))
            {
                // The same first-parsable-prefix search, run over the merged list.
                foreach (StartingAddrDevPairBase objDevAddr in deviceAddrs)
                {
                    string devName = objDevAddr.DeviceName.Trim().ToUpper();

                    if (device.StartsWith(devName))
                    {
                        uint position = 0;

                        if (UInt32.TryParse(device.Substring(devName.Length), out position))
                        {
                            // Example: "D100" with D starting at 0 gives 100. The address is the
                            // plain start plus the number, with no scaling.
                            retAddr = objDevAddr.StartAddrWithoutDot + position;

                            // The position may equal Length. With Length 30000, "D30000" passes
                            // and "D30001" throws.
                            if (position > objDevAddr.Length)
                                throw new Exception("cannot recognize device (" + device + ")");

                            recognized = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Reached when neither pattern matched, for example an unknown name, an empty
                // string, or a name with no digits.
                throw new Exception("cannot recognize device (" + device + ")");
            }

            // A name whose number parses for no entry, e.g. one too long for a uint, is unknown.
            if (!recognized)
                throw new Exception("cannot recognize device (" + device + ")");

            return retAddr;
        }

        /// <summary>
        /// A name counts as legal exactly when DeviceToAddress returns. A null name, or any parse
        /// or range failure, gives false.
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
        /// Takes the first template, in array order, whose span from its start through start +
        /// Length holds addr; later templates are not compared. Returns null when no template holds
        /// it.
        /// </summary>
        private string FindTheClosestDeviceName(StartingAddrDevPairCanDot[] startPos, uint addr)
        {
            uint offset = UInt32.MaxValue;
            string closestDev = null;

            if (startPos != null)
            {
                foreach (StartingAddrDevPairCanDot objStartPos in startPos)
                {
                    // Dotted templates carry only StartAddrWithDot and plain ones only
                    // StartAddrWithoutDot, so whichever is defined is the base.
                    uint startAddr = (objStartPos.StartAddrWithDot == StartingAddrDevPairBase.NotDefinedAddress) ?
                                        objStartPos.StartAddrWithoutDot : objStartPos.StartAddrWithDot;

                    // uint plus int is evaluated as long, so the upper bound does not wrap even
                    // for starts near the top of the uint range.
                    if (addr >= startAddr &&
                        addr <= startAddr + objStartPos.Length)
                    {
                        closestDev = objStartPos.DeviceName;
                        offset = addr - startAddr;
                        break;
                    } // end of if
                } // end of foreach
            } // end of if

            if (closestDev != null)
            {
                uint numericPos = offset;
                
                // Dotted templates split the offset into word and bit: offset 19 gives word 1 (19
                // >> 4) and bit 3 (19 & 0xF).
                if( closestDev.IndexOf(Str_Dot + Str_Y) >= 0) // the device included the value of x and y?
                {
                    numericPos = (offset >> 4); // both of divide 16
                    uint yPosition = (offset & 0xF);
                    // Replace substitutes every lowercase y in the template, so a template must
                    // hold only the one placeholder.
                    closestDev = closestDev.Replace(Str_Y, yPosition.ToString());
                }
                    
                closestDev = closestDev.Replace(Str_X, numericPos.ToString());
            }

            return closestDev;
        }

        /// <summary>
        /// Builds an anchored alternation of the trimmed names. For names M and SM it gives
        /// ^(M|SM)[\d]+$, or ^(M|SM)[\d]+\.[\d]+$ with withDot. A null or empty array gives an
        /// empty string, which callers test for before matching. The dotted-capable array reaches
        /// this method through array covariance.
        /// </summary>
        private string GetRegexStr(StartingAddrDevPairBase[] pairs, bool withDot)
        {
            string regExpr = "";

            if (pairs != null && pairs.Length > 0)
            {
                regExpr += "^(";

                for( int i = 0 ; i < pairs.Length ; i++ )
                {
                    StartingAddrDevPairBase objPair = pairs[i];

                    regExpr += objPair.DeviceName.Trim();

                    if (i < pairs.Length - 1)
                        regExpr += "|";
                }

                regExpr += ")[\\d]+";

                if (withDot)
                    regExpr += "\\.[\\d]+";

                regExpr += "$";
            }

            return regExpr;
        }

        #endregion
    }
}
