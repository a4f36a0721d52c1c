/*
 * Wraps one named log4net logger behind the ILog4NetAdapter interface, passing level checks and
 * messages straight through; Warning maps to log4net's Warn. Building a Logger goes through
 * Log4NetSingleton.Instance, so log4net is configured before the first logger exists.
 */
using log4net;
using RenbeTo.Beltetix.Logging.Log4NetAdapterInterfaces;

namespace RenbeTo.Beltetix.Logging.Log4NetAdapter
{
    class Logger : ILog4NetAdapter
    {
        #region Private Members

        private ILog log4netLogger;

        #endregion

        #region Public Members

        public Logger(string Name)
        {
            // log4net returns the same logger for the same name, so several Logger objects with
            // one name share level and appenders.
            log4netLogger = Log4NetSingleton.Instance.GetLogger(Name);
        }

        /// <summary>
        /// Check this before building a costly message, because Debug alone would still pay for the
        /// string.
        /// </summary>
        public bool IsDebugEnabled()
        {
            return log4netLogger.IsDebugEnabled;
        }

        public bool IsInfoEnabled()
        {
            return log4netLogger.IsInfoEnabled;
        }

        public bool IsWarningEnabled()
        {
            return log4netLogger.IsWarnEnabled;
        }

        public bool IsErrorEnabled()
        {
            return log4netLogger.IsErrorEnabled;
        }

        public bool IsFatalEnabled()
        {
            return log4netLogger.IsFatalEnabled;
        }

        public void Debug(string Message)
        {
            log4netLogger.Debug(Message);
        }

        public void Info(string Message)
        {
            log4netLogger.Info(Message);
        }

        public void Warning(string Message)
        {
            log4netLogger.Warn(Message);
        }

        public void Error(string Message)
        {
            log4netLogger.Error(Message);
        }

        public void Fatal(string Message)
        {
            log4netLogger.Fatal(Message);
        }

        #endregion
    }
}
