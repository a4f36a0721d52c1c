/*
 * Shows a spot system's program data for one selected task and one data type, and opens an edit
 * dialog for the chosen row. The constructor settles the task and data type, builds the labels and
 * menus, and then subscribes to the selected task and to the global state events. Menu clicks
 * change the task or data type and reload the SpotData list through UpdateView. The edit dialog's
 * Closing event disposes that dialog and reloads the list. Several static fields are shared by all
 * instances, so one dialog's task and data type choice carries over to the next one opened, and
 * Dispose reverses the subscriptions.
 */
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Serves as the GTPU dialog for displaying Program Data for a SPOT system.
    /// </summary>
    public class SpotViewData : SpotMasterDialog
    {
        #region Private Variables

        // Reference variables.
        private SpotSystem _spotSystem;
        /// <summary>
        /// Supplies every localized text shown in the dialog, and is cleared in Dispose.
        /// </summary>
        private TpsResourceManager _tpsRm;

        // SpotData control
        private SpotData _spotDataListView;

        // EditDataView control
        private EditDataView _spotEditDataView;

        // Labels.
        private TpsLabel _lblDataType;
        private TpsLabel _lblDataTypeValue;
        private TpsLabel _lblTask;
        private TpsLabel _lblTaskValue;

        /// <summary>
        /// Hint line above the list that prompts the user to pick a data row.
        /// </summary>
        private TpsLabel _lblEditVal;            // edit value info

        // Menu items.
        private MainMenu _mainMenu;
        /// <summary>
        /// Top menu titled with the task text; it holds one child item per spot task.
        /// </summary>
        private MenuItem _miView;
        /// <summary>
        /// Task items 2 to 4 are created only when the system has that many tasks, so they may stay
        /// null; UpdateCheckedTask and Dispose check each one for null.
        /// </summary>
        private MenuItem _miSpotTask1;
        private MenuItem _miSpotTask2;
        private MenuItem _miSpotTask3;
        private MenuItem _miSpotTask4;
        private MenuItem _miRefresh;
        private MenuItem _miDataType;
        private MenuItem _miSimData;
        private MenuItem _miGunData;
        private MenuItem _miForceData;
        private MenuItem _miSpotData;
        private MenuItem _miValue;

        /// <summary>
        /// Static, so it outlives a single dialog; the constructor keeps the previous value when it
        /// gets no task name.
        /// </summary>
        private static string _selectedTask;
        /// <summary>
        /// Found by matching the task name in the constructor or in the task menu handler; Dispose
        /// clears it once the last open dialog is disposed.
        /// </summary>
        private static SpotTask _selectedSpotTask;
        // Number of dialogs constructed and not yet disposed
        private static int _openInstances = 0;
        /// <summary>
        /// Guard that makes repeated Subscribe or UnSubscribe calls do nothing until the opposite
        /// call has run.
        /// </summary>
        private bool _isSubscribing;
        /// <summary>
        /// Not read by this dialog itself; it is passed on to each EditDataView it creates.
        /// </summary>
        private CtrlOperatingMode _opMode;
        /// <summary>
        /// Static, and set by one rule in both places it is computed: false when the operating mode
        /// equals its default value or a program is executing, otherwise true.
        /// </summary>
        private static bool _autoAppearance = false;
        /// <summary>
        /// True while OnSpotDialogClosing is attached to the current edit dialog, so Dispose
        /// detaches it only in that case.
        /// </summary>
        private bool _isSubscribingDialogClosing = false;
        /// <summary>
        /// The name of the selected task.
        /// </summary>
        public static string SelectedTask
        {
            get { return _selectedTask; }
        }
        /// <summary>
        /// The SpotTask object of the selected task.
        /// </summary>
        public static SpotTask SelectedSpotTask
        {
            get { return _selectedSpotTask; }
        }

        /// <summary>
        /// Property determining whether the dialog shows the automatic appearance
        /// or the SERVICE appearance.
        /// </summary>
        public static bool AutoAppearance
        {
            get { return _autoAppearance; }
        }

        /// <summary>
        /// After a menu pick this holds the lowercased menu text, for example "forcedata"; like the
        /// task it is static and carries over to the next dialog.
        /// </summary>
        private static string _selectedDataType;

        #endregion Private Variables

        #region Constructor/Defaults

        /// <summary>
        /// Constructor. Initializes the dialog.
        /// </summary>
        public SpotViewData(SpotSystem spotSys, TpsResourceManager tpsRm, 
            CtrlOperatingMode opMode, string selectedDataType, string selectedTaskName)
        {
            // Set the references.
            _spotSystem = spotSys;
            _tpsRm = tpsRm;
            _opMode = opMode;

            // An empty argument leaves the data type chosen in an earlier dialog in place;
            // UpdateCheckedType later falls back to sim data if nothing was ever chosen.
            if (!string.IsNullOrEmpty(selectedDataType))
                _selectedDataType = selectedDataType;

            // Same rule for the task: a null or empty name keeps the static value, and the next
            // check falls back to the first task in the system's list.
            _selectedTask = string.IsNullOrEmpty(selectedTaskName) ? _selectedTask : selectedTaskName;
            

            // Find the SpotTask object of the current selected task.

            if (string.IsNullOrEmpty(_selectedTask))
                _selectedTask = ((SpotTask) _spotSystem.SpotTasks[0]).TaskName;

            // Scans every task, so with duplicate names the last match wins; if nothing matches,
            // _selectedSpotTask keeps its earlier static value.
            foreach (SpotTask item in _spotSystem.SpotTasks)
                if (item.TaskName == _selectedTask)
                    _selectedSpotTask = item;

            // Check whether the dialog should show the automatic appearance or the SERVICE appearance
            if (_spotSystem.GlobalState.OperatingMode.Equals(default(CtrlOperatingMode))
                || _spotSystem.GlobalState.IsExecuting)
                _autoAppearance = false;
            else
                _autoAppearance = true;

            // Initialize dialog components.
            InitializeComponent();

            // Must run after InitializeComponent, because it writes to the task label and the task
            // menu items that method creates.
            UpdateCheckedTask(_selectedTask);
            // Subscribing needs _selectedSpotTask, which the loop above has resolved, and it also
            // sets the simulated icon from the current state.
            Subscribe();
            // Paired with the decrement in Dispose; when the count reaches zero the shared
            // selected task is cleared.
            _openInstances++;
        }

        /// <summary>
        /// Initialize all dialog components.
        /// </summary>
        private void InitializeComponent()
        {
            // Set dialog size.
            Size = new Size(640, 390);



            // Instantiate labels and set coordinates.

            _lblEditVal = new TpsLabel();
            _lblEditVal.Font = TpsFont.Font10b;
            _lblEditVal.Location = new Point(10, 80);
            _lblEditVal.Size = new Size(640,20);
            _lblEditVal.Text = _tpsRm.GetString("SPOTPROGDAT_TXT_SELECTDATA");

            _lblDataType = new TpsLabel();
            _lblDataType.Font = TpsFont.Font12b;
            _lblDataType.Location = new Point(10, 20);
            _lblDataType.Size = new Size(100, 20);
            _lblDataType.Text = _tpsRm.GetString("SPOTPROGDAT_COMMON_TXT_DATATYPE");

            _lblDataTypeValue = new TpsLabel();
            _lblDataTypeValue.Font = TpsFont.Font12b;
            _lblDataTypeValue.Location = new Point(110, 20);
            _lblDataTypeValue.Size = new Size(213, 20);

            _lblTask = new TpsLabel();
            _lblTask.Font = TpsFont.Font12b;
            _lblTask.Location = new Point(10, 50);
            _lblTask.Size = new Size(100, 25);
            _lblTask.Text = _tpsRm.GetString("SPOTPROGDAT_COMMON_TXT_TASK");

            _lblTaskValue = new TpsLabel();
            _lblTaskValue.Font = TpsFont.Font12b;
            _lblTaskValue.Location = new Point(110, 50);
            _lblTaskValue.Size = new Size(300, 25);
            _lblTaskValue.TextAlignment = ContentAlignment.TopLeft;

            
            // Main menu.
            _mainMenu = new MainMenu();

            int taskCount = _spotSystem.NoOfSpotTasks;
            System.Collections.ArrayList list = _spotSystem.SpotTasks;

            // Value.
            _miValue = new MenuItem();
            _miValue.Text = _tpsRm.GetString("SPOT_COMMON_TXT_EDITVALUE");
            _miValue.DockToRight = true;
            _miValue.Click += Value_Click;
            _miValue.Enabled = false;

            // Add to main menu.
            _mainMenu.MenuItems.Add(_miValue);

            // Data Type.
            _miDataType = new MenuItem();
            _miDataType.Text = _tpsRm.GetString("SPOT_COMMON_TXT_DATATYPES");
            _miDataType.DockToRight = true;

            // Add Data Types to main menu
            _mainMenu.MenuItems.Add(_miDataType);

            _miSimData = new MenuItem();
            _miSimData.Text = "SimData";
            _miSimData.Click += _dataType_SubItemClick;
            _miDataType.MenuItems.Add(_miSimData);

            _miSpotData = new MenuItem();
            _miSpotData.Text = "SpotData";
            _miSpotData.Click += _dataType_SubItemClick;
            _miDataType.MenuItems.Add(_miSpotData);

            _miForceData = new MenuItem();
            _miForceData.Text = "ForceData";
            _miForceData.Click += _dataType_SubItemClick;
            _miDataType.MenuItems.Add(_miForceData);

            _miGunData = new MenuItem();
            _miGunData.Text = "GunData";
            _miGunData.Click += _dataType_SubItemClick;
            _miDataType.MenuItems.Add(_miGunData);
            
            UpdateCheckedType(_selectedDataType);

            // Refresh.
            _miRefresh = new MenuItem();
            _miRefresh.Text = _tpsRm.GetString("SPOT_COMMON_TXT_REFRESH");
            _miRefresh.DockToRight = true;
            _miRefresh.Click += Refresh_Click;

            // Add refresh to main menu
            _mainMenu.MenuItems.Add(_miRefresh);

            // View.
            _miView = new MenuItem();
            _miView.Text = _tpsRm.GetString("SPOT_COMMON_TXT_TASK");
            _miView.DockToRight = true;

            // Add to main menu.
            _mainMenu.MenuItems.Add(_miView);

            // Tasks.
            _miSpotTask1 = new MenuItem();
            _miSpotTask1.Text = ((SpotTask)list[0]).TaskName;
            _miSpotTask1.Click += _miSpotTask1To4_Click;
            _miView.MenuItems.Add(_miSpotTask1);

            if (taskCount > 1)
            {
                _miSpotTask2 = new MenuItem();
                _miSpotTask2.Text = ((SpotTask)list[1]).TaskName;
                _miSpotTask2.Click += _miSpotTask1To4_Click;
                _miView.MenuItems.Add(_miSpotTask2);
            }

            if (taskCount > 2)
            {
                _miSpotTask3 = new MenuItem();
                _miSpotTask3.Text = ((SpotTask)list[2]).TaskName;
                _miSpotTask3.Click += _miSpotTask1To4_Click;
                _miView.MenuItems.Add(_miSpotTask3);
            }

            if (taskCount > 3)
            {
                _miSpotTask4 = new MenuItem();
                _miSpotTask4.Text = ((SpotTask)list[3]).TaskName;
                _miSpotTask4.Click += _miSpotTask1To4_Click;
                _miView.MenuItems.Add(_miSpotTask4);
            }


            // Instantiate and set size and location.
            _spotDataListView = new SpotData(
                _spotSystem, _tpsRm, _selectedTask, _selectedDataType);
            _spotDataListView.Size = new Size(640, 222);
            _spotDataListView.Location = new Point(0, 100);
            _spotDataListView.ListViewItemDoubleClick += _spotDataListView_DoubleClick;
            _spotDataListView.ItemActivate += _spotDataListView_ItemActivate;

            // Set the main menu of the dialog.
            base.Menu = _mainMenu;

            // Set the title of the dialog.
            Text = _tpsRm.GetString("SPOT_COMMON_TXT_PROGRAMDATA");

            // Add the controls to the dialog's panel.
            MainPanel.Controls.Add(_spotDataListView);
            MainPanel.Controls.Add(_lblEditVal);
            MainPanel.Controls.Add(_lblDataType);
            MainPanel.Controls.Add(_lblDataTypeValue);
            MainPanel.Controls.Add(_lblTask);
            MainPanel.Controls.Add(_lblTaskValue);

            

            // Set the items on the dialog's "Cancel" position.
            CancelItemEnabled = true;
            CancelItem.Text = _tpsRm.GetString("SPOT_COMMON_TXT_CLOSE");

            // Update the dialog.
            Invalidate();

        }

        #endregion Constructor/Defaults

        #region Event Handling

        /// <summary>
        /// Edit data.
        /// </summary>
        private void Value_Click(object sender, System.EventArgs e)
        {
            // Any exception while building or showing the edit dialog is caught and ignored, so
            // the click then simply has no effect.
            try
            {
                // Make sure a dialog is not already open.
                if (_spotEditDataView != null)
                {
                    // Any earlier edit dialog is disposed before a new one is made, so the field
                    // refers to one dialog at a time.
                    _spotEditDataView.Dispose();
                    _spotEditDataView = null;
                }

                // Show an error if no valid data is selected.
                if (_spotDataListView.SelectedItem != null)
                {
                    // The list view supplies every detail of the selected record (instance, record
                    // name and type, module, index), and the current task name is added to them.
                    _spotEditDataView = new EditDataView(
                        _spotSystem, _tpsRm, _opMode, 
                        _spotDataListView.SelectedItem,
                        _spotDataListView.InstanceName, 
                        _spotDataListView.RecordDataName, 
                        _spotDataListView.DataTypeName, 
                        _spotDataListView.RecordDataType,
                        _selectedTask, 
                        _spotDataListView.ModuleName, 
                        _spotDataListView.DataIndex);
                    // The closing handler disposes the edit dialog and reloads the list, so edited
                    // values appear once the editor closes.
                    _spotEditDataView.Closing += OnSpotDialogClosing;
                    _isSubscribingDialogClosing = true;

                    // ShowMe receives this dialog as the owner of the editor.
                    _spotEditDataView.ShowMe(this);

                }
                else
                {
                    // Reached when nothing is selected in the list; the error box is shown on this
                    // dialog's parent.
                    GTPUMessageBox.Show(
                        this.Parent,
                        null,
                         _tpsRm.GetString("SPOT_MSGBOX_TXT_NOVALIDDATAEERROR"),
                         _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                         MessageBoxIcon.Error,
                         MessageBoxButtons.OK);
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Refresh data.
        /// </summary>
        private void Refresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Reloads the list for the current task and data type; a failure leaves the old
                // rows on screen.
                _spotDataListView.UpdateView(_selectedTask, _selectedDataType);
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Change data type.
        /// </summary>
        private void _dataType_SubItemClick(object sender, System.EventArgs e)
        {
            try
            {
                // The previous value is kept so that picking the type that is already shown does
                // not reload the list.
                string prevDataType = _selectedDataType;
                // Menu text is lowercased, for example "GunData" becomes "gundata", which matches
                // the lowercase comparisons in UpdateCheckedType.
                _selectedDataType = ((MenuItem)sender).Text.ToLower();

                // On a real change, the check marks and label are updated first, then the list is
                // reloaded for the new type.
                if (_selectedDataType != prevDataType)
                {
                    UpdateCheckedType(_selectedDataType);
                    _spotDataListView.UpdateView(_selectedTask, _selectedDataType);
                }

            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Event handler for the Closing event of the edit dialog; releases
        /// the closed dialog and refreshes the data view.
        /// </summary>
        private void OnSpotDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            try
            {
                // Find out which instance raised the event.
                if (sender is GTPUMasterDialog)
                {
                    // Only a GTPUMasterDialog sender is handled; any other sender is ignored.
                    GTPUMasterDialog tempDialog = (GTPUMasterDialog)sender;

                    // The handler is detached first, so that closing and disposing the dialog
                    // below cannot run it a second time.
                    tempDialog.Closing -= OnSpotDialogClosing;
                    _isSubscribingDialogClosing = false;


                    // CloseMe and then Dispose free the editor that raised the event.
                    tempDialog.CloseMe();

                    if (tempDialog != null)
                    {
                        tempDialog.Dispose();
                        tempDialog = null;
                    }

                    // Reloads the list so the values just edited are shown.
                    _spotDataListView.UpdateView(_selectedTask, _selectedDataType);

                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Mode change event handler.
        /// </summary>
        private void on_ExecutionStatusChanged(object sender, System.EventArgs e)
        {
            // Invoke runs UpdateModeAppearance synchronously on the thread that owns the dialog,
            // because the controller's state event may arrive on another thread.
            Invoke(new System.EventHandler(UpdateModeAppearance), new object[] { sender, e });
        }

        private void on_OperatingModeChanged(object sender, System.EventArgs e)
        {
            // Operating mode changes use the same appearance update as execution status changes.
            Invoke(new System.EventHandler(UpdateModeAppearance), new object[] { sender, e });
        }

        /// <summary>
        /// Update the dialog's mode appearance.
        /// </summary>
        private void UpdateModeAppearance(object sender, System.EventArgs e)
        {
            try
            {
                // Same rule as in the constructor, so the shared static flag follows the
                // controller's current mode and execution state.
                if (_spotSystem.GlobalState.OperatingMode.Equals(default(CtrlOperatingMode))
                    || _spotSystem.GlobalState.IsExecuting)
                    _autoAppearance = false;
                else
                    _autoAppearance = true;
                // The list view and any open edit dialog are told to switch their appearance after
                // the flag has been updated.
                _spotDataListView.ShiftModeAppearance();
                if (_spotEditDataView != null)
                {

                    _spotEditDataView.ShiftModeAppearance();
                }

                this.Invalidate();

            }
            catch (System.Exception)
            {
                // When the update fails, an error box is shown only if the dialog is not in
                // automatic appearance.
                if (!_autoAppearance)
                {
                    GTPUMessageBox.Show(
                        this,
                        null,
                        _tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
                        _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
                }
                
            }
        }

        /// <summary>
        /// Event handler for when the simulated status is changed.
        /// </summary>
        private void on_SimulatedChanged(object sender, System.EventArgs e)
        {
            // Marshals the simulated-state change onto the dialog's thread before the icon is
            // touched.
            Invoke(new System.EventHandler(_invoke_SimulatedChanged),
                new object[] { sender, e });
        }

        /// <summary>
        /// Private method for setting the visibility of the simulated icon.
        /// </summary>
        private void _invoke_SimulatedChanged(object sender, System.EventArgs e)
        {
            // The icon's visibility follows the controller's IsSimulated flag.
            _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
        }

        /// <summary>
        /// Event handler for enabling the edit value item.
        /// </summary>
        private void _spotDataListView_ItemActivate(object sender, System.EventArgs e)
        {
            // Edit value starts disabled and is enabled by the first item activation; no code here
            // disables it again.
            _miValue.Enabled = true;
        }

        /// <summary>
        /// Event handler for editing data.
        /// </summary>
        private void _spotDataListView_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                // Make sure a dialog is not already open.
                if (_spotEditDataView != null)
                {
                    _spotEditDataView.Dispose();
                    _spotEditDataView = null;
                }

                // Builds the editor from the list view's current selection with the same arguments
                // as Value_Click.
                _spotEditDataView = new EditDataView(
                    _spotSystem, _tpsRm, _opMode, 
                    _spotDataListView.SelectedItem,
                    _spotDataListView.InstanceName, 
                    _spotDataListView.RecordDataName, 
                    _spotDataListView.DataTypeName, 
                    _spotDataListView.RecordDataType,
                    _selectedTask,
                    _spotDataListView.ModuleName, 
                    _spotDataListView.DataIndex);

                // The same closing handler as in Value_Click disposes the editor and reloads the
                // list when it closes.
                _spotEditDataView.Closing += OnSpotDialogClosing;
                _isSubscribingDialogClosing = true;

                _spotEditDataView.ShowMe(this);

            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Event handler for selecting a task to view/edit from.
        /// </summary>
        private void _miSpotTask1To4_Click(object sender, System.EventArgs e)
        {
            try
            {
                string prevTask = _selectedTask;
                // A task menu item's text is the task's name, so it can be matched against
                // TaskName.
                _selectedTask = ((MenuItem)sender).Text;

                // Choosing the task that is already selected changes nothing.
                if (_selectedTask != prevTask)
                {
                    // Remove subscription from the previous task and update current task
                    foreach (SpotTask task in _spotSystem.SpotTasks)
                    {
                        // Null entries in the task list are skipped.
                        if (task != null)
                        {
                            if (task.TaskName == prevTask)
                            {
                                // The old task's controller subscriptions are dropped and the new
                                // task's are started, so only the viewed task is monitored.
                                DeActivateTaskSubscriptionsInController(task);
                            }
                            if (task.TaskName == _selectedTask)
                            {
                                ActivateTaskSubscriptionsInController(task);
                                // The shared SpotTask is updated at the same time, so
                                // SelectedSpotTask matches the new name.
                                _selectedSpotTask = task;
                            }
                        }
                    }
                    // Check marks and the label are refreshed before the list is reloaded for the
                    // new task.
                    UpdateCheckedTask(_selectedTask);
                    _spotDataListView.UpdateView(_selectedTask, _selectedDataType);
                }
            }
            catch (System.Exception ex)
            {
                // Unlike the other handlers, a failure here is reported, and the exception text is
                // put into the message.
                GTPUMessageBox.Show(
                        this,
                        null,
                        string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_TASKCHANGEERROR"), ex.ToString()),
                        _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
            }
        }

        #endregion Event Handling

        #region Handle Subscriptions

        /// <summary>
        /// Public method to manage subscriptions from the outer process.
        /// </summary>
        public void Subscribe()
        {
            // Runs only once until UnSubscribe resets the flag, so repeated calls do not attach
            // the handlers twice.
            if (_isSubscribing == false)
            {
                // The selected task's controller subscriptions are started before the global state
                // events are attached.
                ActivateTaskSubscriptionsInController(_selectedSpotTask);
                if (_spotSystem != null)
                {
                    _spotSystem.GlobalState.OperatingModeChanged += on_OperatingModeChanged;
                    _spotSystem.GlobalState.ExecutionStatusChanged += on_ExecutionStatusChanged;
                    _spotSystem.GlobalState.SimulatedChanged += on_SimulatedChanged;
                }
                
                // The icon is set once from the current state, because the event handler only
                // reports later changes.
                _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
                _isSubscribing = true;
                
            }
        }

        /// <summary>
        /// Public method to manage un-subscriptions from the outer process.
        /// </summary>
        public void UnSubscribe()
        {
            // Does nothing if Subscribe has not run or UnSubscribe has already run.
            if (_isSubscribing == true)
            {
                if (_spotSystem != null)
                {
                    _spotSystem.GlobalState.OperatingModeChanged -= on_OperatingModeChanged;
                    _spotSystem.GlobalState.ExecutionStatusChanged -= on_ExecutionStatusChanged;
                    _spotSystem.GlobalState.SimulatedChanged -= on_SimulatedChanged;
                }

                // Stops the task's subscriptions as the last step, reversing the order used in
                // Subscribe.
                DeActivateTaskSubscriptionsInController(_selectedSpotTask);
                _isSubscribing = false;
            }
        }

        private void UpdateCheckedTask(string selectedTaskName)
        {
            // The label shows the _selectedTask field, not the argument; every caller passes that
            // field, so both hold the same name.
            _lblTaskValue.Text = _selectedTask;
            // Each existing task item is checked only if its text equals the name, so at most the
            // matching items show a check.
            if (_miSpotTask1 != null)
                _miSpotTask1.Checked = (selectedTaskName == _miSpotTask1.Text);
            if (_miSpotTask2 != null)
                _miSpotTask2.Checked = (selectedTaskName == _miSpotTask2.Text);
            if (_miSpotTask3 != null)
                _miSpotTask3.Checked = (selectedTaskName == _miSpotTask3.Text);
            if (_miSpotTask4 != null)
                _miSpotTask4.Checked = (selectedTaskName == _miSpotTask4.Text);
        }

        private void UpdateCheckedType(string selectedDataTypeName)
        {
            // With no data type, it falls back to the sim data item and also writes "simdata" into
            // the shared static field.
            if(string.IsNullOrEmpty(selectedDataTypeName))
            {
                _selectedDataType = _miSimData.Text.ToLower();
                selectedDataTypeName = _selectedDataType;
            }
            // The label shows the lowercase name, for example "spotdata".
            _lblDataTypeValue.Text = selectedDataTypeName;
            // Each of the four items is compared in lowercase, so exactly one is checked when the
            // name matches one of them and none otherwise.
            _miSimData.Checked = selectedDataTypeName == _miSimData.Text.ToLower();
            _miSpotData.Checked = selectedDataTypeName == _miSpotData.Text.ToLower();
            _miForceData.Checked = selectedDataTypeName == _miForceData.Text.ToLower();
            _miGunData.Checked = selectedDataTypeName == _miGunData.Text.ToLower();
        }

        /// <summary>
        /// Activates subscriptions on task to be able to monitor changes.
        /// </summary>
        /// <param name="task">Spot task to manage</param>
        private void ActivateTaskSubscriptionsInController(SpotTask task)
        {
            // Passes straight to SpotTask.Subscribe; the task must not be null.
            task.Subscribe();
        }

        /// <summary>
        /// Deactivates subscriptions on task to be able to monitor changes.
        /// </summary>
        /// <param name="task">Spot task to manage</param>
        private void DeActivateTaskSubscriptionsInController(SpotTask task)
        {
            // Passes straight to SpotTask.UnSubscribe, the counterpart of the call above.
            task.UnSubscribe();
        }

        #endregion Handle Subscriptions

        #region Destructor

        /// <summary>
        /// Perform cleanup of dialog resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returns at once on a second Dispose, so the instance counter is decremented only
            // once.
            if (IsDisposed) return;

            if (disposing)
            {
                // Runs first, while _spotSystem and _selectedSpotTask are still set, because
                // UnSubscribe reads both.
                UnSubscribe();

                if (_spotDataListView != null)
                {
                    // The list view's events are detached before it is disposed, so no handler
                    // fires during teardown.
                    _spotDataListView.ListViewItemDoubleClick -= _spotDataListView_DoubleClick;
                    _spotDataListView.ItemActivate -= _spotDataListView_ItemActivate;
                    _spotDataListView.Dispose();
                    _spotDataListView = null;
                }
                if (_spotEditDataView != null)
                {
                    // Detaches the closing handler only if it was attached to this edit dialog.
                    if (_isSubscribingDialogClosing)
                        _spotEditDataView.Closing -= OnSpotDialogClosing;
                    _spotEditDataView.Dispose();
                    _spotEditDataView = null;
                }

                // Dispose any labels if not null.
                if (_lblEditVal != null)
                {
                    // The labels are disposed and set to null one after another.
                    _lblEditVal.Dispose();
                    _lblEditVal = null;
                }
                if (_lblDataType != null)
                {
                    _lblDataType.Dispose();
                    _lblDataType = null;
                }
                if (_lblDataTypeValue != null)
                {
                    _lblDataTypeValue.Dispose();
                    _lblDataTypeValue = null;
                }
                if (_lblTaskValue != null)
                {
                    _lblTaskValue.Dispose();
                    _lblTaskValue = null;
                }
                if (_lblTask != null)
                {
                    _lblTask.Dispose();
                    _lblTask = null;
                }

                if (_miValue != null)
                {
                    // Each menu item's click handler is removed before the item is disposed.
                    _miValue.Click -= Value_Click;
                    _miValue.Dispose();
                    _miValue = null;
                }
                if (_miRefresh != null)
                {
                    _miRefresh.Click -= Refresh_Click;
                    _miRefresh.Dispose();
                    _miRefresh = null;
                }
                if (_miSpotTask1 != null)
                {
                    _miSpotTask1.Click -= _miSpotTask1To4_Click;
                    _miSpotTask1.Dispose();
                    _miSpotTask1 = null;
                }
                if (_miSpotTask2 != null)
                {
                    _miSpotTask2.Click -= _miSpotTask1To4_Click;
                    _miSpotTask2.Dispose();
                    _miSpotTask2 = null;
                }
                if (_miSpotTask3 != null)
                {
                    _miSpotTask3.Click -= _miSpotTask1To4_Click;
                    _miSpotTask3.Dispose();
                    _miSpotTask3 = null;
                }
                if (_miSpotTask4 != null)
                {
                    _miSpotTask4.Click -= _miSpotTask1To4_Click;
                    _miSpotTask4.Dispose();
                    _miSpotTask4 = null;
                }
                // The parent task menu is disposed after its child items.
                if (_miView != null)
                {
                    _miView.Dispose();
                    _miView = null;
                }
                if (_miSimData != null)
                {
                    _miSimData.Click -= _dataType_SubItemClick;
                    _miSimData.Dispose();
                    _miSimData = null;
                }
                if (_miSpotData != null)
                {
                    _miSpotData.Click -= _dataType_SubItemClick;
                    _miSpotData.Dispose();
                    _miSpotData = null;
                }
                if (_miForceData != null)
                {
                    _miForceData.Click -= _dataType_SubItemClick;
                    _miForceData.Dispose();
                    _miForceData = null;
                }
                if (_miGunData != null)
                {
                    _miGunData.Click -= _dataType_SubItemClick;
                    _miGunData.Dispose();
                    _miGunData = null;
                }
                // The data type parent menu is disposed after its four child items.
                if (_miDataType != null)
                {
                    _miDataType.Dispose();
                    _miDataType = null;
                }
                if (_mainMenu != null)
                {
                    // The main menu is disposed after all of its items.
                    _mainMenu.Dispose();
                    _mainMenu = null;
                }

                // Remove references.
                _spotSystem = null;
                // When the last dialog closes, clearing this static field also clears
                // SelectedSpotTask for every reader. The next constructor sets it again from the
                // task list.
                _openInstances--;
                if (_openInstances == 0)
                    _selectedSpotTask = null;
                // The resource manager reference is dropped last, after the counter has been
                // updated.
                _tpsRm = null;
            }

            // The base dialog's own cleanup runs on every call that gets past the IsDisposed
            // check.
            base.Dispose(disposing);
        }

        #endregion Destructor
    }
}
