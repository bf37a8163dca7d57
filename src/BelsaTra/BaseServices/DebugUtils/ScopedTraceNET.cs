using System;
using System.Diagnostics;
using BelsaTra.Utils;

namespace BelsaTra.BaseServices.DebugUtils
{
    /// <summary>
    /// Traces a scope: writes "enter" when created and "leave" with the elapsed time when
    /// disposed, at the verbose log level. Used with a using block.
    /// </summary>
    public class ScopedTraceNET : IDisposable
    {
        private readonly string scopeName;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public ScopedTraceNET(string scopeName)
        {
            this.scopeName = scopeName;
            Logger.Instance().WriteLog(LogLevels.Verbose, "enter " + scopeName);
        }

        public void Dispose()
        {
            Logger.Instance().WriteLog(LogLevels.Verbose, string.Format("leave {0} ({1} ms)", scopeName, stopwatch.ElapsedMilliseconds));
        }
    }
}
