using LogReader.Models;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// ResettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class ResettingPage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Raised with a null check, so returning does nothing without a subscriber.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        /// <summary>
        /// bindingDevName and setDevName both write devName; the later call wins. Addresses print
        /// as lowercase hex padded to eight digits.
        /// </summary>
        public ResettingPage()
        {
            InitializeComponent();
        }

        #region window事件
        /// <summary>
        /// 出厂设置确认事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetAdminThenDefaultUserConfirmButton_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 返回到主界面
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
