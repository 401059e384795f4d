/*
 * Appends log messages to dated text files in the log folder and prunes old files. Every write
 * first calls openFile. It opens a file when none is open, and at most once every three minutes it
 * checks whether to replace the file: after local midnight, or once the file grows past the
 * singleton's MaxSingleFileSize. Remove_old_file works separately over the same folder. It deletes
 * files by age and by the date in their names, and uses a shorter window when GetHardDiskSpace
 * reports little free space. The writer is state shared across calls and is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

using TorroVik.Args;

namespace TorroVik.Consumer
{
    public class FileLogger : AbstractLogComsumer
    {
        /// <summary>
        /// Open output file. It is null until the first write and again after Dispose, and a null
        /// writer makes the next write open a fresh file.
        /// </summary>
        private StreamWriter _writer;
        private readonly string mAppName;
        /// <summary>
        /// Ticks of the local midnight after the open time; the first rotation check at or after
        /// this point closes the file.
        /// </summary>
        private long mNextMidnightTicks;
        /// <summary>
        /// Before this tick count, openFile skips every rotation check; it is set to the current
        /// second plus three minutes.
        /// </summary>
        private long mNextCheckTimeTicks;

        public const long MAX_FILE_LENGTH = 104857600L;

        public virtual int Holding_Log_Day { get; private set; }
        public virtual bool OnlyRemoveSelf { get; internal set; }
        public virtual long MaxSingleFileSize { get; internal set; }

        public void SetHolding_Log_Day(int day)
        {
            // The retention is clamped to at least one day, so 0 or -5 becomes 1.
            int days = Math.Max(1, day);
            if (days != Holding_Log_Day)
            {
                Holding_Log_Day = days;
            }
        }

        /// <summary>
        /// Path of the current file, read by the size check in openFile; it is empty until a file
        /// has been opened.
        /// </summary>
        private string mLastFileName = string.Empty;

        public FileLogger()
        {
            // The name is read once here. It prefixes every file name and is what OnlyRemoveSelf
            // matches on.
            mAppName = GetApplicationName();
        }
        public override void Dispose()
        {
            // Errors while flushing or closing are swallowed, and _writer becomes null only when
            // closing succeeds.
            try
            {
                if (_writer != null)
                {
                    _writer.Flush();
                    _writer.Close();
                    _writer.Dispose();
                    _writer = null;
                }
            }
            catch (Exception)
            {
            }
        }
        public override LoggerConsumerType GetLoggerType()
        {
            return LoggerConsumerType.File;
        }

        /// <summary>
        /// Leaves _writer ready to write. It keeps the current file when the check time has not
        /// passed, or when the size can't be read or is within the limit. Otherwise it closes the
        /// writer and falls through to open a new file.
        /// </summary>
        private void openFile()
        {
            if (_writer != null)
            {
                DateTime now = DateTime.Now;
                if (now.Ticks <= mNextCheckTimeTicks) return;
                mNextCheckTimeTicks = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddMinutes(3).Ticks;

                // The first write after the next local midnight closes the file and a new dated
                // file is opened.
                if (now.Ticks >= mNextMidnightTicks)
                {
                    _writer.Flush();
                    _writer.Close();
                }
                else
                {
                    if (string.IsNullOrEmpty(mLastFileName)) return;
                    try
                    {
                        FileInfo info = new FileInfo(mLastFileName);
                        if (info == null || !info.Exists) return;
                        // Example: with a limit of 1000 bytes, a 1001-byte file is replaced at the
                        // next check, while a file of exactly 1000 bytes stays open.
                        if (info.Length <= LoggerImpl.Instance().MaxSingleFileSize) return;
                        _writer.Flush();
                        _writer.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("get file:" + mLastFileName + " info Exception:" + ex.Message);
                        return;
                    }
                }
            }

            // An unset or missing LogPath falls back to a Log subfolder of mLogPath, which is
            // created when it is absent.
            string logDir = LoggerFactory.LogPath;
            if (string.IsNullOrEmpty(logDir) || !Directory.Exists(logDir))
            {
                logDir = Path.Combine(LoggerFactory.mLogPath, "Log");
            }
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            DateTime openTime = DateTime.Now;
            // Midnight is taken from the open time's date, so a file opened at 23:59 is rotated at
            // the first check after 00:00.
            mNextMidnightTicks = new DateTime(openTime.Year, openTime.Month, openTime.Day).AddDays(1).Ticks;
            mNextCheckTimeTicks = new DateTime(openTime.Year, openTime.Month, openTime.Day, openTime.Hour, openTime.Minute, openTime.Second).AddMinutes(3).Ticks;

            // Names follow <app>_Log_<yyyyMMdd>_<HHmm>.txt, and Remove_old_file reads the yyyyMMdd
            // part back. The file is opened for appending, so reopening a name from the same
            // minute continues that file.
            string fileName = Path.Combine(logDir, string.Format("{0}_Log_{1}.txt", mAppName, openTime.ToString("yyyyMMdd_HHmm")));
            _writer = new StreamWriter(fileName, true, Encoding.UTF8);
            mLastFileName = fileName;

            try
            {
                string version = string.Empty;
                // The version is the calling assembly's file version, left empty when that
                // assembly has no file on disk. Uptime is printed as days:hours:minutes since the
                // process started.
                Assembly assembly = Assembly.GetCallingAssembly();
                if (assembly != null && File.Exists(assembly.Location))
                {
                    version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
                }
                TimeSpan upTime = openTime.Subtract(Process.GetCurrentProcess().StartTime);
                _writer.WriteLine(string.Format(">>This libary is power by zenteto software team>>{0}>>{1}>>{2}:{3}:{4}>>",
                    version, openTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), upTime.Days, upTime.Hours, upTime.Minutes));

                long freeMb = GetHardDiskSpace();
                // Free space above 1024 MB is shown in whole gigabytes by integer division, so
                // 3072 MB prints 3 Gb.
                if (freeMb > 1024)
                {
                    _writer.WriteLine("[" + fileName + "], HardDiskSpace:" + (freeMb / 1024) + " Gb, If you have any question, please contact zenteto software team, log.support@company.example");
                }
                else
                {
                    _writer.WriteLine("[" + fileName + "], HardDiskSpace:" + freeMb + " Mb, If you have any question, please contact zenteto software team, log.support@company.example");
                }
                _writer.Flush();
            }
            catch (Exception ex)
            {
                // Failures in the header are reported only to the console, and the writer stays
                // open for the log line.
                Console.WriteLine("write version exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes old files in the folder that openFile writes to, shortening the retention
        /// period as free disk space drops.
        /// </summary>
        public void Remove_old_file()
        {
            // Uses the same folder fallback as openFile, but does not create the folder.
            string logDir = LoggerFactory.LogPath;
            if (string.IsNullOrEmpty(logDir) || !Directory.Exists(logDir))
            {
                logDir = Path.Combine(LoggerFactory.mLogPath, "Log");
            }
            if (!Directory.Exists(logDir))
            {
                Console.WriteLine("Remove_old_file(), root dir not existing...");
                return;
            }

            // Retention comes from the singleton, not from this instance's Holding_Log_Day. Free
            // space picks the window: up to 1024 MB keeps 3 hours, up to 2048 MB keeps 12 hours,
            // under 5120 MB keeps a third of the days and under 10240 MB keeps half. Example: 7
            // days with 3000 MB free gives 7/3 = 2 days, which is 48 hours.
            int holdDays = LoggerImpl.Instance().Holding_Log_Day;
            int holdHours = holdDays * 24;
            long freeMb = GetHardDiskSpace();
            if (freeMb <= 1024)
            {
                holdDays = 1;
                holdHours = 3;
            }
            else if (freeMb <= 2048)
            {
                holdDays = 1;
                holdHours = 12;
            }
            else if (freeMb < 5120)
            {
                holdDays /= 3;
                holdHours = Math.Max(1, holdDays) * 24;
            }
            else if (freeMb < 10240)
            {
                holdDays /= 2;
                holdHours = Math.Max(1, holdDays) * 24;
            }
            // Integer division can reach 0, as 2/3 does, so the day count for the name cutoff is
            // raised to 1; the hour values already used Math.Max.
            holdDays = Math.Max(1, holdDays);

            // The cutoff is a yyyyMMdd integer, so numeric order matches date order.
            int lastDay = Convert.ToInt32(DateTime.Now.AddDays(-holdDays).ToString("yyyyMMdd"));
            foreach (string file in Directory.EnumerateFiles(logDir))
            {
                // Files written within the hold window are deleted only when their date part in
                // the name is older than the cutoff; older files skip that test. With
                // OnlyRemoveSelf, either kind is deleted only when it is this program's.
                if (!checkLastWriteDate(file, holdHours))
                {
                    string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                    if (parts == null || parts.Length == 0) continue;

                    // For MyApp_Log_<yyyyMMdd>_<HHmm>, the four parts give index 2. An app name
                    // with one extra underscore gives five parts and index 3, which is still the
                    // date. Names with fewer than three parts use the first part.
                    int dateIndex;
                    if (parts.Length < 3) dateIndex = 0;
                    else if (parts.Length == 3) dateIndex = 2;
                    else dateIndex = parts.Length - 2;

                    int day;
                    // A name whose date field isn't an integer, or falls on or after the cutoff,
                    // is kept.
                    if (!int.TryParse(parts[dateIndex], out day) || day >= lastDay) continue;
                    Console.WriteLine("start remove file:" + file + ", day:" + day + ", " + parts[dateIndex] + ", last day:" + lastDay);
                }
                if (LoggerImpl.Instance().OnlyRemoveSelf)
                {
                    // The whole "<app>_Log_" prefix is compared, so an app name with underscores
                    // matches too.
                    if (!Path.GetFileName(file).StartsWith(mAppName + "_Log_", StringComparison.OrdinalIgnoreCase)) continue;
                }

                try
                {
                    // A failed delete, such as a file still held open, is logged and the loop
                    // moves on to the next file.
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("remove file:" + file + ", exception:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the free megabytes on the drive that holds mLogPath, found by comparing drive
        /// names with the path's root while ignoring case. When no ready drive matches or a call
        /// throws, it returns 20480. That is above every band in Remove_old_file, so retention is
        /// not shortened.
        /// </summary>
        public static long GetHardDiskSpace()
        {
            long freeMb = 20480;
            try
            {
                string root = Directory.GetDirectoryRoot(LoggerFactory.mLogPath);
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (!drive.IsReady || string.Compare(drive.Name, root, true) != 0) continue;
                    // Converts bytes to megabytes; for example, 3221225472 bytes gives 3072.
                    freeMb = drive.TotalFreeSpace / 1048576L;
                    Console.WriteLine("drive.Name:" + drive.Name + ", free:" + freeMb + " Mb");
                    break;
                }
            }
            catch
            {
            }
            return freeMb;
        }

        /// <summary>
        /// Returns true when the file was last written at least max_hours ago. Any error returns
        /// false, which sends the file through the date-in-name test instead.
        /// </summary>
        private bool checkLastWriteDate(string file, int max_hours)
        {
            try
            {
                FileInfo info = new FileInfo(file);
                if (DateTime.Now.Subtract(info.LastWriteTime).TotalHours >= max_hours) return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Null messages are ignored. Each line is flushed at once, and any failure, including a
        /// failed open, is printed to the console and that message is dropped.
        /// </summary>
        public override void Write(LogMessage args)
        {
            if (args == null) return;
            try
            {
                openFile();
                _writer.WriteLine(args.DateTimeString + " "
                    + LogLevelHelper.GetSimpleName(args.Level)
                    + " " + args.Tag + " " + args.Value);
                _writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Write file error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lines that pass IsSupportFilter are built into one string and written with one call and
        /// one flush. Null entries are skipped, and a batch with nothing left returns before any
        /// file is opened.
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
            if (sb.Length == 0) return;
            try
            {
                openFile();
                _writer.Write(sb.ToString());
                _writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Write file error:" + ex.ToString());
            }
            finally
            {
                sb.Clear();
                sb = null;
            }
        }

        /// <summary>
        /// Writes msg as a bare line, without a timestamp or level.
        /// </summary>
        public void Write(string msg, string tag, Category msgtype)
        {
            try
            {
                openFile();
                _writer.WriteLine(msg);
                _writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Write file error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Uses the main module's file name without its extension. When that can't be read,
        /// "Unkown" is used instead, so the files start with Unkown_Log_.
        /// </summary>
        public static string GetApplicationName()
        {
            try
            {
                return Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
            }
            catch
            {
                return "Unkown";
            }
        }
    }
}
