using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BrowserData
{
    /// <summary>
    /// File, time and logging helpers of the browser cleaners. Everything logged goes to the
    /// program's log, the clean log of a cleaning run.
    /// </summary>
    public static class FileHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static void Exception(string message, Exception e)
        {
            FileLogger.LogFormatted(WDLogLevel.ll_Error, "{0}: {1}", message, e.Message);
        }

        public static void Exception(Exception e)
        {
            FileLogger.LogException(e);
        }

        public static void Exception(string message)
        {
            FileLogger.LogFormatted(WDLogLevel.ll_Error, message, new object[0]);
        }

        public static void Log(params object[] items)
        {
            foreach (object item in items)
            {
                if (item is Exception)
                {
                    LogWarning((Exception)item);
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "{0}", item);
                }
            }
        }

        /// <summary>An expected failure, such as a missing or locked file: one line naming it.</summary>
        public static void LogWarning(Exception e)
        {
            FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Browser data not cleaned: {0}", e.Message);
        }

        public static void LogError(Exception e)
        {
            FileLogger.LogException(e);
        }

        public static IntPtr Alloc(int size)
        {
            return Marshal.AllocCoTaskMem(size);
        }

        public static void Free(IntPtr memory)
        {
            Marshal.FreeCoTaskMem(memory);
        }

        public static bool Test(int value, int flag)
        {
            return (value & flag) == flag;
        }

        /// <summary>True when another handle holds the file open, as a running browser does.</summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static bool IsCancelled()
        {
            return WorkInstance.EmergencyStop != null && WorkInstance.EmergencyStop.Flag;
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public static string[] ReadLines(string path, bool dropEmpty)
        {
            return SplitLines(ReadAllText(path), dropEmpty);
        }

        public static string[] SplitLines(string text, bool dropEmpty)
        {
            return text.Replace("\r\n", "\n").Split(new char[] { '\n', '\r' }, dropEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        public static DateTime FromUnixTime(double seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        public static int ToUnixTime(DateTime time)
        {
            return (int)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        public static DateTime FromFileTime(long fileTime)
        {
            return DateTime.FromFileTimeUtc(fileTime);
        }
    }
}
