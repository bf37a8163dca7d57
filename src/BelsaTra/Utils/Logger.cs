using System;
using System.Globalization;
using System.IO;
using log4net;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Writes the program's log: one line per call with time, level and area into Tormera.log in
    /// the user's application-data folder. The named log4net loggers are for the areas that log
    /// through log4net.
    /// </summary>
    public class Logger
    {
        private static readonly Logger instance = new Logger(Path.Combine(GenUtils.GetUserDataDir(), "Logs", "Tormera.log"));

        public static readonly ILog licenseManagerLog = LogManager.GetLogger("LicenseManager");
        public static readonly ILog qaRadioLog = LogManager.GetLogger("QA.Radio");
        public static readonly ILog qaBroadcastStreamLog = LogManager.GetLogger("QA.BroadcastStream");

        private readonly object sync = new object();
        private readonly string filePath;

        public Logger(string filePath)
        {
            this.filePath = filePath;
        }

        public static Logger Instance()
        {
            return instance;
        }

        public void WriteLog(LogLevels level, string message)
        {
            Write(level, null, message);
        }

        public void DialogAPILog(LogLevels level, string message)
        {
            Write(level, "DialogAPI", message);
        }

        public void TormeraNotifierLog(LogLevels level, string message)
        {
            Write(level, "TormeraNotifier", message);
        }

        private void Write(LogLevels level, string area, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                DateTime.Now, LevelName(level), area == null ? "" : area + ": ", message);
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.AppendAllText(filePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped; logging must not break the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private static string LevelName(LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Error: return "ERROR";
                case LogLevels.Warning: return "WARN";
                case LogLevels.Info: return "INFO";
                case LogLevels.Debug: return "DEBUG";
                default: return "VERBOSE";
            }
        }
    }
}
