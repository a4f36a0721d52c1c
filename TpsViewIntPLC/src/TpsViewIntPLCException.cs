namespace TpsViewIntPLC {
    using System;

    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

    /// <summary>
    /// An exception that represents the case, where the predefined I/O Unit or Signals
    /// do not exist.
    /// </summary>
    class InvalidSignalException : Exception {

        /// <summary>
        /// Kept so that the catch blocks in TpsViewIntPLC can name the offending signal in their
        /// messages.
        /// </summary>
        private SignalType _signalType;
        private string _signalName;

        /// <summary>
        /// Initializes a new instance of the InvalidSignalException.
        /// </summary>
        /// <param name="signalType">The invalid signal type.</param>
        /// <param name="signalName">The invalid signal name.</param>
        public InvalidSignalException(SignalType signalType, string signalName) {
            // The base message is left at its default. Callers read SignalName rather than
            // Message.
            this._signalType = signalType;
            this._signalName = signalName;
        }

        /// <summary>
        /// Gets the signal type of the undefined signal.
        /// </summary>
        public SignalType SignalType { get { return this._signalType; } }

        /// <summary>
        /// Gets the signal name of the undefined signal.
        /// </summary>
        public string SignalName { get { return this._signalName; } }
    }

    /// <summary>
    /// An exception thrown due to an internal error.
    /// </summary>
    class InternalException : Exception {

        /// <summary>
        /// Initializes a new instance of the InternalException with the message as well as the
        /// message from the inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InternalException(string message, Exception innerException) :
            base(message + ", " + innerException.Message, innerException) {
        }
    }
}
