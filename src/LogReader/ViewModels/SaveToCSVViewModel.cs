/*
 * Exports temperature log records to CSV in two ways. save reads daily binary files
 * "Log\yyyyMMdd.log" under DevPath. It finds the requested range in each file by binary search on
 * the first four bytes of each record, a little-endian count of seconds since 1970. It then writes
 * a header and one row per record while reporting progress. The incremental path calls create to
 * open the file and write the header, add to parse raw record bytes into buffered rows, then
 * ExcuteSave to commit or CheckExcute to discard the buffer, and close at the end. Times holds the
 * range shown in headers and used by save.
 */
namespace LogReader.ViewModels
{
    using Models;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using static Models.GlobalSettingDataModel;

    internal class SaveToCSVViewModel
    {
        private DateTime[] Times;

        private readonly int MaxLogCount = 172800;

        private string DevName;

        private string DevPathInside = string.Empty;

        private string SerialNumberInside;

        private string ConnectedModel = "";

        /// <summary>
        /// Written as the LogReader Version line of every CSV header.
        /// </summary>
        private string Version = "0.89(2023/09/13)";

        public string MainVersion;

        public string TFTVersion;

        public delegate void DataProcessingProgress(double _value);

        /// <summary>
        /// 進捗状況
        /// </summary>
        public event DataProcessingProgress DataProcessingProgressEvent;

        public delegate void Completed();

        /// <summary>
        /// 完了通知
        /// </summary>
        public event Completed CompletedEvent;

        /// <summary>
        /// Writer for the incremental export. It is null when no file is open, and ExcuteSave then
        /// drops the buffer.
        /// </summary>
        private StreamWriter LogDataSW;

        /// <summary>
        /// Row number that continues across add calls. create resets it to 0.
        /// </summary>
        private uint WriteLogIndex;

        /// <summary>
        /// Rows accepted by add but not yet written to the file.
        /// </summary>
        private string LogDataBuf = "";

        /// <summary>
        /// Time of the newest record accepted into the buffer. add keeps only records strictly
        /// later than this.
        /// </summary>
        private DateTime LastLogTimeBuf = DateTime.MinValue;

        /// <summary>
        /// Time of the newest committed record. CheckExcute rolls LastLogTimeBuf back to this
        /// value.
        /// </summary>
        private DateTime LastLogTime = DateTime.MinValue;

        /// <summary>
        /// 対象Deviceパス設定
        /// </summary>
        public string DevPath
        {
            set
            {
                DevPathInside = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveToCSVViewModel()
        {
            DevName = string.Empty;
            Times = new DateTime[2];
            SerialNumberInside = string.Empty;
        }

        public SaveToCSVViewModel(DateTime _start, DateTime _end)
        {
            DevName = string.Empty;
            SerialNumberInside = string.Empty;
            Times = new DateTime[2];
            Times[0] = _start;
            Times[1] = _end;
        }

        /// <summary>
        /// CSVヘッダ部の作成
        /// </summary>
        private string createTexCSVHead(string _devname, DateTime _starttime, DateTime _endtime, string _serialnumber, string _mainver, string _tftver)
        {
            // Times are formatted with "G" in the current culture. The device name line is
            // followed by a blank line, and the header ends with a blank line before the column
            // titles.
            string tmp = string.Empty;

            tmp += "Device Name,";
            tmp += _devname;
            tmp += "\r\n\r\n";

            tmp += "Serial No.,";
            tmp += _serialnumber;
            tmp += "\r\n";

            tmp += "Main Version,";
            tmp += _mainver;
            tmp += "\r\n";

            tmp += "TFT Version,";
            tmp += _tftver;
            tmp += "\r\n";

            tmp += "LogReader Version,";
            tmp += Version;
            tmp += "\r\n";

            tmp += "Connection Mode,";
            tmp += ConnectedModel;
            tmp += "\r\n";

            tmp += "Export Start,";
            tmp += _starttime.ToString("G");
            tmp += "\r\n";

            tmp += "Export End,";
            tmp += _endtime.ToString("G");
            tmp += "\r\n";

            tmp += "\r\n";
            // Each data row from log2CSV ends with a comma after Lid State, so it has one more,
            // empty, field than this title line.
            tmp += "No., Time, Inside Temperature, Ambient Temperature, Setting Temperature, Upper Limit Temperature,Lower Limit Temperature, Error Code, Lid State\r\n";

            return tmp;
        }

        /// <summary>
        /// ログデータからCSV用文字列変換
        /// </summary>
        private string log2CSV(Models.LogDataModel _log, uint _index)
        {
            // A null log gives an empty string, which adds no row and no line break. Temperatures
            // are shown with one decimal, e.g. 5 gives "5.0".
            string tmp = string.Empty;
            if (_log != null)
            {
                tmp += _index.ToString() + ",";
                tmp += _log.FormatTime.ToString("G") + ",";
                tmp += _log.BoxInsideTemperature.ToString("f1") + ",";
                tmp += _log.OutsideTemperature.ToString("f1") + ",";
                tmp += _log.TargetTemperature.ToString("f1") + ",";
                tmp += _log.UplimitTemperature.ToString("f1") + ",";
                tmp += _log.DownlimitTemperature.ToString("f1") + ",";
                tmp += _log.ErrorCode + ",";
                tmp += _log.LidOpen.ToString() + ",";
                tmp += "\r\n";
            }
            return tmp;
        }

        /// <summary>
        /// バイナリファイルから、指定時間の場所を二分探索で探す
        /// </summary>
        private long locateDataInFile(string _fullfilepath, DateTime _targettime)
        {
            // Returns the byte offset of the first record whose time is strictly greater than the
            // target. It returns -1 when the path is empty or the file is missing. Example with
            // record times 100, 200, 300 and target 200: tmin=0 and tmax=2. At tnew=1, 200>=200
            // gives tmin=2. At tnew=2, 200<300 gives tmax=1. The loop ends and the result is
            // 2*size_int. Records must be sorted by time.
            long ret = -1;
            // Seconds since 1970 are taken from the DateTime as it is, with no time-zone
            // conversion, and truncated to uint.
            uint targettime = (uint)_targettime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            uint targettemp = 0;
            long tmin = 0;
            long tmax = 0;
            long tnew = 0;
            byte[] buf = new byte[Models.LogDataModel.DataOccupancySize];
            FileInfo logfile = null;
            int size_int = Models.LogDataModel.DataFormatSize;
            if (_fullfilepath != string.Empty)
            {
                logfile = new FileInfo(_fullfilepath);
                if (logfile.Exists)
                {
                    FileStream file = new FileStream(_fullfilepath, FileMode.Open, FileAccess.Read);
                    if (file != null)
                    {
                        BinaryReader reader = new BinaryReader(file);
                        if (reader == null)
                        {
                            file.Close();
                        }
                        else
                        {
                            tmin = 0;
                            // A file shorter than one record gives tmax=-1, so the loop is skipped
                            // and the offset is 0.
                            tmax = (logfile.Length / size_int) - 1;
                            while (tmin <= tmax)
                            {
                                tnew = (tmin + tmax) / 2;
                                reader.BaseStream.Seek(tnew * size_int, SeekOrigin.Begin);
                                reader.Read(buf, 0, size_int);
                                targettemp = (uint)buf[0] + ((((uint)buf[1] << 8) & 0xff00) | (((uint)buf[2] << 16) & 0xff0000) | (((uint)buf[3] << 24) & 0xff000000));
                                if (targettime >= targettemp)
                                {
                                    tmin = tnew + 1;
                                }
                                else if (targettime < targettemp)
                                {
                                    tmax = tnew - 1;
                                }
                            }
                            ret = tmin * size_int;
                            reader.Close();
                            file.Close();
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// ログ切り出し、保存
        /// </summary>
        private bool readLogToSave(string _filenmame, string _folderpath, DateTime _start, DateTime _end)
        {
            // Walks one daily file per day, cuts the first day at _start and the last day at one
            // hour past _end, and writes each record in between. It returns true whenever the
            // folder and file name are non-empty, even if no log file exists.
            bool ret = false;
            uint index = 0;
            double threshold = 0;
            double value = 0;
            if ((_folderpath != null) && (_folderpath != string.Empty) && (_filenmame != string.Empty))
            {
                StreamWriter csv = new StreamWriter(_filenmame, false);

                DateTime starttmp = new DateTime(_start.Year, _start.Month, _start.Day, _start.Hour, 0, 0);
                DateTime endtmp = new DateTime(_end.Year, _end.Month, _end.Day, _end.Hour, 0, 0);

                double max = 1000;
                TimeSpan tmp1 = _end - _start;
                // Records per progress step for the whole range. If start equals end, TotalDays is
                // 0 and the double division gives infinity, so rate becomes 0 and the event fires
                // on every record.
                threshold = max / tmp1.TotalDays;

                // Example: start on day D at 14:30 and end on day D+2 at 08:00. starttmp is D
                // 14:00 and endtmp is D+3 00:00, so the loop reads the files for D, D+1 and D+2.
                // On a single day, endtmp is _end itself, and one step of AddDays passes it.
                if ((_start.Year == _end.Year) && (_start.Month == _end.Month) && (_start.Day == _end.Day))
                {
                    endtmp = _end;
                }
                else
                {
                    endtmp = _end.Date.AddDays(1);
                }
                while (starttmp < endtmp)
                {
                    string fname = string.Empty;
                    fname += starttmp.Year.ToString("D4");
                    fname += starttmp.Month.ToString("D2");
                    fname += starttmp.Day.ToString("D2");
                    fname += ".log";
                    string cfullpath = _folderpath + "Log\\" + fname;
                    FileInfo logfile = new FileInfo(cfullpath);
                    if (logfile.Exists)
                    {
                        long s = 0;
                        long e = logfile.Length;

                        if ((starttmp.Year == _start.Year) && (starttmp.Month == _start.Month) && (starttmp.Day == _start.Day))
                        {
                            // Offset just past any records stamped exactly at _start. A negative
                            // result stops the whole export and leaves the rows written so far.
                            s = locateDataInFile(cfullpath, _start);
                            if (s < 0)
                            {
                                break;
                            }
                        }

                        if ((starttmp.Year == _end.Year) && (starttmp.Month == _end.Month) && (starttmp.Day == _end.Day))
                        {
                            // Reads up to one hour past _end. For example, _end at 08:00 keeps
                            // records up to and including 09:00.
                            e = locateDataInFile(cfullpath, _end.AddHours(1));
                            if (e < 0)
                            {
                                break;
                            }
                        }

                        FileStream file = new FileStream(cfullpath, FileMode.Open, FileAccess.Read);
                        BinaryReader reader = new BinaryReader(file);
                        int size = (int)(e - s);
                        byte[] buf = new byte[size];
                        reader.BaseStream.Seek(s, SeekOrigin.Begin);
                        reader.Read(buf, 0, size);
                        // Integer record count divided by the double threshold. Example: a 2-day
                        // range gives threshold 500, and a slice of 1500 records gives rate 3. tmp
                        // then reaches 1 every second record, and each event adds 0.1 to the
                        // reported value.
                        double rate = (size / Models.LogDataModel.DataOccupancySize) / threshold;
                        double tmp = rate;
                        for (int i = 0; i < (size / Models.LogDataModel.DataOccupancySize); i++)
                        {
                            Models.LogDataModel ld = new Models.LogDataModel(buf, i * Models.LogDataModel.DataOccupancySize, 0);
                            // The header is written before the first record only, so a range with
                            // no records produces an empty file. It always labels the connection
                            // as USB and uses Times, not _start and _end.
                            if (index == 0)
                            {
                                ConnectedModel = "USB";
                                csv.Write(createTexCSVHead(DevName, Times[0], Times[1], SerialNumberInside, MainVersion, TFTVersion));
                            }
                            // This overload treats the row as a composite format string with the
                            // offset as its argument. The row is written unchanged as long as it
                            // contains no braces.
                            csv.Write(log2CSV(ld, index), i * Models.LogDataModel.DataOccupancySize);

                            index++;
                            tmp--;
                            if ((DataProcessingProgressEvent != null) && (tmp <= 1))
                            {
                                tmp = rate;
                                value++;
                                DataProcessingProgressEvent(value / 10);
                            }
                        }
                        reader.Close();
                        file.Close();
                    }
                    starttmp = starttmp.AddDays(1);
                }
                // The writer is closed only on this path. A break above still reaches it.
                csv.Close();
                ret = true;
            }
            return ret;
        }

        private string setSaveFileName(string _filter)
        {
            string ret = string.Empty;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = _filter;
            if (sfd.ShowDialog() == true)
            {
                ret = sfd.FileName;
            }
            return ret;
        }

        /// <summary>
        /// 機種名を指定
        /// </summary>
        public void setDevName(string _name)
        {
            DevName = _name;
        }

        /// <summary>
        /// SerialNumber指定
        /// </summary>
        public void setSerialNumber(string _sn)
        {
            this.SerialNumberInside = _sn;
        }

        /// <summary>
        /// 対象時間指定
        /// </summary>
        public void setTimeRange(DateTime _start, DateTime _end)
        {
            Times[0] = _start;
            Times[1] = _end;
        }

        /// <summary>
        /// 接続されているモードを指定
        /// </summary>
        public void setConnectdMode(ConnectModelType _model)
        {
            // None is reported as USB. Any other value leaves ConnectedModel unchanged.
            switch (_model)
            {
                case ConnectModelType.BLE_Model:
                    ConnectedModel = "BLE";
                    break;

                case ConnectModelType.None:
                case ConnectModelType.USB:
                    ConnectedModel = "USB";
                    break;
            }
        }

        /// <summary>
        /// 一括保存
        /// </summary>
        public bool save()
        {
            bool ret = false;
            string fname = string.Empty;

            if ((DevPathInside == string.Empty) || (DevPathInside == ""))
            {
                MessageBox.Show("温度ログの元データが見つかりません。", "LogReader");
            }
            else if (Times == null)
            {
                MessageBox.Show("時間設定が正しくありません。", "TEXY-ONE LogReader");
            }
            else
            {
                fname = setSaveFileName("File (*.csv) | *.csv");
                // A cancelled dialog or a locked file returns false with no message.
                if ((fname != string.Empty) && (isFileInUse(fname) == false))
                {
                    ret = readLogToSave(fname, DevPathInside, Times[0], Times[1]);
                }
            }
            return ret;
        }

        private bool isFileInUse(string _filename)
        {
            // Opens with OpenOrCreate, so checking a path that does not exist creates an empty
            // file there.
            bool ret = true;
            FileStream stream = null;
            try
            {
                stream = new FileStream(_filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                ret = false;
            }
            catch
            {
                // ファイルアクセス中
                ret = true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// 新規ではじめる
        /// </summary>
        public bool create()
        {
            // Closes any earlier export, asks for a file, and writes the header. It returns false
            // when the user cancels or the file is locked.
            bool ret = false;
            string fname = string.Empty;
            if (LogDataSW != null)
            {
                LogDataSW.Flush();
                LogDataSW.Close();
                LogDataSW.Dispose();
                LogDataSW = null;
            }

            fname = setSaveFileName("File (*.csv) | *.csv");

            if (fname != string.Empty)
            {
                // Set 100 ms before the range start, so a record at exactly Times[0] counts as
                // newer once CheckExcute copies this value into LastLogTimeBuf. add itself
                // compares against LastLogTimeBuf, which this method leaves unchanged.
                LastLogTime = Times[0].Subtract(new TimeSpan(0, 0, 0, 0, 100));
                LogDataBuf = string.Empty;
                if ((isFileInUse(fname) == false) && (Times != null))
                {
                    WriteLogIndex = 0;
                    LogDataSW = new StreamWriter(fname, false);
                    LogDataSW.Write(createTexCSVHead(DevName, Times[0], Times[1], SerialNumberInside, MainVersion, TFTVersion));
                    ret = true;
                }
                else
                {
                    MessageBox.Show("CSVファイルを閉じるか、他のファイルを選択してください。", "TEXY-ONE LogReader");
                }
            }
            return ret;
        }

        /// <summary>
        /// ログ追加
        /// </summary>
        public int add(byte[] _data)
        {
            // Splits _data into DataFormatSize chunks and ignores any leftover bytes. Duplicates
            // and records that are not newer are dropped. Returns the number of rows added to the
            // buffer, which keeps growing even when no file is open.
            int count = 0;

            for (int i = 0; i < (_data.Length / Models.LogDataModel.DataFormatSize); i++)
            {
                Models.LogDataModel ld = new Models.LogDataModel(_data, i * Models.LogDataModel.DataFormatSize, Models.LogDataModel.DataFormatSize);

                if (ld.FormatTime > LastLogTimeBuf)
                {
                    LastLogTimeBuf = ld.FormatTime;
                    LogDataBuf += log2CSV(ld, WriteLogIndex);

                    WriteLogIndex++;
                    count++;
                }
            }
            return count;
        }

        public void ExcuteSave()
        {
            if (LogDataSW != null)
            {
                // The committed time moves forward only when a file is open to receive the rows.
                LastLogTime = LastLogTimeBuf;
                LogDataSW.Write(LogDataBuf);
            }
            LogDataBuf = string.Empty;
        }

        public void CheckExcute()
        {
            // Undoes the uncommitted add calls. The buffer time goes back to the last committed
            // time, so the same records can be accepted again. WriteLogIndex is not rolled back.
            LastLogTimeBuf = LastLogTime;
            LogDataBuf = string.Empty;
        }

        public int RemoveLast(int _num = 1)
        {
            int ret = 0;
            return ret;
        }

        /// <summary>
        /// Always returns false. Buffered rows are not written here, so ExcuteSave must come first
        /// to keep them.
        /// </summary>
        public bool close()
        {
            bool ret = false;
            if (LogDataSW != null)
            {
                LogDataSW.Close();
                LogDataSW.Dispose();
                LogDataSW = null;
            }
            return ret;
        }
    }
}
