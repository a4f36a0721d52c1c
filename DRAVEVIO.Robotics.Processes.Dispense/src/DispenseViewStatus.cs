/*
 * Status dialog that lays out four panels (program, instruction, dispensing state and correction
 * flow) and a Task menu listing up to four dispensing tasks. The selected task lives in static
 * fields that the panels read through SelectedTask and SelectedDPTask, so the constructor resolves
 * it before building them. Picking a menu item moves the equipment and bead event handlers and the
 * controller subscriptions from the old task to the new one, then refreshes every panel. Subscribe
 * and UnSubscribe attach and detach the handlers for equipment active signals, the global
 * simulated state and the selected task. These handlers forward work to the panels through Invoke.
 */
using System;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// Optimized Dispensing Status. This is the status view of Optimized Dispensing.
    /// </summary>
    public class DispenseViewStatus : DispensMasterDialog
    {
        private TpsResourceManager _tpsRm;
        private DispenseSystem _dispenseSystem;
        private MainMenu _mainMenu;
        private MenuItem _miView;
        private MenuItem _miDpTask1;
        private MenuItem _miDpTask2;
        private MenuItem _miDpTask3;
        private MenuItem _miDpTask4;
        private DispenseInstruction _dispInstruction;
        private Dispensing _dispensing;
        private Program _dispProgram;
        private DispenseCorrFlow _dispCorrFlow;
        /// <summary>
        /// Guards Subscribe and UnSubscribe so each attaches or detaches its handlers once per
        /// pairing.
        /// </summary>
        private bool _isSubscribing = false;
        /// <summary>
        /// Static, so every instance shares one selection; each constructor call and each menu
        /// switch overwrites it.
        /// </summary>
        private static string _selectedTask;
        private static DispensingTask _selectedDPTask;

        // Public access to both these variables.		
        public static string SelectedTask
        {
            get { return _selectedTask; }
        }

        public static DispensingTask SelectedDPTask
        {
            get { return _selectedDPTask; }
        }

        /// <summary>
        /// DispenseViewStatus constructor
        /// </summary>
        public DispenseViewStatus(DispenseSystem dpSys, TpsResourceManager tpsRM)
            : this(dpSys, tpsRM, null)
        {
        }

        /// <summary>
        /// DispenseViewStatus constructor
        /// </summary>
        public DispenseViewStatus(DispenseSystem dpSys, TpsResourceManager tpsRM, string selectedTaskName)
        {
            _tpsRm = tpsRM;
            _dispenseSystem = dpSys;
            // With no name given, the first entry of DispensingTasks is chosen, so the list must
            // not be empty.
            _selectedTask = selectedTaskName;
            if(_selectedTask == null)
            {
                _selectedTask = ((DispensingTask)_dispenseSystem.DispensingTasks[0]).TaskName;
            }

            

            // Looks up the task object by name; with duplicate names the last match wins, and with
            // no match the static field keeps its previous value.
            foreach(DispensingTask dTask in _dispenseSystem.DispensingTasks)
            {
                if(dTask.TaskName == _selectedTask)
                {
                    _selectedDPTask = dTask;
                }
            }

            // Must come after the lookup because the panel constructors read SelectedDPTask.
            InitializeComponent();

            UpdateCheckedTask(_selectedTask);
        }

        protected override void Dispose(bool disposing) 
        {
            try
            {
                if (!this.IsDisposed) 
                {
                    if (disposing) 
                    {
                        // Handlers are detached before the panels they forward to are disposed.
                        this.UnSubscribe();

                        if (this._dispProgram != null) 
                        {
                            this._dispProgram.Dispose();
                            this._dispProgram = null;
                        }
                        if (this._dispInstruction != null) 
                        {
                            this._dispInstruction.Dispose();
                            this._dispInstruction = null;
                        }
                        if (this._dispensing != null) 
                        {
                            this._dispensing.Dispose();
                            this._dispensing = null;
                        }
                        if (this._dispCorrFlow != null)
                        {
                            this._dispCorrFlow.Dispose();
                            this._dispCorrFlow = null;
                        }
                    } 
                    base.Dispose(disposing);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Places the panels in a 640 by 390 dialog: program at (0,10) and instruction at (0,150)
        /// on the left, dispensing at (310,10) and correction flow at (310,150) on the right. One
        /// menu item is built for each of the first NoOfDpTasks tasks, capped at four. Item 1 is
        /// always built, so at least one task is needed. All items share one click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text               = _tpsRm.GetString("OPTGLD_STATUS_TXT_CAPTION");

            _dispProgram                = new Program(_dispenseSystem, _tpsRm);
            _dispProgram.Size           = new Size(319, 140);
            _dispProgram.Location       = new Point(0, 10);

            _dispInstruction            = new DispenseInstruction(_dispenseSystem, _tpsRm);
            _dispInstruction.Size       = new Size(319, 172);
            _dispInstruction.Location   = new Point(0, 150);

            _dispCorrFlow               = new DispenseCorrFlow(_dispenseSystem, _tpsRm);
            _dispCorrFlow.Size           = new Size(330, 172);
            _dispCorrFlow.Location       = new Point(310, 150);

            _dispensing                 = new Dispensing(_dispenseSystem, _tpsRm);
            _dispensing.Size            = new Size(330, 140);
            _dispensing.Location        = new Point(310,10);

            _mainMenu                   = new MainMenu();
            int numDpTask = _dispenseSystem.NoOfDpTasks;
            ArrayList dispTasks = _dispenseSystem.DispensingTasks;
            _miView                     = new MenuItem();
            _miView.Text                = _tpsRm.GetString("OPTGLD_COMMON_TXT_TASK");
            _miView.DockToRight         = true;
            _mainMenu.MenuItems.Add(_miView);
            _miDpTask1                 = new MenuItem();
            _miDpTask1.Text            = ((DispensingTask)dispTasks[0]).TaskName;
            _miDpTask1.Click           += new System.EventHandler(this._miDpTask1To4_Click);
            _miView.MenuItems.Add(_miDpTask1);

            if (numDpTask > 1)
            {
                _miDpTask2 = new MenuItem();
                _miDpTask2.Text = ((DispensingTask)dispTasks[1]).TaskName;
                _miDpTask2.Click += new System.EventHandler(this._miDpTask1To4_Click);
                _miView.MenuItems.Add(_miDpTask2);
            }

            if (numDpTask > 2)
            {
                _miDpTask3 = new MenuItem();
                _miDpTask3.Text = ((DispensingTask)dispTasks[2]).TaskName;
                _miDpTask3.Click += new System.EventHandler(this._miDpTask1To4_Click);
                _miView.MenuItems.Add(_miDpTask3);
            }

            if (numDpTask > 3)
            {
                _miDpTask4 = new MenuItem();
                _miDpTask4.Text = ((DispensingTask)dispTasks[3]).TaskName;
                _miDpTask4.Click += new System.EventHandler(this._miDpTask1To4_Click);
                _miView.MenuItems.Add(_miDpTask4);
            }

            this.Menu                   = _mainMenu; 
            this.CancelItemEnabled      = true;
            this.CancelItem.Text        = _tpsRm.GetString("OPTGLD_COMMON_TXT_CLOSE");
            this.MainPanel.Controls.Add(_dispInstruction);
            this.MainPanel.Controls.Add(_dispProgram);
            this.MainPanel.Controls.Add(_dispensing);
            this.MainPanel.Controls.Add(_dispCorrFlow);

            this.Size                   = new Size(640, 390);

            this.Invalidate();
        }

        private void _miDpTask1To4_Click(object sender, EventArgs e)
        {
            try
            {  
                string prevTask = _selectedTask;
                // The menu text is the task name, so tasks are told apart only by name.
                _selectedTask = ((MenuItem)sender).Text;
                UpdateCheckedTask(_selectedTask);

                // Picking the already selected task only refreshes the check marks.
                if(_selectedTask != prevTask)
                {
                    // For example, switching from task A to task B removes A's equipment, bead and
                    // controller subscriptions and adds those of B.
                    foreach (DispensingTask dTask in _dispenseSystem.DispensingTasks)
                    {
                        if (dTask != null)
                        {
                            if (dTask.TaskName == prevTask)
                            {
                                dTask.EquipmentChanged -= new System.EventHandler(on_CurEqChanged);
                                dTask.BeadChanged -= new System.EventHandler(on_BeadChanged);
                                this.DeActivateTaskSubscriptionsInController(dTask);
                            }
                            
                            if (dTask.TaskName == _selectedTask)
                            {
                                dTask.EquipmentChanged += new System.EventHandler(on_CurEqChanged);
                                dTask.BeadChanged += new System.EventHandler(on_BeadChanged);
                                this.ActivateTaskSubscriptionsInController(dTask);
                                // The static selection is updated inside the loop so
                                // UpdateAppearance below already reads the new task.
                                _selectedDPTask = dTask;
                            }
                        }
                    }
                    UpdateAppearance();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the switch is shown with the full exception text;
                // _selectedTask already holds the new name at that point.
                GTPUMessageBox.Show(this, null,
                    string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_TASKCHANGEERROR"), ex.ToString()),
                    _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }         
        }


        private void on_SimulatedChanged(object sender, EventArgs e)
        {
            this._picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;

            // Invoke runs the Dispensing update on the dialog's thread.
            this.Invoke(new EventHandler(_dispensing.SimulatedUpdate), new object[2] { sender, e });
        }

        /// <summary>
        /// Dispensing is refreshed only for signals that matter. With one task every equipment
        /// counts; otherwise the signal's EqNumber, as a string, must equal the selected task's
        /// CurrentEq, so CurrentEq "2" ignores a change from equipment 3.
        /// </summary>
        private void on_ActiveChanged(object sender, EventArgs e)
        {
            // Inspect which equipment is active -> sender is the ActivateSignal
            ActiveSignal activeSignal = (ActiveSignal)sender;

            // if eq count is 1 then do the Dispensing update without checking for current equipment
            if (_dispenseSystem.NoOfDpTasks < 2)
            {
                this.Invoke(new EventHandler(_dispensing.ActiveUpdate), new object[2] { sender, e });
                return;
            }                

            // Read the Current Equipment value in the internal data.
            if (_selectedDPTask.CurrentEq == activeSignal.EqNumber.ToString())
                this.Invoke(new EventHandler(_dispensing.ActiveUpdate), new object[2] { sender, e });
        }

        private void on_BeadChanged(object sender, EventArgs e)
        {
            this.Invoke(new EventHandler(_dispInstruction.UpdateData), new object[2] { sender, e });
        }
        
        private void on_CurEqChanged(object sender, EventArgs e)
        {
            // An equipment change also affects the correction flow panel, so both panels are
            // refreshed through two separate Invoke calls.
            this.Invoke(new EventHandler(_dispInstruction.UpdateData), new object[2] { sender, e });
            this.Invoke(new EventHandler(_dispCorrFlow.OnEqCorrsUpdate), new object[2] { sender, e });
        }

        /// <summary>
        /// To udpate all dispenseCorrFlow, dispensing, and dispenseInstruction
        /// </summary>
        public void UpdateAppearance()
        {
            // Each panel rereads the current selection; this runs after a task switch.
            _dispInstruction.UpdateGui();
            _dispProgram.UpdateTexts();
            _dispCorrFlow.UpdateEqCorrs();
            _dispensing.UpdateDispensing();
        }

        /// <summary>
        /// Subscribe to events
        /// </summary>
        public void Subscribe()
        {
            // Runs only while unsubscribed. It attaches to every equipment's active signal, the
            // global simulated state and the selected task's equipment and bead events. It does
            // not set up the task's controller subscriptions, which go through
            // ActivateTaskSubscriptionsInController.
            if (!_isSubscribing) 
            {
                foreach(Equipment eq in _dispenseSystem.Equipments)
                {
                    eq.ActiveSignal.ActiveSignalChanged += new System.EventHandler(this.on_ActiveChanged);
                }
                _dispenseSystem.GlobalState.SimulatedChanged += new System.EventHandler(this.on_SimulatedChanged);
                // The dry-mode picture is synced with the current IsDry value when subscribing,
                // not only on later simulated-state changes.
                this._picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;
                _selectedDPTask.EquipmentChanged += new System.EventHandler(this.on_CurEqChanged);
                _selectedDPTask.BeadChanged += new System.EventHandler(this.on_BeadChanged);
                _isSubscribing = true;
            }
        }

        /// <summary>
        /// Unsubscribe to events
        /// </summary>
        public void UnSubscribe()
        {
            // Detaches from whichever task is selected now; the menu switch keeps that task's
            // handlers in step with the selection.
            if (_isSubscribing) 
            {
                if (this._dispenseSystem != null) 
                    _dispenseSystem.GlobalState.SimulatedChanged -= new System.EventHandler(this.on_SimulatedChanged);
                
                _selectedDPTask.EquipmentChanged -= new System.EventHandler(on_CurEqChanged);
                _selectedDPTask.BeadChanged -= new System.EventHandler(on_BeadChanged);                
                
                foreach(Equipment eq in _dispenseSystem.Equipments)
                {
                    // Null entries in Equipments are skipped.
                    if (eq != null) 
                    {                    
                        eq.ActiveSignal.ActiveSignalChanged -= new System.EventHandler(this.on_ActiveChanged);
                    }
                }
                _isSubscribing = false;
            }
        }

        /// <summary>
        /// Subscribes to signal and variable value change events in the controller from this task when the view is opened.
        /// </summary>
        /// <param name="task"></param>
        public void ActivateTaskSubscriptionsInController(DispensingTask task)
        {
            task.Subscribe();
        }

        /// <summary>
        /// Unsubscribes from signal and variable value change events in the controller from this task when the view is closed.
        /// </summary>
        /// <param name="task"></param>
        public void DeActivateTaskSubscriptionsInController(DispensingTask task)
        {
            task.UnSubscribe();
        }

        /// <summary>
        /// Ticks the item whose text equals the name exactly and unticks the rest. Items 2 to 4 are
        /// null when there are fewer tasks and are skipped, and duplicate names would tick several
        /// items.
        /// </summary>
        private void UpdateCheckedTask(string selectedTaskName)
        {
            if (this._miDpTask1 != null)
            {
                this._miDpTask1.Checked = selectedTaskName == this._miDpTask1.Text;
            }
            if (this._miDpTask2 != null)
            {
                this._miDpTask2.Checked = selectedTaskName == this._miDpTask2.Text;
            }
            if (this._miDpTask3 != null)
            {
                this._miDpTask3.Checked = selectedTaskName == this._miDpTask3.Text;
            }
            if (this._miDpTask4 != null)
            {
                this._miDpTask4.Checked = selectedTaskName == this._miDpTask4.Text;
            }
        }
    }
}
