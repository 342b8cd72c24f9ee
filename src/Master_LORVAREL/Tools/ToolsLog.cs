/*
 * Appends timestamped lines to log.txt under pathToLogFile, one tab-separated line per call:
 * ISO-8601 round-trip time, the bracketed section name, then the text. A Mutex makes threads write
 * one at a time, and the severity helpers only fix the section name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Master_LORVAREL.Tools
{
    internal class ToolsLog
    {
        private static Mutex mutexLog = new Mutex();
        /// <summary>
        /// Prefix placed directly before "log.txt", so it needs a trailing separator; when empty,
        /// the file is in the working directory.
        /// </summary>
        public static string pathToLogFile = "";

        
        /// <summary>
        /// Запись данных в файл log.txt
        /// </summary>
        /// <param name="chapter">Раздел записи</param>
        /// <param name="data">Данные</param>
        public static void Log(string chapter, string data)
        {
            mutexLog.WaitOne();
            try
            {
                // Write errors are swallowed, so logging never throws to the caller.
                File.AppendAllText(pathToLogFile + "log.txt",
                    DateTime.Now.ToString("o") + "\t[" + chapter + "]\t" + data + "\n");
            }
            catch
            {
            }

            mutexLog.ReleaseMutex();
        }
        
        public static void Log(string data) { Log("INFO", data); }
        public static void LogFatal(string data) { Log("FATAL", data); }
        
        public static void LogWarning(string data) { Log("WARNING", data); }
        
        public static void LogError(string data) { Log("ERROR", data); }
    }
}
