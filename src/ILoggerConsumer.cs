using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorroVik.Args;

namespace TorroVik
{
    #region >>>>>>>> Consumers >>>>>>>>>

    namespace Consumer
    {
        /// <summary>
        /// 日志订户
        /// </summary>
        [Guid("AF9C5CDA-CB81-4E34-A645-751EA4E0CF4F")]
        public interface ILoggerConsumer : IDisposable
        {
            /// <summary>
            /// 写入单个日志
            /// </summary>
            /// <param name="args"></param>
            void Write(LogMessage args);
            
            /// <summary>
            /// 批量写入日志
            /// </summary>
            /// <param name="args"></param>
            void BatchWrite(List<LogMessage> args);

            /// <summary>
            /// 获取类型标识
            /// </summary>
            /// <returns></returns>
            LoggerConsumerType GetLoggerType();

            /// <summary>
            /// 增加日志过滤器
            /// </summary>
            /// <param name="filters"></param>
            void AddFilter(params Category[] filters);
            /// <summary>
            /// 删除日志过滤器
            /// </summary>
            /// <param name="filters"></param>
            void RemoveFilter(params Category[] filters);
            /// <summary>
            /// 是否支持过滤器
            /// </summary>
            /// <param name="v"></param>
            /// <returns></returns>
            bool IsSupportFilter(Category filter);

        }// end interface
    }
    #endregion >>>



}
