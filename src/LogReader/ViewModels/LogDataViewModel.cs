/*
 * Works out the time span covered by the log files in a "Log" folder. The start is the file-system
 * creation time of the first file by sorted name. The end is the time stamp of the last record in
 * the last file. The constructor runs the search immediately and discards its result. When the
 * search fails, the properties keep default or partly set values.
 */
namespace LogReader.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// ログ時間情報
    /// </summary>
    internal class LogDataViewModel
    {
        /// <summary>
        /// 開始時間
        /// </summary>
        private DateTime StartTimeInside;

        /// <summary>
        /// 終了時間
        /// </summary>
        private DateTime EndTimeInside;

        /// <summary>
        /// 初めに見つかったログファイル名
        /// </summary>
        private string FirstLogFileNameInside;

        /// <summary>
        /// 最後に見つかったログファイル名
        /// </summary>
        private string LastLogFileNameInside;

        /// <summary>
        /// 開始時間
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return StartTimeInside;
            }
            set
            {
                StartTimeInside = value;
            }
        }

        /// <summary>
        /// 終了時間
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return EndTimeInside;
            }
            set
            {
                EndTimeInside = value;
            }
        }

        /// <summary>
        /// 初めに見つかったログファイル名
        /// </summary>
        public string FirstLogFileName
        {
            get
            {
                return this.FirstLogFileNameInside;
            }
            set
            {
                this.FirstLogFileNameInside = value;
            }
        }

        /// <summary>
        /// 最後に見つかったログファイル名
        /// </summary>
        public string LastLogFileName
        {
            get
            {
                return this.LastLogFileNameInside;
            }
            set
            {
                this.LastLogFileNameInside = value;
            }
        }

        /// <summary>
        /// ログファイルを探す
        /// </summary>
        /// <returns>true：見つかった / false：見つからない</returns>
        private bool findLogFile(string _path)
        {
            // Files are sorted by full path as strings. With date-named files such as
            // 20230913.log, that puts the oldest day first and the newest day last.
            bool ret = false;
            List<string> files = new List<string>();
            DirectoryInfo dir = new DirectoryInfo(_path);
            if (dir.Exists)
            {
                files = Directory.GetFiles(_path).ToList();
                if (files.Count != 0)
                {
                    files.Sort();
                    FirstLogFileNameInside = files.First();
                    LastLogFileNameInside = files.Last();
                    FileInfo fileinfo = new FileInfo(FirstLogFileNameInside);
                    if (fileinfo.Exists)
                    {
                        // The start is taken from the file system rather than from a record, so
                        // copying the files can change it.
                        StartTimeInside = fileinfo.CreationTime;
                        fileinfo = new FileInfo(LastLogFileNameInside);
                        // The last file must hold at least one full record slot, or no end time is
                        // read and the method returns false even though StartTime is already set.
                        if (fileinfo.Exists && fileinfo.Length >= Models.LogDataModel.DataOccupancySize)
                        {
                            BinaryReader br;
                            FileStream fs = new FileStream(LastLogFileNameInside, FileMode.Open, FileAccess.Read);
                            byte[] buf = new byte[Models.LogDataModel.DataFormatSize];
                            br = new BinaryReader(fs);
                            // Seeks back one DataOccupancySize slot from the end but parses only
                            // DataFormatSize bytes of it, which is the leading part of the record.
                            br.BaseStream.Seek(-Models.LogDataModel.DataOccupancySize, SeekOrigin.End);
                            br.Read(buf, 0, Models.LogDataModel.DataFormatSize);
                            Models.LogDataModel log = new Models.LogDataModel(buf, 0);
                            EndTimeInside = log.FormatTime;
                            br.Close();
                            br.Dispose();
                            // Returns true only when both the start and end times were read.
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogDataViewModel(string _path)
        {
            // The path is expected to end with a separator, e.g. "E:\" becomes "E:\Log\".
            findLogFile(_path + "Log\\");
        }
    }
}
