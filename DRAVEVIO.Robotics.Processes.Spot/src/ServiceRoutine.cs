/*
 * Starts a routine in a controller task, or continues Rapid execution, and walks the operator
 * through message boxes when a routine is already active or the path cannot be regained. Start and
 * CheckActiveRoutine store the task name, routine name, regain mode and restart flag in fields,
 * then hand off to restartServiceRoutine. restartServiceRoutine runs checkBeforeStart and then
 * either restarts Rapid or calls the routine in the task. When the start result is
 * NotPossibleForward or NotPossibleBackward, a chain of message-box callbacks sets _regainMode and
 * invokes restartServiceRoutine again. The methods that fetch Rapid, task or motion objects
 * dispose them in finally blocks.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.BaseDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;


namespace DRAVEVIO.Robotics.Processes.Spot
{
    public class ServiceRoutine : TpsControl
    {
        /// <summary>
        /// Supplies every message text, caption and image shown here; set to null in Dispose.
        /// </summary>
        private TpsResourceManager _tpsRm;
        /// <summary>
        /// Task checked and started by checkBeforeStart and restartServiceRoutine; set by Start and
        /// by CheckActiveRoutine.
        /// </summary>
        private string _taskName = string.Empty;
        /// <summary>
        /// Passed to CallRoutine, so it is used only when _restartRoutine is false.
        /// </summary>
        private string _routineName = string.Empty;
        /// <summary>
        /// The open active-routine prompt. While it is non-null, CheckActiveRoutine opens no second
        /// prompt. It is cleared in callbackActiveRoutine and in Dispose.
        /// </summary>
        private Control _activRoutineMsg;

        /// <summary>
        /// Regain mode for the next start attempt: NoRegain at first, then Normal or RestartFwd
        /// depending on the operator's answers in the regain dialogs.
        /// </summary>
        private RegainMode _regainMode;
        /// <summary>
        /// True makes restartServiceRoutine call Rapid.Start in Continue mode; false makes it call
        /// _routineName in the task.
        /// </summary>
        private bool _restartRoutine;


        public ServiceRoutine(TpsResourceManager manager)
        {
            _tpsRm = manager;
        }

        // start routine
        public void Start(string taskName, string routineName)
        {
            // Declared outside the try so the finally block can dispose whatever was obtained
            // before an exception.
            Controller scanController = null;
            Rapid scanRapid = null;
            Task task = null;

            try
            {
                scanController = SpotSystem.Controller;
                scanRapid = scanController.Rapid;

                task = scanRapid.GetTask(taskName);
                _taskName = taskName;

                if (task.ExecutionType == ExecutionType.Forward)
                {
                    // routine is running, cancel service routine.
                    task.CancelRoutine();
                }
                else
                {
                    // A fresh call resets the shared state: no regain, and call the routine
                    // instead of continuing execution. Both flags keep these values through any
                    // later regain retries, apart from _regainMode.
                    _routineName = routineName;
                    _regainMode = RegainMode.NoRegain;
                    _restartRoutine = false;

                    // start routine for this task
                    Invoke(new EventHandler(restartServiceRoutine));
                }
            }
            catch (System.ArgumentException ae)
            {
                // If GetTask succeeded, its routine is cancelled before the error box shows the
                // exception's full ToString text.
                if (task != null) task.CancelRoutine();
                // Routine not executable, PP has no routine, or similar case
                GTPUMessageBox.Show(Parent, null,
                    String.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ae.ToString()),
                    _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                // Same handling as above for any other exception type.
                if (task != null) task.CancelRoutine();
                GTPUMessageBox.Show(Parent, null,
                    String.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
                    _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            finally
            {
                // Only the task and Rapid objects are disposed; the controller reference is just
                // dropped.
                if (task != null) task.Dispose(); task = null;
                if (scanRapid != null) scanRapid.Dispose(); scanRapid = null;
                scanController = null;
            }
        }

        // controll all tasks if any is already executed
        public void CheckActiveRoutine(ArrayList spotTasks)
        {
            // Exceptions from the loop or from showing the prompt are caught and ignored, so
            // callers see no error.
            try
            {
                bool activeModule = false;

                // loop al tasks
                foreach (SpotTask spotTask in spotTasks)
                {
                    // Only the first task with Forward execution is prompted, and only when no
                    // prompt is already open; the break stops the scan. For example, with tasks A
                    // (not Forward) and B (Forward), B is prompted. The task travels as the box
                    // state so callbackActiveRoutine can cancel its service routine.
                    if (spotTask.ExecutionType == ExecutionType.Forward &&
                        _activRoutineMsg == null)
                    {
                            object[] objArray = new object[1];
                            objArray[0] = (object)spotTask;
                            GTPUMessageBox.Show(Parent, new MessageBoxEventHandler(callbackActiveRoutine),
                                _tpsRm.GetString("SPOT_MSGBOX_TXT_ACTIVEROUTINE"),
                                _tpsRm.GetString("SPOT_MSGBOX_CAPTION_ACTIVEROUTINE"), _tpsRm.GetImage("tpu-waringSign32.gif"), new String[] { _tpsRm.GetString("COMMON_TXT_YES"), _tpsRm.GetString("COMMON_TXT_NO") },
                                out _activRoutineMsg, false, objArray);
                            // A Yes answer then checks and restarts this task.
                            _taskName = spotTask.TaskName;
                            activeModule = true;
                            break;
                    }
                }

                // The prompt control returned through out is raised above other windows.
                if (activeModule)
                    _activRoutineMsg.BringToFront();
            }
            catch (Exception)
            {
            }
        }

        // controll if it is possible to restart routine
        private bool checkBeforeStart()
        {
            // Returns true only when the program pointer has a module, every mechanical unit is
            // calibrated and the controller is in MotorsOn. The checks run in that order, and the
            // first one that fails shows its own error box and returns false.
            bool retValue = false;
            Controller scanController = null;
            Rapid scanRapid = null;
            Task scanTask = null;
            MotionSystem scanMotionSystem = null;
            MechanicalUnitCollection mechUnitCol = null;
            string module;

            try
            {
                module = string.Empty;
                scanController = SpotSystem.Controller;
                scanRapid = scanController.Rapid;
                scanTask = scanRapid.GetTask(_taskName);
                try
                {
                    // Reading the program pointer can throw; that case is treated like an empty
                    // module.
                    module = scanTask.ProgramPointer.Module;
                }
                catch (Exception)
                {
                    module = string.Empty;
                }

                if (string.IsNullOrEmpty(module))
                {
                    GTPUMessageBox.Show(Parent, null, _tpsRm.GetString("VIEWPROD_TXT_NONEPP"),
                        _tpsRm.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else
                {
                    // check if all mechunits are calibrated
                    bool calibrated = true;
                    scanMotionSystem = scanController.MotionSystem;
                    mechUnitCol = scanMotionSystem.GetMechanicalUnits();

                    // The loop has no break, so any uncalibrated unit clears the flag.
                    for (int i = 0; i < mechUnitCol.Count; i++)
                        if (!mechUnitCol[i].IsCalibrated)
                            calibrated = false;

                    if (!calibrated)
                    {
                        GTPUMessageBox.Show(Parent, null, _tpsRm.GetString("VIEWCAL_TXT_MECHUNIT_NOTCALIBRATED"),
                            _tpsRm.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else if (!scanController.State.Equals(ControllerState.MotorsOn))
                    {
                        GTPUMessageBox.Show(Parent, null, _tpsRm.GetString("COMMON_TXT_STATEMOFF"),
                            _tpsRm.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else
                    {
                        retValue = true;
                    }
                }

                return retValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after the return value is set. It disposes each mechanical unit from the
                // last index down, then the motion system, task and Rapid.
                if (mechUnitCol != null)
                    for (int i = mechUnitCol.Count - 1; i >= 0; i--)
                    {
                        mechUnitCol[i].Dispose();
                    }

                mechUnitCol = null;

                if (scanMotionSystem != null) scanMotionSystem.Dispose(); scanMotionSystem = null;
                if (scanTask != null) scanTask.Dispose(); scanTask = null;
                if (scanRapid != null) scanRapid.Dispose(); scanRapid = null;
                scanController = null;
            }
        }


        #region Callback

        // server routine is active
        private void callbackActiveRoutine(Object sender, MessageBoxEventArgs e)
        {
            // yes restart routine
            if (e.ButtonText == _tpsRm.GetString("COMMON_TXT_YES"))
            {
                // Yes restarts with no regain and sets _restartRoutine, so restartServiceRoutine
                // continues Rapid execution instead of calling the routine.
                _regainMode = RegainMode.NoRegain;
                _restartRoutine = true;
                Invoke(new EventHandler(restartServiceRoutine), sender, e);
            }
            // no cancel routine, when routine has not started.
            else
            {
                (e.State as SpotTask).CancelServiceRoutine();
            }

            // The prompt is disposed and cleared after either answer, so CheckActiveRoutine can
            // prompt again later.
            if (_activRoutineMsg != null) _activRoutineMsg.Dispose();
            _activRoutineMsg = null;
        }

        // check button context
        private void callbackRegainPath(Object sender, MessageBoxEventArgs e)
        {
            // Yes retries with Normal regain. No opens a second Yes/No/Cancel dialog that forwards
            // the state and is handled by callbackClearPath. Cancel does nothing, so no retry
            // follows.
            if (e.ButtonText == _tpsRm.GetString("COMMON_TXT_YES"))
            {
                _regainMode = RegainMode.Normal;
                Invoke(new EventHandler(restartServiceRoutine), sender, e);
            }
            else if (e.ButtonText == _tpsRm.GetString("COMMON_TXT_NO"))
            {
                Control pRdWarningMessage = null;
                GTPUMessageBox.Show(Parent, new MessageBoxEventHandler(callbackClearPath),
                    _tpsRm.GetString("VIEWRCO_TXT_REGAINWARNINGMSG"),
                    _tpsRm.GetString("VIEWRCO_TXT_REGAINMSGTITLE"), _tpsRm.GetImage("tpu-information32.gif"),
                    new String[] {
                        _tpsRm.GetString("COMMON_TXT_YES"),
                        _tpsRm.GetString("COMMON_TXT_NO"), 
                        _tpsRm.GetString("COMMON_TXT_CANCEL") },
                    out pRdWarningMessage, false, e.State);
                // The dialog control returned through out is raised above other windows.
                pRdWarningMessage.BringToFront();
            }
        }

        // check button context
        private void callbackClearPath(Object sender, MessageBoxEventArgs e)
        {
            // Yes retries with RestartFwd and No retries with Normal regain. Cancel leaves start
            // false, so nothing runs. _restartRoutine is unchanged, so the retry takes the same
            // path as the first attempt.
            bool start = false;

            if (e.ButtonText == _tpsRm.GetString("COMMON_TXT_YES"))
            {
                _regainMode = RegainMode.RestartFwd;
                start = true;
            }
            else if (e.ButtonText == _tpsRm.GetString("COMMON_TXT_NO"))
            {
                _regainMode = RegainMode.Normal;
                start = true;
            }

            if (start) Invoke(new EventHandler(restartServiceRoutine), sender, e);
        }
        #endregion


        /// <summary>
        /// Single point where a start is attempted. It is reached through Invoke from Start and
        /// from each Yes or No callback.
        /// </summary>
        private void restartServiceRoutine(object sender, EventArgs e)
        {
            Controller scanController = null;
            Rapid scanRapid = null;
            Task scanTask = null;

            try
            {
                // A false result has already shown its own error box, so nothing more happens
                // here.
                if (checkBeforeStart())
                {
                    StartResult res = StartResult.NotStarted;
                    scanController = SpotSystem.Controller;
                    scanRapid = scanController.Rapid;

                    // restart at last position                                        
                    if (_restartRoutine)
                    {
                        // Starts execution on Rapid as a whole with the current regain mode,
                        // rather than on the task in _taskName.
                        res = scanRapid.Start(_regainMode, ExecutionMode.Continue);
                    
                    }
                    else
                    {
                        scanTask = scanRapid.GetTask(_taskName);
                        res = scanTask.CallRoutine(_routineName, _regainMode);
                    }
                    // Only these two results open a prompt; any other result, including a
                    // successful start, shows nothing. NotPossibleForward offers Yes/No/Cancel,
                    // while NotPossibleBackward offers only Yes/Cancel, so the clear-path dialog
                    // can be reached only from the forward case. Example: NotPossibleForward, then
                    // No, then Yes retries with RestartFwd.
                    if (res.Equals(StartResult.NotPossibleForward) || res.Equals(StartResult.NotPossibleBackward))
                    {
                        Control pRdWarningMessage = null;
                        GTPUMessageBox.Show(Parent, new MessageBoxEventHandler(callbackRegainPath),
                            _tpsRm.GetString("VIEWRCO_TXT_REGAINMSG2"),
                            _tpsRm.GetString("VIEWRCO_TXT_REGAINMSGTITLE"), _tpsRm.GetImage("tpu-information32.gif"),
                            res.Equals(StartResult.NotPossibleForward)
                                ? new String[] {
                                        _tpsRm.GetString("COMMON_TXT_YES"),
                                        _tpsRm.GetString("COMMON_TXT_NO"), 
                                        _tpsRm.GetString("COMMON_TXT_CANCEL") }
                                : new String[] {
                                        _tpsRm.GetString("COMMON_TXT_YES"), 
                                        _tpsRm.GetString("COMMON_TXT_CANCEL") },
                            out pRdWarningMessage, false, null);
                        pRdWarningMessage.BringToFront();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by checkBeforeStart, is shown with its full
                // text instead of propagating.
                GTPUMessageBox.Show(Parent, null,
                    String.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
                    _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            finally
            {
                // The controller reference is dropped without disposal, as in Start.
                if (scanTask != null) scanTask.Dispose(); scanTask = null;
                if (scanRapid != null) scanRapid.Dispose(); scanRapid = null;
                scanController = null;
            }
        }


        #region Misc

        // free allocated resources
        protected override void Dispose(bool disposing)
        {
            // Any open active-routine prompt is closed before the resource manager is released and
            // base disposal runs.
            if (_activRoutineMsg != null) _activRoutineMsg.Dispose();
            _activRoutineMsg = null;
            _tpsRm = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
