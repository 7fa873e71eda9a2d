/*
 * Code-behind for the connection page. It labels the USB and BLE tabs and turns button clicks into
 * events, leaving the host to react to a page change or a reset-connection request.
 */
using LogReader.Data;
using LogReader.DeviceCommunication;
using LogReader.Models;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// ConnectModePage.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectModePage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Raised by the confirm button with a plain Invoke and no null check, so a handler must be
        /// subscribed before that button is clicked.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        public delegate void connectOk();
        public event connectOk connectUSBOkEvnet;
        public event connectOk connectBLEOkEvnet;

        public ConnectModePage()
        {
            InitializeComponent();

            // The headers are set after InitializeComponent because the tab items exist only once
            // the XAML has loaded; these values replace any headers given in XAML.
            USBTabItem.Header = "USB Tools";
            BLETabItem.Header = "BLE Signal";
        }

        public delegate void ConfirmDelegate();
        /// <summary>
        /// Raised with ?.Invoke, so clicking the reset-connection button with no subscriber does
        /// nothing.
        /// </summary>
        public event ConfirmDelegate confirmButtonEvnet;

        #region window事件
        /// <summary>
        /// 切换到确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoConfirmPage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.MianPage);
        #endregion
        #region USB模式下事件

        #endregion
        #region BLE模式下事件
        class DevInfo
        {
            public string Name { get; set; }
            public ulong Address { get; set; }
        }
        #endregion
        /// <summary>
        /// 重置设备确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetConnectToDevHandle(object sender, RoutedEventArgs e) => confirmButtonEvnet?.Invoke();
    }
}
