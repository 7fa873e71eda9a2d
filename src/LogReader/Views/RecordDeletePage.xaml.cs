/*
 * Confirmation page for erasing the temperature logs. Confirm raises deleteRecordEvent so the host
 * performs the deletion, and cancel raises gotoPageEvnet to go back to the main page. The host
 * supplies the log folder through LogPath.
 */
using LogReader.Models;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace LogReader.Views
{
    /// <summary>
    /// RecordDeletePage.xaml の相互作用ロジック
    /// </summary>
    public partial class RecordDeletePage : Page
    {
        public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
        /// <summary>
        /// Stays null until LogPath is assigned.
        /// </summary>
        private string LogPathInside;
        public event gotoPage gotoPageEvnet;
        public delegate void action();

        public event action deleteRecordEvent;
        /// <summary>
        /// Write-only. The value is joined to the Log folder name by plain concatenation, so it
        /// must already end with a backslash or the folder name merges into the last path segment.
        /// </summary>
        public string LogPath { set { this.LogPathInside = value + "Log\\"; } }
        public RecordDeletePage()
        {
            InitializeComponent();
            this.ConfirmButton.Click += ConfirmButton_Click;
            this.CancelButton.Click += CancelButton_Click;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (gotoPageEvnet != null)
            {
                gotoPageEvnet(PageSwitchModel.PageType.MianPage);
            }

        }
        private void deleteAllLogData()
        {
            if(LogPathInside != null && LogPathInside != "" && LogPathInside != string.Empty)
            {
                DirectoryInfo _di = new DirectoryInfo(LogPathInside);
                if (_di.Exists == true)
                {
                    _di.Delete(true);
                    _di.Create();
                    MessageBox.Show("温度ログデータの削除が完了しました。");
                }
                else MessageBox.Show("Error Path or Empty Path");
            }
        }
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised only when a subscriber exists; otherwise the confirm click has no effect.
            if (deleteRecordEvent != null)
            {
                deleteRecordEvent();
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

    }
}
