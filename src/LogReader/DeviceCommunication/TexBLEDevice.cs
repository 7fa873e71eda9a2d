/*
 * Scans for Bluetooth LE advertisements, connects to a chosen device by address and exchanges
 * bytes with it over GATT. openBLE starts the watcher, records each new named advertiser in Infos
 * and raises NewDeviceEvent. connectAsync resolves the device and caches its GATT services and
 * characteristics in Device; startNotify, sendData and stopNotify then walk that cache, and
 * incoming notifications are routed to characteristic_ValueChangedAsync. The required order is
 * connect, then notify or send, then disconnect. The notify and send methods return quietly when
 * no device is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Windows.UI;

namespace LogReader.DeviceCommunication
{
    internal partial class TexBLEDevice
    {
        #region public area
        /// <summary>
        /// 发现新的蓝牙设备事件
        /// </summary>
        /// <param name="_args">名称, MAC地址, 设备发射信号的强度, 厂商数据</param>
        public delegate void NewDevice(TexBLEDeviceInfo _args);
        /// <summary>
        /// 接收到数据的事件
        /// </summary>
        /// <param name="_data">数据内容</param>
        public delegate void RecvData(byte[] _data);
        /// <summary>
        /// 发现设备事件
        /// </summary>
        public event NewDevice NewDeviceEvent; // 发现新的蓝牙设备事件
        /// <summary>
        /// 接收数据事件
        /// </summary>
        public event RecvData RecvDataEvent; // 接收数据事件
        /// <summary>
        /// TexByLE设备信息
        /// </summary>
        public class TexBLEDeviceInfo
        {
            public string Name; // 名称
            /// <summary>
            /// MAC地址
            /// </summary>
            public UInt64 Address// [MAC = 6-byte address]
            {
                get
                {
                    return this._Address;
                }
                set
                {
                    // Only the low 48 bits, the six bytes of a Bluetooth address, are kept:
                    // 0x1122334455667788 is stored as 0x334455667788.
                    this._Address = value & 0x00FFFFFFFFFFFF;
                }
            }
            /// <summary>
            /// 设备发射信号
            /// </summary>
            public Int16 RSSI
            {
                get
                {
                    return this._RSSI;
                }
                set
                {
                    this._RSSI = value;
                }
            }
            /// <summary>
            /// 厂商数据
            /// </summary>
            public string ManufacturerData;
            #region private area
            /// <summary>
            /// Starts at zero, the value connectAsync rejects as no address.
            /// </summary>
            private UInt64 _Address = 0;
            private Int16 _RSSI;
            #endregion
        }
        /// <summary>
        /// 打开设备
        /// </summary>
        public void openBLE()
        {
            // Infos is emptied so each scan starts fresh, and devices seen in an earlier scan are
            // reported again.
            this.Infos.Clear();
            // 枚举搜索设备
            this.BLEAdvertisementWatcher.Received += async (w, btAdv) =>
            {
                // Advertisements with an empty local name are dropped, and an address already in
                // Infos is reported only once per scan, so repeated advertisements from one device
                // do not raise NewDeviceEvent again.
                if (btAdv.Advertisement.LocalName == "" || this.Infos.Exists(item => item.Address == btAdv.BluetoothAddress))
                {
                    return;
                }
                TexBLEDeviceInfo info = new TexBLEDeviceInfo();
                info.Name = btAdv.Advertisement.LocalName;
                info.Address = btAdv.BluetoothAddress;
                info.RSSI = btAdv.RawSignalStrengthInDBm;
                // Each manufacturer section becomes dash-separated hex, and sections are joined by
                // spaces: sections {0x01,0x02} and {0xAB} give "01-02 AB".
                info.ManufacturerData = string.Join(" ", btAdv.Advertisement.ManufacturerData.Select(item => BitConverter.ToString(item.Data.ToArray())));
                // The device is added to Infos before the event fires, so a handler that calls
                // getDevices already sees it.
                this.Infos.Add(info);
                this.NewDeviceEvent?.Invoke(info);
            };
            this.BLEAdvertisementWatcher.Start();
        }
        /// <summary>
        /// 停止搜索
        /// </summary>
        public void closeBLEScan()
        {
            // Stopping halts scanning only; Infos and the Received handler are kept.
            this.BLEAdvertisementWatcher.Stop();
        }
        /// <summary>
        /// 获取已知的蓝牙设备
        /// </summary>
        /// <returns></returns>
        public List<TexBLEDeviceInfo> getDevices()
        {
            // Returns the list itself, not a copy. Later scan results appear in it, and any change
            // a caller makes also affects the duplicate check in openBLE.
            return this.Infos;
        }
        /// <summary>
        /// 设置名称过滤指令
        /// </summary>
        /// <param name="_name">不区分大小写</param>
        public void setFilterName(string _name)
        {
            // Assigning LocalName replaces any name filter set earlier.
            this.BLEAdvertisementFilter.Advertisement.LocalName = _name;
        }
        /// <summary>
        /// 设置厂商ID过滤指令
        /// </summary>
        /// <param name="_id"></param>
        public void setFilterManufacturerID(byte[] _id)
        {
            BluetoothLEManufacturerData man = new BluetoothLEManufacturerData();
            // The company ID is read from the first two bytes of _id in machine byte order. On
            // little-endian Windows, {0x34,0x12} gives 0x1234; fewer than two bytes throws.
            man.CompanyId = BitConverter.ToUInt16(_id, 0);
            // Entries accumulate: each call adds another manufacturer entry and keeps the earlier
            // ones.
            this.BLEAdvertisementFilter.Advertisement.ManufacturerData.Add(man);
        }
        /// <summary>
        /// 连接蓝牙设备
        /// </summary>
        /// <param name="_name">名称</param>
        /// <param name="_addr">MAC地址</param>
        /// <returns>连接结果</returns>
        public bool connectAsync(string _name, UInt64 _addr)
        {
            // Zero is rejected at once as no address.
            if (_addr == 0)
            {
                return false;
            }

            if (this.Device.Device != null)
            {
                // A held connection to a different address is dropped first. One to the same
                // address is reused without looking the device up again.
                if (this.Device.Device.BluetoothAddress != _addr)
                {
                    this.disconnect();
                }
            }

            if (this.Device.Device == null)
            {
                // .Result blocks the calling thread until the WinRT lookup finishes; a null result
                // means no device answered for that address.
                this.Device.Device = BluetoothLEDevice.FromBluetoothAddressAsync(_addr).AsTask().Result;
            }

            if (this.Device.Device == null)
            {
                return false;
            }
            // Removing the handler before adding it keeps exactly one subscription when
            // connectAsync is called again for the device already held.
            this.Device.Device.ConnectionStatusChanged -= this.device_ConnectionStatusChanged;
            this.Device.Device.ConnectionStatusChanged += this.device_ConnectionStatusChanged;

            // 连接存储服务器
            this.Device.GATTServices = this.Device.Device.GetGattServicesAsync(BluetoothCacheMode.Cached).AsTask().Result;
            // Cached services are tried first; only when that read fails is the device queried
            // again with Uncached.
            if (this.Device.GATTServices.Status != GattCommunicationStatus.Success)
            {
                this.Device.GATTServices = this.Device.Device.GetGattServicesAsync(BluetoothCacheMode.Uncached).AsTask().Result;
            }
            if (this.Device.GATTServices.Status != GattCommunicationStatus.Success)
            {
                // Returns false while the device is still held, so disconnect is still needed to
                // release it.
                return false;
            }

            // 读取GATT Characteristic
            this.Device.GATTCharacteristics = new List<GattCharacteristicsResult>();
            // The list is rebuilt on every call that gets this far, so characteristics from a
            // previous device are replaced.
            foreach (var service in this.Device.GATTServices.Services)
            {
                var characteristics = service.GetCharacteristicsAsync(BluetoothCacheMode.Cached).AsTask().Result;
                if (characteristics.Status != GattCommunicationStatus.Success)
                {
                    characteristics = service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).AsTask().Result; ;
                }
                // A service whose characteristics cannot be read, even uncached, is skipped. The
                // method still returns true, possibly with an empty list.
                if (characteristics.Status == GattCommunicationStatus.Success)
                {
                    this.Device.GATTCharacteristics.Add(characteristics);
                }
            }

            return true;
        }
        /// <summary>
        /// 断开蓝牙设备
        /// </summary>
        public void disconnect()
        {
            if (this.Device.Device != null)
            {
                // The status handler is detached before the device is disposed, so no status event
                // arrives for a released device.
                this.Device.Device.ConnectionStatusChanged -= this.device_ConnectionStatusChanged;
                // Services are disposed before the device. GATTServices and GATTCharacteristics
                // keep their values, so the other methods test Device for null to know whether a
                // device is held.
                this.Device.GATTServices?.Services?.ToList().ForEach(service => service.Dispose());
                this.Device.Device.Dispose();
                // This null is what the notify and send methods check before doing anything.
                this.Device.Device = null;
            }
        }
        /// <summary>
        /// 打开通知
        /// </summary>
        /// <param name="_uuid"></param>
        /// <returns></returns>
        public async Task startNotifyAsync(UInt16 _uuid)
        {
            if (this.Device.Device == null)
            {
                return;
            }

            foreach (var characteristics in this.Device.GATTCharacteristics)
            {
                foreach (var characteristic in characteristics.Characteristics)
                {
                    // A characteristic matches when its Uuid equals the entry that
                    // _Description.uuid holds for its UserDescription.
                    if (characteristic.Uuid == this._Description.uuid[characteristic.UserDescription])
                    {
                        // Only characteristics offering Write, WriteWithoutResponse and Notify
                        // together are switched; one lacking any of these is passed over.
                        if ((characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write)) &&
                            (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)) &&
                            (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify)))
                        {
                            characteristic.ProtectionLevel = GattProtectionLevel.Plain;
                            // Writing Notify to the client configuration descriptor turns on value
                            // pushes. The ValueChanged handler is attached only if that write
                            // succeeds, so a failed write leaves the characteristic unsubscribed.
                            var status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                            if (status == GattCommunicationStatus.Success)
                            {
                                characteristic.ValueChanged += this.characteristic_ValueChangedAsync;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 打开通知
        /// </summary>
        public void startNotify()
        {
            // The Task is not awaited, so this returns once startNotifyAsync reaches its first
            // await, and any exception stays inside the Task. The argument 0xFFF1-1 evaluates to
            // 0xFFF0.
            this.startNotifyAsync(0xFFF1-1);
        }
        /// <summary>
        /// 关闭通知
        /// </summary>
        /// <param name="_uuid"></param>
        /// <returns></returns>
        public async Task stopNotifyAsync(UInt16 _uuid)
        {
            if (this.Device.Device == null)
            {
                return;
            }

            foreach (var characteristics in this.Device.GATTCharacteristics)
            {
                foreach (var characteristic in characteristics.Characteristics)
                {
                    if (characteristic.Uuid == this._Description.uuid[characteristic.UserDescription])
                    {
                        if ((characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write)) &&
                            (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)) &&
                            (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify)))
                        {
                            characteristic.ProtectionLevel = GattProtectionLevel.Plain;
                            // Writing None turns notifications off, and the handler is removed
                            // only after the device accepts that write.
                            var status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                            if (status == GattCommunicationStatus.Success)
                            {
                                characteristic.ValueChanged -= this.characteristic_ValueChangedAsync;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 关闭通知
        /// </summary>
        public void stopNotify()
        {
            // Runs stopNotifyAsync without awaiting it, in the same way as startNotify.
            this.stopNotifyAsync(0xFFF1-1);
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="_uuid">蓝牙特征</param>
        /// <param name="_data">数据内容</param>
        public async Task sendDataAsync(UInt16 _uuid, byte[] _data)
        {
            if (this.Device.Device == null)
            {
                return;
            }

            foreach (var characteristics in this.Device.GATTCharacteristics)
            {
                foreach (var characteristic in characteristics.Characteristics)
                {
                    if (characteristic.Uuid == this._Description.uuid[characteristic.UserDescription])
                    {
                        // Sending needs Write and WriteWithoutResponse; unlike the notify methods,
                        // Notify is not required here.
                        if ((characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write)) &&
                            (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)))
                        {
                            // AsBuffer wraps the byte array as the IBuffer that the WinRT write
                            // call takes.
                            var buffer = _data.AsBuffer();
                            var status = await characteristic.WriteValueAsync(buffer, GattWriteOption.WriteWithoutResponse);
                            if (status == GattCommunicationStatus.Success)
                            {
                                // Stops after the first successful write, so the data goes to one
                                // characteristic. If a write fails, the next match is tried, and
                                // if none succeeds the method ends without reporting it.
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="_data"></param>
        public void sendData(byte[] _data)
        {
            // Not awaited, so the bytes may not have been written yet when this returns.
            this.sendDataAsync(0xFFF1-1,_data);
        }
        #endregion

        #region 通用属性委托
        /// <summary>
        /// 设备信息
        /// </summary>
        private struct TexBluetoothLEDevice_t
        {
            /// <summary>
            /// Device is the connected device, or null when none is held; the other fields are
            /// meaningful only while it is set.
            /// </summary>
            public BluetoothLEDevice Device; // [Plugged Device]
            public GattDeviceServicesResult GATTServices; // [Connected Servers]
            /// <summary>
            /// Holds one result per service whose characteristics were read successfully.
            /// </summary>
            public List<GattCharacteristicsResult> GATTCharacteristics;
        }
        #endregion
    }
}
