using System;
using TorroVik;
using TorroVik.Args;
using TorroVik.Consumer;

namespace TorroVik.Example
{
    /// <summary>
    /// Uses the library as a caller would: loggers from LoggerFactory, the File output, a hook
    /// consumer, SingleFileLogger, and Dispose at the end.
    /// </summary>
    class Program : ILoggerMessageConsumerCallback
    {
        public void NotifyLoggerMessageCallback(LogMessage msg)
        {
            Console.WriteLine("hook got: " + msg);
        }

        static void Main(string[] args)
        {
            LoggerFactory.EnableLogger(LoggerConsumerType.File);
            new CustomHookLogConsumer(new Program()).Register();

            ILogger log = LoggerFactory.GetLogger(typeof(Program));
            log.Debug("debug message");
            log.Infof("info message {0}", 1);
            log.Warn("warn message");
            log.Error("error message", new InvalidOperationException("example failure"));
            LoggerFactory.GetDefaultLogger().Info("from the default logger");

            SingleFileLogger single = SingleFileLogger.Instance();
            single.Info("Example", "single file message");
            single.Dispose();

            Console.WriteLine("log folder: " + LoggerFactory.LogPath);
            Console.WriteLine("single file folder: " + single.LogPath);
            // Writes what is still queued, then disposes the consumers, the hook among them.
            LoggerFactory.Dispose();
        }
    }
}
