/*
 * Appends one timestamped, level-tagged line per call to a per-day file under the application's
 * base directory. Debug, Info and Error differ only in the level text they pass to Write.
 */
using System;
using System.IO;

namespace Nova.LCT.GigabitSystem.Log
{
    /// <summary>
    /// 系统日志：每条日志（时间、级别、内容）追加一行到程序目录下的 Log/yyyy-MM-dd.log
    /// </summary>
    public static class SystemLogCtrl
    {
        private static readonly object _lock = new object();

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            // A single timestamp feeds both the file name and the line text, so an entry written
            // at midnight lands in the file matching its own date.
            DateTime now = DateTime.Now;
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // Holding the lock prevents concurrent callers in this process from interleaving their
            // appends.
            lock (_lock)
            {
                Directory.CreateDirectory(logDir);
                File.AppendAllText(Path.Combine(logDir, now.ToString("yyyy-MM-dd") + ".log"), string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, level, message, Environment.NewLine));
            }
        }
    }
}
