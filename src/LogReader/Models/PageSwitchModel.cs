/*
 * Lists the pages. PageSelectViewModel uses each PageType value, 0 to 6, directly as an array
 * slot.
 */
using System.Windows.Controls;

namespace LogReader.Models
{
    public class PageSwitchModel
    {
        public enum PageType
        {
            UnknowPage, MianPage,
           RecordTimeSettingPage , RecordDeletePage ,
           ResettingPage, PasswordResettingPage, ConnectModePage
        }
        public Page MainPage;
        public Page RecordTimeSettingPage;
        public Page RecordDeletePage;
        public Page ResettingPage;
        public Page PasswordResettingPage;
        public Page ConnectModePage;
        public PageType PageIndex { get; set; }
    }
}
