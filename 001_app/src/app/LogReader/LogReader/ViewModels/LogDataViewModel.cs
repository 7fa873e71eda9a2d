/*
 * Holds a log's start and end times and its first and last file names as settable properties, with
 * no logic.
 */
using System;

namespace LogReader.ViewModels
{
    /// <summary>
    /// 日志数据的时间区间与文件名
    /// </summary>
    class LogDataViewModel
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string FirstLogFileName { get; set; }
        public string LastLogFileName { get; set; }
    }
}
