using LogReader.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// RecordTimeSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class RecordTimeSettingPage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// gotoMainPage invokes this without a null check, so a subscriber is required before the
        /// back button is clicked.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        /// <summary>
        /// _times always holds exactly two entries: start at index 0, end at index 1.
        /// </summary>
        public delegate void settingOk(DateTime[] _times);
        /// <summary>
        /// Raised with a null check; presets do nothing when no one has subscribed.
        /// </summary>
        public event settingOk settingOkEvnet;

        /// <summary>
        /// recordCycleSwitch compares IsChecked with true, so an indeterminate (null) check box
        /// shows the unchecked label.
        /// </summary>
        public RecordTimeSettingPage()
        {
            InitializeComponent();
        }
       
        #region window事件
        /// <summary>
        /// 按钮确认按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordStopButton_Click(object sender, RoutedEventArgs e) => tempSetTime(new DateTime(2000,1,1), new DateTime(2100, 1, 1));

        /// <summary>
        /// 一个月记录按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordOf1MonthButtonClick(object sender, RoutedEventArgs e) => tempSetTime(DateTime.Now.AddMonths(-1), DateTime.Now);
        /// <summary>
        /// 一周记录按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordOf1WeekButtonClick(object sender, RoutedEventArgs e) => tempSetTime(DateTime.Now.AddDays(-7), DateTime.Now);
        /// <summary>
        /// 三天记录按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordOf3DaysButton_Click(object sender, RoutedEventArgs e) => tempSetTime(DateTime.Now.AddDays(-3), DateTime.Now);
        /// <summary>
        /// 一天记录按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordOf1DayButtonClick(object sender, RoutedEventArgs e) => tempSetTime(DateTime.Now.AddDays(-1), DateTime.Now);
        /// <summary>
        /// 十二小时记录按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordOf12HoursButtonClick(object sender, RoutedEventArgs e) => tempSetTime(DateTime.Now.AddHours(-12), DateTime.Now);
        /// <summary>
        /// 记录周期切换按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recordCycleSwitch(object sender, RoutedEventArgs e) => recordQuantity.Content = ((RecordEnableCheckBox.IsChecked == true) ? "信箱告警： 超出上下限2℃保存" : "信箱告警： 保存记录已满");

        /// <summary>
        /// 切换到主界面按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoMainPage(object sender, RoutedEventArgs e) => gotoPageEvnet.Invoke(PageSwitchModel.PageType.MianPage);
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
        /// 读取日志的时间区间
        /// </summary>
        /// <param name="_path"></param>
        public void readLogTimeRage(string _path)
        {

        }
        /// <summary>
        /// 设置时间区间
        /// </summary>
        /// <param name="_times"></param>
        public void setLogTimeRange(DateTime[] _times)
        {

        }
        #endregion
        #region private area
        /// <summary>
        /// 开始时间和结束时间
        /// </summary>
        /// <param name="_starttime"></param>
        /// <param name="_endttime"></param>
        private void tempSetTime(DateTime _starttime, DateTime _endttime)
        {
            // Presets read DateTime.Now twice in local time, so the range can exceed its nominal
            // span by the gap between reads. AddMonths clamps the day, so day 31 becomes 30 when
            // the previous month is shorter. Each call sends a new array.
            settingOkEvnet?.Invoke(new DateTime[] { _starttime, _endttime });
        }
        #endregion
    }
}
