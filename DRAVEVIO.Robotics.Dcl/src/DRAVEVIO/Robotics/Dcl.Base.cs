using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// Controller error type for URL problems. It adds nothing to GeneralException except the fixed
	/// Name, so each constructor only forwards to the matching base constructor.
	/// </summary>
	public class InvalidUrlException : GeneralException
	{
		public InvalidUrlException(string message, string method, string location, string additionalinfo) 
			: base (message, method, location, additionalinfo)
		{}

		public InvalidUrlException(int retcode, string method, string location, string additionalinfo) 
			: base (retcode, method, location, additionalinfo)
		{}

		public InvalidUrlException (Exception exception, string method, string location, string additionalinfo) 
			: base (exception, method, location, additionalinfo)
		{}

		/// <summary>
		/// Returns the fully qualified type name as a constant, so moving or renaming the class
		/// does not change what Name reports.
		/// </summary>
		public override string Name
		{
			get { return "DRAVEVIO.Robotics.InvalidUrlException"; }
		}
	}

	/// <summary>
	/// Follows the same pattern as InvalidUrlException, for configuration value errors. Only Name
	/// differs from GeneralException.
	/// </summary>
	public class CfgValueException : GeneralException
	{
		public CfgValueException(string message, string method, string location, string additionalinfo) 
			: base (message, method, location, additionalinfo)
		{}

		public CfgValueException(int retcode, string method, string location, string additionalinfo) 
			: base (retcode, method, location, additionalinfo)
		{}

		public CfgValueException (Exception exception, string method, string location, string additionalinfo) 
			: base (exception, method, location, additionalinfo)
		{}

		public override string Name
		{
			get { return "DRAVEVIO.Robotics.CfgValueException"; }
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Static helper with several jobs: it turns controller return codes and caught exceptions into
	/// typed exceptions, traces them, raises ExceptionMessage, and restarts the pendant through
	/// AdtInit followed by AdtReset.
	/// </summary>
	public class ExceptionHelp
	{
#region ENUMERATIONS
		/// <summary>
		/// Decides what GenerateException does with a return code that is neither expected nor one
		/// of the connection, timeout or sysfail codes. Unexpected2General sends it through the
		/// typed reject mapping. Unexpected2Internal throws InternalException with reason
		/// InconsistentErrors.
		/// </summary>
		public enum ConversionRuleFromHRes2Exception
		{
			Unexpected2Internal,
			Unexpected2General,
			// The names of the ConversionRule setting: CheckOutStatus is the strict rule, Default
			// the rule that ConversionRule starts with.
			CheckOutStatus = Unexpected2Internal,
			Default = Unexpected2General
		}

		/// <summary>
		/// Carried only by MessageBoxCallbackState below.
		/// </summary>
		private enum MessageBoxReason
		{
			TimeoutRestartQuestion,
			DisplayDebugInfoBeforeRestartQuestion,
			RestartReasonMessage
		}

		/// <summary>
		/// Bit flags for DisplayLevel. Each is tested with a bitwise AND, so combine them with OR.
		/// Example: 2 | 4 = 6 shows General and Internal exceptions and nothing else.
		/// </summary>
		public const int DisplayUnhandledTrace = 1; 
		public const int DisplayGeneralException = 2; 
		public const int DisplayInternalException = 4; 
		public const int DisplayConnectionException = 8; 
		public const int DisplaySysfailRejectException = 16; 
		public const int DisplayTimeoutException = 32; 
		public const int DisplaySystemException = 64; 

		/// <summary>
		/// Measured in bytes and compared with the drop that GC.GetTotalMemory reports around a
		/// forced collection. A drop above 1,000,000 bytes counts as recovered.
		/// </summary>
		private const long _OUTOFMEM_MIN_COLLECT = 1000000;
#endregion


#region MEMBER_VARIABLES
		private static Thread _restartMessageThread=null;
		/// <summary>
		/// Read by the restart thread after it wakes. Terminate sets it before signalling, so the
		/// thread returns without resetting the pendant.
		/// </summary>
		private static bool _terminate=false;

		/// <summary>
		/// One Set releases the waiting restart thread once. The event stays signalled until a
		/// waiter takes it, so a Set made before the thread reaches WaitOne is not lost.
		/// </summary>
		private static AutoResetEvent _restartEvent=null;
		private static ConversionRuleFromHRes2Exception _conversionRule = ConversionRuleFromHRes2Exception.Unexpected2General;

		/// <summary>
		/// Zero means no Display flag is set. The timeout path and the first sysfail path in
		/// HandleException still raise ExceptionMessage whatever this value is.
		/// </summary>
		private static int _displayLevel = 0;
#endregion


#region NATIVE_METHODS
		/// <summary>
		/// Every restart path in this class calls AdtInit and then AdtReset, in that order.
		/// </summary>
		[DllImport("KetopAPI.dll", EntryPoint = "KtpReset")]
		private static extern byte AdtReset();

		[DllImport("KetopAPI.dll", EntryPoint = "KtpAPIInit")]
		private static extern byte AdtInit();
#endregion


#region CONTRUCTORS
		/// <summary>
		/// Runs before the first use of ExceptionHelp, so the restart thread exists before any
		/// handler can call Set on the event.
		/// </summary>
		static ExceptionHelp()
		{
			_restartEvent = new AutoResetEvent(false);
			// A new Thread is a foreground thread by default, so the process cannot exit while
			// this thread waits. Terminate releases it.
			_restartMessageThread = new Thread(new ThreadStart(_restartMessageThreadHandler));
			_restartMessageThread.Name = "RestartMsgWait";
			_restartMessageThread.Start();

			_lockDelegate = new object();
		}
#endregion


#region CALLBACK_MESSAGE_TO_USER

		/// <summary>
		/// When exception is null, message and title carry trace text and isExceptionCallstack is
		/// true. When the callback stands in for a rethrow, exception holds the exception itself
		/// and message and title are null.
		/// </summary>
		public delegate void ExceptionMessageHandler(Exception exception, string message, string title, bool requiresRestart, bool isExceptionCallstack);   
		/** 
		* @ingroup TAFDclBase
		* @brief Informs where an error has occured (and which kind of error) and if it is required to restart the FlexPendant.The FlexPendant can ignore this request.
		* 
		* @param [in] message Exception message.
		* @param [in] title Exception title.
		* @param [in] requiresRestart If true, requires that the application be restarted. However it can be ignored for test/validation purpose.
		 */

		public static event ExceptionMessageHandler ExceptionMessage;  
		private static Object _lockDelegate;

		/**
		* @brief Execution of ExceptionMessage delegate.
		* @param exception Exception which will be passed to the event receiver
		* @param message Message which will be passed to the event receiver
		* @param title Title which will be passed to the event receiver
		*/
		//-----------------------------------------------------------------------------
		private static void DelegateExceptionMessage(Exception exception, string message, string title, 
			bool requiresRestart, bool isExceptionCallstack)
		{
			// Exceptions from subscribers are traced and dropped, so error reporting never throws
			// into the code that is handling an error.
			try 
			{
				if(ExceptionMessage != null)
					ExceptionMessage(exception, message, title, requiresRestart, isExceptionCallstack);
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in Dcl.Base::DelegateExceptionMessage. {0}.\n", e.ToString());
			}
		}
#endregion


#region RESTART_THREAD

		/**
		* @brief Terminates the thread handling restart request to application.
		*/
		//-----------------------------------------------------------------------------
		public static void Terminate()
		{
			// The flag is set before the event, so the woken thread sees it and returns without
			// resetting.
			_terminate = true;
			if(_restartEvent != null)
				_restartEvent.Set();
		}
#endregion


#region PROPERTIES
		/**
		* @brief returns the conversion rule which is used in GenerateException to decide the type of input data
		*/
		//-----------------------------------------------------------------------------
		public static ConversionRuleFromHRes2Exception ConversionRule
		{
			// Read by both the return-code and the exception-based GenerateException overloads.
			get {return _conversionRule;}
			set {_conversionRule = value;}
		}

		/**
		* @brief returns the display level which was used for callback the ExceptionMessage.
		*/
		//-----------------------------------------------------------------------------
		public static int DisplayLevel
		{
			// Bitmask built from the Display constants.
			get {return _displayLevel;}
			set {_displayLevel = value;}
		}
#endregion


#region GENERATE_EXCEPTION
		/**
		* @brief contatenates multiple strings and obtains a common log output structure.
		* @param ... Supports variable number of arguments.
		* @return Returns a concatenated string.
		*/
		//-----------------------------------------------------------------------------
		private static string MergeAdditionalInfoParams(params string[] additionalInfo)
		{
			// A null or empty array gives string.Empty. A single element is returned as it is, so
			// the result can be null and callers check for that. Several elements are joined with
			// no separator, and null and empty entries are written by name: {"a", null, ""} gives
			// "anullstring.Empty".
			try
			{
				if(additionalInfo != null && additionalInfo.Length > 0)
				{
					if(additionalInfo.Length == 1)
						return additionalInfo[0];
					else
					{
						StringBuilder temp = new StringBuilder();
						for(int Index =0;Index<additionalInfo.Length;Index++)
						{
							if(additionalInfo[Index] == null)
								temp.Append("null");
							else if(additionalInfo[Index] == string.Empty)
								temp.Append("string.Empty");
							else
								temp.Append(additionalInfo[Index]);
						}
						return temp.ToString();
					}
				}
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in Dcl.Base::MergeAdditionalInfoParams. {0}\n", e.ToString());
				// Returns a fixed text so that a tracing failure never escapes to the caller.
				return "Additional Info Trace Failure";
			}
			return string.Empty;
		}

		/**
		* @brief generate an appropriate exception based on hResult.
		* @param objStr Provides where the conversion rule generate function has been called.
		* @param method  Provides where the conversion rule generate function (in a specified object) was called.
		* @param hRes Which error occured.
		* @param info message.
		*	such methods is GeneralException and therefore Internal exception is convenient.
		*/
		//-----------------------------------------------------------------------------
		private static void GenerateExceptionBasedOnHResult(string objStr, string method, ReturnCodeRobAPI hRes, string info)
		{
			// Always throws. The five reject codes get their own types, and every other code,
			// success codes included, becomes GeneralException. Arguments are passed as code,
			// method, then objStr as the location, then info.
			if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_REJECT)
				throw new RejectException((int)hRes, method, objStr, info);
			else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT)
				throw new MasterRejectException((int)hRes, method, objStr, info);
			else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_RESOURCE_HELD)
				throw new ResourceHeldException((int)hRes, method, objStr, info);
			else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_MODE_REJECT)
				throw new ModeRejectException((int)hRes, method, objStr, info);
			else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT)
				throw new UasRejectException((int)hRes, method, objStr, info);

			// All generalized errors.
			else
				throw new GeneralException((int)hRes, method, objStr, info);
		}

		/**
		* @brief generate a managed exception if the error is expected.
		* @param objStr string value.
		* @param method Place in which the generate exception occured when originally in GeneralException.
		* @param hRes Which error occured.
		* @param expectedErrors What kind of error.
		* @param additionalinfo Uses to build message.
		* @param lastErrorDesc Last error which occured.
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, 
			ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc, params string[] additionalinfo)
		{
			// Never returns normally, because every branch below throws. Call it only after hRes
			// has been found to be a failure.
			bool expected = false;
			string addInfo;

			// lastErrorDesc comes first, and the merged extra info is appended to it with no
			// separator.
			if(lastErrorDesc==null) 
				addInfo = string.Empty;
			else
				addInfo = lastErrorDesc;

			if(additionalinfo!=null)
				addInfo += MergeAdditionalInfoParams(additionalinfo);

			// The "null" placeholder keeps a method name in every thrown exception.
			if(method==null) 
				method = "null";

			// Are these actually expected errors?
			if(expectedErrors != null)
			{
				// A null or empty expectedErrors list marks nothing as expected.
				foreach(ReturnCodeRobAPI expRes in expectedErrors)
				{
					if(hRes == expRes)
					{
						expected = true;
						break;
					}
				}
			}

			// Generate managed exceptions for expected errors (Not interesting by normal users).
			if(expected)
			{
				// Expected codes skip all the special handling below, whatever the conversion
				// rule. Listing a connection or timeout code as expected therefore gives
				// GeneralException with no reset. Listing SYS_CTRL_E_SYSFAIL_REJECT as expected
				// gives GeneralException, not SysfailRejectException.
				GenerateExceptionBasedOnHResult(objStr, method, hRes, addInfo);
			}
			// Continue with special managed exception conversion.
			else
			{
				// CONNECTION PROBLEMS!
				// The web service is down information is propably the best alternative.
				if(hRes == ReturnCodeRobAPI.ROB_E_CONTROLLER_NOT_PRESENT ||
					hRes == ReturnCodeRobAPI.ROB_E_NETSCAN_ID_REMOVED ||
					hRes == ReturnCodeRobAPI.ROB_E_CONNECT)
				{
					// Only these three codes reset the pendant here. ROB_E_NOTCONNECTED below gets
					// the same exception without the reset.
					NetTrace.Write("Restart request made from Dcl.Base due to {0}\n", hRes.ToString());
					// The reset is requested before the throw, so the caller still receives the
					// ConnectError exception.
					AdtInit();
					AdtReset();

					// These errors behave just like NOTCONNECTED...
					throw new InternalException((int)hRes, method, objStr, addInfo, InternalException.ProblemReason.ConnectError);
				}

				// Controller connection is broken.
				if(hRes == ReturnCodeRobAPI.ROB_E_NOTCONNECTED)
				{
					throw new InternalException((int)hRes, method, objStr, addInfo, InternalException.ProblemReason.ConnectError);
				}

				// Connection has broken due to timeout!
				if(hRes == ReturnCodeRobAPI.ROB_E_TIMEOUT)
				{
					throw new InternalException((int)hRes, method, objStr, addInfo, InternalException.ProblemReason.Timeout);
				}

				// FP already received a sysfail message from the Coctrl.
				if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT)
				{
					// HandleException and TafException act on this type and enter sysfail start
					// mode on the first one.
					throw new SysfailRejectException((int)hRes, method, objStr, addInfo);
				}

				// All "unexpected errors " are considered as Internal exceptions.

				// In testmode we convert the unexpected errors directly to "EXPECTED" errors.
				// This should be nicer than allways having to reboot the FlexPendant.
				if(_conversionRule == ConversionRuleFromHRes2Exception.Unexpected2General)
				{
					// Throws the typed reject exception for the five reject codes and
					// GeneralException for any other code.
					GenerateExceptionBasedOnHResult(objStr, method, hRes, addInfo);
				}

					// In none test mode we convert the unexpected errors to unexpected errors (must be speciall handled c.f a normal exception)
				else
				{
					throw new InternalException ((int)hRes, method, objStr, addInfo, InternalException.ProblemReason.InconsistentErrors);
				}
			}
		}
#endregion


#region GENERATE_EXCEPTION_WITH_OBJECT
		/**
		* @brief Generate a managed exception if the error is expected.
		* @param obj Object connection.
		* @param method Place in which the generate exception occured.
		* @param hRes Which error occured.
		* @param expectedErrors What kind of error.
		* @param additionalinfo Uses to build message.
		* @param lastErrorDesc Last error which occured.
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, ReturnCodeRobAPI hRes, 
			ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc, params string[] additionalinfo)
		{
			// In the object overloads the location is the runtime type name of obj, or "null". The
			// string overload runs in finally, so it still throws when naming obj failed, and then
			// the location is empty.
			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
			}
			finally
			{
				GenerateException(classStr, method, hRes, expectedErrors, lastErrorDesc, additionalinfo);
			}
		}

		/**
		* @brief Generate a managed exception if the error is expected.
		* @param obj Object connection
		* @param method Place in which the generate exception occured.
		* @param hRes Which error occured.
		* @param expectedErrors What kind of error.
		* @param lastErrorDesc Last error which occured.
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, 
			ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc)
		{
			// The cast selects the params overload and passes a null array, not an array holding
			// one null element.
			GenerateException(obj, method, hRes, expectedErrors, lastErrorDesc, (string[])null);
		}

		/**
		* @brief Generate a managed exception if the error is expected.
		* @param objStr Provides the information of where the managed conversion rule for errors.
		* @param method Place in which the generate exception occured.
		* @param hRes Which error occured.
		* @param expectedErrors What kind of error.
		* @param lastErrorDesc Last error which occured.
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, 
			ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc)
		{
			GenerateException(objStr, method, hRes, expectedErrors, lastErrorDesc, (string[])null);
		}
#endregion


#region HANDLED EXCEPTIONS
		/**
		* @brief traces a message from a handled managed exceptions to the error log and/or a message box.
		*
		* @param title
		* @param exception
		* @param message
		* @return string
		*/
		//-----------------------------------------------------------------------------
		static string createTraceMessage(string title, Exception exception, string message)
		{
			// Environment.TickCount is an int count of milliseconds since system start and turns
			// negative after about 24.9 days, so END stamps order entries only within that span.
			// The message is placed directly after "Caught", with no space between them.
			string text;
			int date = Environment.TickCount;
			if(exception != null)
			{
				text= string.Format("-------------------------------------------\n" +
					"{0}:\n" +
					"ExceptionType: {1}\n" +
					"Caught{2}\n" +
					"{3}\n" +
					"END (at {4})\n" +
					"-------------------------------------------\n",
					title, exception.GetType().ToString(), message, exception.ToString(), date.ToString());
			}
			else
			{
				text= string.Format("-------------------------------------------\n" +
					"{0}:\n" +
					"{1}\n" +
					"END (at {2})\n" +
					"-------------------------------------------\n",
					title, message, date.ToString());
			}
			return text;
		}

		/**
		* @brief Handle an out of memory exception.
		*
		* @param bTryFreeMemory Flag to see if the exception is handled or not.
		* @param exception Out of memory exception
		*/
		//-----------------------------------------------------------------------------
		static void HandleOutOfMemoryException( bool bTryFreeMemory, Exception exception )
		{
			// Holds the recovery result. It becomes true only when the forced collection freed
			// more than _OUTOFMEM_MIN_COLLECT, and then no restart is made. With bTryFreeMemory
			// false, the restart path always runs.
			bool outOfMemory = false;

			if( bTryFreeMemory)	// try to handle no memory left exception
			{
				// trace total memomory increasing (Debugging purposes...)
				long memoryTriggered = GC.GetTotalMemory(false);
				// GetTotalMemory(true) forces a collection and waits for it before measuring.
				// Example: 5,000,000 bytes before and 3,500,000 after give a difference of
				// 1,500,000, which is above the threshold, so the exception counts as recovered.
				long memoryCollect = GC.GetTotalMemory(true);  // collect memory, may take a while...
				long difference = memoryTriggered - memoryCollect;

				if(difference > _OUTOFMEM_MIN_COLLECT)	// memory collect did succeed
				{
					outOfMemory = true;
					NetTrace.Write(string.Format(
						"Out Of Memory Exception Handled! " +
						"Triggered: '{0}' , Collect: '{1}' , Difference='{2}'\n\n",
						memoryTriggered.ToString(),
						memoryCollect.ToString(),
						difference.ToString())
						);
				}
				else	// no memory availiable
				{
					NetTrace.Write(string.Format(
						"Out Of Memory Exception Free failed! " +
						"Triggered: '{0}' , Collect: '{1}' , Difference='{2}'\n\n",
						memoryTriggered.ToString(),
						memoryCollect.ToString(),
						difference.ToString())
						);
				}
			}

			// The event is set first, so the restart thread's 15 s wait starts. MessageBox.Show
			// then blocks this thread until the user closes it, after which AdtInit and AdtReset
			// run at once. Whichever comes first resets the pendant.
			if(!outOfMemory)
			{
				// Force restart according to the wishes from GUI persons ...
				if(_restartEvent != null)
					_restartEvent.Set();

				if(exception != null)
				{
					string text = createTraceMessage("Out of memory exception has occured", exception, string.Empty);
					NetTrace.Write(text);
				}

				NetTrace.Write("\n\n>>> Out of memory !!!!!!!!!!!!!\n\n");

				MessageBox.Show("The FlexPendant is out of virtual memory.\n\n" +
					"The FlexPendant will RESTART IN A FEW SECONDS.\n\n",
					"Out of memory");

				AdtInit();
				AdtReset();

				// Flex Pendant will restart at this point...
				// Or mayby not because of possible GUI code displaying messages
			}
		}

		/**
		* @brief this method is for internal use only and should only
		* be called by other managed exception methods
		*
		* This method can be called with a specific managed exception if there
		* is knowladge about the cause of the error.
		* This method can usually be used instead of calling ReThrowException if there is
		* knowlage about the origin of the error
		*
		* @see GenerateException About exception object handling.
		* If the exception was generated in a DCL class the exception is allready a managed exception.
		* you can use ResethrowException to re-throw the managed exceptions or Generate
		* exception to wrapp the non-managed exception into a managed exception.
		*
		* @code
		* try
		* {
		*  // some unmanaged code
		* }
		* catch(Exception e)
		* {
		*  ExceptionHelp.HandleException("DclTest","testMethod",e,"ADDITIONAL");
		* }
		* @endcode
		*
		* @param objStr
		* @param method
		* @param exception
		* @param bHandleOutOfMemoryExc
		* @param additionalinfo
		*/
		//-----------------------------------------------------------------------------
		private static void HandleException(string objStr, string method, Exception exception, 
			bool bHandleOutOfMemoryExc, params string[] additionalinfo)
		{
			// Never throws. A null exception is traced and ignored, and any failure inside is
			// traced by the outer catch.
			try
			{
				if(exception == null)
				{
					NetTrace.Write("HandleException with no original exception. Required ...\n");
					return;
				}

				// The object overload passes false because it has already done the out-of-memory
				// handling. Normal handling of the same exception continues below.
				if(bHandleOutOfMemoryExc && exception is System.OutOfMemoryException)
				{
					HandleOutOfMemoryException(true, exception);
				}

				// Generate additional map information
				string addInfo;
				string text;

				addInfo = MergeAdditionalInfoParams(additionalinfo);

				if(addInfo==null) 
					addInfo = string.Empty;

				if(method==null) 
					method = "null";

				// Generate storable message
				text=string.Format("{0} at {1} in {2}",
					addInfo, method, objStr);

				text = createTraceMessage("A handled exception has occured", exception, text);
				NetTrace.Write(text);

				// See if this error was originally generated by connection or
				// potential wrong handling.
				if( exception is InternalException && 
					((InternalException)exception).Reason == InternalException.ProblemReason.ConnectError)
				{
					// An exception takes only the first branch that accepts it, so the
					// reason-specific InternalException checks must stay above the plain
					// InternalException branch. For a connection error with
					// DisplayConnectionException set, only the callback is raised, with
					// requiresRestart true, and no reset is made here. Without that flag, the
					// pendant is reset directly.
					if((_displayLevel & DisplayConnectionException) > 0)
						DelegateExceptionMessage(null, text, "ConnectionException", true, true);// External event for registred 
					else
					{
						NetTrace.Write("Restart request made from Dcl.Base due to ConnectionException\n");
						AdtInit();
						AdtReset();
					}
				}
				else if(exception is InternalException && 
					((InternalException)exception).Reason == InternalException.ProblemReason.Timeout)
				{
					// Error has been viewed and handled resulting in the appliction needing a restart...
					// Check if display is desired or just a restart.
					if((_displayLevel & DisplayTimeoutException) > 0)
						DelegateExceptionMessage(null, text, "TimeoutException", false, true);

					// The Debug variable part of TimeoutException(message,...) should now have been printed

					// Activate the restart on demand to tafgui...
					FileStream fs = File.Create("tps/tafGUI.txt");
					// File.Create truncates an existing file, so the file is always left empty.
					// Its path is resolved against the current working directory. If creation
					// throws, the outer catch traces it and the callback below is not raised.
					fs.Close();

					// Behave as an regular exception with rethrow instead of generating and exception.
					DelegateExceptionMessage(exception, null, null, true, false);
				}
				// Sanity check...
				// Is sysfailstartmode already set? In order not to restart twice ...
				else if(!DclBase.SysFailStartMode && exception is SysfailRejectException)
				{
					// Handles only the first SysfailRejectException. SysFailStartMode guards this
					// branch, so the restart event is set at most once, and later ones fall into
					// the next branch.
					if((_displayLevel & DisplaySysfailRejectException) > 0)
						DelegateExceptionMessage(null, text, "SysFailRejectException or exception in SysFail", false, true);
					// Enter restart mode!!
					DclBase.SysFailStartMode = true;
					// The mode flag is set before the event, so a SysfailRejectException arriving
					// while the restart is pending takes the quiet branch.
					NetTrace.Write("\n\n>>> Restarting ... Entering system failure state !!\n\n");
					if(_restartEvent != null)
						_restartEvent.Set();

					// Behave as an regular exception with rethrow instead of generating and exception.
					DelegateExceptionMessage(exception, null, null, true, false);
				}
				else if(exception is SysfailRejectException)
				{
					// For a repeated sysfail there is only the optional display. There is no reset
					// and no rethrow callback.
					if((_displayLevel & DisplaySysfailRejectException) > 0)
						DelegateExceptionMessage(null, text, "SysFailRejectException", false, true);
					// No action...since we allready are handelding a error receive case!

					// WE ARE WAITING FOR THE EXECUTION UNIT TO KILL THE FLEXPENDANT!

					// no rethrow to gui...
				}

				// All kind of other Exceptions...
				else if(exception is InternalException)
				{
					// Other InternalExceptions, GeneralExceptions and SystemExceptions are only
					// shown when their flag is set, and never cause a restart. Types not listed
					// here are only traced.
					if((_displayLevel & DisplayInternalException) > 0)
						DelegateExceptionMessage(null, text, "InternalException", false, true);
				}
				else if(exception is GeneralException)
				{
					if((_displayLevel & DisplayGeneralException) > 0)
						DelegateExceptionMessage(null, text, "GeneralException", false, true);
				}
				else if(exception is SystemException)
				{
					if((_displayLevel & DisplaySystemException) > 0)
						DelegateExceptionMessage(null, text, "SystemException", false, true);
				}
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in Dcl.Base::HandleException. {0}\n", e.ToString());
			}
		}

		/**
		* @brief traces a handled managed exceptions to the error log and/or a message box.
		*
	    * Use this method for exceptions that require retry. This method behaves the same
		* as generate exceptions after having identified that a timeout message
		* has been displayed and that the FlexPendant should be restarted...(if config is active)
		* This method is also called from a MasterRejectException
		 * @param objStr
		 * @param method
		 * @param exception
		 * @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
        public static void HandleException(string objStr, string method, Exception exception, params string[] additionalinfo) 
		{
			// Passes true, so the out-of-memory handling runs inside the private overload.
			HandleException(objStr,method,exception,true,additionalinfo);
		}

		/**
		* @brief traces a handled managed exceptions to the error log and/or a message box.
		* Use this method for exceptions that require retry. This method behaves the same
		* as generate exceptions after having identified that a timeout message
		* has been displayed and that the FlexPendant should be restarted...(if config is active)
		* This method is also called from a MasterRejectException
		* @param obj Object information.
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void HandleException(object obj, string method, Exception exception, params string[] additionalinfo)
		{
			// The null check comes before naming obj, so nothing is handled for a null exception.
			// Out-of-memory is handled here, and false is passed on so it is not handled twice.
			if(exception == null)
			{
				NetTrace.Write("HandleException with no original exception. Required ...\n");
				return;
			}

			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();

				if(exception is System.OutOfMemoryException)
				{
					HandleOutOfMemoryException(true, exception);
				}
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in HandleException: {0}\n", e.ToString());
			}
			finally
			{
				HandleException(classStr, method,exception, false, additionalinfo);
			}
		}

        /// <summary>
        /// Waits for a single Set and then exits. After one restart request or a Terminate, later
        /// Sets reach no thread. _terminate is read once, before the sleep, so a Terminate during
        /// the 15 s wait does not stop the reset.
        /// </summary>
        private static void _restartMessageThreadHandler()
        {
            try
            {
                if (_restartEvent != null)
                {
                    _restartEvent.WaitOne();

                    if (_terminate)
                    {
                        return;
                    }
                    // Waits 15000 ms. The messages shown alongside Set announce a restart in a few
                    // seconds, and the blocking paths may reset earlier on their own.
                    Thread.Sleep(15000);
                    NetTrace.Write("Restart request made from Dcl.Base\n");

                    AdtInit();
                    AdtReset();
                }
            }
            catch (Exception e)
            {
                NetTrace.Write("Exception in Dcl.Base::_restartMessageThreadHandler. {0}\n", e.ToString());
            }
        }


		/**
		* @brief traces a handled managed exceptions to the error log and/or a message box.
		* Use this method for exceptions that require retry. This method behaves the same
		* as generate exceptions after having identified that a timeout message
		* has been displayed and that the FlexPendant should be restarted...(if config is active)
		* This method is also called from a MasterRejectException
		* @param obj
		* @param method
		* @param exception
		*/
		//-----------------------------------------------------------------------------
		public static void HandleException(object obj, string method, Exception exception)
		{
			HandleException(obj, method, exception, (string[])null);
		}

		/**
		* @brief traces a handled managed exceptions to the error log and/or a message box.
		* Use this method for exceptions that require retry. This method behaves the same
		* as generate exceptions after having identified that a timeout message
		* has been displayed and that the FlexPendant should be restarted...(if config is active)
		* This method is also called from a MasterRejectException
		* @param objStr
		* @param method
		* @param exception
		*/
		//-----------------------------------------------------------------------------
		public static void HandleException(string objStr, string method, Exception exception)
		{
			HandleException(objStr, method, exception, (string[])null);
		}
#endregion


#region TRACE_UNCAUGHT_EXCEPTIONS
        /**
         * @brief traces a uncaught unmanaged exceptions to the error log and/or a message box.
         *
         * This method must be used for Only UNAMANAGED exceptions (Like system exceptions).
         * This method shall USUALLY NOT BE USED to parse NAMANAGED exceptions
         * (They should be already handeled in the DRAVEVIO.DCL namespace.)
         *
         * When an unmanaged exceptions is raised the TraceUnhandledSystemExceptions
         * should be called immeadiatly to process the uncaught system exception
         * Indicate the method in which the unmanaged exception was raised.
         *
         * Please take care of adding all substances which would help while generating
         * managed exceptions and uncaught unmanaged exceptions.
         *
         * @code
         * catch(Exception e)
         * {
         *  ExceptionHelp.TraceUnhandledSystemExceptions("DclTest","testMethod",e,"ADDITIONAL");
         * }
         * @endcode
         * @note This method does not cause the FlexPendant to restart...
         * otherwise DisplayLevel 'and' a FlexPendant configuration has been written to file.

         * @param objStr
         * @param method
         * @param exception
         * @param bHandleOutOfMemoryExc
         * @param additionalinfo
         */
        //-----------------------------------------------------------------------------
        private static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception, bool bHandleOutOfMemoryExc, params string[] additionalinfo)
        {
            // Only traces and never restarts, except through the out-of-memory handling.
            if (bHandleOutOfMemoryExc && exception != null && exception is System.OutOfMemoryException)
            {
                HandleOutOfMemoryException(true, exception);
            }

            // Generate additional map information
            string addInfo;
            string text;

            addInfo = MergeAdditionalInfoParams(additionalinfo);

            if (addInfo == null)
                addInfo = string.Empty;

            if (method == null)
                method = "null";

            // Generate storable message
            text = string.Format("{0} at {1} in {2}", addInfo, method, objStr);

            text = createTraceMessage("We have a hidden exception", exception, text);
            // Only DisplayUnhandledTrace gates the callback, and requiresRestart is false.
            NetTrace.Write(text);

            // Are we able to print the trace in messagebox ?.
            if ((_displayLevel & DisplayUnhandledTrace) > 0)
                DelegateExceptionMessage(null, text, "Unhandled Trace", false, true);
        }

		//-----------------------------------------------------------------------------
		public static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
			TraceUnhandledSystemExceptions(objStr, method, exception, true, additionalinfo);
		}

		/**
		* @brief traces a uncaught unmanaged exceptions to the error log and/or a message box.
		* @param obj
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void TraceUnhandledSystemExceptions(object obj, string method, Exception exception, params string[] additionalinfo)
		{
			// Out-of-memory is handled before naming obj, and false is passed on, so it runs only
			// once.
			if(exception != null && exception is System.OutOfMemoryException)
			{
				HandleOutOfMemoryException( true, exception );
			}

			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in TraceUnhandledSystemExceptions: {0}\n", e.ToString());
			}
			finally
			{
				TraceUnhandledSystemExceptions(classStr, method, exception, false, additionalinfo);
			}
		}

		/**
		* @brief Traces a uncaught unmanaged exceptions to the error log and/or a message box.
		*
	    * @param obj
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void TraceUnhandledSystemExceptions(object obj, string method, Exception exception)
		{
			TraceUnhandledSystemExceptions(obj, method, exception, (string[])null);
		}

		/**
		* @brief Traces a uncaught unmanaged exceptions to the error log and/or a message box.
		*
	    * @param objStr
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception)
		{
			TraceUnhandledSystemExceptions(objStr, method, exception, (string[])null);
		}
#endregion


#region TRACE_HANDELED_EXCEPTIONS

		/**
		* @brief traces a handled managed exceptions to the error log. There is no guarantee that the
		* information is correct and must therefore require a retry and/or irritation from the enduser.
		*
		* @note If HandleException with handleexception method is used
		* the exceptions shall be displayed as a message and appropriate actions are automatically
		* taken on the demand from the DCL platform. In most cases the most appropriate action
		* is a restart of the FlexPendant as a final way of application code trap handling.
		*
		* @param objStr
		* @param method
		* @param exception
		* @param bHandleOutOfMemoryExc
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		private static void TraceHandledSystemExceptions(string objStr, string method, Exception exception, 
            bool bHandleOutOfMemoryExc, params string[] additionalinfo)
		{
            // Trace only: no callback and no restart, apart from the out-of-memory handling.
            if (bHandleOutOfMemoryExc && exception != null && exception is System.OutOfMemoryException)
            {
                HandleOutOfMemoryException(true, exception);
            }

			// Generate additional map information
			string addInfo;
			string text;

			addInfo = MergeAdditionalInfoParams(additionalinfo);

			if(addInfo==null) 
				addInfo = string.Empty;

			if(method==null) 
				method = "null";


			// Generate storable message
			text=string.Format("{0} at {1} in {2}",
				addInfo, method, objStr);

			text = createTraceMessage("Handled exception", exception, text);
			NetTrace.Write(text);
		}

		//-----------------------------------------------------------------------------
		public static void TraceHandledSystemExceptions(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
			TraceHandledSystemExceptions(objStr, method, exception, true, additionalinfo);
		}

		/**
		* @brief traces a handled managed exceptions to the error log. There is no guarantee that the
		* information is correct and must therefore require a retry and/or irritation from the enduser.
		*
		* @param obj
		* @param method
		* @param exception
		* @param additionalinfo
        */
		//-----------------------------------------------------------------------------
		public static void TraceHandledSystemExceptions(object obj, string method, Exception exception, params string[] additionalinfo)
		{
			if(exception != null && exception is System.OutOfMemoryException)
			{
				HandleOutOfMemoryException(true, exception);
			}

			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in TraceHandledSystemExceptions: {0}\n", e.ToString());
			}
			finally
			{
				TraceHandledSystemExceptions(classStr,method,exception, false, additionalinfo);
			}
		}

		/**
		* @brief traces a handled managed exceptions to the error log. There is no guarantee that the
		* information is correct and must therefore require a retry and/or irritation from the enduser.
		*
		* @param obj
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void TraceHandledSystemExceptions(object obj, string method, Exception exception)
		{
			TraceHandledSystemExceptions(obj, method, exception, (string[])null);
		}

		/**
		* @brief traces a handled managed exceptions to the error log. There is no guarantee that the
		* information is correct and must therefore require a retry and/or irritation from the enduser.
		*
	    * @param objStr
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void TraceHandledSystemExceptions(string objStr, string method, Exception exception)
		{
			TraceHandledSystemExceptions(objStr, method, exception, (string[])null);
		}
#endregion


#region GENERATE_EXCEPTION_WITH_EXCEPTION

		/**
		* @brief construst a managed exceptions out of a unmanaged exception. The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions to managed exceptions which will
		* cause Internal exceptions on return
		* @param objStr
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
			// Always throws. A null exception gives ArgumentException. OutOfMemoryException is
			// rethrown as it is, before any wrapping.
			if(exception == null)
			{
				throw new System.ArgumentException ("GenerateException with no original exception. Required ...\n");
			}
			if( exception is System.OutOfMemoryException )
			{
				throw exception;
			}

			// Generate additional map information
			string addInfo = MergeAdditionalInfoParams(additionalinfo);

			if(addInfo==null) 
				addInfo = string.Empty;

			if(method==null) 
				method = "null";

			// Generate storable message
			string text=string.Format("{0} at {1} in {2}", addInfo, method, objStr);

			if(exception is InternalException || exception is SysfailRejectException)// Never rethrow internal exceptions.
			{
				// ReThrowException rethrows BaseException types and the listed system exceptions
				// unchanged, and wraps anything else.
				ReThrowException(objStr, method, exception, addInfo);
			}
			else if(_conversionRule == ConversionRuleFromHRes2Exception.Unexpected2General && 
				exception is GeneralException)
			{
				// Generalized errors we wont go internal with.
				ReThrowException(objStr, method, exception, addInfo);
			}
			else if (exception is BaseException)
			{
				// Under Unexpected2Internal, a GeneralException no longer takes the branch above
				// and is tested here.
				throw new InternalException (exception, method, objStr, addInfo, 
					InternalException.ProblemReason.Other);
			}
			else
			{
				// An unknown internal exception type, re-thwrow it anyway, 
				// to let the hosting process handle it (that is what the code
				// should do normally.
				ReThrowException(objStr, method, exception, addInfo);
			}
		}

		/**
		* @brief construst a managed exceptions out of a unmanaged exception. The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions to managed exceptions which will
		* cause Internal exceptions on return
		* @param obj
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method,  Exception exception, params string[] additionalinfo)
		{
			// The null and out-of-memory checks are repeated here, so neither depends on naming
			// obj.
			if(exception == null)
			{
				throw new System.ArgumentException ("GenerateException with no original exception. Required ...\n");
			}
			if( exception is System.OutOfMemoryException )
			{
				throw exception;
			}
			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
			}
			finally
			{
				// Runs even if naming obj failed, and the string overload then throws with an
				// empty location.
				GenerateException(classStr, method, exception, additionalinfo);
			}
		}

		/**
		* @brief construst a managed exceptions out of a unmanaged exception. The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions to managed exceptions which will
		* cause Internal exceptions on return
		* @param obj
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, Exception exception)
		{
			GenerateException(obj, method, exception, (string[])null);
		}

		/**
		* @brief as GenerateException(obj, method, exception), first trying to free memory for an
		* out of memory exception when bHandleOutOfMemoryExc is true, as HandleException does.
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, Exception exception, bool bHandleOutOfMemoryExc)
		{
			if(bHandleOutOfMemoryExc && exception is System.OutOfMemoryException)
				HandleOutOfMemoryException(true, exception);

			GenerateException(obj, method, exception, (string[])null);
		}

		/**
		* @brief construst a managed exceptions out of a unmanaged exception. The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions to managed exceptions which will
		* cause Internal exceptions on return
		*
		* @param objStr
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, Exception exception)
		{
			GenerateException(objStr, method, exception, (string[])null);
		}

		/**
		* @brief construst a managed exceptions out of 
		* a unmanaged exception.
		*
	    * The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions
		* to managed exceptions which will
		* cause Internal exceptions on return
		* @param objStr
		* @param method
		* @param lastErrorDesc
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, string lastErrorDesc, params string[] additionalinfo)
		{
			// Generate basics
			string addInfo = MergeAdditionalInfoParams(additionalinfo);

			// Always throws InternalException with reason Other. lastErrorDesc becomes the
			// message, or "" when it is null.
			if(addInfo==null) 
				addInfo = string.Empty;

			if(method==null) 
				method = "null";

			if(lastErrorDesc == null)
				lastErrorDesc =  string.Empty;

			throw new InternalException(lastErrorDesc, method, objStr, addInfo,
				InternalException.ProblemReason.Other);
		}

		/**
		* @brief construst a managed exceptions out of
		* a unmanaged exception.
		* The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions
		* to managed exceptions which will
		* cause Internal exceptions on return
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, string lastErrorDesc, params string[] additionalinfo)
		{
			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
			}
			finally
			{
				GenerateException(classStr, method, lastErrorDesc, additionalinfo);
			}
		}

		/**
		* @brief construst a managed exceptions out of
		* a unmanaged exception.
		* The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions
		* to managed exceptions which will
		* cause Internal exceptions on return
		*/
		//-----------------------------------------------------------------------------
		public static void GenerateException(object obj, string method, string lastErrorDesc)
		{
			GenerateException(obj, method, lastErrorDesc, (string[])null);
		}

		/**
		* @brief construst a managed exceptions out of
		* a unmanaged exception.
		* The behaviour is slightly different in the
		* GenrateException its primary use is to convert unmanaged exceptions
		* to managed exceptions which will
		* cause Internal exceptions on return

		* @param objStr
		* @param method
		* @param lastErrorDesc
		 */
		//-----------------------------------------------------------------------------
		public static void GenerateException(string objStr, string method, string lastErrorDesc)
		{
			GenerateException(objStr, method, lastErrorDesc, (string[])null);
		}
#endregion


#region RETHROW_EXCEPTION_WITH_EXCEPTION

		/**
		* @brief ReThrowException rethrows EXPECTED, exceptions. The exceptions are expected to be a managed behaviour....
		* These exceptions are already taken care of by the process. These are normal errors in the system.
		* Never send a error here which should not be possible for the end user to handle...
		* ReThrowException never is intended to convert non managed exceptions into managed exceptions.
		* This method in particular was implemented to counter the difference between the 
		* HandleException and GenerateException component

		* @param obj
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void ReThrowException(object obj, string method, Exception exception, params string[] additionalinfo)
		{
			// Same null and out-of-memory checks as the string overload. That overload then runs
			// in finally and always throws.
			if(exception == null)
			{
				throw new System.ArgumentException ("ReThrowException with no original exception. Required ...\n");
			}
			if (exception is System.OutOfMemoryException)
			{
				throw exception;
			}

			string classStr = string.Empty;
			try 
			{
				if(obj == null)
					classStr = "null";
				else
					classStr = obj.GetType().ToString();
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in ReThrowException: {0}\n", e.ToString());
			}
			finally
			{
				ReThrowException(classStr, method, exception, additionalinfo);
			}
		}

		/**
		* @brief ReThrowException rethrows EXPECTED, exceptions. The exceptions are expected to be a managed behaviour....
		* These exceptions are already taken care of by the process. These are normal errors in the system.
		* Never send a error here which should not be possible for the end user to handle...
		* ReThrowException never is intended to convert non managed exceptions into managed exceptions.
		* This method in particular was implemented to counter the difference between the 
		* HandleException and GenerateException component
		*
		* @param obj
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void ReThrowException(object obj, string method, Exception exception)
		{
			ReThrowException(obj, method, exception, (string[])null);
		}

		/**
		* @brief ReThrowException rethrows EXPECTED, exceptions. The exceptions are expected to be a managed behaviour....
		* These exceptions are already taken care of by the process. These are normal errors in the system.
		* Never send a error here which should not be possible for the end user to handle...
		* ReThrowException never is intended to convert non managed exceptions into managed exceptions.
		* This method in particular was implemented to counter the difference between the 
		* HandleException and GenerateException component
		*
		* @param objStr
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void ReThrowException(string objStr, string method, Exception exception)
		{
			ReThrowException(objStr, method, exception, (string[])null);
		}

		/**
		* @brief ReThrowException rethrows EXPECTED, exceptions. The exceptions are expected to be a managed behaviour. 
		* These exceptions are already taken care of by the process. These are normal errors in the system.
		* Never send a error here which should not be possible for the end user to handle...
		* ReThrowException never is intended to convert non managed exceptions into managed exceptions.
		* This method in particular was implemented to counter the difference between the 
		* HandleException and GenerateException component
		*
		* @param objStr
		* @param method
		* @param exception
		* @param additionalinfo
		 */
		//-----------------------------------------------------------------------------
		public static void ReThrowException(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
			// Always throws. The types listed below are rethrown as they are. Anything else, such
			// as NullReferenceException or IOException, is wrapped in InternalException with
			// reason Other.
			if(exception == null)
			{
				throw new System.ArgumentException ("ReThrowException with no original exception. Required ...\n");
			}
			if (exception is System.OutOfMemoryException)
			{
				throw exception;
			}
			// Generate additional map information
			string addInfo = MergeAdditionalInfoParams(additionalinfo);

			if(addInfo==null) 
				addInfo = string.Empty;

			if(method==null) 
				method = "null";

			// throw exception restarts the stack trace at this method. Several branches are
			// already covered by broader ones: ArgumentNullException and
			// ArgumentOutOfRangeException derive from ArgumentException, ObjectDisposedException
			// derives from InvalidOperationException, PlatformNotSupportedException derives from
			// NotSupportedException, and DivideByZero, NotFiniteNumber and Overflow derive from
			// ArithmeticException. To let another type through unchanged, add a branch before the
			// final else.
			if(exception is BaseException)
			{
				throw exception;
			}
			else if(exception is System.ArgumentNullException)
			{
				throw exception;
			}
			else if(exception is System.ArgumentOutOfRangeException)
			{
				throw exception;
			}
			else if(exception is System.ArgumentException)
			{
				throw exception;
			}
			else if(exception is System.ObjectDisposedException)
			{
				throw exception;
			}
			else if(exception is System.InvalidOperationException)
			{
				throw exception;
			}
			else if(exception is System.PlatformNotSupportedException)
			{
				throw exception;
			}
			else if(exception is System.NotSupportedException)
			{
				throw exception;
			}
			else if(exception is System.UnauthorizedAccessException)
			{
				throw exception;
			}
			else if(exception is System.Threading.ThreadStateException)
			{
				throw exception;
			}
			
			else if(exception is System.DivideByZeroException)
			{
				throw exception;
			}
			else if(exception is System.NotFiniteNumberException)
			{
				throw exception;
			}
			else if(exception is System.OverflowException)
			{
				throw exception;
			}
			else if(exception is System.ArithmeticException)
			{
				throw exception;
			}
			else
			{
				throw new InternalException (exception, method, objStr, addInfo, 
					InternalException.ProblemReason.Other);
			}
		}
#endregion


#region TAF_FATAL_EXCEPTION
	
		/**
		* @brief Using TafException() method for critical problem
		*
		* Indicate that the trap handling method has detected some horrible problems in
		* the systems. The preferred usage is that the process directly after the TafException
		* call calls Close() after the trap handling has occured. Also useful for Restarting the
		* FlexPendant due to FATAL system errors.
		* @param objStr
		* @param method
		* @param exception
		 */
		//-----------------------------------------------------------------------------
		public static void TafException(string objStr, string method, Exception exception) 
		{
			// Never throws. It resets the pendant for a timeout InternalException or for the first
			// sysfail, and only traces anything else. Unlike HandleException, it shows MessageBox
			// dialogs directly instead of raising ExceptionMessage.
			try
			{
				if(exception == null)
				{
					NetTrace.Write("TafException with no original exception. Required ...\n");
					return;
				}
				if(exception is System.OutOfMemoryException)
				{
					// Passing false skips the collection attempt, so an out-of-memory exception
					// always takes the restart path before it is traced.
					HandleOutOfMemoryException(false, exception);
				}

				if(method==null) 
					method = "null";

				// Generate storable message
				string text = string.Format("at {0} in {1}",
					method, objStr);

				text = createTraceMessage("A fatal exception has occured", exception, text);
				NetTrace.Write(text);

				// The timeout check comes first, so a timeout resets the pendant even while
				// sysfail start mode is set.
				if(exception is InternalException && 
					((InternalException)exception).Reason == InternalException.ProblemReason.Timeout)
				{
					// Error has been viewed and handled resulting in the appliction needing a restart...
					if((_displayLevel & DisplayTimeoutException) > 0)
						MessageBox.Show(text, "TimeoutException");

					string txt="The FlexPendant failed to communicate with the Robot Controller.\n"+
						"Press OK to restart the FlexPendant.\n\n"+
						"If the problem remains, please try to warm start the Robot Controller by turning the main switch off and on.\n"+
						"If the problem still remains, please contact your DRAVEVIO contact person.\n\n";

					MessageBox.Show(txt, "Communication Timeout");
					NetTrace.Write("\n\n>>> Restarting ... Timeout exception !!\n\n");

					// The reset runs only after the user closes the dialogs. The restart event is
					// not used on this path.
					AdtInit();
					AdtReset();

					// FlexPendant will restart...
				}
				else if(!DclBase.SysFailStartMode)
				{
					// Enters when the exception is a SysfailRejectException or when
					// DclBase.SysFailState is already set, whatever the exception type.
					if(exception is SysfailRejectException || DclBase.SysFailState)// Ummm...sanity check.
					{
						// To indicate that the trap handler state
						if((_displayLevel & DisplaySysfailRejectException) > 0)
							MessageBox.Show(text, "SysfailRejectException");
						// Enter restart mode!!
						DclBase.SysFailStartMode = true;
						// The mode is set before the event, so later calls skip this branch.
						NetTrace.Write("\n\n>>> Restarting ... Entering system failure state !!\n\n");

						// Force restart according to the wishes from GUI persons ...
						if(_restartEvent != null)
							_restartEvent.Set();

						string txt="The Robot Controller has entered System Failure state.\n\n"+
							"The FlexPendant will RESTART IN A FEW SECONDS.\n\n";

						MessageBox.Show(txt, "System Failure");

						// This reset follows the dialog. If the dialog stays open, the restart
						// thread resets the pendant after its 15 s wait.
						AdtInit();
						AdtReset();
					}
				}
			}
			catch(Exception e)
			{
				NetTrace.Write("Exception in Dcl.Base::TafException. {0}\n", e.ToString());
			}
		}
#endregion


#region MESSAGEBOX_CALLBACK
		/// <summary>
		/// Pairs an exception with the reason a message box was shown.
		/// </summary>
		private class MessageBoxCallbackState
		{
			public Exception _exception;
			public MessageBoxReason _reason;

			public MessageBoxCallbackState(Exception exception, MessageBoxReason reason)
			{
				_exception = exception;
				_reason = reason;
			}
		}
#endregion
	}
}
