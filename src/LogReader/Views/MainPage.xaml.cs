/*
 * Main menu page of the log reader. Its buttons either raise gotoPageEvnet so the host switches to
 * another page, or raise exportToCSVEvent to start the log export. The device-related buttons
 * first check GlobalSettingDataModel.IsDeviceOn, and the maintenance buttons also check the
 * connection mode. The public set methods let the host push the device name, log time range,
 * status text and progress bar state back into the page. Most of them marshal through the
 * Dispatcher, so a worker thread can call them. After a successful start the start button stays
 * disabled, and re-enabling it is left to callers of setStartButtonEnabled.
 */
using LogReader.Models;
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;

namespace LogReader.Views
{
    /// <summary>
    /// MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Navigation callback signature; the subscriber receives the page to show.
        /// </summary>
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        public delegate void exportToCSV();
        private string DevName;
        /// <summary>
        /// Last range shown by setTimeRange: index 0 holds the possibly capped start, index 1 the
        /// end.
        /// </summary>
        private DateTime[] Times;
        /// <summary>
        /// Time of the last accepted start click. It is initialised at construction, so clicks
        /// within two seconds of creating the page are also ignored.
        /// </summary>
        private DateTime StartButtonClickTime = DateTime.Now;

        public event gotoPage gotoPageEvnet;
        public event exportToCSV exportToCSVEvent;
        public MainPage()
        {
            InitializeComponent();
            Times = new DateTime[2];
            this.TimeSettingButton.Click += TimeSettingButton_Click;
            this.StartButton.Click += StartButton_Click;
            this.ResettingButton.Click += ResettingButton_Click;
            this.RecordDeleteButton.Click += RecordDeleteButton_Click;
            this.PasswordResettingButton.Click += PasswordResettingButton_Click;
            this.ConnectModeButton.Click += ConnectModeButton_Click;
            // The progress bar starts hidden and disabled until the host shows it.
            setProcessBarVisibility(false);
        }
        private void ConnectModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Status text is only changed when a handler is attached; with none, the click does
            // nothing.
            if (gotoPageEvnet != null)
            {
                setStateContent("通信できるデバイスのリストを初期化しています...");
                gotoPageEvnet(PageSwitchModel.PageType.ConnectModePage);
            }
        }
        private void PasswordResettingButton_Click(object sender, RoutedEventArgs e)
        {
            // Device presence is checked before the connection mode, so a disconnected device
            // always gets the not-connected message.
            if (GlobalSettingDataModel.IsDeviceOn == false)
            {
                MessageBox.Show("EVRAVAN-ONEが接続されていません。", "LogReader Error");
                return;
            }
            //USBで接続されているかどうかの確認
            switch (GlobalSettingDataModel.ConnectModel)
            {
                // Only ConnectModelType.None leads to the reset page; BLE_Model shows the USB-only
                // message and any other mode value does nothing.
                case GlobalSettingDataModel.ConnectModelType.None:
                    if (gotoPageEvnet != null)
                    {
                        gotoPageEvnet(PageSwitchModel.PageType.PasswordResettingPage);
                    }
                    break;
                case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    MessageBox.Show("BLEで接続している場合は使用できません。\nパスワードリセット機能はUSBで接続している時のみ対応しています。", "LogReader Error");
                    break;
            }
        }

		private void RecordDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (GlobalSettingDataModel.IsDeviceOn == false)
			{
				MessageBox.Show("EVRAVAN-ONEが接続されていません。", "LogReader Error");
				return;
			}
            //USBで接続されているかどうかの確認
            switch (GlobalSettingDataModel.ConnectModel)
            {
                // Same mode gate as the password reset button: None navigates, BLE_Model is
                // refused, other values are ignored.
                case GlobalSettingDataModel.ConnectModelType.None:
                    if (gotoPageEvnet != null)
                    {
                        gotoPageEvnet(PageSwitchModel.PageType.RecordDeletePage);
                    }
                    break;
                case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    MessageBox.Show("BLEで接続している場合は使用できません。\n温度ログデータの消去はUSBで接続している時のみ対応しています。", "LogReader Error");
                    break;
            }
        }

		private void ResettingButton_Click(object sender, RoutedEventArgs e)
		{
            if (GlobalSettingDataModel.IsDeviceOn == false)
            {
                MessageBox.Show("EVRAVAN-ONEが接続されていません。", "LogReader Error");
                return;
            }
            //USBで接続されているかどうかの確認
            switch (GlobalSettingDataModel.ConnectModel)
            {
                // Same mode gate again: only None reaches the factory-reset page.
                case GlobalSettingDataModel.ConnectModelType.None:
                    if (gotoPageEvnet != null)
                    {
                        gotoPageEvnet(PageSwitchModel.PageType.ResettingPage);
                    }
                    break;
                case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    MessageBox.Show("BLEで接続している場合は使用できません。\n出荷状態に初期化する機能はUSBで接続している時のみ対応しています。", "LogReader Error");
                    break;
            }
        }

		private void StartButton_Click(object sender, RoutedEventArgs e)
		{
            // Disabling first and re-enabling on every early exit gives a two-second debounce. A
            // second click 1.5 s after an accepted one computes 1.5 < 2, re-enables the button and
            // returns without touching StartButtonClickTime.
            setStartButtonEnabled(false);
            if (DateTime.Now.Subtract(StartButtonClickTime).TotalSeconds < 2) { 
                setStartButtonEnabled(true); 
                return; 
            }
            // Only accepted clicks reset the debounce timer, even if the export is then refused
            // below.
            StartButtonClickTime = DateTime.Now;
			setStateContent("温度ログデータを調べています...");
            // A missing handler and a disconnected device give the same not-connected message. On
            // that path the status text is cleared and the button re-enabled; on success both are
            // left for the export side to update.
            if (exportToCSVEvent != null && GlobalSettingDataModel.IsDeviceOn)
            {
                exportToCSVEvent();
            }
            else
            {
                MessageBox.Show("EVRAVAN-ONEが接続されていません。", "LogReader Error");
                setStateContent("");
                setStartButtonEnabled(true);
            }
        }

		private void TimeSettingButton_Click(object sender, RoutedEventArgs e)
		{
            if (GlobalSettingDataModel.IsDeviceOn == false)
            {
                MessageBox.Show("EVRAVAN-ONEが接続されていません。", "LogReader Error");
                return;
            }
            // Time setting only requires a connected device, with no connection mode check, so it
            // is also reachable over BLE_Model.
            if (gotoPageEvnet!=null)
            {
                gotoPageEvnet(PageSwitchModel.PageType.RecordTimeSettingPage);
            }
		}

		public void bindingDevName(DevInfoModel _devinfo)
        {
            // Lets any bindings on the text box resolve against the given DevInfoModel; setDevName
            // instead writes the text directly.
            this.DeviceNameTextBox.DataContext = _devinfo;
        }

        public void setDevName(string _name)
        {
            this.DeviceNameTextBox.Text = _name;
        }
        public void setTimeRange(DateTime _starttime, DateTime _endtime)
        {
            // Invoke runs the body on the UI thread and blocks the caller until it finishes, so
            // this method can be called from a worker thread.
            this.Dispatcher.Invoke(() =>
            {
            DateTime _newStartTime;
            // Caps the shown range to the last 120 whole days. An end 150 days after the start
            // gives start = end minus 120 days. A span of 120 days and some hours is kept, since
            // TimeSpan.Days drops the hours. An end not after the start is shown as given.
            if (_endtime > _starttime)
            {
                if (_endtime.Subtract(_starttime).Days > 120) { 
                    _newStartTime = _endtime.AddDays(-120); 
                }
                else { 
                    _newStartTime = _starttime; 
                }
            }
            else
            {
                _newStartTime = _starttime;
            }
                Times[0] = _newStartTime;
                Times[1] = _endtime;
                // Numbers are not zero-padded, so month 3 and hour 7 appear as 3 and 7.
                this.TimeTextBlock.Text = _newStartTime.Year.ToString() + "年" + _newStartTime.Month.ToString() + "月" +
                    _newStartTime.Day.ToString() + "日" + _newStartTime.Hour.ToString() + "時 ~ " +
                    _endtime.Year.ToString() + "年" + _endtime.Month.ToString() + "月" +
                    _endtime.Day.ToString() + "日" + _endtime.Hour.ToString() + "時";
            });
        }
        public void setStateContent(string _content)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.StateLabel.Content = _content;
            });
        }

        public void setProcessBarMaxValue(int _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.LogTransfromPB.Maximum = _val;
            });
        }
        /// <summary>
        /// Unsigned overload; the value widens to the bar's double property just like the int
        /// version.
        /// </summary>
        public void setProcessBarMaxValue(UInt32 _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.LogTransfromPB.Maximum = _val;
            });
        }
        public void setProcessBarValue(int _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.LogTransfromPB.Value = _val;
            });
        }
        public void setProcessBarValue(UInt32 _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.LogTransfromPB.Value = _val;
            });
        }

        public void setProcessBarVisibility(bool _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Hidden rather than Collapsed keeps the bar's layout space, so the page does not
                // shift when the bar appears.
                this.LogTransfromPB.Visibility = (_val==true)?Visibility.Visible:Visibility.Hidden;
                this.LogTransfromPB.IsEnabled = _val;
            });
        }

        public void setStartButtonEnabled(bool _val)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.StartButton.IsEnabled = _val;
            });
        }
    }
}
