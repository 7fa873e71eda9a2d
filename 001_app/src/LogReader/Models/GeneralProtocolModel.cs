using System;
using System.Collections.Generic;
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
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        public bool analysisData(byte[] _data)
        {

            return true;
        }
        public List<SmallUnitFrame> getAnalysisResult()
        {
            return new List<SmallUnitFrame>();
        }
        /// <summary>
        /// 返回设备Log时间长度
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        public DateTime[] returnLogTimeRangeFDA(byte[] _data)
        {
            return new DateTime[2];
        }
        public uint returnLogDataSizeFDA(byte[] _data)
        {
            return 155;
        }
        public LogData returnLogDataFDA(byte[] _data)
        {
            LogData _logdata = new LogData();

            return _logdata;
        }
        public bool responeELDG(byte[] _data)
        {

            return true;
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
        #region private area
        public bool addPack(GeneralProtocolData.Code _code, byte[] _data = null, Int32 _len = 0)
        {

            return true;
        }
        public bool clearPak()
        {
            
            return true;
        }
        public bool getLogTimeRangeAdd2Pack()
        {
            return true;
        }
        public bool setTimeRangeForLogDataAdd2Pack(DateTime _start, DateTime _end)
        {

            return true;
        }
        public bool getNextLogDataAdd2Pack(UInt32 _index, byte _num)
        {

            return true;
        }
        public bool setEndLogDataReadAdd2Pack()
        {

            return true;
        }

        public byte[] getPackResult()
        {
            
            return new byte[1] { 0X01 };
        }
        #endregion
        #endregion
    }
}
