/*
 * Base class for log consumers that keeps a Category bit mask and uses it to choose which messages
 * reach the subclass's Write. BatchWrite walks a list and forwards only the entries whose level
 * shares a bit with the mask. AddFilter sets bits in the mask and RemoveFilter clears them. The
 * constructor starts with five categories enabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorroVik.Args;

namespace TorroVik.Consumer
{
    /// <summary>
    /// 日志消费接口抽象类，实现过滤功能
    /// </summary>
    [Guid("373FFD96-268B-45D0-B56C-7F444D0965CB")]
    public abstract class AbstractLogComsumer : ILoggerConsumer, IDisposable
    {
        public virtual Category LogFilter { get; set; }

        protected AbstractLogComsumer()
        {
            LogFilter = Category.Information | Category.Debug | Category.Warning | Category.Error | Category.Form;
        }

        public abstract void Write(LogMessage args);

        public virtual void BatchWrite(List<LogMessage> args)
        {
            // A null list throws here, because foreach reads it before the loop starts.
            foreach (var one in args)
            {
                if (IsSupportFilter(one.Level))
                {
                    Write(one);
                }
            }
        }

        public abstract LoggerConsumerType GetLoggerType();

        public bool IsSupportFilter(Category filter)
        {
            // An entry passes if any of its bits is enabled, so Debug|Form passes when only Form
            // is set.
            if ((LogFilter & filter) > 0)
            {
                return true;
            }
            return false;
        }

        public void AddFilter(params Category[] filters)
        {
            if (filters == null)
            {
                return;
            }

            foreach (var item in filters)
            {
                LogFilter |= item;
            }
        }
        public void RemoveFilter(params Category[] filters)
        {
            if (filters == null)
            {
                return;
            }

            foreach (var item in filters)
            {
                // Clearing a bit that is not set leaves the mask unchanged.
                LogFilter = LogFilter & ~item;
            }
        }

        public abstract void Dispose();
    }
}
