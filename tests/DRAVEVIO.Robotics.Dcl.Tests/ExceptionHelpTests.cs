/*
 * Checks how ExceptionHelp turns controller return codes and caught exceptions into typed
 * exceptions, and that NetTrace writes its formatted line to the standard error stream. Each code
 * is pushed through GenerateException by the Generate helper, which hands back the thrown
 * exception. ExceptionHelp.ConversionRule is static state shared by every test, so the test that
 * changes it puts Default back in a finally block.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	[TestClass]
	public class ExceptionHelpTests
	{
		// ExceptionHelp starts a foreground restart thread; it must be released for the run to end.
		[AssemblyCleanup]
		public static void ReleaseRestartThread()
		{
			ExceptionHelp.Terminate();
		}

		/// <summary>
		/// Returns the exception GenerateException throws, or null when it throws nothing; callers
		/// cast with "as", so a missing throw shows up as a NullReferenceException.
		/// </summary>
		private static Exception Generate(ReturnCodeRobAPI code, params ReturnCodeRobAPI[] expected)
		{
			try
			{
				ExceptionHelp.GenerateException("Caller", "Call", code, expected, "info");
			}
			catch (Exception e)
			{
				return e;
			}
			return null;
		}

		[TestMethod]
		public void RejectCodeBecomesItsTypedGeneralExceptionWithTheCode()
		{
			Exception e = Generate(ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT);
			Assert.IsInstanceOfType(e, typeof(MasterRejectException));
			// The literal is above int.MaxValue, so unchecked is needed to compare it with the
			// signed HResult.
			Assert.AreEqual(unchecked((int)0xc004841d), e.HResult);
			StringAssert.Contains(e.Message, "Call");
		}

		[TestMethod]
		public void ConnectionTimeoutAndSysfailAreNotGeneralExceptions()
		{
			InternalException lost = Generate(ReturnCodeRobAPI.ROB_E_NOTCONNECTED) as InternalException;
			Assert.AreEqual(InternalException.ProblemReason.CommunicationError, lost.Reason);
			InternalException timeout = Generate(ReturnCodeRobAPI.ROB_E_TIMEOUT) as InternalException;
			Assert.AreEqual(InternalException.ProblemReason.TimeOutExpired, timeout.Reason);
			Exception sysfail = Generate(ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT);
			Assert.IsInstanceOfType(sysfail, typeof(SysfailRejectException));
			Assert.IsNotInstanceOfType(sysfail, typeof(GeneralException));
		}

		[TestMethod]
		public void CheckOutStatusRuleMakesOnlyUnexpectedCodesInternal()
		{
			// The pendant picks the rule by comparing the setting text with the name.
			Assert.AreEqual("CheckOutStatus", ExceptionHelp.ConversionRuleFromHRes2Exception.CheckOutStatus.ToString());
			// Without the finally block below, every later test in the run would convert codes
			// under CheckOutStatus.
			ExceptionHelp.ConversionRule = ExceptionHelp.ConversionRuleFromHRes2Exception.CheckOutStatus;
			try
			{
				InternalException e = Generate(ReturnCodeRobAPI.RuntimemgrDeviceFull) as InternalException;
				Assert.AreEqual(InternalException.ProblemReason.InconsistentErrors, e.Reason);
				// Under CheckOutStatus, listing an expected code turns the same return code back
				// into a plain GeneralException.
				Exception expected = Generate(ReturnCodeRobAPI.RuntimemgrDeviceFull, ReturnCodeRobAPI.SYS_CTRL_E_DEVICE_FULL);
				Assert.AreEqual(typeof(GeneralException), expected.GetType());
			}
			finally
			{
				ExceptionHelp.ConversionRule = ExceptionHelp.ConversionRuleFromHRes2Exception.Default;
			}
			// Once Default is restored, the unexpected code maps to GeneralException again.
			Assert.AreEqual(typeof(GeneralException), Generate(ReturnCodeRobAPI.RuntimemgrDeviceFull).GetType());
		}

		[TestMethod]
		public void CaughtExceptionsArePassedOnOrWrapped()
		{
			GeneralException general = new GeneralException("refused");
			Assert.AreSame(general, Assert.ThrowsException<GeneralException>(() => ExceptionHelp.GenerateException(this, "Call", general)));
			InternalException e = Assert.ThrowsException<InternalException>(() => ExceptionHelp.GenerateException(this, "Call", new IOException("disk")));
			Assert.AreEqual(InternalException.ProblemReason.Other, e.Reason);
			Assert.IsInstanceOfType(e.InnerException, typeof(IOException));
		}

		[DllImport("libc")] private static extern int dup(int fd);
		[DllImport("libc")] private static extern int dup2(int fd, int fd2);

		[TestMethod]
		public void NetTraceWritesTheLineToStandardError()
		{
			string path = Path.GetTempFileName();
			using (FileStream file = new FileStream(path, FileMode.Create))
			{
				// Keeps a copy of descriptor 2 so stderr can be restored after it is pointed at
				// the temp file.
				int saved = dup(2);
				dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
				try
				{
					NetTrace.Write("[Dcl] {0} units\n", "Robot \u00e9");
				}
				finally
				{
					// Restored before the file is closed, so later stderr output does not go to a
					// closed descriptor.
					dup2(saved, 2);
				}
			}
			// File.ReadAllText decodes UTF-8 by default, so the é proves the non-ASCII text came
			// through unchanged.
			Assert.AreEqual("[Dcl] Robot \u00e9 units\n", File.ReadAllText(path));
			File.Delete(path);
		}
	}
}
