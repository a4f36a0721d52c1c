/*
 * Starts the framework process. Main reads the configuration path and the device platform from the
 * command line, builds a TafApp whose constructor stores the path and creates the static
 * MainFrame, and then starts that frame. Static accessors expose the frame, the configuration
 * path, the active control name and the resource manager to the rest of the framework. Startup
 * failures end in an error message shown on a separate thread, after which TafMessageBox calls
 * TPU.Reset. TafSync writes marker files under the relative tps directory, and only when running
 * on Windows CE.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	public class TafApp
	{
		#region Class variables

		/// <summary>
		/// Read by SiteServices and TafVC; each TafApp construction replaces it.
		/// </summary>
		protected static MainFrame _MainFrame;
		private static string      _appConfigFilePath;
		/// <summary>
		/// Main writes _message and _title before starting the message thread, and TafMessageBox
		/// reads them on that thread.
		/// </summary>
		private static string      _message;
		private static string      _title;

		#endregion Class variables

		#region Constructor

		/// <summary>
		/// The static fields are set from this instance constructor, so the latest construction
		/// determines MainFrame and AppConfigFilePath.
		/// </summary>
		protected TafApp(string appConfigFilePath)
		{
			try
			{
				_appConfigFilePath = appConfigFilePath;
				_MainFrame = new MainFrame();
				
			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException(this, "TafApp", exc);
			}
		}
		#endregion


		internal static MainFrame MainFrame
		{
			get { return _MainFrame; }
		}
		internal static string AppConfigFilePath
		{
			get { return _appConfigFilePath; }
		}

		private void Start()
		{
			try
			{
				// Without a frame, the user gets a message box instead of a start.
				if (_MainFrame != null)
					_MainFrame.Start();
				else
					MessageBox.Show("Couldn't start the Teach Pendant Application Framework!", "TAF");
			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Start", exc);
			}
		}

		#region External API
		/// <summary>
		/// Gets the API-name of the active TAC
		/// </summary>
		public static string ActiveControl
		{
			get
			{
				string tacApi = string.Empty;
				try
				{
					tacApi = RuntimeEnvironment.ActiveTac;
				}
				catch (Exception exc)
				{
					ExceptionHelp.GenerateException("TafApp", "get ActiveControl", exc);
				}
				return tacApi;
			}
		}
		/// <summary>
		/// Gets the resource manager instance for the application. The call should be done in the form of TafApp.ResourceManager.GetString(resourceKey).
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get
			{
				ResourceManager resMan = null;
				try
				{
					// A null anywhere in this chain throws and goes to ExceptionHelp; resMan then
					// stays null if the handler returns.
					resMan = _MainFrame.RuntimeEnvironment.RuntimeEngine.TafComponentManager.ResourceManager;
				}
				catch (Exception exc)
				{
					ExceptionHelp.GenerateException("TafApp", "get ResourceManager", exc);
				}
				return resMan;
			}
		}

		public static void Synchronize()
		{
			try
			{
				// Failures here are only traced, so Main can go on to show its error message.
				TafSync.SynchronizeResponsible4GUI();
			}
			catch (Exception exc)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions("TafApp", "Synchronize", exc);
			}
		}
		#endregion

		#region Entry point

		[STAThread]
		private static int Main(string[] args)
		{
			try
			{
				try
				{
					NetTrace.Write("[Taf] Main [{0} ms]\n", Environment.TickCount);
					NetTrace.Write("[Taf] OS version: {0}\n", Environment.OSVersion.ToString());
					NetTrace.Write("[Taf] Runtime version: {0}\n", Environment.Version.ToString());
					Thread.CurrentThread.Name = "TafMain";
					
					string appConfigFilePath;
					// With no arguments, the configuration is TpsConfiguration.xml beside the
					// executable; otherwise the first argument is used as the path unchanged.
					if (args.Length == 0)
					{
						appConfigFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/TpsConfiguration.xml";
					}
					else
					{
						appConfigFilePath = args[0];
					}
			      
					// The second argument selects the platform: "SxTPU3.0" gives SxTPU30, while a
					// missing or unknown value falls back to SxTPU20 with a trace line. For
					// example, args {"cfg.xml", "SxTPU1.0"} gives path cfg.xml and platform
					// SxTPU10.
					if (args.Length > 1)
					{
						if (args[1] == "SxTPU1.0")
						{
							DclBase.Platform = DevicePlatform.SxTPU10;
						}
						else if (args[1] == "SxTPU2.0")
						{
							DclBase.Platform = DevicePlatform.SxTPU20;
						}
						else if (args[1] == "SxTPU3.0")
						{
							DclBase.Platform = DevicePlatform.SxTPU30;
						}
						else
						{
							NetTrace.Write("[Taf] Unexpected Platform '{0}' - SxTPU2 assumed\n", args[1]);
							DclBase.Platform = DevicePlatform.SxTPU20;
						}
					}
					else
					{
						NetTrace.Write("[Taf] No platform specified - SxTPU2 assumed\n");
						DclBase.Platform = DevicePlatform.SxTPU20;
					}
					TafApp app = new TafApp(appConfigFilePath);
					app.Start();
				}
				catch (InternalException exc)
				{
	                // Only communication errors get this fixed message; an InternalException with
	                // any other reason is rethrown to the outer handler.
	                if (exc.Reason == InternalException.ProblemReason.CommunicationError)
	                {
	                    Synchronize();
	                    _message = "The FlexPendant is unable to communicate with the " +
	                               "Robot Controller. The problem is usually due to a problem located " +
	                               "on the Robot Controller. Please try to warm start the Robot " +
	                               "Controller by turning the main switch off and on. If the problem " +
	                               "remains, please contact your DRAVEVIO contact person.";
	                    _title = "Unexpected Communication Error";
	                    // A new thread is a foreground thread by default, so the process stays
	                    // alive after Main returns until the box is closed and TPU.Reset runs.
	                    Thread tmb = new Thread(new ThreadStart(TafMessageBox));
	                    tmb.Start();
	                }
	                else
	                    throw exc;
				}
			}
			catch (Exception exc)
			{
				// The exception text is captured before any further calls, so the message shows
				// the original failure.
				string excStr = exc.ToString();
				ExceptionHelp.TafException("TafApp.cs", "Main", exc);
				Thread tmb = new Thread(new ThreadStart(TafMessageBox));
				try
				{
					Synchronize();
					string activeControl;
					ResourceManager resMan = TafApp.ResourceManager;

					if (TafApp.ActiveControl != null)
						activeControl = TafApp.ActiveControl;
					else
						activeControl = "null";

					// The resource format receives the exception text, the active control and the
					// managed memory in KB; for example, 3,145,728 bytes shows as 3072.
					_message = String.Format(resMan.GetString("COMMON_TXT_UNEXPECTEDMESSAGE"), excStr, activeControl, (GC.GetTotalMemory(false)/1024));
					_title   = resMan.GetString("COMMON_TXT_UNEXPECTEDTITLE");

					tmb.Start();
				}
				catch (Exception exc2)
				{
					// Even if building the message fails, the thread still starts and shows
					// whatever _message and _title hold, which is null if neither was set.
					NetTrace.Write("[Taf] New exception caught in TafApp.cs/Main (2): {0}\n", exc2.ToString());
					tmb.Start();
				}
			}
			return 0;
		}

		private static void TafMessageBox()
		{
			// MessageBox.Show blocks until OK is pressed, so the reset request below runs only
			// after the user has acknowledged the error.
			MessageBox.Show(_message,
					        _title,
					        MessageBoxButtons.OK,
					        MessageBoxIcon.Error,
					        MessageBoxDefaultButton.Button1);

			NetTrace.Write("[Taf] Restart request made from TafApp.cs/Main.\n");
			TPU.Reset();
		}

		#endregion Entry point
	}



	/// <summary>
	/// Creates empty marker files, and File.Create overwrites an existing marker. The tps path is
	/// relative, so where the files land depends on the current working directory.
	/// </summary>
	internal class TafSync
	{
		#region Class methods

		internal static void SynchronizeStarted()
		{
			try
			{
				// On any platform other than Windows CE, these methods do nothing.
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					if (!Directory.Exists(_tps))
						Directory.CreateDirectory(_tps);

					FileStream fs = File.Create(_tps + "/tafOK.txt");
					fs.Close();				
				}
			}
			catch (Exception exc)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions("TafApp.cs/TafSync", "SynchronizeStarted", exc);
			}
		}

		internal static void SynchronizeResponsible4GUI()
		{
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					if (!Directory.Exists(_tps))
						Directory.CreateDirectory(_tps);

					FileStream fs = File.Create(_tps + "/tafGUI.txt");
					fs.Close();				
				}
			}
			catch (Exception exc)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions("TafApp.cs/TafSync", "SynchronizeResponsible4GUI", exc);
			}
		}

		#endregion Class methods

		#region Private part

		private TafSync()
		{
		}

		private const string _tps = "tps";

		#endregion Private part
	}
}
