/*
 * Confirmation page for the password reset. The confirm button raises resPasswordEvnet so its
 * subscriber performs the reset. The cancel button raises gotoPageEvnet to return to the main
 * page. Each button does nothing when no handler is attached.
 */
using Newtonsoft.Json.Linq;
using LogReader.Models;
using LogReader.ViewModels;
using System.Windows;
using System.Windows.Controls;
using static LogReader.Models.GlobalSettingDataModel;
using System.Runtime;

namespace LogReader.Views
{
    /// <summary>
    /// PasswordResettingPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordResettingPage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        public event gotoPage gotoPageEvnet;

        public delegate void action();
        /// <summary>
        /// Raised with no arguments on confirm; the confirm path on this page sends nothing to the
        /// device itself.
        /// </summary>
        public event action resPasswordEvnet;
        public PasswordResettingPage()
        {
            InitializeComponent();
            this.ConfirmButton.Click += ConfirmButton_Click;
            this.CancelButton.Click += CancelButton_Click;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (gotoPageEvnet != null)
            {
                // Cancel always targets the main page, whatever page led here.
                gotoPageEvnet(PageSwitchModel.PageType.MianPage);
            }

        }
        private void resettingToJson()
        {
            //texconfigに対して処理を行う
            DevInfoViewModel _devinfo = new DevInfoViewModel("texconfig.json");
            if (_devinfo.findUSBDevice() == true)
            {
                _devinfo.Info.PasswordReset = true;
                if (_devinfo.updateDeviceInfo() == true)
                {
                    MessageBox.Show("パスワードを初期化しました。", "Password Reset");
                }
                else
                {
                    MessageBox.Show("パスワードの初期化に失敗しました。", "Password Reset");
                }
            }
            else
            {
                MessageBox.Show("EVRAVAN-ONEが接続されていません。", "Password Reset");
                return;
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (resPasswordEvnet != null)
            {
                resPasswordEvnet();
            }
        }

        public void bindingDevName(DevInfoModel _devinfo)
        {
            // bindingDevName and setDevName offer two ways to show the device name: through
            // DataContext bindings, or by writing the text directly.
            this.DeviceNameTextBox.DataContext = _devinfo;
        }

        public void setDevName(string _name)
        {
            this.DeviceNameTextBox.Text = _name;
        }
    }
}
