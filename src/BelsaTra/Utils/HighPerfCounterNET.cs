using System.Collections.Generic;
using System.Diagnostics;

namespace BelsaTra.Utils
{
    /// <summary>
    /// A named stopwatch for timing code. Each Stop adds the measured time to the total of its
    /// name in HpcHelperNET as well.
    /// </summary>
    public class HighPerfCounterNET
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public HighPerfCounterNET(string name)
        {
            this.name = name;
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            long before = stopwatch.ElapsedTicks;
            stopwatch.Stop();
            HpcHelperNET.Add(name, stopwatch.ElapsedTicks - before);
        }

        /// <summary>
        /// Milliseconds measured between all Start and Stop calls of this counter.
        /// </summary>
        public double TotalMillis()
        {
            return stopwatch.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Totals of all HighPerfCounterNET measurements by counter name.
    /// </summary>
    public static class HpcHelperNET
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, long> totalTicks = new Dictionary<string, long>();

        internal static void Add(string name, long ticks)
        {
            lock (sync)
            {
                long total;
                totalTicks.TryGetValue(name, out total);
                totalTicks[name] = total + ticks;
            }
        }

        /// <summary>
        /// Writes the totals to the log and starts counting from zero.
        /// </summary>
        public static void ResetHpcs()
        {
            lock (sync)
            {
                foreach (var pair in totalTicks)
                {
                    Logger.Instance().WriteLog(LogLevels.Debug, string.Format("HPC {0}: {1:F1} ms", pair.Key, pair.Value * 1000.0 / Stopwatch.Frequency));
                }
                totalTicks.Clear();
            }
        }
    }
}
