/*
 * Binds four programmable keys of the teach pendant to actions that are read from and written back
 * to pendant settings, and performs a key's action on the controller. The control creates four
 * KeyAction objects that share its IOSystem, Controller and Rapid instances. It then fills each
 * one from a "Programmable Key_n" settings section, parsing the text values into enums. A caller
 * sets Mode where it matters and calls ExecuteAction, which, subject to an Auto-mode rule, pulses
 * an input, drives an output, or resets the program pointer of RAPID tasks. WriteKeyDataToXMLFile
 * turns the enums back into text, using an offset encoding for System keys, and stores the
 * settings.
 */
using System;
using System.Reflection;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.WinCore;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Owns the shared controller connections and the four key configurations, and moves those
    /// configurations to and from the settings store.
    /// </summary>
    internal class TpsProgrammableKeys : TpsControl
    {
        /// <summary>
        /// ExecuteAction reads this value only when the controller is in Auto mode; only No blocks
        /// the action there.
        /// </summary>
        public enum AllowInAutoEnum
        {
            Yes              ,
            No
        }

        /// <summary>
        /// Parsed from the "type" property. None makes ExecuteAction do nothing, Input pulses a
        /// digital input, Output drives a digital output, and System resets program pointers.
        /// </summary>
        public enum ProgKeyTypeEnum
        {
            None,
            Input,
            Output,
            System,
        }

        /// <summary>
        /// WriteKeyDataToXMLFile builds section names from ToString of these members, e.g. Key_2
        /// gives "Programmable Key_2". Renaming a member therefore changes the section that is
        /// written.
        /// </summary>
        public enum ProgKeyNameEnum
        {
            Key_1,
            Key_2,
            Key_3,
            Key_4,
            Key_undef
        }

        /// <summary>
        /// Member order matters: WriteKeyDataToXMLFile adds 5 to a stored value, so Toggle (0) must
        /// map to MovePPToMain (5) and SetTo1 (1) to MovePPToServiceRoutine (6).
        /// </summary>
        public enum KeyPressedEnum
        {
            Toggle,
            SetTo1,
            SetTo0,
            PressRelease,
            Pulse,
            MovePPToMain,
            MovePPToServiceRoutine
        }

        public enum KeyPressedSysEnum
        {
            MovePPToMain,
            MovePPToServiceRoutine
        }

        /// <summary>
        /// Consulted only by the Output PressRelease action, where Down writes 1 and Up writes 0.
        /// It is not read from or written to settings.
        /// </summary>
        public enum KeyMode
        {
            Down,
            Up
        }

        // Members
        IOSystem        _dclIO;
        Controller      _ctrl;
        Rapid           _rpd;
        TpsFPSystemSettings _tpsFPSystemSettings;

        /// <summary>
        /// Four entries; index 0 to 3 corresponds to Key_1 to Key_4, and the load and save loops
        /// assume exactly this length.
        /// </summary>
        internal KeyAction[] keyID;


        /// <summary>
        /// One key's configuration plus the shared controller objects it needs to carry out its
        /// action.
        /// </summary>
        internal class KeyAction
        {
            private ProgKeyTypeEnum _keyType;
            private ProgKeyNameEnum _keyName;
            private AllowInAutoEnum _keyAllowInAuto;
            private KeyPressedEnum _keyPressed;
            private string _keyTarget;
            private KeyMode _mode;
            IOSystem _dclIO;
            Controller _ctrl;
            Rapid _rpd;

            public ProgKeyTypeEnum KeyType
            {
                get { return _keyType; }
                set { _keyType = value; }
            }

            public ProgKeyNameEnum KeyName
            {
                get { return _keyName; }
                set { _keyName = value; }
            }

            public AllowInAutoEnum  KeyAllowInAuto
            {
                get { return _keyAllowInAuto; }
                set { _keyAllowInAuto = value; }
            }

            public KeyPressedEnum KeyPressed
            {
                get { return _keyPressed; }
                set { _keyPressed = value; }
            }

            public KeyMode Mode
            {
                get { return _mode; }
                set { _mode = value; }
            }

            public string KeyTarget
            {
                get { return _keyTarget; }
                set { _keyTarget = value; }
            }

            /// <summary>
            /// Sets inert defaults until settings are loaded. The type is None, so ExecuteAction
            /// does nothing, and AllowInAuto is No, which differs from the Yes that
            /// StringToAllowInAutoEnum returns for unknown text.
            /// </summary>
            public KeyAction(Rapid rpd, IOSystem IOsys, Controller ctrl)
            {
                try
                {
                    _ctrl = ctrl;
                    _dclIO = IOsys;
                    _rpd = rpd;
                    _keyName = ProgKeyNameEnum.Key_undef ;
                    _keyType = ProgKeyTypeEnum.None;
                    _keyAllowInAuto = AllowInAutoEnum.No;
                    _keyPressed = KeyPressedEnum.Toggle;
                    _keyTarget = "noTarget";
                    _mode = KeyMode.Up;

                }
                catch (System.Exception Exep)
                {
                    ExceptionHelp.GenerateException(this, "KeyAction", Exep);
                }
            }

            /// <summary>
            /// Exact, case-sensitive match. Any other text, including null, which a C# string
            /// switch matches to no case, yields Key_undef.
            /// </summary>
            public ProgKeyNameEnum StringToProgKeyNameEnum(string kname)
            {
                ProgKeyNameEnum retValue = ProgKeyNameEnum.Key_undef;
                try
                {
                    switch (kname)
                    {
                        case "Key_1":
                            retValue = ProgKeyNameEnum.Key_1;
                            break;
                        case "Key_2":
                            retValue = ProgKeyNameEnum.Key_2;
                            break;
                        case "Key_3":
                            retValue = ProgKeyNameEnum.Key_3;
                            break;
                        case "Key_4":
                            retValue = ProgKeyNameEnum.Key_4;
                            break;
                    }
                }
                catch (System.Exception Exep)
                {
                    ExceptionHelp.GenerateException(this, "StringToProgKeyNameEnum", Exep);
                }
                return retValue;
            }

            /// <summary>
            /// Unrecognised or missing text yields None, which leaves the key inert.
            /// </summary>
            public ProgKeyTypeEnum StringToProgKeyTypeEnum(string ktype)
            {
                ProgKeyTypeEnum retValue = ProgKeyTypeEnum.None;
                try
                {
                    switch (ktype )
                    {
                        case "None":
                            retValue = ProgKeyTypeEnum.None ;
                            break;
                        case "Input":
                            retValue = ProgKeyTypeEnum.Input ;
                            break;
                        case "Output":
                            retValue = ProgKeyTypeEnum.Output ;
                            break;
                        case "System":
                            retValue = ProgKeyTypeEnum.System ;
                            break;
                    }
                }
                catch (System.Exception Exep)
                {
                    ExceptionHelp.GenerateException(this, "StringToProgKeyTypeEnum", Exep);
                }
                return retValue;
            }


            /// <summary>
            /// System keys are stored by their offset values: "MovePPToMain" becomes Toggle and
            /// "MovePPToServiceRoutine" becomes SetTo1, the reverse of the +5 applied when saving.
            /// Unknown text yields Toggle.
            /// </summary>
            public KeyPressedEnum StringToProgKeyPressedEnum(string kpressed)
            {
                KeyPressedEnum retValue = KeyPressedEnum.Toggle;
                try
                {
                    switch (kpressed)
                    {
                        case "Toggle":
                            retValue = KeyPressedEnum.Toggle ;
                            break;
                        case "SetTo1":
                            retValue = KeyPressedEnum.SetTo1 ;
                            break;
                        case "SetTo0":
                            retValue = KeyPressedEnum.SetTo0 ;
                            break;
                        case "PressRelease":
                            retValue = KeyPressedEnum.PressRelease ;
                            break;
                        case "Pulse":
                            retValue = KeyPressedEnum.Pulse ;
                            break;
                       case "MovePPToMain":
                            retValue = KeyPressedEnum.Toggle;
                            break;
                        case "MovePPToServiceRoutine":
                            retValue = KeyPressedEnum.SetTo1;
                            break;
                    }
                }
                catch (System.Exception Exep)
                {
                    ExceptionHelp.GenerateException(this, "StringToProgKeyPressedEnum", Exep);
                }
                return retValue;
            }

            /// <summary>
            /// Unrecognised or missing text yields Yes, so such a key is allowed to run in Auto
            /// mode.
            /// </summary>
            public AllowInAutoEnum StringToAllowInAutoEnum(string kpressed)
            {
                AllowInAutoEnum retValue = AllowInAutoEnum.Yes;
                try
                {
                    switch (kpressed)
                    {
                        case "Yes":
                            retValue = AllowInAutoEnum.Yes;
                            break;
                        case "No":
                            retValue = AllowInAutoEnum.No;
                            break;
                    }
                }
                catch (System.Exception Exep)
                {
                    ExceptionHelp.GenerateException(this, "StringToAllowInAutoEnum", Exep);
                }
                return retValue;
            }

            /// <summary>
            /// Performs the configured action against the controller. GeneralException is routed to
            /// ReThrowException and other exceptions to GenerateException.
            /// </summary>
            public void ExecuteAction()
            {
                try
                {
                    Controller.OperatingModeType opmode = _ctrl.OperatingMode;
                    // Root location used to address every digital signal named by KeyTarget.
                    string locationRoot = DclBase.ControllerUrl + "/IOSYSTEM/IOSIGNALS";

                    // Example: in Auto mode with AllowInAuto No the whole action is skipped. In
                    // any other operating mode, or with Yes, it proceeds.
                    if (opmode != Controller.OperatingModeType.Auto || KeyAllowInAuto != AllowInAutoEnum.No)  //Are we allowed to execute
                    {
                        if ( KeyType != ProgKeyTypeEnum.None )
                        {
                            if (KeyType == ProgKeyTypeEnum.Input)
                            {
                                // KeyTarget is used as the signal name, filtered to simple digital
                                // inputs.
                                IODataInfo dataInfo = new IODataInfo(locationRoot, KeyTarget, IODataType.Digital, IOFilterType.Simple | IOFilterType.Input);
                                IOSignalState iostate;
                                // Reads the state first so the code knows whether the signal was
                                // already blocked.
                                _dclIO.ReadSignal(dataInfo, out iostate);
                                if (iostate.Blocked == false)
                                {
                                    // Blocks only when the signal was not already blocked, so the
                                    // matching unblock below leaves a signal that was blocked
                                    // beforehand still blocked.
                                    _dclIO.BlockSignal(dataInfo, true);
                                }
                                // Writes 1 then 0 in immediate succession, so the input always
                                // ends at 0.
                                _dclIO.WriteSignal(dataInfo, 1);
                                _dclIO.WriteSignal(dataInfo, 0);
                                if (iostate.Blocked == false)
                                {
                                    _dclIO.BlockSignal(dataInfo, false);
                                }
                            }
                            else if (KeyType == ProgKeyTypeEnum.Output)
                            {
                                IODataInfo dataInfo = new IODataInfo(locationRoot, KeyTarget, IODataType.Digital, IOFilterType.Simple | IOFilterType.Output);
                                // Only the five I/O values have cases. MovePPToMain and
                                // MovePPToServiceRoutine write nothing to an output.
                                switch (KeyPressed)
                                {
                                    case KeyPressedEnum.Toggle :
                                        // Inverts the current output value, e.g. 0 becomes 1.
                                        _dclIO.WriteSignalInvert(dataInfo);
                                        break ;
                                    case KeyPressedEnum.PressRelease :
                                        // Mode must be set by the caller before this call. A
                                        // key-down event writes 1 and a key-up event writes 0, so
                                        // the output follows the key.
                                        if (Mode == KeyMode.Down)
                                        {
                                            _dclIO.WriteSignal(dataInfo, 1 );
                                        }
                                        else
                                        {
                                            _dclIO.WriteSignal(dataInfo, 0 );
                                        }
                                        break ;
                                    case KeyPressedEnum.SetTo0 :
                                        _dclIO.WriteSignal(dataInfo, 0);
                                        break ;
                                    case KeyPressedEnum.SetTo1 :
                                        _dclIO.WriteSignal(dataInfo, 1);
                                        break ;
                                    case KeyPressedEnum.Pulse :
                                        // Pulse length and shape are left to the IOSystem library
                                        // call.
                                        _dclIO.WriteSignalPulse(dataInfo);
                                        break ;
                                }
                            }
                            else if ((KeyType == ProgKeyTypeEnum.System) && (KeyPressed == KeyPressedEnum.Toggle))
                            {
								// Records whether RequestMaster succeeded, so the finally block
								// releases RAPID mastership only when it was actually obtained.
								bool bMastership = false;
								try
								{
									// Collects the names of tasks whose pointer was reset, so
									// notifications go out only for those tasks.
									System.Collections.ArrayList tasks = new System.Collections.ArrayList();
									// Mastership is held across every reset and notification and
									// is released in the finally block.
									_ctrl.RequestMaster(MastershipResource.Rapid);
									bMastership = true;

									// Each task has its own try block: a GeneralException from one
									// task is traced and the loop moves on to the next task.
									foreach (DRAVEVIO.Robotics.Dcl.Rapid.TaskInfo taskInfo in _rpd.Tasks)
									{
										try
										{
											// Creates a temporary Task object for the TaskInfo;
											// the inner finally disposes it even when ResetPCP
											// throws.
											DRAVEVIO.Robotics.Dcl.Rapid.Task task = new DRAVEVIO.Robotics.Dcl.Rapid.Task(taskInfo);
											try
											{
												// Tasks at execution level InterruptNormal are
												// skipped and get neither a reset nor a
												// notification.
												if (task.ExecutionLevel != DRAVEVIO.Robotics.Dcl.Rapid.RobExecutionLevel.InterruptNormal)
												{
													task.ResetPCP();
													tasks.Add(task.Name);
												}
											}
											finally { task.Dispose(); }
										}
										catch (GeneralException GenExcep)
										{
											ExceptionHelp.TraceHandledSystemExceptions(this, "ExecuteAction",  GenExcep);
										}
									}

									// Notifications are sent after all resets are done, one per
									// reset task, while mastership is still held.
									for (int i = 0; i < tasks.Count; i++)
									{
										string task = (string)tasks[i];
										// Notify RAPID that we have executed a Move Pointer
										// to Main function via the ProgKeys executeAction function
										TafReflectionMessage tafMsg = new TafReflectionMessage("PRG_KEYS", "RESET_PP");
										// The message payload is the task name. Its category and
										// subject strings identify it to whatever receives it.
										tafMsg.Data = task;
										TafReflector.SendTafReflectorMessage(tafMsg);
									}
								}
								catch (GeneralException gEx)
								{
									ExceptionHelp.ReThrowException(this, "UserLevelActive MovePPToMain", gEx);
								}
								catch (System.Exception e)
								{
									ExceptionHelp.GenerateException(this, "UserLevelActive MovePPToMain", e);
								}
								finally { if (bMastership) { _ctrl.ReleaseMaster(MastershipResource.Rapid); } }
							}
                        }
                    }
                }
                catch (GeneralException gEx)
                {
                    ExceptionHelp.ReThrowException(this, "UserLevelActive", gEx);
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "UserLevelActive", e);
                }
            }
        }


        /// <summary>
        /// The order matters: settings and controller objects are created first, then the four
        /// KeyActions that share them, and the load runs last because it writes into keyID.
        /// </summary>
        public TpsProgrammableKeys()
        {
            try
            {
                // Read Settingsdata
                _tpsFPSystemSettings = new TpsFPSystemSettings(String.Empty);

                // Get Instances
                _dclIO = new IOSystem();
                _ctrl = new Controller();
                _rpd = new Rapid();

                //Build the array of KeyActions
                keyID = new KeyAction[4];
                // Every KeyAction receives the same Rapid, IOSystem and Controller instances
                // rather than its own.
                for (int x = 0; x < 4; x++)
                {
                    keyID[x] = new KeyAction(_rpd, _dclIO, _ctrl);
                }

                // Fills each key from settings. Any section or property that is absent falls back
                // to the parse defaults.
                GetKeyDataFromXMLFile();
            }
            catch (GeneralException GenExcep)
            {
                ExceptionHelp.ReThrowException(this, "TpsProgrammableKeys", GenExcep);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsProgrammableKeys", e);
            }
        }



        #region //Dispose
        /// <summary>
        /// Disposes the three shared controller objects only on an explicit dispose. The KeyAction
        /// objects in keyID still hold references to those same instances. base.Dispose is called
        /// even when the control is already disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Release instances
                        if (_rpd != null)
                        {
                            _rpd.Dispose();
                        }
                        _rpd = null;

                        if (_dclIO != null)
                        {
                            _dclIO.Dispose();
                        }
                        _dclIO = null;

                        if (_ctrl != null)
                        {
                            _ctrl.Dispose();
                        }
                        _ctrl = null;
                    }
                }
                base.Dispose(disposing);
            }
            catch (System.Exception E)
            {
                ExceptionHelp.GenerateException(this, "Dispose", E);
            }
        }
        #endregion


        #region
        /// <summary>
        /// For loop 0 to 3 it reads section "Programmable Key_1" to "Programmable Key_4" and sets
        /// KeyName, KeyType, KeyAllowInAuto and KeyPressed through the parse helpers. The "target"
        /// property is copied verbatim.
        /// </summary>
        public void GetKeyDataFromXMLFile()
        {
            try
            {
                for (int loop = 0; loop <= 3; loop++)
                {
                    string sect;
                    // loop + 1 turns the zero-based index into the one-based key number used in
                    // section names.
                    sect = String.Format("Programmable Key_{0}", loop + 1);
                    string keyloop;
                    keyloop = String.Format("Key_{0}", loop + 1);

                    // we want to give the enum the correct values from the _tpsFPSystemSettings.GetProperty(sect,"type");
                    keyID[loop].KeyName = keyID[loop].StringToProgKeyNameEnum(keyloop);
                    // The parse helper's fallback (None) applies whenever the "type" text does not
                    // match exactly.
                    keyID[loop].KeyType = keyID[loop].StringToProgKeyTypeEnum(_tpsFPSystemSettings.GetProperty(sect, "type"));
                    keyID[loop].KeyAllowInAuto = keyID[loop].StringToAllowInAutoEnum(_tpsFPSystemSettings.GetProperty(sect, "allowInAuto"));
                    // For a System key the stored text is a MovePP name, which the helper turns
                    // into Toggle or SetTo1.
                    keyID[loop].KeyPressed = keyID[loop].StringToProgKeyPressedEnum( _tpsFPSystemSettings.GetProperty(sect, "pressed"));
                    keyID[loop].KeyTarget = _tpsFPSystemSettings.GetProperty(sect, "target");
                }
            }
            catch (System.Exception Exep)
            {
                ExceptionHelp.GenerateException(this, "WriteKeyDataToXMLFile", Exep);
            }
        }
        #endregion



        #region
        /// <summary>
        /// Writes all four keys back to their sections and then persists the settings once. The
        /// "pressed" and "target" values depend on the key type.
        /// </summary>
        public void WriteKeyDataToXMLFile()
        {
            try
            {
                for (int loop = 0; loop <= 3; loop++)
                {
                    string sectionToBeUpdated;

                    // The section name comes from KeyName. A key whose name stayed Key_undef would
                    // be written to "Programmable Key_undef".
                    sectionToBeUpdated =String.Format("Programmable {0}",keyID[loop].KeyName.ToString()) ;
                    _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "type", keyID[loop].KeyType.ToString());
                    _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "allowInAuto", keyID[loop].KeyAllowInAuto.ToString());

                    // We want to give the XML file the correct values from the Enum This is due to loosly coupled XML TPS files
                    if (keyID[loop].KeyType == ProgKeyTypeEnum.System)
                    {
                        //Update the type to be what the old XML file was waiting for
                        KeyPressedEnum sendvalue = keyID[loop].KeyPressed + 5;
                        // Example: KeyPressed Toggle (0) + 5 gives MovePPToMain, and SetTo1 (1) +
                        // 5 gives MovePPToServiceRoutine; that name is the text stored.
                        _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "pressed", sendvalue.ToString());
                    }
                    else if (keyID[loop].KeyType == ProgKeyTypeEnum.None || keyID[loop].KeyType == ProgKeyTypeEnum.Input)
                    {
                        // None and Input keys do not use a pressed action, so the property is
                        // stored as an empty string.
                        _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "pressed", "");
                    }
                    else
                    {
                        // Output keys store the enum name directly, e.g. "Pulse".
                        _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "pressed", keyID[loop].KeyPressed.ToString());
                    }

                    // We have some special cases that require update.
                    if (((keyID[loop].KeyPressed + 5) == KeyPressedEnum.MovePPToMain) && (keyID[loop].KeyType == ProgKeyTypeEnum.System))
                    {
                        // The condition holds only for a System key whose KeyPressed is Toggle,
                        // i.e. MovePPToMain; its target is cleared because the action does not use
                        // a signal name.
                        _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "target", "");
                    }
                    else
                    {
                        _tpsFPSystemSettings.SetProperty(sectionToBeUpdated, "target", keyID[loop].KeyTarget);
                    }
                }
                // Called once after all four sections are updated. An exception on any key skips
                // this store.
                _tpsFPSystemSettings.StoreSettings();
            }
            catch (System.Exception Exep)
            {
                ExceptionHelp.GenerateException(this, "WriteKeyDataToXMLFile", Exep);
            }
        }
        #endregion

    }
}
