/*
 * Finds a removable drive holding a JSON device-settings file, loads it into the shared
 * GlobalSettingDataModel.DeviceInfo, and can write that shared object back to the same file.
 * findUSBDevice records the drive root in DevicePathInside, and updateDeviceInfo needs that path,
 * so a search must run before a save. When the connection mode is USB, WndProc reacts to
 * device-change messages by running the search again on a Task. It shows a disconnect message only
 * when a device that was found before is now missing, and then raises UpdateEvent with the current
 * device info.
 */
namespace LogReader.ViewModels
{
    using LogReader.Models;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;

    public class DevInfoViewModel
    {
        public delegate void DeviceInfoUpdate(DevInfoModel _devinfo);

        /// <summary>
        /// Raised at the end of every device-change Task in WndProc, whether or not the search
        /// succeeded.
        /// </summary>
        public event DeviceInfoUpdate UpdateEvent;

        /// <summary>
        /// Appended directly to the drive root, e.g. "E:\" + "texconfig.json" gives
        /// "E:\texconfig.json". When it is empty, the path is the drive root itself, which FileInfo
        /// does not report as an existing file, and updateDeviceInfo refuses to write.
        /// </summary>
        private string DeviceFileName;

        /// <summary>
        /// Root of the last removable drive examined. It is set before the file check, so after a
        /// failed search it can name a drive without the file. updateDeviceInfo checks File.Exists
        /// again for this reason.
        /// </summary>
        private string DevicePathInside;

        public string DevicePath
        {
            get { return this.DevicePathInside; }
            set { this.DevicePathInside = value; }
        }

        /// <summary>
        /// Result of the last search, kept so that WndProc reports a disconnect only on the change
        /// from found to not found.
        /// </summary>
        private bool IsFindDevice = false;

        #region インターフェース

        /// <summary>
        /// Forwards to the static global, so every instance reads and replaces one shared device
        /// object.
        /// </summary>
        public DevInfoModel Info
        {
            get
            {
                return GlobalSettingDataModel.DeviceInfo;
            }
            set
            {
                GlobalSettingDataModel.DeviceInfo = value;
            }
        }

        #endregion インターフェース

        public DevInfoViewModel()
        {
            DeviceFileName = string.Empty;
        }

        public DevInfoViewModel(string _name)
        {
            DeviceFileName = _name;
        }

        /// <summary>
        /// Drives are checked in GetDrives order. Returns true only when the file is non-empty and
        /// parses without an exception. A parse that yields null still returns true but keeps the
        /// old global object.
        /// </summary>
        public bool findUSBDevice()
        {
            bool ret = false;
            string path = string.Empty;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.DriveType == DriveType.Removable)
                {
                    // Stored before the file check so that the path can be built from it.
                    DevicePathInside = d.Name;
                    // ファイル検索
                    path = DevicePathInside + DeviceFileName;
                    FileInfo fileInfo = new FileInfo(path);
                    if (fileInfo.Exists)
                    {
                        // ファイル名指定で読み出す
                        using StreamReader sr = new StreamReader(path);
                        if (sr != null)
                        {
                            string? str;
                            str = sr.ReadToEnd();
                            if (str != "")
                            {
                                // A JSON error is swallowed here and reported only as a false
                                // return with IsFindDevice cleared.
                                try
                                {
                                    DevInfoModel? obj = JsonConvert.DeserializeObject<DevInfoModel>(str);
                                    if (obj != null)
                                    {
                                        GlobalSettingDataModel.DeviceInfo = obj;
                                    }
                                    ret = true;
                                    IsFindDevice = true;
                                }
                                catch
                                {
                                    ret = false;
                                    IsFindDevice = false;
                                }
                            }
                            sr.Close();
                            // The search stops at the first removable drive that has the file,
                            // even when the file is empty or fails to parse, so later drives are
                            // never examined.
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// json更新
        /// </summary>
        /// <returns>更新成否</returns>
        public bool updateDeviceInfo()
        {
            bool ret = false;
            // Needs a drive path from an earlier search, a non-empty file name and an existing
            // file. Otherwise it returns false without writing.
            if (!string.IsNullOrEmpty(DevicePathInside) && this.DeviceFileName != "" && File.Exists(DevicePathInside + DeviceFileName))
            {
                string path = DevicePathInside + DeviceFileName;
                // The StreamWriter below overwrites the whole file with this JSON.
                string jsonstr = JsonConvert.SerializeObject(GlobalSettingDataModel.DeviceInfo);
                using StreamWriter sw = new StreamWriter(path);
                if (sw != null)
                {
                    sw.Write(jsonstr);
                    sw.Close();
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches the WPF HwndSourceHook shape. It returns IntPtr.Zero and leaves _handled
        /// unchanged, so the window still processes every message normally.
        /// </summary>
        public IntPtr WndProc(IntPtr _hwnd, int _msg, IntPtr _wparam, IntPtr _lparam, ref Boolean _handled)
        {
            if (GlobalSettingDataModel.ConnectModel != GlobalSettingDataModel.ConnectModelType.USB)
            {
                // USB質量以外、処理しない
                return IntPtr.Zero;
            }
            switch (_msg)
            {
                // Detect inserting or removing USB.
                case Models.WindowsHookMessageModel.WM_DEVICECHANGE:
                    // The drive search and file read run in a Task, so this method returns before
                    // the search has finished.
                    Task t = new Task(() =>
                    {
                        if (findUSBDevice() == true)
                        {
                            IsFindDevice = true;
                        }
                        else
                        {
                            if (IsFindDevice)
                            {
                                IsFindDevice = false;
                                // The name is set to "-" so that bound views show that no device
                                // is present.
                                if (GlobalSettingDataModel.DeviceInfo != null)
                                {
                                    GlobalSettingDataModel.DeviceInfo.Name = "-";
                                }
                                MessageBox.Show("TEXY-ONEとの通信が切断されました。", "TEXY-ONE LogReader");
                            }
                        }

                        if (UpdateEvent != null)
                        {
                            UpdateEvent(GlobalSettingDataModel.DeviceInfo);
                        }
                    }
                        );
                    t.Start();
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
