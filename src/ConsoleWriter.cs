/*
 * Writes one log entry as a single console line made of a millisecond timestamp, a one-letter
 * level, the tag and the message.
 */
using System;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 日志输出到标准输出流
    /// </summary>
    [Guid("11ADF360-FD84-492F-A719-D785B8B131BE")]
    public sealed class ConsoleWriter : ILoggerWriter
    {
        public void Write(string level, string tag, string message, Exception ex = null)
        {
            if(ex != null)
            {
                message = message + Environment.NewLine + ex.ToString();
            }

            // The exception text is added before this check, so an empty message that has an
            // exception is still printed.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // {1, -3} left-aligns the level letter in three columns, so the tags line up.
            Console.WriteLine(string.Format("{0}  {1, -3} {2} {3}",
                DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff"),
                LogLevelHelper.GetSimpleName(level),
                tag, message));
        }
    }
}
