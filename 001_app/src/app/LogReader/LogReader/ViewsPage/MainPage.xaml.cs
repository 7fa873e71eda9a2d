using LogReader.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Device names show as Name[0x........], with lowercase hex padded to at least eight
        /// digits. For example, Addr 0x1A2B gives "Name[0x00001a2b]". Time ranges use yyyy-MM-dd
        /// HH:mm:ss in 24-hour form.
        /// </summary>
        public MainPage()
        {
            // devName, timeRange and stateContent exist only after this call; the callbacks below
            // rely on them.
            InitializeComponent();
        }

        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Every navigation button invokes this without a null check, so the owner must subscribe
        /// before the page is shown.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        public delegate void exportToCSVHandler();
        /// <summary>
        /// Also invoked without a null check; an unsubscribed export click throws.
        /// </summary>
        public event exportToCSVHandler exportToCSVEvent;

        #region window事件
        /// <summary>
        /// 切换到记录间隔时间设置界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoRecordTimeSettingPage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.RecordTimeSettingPage);
        /// <summary>
        /// 切换到记录删除界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoRecordDeletePage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.RecordDeletePage);
        /// <summary>
        /// 切换到出厂设置界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoResettingPage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.ResettingPage);
        /// <summary>
        /// 切换到密码重置界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoPasswordResettingPage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.PasswordResettingPage);
        /// <summary>
        /// 开始下载记录事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exportToCSV(object sender, RoutedEventArgs e) => exportToCSVEvent.Invoke();
        #endregion
        #region 委托回调
        /// <summary>
        /// 绑定设备名称
        /// </summary>
        /// <param name="_devinfo"></param>
        public void bindingDevName(DevInfoModel _devinfo) => devName.Text = _devinfo.Name + "[0x" + _devinfo.Addr.ToString("x8") + "]";
        /// <summary>
        /// 设置设备名称
        /// </summary>
        /// <param name="_name"></param>
        public void setDevName(string _name) => devName.Text = _name;
        /// <summary>
        /// 设置状态栏时间段
        /// </summary>
        /// <param name="_starttime"></param>
        /// <param name="_endtime"></param>
        public void setTimeRange(DateTime _starttime, DateTime _endtime) => timeRange.Text = _starttime.ToString("yyyy-MM-dd HH:mm:ss") + " ~ " + _endtime.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// 设置状态栏内容
        /// </summary>
        /// <param name="_content"></param>
        public void setStateContent(string _content) => stateContent.Text = _content;
        #endregion
    }
}
