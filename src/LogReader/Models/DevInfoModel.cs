/*
 * Carries one device's name, flag, address, serial number, controller list and log, factory-reset
 * and password-reset switches.
 */
using System;
using System.ComponentModel;

namespace LogReader.Models
{
    /// <summary>
    /// 设备参数
    /// </summary>
    public class DevInfoModel: INotifyPropertyChanged
    {
        /// <summary>
        /// 设备名
        /// </summary>
        public string Name { get; set; }
        public string Flag { get; set; }
        /// <summary>
        /// The pages display it as eight lowercase hex digits: Name "T" with Addr 0x1A2B shows as
        /// "T[0x00001a2b]".
        /// </summary>
        public UInt32 Addr { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// 控制器 
        /// </summary>
        public class Controller
        {
            public UInt32 ID;
        }
        public Controller[] Controllers { get; set; }
        public bool Log { get; set; }
        public bool FactoryReset { get; set; }
        public bool PasswordReset { get; set; }

        public DevInfoModel(string _name)
        {
            Name = _name;
        }

        #region private area
        /// <summary>
        /// The auto-properties never call OnPropertyChanged, so bindings update only when code
        /// calls it with the property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string _PropertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        #endregion
    }
}
