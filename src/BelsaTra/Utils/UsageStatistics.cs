using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Usage counters and values of the program, by key. Every change is written to
    /// usagestats.txt (key=value lines) in the user's data folder, so the values add up across
    /// sessions.
    /// </summary>
    public static class UsageStatistics
    {
        private static readonly object sync = new object();
        private static readonly string filePath = Path.Combine(GenUtils.GetUserDataDir(), "usagestats.txt");
        private static Dictionary<string, string> values;

        /// <summary>
        /// Sets the value of the key.
        /// </summary>
        public static void Report(string key, string value)
        {
            Change(key, old => value ?? "");
        }

        /// <summary>
        /// Appends the text to the value of the key.
        /// </summary>
        public static void AppendReport(string key, string value)
        {
            Change(key, old => old + value);
        }

        /// <summary>
        /// Adds the amount to the counter of the key.
        /// </summary>
        public static void IncrementReport(string key, int amount)
        {
            Change(key, old => (ParseLong(old) + amount).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Adds one sample to the aggregate of the key, kept as "count;sum;min;max".
        /// </summary>
        public static void ReportAggregateValue(string key, int value)
        {
            Change(key, old =>
            {
                string[] parts = (old ?? "").Split(';');
                if (parts.Length != 4)
                {
                    return string.Format(CultureInfo.InvariantCulture, "1;{0};{0};{0}", value);
                }
                long count = ParseLong(parts[0]) + 1;
                long sum = ParseLong(parts[1]) + value;
                long min = Math.Min(ParseLong(parts[2]), value);
                long max = Math.Max(ParseLong(parts[3]), value);
                return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", count, sum, min, max);
            });
        }

        private static void Change(string key, Func<string, string> update)
        {
            lock (sync)
            {
                if (values == null)
                {
                    values = Load();
                }
                string old;
                values.TryGetValue(key, out old);
                values[key] = update(old ?? "");
                Save();
            }
        }

        private static long ParseLong(string text)
        {
            long value;
            long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        private static Dictionary<string, string> Load()
        {
            var result = new Dictionary<string, string>();
            if (File.Exists(filePath))
            {
                foreach (string line in File.ReadAllLines(filePath))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        result[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
            return result;
        }

        private static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllLines(filePath, values.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value.Replace("\r", " ").Replace("\n", " ")));
            }
            catch (IOException ex)
            {
                Logger.Instance().WriteLog(LogLevels.Warning, "UsageStatistics: cannot write " + filePath + ": " + ex.Message);
            }
        }
    }
}
