namespace BelsaTra.Utils
{
    /// <summary>
    /// Level of a log line. The code base grew several spellings for the same few levels; each
    /// spelling is an alias of one of the five severities (Error, Warning, Info, Debug, Verbose).
    /// </summary>
    public enum LogLevels
    {
        Error = 1,
        ERROR = Error,
        error = Error,
        Critical = Error,
        logERROR = Error,
        LOG_ERROR = Error,
        LOG_LEVEL_ERROR = Error,
        TORMERA_LOG_LEVEL_ERROR = Error,
        LogLevel_ErrorsExceptions = Error,
        l_ERROR = Error,
        llError = Error,

        Warning = 2,
        WARNING = Warning,
        warning = Warning,
        WARN = Warning,
        Warn = Warning,
        eWarning = Warning,
        logWARN = Warning,
        logWARNING = Warning,
        LOG_WARN = Warning,
        LogLevel_Warning = Warning,

        Info = 3,
        INFO = Info,
        LEVEL_INFO = Info,
        LOG_INFO = Info,
        logINFO = Info,
        logINFO2 = Info,
        IMPORTANT_INFO = Info,
        MORE_INFO = Info,
        NORMALWITHTIME = Info,
        notice = Info,
        PROD = Info,
        LOG_SYSTEM = Info,
        LOG_MESSAGES = Info,
        LogLevel_Notification = Info,
        TORMERA_LOG_LEVEL_DEFAULT = Info,
        eOperationalData = Info,
        logUSERDATA = Info,
        lgEXTERNAL = Info,
        CONNECTION = Info,
        MediaPlayer = Info,
        cleanUp = Info,

        Debug = 4,
        DEBUG = Debug,
        logDEBUG = Debug,
        LOG_DEBUG = Debug,
        L_DEBUG = Debug,
        LogLevel_Debug = Debug,
        LOG_DETAILS = Debug,
        eDebugDetail = Debug,
        L_DIAG = Debug,
        TORMERA_LOG_LEVEL_ENTER = Debug,

        Verbose = 5,
        VERBOSE = Verbose,
        TRACE = Verbose,
        LOG_LEVEL_VERBOSE = Verbose,
        LOG_VERYDEEPTRACE = Verbose,
    }
}
