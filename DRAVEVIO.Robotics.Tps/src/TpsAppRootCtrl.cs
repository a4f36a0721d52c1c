using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.WinCore;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System.Reflection;

namespace DRAVEVIO.Robotics.Tps
{
	/// <summary>
	/// This class is the starting point for TpsApp.
	/// </summary>
	[Tac(TacContainerType.TpuTp)]

	public class TpsAppRootCtrl : ITacSetup, ITacSetupPrePhase, ITacSetupPostPhase, IPendingEventHandlerObjects
	{
		#region Local Data Members

		/// <summary>
		/// Installed means that the Install method has got acknowledgement
		/// that the system is ready for handling Install by DCL.
		/// </summary>
		private bool			_installed = false;

		/// <summary>
		/// This member contains the reference to DRAVEVIO.Robotics.Dcl.Controller.
		/// </summary>
		private Controller		_c = null;

		/// <summary>
		/// DRAVEVIO.Robotics.Dcl.ExceptionHelp.ExceptionHandler.
		/// </summary>
		private DRAVEVIO.Robotics.Dcl.ExceptionHelp.ExceptionMessageHandler _exceptionMessageHandler;

		/// <summary>
		/// TpsAppRootCtrl GUI control.
		/// This control will receive all calls that comes from DCL events.
		/// This to garantie that DCL events will not be handled by two different
		/// threads, which can cause deadlock between DCL object.
		/// The tread that created the control will handle the threads.
		/// </summary>
		private TpsControl		_guiControl = null;

		/// <summary>
		/// This member contains the reference to ITpuTpsite.
		/// </summary>
		private ITafSite		_tafSite = null;

		#region String messages

		/// <summary>
		/// string that holds the message for the windows title bar,
		/// when the system has entered system failure mode
		/// and a restart has been triggerd.
		/// </summary>
		private string			_systemFailureModeRestartMessageTitle = null;

		/// <summary>
		/// string that holds the message for system failure mode restart message.
		/// This is shown when an exception has been caught, due to an internal error
		/// within Taf.
		/// </summary>
		private string			_systemFailureModeRestartMessage = null;

		/// <summary>
		/// string that holds the message for the windows title bar,
		/// when an operation has timed out.
		/// </summary>
		private string			_operationTimedOutMessageTitle = null;

		/// <summary>
		/// string that holds the message for operation has timed out.
		/// </summary>
		private string			_operationTimedOutMessage = null;

		/// <summary>
		/// string that holds the message for the windows title bar,
		/// when an out of memory error has occurred.
		/// </summary>
		private string			_outOfMemoryRestartMessageTitle = null;

		/// <summary>
		/// string that holds the restart message for out of memory error.
		/// </summary>
		private string			_outOfMemoryRestartMessage = null;

		/// <summary>
		/// string that holds the message for the windows title bar,
		/// when the system has entered system failure mode.
		/// </summary>
		private string			_enterSystemFailureMessageTitle = null;

		/// <summary>
		/// string that holds the message for when the system has entered system failure mode.
		/// </summary>
		private string			_enterSystemFailureMessageMessage = null;

		#endregion

		/// <summary>
		/// The lock object for synchronize the access to the _pendingObjects member.
		/// </summary>
		private object _lockPendingObjects = new object();

		/// <summary>
		/// This member contains objects that need to live throughout the application
		/// but are not referenced from anywhere else. If they are not referenced
		/// in someway they may be garbage collected.
		/// </summary>
		private ArrayList		_pendingObjects = null;

		#endregion

		/// <summary>
		/// The class constructor. 
		/// </summary>
		public TpsAppRootCtrl()
		{
		}

		#region ITacSetup Members

		/// <summary>
		/// Called by TAF to order release of all DCL object and really close down.
		/// </summary>
		void ITacSetup.Uninstall()
		{
			const string funcName = "ITacSetup.Uninstall";
			try
			{
				// The UAS subscription is removed first, so no logon message can start closing or
				// reopening items during teardown.
				TafReflector.UnsubscribeCategory(this, TafReflector_TafReflectorMessage, "UAS");
				if(System.Environment.OSVersion.Platform != System.PlatformID.WinCE)
				{
					TpsOptionInstaller.UnInstallVCOptions();
				}
				if(_c != null)
				{
					// StateChange is detached before Dispose, so a late SysFail event cannot reach
					// a disposed controller.
					_c.StateChange				-= new Controller.StateChangeHandler(Controller_StateChange);
					_c.Dispose();
					_c = null;
				}
				if(_exceptionMessageHandler != null)
				{
					ExceptionHelp.ExceptionMessage	-= _exceptionMessageHandler;
					_exceptionMessageHandler		= null;
				}
				_tafSite		= null;
				// _guiControl is disposed only after both handlers that Invoke on it have been
				// removed.
				if(_guiControl != null)
				{
					_guiControl.Dispose();
					_guiControl	= null;
				}
				ExceptionHelp.Terminate();
				// Clearing _installed lets a later Install run the full setup again.
				_installed		= false;
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, funcName, exp);
			}
		}

		#region MessageBox
		
		/// <summary>
		/// Show MessageBox.
		/// </summary>
		/// <param name="sender">Sender of event request.</param>
		/// <param name="e">Event arguments.</param>
		private void _restartRequest(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.Yes || e.DialogResult == DialogResult.OK)
				{
					NetTrace.Write("Restart request made from TpsAppRootCtrl\n");
					TPU.Reset();
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "_restartRequest", exp);
			}
		}

		#endregion

		#region ExceptionMessage
		
		/// <summary>
		/// callback function in order to trap when a exception has been made.
		/// </summary>
		private void DisplayMessageBoxOnGUIThread(object sender, EventArgs eArgs)
		{
			//Unbox the event arguments
			ExceptionMessageBoxEventArgs args = (ExceptionMessageBoxEventArgs)eArgs;

			MessageBoxButtons buttons;
			if(args._useYesNoButton)
			{
				buttons = MessageBoxButtons.YesNo;
			}
			else
			{
				buttons = MessageBoxButtons.OK;
			}
			
			if(args._restart)
			{
				GTPUMessageBox.Show(null,
									new MessageBoxEventHandler(_restartRequest), 
									args._message,
									args._title,
									MessageBoxIcon.Stop,
									buttons);
			}
			else
			{
				GTPUMessageBox.Show(null,
									null,//no callback function just return
									args._message,
									args._title,
									MessageBoxIcon.Stop,
									buttons);
			}
		}


		/// <summary>
		/// callback function in order to trap when a exception has been made.
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="message"></param>
		/// <param name="title"></param>
		/// <param name="requiresRestart"></param>
		/// <param name="isExceptionCallstack"></param>
		private void OnExceptionMessage(Exception exception, string message, string title, bool requiresRestart, bool isExceptionCallstack)
		{
			bool useYesNoButton = false;
			try 
			{	
				// A null message means the caller gave no text. Only timeouts, sysfail rejects and
				// out-of-memory get a built-in text, and any other exception produces no dialog. A
				// caller-supplied message keeps the caller's restart flag and an OK button.
				if(message == null)
				{
					//We only want pop up a message box when exception that triggered it has not come from
					//any tp view controller code.
					InternalException ieExcp = exception as InternalException;
					if(ieExcp != null && ieExcp.Reason == InternalException.ProblemReason.TimeOutExpired)
					{
						title = _operationTimedOutMessageTitle;
						message = _operationTimedOutMessage;
						// Only the timeout case offers Yes/No. _restartRequest resets the unit on
						// Yes or OK, so answering No closes the box without a restart.
						useYesNoButton = true;
						requiresRestart = true;
					}
					else if(exception is SysfailRejectException)
					{
						title = _systemFailureModeRestartMessageTitle;
						message = _systemFailureModeRestartMessage;
						requiresRestart = true;
					}
					else if(exception is OutOfMemoryException)
					{
						title = _outOfMemoryRestartMessageTitle;
						message = _outOfMemoryRestartMessage;
						requiresRestart = true;
					}
					else
					{
						return;
					}
				}
				if(isExceptionCallstack)
				{
					// Invoke throws if _guiControl is null or has no handle yet. The catch only
					// traces it, so no dialog is shown.
					_guiControl.Invoke(new EventHandler(DisplayMessageBoxOnGUIThread), 
						new object[2] {null, new ExceptionMessageBoxEventArgs(title, message, requiresRestart, useYesNoButton)});
					
				}
				else
				{
					_guiControl.Invoke(new EventHandler(DisplayMessageBoxOnGUIThread), 
						new object[2] {null, new ExceptionMessageBoxEventArgs(title, message, requiresRestart, useYesNoButton)});
				}
			}
			catch (Exception exp)
			{
				// Failures while reporting are only traced, so this handler never raises a new
				// exception into the thread that reported the first one.
				NetTrace.Write("Exception in TpsAppRootCtrl.cs:OnExceptionMessage {0}\n", exp.ToString());
			}
		}
		
		/// <summary>
		/// type that contains the arguments that describe a message box.
		/// </summary>
		private class ExceptionMessageBoxEventArgs : EventArgs
		{
			public ExceptionMessageBoxEventArgs(string title, string message, bool restart, bool useYesNoButton)
			{
				this._title			= title;
				this._message		= message;
				this._restart		= restart;
				this._useYesNoButton= useYesNoButton;
			}
			public string _title;
			public string _message;
			public bool _restart;
			public bool _useYesNoButton;
		}

		#endregion

		/// <summary>
		/// Installation is performed for the DCL, rest is done in PostInstallPhase for the GUI.
		/// </summary>
		/// <param name="tafSite">TAF object.</param>
		/// <param name="initData">Startup parameters.</param>
		/// <returns>True if it worked.</returns>
		bool ITacSetupPrePhase.Install(object tafSite, object initData)
		{
			try
			{
				if(_installed)
				{
					return true;
				}

				// A wrong argument type throws InvalidCastException into the outer catch, yet the
				// method still returns true.
				_tafSite		= (ITafSite)tafSite;

				_guiControl		= new TpsControl();
				string startupArgument		= (string)initData;
			
				// The URL is set before any Controller is constructed, both here and in
				// ITacSetup.Install.
				DclBase.ControllerUrl	= startupArgument;
				// Auto login is off because _Login performs the logon explicitly.
				DclBase.AutoLogin		= false;

				if(System.Environment.OSVersion.Platform != System.PlatformID.WinCE)
				{
					_c = new Controller();
					_Login();	// may or may not perform a user login.
					TafReflector.SubscribeCategory(this, TafReflector_TafReflectorMessage, "UAS");
				}

				//
				// Take settings
				//
				TpsFPSystemSettings settings	= new TpsFPSystemSettings(string.Empty);
				
				string conversionRule	= settings.GetProperty(@"ExceptionHandling", @"ConversionRule");
				// If the setting is missing, the current ConversionRule is kept. Any value other
				// than the exact, case-sensitive name of CheckOutStatus falls back to Default, for
				// example "checkoutstatus".
				if(conversionRule != null)
				{
					if(conversionRule == DRAVEVIO.Robotics.Dcl.ExceptionHelp.ConversionRuleFromHRes2Exception.CheckOutStatus.ToString())
					{
						DRAVEVIO.Robotics.Dcl.ExceptionHelp.ConversionRule = DRAVEVIO.Robotics.Dcl.ExceptionHelp.ConversionRuleFromHRes2Exception.CheckOutStatus;
					}
					else
					{
						DRAVEVIO.Robotics.Dcl.ExceptionHelp.ConversionRule = DRAVEVIO.Robotics.Dcl.ExceptionHelp.ConversionRuleFromHRes2Exception.Default;
					}
				}

				//
				// This decides on how informative the exception dialog shall be.
				//
				string exceptionDisplayLevel	= settings.GetProperty(@"ExceptionHandling", @"DisplayLevel");
				if(exceptionDisplayLevel != null)
				{
					// A non-numeric DisplayLevel makes Convert throw FormatException, which skips
					// the rest of the pre-phase. The background, the error strings and the
					// joystick are then never set, and the error titles and messages stay null.
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.DisplayLevel	= Convert.ToInt32(exceptionDisplayLevel, 10);
				}

				//
				// Create fileSystem object
				//
				string	backgroundImage				= settings.GetProperty(@"Display", @"BackgroundImage");
				// A null or empty setting leaves the background unchanged.
				if (backgroundImage != null && backgroundImage != string.Empty)// Assumption: non-trivial file name.
				{
					using(FileSystem fileSystem		= new DRAVEVIO.Robotics.Dcl.FileSystem())
					{
						if(System.Environment.OSVersion.Platform != System.PlatformID.WinCE)
						{	// On pc copy file to relative path.
							try
							{
								((ITafMisc)tafSite).SetNewBackgroundImage(fileSystem.ConvertFilePath(backgroundImage));
							}
							catch(GeneralException excp)
							{
								ExceptionHelp.TraceHandledSystemExceptions(this, "PreInstallPhase1", excp, $"Invalid background image file {backgroundImage}");
							}
							catch(Exception exp)
							{
								ExceptionHelp.HandleException(this, "ITacSetupPrePhase.Install", exp);
							}
						}
						else
						{	// On CE copy file to another location and use that path instead.
							// fileCached becomes true only after the copy succeeds, so a failed
							// copy never switches the background to the cached path.
							bool fileCached = false;
							try
							{
								// Make sure the path actually exist.
								if(Directory.Exists("/tps") == false)
								{
									Directory.CreateDirectory("/tps");
								}
								fileSystem.GetFileUsingPath(backgroundImage, "/tps/NewBackground.gif");
								fileCached = true;
							}
							catch(GeneralException excp)
							{
								ExceptionHelp.TraceHandledSystemExceptions(this, "ITacSetupPrePhase.Install", excp, $"Failed to load background image file {backgroundImage}");
							}
							catch(Exception exp)
							{
								ExceptionHelp.HandleException(this, "ITacSetupPrePhase.Install", exp, $"Failed to load background image file {backgroundImage}");
							}

							if(fileCached)
							{
								try
								{
									((ITafMisc)tafSite).SetNewBackgroundImage("/tps/NewBackground.gif");
								}
								catch(GeneralException excp)
								{
									ExceptionHelp.TraceHandledSystemExceptions(this, "ITacSetupPrePhase.Install", excp, $"Invalid background image file {backgroundImage}");
								}
								catch(Exception exp)
								{
									ExceptionHelp.HandleException(this, "ITacSetupPrePhase.Install", exp);
								}
							}
						}
					}
				}

				//
				// This metod prepares a lot of string to be used as error messages.
				//
				TpsResourceManager tpsFPResManager	= new TpsResourceManager();

				// OnExceptionMessage reads these strings. Any exception raised before this point
				// is shown with null title and message.
				_systemFailureModeRestartMessageTitle	= tpsFPResManager.GetString("COMMON_TXT_SYSFAILRESTARTTITLE");
				_systemFailureModeRestartMessage		= tpsFPResManager.GetString("COMMON_TXT_SYSFAILRESTARTMSG");

				_operationTimedOutMessageTitle			= tpsFPResManager.GetString("COMMON_TXT_OPTIMEDOUTTITLE");
				_operationTimedOutMessage				= tpsFPResManager.GetString("COMMON_TXT_OPTIMEDOUTMSG");

				_outOfMemoryRestartMessageTitle		= tpsFPResManager.GetString("COMMON_TXT_OUTOFMEMRESTARTTITLE");
				_outOfMemoryRestartMessage			= tpsFPResManager.GetString("COMMON_TXT_OUTOFMEMRESTARTMSG");

				_enterSystemFailureMessageTitle		= tpsFPResManager.GetString("COMMON_TXT_ENTERSYSTEMFAILURETITLE");
				_enterSystemFailureMessageMessage	= tpsFPResManager.GetString("COMMON_TXT_ENTERSYSTEMFAILUREMSG");

				//
				// Update Joystick
				//
				UpdateJoystickConfiguration(settings);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ITacSetupPrePhase.Install", exp);
			}
			return true;
		}

		/// <summary>
		/// Installation is performed.
		/// </summary>
		/// <param name="tafSite">TAF object.</param>
		/// <param name="initData">Startup parameters.</param>
		/// <returns>True if it worked.</returns>
		bool ITacSetupPostPhase.Install(object tafSite, object initData)
		{
			try
			{
				UpdateBackupSettings();

				// If the pre-phase left _c null, this throws and the catch reports it. Options are
				// installed only when the controller is not in SysFail.
				_c.SyncWithFileLoading();
				//moved here to ensure that the event handlers are connected
				//before any subscribed events are received.
				if(_c.State != Controller.StateType.SysFail)
				{
					TpsOptionInstaller.InstallOptions(_tafSite);
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ITacSetupPostPhase.Install", exp);
			}
			return true;
		}


		/// <summary>
		/// Starts done on all Dcl objects.
		/// This to make sure that it awake up on the right thread.
		/// </summary>
		/// <param name="tafSite">TAF object.</param>
		/// <param name="initData">Startup parameters.</param>
		/// <returns>True if it worked.</returns>
		bool ITacSetup.Install(object tafSite, object initData)
		{
			try
			{
				if(_installed)
				{
					return true;
				}

				// On WinCE the Controller is created, logged on and subscribed here. On other
				// platforms the pre-phase has already done this, so _c must be set by the time
				// State is read below.
				if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
				{
					_c = new Controller();
					_Login();	// may or may not perform a user login.
					TafReflector.SubscribeCategory(this, TafReflector_TafReflectorMessage, "UAS");
				}

				// If the pre-phase failed to create _c, this throws, the catch reports it, and
				// _installed stays false.
				DRAVEVIO.Robotics.Dcl.Controller.StateType state = _c.State;
				if(state == Controller.StateType.SysFail)
				{	// Guard the case where the system is already in a system fail state.
					// Starting in SysFail sets SysFailStartMode, and EnteringSystemFailureState
					// acts only while that flag is false. So while it stays true, a later SysFail
					// state change does not close items or start the sysfail app again.
					DclBase.SysFailState		= true;
					DclBase.SysFailStartMode	= true;
					// But do not call EnteringSystemFailureState() from here directly,
					// the AppFw needs to be able to finish starting and deal with pending events.
				}
				else
				{
					DRAVEVIO.Robotics.Dcl.DclBase.SysFailState		= false;
					DRAVEVIO.Robotics.Dcl.DclBase.SysFailStartMode	= false;
				}

				_exceptionMessageHandler		= new DRAVEVIO.Robotics.Dcl.ExceptionHelp.ExceptionMessageHandler(OnExceptionMessage);
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ExceptionMessage	+= _exceptionMessageHandler;

				// StateChange is attached only after both SysFail flags are set. A SysFail event
				// therefore always sees the recorded start state.
				_c.StateChange					+=new Controller.StateChangeHandler(Controller_StateChange);

				// _installed is set last. If any earlier step throws, it stays false and a
				// repeated Install runs the whole sequence again.
				_installed						= true;
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ITacSetup.Install", exp);
			}
			return true;
		}

		#endregion

		#region SystemFailure

		/// <summary>
		/// Sets the system state to SysFail, closes running apps and starts sysfail app.
		/// Needs to be raised from the same thread as the constructor was called from for this object!
		/// </summary>
		/// <param name="sender">Contains sender for the event.</param>
		/// <param name="eArgs">EventArgs object holder for eventual extra event arguments.</param>
		private void EnteringSystemFailureState(object sender, EventArgs eArgs)
		{
			try 
			{
				// SysFailStartMode also guards against re-entry: it is raised before the site is
				// closed and lowered only at the end. An exception in between leaves it true, and
				// later SysFail events are then ignored.
				if(DclBase.SysFailStartMode == false)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					DclBase.SysFailState		= true;
					DclBase.SysFailStartMode	= true;

					// Items are closed before StartSysItems, so the sysfail app starts in an
					// emptied site.
					_tafSite.CloseItemsEx();
					// will by the Tac framework be terminated, this will not directly result in any
					// uninstall call from the framework

					_tafSite.StartSysItems();//will load sysfail app

					//When FormGUI is used initiate a message pop-up so that the user knows what happened!
					GTPUMessageBox.Show(null, 
										null, 
										_enterSystemFailureMessageMessage,
										_enterSystemFailureMessageTitle,
										MessageBoxIcon.Stop,
										MessageBoxButtons.OK);

					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					DclBase.SysFailStartMode	= false;
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "EnteringSystemFailureState", exp);
			}
		}

		/// <summary>
		/// Called when DclBase object changes state.
		/// </summary>
		/// <param name="sender">Sender of change state.</param>
		/// <param name="data">Event arguments.</param>
		private void Controller_StateChange(object sender, DRAVEVIO.Robotics.Dcl.Controller.StateTypeArgs data)
		{
			try 
			{
				if(data.State == Controller.StateType.SysFail && _guiControl != null)
				{
					// Invoke runs the switch on the thread that created _guiControl and blocks the
					// DCL thread until it returns. Events arriving after Uninstall has cleared
					// _guiControl are dropped.
					_guiControl.Invoke(new EventHandler(EnteringSystemFailureState), 
						new object[2] {null, null});
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "Controller_StateChange", exp);
			}
		}

		#endregion SystemFailure

		#region Joystick values

		/// <summary>
		/// Helper function to retrieve the joystick values.
		/// </summary>
		/// <param name="settings">The settings.</param>
		private void UpdateJoystickConfiguration(TpsFPSystemSettings settings)
		{
			try
			{
				if(settings != null)
				{
					// read settings and store values
					string posJoyStickValues	= settings.GetProperty(@"Joystick Values", "Pos");
					string negJoyStickValues	= settings.GetProperty(@"Joystick Values", "Neg");

					int[] posJoyStickValuesInt	= GetJoystickValues(posJoyStickValues);
					int[] negJoyStickValuesInt	= GetJoystickValues(negJoyStickValues);

					// Both lists must be non-empty, but their lengths are not compared. For
					// example, Pos "10,20,30" gives {10,20,30}.
					if(posJoyStickValuesInt.Length > 0 && negJoyStickValuesInt.Length > 0)
					{
						DRAVEVIO.Robotics.Dcl.Internal.DeviceServer.ConfigureJoystick(0, posJoyStickValuesInt, negJoyStickValuesInt);

						NetTrace.Write("[TpsAppRootCtrl] Joystick configuration - Positive: {0}\n", posJoyStickValues);
						NetTrace.Write("[TpsAppRootCtrl] Joystick configuration - Negative: {0}\n", negJoyStickValues);
					}
				}
			}
			catch(Exception exp)
			{
				ExceptionHelp.HandleException(this, "UpdateJoystickConfiguration", exp);
			}
		}

		/// <summary>
		/// Helper function to retrieve the joystick values.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>Returns the joystick values.</returns>
		private int[] GetJoystickValues(string data)
		{
			int[] arr = new int[0];
			try
			{
				if(data != null && data != string.Empty)
				{
					string[] items	= data.Split(new char[] {','});
					if(items.Length > 0)
					{
						arr		= new int[items.Length];
						for(int i = 0; i < items.Length; ++i)
						{
							try
							{
								// Convert.ToInt32 tolerates surrounding spaces, so "10, 20"
								// parses. An empty item, as in "10,,20", throws FormatException.
								arr[i]		= Convert.ToInt32(items[i]);
							}
							catch(Exception callExp)
							{
								ExceptionHelp.GenerateException(this, "GetJoystickValues", callExp, data);
							}
						}
					}
				}
			}
			catch(Exception exp)
			{
				ExceptionHelp.GenerateException(this, "GetJoystickValues", exp);
			}
			return arr;
		}

		#region Update Backup&Restore Settings
		/// <summary>
		/// Update the backup settings.
		/// </summary>
		private void UpdateBackupSettings()
		{
			try
			{
				NetTrace.Write("[TpsAppRootCtrl] UpdateBackupSettings .... [{0}]\n", Environment.TickCount);

				string className		= "TpsViewBackupAndRestore.dll";
				string typeFullName		= "DRAVEVIO.Robotics.Tps.Views.TpsViewBackupAndRestore";

				// The view is reached by reflection, so this assembly needs no compile-time
				// reference to it. A missing assembly, type or method is skipped without a
				// message.
				Assembly asm			= TafAssembly.Load(className);
				if(asm != null)
				{
					Type objType		= asm.GetType(typeFullName);
					if(objType != null)
					{
						object obj		= asm.CreateInstance(typeFullName);
						try
						{
							if(obj != null)
							{
								// Get the method info
								System.Reflection.MethodInfo methodInfo = objType.GetMethod("UpdateBackupSettings", 
									BindingFlags.Public | BindingFlags.Instance);
								if(methodInfo != null)
								{
									// Exceptions from the invoked method arrive wrapped in
									// TargetInvocationException and are handled by the outer
									// catch.
									methodInfo.Invoke(obj, new object[0]);

									NetTrace.Write("[TpsAppRootCtrl] UpdateBackupSettings done [{0}]\n", Environment.TickCount);
								}
							}
						}
						finally
						{
							// The instance is disposed even when Invoke throws.
							if(obj != null)
							{
								IDisposable iDispose = obj as IDisposable;
								if(iDispose != null)
								{
									iDispose.Dispose();
								}
							}
						}
					}
				}
			}
			catch(Exception exp)
			{
				ExceptionHelp.HandleException(this, "UpdateBackupSettings", exp);
			}
		}
		#endregion

		#endregion Joystick values

		#region Login
		private void _Login()
		{
			const string funcName = "_Login";
			try 
			{
				try
				{
					_c.Logon("Default User", "robotics");
				}
				catch(GeneralException ex)
				{
					// Only a GeneralException from Logon falls back to the login form. Any other
					// exception goes to GenerateException and no form is shown.
					ExceptionHelp.TraceHandledSystemExceptions(this, funcName, ex);
					if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
					{
						FileStream fs = System.IO.File.Create("tps/tafOK.txt");
						fs.Close();
					}
					TpsFormUAS loginForm = new TpsFormUAS(_tafSite);
					loginForm.Show();
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, funcName, exp);
			}
		}

		/// <summary>
		/// Needs to be raised from the main thread for this object! GUI communication <---------!
		/// </summary>
		private void TafReflector_TafReflectorMessage(object sender, TafReflectionMessage message)
		{
			try
			{
				if(message.Category == "UAS" && message.Message == "Logon")
				{
					_tafSite.CloseItemsEx();
					try
					{
						// A failed LogOff is only traced, so the user switch still continues.
						_c.LogOff();
					}
					catch (System.Exception ex)
					{
						ExceptionHelp.TraceUnhandledSystemExceptions(this, "TafReflector_TafReflectorMessage", ex);
					}
					System.GC.Collect();
					// Passing true forces a full collection. WaitForPendingFinalizers then lets
					// finalizers of the closed items run before the remaining objects are logged.
					System.GC.GetTotalMemory(true);
					System.GC.WaitForPendingFinalizers();
					DRAVEVIO.Robotics.Diagnostics.ObjectTracker.LogCurrentObjects();

					TafReflector.HideTafCloseButton();

					//Because we are handling a TafReflectorMessage that is asynchronous to the thread that
					//set up this class, this will not work as we can not call GUI controls from a thread
					//other than the thread that created them.
					LogonInfo userLogon = message.Data as LogonInfo;
					// Data that is not a LogonInfo takes the dialog path, just as a named user
					// does.
					if(userLogon != null && userLogon.User == "Default User")
					{
						// The default user is logged on again directly and the system items
						// restart without a dialog.
						_Login();
						TafReflector.ShowTafCloseButton();
						TafReflector.DecactivateTafCloseButton();
						_tafSite.StartSysItems();
						Cursor.Current = Cursors.Default;
					}
					else
					{
						TpsDialogUAS dlgLogin = new TpsDialogUAS(_tafSite);
						ITafTPDialogSite dlgSite = _tafSite as ITafTPDialogSite;
						TacContainerContext dlgCtx;
						_tafSite.GetContainerContext(this, out dlgCtx);
						TacDialogStatus dlgStatus;
						dlgSite.OpenDialog(ref dlgCtx, dlgLogin, out dlgStatus);
						Cursor.Current = Cursors.Default;
					}
				}
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "TafReflector_TafReflectorMessage", exp);
			}
		}
		#endregion

		#region IPendingEventHandlerObjects Members

		/// <summary>
		/// Add a object that needs to live throughout the application lifetime.
		/// </summary>
		/// <remarks>
		/// This method is thread safe.
		/// </remarks>
		/// <param name="obj">The object to keep alive.</param>
		void IPendingEventHandlerObjects.AddPendingObject(object obj)
		{
			// The list is created lazily under the lock. Duplicates are kept, so an object added
			// twice stays referenced until it has been removed twice.
			lock(_lockPendingObjects)
			{
				if(this._pendingObjects == null)
				{
					_pendingObjects = new ArrayList();
				}
				_pendingObjects.Add(obj);
			}
		}
		
		/// <summary>
		/// Remove a object from the internal was keep alive array.
		/// </summary>
		/// <remarks>
		/// This method is thread safe.
		/// </remarks>
		/// <param name="obj">The object to remove.</param>
		void IPendingEventHandlerObjects.RemovePendingObject(object obj)
		{
			lock(_lockPendingObjects)
			{
				if(this._pendingObjects != null)
				{
					// ArrayList.Remove drops only the first match and ignores objects not in the
					// list.
					_pendingObjects.Remove(obj);
				}
			}
		}
		#endregion
	}
}
