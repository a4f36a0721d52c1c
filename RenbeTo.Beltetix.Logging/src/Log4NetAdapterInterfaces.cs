namespace RenbeTo.Beltetix.Logging.Log4NetAdapterInterfaces
{
    /// <summary>
    /// The five levels of one adapter logger; LoggerImpl wraps it and the adapter assembly
    /// (Log4NetAdapter.dll, loaded by LoggerFactory) implements it over log4net.
    /// </summary>
    public interface ILog4NetAdapter
    {
        bool IsDebugEnabled();
        bool IsInfoEnabled();
        bool IsWarningEnabled();
        bool IsErrorEnabled();
        bool IsFatalEnabled();

        void Debug(string Message);
        void Info(string Message);
        void Warning(string Message);
        void Error(string Message);
        void Fatal(string Message);
    }

    /// <summary>
    /// Created by reflection from the adapter assembly; hands out one adapter logger per name.
    /// </summary>
    public interface ILoggerFactory
    {
        ILog4NetAdapter GetLogger(string Name);
    }
}
