/*
 * Tests the SingleFileLogger singleton, which writes to files in its own LogPath apart from the
 * hub. Writes show up in today's files asynchronously, so the tests poll those files through Logs,
 * and they mark their lines with a fresh GUID to ignore earlier runs. Filter and holding-day
 * changes are undone in finally blocks because the instance is shared.
 */
using System;
using System.IO;
using Xunit;

namespace TorroVik.Tests
{
    public class SingleFileLoggerTests
    {
        /// <summary>
        /// Reads today's files of this program from the logger's own folder, which may still be
        /// open for writing.
        /// </summary>
        private static string Logs(SingleFileLogger single) => Files.TodaysLogs(single.LogPath, SingleFileLogger.GetApplicationName());

        [Fact]
        public void WritesTaggedLinesToItsFile()
        {
            SingleFileLogger single = SingleFileLogger.Instance();
            // Instance returns the same object on every call.
            Assert.Same(single, SingleFileLogger.Instance());
            string mark = Guid.NewGuid().ToString("N");
            single.Debug("SingleTag", "debug " + mark);
            single.Infof("SingleTag", "infof {0}", mark);
            single.Warn("SingleTag", "warn " + mark);
            single.Error("SingleTag", "error " + mark, new InvalidOperationException("single failure"));
            single.Info("plain " + mark);

            Assert.True(Poll.Until(() => Logs(single).Contains("plain " + mark)));
            string text = Logs(single);
            const string Time = @"\d\d-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}";
            // Unlike the hub, a line here has the tag before the level letter.
            Assert.Matches(Time + " SingleTag D debug " + mark, text);
            Assert.Matches(Time + " SingleTag I infof " + mark, text);
            Assert.Matches(Time + " SingleTag W warn " + mark, text);
            // The exception follows on the next line, after the error line.
            Assert.Matches(Time + " SingleTag E error " + mark + @"\r?\nSystem.InvalidOperationException: single failure", text);
            Assert.Matches(Time + " Zenteto.Bravelix I plain " + mark, text);
            Assert.Contains(">>This libary is power by zenteto software team>>", text);
        }

        [Fact]
        public void FilterDropsRemovedLevels()
        {
            SingleFileLogger single = SingleFileLogger.Instance();
            string mark = Guid.NewGuid().ToString("N");
            try
            {
                single.RemoveFilter(Category.Debug);
                Assert.False(single.IsDebugEnabled);
                // With Debug removed, IsEnabled(Debug | Form) is still true, because Form is still
                // in the filter.
                Assert.True(single.IsEnabled(Category.Debug | Category.Form));
                single.Debug("filtered " + mark);
                single.Info("kept " + mark);
                Assert.True(Poll.Until(() => Logs(single).Contains("kept " + mark)));
                Assert.DoesNotContain("filtered " + mark, Logs(single));
            }
            finally
            {
                // Debug is put back in finally, and IsDebugEnabled confirms it afterwards.
                single.AddFilter(Category.Debug);
            }
            Assert.True(single.IsDebugEnabled);
        }

        [Fact]
        public void RemoveOldFileDeletesByNameDateOrLastWrite()
        {
            SingleFileLogger single = SingleFileLogger.Instance();
            string today = DateTime.Now.ToString("yyyyMMdd");
            try
            {
                // With 2 holding days, a file old by the date in its name goes, and a file last
                // written 3 days ago goes, while one written 1 day ago stays.
                single.SetHoldingDays(2);
                string oldName = Files.Make(single.LogPath, "OtherApp_Log_20200101_0000.txt", 0);
                string oldWrite = Files.Make(single.LogPath, "OtherApp_Log_" + today + "_0001.txt", 3);
                string recent = Files.Make(single.LogPath, "OtherApp_Log_" + today + "_0002.txt", 1);
                single.Remove_old_file();
                Assert.False(File.Exists(oldName));
                Assert.False(File.Exists(oldWrite));
                Assert.True(File.Exists(recent));
                File.Delete(recent);
            }
            finally
            {
                // Restores the holding days to 15, the value the other tests run with.
                single.SetHoldingDays(15);
            }
        }
    }
}
