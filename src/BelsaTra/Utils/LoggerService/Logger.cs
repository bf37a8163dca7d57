namespace BelsaTra.Utils.LoggerService
{
    /// <summary>
    /// Levels of the logger service used by the AirPlay code.
    /// </summary>
    public enum LogLevels
    {
        Critical = BelsaTra.Utils.LogLevels.Error,
        Error = BelsaTra.Utils.LogLevels.Error,
    }

    /// <summary>
    /// Logger service for code that imports only this namespace; it writes into the program log
    /// of BelsaTra.Utils.Logger.
    /// </summary>
    public class Logger
    {
        private static readonly Logger instance = new Logger();

        public static Logger Instance()
        {
            return instance;
        }

        public void WriteLog(LogLevels level, string message)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog((BelsaTra.Utils.LogLevels)level, message);
        }
    }
}
