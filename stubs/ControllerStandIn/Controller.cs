// Stand-in for the controller behind the communication manager (not the real product): keeps the
// tracer's and the logger's downloaded devices, sampling config and run state, and answers the
// 0x42A1 request frames of DataTracerProtocol (actions 0x8000-0x8007) and DataLoggerProtocol
// (actions 0x0000-0x0007).
using System;
using System.Collections.Generic;

namespace ControllerStandIn
{
    /// <summary>
    /// Request: [seq u8][function u16][action u16][length u16][payload][checksum u16], the checksum
    /// being the two's complement of the byte sum before it. Reply: [check code u16][slave ID u8]
    /// [function u16][action u16][length u16][payload]; an exception reply has function 0xC2A1, the
    /// exception code in the action field and no payload; a NAK has the check code's top bit set.
    /// All fields high byte first.
    /// </summary>
    internal sealed class Controller
    {
        private const ushort FunctionCode = 0x42A1;
        private const int MaxDevices = 20;
        private const int Batch = 32;               // records per upload reply (bits come packed in one u32)
        private const int TraceLength = 100;        // samples per device in one trace
        private const int TriggerDelayMs = 200;     // "trigger mode run" reports triggered after this
        private const int CardWriteMs = 1000;       // memory-card write state lasts this long

        private static readonly Dictionary<ushort, string> Names = new Dictionary<ushort, string>
        {
            { 0x8000, "tracer state/act" }, { 0x8001, "tracer download devices" }, { 0x8002, "tracer download config" },
            { 0x8003, "tracer upload devices" }, { 0x8004, "tracer upload config" }, { 0x8005, "tracer upload records" },
            { 0x8006, "tracer triggered time" }, { 0x8007, "tracer current values" },
            { 0x0000, "logger state/act" }, { 0x0001, "logger download devices" }, { 0x0002, "logger download config" },
            { 0x0003, "logger upload devices" }, { 0x0004, "logger upload config" }, { 0x0005, "logger upload records" },
            { 0x0006, "logger first record time" }, { 0x0007, "logger current values" },
        };

        private sealed class ExceptionReply : Exception
        {
            public readonly ushort Code;
            public ExceptionReply(ushort code) { Code = code; }
        }

        private readonly object sync = new object();

        // Tracer: state 1 stop, 2 trigger mode run, 3 auto mode run, 4 triggered.
        private ushort tState = 1;
        private uint[][] tDevices;                  // bit, word, real device numbers; null = none downloaded
        private byte[] tConfig;                     // the 16-byte ACT8002 payload; null = none downloaded
        private DateTime tArmed, tTriggered;
        private bool tHasTrace;
        private int tAutoIndex;
        private readonly Dictionary<int, int> tCursor = new Dictionary<int, int>();

        // Logger: state 1 stop, 2 recording, 3 auto, 5 writing to memory card.
        private ushort lState = 1;
        private uint[][] lDevices;
        private ushort[] lConfig;                   // period (ms), dot count, ring buffer; null = none
        private DateTime lStart, lCardUntil;
        private int lTaken;                         // samples taken since recording started
        private int lAutoIndex;
        private readonly Dictionary<int, int> lCursor = new Dictionary<int, int>();

        public byte[] Handle(byte[] req, out string logLine)
        {
            if (req.Length < 9 || Checksum(req, req.Length - 2) != U16(req, req.Length - 2))
            {
                logLine = "bad frame (" + BitConverter.ToString(req) + ") -> NAK";
                return new byte[] { 0x80, 0x01, 0x01, 0, 0, 0, 0, 0, 0 };
            }
            ushort func = U16(req, 1), act = U16(req, 3), len = U16(req, 5);
            byte[] payload = new byte[req.Length - 9];
            Array.Copy(req, 7, payload, 0, payload.Length);
            string name = string.Format("{0:X4}/{1:X4} {2}", func, act, Names.ContainsKey(act) ? Names[act] : "?");
            try
            {
                if (func != FunctionCode)
                    throw new ExceptionReply(0x8209);
                if (len != payload.Length)
                    throw new ExceptionReply(0x7405);
                Writer w = new Writer();
                lock (this.sync)
                {
                    Advance(DateTime.Now);
                    if (act >= 0x8000)
                        Tracer(act, payload, w);
                    else
                        Logger(act, payload, w);
                }
                byte[] data = w.ToArray();
                logLine = name + " -> " + data.Length + " bytes " + BitConverter.ToString(data, 0, Math.Min(data.Length, 12));
                return Reply(func, act, w.ToArray());
            }
            catch (ExceptionReply ex)
            {
                logLine = string.Format("{0} -> exception {1:X4}", name, ex.Code);
                return Reply((ushort)(func | 0x8000), ex.Code, new byte[0]);
            }
        }

        /// <summary>
        /// Time-driven state changes: the armed tracer triggers, the recording logger fills its
        /// records (and stops when full unless it uses a ring buffer), the card write ends.
        /// </summary>
        private void Advance(DateTime now)
        {
            if (this.tState == 2 && (now - this.tArmed).TotalMilliseconds >= TriggerDelayMs)
            {
                this.tState = 4;
                this.tTriggered = now;
                this.tHasTrace = true;
                this.tCursor.Clear();
            }
            if (this.lState == 2)
            {
                this.lTaken = 1 + (int)((now - this.lStart).TotalMilliseconds / this.lConfig[0]);
                if (this.lConfig[2] == 0 && this.lTaken >= this.lConfig[1])
                {
                    this.lTaken = this.lConfig[1];
                    this.lState = 1;
                }
            }
            if (this.lState == 5 && now >= this.lCardUntil)
                this.lState = 1;
        }

        private void Tracer(ushort act, byte[] p, Writer w)
        {
            switch (act)
            {
                case 0x8000: // get state or act
                    Need(p, 2);
                    switch (U16(p, 0))
                    {
                        case 0: break;
                        case 1: this.tState = 1; break;
                        case 2: this.tState = 2; this.tArmed = DateTime.Now; this.tHasTrace = false; break;
                        case 3: this.tState = 3; this.tAutoIndex = 0; break;
                        default: throw new ExceptionReply(0x8209);
                    }
                    w.U16(this.tState);
                    break;
                case 0x8001: // download device numbers
                    if (this.tState != 1) throw new ExceptionReply(0x8A02);
                    this.tDevices = ReadDevices(p);
                    this.tHasTrace = false;
                    break;
                case 0x8002: // download sampling and trigger config
                    if (this.tState != 1) throw new ExceptionReply(0x8A02);
                    Need(p, 16);
                    CheckTracerConfig(p);
                    this.tConfig = p;
                    break;
                case 0x8003: // upload device numbers
                    if (this.tDevices == null) throw new ExceptionReply(0x8A01);
                    WriteDevices(this.tDevices, w);
                    break;
                case 0x8004: // upload sampling and trigger config
                    if (this.tConfig == null) throw new ExceptionReply(0x8A01);
                    w.Bytes(this.tConfig);
                    break;
                case 0x8005: // upload the triggered records of one device, in batches
                    Need(p, 2);
                    WriteRecords(this.tDevices, U16(p, 0), 0, this.tHasTrace ? TraceLength : 0, this.tCursor, w);
                    break;
                case 0x8006: // triggered time
                    w.Time(this.tHasTrace ? this.tTriggered : DateTime.Now);
                    break;
                case 0x8007: // current values (auto mode)
                    WriteCurrentValues(this.tDevices, this.tAutoIndex++, w);
                    break;
                default:
                    throw new ExceptionReply(0x8209);
            }
        }

        /// <summary>
        /// Trigger position 0..TraceLength, sample period 0..10000 ms, data type 0..3 (bit, word,
        /// dword, real), condition 0..4 for bit and 0..5 for numbers, and for the two interval
        /// conditions the first value not above the second.
        /// </summary>
        private static void CheckTracerConfig(byte[] p)
        {
            if (U16(p, 0) > TraceLength) throw new ExceptionReply(0x8A07);
            if (U16(p, 2) > 10000) throw new ExceptionReply(0x8A03);
            int type = p[6], op = p[7];
            if (type > 3) throw new ExceptionReply(0x8A08);
            if (op > (type == 0 ? 4 : 5)) throw new ExceptionReply(0x8A09);
            if (type != 0 && op >= 4)
            {
                uint a = U32(p, 8), b = U32(p, 12);
                double v1 = type == 1 ? (short)a : type == 2 ? (int)a : BitConverter.ToSingle(BitConverter.GetBytes(a), 0);
                double v2 = type == 1 ? (short)b : type == 2 ? (int)b : BitConverter.ToSingle(BitConverter.GetBytes(b), 0);
                if (v1 > v2) throw new ExceptionReply(0x8A0A);
            }
        }

        private void Logger(ushort act, byte[] p, Writer w)
        {
            switch (act)
            {
                case 0x0000: // get state or act; replies state and record count
                    Need(p, 2);
                    switch (U16(p, 0))
                    {
                        case 0: break;
                        case 1: this.lState = 1; break;
                        case 2:
                            if (this.lConfig == null) throw new ExceptionReply(0x8A01);
                            this.lState = 2; this.lStart = DateTime.Now; this.lTaken = 0;
                            break;
                        case 3: this.lState = 3; this.lAutoIndex = 0; break;
                        case 4: this.lState = 1; this.lCursor.Clear(); break;
                        case 5: this.lState = 5; this.lCardUntil = DateTime.Now.AddMilliseconds(CardWriteMs); break;
                        default: throw new ExceptionReply(0x8209);
                    }
                    w.U16(this.lState);
                    w.U16((ushort)LoggerHeld());
                    break;
                case 0x0001: // download device numbers
                    if (this.lState != 1) throw new ExceptionReply(0x8A02);
                    this.lDevices = ReadDevices(p);
                    this.lTaken = 0;
                    break;
                case 0x0002: // download sampling config
                    if (this.lState != 1) throw new ExceptionReply(0x8A02);
                    Need(p, 6);
                    if (U16(p, 0) < 1 || U16(p, 0) > 10000) throw new ExceptionReply(0x8A03);
                    if (U16(p, 2) < 1 || U16(p, 2) > 256) throw new ExceptionReply(0x8A04);
                    if (U16(p, 4) > 1) throw new ExceptionReply(0x8A05);
                    this.lConfig = new ushort[] { U16(p, 0), U16(p, 2), U16(p, 4) };
                    this.lTaken = 0;
                    break;
                case 0x0003: // upload device numbers
                    if (this.lDevices == null) throw new ExceptionReply(0x8A01);
                    WriteDevices(this.lDevices, w);
                    break;
                case 0x0004: // upload sampling config
                    if (this.lConfig == null) throw new ExceptionReply(0x8A01);
                    foreach (ushort v in this.lConfig)
                        w.U16(v);
                    break;
                case 0x0005: // upload the records of one device, in batches
                    Need(p, 2);
                    WriteRecords(this.lDevices, U16(p, 0), this.lTaken - LoggerHeld(), LoggerHeld(), this.lCursor, w);
                    break;
                case 0x0006: // time of the first record held
                    w.Time(LoggerHeld() == 0 ? DateTime.Now
                        : this.lStart.AddMilliseconds((double)(this.lTaken - LoggerHeld()) * this.lConfig[0]));
                    break;
                case 0x0007: // current values (auto mode)
                    WriteCurrentValues(this.lDevices, this.lAutoIndex++, w);
                    break;
                default:
                    throw new ExceptionReply(0x8209);
            }
        }

        /// <summary>
        /// Records held: the samples taken, at most the configured dot count (a ring buffer keeps
        /// the latest ones).
        /// </summary>
        private int LoggerHeld()
        {
            return this.lConfig == null ? 0 : Math.Min(this.lTaken, this.lConfig[1]);
        }

        /// <summary>
        /// [count u16][numbers u32] for bit, word and real; the length must match, at most 20 in all.
        /// </summary>
        private static uint[][] ReadDevices(byte[] p)
        {
            uint[][] lists = new uint[3][];
            int at = 0, total = 0;
            for (int k = 0; k < 3; k++)
            {
                if (at + 2 > p.Length) throw new ExceptionReply(0x7405);
                lists[k] = new uint[U16(p, at)];
                at += 2;
                if (at + 4 * lists[k].Length > p.Length) throw new ExceptionReply(0x7405);
                for (int i = 0; i < lists[k].Length; i++, at += 4)
                    lists[k][i] = U32(p, at);
                total += lists[k].Length;
            }
            if (at != p.Length) throw new ExceptionReply(0x7405);
            if (total > MaxDevices) throw new ExceptionReply(0x8203);
            return lists;
        }

        private static void WriteDevices(uint[][] lists, Writer w)
        {
            foreach (uint[] list in lists)
            {
                w.U16((ushort)list.Length);
                foreach (uint no in list)
                    w.U32(no);
            }
        }

        /// <summary>
        /// Device index runs over the bit, word and real lists in that order. Each reply carries the
        /// next batch: [remaining u16][count u16] then, for a bit device, one u32 with record i in
        /// bit i (always present), else one u32 per record (IEEE single bits for a real device). After
        /// the last batch the next request starts over. Record i has sample index first + i.
        /// </summary>
        private static void WriteRecords(uint[][] lists, int index, int first, int held, Dictionary<int, int> cursors, Writer w)
        {
            if (lists == null || index >= lists[0].Length + lists[1].Length + lists[2].Length)
                throw new ExceptionReply(0x8A06);
            bool bit = index < lists[0].Length, real = index >= lists[0].Length + lists[1].Length;
            uint no = bit ? lists[0][index] : index < lists[0].Length + lists[1].Length
                ? lists[1][index - lists[0].Length] : lists[2][index - lists[0].Length - lists[1].Length];
            int from;
            cursors.TryGetValue(index, out from);
            int count = Math.Min(Batch, held - from);
            int remain = held - from - count;
            cursors[index] = remain == 0 ? 0 : from + count;

            w.U16((ushort)remain);
            w.U16((ushort)count);
            if (bit)
            {
                uint packed = 0;
                for (int i = 0; i < count; i++)
                    if (StandInServer.BitSample(no, first + from + i))
                        packed |= 1u << i;
                w.U32(packed);
            }
            else
            {
                for (int i = 0; i < count; i++)
                    w.Value(StandInServer.ValueSample(no, first + from + i), real);
            }
        }

        /// <summary>
        /// [bit count u16][packed u32 if any][word count u16][u32 each][real count u16][IEEE single
        /// bits each], all at the given sample index; no devices gives three zero counts.
        /// </summary>
        private static void WriteCurrentValues(uint[][] lists, int index, Writer w)
        {
            lists = lists ?? new[] { new uint[0], new uint[0], new uint[0] };
            w.U16((ushort)lists[0].Length);
            if (lists[0].Length > 0)
            {
                uint packed = 0;
                for (int i = 0; i < lists[0].Length; i++)
                    if (StandInServer.BitSample(lists[0][i], index))
                        packed |= 1u << i;
                w.U32(packed);
            }
            for (int k = 1; k < 3; k++)
            {
                w.U16((ushort)lists[k].Length);
                foreach (uint no in lists[k])
                    w.Value(StandInServer.ValueSample(no, index), k == 2);
            }
        }

        private static void Need(byte[] p, int length)
        {
            if (p.Length != length) throw new ExceptionReply(0x7405);
        }

        private static byte[] Reply(ushort func, ushort act, byte[] payload)
        {
            Writer w = new Writer();
            w.U16(0x0001);
            w.Bytes(new byte[] { 0x01 });
            w.U16(func);
            w.U16(act);
            w.U16((ushort)payload.Length);
            w.Bytes(payload);
            return w.ToArray();
        }

        private static ushort Checksum(byte[] data, int count)
        {
            uint sum = 0;
            for (int i = 0; i < count; i++)
                sum += data[i];
            return (ushort)(~sum + 1);
        }

        private static ushort U16(byte[] b, int at)
        {
            return (ushort)((b[at] << 8) | b[at + 1]);
        }

        private static uint U32(byte[] b, int at)
        {
            return ((uint)U16(b, at) << 16) | U16(b, at + 2);
        }

        /// <summary>
        /// Big-endian byte list.
        /// </summary>
        private sealed class Writer : List<byte>
        {
            public void U16(ushort v) { Add((byte)(v >> 8)); Add((byte)v); }
            public void U32(uint v) { U16((ushort)(v >> 16)); U16((ushort)v); }
            public void Bytes(byte[] b) { AddRange(b); }
            public void Value(int v, bool real) { U32(real ? BitConverter.ToUInt32(BitConverter.GetBytes((float)v), 0) : (uint)v); }

            /// <summary>
            /// Year, month*100+day, hour*100+minute, second*100+hundredths.
            /// </summary>
            public void Time(DateTime t)
            {
                U16((ushort)t.Year);
                U16((ushort)(t.Month * 100 + t.Day));
                U16((ushort)(t.Hour * 100 + t.Minute));
                U16((ushort)(t.Second * 100 + t.Millisecond / 10));
            }
        }
    }
}
