/*
 * Decodes one fixed 16-byte log record at a given offset into time and temperature properties.
 */
using System;

namespace LogReader.Models
{
    /// <summary>
    /// Log记录: 时间[4] (1970-01-01起的秒数), 箱内/环境/设定/上限/下限温度[各2] (有符号, 0.1℃), 错误码[1], 开盖状态[1] (0 : 关), 小端
    /// </summary>
    class LogDataModel
    {
        public ulong Time { get; set; }
        public DateTime FormatTime { get; set; }
        public double BoxInsideTemperature { get; set; }
        public byte ErrorCode { get; set; }
        public double TargetTemperature { get; set; }
        public double UplimitTemperature { get; set; }
        public double DownlimitTemperature { get; set; }
        public double OutsideTemperature { get; set; }
        public bool LidOpen { get; set; }

        public static readonly Int32 DataFormatSize = 16;
        public static readonly Int32 DataOccupancySize = DataFormatSize;

        /// <summary>
        /// 从数据中读取一条记录
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_offset">记录的开始位置</param>
        /// <param name="_size">记录长度, 记录固定为DataFormatSize字节</param>
        public LogDataModel(byte[] _data, int _offset, int _size = 0)
        {
            // Bytes _offset through _offset+15 must exist, otherwise BitConverter or the array
            // index throws.
            Time = BitConverter.ToUInt32(_data, _offset);
            FormatTime = new DateTime(1970, 1, 1).AddSeconds(Time);
            // Temperatures are signed tenths of a degree: bytes FB FF read as -5, which becomes
            // -0.5 ℃.
            BoxInsideTemperature = BitConverter.ToInt16(_data, _offset + 4) / 10.0;
            OutsideTemperature = BitConverter.ToInt16(_data, _offset + 6) / 10.0;
            TargetTemperature = BitConverter.ToInt16(_data, _offset + 8) / 10.0;
            UplimitTemperature = BitConverter.ToInt16(_data, _offset + 10) / 10.0;
            DownlimitTemperature = BitConverter.ToInt16(_data, _offset + 12) / 10.0;
            ErrorCode = _data[_offset + 14];
            // Any non-zero byte counts as open.
            LidOpen = _data[_offset + 15] != 0;
        }
    }
}
