using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// Root of the controller error types; ExceptionHelp rethrows any BaseException unchanged. The
	/// message reads "text at method in location. additionalinfo", leaving out the parts not given.
	/// A return code becomes the HResult.
	/// </summary>
	public abstract class BaseException : Exception
	{
		protected BaseException(string message, Exception innerException, string method, string location, string additionalinfo)
			: base(Compose(message, method, location, additionalinfo), innerException)
		{
			if(innerException != null)
				HResult = innerException.HResult;
		}

		protected BaseException(int retcode, string method, string location, string additionalinfo)
			: base(Compose(string.Format("{0} (0x{1:X8})", (Dcl.ReturnCodeRobAPI)retcode, retcode), method, location, additionalinfo))
		{
			HResult = retcode;
		}

		private static string Compose(string message, string method, string location, string additionalinfo)
		{
			string text = message;
			if(method != null || location != null)
				text += string.Format(" at {0} in {1}", method, location);
			if(additionalinfo != null && additionalinfo.Length > 0)
				text += ". " + additionalinfo;
			return text;
		}
	}

	/// <summary>
	/// An error the caller is expected to handle, such as a rejected request. HResult holds the
	/// controller's return code.
	/// </summary>
	public class GeneralException : BaseException
	{
		public GeneralException(string message)
			: base (message, null, null, null, null)
		{}

		public GeneralException(string message, string method, string location, string additionalinfo)
			: base (message, null, method, location, additionalinfo)
		{}

		public GeneralException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}

		public GeneralException(Exception exception, string method, string location, string additionalinfo)
			: base (exception.Message, exception, method, location, additionalinfo)
		{}

		public virtual string Name
		{
			get { return GetType().FullName; }
		}
	}

	/// <summary>
	/// The typed rejects that ExceptionHelp makes of the reject return codes.
	/// </summary>
	public class RejectException : GeneralException
	{
		public RejectException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	public class MasterRejectException : GeneralException
	{
		public MasterRejectException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	public class ResourceHeldException : GeneralException
	{
		public ResourceHeldException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	public class ModeRejectException : GeneralException
	{
		public ModeRejectException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	public class UasRejectException : GeneralException
	{
		public UasRejectException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	/// <summary>
	/// The controller is in system failure. Like InternalException it is not a GeneralException,
	/// so it passes the callers' GeneralException handlers on to ExceptionHelp, which restarts.
	/// </summary>
	public class SysfailRejectException : BaseException
	{
		public SysfailRejectException(int retcode, string method, string location, string additionalinfo)
			: base (retcode, method, location, additionalinfo)
		{}
	}

	/// <summary>
	/// An error the caller cannot handle: a lost connection, a timeout or an unexpected code.
	/// Reason tells which.
	/// </summary>
	public class InternalException : BaseException
	{
		/// <summary>
		/// CommunicationError and TimeOutExpired are the names the pendant program uses for
		/// ConnectError and Timeout.
		/// </summary>
		public enum ProblemReason
		{
			ConnectError,
			Timeout,
			InconsistentErrors,
			Other,
			CommunicationError = ConnectError,
			TimeOutExpired = Timeout
		}

		private ProblemReason _reason;

		public InternalException(int retcode, string method, string location, string additionalinfo, ProblemReason reason)
			: base (retcode, method, location, additionalinfo)
		{
			_reason = reason;
		}

		public InternalException(string message, string method, string location, string additionalinfo, ProblemReason reason)
			: base (message, null, method, location, additionalinfo)
		{
			_reason = reason;
		}

		public InternalException(Exception exception, string method, string location, string additionalinfo, ProblemReason reason)
			: base (exception.Message, exception, method, location, additionalinfo)
		{
			_reason = reason;
		}

		public ProblemReason Reason
		{
			get { return _reason; }
		}
	}
}
