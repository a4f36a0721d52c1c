/*
 * Exposes logging to COM clients by forwarding each ISimpleLogger call to an IAXLogger from
 * LoggerFactory. The inner logger is created lazily on first use, under the name in _loggerName,
 * which defaults to "COMLogger". Init replaces the name and fetches a new logger at once, so
 * messages logged before Init go to the default logger and later ones to the named one.
 */
using System;
using System.Runtime.InteropServices;

namespace RenbeTo.Beltetix.Logging
{
    [
       ClassInterface(ClassInterfaceType.None),
       Guid("0100FFC8-2409-43F1-8BAC-7D0643B6159E"),
       ProgId("PNC.Logging.SimpleLogger.7")
    ]
    [ComVisible(true)]
    public class SimpleLogger : ISimpleLogger
    {
        /// <summary>
        /// Null until the first call or Init; every member checks it and creates it, so members may
        /// be called in any order.
        /// </summary>
        private IAXLogger _logger = null;
        /// <summary>
        /// Read only when a logger is created, so a new name takes effect only through Init.
        /// </summary>
        private string _loggerName = "COMLogger";

        #region ISimpleLogger members
        public SimpleLogger() { }

        public void Info(string sMessage)
        {
            if (_logger == null)
                _logger = LoggerFactory.GetLogger(_loggerName);

            // If LoggerFactory loaded no adapter, the returned logger silently drops the message.
            _logger.Info(sMessage);
        }

        public void Error(string sMessage)
        {
            if (_logger == null)
                _logger = LoggerFactory.GetLogger(_loggerName);

            _logger.Error(sMessage);
        }

        public void Warn(string sMessage)
        {
            if (_logger == null)
                _logger = LoggerFactory.GetLogger(_loggerName);

            // Warn maps onto IAXLogger.Warning.
            _logger.Warning(sMessage);
        }

        public void Debug(string sMessage)
        {
            if (_logger == null)
                _logger = LoggerFactory.GetLogger(_loggerName);

            _logger.Debug(sMessage);
        }

        public void Init(string sApplicationName)
        {
            _loggerName = sApplicationName;
            // Fetches a fresh logger even if one already exists, so that the new name applies.
            _logger = LoggerFactory.GetLogger(_loggerName);
        }

        public int IsDebugEnabled
        {
            get{
                if (_logger == null)
                    _logger = LoggerFactory.GetLogger(_loggerName);

                // Convert.ToInt32 turns true into 1 and false into 0; with no adapter every level
                // check yields 0.
                return Convert.ToInt32(_logger.IsDebugEnabled());
            }
        }

        public int IsInfoEnabled
        {
            get{
                if (_logger == null)
                    _logger = LoggerFactory.GetLogger(_loggerName);

                return Convert.ToInt32(_logger.IsInfoEnabled());
            }
        }

        public int IsWarnEnabled
        {
            get{
                if (_logger == null)
                    _logger = LoggerFactory.GetLogger(_loggerName);

                return Convert.ToInt32(_logger.IsWarningEnabled());
            }
        }

        public int IsErrorEnabled
        {
            get{
                if (_logger == null)
                    _logger = LoggerFactory.GetLogger(_loggerName);

                return Convert.ToInt32(_logger.IsErrorEnabled());
            }
        }

        public int IsFatalEnabled
        {
            get{
                if (_logger == null)
                    _logger = LoggerFactory.GetLogger(_loggerName);

                return Convert.ToInt32(_logger.IsFatalEnabled());
            }
        }

        public void Fatal(string sMessage)
        {
            if (_logger == null)
                _logger = LoggerFactory.GetLogger(_loggerName);

            _logger.Fatal(sMessage);
        }

        /// <summary>
        /// Accepts the context and stores nothing.
        /// </summary>
        public void PushContext(string sContext)
        {
            // Not supported yet
        }

        /// <summary>
        /// Has no stack to pop, so calls need not match PushContext.
        /// </summary>
        public void PopContext()
        {
            // Not supported yet
        }
        #endregion

    }
}
