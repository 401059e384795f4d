/*
 * Tests LogMessage on its own, without the hub: its date and time strings, its ToString line, and
 * reading it back from JSON, including a truncated string that fails. It also tests how
 * LogLevelHelper names a level from a flag combination or a level name.
 */
using System;
using System.Runtime.Serialization;
using TorroVik.Args;
using Xunit;

namespace TorroVik.Tests
{
    public class MessageTests
    {
        [Fact]
        public void LogMessageFormatsItsTimeAndReadsJson()
        {
            // The ticks for 2024-03-05 14:02:07.123 are fixed, so every string below is exact.
            long ticks = new DateTime(2024, 3, 5, 14, 2, 7, 123).Ticks;
            var msg = new LogMessage(Category.Warning, "tag", "text", ticks);
            // ToString is the yy-MM-dd time with milliseconds, two spaces, the level letter, three
            // spaces, the tag and the text.
            Assert.Equal("24-03-05 14:02:07.123  W   tag text", msg.ToString());
            Assert.Equal("2024-03-05", msg.DateString);
            Assert.Equal("14:02:07.123", msg.TimeString);
            Assert.Equal("24-03-05 14:02:07.123", msg.DateTimeString);

            // The JSON level 48 is read as Error | Form, and TimeTicks comes back unchanged.
            LogMessage read = LogMessage.FromJson("{\"Value\":\"v\",\"Level\":48,\"Tag\":\"t\",\"TimeTicks\":" + ticks + "}");
            Assert.Equal("v", read.Value);
            Assert.Equal(Category.Error | Category.Form, read.Level);
            Assert.Equal("t", read.Tag);
            Assert.Equal(ticks, read.TimeTicks);
        }

        [Fact]
        public void FromJsonThrowsOnBadJson()
        {
            // Truncated JSON throws SerializationException rather than returning a partial
            // message.
            Assert.Throws<SerializationException>(() => LogMessage.FromJson("{\"Value\":"));
        }

        [Fact]
        public void LevelHelperNamesTheFirstMatchingLevel()
        {
            // For a combination the name follows one level: Information | Form is I, and Debug |
            // Error is D. Form alone is F, and 0 is written as "0".
            Assert.Equal("I", LogLevelHelper.GetSimpleName(Category.Information | Category.Form));
            Assert.Equal("D", LogLevelHelper.GetSimpleName(Category.Debug | Category.Error));
            Assert.Equal("F", LogLevelHelper.GetSimpleName(Category.Form));
            Assert.Equal("0", LogLevelHelper.GetSimpleName((Category)0));
            // A level name maps to its letter, and an empty name gives I.
            Assert.Equal("W", LogLevelHelper.GetSimpleName("Warning"));
            Assert.Equal("I", LogLevelHelper.GetSimpleName(""));
            // The shorter name follows the same choice, so Warning | Form gives "Warn".
            Assert.Equal("Warn", LogLevelHelper.GetShorterName(Category.Warning | Category.Form));
            Assert.Equal("Form", LogLevelHelper.GetShorterName(Category.Form));
            Assert.Equal("0", LogLevelHelper.GetShorterName((Category)0));
        }
    }
}
