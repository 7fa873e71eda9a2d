/*
 * Page that asks the user to confirm a factory reset. The confirm button raises resetEvent and
 * shows a status text, and the cancel button raises gotoPageEvnet to return to the main page.
 * resettingToJson uses a DevInfoViewModel bound to "texconfig.json" to find the device, set
 * FactoryReset on the shared device info and write it back. bindingDevName and setDevName update
 * the device-name box and status label from outside.
 */
namespace LogReader.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using static Models.PageSwitchModel;

    public partial class ResettingPage : Page
    {
        public delegate void gotoPage(PageType _pageindex);

        public event gotoPage gotoPageEvnet;

        public delegate void action();

        public event action resetEvent;

        public ResettingPage()
        {
            InitializeComponent();

            ConfirmButton.Click += ConfirmButton_Click;
            CancelButton.Click += CancelButton_Click;
        }

        // [Cancel]ボタン押下
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (gotoPageEvnet != null)
            {
                gotoPageEvnet.Invoke(Models.PageSwitchModel.PageType.MianPage);
            }
        }

        /// <summary>
        /// findUSBDevice must succeed first so that updateDeviceInfo has a drive path. FactoryReset
        /// is set on the shared global object, so it stays true in memory even if the write fails.
        /// </summary>
        private void resettingToJson()
        {
            ViewModels.DevInfoViewModel vm = new ViewModels.DevInfoViewModel("texconfig.json");
            if (vm.findUSBDevice() == true)
            {
                vm.Info.FactoryReset = true;
                if (vm.updateDeviceInfo() == true)
                {
                    MessageBox.Show("出荷状態への初期化が完了しました。\nTEXY-ONEを再起動します。", "設定初期化");
                }
                else
                {
                    MessageBox.Show("出荷設定への初期化に失敗しました。", "設定初期化");
                }
            }
            else
            {
                MessageBox.Show("TEXY-ONEが接続されていません。", "設定初期化");
            }
        }

        // [初期化]ボタン押下
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers run before the status text changes, and nothing happens if there are
            // none.
            this.resetEvent?.Invoke();
            StateLabel.Content = "初期化します。";
        }

        public void bindingDevName(Models.DevInfoModel _devinfo)
        {
            this.DeviceNameTextBox.DataContext = _devinfo;
        }

        public void setDevName(string _name)
        {
            // Clears any earlier status before showing the new name.
            StateLabel.Content = "";
            this.DeviceNameTextBox.Text = _name;
        }
    }
}
