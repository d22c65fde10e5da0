/*
 * Drives each Data Logger protocol job against the controller at ScopeComMgr.ComMgrServerPort,
 * which the shared ControllerFixture sets before these tests run. Every exchange opens a fresh
 * ScopeComMgr, sends one request packet, reads one reply and closes the link. Act wraps the state
 * job (0000). Download stops the logger, then sends the devices (0001) and the sampling config
 * (0002) in that order. Record adds a recording run and waits until the logger stops by itself.
 * All tests in the "Controller" collection share one controller and do not run in parallel, so
 * each test first stops the logger and does not depend on the state an earlier test left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ControllerStandIn;
using OscilloscopeBase.Communication;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.General;
using Prj_DataLogger.Model;
using Xunit;
using State = Prj_DataLogger.Model.DataLoggerProtocol.LoggerActionOrState;

namespace Tests
{
    /// <summary>
    /// The Data Logger's protocol jobs against the controller stand-in, each exchanged as DataLogger
    /// does it: build the request, send it through a ScopeComMgr, parse the reply.
    /// </summary>
    [Collection("Controller")]
    public class DataLoggerTests
    {
        /////****** Private Varibales ******/////
        private readonly DataLoggerProtocol dlp = new DataLoggerProtocol();

        [Fact]
        public void StateAct_StartsRecordingAndReportsStopWithRecordCountWhenFull()
        {
            // Five sample points mean the logger fills after five samples and stops by itself.
            // WaitForStop then observes that stop.
            Download(new uint[] { 3 }, new uint[] { 101 }, null, Config(10, 5, 0));

            // The state job answers with the state the logger entered, so the reply's LoggerState
            // equals the requested action.
            Assert.Equal(State.ActSt_RecordingMode, Act(State.ActSt_RecordingMode).LoggerState);
            DataLoggerProtocol.LoggerInfo info = WaitForStop();
            Assert.Equal(State.ActSt_Stop, info.LoggerState);
            // Once the logger has stopped because it is full, RecordCount equals the configured
            // SamplingDotCount.
            Assert.Equal(5, info.RecordCount);
        }

        [Fact]
        public void DeviceNumbers_DownloadedAreUploaded()
        {
            // 0x80000007 has bit 31 set. It must come back as the same uint, and each list must
            // keep its order through the download and upload.
            uint[] bits = { 0x6034, 3 }, words = { 100, 0x80000007 }, reals = { 200 };
            Download(bits, words, reals, Config(10, 5, 0));

            uint[] upBits = null, upWords = null, upReals = null;
            // The three arrays are filled by ref and start null. A list that is missing from the
            // reply therefore fails the equality against the downloaded one.
            dlp.ParseFunc42xxAct0003Resp(Exchange(dlp.GenFunc42xxAct0003ReqPacket()), ref upBits, ref upWords, ref upReals);
            Assert.Equal(bits, upBits);
            Assert.Equal(words, upWords);
            Assert.Equal(reals, upReals);
        }

        [Fact]
        public void SamplingConfig_DownloadedIsUploaded()
        {
            // Ring buffer option 1, cast to UseRingBuffer, is expected to read back as
            // KeepOnSamplingEvenIfMemoryCardFull.
            LoggerSamplingConfig config = Config(250, 77, 1);
            Download(new uint[] { 3 }, null, null, config);

            LoggerSamplingConfig uploaded = dlp.ParseFunc42xxAct0004Resp(Exchange(dlp.GenFunc42xxAct0004ReqPacket()));
            // CompareTo must return 0 for the uploaded config. The next line also checks the ring
            // buffer option by name.
            Assert.Equal(0, config.CompareTo(uploaded));
            Assert.Equal(LoggerSamplingConfig.UseRingBuffer.KeepOnSamplingEvenIfMemoryCardFull, uploaded.RingBufferConfig);
        }

        /// <summary>
        /// 40 records come in two batches; DataLogger repeats the request while records remain.
        /// </summary>
        [Fact]
        public void Records_UploadedPerDeviceIndexUntilNoneRemain()
        {
            // The bit device is index 0, the word device index 1 and the real device index 2. The
            // UploadRecords calls below follow that order.
            Record(new uint[] { 3 }, new uint[] { 101 }, 40, new uint[] { 202 });
            // Starting the upload reports how many records are ready, here all 40.
            Assert.Equal(40, Act(State.Act_StartToUploadRecords).RecordCount);

            Assert.Equal(Enumerable.Range(0, 40).Select(i => StandInServer.BitSample(3, i)),
                UploadRecords<bool>(0, DeviceInfo.DeviceDataType.Type_Bit));
            Assert.Equal(Enumerable.Range(0, 40).Select(i => StandInServer.ValueSample(101, i)),
                UploadRecords<int>(1, DeviceInfo.DeviceDataType.Type_Word));
            // UploadRecords<float> unboxes each real as float. The expected values are therefore
            // ValueSample cast to float.
            Assert.Equal(Enumerable.Range(0, 40).Select(i => (float)StandInServer.ValueSample(202, i)),
                UploadRecords<float>(2, DeviceInfo.DeviceDataType.Type_Real));
        }

        [Fact]
        public void FirstRecordTime_IsWhenRecordingStarted()
        {
            // The lower bound lies one second before recording starts, which gives the reported
            // time that much slack. The upper bound is taken after the reply arrives.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Record(new uint[] { 3 }, null, 5);

            DateTime first = dlp.ParseFunc42xxAct0006Resp(Exchange(dlp.GenFunc42xxAct0006ReqPacket()));
            Assert.InRange(first, before, DateTime.Now);
        }

        [Fact]
        public void AutoMode_CurrentValuesComeInBitWordRealLists()
        {
            // There are two bit devices, one word device and one real device. Each 0007 poll
            // returns the current value of all of them at once.
            Download(new uint[] { 1, 2 }, new uint[] { 300 }, new uint[] { 400 }, Config(10, 5, 0));
            Assert.Equal(State.ActSt_AutoMode, Act(State.ActSt_AutoMode).LoggerState);

            // Two consecutive polls are expected to yield sample index 0 and then sample index 1
            // for every device.
            for (int index = 0; index < 2; index++)
            {
                bool[] bits = null;
                int[] words = null;
                float[] reals = null;
                dlp.ParseFunc42xxAct0007Resp(Exchange(dlp.GenFunc42xxAct0007ReqPacket()), ref bits, ref words, ref reals);
                Assert.Equal(new[] { StandInServer.BitSample(1, index), StandInServer.BitSample(2, index) }, bits);
                Assert.Equal(new[] { StandInServer.ValueSample(300, index) }, words);
                Assert.Equal(new[] { (float)StandInServer.ValueSample(400, index) }, reals);
            }
            // Leaves the logger stopped for the next test on the shared controller.
            Act(State.ActSt_Stop);
        }

        [Fact]
        public void MemoryCardWrite_ReportsWritingThenStop()
        {
            Record(new uint[] { 3 }, null, 5);
            Act(State.Act_StartToUploadRecords);

            // The memory card write is issued after the upload has started. It answers
            // WriteToMemoryCard at once, and WaitForStop sees Stop once the write ends.
            Assert.Equal(State.ActSt_WriteToMemoryCard, Act(State.ActSt_WriteToMemoryCard).LoggerState);
            Assert.Equal(State.ActSt_Stop, WaitForStop().LoggerState);
        }

        /// <summary>
        /// An exception reply throws the logger's text for its code; 0x8203 names the limit of 20.
        /// </summary>
        [Theory]
        [InlineData(21, 10, 5, "Device count is out of range! Max number is 20.")]
        [InlineData(1, 0, 5, "Sample period is out of range!")]
        [InlineData(1, 10, 0, "Total sample points is out of range!")]
        public void ExceptionReply_ThrowsLoggerText(int devices, int period, int points, string text)
        {
            // With 21 word devices, the 0001 reply throws and the config is never sent. With one
            // device, the download passes and the 0002 reply rejects a period of 0 or a point
            // count of 0.
            Act(State.ActSt_Stop);
            ScopeApException ex = Assert.Throws<ScopeApException>(() =>
            {
                // The word devices are numbered 0 to devices−1. Only their count matters here.
                uint[] words = Enumerable.Range(0, devices).Select(i => (uint)i).ToArray();
                dlp.ParseFunc42xxAct0001Resp(Exchange(dlp.GenFunc42xxAct0001ReqPacket(null, words, null)));
                dlp.ParseFunc42xxAct0002Resp(Exchange(dlp.GenFunc42xxAct0002ReqPacket(Config(period, points, 0))));
            });
            Assert.Equal(text, ex.MsgInCurrentLanguage);
        }

        /////****** Private Functions ******/////
        private static byte[] Exchange(byte[] request)
        {
            // Each exchange opens its own manager and closes it after one reply, so no link is
            // kept between requests.
            ScopeComMgr comMgr = ScopeComMgr.GetUsbVirtualComMgr("AS300", "", "127.0.0.1", null);
            comMgr.SendReq(request);
            byte[] response = comMgr.GetResp();
            comMgr.Close();
            return response;
        }

        private DataLoggerProtocol.LoggerInfo Act(State action)
        {
            return dlp.ParseFunc42xxAct0000Resp(Exchange(dlp.GenFunc42xxAct0000ReqPacket(action)));
        }

        /// <summary>
        /// The arguments are narrowed to ushort and the int is cast to the enum without a check.
        /// This lets the refusal cases build a period or point count of 0.
        /// </summary>
        private static LoggerSamplingConfig Config(int period, int points, int ringBuffer)
        {
            return new LoggerSamplingConfig { SamplingPeriod = (ushort)period, SamplingDotCount = (ushort)points,
                RingBufferConfig = (LoggerSamplingConfig.UseRingBuffer)ringBuffer };
        }

        /// <summary>
        /// Stops the logger, then downloads devices and config as DataLogger.DownloadAllConfig does.
        /// </summary>
        private void Download(uint[] bits, uint[] words, uint[] reals, LoggerSamplingConfig config)
        {
            Act(State.ActSt_Stop);
            dlp.ParseFunc42xxAct0001Resp(Exchange(dlp.GenFunc42xxAct0001ReqPacket(bits, words, reals)));
            dlp.ParseFunc42xxAct0002Resp(Exchange(dlp.GenFunc42xxAct0002ReqPacket(config)));
        }

        /// <summary>
        /// Records the given number of samples at 1 ms and waits until the full logger stops.
        /// </summary>
        private void Record(uint[] bits, uint[] words, int points, uint[] reals = null)
        {
            // A period of 1 keeps the run short, and the point count decides when the logger is
            // full.
            Download(bits, words, reals, Config(1, points, 0));
            Act(State.ActSt_RecordingMode);
            Assert.Equal(State.ActSt_Stop, WaitForStop().LoggerState);
        }

        private DataLoggerProtocol.LoggerInfo WaitForStop()
        {
            // Polls at most 31 times, 100 ms apart, which is about three seconds. It returns the
            // last state even if that state is not Stop, and leaves the caller's assertion to
            // fail.
            DataLoggerProtocol.LoggerInfo info = Act(State.Act_GetLoggerState);
            for (int i = 0; i < 30 && info.LoggerState != State.ActSt_Stop; i++)
            {
                Thread.Sleep(100);
                info = Act(State.Act_GetLoggerState);
            }
            return info;
        }

        private List<T> UploadRecords<T>(int deviceIndex, DeviceInfo.DeviceDataType type)
        {
            List<object> records = new List<object>();
            // The request is built once and resent unchanged. The remain value of each reply
            // decides whether another batch is requested.
            byte[] request = dlp.GenFunc42xxAct0005ReqPacket((ushort)deviceIndex);
            int remain;
            do
            {
                bool[] bits = null;
                int[] words = null;
                float[] reals = null;
                // remain is reset before each parse, so a count left from the previous batch
                // cannot keep the loop going.
                remain = 0;
                dlp.ParseFunc42xxAct0005Resp(Exchange(request), type, ref bits, ref words, ref reals, ref remain);
                // Only the array that matches the type is filled. Boxing its values into one
                // object list lets one method serve bool, int and float, and Cast<T> unboxes them
                // at the end.
                records.AddRange(bits != null ? bits.Cast<object>() : words != null ? words.Cast<object>() : reals.Cast<object>());
            } while (remain > 0);
            return records.Cast<T>().ToList();
        }
    }
}
