/*
 * Hooks the window's Win32 message stream once its HWND source exists, so every message the window
 * receives is also passed to WndProc.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace LogReader
{
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 注册窗口消息钩子
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            ((HwndSource)PresentationSource.FromVisual(this)).AddHook(new HwndSourceHook(this.WndProc));
            base.OnSourceInitialized(e);
        }
    }
}
