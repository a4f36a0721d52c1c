/*
 * Shows one RAPID record as an editable list and writes the edited text back to the controller.
 * The record text starts as SpotData.TagInfo and is kept in CurrentRapidData. Row 0 shows the
 * whole record, and each later row shows one comma-separated component. When a row is activated,
 * its type in _editDataType sets _mode. UpdateDataGui then opens the numpad, the alphapad or the
 * TRUE/FALSE menu items. Each accepted edit goes through UpdateListView, which rebuilds the
 * bracketed record string. OK writes that string to the controller and to TagInfo, and Undo
 * reloads it from TagInfo. Write access is computed before the controls are built, and
 * global-state events are subscribed on construction and removed in Dispose.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Collections;
    using System.Text;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Tps;
    using DRAVEVIO.Robotics.Dcl.Data;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Controls;
    using System.Globalization;
    using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
    using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
    using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
    using SortOrder = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder;
    using TextBox = System.Windows.Forms.TextBox;

    /// <summary>
    /// The list view keeps a fixed layout. Row 0 is a disabled header holding the instance name,
    /// the full record text and the type name. Row i, for i of 1 or more, holds component i-1, so
    /// every per-component lookup subtracts one from the row index.
    /// </summary>
    internal class EditDataView : SpotMasterDialog
    {
        /// <summary>
        /// UpdateDataGui reads this mode. SetNumMode shows the numpad and SetStringMode opens the
        /// alphapad. SetBoolMode puts TRUE and FALSE captions on the menu items. NormalMode hides
        /// or disposes both pads.
        /// </summary>
        private enum GuiMode
        {
            NormalMode,
            SetNumMode,
            SetStringMode,
            SetBoolMode
        }

        #region Private Members

        private TpsResourceManager _tpsRm;
        private SpotSystem _spotSystem;

        private DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu _mainMenu;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miTrue;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFalse;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miUndo;

        private TpsLabel _lblEditValue;
        private TpsLabel _lblModule;
        private TpsLabel _lblModuleValue;
        private ListView _lvData;
        /// <summary>
        /// Points at the activated row. ShowNumpad reads its Bounds to place the numpad text box,
        /// and _numPad_Closed resets it to the header row.
        /// </summary>
        private ListViewItem _active_listitem;
        /// <summary>
        /// Set by every accepted edit and cleared by Undo. ActionItem_Click writes to the
        /// controller only while this is true, and Undo does nothing while it is false.
        /// </summary>
        private Boolean _valueChanged;
        private GuiMode _mode;
        private ColumnHeader _clmData;
        private ColumnHeader _clmCurrent;
        private ColumnHeader _clmUnit;
        private TpsCtrlNumPadWrapper _numPad;
        private AlphaPad _alphapad;
        private TextBox _numpadTextbox;
        private CtrlOperatingMode _opMode;
        /// <summary>
        /// Static, so every instance of this dialog shares it, and whichever instance last ran the
        /// constructor or UpdateModeAppearance sets it for all of them. While true, activating a
        /// row does not start any edit.
        /// </summary>
        private static bool _autoAppearance;
        /// <summary>
        /// Guards Subscribe and UnSubscribe so the three global-state handlers are attached at most
        /// once and detached only if attached.
        /// </summary>
        private bool _isSubscribing;
        string _selectedTask;
        string _moduleName;
        /// <summary>
        /// Backing field for CurrentRapidData, a bracketed, comma-separated record text such as
        /// "[1,2,3]".
        /// </summary>
        string _changedRapidValues;
        string _rapidDataTypeName;
        /// <summary>
        /// Component names, indexed like the record's components. ShowListViewItem reads entry i
        /// for component i, so the list needs at least one entry per component.
        /// </summary>
        ArrayList _recordDataName;
        ListViewItem _selectedItem;
        private string _instanceName;
        /// <summary>
        /// Type name per component, indexed like _recordDataName. _lvData_ItemActivate compares it
        /// with "Bool", "Num", "Dnum" and "String" to choose the edit mode.
        /// </summary>
        private ArrayList _editDataType;
        /// <summary>
        /// Element index used only when the controller instance is an array. ActionItem_Click then
        /// reads and writes just this element.
        /// </summary>
        private int _index;
        /// <summary>
        /// Computed once in the constructor and never recomputed. It decides whether component rows
        /// are enabled, whether Undo is in the menu and whether OK is enabled.
        /// </summary>
        private bool _writeAccess;
        #endregion Private Members


        #region Construction/destruction

        /// <summary>
        /// The order of the steps matters. _writeAccess must be set before InitializeComponent,
        /// which reads it to build the menu and the OK item. The list can only be filled after
        /// InitializeComponent has created _lvData.
        /// </summary>
        public EditDataView(SpotSystem spotSys, TpsResourceManager tpsRM, CtrlOperatingMode opMode, ListViewItem listViewItem, string instanceName, ArrayList recordDataName, string rapidDataTypeName, ArrayList editDataType, string selectedTask, string selectedModule, int dataIndex)
        {
            _tpsRm = tpsRM;
            _spotSystem = spotSys;
            _opMode = opMode;
            // Controller in Auto mode or a running program puts the dialog in read-only
            // appearance. The same test is repeated in UpdateModeAppearance when the state changes
            // later.
            if (_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) ||
               _spotSystem.GlobalState.IsExecuting)
            {
                _autoAppearance = true;
            }
            else
            {
                _autoAppearance = false;
            }
            _selectedTask = selectedTask;
            _moduleName = selectedModule;
            _index = dataIndex;
            // The working copy starts from the shared TagInfo text, not from a controller read.
            // Undo reloads from the same source.
            CurrentRapidData = SpotData.TagInfo;
            _editDataType = editDataType;     
            _selectedItem = new ListViewItem();
            _selectedItem = listViewItem;
            _instanceName = instanceName;
            _recordDataName = recordDataName;
            _rapidDataTypeName = rapidDataTypeName;
            _writeAccess = _WriteAccess();
            InitializeComponent();
            // _mode is still NormalMode here, so this only sets the hint label and the menu state
            // without opening a pad.
            UpdateDataGui();
            // Builds row 0 and one row per component from the CurrentRapidData just seeded.
            ShowListViewItem(_selectedItem.Text, _recordDataName, _rapidDataTypeName);
            Subscribe();
        }
 
        #endregion Construction/destruction

        #region Private Properties
        /// <summary>
        /// Working copy of the record text. ShowListViewItem splits it into rows, UpdateListView
        /// rebuilds it after each edit, and ActionItem_Click parses it into the controller value.
        /// </summary>
        private string CurrentRapidData
        {
            get
            {
                return _changedRapidValues;
            }
            set
            {
                _changedRapidValues = value;
            }
        }
        #endregion Private Properties

        #region Component Designer generated code

        /// <summary>
        /// Builds three 213/213/214-pixel columns for name, value and unit, which fill the
        /// 640-pixel list. It also builds a menu with TRUE, FALSE and, only with write access,
        /// Undo. OK is enabled only with write access, while Cancel is always enabled. The TRUE and
        /// FALSE items get no text here; UpdateCmdBar fills it in bool mode.
        /// </summary>
        private void InitializeComponent()
        {
            
            _clmData = new ColumnHeader();
            _clmData.Text = _tpsRm.GetString("SPOT_COMMON_TXT_NAME");
            _clmData.Width = 213;
            
            _clmCurrent = new ColumnHeader();
            _clmCurrent.Text = _tpsRm.GetString("SPOT_COMMON_TXT_VALUE");
            _clmCurrent.Width = 213;

            _clmUnit = new ColumnHeader();
            _clmUnit.Text = _tpsRm.GetString("SPOT_COMMON_TXT_UNIT");
            _clmUnit.Width = 214;            
            
            _lvData = new ListView();
            _lvData.Columns.Add(_clmData);
            _lvData.Columns.Add(_clmCurrent);
            _lvData.Columns.Add(_clmUnit);

			_lvData.SelectionEnabledOverScrollbuttons = true;
            _lvData.ShowSelection = true;
            _lvData.ShowNumberOfItems = true;
            _lvData.ForeColor = Color.Green;
            _lvData.Location = new Point(0, 100);
            _lvData.Size = new Size(640, 222);
            _lvData.View = View.Details;
            _lvData.Sorting = SortOrder.Ascending;
            _lvData.ItemActivate += new EventHandler(_lvData_ItemActivate);

            //_lblEditValue
            _lblEditValue = new TpsLabel();
            _lblEditValue.Font = TpsFont.Font10b;
            _lblEditValue.Location = new Point(10, 80);
            _lblEditValue.Size = new Size(640, 20);
            _lblEditValue.Text = _tpsRm.GetString("SPOTDAT_TXT_TAPTOEDITVAL");

            // _lblModule
            _lblModule = new TpsLabel();
            _lblModule.Font = TpsFont.Font12b;
            _lblModule.Location = new Point(10, 45);
            _lblModule.Size = new Size(140, 20);
            _lblModule.Text = _tpsRm.GetString("SPOTDAT_TXT_INSTANCENAME");

            // _lblModuleValue
            _lblModuleValue = new TpsLabel();
            _lblModuleValue.Font = TpsFont.Font12b;
            _lblModuleValue.Location = new Point(150, 45);
            _lblModuleValue.Size = new Size(213, 20);
            _lblModuleValue.Text = "";
            _lblModuleValue.TextAlignment = ContentAlignment.TopLeft;

            _mainMenu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

            _miTrue = new MenuItem();
            _miTrue.DockToRight = true;
            _miTrue.Click += new EventHandler(OnTrueClicked);

            _miFalse = new MenuItem();
            _miFalse.DockToRight = true;
            _miFalse.Click += new EventHandler(OnFalseClicked);

            _miUndo = new MenuItem();
            _miUndo.DockToRight = true;
            _miUndo.Enabled = true;
            _miUndo.Text = _tpsRm.GetString("SPOT_COMMON_TXT_UNDO");
            _miUndo.Click += new EventHandler(OnUndoClick);

            _mainMenu.MenuItems.Add(_miTrue);
            _mainMenu.MenuItems.Add(_miFalse);
            if (_writeAccess)
                _mainMenu.MenuItems.Add(_miUndo);
            
            this.Menu = _mainMenu;
            this.Text = _tpsRm.GetString("SPOT_COMMON_TXT_PROGRAMDATA");

            MainPanel.Controls.Add(_lblEditValue);
            MainPanel.Controls.Add(_lblModule);
            MainPanel.Controls.Add(_lblModuleValue);
            MainPanel.Controls.Add(_lvData);

            CancelItemEnabled = true;
            CancelItem.Text = _tpsRm.GetString("SPOT_COMMON_TXT_CANCEL");
            if (_writeAccess)
            {
                ActionItemEnabled = true;
                ActionItem.Text = _tpsRm.GetString("SPOT_COMMON_TXT_OK");
            }
        }
        #endregion Component Designer generated code

        #region Methods

        internal void ShiftModeAppearance()
        {
        }

        /// <summary>
        /// The dialog has to subscribe to changes in the system. This method
        /// makes the dialog subscribe.
        /// </summary>
        public void Subscribe()
        {
            // The flag makes repeated calls harmless, so each event gets only one handler from
            // this dialog.
            if (!_isSubscribing)
            {
                _spotSystem.GlobalState.OperatingModeChanged += new EventHandler(on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
                // The simulated icon is synced once here because SimulatedChanged fires only on
                // later changes.
                _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;

                _isSubscribing = true;
            }
        }


        /// <summary>
        /// When any view closes this method is supposed to be called
        /// to unsubscribe this active view.
        /// </summary>
        public void UnSubscribe()
        {
            // Removing a newly created delegate works because delegate equality compares the
            // target object and method, so it matches the one added in Subscribe.
            if (_isSubscribing)
            {
                _spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);

                _isSubscribing = false;
            }
        }

        /// <summary>
        /// The event sender informs when the execution mode has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_ExecutionStatusChanged(object sender, EventArgs e)
        {
            // Global-state events may arrive off the UI thread, so the handler is marshalled onto
            // the form's thread with Invoke before it touches any control.
            Invoke(new EventHandler(UpdateModeAppearance), new object[] { sender, e });
        }

        /// <summary>
        /// The event sender informs when the operating mode has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_OperatingModeChanged(object sender, EventArgs e)
        {
            Invoke(new EventHandler(UpdateModeAppearance), new object[] { sender, e });
        }

        /// <summary>
        /// This function updates the dialogs appearance based
        /// in the operating mode and execution mode of the controller,
        /// rapid task etc. 
        /// </summary>
        private void UpdateModeAppearance(object sender, EventArgs e)
        {
            // Entering Auto or execution forces NormalMode, which closes any open pad and drops
            // the edit in progress. Returning to manual only clears the auto flag and refreshes
            // the label and menu; it does not restore a previous mode.
            try
            {
                if (_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) ||
                    _spotSystem.GlobalState.IsExecuting)
                {
                    _autoAppearance = true;
                    _mode = GuiMode.NormalMode;
                    UpdateDataGui();
                }
                else
                {
                    _autoAppearance = false;
                    UpdateDataGui();
                }
                Invalidate();
            }
            catch (Exception)
            {
                // A failed refresh is reported only when the dialog is not in auto appearance.
                if (!_autoAppearance)
                {
                    GTPUMessageBox.Show(this,null,
                        _tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
                        _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
                }
            }        
        }

        #region SimulatedRapid
        /// <summary>
        /// Invokes _invoke_SimulatedChanged
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void on_SimulatedChanged(object sender, EventArgs e)
        {
            // Marshals onto the UI thread for the same reason as the other global-state handlers.
            Invoke(new EventHandler(_invoke_SimulatedChanged),
                  new object[] { sender, e });
        }

        /// <summary>
        /// Modifies the signal icon to indicate simulated events.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void _invoke_SimulatedChanged(object sender, EventArgs e)
        {
            _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
        }

        #endregion

        /// <summary>
        /// The event handler method for the NumPad closed event. 
        /// Updates the selected list items value.
        /// </summary>
        /// <param name="sender">_numPad</param>
        /// <param name="e">eventArgs related to closing numpad</param>
        private void _numPad_Closed(object sender, EventArgs e)
        {
            // Runs only if the numpad was opened for a number edit. The row and the record are
            // updated only on OK with text that differs from the current cell, so cancelling or
            // re-entering the same value leaves _valueChanged untouched.
            if (_mode == GuiMode.SetNumMode)
            {
                if (_numPad.DialogResult == DialogResult.OK)
                {
                    if(_lvData.SelectedItem.SubItems[1].Text != _numPad.Target.Text)
                    {
                        _valueChanged = true;
                        _lvData.SelectedItem.SubItems[1].Text = _numPad.Target.Text;
                        UpdateListView(_lvData.SelectedItem);
                        _lvData.Refresh();
                    }
                        
                }
                 // Resets the active row to the header row. Switching to NormalMode then makes
                 // ShowNumpad detach this handler, hide the pad and re-enable the list.
                 _active_listitem = _lvData.Items[0];
                _mode = GuiMode.NormalMode;
                UpdateDataGui();
                
            }
        }
        /// <summary>
        /// The event handler method for the AplhaPad closed event. 
        /// Updates the selected list items value.
        /// </summary>
        /// <param name="sender">_alphadPad</param>
        /// <param name="e">eventArgs related to closing alphapad</param>
        private void _alPad_Closed(object sender, EventArgs e)
        {
            if (_mode == GuiMode.SetStringMode)
            {
                // String components are kept quoted in the record text, so the typed text is
                // wrapped in double quotes before comparing. For example, abc becomes "abc", and
                // ShowAlphapad strips the quotes again when it reopens the pad.
                string newValue = "\"" + _alphapad.SelectedText + "\"";
                if (_alphapad.DialogResult == DialogResult.OK && _lvData.SelectedItem.SubItems[1].Text != newValue)
                {
                    _valueChanged = true;
                    _lvData.SelectedItem.SubItems[1].Text = newValue;                   
                    UpdateListView(_lvData.SelectedItem);
                    _lvData.Refresh();
                }
                newValue = null;
                // NormalMode makes ShowAlphapad unhook and dispose the pad, so the next string
                // edit creates a fresh one.
                _mode = GuiMode.NormalMode;
                UpdateDataGui();                          
            }
        }
        /// <summary>
        /// The event handler method for the Item Activation event. 
        /// _mode is determined by the rapidData type of the selected item.
        /// </summary>
        /// <param name="sender">_lvData</param>
        /// <param name="e">eventArgs related to item activation in list view</param>
        private void _lvData_ItemActivate(object sender, EventArgs e)
        {
            _active_listitem = _lvData.SelectedItem;
                       
            // In auto appearance, activating a row only re-applies NormalMode, so no pad opens and
            // no value can change.
            if (_autoAppearance)
            {
                _mode = GuiMode.NormalMode;
                UpdateDataGui();
                return;
            }
            ActionItemEnabled = true;
            CancelItemEnabled = true;
            // Subtracts one because row 0 is the header. For example, activating row 3 looks up
            // _editDataType[2], the type of component 2.
            int row = _lvData.SelectedIndex;
            row--;
            if (_editDataType[row].ToString() != "Bool")
            {
                // For any type other than Bool, the TRUE and FALSE items are disabled so they
                // cannot write into a non-boolean cell.
                EnableBoolean(false);

            }
            // Num and Dnum share the numpad. A type not listed falls to NormalMode without calling
            // UpdateDataGui.
            switch (_editDataType[row].ToString())
            {
                case "Bool":
                    _mode = GuiMode.SetBoolMode;
                    UpdateDataGui();
                    break;
                case "Num":
                    _mode = GuiMode.SetNumMode;
                    UpdateDataGui();
                    break;
                case "Dnum":
                    _mode = GuiMode.SetNumMode;
                    UpdateDataGui();
                    break;
                case "String":
                    _mode = GuiMode.SetStringMode;
                    UpdateDataGui();
                    break;

                default:
                    _mode = GuiMode.NormalMode;
                    break;
                        
            }
            
        }
        /// <summary>
        /// The event handler method for the Undo Menu Item event. 
        /// Restores the values the dialog was opened with.
        /// </summary>
        /// <param name="sender">_miUndo</param>
        /// <param name="e">eventArgs related to the Undo Menu Item event</param>
        private void OnUndoClick(object sender, EventArgs e)
        {
            // Reloads the text the dialog started from, or the text last written by OK, and
            // rebuilds every row. Edits made since then are lost. Any exception is swallowed, and
            // _valueChanged stays true in that case.
            try
            {
                if (_valueChanged)
                {
                    CurrentRapidData = SpotData.TagInfo;
                    this.ShowListViewItem(_selectedItem.Text, _recordDataName, _rapidDataTypeName);
                    _valueChanged = false;
                    _lvData.Refresh();
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// The event handler method for the True Menu Item event. 
        /// The selected item value is set to true
        /// </summary>
        /// <param name="sender">_miTrue</param>
        /// <param name="e">eventArgs related to the True Menu Item event</param>
        private void OnTrueClicked(object sender, EventArgs e)
        {
            // Writes the literal TRUE into the selected row's value cell and folds it into the
            // record text. This assumes a component row is selected.
            _valueChanged = true;
            _lvData.SelectedItem.SubItems[1].Text = "TRUE";
            UpdateListView(_lvData.SelectedItem);
            _lvData.Refresh();
        }
        /// <summary>
        /// The event handler method for the False Menu Item event. 
        /// The selected item value is set to false
        /// </summary>
        /// <param name="sender">_miFalse</param>
        /// <param name="e">eventArgs related to the False Menu Item event</param>
        private void OnFalseClicked(object sender, EventArgs e)
        {
            // Same as OnTrueClicked but with the literal FALSE.
            _valueChanged = true;
            _lvData.SelectedItem.SubItems[1].Text = "FALSE";
            UpdateListView(_lvData.SelectedItem);
            _lvData.Refresh();

        }
        /// <summary>
        /// Method that determine if the selected item has limits in terms
        /// of numbers used in the numpad
        /// </summary>
        private Boolean CheckLimits()
        {
            // Row texts carry the " :=" suffix that ShowListViewItem appends, so these labels
            // include it. This list has to match the branches in MinMaxValues, because a name
            // listed here without a branch there gets no limits.
            switch (_lvData.SelectedItem.Text)
            {
                case "tip_force :=":
                case "pre_close_time :=":
                case "pre_equ_time :=":
                case "prog_no :=":
                case "program_number :=":
                case "plate_thickness :=":
                case "plate_tolerance :=":
                case "weld_timeout :=":
                case "force_time :=":
                case "sim_time :=":
                case "release_dist :=":
                case "deflection_dist :=":
                case "sim_type :=":
                    return true;
                default:
                    return false;
            }         
            
        }
        /// <summary>
        /// Method determines max/min values for the numpad.
        /// </summary>
        private void MinMaxValues()
        {
            // Reads limit constants from the controller and parses their text with the invariant
            // culture, so a value such as 2000.5 parses the same on any locale. Min is 0 except
            // for weld_timeout and force_time, which read a minnum constant. Any lookup or parse
            // failure is swallowed, so the reused numpad keeps whatever Min and Max it already
            // had.
            RapidData limitData = null;
            try
            {
                if (String.Compare(_lvData.SelectedItem.Text, "tip_force :=") == 0)
                {
                    try
                    {
                        // tip_force first looks up MAX_TIP_FORCE. If that lookup throws, it tries
                        // MAX_TIP_FORCE_S instead.
                        limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_TIP_FORCE");
                    }
                    catch
                    {
                        limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_TIP_FORCE_S");
                    }
                        _numPad.Min = 0;
                        _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "pre_close_time :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_PRE_CLOSE_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "pre_equ_time :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_PRE_EQU_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "prog_no :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_PROG_NO");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "program_number :=") == 0)
                {
                    // program_number and sim_type read their limit directly with GetRapidData
                    // instead of SymbolSearch.
                    limitData = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "MAX_PROGRAM_NUMBER" });
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "plate_thickness :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_PLATE_THICK");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "plate_tolerance :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_PLATE_TOLER");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "weld_timeout :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "minnum", "MIN_WELD_TOUT");
                    _numPad.Min = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                    // The minimum handle is disposed before the variable is reused for the
                    // maximum, because finally disposes only the last handle.
                    if (limitData != null)
                        limitData.Dispose();
                    limitData = null;
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_WELD_TOUT");
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "force_time :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "minnum", "MIN_FORCE_T");
                    _numPad.Min = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                    if (limitData != null)
                        limitData.Dispose();
                    limitData = null;
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_FORCE_T");
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "sim_time :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_SIM_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (String.Compare(_lvData.SelectedItem.Text, "sim_type :=") == 0)
                {
                    limitData = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "MAX_SIM_TYPE" });
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (_lvData.SelectedItem.Text == "release_dist :=")
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_REL_DIST");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);

                }
                else if (String.Compare(_lvData.SelectedItem.Text, "deflection_dist :=") == 0)
                {
                    limitData = SymbolSearch.FindRapidData(_selectedTask, "maxnum", "MAX_DEFLECTION");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(limitData.Value.ToString(), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Disposes the last limit handle on both success and failure.
                if (limitData != null)
                {
                    limitData.Dispose();
                    limitData = null;
                }
            }
       }

        /// <summary>
        /// updates all items in the list view, except item 0. Item 0 represents the data type.
        /// </summary>
        private void UpdateListView(ListViewItem selectedListVItem)
        {
            try
            {
               
                // Works on the record text, not on the rows. It splits the text on commas, puts
                // the edited cell at position row minus one, and joins again with brackets. For
                // example, "[1,2,3]" with row 2 set to 5 gives ["1","5","3"], then "[1,5,3]". Rows
                // were built with the same split in ShowListViewItem, so row positions match split
                // positions.
                int index = selectedListVItem.Index - 1;
                string[] displayedData = CurrentRapidData.TrimStart('[').TrimEnd(']').Split(',');
                displayedData.SetValue(selectedListVItem.SubItems[1].Text, index);               
                StringBuilder updatedList = new StringBuilder();
                bool first = true;
                for (int i = 0; i < displayedData.GetLength(0); i++)
                {
                    // Writes a comma before every element except the first and an opening bracket
                    // before the first. A single component therefore becomes "[x]".
                    if ( !first)                    
                        updatedList.Append(',');
                    if ( first)
                    {
                        updatedList.Append('[');
                        updatedList.Append(displayedData[i]);
                        first = false;
                    }
                    else
                        updatedList.Append(displayedData[i]);
                   
                }
                updatedList.Append(']');
                // Updates the header row's value cell so it shows the rebuilt record.
                _lvData.Items[0].SubItems[1].Text = updatedList.ToString();

                // Stores the rebuilt text so ActionItem_Click writes it and later edits build on
                // it.
                CurrentRapidData = updatedList.ToString();
                updatedList = null;
            }
            catch (Exception)
            { }
            

        }
        /// <summary>
        /// The method prohibits changes if the module is write access
        /// protected.
        /// </summary>
        private void ShowListViewItem(string instanceName, ArrayList recordDataName, string rapidDataTypeName)
        {
            try
            {
                // Clears and rebuilds every row from CurrentRapidData. This is used both at
                // start-up and by Undo.
                _lvData.Items.Clear();
                _lvData.SuspendLayout();
                _lblModuleValue.Text = instanceName;

                ListViewItem mainLVItem = new ListViewItem();
                mainLVItem.Text = instanceName + ":";
                string rapidData = CurrentRapidData;
                mainLVItem.SubItems.Add(rapidData);
                mainLVItem.SubItems.Add(rapidDataTypeName);
                // The header row is disabled so it cannot be selected.
                mainLVItem.Enabled = false;
                _lvData.Items.Add(mainLVItem);

                // Splits the text the same way UpdateListView does, so row i+1 always holds split
                // element i.
                string[] displayedData = rapidData.TrimStart('[').TrimEnd(']').Split(',');
                for (int i = 0; i < displayedData.Length; i++)
                {
                    ListViewItem tempLvItem = new ListViewItem();
                    // Component rows can be edited only when the module allows writing.
                    tempLvItem.Enabled = _writeAccess;
                    tempLvItem.Text = recordDataName[i].ToString() + " :=";
                    tempLvItem.SubItems.Add(displayedData[i].ToString());

                    // The unit column is chosen by the record type name: simdata, gundata and
                    // spotdata use their own lookup, and any other name uses the force-data
                    // lookup.
                    if(string.Compare(rapidDataTypeName, "simdata") == 0)
                        tempLvItem.SubItems.Add(DataTypeDefinition.GetSimDataUnit(recordDataName[i].ToString()));
                    else if (string.Compare(rapidDataTypeName, "gundata") == 0)
                        tempLvItem.SubItems.Add(DataTypeDefinition.GetGunDataUnit(recordDataName[i].ToString()));
                    else if (string.Compare(rapidDataTypeName, "spotdata") == 0)
                        tempLvItem.SubItems.Add(DataTypeDefinition.GetSpotDataUnit(recordDataName[i].ToString()));
                    else
                        tempLvItem.SubItems.Add(DataTypeDefinition.GetForceDataUnit(recordDataName[i].ToString()));

                    _lvData.Items.Add(tempLvItem);

                }
               _lvData.Refresh();
               _lvData.ResumeLayout();
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Method shows the numpad, and hides it when mode changes.
        /// </summary>
        private void ShowNumpad()
        {
            // Shows the numpad in SetNumMode and hides it otherwise. The pad and its text box are
            // created on first use and then reused. The text box is placed over the value column
            // of the active row and pre-filled with the current cell text.
            if (_mode == GuiMode.SetNumMode)
            {
                if (_numPad == null)
                {
                    InitNumPad();
                }
                _numpadTextbox.Font = _lvData.Font;
                _numpadTextbox.Size = new Size(_lvData.Columns[1].Width, _active_listitem.Bounds.Height);
                _numpadTextbox.Location = new Point((_lvData.Columns[0].Width) + 1, _active_listitem.Bounds.Top + 125);
                _numpadTextbox.Text = _lvData.SelectedItem.SubItems[1].Text;

                _numPad.Target = _numpadTextbox;
                // Closed is hooked on every show and unhooked in the hide branch, so only one
                // handler is attached at a time.
                _numPad.Closed += new EventHandler(_numPad_Closed);
                // Limits and the sign key are reset to defaults first, because the pad is reused
                // from a previous edit.
                _numPad.DisplayLimits = false;
                _numPad.EnableSign = true;
                bool haveLimits = CheckLimits();
                if (haveLimits)
                {
                    MinMaxValues();
                    // The sign key is enabled only when the minimum is negative. With the usual
                    // Min of 0, negative numbers cannot be typed.
                    _numPad.EnableSign = (_numPad.Min < 0.0) ? true : false;
                    _numPad.DisplayLimits = true;
                    _numPad.LimitFont = TpsFont.Font8b;
                }
                _numPad.BringToFront();
                _numpadTextbox.BringToFront();
                _numpadTextbox.SelectAll();
                _numpadTextbox.Focus();
                _numPad.Visible = _numpadTextbox.Visible = true;
                // The list is disabled while the numpad is open so no other row can be activated;
                // the hide branch enables it again.
                _lvData.Enabled = false;
            }
            else //close numPad
            {
                if (_numPad != null)
                {
                    _numPad.Closed -= new EventHandler(_numPad_Closed);
                    _numpadTextbox.SendToBack();
                    _numPad.Visible = _numpadTextbox.Visible = false;
                    _lvData.Enabled = true;
                }
            }

        }
        /// <summary>
        /// Method shows the alphapad, and hides it when mode changes.
        /// </summary>
        private void ShowAlphapad()
        {
            // Opens the alphapad in SetStringMode and disposes it otherwise. Its Closed handler is
            // attached once, when the pad is created.
            if (_mode == GuiMode.SetStringMode)
            {
                if (_alphapad ==null)
                {
                    _alphapad = new AlphaPad();
                    _alphapad.Closed += new EventHandler(_alPad_Closed);
                }
                // Trim removes quotes from both ends, so a cell holding "abc" opens the pad with
                // abc.
                _alphapad.SelectedText = _lvData.SelectedItem.SubItems[1].Text.Trim(new char[] { '"' });
                _alphapad.ShowMe(this);   
            }
            else //closing alphapad
            {
                if (_alphapad != null)
                {
                    _alphapad.Closed -= new EventHandler(_alPad_Closed);
                    _alphapad.Dispose();
                    _alphapad = null;                    
                }
            }
        
        }
        /// <summary>
        /// Method intitalizes the needed variables to activate 
        /// and show numpad.
        /// </summary>
        private void InitNumPad()
        {
            // Creates the pad and its text box on the form itself, not on MainPanel, and sends
            // both to the back until ShowNumpad brings them forward. Failures are swallowed, which
            // leaves _numPad unset.
            try
            {
                _numPad = new TpsCtrlNumPadWrapper();
                _numpadTextbox = new TextBox();
                _numpadTextbox.TextAlign = HorizontalAlignment.Left;
                Controls.Add(_numPad);
                Controls.Add(_numpadTextbox);
                _numPad.SendToBack();
                _numpadTextbox.SendToBack();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Method updates the command bar menu items based on the
        /// current edit mode.
        /// </summary>
        private void UpdateCmdBar()
        {
            // TRUE and FALSE captions appear only in bool mode and are blanked in every other
            // mode.
            if (_mode == GuiMode.SetBoolMode)
            {
                _miTrue.Text = "TRUE";
                _miFalse.Text = "FALSE";
            }
            else
            {
                _miTrue.Text = string.Empty;
                _miFalse.Text = string.Empty;
            }

            // While the numpad is open, every menu item is disabled, and any other mode enables
            // them. The menu holds two or three items, so Math.Min keeps the loop within them. For
            // example, with write access the count is 3 and indexes 0 to 2 are set.
            for (int i = 0; i < Math.Min(Menu.MenuItems.Count, 4); ++i)
            {
                Menu.MenuItems[i].Enabled = (_mode == GuiMode.SetNumMode) ? false : true;
            }

            Refresh();
        }
        /// <summary>
        /// Enables or disables the TRUE and FALSE menu items
        /// </summary>
        private void EnableBoolean(bool enable)
        {
            _miTrue.Enabled = enable;
            _miFalse.Enabled = enable;
        }
        /// <summary>
        /// Method updates the dialog gui based on parameters such as 
        /// operating mode, simulation rapid running etc. 
        /// </summary>
        private void UpdateDataGui()
        {
            // Re-applies _mode to the whole dialog. ShowNumpad and ShowAlphapad each have both a
            // show and a hide branch, so calling both leaves at most one pad active. UpdateCmdBar
            // then sets the menu. Exceptions are swallowed, so a failed step leaves the rest of
            // the refresh undone.
            try
            {
                //update lableEdit
                if (_autoAppearance || !_writeAccess)
                    _lblEditValue.Text = string.Empty;
                else
                    _lblEditValue.Text = _tpsRm.GetString("SPOTDAT_TXT_TAPTOEDITVAL");

                // update button appearance of NumPad and Alphapad, shows one of them in correct mode.
                ShowNumpad();
                ShowAlphapad();
                UpdateCmdBar();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Returns if write access is allowed
        /// </summary>
        private bool _WriteAccess()
        {
            // Writing is refused when the module has any of the NoStepin, ProtectModule or
            // ReadOnly flags. If the task or module lookup throws, the method returns true. The
            // task and module handles are disposed on every path.
            Task task = null;
            Module module = null;
            try
            {
                task = SpotSystem.Controller.Rapid.GetTask(_selectedTask);
                module = task.GetModule(_moduleName);
                ModuleAttributes att = module.Attributes;
                // Each flag is tested with a mask, so the other attribute bits have no effect.
                if ((att & ModuleAttributes.NoStepin) == ModuleAttributes.NoStepin ||
                    (att & ModuleAttributes.ProtectModule) == ModuleAttributes.ProtectModule ||
                    (att & ModuleAttributes.ReadOnly) == ModuleAttributes.ReadOnly)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                return true;
            }
            finally
            {
                if (module != null)
                {
                    module.Dispose();
                }
                module = null;
                if (task != null)
                {
                    task.Dispose();
                }
                task = null;
            }
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Adds nothing to the base handler. Edits are not written, and TagInfo keeps its previous
        /// text.
        /// </summary>
        protected override void CancelItem_Click(object sender, EventArgs e)
        {
            
            base.CancelItem_Click(sender, e);
        }
        /// <summary>
        /// Parses the record text into a controller value with FillFromString and writes it, but
        /// only when something changed. On failure the error is shown and the method returns before
        /// the base handler, so the dialog stays open with the edits kept.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            Controller controller = SpotSystem.Controller;
            RapidData rapidData = null;
            try
            {
                if (_valueChanged)
                {
                    // TagInfo is updated once the controller write succeeds. Undo reloads from TagInfo,
                    // so after OK it restores the written values, not the ones the dialog opened
                    // with.
                    rapidData = controller.Rapid.GetRapidData(_selectedTask, _moduleName, _instanceName);
                    IRapidData data = rapidData.Value;
                    // For an array instance only element _index is read, filled and written back,
                    // and the other elements are left as they are.
                    if (rapidData.IsArray)
                    {
                        data = rapidData.ReadItem(_index);
                        data.FillFromString(CurrentRapidData);
                        rapidData.WriteItem(data, _index);
                    }
                    else
                    {
                        // For a scalar, the filled value is written by assigning it back to Value.
                        data.FillFromString(CurrentRapidData);
                        rapidData.Value = data;
                    }
                    SpotData.TagInfo = CurrentRapidData;
                   
                }
            }
            catch (System.Exception ex)
            {
                GTPUMessageBox.Show(this, null,
                    ex.Message,
                    _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
                // Returning here skips the base OK handler, so the dialog does not close.
                return;
            }
            finally
            {
                // The controller data handle is released whether the write succeeded or not.
                if (rapidData != null)
                {
                    rapidData.Dispose();
                }
                rapidData = null;
                controller = null;
            }


            // Switches to NormalMode before closing so any open pad is hidden or disposed first.
            _mode = GuiMode.NormalMode;
            UpdateDataGui();
            _lvData.Refresh();
            base.ActionItem_Click(sender, e);
        }
        /// <summary>
        /// Exceptions from the base closing logic are swallowed so closing continues.
        /// </summary>
        protected override void OnClosing(CancelEventArgs ce)
        {
            try
            {
                base.OnClosing(ce);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Runs only once, guarded by IsDisposed. Unsubscribing comes first so no global-state
        /// event can Invoke onto the form while it is being torn down. Each handler is detached
        /// before its control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    // Free the owned resources only when called by
                    // the user (not by the garbage collector).
                    if (disposing)
                    {
                        this.UnSubscribe();
                        
                        if (_lblEditValue != null)
                        {
                            _lblEditValue.Dispose();
                            _lblEditValue = null;
                        }
                        if (_lblModule != null)
                        {
                            _lblModule.Dispose();
                            _lblModule = null;
                        }
                        if (_lblModuleValue != null)
                        {
                            _lblModuleValue.Dispose();
                            _lblModuleValue = null;
                        }
                        if (_numPad != null)
                        {
                            _numPad.Closed -= new EventHandler(_numPad_Closed);
                            _numPad.Dispose();
                            _numPad = null;
                        }
                        if (_alphapad != null)
                        {
                            _alphapad.Closed -= new EventHandler(_alPad_Closed);
                            _alphapad.Dispose();
                            _alphapad = null;
                            
                        }
                        if (_numpadTextbox != null)
                        {
                            _numpadTextbox.Dispose();
                            _numpadTextbox = null;
                        }
                        if (_lvData != null)
                        {
                            // The columns are disposed one by one before the list view itself.
                            _lvData.ItemActivate -= new EventHandler(_lvData_ItemActivate);
                            // Free the columns in ListView widget
                            for (int i = 0; i < _lvData.Columns.Count; i++)
                            {
                                if ((_lvData.Columns[i] != null) && (_lvData.Columns[i] != null))
                                {
                                    _lvData.Columns[i].Dispose();
                                }
                            }
                            _lvData.Dispose();
                            _lvData = null;

                        }

                        _clmData = null;
                        _clmCurrent = null;
                        _clmUnit = null;                    

                        if (_selectedItem != null)
                        {
                            // The dialog disposes the ListViewItem passed to its constructor, so
                            // the caller must not use that item afterwards.
                            _selectedItem.Dispose();
                            _selectedItem = null;
                        }
                        if (_miTrue != null)
                        {
                            _miTrue.Click -= new EventHandler(OnTrueClicked);
                            _miTrue.Dispose();
                            _miTrue = null;
                        }
                        if (_miFalse != null)
                        {
                            _miFalse.Click -= new EventHandler(OnFalseClicked);
                            _miFalse.Dispose();
                            _miFalse = null;
                        }
                        if (_miUndo != null)
                        {
                            _miUndo.Click -= new EventHandler(OnUndoClick);
                            _miUndo.Dispose();
                            _miUndo = null;
                        }
                        if (_mainMenu != null)
                        {
                            _mainMenu.Dispose();
                            _mainMenu = null;
                        }
                        _selectedTask = null;
                        _moduleName = null;
                        _changedRapidValues = null;                       
                        _rapidDataTypeName = null;                        
                        _instanceName = null;
                        
                        if (_recordDataName != null)
                        {
                            // These are the same ArrayList objects the caller passed in, so
                            // clearing them also empties the caller's lists.
                            _recordDataName.Clear();
                            _recordDataName = null;
                        }
                        if (_editDataType != null)
                        {
                            _editDataType.Clear();
                            _editDataType = null;
                        }
                        _spotSystem = null;
                        _tpsRm = null;
                    }
                    // The base class is disposed for both the disposing and the finalizer path.
                    base.Dispose(disposing);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion Event Handlers
    }
}
