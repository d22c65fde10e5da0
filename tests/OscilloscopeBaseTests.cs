/*
 * These xUnit tests exercise the parts of OscilloscopeBase that need no window: device-name and
 * address conversion, data-type checks, INI and CSV file access, localized exceptions, language
 * mapping, scope-channel buffering, command requery and culture switching. Most tests build the
 * object under test directly and compare its output with fixed expected values. File tests write a
 * uniquely named temporary file and delete it in a finally block. The channel tests skip
 * ScopeChannel's constructor and read its private point buffers by reflection. The culture test
 * changes static state and restores it before it ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.Common;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.General;
using OscilloscopeBase.Helper;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.Mvvm;
using OscilloscopeBase.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The window-free jobs of OscilloscopeBase (003).
    /// </summary>
    public class OscilloscopeBaseTests
    {
        /// <summary>
        /// Both converters hold the same AS300 address map.
        /// </summary>
        [Theory]
        [InlineData("X3.4", 0x6034u, true)]
        [InlineData("SM3", 0x4003u, true)]
        [InlineData("D100", 100u, false)]
        [InlineData("HC3", 0xFC03u, false)]
        [InlineData("U7", 0x80000007u, false)]
        public void AddressConverters_ConvertBothWays(string device, uint addr, bool isBit)
        {
            // Each row is checked both ways on both converters: the name gives the address, and
            // the address gives the name back through the bit or word lookup that isBit selects.
            DeviceAddressConverter converter = new DeviceAddressConverter();
            AS300DevAddrConverter as300 = new AS300DevAddrConverter();

            Assert.Equal(addr, converter.DeviceToAddress(device));
            Assert.Equal(device, isBit ? converter.AddressToBitDevice(addr) : converter.AddressToWordDevice(addr));
            Assert.Equal(addr, as300.DeviceToAddress(device));
            Assert.Equal(device, isBit ? as300.AddressToBoolDevice(addr) : as300.AddressToValueDevice(addr));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("X1.16")]
        [InlineData("Q5")]
        [InlineData("D")]
        public void DeviceAddressConverter_RejectsIllegalNames(string device)
        {
            // The rows cover a null name, a dot index of 16, an unknown prefix and a prefix with
            // no number; each must be refused.
            Assert.False(new DeviceAddressConverter().IsLegalDeviceName(device));
        }

        /// <summary>
        /// Ranges are inclusive: start through start + Length.
        /// </summary>
        [Theory]
        [InlineData("M8192", true)]
        [InlineData("M8193", false)]
        [InlineData("X63.15", true)]
        [InlineData("X64.1", false)]
        [InlineData("X1.16", false)]
        [InlineData("D30001", false)]
        [InlineData("Q5", false)]
        public void AS300DevAddrConverter_ChecksRanges(string device, bool legal)
        {
            // M8192 passes but M8193 fails, and X63.15 passes but X64.1 fails, so each range ends
            // exactly at its last listed name; X1.16 fails on its dot part alone.
            Assert.Equal(legal, new AS300DevAddrConverter().IsLegalDeviceName(device));
        }

        [Fact]
        public void AS300DevAddrConverter_AddressOutsideEveryRangeGivesNull()
        {
            AS300DevAddrConverter converter = new AS300DevAddrConverter();

            // Addresses that fall in no range make both lookups return null rather than throw.
            Assert.Null(converter.AddressToBoolDevice(0x3000));
            Assert.Null(converter.AddressToValueDevice(0xC801));
        }

        /// <summary>
        /// A converter without a can-dot table still converts plain names and refuses unknown ones.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DevAddrConverter_WithoutCanDotTableConvertsPlainNames(bool emptyTable)
        {
            // Both a null table and an empty table are tried, so neither form of "no can-dot
            // devices" may break lookup of the plain M names.
            PlainConverter converter = new PlainConverter(emptyTable ? new StartingAddrDevPairCanDot[0] : null);

            // M5 sits 5 places past the M start of 0x1000, giving 0x1005.
            Assert.Equal(0x1005u, converter.DeviceToAddress("M5"));
            Assert.False(converter.IsLegalDeviceName("Q5"));
        }

        [Theory]
        [InlineData("m5", SampleSrcDataTypes.Type_Bit)]
        [InlineData("D1.2", SampleSrcDataTypes.Type_Bit)]
        [InlineData("T5", SampleSrcDataTypes.Type_BitAndWord)]
        [InlineData(" D100 ", SampleSrcDataTypes.Type_Word)]
        public void DeviceDataTypeChecker_ChecksSampleSourceType(string device, SampleSrcDataTypes expected)
        {
            // The rows show that the prefix is matched without regard to case and that surrounding
            // spaces are ignored; a word with a bit index (D1.2) counts as a bit source, and T
            // counts as both bit and word.
            Assert.Equal(expected, new DeviceDataTypeChecker().ChkDataType(device));
        }

        [Theory]
        [InlineData("T5", IspSoftDataTypes.TIMER)]
        [InlineData("C5", IspSoftDataTypes.COUNTER)]
        [InlineData("HC5", IspSoftDataTypes.HCOUNTER)]
        [InlineData("M5", IspSoftDataTypes.BOOL)]
        [InlineData("D5", IspSoftDataTypes.DWORD)]
        public void DeviceDataTypeChecker_GivesIspDataType(string device, string expected)
        {
            Assert.Equal(expected, new DeviceDataTypeChecker().GetDataTypeByDeviceName(device));
        }

        [Fact]
        public void DeviceDataTypeChecker_UnknownDeviceThrows()
        {
            // Assert.Throws needs the exact type, so the checker must throw System.Exception
            // itself and not a subclass.
            Assert.Throws<Exception>(() => new DeviceDataTypeChecker().ChkDataType("Q5"));
        }

        [Fact]
        public void RWIniFile_ReadsProjectIni()
        {
            // A blank line separates the two sections, and the DRIVER_NAME line has spaces around
            // the '=' and after the value.
            string iniFile = WriteTempFile(".ini",
                "[PRJ_DATA]", "LANG=ENG", "", "[COM_MAN]", "DRIVER_NAME = AS300 ", "DRIVER_ID=0", "TARGET_IP=127.0.0.1");
            try
            {
                RWIniFile ini = new RWIniFile();

                Assert.Equal("ENG", ini.ReadValue("PRJ_DATA", "LANG", iniFile));
                // The spaces around the '=' and after the value are stripped from the result.
                Assert.Equal("AS300", ini.ReadValue("COM_MAN", "DRIVER_NAME", iniFile));
                Assert.Equal("127.0.0.1", ini.ReadValue("COM_MAN", "TARGET_IP", iniFile));
                // A key is looked up only inside its own section, and a key that is absent, or a
                // file that does not exist, gives an empty string rather than null or an
                // exception.
                Assert.Equal("", ini.ReadValue("PRJ_DATA", "TARGET_IP", iniFile));
                Assert.Equal("", ini.ReadValue("COM_MAN", "LANG", iniFile + ".missing"));
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void RWIniFile_WritesNewFileSectionAndKey()
        {
            // The file is not created beforehand, so the first WriteValue has to create it.
            string iniFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                RWIniFile ini = new RWIniFile();
                ini.WriteValue("FileDialogPathNote", "A", "1", iniFile);
                ini.WriteValue("Other", "A", "2", iniFile);
                ini.WriteValue("FileDialogPathNote", "B", "3", iniFile);
                ini.WriteValue("FileDialogPathNote", "A", "4", iniFile);

                // Sections keep the order in which they were first written, a new key is appended
                // to its own section even after another section follows, an existing key is
                // replaced in place, and pairs are written as key=value with no spaces.
                Assert.Equal(new[] { "[FileDialogPathNote]", "A=4", "B=3", "[Other]", "A=2" }, File.ReadAllLines(iniFile));
                Assert.Equal("4", ini.ReadValue("FileDialogPathNote", "A", iniFile));
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void RWCsvFile_ReadsPtgRowsWithoutHeader()
        {
            string ptgFile = WriteTempFile(".ptg", "No,Symbol,Address,Type,Init,Comment", "1,Start,M5,BOOL,,Start key", "2,Speed,D100,WORD,,");
            try
            {
                var rows = new RWCsvFile().ReadValues(ptgFile);

                // The header row is skipped, so three lines give two rows.
                Assert.Equal(2, rows.Count);
                // The empty Init field comes back as an empty string, so each row keeps all six
                // columns.
                Assert.Equal(new[] { "1", "Start", "M5", "BOOL", "", "Start key" }, rows[0]);
                Assert.Equal("D100", rows[1][2]);
            }
            finally
            {
                File.Delete(ptgFile);
            }
        }

        [Fact]
        public void RWCsvFile_HeaderOnlyGivesNull()
        {
            string ptgFile = WriteTempFile(".ptg", "No,Symbol,Address,Type,Init,Comment");
            try
            {
                // With no data rows the reader returns null, not an empty list.
                Assert.Null(new RWCsvFile().ReadValues(ptgFile));
            }
            finally
            {
                File.Delete(ptgFile);
            }
        }

        [Fact]
        public void ScopeApException_TracerKeyWithArgsGivesTracerText()
        {
            ScopeApException ex = new ScopeApException(ScopeDTracerLangMsgKey.Msg_MaxMonitorDeviceNum, new[] { "20" });

            Assert.NotEmpty(ex.MsgInCurrentLanguage);
            // The tracer resource string is formatted with the given arguments, here "20".
            Assert.Equal(string.Format(Prj_DataTracer.Properties.Language.Msg_MaxMonitorDeviceNum, "20"), ex.MsgInCurrentLanguage);
            // LangMsgKey holds the key as a number that casts back to the tracer enum.
            Assert.Equal(ScopeDTracerLangMsgKey.Msg_MaxMonitorDeviceNum, (ScopeDTracerLangMsgKey)ex.LangMsgKey);
        }

        [Fact]
        public void ScopeApException_LoggerKeyGivesLoggerText()
        {
            ScopeApException ex = new ScopeApException(ScopeDLoggerLangMsgKey.Msg_Connection_Error);

            Assert.NotEmpty(ex.MsgInCurrentLanguage);
            // A logger key resolves from the logger's resource file, not the tracer's.
            Assert.Equal(Prj_DataLogger.Properties.Language.Msg_Connection_Error, ex.MsgInCurrentLanguage);
        }

        /// <summary>
        /// Plain text matches no key, so the tracer's catch of DownloadSampleParam rethrows it.
        /// </summary>
        [Fact]
        public void ScopeApException_PlainTextIsGivenText()
        {
            ScopeApException ex = new ScopeApException("Not Recognized function code = {0}", "0x42A2");

            Assert.Equal("Not Recognized function code = 0x42A2", ex.MsgInCurrentLanguage);
            // With no arguments the text is kept literally, so "{0}" is not formatted away.
            Assert.Equal("{0} as is", new ScopeApException("{0} as is").MsgInCurrentLanguage);
            // The key stored for plain text matches no tracer key.
            Assert.False(Enum.IsDefined(typeof(ScopeDTracerLangMsgKey), ex.LangMsgKey));
        }

        [Theory]
        [InlineData("CHT", "zh-TW")]
        [InlineData("chs", "zh-CN")]
        [InlineData("ENG", "en-US")]
        [InlineData("POL", "pl-PL")]
        [InlineData("SPN", "es-ES")]
        [InlineData(null, "zh-TW")]
        public void ConfigFromISP_MapsIspLanguageToCulture(string ispLanguage, string culture)
        {
            // "chs" in lower case still maps, so matching ignores case; a null language gives
            // zh-TW.
            Assert.Equal(culture, new ConfigFromISP() { IspLanguage = ispLanguage }.ScopeAppLang);
        }

        [Fact]
        public void ConfigFromISP_UnknownLanguageKeepsPreviousCulture()
        {
            ConfigFromISP config = new ConfigFromISP() { IspLanguage = "ENG" };
            Assert.Equal("en-US", config.ScopeAppLang);

            // "XYZ" is not a known code, so the culture set by the earlier ENG assignment is kept.
            config.IspLanguage = "XYZ";
            Assert.Equal("en-US", config.ScopeAppLang);
        }

        /// <summary>
        /// Past 650 dots only every 10th is drawn, also once the raw buffer is full.
        /// </summary>
        [Fact]
        public void ScopeChannel_LongRecordingKeepsDrawing()
        {
            ScopeChannel channel = NewParentChannel();
            // Dots are added with values 0 to 699; the X values that come back count the dots from
            // 1 to 700.
            for (int i = 0; i < 700; i++)
                channel.AddOneDot(i);

            // The drawn buffer ends at 691 while the raw buffer ends at 700, so dots are thinned
            // beyond that point while raw dots are still stored.
            Assert.Equal(691, Buffer(channel, "points").Last().X);
            Assert.Equal(700, Buffer(channel, "rawPoints").Last().X);
        }

        [Fact]
        public void ScopeChannel_RedrawPastShortRangeKeepsTheCounter()
        {
            ScopeChannel channel = NewParentChannel();
            // The three points are at X 40000 to 40002, already far beyond the short range.
            channel.Redraw(Enumerable.Range(40000, 3).Select(x => new Point(x, 1)).ToList());

            // Past 16384 dots only every 50th is drawn.
            Assert.True(channel.MaxCapacityIsFull);
            // Only the first of the three points is drawn, which shows the dot counter was carried
            // on from the redrawn X values instead of restarting.
            Assert.Equal(new double[] { 40000 }, Buffer(channel, "points").Select(p => p.X));
        }

        /// <summary>
        /// Two controls bound with different parameters query again on each change; that settles.
        /// </summary>
        [Fact]
        public void DelegateCommand_RequeryWithTwoParametersSettles()
        {
            DelegateCommand command = new DelegateCommand(p => { }, p => p != null);
            int raised = 0;
            // The handler calls CanExecute again with both parameters, the same way two bound
            // controls would; the counter above 10 stops the test from looping forever if each
            // call raised the event again.
            command.CanExecuteChanged += (s, e) =>
            {
                if (++raised > 10)
                    return;
                command.CanExecute("a");
                command.CanExecute(null);
            };

            Assert.True(command.CanExecute("a"));
            Assert.False(command.CanExecute(null));
            // The two queries give different answers, yet the event is raised only once, so
            // switching between the parameters does not raise it again.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void CulturesHelper_CultureChangeReachesAnInstanceCultureProperty()
        {
            InstanceCultureResx resx = new InstanceCultureResx();
            // The helper is given the instance whose Culture property it must update; the object
            // itself is not kept.
            new CulturesHelper(resx);
            CultureInfo culture = CultureInfo.GetCultureInfo("en-GB");
            // The culture is added to the shared supported list before it is set, and the finally
            // block resets CurrentCulture and removes it so that no other test sees this static
            // state.
            CulturesHelper.SupportedCultures.Add(culture);
            try
            {
                CulturesHelper.CurrentCulture = culture;
                Assert.Same(culture, resx.Culture);
            }
            finally
            {
                CulturesHelper.CurrentCulture = null;
                CulturesHelper.SupportedCultures.Remove(culture);
            }
        }

        [Fact]
        public void Language_FormatCanBeSetBeforeAnyInstance()
        {
            // SetFormat is static, so a Language created afterwards reports that format.
            Language.SetFormat(Language.LanguageType.en_us);

            Assert.Equal(Language.LanguageType.en_us, new Language("Missing").Format);
        }

        /// <summary>
        /// A parent channel on the integer axis, made without its constructor, which needs a plotter
        /// (a WPF control the test host cannot create); only its two point buffers are set.
        /// </summary>
        private static ScopeChannel NewParentChannel()
        {
            // GetUninitializedObject creates the object without running any constructor, so every
            // field stays at its default until the loop fills the two buffers, each with
            // MONITOR_DOT_COUNT slots.
            ScopeChannel channel = (ScopeChannel)RuntimeHelpers.GetUninitializedObject(typeof(ScopeChannel));
            foreach (string name in new[] { "points", "rawPoints" })
                typeof(ScopeChannel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(channel, new RingArray<Point>(ScopeChannel.MONITOR_DOT_COUNT));
            return channel;
        }

        private static RingArray<Point> Buffer(ScopeChannel channel, string name)
        {
            // Reads a private buffer field by name; the name must match the field in ScopeChannel
            // exactly.
            return (RingArray<Point>)typeof(ScopeChannel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channel);
        }

        /// <summary>
        /// A plain object exposing only a settable Culture property, used as the target for the
        /// culture update.
        /// </summary>
        private class InstanceCultureResx
        {
            public CultureInfo Culture { get; set; }
        }

        /// <summary>
        /// Bit devices M0-M100 at 0x1000, no value tables; the can-dot table as given.
        /// </summary>
        private class PlainConverter : DevAddrConverterBase
        {
            private readonly StartingAddrDevPairCanDot[] canDot;

            public PlainConverter(StartingAddrDevPairCanDot[] canDot)
            {
                this.canDot = canDot;
            }

            protected override StartingAddrDevPairBase[] GetBoolStartingAddrDevDef()
            {
                // With inclusive ranges, a Length of 100 covers M0 through M100.
                return new[] { new StartingAddrDevPairBase { DeviceName = "M", StartAddrWithoutDot = 0x1000, Length = 100 } };
            }

            protected override StartingAddrDevPairCanDot[] GetValueCanDotStartingAddrDevDef()
            {
                return canDot;
            }

            protected override StartingAddrDevPairBase[] GetValueStartingAddrDevDef()
            {
                // Null here, and in the next override, means the converter has no word or
                // bit-and-word devices.
                return null;
            }

            protected override StartingAddrDevPairBase[] GetBoolAndValueStartingAddrDevDef()
            {
                return null;
            }
        }

        private static string WriteTempFile(string extension, params string[] lines)
        {
            // A GUID file name keeps tests from colliding on one path; the caller is responsible
            // for deleting the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
