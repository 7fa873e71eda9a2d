/*
 * Page for choosing the start and end of the log range to export, entered as year, month, day and
 * hour in eight text boxes. The host fills the boxes through readLogTimeRage or setLogTimeRange,
 * which also raise settingOkEvnet and store the full log range in BaseTimes. Typed input is
 * filtered character by character by comm_PreviewTextInput. The set button validates the entered
 * range against BaseTimes before raising settingOkEvnet with the new range. The confirm button
 * only navigates back to the main page.
 */
using LogReader.Models;
using LogReader.ViewModels;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogReader.Views
{
    /// <summary>
    /// RecordTimeSettingPage.xaml の相互作用ロジック
    /// </summary>
    public partial class RecordTimeSettingPage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        public event gotoPage gotoPageEvnet;
        /// <summary>
        /// Receives a two-element array: index 0 is the start, index 1 the end.
        /// </summary>
        public delegate void settingOk(DateTime[] _times);
        public event settingOk settingOkEvnet;
        /// <summary>
        /// Full time range of the log data, start then end; entered ranges must overlap it. Until
        /// setBaseTimeRange runs, both entries are DateTime.MinValue, so every entered range fails
        /// the check against BaseTimes[1].
        /// </summary>
        DateTime[] BaseTimes = new DateTime[2];
        public RecordTimeSettingPage()
        {
            InitializeComponent();
            //イベントの設定
            this.TimeSettingButton.Click += TimeSettingButton_Click;
            this.ConfirmButton.Click += ConfirmButton_Click;
            // All eight boxes share one filter, which tells the fields apart by comparing the
            // sender with each box.
            this.StartTime_Year.PreviewTextInput += comm_PreviewTextInput;
            this.StartTime_Month.PreviewTextInput += comm_PreviewTextInput;
            this.StartTime_Day.PreviewTextInput += comm_PreviewTextInput;
            this.StartTime_Hour.PreviewTextInput += comm_PreviewTextInput;
            this.EndTime_Year.PreviewTextInput += comm_PreviewTextInput;
            this.EndTime_Month.PreviewTextInput += comm_PreviewTextInput;
            this.EndTime_Day.PreviewTextInput += comm_PreviewTextInput;
            this.EndTime_Hour.PreviewTextInput += comm_PreviewTextInput;
        }
        private void comm_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = null;
            if (sender != null)
            {
                tb = sender as TextBox;
            }
            if (tb == null)
            {
                return;
            }

            bool isError = false;
            string text = "";

            // Any non-digit in the typed text is an error, which sets e.Handled and so drops the
            // character.
            isError = new Regex("[^0-9]+").IsMatch(e.Text);
            if (isError == false)
            {
                // With two or more characters already present, the new digit is checked alone;
                // otherwise it is checked appended to the current text. For example, a month box
                // holding 1 plus a typed 5 checks 15.
                if (tb.Text.Length >= 2)
                {
                    text = e.Text;
                }
                else { text = (tb.Text + e.Text); }
                int _checkData;
                if (Int32.TryParse(text, out _checkData) == false)
                {
                    isError = true;
                }
                else
                {
                    //月の場合は12超過は入力不可
                    if (tb == this.EndTime_Month || tb == this.StartTime_Month)
                    {
                        // Months outside 1 to 12 and hours outside 0 to 23 are out of range; the
                        // year boxes get no range check.
                        isError = (_checkData > 12 || _checkData <= 0) ? true : false;

                    }
                    else if (tb == this.EndTime_Hour || tb == this.StartTime_Hour)
                    {
                        //時間
                        isError = (_checkData >= 24 || _checkData < 0) ? true : false;
                    }
                    else if (tb == this.StartTime_Day)
                    {
                        // Day validity depends on the current year and month box text, so a day
                        // typed before those boxes are filled is judged by checkDay's defaults.
                        isError = checkDay(this.StartTime_Year.Text, this.StartTime_Month.Text, _checkData);
                    }
                    else if (tb == this.EndTime_Day)
                    {
                        isError = checkDay(this.EndTime_Year.Text, this.EndTime_Month.Text, _checkData);
                    }
                    // An out-of-range value does not block the key: the box is emptied and the
                    // error cleared, so the typed digit becomes the new content. Month 1 plus 5
                    // gives 15, so the box is cleared and ends as 5. A leading 0 is also cleared
                    // and then re-entered, so typing 0 then 3 ends as 03.
                    if (isError == true)
                    {
                        tb.Text = String.Empty;
                        isError = false;
                    }
                }
            }

            e.Handled = isError;
        }

        private bool checkDay(string _year, string _month, int _day)
        {
            // Returns true when the day is invalid. It starts as true, so an unparsable or zero
            // month, or an unparsable year in February, rejects any day.
            bool _ans = true;
            int intMounth;
            if (Int32.TryParse(_month, out intMounth) == true)
            {
                if (intMounth != 0)
                {
                    if (intMounth == 2)
                    {
                        int intYear;
                        if (Int32.TryParse(_year, out intYear) == true)
                        {

                            // Leap-year rule: February has 29 days in years divisible by 4, except
                            // centuries not divisible by 400. So 2000 allows 29 and 1900 allows
                            // 28.
                            if ((intYear % 4 == 0 && intYear % 100 != 0) || intYear % 400 == 0)
                            {
                                _ans = (_day <= 0 || _day > 29) ? true : false;
                            }
                            else
                            {
                                _ans = (_day <= 0 || _day > 28) ? true : false;
                            }
                        }
                    }
                    else
                    {
                        //31日まで
                        switch (intMounth)
                        {
                            case 1:
                            case 3:
                            case 5:
                            case 7:
                            case 8:
                            case 10:
                            case 12:
                                _ans = (_day <= 0 || _day > 31) ? true : false;
                                break;
                            // Any month not in the 31-day list falls here and allows 30 days.
                            default:
                                _ans = (_day <= 0 || _day > 30) ? true : false;
                                break;

                        }
                    }
                }
            }

            return _ans;
        }
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves without applying the boxes; only the set button raises settingOkEvnet from
            // typed input.
            if (gotoPageEvnet != null)
            {
                gotoPageEvnet(PageSwitchModel.PageType.MianPage);
            }
        }
        private void TimeSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // Any empty box stops the set with a message before any parsing.
            if (this.StartTime_Year.Text == "" || this.StartTime_Year.Text == string.Empty ||
                this.StartTime_Month.Text == "" || this.StartTime_Month.Text == string.Empty ||
                this.StartTime_Day.Text == "" || this.StartTime_Day.Text == string.Empty ||
                this.StartTime_Hour.Text == "" || this.StartTime_Hour.Text == string.Empty ||
                this.EndTime_Year.Text == "" || this.EndTime_Year.Text == string.Empty ||
                this.EndTime_Month.Text == "" || this.EndTime_Month.Text == string.Empty ||
                this.EndTime_Day.Text == "" || this.EndTime_Day.Text == string.Empty ||
                this.EndTime_Hour.Text == "" || this.EndTime_Hour.Text == string.Empty)
            {
                MessageBox.Show("時刻を正しく設定できていません。", "時刻設定");
            }
            else
            {
                if (settingOkEvnet != null)
                {
                    DateTime[] _times = new DateTime[2];
                    try
                    {
                        // Minutes and seconds are always zero, so ranges have hour resolution.
                        // Some values checkDay does not catch make Convert or the DateTime
                        // constructor throw and land in the catch below. Examples are year 0, or a
                        // day that was valid when typed but no longer fits the month after the
                        // month is changed.
                        _times[0] = new DateTime(Convert.ToInt32(this.StartTime_Year.Text), Convert.ToInt32(this.StartTime_Month.Text),
                            Convert.ToInt32(this.StartTime_Day.Text), Convert.ToInt32(this.StartTime_Hour.Text),
                            0, 0);
                        _times[1] = new DateTime(Convert.ToInt32(this.EndTime_Year.Text), Convert.ToInt32(this.EndTime_Month.Text),
                            Convert.ToInt32(this.EndTime_Day.Text), Convert.ToInt32(this.EndTime_Hour.Text),
                            0, 0);
                        // The range must overlap BaseTimes, run forward and have a connected
                        // device; the same message covers each of these failures.
                        if (_times[0] > this.BaseTimes[1] || _times[1] < this.BaseTimes[0] || _times[0] >= _times[1] ||
                            GlobalSettingDataModel.IsDeviceOn == false)
                        {
                            MessageBox.Show("時刻を正しく設定できていません。", "時刻設定");
                        }
                        else if (_times[1].Subtract(_times[0]).Days > 120)
                        {
                            MessageBox.Show("設定時刻が最大日数を超えています。\r\n" +
                                "範囲が120日以内になるように時刻設定してください。", "時刻設定");
                        }
                        else if (_times[0] < _times[1])
                        {
                            settingOkEvnet(_times);
                            MessageBox.Show("時刻設定を更新しました。", "時刻設定");
                        }
                    }
                    catch
                    {
                        MessageBox.Show("温度ログデータの時刻を取得できませんでした。", "時刻設定");
                    }
                }
            }
        }

        public void bindingDevName(DevInfoModel _devinfo)
        {
            this.DeviceNameTextBox.DataContext = _devinfo;
        }
        public void setDevName(string _name)
        {
            this.DeviceNameTextBox.Text = _name;
        }

        /// <summary>
        /// Loads the log at the given path to get its first and last times. It shows them in full
        /// without the 120-day cap, reports them through settingOkEvnet and records them as the
        /// base range.
        /// </summary>
        public void readLogTimeRage(string _path)
        {
            LogDataViewModel _ldivm = new LogDataViewModel(_path);
            this.StartTime_Year.Text = _ldivm.StartTime.Year.ToString();
            this.StartTime_Month.Text = _ldivm.StartTime.Month.ToString();
            this.StartTime_Day.Text = _ldivm.StartTime.Day.ToString();
            this.StartTime_Hour.Text = _ldivm.StartTime.Hour.ToString();
            this.EndTime_Year.Text = _ldivm.EndTime.Year.ToString();
            this.EndTime_Month.Text = _ldivm.EndTime.Month.ToString();
            this.EndTime_Day.Text = _ldivm.EndTime.Day.ToString();
            this.EndTime_Hour.Text = _ldivm.EndTime.Hour.ToString();
            DateTime[] _times = new DateTime[2];
            _times[0] = _ldivm.StartTime;
            _times[1] = _ldivm.EndTime;

            if (settingOkEvnet != null)
            {
                settingOkEvnet(_times);
            }
            setBaseTimeRange(_times);
        }

        public void setBaseTimeRange(DateTime[] _times)
        {
            // Arrays shorter than two leave the previous base range in place.
            if (_times.Length > 1)
            {
                BaseTimes[0] = _times[0];
                BaseTimes[1] = _times[1];
            }
        }

        public void setLogTimeRange(DateTime[] _times)
        {
            DateTime[] _logtimes = new DateTime[2];
            _logtimes[1] = _times[1];
            // Same 120-day cap as MainPage.setTimeRange: a 150-day log shows and reports a start
            // 120 days before the end.
            if (_times[1] > _times[0])
            {
                if (_times[1].Subtract(_times[0]).Days > 120) { _logtimes[0] = _times[1].AddDays(-120); }
                else { _logtimes[0] = _times[0]; }
            }
            else
            {
                _logtimes[0] = _times[0];
            }
            this.StartTime_Year.Text = _logtimes[0].Year.ToString();
            this.StartTime_Month.Text = _logtimes[0].Month.ToString();
            this.StartTime_Day.Text = _logtimes[0].Day.ToString();
            this.StartTime_Hour.Text = _logtimes[0].Hour.ToString();
            this.EndTime_Year.Text = _times[1].Year.ToString();
            this.EndTime_Month.Text = _times[1].Month.ToString();
            this.EndTime_Day.Text = _times[1].Day.ToString();
            this.EndTime_Hour.Text = _times[1].Hour.ToString();

            if (settingOkEvnet != null)
            {
                settingOkEvnet(_logtimes);
            }
            // The base gets the uncapped range, so the set button still accepts starts earlier
            // than the capped one shown, as long as the span stays within 120 days and overlaps
            // the base.
            setBaseTimeRange(_times);
        }
    }
}
