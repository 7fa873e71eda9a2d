using LogReader.Models;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// PasswordResettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordResettingPage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Raised with a null check, so going back does nothing when no one has subscribed.
        /// </summary>
        public event gotoPage gotoPageEvnet;

        /// <summary>
        /// bindingDevName and setDevName both write devName; the later call wins. The format
        /// matches MainPage, eight hex digits after 0x.
        /// </summary>
        public PasswordResettingPage()
        {
            InitializeComponent();
        }

        #region window事件
        /// <summary>
        /// 重置密码确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetAdminThenDefaultUserConfirmButton_Click(object sender, RoutedEventArgs e)
        {

        }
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
