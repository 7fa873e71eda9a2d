using System;
using System.Windows.Threading;
using LogReader.DeviceCommunication;

namespace LogReader.Models
{
    class TexUSBDevice
    {
        public class TexUSBDeviceInfo
        {
            public string Name;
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
        public bool findUSBDevice()
        {
            return true;
        }
        public IntPtr WndProc(IntPtr _hwnd, Int32 _msg, IntPtr _wparam, IntPtr _lparam, ref bool _handled)
        {

            return IntPtr.Zero;
        }
        public bool updateDeviceInfo()
        {


            return true;
        }
        public bool connect(string _devname, ulong _addr)
        {

            return true;
        }
        public void disconnect()
        {

        }
        public bool open()
        {

            return true;
        }
        public string getDevPath()
        {
            return "LOG.bin";
        }
    }
}
