namespace LogReader.Models
{
    /// <summary>
    /// 窗口消息
    /// </summary>
    static class WindowsHookMessageModel
    {
        /// <summary>
        /// 设备插入或拔出
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
    }
}
