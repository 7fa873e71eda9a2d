/*
 * Part of TexBLEDevice that sets up a Bluetooth LE advertisement watcher and turns Windows GATT
 * callbacks into the class's own events. When a device's connection status changes, the handler
 * raises ConnectedEvent with the device's name and Bluetooth address, or DisconnectedEvent for any
 * other status. A characteristic notification hands its raw bytes to RecvDataEvent. A nested table
 * maps a text description to a characteristic UUID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace LogReader.DeviceCommunication
{
    internal partial class TexBLEDevice
    {
        #region public area
        /// <summary>
        /// 连接成功事件
        /// </summary>
        /// <param name="_args">名称, MAC地址</param>
        public delegate void Connected(TexBLEDeviceInfo _args);
        /// <summary>
        /// 断开连接事件
        /// </summary>
        public delegate void Disconnected();
        public event Connected ConnectedEvent;
        public event Disconnected DisconnectedEvent;
        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected => this.Device.Device != null && this.Device.Device.ConnectionStatus == BluetoothConnectionStatus.Connected;

        public TexBLEDevice()
        {
            // The filter is created empty, so it does not narrow what the watcher reports.
            this.BLEAdvertisementFilter = new BluetoothLEAdvertisementFilter();
            this.BLEAdvertisementWatcher = new BluetoothLEAdvertisementWatcher(this.BLEAdvertisementFilter);
            // Active scanning makes the watcher request scan responses as well as the plain
            // advertisements.
            this.BLEAdvertisementWatcher.ScanningMode = BluetoothLEScanningMode.Active;
        }
        #endregion

        #region private area
        private BluetoothLEAdvertisementWatcher BLEAdvertisementWatcher;
        private BluetoothLEAdvertisementFilter BLEAdvertisementFilter;
        private List<TexBLEDeviceInfo> Infos = new List<TexBLEDeviceInfo>();
        private TexBluetoothLEDevice_t Device;
        private TexBLEDescription_t _Description = new TexBLEDescription_t();

        /// <summary>
        /// 通知的数据
        /// </summary>
        private void characteristic_ValueChangedAsync(GattCharacteristic _sender, GattValueChangedEventArgs _args)
        {
            // Copies the notified characteristic value into a new byte array for RecvDataEvent;
            // with no subscriber the bytes are dropped.
            this.RecvDataEvent?.Invoke(_args.CharacteristicValue.ToArray());
        }
        /// <summary>
        /// 连接状态变化
        /// </summary>
        private void device_ConnectionStatusChanged(BluetoothLEDevice _sender, object _args)
        {
            // Any status other than Connected counts as a disconnect, so each call raises at most
            // one of the two events.
            if (_sender.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                TexBLEDeviceInfo info = new TexBLEDeviceInfo();
                info.Name = _sender.Name;
                info.Address = _sender.BluetoothAddress;
                this.ConnectedEvent?.Invoke(info);
            }
            else
            {
                this.DisconnectedEvent?.Invoke();
            }
        }
        #endregion

        #region 通用属性委托
        /// <summary>
        /// 特征的描述
        /// </summary>
        private class TexBLEDescription_t
        {
            /// <summary>
            /// 描述 : 特征UUID (传送协议的特征)
            /// </summary>
            public DescriptionUuid uuid = new DescriptionUuid { { "EVRAVAN-ONE", new Guid("0000fff1-0000-1000-8000-00805f9b34fb") } };
            /// <summary>
            /// The hiding indexer never throws when the lookup goes through this type. A null
            /// description is looked up as an empty string, and an unknown one yields Guid.Empty
            /// instead of KeyNotFoundException. A lookup through a plain Dictionary reference still
            /// uses the base indexer, which throws.
            /// </summary>
            public class DescriptionUuid : Dictionary<string, Guid>
            {
                /// <summary>
                /// 未知的描述为Guid.Empty
                /// </summary>
                public new Guid this[string _description] => this.TryGetValue(_description ?? "", out Guid uuid) ? uuid : Guid.Empty;
            }
        }
        #endregion
    }
}
