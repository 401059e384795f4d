/*
 * Holds one immutable log record: category, tag, text and a timestamp in DateTime ticks. The four
 * data-member fields form its JSON shape, which FromJson reads back. The date and time strings are
 * worked out from the ticks on each call and are left out of serialization.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace TorroVik.Args
{
    [Serializable]
    [Guid("0A186BA1-3B62-4F68-9928-4ECCECDB2665")]
    [DataContractAttribute]
    public class LogMessage
    {
        [DataMemberAttribute]
        public readonly string Value;
        [DataMemberAttribute]
        public readonly Category Level;
        [DataMemberAttribute]
        public readonly string Tag;
        [DataMemberAttribute]
        public readonly long TimeTicks;

        /// <summary>
        /// Ticks become a DateTime of unspecified kind, so no time-zone conversion is applied when
        /// formatting.
        /// </summary>
        [IgnoreDataMemberAttribute]
        public virtual string DateString => new DateTime(TimeTicks).ToString("yyyy-MM-dd");
        [IgnoreDataMemberAttribute]
        public virtual string TimeString => new DateTime(TimeTicks).ToString("HH:mm:ss.fff");
        [IgnoreDataMemberAttribute]
        public virtual string DateTimeString => new DateTime(TimeTicks).ToString("yy-MM-dd HH:mm:ss.fff");
        public LogMessage(Category logType, string tag, string txt) : this(logType, tag, txt, DateTime.Now.Ticks) { }
        public LogMessage(Category logType, string tag, string txt, long ticks)
        {
            this.Level = logType;
            this.Tag = tag;
            this.TimeTicks = ticks;
            this.Value = txt;
        }
        public override string ToString()
        {
            // The level's short name is left-aligned in a field at least three characters wide,
            // which keeps the tag column lined up.
            return string.Format("{0}  {1, -3} {2} {3}",
                this.DateTimeString, LogLevelHelper.GetSimpleName(this.Level), this.Tag, this.Value);
        }

        public static TorroVik.Args.LogMessage FromJson(string str)
        {
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer des =
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(TorroVik.Args.LogMessage));
                // The string is encoded as UTF-16 bytes, and the JSON reader detects that encoding
                // from the stream.
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(str)))
                {
                    return (TorroVik.Args.LogMessage)des.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
