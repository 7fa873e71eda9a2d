/*
 * Offers a progress event carrying a double, a completion event, and write-only setters for the
 * device path and name. It also has create, add, save and close calls, each of which returns true.
 */
using LogReader.Models;

namespace LogReader.ViewModels
{
    partial class SaveToCSVViewModel
    {
        public delegate void DataProcessingProgress(double _value);
        public event DataProcessingProgress DataProcessingProgressEvent;
        public delegate void Completed();
        public event Completed CompletedEvent;

        /// <summary>
        /// Write-only: there is no getter, so the path can be set here but not read back through
        /// this property.
        /// </summary>
        public string DevPath { set => devPath = value; }
        /// <summary>
        /// 设置并获取CSV文件名
        /// </summary>
        /// <param name="_name"></param>
        /// <returns></returns>
        public void setDevName(string _name)
        {
            // Only stores the name; nothing is returned.
            devName = _name;
        }
        /// <summary>
        /// 将记录存储为CSV文件
        /// </summary>
        /// <returns></returns>
        public bool save()
        {


            return true;
        }
        /// <summary>
        /// 创建一个CSV文档
        /// </summary>
        /// <returns></returns>
        public bool create()
        {

            return true;
        }
        /// <summary>
        /// 写入数据接口
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        public bool add(byte[] _data)
        {

            return true;
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public bool close()
        {

            return true;
        }

    }
}
