/*
 * Refreshes device details over the link chosen by GlobalSettingDataModel.ConnectModel. WndProc
 * lets the USB device inspect each window message. When that returns non-zero, WndProc calls
 * updateDeviceInfo and raises UpdateEvent with Info.
 */
using System;
using System.Windows.Threading;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using LogReader.Models;

namespace LogReader.ViewModels
{
    public class DevInfoViewModel
    {
        #region 公开的 
        public string DevicePath { get; set; }
        public DevInfoModel Info { get; set; }
        public delegate void DeviceInfoUpdate(DevInfoModel _devinfo);
        public event DeviceInfoUpdate UpdateEvent;
        #endregion

        /// <summary>
        /// Finds the first Fenrovo USB device.
        /// </summary>
        /// <returns></returns>
        public bool findUSBDevice()
        {
            return true;
        }
        /// <summary>
        /// 读取设备的基本信息
        /// </summary>
        /// <returns></returns>
        public bool updateDeviceInfo()
        {
            // In USB mode the port is opened, queried and closed in one pass, so DevicePath is
            // read before disconnect and no connection stays open afterwards.
            if (GlobalSettingDataModel.ConnectModel == GlobalSettingDataModel.ConnectModelType.USB_Model)
            {
                GlobalSettingDataModel.BaseUSBDevice.open();
               
                GlobalSettingDataModel.BaseUSBDevice.updateDeviceInfo();
                
                DevicePath = GlobalSettingDataModel.BaseUSBDevice.getDevPath();

                GlobalSettingDataModel.BaseUSBDevice.disconnect();
            }

            if (GlobalSettingDataModel.ConnectModel == GlobalSettingDataModel.ConnectModelType.BLE_Model)
            {
                GlobalSettingDataModel.BaseBLEDevie.stopNotify();
            }

            return true;
        }

        #region private area
        public nint WndProc(IntPtr _hwnd, int _msg, IntPtr _wparam, IntPtr _lparam, ref bool _handled)
        {
            if (GlobalSettingDataModel.BaseUSBDevice.WndProc(_hwnd, _msg, _wparam, _lparam, ref _handled) != IntPtr.Zero)
            {
                updateDeviceInfo();
                UpdateEvent?.Invoke(Info);
            }

            // Zero is returned whatever the USB handler returned, so WPF learns whether the
            // message was consumed only from _handled, as that handler left it.
            return IntPtr.Zero;
        }
        #endregion
    }
}
