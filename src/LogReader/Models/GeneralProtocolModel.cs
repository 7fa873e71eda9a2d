/*
 * Translates between GenProt frames and typed values. analysisData clears AnalysisResult and hands
 * the bytes to GenProt, and the resultData handler appends each decoded unit. Callers read the
 * units with getAnalysisResult and decode payloads with the return and respone methods. Requests
 * are queued through addPack and collected as one array by getPackResult. Times travel as 32-bit
 * seconds since 1970-01-01.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BriveNor;
using LogReader.Data;

namespace LogReader.Models
{
    class GeneralProtocolModel
    {
        public struct SmallUnitFrame
        {
            public GeneralProtocolData.Code Code;
            public byte[]                   Data;
        }
        private GenProt BaseGenProt = new GenProt();
        private List<SmallUnitFrame> AnalysisResult = new List<SmallUnitFrame>();
        public GeneralProtocolModel()
        {
            // Subscribed once, for the object's lifetime. The cast to Code lets values outside the
            // enum pass through as plain numbers.
            BaseGenProt.resultData += (_args) => AnalysisResult.Add(new SmallUnitFrame { Code = (GeneralProtocolData.Code)_args.SUF.Code, Data = _args.SUF.Data });
        }
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        public bool analysisData(byte[] _data)
        {
            AnalysisResult.Clear();
            // Clearing first drops units from earlier calls; the boolean is whatever
            // analysisAndProcess returns.
            return BaseGenProt.analysisAndProcess(_data);
        }
        public List<SmallUnitFrame> getAnalysisResult()
        {
            // Returns the live list, which the next analysisData call clears, so callers that keep
            // results must copy them first.
            return AnalysisResult;
        }
        /// <summary>
        /// 返回版本号: 主版本号文字, 0x00, TFT版本号文字
        /// </summary>
        /// <param name="_data"></param>
        /// <returns>{ 主版本号, TFT版本号 }</returns>
        public string[] returnVersion(byte[] _data)
        {
            // Splits on NUL: "1.2\03.4" gives {"1.2", "3.4"}, and a trailing NUL adds an empty
            // last element.
            return Encoding.UTF8.GetString(_data).Split('\0');
        }
        /// <summary>
        /// 返回序列号: 文字
        /// </summary>
        public string returnSerialNumberFDA(byte[] _data)
        {
            return Encoding.UTF8.GetString(_data);
        }
        /// <summary>
        /// 返回设备名: 文字
        /// </summary>
        public string returnDeviceName(byte[] _data)
        {
            return Encoding.UTF8.GetString(_data);
        }
        /// <summary>
        /// 返回设备Log时间长度
        /// </summary>
        /// <param name="_data">开始时间[4], 结束时间[4]: 1970-01-01起的秒数, 小端</param>
        /// <returns></returns>
        public DateTime[] returnLogTimeRangeFDA(byte[] _data)
        {
            // Needs eight bytes: 86400 at offset 0 gives 1970-01-02 00:00:00.
            return new DateTime[2] { toDateTime(_data, 0), toDateTime(_data, 4) };
        }
        /// <summary>
        /// 返回Log记录数: 记录数[4], 小端
        /// </summary>
        public uint returnLogDataSizeFDA(byte[] _data)
        {
            return BitConverter.ToUInt32(_data, 0);
        }
        /// <summary>
        /// 返回Log数据: Index[4] 小端, PackNum[1], PackIndex[1], Num[1], Num个记录(每个LogDataModel.DataFormatSize字节)
        /// </summary>
        public LogData returnLogDataFDA(byte[] _data)
        {
            LogData _logdata = new LogData();
            // Bytes 0A 00 00 00 03 01 02 give Index 10, PackNum 3, PackIndex 1 and Num 2.
            _logdata.Index = BitConverter.ToUInt32(_data, 0);
            _logdata.PackNum = _data[4];
            _logdata.PackIndex = _data[5];
            _logdata.Num = _data[6];
            // The range copies every byte after the seven-byte header into a new array.
            _logdata.Data = _data[7..];
            return _logdata;
        }
        /// <summary>
        /// 应答: 错误码[1], GeneralProtocolData.Error.Ok为成功
        /// </summary>
        public bool responeELDG(byte[] _data)
        {
            // An empty payload counts as failure, as does any first byte other than 0x01.
            return _data.Length > 0 && _data[0] == (byte)GeneralProtocolData.Error.Ok;
        }
        public bool responeResetPasswordFDA(byte[] _data)
        {
            // The reset-password and delete-log replies use the same single-byte rule.
            return responeELDG(_data);
        }
        public bool responeDeleteLogDataFDA(byte[] _data)
        {
            return responeELDG(_data);
        }
        #region 打包
        public struct LogData
        {
            public uint   Index;
            public byte   PackNum;
            public byte   PackIndex;
            public byte   Num;
            public byte[] Data;
        }
        public class EventArgs
        {
           public double[] GoalTemperature;
        }
        public bool getVersion()
        {
            return addPack(GeneralProtocolData.Code.GetVersion);
        }
        public bool getSerialNumberAdd2Pack()
        {
            return addPack(GeneralProtocolData.Code.GetSerialNumber);
        }
        public bool initialSystem()
        {
            return addPack(GeneralProtocolData.Code.InitialSystem);
        }
        public bool resetPassword()
        {
            return addPack(GeneralProtocolData.Code.ResetPassword);
        }
        public bool deleteLogData()
        {
            return addPack(GeneralProtocolData.Code.DeleteLogData);
        }
        #region private area
        public bool addPack(GeneralProtocolData.Code _code, byte[] _data = null, Int32 _len = 0)
        {
            // When _len is zero, _data is passed whole, or as null. When _len is above zero, only
            // its first _len bytes are copied, so _data must hold at least that many.
            return BaseGenProt.addPack(GenProt.ProtocolVersion.Version0x, (GenProt.ProtocolCode)_code, (_len == 0) ? _data : _data[.._len]);
        }
        public bool clearPak()
        {
            // The packed bytes are fetched and discarded.
            BaseGenProt.getPackReusltData(GenProt.ProtocolVersion.Version0x);
            return true;
        }
        public bool getLogTimeRangeAdd2Pack()
        {
            return addPack(GeneralProtocolData.Code.GetLogTimeRange);
        }
        /// <summary>
        /// 设置导出时间段: 开始时间[4], 结束时间[4]: 1970-01-01起的秒数, 小端
        /// </summary>
        public bool setTimeRangeForLogDataAdd2Pack(DateTime _start, DateTime _end)
        {
            byte[] data = new byte[8];
            // 1970-01-02 00:00:00 becomes 86400, written as 80 51 01 00.
            toSeconds(_start).CopyTo(data, 0);
            toSeconds(_end).CopyTo(data, 4);
            return addPack(GeneralProtocolData.Code.SetTimeRangeForLogData, data);
        }
        /// <summary>
        /// 读取下一段Log: Index[4] 小端, 记录数[1]
        /// </summary>
        public bool getNextLogDataAdd2Pack(UInt32 _index, byte _num)
        {
            byte[] data = new byte[5];
            BitConverter.GetBytes(_index).CopyTo(data, 0);
            // Index 256 with _num 8 packs as 00 01 00 00 08.
            data[4] = _num;
            return addPack(GeneralProtocolData.Code.GetNextLogData, data);
        }
        public bool setEndLogDataReadAdd2Pack()
        {
            return addPack(GeneralProtocolData.Code.SetEndLogDataRead);
        }

        public byte[] getPackResult()
        {
            return BaseGenProt.getPackReusltData(GenProt.ProtocolVersion.Version0x);
        }
        private static DateTime toDateTime(byte[] _data, int _offset)
        {
            return new DateTime(1970, 1, 1).AddSeconds(BitConverter.ToUInt32(_data, _offset));
        }
        private static byte[] toSeconds(DateTime _time)
        {
            // The cast truncates fractional seconds, and BitConverter writes in machine byte
            // order, which is little-endian on Windows.
            return BitConverter.GetBytes((UInt32)_time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }
        #endregion
        #endregion
    }
}
