using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Operate;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.TPExceptions;

using StateType = DRAVEVIO.Robotics.Dcl.Controller.StateType;
using StateTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.StateTypeArgs;
using StateChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.StateChangeHandler;
using OperatingModeType = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType;
using OperatingModeTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs;
using OperatingModeChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeChangeHandler;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// TpsQuickSet a taf derived control that implements the quick settings
	/// </summary>
	[Tac(TacContainerType.Task)]
    public class TpsQuickSet : TacFormLauncherBase, ITacSetup, ITacSetupPrePhase, ITacSetupPostPhase, IMrsAdaptions
    {
        /// <summary>HResult returned when a mastership request is denied</summary>
        private const int MasterRequestDenied = -1073445862;
        /// <summary>Flag for if the user active this control</summary>
        private bool _active = false;
        /// <summary>The tps resource manager</summary>
        private TpsResourceManager _tpsRM;
        /// <summary>The Dcl device server</summary>
        private DeviceServer _deviceserver;
        /// <summary>The Dcl controller</summary>
        private Controller _dclController;
        /// <summary>The Dcl RAPID</summary>
        private Rapid _dclRapid;
        /// <summary>The Dcl jogging</summary>
        private Jogging _dclJogging;
        /// <summary>The Dcl configuration</summary>
        private Cfg _dclCfg;
        /// <summary>The Dcl controller state of this installation</summary>
        private StateType _state = StateType.Unknown;
        /// <summary>The controller mode of this installation</summary>      
        private OperatingModeType _mode = OperatingModeType.Simulation;
		/// <summary>The Tps execute</summary>
        private TpsExecute _tpsExecute;
        /// <summary>TpsQuickSetObjects</summary>
        private ArrayList _tpsQuickObjects;
        /// <summary>All quick buttons</summary>
        private ArrayList _btns;
        /// <summary>_activeIndex</summary>
        private int _activeIndex = -1;
        /// <summary>Normal Background image</summary>
        private Image _image = null;
        /// <summary>Active/Selected background image</summary>
        private Image _imageSel = null;
        /// <summary>Nonhelpconnected Background image</summary>
        private Image _imageEmpty = null;
        /// <summary>Nonhelpconnected active/Nonhelpconnected Background image</summary>
        private Image _imageEmptySel = null;
        /// <summary>The pen to use when drawing the current mech unit</summary>
        private Pen _coordPen = null;
        /// <summary>Background Brush</summary>
        private Brush _brush = null;
        /// <summary>Font</summary>
        private Font _font = null;
        /// <summary>Site interface</summary>
        private ITafSite _itafSite = null;
		/// <summary>Flag if the remote console is installed</summary>
		private bool _installed = false;
        /// <summary>
        /// Created by CreateForm and null until then, which CloseForms checks.
        /// </summary>
        private Quickbar _quickBar = null;
        #region Fixture Pilot Quickset Added for TPU3
        /// <summary>Used to toggle between the current and previous(if limited to 2) mechanical units</summary>
        private bool toggleMechs = false;
        /// <summary>used to keep track of the active mech unit for refreshing the UI</summary>
        private MechUnitInfo lastMechanicalUnit = null;
        /// <summary>Used to toggle between the current and previous (if limited to 2) mechanical unit</summary>
        private MechUnitInfo previousMechanicalUnit;
        /// <summary>Used to toggle the valid mechanical units</summary>
        private MechUnitInfo[] mechs;
        /// <summary>Used to track the index of the active mechanical unit</summary>
        private int activeMechIndex = 0;  
        /// <summary>Used to track if we only have one mechanical unit</summary>
        private bool onlyOneMechInstalled = false;
        /// <summary>Used to track lists of allowed motion modes</summary>
        private MotionModeType[] modes;
        /// <summary>Flag for if the linear or robot modes are allowed for the active mechanical unit</summary>
        private bool linearModeAllowed = false;
        /// <summary>Flag for if the reorient (robot rotate) mode is allowed for the active mechanical unit</summary>
        private bool reorientModeAllowed = false;
        /// <summary>Flag for if the axis group 1 modes are allowed for the active mechanical unit</summary>
        private bool axisgroup1Allowed = false;
        /// <summary>Flag for if the axis group 2 modes are allowed for the active mechanical unit</summary>
        private bool axisgroup2Allowed = false;
        /// <summary>Flag for if the axis group 3 modes are allowed for the active mechanical unit</summary>
        private bool axisgroup3Allowed = false;
        /// <summary>Used to track the motion mode for the user control</summary>
        private MotionModeType lastMotionMode = MotionModeType.None;
        /// <summary>Used to track the motion mode for the user control</summary>
        private MotionModeType previousMotionMode = MotionModeType.None;       
        /// <summary>Used to track the last saved increment for the user control</summary>
        private IncrementalModeType lastSavedIncrement = IncrementalModeType.No;
        ///<summary>An image for the increment</summary>     
        private Image _imgIncrement = null;
        ///<summary>An image for the motion mode</summary>     
        private Image _imgMotionMode = null;
        /// <summary>Active mechanical unit name</summary>
        private string mechanicalUnitName = string.Empty;
        /// <summary>
        /// fpSysSettings
        /// </summary>
        private FPQuickSetSysSettings _fpSysSettings = null;       
        #endregion        
        #region MrSx Adaption
        /// <summary>
        /// True while the joystick error box is shown.
        /// </summary>
        private bool _bActiveMsg = false;
        #endregion
		/// <summary>
		/// Default constructor
		/// </summary>
		public TpsQuickSet()
		{
			try
			{
                // The lists exist from construction so Dispose and the button loops can iterate
                // them before installation.
                _tpsQuickObjects = new ArrayList();
                _btns = new ArrayList();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsQuickSet", ex);
			}
			
			// Component name must always be set
			Name = "QuickSetButton";
		}
        /// <summary>
        /// Removes the control from the TaskPanel
        /// </summary>
        public void Uninstall()
        {
			try
			{
				// _active is cleared first so the StateChange, OperatingModeChange and JogError
				// handlers ignore events arriving during teardown.
				_active = false;
                _installed = false;
                _itafSite = null;

				// Destroy tps execute
				if(_tpsExecute != null)
				{
					_tpsExecute.Dispose();
					// Set to null so Dispose does not dispose it a second time.
					_tpsExecute = null;
				}

				// Check the controller state
				if(_state != StateType.NoExecPower)
				{
					// Unsubscribe to dcl event handlers
					_dclController.StateChange -= new StateChangeHandler(OnStateChange);
					_dclController.OperatingModeChange -= new OperatingModeChangeHandler(OnOperatingModeChange);

					// Check if we have valid jogging
					if(_dclJogging != null)
					{
						// Mirrors the subscriptions made in ITacSetup.Install: JogError whenever
						// jogging exists, the rest only on SmartTpu3.
						_dclJogging.JogError -= new System.EventHandler(_dclJogging_JogError);
                        if (DclBase.Platform == DevicePlatform.SmartTpu3)
                        {
                            // Unsubscribe to the reflector service
                            TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(OnTafReflectorMessage), new string[] { "JOGGINGKEYS" });
                            _dclJogging.IncrementalModeTypeChanged -= new System.EventHandler(OnIncrementalModeChange);
                            _dclJogging.ActiveMechUnitDataChanged -= new MechUnitDataEventHandler(OnActiveMechUnitDataChanged);
                            _dclJogging.ActiveMechUnitChanged -= new EventHandler(OnActiveMechUnitChanged);
                        }
                    }
				}
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Uninstall", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Uninstall", ex);
            }            
		}
        /// <summary>
        /// Explicit implementation of Uninstall method in ITacSetup interface.
        /// </summary>
        void ITacSetup.Uninstall()
        {
			try
			{
				Uninstall();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ITacSetup.Uninstall", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ITacSetup.Uninstall", ex);
            }            
        }
        /// <summary>
        /// Adds the quickset control to the TaskPanel.
        /// </summary>
        /// <param name="tafSite">Taf site interface (not used)</param>
        /// <param name="initData">Always null (not used)</param>
        /// <returns>Always true for successful install (not used)</returns>
        public bool Install(object tafSite, object initData)
        {
			try
			{
				_active = true;
                _itafSite = (ITafSite)tafSite;
				// ITacSetup.Install and the paint code use _tpsRM and these images, so this
				// pre-phase must run first.
				_tpsRM = new TpsResourceManager();
				_image = _tpsRM.GetImage("TpsQuickSet.gif");
				_imageSel = _tpsRM.GetImage("TpsQuickSetSel.gif");
                _imageEmpty = _tpsRM.GetImage("TpsQuickSetEmpty.gif");
                _imageEmptySel = _tpsRM.GetImage("TpsQuickSetEmptySel.gif");

				_coordPen = new Pen(Color.Black);
				// The brush takes ForeColor at install time; later ForeColor changes do not reach
				// it.
				_brush = new SolidBrush(ForeColor);


			}
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Install", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Install", ex);
            }
			return true;
		}
        /// <summary>
        /// Explicit implementation of Install method in ITacSetupPrePhase interface.
        /// </summary>
        /// <param name="tafSite">Taf site interface (not used)</param>
        /// <param name="initData">Always null (not used)</param>
        /// <returns>Always true (not used)</returns>
        bool ITacSetupPrePhase.Install(object tafSite, object initData)
		{
			try
			{
				Install(tafSite, initData);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ITacSetupPrePhase.Install", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ITacSetupPrePhase.Install", ex);
            }
            return true;
        }
        /// <summary>
        /// Explicit implementation of Install method in ITacSetup interface
        /// </summary>
        /// <param name="tafSite">Taf site interface (not used)</param>
        /// <param name="initData">Always null (not used)</param>
        /// <returns>Always true</returns>
        bool ITacSetup.Install(object tafSite, object initData)
        {
			// Main install step. It uses _tpsRM and _itafSite set by the pre-phase Install, so it
			// must run after that. With no execution power nothing else is created: _dclJogging,
			// _dclRapid and _tpsExecute stay null and no quick objects are added.
			try
			{
				// Create a new controller
				_dclController = new Controller();
				
				// Check the controller state
				if(_dclController != null)
				{
					// _mode and _state are read once here. After that the StateChange and
					// OperatingModeChange handlers keep them current.
					_mode = _dclController.OperatingMode;
					_state = _dclController.State;

					// Check the controller state
					if(_state != StateType.NoExecPower)
					{
						// Create jogging - doesn't install in intro mode
						try
						{
							// The axis count is not used. Reading it makes an unreachable active
							// unit fail inside this try rather than later.
							_dclJogging = Jogging.CreateDclJogging();
							// Read the number of axes of the active mech unit
							int noOfAxis = _dclJogging.ActiveMechUnit.NoOfAxis;
						}
						catch(GeneralException gex)
						{
							// Only this HResult clears _dclJogging explicitly. A null _dclJogging
							// drops the mech unit and increment quick objects, the jog error
							// handling and all jog-key handling.
							if(gex.HResult == -1073436668)
								_dclJogging = null;
						}

						// Create a new device server
						_deviceserver = new DeviceServer();

						// Create Rapid
						_dclRapid = new Rapid();

						// Create Cfg
						_dclCfg = new Cfg();

						// Create the quick objects
						_InitQuickObjects();

						// Create tps execute
						_tpsExecute = new TpsExecute(this, _itafSite, _deviceserver,_dclController, _dclRapid);
						// Read after _dclCfg exists. A missing configuration entry counts as off.
						_tpsExecute.HoldToRunInManualMode = GetHoldToRunStatus();

						// Subscribe to dcl event handlers
						_dclController.StateChange += new StateChangeHandler(OnStateChange);
						// Subscribed only in this branch. Uninstall unsubscribes under the same
						// state check, using the current _state.
						_dclController.OperatingModeChange += new OperatingModeChangeHandler(OnOperatingModeChange);

                        //Engineering tool and test code needs jogging null, so here we have to take care of this.
						if (_dclJogging != null)
						{

                            #region Fixture Pilot Adaption For TPU3

                            // JogError is watched on every platform. The jog-key, increment and
                            // mech-unit handling below is set up only on SmartTpu3.
                            _dclJogging.JogError += new System.EventHandler(this._dclJogging_JogError);

                            // SMART TPU Platform
                            if (DclBase.Platform == DevicePlatform.SmartTpu3)
                            {
                                toggleMechs = false;
                                _font = TpsFont.Font8b;
                                lastMechanicalUnit = _dclJogging.ActiveMechUnit;
                                previousMechanicalUnit = lastMechanicalUnit;
                                mechs = _dclJogging.GetMechUnits();
                                activeMechIndex = 0;
                                if (mechs.Length > 1)
                                {
                                    // Picks a unit other than the active one as the toggle
                                    // partner: mechs[1] unless it is the active one, otherwise
                                    // mechs[0]. Example with units A, B, C: with C active the
                                    // partner is B; with B active it is A.
                                    if (lastMechanicalUnit.Name != mechs[1].Name)
                                    { previousMechanicalUnit = mechs[1]; }
                                    else { previousMechanicalUnit = mechs[0]; }
                                    activeMechIndex = indexForActiveMech(lastMechanicalUnit);
                                }
                                else
                                {
                                    // Set when GetMechUnits returned zero or one unit; CHANGE_MECH
                                    // is then ignored.
                                    onlyOneMechInstalled = true;
                                }
                                mechanicalUnitName = lastMechanicalUnit.Name;
                                lastMotionMode = _dclJogging.ActiveMotionMode;
                                previousMotionMode = lastMotionMode;
                                // Initalize the allowed modes based on the active mech.
                                allowedMotionModes();
                                // The saved increment is read from _fpSysSettings, where
                                // OnIncrementalModeChangeUI stores each non-No increment.
                                _fpSysSettings = new FPQuickSetSysSettings();
                                lastSavedIncrement = _fpSysSettings.Incremental;

                                // Initialize the user image
                                _imgIncrement = _tpsRM.GetImage("TpsQuickSetIncrNo.gif");
                                // The motion icon reflects the current mode. The increment icon
                                // above starts as "no increment" and is replaced only when
                                // IncrementalModeTypeChanged fires.
                                _imgMotionMode = this.getImageForMotionMode(lastMotionMode);

                                // Subscribe to the reflector service
                                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(OnTafReflectorMessage), new string[] { "JOGGINGKEYS" });

                                // Add incremental jogging, mechanical jogging and motion mode events
                                _dclJogging.IncrementalModeTypeChanged += new System.EventHandler(OnIncrementalModeChange);
                                _dclJogging.ActiveMechUnitDataChanged += new MechUnitDataEventHandler(OnActiveMechUnitDataChanged);
                                _dclJogging.ActiveMechUnitChanged += new System.EventHandler(OnActiveMechUnitChanged);
                            }
                            #endregion MrSX adaption
                        }
					}
				}

				// Installed
                _installed = true;
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ITacSetup.Install", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ITacSetup.Install", ex);
            }
            return true;
        }
		/// <summary>
		/// Returns if Hold To Run (HTRP) is active
		/// </summary>
		/// <returns>True if active</returns>
		private bool GetHoldToRunStatus()
		{
			try
			{
				// Get status for joystick mode. This Cfg read can not be mastered
				string str;
				_dclCfg.ReadData(DclBase.ControllerUrl + "/CONFIG/SYS/MASTER_BOOL/HoldToRun/Select", out str);
				// Only the exact string TRUE enables hold-to-run; any other value yields false.
				if(str == "TRUE")
				{
					return true;
				}
			}
			catch(GeneralException gex)
			{
				// A missing configuration entry means hold-to-run is off, so false is returned.
				// Other errors propagate.
				if(gex.HResult != -1073437691) // ESCAPE_PATH_NO_OBJECT_EXIST
				{
					ExceptionHelp.ReThrowException(this, "GetHoldToRunStatus", gex);
				}
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "GetHoldToRunStatus", ex);
            }
			return false;
		}
        #region mrSX Adaptions
        /// <summary>
        /// Checks the joystick state and informs user if the
        /// joystick is put in a wrong state. This method is called 
        /// after the controller has restarted.
        /// </summary>
        private void CheckJoystick()
        {
            try
            {
                if (_dclJogging != null)
                {
                    int axis = 0;
                    bool enabled = true;
                    _dclJogging.GetJogStatus(ref axis, ref enabled);
                    if (!enabled)
                    {
                        // Other reflector subscribers are told the joystick is off before the
                        // warning is shown.
                        TafReflector.SendTafReflectorMessage(new TafReflectionMessage("JOYSTICK_MSG", "OFF"));                        
                        GTPUMessageBox.Show(null, null, _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG_START") +
                        _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG_INFO"), _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG_CAPTION"),
                        MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "CheckJoystick", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CheckJoystick", ex);
            }
        }
        /// <summary>
        /// Event to catch if the deadman switch has been turned off while jogging.
        /// </summary>
        /// <param name="sender">obj sender</param>
        /// <param name="e">EventArgs</param>
        private void _dclJogging_JogError(object sender, System.EventArgs e)
        {
            // Mastership is taken only when the mode must change. It is released in finally only
            // if it was obtained.
            bool bHaveMaster = false;
            try
            {
                if (this._active)
                {
                    DRAVEVIO.Robotics.Dcl.JogErrorArgs jogError = e as DRAVEVIO.Robotics.Dcl.JogErrorArgs;
                    // On an enable-device error while jogging linear (None) or reorient, the mode
                    // is switched to Joint.
                    if (jogError.State == DRAVEVIO.Robotics.Dcl.JogErrorState.EnableDevice)
                    {
                        //if we are jogging in linear or reorient mode and we get this
                        //we should go into joint mode.
                        if (_dclJogging.ActiveMotionMode == DRAVEVIO.Robotics.Dcl.Motion.MotionModeType.None ||
                            (_dclJogging.ActiveMotionMode == MotionModeType.Reorient))
                        {
                            this._dclController.RequestMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.HotEdit);
                            bHaveMaster = true;
                            _dclJogging.ActiveMotionMode = DRAVEVIO.Robotics.Dcl.Motion.MotionModeType.Joint;
                        }
                    }
                }

            }
            catch (GeneralException fgex)
            {
                ExceptionHelp.HandleException(this, "_dclJogging_JogError", fgex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_dclJogging_JogError", ex);
            }
            finally
            {
                if (true == bHaveMaster)
                {
                    this._dclController.ReleaseMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.HotEdit);
                }
            }

        }        
        #endregion mrSX adaption
        /// <summary>
        /// Explicit implementation of Install method in ITacSetupPostPhase interface
        /// </summary>
        /// <param name="tafSite">Taf site interface (not used)</param>
        /// <param name="initData">Always null (not used)</param>
        /// <returns>Always true</returns>
        bool ITacSetupPostPhase.Install(object tafSite, object initData)
        {
			try
			{
				// Auto start views
				if(_tpsExecute != null)
				{
					// Views are started only when TpsExecute exists, that is, when the controller
					// had execution power. The joystick check runs regardless and does nothing
					// without jogging.
					_tpsExecute.AutoStartViews();
                }
                CheckJoystick();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ITacSetupPostPhase.Install", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ITacSetupPostPhase.Install", ex);
            }
            return true;
        }
        /// <summary>
        /// Event handler for operating mode change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="mode">Operating mode</param>
        private void OnOperatingModeChange(object sender, OperatingModeTypeArgs mode)
		{
			try
			{
				if(_active)
				{
					// _mode is stored before the UI update so OnPaint and the key handler see the
					// new mode. Invoke waits until OnOperatingModeChangeUI has run on the
					// control's thread.
					_mode = mode.OperatingMode;
					this.Invoke(new EventHandler(OnOperatingModeChangeUI), new object[] {sender, mode});
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnOperatingModeChange", ex);
			}
		}
        /// <summary>
        /// Event handler for operating mode change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">Operating mode</param>
        private void OnOperatingModeChangeUI(object sender, System.EventArgs args)
		{
			try
			{
				OperatingModeTypeArgs mode = args as OperatingModeTypeArgs;
				// In Automatic the first two buttons, which are mech unit and increment in the
				// order _InitQuickObjects adds them when jogging exists, are disabled. Any form
				// they opened is closed. Every other mode enables them again.
				if(mode != null && mode.OperatingMode == OperatingModeType.Automatic)
				{
					if(_btns != null)
					{
						if(_btns.Count >= 2)
						{
							((TpsCtrlPicButtonEx)_btns[0]).Enabled = false;
							((TpsCtrlPicButtonEx)_btns[1]).Enabled = false;
						}
					}
					// Close mec unit and incr. mode forms
					if(_activeIndex == 0 || _activeIndex == 1)
					{
						CloseForms();
					}
				}
				else
				{
					if(_btns != null)
					{
						if(_btns.Count >= 2)
						{
							((TpsCtrlPicButtonEx)_btns[0]).Enabled = true;
							((TpsCtrlPicButtonEx)_btns[1]).Enabled = true;
						}
					}
				}
				// All buttons are repainted, and so is this control, whose TPU3 background depends
				// on _mode.
				foreach(TpsCtrlPicButtonEx btn in _btns)
				{
					btn.Invalidate();
				}
				this.Invalidate();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnOperatingModeChange", ex);
			}
		}
        /// <summary>
        /// Event handler for state change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="stateArgs">State type</param>
        private void OnStateChange(object sender, StateTypeArgs stateArgs)
		{
			try
			{
				if(_active)
				{
					_state = stateArgs.State;
					// Losing execution power closes the quick bar and any open option form.
					if(_state == StateType.NoExecPower)
					{
						CloseForms();
					}

                    // The joystick check at Running runs only on Windows CE.
                    if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        if (_state == StateType.Running)
                        {
                            if (_mode == OperatingModeType.Manual || _mode == OperatingModeType.ManualFullSpeed)
                            {
                                // Check if we have valid jogging
                                if (_dclJogging != null)
                                {
                                    // Get the jog status
                                    int axis = 0;
                                    bool enabled = true;
                                    _dclJogging.GetJogStatus(ref axis, ref enabled);

                                    if (enabled && (axis < 0))
                                    {
                                        //Cannot active jogging during startup in manual mode with DRAVEVIO standard joystick.
                                        ShowMsg();
                                    }
                                }
                            }  
                        }
                    }
                }
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnStateChange", ex);
			}
		}
        /// <summary>
        /// Closes all quick forms
        /// </summary>
        private void CloseForms()
		{
            try
			{
				if(_quickBar != null)
				{
					// Called from the StateChange handler and from the UI thread. Invoke runs the
					// EventHandler overload on the control's thread and waits for it. Nothing is
					// done before CreateForm has made the quick bar.
					this.Invoke(new EventHandler(CloseForms));
				}
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseForms", ex);
            }
		}
        /// <summary>
        /// Closes all quick forms
        /// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">Nothing</param>
		private void CloseForms(object sender, System.EventArgs args)
		{
            try
			{
				_CloseActiveQuickForm();
                // The bar is hidden even when no option form was open. _activeIndex is left
                // unchanged.
                _quickBar.Visible=false;
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseForms", ex);
            }
		}
        /// <summary>
        /// Show warning for joystick troubles
        /// </summary>
        private void ShowMsg()
        {
            try
            {
                    // BeginInvoke returns at once, so the state-change handler is not held while
                    // the message is shown.
                    this.BeginInvoke(new EventHandler(ShowMsgEx));
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMsg", ex);
            }
        }
        /// <summary>
        /// Show warning for joystick troubles
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="arg">Nothing</param>
        private void ShowMsgEx(object sender, System.EventArgs arg)
        {
            try
            {
                // _bActiveMsg keeps repeated Running transitions from stacking message boxes;
                // Msg_Closed clears it.
                if (!_bActiveMsg)
                {
                        GTPUMessageBox.Show(null, new MessageBoxEventHandler(Msg_Closed), _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG") +
                        _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG_INFO"), _tpsRM.GetString("QUICKSE_TXT_JOYSTICK_MSG_CAPTION"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                        _bActiveMsg = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ShowMsgEx", ex);
            }
        }
        /// <summary>
        /// Show warning for joystick troubles done
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Nothing</param>
        private void Msg_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                _bActiveMsg = false;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Msg_Closed", ex);
            }
        }
        /// <summary>
        /// Creates a list of all quick objects.
        /// </summary>
        private void _InitQuickObjects()
        {
			try
			{
				// Mech unit
				TpsMecUnit mecUnit;
                TpsIncrMode incr;
                // Construction needs the Dcl objects created in ITacSetup.Install. The order of
                // adding is the button order and the index used by OnQuickbarButtonsClick and
                // _activeIndex.
                if (_dclJogging != null)
                {
                    mecUnit = new TpsMecUnit(_dclJogging, _dclController, this);
                    mecUnit.Init();
                    _tpsQuickObjects.Add(mecUnit);
                    // Incremental mode
                    incr = new TpsIncrMode(_dclJogging);
                    incr.Init();
                    _tpsQuickObjects.Add(incr);
                }
				// Run mode
				TpsRunMode runMode = new TpsRunMode(_dclRapid, _dclController);
				runMode.Init();
				_tpsQuickObjects.Add(runMode);

				// Step mode
				TpsStepMode stepMode = new TpsStepMode(_dclRapid, _dclController);
				stepMode.Init();
				_tpsQuickObjects.Add(stepMode);

				// Speed set
				TpsSpeedSet speedSet = new TpsSpeedSet(_dclController);
				speedSet.Init();
				_tpsQuickObjects.Add(speedSet);

				// Task set
				TpsTaskSet taskSet = new TpsTaskSet(_dclRapid, _dclController);
				taskSet.Init();
				_tpsQuickObjects.Add(taskSet);

				// Lead-through
				TpsLeadthrough leadthrough = new TpsLeadthrough(_dclController);
				_tpsQuickObjects.Add(leadthrough);
			}
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_InitQuickObjects", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_InitQuickObjects", ex);
            }
        }
        /// <summary>
        /// Adds all quick buttons
        /// </summary>
        private void _AddQuickbarButtons()
        {
			try
			{
				// Buttons are added in _tpsQuickObjects order, so a button's index in the quick
				// bar panel equals the index of its quick object.
				for(int i = 0; i < _tpsQuickObjects.Count; i++)
				{
					TpsCtrlPicButtonEx btn = new TpsCtrlPicButtonEx();
					TpsQuickObject quick = (TpsQuickObject)_tpsQuickObjects[i];
					quick.AddActiveUpAndDownImage();
					btn.UpImage = quick.UpImage;
					btn.DownImage = quick.DownImage;
					btn.CrossDisabled = true;
					// Tag links the button to its quick object for DrawCoordRect and
					// GetMechUnitPicBtnRef; quick.Button links back.
					btn.Tag = quick;
					quick.Button = btn;
					btn.Click += new System.EventHandler(OnQuickbarButtonsClick);
					_btns.Add(btn);
					_quickBar.AddButton(btn);
				}

                // Applies the Automatic rule at creation, because OnOperatingModeChangeUI reacts
                // only to later changes.
                if (_dclController.OperatingMode == OperatingModeType.Automatic)
                {
					if(_btns != null)
					{
						if(_btns.Count >= 2)
						{
							((TpsCtrlPicButtonEx)_btns[0]).Enabled = false;
							((TpsCtrlPicButtonEx)_btns[1]).Enabled = false;
						}
					}
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_AddQuickbarButtons", ex);
            }
        }
        /// <summary>
        /// Close the active quick form
        /// </summary>
        private void _CloseActiveQuickForm()
        {
            try
            {
                // _activeIndex is -1 when no option form is open. Callers reset it.
                if (_activeIndex >= 0)
                {
                    // Close the option dialog
                    TpsQuickObject quick = (TpsQuickObject)_tpsQuickObjects[_activeIndex];
                    quick.CloseOption();
                    // Close the option form
                    _quickBar.CloseOption();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_CloseActiveQuickForm", ex);
            }

        }
        /// <summary>
        /// Event for quickbar buttons
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs</param>
        private void OnQuickbarButtonsClick(object sender, System.EventArgs e)
        {
            try
            {
                // Relies on the panel holding exactly the quick bar buttons in _tpsQuickObjects
                // order.
                int index = _quickBar._pnlButtons.Controls.IndexOf((Control)sender);
                // Close active form
                _CloseActiveQuickForm();
                // Clicking the button whose form is open closes it and leaves none open. Clicking
                // another closes the open form and opens that one. Example: with form 2 open, a
                // click on 2 gives -1; a click on 3 closes 2 and opens 3.
                if (index != _activeIndex)
                {
                    // Open the option dialog
                    TpsQuickObject quick = (TpsQuickObject)_tpsQuickObjects[index];
                    TpsQuickSetBase quickSetFormBase = quick.CreateOption((Control)sender, _quickBar);

                    // Open the option form
                    _quickBar.ShowOption(quickSetFormBase);

                    _activeIndex = index;
                }
                else
                {
                    _activeIndex = -1;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnQuickbarButtonsClick", ex);
            }
        }
        /// <summary>
        /// Releases all resources used by this component.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
			try
			{
				// Take care of the rest
				if(!IsDisposed)
				{
					// Managed objects are released only when disposing. The quick objects and
					// _tpsExecute, which were built on the Dcl objects, are released first and the
					// controller last.
					if(disposing)
					{
						// Release the quick objects
						foreach(TpsQuickObject quick in _tpsQuickObjects)
						{
							if(quick != null)
							{
								quick.Dispose();
							}
						}

						// Release the tpsExecute
						if(_tpsExecute != null)
						{
							_tpsExecute.Dispose();
							_tpsExecute = null;
                        }

                        if (_deviceserver != null)
                        {
                            _deviceserver.Dispose();
                            _deviceserver = null;
                        }

                        if (_dclRapid != null)
                        {
                            _dclRapid.Dispose();
                            _dclRapid = null;
                        }

                        if (_dclJogging != null)
                        {
                            _dclJogging.Dispose();
                            _dclJogging = null;
                        }

                        if (_dclCfg != null)
                        {
                            _dclCfg.Dispose();
                            _dclCfg = null;
                        }

                        if (_dclController != null)
                        {
                            _dclController.Dispose();
                            _dclController = null;
                        }

                        if (_coordPen != null)
                        {
                            _coordPen.Dispose();
                            _coordPen = null;
                        }

                        if (_brush != null)
                        {
                            _brush.Dispose();
                            _brush = null;
                        }
                    }
                    // Let base take care of the rest
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
        /// <summary>
        /// Attempts to paint the control
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
			try
			{
				// Check if we are installed
				if(!_installed)
					return;

                // Nothing is painted before ITacSetup.Install has finished. The TPU3 layout needs
                // jogging data, so without _dclJogging the plain button image is drawn.
                if (DclBase.Platform == DevicePlatform.SmartTpu3 && _dclJogging != null)
								
				{
					// Draw with special rules
					OnPaintSxTPU3(e);
				}
				else
				{
					// Draw normal
					Image img = _image;
					if(base.Pressed)
					{
						img = _imageSel;
					}
					else
					{
						img = _image;
					}
					Rectangle pos = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, img.Width, img.Height);
					Rectangle source = new Rectangle(0, 0, img.Width, img.Height);
					e.Graphics.DrawImage(img, pos, source, GraphicsUnit.Pixel);
				}
                base.OnPaint(e);
			}
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }
        /// <summary>
        /// Attempts to paint the control for SX-TPU3
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        private void OnPaintSxTPU3(PaintEventArgs e)
        {
            try
            {
                // Outside Automatic the empty backgrounds are used, with the unit name and mode
                // icons drawn over them. Automatic shows the plain images with no overlay.
                Image img = _image;
                if (base.Pressed)
                {
                    if (_mode == OperatingModeType.Automatic)
                    {
                        img = _imageSel;
                    }
                    else
                    {
                        img = _imageEmptySel;
                    }
                }
                else
                {
                    if (_mode == OperatingModeType.Automatic)
                    {
                        img = _image;
                    }

                    else
                    { img = _imageEmpty; }

                }
                Rectangle pos = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, img.Width, img.Height);
                Rectangle source = new Rectangle(0, 0, img.Width, img.Height);
                e.Graphics.DrawImage(img, pos, source, GraphicsUnit.Pixel);

                // Overlays need execution power and a non-Automatic mode, matching the background
                // chosen above.
                if (_state != StateType.NoExecPower && _mode != OperatingModeType.Automatic)
                {
                    //need to get the name of the mechanical unit.
                    SizeF rect = e.Graphics.MeasureString(mechanicalUnitName, _font);
                    string shortName = truncateSingleString(mechanicalUnitName, "...", _font, e.Graphics, (int)this.Width);
                    //Center the string in the control.
                    float nLeft = ((this.Width - rect.Width) / 2) > 0 ? ((this.Width - rect.Width) / 2) : 0;
                    // The name is centred using the full name's width, with the left edge clamped
                    // to 0 when the name is wider than the control. Example: Width 90 and a
                    // 60-wide text give left 15. A 14-high text is placed at (20 - 14) / 2 = 3
                    // inside the top 20 pixels.
                    e.Graphics.DrawString(shortName, _font, _brush, nLeft, ((20 - rect.Height) / 2));

                    //draw the images		
                    pos = new Rectangle(10, 15, 26, 23);
                    // Icons are scaled into fixed 26 x 23 boxes at x 10 and x 55, below the name
                    // band.
                    source = new Rectangle(0, 0, _imgMotionMode.Width, _imgMotionMode.Height);
                    e.Graphics.DrawImage(_imgMotionMode, pos, source, GraphicsUnit.Pixel);

                    pos = new Rectangle(55, 15, 26, 23);
                    source = new Rectangle(0, 0, _imgIncrement.Width, _imgIncrement.Height);
                    e.Graphics.DrawImage(_imgIncrement, pos, source, GraphicsUnit.Pixel);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaintSxTPU3", ex);
            }

        }
        /// <summary>
        /// Truncate string.
        /// </summary>
        /// <param name="s">s</param>
        /// <param name="endString">endString</param>
        /// <param name="f">f</param>
        /// <param name="g">g</param>
        /// <param name="width">width</param>
        /// <returns>String</returns>
        private string truncateSingleString(string s, string endString, Font f, Graphics g, int width)
        {
            try
            {
                // Ten pixels are kept free. Example: width 90 leaves 80 for text.
                width -= 10; // margins
                if (g.MeasureString(s, f).Width <= width)
                {
                    return s;
                }

                // First guess of the character count: width divided by 0.82 of the font size,
                // capped at the string length. Example: 80 / (8 * 0.82) = 12.2, so 12.
                int index = (int)(width / (f.Size * .82));
                if (index > s.Length)
                {
                    index = s.Length;
                }
                // If the guess plus the suffix fits, grow until it no longer fits; otherwise
                // shrink until it does.
                if (g.MeasureString(s.Substring(0, index) + endString, f).Width < width)
                {
                    for (int i = index; i < s.Length; i++)
                    {

                        if (g.MeasureString(s.Substring(0, i) + endString, f).Width > width)
                        {
                            // i is the first length that overflows, so one character less is kept.
                            return s.Substring(0, i - 1) + endString;
                        }
                    }
                }
                else
                {
                    // check almost! we came from the mechanical unit names!
                    for (int i = index - 1; i > 0; i--)
                    {
                        if (g.MeasureString(s.Substring(0, i) + endString, f).Width < width)
                        {
                            return s.Substring(0, i + 1) + endString;
                        }
                    }
                }
                // If neither loop finds a length, the string is returned whole.
                return s;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TruncateSingleString", ex);
            }
            // null is returned only after an exception.
            return null;
        }
        /// <summary>
        /// Open a quick set form
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnClick(System.EventArgs e)
        {
			try
			{
				// Without execution power the quick bar is not opened and a system-failure message
				// is shown instead.
				if(_state != StateType.NoExecPower)
				{
					base.OnClick(e);
				}
				else
				{
                    GTPUMessageBox.Show(null, null, _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"),
                        _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
                        MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnClick", ex);
            }
		}
        /// <summary>
        /// Attempts to strip away mouse clicks if the state
        /// is NoExecPower. (as not to give focus to the label)
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                if (this._state != StateType.NoExecPower)
                {
                    base.OnMouseDown(e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnMouseDown", ex);
            }
        }

        /// <summary>
        /// Calculates a form position
        /// </summary>
        /// <returns>Returns a form position</returns>
        protected override System.Drawing.Point GetNewFormPos()
        {
			try
			{
                // The form is placed 385 + 1 pixels above this control's top edge and left-aligned
                // with the quick bar. Example: a top at screen y 600 gives y 214.
                Point location = PointToScreen(new Point(0, 0));
                // Return begining of quickbar bottom.
                return new Point(_quickBar.GetLeftPos(), location.Y - 385 - 1);
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetNewFormPos", ex);
                // Rethrown because there is no usable position to return.
                throw;
            }
		}
        /// <summary>
        /// Creates the quick bar form
        /// </summary>
        /// <returns>Returns a Form</returns>
        protected override TafFormBase CreateForm()
        {
            // _quickBar must exist before _AddQuickbarButtons adds to it. After a failure the
            // returned _quickBar may be null.
            try
            {
                // Create a new Quickbar
                _quickBar = new Quickbar(this);

                // Add all buttons to the quick form
                _AddQuickbarButtons();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateForm", ex);
            }
            return _quickBar;
        }
        /// <summary>
        /// Draw a rubberband around the corresponding image
        /// for the current control
        /// </summary>
        /// <param name="updateOnTimerEvent"></param>
		public void DrawCoordRect(bool updateOnTimerEvent)
		{	
			try
			{
				foreach(TpsCtrlPicButtonEx btn in _btns)
				{
					TpsMecUnit tpsMecUnit = btn.Tag as TpsMecUnit;
					if(tpsMecUnit != null)
					{
						//Update... when the mecanical unit quick set always has the focus...
						if(updateOnTimerEvent)
						{
							// Drawn directly on the button surface, so the next repaint removes
							// it; passing false invalidates the button to erase it. Two nested
							// 1-pixel rectangles make a 2-pixel frame inside the image.
							Graphics graphics = btn.CreateGraphics();
							graphics.DrawRectangle(_coordPen, btn.ImageLeft + 1, btn.ImageTop, btn.UpImage.Width - 2, btn.UpImage.Height - 1);
							graphics.DrawRectangle(_coordPen, btn.ImageLeft + 2, btn.ImageTop + 1, btn.UpImage.Width - 4, btn.UpImage.Height - 3);
							graphics.Dispose();
						}
						else
						{
							btn.Invalidate();
						}
						// Only the first mech unit button is handled.
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "DrawCoordRect", ex);
			}
        }
        /// <summary>
        /// Retrieves the mechanical zones image
        /// </summary>
        /// <returns>Returns the image</returns>
        public Image GetMechUnitImageRef()
		{
			try
			{
				return GetMechUnitPicBtnRef().UpImage;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetMechUnitImageRef", ex);
				throw;
			}
		}
        /// <summary>
        /// Retrieves the buttons reference where the
        /// mechanical zones image is located
        /// </summary>
        /// <returns>Returns the buttons reference</returns>
        public TpsCtrlPicButtonEx GetMechUnitPicBtnRef()
		{
			TpsCtrlPicButtonEx btnRef = null;
			try
			{
				foreach(TpsCtrlPicButtonEx btn in _btns)
				{
					TpsMecUnit tpsMecUnit = btn.Tag as TpsMecUnit;
					if(tpsMecUnit != null)
					{
						// There is no break, so the last matching button is returned. null is
						// returned if there is none, which makes GetMechUnitImageRef throw.
						btnRef = btn;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetMechUnitPicBtnRef", ex);
			}
			return btnRef;
        }
        #region Message Handler - TPU3
        /// <summary>
        /// This is the TAFRM Message Handler for this control.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="msg">TafReflectionMessage</param>
        private void OnTafReflectorMessage(object sender, TafReflectionMessage msg)
        {
            bool bHaveMaster = false;
            try
            {

                // Guards against a message arriving after disposal, when the Dcl objects have been
                // disposed and set to null.
                if (this.IsDisposed)
                {
                    NetTrace.Write("TpsCtrlQuickSet::TafReflector_TafReflectorMessage. Event but we are disposed\n");
                    return;
                }

                //We should do this only if we are in Manual Mode....
                if (!(_mode == OperatingModeType.Automatic))
                {

                    // Keys act only outside Automatic mode. Messages this control sent itself are
                    // ignored.
                    if (!object.ReferenceEquals(msg.Sender, this))
                    {
                        if (msg.Category == "JOGGINGKEYS")
                        {
                            if (msg.Message != string.Empty)
                            {
                                if (msg.Message.Equals("CHANGE_MECH"))
                                {
                                    // With zero or one unit at install there is nothing to switch
                                    // to.
                                    if (onlyOneMechInstalled == false)
                                    {
                                        try
                                        {
                                            // Request mastership for HotEdit
                                            this._dclController.RequestMaster(MastershipResource.HotEdit);
                                            // Set only after RequestMaster returns, so the finally
                                            // block releases HotEdit mastership only when it was
                                            // actually obtained.
                                            bHaveMaster = true;

                                            if (toggleMechs)
                                            {
                                                _dclJogging.ActiveMechUnit = previousMechanicalUnit;
                                            }
                                            else
                                            {

                                                // Steps round-robin through the unit list read at
                                                // install. Example with three units: index 2 becomes
                                                // 3, which wraps to 0, so mechs[0] is requested.
                                                // OnActiveMechUnitChangedUI sets the index again
                                                // from the controller's active unit once the change
                                                // is reported.
                                                activeMechIndex++;
                                                if (activeMechIndex >= mechs.Length)
                                                {
                                                    activeMechIndex = 0;
                                                }
                                                _dclJogging.ActiveMechUnit = mechs[activeMechIndex];

                                            }
                                        }
                                        catch (GeneralException gex)
                                        {
                                            // A denied mastership request is dropped silently and
                                            // the key press has no effect. Other controller errors
                                            // are only traced, not rethrown.
                                            if (gex.HResult != MasterRequestDenied)
                                            {
                                                ExceptionHelp.TraceHandledSystemExceptions(this, "OnTafReflectorMessage", gex);
                                            }
                                        }
                                        finally
                                        {
                                            if (bHaveMaster)
                                            {
                                                this._dclController.ReleaseMaster(MastershipResource.HotEdit);
                                            }
                                        }
                                    }

                                }
                                else if (msg.Message.Equals("CHANGE_LR"))
                                {
                                    // MotionModeType.None stands for linear jogging here, as
                                    // getImageForMotionMode shows. The key toggles between linear
                                    // and reorient, and from any other mode it goes to linear.
                                    // When the target is not allowed for the active unit,
                                    // activeMode keeps its initial None and the tracked modes are
                                    // left unchanged.
                                    MotionModeType activeMode = MotionModeType.None;
                                    //case 1 Linear has been the last selected motion mode and we need to goto reorient mode
                                    if (lastMotionMode == MotionModeType.None)
                                    {
                                        if (reorientModeAllowed)
                                        {
                                            activeMode = MotionModeType.Reorient;
                                            previousMotionMode = MotionModeType.None;
                                            lastMotionMode = MotionModeType.Reorient;
                                        }

                                    }
                                    //case 2 Reorient has been the last selected motion mode and we need to goto linear mode 
                                    else if (lastMotionMode == MotionModeType.Reorient)
                                    {
                                        if (linearModeAllowed)
                                        {
                                            activeMode = MotionModeType.None;
                                            previousMotionMode = MotionModeType.Reorient;
                                            lastMotionMode = MotionModeType.None;
                                        }
                                    }
                                    //case 3 Rotation is the past motion mode make it the previous.
                                    else
                                    {
                                        if (linearModeAllowed)
                                        {
                                            previousMotionMode = _dclJogging.ActiveMotionMode;
                                            activeMode = MotionModeType.None;
                                            lastMotionMode = MotionModeType.None;
                                        }
                                    }
                                    // lastMotionMode is updated before this write.
                                    // OnActiveMechUnitDataChangedUI reloads it from the controller
                                    // whenever the active unit's data changes.
                                    try
                                    {
                                        // Request mastership for HotEdit
                                        this._dclController.RequestMaster(MastershipResource.HotEdit);
                                        bHaveMaster = true;
                                        _dclJogging.ActiveMotionMode = activeMode;

                                    }
                                    catch (GeneralException gex)
                                    {
                                        if (gex.HResult != MasterRequestDenied)
                                        {
                                            ExceptionHelp.TraceHandledSystemExceptions(this, "OnTafReflectorMessage", gex);
                                        }
                                    }
                                    finally
                                    {
                                        if (bHaveMaster)
                                        {
                                            this._dclController.ReleaseMaster(MastershipResource.HotEdit);
                                        }
                                    }
                                }
                                else if (msg.Message.Equals("CHANGE_A12"))
                                {
                                    // Cycles the axis groups Joint, ExaxAx4Ax6, ExaxAx7Ax9 and
                                    // back to Joint, skipping a group the active unit does not
                                    // allow. Example: with group 3 not allowed, ExaxAx4Ax6 goes
                                    // back to Joint. From linear or reorient the result is always
                                    // Joint.
                                    MotionModeType activeMode = MotionModeType.Joint;
                                    if (lastMotionMode == MotionModeType.Joint)
                                    {
                                        // Without group 2 the unit stays in Joint.
                                        if (axisgroup2Allowed)
                                        {
                                            activeMode = MotionModeType.ExaxAx4Ax6;
                                        }
                                    }
                                    else if (lastMotionMode == MotionModeType.ExaxAx4Ax6)
                                    {
                                        if (axisgroup3Allowed)
                                        {
                                            activeMode = MotionModeType.ExaxAx7Ax9;
                                        }
                                        else
                                        {
                                            activeMode = MotionModeType.Joint;
                                        }
                                    }
                                    else if (lastMotionMode == MotionModeType.ExaxAx7Ax9)
                                    {
                                        activeMode = MotionModeType.Joint;
                                    }
                                    else if (axisgroup1Allowed)
                                    {
                                        // Only records the mode being left; activeMode keeps its
                                        // initial Joint.
                                        previousMotionMode = _dclJogging.ActiveMotionMode;
                                    }
                                    try
                                    {
                                        // Request mastership for HotEdit
                                        this._dclController.RequestMaster(MastershipResource.HotEdit);
                                        bHaveMaster = true;
                                        _dclJogging.ActiveMotionMode = activeMode;

                                    }
                                    catch (GeneralException gex)
                                    {
                                        if (gex.HResult != MasterRequestDenied)
                                        {
                                            ExceptionHelp.TraceHandledSystemExceptions(this, "OnTafReflectorMessage", gex);
                                        }
                                    }
                                    finally
                                    {
                                        if (bHaveMaster)
                                        {
                                            this._dclController.ReleaseMaster(MastershipResource.HotEdit);
                                        }
                                    }
                                }
                                else if (msg.Message.Equals("CHANGE_INCREMENT"))
                                {
                                    try
                                    {
                                        // Request mastership for HotEdit
                                        this._dclController.RequestMaster(MastershipResource.HotEdit);
                                        bHaveMaster = true;

                                        // The key toggles between no increment and
                                        // lastSavedIncrement. OnIncrementalModeChangeUI keeps
                                        // lastSavedIncrement set to the last non-No increment and
                                        // stores it in _fpSysSettings. Until a change is seen,
                                        // restoring writes the value loaded at install.
                                        IncrementalModeType activeMode = _dclJogging.ActiveIncrement;
                                        if (activeMode != IncrementalModeType.No)
                                        {
                                            // Turn off the active increment
                                            _dclJogging.ActiveIncrement = IncrementalModeType.No;
                                        }
                                        else
                                        {
                                            // Restore the last saved increment
                                            _dclJogging.ActiveIncrement = this.lastSavedIncrement;
                                        }
                                    }
                                    catch (GeneralException gex)
                                    {
                                        if (gex.HResult != MasterRequestDenied)
                                        {
                                            ExceptionHelp.TraceHandledSystemExceptions(this, "OnTafReflectorMessage", gex);
                                        }
                                    }
                                    finally
                                    {
                                        if (bHaveMaster)
                                        {
                                            this._dclController.ReleaseMaster(MastershipResource.HotEdit);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnTafReflectorMessage", ex);
            }
        }
        /// <summary>
        /// Called if the active increment has changed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnIncrementalModeChange(object sender, System.EventArgs args)
        {
            try
            {
                // Invoke blocks the raising thread until the UI update has run on the control's
                // thread.
                this.Invoke(new EventHandler(OnIncrementalModeChangeUI), new object[] { sender, args });
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnIncrementalModeChange", ex);
            }
        }
        /// <summary>
        /// Thread safe UI update onto increment modes.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnIncrementalModeChangeUI(object sender, System.EventArgs args)
        {
            try
            {
                IncrementalModeType activeMode = _dclJogging.ActiveIncrement;

                // No is never stored, so turning increments off keeps the previous size for the
                // CHANGE_INCREMENT key to restore. Example: Small is set and saved. The key
                // switches to No and the saved value stays Small. The key again restores Small.
                if (activeMode != IncrementalModeType.No)
                {
                    // Update the active mode, input mode and the layout
                    lastSavedIncrement = activeMode;
                    // Update file settings microstep
                    _fpSysSettings.Incremental = lastSavedIncrement;
                }
                // Update the buttons
                _imgIncrement = getImageForIncrement(activeMode);
                this.Invalidate();
            }
            catch (Exception ex)
             {
                 ExceptionHelp.GenerateException(this, "OnIncrementalModeChangeUI", ex);
            }
        }
        /// <summary>
        /// Gets an image based upont he motion mode
        /// </summary>
        /// <param name="mm">MotionModeType</param>
        /// <returns>Image</returns>
        private System.Drawing.Image getImageForMotionMode(MotionModeType mm)
        {
            // This default is returned for an unknown mode or when the lookup fails.
            System.Drawing.Image img = _tpsRM.GetImage("TpsQuickSet.gif");
            try
            {
                switch (mm)
                {                       
                    // None is the linear mode.
                    case MotionModeType.None:
                        img = _tpsRM.GetImage("TpsQuickSetMotionLinear.jpg");
                        break;
                    case MotionModeType.Reorient:
                        img = _tpsRM.GetImage("TpsQuickSetMotionReorient.jpg");
                        break;
                    case MotionModeType.Joint:
                        img = _tpsRM.GetImage("TpsQuickSetIconMotionAxis13Small.gif");
                        break;
                    case MotionModeType.ExaxAx4Ax6:
                        img = _tpsRM.GetImage("TpsQuickSetIconMotionAxis46Small.gif");
                        break;
                    case MotionModeType.ExaxAx7Ax9:
                        img = _tpsRM.GetImage("TpsQuickSetIconMotionAxis79Small.gif");
                        break;

                    default:
                        img = _tpsRM.GetImage("TpsQuickSet.gif");
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "getImageForMotionMode", ex);
            }
            return img;
        }
        /// <summary>
        /// Returns the image based upon the incremental mode
        /// </summary>
        /// <param name="inc">IncrementalModeType</param>
        /// <returns>Imgae</returns>
        private System.Drawing.Image getImageForIncrement(IncrementalModeType inc)
        {
            System.Drawing.Image img = _tpsRM.GetImage("TpsQuickSetIncrNo.gif");
            try
            {
                switch (inc)
                {                       
                    // Incremental mode large
                    case IncrementalModeType.Large:
                        img = _tpsRM.GetImage("TpsQuickSetIncrLargeUp.gif");
                        break;
                    // Incremental mode medium
                    case IncrementalModeType.Medium:
                        img = _tpsRM.GetImage("TpsQuickSetIncrMediumUp.gif");
                        break;
                    // Incremental mode small
                    case IncrementalModeType.Small:
                        img = _tpsRM.GetImage("TpsQuickSetIncrSmallUp.gif");
                        break;
                    // Incremental mode user
                    case IncrementalModeType.User:
                        img = _tpsRM.GetImage("TpsQuickSetIncrUserUp.gif");
                        break;
                    default:
                        img = _tpsRM.GetImage("TpsQuickSetIncrNo.gif");
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "getImageForIncrement", ex);
            }
            return img;
        }
        /// <summary>
        /// Called if the active mech unit has changed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnActiveMechUnitChanged(object sender, System.EventArgs args)
        {
            try
            {
                this.Invoke(new EventHandler(OnActiveMechUnitChangedUI), new object[] { sender, args });
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnActiveMechUnitChanged", ex);
            }
        }
        /// <summary>
        /// Gets the index for the active mech
        /// </summary>
        /// <param name="mech">MechUnitInfo</param>
        /// <returns>int</returns>
        private int indexForActiveMech(MechUnitInfo mech)
        {
            // Matching is by name. A unit not in mechs gives 0.
            int nDex = 0;
            try
            {
                for (int i = 0; i < mechs.Length; i++)
                {
                    if (mech.Name == mechs[i].Name)
                    {
                        nDex = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "indexForActiveMech", ex);
            }
            return nDex;
        }
        /// <summary>
        /// Thread safe UI update onto mech units.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnActiveMechUnitChangedUI(object sender, System.EventArgs args)
        {
            try
            {
                // The previous unit is shifted before the new one is read, so
                // previousMechanicalUnit holds the unit just left.
                previousMechanicalUnit = lastMechanicalUnit;
                lastMechanicalUnit = _dclJogging.ActiveMechUnit;
                activeMechIndex = indexForActiveMech(lastMechanicalUnit);
                // Initiliaze the allowed modes based on the active mech.
                this.allowedMotionModes();
                // The allowed-mode flags were rebuilt for the new unit just above. Motion tracking
                // restarts from the controller's mode, with previous equal to current.
                lastMotionMode = _dclJogging.ActiveMotionMode;
                previousMotionMode = lastMotionMode;
                _imgMotionMode = getImageForMotionMode(lastMotionMode);
                mechanicalUnitName = lastMechanicalUnit.Name;
                this.Invalidate();

            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnActiveMechUnitChangedUI", ex);
            }
        }
        /// <summary>
        /// Initialize allowed modes.
        /// </summary>
        private void allowedMotionModes()
        {
            try
            {
                // Cleared first so flags from the previous unit do not carry over.
                linearModeAllowed = false;
                reorientModeAllowed = false;
                axisgroup1Allowed = false;
                axisgroup2Allowed = false;
                axisgroup3Allowed = false;

                modes = _dclJogging.GetMotionModes();

                foreach (DRAVEVIO.Robotics.Dcl.Motion.MotionModeType mode in modes)
                {
                    if (mode == MotionModeType.None)
                    {
                        linearModeAllowed = true;
                    }
                    else if (mode == MotionModeType.Reorient)
                    {
                        reorientModeAllowed = true;
                    }
                    else if (mode == MotionModeType.Joint)
                    {
                        axisgroup1Allowed = true;
                    }
                    else if (mode == MotionModeType.ExaxAx4Ax6)
                    {
                        axisgroup2Allowed = true;
                    }
                    else if (mode == MotionModeType.ExaxAx7Ax9)
                    {
                        axisgroup3Allowed = true;
                    }
                    else
                    {
                        // The loop stops at the first mode not listed above; later entries are not
                        // evaluated.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "allowedMotionModes", ex);
            }
        }
        /// <summary>
        /// Thread safe method pass through.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="data">MechUnitDataEventArgs</param>
        private void OnActiveMechUnitDataChanged(MechUnit sender, MechUnitDataEventArgs data)
        {
            try
            {
                this.Invoke(new EventHandler(OnActiveMechUnitDataChangedUI), new object[] { sender, data });
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnActiveMechUnitDataChanged", ex);
            }
        }
        /// <summary>
        /// Thread safe UI update onto mech units.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnActiveMechUnitDataChangedUI(object sender, System.EventArgs args)
        {
            try
            {
                // Any data change of the active unit reloads the motion mode from the controller,
                // replacing the value the key handlers set.
                previousMotionMode = lastMotionMode;
                lastMotionMode = _dclJogging.ActiveMotionMode;
                _imgMotionMode = getImageForMotionMode(lastMotionMode);
                this.Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnActiveMechUnitDataChangedUI", ex);
            }
        }
		#endregion
	}
}
