using System;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 封装后日志写接口：简单实用
    /// </summary>
    [Guid("E46C8C09-B875-42C5-AC00-682451D140CB")]
    public interface ILoggerWriter
    {
        /// <summary>
        /// level is parsed as a Category name; an unknown name is logged as Information.
        /// </summary>
        void Write(string level, string tag, string message, Exception ex = null);
    }


    /// <summary>
    /// 其它封装类获取：驱动LogWrite的处理
    /// </summary>
    [Guid("282273F6-104D-4F2D-B8CE-2F9563009C8A")]
    public interface ILoggerBuildingWriter : ILoggerWriter
    {
        /// <summary>
        /// Writes only if the level passes the hub's category filter.
        /// </summary>
        void Write(Category level, string tag, string message, Exception ex = null);
    }

    /// <summary>
    /// 自定义代理接口
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="category">Category of write.</param>
        /// <param name="priority">Priority of write.</param>
        void Log(string message, Category category, Priority priority);
    }
}
