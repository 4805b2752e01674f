/*
 * Writes leveled log lines to a text file. Each public method prefixes a severity tag and the
 * local time, then checks the shared static LogLevel. Accepted lines go to LogToFile.
 */
using System;
using System.IO;

namespace BasicHttpServerFramework
{
	public static class BasicLogger
	{
		public enum LoggerLevel
		{
			All,
			WarningAndErrors,
			Errors,
			Nothing
		}

        public static string LogFilePath = "server_log.txt";

        /// <summary>
        /// Left unset, it takes the enum default All, so every level is written.
        /// </summary>
        public static LoggerLevel LogLevel;

        public static void LogInfo(string message)
        {
            if(LogLevel == LoggerLevel.All)
            {
                LogToFile($"[INFO] {DateTime.Now}: {message}");
            }
        }

        public static void LogWarning(string message)
        {
            if (LogLevel == LoggerLevel.All || LogLevel == LoggerLevel.WarningAndErrors)
            {
                LogToFile($"[WARNING] {DateTime.Now}: {message}");
            }
        }

        public static void LogError(string message)
        {
            if(LogLevel != LoggerLevel.Nothing)
            {
                LogToFile($"[ERROR] {DateTime.Now}: {message}");
            }
        }


        private static void LogToFile(string logMessage)
        {
            // Opens LogFilePath in append mode on each call, so earlier lines are kept.
            using (StreamWriter writer = new StreamWriter(LogFilePath, true))
            {
                writer.WriteLine(logMessage);
                writer.Close();
            }
        }
    }
}
