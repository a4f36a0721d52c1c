using System;
using RenbeTo.Beltetix.Logging.Log4NetAdapterInterfaces;

namespace RenbeTo.Beltetix.Logging
{

    /// <summary>
    /// ILog4NetAdapter implementation.
    /// Provides class logger functionality by wrapping
    /// a log4net logger.
    /// This class can also be used when log4net library is not available(Logging disabled).
    /// </summary>
    internal class LoggerImpl : ILog4NetAdapter, IAXLogger
    {
        /// <summary>
        /// Instance of ILog4NetAdapter
        /// </summary>
        private ILog4NetAdapter log4NetLogger;

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public LoggerImpl()
        {}
        
        /// <summary>
        /// Sets the inner log4net logger
        /// </summary>
        public void SetLog4NetAdapter( ILog4NetAdapter log4NetLogger )
        {
            // The factory calls this right after construction. Passing null is allowed and sends
            // the wrapper back to discarding everything.
            this.log4NetLogger = log4NetLogger;
        }

        #region ILogger Implementation

        #region Check Debug/Info/Warning/Error/Fatal
        public bool IsDebugEnabled()
        {
            // With no adapter every level reports disabled, so callers that follow the
            // IsXxxEnabled guard skip building messages.
            if ( log4NetLogger == null )
                 return false;

            // The level decision is left entirely to the adapter.
            return log4NetLogger.IsDebugEnabled();
        }
        public bool IsInfoEnabled()
        {
            if ( log4NetLogger == null )
                return false;

            return log4NetLogger.IsInfoEnabled();
        }
        public bool IsWarningEnabled( )
        {
            if ( log4NetLogger == null )
                return false;

            return log4NetLogger.IsWarningEnabled();
        }
        public bool IsErrorEnabled()
        {
            if ( log4NetLogger == null )
                return false;

            return log4NetLogger.IsErrorEnabled();
        }
        public bool IsFatalEnabled()
        {
            if ( log4NetLogger == null )
                return false;

            return log4NetLogger.IsFatalEnabled();
        }
        #endregion

        #region Debug/Info/Warning/Error/Fatal logging

        /// <summary>
        /// Debug funtion to log debugging information to the logger.
        /// </summary>
        /// <param name="Message">The debug description</param>
        /// <return>void</return>
        public void Debug ( string Message )
        {
            // Without an adapter the message is dropped silently and no exception reaches the
            // caller. The other level methods follow the same rule.
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Debug( Message );
        }

        /// <summary>
        /// Info function to log informational information to the logger.
        /// </summary>
        /// <param name="Message">The informational description</param>
        /// <return>void</return>
        public void Info ( string Message )
        {
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Info( Message );
        }

        /// <summary>
        /// Warning function to log warnings to the logger.
        /// </summary>
        /// <param name="Message">The warning description</param>
        /// <return>void</return>
        public void Warning ( string Message )
        {
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Warning( Message );
        }

        /// <summary>
        /// Error function to log errors to the logger.
        /// </summary>
        /// <param name="Message">The error description</param>
        /// <return>void</return>
        public void Error ( string Message )
        {
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Error( Message );
        }
		
        /// <summary>
        /// Error function to log errors to the logger.
        /// </summary>
        /// <param name="ex">The exception to log</param>
        /// <return>void</return>
        public void Error ( Exception ex )
        {
            // Sends one message made of ex.ToString(), a CRLF, then ex.StackTrace. ex must be
            // non-null whenever an adapter is set.
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Error( ex.ToString() + "\r\n" + ex.StackTrace);
        }

        /// <summary>
        /// Fatal function to log fatalerrors to the logger.
        /// Use fatal errors sparingly!
        /// </summary>
        /// <param name="Message">The error description</param>
        /// <return>void</return>
        public void Fatal ( string Message )
        {
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Fatal( Message );
        }
		
        /// <summary>
        /// Fatal function to log fatalerrors to the logger.
        /// Use fatal errors sparingly!
        /// </summary>
        /// <param name="ex">The exception to log</param>
        /// <return>void</return>
        public void Fatal ( Exception ex )
        {
            // Uses the same message format as Error(Exception), at Fatal level.
            if ( this.log4NetLogger != null )
                this.log4NetLogger.Fatal( ex.ToString() + "\r\n" + ex.StackTrace);
        }

        #endregion

        #endregion
    }
}
