/*
 * Runs TexUSBDevice against a Linux pseudo-terminal. The test keeps the master end to play the
 * box, and the device opens the slave end by its name as a serial port. The tests cover sending,
 * reassembling a frame that arrives in two writes, the disconnect raised by a device-change
 * message, and a port that does not exist. Each test builds a new terminal in the constructor, and
 * Dispose disconnects the device and then closes the master.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LogReader.Models;
using Xunit;
using Code = LogReader.Data.GeneralProtocolData.Code;

namespace LogReader.Tests
{
    /// <summary>
    /// TexUSBDevice on a pseudo-terminal: the test holds the master side as the box's end, the device opens the slave as its port.
    /// </summary>
    public class TexUSBDeviceTests : IDisposable
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int _flags);
        [DllImport("libc")] static extern int grantpt(int _fd);
        [DllImport("libc")] static extern int unlockpt(int _fd);
        [DllImport("libc")] static extern IntPtr ptsname(int _fd);
        [DllImport("libc", SetLastError = true)] static extern nint read(int _fd, byte[] _buf, nint _count);
        [DllImport("libc")] static extern nint write(int _fd, byte[] _buf, nint _count);
        [DllImport("libc")] static extern int close(int _fd);
        /// <summary>
        /// These are the Linux values of the open flags. O_NONBLOCK makes read on the master return
        /// at once when no data is waiting, which lets boxRead poll.
        /// </summary>
        const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        readonly int Box;
        readonly string PortName;
        readonly TexUSBDevice Device = new TexUSBDevice();

        public TexUSBDeviceTests()
        {
            Box = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            // The slave end can be opened only after grantpt and unlockpt both succeed.
            Assert.True(Box >= 0 && grantpt(Box) == 0 && unlockpt(Box) == 0);
            PortName = Marshal.PtrToStringAnsi(ptsname(Box));
        }

        public void Dispose()
        {
            Device.disconnect();
            close(Box);
        }

        /// <summary>
        /// Polls every 10 ms for up to 3 seconds and returns null on timeout, which then fails the
        /// assertion that compares the result.
        /// </summary>
        static T waitFor<T>(Func<T> _poll) where T : class
        {
            Stopwatch watch = Stopwatch.StartNew();
            T result;
            while ((result = _poll()) == null && watch.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(10);
            }
            return result;
        }

        byte[] boxRead(int _count)
        {
            byte[] buf = new byte[_count];
            // A read counts only when one call returns all requested bytes; any shorter result is
            // treated as not yet arrived.
            return waitFor(() => read(Box, buf, _count) == _count ? buf : null);
        }

        [Fact]
        public void SendsAndReadsWholeFramesThroughThePort()
        {
            // readData gives null both before connecting and while nothing has arrived.
            Assert.Null(Device.readData());
            Assert.True(Device.connect(PortName));
            Assert.Null(Device.readData());

            GeneralProtocolModel request = new GeneralProtocolModel();
            request.getVersion();
            request.getLogTimeRangeAdd2Pack();
            byte[] sent = request.getPackResult();
            Assert.True(Device.sendData(sent));
            Assert.Equal(sent, boxRead(sent.Length));

            GeneralProtocolModel box = new GeneralProtocolModel();
            box.addPack(Code.ReturnSerialNumber, Encoding.UTF8.GetBytes("EV0012345"));
            box.addPack(Code.ReturnVersion, Encoding.UTF8.GetBytes("1.02\0T2.10"));
            byte[] frame = box.getPackResult();
            // Only the first 7 bytes of the frame are written here.
            write(Box, frame, 7);
            Thread.Sleep(100);
            // After 100 ms the device still withholds the partial frame.
            Assert.Null(Device.readData());
            write(Box, frame.Skip(7).ToArray(), frame.Length - 7);
            // Once the rest arrives, the whole frame is returned in one piece.
            Assert.Equal(frame, waitFor(Device.readData));
            // A returned frame is not handed out a second time.
            Assert.Null(Device.readData());

            Device.disconnect();
            // After disconnect, reading yields null and sending fails.
            Assert.Null(Device.readData());
            Assert.False(Device.sendData(sent));
        }

        [Fact]
        public void DeviceChangeWithTheConnectedPortGoneDisconnects()
        {
            int flag = 0;
            // The handler keeps the int that the device passes, so the test can check which value
            // the disconnect reports.
            Device.DisconnectedEvent += (_flag) => flag = _flag;
            Assert.True(Device.connect(PortName));
            bool handled = false;
            // The window-message hook is called directly with zero handles and WM_DEVICECHANGE, as
            // a device change would arrive.
            Device.usbDeviceEvent(IntPtr.Zero, WindowsHookMessageModel.WM_DEVICECHANGE, IntPtr.Zero, IntPtr.Zero, ref handled);
            Assert.Equal(1, flag);
            // Sending fails after the hook has disconnected the device.
            Assert.False(Device.sendData(new byte[] { 0x03, 0x00 }));
        }

        [Fact]
        public void ConnectToAMissingPortFails()
        {
            // A port name that does not exist makes connect return false, and the device has
            // nothing to read.
            Assert.False(Device.connect(PortName + "-missing"));
            Assert.Null(Device.readData());
        }
    }
}
