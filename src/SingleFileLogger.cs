/*
 * Process-wide logger that queues entries from any thread and lets one background thread append
 * them to a text file. Write filters by the Category mask, folds the exception text into the
 * message, enqueues a LogMessage and signals an AutoResetEvent. The worker drains up to 50 entries
 * per pass into one string, opens or rolls the file as needed, and writes the string. When the
 * queue is empty, it deletes old files and waits up to five seconds. Dispose only sets a flag,
 * after which the worker finishes the queue, closes the file and exits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace TorroVik
{
    /// <summary>
    /// 记录日志到固定的单文件中
    /// </summary>
    public sealed class SingleFileLogger : IDisposable, ILogger, ILoggerFacade
    {
        #region 单例实现
        /// <summary>
        /// Locking the type object means that, when several threads call at once, only one creates
        /// the instance. Every call still takes the lock.
        /// </summary>
        public static SingleFileLogger Instance()
        {
            lock (typeof(SingleFileLogger))
            {
                if (sInstance == null)
                {
                    sInstance = new SingleFileLogger();
                }
            }
            return sInstance;
        }
        #endregion

        #region 日志过滤器的实现
        private static SingleFileLogger sInstance = null;

        public bool IsDebugEnabled => IsEnabled(Category.Debug);
        public bool IsInfoEnabled => IsEnabled(Category.Information);
        public bool IsWarnEnabled => IsEnabled(Category.Warning);
        public bool IsErrorEnabled => IsEnabled(Category.Error);

        /// <summary>
        /// 过滤的日志类型
        /// </summary>
        private Category mFilterType = Category.Information | Category.Debug | Category.Warning | Category.Error | Category.Form;
        #endregion

        /// <summary>
        /// 缓存队列，用于批量写入日志文件，提高效率
        /// </summary>
        private readonly ConcurrentQueue<Args.LogMessage> mMessagesCache;
        /// <summary>
        /// 用于等待后台线程日志写入的工作信号
        /// </summary>
        private readonly AutoResetEvent mSemaphore;
        /// <summary>
        /// 销毁标识位
        /// </summary>
        private volatile bool mIsDestoryed = false;

        /// <summary>
        /// 默认日志保存的目录
        /// </summary>
        public string LogPath { get; private set; }

        /// <summary>
        /// 日志的标签，用于同步
        /// </summary>
        public string Tag => "Zenteto.Bravelix";

        /// <summary>
        /// 日志保存的时间
        /// </summary>
        public int Holding_Log_Day { get; private set; } = 15;

        /// <summary>
        /// Values below 1 become 1; for example, 0 or -5 gives 1.
        /// </summary>
        public void SetHoldingDays(int day)
        {
            Holding_Log_Day = Math.Max(1, day);
        }

        private SingleFileLogger()
        {
            Holding_Log_Day = 15;
            mIsDestoryed = false;
            mFilterType = Category.Information | Category.Debug | Category.Warning | Category.Error | Category.Form;
            // Fallback used if the drive probing below fails: a fixed folder name at the current
            // directory's root. The folder is not created here.
            LogPath = Path.Combine(Directory.GetDirectoryRoot(Environment.CurrentDirectory), "zenteto.logs");

            //尝试从逻辑驱动器获取可用的文件存取目录
            try
            {
                string root = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
                string[] drivers = Directory.GetLogicalDrives();
                // An empty array reaches drivers[0], which throws IndexOutOfRangeException. The
                // catch then keeps the fallback LogPath.
                if (drivers != null)
                {
                    // The second drive is taken only when it is a fixed disk, not an optical or
                    // removable one.
                    if(drivers.Length > 1 && new DriveInfo(drivers[1]).DriveType == DriveType.Fixed)
                    {
                        root = drivers[1];
                    }
                    else
                    {
                        root = drivers[0];
                    }
                }
                else
                {
                    root = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
                }
                // The folder is created before LogPath is changed, so LogPath is updated only once
                // the folder exists.
                string dir = Path.Combine(root, "zenteto.logs");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                LogPath = dir;
            }
            catch (Exception err)
            {
                // LogPath keeps the fallback folder, and the queue, the event and the thread are
                // still created below.
                Console.WriteLine($"Directory.1.CreateDirectory failed:{err.ToString()}");
            }

            // The queue and the event must exist before the thread starts, because its loop reads
            // both right away.
            mMessagesCache = new ConcurrentQueue<Args.LogMessage>();
            mSemaphore = new AutoResetEvent(false);
            var thread = new Thread(backgroundThreadProc);

            // A background thread does not keep the process alive, so at exit it stops wherever it
            // is, possibly with entries still queued.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Dispose only sets the flag and wakes the thread; the thread writes what is still queued
        /// and closes the file writer before it exits.
        /// </summary>
        public void Dispose()
        {
            mIsDestoryed = true;
            // Set wakes the worker at once instead of after its five-second wait.
            mSemaphore?.Set();
        }

        /// <summary>
        /// 判断日志等级是否使用可用
        /// </summary>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public bool IsEnabled(Category logLevel)
        {
            // True when any bit of logLevel is enabled, so Debug|Form passes when only Form is on.
            if ((mFilterType & logLevel) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 添加日志过滤器
        /// </summary>
        /// <param name="filters"></param>
        public void AddFilter(params Category[] filters)
        {
            if (filters == null)
            {
                return;
            }

            foreach (var item in filters)
            {
                mFilterType |= item;
            }
        }
        /// <summary>
        /// 删除日志过滤器
        /// </summary>
        /// <param name="filters"></param>
        public void RemoveFilter(params Category[] filters)
        {
            if (filters == null)
            {
                return;
            }

            foreach (var item in filters)
            {
                // Clearing a bit that is not set leaves the mask unchanged.
                mFilterType = mFilterType & ~item;
            }
        }

        public void Print(Category level, string message)
        {
            // Uses the fixed Tag. The overloads that take a tag let the caller set it for one
            // call.
            Write(level, Tag, message);
        }

        public void Printf(Category level, string format, params object[] args)
        {
            Print(level, string.Format(format, args));
        }

        public void Debugf(string tag, string format, params object[] args)
        {
            Debug(tag, string.Format(format, args));
        }

        public void Debug(string message)
        {
            Debug(Tag, message);
        }

        public void Debug(string tag, string message)
        {
            Write(Category.Debug, tag, message);
        }

        public void Debugf(string format, params object[] args)
        {
            Debug(string.Format(format, args));
        }

        public void DebugFormat(string format, params object[] args)
        {
            Debugf(format, args);
        }

        public void Error(string message, Exception ex)
        {
            Error(Tag, message, ex);
        }

        public void Error(Exception ex)
        {
            // Only ex.Message is recorded, not the stack trace. A null ex throws here, outside
            // Write's try.
            Write(Category.Error, Tag, ex.Message);
        }

        public void Error(string tag, string message, Exception ex)
        {
            Write(Category.Error, tag, message, ex);
        }

        public void Errorf(Exception ex, string format, params object[] args)
        {
            Write(Category.Error, Tag, string.Format(format, args), ex);
        }

        public void ErrorFormat(Exception ex, string format, params object[] args)
        {
            Errorf(ex, format, args);
        }

        public void Infof(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }

        public void InfoFormat(string format, params object[] args)
        {
            Infof(format, args);
        }

        public void Infof(string tag, string format, params object[] args)
        {
            Info(tag, string.Format(format, args));
        }

        public void Info(string message)
        {
            Info(Tag, message);
        }

        public void Info(string tag, string message)
        {
            Write(Category.Information, tag, message);
        }

        public void Warnf(string format, params object[] args)
        {
            Warn(string.Format(format, args));
        }

        public void WarnFormat(string format, params object[] args)
        {
            Warnf(format, args);
        }

        public void Warn(string message)
        {
            Warn(Tag, message);
        }

        public void Warn(string tag, string message)
        {
            Write(Category.Warning, tag, message);
        }

        public void Warn(string message, Exception ex)
        {
            Warn(Tag, message, ex);
        }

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

        /// <summary>
        /// priority is ignored.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            Write(category, Tag, message);
        }

        public void Warn(string tag, string message, Exception ex)
        {
            Write(Category.Warning, tag, message, ex);
        }


        #region 日志写入相关的功能函数
        /// <summary>
        /// 日志写入函数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tag"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public void Write(Category type, string tag, string message, Exception ex = null)
        {
            // After Dispose, new entries are dropped without notice.
            if (mIsDestoryed)
            {
                return;
            }

            // The level helpers have no switch of their own, so this is the only filter. An entry
            // passes if it shares any bit with the mask.
            if ((this.mFilterType & type) == 0)
            {
                return;
            }

            try
            {
                // The exception text is added before the empty check, so an empty message with an
                // exception is still queued.
                if (ex != null)
                {
                    message = message + Environment.NewLine + ex.ToString();
                }

                if (string.IsNullOrEmpty(message))
                {
                    return;
                }
                // The ticks are taken on the calling thread, so the time shows when Write ran, not
                // when the worker wrote the entry.
                var args = new Args.LogMessage(type, tag, message, DateTime.Now.Ticks);
                // AutoResetEvent holds at most one pending signal, so many Sets before the worker
                // waits wake it only once. The worker drains the queue in batches either way.
                if (mMessagesCache != null)
                {
                    //消息推到队列中
                    mMessagesCache.Enqueue(args);
                    //发出一个消息信号
                    mSemaphore.Set();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("LoggerImpl::Write(), exception:" + err.ToString());
            }
        }
        /// <summary>
        /// 日志工作线程
        /// </summary>
        private void backgroundThreadProc()
        {
            Console.WriteLine(">>>>>>>>>>>>>LoggerImpl::ThreadProc(start)>>>>>>>>>>>>>");
            var tmp = new StringBuilder();
            while (true)
            {
                try
                {
                    // One StringBuilder is reused, and clearing it at the top of each pass stops
                    // one batch from carrying into the next.
                    tmp.Clear();
                    // Each pass takes at most 50 entries, so openFile's roll check runs between
                    // batches. For example, 120 queued entries take passes of 50, 50 and 20.
                    int count = Math.Min(mMessagesCache.Count, 50);
                    while (count-- > 0)
                    {
                        Args.LogMessage msg = null;
                        if (!mMessagesCache.TryDequeue(out msg))
                        {
                            break;
                        }
                        // Each line holds the entry's date-time text, tag, one-letter level and
                        // message. A message with line breaks, such as an exception trace, spans
                        // several lines.
                        tmp.Append(msg.DateTimeString).Append(" ").Append(msg.Tag).Append(" ").Append(LogLevelHelper.GetSimpleName(msg.Level)).Append(" ").AppendLine(msg.Value);
                    }
                    if (tmp.Length > 0)
                    {
                        // After a pass that found entries, the loop goes straight round again
                        // without waiting, so a busy queue is drained batch after batch.
                        write_to_file(tmp.ToString());
                    }
                    else
                    {
                        // The exit flag is checked only on an empty pass, so everything queued
                        // before Dispose is written first. Each empty pass also deletes old files
                        // before waiting.
                        if (mIsDestoryed)
                        {
                            break;
                        }
                        //文件整理
                        Remove_old_file();
                        //开始等待信息
                        mSemaphore.WaitOne(5000);
                    }
                }
                catch (Exception err)
                {
                    // An exception is printed and the loop continues, so one failed pass does not
                    // stop the worker.
                    Console.WriteLine("LoggerImpl::ThreadProc error:" + err.ToString());
                }
            }
            try
            {
                // Closes the current file and runs one last cleanup, and any error here is
                // ignored.
                _writer?.Close();
                Remove_old_file();
            }
            catch (Exception) { }
            Console.WriteLine("<<<<<<<<<<<<<LoggerImpl::ThreadProc(end)<<<<<<<<<<<<<<<<<<");
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="str"></param>
        private void write_to_file(string str)
        {
            try
            {
                // openFile runs before every write, but while a file is open it returns at once
                // until three minutes have passed since its last check.
                openFile();
                _writer.Write(str);
                // Flushing after each batch puts the text in the file without waiting for Close.
                _writer.Flush();
            }
            catch(Exception err)
            {
                // If the write fails, that batch is lost and its entries are not queued again.
                Console.WriteLine("Write file error:" + err.ToString());
            }
        }

        private void openFile()
        {
            // With a file open, a new file is opened only when a check is due and either midnight
            // has passed or the file is over MAX_FILE_LENGTH. Every other path returns and keeps
            // writing to the open file.
            if (_writer != null)
            {
                var now = DateTime.Now;
                if (now.Ticks <= mNextCheckTimeTicks)
                {
                    return;
                }
                // The next check is three minutes from now, counted from the current second; for
                // example, a check at 10:15:42.8 sets the next one for after 10:18:42.
                DateTime nextCheckTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                mNextCheckTimeTicks = nextCheckTime.AddMinutes(3).Ticks;
                // The file rolls at the first check after the day changes.
                if (now.Ticks >= mNextMidnightTicks)
                {
                    _writer.Flush();
                    _writer.Close();
                }
                else if (!string.IsNullOrEmpty(mLastFileName))
                {
                    try
                    {
                        FileInfo info = new FileInfo(mLastFileName);
                        // If the file is gone, this returns and writing continues through the open
                        // writer.
                        if (info == null
                            || !info.Exists)
                        {
                            return;
                        }

                        //文件过大
                        if (info.Length <= MAX_FILE_LENGTH)
                        {
                            return;
                        }
                        _writer.Flush();
                        _writer.Close();
                    }
                    catch (Exception exp)
                    {
                        // If the file info can't be read, the current file is kept.
                        Console.WriteLine("get file:" + mLastFileName + " info Exception:" + exp.Message);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // Reached on first use or after a close. The folder is created again if it was
            // deleted.
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }

            var nowDateTime = DateTime.Now;
            DateTime today = new DateTime(nowDateTime.Year, nowDateTime.Month, nowDateTime.Day);
            // Marks the next local midnight; for example, opening at 23:10 sets the mark to 00:00
            // the next day.
            mNextMidnightTicks = today.AddDays(1).Ticks;

            DateTime nowToSecond = new DateTime(nowDateTime.Year, nowDateTime.Month, nowDateTime.Day, nowDateTime.Hour, nowDateTime.Minute, nowDateTime.Second);
            mNextCheckTimeTicks = nowToSecond.AddMinutes(3).Ticks;

            // The name is the app name, then _Log_, then the open time as yyyyMMdd_HHmm. Because
            // the writer appends, reopening within the same minute continues the same file.
            var fileName = Path.Combine(LogPath, string.Format("{0}_Log_{1}.txt", GetApplicationName(), nowDateTime.ToString("yyyyMMdd_HHmm")));
            _writer = new StreamWriter(fileName, true, System.Text.Encoding.UTF8);
            mLastFileName = fileName;

            try
            {
                // Header lines are written to each newly opened file. Any failure while writing
                // them is ignored, and logging goes on.
                string productInfo = string.Empty;

                // The calling assembly here is the one that contains write_to_file, so the version
                // shown is this library's file version.
                Assembly asm = Assembly.GetCallingAssembly();
                if (asm != null
                    && File.Exists(asm.Location))
                {
                    productInfo = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
                }
                _writer.WriteLine(">>>>>>>>>>>>>This libary is power by zenteto software team>>>>>>" + productInfo + ">>>>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ">>>>>>");
                _writer.WriteLine("If you have any question, please contact zenteto software team, software@vendor.example");
                _writer.Flush();
            }
            catch { }
        }

        #region File_log
        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes. A file is rolled once its length is above this at
        /// a check.
        /// </summary>
        public const long MAX_FILE_LENGTH = 100 * 1024 * 1024; //100MB
        private string mLastFileName = string.Empty;
        /// <summary>
        /// Set by openFile each time a file opens, and 0 until the first open.
        /// </summary>
        private long mNextMidnightTicks = 0;

        private long mNextCheckTimeTicks = 0;

        /// <summary>
        /// Deletes any file in LogPath whose last write is at least Holding_Log_Day * 24 hours old,
        /// without reading its name. A newer file is deleted only if its name holds a yyyyMMdd day
        /// before the cutoff. Any file in the folder can be deleted this way, not only this
        /// logger's files.
        /// </summary>
        public void Remove_old_file()
        {
            string dir = LogPath;
            if (!Directory.Exists(dir))
            {
                Console.WriteLine("Remove_old_file(), root dir not existing...");
                return;
            }

            //最多保留N个小时的日志文件
            int max_hours = Holding_Log_Day * 24;

            // The cutoff is the day Holding_Log_Day days ago, written as a yyyyMMdd integer. A
            // name whose day is below it can be deleted.
            int lastday = 0;
            DateTime now = DateTime.Now;
            now = now.AddDays(-Holding_Log_Day);
            lastday = Convert.ToInt32(now.ToString("yyyyMMdd"));
            foreach (var it in Directory.EnumerateFiles(dir))
            {
                if (!checkLastWriteDate(it, max_hours))
                {
                    string[] parts = Path.GetFileNameWithoutExtension(it).Split('_');
                    if (parts == null
                        || parts.Length == 0)
                    {
                        continue;
                    }
                    int day = 0;
                    int index = 0;
                    // Chooses which underscore-separated part holds the date. For
                    // App_Log_yyyyMMdd_HHmm (four parts) it is index 2, the same as Length - 2. An
                    // app name with underscores adds parts, and Length - 2 still lands on the
                    // date. Three parts use the last part, and one or two parts use the first.
                    if (parts.Length < 3)
                    {
                        index = 0;
                    }
                    else if (parts.Length == 3)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = parts.Length - 2;
                    }
                    // A part that isn't a number, or a day on or after the cutoff, keeps the file.
                    if (!int.TryParse(parts[index], out day)
                        || day >= lastday)
                    {
                        continue;
                    }

                    Console.WriteLine("start remove file:" + it + ", day:" + day + ", " + parts[index] + ", last day:" + lastday);
                }
                try
                {
                    File.Delete(it);
                }
                catch (Exception exp)
                {
                    Console.WriteLine("remove file:" + it + ", exception:" + exp.ToString());
                }
            }
        }
        
        /// <summary>
        /// Returns true when the last write is at least max_hours ago. An exception returns false,
        /// which sends the file to the name check instead.
        /// </summary>
        private bool checkLastWriteDate(string file, int max_hours)
        {
            try
            {
                FileInfo info = new FileInfo(file);
                if (DateTime.Now.Subtract(info.LastWriteTime).TotalHours >= max_hours)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion
        /// <summary>
        /// Used only by the worker thread, through write_to_file and openFile, so it is accessed
        /// without a lock.
        /// </summary>
        private StreamWriter _writer;
        #endregion

        /// <summary>
        /// Gives the same result as LoggerFactory's version but falls back to a different fixed
        /// name. The result begins every log file name.
        /// </summary>
        public static string GetApplicationName()
        {
            try
            {
                return Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
            }
            catch
            {
                return "Unkown";
            }
        }
    }
}
