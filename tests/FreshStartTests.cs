/*
 * Tests behaviour that depends on the process-wide logging state as a program starts it or ends
 * it. Each scenario runs through Fresh.Run in a new AppDomain and reports its lines with
 * Fresh.Result; the fact splits them on '\n' and compares them with what it expects. The form
 * scenarios queue form messages through the default logger, wait until the hub has taken them,
 * then register a new Collector in ShowWindow and return everything that collector received. The
 * last fact starts the example program as a child process and reads the single-file log it leaves
 * behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TorroVik.Tests
{
    /// <summary>
    /// What needs the hub or SingleFileLogger as a program starts them, or ends them: each runs in
    /// a fresh AppDomain or in the example program.
    /// </summary>
    public class FreshStartTests
    {
        [Fact]
        public void FormMessagesWaitForAWindowUnlessSetFormReady()
        {
            // The new collector gets "form 5" to "form 104" before its own message: Range(5, 100)
            // yields 5..104. So of the 105 messages queued with no window, only the last 100 reach
            // a consumer registered later, and the oldest 5 are gone.
            string[] shown = Fresh.Run(FormBacklog).Split('\n');
            Assert.Equal(Enumerable.Range(5, 100).Select(i => "form " + i).Concat(new[] { "after window" }), shown);

            // After SetFormReady, a consumer registered later gets no queued form messages, only
            // its own line.
            Assert.Equal("after ready", Fresh.Run(FormReady));
        }

        private static void QueueForms(int count)
        {
            // A consumer without Form shows when the hub has taken the messages.
            using (var watcher = new Collector(Category.Form))
            {
                ILogger log = LoggerFactory.GetDefaultLogger();
                // Formf fills in the index, giving "form 0" to "form count-1".
                for (int i = 0; i < count; i++) { log.Formf("form {0}", i); }
                log.Info("forms queued");
                // The form messages were logged before this Info message, so its arrival is taken
                // to mean they were taken too. Disposing the watcher then unregisters it before
                // the window collector exists.
                watcher.WaitFor("forms queued");
            }
        }

        private static void ShowWindow(string text)
        {
            // This collector is registered only after the forms were taken, so any line before the
            // text in its result came from the kept backlog.
            using (var window = new Collector())
            {
                LoggerFactory.GetDefaultLogger().Info(text);
                window.WaitFor(text);
                // The values are read inside the using block, before Dispose unregisters the
                // collector.
                Fresh.Result(window.Values);
            }
        }

        private static void FormBacklog()
        {
            // 105 is 5 more than the 100 that the expected list shows are kept.
            QueueForms(105);
            ShowWindow("after window");
        }

        private static void FormReady()
        {
            // Three messages are enough here, because the expected result holds none of them.
            QueueForms(3);
            LoggerFactory.SetFormReady();
            ShowWindow("after ready");
        }

        [Fact]
        public void DisposeWritesTheQueueThenWarnsAndDisposesTheConsumers()
        {
            string[] lines = Fresh.Run(DisposeHub).Split('\n');
            // The 20 queued lines come before the exit line. That shows Dispose writes what is
            // queued before it stops the thread and then disposes the consumers.
            Assert.Equal(Enumerable.Range(0, 20).Select(i => "queued " + i)
                .Concat(new[] { "LoggerImpl::ThreadProc() ready to exit....", "consumers gone", "refused" }), lines);
        }

        private static void DisposeHub()
        {
            // This collector is never disposed here; the assertion on Console shows
            // LoggerFactory.Dispose itself disposes the consumers.
            var c = new Collector();
            ILogger log = LoggerFactory.GetLogger("DisposeTest");
            for (int i = 0; i < 20; i++) { log.Info("queued " + i); }
            // Called right after the loop, while the 20 messages can still be queued.
            LoggerFactory.Dispose();
            c.WaitFor("LoggerImpl::ThreadProc() ready to exit....");
            // Poll.Until turns a timeout into "consumers kept", so a failure shows up in the
            // compared text rather than as an exception inside the domain.
            bool gone = Poll.Until(() => LoggerFactory.GetLoggerConsumer(LoggerConsumerType.Console) == null);
            string refused = "accepted";
            // Once the hub is disposed, enabling an output throws InvalidOperationException.
            try { LoggerFactory.EnableLogger(LoggerConsumerType.File); }
            catch (InvalidOperationException) { refused = "refused"; }
            Fresh.Result(c.Values.Concat(new[] { gone ? "consumers gone" : "consumers kept", refused }).ToArray());
        }

        [Fact]
        public void HookRegisteredBeforeLoggerFactoryIsUsedGetsTheMessages()
        {
            // In the new domain the Collector registers its hook before LoggerFactory is first
            // touched, and that hook still gets the message.
            Assert.Equal("early hook", Fresh.Run(EarlyHook));
        }

        private static void EarlyHook()
        {
            using (var c = new Collector())
            {
                LoggerFactory.GetLogger("EarlyTest").Info("early hook");
                // The poll result is not asserted here; the text compared in the fact decides the
                // outcome.
                Poll.Until(() => c.Has("early hook"));
                Fresh.Result(c.Values);
            }
        }

        [Fact]
        public void SingleFileLoggerWritesWhatWasQueuedBeforeDispose()
        {
            // The example program logs to SingleFileLogger and disposes it just before it ends.
            string dir = SingleFileLogger.Instance().LogPath;
            // Old files named for the example are deleted, so the match below can come only from
            // this run.
            foreach (string file in Directory.GetFiles(dir, "TorroVik.Example_Log_*")) { File.Delete(file); }
            // The example runs under mono from the test's base directory, so its executable must
            // sit next to the test assembly.
            var start = new ProcessStartInfo("mono", "TorroVik.Example.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            using (Process example = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so the child cannot block
                // on a full pipe.
                example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Equal(0, example.ExitCode);
            }
            // A single-file line holds the time, then the tag, then the level letter, then the
            // text. Program passes the tag "Example" to Info.
            Assert.Matches(@"\d\d:\d\d\.\d{3} Example I single file message", Files.TodaysLogs(dir, "TorroVik.Example"));
        }
    }
}
