using LogReader.Models;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// RecordDeletePage.xaml 的交互逻辑
    /// </summary>
    public partial class RecordDeletePage : Page
    {
        private string logpath;

        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Raised with a null check, so going back is a no-op without a subscriber.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        /// <summary>
        /// Both confirm buttons only replace the devName text with "Delete"; the next
        /// bindingDevName or setDevName overwrites it again.
        /// </summary>
        public RecordDeletePage()
        {
            InitializeComponent();

            // Used until LogPath is set. A relative name resolves against the current working
            // directory.
            logpath = "LOG.bin";
        }
        
        /// <summary>
        /// Write-only; the current path cannot be read back through this property.
        /// </summary>
        public string LogPath { set => logpath = value; }
        #region window事件
        /// <summary>
        /// 托盘点击确认按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BowlConfirmButton_Click(object sender, RoutedEventArgs e) => devName.Text = "Delete";
        /// <summary>
        /// 上盖点击确认按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void topCoverConfirmButton_Click(object sender, RoutedEventArgs e) => devName.Text = "Delete";
        /// <summary>
        /// 返回主界面按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoMainPage(object sender, RoutedEventArgs e) => gotoPageEvnet?.Invoke(PageSwitchModel.PageType.MianPage);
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

        #endregion
    }
}
