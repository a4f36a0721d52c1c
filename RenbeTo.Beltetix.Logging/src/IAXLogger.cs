using System;

namespace RenbeTo.Beltetix.Logging
{
    /// <summary>
    /// The functions IsXXXXEnabled exist to prevent the construction
    /// of log strings, which are then discarded,
    /// because the logging is disabled.
    /// Use always a construct like the following to debug/log/inform  a value 
    /// <code>
    /// if ( IAXLogger.IsDebugEnabled ( ) == true )
    /// {   
    ///     IAXLogger.Debug ( "Event 'XYZ' occurred. Value 'ABC' is: " + value.ToString ( ) );
    /// }
    /// </code>
    /// </summary>
    public interface IAXLogger
    {
        #region Check Debug/Info/Warning/Error/Fatal loggingstate
        /// <summary>
        /// Check, whether the logger has set its level to Debug
        /// </summary>
        /// <returns>bool</returns>
        bool IsDebugEnabled ( );
        /// <summary>
        /// Check, whether the logger has set its level to Info
        /// </summary>
        /// <returns>bool</returns>
        bool IsInfoEnabled ( );
        /// <summary>
        /// Check, whether the logger has set its level to Warning
        /// </summary>
        /// <returns>bool</returns>
        bool IsWarningEnabled ( );
        /// <summary>
        /// Check, whether the logger has set its level to Error
        /// </summary>
        /// <returns>bool</returns>
        bool IsErrorEnabled ( );
        /// <summary>
        /// Check, whether the logger has set its level to Fatal
        /// </summary>
        /// <returns>bool</returns>
        bool IsFatalEnabled ( );
        #endregion

        #region Debug/Info/Warning/Error/Fatal logging
        /// <summary>
        /// Debug funtion to log debugging information to the logger.
        /// </summary>
        /// <param name="Message">The debug description</param>
        /// <return>void</return>
        void Debug ( string Message );

        /// <summary>
        /// Info function to log informational information to the logger.
        /// </summary>
        /// <param name="Message">The informational description</param>
        /// <return>void</return>
        void Info ( string Message );

        /// <summary>
        /// Warning function to log warnings to the logger.
        /// </summary>
        /// <param name="Message">The warning description</param>
        /// <return>void</return>
        void Warning ( string Message );

        /// <summary>
        /// Error function to log errors to the logger.
        /// </summary>
        /// <param name="Message">The error description</param>
        /// <return>void</return>
        void Error ( string Message );
		
        /// <summary>
        /// Error function to log errors to the logger.
        /// </summary>
        /// <param name="ex">The exception to log</param>
        /// <return>void</return>
        void Error ( Exception ex );

        /// <summary>
        /// Fatal function to log fatalerrors to the logger.
        /// Use fatal errors sparingly!
        /// </summary>
        /// <param name="Message">The error description</param>
        /// <return>void</return>
        void Fatal ( string Message );
		
        /// <summary>
        /// Fatal function to log fatalerrors to the logger.
        /// Use fatal errors sparingly!
        /// </summary>
        /// <param name="ex">The exception to log</param>
        /// <return>void</return>
        void Fatal ( Exception ex );

        #endregion
    }
}
