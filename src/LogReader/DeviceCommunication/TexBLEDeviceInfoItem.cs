/*
 * Bindable list entry for one BLE device. Each setter stores its value and then raises
 * PropertyChanged with that property's name, so a WPF view bound to the name, indicator colour,
 * address or signal strength refreshes on assignment.
 */
using System;
using System.ComponentModel;

namespace LogReader.DeviceCommunication
{
    /// <summary>
    /// 蓝牙设备列表项
    /// </summary>
    internal class TexBLEDeviceInfoItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DevcieName
        {
            get => devcieName;
            set
            {
                devcieName = value;
                // The event fires even when the new value equals the old one, because there is no
                // equality check.
                OnPropertyChanged(nameof(DevcieName));
            }
        }
        /// <summary>
        /// 状态指示颜色
        /// </summary>
        public System.Windows.Media.Color StatusIndicatorColor
        {
            get => statusIndicatorColor;
            set
            {
                statusIndicatorColor = value;
                OnPropertyChanged(nameof(StatusIndicatorColor));
            }
        }
        /// <summary>
        /// MAC地址
        /// </summary>
        public UInt64 DeviceAddress
        {
            get => deviceAddress;
            set
            {
                deviceAddress = value;
                OnPropertyChanged(nameof(DeviceAddress));
            }
        }
        /// <summary>
        /// 设备发射信号的强度
        /// </summary>
        public Int16 DeviceRSSI
        {
            get => deviceRSSI;
            set
            {
                deviceRSSI = value;
                OnPropertyChanged(nameof(DeviceRSSI));
            }
        }

        #region private area
        private string devcieName;
        private System.Windows.Media.Color statusIndicatorColor;
        private UInt64 deviceAddress;
        private Int16 deviceRSSI;

        /// <summary>
        /// ?.Invoke skips the event when nothing is bound, and the callers pass names from nameof,
        /// so renaming a property keeps notifications in step.
        /// </summary>
        private void OnPropertyChanged(string _PropertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        #endregion
    }
}
