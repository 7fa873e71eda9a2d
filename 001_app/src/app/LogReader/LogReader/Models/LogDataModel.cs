using System;

namespace LogReader.Models
{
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

        public static readonly Int32 DataFormatSize;
        public static readonly Int32 DataOccupancySize;
    }
}
