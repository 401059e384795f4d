/*
 * Runs a single logging hub. Write filters by category, stamps the time, enqueues a LogMessage and
 * signals an event. One background thread drains the queue in batches, drops low-level messages
 * under backlog and optional repeats, and hands each batch to every registered consumer while
 * holding the list lock. Consumers are added by type through SetLoggerType or as objects through
 * RegisterLogger, and Form messages are held until a Form-capable consumer arrives. When idle, the
 * thread runs hourly file cleanup; after Dispose sets the destroyed flag, it exits, writes a final
 * warning and disposes all consumers.
 */
using System;

namespace TorroVik.Consumer
{
    sealed internal class LoggerImpl : IDisposable, ILoggerBuildingWriter, ILoggerFacade
    {
        /// <summary>
        /// Unbounded producer-consumer queue: any thread enqueues in Write, and only the background
        /// thread dequeues.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<Args.LogMessage> mMessagesCache;
        /// <summary>
        /// Set after each enqueue and by Dispose; the idle worker waits on it for at most 5
        /// seconds, so it still polls when no signal comes.
        /// </summary>
        private readonly System.Threading.AutoResetEvent mSemaphore;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while the worker and writers read it on
        /// others; once true, Write drops messages and SetLoggerType refuses to enable.
        /// </summary>
        private volatile bool mIsDestoryed;
        /// <summary>
        /// Every access locks this list itself; write_log holds the lock for a whole dispatch, so
        /// adding or removing a consumer waits for a batch in progress.
        /// </summary>
        private readonly System.Collections.Generic.LinkedList<Consumer.ILoggerConsumer> mLoggerList;            
        /// <summary>
        /// False until SetFormReady runs or a Form-capable consumer registers; while false, the
        /// worker also copies Form messages into mFormMsgCache.
        /// </summary>
        private bool mFormReadyFlag;
        /// <summary>
        /// Keeps at most the newest 100 Form messages and is locked on itself.
        /// </summary>
        private readonly System.Collections.Generic.List<Args.LogMessage> mFormMsgCache = new System.Collections.Generic.List<Args.LogMessage>();
        private static LoggerImpl gLogger = null;

        private System.Threading.Thread mThread;
        /// <summary>
        /// Time of the last cleanup in ticks; zero makes the next idle pass clean up at once, since
        /// the gap from zero is far over an hour.
        /// </summary>
        private long mLastEntryRemoveTimeTicks;


        /// <summary>
        /// Bit mask of accepted categories; a message passes if any of its bits overlap this mask.
        /// </summary>
        public Category mFilterType { get; private set; }

        public bool OnlyRemoveSelf { get; internal set; }

        /// <summary>
        /// When true, the worker drops a message whose ticks and text both equal those of the last
        /// accepted message.
        /// </summary>
        public bool AutoFilterRepeat { get; internal set; }

        /// <summary>
        /// Marks Form output as available and discards the cached Form messages without delivering
        /// them.
        /// </summary>
        public void SetFormReady()
        {
            mFormReadyFlag = true;
            lock (mFormMsgCache) { mFormMsgCache.Clear(); }
        }
        /// <summary>
        /// Clamps to at least one day, so 0 becomes 1. On a real change it zeroes the cleanup
        /// timestamp, so the new retention applies on the next idle pass rather than up to an hour
        /// later.
        /// </summary>
        public void SetHolding_Log_Day(int day)
        {
            int d = Math.Max(1, day);
            if (d != Holding_Log_Day)
            {
                Holding_Log_Day = d;
                mLastEntryRemoveTimeTicks = 0;
            }
        }
        /// <summary>
        /// Floors the backlog limit at 5000, so 1000 becomes 5000; the constructor's own value is
        /// 10000.
        /// </summary>
        public void SetMaxCacheLogCount(int count)
        {
            MaxCacheLogCount = Math.Max(5000, count);
        }
        /// <summary>
        /// Keeps at least one message per batch, so 0 or a negative count becomes 1.
        /// </summary>
        public void SetBatchWriteCount(int count)
        { BatchWriteCount = Math.Max(1, count); }

        /// <summary>
        /// Double-checked creation: the unlocked test skips the lock once the hub exists, and the
        /// test inside the lock stops two first callers from each building a hub and starting two
        /// worker threads.
        /// </summary>
        public static LoggerImpl Instance()
        {
            if (gLogger == null)
            {
                // LoggerFactory's static constructor makes the hub, so it runs first; otherwise a
                // consumer registered before LoggerFactory is used would get a second hub.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LoggerFactory).TypeHandle);
                lock (typeof(LoggerImpl))
                {
                    if (gLogger == null) { gLogger = new LoggerImpl(); }
                }
            }
            return gLogger;
        }

        /// <summary>
        /// These initializers run before the constructor body, which assigns the values again, so
        /// MaxCacheLogCount ends at 10000, not 5000.
        /// </summary>
        public int Holding_Log_Day { get; private set; } = 10;
        public int MaxCacheLogCount { get;private set; } = 5000;
        public int BatchWriteCount { get;private set; } = 50;
        /// <summary>
        /// 104,857,600 bytes, i.e. 100 MiB per file.
        /// </summary>
        public long MaxSingleFileSize { get;internal set; } = FileLogger.MAX_FILE_LENGTH;

        /// <summary>
        /// The queue, event and list are created before SetLoggerType, which needs the list, and
        /// before the thread starts reading them. Console output and every category are enabled by
        /// default.
        /// </summary>
        private LoggerImpl()
        {
            Holding_Log_Day = 10;
            MaxCacheLogCount = 10000;
            BatchWriteCount = 50;

            OnlyRemoveSelf = false;
            AutoFilterRepeat = false;
            MaxSingleFileSize = FileLogger.MAX_FILE_LENGTH;

            mIsDestoryed = false;
            mMessagesCache = new System.Collections.Concurrent.ConcurrentQueue<Args.LogMessage>();
            mSemaphore = new System.Threading.AutoResetEvent(false);
            mLoggerList = new System.Collections.Generic.LinkedList<Consumer.ILoggerConsumer>();

            SetLoggerType(LoggerConsumerType.Console, true);

            mFilterType = Category.Information | Category.Debug | Category.Warning | Category.Error | Category.Form;

            // IsBackground lets the process exit while the worker waits; its priority comes from
            // LoggerFactory.LogPriority until Dispose resets it to Normal.
            mThread = new System.Threading.Thread(backgroundThreadProc) { IsBackground = true, };
            mThread.Priority = LoggerFactory.LogPriority;
            mThread.Start();        
        }

        /// <summary>
        /// Any bit overlap counts. With the filter Information|Warning (1|8 = 9), IsEnabled(Debug)
        /// gives 4 &amp; 9 = 0, which is false, while IsEnabled(Warn) gives 8, which is true.
        /// </summary>
        public bool IsEnabled(Category logLevel)
        {
            if ((mFilterType & logLevel) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 设置Logger输出过滤器
        /// </summary>
        /// <param name="filters"></param>
        public void AddLoggerFilter(params Category[] filters)
        {
            if (filters != null)
            {
                foreach (Category c in filters)
                { this.mFilterType |= c; }
            }
        }
        /// <summary>
        /// Clears the given bits. Removing Warn also removes Warning because both are 0x08, and
        /// Error and Exception likewise share 0x10.
        /// </summary>
        public void RemoveLoggerFilter(params Category[] filters)
        {
            if (filters != null)
            {
                foreach (Category c in filters)
                {
                    this.mFilterType &= ~c;
                }
            }
        }
        /// <summary>
        /// Replaces the whole mask; passing 0 makes Write drop every message.
        /// </summary>
        public void SetLoggerFilter(Category filters) { this.mFilterType = filters; }
        
        public void ShowLoggerType()
        {
            lock (this.mLoggerList)
            {
                foreach (Consumer.ILoggerConsumer i in this.mLoggerList)
                { Console.WriteLine("LoggerType:" + i.GetLoggerType()); }
            }
        }
        /// <summary>
        /// Returns the first consumer whose type matches, or null. It can be called while already
        /// holding the list lock, because Monitor locks are reentrant on the same thread.
        /// </summary>
        public Consumer.ILoggerConsumer GetLoggerConsumer(LoggerConsumerType value)
        {
            lock (this.mLoggerList)
            {
                foreach (Consumer.ILoggerConsumer i in this.mLoggerList)
                {
                    if (i.GetLoggerType() == value) { return i; }
                }
            }
            return null;
        }
        /// <summary>
        /// Enabling adds at most one consumer per type and throws after Dispose. Disabling removes
        /// and disposes the first match and does nothing if there is none.
        /// </summary>
        public void SetLoggerType(LoggerConsumerType t, bool enable)
        {
            if (enable)
            {
                if (this.mIsDestoryed) { throw new InvalidOperationException("LoggerImpl::SetLoggerType(), object had destoryed..."); }
                lock (this.mLoggerList)
                {
                    for (var node = this.mLoggerList.First; node != null; node = node.Next)
                    {
                        if (node.Value.GetLoggerType().Equals(t)) { return; }
                    }
                }

                // The consumer is built outside the lock; the type is checked again under the lock
                // below, so two concurrent callers cannot add the same type twice.
                Consumer.ILoggerConsumer logger = null;
                switch (t)
                {
                    case LoggerConsumerType.Console:
                        logger = new Consumer.ConsoleLogger(); break;
                    case LoggerConsumerType.Trace:
                        logger = new Consumer.DiagnosticLogger(); break;
                    case LoggerConsumerType.File:
                        logger = new Consumer.FileLogger(); break;
                    // Sqlite, Hook, Rpc and Http have no built-in consumer here and throw
                    // NotSupportedException when enabled.
                    default:
                        throw new NotSupportedException("Not support the type:" + t.ToString());
                }
                lock (this.mLoggerList)
                {
                    if (GetLoggerConsumer(t) != null) { return; }
                    this.mLoggerList.AddLast(logger);
                }
            }
            else
            {
                lock (this.mLoggerList)
                {
                    for (var node = this.mLoggerList.First; node != null; node = node.Next)
                    {
                        if (node.Value.GetLoggerType().Equals(t))
                        {
                            this.mLoggerList.Remove(node);
                            // Closes the output, so a File output enabled again can open its file.
                            node.Value.Dispose();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a caller-built consumer once, judged by Equals. A consumer that supports Form first
        /// receives any cached Form messages in a single BatchWrite.
        /// </summary>
        public void RegisterLogger(Consumer.ILoggerConsumer logger)
        {
            lock (this.mLoggerList)
            {
                for (var node = this.mLoggerList.First; node != null; node = node.Next)
                {
                    if (node.Value.Equals(logger))
                    { return; }
                }

                if (logger.IsSupportFilter(Category.Form))
                {
                    this.mFormReadyFlag = true;
                    // A failing flush is swallowed so registration still goes ahead; in that case
                    // the cache is kept, because Clear is skipped.
                    try
                    {
                        lock (this.mFormMsgCache)
                        {
                            if (this.mFormMsgCache.Count > 0)
                            {
                                logger.BatchWrite(this.mFormMsgCache);
                                this.mFormMsgCache.Clear();
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Added even if the flush failed; later Form messages reach it through write_log.
                this.mLoggerList.AddLast(logger);
            }
        }
        /// <summary>
        /// Removes the first equal consumer without disposing it, unlike disabling a type through
        /// SetLoggerType, so the caller still owns it.
        /// </summary>
        public void UnRegisterLogger(Consumer.ILoggerConsumer logger)
        {
            lock (this.mLoggerList)
            {
                for (var node = this.mLoggerList.First; node != null; node = node.Next)
                {
                    if (node.Value.Equals(logger))
                    {
                        this.mLoggerList.Remove(node);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the destroyed flag and wakes the worker twice around a 200 ms pause, so a worker in
        /// WaitOne returns, finds an empty pass and leaves its loop. Dispose does not wait for the
        /// thread to finish, and only the first call restores the worker's priority to Normal.
        /// </summary>
        public void Dispose()
        {
            if (!mIsDestoryed)
            { mThread.Priority = System.Threading.ThreadPriority.Normal; }
            mIsDestoryed = true;


            Console.WriteLine("<<<<<<<<<<<<<<<LoggerImpl::Dispose(1), ");

            lock (mSemaphore)
            { mSemaphore.Set(); }
            try
            { System.Threading.Thread.Sleep(200); }
            catch(Exception ex) { Console.WriteLine("LoggerImpl::Dispose(3), sleep exception:" + ex.ToString()); }
            
            lock (mSemaphore)
            { mSemaphore.Set();  }
            Console.WriteLine("<<<<<<<<<<LoggerImpl::Dispose(5)<<<<<<<<<<<<<<<<");      
        }

        /// <summary>
        /// The priority argument is not used; every message gets the tag ILoggerFacade and passes
        /// through the same category filter as Write.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            if (this.mIsDestoryed || string.IsNullOrEmpty(message)) { return; }
            Write(category, "ILoggerFacade", message);
        }

        /// <summary>
        /// Enum.TryParse matches names case-sensitively, so "Warn" gives Warning (8) and "4" gives
        /// Debug. "warn" or an unknown name falls back to Information, and the catch uses the same
        /// fallback.
        /// </summary>
        public void Write(string type, string tag, string message, Exception ex = null)
        {
            if (this.mIsDestoryed) { return; }

            try
            {
                Category c;
                if (Enum.TryParse(type, out c))
                { Write(c, tag, message ,ex); }
                else
                { Write(Category.Information, tag, message, ex); }
            }
            catch
            { Write(Category.Information, tag, message, ex); }
        }
        public void Write(Category type, string tag, string message)
        { Write(type, tag, message, null); }

        /// <summary>
        /// Runs on the caller's thread and only queues the message, so the timestamp records when
        /// Write was called, not when a consumer writes it.
        /// </summary>
        public void Write(Category type, string tag, string message, Exception ex)
        {
            if (this.mIsDestoryed) { return; }
            // A blocked category is rejected before any string work, so it costs only this test.
            if ((this.mFilterType & type) == 0) { return; }

            try
            {
                // The exception text follows the message on a new line, or stands alone when the
                // message is null; an empty message with no exception is dropped.
                if (ex != null)
                {
                    if (message != null)
                    { message += System.Environment.NewLine + ex.ToString(); }
                    else
                    { message = ex.ToString(); }
                }
                if (string.IsNullOrEmpty(message)) { return; }
                Args.LogMessage msg = new Args.LogMessage(type, tag, message,DateTime.Now.Ticks);
                this.mMessagesCache.Enqueue(msg);
                // Set after Enqueue, so the message is already queued when the worker wakes.
                lock(this.mSemaphore)
                { this.mSemaphore.Set(); }
            }
            catch (Exception ex2)
            {
                Console.WriteLine("LoggerImpl::Write(5), exception:" + ex2.ToString());
            }
        }
        
        /// <summary>
        /// Sends one batch to every consumer in list order. A batch of several messages goes whole
        /// to BatchWrite with no IsSupportFilter test here, while a single message goes to Write
        /// only if the consumer supports its level.
        /// </summary>
        private void write_log(System.Collections.Generic.List<Args.LogMessage> msg)
        {
            if (msg.Count == 0) { return; }

            lock (this.mLoggerList)
            {
                var node = this.mLoggerList.First;
                while (node != null)
                {
                    try
                    {
                        if (msg.Count > 1)
                        { node.Value.BatchWrite(msg); }
                        else
                        {
                            if (node.Value.IsSupportFilter(msg[0].Level))
                            { node.Value.Write(msg[0]); }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // A disposed consumer is dropped from the list. Next is read before Remove
                        // because a removed node's Next becomes null, and continue skips the
                        // advance at the end of the loop.
                        var node2 = node;
                        node = node.Next;
                        this.mLoggerList.Remove(node2);
                        Console.WriteLine("LoggerImpl::write_log(4), LoggerConsumer Disposed :" + node2.Value.GetType().FullName);
                        continue;
                    }
                    catch (Exception ex2)
                    {
                        Console.WriteLine("LoggerImpl::write_log(5), exception:" + ex2.ToString());
                        // On an IO error from the File consumer, this finds the drive holding the
                        // log path by a case-insensitive root comparison. With under 104857600
                        // bytes free, it lowers retention one step: more than 10 becomes 10, 6 to
                        // 10 becomes 5, 3 to 5 becomes 2, and 1 or 2 becomes 1. For example, 7
                        // becomes 5 and 5 becomes 2.
                        if ((node.Value.GetLoggerType() == LoggerConsumerType.File) && (ex2 is System.IO.IOException))
                        {
                            foreach (System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives())
                            {
                                if (string.Compare(di.Name, System.IO.Directory.GetDirectoryRoot(LoggerFactory.mLogPath), true) == 0)
                                {
                                    if(di.AvailableFreeSpace < 104857600L)
                                    {
                                        if (this.Holding_Log_Day > 10)
                                        { this.Holding_Log_Day = 10; }
                                        else if (this.Holding_Log_Day > 5)
                                        { this.Holding_Log_Day = 5; }
                                        else if (this.Holding_Log_Day > 2)
                                        { this.Holding_Log_Day = 2; }
                                        else
                                        { this.Holding_Log_Day = 1; }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    node = node.Next;
                }
            }
            msg.Clear();
        }
        /// <summary>
        /// Single-message dispatch used for the final shutdown warning. It bypasses mFilterType but
        /// still checks each consumer's IsSupportFilter, and it removes disposed consumers without
        /// printing.
        /// </summary>
        private void write_log(Args.LogMessage msg)
        {
            lock (this.mLoggerList)
            {
                var node = this.mLoggerList.First;
                while (node != null)
                {
                    try
                    {
                        if (node.Value.IsSupportFilter(msg.Level))
                        { node.Value.Write(msg); }
                    }
                    catch (ObjectDisposedException)
                    {
                        var node2 = node;
                        node = node.Next;
                        this.mLoggerList.Remove(node2);
                        continue;
                    }
                    catch (Exception ex2)
                    {
                        Console.WriteLine("LoggerImpl::write_log(), exception:" + ex2.ToString());
                        if ((node.Value.GetLoggerType() == LoggerConsumerType.File) && (ex2 is System.IO.IOException))
                        {
                            foreach (System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives())
                            {
                                if (string.Compare(di.Name, System.IO.Directory.GetDirectoryRoot(LoggerFactory.mLogPath), true) == 0)
                                {
                                    if (di.AvailableFreeSpace < 104857600L)
                                    {
                                        if (this.Holding_Log_Day > 10)
                                        { this.Holding_Log_Day = 10; }
                                        else if (this.Holding_Log_Day > 5)
                                        { this.Holding_Log_Day = 5; }
                                        else if (this.Holding_Log_Day > 2)
                                        { this.Holding_Log_Day = 2; }
                                        else
                                        { this.Holding_Log_Day = 1; }
                                    }
                                    break;
                                }
                            }                            
                        }
                    }
                    node = node.Next;
                }
            }
        }

        /// <summary>
        /// Each pass takes at most BatchWriteCount messages, skips some, dispatches the rest, and
        /// idles on the event when nothing was collected; exceptions are printed and the loop
        /// carries on.
        /// </summary>
        private void backgroundThreadProc()
        {
            Console.WriteLine(">>>>>>>>>>>>>LoggerImpl::ThreadProc(start)>>>>>>>>>>>>>");
            int iCount = 0;
            int iTarget = 0;
            Args.LogMessage aLastMsg = null;
            
            System.Diagnostics.Stopwatch tw = new System.Diagnostics.Stopwatch();
            System.Collections.Generic.List<Args.LogMessage> msgList = new System.Collections.Generic.List<Args.LogMessage>();

            while (true)
            {
                try
                {
                    msgList.Clear();
                    // The backlog is measured once per pass, before any dequeuing, so every
                    // message in the pass is judged against the same count.
                    iCount = this.mMessagesCache.Count;
                    // For example, with 120 queued and a batch of 50, this pass takes 50 and later
                    // passes take the rest; with 3 queued, it takes 3.
                    iTarget = Math.Min(iCount, this.BatchWriteCount);
                    while (iTarget-- > 0)
                    {
                        Args.LogMessage msg = null;
                        if (!this.mMessagesCache.TryDequeue(out msg))
                        { break; }

                        if (msg == null) { break; }

                        // With a backlog at or above MaxCacheLogCount, levels numerically below
                        // Warning are skipped: Information (1), Debug (4) and their combination
                        // (5). Warning, Error and Form (0x20) are kept.
                        if (iCount < this.MaxCacheLogCount)
                        { /*if ok*/ }
                        else
                        {
                            if (msg.Level < Category.Warning)
                            { continue; } //skip
                        }

                        // aLastMsg persists across passes and is not updated by skipped messages,
                        // so the first message of a batch is compared with the last accepted one
                        // of the previous batch.
                        if (this.AutoFilterRepeat)
                        {
                            if (aLastMsg != null)
                            {
                                if (msg.TimeTicks == aLastMsg.TimeTicks)
                                {
                                    if (msg.Value == aLastMsg.Value)
                                    { continue; }
                                }
                            }
                        }

                        msgList.Add(msg);

                        aLastMsg = msg;

                        // Form messages are still dispatched normally; the cached copy is only for
                        // a Form consumer that registers later.
                        if ((!this.mFormReadyFlag) && (msg.Level & Category.Form) == Category.Form)
                        {
                            lock (this.mFormMsgCache)
                            {
                                this.mFormMsgCache.Add(msg);
                                if (this.mFormMsgCache.Count > 100)
                                { this.mFormMsgCache.RemoveAt(0); }
                            }
                        }
                    }


                    if (msgList.Count > 0)
                    {
                        tw.Restart();
                        write_log(msgList);
                        tw.Stop();
                        // A dispatch taking over 5 seconds is reported on the console with the
                        // batch size and the remaining backlog.
                        if (tw.ElapsedMilliseconds > 5000)
                        {
                            Console.WriteLine(DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff") + 
                                " LoggerImpl::ThreadProc(1) , write logs time:" +tw.ElapsedMilliseconds+
                                " Ms , list.Count:" + msgList.Count+", cache count:"+mMessagesCache.Count);
                        }
                    }
                    else
                    {
                        // Once destroyed, the loop ends on the first pass that collects nothing.
                        // Otherwise a queue that refilled meanwhile, or whose taken messages were
                        // all skipped, is read again at once without waiting.
                        if (this.mIsDestoryed) { break; }
                        if (this.mMessagesCache.Count > 0) { continue; }
                        // Waits up to 5 seconds for a signal, then tries cleanup, which itself
                        // runs at most once an hour.
                        this.mSemaphore.WaitOne(5000);
                        this.remove_old_data();
                    }
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LoggerImpl::ThreadProc error:" + ex.ToString());
                }

            }// end while

            // After the loop come a last cleanup attempt and a Warning written straight to the
            // consumers; then every consumer is disposed and the list cleared, leaving the hub
            // with no outputs.
            try
            {
                remove_old_data();
                write_log(new Args.LogMessage(Category.Warning, LoggerFactory.Tag, "LoggerImpl::ThreadProc() ready to exit...."));
            }
            catch (Exception ex) { Console.WriteLine("LoggerImpl::ThreadProc remove old file exception:" + ex.ToString()); }


            Console.WriteLine("LoggerImpl::ThreadProc(5)");
            lock (this.mLoggerList)
            {
                for (var node = this.mLoggerList.First; node != null; node = node.Next)
                {
                    node.Value.Dispose();
                }
                this.mLoggerList.Clear();
            }
            Console.WriteLine("<<<<<<<<<<<<<LoggerImpl::ThreadProc(end)<<<<<<<<<<<<<<<<<<");
        }

        /// <summary>
        /// Hourly gate: returns if under an hour has passed since the last cleanup, such as 59
        /// minutes. It records the time before working, so a failed cleanup still waits an hour
        /// before the next try.
        /// </summary>
        private void remove_old_data()
        {
            long ticks = DateTime.Now.Ticks;

            TimeSpan sinceLastRemove = new TimeSpan(ticks);
            sinceLastRemove = sinceLastRemove.Subtract(new TimeSpan(mLastEntryRemoveTimeTicks));
            if (sinceLastRemove.TotalHours < 1) { return; }

            this.mLastEntryRemoveTimeTicks = ticks;
            
            // Only the first File consumer is cleaned, and Remove_old_file is called after the
            // lock is released, so file deletion does not hold up dispatch.
            Consumer.FileLogger fl = null;
            lock (this.mLoggerList)
            {
                for (var node = this.mLoggerList.First; node != null; node = node.Next)
                {
                    if (node.Value.GetLoggerType() == LoggerConsumerType.File)
                    {
                        fl = node.Value as Consumer.FileLogger;
                        break;
                    }
                }
            }
            if (fl != null) { fl.Remove_old_file(); }
        }

    }// end class LoggerImpl
}
