/*
 * Creates a new Logger for each call; repeated names still share one log4net logger underneath.
 */
using RenbeTo.Beltetix.Logging.Log4NetAdapterInterfaces;

namespace RenbeTo.Beltetix.Logging.Log4NetAdapter
{
    internal class LoggerFactory : ILoggerFactory
    {
        #region Public Functions

        public ILog4NetAdapter GetLogger(string Name)
        {
            return new Logger(Name);
        }

        #endregion
    }
}
