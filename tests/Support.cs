using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TorroVik.Args;
using TorroVik.Consumer;
using Xunit;

// The hub and SingleFileLogger are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorroVik.Tests
{
    /// <summary>
    /// A caller's hook: collects what a CustomHookLogConsumer hands it. The consumer is registered
    /// with the hub at once, without the given categories; Dispose unregisters it.
    /// </summary>
    sealed class Collector : ILoggerMessageConsumerCallback, IDisposable
    {
        public readonly ConcurrentQueue<LogMessage> Messages = new ConcurrentQueue<LogMessage>();
        public readonly CustomHookLogConsumer Hook;
        public Action<LogMessage> OnMessage;

        public Collector(params Category[] without)
        {
            Hook = new CustomHookLogConsumer(this);
            Hook.RemoveFilter(without);
            Hook.Register();
        }

        public void NotifyLoggerMessageCallback(LogMessage msg)
        {
            Messages.Enqueue(msg);
            OnMessage?.Invoke(msg);
        }

        public string[] Values => Messages.Select(m => m.Value).ToArray();

        public LogMessage Find(string value) => Messages.FirstOrDefault(m => m.Value == value);

        public bool Has(string value) => Find(value) != null;

        /// <summary>Waits for a message with this text.</summary>
        public void WaitFor(string value) => Assert.True(Poll.Until(() => Has(value)), "not received: " + value);

        public void Dispose() => Hook.Dispose();
    }

    /// <summary>A caller's window: runs what BeginInvoke is given at once and counts the calls.</summary>
    sealed class FakeWindow : ISynchronizeInvoke, ILoggerMessageConsumerCallback
    {
        public bool InvokeRequired { get; set; }
        public int BeginInvokeCount;
        public readonly ConcurrentQueue<LogMessage> Received = new ConcurrentQueue<LogMessage>();

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            Interlocked.Increment(ref BeginInvokeCount);
            method.DynamicInvoke(args);
            return null;
        }

        public object EndInvoke(IAsyncResult result) => null;

        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);

        public void NotifyLoggerMessageCallback(LogMessage msg) => Received.Enqueue(msg);
    }

    /// <summary>Sends the console to a buffer until disposed.</summary>
    sealed class ConsoleCapture : IDisposable
    {
        private readonly TextWriter mOld = Console.Out;
        private readonly StringWriter mText = new StringWriter();

        public ConsoleCapture() { Console.SetOut(mText); }

        // Console.SetOut wraps the buffer in a writer that locks on itself for every write.
        public string Text { get { lock (Console.Out) { return mText.ToString(); } } }

        public void Dispose() => Console.SetOut(mOld);
    }

    static class Poll
    {
        /// <summary>Waits up to 10 s for the condition; false when it never held.</summary>
        public static bool Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > 10000) { return false; }
                Thread.Sleep(20);
            }
            return true;
        }
    }

    static class Files
    {
        /// <summary>Reads a file that a logger may still hold open.</summary>
        public static string Read(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The text of today's log files of this program in the folder.</summary>
        public static string TodaysLogs(string dir, string app)
        {
            return string.Concat(Directory.GetFiles(dir, app + "_Log_" + DateTime.Now.ToString("yyyyMMdd") + "_*.txt").Select(Read));
        }

        /// <summary>Creates an empty file last written the given number of days ago.</summary>
        public static string Make(string dir, string name, int daysAgo)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "");
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysAgo));
            return path;
        }
    }

    /// <summary>
    /// Runs a scenario in a new AppDomain, where LoggerFactory, the hub and SingleFileLogger start
    /// anew, so it can dispose them or rely on their first state. The scenario hands back its
    /// result as text with Result.
    /// </summary>
    static class Fresh
    {
        public static string Run(CrossAppDomainDelegate scenario)
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(scenario);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static void Result(params string[] lines) => AppDomain.CurrentDomain.SetData("result", string.Join("\n", lines));
    }
}
