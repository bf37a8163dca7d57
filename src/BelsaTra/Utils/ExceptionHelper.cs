using System;

namespace BelsaTra.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Runs the action; an exception is written to the log and does not reach the caller.
        /// For work whose failure must not end the calling thread (timers, background syncs).
        /// </summary>
        public static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "Unhandled exception: " + ex);
            }
        }
    }
}
