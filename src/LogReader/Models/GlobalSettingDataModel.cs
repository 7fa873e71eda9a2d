/*
 * Static state shared across the app: connection mode, feature switches, current device details,
 * and single BLE and USB device objects created on first use.
 */
using LogReader.DeviceCommunication;

namespace LogReader.Models
{
    static class GlobalSettingDataModel
    {
        /// <summary>
        /// 连接模式
        /// </summary>
        public enum ConnectModelType
        {
            None, USB, BLE_Model
        };
        public static bool IsEnablePasswordReseeingFunc;
        public static bool IsEnableRecordDeleteFunc;
        public static bool RecordTimeSettingFunc;
        public static bool ResettingFunc;
        public static DevInfoModel DeviceInfo { get; set; }
        public static string DevName { get; set; } = "-";
        /// <summary>
        /// Starts at None, the enum's first value.
        /// </summary>
        public static ConnectModelType ConnectModel;
        public static TexBLEDevice BaseBLEDevie = new TexBLEDevice();
        public static TexUSBDevice BaseUSBCDCDevice = new TexUSBDevice();
        public static bool IsDeviceOn;
    }
}
