/*
 * Encodes and decodes frames made of a version byte, a unit count byte, then that many units, each
 * a length byte, a function-code byte and a payload. Incoming bytes go through analysisAndProcess,
 * which calls unpack; unpack calls unpackVer0x once per unit and collects the units in RecvSUFs,
 * then analysisAndProcess raises resultData once per unit and clears the list. Outgoing units are
 * queued with addPack, and getPackReusltData turns the queue into one frame and empties it. Only
 * the 0x version actually parses or builds units.
 */
using System;
using System.Collections.Generic;

namespace BriveNor
{
    public class GenProt
    {
        /// <summary>
        /// One-byte function codes. unpackVer0x accepts a code byte only if it is one of these
        /// values, so bytes in the gaps such as 0x1D to 0x30 or 0x50 to 0x51 make the whole frame
        /// fail.
        /// </summary>
        public enum ProtocolCode //协议功能码
        {
            Unknow = 0,
            GetAllDescription = 0x10,
            GetNTCQuantity = 0x11,
            RetrunNTCQuantity = 0x12,
            GetPWMQuantity = 0x13,
            RetrunPWMQuantity = 0x14,
            GetGoalTemperatureQuantity = 0x15,
            ReturnGoalTemperatureQuantity = 0x16,
            GetOverHeatQuantity = 0x17,
            RetrunOverHeatQuantity = 0x18,
            GetSerialNumber = 0x19,
            RetrunSerialNumber = 0x1A,
            GetPIDQuantity = 0x1B,
            ReturnPIDQuantity = 0x1C,
            GetNTCsValue = 0x31,
            ReturnNTCsValue = 0x32,
            GetPWMsValue = 0x33,
            RetrunPWMsValue = 0x34,
            GetGoalTemperaturesValue = 0x35,
            RetrunGoalTemperaturesValue = 0x36,
            GetOverHeatsValue = 0x37,
            RetrunOverHeatsValue = 0x38,
            GetPIDsValue = 0x39,
            RetrunPIDsValue = 0x3A,
            SetGoalTemperaturesValue = 0x3B,
            RespondGoalTemperaturesSet = 0x3C,
            SetOverheatsValue = 0x3D,
            RespondOverHeatsSet = 0x3E,
            SetPIDsValue = 0x3F,
            RespondPIDsSet = 0x40,
            ReadLogInformation = 0x41,
            ReturnLogInformation = 0x42,
            RespondLogInformationReturn = 0x43,
            GetPWMsRange = 0x44,
            ReturnPWMsRange = 0x45,
            SetPWMsRange = 0x46,
            RespondPWMsRange = 0x47,
            GetSimpleStateChange = 0x48,
            ReturnSimpleStateChange = 0x49,
            GetBatteryPowerValue = 0x4A,
            ReturnBatteryPowerValue = 0x4B,
            SetBLEState = 0x4C,
            ReturnBLEState = 0x4D,
            SetDataTransfer = 0x4E,
            ReturnDataTransfer = 0x4F,
            GetLogTimeRange = 0x52,
            ReturnLogTimeRange = 0x53,
            SetTimeRangeForLogData = 0x54,
            ReturnLogDataSize = 0x55,
            GetNextLogData = 0x56,
            ReturnLogData = 0x57,
            SetEndLogDataRead = 0x58,
            ResponeELDG = 0x59,
            GetVersion = 0x5A,
            ReturnVersion = 0x5B,
            ReturnDeviceName = 0x5C,
            InitialSystem = 0x5D,
            ResponeIntial = 0x5E,
            ResetPassword = 0x5F,
            ResponeResetPassword = 0x60,
            DeleteLogData = 0x61,
            ResponeDeleteLogData = 0x62
        }

        /// <summary>
        /// Only the high nibble of the version byte is matched against these values; the low nibble
        /// holds a sub-version, such as SubVer when sending.
        /// </summary>
        public enum ProtocolVersion //协议版本号
        {
            Version0x = 0x00,
            Version1x = 0x10,
            Version2x = 0x20,
            Unknow = 0xFF
        }

        public struct SmallUnitFrame //一个协议代码 和一个数据
        {
            public ProtocolCode Code;
            /// <summary>
            /// Payload only; the length byte and code byte are not included.
            /// </summary>
            public byte[] Data;
        }

        public struct ResultEventArgs
        {
            public ProtocolVersion Ver;
            public SmallUnitFrame SUF;
        }

        public delegate void getProtocolData(ResultEventArgs _args);

        public event getProtocolData resultData;
        /// <summary>
        /// OR'd into the low nibble of byte 0 of every built 0x frame, giving 0x03.
        /// </summary>
        private byte SubVer = 0x03;

        List<SmallUnitFrame> RecvSUFs;
        List<SmallUnitFrame> SendSUFs;
        public GenProt()
        {
            RecvSUFs = new List<SmallUnitFrame>();
            SendSUFs = new List<SmallUnitFrame>();
        }

        private bool unpack(byte[] _data, int _len, out ProtocolVersion _ver)
        {
            bool re = false;
            int count = 0;
            byte _version = 0x00;
            int offset = 0;
            _ver = ProtocolVersion.Unknow;
            // A frame needs at least the version byte, the count byte and one more byte.
            if (_data == null || _len < 3 || _len > _data.Length)
                return re;
            _version = _data[0];
            count = _data[1];
            // Byte 0x03 masks to 0x00 and selects Version0x. 0xF0 matches no case because Unknow
            // is 0xFF, so it falls to default like 0x30 to 0xE0.
            switch ((ProtocolVersion)(_version & 0xF0))
            {
                case ProtocolVersion.Version0x:
                    _ver = ProtocolVersion.Version0x;
                    {
                        SmallUnitFrame buffer;
                        buffer.Code = ProtocolCode.Unknow;
                        buffer.Data = null;
                        offset = 2;
                        for (int i = 0; i < count; i++)
                        {
                            // The first test makes sure the code byte lies inside _len. The second
                            // makes sure the whole unit does: the length byte L counts the code
                            // byte plus the payload, so the unit ends at offset+1+L.
                            if (offset + 1 >= _len || offset + 1 + _data[offset] > _len)
                                return re;
                            buffer = unpackVer0x(_data, offset);
                            // Unknow means a zero length byte or an undefined code. Units already
                            // added stay in RecvSUFs, but analysisAndProcess clears them without
                            // raising any events.
                            if (buffer.Code == ProtocolCode.Unknow)
                                return re;
                            else
                            {
                                RecvSUFs.Add(buffer);
                                // Moves past the length byte, the code byte and the payload, which
                                // is L+1 bytes. Bytes after the last counted unit are ignored, and
                                // a count of 0 succeeds with no units.
                                offset = offset + buffer.Data.Length + 2;
                                buffer.Code = ProtocolCode.Unknow;
                                buffer.Data = null;
                            }
                        }
                    }
                    break;
                // 1x and 2x frames are accepted here but not parsed, so analysisAndProcess returns
                // true for them without raising any event.
                case ProtocolVersion.Version1x:
                    _ver = ProtocolVersion.Version1x;
                    break;
                case ProtocolVersion.Version2x:
                    _ver = ProtocolVersion.Version2x;
                    break;
                default:
                    return re;
            }
            re = true;

            return re;
        }

        private SmallUnitFrame unpackVer0x(byte[] _data, int _offset)
        {
            SmallUnitFrame buffer;
            buffer = new SmallUnitFrame();
            buffer.Code = ProtocolCode.Unknow;
            // These checks use the array length rather than the caller's _len; unpack has already
            // bounded the unit by _len.
            if (_offset < 0 || _offset + 1 >= _data.Length)
                return buffer;
            byte _len = _data[_offset];
            if (_offset + 1 + _len > _data.Length)
                return buffer;
            if (_len != 0)
            {
                if (Enum.IsDefined(typeof(ProtocolCode), (int)_data[_offset + 1]))
                    buffer.Code = (ProtocolCode)_data[_offset + 1];
                buffer.Data = new byte[_len - 1];
                // Example: bytes 03 01 03 19 AA BB at offset 2 give L=3, code 0x19
                // (GetSerialNumber) and Data AA BB.
                Buffer.BlockCopy(_data, _offset + 2, buffer.Data, 0, _len - 1);
            }
            return buffer;
        }

        public bool analysisAndProcess(byte[] _srcdata, int _len = 0)
        {
            bool re = false;
            int len = 0;
            ProtocolVersion ver = ProtocolVersion.Unknow;
            if (_srcdata == null)
                return re;
            // A _len of 0 means the whole array is used.
            if (_len == 0)
                len = _srcdata.Length;
            else len = _len;
            re = unpack(_srcdata, len, out ver);
            switch (re ? ver : ProtocolVersion.Unknow)
            {
                case ProtocolVersion.Version0x:
                    foreach (var item in RecvSUFs)
                    {
                        parsingV0x(item);
                    }
                    re = true;
                    break;
                default: break;
            }
            // Clearing the list here, whether or not the frame succeeded, keeps units from one
            // call from reaching the next call.
            RecvSUFs.Clear();



            return re;
        }

        private bool parsingV0x(SmallUnitFrame _suf)
        {
            bool re = false;
            //使用事件处理机制
            ResultEventArgs buffer;
            buffer.Ver = ProtocolVersion.Version0x;
            buffer.SUF = _suf;
            // Handlers run synchronously, in unit order, before analysisAndProcess returns. The
            // returned value is always false and the caller ignores it.
            resultData?.Invoke(buffer);
            return re;
        }

        public bool addPack(ProtocolVersion _ver, ProtocolCode _code, byte[] _data)
        {
            bool re = false;
            SmallUnitFrame buffer;
            if (_code == ProtocolCode.Unknow)
                return re;
            // A null payload becomes an empty payload. The bytes are copied, so the caller can
            // reuse its array after queuing.
            _data ??= Array.Empty<byte>();
            buffer.Code = _code;
            buffer.Data = new byte[_data.Length];
            Buffer.BlockCopy(_data, 0, buffer.Data, 0, buffer.Data.Length);
            SendSUFs.Add(buffer);
            re = true;
            return re;
        }

        public byte[] getPackReusltData(ProtocolVersion _ver)
        {
            byte[] re = null;
            int len = 0;
            switch (_ver)
            {
                case ProtocolVersion.Version0x:
                    int offset = 0;
                    // Two header bytes, plus a length byte, a code byte and the payload for each
                    // unit. One unit with payload AA BB gives 2+2+2=6 bytes.
                    len = 0x02;
                    foreach (var item in SendSUFs)
                    {
                        len = len + 2 + item.Data.Length;
                    }
                    re = new byte[len];
                    re[0] = (byte)((byte)ProtocolVersion.Version0x | SubVer);
                    // The count and each unit length are written as single bytes, matching what
                    // unpack reads back.
                    re[1] = (byte)SendSUFs.Count;
                    foreach (var item in SendSUFs)
                    {
                        re[2 + offset] = (byte)(item.Data.Length + 1);
                        re[3 + offset] = (byte)item.Code;
                        // With code 0x19 and payload AA BB the frame is 03 01 03 19 AA BB, which
                        // analysisAndProcess decodes back into the same unit. An empty queue gives
                        // just 03 00.
                        Buffer.BlockCopy(item.Data, 0, re, 4 + offset, item.Data.Length);
                        offset = offset + 2 + item.Data.Length;
                    }
                    // The queue is emptied only for version 0x. Other versions return null and
                    // leave the queued units in place.
                    SendSUFs.Clear();
                    break;
                case ProtocolVersion.Version1x:
                    break;
                case ProtocolVersion.Version2x:
                    break;
                default:
                    break;
            }
            return re;
        }




    }
}
