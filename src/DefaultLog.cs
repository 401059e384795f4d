/*
 * A tagged logger that turns level-specific calls into one shared write path and hands each entry
 * to a writer object. The Debug, Info, Warn and Error helpers check an enabled switch and then
 * call the protected Write with a Category. That Write stamps the last-update time and passes the
 * Category itself to a category-aware ILoggerBuildingWriter, or its text form to any other writer.
 * The enabled switches read LoggerImpl's shared instance, not RefWriter. The Form, Print, Printf
 * and Log calls skip the switches entirely.
 */
using System;
using System.Runtime.InteropServices;
using TorroVik.Consumer;

namespace TorroVik
{
    /// <summary>
    /// 日志记录类
    /// </summary>
    [Guid("94AC1F69-B8E7-43DD-AE35-D98BF08CBE4E")]
    public class DefaultLog : ILogger, ILoggerFacade
    {
        /// <summary>
        /// 日志标签，与同步有关
        /// </summary>
        public virtual string Tag { get; set; }

        /// <summary>
        /// Both tick values are set to the same moment at construction, and after that only
        /// LastUpdateDateTimeTicks changes, on each Write.
        /// </summary>
        public virtual long CreateDateTimeTicks { get; set; }

        public virtual long LastUpdateDateTimeTicks { get; set; }

        public ILoggerWriter RefWriter { get; internal set; }

        /// <summary>
        /// The tag is the type's simple name without its namespace, and the writer is the
        /// LoggerImpl singleton. A null type throws when Name is read.
        /// </summary>
        public DefaultLog(Type obj)
            : this(obj.Name, null)
        {
        }

        public DefaultLog(string tag, ILoggerWriter writer = null)
        {
            CreateDateTimeTicks = LastUpdateDateTimeTicks = DateTime.Now.Ticks;
            Tag = tag;
            // A null writer falls back to the LoggerImpl singleton.
            if (writer == null)
            {
                RefWriter = LoggerImpl.Instance();
            }
            else
            {
                RefWriter = writer;
            }
        }

        /// <summary>
        /// These switches read LoggerImpl's filter directly, so setting a different RefWriter does
        /// not change which levels pass here.
        /// </summary>
        public virtual bool IsDebugEnabled => LoggerImpl.Instance().IsEnabled(Category.Debug);
        public virtual bool IsInfoEnabled => LoggerImpl.Instance().IsEnabled(Category.Information);
        public virtual bool IsWarnEnabled => LoggerImpl.Instance().IsEnabled(Category.Warning);
        public virtual bool IsErrorEnabled => LoggerImpl.Instance().IsEnabled(Category.Error);

        public virtual void Print(Category level, string message)
        {
            Write(level, Tag, message);
        }

        /// <summary>
        /// Formats at once and writes with no enabled check, so any filtering is left to the
        /// writer.
        /// </summary>
        public virtual void Printf(Category level, string format, params object[] args)
        {
            Write(level, Tag, string.Format(format, args));
        }

        /// <summary>
        /// The switch is checked before string.Format, so a disabled level costs no formatting.
        /// Debug then checks it again.
        /// </summary>
        public virtual void Debugf(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                Debug(string.Format(format, args));
            }
        }

        public virtual void DebugFormat(string format, params object[] args)
        {
            Debugf(format, args);
        }

        public virtual void Debug(string message)
        {
            if (IsDebugEnabled)
            {
                Write(Category.Debug, Tag, message);
            }
        }


        public virtual void Error(string message, Exception ex)
        {
            if (IsErrorEnabled)
            {
                Write(Category.Error, Tag, message, ex);
            }
        }

        /// <summary>
        /// Only ex.Message is written, not the stack trace that Error(message, ex) passes on. A
        /// null ex throws here.
        /// </summary>
        public virtual void Error(Exception ex)
        {
            if (IsErrorEnabled)
            {
                Write(Category.Error, Tag, ex.Message);
            }
        }

        public virtual void Errorf(Exception ex, string format, params object[] args)
        {
            if(IsErrorEnabled)
            {
                Write(Category.Error, Tag, string.Format(format, args), ex);
            }
        }

        public virtual void ErrorFormat(Exception ex, string format, params object[] args)
        {
            Errorf(ex, format, args);
        }

        public virtual void Info(string message)
        {
            if (IsInfoEnabled)
            {
                Write(Category.Information, Tag, message);
            }
        }

        public virtual void Infof(string format, params object[] args)
        {
            if(IsInfoEnabled)
            {
                Info(string.Format(format, args));
            }
        }

        public virtual void InfoFormat(string format, params object[] args)
        {
            Infof(format, args);
        }

        public virtual void Warnf(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                Warn(string.Format(format, args));
            }
        }

        public virtual void WarnFormat(string format, params object[] args)
        {
            Warnf(format, args);
        }

        public virtual void Warn(string message)
        {
            if (IsWarnEnabled)
            {
                Write(Category.Warning, Tag, message);
            }
        }

        public virtual void Warn(string message, Exception ex)
        {
            if (IsWarnEnabled)
            {
                Write(Category.Warning, Tag, message, ex);
            }
        }

        /// <summary>
        /// Form entries skip the enabled switches and go straight to Write.
        /// </summary>
        public void Form(string message)
        {
            Write(Category.Form, Tag, message);
        }

        public void Formf(string format, params object[] args)
        {
            Form(string.Format(format, args));
        }

        public void FormFormat(string format, params object[] args)
        {
            Formf(format, args);
        }

        /// <summary>
        /// The level holds both the Debug and Form bits. LogLevelHelper labels it D, because it
        /// tests Debug before Form.
        /// </summary>
        public void FormDebugf(string format, params object[] args)
        {
            Printf(Category.Debug | Category.Form, format, args);
        }

        public void FormInfof(string format, params object[] args)
        {
            Printf(Category.Information | Category.Form, format, args);
        }

        public void FormWarnf(string format, params object[] args)
        {
            Printf(Category.Warning | Category.Form, format, args);
        }

        public void FormErrorf(string format, params object[] args)
        {
            Printf(Category.Error | Category.Form, format, args);
        }

        protected virtual void Write(Category level, string tag, string message, Exception ex = null)
        {
            // The timestamp is refreshed even when no writer is set, so it follows calls, not
            // successful output.
            LastUpdateDateTimeTicks = DateTime.Now.Ticks;
            if (RefWriter != null)
            {
                // A category-aware writer receives the Category value. Any other writer receives
                // the enum's text form.
                if (RefWriter is ILoggerBuildingWriter)
                {
                    (this.RefWriter as ILoggerBuildingWriter).Write(level, tag, message, ex);
                }
                else
                {
                    RefWriter.Write(level.ToString(), tag, message, ex);
                }
            }
            else
            {
                // With no writer, this calls the string overload. That overload also finds
                // RefWriter null and only updates the timestamp again.
                Write(level.ToString(), tag, message, ex);
            }
        }

        /// <summary>
        /// Passes the level text straight to the writer, with no filtering and no Category
        /// conversion.
        /// </summary>
        public virtual void Write(string level, string tag, string message, Exception ex = null)
        {
            LastUpdateDateTimeTicks = DateTime.Now.Ticks;
            if (RefWriter != null)
            {
                RefWriter.Write(level, tag, message, ex);
            }
        }

        /// <summary>
        /// priority is not used. The entry is written under category with no enabled check.
        /// </summary>
        public virtual void Log(string message, Category category, Priority priority)
        {
            Write(category, Tag, message);
        }
    }
}
