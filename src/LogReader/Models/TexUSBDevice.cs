/*
 * Tracks serial ports and talks to one of them. usbDeviceEvent compares current port names with
 * the last snapshot and reports changes while reporting is on; it also drops the connection if its
 * port vanished. connect opens a port, sendData writes bytes, and readData cuts incoming bytes
 * into whole frames and hands them out one at a time. disconnect closes the port and empties both
 * receive buffers.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Threading;
using LogReader.DeviceCommunication;

namespace LogReader.Models
{
    /// <summary>
    /// USB虚拟串口设备
    /// </summary>
    class TexUSBDevice
    {
        public class TexUSBDeviceInfo
        {
            public string Name;
            /// <summary>
            /// Keeps the low 48 bits, as the BLE device info does.
            /// </summary>
            public ulong Address { get => _Address; set => _Address = value & 0x00FFFFFFFFFFFF; }
            public string DevPath;
            public string SerialNumber { get; set; }

            #region

            private UInt64 _Address;

            #endregion
        }
        public struct DevAbstract
        {
            public string Name;
            public UInt64 Addr;
        }
        public delegate void UpdateDevice(DevAbstract[] _devabs);
        public event UpdateDevice UpdateDeviceeEvent;
        /// <summary>
        /// 串口的增加/减少事件
        /// </summary>
        /// <param name="_names">名称</param>
        /// <param name="_addrs">串口名</param>
        public delegate void DeviceList(string[] _names, string[] _addrs);
        public event DeviceList NewDeviceEvent;
        public event DeviceList RemoveDeviceEvent;
        /// <summary>
        /// 连接中的串口被拔出的事件
        /// </summary>
        /// <param name="_flag">1 : 串口已不存在</param>
        public delegate void Disconnected(int _flag);
        public event Disconnected DisconnectedEvent;
        /// <summary>
        /// 接收到数据帧的事件
        /// </summary>
        public delegate void RecvData(List<byte[]> _data);
        public event RecvData RecvDataEvent;
        public bool findUSBDevice()
        {
            return true;
        }
        /// <summary>
        /// 窗口消息钩子: 串口插入或拔出
        /// </summary>
        public IntPtr usbDeviceEvent(IntPtr _hwnd, Int32 _msg, IntPtr _wparam, IntPtr _lparam, ref bool _handled)
        {
            if (_msg == WindowsHookMessageModel.WM_DEVICECHANGE)
            {
                // Ports is refreshed even while reporting is off, so later differences are
                // measured from the latest list.
                string[] ports = SerialPort.GetPortNames();
                string[] added = ports.Except(Ports).ToArray();
                string[] removed = Ports.Except(ports).ToArray();
                Ports = ports;
                if (IsReporting && added.Length > 0)
                {
                    // Port names serve as both the name and the address arguments.
                    NewDeviceEvent?.Invoke(added, added);
                }
                if (IsReporting && removed.Length > 0)
                {
                    RemoveDeviceEvent?.Invoke(removed, removed);
                }
                // A vanished port is closed before DisconnectedEvent(1) fires, so handlers already
                // see Port cleared.
                if (Port != null && !ports.Contains(Port.PortName))
                {
                    disconnect();
                    DisconnectedEvent?.Invoke(1);
                }
            }
            // Always returns zero and leaves _handled unchanged.
            return IntPtr.Zero;
        }
        public bool updateDeviceInfo()
        {


            return true;
        }
        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="_addr">串口名</param>
        public bool connect(string _addr)
        {
            // Any previous port is closed and both buffers are cleared first, so at most one port
            // is open.
            disconnect();
            try
            {
                // Only the name is given, so other settings keep SerialPort's defaults. Any
                // exception from construction or Open returns false with Port null.
                Port = new SerialPort(_addr);
                Port.Open();
                return true;
            }
            catch
            {
                Port = null;
                return false;
            }
        }
        public void disconnect()
        {
            Port?.Close();
            Port = null;
            RecvBuf.Clear();
            RecvFrames.Clear();
        }
        /// <summary>
        /// 开始报告串口: 以NewDeviceEvent报告现有的全部串口
        /// </summary>
        public bool open()
        {
            IsReporting = true;
            Ports = SerialPort.GetPortNames();
            NewDeviceEvent?.Invoke(Ports, Ports);
            return true;
        }
        /// <summary>
        /// 停止报告串口
        /// </summary>
        public void close()
        {
            IsReporting = false;
        }
        public bool sendData(byte[] _data)
        {
            if (Port == null)
            {
                return false;
            }
            try
            {
                // Exceptions from the write become false.
                Port.Write(_data, 0, _data.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 读取下一个完整的数据帧: 版本[1], 单元数[1], 单元[len][code][data]
        /// </summary>
        /// <returns>没有时为null</returns>
        public byte[] readData()
        {
            if (Port == null)
            {
                return null;
            }
            byte[] data = new byte[Port.BytesToRead];
            // Only the count that Read reports is appended, so a short read adds no zero padding.
            RecvBuf.AddRange(data.Take(Port.Read(data, 0, data.Length)));
            List<byte[]> frames = new List<byte[]>();
            int len;
            // Whole frames are cut from the front; a trailing partial frame stays for the next
            // call.
            while ((len = frameLength()) > 0)
            {
                frames.Add(RecvBuf.GetRange(0, len).ToArray());
                RecvBuf.RemoveRange(0, len);
            }
            if (frames.Count > 0)
            {
                RecvFrames.AddRange(frames);
                // The event carries only the frames cut in this call, while RecvFrames keeps every
                // frame not yet returned.
                RecvDataEvent?.Invoke(frames);
            }
            if (RecvFrames.Count == 0)
            {
                return null;
            }
            // Returns one frame per call, oldest first; callers repeat until null to drain the
            // queue.
            byte[] frame = RecvFrames[0];
            RecvFrames.RemoveAt(0);
            return frame;
        }
        public string getDevPath()
        {
            return "LOG.bin";
        }

        #region private area
        private SerialPort Port;
        private bool IsReporting;
        /// <summary>
        /// Starts empty, so the first comparison treats every present port as added.
        /// </summary>
        private string[] Ports = new string[0];
        private List<byte> RecvBuf = new List<byte>();
        private List<byte[]> RecvFrames = new List<byte[]>();
        /// <summary>
        /// 接收缓存开头的完整帧的长度
        /// </summary>
        /// <returns>帧不完整时为0</returns>
        private int frameLength()
        {
            int offset = 2;
            if (RecvBuf.Count < offset)
            {
                return 0;
            }
            // RecvBuf[1] is the unit count, and each unit takes its length byte L plus L bytes.
            // For 01 02 02 5A 00 01 5B the offset goes 2, 5, 7, giving a 7-byte frame.
            for (int i = 0; i < RecvBuf[1]; i++)
            {
                if (offset >= RecvBuf.Count)
                {
                    return 0;
                }
                offset += RecvBuf[offset] + 1;
            }
            // An offset past the end means the last unit is still arriving. Zero never clashes
            // with a real frame, whose minimum is two bytes.
            return (offset > RecvBuf.Count) ? 0 : offset;
        }
        #endregion
    }
}
