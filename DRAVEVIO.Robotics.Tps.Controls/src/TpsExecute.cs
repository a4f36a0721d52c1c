/*
 * Turns the pendant's hardware keys into RAPID execution requests and shows the dialogs that
 * follow from them. The keys handled are start, stop, forward, backward, four user keys, the
 * hold-to-run keys and the jogging keys. Key and controller events arrive on device threads. Start
 * requests all pass through _StartExecute, which checks the warn-at-start listeners, the operating
 * mode, the configured test views and the task selection before it calls Rapid.Start; it then uses
 * Invoke to show any error, regain or path box on the UI thread. A dedicated HoldToRun thread is
 * woken by an AutoResetEvent and turns a shared pressed-key counter into Start and Stop
 * hold-to-run commands, while a timer sends periodic Check commands; lock(this) guards the counter
 * and the started flag. Operating mode changes close the open boxes and launch the view configured
 * for the new mode, and Tpx simulation events ask the user Yes or No and pass the answer back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Tpx;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Start and stop of the program execution. 
    /// This class is a run time view. 
    /// It shows a message box when simulated instructions. 
    /// It is also listening on on programa stopped. When listening there is always a possibility to invoke start again. 
    /// If the program is manual or auto and has stopped due to error correct, continue the execution can be done by the Play key. 
    /// Only applicable in manual with controller on motors. 
    /// If the operativ mode is en state of auto, hold to run play, the user can run the program with the Play key. 
    /// Only valid in state of controller auto motors on
    /// </summary>
    internal class TpsExecute : TpsControl, IPendingEventHandlerObjects
    {
        #region Fields
        /// <summary>
        /// Set to true only by AutoStartViews. Until then _launchAppOnOpModeChange returns at once,
        /// so operating mode changes that happen earlier launch no view.
        /// </summary>
        private bool _readyToLaunchApp;
        /// <summary>
        /// This boolean is true when the GTPUMessageBox is active and false when closed
        /// Since GTPUMessageBox isn't modal we cannot show two message boxes with the same message.
        /// This will happen if you push the play button on several controllers when no test view exists.
        /// </summary>
        private bool gTPUMessageBoxShow;
        /// <summary>
        /// Set to true in the constructor and cleared first thing in Dispose.
        /// _onOperatingModeChanged checks it, so mode events that arrive during teardown are no
        /// longer marshalled to the UI thread.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Set to true while the "no test view" warning is on screen. It is cleared by the box's
        /// close callback, or when Show throws, so that repeated start presses from several threads
        /// do not stack copies of the warning.
        /// </summary>
        private bool _OnNoTestWindowDialogShown;
        /// <summary>
        /// Same pattern as the test-view flag, but for the warning that no task is selected in the
        /// task panel.
        /// </summary>
        private bool _OnNoTasksWindowDialogShown;
        /// <summary>
        /// Source of every localized string and image used in the message boxes, looked up by
        /// resource key.
        /// </summary>
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Regain mode passed to Rapid.Start. It becomes Regain in ManualFull or after a Yes/OK
        /// answer in a regain box, and IgnoreStates after a Yes in the second regain warning. It is
        /// reset to None after each start attempt and whenever the controller reports any state
        /// other than MotorsOff.
        /// </summary>
        private RegainMode _regainmode;
        /// <summary>
        /// Start check passed to every Rapid.Start call; the code here only ever assigns
        /// DefaultCheck.
        /// </summary>
        private StartCheck _startCheck;
        /// <summary>
        /// Task selection passed to Rapid.Start and Rapid.Stop. Yes means the tasks selected in the
        /// task panel; No means the tasks matching the program. The start and stop paths recompute
        /// it.
        /// </summary>
        private RobUseTSPState _startTasks;
        /// <summary>
        /// Parent control, used only to fetch the container context that ITafTPDialogSite needs
        /// when closing dialogs.
        /// </summary>
        private Control _parent;
        private DeviceServer _devServer;
        private Controller _dclController;
        private Rapid _dclRapid;
        private Tpx _dclTpx;
        /// <summary>
        /// The simulation event whose Yes/No box is currently shown. It is replaced only while no
        /// simulation box is open, so that the answer in MsgBoxSimulate_Closed goes to the event
        /// the user actually saw.
        /// </summary>
        private Tpx.TpxSimEventArgs _latestSimulationEvent;
        /// <summary>
        /// Settings object that is read for the AdditionalTestView list; it is created once, in the
        /// constructor.
        /// </summary>
        private TpsFPSystemSettings _tpsFPSystemSettings;
        /// <summary>
        /// Configuration of the four programmable user keys. It is reloaded from its XML file on
        /// every user-key press and release, so configuration changes take effect on the next key
        /// event.
        /// </summary>
        private TpsProgrammableKeys _progKeys;
        private ITafSite _itafSite;
        /// <summary>
        /// Filled by GetContainerContext in _closeMessageBox and passed by reference to each
        /// CloseDialog call there.
        /// </summary>
        private TacContainerContext _tacContainerContxt;
        /// <summary>
        /// Each of these four handles is non-null while its box is considered open.
        /// _launchMessageBox shows a box only while its handle is null, and _closeMessageBox
        /// closes, disposes and nulls each one that is set.
        /// </summary>
        private Control _msgBoxHold2Run;
        private Control _msgBoxRegain;
        private Control _msgBoxSimulate;
        private Control _msgBoxPathRemain;
        /// <summary>
        /// Set after the UAS access-denied box has been requested and cleared when the user presses
        /// OK, so that holding or repeating an IO user key without the right shows the box only
        /// once at a time.
        /// </summary>
        private bool _uasMsgShown;
        /// <summary>
        /// Selects which box _launchMessageBox shows. Callers box the value as the sender argument
        /// of an EventHandler and pass it through Invoke to _showMsg.
        /// </summary>
        private enum Modes
        {
            RegainRequest,
            RegainRequestNoClear,
            Hold2Run,
            PathRemain,
            SimulateInstruction
        }
        /// <summary>
        /// Objects registered through IPendingEventHandlerObjects. The list is created on first add
        /// and is always accessed under _lockPendingObjects.
        /// </summary>
        private ArrayList _pendingObjects;
        /// <summary>
        /// Reused on every start while WarnAtStart is on. Listeners receive it as message data and
        /// may clear ReadyToExecute to veto the start.
        /// </summary>
        private StartMessage _startMsg;
        /// <summary>
        /// When true, hold to run also applies in ManualReduced, not only in ManualFull (see
        /// IsHoldToRunActive).
        /// </summary>
        private bool _holdToRunInManualMode;

        /// <summary>
        /// Gets or sets HoldToRunInManualMode
        /// </summary>
        public bool HoldToRunInManualMode
        {
            get { return _holdToRunInManualMode;  }
            set { _holdToRunInManualMode = value; }
        }

        /// <summary>
        /// check if HoldToRun is active in this kind of mode.
        /// </summary>
        private bool HoldToRunActive
        {
            get 
            {
                // Reads the live mode from the controller on each access, so the result follows
                // the latest mode change and not a cached value.
                Controller.OperatingModeType mode = _dclController.OperatingMode;
                return IsHoldToRunActive(mode);
            }
        }
        /// <summary>
        /// Jogging key messages in category JOGGINGKEYS. They are created only on PendantPlatform,
        /// which is the only platform where the matching key-release handlers are subscribed.
        /// </summary>
        TafReflectionMessage msg1;
        TafReflectionMessage msg2;
        TafReflectionMessage msg3;
        TafReflectionMessage msg4;

        // Hold 2 Run
        private int _iKeyHold2RunPressedCounter;
        /// <summary>
        /// True once a Start hold-to-run command was written successfully. The timer sends Check
        /// only while it is true, and the handler thread sends Stop only when it goes back to
        /// false.
        /// </summary>
        private bool _bKeyHold2RunStarted;
        /// <summary>
        /// Created stopped, with Infinite due time and period. SetHold2RunTimer arms it at a fixed
        /// period when hold to run starts and stops it again when hold to run ends.
        /// </summary>
        private System.Threading.Timer _pressedKeyHold2RunTimerFunc;
        /// <summary>
        /// Runs _hold2RunHandler for the lifetime of the control. It sleeps on _evntHold2Run until
        /// a key handler or Dispose signals it.
        /// </summary>
        private Thread _hold2RunHandlerThread;
        private AutoResetEvent _evntHold2Run;
        /// <summary>
        /// Set by Dispose before waking the thread. The thread then sends a final Stop, leaves its
        /// loop, and the timer callback stops the timer.
        /// </summary>
        private bool _bEndHold2Run;
        /// <summary>
        /// Set in the thread's finally block; Dispose blocks on it so that the timer and the DCL
        /// objects are released only after the thread has finished.
        /// </summary>
        private ManualResetEvent _evntHold2RunThreadTerminated;
        /// <summary>
        /// True only on JIM, where the hold-to-run keys were subscribed. Dispose and the thread's
        /// finally block both unsubscribe, and whichever clears this flag first under lock(this)
        /// does it, so the keys are unsubscribed once.
        /// </summary>
        private bool _bSubsribed4Hold2Run;
        #endregion

        /// <summary>
        /// TpsExecute constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="tafSite"></param>
        /// <param name="devServer"></param>
        /// <param name="dclController"></param>
        /// <param name="dclRapid"></param>
        public TpsExecute(Control parent, ITafSite tafSite,
            DeviceServer devServer, Controller dclController, Rapid dclRapid)
        {
            // GeneralException is passed to ReThrowException and any other exception to
            // GenerateException, the same split used by most handlers in this class.
            try
            {
                // Init instance variables
                _active = true;
                _OnNoTestWindowDialogShown = false;
                _parent = parent;
                _itafSite = tafSite;
                _regainmode = RegainMode.None;
                _tpsRM = new TpsResourceManager();
                _progKeys = new TpsProgrammableKeys();
                // Read later by _GetAdditionalTestViews for the comma-separated test view list.
                _tpsFPSystemSettings = new TpsFPSystemSettings(String.Empty);

                // Init DCL components
                _devServer = null;
                _dclController = null;
                _dclRapid = null;

                // Init dialog GUIs
                _msgBoxHold2Run = null;
                _msgBoxRegain = null;
                _msgBoxSimulate = null;
                _msgBoxPathRemain = null;

                // If no DeviceServer instance is specified, trace message and ignore
                if (null == devServer)
                {
                    NetTrace.Write("[TpsExecute]: Dcl.DeviceServer instance is null" + '\n');
                }
                else
                {
                    _devServer = devServer;
                    _devServer.KeyStart += new DeviceKeyEventHandler(_OnPlay);
                    _devServer.KeyStop += new DeviceKeyEventHandler(_OnStop);
                    _devServer.KeyForward += new DeviceKeyEventHandler(_OnForward);
                    _devServer.KeyBackward += new DeviceKeyEventHandler(_OnBackward);
                    // Release events exist only on PCInterface and PendantPlatform. Their handlers
                    // call StopHold2Run, which is how letting go of play, forward or backward ends
                    // hold to run on those platforms.
                    if ((DRAVEVIO.Robotics.Dcl.DevicePlatform.PCInterface == DclBase.Platform) ||
                        (DRAVEVIO.Robotics.Dcl.DevicePlatform.PendantPlatform == DclBase.Platform))
                    {
                        _devServer.KeyStartRelease += new DeviceKeyEventHandler(_OnPlayRelease);
                        _devServer.KeyForwardReleased += new DeviceKeyEventHandler(_OnForwardRelease);
                        _devServer.KeyBackwardReleased += new DeviceKeyEventHandler(_OnBackwardRelease);
                    }
                    _devServer.KeyUser1 += new DeviceKeyEventHandler(_OnKeyUser1);
                    _devServer.KeyUser1Released += new DeviceKeyEventHandler(_OnKeyUser1Released);
                    _devServer.KeyUser2 += new DeviceKeyEventHandler(_OnKeyUser2);
                    _devServer.KeyUser2Released += new DeviceKeyEventHandler(_OnKeyUser2Released);
                    _devServer.KeyUser3 += new DeviceKeyEventHandler(_OnKeyUser3);
                    _devServer.KeyUser3Released += new DeviceKeyEventHandler(_OnKeyUser3Released);
                    _devServer.KeyUser4 += new DeviceKeyEventHandler(_OnKeyUser4);
                    _devServer.KeyUser4Released += new DeviceKeyEventHandler(_OnKeyUser4Released);
                    //////////////////
                    // Hold 2 Run

                    _bEndHold2Run = false;
                    _evntHold2RunThreadTerminated = new ManualResetEvent(false);
                    _iKeyHold2RunPressedCounter = 0;
                    _bKeyHold2RunStarted = false;
                    TimerCallback callBackFunc = new TimerCallback(_KeyHold2RunTimerFunc);
                    // A due time and period of Timeout.Infinite create the timer disabled;
                    // _KeyHold2RunTimerFunc does not fire until SetHold2RunTimer changes it.
                    _pressedKeyHold2RunTimerFunc = new System.Threading.Timer(callBackFunc, null, Timeout.Infinite, Timeout.Infinite);

                    _evntHold2Run = new AutoResetEvent(false);
                    // The thread starts immediately and blocks in WaitOne. It must exist before
                    // any key handler calls _evntHold2Run.Set, which is why it is created inside
                    // the DeviceServer branch together with the event.
                    _hold2RunHandlerThread = new Thread(new ThreadStart(_hold2RunHandler));
                    _hold2RunHandlerThread.Name = "HoldToRun";
                    _hold2RunHandlerThread.Start();

                    // Only Hold to Run key available in device Key interface
                    if (DRAVEVIO.Robotics.Dcl.DevicePlatform.JIM == DclBase.Platform)
                    {
                        // Only for JIM HW
                        // PC hold to run key has no corresponding keys in Device Keys
                        _bSubsribed4Hold2Run = true;
                        _devServer.KeyHoldToRun1 += new DeviceKeyEventHandler(_OnKeyHold2Run);
                        _devServer.KeyHoldToRun2 += new DeviceKeyEventHandler(_OnKeyHold2Run);
                        _devServer.KeyHoldToRun1Released += new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                        _devServer.KeyHoldToRun2Released += new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                    }
                    // Jogging key releases on the pendant are not handled here; each is forwarded
                    // as a Taf reflector message for another view to act on.
                    if (DRAVEVIO.Robotics.Dcl.DevicePlatform.PendantPlatform == DclBase.Platform)
                    {
                        msg1 = new TafReflectionMessage("JOGGINGKEYS", "CHANGE_MECH", this);
                        msg2 = new TafReflectionMessage("JOGGINGKEYS", "CHANGE_LR", this);
                        msg3 = new TafReflectionMessage("JOGGINGKEYS", "CHANGE_A12", this);
                        msg4 = new TafReflectionMessage("JOGGINGKEYS", "CHANGE_INCREMENT", this);
                        //subscribe to Jogging packages
                        _devServer.KeyMechsRelease += new DeviceKeyEventHandler(OnKeyMechsRelease);
                        _devServer.KeyMotionModeLRRelease += new DeviceKeyEventHandler(OnKeyMotionModeLRRelease);
                        _devServer.KeyMotionModeA12Release += new DeviceKeyEventHandler(OnKeyMotionModeA12Release);
                        _devServer.KeyIncrementRelease += new DeviceKeyEventHandler(OnKeyIncrementRelease);
                    }
                }

                // If no Controller instance is specified, trace message and ignore
                if (null == dclController)
                {
                    NetTrace.Write("[TpsExecute]: Dcl.Controller instance is null" + '\n');
                }
                else
                {
                    _dclController = dclController;
                    _dclController.StateChange += new Controller.StateChangeHandler(_OnStateChanged);
                    _dclController.OperatingModeChange += new Controller.OperatingModeChangeHandler(_onOperatingModeChanged);
                }

                // Init execution start parameters
                _startCheck = StartCheck.DefaultCheck;

                // If no Rapid instance is specified, trace message and ignore
                if (null == dclRapid)
                {
                    NetTrace.Write("[TpsExecute]: Dcl.Rapid instance is null" + '\n');
                }
                else
                {
                    _dclRapid = dclRapid;
                    // Sets ExecutionMode through the Rapid type rather than the _dclRapid
                    // instance; _OnForward later reads the same property to decide whether to
                    // step.
                    Rapid.ExecutionMode = ExecutionMode.ContinueAndStop;

                    // HoldToRunChange is subscribed only on JIM, where it drives the hold-to-run
                    // information box through _onHold2RunChanged.
                    if (DRAVEVIO.Robotics.Dcl.DevicePlatform.JIM == DclBase.Platform)
                    {
                        // do nothing for PC since HoldToRun hardware button is used here
                        _dclRapid.HoldToRunChange += new Rapid.HoldToRunChangeHandler(_onHold2RunChanged);
                    }
                }

                // Init Tpx
                _dclTpx = new Tpx();
                _dclTpx.TpxSimEvent += new Tpx.TpxSimEventHandler(DclSimulateEvent);

                // Use the Taf Helpers to subscribe to Taf Reflector messages
                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage), "TpsExecute");

                // Calls CreateControl through reflection on platforms other than WinCE, which
                // creates the control and its window handle. Control.Invoke, used throughout to
                // reach the UI thread, needs that handle.
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    MethodInfo mi = this.GetType().GetMethod("CreateControl");
                    if (mi != null)
                        mi.Invoke(this, null);
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "TpsExecute", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsExecute", e);
            }
        }

        /// <summary>
        /// Forwards the release as the CHANGE_MECH message built in the constructor. The three
        /// handlers that follow do the same with CHANGE_LR, CHANGE_A12 and CHANGE_INCREMENT.
        /// </summary>
        void OnKeyMechsRelease()
        {
            try
            {
                TafReflector.SendTafReflectorMessage(msg1);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OnKeyMechsRelease", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnKeyMechsRelease", e);
            }
        }

        void OnKeyMotionModeLRRelease()
        {
            try
            {
                TafReflector.SendTafReflectorMessage(msg2);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OnKeyMotionModeLRRelease", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnKeyMotionModeLRRelease", e);
            }
        }

        void OnKeyMotionModeA12Release()
        {
            try
            {
                TafReflector.SendTafReflectorMessage(msg3);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OnKeyMotionModeA12Release", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnKeyMotionModeA12Release", e);
            }
        }

        void OnKeyIncrementRelease()
        {
            try
            {
                TafReflector.SendTafReflectorMessage(msg4);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OnKeyIncrementRelease", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnKeyIncrementRelease", e);
            }
        }
        /// <summary>
        /// Start the right application depending on mode.
        /// </summary>
        public void AutoStartViews()
        {
            try
            {
                // The flag must be set before the call, because _launchAppOnOpModeChange returns
                // at once while it is false. Passing Unknown makes that method read the
                // controller's current mode.
                _readyToLaunchApp = true;
                _launchAppOnOpModeChange(Controller.OperatingModeType.Unknown);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TpsExecute", ex);
            }
        }

        /// <summary>
        /// check if HoldToRun is active in this kind of mode.
        /// </summary>
        private bool IsHoldToRunActive(Controller.OperatingModeType mode)
        {
            // For example, in ManualReduced this gives true only when HoldToRunInManualMode is
            // set, and in ManualFull it always gives true on PC and pendant. Auto gives false, and
            // so does every other platform, JIM included, whatever the mode.
            bool retVal = false;

            if (HoldToRunInManualMode == true)
            {
                retVal = mode == Controller.OperatingModeType.ManualFull || mode == Controller.OperatingModeType.ManualReduced;
            }
            else
            {
                retVal = mode == Controller.OperatingModeType.ManualFull;
            }

            if ((DevicePlatform.PCInterface == DclBase.Platform) || (DevicePlatform.PendantPlatform == DclBase.Platform))
            {
                return retVal;
            }
            //return false for other device platforms
            return false;
        }

        /// <summary>
        /// Prepares a simulation message for the dialog. It drops everything before the first
        /// newline and keeps the newline itself. Text longer than 40 characters is then rewrapped
        /// at comma and backslash boundaries; shorter text is returned as it is.
        /// </summary>
        private string _trimSimMsgToMsgBox(string text)
        {
            try
            {
                int maxLineLength = 40;
                string[] items = null;
                StringBuilder sb = new StringBuilder();
                // This removes everything before the first "\n" and keeps the "\n" itself. The
                // final return repeats the same removal, but on the already-trimmed text IndexOf
                // finds the newline at index 0, so the text is returned unchanged.
                text = text.Remove(0, text.IndexOf("\n"));

                if (text.Length > maxLineLength)
                {
                    int count = 0;
                    string removeChars = ",";
                    string removeChars2 = "\\";
                    String[] split2 = null;
                    // Each comma-separated piece gets its comma back unless it ends with ";", so a
                    // final statement such as "tool0;" keeps its terminator and gains no comma.
                    items = text.Split(removeChars.ToCharArray());

                    foreach (string item in items)
                    {
                        string itemWithComma = item;
                        if (!item.EndsWith(";"))
                            itemWithComma += ',';
                        // Splitting again at backslashes creates the points where a line may wrap.
                        // The backslash is added back after every fragment that does not end in
                        // "," or ";", and is counted as one character.
                        split2 = itemWithComma.Split(removeChars2.ToCharArray());

                        foreach (string item2 in split2)
                        {
                            // The +1 reserves room for a backslash that may follow. For example,
                            // with count 35 and a fragment of 6 characters, 35 + 6 + 1 = 42 > 40,
                            // so a newline is inserted first and count restarts at 0.
                            if (count + item2.Length + 1 > maxLineLength)
                            {
                                // A trailing backslash is moved to the start of the new line, so a
                                // wrapped line begins with "\" and does not end with it.
                                if (sb.ToString().EndsWith("\\"))
                                {
                                    sb.Remove(sb.Length - 1, 1);
                                    sb.Append("\n\\");
                                }
                                else
                                    sb.Append("\n");
                                count = 0;
                            }
                            sb.Append(item2);
                            if (!item2.EndsWith(",") && !item2.EndsWith(";"))
                            {
                                sb.Append("\\");
                                count++;
                            }
                            count += item2.Length;
                        }
                    }
                    // The wrapped text always ends with a newline, which the format string built
                    // in _launchMessageBox receives as it is.
                    sb.Append("\n");
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_trimSimMsgToMsgBox", ex);
            }
            return text.Remove(0, text.IndexOf("\n"));
        }

        /// <summary>
        /// Show a message, corresponding to the specified operating mode, tpu is in.
        /// </summary>
        /// <param name="mode"></param>
        private void _launchMessageBox(Modes mode)
        {
            // Shows the box for the requested Modes value, each only while its handle is null. The
            // two regain variants share one close handler, which reads the buttons pressed. The
            // hold-to-run box has no buttons and no callback and disappears only through
            // _closeMessageBox.
            try
            {
                switch (mode)
                {
                    case Modes.RegainRequestNoClear:
                        // RegainRequestNoClear offers OK/Cancel and RegainRequest offers
                        // Yes/No/Cancel. OK and Yes both become RegainMode.Regain in
                        // MsgBoxRegainRequest_Closed.
                        if (_msgBoxRegain == null)
                        {
                            string[] btns1 = new string[] { _tpsRM.GetString("COMMON_TXT_OK"), _tpsRM.GetString("COMMON_TXT_CANCEL") };
                            GTPUMessageBox.Show(null,
                                new MessageBoxEventHandler(MsgBoxRegainRequest_Closed),
                                _tpsRM.GetString("VIEWRCO_TXT_REGAINMSG"),
                                    _tpsRM.GetString("VIEWRCO_TXT_REGAINMSGTITLE"),
                                     _tpsRM.GetImage("tpu-information32.gif"), btns1, out _msgBoxRegain);
                        }
                        break;
                    case Modes.RegainRequest:
                        if (_msgBoxRegain == null)
                        {
                            string[] btns = new string[] { _tpsRM.GetString("COMMON_TXT_YES"),
                                _tpsRM.GetString("COMMON_TXT_NO"), _tpsRM.GetString("COMMON_TXT_CANCEL") };
                            GTPUMessageBox.Show(null,
                                new MessageBoxEventHandler(MsgBoxRegainRequest_Closed),
                                _tpsRM.GetString("VIEWRCO_TXT_REGAINMSG2"),
                                    _tpsRM.GetString("VIEWRCO_TXT_REGAINMSGTITLE"),
                                     _tpsRM.GetImage("tpu-information32.gif"), btns, out _msgBoxRegain);
                        }
                        break;
                    case Modes.Hold2Run:
                        if (_msgBoxHold2Run == null)
                        {
                            GTPUMessageBox.Show(null, null, _tpsRM.GetString("VIEWRCO_TXT_H2RMSG"),
                                _tpsRM.GetString("VIEWRCO_TXT_H2RCAPTION"),
                                _tpsRM.GetImage("tpu-information32.gif"), null, out _msgBoxHold2Run);
                        }
                        break;
                    case Modes.PathRemain:
                        if (_msgBoxPathRemain == null)
                        {
                            // This overload takes no out handle, so _msgBoxPathRemain is not
                            // assigned here, and the box has no close callback.
                            GTPUMessageBox.Show(null, null, _tpsRM.GetString("VIEWRCO_TXT_PATHREMAINMSG"),
                                _tpsRM.GetString("VIEWRCO_TXT_PATHREMAINTITLE"),
                                MessageBoxIcon.Warning, MessageBoxButtons.OK);
                        }
                        break;
                    case Modes.SimulateInstruction:
                        // Needs an event to describe. The trimmed instruction text and the
                        // resolved task name are passed as the first and second arguments of the
                        // localized format string.
                        if (_msgBoxSimulate == null && _latestSimulationEvent != null)
                        {
                            string text = _trimSimMsgToMsgBox(_latestSimulationEvent.Text);
                            string taskName = GetTaskName(_latestSimulationEvent.TaskNumber, _dclRapid.Tasks);
                            String title = String.Format(_tpsRM.GetString("VIEWRCO_TXT_SIMINSTRMSG"), text, taskName);

                            String header = _tpsRM.GetString("VIEWRCO_TXT_SIMINSTRTITLE");
                            String[] btns = new String[] { _tpsRM.GetString("COMMON_TXT_YES"), _tpsRM.GetString("COMMON_TXT_NO") };
                            GTPUMessageBox.Show(null, new MessageBoxEventHandler(MsgBoxSimulate_Closed), title, header,
                                _tpsRM.GetImage("tpu-information32.gif"), btns, out _msgBoxSimulate);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_launchMessageBox", e);
            }
        }

        private string GetTaskName(string id, TaskInfo[] tasks)
        {
            // Returns "<Unknown>" when no task matches. The id string is parsed with
            // Convert.ToInt32 and compared with the Number of each task fetched by name, and the
            // first match wins.
            string name = "<Unknown>";
            int taskId = Convert.ToInt32(id);

            foreach (TaskInfo taskInfo in tasks)
            {
                Task task = Rapid.GetTaskReference(taskInfo.Name);
                if ((task != null) && (taskId == task.Number))
                {
                    name = task.Name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// Close all open message boxes.
        /// </summary>
        private void _closeMessageBox()
        {
            // Closes the boxes in a fixed order through the dialog site, using the parent's
            // container context. Each handle is disposed and nulled afterwards, so the matching
            // case in _launchMessageBox can show its box again.
            try
            {

                _itafSite.GetContainerContext(_parent, out _tacContainerContxt);
                object pResult;

                if (_msgBoxHold2Run != null)
                {
                    ((ITafTPDialogSite)_itafSite).CloseDialog(ref _tacContainerContxt, _msgBoxHold2Run, out pResult);
                    _msgBoxHold2Run.Dispose();
                    _msgBoxHold2Run = null;
                }
                if (_msgBoxRegain != null)
                {
                    ((ITafTPDialogSite)_itafSite).CloseDialog(ref _tacContainerContxt, _msgBoxRegain, out pResult);
                    _msgBoxRegain.Dispose();
                    _msgBoxRegain = null;
                }
                if (_msgBoxSimulate != null)
                {
                    ((ITafTPDialogSite)_itafSite).CloseDialog(ref _tacContainerContxt, _msgBoxSimulate, out pResult);
                    _msgBoxSimulate.Dispose();
                    _msgBoxSimulate = null;
                }
                if (_msgBoxPathRemain != null)
                {
                    ((ITafTPDialogSite)_itafSite).CloseDialog(ref _tacContainerContxt, _msgBoxPathRemain, out pResult);
                    _msgBoxPathRemain.Dispose();
                    _msgBoxPathRemain = null;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_closeMessageBox", e);
            }
        }

        /// <summary>
        /// querry all users of the WarnAtStart attribute
        /// </summary>
        private bool _clientsReadyToExecute()
        {
            // Returns true without asking anyone when WarnAtStart is off. Otherwise ReadyToExecute
            // is preset to true and sent as EDITOR_READY_TO_EXECUTE; whatever value the flag holds
            // right after sending is returned, so a listener that has cleared it by then blocks
            // the start.
            try
            {
                if (WarnAtStartProperties.WarnAtStart)
                {
                    if (_startMsg == null)
                    {
                        _startMsg = new StartMessage(true, WarnAtStartProperties.ButtonCursorVisible);
                    }
                    _startMsg.ReadyToExecute = true;
                    TafReflectionMessage msg = new TafReflectionMessage("WARN_AT_START",
                        "EDITOR_READY_TO_EXECUTE", this);
                    msg.Data = _startMsg;
                    TafReflector.SendTafReflectorMessage(msg);
                    return _startMsg.ReadyToExecute;
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_clientsReadyToExecute", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_clientsReadyToExecute", e);
            }
            return true;
        }

        private bool ShowNoTaskMsg()
        {
            bool noTaskToRun = false;
            // The assignment inside the condition makes _ActiveTasks run on every call. The
            // short-circuit only skips the dialog when it is already showing.
            if ((noTaskToRun = !_ActiveTasks()) && (!_OnNoTasksWindowDialogShown))
            {
                // Invoke marshals the dialog to the UI thread, because this runs on whichever
                // device thread raised the key event.
                Invoke(new EventHandler(_OnNoTasksWindow), new Object[] { this, EventArgs.Empty });
            }
            return noTaskToRun;
        }


        /// <summary>
        /// Start program execution.
        /// </summary>
        /// <param name="exeMode">ExecutionMode</param>
        /// <param name="opMode">OperatingModeType</param>
        /// <returns>bool execution started</returns>
        private bool _StartExecute(ExecutionMode exeMode, ref Controller.OperatingModeType opMode)
        {
            // hasMaster records that Motion mastership was taken, so that the finally block
            // releases it exactly when it was requested. hasExecuted becomes the return value and
            // is true whenever Rapid.Start returned without throwing, even when the result asks
            // for regain or reports a trapped path.
            bool hasMaster = false;
            bool hasExecuted = false;
            try
            {
                // If a warn-at-start listener vetoes, nothing else runs and false is returned; the
                // finally block still resets the regain mode.
                if (_clientsReadyToExecute())
                {
                    // Because opMode is passed by reference, callers that pass Unknown get back
                    // the mode that was actually used, and the key handlers use it to decide
                    // whether to start hold to run.
                    if (opMode == Controller.OperatingModeType.Unknown)
                    {
                        opMode = _dclController.OperatingMode;
                    }
                    if (opMode == Controller.OperatingModeType.Auto)
                    {
                        if (ShowNoTaskMsg())
                        {
                            return false;
                        }
                        // Motion mastership is requested only in Auto, and hasMaster
                        // makes sure the finally block releases it on every exit path, including
                        // the early return for no tasks.
                        _dclController.RequestMaster(MastershipResource.Motion);
                        hasMaster = true;
                    }
                    else
                    {
                        // Outside Auto, the current app must match one of the
                        // comma-separated views in the AdditionalTestView setting. If none
                        // matches, the warning is shown at most once at a time and no start is
                        // made.
                        string[] testViews = _GetAdditionalTestViews();
                        bool foundATest = false;
                        // The loop does not stop at the first match; any one configured view that
                        // is the current app is enough.
                        for (int i = 0; i < testViews.Length; i++)
                        {
                            if (_itafSite.IsCurrentApp_A_TestApp(testViews[i]))
                            {
                                foundATest = true;
                            }
                        }

                        if (!foundATest)
                        {
                            if (!_OnNoTestWindowDialogShown)
                            {
                                Invoke(new EventHandler(_OnNoTestWindow), new Object[] { this, new EventArgs() });
                            }
                            return false;
                        }

                        if (ShowNoTaskMsg())
                        {
                            return false;
                        }
                        // In ManualFull, regain is forced for this start. In other manual modes,
                        // _regainmode keeps any value that an earlier regain box answer left.
                        if (opMode == Controller.OperatingModeType.ManualFull)
                        {
                            _regainmode = RegainMode.Regain;
                        }
                    }

                    // Get start task relation: Task or Color
                    if (opMode != Controller.OperatingModeType.Auto)
                    {
                        // The task panel level is read fresh on every start. Any value other than
                        // the Task enum name, null included, selects the program's task color.
                        TpsFPSystemSettings fpSettings = new TpsFPSystemSettings(String.Empty);
                        string level = fpSettings.GetProperty("TaskPanelSettings", "level");
                        if (level == TaskPanelSetting.Task.ToString())
                        {
                            _startTasks = RobUseTSPState.Yes;   // Start the task selected in Task Panel
                        }
                        else
                        {
                            _startTasks = RobUseTSPState.No;    // Start the task with same color as program
                        }
                    }
                    else
                    {
                        // In Auto, _startTasks is always No, whatever the task panel
                        // level says.
                        _startTasks = RobUseTSPState.No;        // MotorsOff: always task with same color as program
                    }

                    // These defaults stand when Start succeeds. If Start throws one of the listed
                    // codes, errCode records it and returnMessage stays Started, so the branch
                    // below shows the error box and not a regain box.
                    StartResult returnMessage = StartResult.Started;
                    ReturnCodeRobAPI errCode = ReturnCodeRobAPI.Success;
                    try
                    {
                        returnMessage = _dclRapid.Start(_regainmode, _startCheck, _startTasks, exeMode);
                        hasExecuted = true;
                    }
                    catch (GeneralException e)
                    {
                        // The exception's HResult is read as a ReturnCodeRobAPI. Both listed
                        // groups only record the code for the error box below; any other code goes
                        // to ReThrowException.
                        ReturnCodeRobAPI code = (ReturnCodeRobAPI)e.HResult;
                        switch (code)
                        {
                            case ReturnCodeRobAPI.TaskAlreadyExecuted:
                            case ReturnCodeRobAPI.IncompatibleTaskColors:
                            case ReturnCodeRobAPI.TaskNoPath:
                            case ReturnCodeRobAPI.TaskNotInTaskList:
                            case ReturnCodeRobAPI.TaskNotMotionTask:
                            case ReturnCodeRobAPI.TaskNotMoved:
                            case ReturnCodeRobAPI.TaskNotNormal:
                            case ReturnCodeRobAPI.TaskPointerMissing:
                            case ReturnCodeRobAPI.TaskSwitchCaseErrorInInterrupt:
                            case ReturnCodeRobAPI.TaskSyntaxErrorInInterrupt:
                            case ReturnCodeRobAPI.TaskSyntaxError:
                            case ReturnCodeRobAPI.TaskNoMechanicalUnit:
                            case ReturnCodeRobAPI.StartCheckMotionControllerAtStartPP:
                                errCode = code;
                                break;
                            case ReturnCodeRobAPI.AccessDenied:
                            case ReturnCodeRobAPI.UasAccessDenied:
                            case ReturnCodeRobAPI.TpuAborted:
                                errCode = code;
                                break;
                            default:
                                ExceptionHelp.ReThrowException(this, "_StartExecute", e);
                                break;
                        }
                    }
                    // Cleared straight after the attempt, whatever the outcome, so a regain choice
                    // applies to one start only. A box shown below may set it again for the next
                    // press.
                    _regainmode = RegainMode.None;

                    // An error code takes priority. Otherwise RegainError asks with Yes/No/Cancel,
                    // RegainToRetryRegainError asks with OK/Cancel, and TrappedError shows the
                    // path-remain warning. Each is invoked on the UI thread.
                    if (errCode != ReturnCodeRobAPI.Success)
                    {
                        Invoke(new EventHandler(_showErrorMsg), new Object[] { errCode, EventArgs.Empty });
                    }
                    else if (returnMessage == StartResult.RegainError)
                    {
                        Invoke(new EventHandler(_showMsg), new Object[] { Modes.RegainRequest, new EventArgs() });
                    }
                    else if (returnMessage == StartResult.RegainToRetryRegainError)
                    {
                        Invoke(new EventHandler(_showMsg), new Object[] { Modes.RegainRequestNoClear, new EventArgs() });
                    }
                    else if (returnMessage == StartResult.TrappedError)
                    {
                        Invoke(new EventHandler(_showMsg), new Object[] { Modes.PathRemain, new EventArgs() });
                    }
                    else
                    {
                        _regainmode = RegainMode.None;
                    }
                }
            }
            catch (GeneralException e)
            {
                // Any GeneralException that reaches here is shown using its HResult as the code;
                // codes that _showErrorMsg does not list get its default text. It is also traced,
                // unless its HResult is the one value excluded here.
                Invoke(new EventHandler(_showErrorMsg), new Object[] { (ReturnCodeRobAPI)e.HResult, EventArgs.Empty });
                if (-2146233079 != e.HResult)
                {
                    ExceptionHelp.TraceUnhandledSystemExceptions(this, "_StartExcecute", e);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_StartExcecute", e);
            }
            finally
            {
                // The finally block also runs on the early returns for no tasks and no test view,
                // so the regain mode is always cleared and mastership taken in Auto is always
                // released.
                _regainmode = RegainMode.None;
                if (hasMaster)
                {
                    _dclController.ReleaseMaster(MastershipResource.Motion);
                }
            }
            return hasExecuted;
        }

        /// <summary>
        /// Get test views from the xml file
        /// </summary>
        /// <returns></returns>
        private string[] _GetAdditionalTestViews()
        {
            // Returns the TestView property of AdditionalTestView split at commas. Entries are not
            // trimmed, so a space after a comma stays part of the next name.
            string pathToTest = string.Empty;
            string[] testViews = null;
            try
            {
                pathToTest = _tpsFPSystemSettings.GetProperty("AdditionalTestView", "TestView");
                testViews = pathToTest.Split(',');
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "_GetAdditionalTestViews", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_GetAdditionalTestViews", e);
            }
            return testViews;
        }

        private bool _ActiveTasks()
        {
            // True as soon as one task panel item is Selected; an empty panel gives false.
            bool active = false;

            try
            {
                // get all tasks from the task panel
                Rapid.TaskPanelItem[] tasks = _dclRapid.GetTaskPanel();
                foreach (Rapid.TaskPanelItem item in tasks)
                {
                    if (item.State == TaskSelectionState.Selected)
                    {
                        active = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_ActiveTasks", e);
            }
            return active;
        }

        private void _OnNoTestWindow(object sender, EventArgs e)
        {
            try
            {
                // The flag is set before Show, so a second start attempt queued through Invoke
                // sees it and returns. It is cleared in _onNoTestWindowAnswer when the box closes,
                // or here when Show fails, so a later start attempt can warn again.
                if (!_OnNoTestWindowDialogShown)
                {
                    _OnNoTestWindowDialogShown = true;
                    GTPUMessageBox.Show(null,
                        new MessageBoxEventHandler(_onNoTestWindowAnswer),
                            _tpsRM.GetString("COMMON_TXT_PPWARNINGMESSAGE"),
                                _tpsRM.GetString("COMMON_TXT_PPWARNINGHEADER"),
                                    MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                _OnNoTestWindowDialogShown = false;
                ExceptionHelp.HandleException(this, "_OnNoTestWindow", ex);
            }
        }

        private void _onNoTestWindowAnswer(object sender, MessageBoxEventArgs me)
        {
            _OnNoTestWindowDialogShown = false;
        }

        private void _OnNoTasksWindow(object sender, EventArgs e)
        {
            try
            {
                // Same guard as _OnNoTestWindow, with its own flag, so the test-view warning and
                // the task warning can be up at the same time but neither can appear twice.
                if (!_OnNoTasksWindowDialogShown)
                {
                    _OnNoTasksWindowDialogShown = true;
                    GTPUMessageBox.Show(null,
                        new MessageBoxEventHandler(_onNoTasksWindowAnswer),
                            _tpsRM.GetString("COMMON_TXT_TASKWARNINGMESSAGE"),
                                _tpsRM.GetString("COMMON_TXT_TASKWARNINGHEADER"),
                                    MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                _OnNoTasksWindowDialogShown = false;
                ExceptionHelp.HandleException(this, "_OnNoTasksWindow", ex);
            }
        }

        private void _onNoTasksWindowAnswer(object sender, MessageBoxEventArgs me)
        {
            _OnNoTasksWindowDialogShown = false;
        }

        /// <summary>
        /// Show modal dialog when DCL fires a SimulationEvent.
        /// DCL does not stop at the instruction, rapid() is interupted for a decision to be made.
        /// Show wait dialog while waiting for user answer in DialogHandler.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">TpxSimEventArgs</param>
        private void DclSimulateEvent(object sender, Tpx.TpxSimEventArgs e)
        {
            try
            {
                // An instruction name of "none" closes every open box. EventArgs.Empty is passed,
                // so _closeMsg launches no view. Any other name goes through _dontShowMsgIfOneIsUp
                // on the UI thread.
                if (e.InstructionName == "none")
                {
                    Invoke(new EventHandler(_closeMsg), new Object[] { this, EventArgs.Empty });
                }
                else
                {
                    Invoke(new EventHandler(_dontShowMsgIfOneIsUp), new Object[] { this, e });
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "DclSimulateEvent", ex);
            }
        }

        #region Events
        /// <summary>
        /// Component was disposed.
        /// </summary>
        /// <param name="disposing">bool</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check makes a second Dispose call do nothing, including the base
                // call.
                if (!base.IsDisposed)
                {
                    if (disposing)
                    {
                        // Cleared first, so operating mode events raised during teardown are no
                        // longer marshalled through Invoke to a control that is being disposed.
                        _active = false;

                        // Release DCL objects
                        if (null != _devServer)
                        {
                            // Each removal uses a new delegate for the same method on this
                            // instance; delegate equality compares target and method, so it
                            // removes the handler added in the constructor.
                            _devServer.KeyStart -= new DeviceKeyEventHandler(_OnPlay);
                            _devServer.KeyStop -= new DeviceKeyEventHandler(_OnStop);
                            _devServer.KeyForward -= new DeviceKeyEventHandler(_OnForward);
                            _devServer.KeyBackward -= new DeviceKeyEventHandler(_OnBackward);
                            if ((DRAVEVIO.Robotics.Dcl.DevicePlatform.PCInterface == DclBase.Platform) ||
                                (DRAVEVIO.Robotics.Dcl.DevicePlatform.PendantPlatform == DclBase.Platform))
                            {
                                _devServer.KeyStartRelease -= new DeviceKeyEventHandler(_OnPlayRelease);
                                _devServer.KeyForwardReleased -= new DeviceKeyEventHandler(_OnForwardRelease);
                                _devServer.KeyBackwardReleased -= new DeviceKeyEventHandler(_OnBackwardRelease);
                            }
                            //only for PP platform
                            if (DRAVEVIO.Robotics.Dcl.DevicePlatform.PendantPlatform == DclBase.Platform)
                            {
                                //unsubscribe from Jogging packages
                                _devServer.KeyMechsRelease -= new DeviceKeyEventHandler(OnKeyMechsRelease);
                                _devServer.KeyMotionModeLRRelease -= new DeviceKeyEventHandler(OnKeyMotionModeLRRelease);
                                _devServer.KeyMotionModeA12Release -= new DeviceKeyEventHandler(OnKeyMotionModeA12Release);
                                _devServer.KeyIncrementRelease -= new DeviceKeyEventHandler(OnKeyIncrementRelease);
                            }
                            _devServer.KeyUser1 -= new DeviceKeyEventHandler(_OnKeyUser1);
                            _devServer.KeyUser1Released -= new DeviceKeyEventHandler(_OnKeyUser1Released);
                            _devServer.KeyUser2 -= new DeviceKeyEventHandler(_OnKeyUser2);
                            _devServer.KeyUser2Released -= new DeviceKeyEventHandler(_OnKeyUser2Released);
                            _devServer.KeyUser3 -= new DeviceKeyEventHandler(_OnKeyUser3);
                            _devServer.KeyUser3Released -= new DeviceKeyEventHandler(_OnKeyUser3Released);
                            _devServer.KeyUser4 -= new DeviceKeyEventHandler(_OnKeyUser4);
                            _devServer.KeyUser4Released -= new DeviceKeyEventHandler(_OnKeyUser4Released);
                            //////////////////
                            // Hold 2 Run
                            lock (this)
                            {
                                if (_bSubsribed4Hold2Run)
                                {
                                    _bSubsribed4Hold2Run = false;
                                    _devServer.KeyHoldToRun1Released -= new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                                    _devServer.KeyHoldToRun2Released -= new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                                    _devServer.KeyHoldToRun1 -= new DeviceKeyEventHandler(_OnKeyHold2Run);
                                    _devServer.KeyHoldToRun2 -= new DeviceKeyEventHandler(_OnKeyHold2Run);
                                }
                            }
                        }
                        if (_evntHold2Run != null)
                        {
                            // The end flag must be set before the event, so the thread sees it
                            // after waking: it then sends Stop, leaves its loop and signals
                            // _evntHold2RunThreadTerminated.
                            _bEndHold2Run = true;
                            _evntHold2Run.Set();
                        }
                        if (_evntHold2RunThreadTerminated != null)
                        {
                            // Blocks until the hold-to-run thread has finished, so the timer
                            // disposed next and the DCL objects released after it are no longer in
                            // use by that thread.
                            _evntHold2RunThreadTerminated.WaitOne();
                        }
                        if (_pressedKeyHold2RunTimerFunc != null)
                        {
                            _pressedKeyHold2RunTimerFunc.Dispose();
                        }
                        NetTrace.Write("[TpsExecute]::Dispose. Hold2run disposed" + '\n');
                        //////////////
                        if (null != _dclController)
                        {
                            _dclController.StateChange -= new Controller.StateChangeHandler(_OnStateChanged);
                            _dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(_onOperatingModeChanged);
                        }
                        if (null != _dclRapid)
                        {
                            // HoldToRunChange was subscribed only on JIM, but the removal runs for
                            // any platform where a Rapid instance was given.
                            _dclRapid.HoldToRunChange -= new Rapid.HoldToRunChangeHandler(_onHold2RunChanged);
                        }
                        if (_progKeys != null)
                        {
                            _progKeys.Dispose();
                        }
                        if (null != _dclTpx)
                        {
                            _dclTpx.TpxSimEvent -= new Tpx.TpxSimEventHandler(DclSimulateEvent);
                            _dclTpx.Dispose();
                        }

                        TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage), "TpsExecute");
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        #region TafReflecorMessages
        private void TafReflector_TafReflectorMessage(object sender, TafReflectionMessage e)
        {
            try
            {
                // On PCInterface and PendantPlatform a START message is ignored in ManualFull; on
                // other platforms it always tries to start. It starts in Continue mode and, unlike
                // the key handlers, never starts hold to run.
                if (e.Category == "TpsExecute" && e.Message == "START")
                {
                    //if we are in manualfull, ignore
                    Controller.OperatingModeType om = _dclController.OperatingMode;
                    if ((DevicePlatform.PCInterface != DclBase.Platform && DRAVEVIO.Robotics.Dcl.DevicePlatform.PendantPlatform != DclBase.Platform)
                        || om != Controller.OperatingModeType.ManualFull)
                    {
                        _StartExecute(ExecutionMode.Continue, ref om);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TafReflector_TafReflectorMessage", ex);
            }
        }
        /// <summary>
        /// Close message box when DCL RAPID exits simulation mode. 
        /// </summary>
        private void _closeMsg(object sender, EventArgs e)
        {
            try
            {
                // The cast succeeds only when this is called from OpModeChange with mode
                // arguments. Simulation and hold-to-run events pass EventArgs.Empty, so they only
                // close boxes.
                Controller.OperatingModeTypeArgs args = e as Controller.OperatingModeTypeArgs;

                //this will launch app for No AllowMotors mode
                if (args != null)
                {
                    // Only Auto and ManualFull launch a view here; ManualReduced is launched by
                    // OpModeChange after this returns.
                    if (Controller.OperatingModeType.Auto == args.OperatingMode || Controller.OperatingModeType.ManualFull == args.OperatingMode)
                    {
                        _launchAppOnOpModeChange(args.OperatingMode);
                    }
                }

                _closeMessageBox();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_closeMsg", ex);
            }
        }

        private void _launchAppOnOpModeChange(Controller.OperatingModeType mode)
        {
            // Returns until AutoStartViews has enabled launching, so mode changes during startup
            // do not open views.
            if (!_readyToLaunchApp)
            {
                return;
            }

            try
            {
                // The wait cursor is restored in the finally block, even when the launch fails or
                // the settings cannot be read.
                Cursor.Current = Cursors.WaitCursor;
                Controller.OperatingModeType opM = mode;
                //this will launch app for No AllowMotors mode
                if (opM == Controller.OperatingModeType.Unknown)
                {
                    opM = _dclController.OperatingMode;
                }

                TpsFPSystemSettings fpSettings = new TpsFPSystemSettings(String.Empty);
                String section = String.Empty;

                // Auto maps to ViewInAuto, ManualReduced to ViewInManual and ManualFull to
                // ViewInManFull. Any other mode leaves the section empty and launches nothing.
                switch (opM)
                {
                    case Controller.OperatingModeType.Auto:
                        section = "ViewInAuto";
                        break;
                    case Controller.OperatingModeType.ManualReduced:
                        section = "ViewInManual";
                        break;
                    case Controller.OperatingModeType.ManualFull:
                        section = "ViewInManFull";
                        break;
                    default:
                        break;
                }

                if (section != string.Empty)
                {
                    string dll = fpSettings.GetProperty(section, "dll");
                    string type = fpSettings.GetProperty(section, "type");
                    //  Fetch a view to be deployed in the container
                    if (dll != null && dll != String.Empty && type != null && type != String.Empty)
                    {
                        TacLaunchInfo tacLaunchInfo = _itafSite.GetTacLaunchInfo(dll, type);
                        tacLaunchInfo.InitParam = null;
                        // CreateNewInstance is false, so the launch info asks the site to reuse an
                        // existing instance of the view rather than create another.
                        tacLaunchInfo.CreateNewInstance = false;
                        tacLaunchInfo.InitData = null;
                        try
                        {
                            TacContainerContext tacContainerContxt;
                            _itafSite.LaunchTPAppControl(ref tacLaunchInfo, out tacContainerContxt);
                        }
                        catch (Exception e)
                        {
                            FPLogMsg msg = new FPLogMsg();
                            msg.TitleResource = "STBEVT_TXT_STARTVIEWPRBLM";
                            msg.Title = null;
                            msg.DescriptionInfoResource = "STBEVT_TXT_ERRORCREATEOBJECT";
                            msg.DescriptionInfo = type + " (" + dll + ")";
                            msg.ExtendedInfoResource = "STBEVT_TXT_ADDTNFO";
                            msg.ExtendedInfo = e.ToString();
                            FPLog.Add(msg);
                            ExceptionHelp.TraceHandledSystemExceptions(this, "_launchAppOnOpModeChange", e,
                                String.Format("Failed to launch {1} in dll {0}", dll, type));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_launchAppOnOpModeChange", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Only one SimulationMess with Yes/No buttons shall be shown simultaneously.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dontShowMsgIfOneIsUp(object sender, EventArgs e)
        {
            try
            {
                // While a simulation box is open, further simulation events are dropped, not
                // queued. _latestSimulationEvent changes only when no box is open, so Respond
                // always answers the event that is shown.
                if (_msgBoxSimulate == null)
                {
                    _latestSimulationEvent = e as Tpx.TpxSimEventArgs;
                    // Called directly, because this already runs on the UI thread through Invoke;
                    // the Modes value travels as the sender argument.
                    _showMsg(Modes.SimulateInstruction, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_dontShowMsgIfOneIsUp", ex);
            }
        }

        /// <summary>
        /// Show dialogs.
        /// </summary>
        /// <param name="sender">Modes</param>
        /// <param name="e">EventArgs</param>
        private void _showMsg(object sender, EventArgs e)
        {
            try
            {
                // sender is always a boxed Modes value, supplied by the callers that Invoke this
                // method.
                _launchMessageBox((Modes)sender);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_showMsg", ex);
            }
        }

        private void _showErrorMsg(object errorCode, EventArgs e)
        {

            try
            {

                // TaskNotInTaskList and TaskNotMotionTask produce no box. Every code not listed
                // falls to the same text as TaskNotNormal and TaskSyntaxError. Codes listed here
                // that _StartExecute does not capture, such as TaskAlreadyRunning, arrive only
                // through its outer catch.
                bool showMsg = true;

                ReturnCodeRobAPI rcAPI = (ReturnCodeRobAPI)errorCode;

                string title = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORCAPTION");
                string body = string.Empty;

                switch (rcAPI)
                {
                    case ReturnCodeRobAPI.TaskAlreadyExecuted:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG1");
                        break;
                    case ReturnCodeRobAPI.TaskAlreadyRunning:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG2");
                        break;
                    case ReturnCodeRobAPI.IncompatibleTaskColors:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG7");
                        break;
                    case ReturnCodeRobAPI.TaskSyntaxErrorInInterrupt:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG15");
                        break;
                    case ReturnCodeRobAPI.TaskNoPath:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG8");
                        break;
                    case ReturnCodeRobAPI.TaskNotInTaskList:
                        showMsg = false;
                        break;
                    case ReturnCodeRobAPI.TaskNotMotionTask:
                        showMsg = false;
                        break;
                    case ReturnCodeRobAPI.TaskNotMoved:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG10");
                        break;
                    case ReturnCodeRobAPI.TaskPointerMissing:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG12");
                        break;
                    case ReturnCodeRobAPI.TaskProgrammingPointerMissing:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG13");
                        break;
                    case ReturnCodeRobAPI.TaskStopBlockedByEventRoutine:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG14");
                        break;
                    case ReturnCodeRobAPI.StartCheckMotionControllerAtStartPP:
                    case ReturnCodeRobAPI.StartCheckMotionControllerNotReady:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG5");
                        break;
                    case ReturnCodeRobAPI.AccessDenied:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG3");
                        break;
                    case ReturnCodeRobAPI.TaskSwitchCaseErrorInInterrupt:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG6");
                        break;
                    case ReturnCodeRobAPI.TaskNoMechanicalUnit:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG9");
                        break;
                    case ReturnCodeRobAPI.UasAccessDenied:
                        body = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
                        break;
                    case ReturnCodeRobAPI.TaskNotNormal:
                    case ReturnCodeRobAPI.TaskSyntaxError:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG11");
                        break;
                    case ReturnCodeRobAPI.TpuAborted:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG4");
                        break;
                    case (ReturnCodeRobAPI.RestrictedInAuto):
                        body = _tpsRM.GetString("COMMON_TXT_RESTRICTEDINAUTO_MSG");
                        break;
                    default:
                        body = _tpsRM.GetString("CTRLEXEC_TXT_STARTERRORMSG11");
                        break;
                }

                // Only one start error box is shown at a time; errors raised while it is open are
                // dropped. showErrorMsg_Closed clears the flag, and so does a failed Show in the
                // catch below.
                if (showMsg && !gTPUMessageBoxShow)
                {
                    gTPUMessageBoxShow = true;
                    GTPUMessageBox.Show(null, new MessageBoxEventHandler(showErrorMsg_Closed), body,
                    title, MessageBoxIcon.Hand, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                gTPUMessageBoxShow = false;
                ExceptionHelp.HandleException(this, "_showErrorMsg", ex);
            }
        }

        private void showErrorMsg_Closed(object sender, MessageBoxEventArgs e)
        {
            gTPUMessageBoxShow = false;
        }

        private void MsgBoxRegainRequest_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Yes or OK stores Regain for the next start attempt. Cancel leaves _regainmode as
                // it was and only clears the handle.
                if (e.DialogResult == DialogResult.Yes || e.DialogResult == DialogResult.OK)
                {
                    _regainmode = RegainMode.Regain;
                }
                else if (e.DialogResult == DialogResult.No)
                {
                    // No opens a second warning. Its handle is stored in _msgBoxRegain and the
                    // method returns before clearing it, so no new regain box can open until the
                    // second one is answered.
                    String[] btns = new String[] { _tpsRM.GetString("COMMON_TXT_YES"),
                                _tpsRM.GetString("COMMON_TXT_NO"),
                                _tpsRM.GetString("COMMON_TXT_CANCEL") 
                    };
                    GTPUMessageBox.Show(null,
                                new MessageBoxEventHandler(MsgBoxRegainRequest2_Closed),
                                        _tpsRM.GetString("VIEWRCO_TXT_REGAINWARNINGMSG"),
                                            _tpsRM.GetString("VIEWRCO_TXT_REGAINMSGTITLE"),
                                                 _tpsRM.GetImage("tpu-information32.gif"), btns, out _msgBoxRegain);
                    return;
                }
                _msgBoxRegain = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "MsgBoxRegainRequest_Closed", ex);
            }
        }

        private void MsgBoxRegainRequest2_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // In the second warning, Yes stores IgnoreStates, No stores Regain, and Cancel
                // leaves the mode unchanged.
                if (e.DialogResult == DialogResult.Yes)
                {
                    _regainmode = RegainMode.IgnoreStates;
                }
                else if (e.DialogResult == DialogResult.No)
                {
                    _regainmode = RegainMode.Regain;
                }
                _msgBoxRegain = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "MsgBoxRegainRequest2_Closed", ex);
            }
        }

        private void MsgBoxSimulate_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Only Yes answers true. Any other result answers false, including the box being
                // closed without a choice. The handle is then cleared so the next simulation event
                // can be shown.
                if (e.DialogResult == DialogResult.Yes)
                {
                    _latestSimulationEvent.Respond(true);
                }
                else
                {
                    _latestSimulationEvent.Respond(false);
                }
                _msgBoxSimulate = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "MsgBoxSimulate_Closed", ex);
            }
            
        }



        private bool SetHold2RunCommand(HoldToRunCommand cmd)
        {
            // Returns true only when the command was written to _dclRapid.HoldToRun. Exceptions
            // are traced and not rethrown. The handler thread stores the result of a Start as
            // _bKeyHold2RunStarted, so a failed Start is retried on the next wake-up.
            bool bSuccessful = false;
            try
            {
                if (null != _dclRapid)
                {
                    _dclRapid.HoldToRun = cmd;
                    bSuccessful = true;
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "SetHold2RunCommand", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "SetHold2RunCommand", e);
            }
            return bSuccessful;
        }


        private void StopHold2Run()
        {
            // Forcing the counter to zero and waking the thread makes it send Stop if hold to run
            // was started; if it was not, the wake-up changes nothing.
            _iKeyHold2RunPressedCounter = 0;
            _evntHold2Run.Set();
        }

        private void StartHold2Run(Controller.OperatingModeType mode, bool enabled)
        {
            // Starts hold to run only after _StartExecute actually called Start and only in a mode
            // where IsHoldToRunActive is true. The counter is set to 1, as if one hold key were
            // held, and the matching key release then calls StopHold2Run.
            if (enabled)
            {
                if (IsHoldToRunActive(mode))
                {
                    _iKeyHold2RunPressedCounter = 1;
                    _evntHold2Run.Set();
                }
            }
        }
        private void SetHold2RunTimer(int value)
        {
            if (_pressedKeyHold2RunTimerFunc != null)
            {
                // The same value is used for due time and period, so 700 fires every 700 ms after
                // an initial 700 ms and Timeout.Infinite stops the timer.
                _pressedKeyHold2RunTimerFunc.Change(value, value);
            }
        }

        /// <summary>
        /// Play key will start execution.
        /// </summary>
        private void _OnPlay()
        {
            try
            {
                // Unknown lets _StartExecute resolve the live mode, and the resolved value decides
                // whether hold to run starts.
                Controller.OperatingModeType om = Controller.OperatingModeType.Unknown;
                bool hasExecuted = _StartExecute(ExecutionMode.Continue, ref om);
                StartHold2Run(om, hasExecuted);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnPlay", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnPlay", e);
            }
        }
        /// <summary>
        /// Release of PlayKey
        /// </summary>
        private void _OnPlayRelease()
        {
            try
            {
                // Runs on every release, even if no start happened; with hold to run not started,
                // the thread wakes and does nothing.
                StopHold2Run();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnPlayRelease", e);
            }
        }
        /// <summary>
        /// Stop of project in execution.
        /// </summary>
        private void _OnStop()
        {
            try
            {
                // Clears any pending regain choice before stopping. In a non-Auto mode,
                // _startTasks becomes Yes only when the level is Task; otherwise it keeps the
                // value the last start or stop left. Stop is requested at instruction level, then
                // hold to run is ended.
                _regainmode = RegainMode.None;
                if (_dclController.OperatingMode != Controller.OperatingModeType.Auto)
                {
                    TpsFPSystemSettings fpSettings = new TpsFPSystemSettings(String.Empty);
                    String level = fpSettings.GetProperty("TaskPanelSettings", "level");
                    if (level == TaskPanelSetting.Task.ToString())
                    {
                        _startTasks = RobUseTSPState.Yes;   // Start the task selected in Task Panel
                    }
                }
                else
                {
                    _startTasks = RobUseTSPState.No;        // MotorsOff: always task with same color as program
                }
                _dclRapid.Stop(StopMode.Instruction, _startTasks);

                StopHold2Run();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnStop", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnStop", e);
            }
        }
        /// <summary>
        /// Forwards the program with step over.
        /// </summary>
        private void _OnForward()
        {
            try
            {
                //PTU #38 - ExecuteMode doesn't change
                ExecutionMode exMode = Rapid.ExecutionMode;
                if (exMode == ExecutionMode.Continue || exMode == ExecutionMode.Cycle)
                {
                    exMode = ExecutionMode.ContinueAndStop;
                }
                Controller.OperatingModeType om = Controller.OperatingModeType.Unknown;
                bool hasExecuted = _StartExecute(exMode, ref om);
                StartHold2Run(om, hasExecuted);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnForward", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnForward", e);
            }
        }
        private void _OnForwardRelease()
        {
            try
            {
                StopHold2Run();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnForwardRelease", e);
            }
        }

        /// <summary>
        /// Backward. Launch with BwCheck.
        /// </summary>
        private void _OnBackward()
        {
            try
            {
                Controller.OperatingModeType om = Controller.OperatingModeType.Unknown;
                // Backward always runs with BackwardCheck, whatever the current
                // Rapid.ExecutionMode, and then starts hold to run as play and forward do.
                bool hasExecuted = _StartExecute(ExecutionMode.BackwardCheck, ref om);
                StartHold2Run(om, hasExecuted);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnBackward", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnBackward", e);
            }
        }
        /// <summary>
        /// Release of backward key
        /// </summary>
        private void _OnBackwardRelease()
        {
            try
            {
                StopHold2Run();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnBackwardRelease", e);
            }
        }
        /// <summary>
        /// DCL state on Controller changed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="sta">StateTypeArgs</param>
        private void _OnStateChanged(object sender, Controller.StateTypeArgs sta)
        {
            try
            {
                // Any state other than MotorsOff clears the regain choice, so an answer given in a
                // regain box lasts only while the motors stay off.
                if (Controller.StateType.MotorsOff != sta.State)
                {
                    _regainmode = RegainMode.None;
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnStateChanged", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnStateChanged", e);
            }
        }

        /// <summary>
        /// Runs on the UI thread for every operating mode change. Auto and ManualFull
        /// views are opened inside _closeMsg, and ManualReduced is handled here, so each configured
        /// mode gets its view.
        /// </summary>
        private void OpModeChange(Object sender, EventArgs e)
        {
            try
            {
                Controller.OperatingModeTypeArgs args = e as Controller.OperatingModeTypeArgs;
                // The boxes are closed, and the Auto or ManualFull view launched, before the
                // ManualReduced check, so every mode change first removes dialogs that belong to
                // the previous mode.
                _closeMsg(null, e);
                if (Controller.OperatingModeType.ManualReduced == args.OperatingMode)
                {
                    _launchAppOnOpModeChange(args.OperatingMode);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OpModeChange", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OpModeChange", ex);
            }
        }

        /// <summary>
        /// DCL operating mode of Controller has changed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">OperatingModeTypeArgs</param>
        private void _onOperatingModeChanged(object sender, Controller.OperatingModeTypeArgs e)
        {
            try
            {
                // Invoke blocks this controller event thread until OpModeChange has finished on
                // the UI thread.
                if (_active)
                {
                    Invoke(new EventHandler(OpModeChange), new Object[] { sender, e });
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_onOperatingModeChanged", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_onOperatingModeChanged", ex);
            }
        }
        /// <summary>
        /// DCL detects change in Hold to Run.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void _onHold2RunChanged(object sender, Rapid.HoldToRunArgs e)
        {
            try
            {
                // Only StratedDueToHoldToRun shows the hold-to-run box. Every other hold-to-run
                // event closes all open boxes, not only that one.
                if (e.HoldToRunEvent == HoldToRunEvent.StratedDueToHoldToRun)
                {
                    Invoke(new EventHandler(_showMsg), new Object[] { Modes.Hold2Run, new EventArgs() });
                }
                else
                {
                    Invoke(new EventHandler(_closeMsg), new Object[] { this, EventArgs.Empty });
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_onHold2RunChanged", ge);
            }
            catch (Exception e1)
            {
                ExceptionHelp.GenerateException(this, "_onHold2RunChanged", e1);
            }
        }

        #endregion
        #endregion


        #region Hold 2 RUN
        private void _OnKeyHold2Run()
        {
            try
            {
                bool bWriteToLog = false;
                int iMyPressedCounter = -1;
                // The counter is capped at 2, one for each JIM hold key. A further press without a
                // release leaves it at 2 and traces its value. The thread is woken in every case.
                lock (this)
                {
                    if (_iKeyHold2RunPressedCounter < 2)
                    {
                        _iKeyHold2RunPressedCounter++;
                    }
                    else
                    {
                        bWriteToLog = true;
                    }
                    iMyPressedCounter = _iKeyHold2RunPressedCounter;
                }
                if (bWriteToLog)
                {
                    NetTrace.Write("[TpsExecute]::_OnKeyHold2Run Invalid counter value {0}" + '\n', iMyPressedCounter);
                }
                _evntHold2Run.Set();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnKeyHold2Run", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnKeyHold2Run", e);
            }
        }

        private void _OnKeyHold2RunReleased()
        {
            try
            {
                lock (this)
                {
                    // Floored at 0, so an unmatched release, or one that follows StopHold2Run,
                    // cannot make the counter negative.
                    if (_iKeyHold2RunPressedCounter > 0)
                    {
                        _iKeyHold2RunPressedCounter--;
                    }
                }
                _evntHold2Run.Set();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_OnKeyHold2RunReleased", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_OnKeyHold2RunReleased", e);
            }
        }

        private void _hold2RunHandler()
        {
            int nPhase = 0;
            try
            {
                int nKeyHold2RunPressedCounter = 0;
                while (!_bEndHold2Run)
                {
                    // The event is an AutoResetEvent, so several Set calls before a wait merge
                    // into one wake-up. No press is lost, because the thread always reads the
                    // current counter value.
                    _evntHold2Run.WaitOne();
                    lock (this)
                    {
                        // The counter is copied under the same lock the key handlers use, and the
                        // decision below is made on that copy.
                        nKeyHold2RunPressedCounter = _iKeyHold2RunPressedCounter;
                    }
                    if (!_bEndHold2Run)
                    {
                        // Commands are sent only on transitions: Start once when the counter
                        // becomes positive while not started, and Stop once when it drops to zero
                        // while started. Repeated wake-ups in the same state send nothing.
                        if (nKeyHold2RunPressedCounter > 0)
                        {
                            if (!_bKeyHold2RunStarted)
                            {
                                //// We must assure that HandleHold2RunException never is called asynchronously 
                                //// after _bKeyHold2RunStarted is set to true. 
                                //// Timer interval therefore has to be larger than the possible 20 ms TickCount timer resolution.
                                SetHold2RunTimer(700); //100 ms with margin
                                // The timer is armed before Start is written; its callback sends
                                // Check only once _bKeyHold2RunStarted is true.
                                _bKeyHold2RunStarted = SetHold2RunCommand(HoldToRunCommand.Start);
                            }
                        }
                        else
                        {
                            if (_bKeyHold2RunStarted)
                            {
                                SetHold2RunTimer(Timeout.Infinite);
                                //// Timer stopped. Assured that HandleHold2RunException never hould be called asynchronously 
                                //// after _bKeyHold2RunStarted is set to false. 
                                lock (this)
                                {
                                    _bKeyHold2RunStarted = false;
                                }
                                SetHold2RunCommand(HoldToRunCommand.Stop);
                            }
                        }
                    }
                    else
                    {
                        // On shutdown, Stop is written every time, whether or not a Start had
                        // succeeded.
                        SetHold2RunCommand(HoldToRunCommand.Stop);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "_hold2RunHandler", e);
            }
            finally
            {
                try
                {
                    lock (this)
                    {
                        if (_bSubsribed4Hold2Run)
                        {
                            _bSubsribed4Hold2Run = false;
                            if (null != _devServer)
                            {
                                _devServer.KeyHoldToRun1Released -= new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                                _devServer.KeyHoldToRun2Released -= new DeviceKeyEventHandler(_OnKeyHold2RunReleased);
                                _devServer.KeyHoldToRun1 -= new DeviceKeyEventHandler(_OnKeyHold2Run);
                                _devServer.KeyHoldToRun2 -= new DeviceKeyEventHandler(_OnKeyHold2Run);
                            }
                        }
                    }
                    _evntHold2RunThreadTerminated.Set();
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "_hold2RunHandler finally", e);
                }
            }
        }

        private void _KeyHold2RunTimerFunc(object inparam)
        {
            try
            {
                // Runs on a thread-pool timer thread. The lock keeps _bKeyHold2RunStarted from
                // changing between the test and the write. Check is written directly, not through
                // SetHold2RunCommand, so a failure reaches HandleException. Once shutdown has
                // begun, the callback stops its own timer.
                lock (this)
                {
                    if (!_bEndHold2Run)
                    {
                        if (_bKeyHold2RunStarted)
                        {
                            _dclRapid.HoldToRun = HoldToRunCommand.Check;
                        }
                    }
                    else
                    {
                        SetHold2RunTimer(Timeout.Infinite);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "_KeyHold2RunTimerFunc", e);
            }
        }

        #endregion // Hold 2 RUN
        #region UserKeys
        private void _OnKeyUser1()
        {
            try
            {
                // The key configuration is reloaded, the key is marked Down and its action runs
                // through keyExec. keyID[0] to keyID[3] hold user keys 1 to 4, and the three other
                // press handlers follow the same pattern with their own index.
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[0].Mode = TpsProgrammableKeys.KeyMode.Down;
                keyExec(_progKeys.keyID[0]);
            }
            catch (GeneralException ge)
            {

                // A TpuAborted code on an input or output key means the controller rejected the
                // IO action; the rejection box is shown and the error traced. Other codes are
                // rethrown, and for other key types the exception is handled here.
                if (_progKeys.keyID[0].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output || _progKeys.keyID[0].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Input)
                {
                    ReturnCodeRobAPI code = (ReturnCodeRobAPI)ge.HResult;
                    switch (code)
                    {
                        case ReturnCodeRobAPI.TpuAborted:
                            // The key is passed as the sender; _showExceptionMsg shows a fixed
                            // rejection text and does not read it.
                            Invoke(new EventHandler(_showExceptionMsg), new Object[] { _progKeys.keyID[0], new EventArgs() });
                            ExceptionHelp.TraceHandledSystemExceptions(this, "keyExec", ge, "IO action rejected by controller.");
                            break;
                        default:
                            ExceptionHelp.ReThrowException(this, "keyExec", ge);
                            break;
                    }

                }
                else
                {
                    ExceptionHelp.HandleException(this, "_OnKeyUser1", ge);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser1", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser1", e);
            }
        }
        /// <summary>
        /// Release of usr key 1
        /// </summary>
        public void _OnKeyUser1Released()
        {
            try
            {
                // The configuration is reloaded on release as well, so a key whose setting changed
                // between press and release is handled with the new setting.
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[0].Mode = TpsProgrammableKeys.KeyMode.Up;
                // On release, the action runs again only for an output key whose setting is
                // PressRelease. A plain press-only key does nothing on release.
                if (_progKeys.keyID[0].KeyPressed == TpsProgrammableKeys.KeyPressedEnum.PressRelease && _progKeys.keyID[0].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output)
                {
                    keyExec(_progKeys.keyID[0]);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser1Released", ge);
                ExceptionHelp.HandleException(this, "_OnKeyUser1Released", ge);
            }
            catch (Exception e)
            { 
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser1Released", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser1Released", e); 
            }
        }
        /// <summary>
        /// Pressed key
        /// </summary>
        private void _OnKeyUser2()
        {
            try
            {
                // Same as user key 1 with keyID[1]: reload, mark Down, execute, and show the
                // rejection box when an IO key fails with TpuAborted.
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[1].Mode = TpsProgrammableKeys.KeyMode.Down;
                keyExec(_progKeys.keyID[1]);
            }
            catch (GeneralException ge)
            {
                if (_progKeys.keyID[1].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output || _progKeys.keyID[1].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Input)
                {
                    ReturnCodeRobAPI code = (ReturnCodeRobAPI)ge.HResult;
                    switch (code)
                    {
                        case ReturnCodeRobAPI.TpuAborted:
                            Invoke(new EventHandler(_showExceptionMsg), new Object[] { _progKeys.keyID[1], new EventArgs() });
                            ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser2", ge, "IO action rejected by controller.");
                            break;
                        default:
                            ExceptionHelp.ReThrowException(this, "_OnKeyUser2", ge);
                            break;
                    }

                }
                else
                {
                    ExceptionHelp.HandleException(this, "_OnKeyUser2", ge);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser2", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser2", e);
            }
        }
        /// <summary>
        /// Release of UsrKey 2
        /// </summary>
        private void _OnKeyUser2Released()
        {
            try
            {
                // Same as the user key 1 release, with keyID[1]: the action runs again only for a
                // PressRelease output key.
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[1].Mode = TpsProgrammableKeys.KeyMode.Up;
                if (_progKeys.keyID[1].KeyPressed == TpsProgrammableKeys.KeyPressedEnum.PressRelease && _progKeys.keyID[1].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output)
                {
                    keyExec(_progKeys.keyID[1]);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser2Released", ge);
                ExceptionHelp.HandleException(this, "_OnKeyUser2Released", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser2Released", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser2Released", e);
            }
        }
        /// <summary>
        /// Pressed user key 3
        /// </summary>
        private void _OnKeyUser3()
        {
            try
            {
                // Same as user key 1 with keyID[2].
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[2].Mode = TpsProgrammableKeys.KeyMode.Down;
                keyExec(_progKeys.keyID[2]);
            }
            catch (GeneralException ge)
            {
                if (_progKeys.keyID[2].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output || _progKeys.keyID[2].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Input)
                {
                    ReturnCodeRobAPI code = (ReturnCodeRobAPI)ge.HResult;
                    switch (code)
                    {
                        case ReturnCodeRobAPI.TpuAborted:
                            Invoke(new EventHandler(_showExceptionMsg), new Object[] { _progKeys.keyID[2], new EventArgs() });
                            ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser3", ge, "IO action rejected by controller.");
                            break;
                        default:
                            ExceptionHelp.ReThrowException(this, "_OnKeyUser3", ge);
                            break;
                    }

                }
                else
                {
                    ExceptionHelp.HandleException(this, "_OnKeyUser3", ge);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser3", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser3", e);
            }
        }
        /// <summary>
        /// Release of UsrKey 3.
        /// </summary>
        private void _OnKeyUser3Released()
        {
            try
            {
                // Same as the user key 1 release, with keyID[2].
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[2].Mode = TpsProgrammableKeys.KeyMode.Up;
                if (_progKeys.keyID[2].KeyPressed == TpsProgrammableKeys.KeyPressedEnum.PressRelease && _progKeys.keyID[2].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output)
                {
                    keyExec(_progKeys.keyID[2]);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser3Released", ge);
                ExceptionHelp.HandleException(this, "_OnKeyUser3Released", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser3Released", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser3Released", e);
            }
        }
        /// <summary>
        /// Pressed som UserKey
        /// </summary>
        private void _OnKeyUser4()
        {
            try
            {
                // Same as user key 1 with keyID[3].
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[3].Mode = TpsProgrammableKeys.KeyMode.Down;
                keyExec(_progKeys.keyID[3]);
            }
            catch (GeneralException ge)
            {
                if (_progKeys.keyID[3].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output || _progKeys.keyID[3].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Input)
                {
                    ReturnCodeRobAPI code = (ReturnCodeRobAPI)ge.HResult;
                    switch (code)
                    {
                        case ReturnCodeRobAPI.TpuAborted:
                            Invoke(new EventHandler(_showExceptionMsg), new Object[] { _progKeys.keyID[3], new EventArgs() });
                            ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser4", ge, "IO action rejected by controller.");
                            break;
                        default:
                            ExceptionHelp.ReThrowException(this, "_OnKeyUser4", ge);
                            break;
                    }

                }
                else
                {
                    ExceptionHelp.HandleException(this, "_OnKeyUser4", ge);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser4", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser4", e);
            }
        }
        /// <summary>
        /// Release user key 4
        /// </summary>
        private void _OnKeyUser4Released()
        {
            try
            {
                // Same as the user key 1 release, with keyID[3].
                _progKeys.GetKeyDataFromXMLFile();
                _progKeys.keyID[3].Mode = TpsProgrammableKeys.KeyMode.Up;
                if (_progKeys.keyID[3].KeyPressed == TpsProgrammableKeys.KeyPressedEnum.PressRelease && _progKeys.keyID[3].KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output)
                {
                    keyExec(_progKeys.keyID[3]);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser4Released", ge);
                ExceptionHelp.HandleException(this, "_OnKeyUser4Released", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnKeyUser4Released", e);
                ExceptionHelp.HandleException(this, "_OnKeyUser4Released", e);
            }
        }

        /// <summary>
        /// Execute the key action.
        /// </summary>
        /// <param name="key"></param>
        private void keyExec(TpsProgrammableKeys.KeyAction key)
        {
            try
            {
                // A null result from CheckUASRights for UAS_IO_WRITE blocks only input and output
                // keys, which show the access-denied box instead. Keys of other types run their
                // action without this check.
                if ((_dclController.CheckUASRights("UAS_IO_WRITE")) == null &&
                    (key.KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Output || key.KeyType == TpsProgrammableKeys.ProgKeyTypeEnum.Input))
                {
                    // The box is requested once. _uasMsgShown stays set after the synchronous
                    // Invoke returns and is cleared only when the user presses OK, so further
                    // blocked presses show nothing until then.
                    if (!_uasMsgShown)
                    {
                        Invoke(new EventHandler(_showUASMsg), new Object[] { key, new EventArgs() });
                        _uasMsgShown = true;
                    }
                }
                else
                {
                    key.ExecuteAction();
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "keyExec", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "keyExec", e);
            }
        }

        /// <summary>
        /// show RCO rejection message
        /// </summary>
        private void _showExceptionMsg(Object sender, EventArgs e)
        {
            try
            {
                GTPUMessageBox.Show(null, null, _tpsRM.GetString("VIEWRCO_TXT_RCOREJECTMSG"), _tpsRM.GetString("VIEWIO_TXT_MSGBOXTITLEERROR"),
                            MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_showExceptionMsg", ex);
            }
        }

        /// <summary>
        /// show UAS rejection message
        /// </summary>
        private void _showUASMsg(Object sender, EventArgs e)
        {
            try
            {
                GTPUMessageBox.Show(null,
                    new MessageBoxEventHandler(_onUASMsgAnswer),
                        _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                            _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                                MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_showUASMsg", ex);
            }
        }

        /// <summary>
        /// message box is closed
        /// </summary>
        private void _onUASMsgAnswer(object sender, MessageBoxEventArgs me)
        {
            try
            {
                // The box offers only OK, so this resets the flag whenever the user dismisses it
                // with that button.
                if (me.DialogResult == DialogResult.OK)
                {
                    _uasMsgShown = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onUASMsgAnswer", ex);
            }
        }

        #endregion

        #region IPendingEventHandlerObjects Members

        void IPendingEventHandlerObjects.AddPendingObject(object obj)
        {
            // The list is created on first use under the lock. Duplicates are kept, since
            // ArrayList.Add does not check for them.
            lock (_lockPendingObjects)
            {
                if (_pendingObjects == null)
                {
                    _pendingObjects = new ArrayList();
                }
                _pendingObjects.Add(obj);
            }
        }

        void IPendingEventHandlerObjects.RemovePendingObject(object obj)
        {
            lock (_lockPendingObjects)
            {
                // Does nothing if nothing was ever added; otherwise ArrayList.Remove drops only
                // the first matching entry.
                if (_pendingObjects != null)
                {
                    _pendingObjects.Remove(obj);
                }
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the lock object exists before
        /// any pending-object call can arrive.
        /// </summary>
        private object _lockPendingObjects = new object();

        #endregion
    }
}
