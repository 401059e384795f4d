/*
 * Tests LoggerFactory in the running test process: loggers cached by name, the level filters, the
 * File, Console and Trace outputs, hooks and providers, writers and the settings' floors. Messages
 * reach outputs and hooks asynchronously through the hub, so assertions poll with Poll.Until or
 * Collector.WaitFor. Before asserting that a message was not delivered, a test waits for a later
 * sentinel message, because the hub delivers in the order messages were logged. The hub's state is
 * shared by all tests, which run one at a time, so each test that changes filters, outputs, limits
 * or paths restores them in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TorroVik.Args;
using TorroVik.Consumer;
using Xunit;

namespace TorroVik.Tests
{
    public class LoggerFactoryTests
    {
        /// <summary>
        /// Matches yy-MM-dd HH:mm:ss.fff, e.g. "24-03-05 14:02:07.123" as built in MessageTests.
        /// </summary>
        private const string Time = @"\d\d-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}";
        /// <summary>
        /// The full filter that LevelFilterDecidesWhatIsLogged restores, so the tests after it see
        /// every level.
        /// </summary>
        private const Category AllLevels = Category.Information | Category.Debug | Category.Warning | Category.Error | Category.Form;

        [Fact]
        public void LoggerWritesThroughTheHubToTheConsole()
        {
            using (var console = new ConsoleCapture())
            {
                // ForContext<T> gives the logger tagged with the type's short name,
                // LoggerFactoryTests, as the patterns below show.
                ILogger log = LoggerFactory.ForContext<LoggerFactoryTests>();
                log.Infof("job1 {0}", "info");
                log.Error("job1 error", new InvalidOperationException("job1 failure"));

                // The exception text is the last thing written, so once it is there both lines are
                // complete.
                Assert.True(Poll.Until(() => console.Text.Contains("job1 failure")));
                // Console lines are time, level letter, tag and text; (?m) with \r?$ matches each
                // line whether it ends in LF or CRLF.
                Assert.Matches("(?m)^" + Time + @" I LoggerFactoryTests job1 info\r?$", console.Text);
                // The exception is printed on the line after the error line.
                Assert.Matches("(?m)^" + Time + @" E LoggerFactoryTests job1 error\r?\n.*InvalidOperationException: job1 failure", console.Text);
            }
        }

        [Fact]
        public void SameNameGivesTheCachedLoggerAndNoNameTheDefault()
        {
            // The same name gives the same cached instance, whether through GetLogger or
            // ForContext, and for a type the same holds.
            Assert.Same(LoggerFactory.GetLogger("Cached"), LoggerFactory.ForContext("Cached"));
            Assert.Same(LoggerFactory.GetLogger(typeof(LoggerFactoryTests)), LoggerFactory.ForContext<LoggerFactoryTests>());

            ILogger byDefault = LoggerFactory.GetDefaultLogger();
            // A null name, a null type and an empty name all give the default logger, tagged with
            // the application name.
            Assert.Same(byDefault, LoggerFactory.ForContext((string)null));
            Assert.Same(byDefault, LoggerFactory.ForContext((Type)null));
            Assert.Same(byDefault, LoggerFactory.GetLogger(""));
            Assert.Equal(LoggerFactory.GetApplicationName(), byDefault.Tag);
        }

        [Fact]
        public void EnabledOutputsReceiveTheMessages()
        {
            var trace = new StringWriter();
            // Trace output is caught by adding a listener that writes to a StringWriter.
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            // Several outputs can be enabled in one call, and GetLoggerConsumer then returns the
            // File one as a FileLogger.
            LoggerFactory.EnableLogger(LoggerConsumerType.File, LoggerConsumerType.Trace);
            try
            {
                Assert.IsType<FileLogger>(LoggerFactory.GetLoggerConsumer(LoggerConsumerType.File));
                ILogger log = LoggerFactory.GetLogger("OutputTest");
                // A fresh GUID keeps this run's lines apart from lines earlier runs left in
                // today's files.
                string mark = Guid.NewGuid().ToString("N");
                log.Warn("job2 warn " + mark);

                string app = FileLogger.GetApplicationName();
                // File lines are found in today's files, named app + "_Log_" + yyyyMMdd +
                // "_*.txt", and read the way Files.TodaysLogs reads them.
                Assert.True(Poll.Until(() => Files.TodaysLogs(LoggerFactory.LogPath, app).Contains(" W OutputTest job2 warn " + mark)));
                // The file also holds this banner line besides the messages.
                Assert.Contains(">>This libary is power by zenteto software team>>", Files.TodaysLogs(LoggerFactory.LogPath, app));
                Assert.True(Poll.Until(() => trace.ToString().Contains(mark)));
                // Through Trace the line has no level letter; the level appears instead as the
                // event type in the listener's prefix.
                Assert.Matches(@"Warning: 0 : " + Time + " OutputTest job2 warn", trace.ToString());

                // Turned off and on again within the minute, the File output opens the same file.
                LoggerFactory.DisableLogger(LoggerConsumerType.File);
                LoggerFactory.EnableLogger(LoggerConsumerType.File);
                log.Warn("job2 again " + mark);
                Assert.True(Poll.Until(() => Files.TodaysLogs(LoggerFactory.LogPath, app).Contains(" W OutputTest job2 again " + mark)));
            }
            finally
            {
                // Disabled outputs are then no longer returned: GetLoggerConsumer gives null for
                // both, as checked below.
                LoggerFactory.DisableLogger(LoggerConsumerType.File, LoggerConsumerType.Trace);
                Trace.Listeners.Remove(listener);
            }
            Assert.Null(LoggerFactory.GetLoggerConsumer(LoggerConsumerType.File));
            Assert.Null(LoggerFactory.GetLoggerConsumer(LoggerConsumerType.Trace));
        }

        [Fact]
        public void TraceOutputMapsLevelsAndOtherTypesAreRefused()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            LoggerFactory.EnableLogger(LoggerConsumerType.Trace);
            try
            {
                ILogger log = LoggerFactory.GetLogger("TraceTest");
                log.Info("trace info");
                log.Debug("trace debug");
                // An Error with a null exception is still written as a plain error line.
                log.Error("trace error", null);
                Assert.True(Poll.Until(() => trace.ToString().Contains("trace error")));
                string text = trace.ToString();
                Assert.Matches("Information: 0 : " + Time + " TraceTest trace info", text);
                // Debug has no event-type prefix through Trace, so the line starts with the time.
                Assert.Matches("(?m)^" + Time + @" TraceTest trace debug\r?$", text);
                Assert.Matches("Error: 0 : " + Time + " TraceTest trace error", text);
            }
            finally
            {
                LoggerFactory.DisableLogger(LoggerConsumerType.Trace);
                Trace.Listeners.Remove(listener);
            }
            // Sqlite is a consumer type that EnableLogger rejects with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => LoggerFactory.EnableLogger(LoggerConsumerType.Sqlite));
        }

        [Fact]
        public void LevelFilterDecidesWhatIsLogged()
        {
            ILogger log = LoggerFactory.GetLogger("FilterTest");
            using (var c = new Collector())
            {
                try
                {
                    // With only Warning and Error set, the Is*Enabled properties follow the filter
                    // at once.
                    LoggerFactory.SetLoggerFilter(Category.Warning | Category.Error);
                    Assert.False(log.IsInfoEnabled);
                    Assert.False(log.IsDebugEnabled);
                    Assert.True(log.IsWarnEnabled);
                    log.Info("job3 info");
                    log.Warn("job3 warn");
                    c.WaitFor("job3 warn");
                    // "job3 info" was logged before "job3 warn", so once the warn arrives the info
                    // would have arrived too if it had been passed.
                    Assert.False(c.Has("job3 info"));

                    LoggerFactory.AddLoggerFilter(Category.Information);
                    LoggerFactory.RemoveLoggerFilter(Category.Warning);
                    // (Warning | Error) plus Information minus Warning gives Information | Error.
                    Assert.Equal(Category.Information | Category.Error, LoggerFactory.GetLoggerFilter());
                    Assert.True(log.IsInfoEnabled);
                    Assert.False(log.IsWarnEnabled);
                    Assert.True(log.IsErrorEnabled);
                }
                finally
                {
                    LoggerFactory.SetLoggerFilter(AllLevels);
                }
            }
        }

        [Fact]
        public void ConsumerFilterPassesAnySharedLevel()
        {
            ILogger log = LoggerFactory.GetLogger("ConsumerFilterTest");
            using (var c = new Collector(Category.Debug))
            {
                // This hook's filter lacks Debug, so Debug alone is refused, while Debug | Form
                // passes because Form is a shared bit.
                Assert.False(c.Hook.IsSupportFilter(Category.Debug));
                Assert.True(c.Hook.IsSupportFilter(Category.Debug | Category.Form));
                log.Debug("consumer debug");
                log.Info("consumer info");
                c.WaitFor("consumer info");
                Assert.False(c.Has("consumer debug"));

                // Adding the level back to the hook's own filter lets Debug through without
                // touching the hub's filter.
                c.Hook.AddFilter(Category.Debug);
                log.Debug("consumer debug again");
                c.WaitFor("consumer debug again");
            }
        }

        [Fact]
        public void SettingsKeepTheirFloors()
        {
            try
            {
                // Each value is below its floor: 0 days becomes 1, a cache of 1 becomes 5000, and
                // 1 byte becomes 10 * 1024 * 1024 = 10485760.
                LoggerFactory.SetHolding_Log_Day(0);
                LoggerFactory.SetMaxCacheLogCount(1);
                LoggerFactory.SetMaxSingleFileSize(1);
                LoggerFactory.SetLoggerPath(Path.Combine(LoggerFactory.LogPath, "sub"));
                Assert.Equal(1, LoggerFactory.GetHolding_Log_Day());
                Assert.Equal(5000, LoggerFactory.GetMaxCacheLogCount());
                Assert.Equal(10 * 1024 * 1024, LoggerFactory.GetMaxSingleFileSize());
                // Only the root of the path is kept.
                Assert.Equal(Path.Combine(Directory.GetDirectoryRoot(LoggerFactory.LogPath), "Log"), LoggerFactory.LogPath);
            }
            finally
            {
                // Restores the values the other tests run with: 10 days, 10000 messages and 100
                // MiB.
                LoggerFactory.SetHolding_Log_Day(10);
                LoggerFactory.SetMaxCacheLogCount(10000);
                LoggerFactory.SetMaxSingleFileSize(100 * 1024 * 1024);
            }
        }

        [Fact]
        public void InformationAndDebugAreDroppedPastMaxCacheLogCount()
        {
            ILogger log = LoggerFactory.GetLogger("DropTest");
            var entered = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            // The Console output is turned off so that 6000 lines are not printed; it is turned on
            // again in finally.
            LoggerFactory.DisableLogger(LoggerConsumerType.Console);
            LoggerFactory.SetMaxCacheLogCount(5000);
            using (var c = new Collector())
            {
                try
                {
                    // The hook holds the hub's thread while 6000 messages queue up.
                    c.OnMessage = m => { if (m.Value == "drop block") { entered.Set(); gate.Wait(); } };
                    log.Warn("drop block");
                    // Waits at most 10 s for the hook to hold the hub's thread, so the loop below
                    // only queues.
                    Assert.True(entered.Wait(10000));
                    for (int i = 0; i < 6000; i++) { log.Info("drop info"); }
                    log.Warn("drop end");
                    gate.Set();

                    // After the gate opens, 6000 info messages plus "drop end" make 6001 queued.
                    // Pass k starts with 6001 - 50k, which is 5000 or more for k = 0..20, so 21
                    // passes drop their 50 info messages each (1050), leaving 4950.
                    c.WaitFor("drop end");
                    // Each pass takes 50; the 21 passes that start with 5000 or more queued drop
                    // their Information messages.
                    Assert.Equal(6000 - 21 * 50, c.Values.Count(v => v == "drop info"));
                }
                finally
                {
                    // Opening the gate again here lets the hub's thread go on even when an
                    // assertion failed while it was blocked.
                    gate.Set();
                    LoggerFactory.SetMaxCacheLogCount(10000);
                    LoggerFactory.EnableLogger(LoggerConsumerType.Console);
                }
            }
        }

        [Fact]
        public void AutoFilterRepeatKeepsTheSameTextAtALaterTick()
        {
            ILogger log = LoggerFactory.GetLogger("RepeatTest");
            LoggerFactory.EnableAutoFilterRepeat(true);
            using (var c = new Collector())
            {
                try
                {
                    // Only a repeat with the same tick is dropped, and no caller can set the tick,
                    // so the test logs the repeat at a later one.
                    log.Info("repeat later");
                    // 20 ms later the second message has a later tick, so it is kept.
                    Thread.Sleep(20);
                    log.Info("repeat later");
                    log.Warn("repeat end");
                    c.WaitFor("repeat end");
                    Assert.Equal(2, c.Values.Count(v => v == "repeat later"));
                }
                finally
                {
                    LoggerFactory.EnableAutoFilterRepeat(false);
                }
            }
        }

        [Fact]
        public void HubRemovesOldFilesAtOnceWhenHoldingDaysChange()
        {
            LoggerFactory.EnableLogger(LoggerConsumerType.File);
            // The file was written just now, but the date in its name is old. It is removed
            // because of that name date.
            string old = Files.Make(LoggerFactory.LogPath, "OtherApp_Log_20200101_0000.txt", 0);
            try
            {
                // Changing the holding days starts the removal; the Info message below only wakes
                // the hub.
                LoggerFactory.SetHolding_Log_Day(3);
                LoggerFactory.GetLogger("RemoveTest").Info("job5 wake");
                Assert.True(Poll.Until(() => !File.Exists(old)));
            }
            finally
            {
                LoggerFactory.SetHolding_Log_Day(10);
                LoggerFactory.DisableLogger(LoggerConsumerType.File);
            }
        }

        [Fact]
        public void RemoveOldFileKeepsOtherProgramsFilesWithOnlyRemoveSelf()
        {
            string dir = LoggerFactory.LogPath;
            string today = DateTime.Now.ToString("yyyyMMdd");
            string app = FileLogger.GetApplicationName();
            // A FileLogger made directly here runs Remove_old_file on the test's thread, so the
            // checks need no polling.
            var files = new FileLogger();
            try
            {
                LoggerFactory.SetOnlyRemoveSelf(true);
                // Of these, the own file was last written 30 days ago; the other program's files
                // are old by write time, old by name date, or recent.
                string ownOld = Files.Make(dir, app + "_Log_" + today + "_0001.txt", 30);
                string otherOld = Files.Make(dir, "OtherApp_Log_" + today + "_0001.txt", 30);
                string otherOldName = Files.Make(dir, "OtherApp_Log_20200101_0001.txt", 0);
                string otherRecent = Files.Make(dir, "OtherApp_Log_" + today + "_0002.txt", 0);
                // With OnlyRemoveSelf on, only this program's old file goes, and the other
                // program's files stay even when they are old.
                files.Remove_old_file();
                Assert.False(File.Exists(ownOld));
                Assert.True(File.Exists(otherOld));
                Assert.True(File.Exists(otherOldName));
                Assert.True(File.Exists(otherRecent));

                LoggerFactory.SetOnlyRemoveSelf(false);
                // With it off, other programs' files are removed by write age or by name date,
                // while a recent one is kept.
                files.Remove_old_file();
                Assert.False(File.Exists(otherOld));
                Assert.False(File.Exists(otherOldName));
                Assert.True(File.Exists(otherRecent));
                File.Delete(otherRecent);

                // A folder set in LogPath, where the files are written, is cleaned too.
                LoggerFactory.LogPath = Directory.CreateDirectory(Path.Combine(dir, "custom")).FullName;
                string customOld = Files.Make(LoggerFactory.LogPath, "OtherApp_Log_20200101_0001.txt", 0);
                files.Remove_old_file();
                Assert.False(File.Exists(customOld));
            }
            finally
            {
                LoggerFactory.SetOnlyRemoveSelf(false);
                // Puts LogPath back so later tests write to the usual folder.
                LoggerFactory.LogPath = dir;
            }
        }

        [Fact]
        public void ProvidersAndHooksReceiveUntilRemoved()
        {
            ILogger log = LoggerFactory.GetLogger("ProviderTest");
            // InvokeRequired is true, so the form consumer must deliver through BeginInvoke, which
            // BeginInvokeCount counts.
            var window = new FakeWindow { InvokeRequired = true };
            var shown = new System.Collections.Concurrent.ConcurrentQueue<LogMessage>();
            var form = new FormLogConsumer(window, shown.Enqueue);
            using (var all = new Collector())
            using (var provided = new Collector())
            {
                // The hook is unregistered first and added as a provider, so whatever it receives
                // comes only through the provider path.
                provided.Hook.UnRegister();
                LoggerFactory.AddProvider(provided.Hook);
                form.Register();
                log.Info("job6 added");
                provided.WaitFor("job6 added");
                Assert.True(Poll.Until(() => shown.Any(m => m.Value == "job6 added")));
                Assert.True(window.BeginInvokeCount > 0);

                LoggerFactory.RemoveProvider(provided.Hook);
                form.UnRegister();
                log.Info("job6 removed");
                // The "all" collector stays registered, so its receipt marks the point where the
                // removed provider and form would have received the message.
                all.WaitFor("job6 removed");
                Assert.False(provided.Has("job6 removed"));
                Assert.DoesNotContain(shown, m => m.Value == "job6 removed");
            }
        }

        [Fact]
        public void ConsumersMarshalOnlyWhenInvokeRequired()
        {
            var msg = new LogMessage(Category.Information, "MarshalTest", "marshal");
            foreach (bool required in new[] { true, false })
            {
                var window = new FakeWindow { InvokeRequired = required };
                var shown = new System.Collections.Generic.List<LogMessage>();
                new FormLogConsumer(window, shown.Add).Write(msg);
                // The window doubles as the hook's callback, so the hook's delivery lands in
                // window.Received.
                new CustomHookLogConsumer(window).Write(msg);
                Assert.Same(msg, Assert.Single(shown));
                Assert.Same(msg, Assert.Single(window.Received));
                // When required, each of the two consumers calls BeginInvoke once; otherwise they
                // call straight through and the count stays 0.
                Assert.Equal(required ? 2 : 0, window.BeginInvokeCount);
            }
        }

        [Fact]
        public void SetLogWriterRoutesEveryLoggerThroughTheWriter()
        {
            var writer = new ConsoleWriter();
            using (var console = new ConsoleCapture())
            {
                LoggerFactory.SetLogWriter(writer);
                try
                {
                    Assert.Same(writer, LoggerFactory.GetLogWriter());
                    LoggerFactory.GetDefaultLogger().Warn("job8 default");
                    LoggerFactory.GetLogger("WriterTest").Info("job8 cached");
                    // A DefaultLog built with its own tag and writer also goes through the writer;
                    // FormDebugf shows as level D.
                    new DefaultLog("OwnTag", writer).FormDebugf("job8 {0}", "own");

                    // ConsoleWriter prints on the caller's thread.
                    string tag = Regex.Escape(LoggerFactory.GetApplicationName());
                    // The writer prints two spaces, the level letter and three spaces between time
                    // and tag, the same layout as LogMessage.ToString.
                    Assert.Matches("(?m)^" + Time + "  W   " + tag + @" job8 default\r?$", console.Text);
                    Assert.Matches("(?m)^" + Time + @"  I   WriterTest job8 cached\r?$", console.Text);
                    Assert.Matches("(?m)^" + Time + @"  D   OwnTag job8 own\r?$", console.Text);
                }
                finally
                {
                    // Setting null makes GetLogWriter give the facade again, as the line after the
                    // using block checks.
                    LoggerFactory.SetLogWriter(null);
                }
            }
            Assert.Same(LoggerFactory.GetLoggerFacade(), LoggerFactory.GetLogWriter());
        }

        [Fact]
        public void HubAsWriterParsesLevelNamesAndDropsEmptyMessages()
        {
            ILoggerWriter hub = LoggerFactory.GetLogWriter();
            using (var c = new Collector())
            {
                // A comma-separated list of level names is parsed into the matching flags.
                hub.Write("Debug, Form", "ParseTest", "parsed");
                // An unknown level name falls back to Information.
                hub.Write("Loud", "ParseTest", "unknown level");
                hub.Write("Warning", "ParseTest", "");
                // A null text with an exception is logged as the exception's string, while empty
                // texts are dropped.
                hub.Write("Error", "ParseTest", null, new InvalidOperationException("no text"));
                LoggerFactory.GetLogger("ParseTest").Info("");
                hub.Write("Warning", "ParseTest", "parse end");
                c.WaitFor("parse end");

                Assert.Equal(Category.Debug | Category.Form, c.Find("parsed").Level);
                Assert.Equal(Category.Information, c.Find("unknown level").Level);
                string[] values = c.Values;
                // What is left is "parsed", "unknown level", the exception text and "parse end",
                // so index 2 is the exception.
                Assert.Equal(4, values.Length);
                Assert.StartsWith("System.InvalidOperationException: no text", values[2]);
            }
        }

        [Fact]
        public void LoggerFacadeLogsWithTheCategory()
        {
            using (var c = new Collector())
            {
                // Messages logged through the facade carry the tag "ILoggerFacade" and keep the
                // given category; the priority is not checked here.
                LoggerFactory.GetLoggerFacade().Log("job9 facade", Category.Warning, Priority.High);
                LoggerFactory.GetLogger("FacadeTest").Log("job9 logger", Category.Error, Priority.Low);
                c.WaitFor("job9 logger");

                LogMessage facade = c.Find("job9 facade");
                Assert.Equal(Category.Warning, facade.Level);
                Assert.Equal("ILoggerFacade", facade.Tag);
                Assert.Equal(Category.Error, c.Find("job9 logger").Level);
                Assert.Equal("FacadeTest", c.Find("job9 logger").Tag);
            }
        }
    }
}
