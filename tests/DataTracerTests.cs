/*
 * Runs the Data Tracer's protocol jobs against the controller at ScopeComMgr.ComMgrServerPort, and
 * also checks the project-file reader and how ScopeComMgr releases its links. Act sends the 8000
 * state job and returns the state from the reply. Download stops the tracer, then sends the
 * devices (8001) and the sampling config (8002). WaitForTrigger polls the state until
 * St_IsTriggered. BitCondition and Numeric build trigger conditions for Config, which fixes the
 * trigger position at 1. One test reads /proc/net/tcp and so needs a Linux host. Another points
 * ScopeComMgr at its own listener and restores the shared port in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using ControllerStandIn;
using OscilloscopeBase.Communication;
using OscilloscopeBase.CustomizedException;
using Prj_DataTracer.Model;
using Xunit;
using State = Prj_DataTracer.Model.DataTracerProtocol.TracerActionOrState;
using DataType = OscilloscopeBase.General.DeviceInfo.DeviceDataType;
using Bit = Prj_DataTracer.Model.TracerTriggerCondition.BitTypeCondition;
using Op = Prj_DataTracer.Model.TracerTriggerCondition.NumericCompareOp;

namespace Tests
{
    /// <summary>
    /// The Data Tracer's protocol jobs against the controller stand-in, each exchanged as DataTracer
    /// does it: build the request, send it through a ScopeComMgr, parse the reply.
    /// </summary>
    [Collection("Controller")]
    public class DataTracerTests
    {
        /////****** Private Varibales ******/////
        private readonly DataTracerProtocol dtp = new DataTracerProtocol();
        /// <summary>
        /// Device index 0 is bit 3, index 1 is word 150 and index 2 is real 250. The batch test
        /// reads them in that order.
        /// </summary>
        private static readonly uint[] Bits = { 3 }, Words = { 150 }, Reals = { 250 };

        [Fact]
        public void StateAct_RunsTriggerModeUntilTriggeredAndAutoModeAndStops()
        {
            // BitOn puts an ON condition on register index 0, which is bit device 3 here.
            Download(Bits, Words, Reals, BitOn());

            // Each switch is checked by its own reply, because the state job answers with the
            // state the tracer entered.
            Assert.Equal(State.ActSt_TriggerModeRun, Act(State.ActSt_TriggerModeRun));
            // WaitForTrigger allows about three seconds for the trigger to occur.
            Assert.Equal(State.St_IsTriggered, WaitForTrigger());
            Assert.Equal(State.ActSt_AutoModeRun, Act(State.ActSt_AutoModeRun));
            Assert.Equal(State.ActSt_Stop, Act(State.ActSt_Stop));
        }

        [Fact]
        public void DeviceNumbers_DownloadedAreUploaded()
        {
            uint[] bits = { 0x6034, 3 }, words = { 100, 0x80000007 }, reals = { 200 };
            Download(bits, words, reals, BitOn());

            uint[] upBits = null, upWords = null, upReals = null;
            dtp.ParseFunc42xxAct8003Resp(Exchange(dtp.GenFunc42xxAct8003ReqPacket()), ref upBits, ref upWords, ref upReals);
            Assert.Equal(bits, upBits);
            Assert.Equal(words, upWords);
            Assert.Equal(reals, upReals);
        }

        /// <summary>
        /// An uploaded config equal to the page's one is what keeps the "configs differ" prompt away.
        /// </summary>
        [Theory]
        [InlineData(DataType.Type_Bit, 3, 0f, 0f)]
        [InlineData(DataType.Type_Word, 4, -5f, 300f)]
        [InlineData(DataType.Type_DWord, 0, -70000f, 0f)]
        [InlineData(DataType.Type_Real, 5, -1.5f, 2.25f)]
        public void SamplingConfig_DownloadedIsUploadedAndComparesEqual(DataType type, int op, float a, float b)
        {
            // Bit rows pass op as a BitTypeCondition. Numeric rows pass it as a NumericCompareOp,
            // with the two floats widened to double. Every row uses register index 2, whatever the
            // condition's type.
            TracerSamplingConfig config = Config(250, 2, type == DataType.Type_Bit ? BitCondition((Bit)op) : Numeric(type, op, a, b));
            Download(Bits, Words, Reals, config);

            TracerSamplingConfig uploaded = dtp.ParseFunc42xxAct8004Resp(Exchange(dtp.GenFunc42xxAct8004ReqPacket()));
            // Negative operands such as -70000 and fractions such as -1.5 and 2.25 must survive
            // the download and upload for CompareTo to return 0.
            Assert.Equal(0, config.CompareTo(uploaded));
        }

        /// <summary>
        /// The trigger condition's settings text reads back equal, also where the decimal
        /// separator is a comma.
        /// </summary>
        [Fact]
        public void TriggerCondition_SettingsTextReadsBackEqualInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes -1.5 as "-1,5". The settings text must still read back equal, and the
            // finally block restores the culture for later tests on this thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TracerTriggerCondition condition = Numeric(DataType.Type_Real, 4, -1.5, 2.25);
                // The text from ToString is fed to GetInstanceFromIniConfig. A CompareTo result of
                // 0 means the type, the operator and both operands all came back.
                Assert.Equal(0, condition.CompareTo(TracerTriggerCondition.GetInstanceFromIniConfig(condition.ToString())));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConfigComparison_EveryFieldButRegisterNameCounts()
        {
            // make builds a new base config on every call. Each change below is therefore applied
            // to its own copy and compared against an untouched one.
            Func<TracerSamplingConfig> make = () => Config(10, 1, Numeric(DataType.Type_Word, 1, 2, 0));
            TracerSamplingConfig named = make();
            // RegisterName differs here, but CompareTo still returns 0.
            named.RegisterName = "D150";
            Assert.Equal(0, make().CompareTo(named));

            // Each entry alters one thing: the trigger position, the period, the register index,
            // or the condition's type, operator, first operand, second operand, or its bit kind
            // instead of numeric.
            var changes = new List<Action<TracerSamplingConfig>>
            {
                c => c.TriggerPosition = 2,
                c => c.SamplingPeriod = 11,
                c => c.RegisterIndex = 2,
                c => c.TriggerCondition = Numeric(DataType.Type_DWord, 1, 2, 0),
                c => c.TriggerCondition = Numeric(DataType.Type_Word, 0, 2, 0),
                c => c.TriggerCondition = Numeric(DataType.Type_Word, 1, 3, 0),
                c => c.TriggerCondition = Numeric(DataType.Type_Word, 1, 2, 1),
                c => c.TriggerCondition = BitCondition(Bit.OFF),
            };
            foreach (Action<TracerSamplingConfig> change in changes)
            {
                TracerSamplingConfig other = make();
                change(other);
                // An unequal config yields -1, and so does null.
                Assert.Equal(-1, make().CompareTo(other));
            }
            Assert.Equal(-1, make().CompareTo(null));
        }

        [Fact]
        public void TriggeredRecords_ComeInBatchesUntilNoneRemain()
        {
            Download(Bits, Words, Reals, BitOn());
            Act(State.ActSt_TriggerModeRun);
            Assert.Equal(State.St_IsTriggered, WaitForTrigger());

            DataType[] types = { DataType.Type_Bit, DataType.Type_Word, DataType.Type_Real };
            for (ushort index = 0; index < types.Length; index++)
            {
                var values = new List<double>();
                // remaining starts at 1 so the loop runs at least once. After that, each reply's
                // remaining count decides whether to ask again.
                int batches = 0, remaining = 1, count = 0;
                while (remaining > 0)
                {
                    bool[] bits = null; int[] words = null; float[] reals = null;
                    // The parse returns the number of values in this batch. The running sum must
                    // match the number of values collected.
                    count += dtp.ParseFunc42xxAct8005Resp(Exchange(dtp.GenFunc42xxAct8005ReqPacket(index)), types[index],
                                                          ref bits, ref words, ref reals, ref remaining);
                    batches++;
                    // Bits become 1 or 0, so all three types fit in one list of doubles.
                    if (bits != null) foreach (bool v in bits) values.Add(v ? 1 : 0);
                    if (words != null) foreach (int v in words) values.Add(v);
                    if (reals != null) foreach (float v in reals) values.Add(v);
                }
                // More than one batch shows that the request is repeated while records remain.
                Assert.True(batches > 1);
                Assert.Equal(values.Count, count);
                // Value i must be sample i of that device. That is BitSample of bit 3 for index 0,
                // and ValueSample of word 150 or real 250 for indexes 1 and 2.
                for (int i = 0; i < values.Count; i++)
                    Assert.Equal(index == 0 ? (StandInServer.BitSample(Bits[0], i) ? 1 : 0)
                                 : StandInServer.ValueSample(index == 1 ? Words[0] : Reals[0], i), values[i]);
            }
        }

        [Fact]
        public void TriggeredTime_IsTheTimeOfTheTrigger()
        {
            Download(Bits, Words, Reals, BitOn());
            Act(State.ActSt_TriggerModeRun);
            WaitForTrigger();

            DateTime time = dtp.ParseFunc42xxAct8006Resp(Exchange(dtp.GenFunc42xxAct8006ReqPacket()));
            // The triggered time must lie at most five seconds before now. A time ahead of the
            // local clock fails the lower bound of 0.
            Assert.InRange((DateTime.Now - time).TotalSeconds, 0, 5);
        }

        [Fact]
        public void AutoMode_CurrentValuesOfEveryDeviceAtTheNextIndex()
        {
            // With two bit devices, each poll's bit array has two entries.
            Download(new uint[] { 3, 4 }, Words, Reals, BitOn());
            Act(State.ActSt_AutoModeRun);

            for (int index = 0; index < 2; index++)
            {
                bool[] bits = null; int[] words = null; float[] reals = null;
                dtp.ParseFunc42xxAct8007Resp(Exchange(dtp.GenFunc42xxAct8007ReqPacket()), ref bits, ref words, ref reals);
                Assert.Equal(new[] { StandInServer.BitSample(3, index), StandInServer.BitSample(4, index) }, bits);
                Assert.Equal(new[] { StandInServer.ValueSample(Words[0], index) }, words);
                Assert.Equal(new[] { (float)StandInServer.ValueSample(Reals[0], index) }, reals);
            }
            Act(State.ActSt_Stop);
        }

        /// <summary>
        /// A refusal comes back as plain-text ScopeApException with the tracer's own text, so
        /// DownloadAllConfig (which swallows only the page's period/position keys) passes it on.
        /// </summary>
        [Theory]
        [InlineData(21, 1, "Max number is 20!")]
        [InlineData(1, 101, "Trigger position is out of range!")]
        public void Refusal_IsScopeApExceptionWithTracerText(int deviceCount, int triggerPosition, string text)
        {
            // 21 devices are refused at 8001, before the config is sent. One device passes, and
            // then trigger position 101 is refused at 8002.
            Act(State.ActSt_Stop);
            TracerSamplingConfig config = BitOn();
            config.TriggerPosition = (ushort)triggerPosition;

            ScopeApException ex = Assert.Throws<ScopeApException>(() =>
            {
                dtp.ParseFunc42xxAct8001Resp(Exchange(dtp.GenFunc42xxAct8001ReqPacket(new uint[deviceCount], null, null)));
                dtp.ParseFunc42xxAct8002Resp(Exchange(dtp.GenFunc42xxAct8002ReqPacket(config)));
            });
            Assert.Equal(text, ex.MsgInCurrentLanguage);
            // The refusal has a LangMsgKey of -1. That value sets it apart from the keyed messages
            // that DownloadAllConfig swallows.
            Assert.Equal(-1, ex.LangMsgKey);
        }

        [Fact]
        public void Nak_IsScopeApExceptionWithConnectionError()
        {
            byte[] request = dtp.GenFunc42xxAct8000ReqPacket(State.Act_GetTracerState);
            // Flipping every bit of the request's last byte corrupts the request. The reply is
            // then expected to be turned into the connection error below.
            request[request.Length - 1] ^= 0xFF;

            ScopeApException ex = Assert.Throws<ScopeApException>(() => dtp.ParseFunc42xxAct8000Resp(Exchange(request)));
            Assert.Equal("Connection Error!", ex.MsgInCurrentLanguage);
        }

        /// <summary>
        /// The start reads the project path argument (no extension) as &lt;path&gt;.ini and &lt;path&gt;.ptg;
        /// DataTracer is made without its constructor, which needs a plotter and a running application.
        /// </summary>
        [Fact]
        public void ProjectFiles_ExampleIsReadAndAMissingOneIsReported()
        {
            // GetUninitializedObject runs no constructor and no field initializer. Only what
            // SetComMgrConfigAndDeviceTable sets can be read afterwards.
            DataTracer tracer = (DataTracer)RuntimeHelpers.GetUninitializedObject(typeof(DataTracer));
            string dir = AppContext.BaseDirectory;
            // Walks up from the output directory until a folder holding stubs/isp-project is
            // found. If none exists, dir eventually becomes null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "isp-project")))
                dir = Path.GetDirectoryName(dir);

            tracer.SetComMgrConfigAndDeviceTable(Path.Combine(dir, "stubs", "isp-project", "Example"));
            Assert.Equal(new[] { "AS300", "0", "127.0.0.1" }, new[] { tracer.IspConfig.DriverName, tracer.IspConfig.DriverID, tracer.IspConfig.PLC_IP });
            Assert.Equal("Pump_On M0 BOOL,Valve_Open Y0.1 BOOL,Speed D100 WORD,Count C5 COUNTER,Position D200 DWORD,Temperature D300 REAL,Level W10 INT",
                         string.Join(",", tracer.IspConfig.DeviceTable.Select(d => d.ID + " " + d.Addr + " " + d.DataType)));
            // Level, declared as W10 INT, is expected to be the only device flagged as an
            // auto-allocated register.
            Assert.Equal(new[] { "Level" }, tracer.IspConfig.DeviceTable.Where(d => d.IsAutoAllocRegister).Select(d => d.ID));

            // A project path with no files behind it raises the invalid-configuration text instead
            // of a file error.
            ScopeApException ex = Assert.Throws<ScopeApException>(() => tracer.SetComMgrConfigAndDeviceTable(Path.Combine(dir, "stubs", "isp-project", "Missing")));
            Assert.Equal("The project configuration file is invalid!", ex.MsgInCurrentLanguage);
        }

        /// <summary>
        /// The tracer and logger open a link per request, polling on every timer tick: closing
        /// one must leave no socket in TIME_WAIT, or the local ports run out.
        /// </summary>
        [Fact]
        public void StatePolling_LeavesNoSocketInTimeWait()
        {
            // Twenty polls, each opening and closing its own link.
            for (int i = 0; i < 20; i++)
                Act(State.Act_GetTracerState);

            // /proc/net/tcp shows ports as four uppercase hex digits after a colon. The port is
            // formatted the same way so it matches the address columns.
            string port = ":" + ScopeComMgr.ComMgrServerPort.ToString("X4");
            // Field 1 is the local address, field 2 the remote address and field 3 the state,
            // where 06 is TIME_WAIT. Header lines are skipped, and IPv6 sockets are checked as
            // well.
            Assert.DoesNotContain(File.ReadAllLines("/proc/net/tcp").Skip(1).Concat(File.ReadAllLines("/proc/net/tcp6").Skip(1))
                    .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)),
                f => (f[1].EndsWith(port) || f[2].EndsWith(port)) && f[3] == "06");
        }

        /// <summary>
        /// A poll whose reply never comes (the manager drops the link) throws, and the link is
        /// released even though the caller's Close is skipped.
        /// </summary>
        [Fact]
        public void StatePolling_ReleasesTheLinkWhenTheReplyFails()
        {
            // A bare listener takes the controller's place, so the test decides when the reply
            // fails.
            TcpListener manager = new TcpListener(IPAddress.Loopback, 0);
            manager.Start();
            // The shared port is saved here and restored in the finally block, so later tests
            // reach the fixture's controller again.
            int port = ScopeComMgr.ComMgrServerPort;
            ScopeComMgr.ComMgrServerPort = ((IPEndPoint)manager.LocalEndpoint).Port;
            try
            {
                ScopeComMgr comMgr = ScopeComMgr.GetUsbVirtualComMgr("AS300", "", "127.0.0.1", null);
                comMgr.SendReq(dtp.GenFunc42xxAct8000ReqPacket(State.Act_GetTracerState));
                using (Socket link = manager.AcceptSocket())
                {
                    // Closing the send side gives the client end of stream before any reply
                    // arrives. GetResp is expected to report this as an IOException.
                    link.Shutdown(SocketShutdown.Send);
                    Assert.Throws<IOException>(() => comMgr.GetResp());

                    // If the client has released its link, Receive soon returns 0 or fails with a
                    // reset. Only a timeout after two seconds means the link was left open.
                    link.ReceiveTimeout = 2000;
                    SocketError end = SocketError.Success;
                    try
                    {
                        while (link.Receive(new byte[256]) > 0) { }
                    }
                    catch (SocketException ex)
                    {
                        end = ex.SocketErrorCode;
                    }
                    Assert.NotEqual(SocketError.TimedOut, end);
                }
            }
            finally
            {
                ScopeComMgr.ComMgrServerPort = port;
                manager.Stop();
            }
        }

        /////****** Private Functions ******/////
        private byte[] Exchange(byte[] request)
        {
            ScopeComMgr comMgr = ScopeComMgr.GetUsbVirtualComMgr("AS300", "", "127.0.0.1", null);
            comMgr.SendReq(request);
            byte[] response = comMgr.GetResp();
            comMgr.Close();
            return response;
        }

        private State Act(State action)
        {
            return dtp.ParseFunc42xxAct8000Resp(Exchange(dtp.GenFunc42xxAct8000ReqPacket(action)));
        }

        private void Download(uint[] bits, uint[] words, uint[] reals, TracerSamplingConfig config)
        {
            Act(State.ActSt_Stop);
            dtp.ParseFunc42xxAct8001Resp(Exchange(dtp.GenFunc42xxAct8001ReqPacket(bits, words, reals)));
            dtp.ParseFunc42xxAct8002Resp(Exchange(dtp.GenFunc42xxAct8002ReqPacket(config)));
        }

        /// <summary>
        /// Polls at most 61 times, 50 ms apart, which is about three seconds. It returns the last
        /// state whether or not the trigger came.
        /// </summary>
        private State WaitForTrigger()
        {
            State state = Act(State.Act_GetTracerState);
            for (int i = 0; i < 60 && state != State.St_IsTriggered; i++)
            {
                Thread.Sleep(50);
                state = Act(State.Act_GetTracerState);
            }
            return state;
        }

        private static TracerSamplingConfig Config(ushort period, ushort registerIndex, TracerTriggerCondition condition)
        {
            // The trigger position is fixed at 1. Callers that need another position overwrite the
            // field afterwards.
            return new TracerSamplingConfig { SamplingPeriod = period, TriggerPosition = 1, RegisterIndex = registerIndex, TriggerCondition = condition };
        }

        private static TracerSamplingConfig BitOn()
        {
            return Config(10, 0, BitCondition(Bit.ON));
        }

        private static TracerTriggerCondition BitCondition(Bit condition)
        {
            TracerTriggerCondition c = new TracerTriggerCondition();
            c.SetBitTypeCondition(condition);
            return c;
        }

        private static TracerTriggerCondition Numeric(DataType type, int op, double a, double b)
        {
            TracerTriggerCondition c = new TracerTriggerCondition();
            // op is cast to NumericCompareOp without a check, so the tests choose operators by
            // number.
            c.SetNumericTypeCondition(type, (Op)op, a, b);
            return c;
        }
    }
}
