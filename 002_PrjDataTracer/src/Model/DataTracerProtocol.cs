/*
 * Builds request packets for a family of tracer actions and decodes the replies. All actions share
 * function code 0x42A1 and differ by action type, from 0x8000 to 0x8007. Each action has a
 * Gen…ReqPacket method that writes a sequence byte, the function code, the action type, a payload
 * length, the payload and a CRC over everything before it. Its Parse…Resp partner reads a
 * nine-byte reply header, passes it to TracerRespErrorHandling (which throws ScopeApException on a
 * flagged connection code or an exception function code), and only then decodes the payload. Every
 * multi-byte field goes through COMMGRLib.ReverseBytes when written and when read. The class keeps
 * no instance state: each call builds its own streams and COMMGRLib, so nothing carries over from
 * one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using OscilloscopeBase.Utilities;
using OscilloscopeBase;
using OscilloscopeBase.General;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.Communication;
using OscilloscopeBase.Helper;


namespace Prj_DataTracer.Model
{
    public class DataTracerProtocol
    {
        /// <summary>
        /// Serves both as the action written into the 0x8000 request and as the state read back
        /// from its reply. The parser casts the raw word, so a reply may hold a value that is not
        /// listed here.
        /// </summary>
        public enum TracerActionOrState
        {
            Act_GetTracerState = 0x0,
            ActSt_Stop = 0x1,
            ActSt_TriggerModeRun = 0x2,
            ActSt_AutoModeRun = 0x3,
            St_IsTriggered = 0x04,
        }

        /// <summary>
        /// Written into every request. In TracerRespErrorHandling it is also the only function code
        /// accepted once the exception bit 0x8000 is removed (0x42A1 + 0x8000 = 0xC2A1).
        /// </summary>
        const ushort FunctionCode = 0x42A1;

        // excpetion code of download configuration
        const ushort ExcpCode_DownloadConf_IllegalRegister = 0x7201;
        /// <summary>
        /// Each exception code in this block is compared against the reply's action-type field.
        /// TracerRespErrorHandling reads that field as an exception code once the function code
        /// carries the exception bit, and maps each code to one localized message.
        /// </summary>
        const ushort ExcpCode_DownloadConf_IncorrectByteLength = 0x7405;
        const ushort ExcpCode_DownloadConf_DeviceCountOutRange = 0x8203;
        const ushort ExcpCode_DownloadConf_LoggerIsRunning = 0x8A02;
        const ushort ExcpCode_DownloadConf_SamplePeriodOutRange = 0x8A03;

        // excpetion code of upload configuration
        const ushort ExcpCode_UploadConf_NoDeviceOrSampleParamsDefined = 0x8A01;

        // exception code of upload record
        const ushort ExcpCode_UploadRecord_SpecificRegiserOutRange = 0x8A06;

        // exception code common
        const ushort ExcpCode_Common_InvalidDataTypeOrActType = 0x8209;

        // exception code of trigger configuration
        const ushort ExcpCode_TriggConf_TriggPosOutRange = 0x8A07;
        /// <summary>
        /// The trigger-configuration codes share the 0x8A high byte with the logger codes above, so
        /// the full 16-bit value has to match a case.
        /// </summary>
        const ushort ExcpCode_TriggConf_TriggTypeOutRange = 0x8A08;
        const ushort ExcpCode_TriggConf_TriggModeOutRange = 0x8A09;
        const ushort ExcpCode_TriggConf_InvalidTriggValue = 0x8A0A;

        #region Function Code (0x42A1 + ACT8000 )

        /// <summary>
        /// Writes the one-word action as the payload, so the length field is 2 and the packet is 11
        /// bytes: sequence 1, function code 2, action type 2, length 2, action 2, CRC 2. The CRC is
        /// computed from msReq.ToArray() at the moment it is written. It therefore covers only the
        /// preceding nine bytes and must stay the last field.
        /// </summary>
        public byte[] GenFunc42xxAct8000ReqPacket(TracerActionOrState action)
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)(0x01));
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));

            // 2. Action Type (ACT8000 + action)
            bwReq.Write(comm.ReverseBytes((ushort)0x8000));

            // 3. Length
            bwReq.Write(comm.ReverseBytes((ushort)0x0002));

            // 4. Acton or Status
            bwReq.Write(comm.ReverseBytes((ushort)action));

            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Reads the header in order: a 2-byte connection check code, a 1-byte slave ID, then the
        /// function code, the action type or exception code, and the length, nine bytes in all.
        /// TracerRespErrorHandling throws on an error reply; otherwise one more word is read as the
        /// tracer state. The length field is read only to advance the stream and is not compared
        /// with the data. A reply shorter than the fields read makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        public TracerActionOrState ParseFunc42xxAct8000Resp(byte[] resp)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // 4. returned value
            return (TracerActionOrState)comm.ReverseBytes(brResp.ReadUInt16());
        }
        #endregion

        #region Function Code (0x42A1 + ACT8001)
        /// <summary>
        /// Sends the three device-number lists. A null list is replaced by an empty array, so its
        /// count word is written as 0 and it adds nothing to the length. Each list is a 2-byte
        /// count followed by one 4-byte number per device, the layout ParseFunc42xxAct8003Resp
        /// reads back.
        /// </summary>
        public byte[] GenFunc42xxAct8001ReqPacket(uint[] bitDevices, uint[] wordDevices, uint[] realDevices)
        {
            // If input is null, set to default.
            if (bitDevices == null) bitDevices = new uint[] { };
            if (wordDevices == null) wordDevices = new uint[] { };
            if (realDevices == null) realDevices = new uint[] { };

            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (Fixed = ACT8001)
            bwReq.Write(comm.ReverseBytes((ushort)0x8001));
            // 3. Length 
            ushort length = (ushort)(3 * 2 + 4 * (bitDevices.Length + wordDevices.Length + realDevices.Length));
            // The length counts the three count words (6 bytes) plus 4 bytes per device. With 2
            // bit, 1 word and no real devices it is 6 + 4 × 3 = 18. The ushort cast wraps once the
            // total exceeds 16382 devices.
            bwReq.Write(comm.ReverseBytes(length));

            // 4. Bit Device No. List
            bwReq.Write(comm.ReverseBytes((ushort)bitDevices.Length));
            // Each device number takes 4 bytes after reversal, matching the 4 bytes per device
            // counted in the length.
            foreach (uint regIdx in bitDevices)
                bwReq.Write(comm.ReverseBytes(regIdx));

            // 5. Word Device No. List
            bwReq.Write(comm.ReverseBytes((ushort)wordDevices.Length));
            foreach (uint regIdx in wordDevices)
                bwReq.Write(comm.ReverseBytes(regIdx));

            // 6. Real Device No. List
            bwReq.Write(comm.ReverseBytes((ushort)realDevices.Length));
            foreach (uint regIdx in realDevices)
                bwReq.Write(comm.ReverseBytes(regIdx));

            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Only the header is decoded. Returning without an exception from TracerRespErrorHandling
        /// is the success result, and nothing is returned.
        /// </summary>
        public void ParseFunc42xxAct8001Resp(byte[] resp)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);
        }
        #endregion

        #region Function Code (0x42A1 + ACT8002)
        /// <summary>
        /// Sends the sampling and trigger setup. The fixed length 0x10 counts 16 payload bytes.
        /// Trigger position, sampling period and trigger register take 2 bytes each, the widths
        /// ParseFunc42xxAct8004Resp reads them back with. The condition word follows, then two
        /// 4-byte comparison values. The two values are written for every data type, including bit
        /// conditions, while the parser reads them only for numeric types.
        /// </summary>
        public byte[] GenFunc42xxAct8002ReqPacket(TracerSamplingConfig samplingConfig)
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8002)
            bwReq.Write(comm.ReverseBytes((ushort)0x8002));
            // 3. Length (0x0010)
            ushort length = 0x10;
            bwReq.Write(comm.ReverseBytes(length));

            // 4. Trigger Position
            bwReq.Write(comm.ReverseBytes(samplingConfig.TriggerPosition));
            // 5. Sampling Period
            bwReq.Write(comm.ReverseBytes(samplingConfig.SamplingPeriod));
            // 6. Trigger Register
            bwReq.Write(comm.ReverseBytes(samplingConfig.RegisterIndex));

            // 7. Trigger Condition
            DeviceInfo.DeviceDataType dataType = samplingConfig.TriggerCondition.HighByte;
            // The high byte carries the data type and the low byte the condition or compare code.
            // A type value of 2 with a low byte of 3 gives 0x0203.
            ushort triggerConditionWord = (ushort)(((ushort)dataType)<<8 | samplingConfig.TriggerCondition.LowByte);
            bwReq.Write(comm.ReverseBytes(triggerConditionWord));

            // The default encoding converts both values to Int32 and keeps their bytes. It also
            // covers bit-type conditions and any type not named below.
            byte[] word1 = BitConverter.GetBytes((Int32)samplingConfig.TriggerCondition.Word1);
            byte[] word2 = BitConverter.GetBytes((Int32)samplingConfig.TriggerCondition.Word2);

            // Word and DWord keep the Int32 encoding. Only Real changes it, to the IEEE
            // single-precision bit pattern, so 1.5 is sent as 0x3FC00000 instead of the integer 1.
            if (dataType == DeviceInfo.DeviceDataType.Type_Word || dataType == DeviceInfo.DeviceDataType.Type_DWord)
            {
                word1 = BitConverter.GetBytes((Int32)samplingConfig.TriggerCondition.Word1);
                word2 = BitConverter.GetBytes((Int32)samplingConfig.TriggerCondition.Word2);
            }
            else if (dataType == DeviceInfo.DeviceDataType.Type_Real)
            {
                word1 = BitConverter.GetBytes((float)samplingConfig.TriggerCondition.Word1);
                word2 = BitConverter.GetBytes((float)samplingConfig.TriggerCondition.Word2);
            }

            // GetBytes followed by ToUInt32 on the same host reinterprets the four bytes as an
            // unsigned word without changing any bit. The value can then pass through ReverseBytes
            // like the other fields.
            bwReq.Write(comm.ReverseBytes(BitConverter.ToUInt32(word1,0)));
            bwReq.Write(comm.ReverseBytes(BitConverter.ToUInt32(word2,0)));
            

            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Same header-only check as for ACT8001: success means no exception was thrown.
        /// </summary>
        public void ParseFunc42xxAct8002Resp(byte[] resp)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);
        }
        #endregion

        #region Function Code (0x42A1 + ACT8003)
        /// <summary>
        /// Requests the device lists stored on the tracer. There is no payload, so the length is 0
        /// and the packet is 9 bytes including the CRC.
        /// </summary>
        public byte[] GenFunc42xxAct8003ReqPacket()
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8003)
            bwReq.Write(comm.ReverseBytes((ushort)0x8003));
            // 3. Length (0x0000)
            ushort length = 0x0000;
            bwReq.Write(comm.ReverseBytes(length));


            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Decodes the reply in the layout GenFunc42xxAct8001ReqPacket sends. For bit, word and
        /// real devices in that order, a 2-byte count is followed by that many 4-byte device
        /// numbers. Each ref argument is replaced by a new array sized by its count, so a count of
        /// 0 yields an empty array rather than null, and the caller's previous arrays are not
        /// modified.
        /// </summary>
        public void ParseFunc42xxAct8003Resp(byte[] resp, ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // 5. Bit Device No. List
            ushort bitRegCount = comm.ReverseBytes(brResp.ReadUInt16());
            bitDevices = new uint[bitRegCount];
            for (int i = 0; i < bitRegCount; i++)
            {
                // Device numbers are 4 bytes each, the width the ACT8001 request writes them with.
                bitDevices[i] = comm.ReverseBytes(brResp.ReadUInt32());
            }

            // 6. Word Device No. List
            ushort wordRegCount = comm.ReverseBytes(brResp.ReadUInt16());
            wordDevices = new uint[wordRegCount];
            for (int i = 0; i < wordRegCount; i++)
            {
                wordDevices[i] = comm.ReverseBytes(brResp.ReadUInt32());
            }

            // 7. Real Device No. List
            ushort realRegCount = comm.ReverseBytes(brResp.ReadUInt16());
            realDevices = new uint[realRegCount];
            for (int i = 0; i < realRegCount; i++)
            {
                realDevices[i] = comm.ReverseBytes(brResp.ReadUInt32());
            }
        }
        #endregion

        #region Function Code (0x42A1 + ACT8004)
        /// <summary>
        /// Requests the current sampling setup, with an empty payload and zero length as for
        /// ACT8003.
        /// </summary>
        public byte[] GenFunc42xxAct8004ReqPacket()
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8004)
            bwReq.Write(comm.ReverseBytes((ushort)0x8004));
            // 3. Length (0x0000)
            ushort length = 0x0000;
            bwReq.Write(comm.ReverseBytes(length));


            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Reverses GenFunc42xxAct8002ReqPacket: three 2-byte fields, then the condition word, then
        /// the two 4-byte values, read only when the condition is numeric.
        /// </summary>
        public TracerSamplingConfig ParseFunc42xxAct8004Resp(byte[] resp)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            TracerSamplingConfig res = new TracerSamplingConfig();
            // 5. Trigger Position.
            res.TriggerPosition = comm.ReverseBytes(brResp.ReadUInt16());

            // 6. Sampling Period.
            res.SamplingPeriod = comm.ReverseBytes(brResp.ReadUInt16());

            // 7. Trigger Register.
            res.RegisterIndex = comm.ReverseBytes(brResp.ReadUInt16());

            ushort triggerConditionWord = comm.ReverseBytes(brResp.ReadUInt16());
            // Splits the condition word. The high byte selects the data type and the low byte
            // holds the bit condition or the compare operator, so 0x0203 gives type 2 and code 3.
            DeviceInfo.DeviceDataType dType = (DeviceInfo.DeviceDataType)(triggerConditionWord >> 8);
            // For a bit condition no comparison values are read, so the stream stops after the
            // condition word.
            if (dType == DeviceInfo.DeviceDataType.Type_Bit)
            {
                // Bit type
                TracerTriggerCondition.BitTypeCondition bitCondition = (TracerTriggerCondition.BitTypeCondition)(triggerConditionWord & 255);
                res.TriggerCondition.SetBitTypeCondition(bitCondition);
            }
            else // Numeric type.
            {
                TracerTriggerCondition.NumericCompareOp numericCompareType = (TracerTriggerCondition.NumericCompareOp)(triggerConditionWord & 255);

                double   firstValue  = 0;
                double   secondValue = 0;
                uint     word1       = comm.ReverseBytes(brResp.ReadUInt32());
                uint     word2       = comm.ReverseBytes(brResp.ReadUInt32());

                // The received word's bytes are reinterpreted according to the data type. Word
                // keeps only the first two bytes via ToInt16; on a little-endian host these are
                // the low 16 bits, sign-extended, so 0x0000FFFF becomes -1. A Word value written
                // by GenFunc42xxAct8002ReqPacket therefore comes back unchanged only within
                // -32768..32767.
                byte[] bWord1 = BitConverter.GetBytes(word1);
                byte[] bWord2 = BitConverter.GetBytes(word2);

                // Create an array of bytes from unsigned integers.
                if (dType == DeviceInfo.DeviceDataType.Type_Word)
                {
                    firstValue = BitConverter.ToInt16(bWord1,0);
                    secondValue = BitConverter.ToInt16(bWord2,0);
                }
                else if (dType == DeviceInfo.DeviceDataType.Type_DWord)
                {
                    // DWord reads all four bytes as a signed 32-bit value.
                    firstValue = BitConverter.ToInt32(bWord1, 0);
                    secondValue = BitConverter.ToInt32(bWord2, 0);
                }
                else if (dType == DeviceInfo.DeviceDataType.Type_Real)
                {
                    // Real reads the IEEE single bits, the inverse of the float encoding in
                    // GenFunc42xxAct8002ReqPacket.
                    firstValue = BitConverter.ToSingle(bWord1, 0);
                    secondValue = BitConverter.ToSingle(bWord2, 0);
                }
                // A numeric type other than Word, DWord or Real leaves both values at 0.
                res.TriggerCondition.SetNumericTypeCondition(dType, numericCompareType, firstValue, secondValue);
            }

            return res;
        }
        #endregion

        #region Function Code (0x42A1 + ACT8005)
        /// <summary>
        /// Requests the recorded samples of one register. The 2-byte register index is the whole
        /// payload, hence length 2 and an 11-byte packet.
        /// </summary>
        public byte[] GenFunc42xxAct8005ReqPacket(ushort triggeredRegisterIndex)
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8005)
            bwReq.Write(comm.ReverseBytes((ushort)0x8005));
            // 3. Length
            ushort length = 0x2;
            bwReq.Write(comm.ReverseBytes(length));

            // 4. Triggered register index
            bwReq.Write(comm.ReverseBytes(triggeredRegisterIndex));

            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            // ToArray copies the bytes out before the streams are closed below.
            byte[] req = msReq.ToArray();

            msReq.Close();
            msReq.Dispose();

            bwReq.Close();
            bwReq.Dispose();

            return req;
        }

        /// <summary>
        /// Decodes one batch of records for a single register. The caller's type decides how the
        /// data is read and which ref array is replaced; the other two are left as passed, and a
        /// type matching none of the branches fills nothing. The remaining count goes out through
        /// remainRecordCount. The number of records in this reply is returned even when no array
        /// was filled.
        /// </summary>
        public int ParseFunc42xxAct8005Resp(byte[] resp, DeviceInfo.DeviceDataType type, 
            ref bool[] bitRecords, ref int[] wordRecords, ref float[] realRecords, 
            ref int remainRecordCount)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // 4. Remaining record count
            remainRecordCount = comm.ReverseBytes(brResp.ReadUInt16());
                

            // 5. Record Count
            ushort recordCount = comm.ReverseBytes(brResp.ReadUInt16());

            // Bit records are packed into a single 32-bit word, record i being bit i. A value of 5
            // (binary 101) with a count of 3 gives true, false, true.
            if (type == DeviceInfo.DeviceDataType.Type_Bit)
            {
                bitRecords = new bool[recordCount];
                uint value = comm.ReverseBytes(brResp.ReadUInt32());
                for (int i = 0; i < recordCount; i++)
                {
                    // Math.Pow yields 2^i as a double, which is cast back to a mask with only bit
                    // i set.
                    uint mask     = (uint)Math.Pow(2, (i));
                    if ((value & mask) == mask)
                    {
                        bitRecords[i] = true;
                    }
                    else
                    {
                        bitRecords[i] = false;
                    }
                }
            }
            else if (type == DeviceInfo.DeviceDataType.Type_Word ||
                     type == DeviceInfo.DeviceDataType.Type_DWord)
            {
                // Word and DWord records both take 4 bytes each and are cast to int. In the
                // default unchecked context 0xFFFFFFFF becomes -1.
                wordRecords = new int[recordCount];
                for (int i = 0; i < recordCount; i++)
                {
                    wordRecords[i] = (int)(comm.ReverseBytes(brResp.ReadUInt32()));
                }
            }
            else if (type == DeviceInfo.DeviceDataType.Type_Real)
            {
                realRecords = new float[recordCount];
                for (int i = 0; i < recordCount; i++)
                {
                    // Real values come as IEEE single bits, as the trigger values are sent.
                    realRecords[i] = BitConverter.ToSingle(BitConverter.GetBytes(comm.ReverseBytes(brResp.ReadUInt32())), 0);
                }
            }
            msResp.Close();
            msResp.Dispose();

            brResp.Close();
            brResp.Dispose();

            // Returns the count taken from the reply, which is also the length of whichever array
            // was filled.
            return recordCount;
        }
        #endregion

        #region Function Code (0x42A1 + ACT8006)
        /// <summary>
        /// Requests the tracer's timestamp, with an empty payload and length 0.
        /// </summary>
        public byte[] GenFunc42xxAct8006ReqPacket()
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8006)
            bwReq.Write(comm.ReverseBytes((ushort)0x8006));
            // 3. Length
            ushort length = 0x0;
            bwReq.Write(comm.ReverseBytes(length));


            // 5. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            return msReq.ToArray();
        }

        /// <summary>
        /// Reads one 8-byte value holding four 16-bit fields, from high to low: year, month × 100 +
        /// day, hour × 100 + minute, and seconds followed by two more decimal digits.
        /// </summary>
        public DateTime ParseFunc42xxAct8006Resp(byte[] resp)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // 5. Data Time
            ulong value = comm.ReverseBytes(brResp.ReadUInt64());
            ushort year  = (ushort)(value >> 48);
            ushort monthDay = (ushort)((value >> 32) & 0xffff);
            ushort hourMin = (ushort)((value >> 16) & 0xffff);
            ushort secondMS10 = (ushort)((value) & 0xffff);

            // Each packed field is split with /100 and %100. An hourMin of 1437 gives hour 14 and
            // minute 37, and a secondMS10 of 5926 gives second 59 with the trailing 26 dropped.
            // Out-of-range parts make the DateTime constructor throw ArgumentOutOfRangeException.
            return new DateTime(year, monthDay/100, monthDay%100, hourMin/100, hourMin%100, secondMS10/100);
        }
        #endregion

        #region Function Code (0x42A1 + ACT8007)
        /// <summary>
        /// Requests the latest records of all devices, with an empty payload and length 0.
        /// </summary>
        public byte[] GenFunc42xxAct8007ReqPacket()
        {
            MemoryStream msReq = new MemoryStream();
            BinaryWriter bwReq = new BinaryWriter(msReq);

            COMMGRLib comm = new COMMGRLib();

            // 0. Sequence number
            bwReq.Write((byte)0x01);
            // 1. Function Code (Fixed = 0x42A1)
            bwReq.Write(comm.ReverseBytes(FunctionCode));
            // 2. Action Type (ACT8007)
            bwReq.Write(comm.ReverseBytes((ushort)0x8007));
            // 3. Length
            ushort length = 0x0000;
            bwReq.Write(comm.ReverseBytes(length));

            // 4. CRC
            bwReq.Write(comm.ReverseBytes((ushort)AH_CRC.GetChecksum(msReq.ToArray())));

            byte[] req = msReq.ToArray();

            msReq.Close();
            msReq.Dispose();

            bwReq.Close();
            bwReq.Dispose();

            return req;
        }

        /// <summary>
        /// Decodes three sections in order (bit, word, real), each a 2-byte record count followed
        /// by its data. For a section whose count is 0, nothing more is read and the matching ref
        /// array stays as the caller passed it. Otherwise that array is replaced by a new one of
        /// the given size.
        /// </summary>
        public void ParseFunc42xxAct8007Resp(byte[] resp,                        
                                             ref bool[] bitRecords, ref int[] wordRecords, ref float[] realRecords)
        {
            MemoryStream msResp = new MemoryStream(resp);
            BinaryReader brResp = new BinaryReader(msResp);

            COMMGRLib comm = new COMMGRLib();

            // 0. Connection Check Code (fixed = 0x0001)
            ushort connChkCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 1. Slave ID
            byte slaveID = brResp.ReadByte();
            // 2. Function Code
            ushort functionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // 3. Action Type
            ushort actTypeOrExceptionCode = comm.ReverseBytes(brResp.ReadUInt16());
            // Length
            ushort length = comm.ReverseBytes(brResp.ReadUInt16());

            // Error Handling
            TracerRespErrorHandling(connChkCode, slaveID, functionCode, actTypeOrExceptionCode);

            // 3.1 Bit device record count.
            ushort bitRecordCount = comm.ReverseBytes(brResp.ReadUInt16());

            // The bit word is read only when the count is non-zero, so after a zero count the next
            // two bytes are already the word-record count.
            if (bitRecordCount > 0)
            {
                bitRecords = new bool[bitRecordCount];
                // As in ParseFunc42xxAct8005Resp, all bit records share one 32-bit word, and
                // record i is taken from bit i by shifting.
                uint value = comm.ReverseBytes(brResp.ReadUInt32());

                for (int i = 0; i < bitRecordCount; i++)
                {
                    bitRecords[i] = (((value >> i) & 1) == 1);
                }
            }

            // 3.1 Word device record count.
            ushort wordRecordCount = comm.ReverseBytes(brResp.ReadUInt16());
            if (wordRecordCount > 0)
            {
                wordRecords = new int[wordRecordCount];

                for (int i = 0; i < wordRecordCount; i++)
                {
                    // Each word record is 4 bytes cast to int, the same decoding
                    // ParseFunc42xxAct8005Resp uses.
                    wordRecords[i] = (int)comm.ReverseBytes(brResp.ReadUInt32());
                }
            }

            // 3.2 Real device record count.
            ushort realRecordCount = comm.ReverseBytes(brResp.ReadUInt16());
            if (realRecordCount > 0)
            {
                realRecords = new float[realRecordCount];

                for (int i = 0; i < realRecordCount; i++)
                {
                    // IEEE single bits, as in ParseFunc42xxAct8005Resp.
                    realRecords[i] = BitConverter.ToSingle(BitConverter.GetBytes(comm.ReverseBytes(brResp.ReadUInt32())), 0);
                }
            }

            msResp.Close();
            msResp.Dispose();

            brResp.Close();
            brResp.Dispose();
        }
        #endregion

        /// <summary>
        /// Checks a reply header in two stages and throws ScopeApException on the first failure. It
        /// returns normally only when the connection check code is below 0x8000 and the function
        /// code is at most 0xC200, which includes the normal reply code 0x42A1.
        /// </summary>
        private void TracerRespErrorHandling(ushort connChkCode, byte slaveID, ushort functionCode, ushort actTypeOrExceptionCode)
        {
            // While received checking message, the Connection Check Code obtains NAK if the 
            // most significant bit of Connection Check Code in the send message is set to 1.
            //-> Slave makes this response if it receives an error from inverter.
            if (connChkCode >= 0x8000)
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_Connection_Error);

            // A function code above 0xC200 is treated as an exception reply. For example, 0xC2A1
            // minus this bit gives 0x42A1, which passes the check below, and the action-type field
            // then holds the exception code.
            const ushort ExceptionResponseBit = 0x8000;
            // If the most significant bit of Function Code is set
            if (functionCode > (0x4200 + ExceptionResponseBit))
            {
                // Get the exception function code.
                ushort exceptionFunctionCode = (ushort)(functionCode - ExceptionResponseBit);

                // Any other exception function code, such as 0xC2B0 giving 0x42B0, is reported
                // with the code in hex instead of a localized message.
                if (exceptionFunctionCode != FunctionCode)
                {
                    throw new ScopeApException("Not Recognized function code = {0}",
                        string.Format("{0:X}", exceptionFunctionCode));
                }

                // Get the input action type language support message. 
                CulturesHelper culturesHelper = new CulturesHelper(new Prj_DataTracer.Properties.Language());
                string exceptionMessage = "";

                // Maps the exception code to a localized message through CulturesHelper, and the
                // exception thrown below carries that text.
                switch (actTypeOrExceptionCode)
                {
                    case ExcpCode_DownloadConf_IllegalRegister:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_DownloadConf_IllegalRegister.ToString());

                        // Register is not exist.
                        break;
                    case ExcpCode_DownloadConf_IncorrectByteLength:
                        // Request Byte length is incorrect.
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_DownloadConf_IncorrectByteLength.ToString());
                        break;
                    // This message is a format string, and its placeholder is filled with
                    // DataTracer.MaxDevice.
                    case ExcpCode_DownloadConf_DeviceCountOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_MaxMonitorDeviceNum.ToString());
                        exceptionMessage = string.Format(exceptionMessage,
                                                        DataTracer.MaxDevice);
                        break;
                    case ExcpCode_DownloadConf_LoggerIsRunning:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_DownloadConf_LoggerIsRunning.ToString());
                        break;
                    case ExcpCode_DownloadConf_SamplePeriodOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_DownloadConf_SamplePeriodOutRange.ToString());
                        break;
                    case ExcpCode_TriggConf_TriggPosOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_TriggConf_TriggPosOutRange.ToString());
                        break;
                    case ExcpCode_TriggConf_TriggTypeOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_TriggConf_TriggTypeOutRange.ToString());
                        break;
                    case ExcpCode_UploadConf_NoDeviceOrSampleParamsDefined:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_UploadConf_NoDeviceOrSampleParamsDefined.ToString());
                        break;
                    case ExcpCode_UploadRecord_SpecificRegiserOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_UploadRecord_SpecificRegiserOutRange.ToString());
                        break;
                    case ExcpCode_Common_InvalidDataTypeOrActType:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Common_InvalidDataTypeOrActType.ToString());
                        break;
                    case ExcpCode_TriggConf_TriggModeOutRange:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_TriggConf_TriggModeOutRange.ToString());
                        break;
                    case ExcpCode_TriggConf_InvalidTriggValue:
                        exceptionMessage = culturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_TriggConf_InvalidTriggValue.ToString());
                        break;
                    // Codes with no case are reported in hex, so 0x1234 gives "Unknown error code:
                    // 1234".
                    default:
                        // Undentified Error Code.
                        exceptionMessage = "Unknown error code: " + string.Format("{0:X}", actTypeOrExceptionCode);
                        break;
                }
                // Pass the acquired language support message to the ScopeApException class.
                throw new ScopeApException(exceptionMessage);
            }
        }
    }
}
