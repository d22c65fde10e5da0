/*
 * Builds request packets and parses response packets for a data-logger command set that shares one
 * function code, with one Gen/Parse pair per action code (0000 to 0007). Every request is a raw
 * reporter byte (1), the function code, the action code, a body length, the body and a two-byte
 * checksum over all bytes before it. Every parser reads a fixed reply header of connection check
 * word, slave ID, function code, action or exception code and body length. It hands that header to
 * LoggerRespErrorHandling, which throws on an error reply before any body bytes are read. No state
 * is kept between calls: each method creates its own stream, writer or reader and COMMGRLib, so
 * the pairs can be called in any order.
 */
using System;
using System.Linq;
using System.Text;
using OscilloscopeBase.General;
using OscilloscopeBase.Utilities;
using System.IO;
using OscilloscopeBase.Communication;
using Prj_DataLogger.Properties;
using OscilloscopeBase.Helper;
using OscilloscopeBase.CustomizedException;
 

namespace Prj_DataLogger.Model
{
    public class DataLoggerProtocol
    {
        #region Common
        /// <summary>
        /// 状态动作码, generic function code
        /// </summary>
        const UInt16 FunctionCode = 0x42A1;

        /// <summary>
        /// Advances the reader past two bytes and discards them.
        /// </summary>
        private void SkipTwoBytes(BinaryReader reader)
        {
            reader.ReadByte();
            reader.ReadByte();
        }

        /// <summary>
        /// Values go out as the ushort body of action 0000 and come back as the state word cast to
        /// this enum, so the declaration order (0 through 5) is the wire encoding; inserting or
        /// reordering members changes what is sent and how replies are read.
        /// </summary>
        public enum LoggerActionOrState
        {//操作码(写入封包)，状态码(收到封包)
            // 0000 - GetLoggerState							
            Act_GetLoggerState = 0,
            // 0001 - Set Sampling(and logging)Stop								
            ActSt_Stop,
            // 0002 - Set Recording(Sampled) Mode and Pause Sampling								
            ActSt_RecordingMode,
            // 0003 - Set Auto Sampling Mode(with recording data),resume data sampling using Action 0002(Set Recording mode) parameters.							
            ActSt_AutoMode,
            // 0004 - Start To Upload Sampled Record Data								
            Act_StartToUploadRecords,
            //0005- Write to memory card and continue.
            ActSt_WriteToMemoryCard
        };
        #endregion

        #region Constructor
        /// <summary>
        /// Nothing to set up; the class holds only constants, and every method works on its own
        /// locals.
        /// </summary>
        public DataLoggerProtocol()
        {
        }
        #endregion

        #region Func42xx_Action0000
        /// <summary>
        /// Result of ParseFunc42xxAct0000Resp; both values are taken from the reply as they are,
        /// and the state word is cast without a range check, so a word outside 0–5 yields an
        /// unnamed enum value.
        /// </summary>
        public class LoggerInfo
        {
            private LoggerActionOrState loggerState;
            /// <summary>
            /// Get the current logging state
            /// </summary>
            public LoggerActionOrState LoggerState
            {
                get { return loggerState; }
                set { loggerState = value; }
            }
            private UInt16 recordCount;
            /// <summary>
            /// Get the record count that has been sampled by Scope
            /// </summary>
            public UInt16 RecordCount
            {
                get { return recordCount; }
                set { recordCount = value; }
            }

            public LoggerInfo(LoggerActionOrState state, UInt16 recordCount)
            {
                LoggerState = state;
                RecordCount = recordCount;
            }
        }

        /// <summary>
        /// Action 0000 carries the requested action as a two-byte body, so the same packet either
        /// queries the state (Act_GetLoggerState) or requests a stop, mode change, upload or
        /// memory-card write, depending on the caller's argument.
        /// </summary>
        public byte[] GenFunc42xxAct0000ReqPacket(LoggerActionOrState action)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            // The reporter byte is written as a single raw byte; every multi-byte field after it
            // is passed through ReverseBytes before it is written, and parsers apply the same call
            // after reading.
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0000));						// Function Action Code
            // A body length of 2 matches the single ushort action code that follows.
            writer.Write(comm.ReverseBytes((ushort)2));						// MessageBodyLength
            writer.Write(comm.ReverseBytes((ushort)action));							// Action code number, see Action_Code.
            // The checksum is taken over stream.ToArray() at this point, i.e. every byte written
            // so far, so it has to stay the last write; a field written after it would fall
            // outside the checksum. Here 1+2+2+2+2 = 9 bytes are checksummed, giving an 11-byte
            // packet.
            writer.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum
            

            return stream.ToArray();
        }

        /// <summary>
        /// The reply header is 9 bytes (2+1+2+2+2), two bytes longer than the 7-byte request
        /// header, because it starts with a connection check word instead of the reporter byte; the
        /// body here is the state word followed by the record count.
        /// </summary>
        public LoggerInfo ParseFunc42xxAct0000Resp(byte[] resp)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code
            
            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// 4 -- how many bytes the whole message body has
            // Called after the whole header is read and before the body; on an error reply it
            // throws, so the body reads below are never run on an exception packet.
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            UInt16 loggerState = comm.ReverseBytes(reader.ReadUInt16());
            UInt16 recordCount = comm.ReverseBytes(reader.ReadUInt16());

            // LoggerInfo's constructor goes through its property setters, which only store the two
            // values.
            return new LoggerInfo((LoggerActionOrState)loggerState, recordCount);
        }
        #endregion

        #region Func42xx_Action0001
        /// <summary>
        /// Action 0001 sends three register lists. A null list is treated as empty, so each group
        /// still gets its count word, and an empty group is sent as a zero count.
        /// </summary>
        public byte[] GenFunc42xxAct0001ReqPacket(UInt32[] bitDevices, UInt32[] wordDevices, UInt32[] realDevices)
        {
            if (null == bitDevices) bitDevices = new UInt32[0];
            if (null == wordDevices) wordDevices = new UInt32[0];
            if (null == realDevices) realDevices = new UInt32[0];

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0001));						// Function Action Code

            // The body is three count words (6 bytes) plus four bytes per register. Example: 2
            // bit, 1 word and 0 real devices give 6 + 4*3 = 18.
            UInt16 messageBodyLen = (UInt16)(2 * 3 + 4 * (bitDevices.Length + wordDevices.Length + realDevices.Length)); // bit, word, real N, and those devices' registers
            writer.Write(comm.ReverseBytes(messageBodyLen));	// Length of the whole message body from here to the end.

            // BitDevices The number and registers of bit-devices
            writer.Write(comm.ReverseBytes((UInt16)bitDevices.Length));
            // The group order bit, word, real is fixed; ParseFunc42xxAct0003Resp reads the lists
            // back in the same order, each as a count word followed by four-byte registers.
            foreach (UInt32 reg in bitDevices)
                writer.Write(comm.ReverseBytes(reg));

            // WordDevices The number and registers of Word-devices
            writer.Write(comm.ReverseBytes((UInt16)wordDevices.Length));
            foreach (UInt32 reg in wordDevices)
                writer.Write(comm.ReverseBytes(reg));

            // RealDevices The number and registers of Real-devices
            writer.Write(comm.ReverseBytes((UInt16)realDevices.Length));
            foreach (UInt32 reg in realDevices)
                writer.Write(comm.ReverseBytes(reg));

            // Written last so that the checksum covers the header, all three counts and every
            // register.
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum              

            return stream.ToArray();
        }

        /// <summary>
        /// Only the reply header is checked here; the method throws on an error reply and otherwise
        /// returns without producing a result.
        /// </summary>
        public void ParseFunc42xxAct0001Resp(byte[] resp)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// ignored
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);
        }
        #endregion

        #region Func42xx_Action0002
        /// <summary>
        /// Action 0002 has a fixed six-byte body of three UInt16 values: period, dot count and
        /// ring-buffer mode. samplingConfig is read through its properties without a null check.
        /// </summary>
        public byte[] GenFunc42xxAct0002ReqPacket(
            LoggerSamplingConfig samplingConfig)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0002));						// Function Action Code
            writer.Write(comm.ReverseBytes((ushort)6));						// MessageBodyLength
            writer.Write(comm.ReverseBytes(samplingConfig.SamplingPeriod));
            writer.Write(comm.ReverseBytes(samplingConfig.SamplingDotCount));
            // The enum goes out by declaration order: StopSamplingWhenMemoryCardFull as 0 and
            // KeepOnSamplingEvenIfMemoryCardFull as 1.
            writer.Write(comm.ReverseBytes((UInt16)samplingConfig.RingBufferConfig));
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        /// <summary>
        /// As with action 0001, only the header is validated; a normal reply simply returns.
        /// </summary>
        public void ParseFunc42xxAct0002Resp(byte[] resp)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// 0
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);
        }
        #endregion

        #region Func42xx_Action0003
        /// <summary>
        /// Action 0003 has an empty body, so the packet is reporter, function code, action code, a
        /// zero length and the checksum: 9 bytes.
        /// </summary>
        public byte[] GenFunc42xxAct0003ReqPacket()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0003));						// Function Action Code

            writer.Write(comm.ReverseBytes((UInt16)0));	// MessageBodyLength
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        /// <summary>
        /// Reads the device lists in the layout that GenFunc42xxAct0001ReqPacket writes. All three
        /// ref arrays are always replaced, so a zero count yields an empty array rather than
        /// leaving the caller's array in place.
        /// </summary>
        public void ParseFunc42xxAct0003Resp(byte[] resp, ref UInt32[] bitDevices, ref UInt32[] wordDevices, ref UInt32[] realDevices)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// N
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            //read bitdevices
            UInt16 numOfBitDevices = comm.ReverseBytes(reader.ReadUInt16());
            // The array size comes from the reply's count word (0 to 65535). If the reply is
            // shorter than the counts imply, ReadUInt32 throws EndOfStreamException.
            bitDevices = new UInt32[numOfBitDevices];
            for (int i = 0; i < numOfBitDevices; i++)
            {
                bitDevices[i] = comm.ReverseBytes(reader.ReadUInt32());
            }
            //read worddevices
            UInt16 numOfWordDevices = comm.ReverseBytes(reader.ReadUInt16());
            wordDevices = new UInt32[numOfWordDevices];
            for (int i = 0; i < numOfWordDevices; i++)
            {
                wordDevices[i] = comm.ReverseBytes(reader.ReadUInt32());
            }
            //read realdevices
            UInt16 numOfRealDevices = comm.ReverseBytes(reader.ReadUInt16());
            realDevices = new UInt32[numOfRealDevices];
            for (int i = 0; i < numOfRealDevices; i++)
            {
                realDevices[i] = comm.ReverseBytes(reader.ReadUInt32());
            }
        }
        #endregion

        #region Func42xx_Action0004
        /// <summary>
        /// Action 0004 has an empty body; its reply carries the sampling configuration.
        /// </summary>
        public byte[] GenFunc42xxAct0004ReqPacket()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0004));						// Function Action Code

            writer.Write(comm.ReverseBytes((UInt16)0));	// MessageBodyLength
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        /// <summary>
        /// Reads the three words in the order GenFunc42xxAct0002ReqPacket writes them. A config
        /// sent with action 0002 and read back this way can therefore be matched field by field
        /// with LoggerSamplingConfig.CompareTo.
        /// </summary>
        public LoggerSamplingConfig ParseFunc42xxAct0004Resp(byte[] resp)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            LoggerSamplingConfig config = new LoggerSamplingConfig();
            config.SamplingPeriod = comm.ReverseBytes(reader.ReadUInt16());
            config.SamplingDotCount = comm.ReverseBytes(reader.ReadUInt16());
            // The ring-buffer word is cast without a range check, so a value other than 0 or 1
            // gives an unnamed UseRingBuffer value.
            config.RingBufferConfig = (LoggerSamplingConfig.UseRingBuffer)comm.ReverseBytes(reader.ReadUInt16());

            return config;
        }
        #endregion

        #region Func42xx_Action0005
        /// <summary>
        /// Action 0005 has a two-byte body: the index from which the device should start returning
        /// record data.
        /// </summary>
        public byte[] GenFunc42xxAct0005ReqPacket(UInt16 registerIndex)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0005));						// Function Action Code

            writer.Write(comm.ReverseBytes((UInt16)2));	// MessageBodyLength
            writer.Write(comm.ReverseBytes(registerIndex));					// Start index of record data of registerIndex
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        /// <summary>
        /// This method will return how many records have been read in this response
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="type"></param>
        /// <param name="bitRecords"></param>
        /// <param name="wordRecords"></param>
        /// <param name="realRecords"></param>
        /// <param name="remainRecordCount"></param>
        /// <returns></returns>
        public int ParseFunc42xxAct0005Resp(byte[] resp, DeviceInfo.DeviceDataType type,
            ref bool[] bitRecords, ref Int32[] wordRecords, ref float[] realRecords,
            ref int remainRecordCount
            )
        {
            // After the header, the body holds the remaining-record count, the count in this
            // reply, and then data whose layout depends on the type chosen by the caller, since
            // that type is not read from the reply.
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// N
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // Written through the ref before any payload is read, so the caller sees it even if a
            // later read throws.
            remainRecordCount = comm.ReverseBytes(reader.ReadUInt16());
            UInt16 recordCount = comm.ReverseBytes(reader.ReadUInt16());

            // Only the array that matches type is replaced; the other two ref arrays stay as
            // passed. A type that matches none of the branches reads no data but still returns
            // recordCount.
            if (type == DeviceInfo.DeviceDataType.Type_Bit)
            {
                bitRecords = new bool[recordCount];
                // Bit records are packed into one 32-bit word, with bit i holding record i.
                // Example: allRecords = 5 (binary 101) with recordCount 3 gives true, false, true.
                UInt32 allRecords = comm.ReverseBytes(reader.ReadUInt32());
                for (int i = 0; i < recordCount; i++)
                {
                    // Math.Pow returns a double; the cast gives the single-bit mask 1, 2, 4 and so
                    // on.
                    UInt32 mask = (UInt32)System.Math.Pow(2, i);
                    bitRecords[i] = (allRecords & mask) == mask;
                }
            }
            else if (type == DeviceInfo.DeviceDataType.Type_DWord || type == DeviceInfo.DeviceDataType.Type_Word)
            {
                // Word and DWord share four-byte slots. The UInt32 is cast to Int32, which in the
                // default unchecked context turns 0xFFFFFFFF into -1.
                wordRecords = new Int32[recordCount];
                for (int i = 0; i < recordCount; i++)
                {
                    wordRecords[i] = (Int32)comm.ReverseBytes(reader.ReadUInt32());
                }
            }
            else if (type == DeviceInfo.DeviceDataType.Type_Real)
            {
                realRecords = new float[recordCount];
                for (int i = 0; i < recordCount; i++)
                {
                    // Real values come as IEEE single bits, as for the Data Tracer.
                    realRecords[i] = BitConverter.ToSingle(BitConverter.GetBytes(comm.ReverseBytes(reader.ReadUInt32())), 0);
                }
            }

            // This is the number of entries in this reply, equal to the length of the array that
            // was replaced, not the remaining count.
            return recordCount;
        }
        #endregion

        #region Func42xx_Action0006
        /// <summary>
        /// Action 0006 has an empty body; the reply carries a timestamp.
        /// </summary>
        public byte[] GenFunc42xxAct0006ReqPacket()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0006));						// Function Action Code

            writer.Write(comm.ReverseBytes((UInt16)0));	// MessageBodyLength
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        public DateTime ParseFunc42xxAct0006Resp(byte[] resp)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            // The timestamp body is a single eight-byte field.
            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());	// 8 fixed
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // The eight bytes are read as one UInt64 and split into four 16-bit fields, highest
            // first: year, month*100+day, hour*100+minute, second*100+hundredths.
            UInt64 dateTimeFields = comm.ReverseBytes(reader.ReadUInt64());
            UInt16 yyyy = (UInt16)(dateTimeFields >> 48);
            UInt16 mmdd = (UInt16)((dateTimeFields >> 32) & 0xffff);
            UInt16 hhmm = (UInt16)((dateTimeFields >> 16) & 0xffff);
            UInt16 sscc = (UInt16)(dateTimeFields & 0xffff);
            // Divide and remainder by 100 split each packed field. Example: hhmm = 1405 gives
            // 14:05, and sscc = 3099 gives second 30, with the hundredths (99) dropped. Values
            // outside DateTime's ranges make the constructor throw ArgumentOutOfRangeException.
            return new DateTime(yyyy, mmdd / 100, mmdd % 100, hhmm / 100, hhmm % 100, sscc / 100);
        }
        #endregion

        #region Func42xx_Action0007
        /// <summary>
        /// Action 0007 has an empty body; the reply carries one value per configured device,
        /// grouped as bit, word, real.
        /// </summary>
        public byte[] GenFunc42xxAct0007ReqPacket()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            COMMGRLib comm = new COMMGRLib();
            writer.Write((byte)1);	// Reporter
            writer.Write(comm.ReverseBytes(FunctionCode));						// Function Code 
            writer.Write(comm.ReverseBytes((UInt16)0x0007));						// Function Action Code

            writer.Write(comm.ReverseBytes((UInt16)0));	// MessageBodyLength
            writer.Write(comm.ReverseBytes((UInt16)AH_CRC.GetChecksum(stream.ToArray())));	// CheckSum

            return stream.ToArray();
        }

        /// <summary>
        /// Unlike ParseFunc42xxAct0003Resp, an array is replaced only when its group count is
        /// nonzero; with a zero count the caller's array stays as it was passed.
        /// </summary>
        public void ParseFunc42xxAct0007Resp(byte[] resp, ref bool[] bitRecords, ref Int32[] wordRecords, ref float[] realRecords)
        {
            MemoryStream stream = new MemoryStream(resp);
            BinaryReader reader = new BinaryReader(stream);

            COMMGRLib comm = new COMMGRLib();
            UInt16 connChkCode = comm.ReverseBytes(reader.ReadUInt16());	// 0x0000

            byte slaveID = reader.ReadByte();						// Slave ID
            UInt16 functionCode = comm.ReverseBytes(reader.ReadUInt16());	// Function Code
            UInt16 actTypeOrExceptionCode = comm.ReverseBytes(reader.ReadUInt16());	// Action type or exception code

            UInt16 messageBodyLen = comm.ReverseBytes(reader.ReadUInt16());
            LoggerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            //read bitdevices
            UInt16 numOfBitDevices = comm.ReverseBytes(reader.ReadUInt16());
            // The four-byte bit mask is read only when the count is above zero, so with no bit
            // devices the next two bytes are taken as the word-device count.
            if (numOfBitDevices > 0)
            {
                bitRecords = new bool[numOfBitDevices];
                UInt32 allRecords = comm.ReverseBytes(reader.ReadUInt32());
                for (int i = 0; i < numOfBitDevices; i++)
                {
                    // Same packing as action 0005: bit i of the mask is device i. Example:
                    // allRecords = 6 (binary 110) with 3 devices gives false, true, true.
                    bitRecords[i] = ((allRecords >> i) & 1) == 1;
                }
            }
            //read worddevices
            UInt16 numOfWordDevices = comm.ReverseBytes(reader.ReadUInt16());
            if (numOfWordDevices > 0)
            {
                // Each word value takes four bytes and is cast to Int32 as in action 0005.
                wordRecords = new Int32[numOfWordDevices];
                for (int i = 0; i < numOfWordDevices; i++)
                {
                    wordRecords[i] = (Int32)comm.ReverseBytes(reader.ReadUInt32());
                }
            }
            //read realdevices
            UInt16 numOfRealDevices = comm.ReverseBytes(reader.ReadUInt16());
            if (numOfRealDevices > 0)
            {
                realRecords = new float[numOfRealDevices];
                for (int i = 0; i < numOfRealDevices; i++)
                {
                    // Each four-byte value is reinterpreted as a float bit pattern, as in
                    // ParseFunc42xxAct0005Resp.
                    realRecords[i] = BitConverter.ToSingle(BitConverter.GetBytes(comm.ReverseBytes(reader.ReadUInt32())), 0);
                }
            }
        }
        #endregion

        #region Common methods
        /// <summary>
        /// Returns normally only when the header shows no error. Two header checks can throw: a
        /// connection check word with its top bit set, and a function code above 0xC200.
        /// </summary>
        private void LoggerRespErrorHandling(UInt16 connChkCode, 
            byte slaveID, UInt16 functionCode, UInt16 actTypeOrExceptionCode)
        {
            // Any value from 0x8000 up, i.e. with the high bit set, is treated as a connection
            // failure before the function code is examined.
            if (connChkCode >= 0x8000)
                throw new ScopeApException(ScopeDLoggerLangMsgKey.Msg_Connection_Error);

            // A code at or below 0xC200 counts as a normal reply and is not compared with
            // FunctionCode; only exception replies are matched against it.
            if (functionCode > 0xC200)
            {
                UInt16 exceptionFunctionCode = (UInt16)(functionCode - 0x8000);
                // After removing 0x8000 the code must equal FunctionCode. Example: 0xC2A1 matches,
                // while 0xC3A1 gives 0x43A1 and throws with that value formatted in hex.
                if (exceptionFunctionCode != FunctionCode) throw new ScopeApException("Not Recognized function code = {0}", string.Format("{0:X}", exceptionFunctionCode));

                // Message text is looked up by the enum key's name through CulturesHelper with the
                // project's Language resource, so the exception carries localized text.
                CulturesHelper ch = new CulturesHelper(new Prj_DataLogger.Properties.Language());
                string err = "";
                switch (actTypeOrExceptionCode)
                {
                    case ExcpCode_DownloadConf_IllegalRegister:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_IllegalRegister.ToString());
                        break;
                    case ExcpCode_DownloadConf_IncorrectByteLength:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_IncorrectByteLength.ToString());
                        break;
                    case ExcpCode_DownloadConf_DeviceCountOutRange:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_DeviceCountOutRange.ToString());
                        // The device-count message is filled in with the fixed limit MaxDevice (20).
                        err = string.Format(err, DataLogger.MaxDevice);
                        break;
                    case ExcpCode_DownloadConf_LoggerIsRunning:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_LoggerIsRunning.ToString());
                        break;
                    case ExcpCode_DownloadConf_SamplePeriodOutRange:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_SamplePeriodOutRange.ToString());
                        break;
                    case ExcpCode_DownloadConf_SamplePointOutRange:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_SamplePointOutRange.ToString());
                        break;
                    case ExcpCode_DownloadConf_RingBufferOutRange:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadConf_RingBufferOutRange.ToString());
                        break;
                    case ExcpCode_UploadConf_NoDeviceOrSampleParamsDefined:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_UploadConf_NoDeviceOrSampleParamsDefined.ToString());
                        break;
                    case ExcpCode_UploadRecord_SpecificRegiserOutRange:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_UploadRecord_SpecificRegiserOutRange.ToString());
                        break;
                    case ExcpCode_Common_InvalidDataTypeOrActType:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_Common_InvalidDataTypeOrActType.ToString());
                        break;
                    case ExcpCode_0000_WriteMemoryCardFail:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_0000_WriteMemoryCardFail.ToString());
                        break;
                    case ExcpCode_0000_NoMemoryCard:
                        err = ch.GetString(ScopeDLoggerLangMsgKey.Msg_0000_NoMemoryCard.ToString());
                        break;
                    default:
                        // Codes with no case are reported in hex, e.g. 0x1234 gives "Unknown error
                        // code: 1234".
                        err = "Unknown error code: " + string.Format("{0:X}", actTypeOrExceptionCode);
                        break;
                }
                // Every branch of the switch reaches this throw, so once the function code marks
                // an exception reply the method never returns.
                throw new ScopeApException(err);
            }

            return;
        }

        #region ExceptionCodeConstants Constants
        //functionCode 0x42A1
        private const UInt16 ExcpCode_DownloadConf_IllegalRegister = 0x7201;
        /// <summary>
        /// These are the exception codes matched as case labels in LoggerRespErrorHandling; as
        /// switch labels they must be distinct constants, so two names with the same value would
        /// not compile.
        /// </summary>
        private const UInt16 ExcpCode_DownloadConf_IncorrectByteLength = 0x7405;
        private const UInt16 ExcpCode_DownloadConf_DeviceCountOutRange = 0x8203;
        private const UInt16 ExcpCode_DownloadConf_LoggerIsRunning = 0x8A02;
        private const UInt16 ExcpCode_DownloadConf_SamplePeriodOutRange = 0x8A03;
        private const UInt16 ExcpCode_DownloadConf_SamplePointOutRange = 0x8A04;
        private const UInt16 ExcpCode_DownloadConf_RingBufferOutRange = 0x8A05;
        private const UInt16 ExcpCode_UploadConf_NoDeviceOrSampleParamsDefined = 0x8A01;
        private const UInt16 ExcpCode_UploadRecord_SpecificRegiserOutRange = 0x8A06;
        private const UInt16 ExcpCode_Common_InvalidDataTypeOrActType = 0x8209;
        private const UInt16 ExcpCode_0000_WriteMemoryCardFail = 0x8602;
        private const UInt16 ExcpCode_0000_NoMemoryCard = 0x8611;
        #endregion


        #endregion
    }
}
