/*
 * Declares the caller-facing logger: a tag, per-level enabled checks, and write methods for each
 * category. Most levels come as a plain message plus two format-string variants with the same
 * signature. Warn and Error have forms taking an Exception, and the Form group adds format methods
 * named after the other levels.
 */
using System;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 日志接口：简单实用
    /// </summary>
    [Guid("7E845806-8EA7-4E7F-A222-D9F42F6C551F")]
    public interface ILogger : ILoggerFacade
    {
        string Tag { get; }

        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }

        void Print(Category level, string message);
        void Printf(Category level, string format, params object[] args);

        void Debug(string message);
        void Debugf(string format, params object[] args);
        void DebugFormat(string format, params object[] args);


        void Info(string message);
        void Infof(string format, params object[] args);
        void InfoFormat(string format, params object[] args);


        void Warn(string message);
        void Warn(string message, Exception ex);
        void Warnf(string format, params object[] args);
        void WarnFormat(string format, params object[] args);

        void Error(string message, Exception ex);
        void Error(Exception ex);
        void Errorf(Exception ex, string format, params object[] args);
        void ErrorFormat(Exception ex, string format, params object[] args);


        void Form(string message);
        void Formf(string format, params object[] args);
        void FormFormat(string format, params object[] args);        
        /// <summary>
        /// FormDebugf through FormErrorf take only a format and arguments; none of them takes an
        /// exception, unlike Errorf.
        /// </summary>
        void FormDebugf(string format, params object[] args);
        void FormInfof(string format, params object[] args);
        void FormWarnf(string format, params object[] args);
        void FormErrorf(string format, params object[] args);
    }

}
