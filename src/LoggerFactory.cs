/*
 * Static entry point that picks a log folder, owns one writer shared by all loggers it returns,
 * and caches one DefaultLog per name. The static constructor runs once before first use. It picks
 * a drive, calls SetLoggerPath to create a Log folder there, takes the LoggerImpl singleton as
 * writer, and builds a default logger tagged with the process name. GetLogger and ForContext
 * create a logger on the first request for a name and reuse it afterward, under a lock on the
 * cache dictionary. Most settings are forwarded to the LoggerImpl singleton, and the setters lock
 * the default logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;
using TorroVik.Consumer;

namespace TorroVik
{
    /// <summary>
    /// 日志记录器功能类
    /// </summary>
    public static class LoggerFactory
    {
        #region 日志相关属性
        public static ThreadPriority LogPriority = ThreadPriority.BelowNormal;
        /// <summary>
        /// 日志文件存储的文件夹
        /// </summary>
        internal static string mLogPath = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
        /// <summary>
        /// 日志文件存储的文件夹
        /// </summary>
        public static string LogPath;

        /// <summary>
        /// 日志记录器缓存列表
        /// </summary>
        private static readonly Dictionary<string, ILogger> mLoggerCacheList;

        /// <summary>
        /// 默认日志记录器，用于直接使用日志记录功能
        /// </summary>
        private static readonly ILogger mDefaultLogger;

        /// <summary>
        /// 日志标签，与同步有关
        /// </summary>
        internal static readonly string Tag;

        /// <summary>
        /// 日志记录器写入接口，用于实际的日志访问和写入
        /// </summary>
        internal static ILoggerWriter mLoggerWriter;
        #endregion

        /// <summary>
        /// Field initializers run before this body, so mLogPath already holds the current
        /// directory's root. The cache is created last, and nothing in this body reads it before
        /// then.
        /// </summary>
        static LoggerFactory()
        {
            //尝试从逻辑驱动器获取可用的文件存取目录
            try
            {
                // The second logical drive is preferred when there is more than one and it is a
                // fixed disk, not an optical or removable one (for example D:\ over C:\);
                // otherwise the first is used.
                string[] drivers = Directory.GetLogicalDrives();
                // A null or empty drive list falls back to the current directory's root.
                if (drivers != null && drivers.Length > 0)
                {
                    if (drivers.Length > 1 && new DriveInfo(drivers[1]).DriveType == DriveType.Fixed)
                    {
                        mLogPath = drivers[1];
                    }
                    else
                    {
                        mLogPath = drivers[0];
                    }
                }
                else
                {
                    mLogPath = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
                }
            }
            catch (Exception err)
            {
                // Any exception while probing drives falls back to the current directory's root
                // before SetLoggerPath runs.
                mLogPath = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
                Console.WriteLine($"Directory.1.CreateDirectory({mLogPath}) failed:{err.ToString()}");
            }

            //设置日志保存的位置,这一步会建立Log目录
            SetLoggerPath(mLogPath);

            //初始化使用的日志实例类
            mLoggerWriter = LoggerImpl.Instance();

            //初始化默认的日志类
            Tag = GetApplicationName();
            // The default logger is kept out of mLoggerCacheList, so GetLogger with the process
            // name creates a second, cached logger with the same tag.
            mDefaultLogger = new DefaultLog(Tag, mLoggerWriter);

            //初始化日志缓存列表
            mLoggerCacheList = new Dictionary<string, ILogger>();
        }

        /// <summary>
        /// Returns the main module's file name without its extension; for example, MyApp.exe gives
        /// MyApp. If the module can't be read, a fixed name is returned.
        /// </summary>
        public static string GetApplicationName()
        {
            try
            {
                return System.IO.Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
            }
            catch
            {
                return "Bravelix.App";
            }
        }

        /// <summary>
        /// 设置日志生成的位置
        /// </summary>
        /// <param name="path"></param>
        public static void SetLoggerPath(string path)
        {
            // Null or empty input leaves both mLogPath and LogPath unchanged.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // There are at most two tries: first the root of the given path, then the root of the
            // Windows folder. Only the drive root is kept, so D:\data\app gives D:\Log. If both
            // tries fail, LogPath keeps its earlier value (null if it was never set), while
            // mLogPath holds the last root tried.
            for(int retry = 0; retry <2; ++retry)
            {
                mLogPath = Directory.GetDirectoryRoot(path);
                string dir = Path.Combine(mLogPath, "Log");
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // LogPath is assigned only after the folder exists or has just been created.
                    LogPath = dir;
                    Console.WriteLine($"Log root dir:{dir}");
                }
                catch(Exception err)
                {
                    Console.WriteLine($"Directory.1.CreateDirectory({dir}) failed:{err.ToString()}");
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    continue;
                }
                break;
            }
        }
        /// <summary>
        /// 设置日志文件的保存时间，单位：天
        /// </summary>
        /// <param name="day"></param>
        public static void SetHolding_Log_Day(int day)
        {
            // Locking the default logger keeps these setters from running at the same time as one
            // another. The getters read without the lock.
            lock (mDefaultLogger)
            {
                LoggerImpl.Instance().SetHolding_Log_Day(day);
            }
        }

        public static int GetHolding_Log_Day()
        {
            return LoggerImpl.Instance().Holding_Log_Day;
        }
        /// <summary>
        /// 设置缓存日志的最大数量
        /// </summary>
        /// <param name="count"></param>
        public static void SetMaxCacheLogCount(int count)
        {
            lock (mDefaultLogger)
            {
                LoggerImpl.Instance().SetMaxCacheLogCount(count);
            }
        }
        public static int GetMaxCacheLogCount()
        {
            return LoggerImpl.Instance().MaxCacheLogCount;
        }
        /// <summary>
        /// 设置日志队列缓存数量,当日志队列的数据数超过这个值时，进行日志自动更新
        /// </summary>
        /// <param name="count"></param>
        public static void SetBatchWriteCount(int count)
        {
            lock (mDefaultLogger)
            {
                LoggerImpl.Instance().SetBatchWriteCount(count);
            }
        }

        public static void SetOnlyRemoveSelf(bool value)
        {
            lock (mDefaultLogger)
            {
                LoggerImpl.Instance().OnlyRemoveSelf = value;
            }
        }

        public static bool IsOnlyRemoveSelf()
        {
            return LoggerImpl.Instance().OnlyRemoveSelf;
        }


        /// <summary>
        /// Enable auto filter repeat message
        /// </summary>
        /// <param name="value"></param>
        public static void EnableAutoFilterRepeat(bool value)
        {
            lock (mDefaultLogger)
            {
                LoggerImpl.Instance().AutoFilterRepeat = value;
            }
        }

        public static bool IsEnableAutoFilterRepeat()
        {
            return LoggerImpl.Instance().AutoFilterRepeat;
        }

        /// <summary>
        /// 设置最大文件的大小，最少为10MB
        /// </summary>
        /// <param name="value"></param>
        public static void SetMaxSingleFileSize(long value)
        {
            lock (mDefaultLogger)
            {
                // Values below 10 MB (10,485,760 bytes) are raised to it, so 4 MB becomes 10 MB
                // and 50 MB stays 50 MB.
                LoggerImpl.Instance().MaxSingleFileSize = Math.Max(10 * 1024 * 1024, value);
            }
        }

        public static long GetMaxSingleFileSize()
        {
            return LoggerImpl.Instance().MaxSingleFileSize;
        }

        /// <summary>
        /// set enable log switch
        /// </summary>
        /// <param name="logs"></param>
        public static void EnableLogger(params LoggerConsumerType[] logs)
        {
            // An empty argument list does nothing, and a null array throws in foreach. Each type
            // is switched on in LoggerImpl one at a time.
            foreach(LoggerConsumerType type in logs)
            {
                LoggerImpl.Instance().SetLoggerType(type, true);
            }
        }

        /// <summary>
        /// disable log switch
        /// </summary>
        /// <param name="logs"></param>
        public static void DisableLogger(params LoggerConsumerType[] logs)
        {
            foreach (LoggerConsumerType type in logs)
            {
                LoggerImpl.Instance().SetLoggerType(type, false);
            }
        }

        /// <summary>
        /// Null consumers are ignored, and any other consumer is registered with LoggerImpl.
        /// </summary>
        public static void AddProvider(ILoggerConsumer logger)
        {
            if(logger == null)
            {
                return;
            }
            LoggerImpl.Instance().RegisterLogger(logger);
        }

        public static void RemoveProvider(ILoggerConsumer logger)
        {
            if(logger == null)
            {
                return;
            }
            LoggerImpl.Instance().UnRegisterLogger(logger);
        }

        #region 日志过滤规则
        /// <summary>
        /// 获取日志等级过滤器
        /// </summary>
        /// <returns></returns>
        public static Category GetLoggerFilter()
        {
            // Reads LoggerImpl's field directly, without a lock.
            return LoggerImpl.Instance().mFilterType;
        }
        /// <summary>
        /// Add log category filter
        /// </summary>
        /// <param name="filters"></param>
        public static void AddLoggerFilter(params Category[] filters)
        {
            LoggerImpl.Instance().AddLoggerFilter(filters);
        }
        /// <summary>
        /// Remove log category filter
        /// </summary>
        /// <param name="filters"></param>
        public static void RemoveLoggerFilter(params Category[] filters)
        {
            LoggerImpl.Instance().RemoveLoggerFilter(filters);
        }
        /// <summary>
        /// set log categery filter
        /// </summary>
        /// <param name="filters"></param>
        public static void SetLoggerFilter(Category filters)
        {
            LoggerImpl.Instance().SetLoggerFilter(filters);
        }
        #endregion

        /// <summary>
        /// 释放logger资源
        /// </summary>
        public static void Dispose()
        {
            // Forwards to the LoggerImpl singleton. Cached loggers stay in the cache and keep
            // their writer reference.
            LoggerImpl.Instance().Dispose();
        }

        public static void SetFormReady()
        {
            LoggerImpl.Instance().SetFormReady();
        }

        /// <summary>
        /// Uses the simple type name, so two types with the same name in different namespaces share
        /// one cached logger.
        /// </summary>
        public static ILogger ForContext<T>()
        {
            return ForContext(typeof(T).Name);
        }

        /// <summary>
        /// A null type gives a null name, which returns the default logger.
        /// </summary>
        public static ILogger ForContext(Type type)
        {
            return ForContext(type?.Name);
        }
        /// <summary>
        /// 获取日志记录器，如果名称不指定，返回默认的日志记录器
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ILogger ForContext(string name)
        {
            // Null or empty names skip the cache and return the default logger.
            if (!string.IsNullOrEmpty(name))
            {
                // The lock makes the lookup and the add one step, so two threads asking for the
                // same new name get the same instance.
                Monitor.Enter(mLoggerCacheList);
                try
                {
                    ILogger log = null;
                    if (mLoggerCacheList.TryGetValue(name, out log))
                    {
                        return log;
                    }

                    log = new DefaultLog(name, mLoggerWriter);
                    mLoggerCacheList.Add(name, log);

                    return log;
                }
                catch
                {
                }
                finally
                {
                    Monitor.Exit(mLoggerCacheList);
                }
            }
            // Also reached when creating or caching the logger throws, because the empty catch
            // swallows the exception and falls through to here.
            return mDefaultLogger;
        }
        /// <summary>
        /// 获取日志记录器，创建记录器时必须传入Type类型
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static ILogger GetLogger(Type t)
        {
            // Unlike ForContext(Type), a null type throws here when Name is read.
            return GetLogger(t.Name);
        }

        /// <summary>
        /// 获取日志记录器，创建记录器时必须传入应用程序的名字
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static ILogger GetLogger(string tag)
        {
            // Uses the same cache and lock as ForContext(string), so both return the same instance
            // for the same name.
            if (!string.IsNullOrEmpty(tag))
            {
                Monitor.Enter(mLoggerCacheList);
                try
                {
                    ILogger log = null;
                    if (mLoggerCacheList.TryGetValue(tag, out log))
                    {
                        return log;
                    }

                    log = new DefaultLog(tag, mLoggerWriter);
                    mLoggerCacheList.Add(tag, log);

                    return log;
                }
                catch
                {
                }
                finally
                {
                    Monitor.Exit(mLoggerCacheList);
                }
            }
            return mDefaultLogger;
        }

        /// <summary>
        /// 获取默认的日志记录器，默认使用的标签为运行的应用程序名
        /// </summary>
        /// <returns></returns>
        public static ILogger GetDefaultLogger()
        {
            return mDefaultLogger;
        }

        internal static void ClearTimeoutLogger()
        {
        }

        /// <summary>
        /// 获取日志写入器
        /// </summary>
        /// <returns></returns>
        public static ILoggerWriter GetLogWriter()
        {
            return mLoggerWriter;
        }
        /// <summary>
        /// 设置日志的写入器
        /// </summary>
        /// <param name="writer"></param>
        public static void SetLogWriter(ILoggerWriter writer)
        {
            // GetLogger reads mLoggerWriter under this same lock, so no logger can be created with
            // the old writer while the others are being switched.
            Monitor.Enter(mLoggerCacheList);
            try
            {
                // A null writer resets to the LoggerImpl singleton instead of leaving loggers
                // without a writer.
                if (writer == null)
                {
                    mLoggerWriter = LoggerImpl.Instance();
                }
                else
                {
                    mLoggerWriter = writer;
                }

                // The cast assumes every cached logger is a DefaultLog, which holds because only
                // this class adds to the cache. The default logger is not in the cache, so it is
                // pointed at the new writer here too.
                foreach(ILogger logger in mLoggerCacheList.Values)
                {
                    (logger as DefaultLog).RefWriter = mLoggerWriter;
                }
                (mDefaultLogger as DefaultLog).RefWriter = mLoggerWriter;
            }
            finally
            {
                Monitor.Exit(mLoggerCacheList);
            }
        }

        /// <summary>
        /// 获取日志操作接口
        /// </summary>
        /// <returns></returns>
        public static ILoggerFacade GetLoggerFacade()
        {
            // Returns the same singleton that serves as the default writer, typed as the facade.
            return LoggerImpl.Instance();
        }

        /// <summary>
        /// 获取日志内置模块实例
        /// </summary>
        /// <param name="value">模块类型</param>
        /// <returns></returns>
        public static ILoggerConsumer GetLoggerConsumer(LoggerConsumerType value)
        {
            return LoggerImpl.Instance().GetLoggerConsumer(value);
        }
    }
}
