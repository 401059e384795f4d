/*
 * Writes log messages to standard output as lines of timestamp, short level name, tag and text.
 * BatchWrite turns a whole batch into one string and prints it with a single call.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TorroVik.Args;

namespace TorroVik.Consumer
{
    class ConsoleLogger : AbstractLogComsumer
    {
        public ConsoleLogger()
        {
        }
        public override LoggerConsumerType GetLoggerType()
        {
            return LoggerConsumerType.Console;
        }
        public override void Dispose()
        {
        }

        /// <summary>
        /// Only messages that pass IsSupportFilter are added, and null entries are skipped.
        /// </summary>
        public override void BatchWrite(List<LogMessage> args)
        {
            StringBuilder sb = new StringBuilder();
            foreach (LogMessage msg in args)
            {
                if (msg == null) continue;
                if (IsSupportFilter(msg.Level))
                    sb.Append(msg.DateTimeString).Append(" ")
                        .Append(LogLevelHelper.GetSimpleName(msg.Level)).Append(" ")
                        .Append(msg.Tag).Append(" ")
                        .AppendLine(msg.Value);
            }
            // An empty result, whether the batch was empty or every message was filtered out,
            // prints nothing instead of a blank line.
            if (sb.Length == 0) return;
            Console.WriteLine(sb.ToString());
        }
        public override void Write(LogMessage args)
        {
            Console.WriteLine(args.DateTimeString + " "
                + LogLevelHelper.GetSimpleName(args.Level)
                +" "+args.Tag+" " + args.Value);
        }

        /// <summary>
        /// Prints the tag followed directly by the message, with no separator between them.
        /// </summary>
        public void Write(string msg, string tag, Category msgtype)
        {
            Console.WriteLine(tag + msg);
        }
    }
}
