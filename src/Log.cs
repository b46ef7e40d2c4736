/*
 * Appends timestamped messages, along with any exception's message and stack trace, to a text file
 * in the app data folder. Each level method drops its message when the static LogLevel is set
 * above that level, and otherwise passes it to WriteLog. One lock object serializes appending,
 * reading and deleting the file within the process, so GetLogContent and ClearLogs never run
 * during a write.
 */
using System.IO;

namespace ClassTracker
{
    public class Log
    {
        private static readonly string LogPath = Path.Combine(FileSystem.AppDataDirectory, "logs.txt");
        private static readonly object Lock = new();

        // LogLevel property to control the logging level
        public static LogLevel LogLevel { get; set; } = LogLevel.Error;

        /// <summary>
        /// Never throws on a failed write; the message is simply lost.
        /// </summary>
        public static void WriteLog(string level, string message, Exception ex = null)
        {
            string logMessage = $"[{DateTime.Now:yyy-MM-dd HH:mm:ss}] [{level}] {message}";
            if (ex != null)
            {
                logMessage += $"\nException: {ex.Message}\nStackTrace: {ex.StackTrace}";
            }

            lock (Lock)
            {
                try
                {
                    File.AppendAllText(LogPath, logMessage + Environment.NewLine);
                }
                catch (Exception)
                {
                    //I don't want to do anything here but an empty catch block gets flagged
                }
            }
        }

        public static string GetLogContent()
        {
            lock (Lock)
            {
                // A missing file yields the placeholder text, while an existing but empty file
                // yields an empty string.
                return File.Exists(LogPath) ? File.ReadAllText(LogPath) : "Log file is empty.";
            }
        }

        public static void ClearLogs()
        {
            lock (Lock)
            {
                if (File.Exists(LogPath))
                {
                    // The next WriteLog recreates the file, because AppendAllText creates it when
                    // it is absent.
                    File.Delete(LogPath);
                }
            }
        }

        public static void Debug(string message)
        {
            // A message passes only when LogLevel compares at or below its level, so which levels
            // are written depends on the order of the LogLevel enum.
            if (LogLevel > LogLevel.Debug) return;
            WriteLog("DEBUG", message);
        }

        public static void Info(string message)
        {
            if (LogLevel > LogLevel.Info) return;
            WriteLog("INFO", message);
        }

        public static void Fatal(string message, Exception ex = null)
        {
            if (LogLevel > LogLevel.Fatal) return;
            WriteLog("FATAL", message, ex);
        }

        public static void Error(string message, Exception ex = null)
        {
            if (LogLevel > LogLevel.Error) return;
            WriteLog("ERROR", message, ex);
        }

        public static void Warning(string message)
        {
            if (LogLevel > LogLevel.Warning) return;
            WriteLog("WARNING", message);
        }
    }
}
