/*
 * Sends log messages to System.Diagnostics.Trace, mapping the Warning, Information and Error
 * levels to the matching Trace methods and any other level to Trace.WriteLine, so the configured
 * trace listeners decide where the lines end up.
 */
using System.Diagnostics;

using TorroVik.Args;

namespace TorroVik.Consumer
{
    class DiagnosticLogger : AbstractLogComsumer
    {
        public DiagnosticLogger()
        {
        }
        public override LoggerConsumerType GetLoggerType()
        {
            return LoggerConsumerType.Trace;
        }
        public override void Dispose()
        {
        }

        public override void Write(LogMessage args)
        {
            // The level name is left out of the text, because the Trace method chosen below
            // carries the severity.
            string line = args.DateTimeString + " " + args.Tag + " " + args.Value;
            switch (args.Level)
            {
                case Category.Warning:
                    Trace.TraceWarning(line);
                    break;
                case Category.Information:
                    Trace.TraceInformation(line);
                    break;
                case Category.Error:
                    Trace.TraceError(line);
                    break;
                // Any other Category value is written without a severity.
                default:
                    Trace.WriteLine(line);
                    break;
            }
        }

        /// <summary>
        /// Uses the same level mapping as Write, but passes the message as is, without a timestamp
        /// or tag.
        /// </summary>
        public void Write(string msg, string tag, Category msgtype)
        {
            switch (msgtype)
            {
                case Category.Warning:
                    Trace.TraceWarning(msg);
                    break;
                case Category.Information:
                    Trace.TraceInformation(msg);
                    break;
                case Category.Error:
                    Trace.TraceError(msg);
                    break;
                default:
                    Trace.WriteLine(msg);
                    break;
            }
        }
    }
}
