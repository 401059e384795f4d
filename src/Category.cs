using System;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 日志消息类型：采用类型分割及过滤(一个日志一种类型)
    /// </summary>
    [System.Flags]
    [Guid("B24750C2-EB77-453C-8859-FB811327D51F")]
    public enum Category
    {
        /// <summary>
        /// 信息
        /// </summary>
        Information = 0x01,
        /// <summary>
        /// 信息
        /// </summary>
        Info = 0x01,       
        /// <summary>
        /// Debug信息
        /// </summary>
        Debug = 0x04,
        /// <summary>
        /// 警告信号
        /// </summary>
        Warning = 0x08,
        /// <summary>
        /// 警告信号
        /// </summary>
        Warn = 0x08,

        /// <summary>
        /// 错误信息
        /// </summary>
        Error = 0x10,
        /// <summary>
        /// 错误信息
        /// </summary>
        Exception = 0x10,

        /// <summary>
        /// UI界面终端显示
        /// </summary>
        Form = 0x20,        
    }
}
