/*
 * Keeps one page per PageType and swaps the page shown. Setters fill slots by enum value;
 * setPageIndex copies a slot into CurrencePage, notifies bindings, then raises SwitchPageEvent.
 */
using LogReader.Models;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace LogReader.ViewModels
{
    partial class PageSelectViewModel :INotifyPropertyChanged
    {
        /// <summary>
        /// Sized from the enum's member count, seven. UnknowPage's slot has no setter and stays
        /// null.
        /// </summary>
        private Page[] page = new Page[Enum.GetValues(typeof(PageSwitchModel.PageType)).Length];
        public Page MainPage { set => page[(int)PageSwitchModel.PageType.MianPage] = value; }
        public Page RecordTimeSettingPage { set => page[(int)PageSwitchModel.PageType.RecordTimeSettingPage] = value; }
        public Page RecordDeletePage { set => page[(int)PageSwitchModel.PageType.RecordDeletePage] = value; }
        public Page ResettingPage { set => page[(int)PageSwitchModel.PageType.ResettingPage] = value; }
        public Page PasswordResettingPage { set => page[(int)PageSwitchModel.PageType.PasswordResettingPage] = value; }
        public Page ConnectModePage { set => page[(int)PageSwitchModel.PageType.ConnectModePage] = value; }
        public Page CurrencePage { get; set; }

        public delegate void switchPageHandler(PageSwitchModel.PageType _index);
        public event switchPageHandler SwitchPageEvent;
        /// <summary>
        /// 设置切换的显示界面
        /// </summary>
        /// <param name="_index"></param>
        /// <returns></returns>
        public bool setPageIndex(PageSwitchModel.PageType _index)
        {
            
            // An unfilled slot leaves CurrencePage null, and a value outside 0 to 6 throws
            // IndexOutOfRangeException.
            CurrencePage = page[(int)_index];
            // The literal must match the property name. Bindings see the new page before
            // SwitchPageEvent handlers run.
            OnPropertyChanged("CurrencePage");
            SwitchPageEvent?.Invoke(_index);
            return true;
        }
        #region INotifyPropertyChanged
        /// <summary>
        /// 通知CPU界面画图
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string _PropertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        #endregion
    }
}
