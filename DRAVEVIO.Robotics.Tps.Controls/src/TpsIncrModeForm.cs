/*
 * Lets the user pick the jogging increment (none, small, medium, large or user-defined) for the
 * active mechanical unit, and shows that increment's step sizes in a list. For the user-defined
 * increment, the user can also edit one step through a numpad. The constructor builds the
 * controls, marks the active mode button with a connection line, fills the list when in Normal
 * mode and subscribes to jogging events. Clicking a mode button writes Jogging.ActiveIncrement and
 * refreshes the form. Jogging events are marshalled onto the form's thread with Invoke and trigger
 * the same refresh. Activating a list row switches to SetNumMode, and closing the numpad writes
 * the value to the controller and returns to NormalMode; _mode, _active_listitem, _prevCtrl and
 * the buttons' connection line colours are the state these paths share.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
    using System.Drawing;
	using System.Windows.Forms;
    using System.Text;
    using System.Reflection;
    using System.Resources;
    using System.Globalization;
    
	using DRAVEVIO.Robotics.Dcl;
    using static DRAVEVIO.Robotics.Dcl.Jogging;
	using static DRAVEVIO.Robotics.Dcl.Controller;
	using DRAVEVIO.Robotics.Dcl.Motion;
    using DRAVEVIO.Robotics.Controllers.MotionDomain;
    using DRAVEVIO.Robotics.Dcl.Base;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Settings;
	using DRAVEVIO.Robotics.Dcl.Cfg;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
    using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
    using TextBox = System.Windows.Forms.TextBox;

	/// <summary>
	/// Quick set - incremental mode form.
	/// </summary>
	internal class TpsIncrModeForm : TpsQuickSetBase
	{
        /// <summary>
        /// Two display states: NormalMode shows the step-size list, while SetNumMode cuts the list
        /// to one row and overlays the textbox, the numpad and the limits group box so that one
        /// user-defined step can be edited.
        /// </summary>
        private enum GuiMode
        {
            NormalMode,
            SetNumMode
        }

        /// <summary>
        /// Created in the constructor and released in Dispose.
        /// </summary>
        private Cfg _dclCfg = null;

        /// <summary>
        /// Filled by GetUASInfo from the "UASViewLevel"/"level" system setting. It is compared with
        /// UASViewLevelTypes.Basic to decide whether rows may be edited, and stays empty until
        /// GetUASInfo first runs.
        /// </summary>
        private string _uasViewLevel = string.Empty;

        private TpsResourceManager _tpsRM = null;
		
		/// <summary>
		/// Button whose connection line was drawn last; it is handed to _DrawLineAndErasePrev so
		/// its line is painted white before the new one is drawn. It is null at construction, so
		/// the first draw erases nothing.
		/// </summary>
		private TpsCtrlPicButtonEx 	_prevCtrl;
        /// <summary>
        /// Jogging object supplied by the caller; it is both the source and the target of
        /// ActiveIncrement. Its events are attached in the constructor and detached in Dispose,
        /// after which it is set to null, and the marshalled handlers test for that null.
        /// </summary>
        private Jogging _dclJogging;
        /// <summary>
        /// The five mode buttons each carry their IncrementalModeType in Tag, which the click
        /// handler casts back.
        /// </summary>
        private TpsCtrlPicButtonEx _cmdNoIncr;
        private TpsCtrlPicButtonEx _cmdSmall;
        private TpsCtrlPicButtonEx _cmdMedium;
        private TpsCtrlPicButtonEx _cmdLarge;
        private TpsCtrlPicButtonEx _cmdUserDef;
        /// <summary>
        /// Rows are tagged with the strings INCAXIS, INCLINEAR, INCREORIENT, INCAXISREV or
        /// INCAXISPRIS, which _updateLimits and _numpad_Closed switch on.
        /// </summary>
        private ListView _listView;

        /// <summary>
        /// Set by _UpdateGui and _UpdateNumpad. _OnItemClick ignores activations while this is
        /// SetNumMode, and _numpad_Closed writes a value only while it is SetNumMode.
        /// </summary>
        private GuiMode _mode = GuiMode.NormalMode;
        /// <summary>
        /// While editing, its Target is _numpadTextbox. Its Closed event is attached on entering
        /// SetNumMode and detached on leaving it.
        /// </summary>
        private TpsCtrlNumPadWrapper _numpad;
        /// <summary>
        /// Textbox laid over the value column of the single row left during editing.
        /// </summary>
        private TextBox _numpadTextbox;
        /// <summary>
        /// Label under the list that shows either the edit hint or the no-values error text.
        /// </summary>
        private Label _userIncrDescrLbl;
        /// <summary>
        /// Holds the min/max limit labels and is shown beside the numpad only while editing.
        /// </summary>
        private GroupBox _groupBox;
        private Label _lblMinVal;
        private Label _lblMaxVal;
        /// <summary>
        /// Row being edited, taken from the list selection in _OnItemClick. Its Bounds place the
        /// textbox and its Tag chooses the limits and the step kind; after a successful write it is
        /// reset to the first list item.
        /// </summary>
        private ListViewItem _active_listitem;
        /// <summary>
        /// Result of CheckUASRights("UAS_CFG_WRITE"). Editing is allowed when this is non-null or
        /// the view level is not Basic, and the value only changes when GetUASInfo runs.
        /// </summary>
        private Grant _grantCfgProp = null;

		/// <summary>
		/// Constructor.
		/// </summary>
        public TpsIncrModeForm(Jogging dclJogging, TpsQuickSetBase.TpsQuickFormModes mode, TpsQuickBarInfo qBarInfo)
            : base(mode, qBarInfo)
		{
			// Order matters here: the resource manager and the jogging object must be set before
			// the controls are built, because building reads strings and ActiveMechUnit.Name. The
			// controls must exist before the line is drawn and the list is filled.
			try
			{
                _tpsRM = new TpsResourceManager();
                _dclJogging = dclJogging;
                _dclCfg = new Cfg();

                // Create and initialize controls.
                _createControlsAndAdjustDerived();

                // Init form
                Init();

                // Draw line between buttons.
				_DrawLineAndErasePrev(_prevCtrl, _GetActiveButton());

                // In the non-Normal quick form mode the list is not filled here;
                // OnHalfOrDoubleClick fills it once the form is switched to Normal.
                if (Mode == TpsQuickFormModes.Normal)
                {
                    // Update gui.
                    _UpdateGui(GuiMode.NormalMode);
                }

                // Get UAS info
                GetUASInfo();

                // Attach event handlers to catch mode changes done in other Taf app's.
                _dclJogging.IncrementalModeTypeChanged += new EventHandler(Jogging_IncrementalModeChange);
                // Each of these handlers forwards through Control.Invoke to an underscore-prefixed
                // twin that does the work on the form's thread.
                _dclJogging.ActiveMechUnitDataChanged += new MechUnitDataEventHandler(this.Jogging_ActiveMechUnitDataChanged);
                _dclJogging.ActiveMechUnitChanged += new EventHandler(this.Jogging_ActiveMechUnitChanged);
			}
            catch(GeneralException ge)
            {
                // A GeneralException goes to ReThrowException and any other exception goes to
                // GenerateException; the same two-branch pattern recurs in many methods below.
                ExceptionHelp.ReThrowException(this, "TpsIncrModeForm", ge);
            }
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "TpsIncrModeForm", e);
			}
		}

        /// <summary>
        /// Clean up!
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check keeps a second Dispose call from touching controls and the
                // jogging object again.
                if (!IsDisposed)
                {
                    // Controls and event subscriptions are released only on an explicit dispose;
                    // base.Dispose runs in both cases.
                    if (disposing)
                    {
                        DclConsole.WriteLine("[TpsIncrModeForm]::Dispose !!!");

                        // Cleanup!
                        // Clean up - Controls
                        if (_listView != null) _listView.Dispose();
                        _listView = null;

                        if (_cmdNoIncr != null) _cmdNoIncr.Dispose();
                        _cmdNoIncr = null;

                        if (_cmdSmall != null) _cmdSmall.Dispose();
                        _cmdSmall = null;

                        if (_cmdMedium != null) _cmdMedium.Dispose();
                        _cmdMedium = null;

                        if (_cmdLarge != null) _cmdLarge.Dispose();
                        _cmdLarge = null;

                        if (_cmdUserDef != null) _cmdUserDef.Dispose();
                        _cmdUserDef = null;

                        if (_dclCfg != null) _dclCfg.Dispose();
                        _dclCfg = null;

                        if (_numpadTextbox != null) _numpadTextbox.Dispose();
                        _numpadTextbox = null;

                        if (_numpad != null) _numpad.Dispose();
                        _numpad = null;

                        if (_userIncrDescrLbl != null) _userIncrDescrLbl.Dispose();
                        _userIncrDescrLbl = null;

                        if (_numpadTextbox != null) _numpadTextbox.Dispose();
                        _numpadTextbox = null;

                        if (_groupBox != null) _groupBox.Dispose();
                        _groupBox = null;

                        // Detach handlers
                        _dclJogging.IncrementalModeTypeChanged -= new EventHandler(Jogging_IncrementalModeChange);
                        // Removal with new delegate instances works because delegates compare
                        // equal by target and method. It must happen before _dclJogging is set to
                        // null, or the jogging object would keep references to this form and call
                        // its handlers after disposal.
                        _dclJogging.ActiveMechUnitDataChanged -= new MechUnitDataEventHandler(this.Jogging_ActiveMechUnitDataChanged);
                        _dclJogging.ActiveMechUnitChanged -= new EventHandler(this.Jogging_ActiveMechUnitChanged);

                        // The marshalled handlers test _dclJogging for null, so events that were
                        // already queued do nothing once it is cleared here.
                        _dclJogging = null;
                    }
                    base.Dispose(disposing);

                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Records the mode and refreshes the left caption with the active unit's name. In
        /// NormalMode it also rebuilds the list and re-reads the rights; it then shows or hides the
        /// numpad to match the mode.
        /// </summary>
        private void _UpdateGui(GuiMode mode)
        {
            try
            {
                _mode = mode;

                // Update caption
                LeftCaption = _tpsRM.GetString("QUICKSE_TXT_INCMECHUNIT") + _dclJogging.ActiveMechUnit.Name;

                if (mode != GuiMode.SetNumMode)
                {
                    _loadListView();
                    GetUASInfo();
                    // This is the inverse of the test in _OnItemClick: a user who may not edit
                    // gets a blank hint label. The test does not look at the row count, so it also
                    // blanks the error text set for an empty list.
                    if (_grantCfgProp == null && _uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                    {
                        _userIncrDescrLbl.Text = string.Empty;
                    }
                }

                // Update numpad and its textbox.
                _UpdateNumpad(mode);

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateGui", e);
            }
        }

        /// <summary>
        /// SetNumMode places and shows the edit controls and disables the list; any other mode
        /// hides them again and re-enables the list.
        /// </summary>
        private void _UpdateNumpad(GuiMode mode)
        {
            try
            {
                _mode = mode;

                if (mode == GuiMode.SetNumMode)
                {
                    _numpadTextbox.Font = _listView.Font;
                    // The textbox is as wide as the value column and 4 pixels shorter than the row
                    // being edited.
                    _numpadTextbox.Size = new Size(_listView.Columns[1].Width, _active_listitem.Bounds.Height - 4);
                    // The position assumes the edited row is the last row. X is the first column's
                    // width plus 16. Y is the list's bottom minus one row: with one 32-pixel row
                    // the list is 60 high, so Y = TopBorderOffset + 60 + 4 - 32 = TopBorderOffset
                    // + 32.
                    _numpadTextbox.Location = new Point(_listView.Columns[0].Width + 16, _listView.Height + TopBorderOffset + 4 - _active_listitem.Bounds.Height);
                    _numpad.Target = _numpadTextbox;
                    _numpadTextbox.Text = _active_listitem.SubItems[1].Text;
                    // _OnItemClick only enters here when _mode is not already SetNumMode, so the
                    // handler is attached once per editing session and removed in the else branch.
                    _numpad.Closed += new EventHandler(_numpad_Closed);
                    _numpad.Visible = _numpadTextbox.Visible = _groupBox.Visible = true;
                    _numpad.BringToFront();
                    _groupBox.BringToFront();
                    _numpadTextbox.SelectAll();
                    _numpadTextbox.BringToFront();
                    _numpadTextbox.Focus();
                    // Disabling the list blocks further row activations until the numpad closes.
                    _listView.Enabled = false;

                }
                else
                {
                    // _numpad is set to null in Dispose; this guard keeps a late call from
                    // throwing there.
                    if (_numpad != null)
                    {
                        // Removing a handler that is not attached is harmless, so this branch can
                        // run on every NormalMode refresh.
                        _numpad.Closed -= new EventHandler(_numpad_Closed);
                        _numpad.Visible = _numpadTextbox.Visible = _groupBox.Visible = false;
                        _numpad.SendToBack();
                        _numpadTextbox.SendToBack();
                        _groupBox.SendToBack();
                        _listView.Enabled = true;

                    }

                }

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateNumpad", e);

            }
        }


        /// <summary>
        /// Builds all five candidate rows. It adds only the rows that suit the active unit's type
        /// and whose value string ended up non-empty, then sizes the list and places the hint or
        /// error label.
        /// </summary>
        private void _loadListView()
        {
            try
            {
                // Clear items and option sets
                _listView.Items.Clear();
                // Selection highlighting is turned back on further down only for the editable
                // user-defined case.
                _listView.ShowSelection = false;

                _userIncrDescrLbl.Visible = false;
                _userIncrDescrLbl.SendToBack();

                // Layout is suspended while rows are added and resumed once, after all rows and
                // the height are set.
                _listView.SuspendLayout();

                ListViewItem tmpItem;
                ListViewItem tmpItem2;
                ListViewItem tmpItem3;
                ListViewItem tmpItem4;
                ListViewItem tmpItem5;

                // ImageIndex follows the order of images added to SmallImageList: 0 is the axis
                // image, 1 linear and 2 reorient. The rev and pris rows reuse image 0.
                tmpItem = new ListViewItem(_tpsRM.GetString("QUICKSE_TXT_INCAXIS"));
                tmpItem.ImageIndex = 0;
                tmpItem.Tag = "INCAXIS";

                tmpItem2 = new ListViewItem(_tpsRM.GetString("QUICKSE_TXT_INCLINEAR"));
                tmpItem2.ImageIndex = 1;
                tmpItem2.Tag = "INCLINEAR";

                tmpItem3 = new ListViewItem(_tpsRM.GetString("QUICKSE_TXT_INCREORIENT"));
                tmpItem3.ImageIndex = 2;
                tmpItem3.Tag = "INCREORIENT";

                tmpItem4 = new ListViewItem(_tpsRM.GetString("QUICKSE_TXT_INCAXISREV"));
                tmpItem4.ImageIndex = 0;
                tmpItem4.Tag = "INCAXISREV";

                tmpItem5 = new ListViewItem(_tpsRM.GetString("QUICKSE_TXT_INCAXISPRIS"));
                tmpItem5.ImageIndex = 0;
                tmpItem5.Tag = "INCAXISPRIS";

                // An empty string means "no value", and such a row is left out. An ActiveIncrement
                // that no case below handles therefore produces an empty list and the error label.
                string wrkAxisStep = string.Empty;
                string wrkLinStep = string.Empty;
                string wrkReorStep = string.Empty;
                string wrkAxisRevStep = string.Empty;
                string wrkAxisPrisStep = string.Empty;
                switch (_dclJogging.ActiveIncrement)
                {
                    // The user-defined steps are read from the controller through a temporary
                    // MechUnit, which the finally block disposes even when a read throws.
                    case IncrementalModeType.UserDef:
                        MechUnit mechUnit = new MechUnit(_dclJogging.ActiveMechUnit);
                        try
                        {
                            try
                            {
                                // Retrieeve the incremental setting for Axis, Linear,
                                // and Reorient from the system
                                double wrkVal = mechUnit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Axis);

                                // "N5" with invariant culture gives five decimals and comma
                                // grouping; for example 0.0025 becomes "0.00250" and 1234.5
                                // becomes "1,234.50000". The axis value is also used for the rev
                                // and pris rows.
                                wrkAxisStep = wrkVal.ToString("N5", CultureInfo.InvariantCulture);
                                wrkAxisRevStep = wrkAxisStep;
                                wrkAxisPrisStep = wrkAxisStep;
                            }
                            catch (GeneralException ge)
                            {
                                // An HResult equal to this constant is swallowed, which leaves the
                                // string empty and so drops the row. Any other GeneralException
                                // goes to ReThrowException.
                                const int AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED = -1073437691;
                                if (ge.HResult != AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED)
                                {
                                    // Catch GeneralException, only show exception at other
                                    // robApi errors.
                                    ExceptionHelp.ReThrowException(this, String.Format("GetUserDefINcStepSize of Axis for mechanical unit", mechUnit.MechUnitInfo.Name), ge);
                                }
                            }
                            // Linear and reorient steps are read only for units of type Robot;
                            // other units can show only the axis-based rows.
                            if (mechUnit.MechUnitInfo.Type.Equals(MechanicalUnitType.Robot))
                            {

                                try
                                {
                                    double wrkVal = mechUnit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Linear);
                                    // Unit must be mm for presentation
                                    wrkLinStep = (wrkVal * 1000).ToString("N5", CultureInfo.InvariantCulture);
                                }
                                catch (GeneralException ge)
                                {
                                    // Same handling as for the axis step: the listed HResult
                                    // leaves the linear row out.
                                    const int AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED = -1073437691;
                                    if (ge.HResult != AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED)
                                    {
                                        // Catch GeneralException, only show exception at other
                                        // robApi errors.
                                        ExceptionHelp.ReThrowException(this, String.Format("GetUserDefINcStepSize of Linear for mechanical unit", mechUnit.MechUnitInfo.Name), ge);
                                    }
                                }

                                try
                                {
                                    double wrkVal = mechUnit.GetUserDefIncStepSize(UserDefIncStepSizeMode.Reorient);
                                    // No scaling is applied to the reorient step, so it is shown
                                    // as the controller returns it.
                                    wrkReorStep = wrkVal.ToString("N5", CultureInfo.InvariantCulture);
                                }
                                catch (GeneralException ge)
                                {
                                    const int AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED = -1073437691;
                                    if (ge.HResult != AUTOJOGADJUSTBASE_HR_USERINC_NOT_SUPPORTED)
                                    {
                                        // Catch GeneralException, only show exception at other
                                        // robApi errors.
                                        ExceptionHelp.ReThrowException(this, String.Format("GetUserDefINcStepSize of Reorient for mechanical unit", mechUnit.MechUnitInfo.Name), ge);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            mechUnit.Dispose();
                        }
                        break;
                    case IncrementalModeType.None:
                        // The predefined step sets come straight from the jogging object. Linear
                        // steps are multiplied by 1000 like the user-defined one, and values are
                        // not rounded, so 0.0005 shows as "0.5".
                        wrkAxisStep = _dclJogging.NoneIncrStep.AxisStep.ToString();
                        wrkLinStep = (_dclJogging.NoneIncrStep.LinearStep * 1000).ToString();
                        wrkReorStep = _dclJogging.NoneIncrStep.ReorientStep.ToString();
                        wrkAxisRevStep = _dclJogging.NoneIncrStep.AxisRevStep.ToString();
                        wrkAxisPrisStep = _dclJogging.NoneIncrStep.AxisPrisStep.ToString();
                        break;
                    case IncrementalModeType.Small:
                        wrkAxisStep = _dclJogging.SmallIncrStep.AxisStep.ToString(CultureInfo.InvariantCulture);
                        wrkLinStep = (_dclJogging.SmallIncrStep.LinearStep * 1000).ToString(CultureInfo.InvariantCulture);
                        wrkReorStep = _dclJogging.SmallIncrStep.ReorientStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisRevStep = _dclJogging.SmallIncrStep.AxisRevStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisPrisStep = _dclJogging.SmallIncrStep.AxisPrisStep.ToString(CultureInfo.InvariantCulture);
                        break;
                    case IncrementalModeType.Medium:
                        wrkAxisStep = _dclJogging.MediumIncrStep.AxisStep.ToString(CultureInfo.InvariantCulture);
                        wrkLinStep = (_dclJogging.MediumIncrStep.LinearStep * 1000).ToString(CultureInfo.InvariantCulture);
                        wrkReorStep = _dclJogging.MediumIncrStep.ReorientStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisRevStep = _dclJogging.MediumIncrStep.AxisRevStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisPrisStep = _dclJogging.MediumIncrStep.AxisPrisStep.ToString(CultureInfo.InvariantCulture);
                        break;
                    case IncrementalModeType.Large:
                        wrkAxisStep = _dclJogging.LargeIncrStep.AxisStep.ToString(CultureInfo.InvariantCulture);
                        wrkLinStep = (_dclJogging.LargeIncrStep.LinearStep * 1000).ToString(CultureInfo.InvariantCulture);
                        wrkReorStep = _dclJogging.LargeIncrStep.ReorientStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisRevStep = _dclJogging.LargeIncrStep.AxisRevStep.ToString(CultureInfo.InvariantCulture);
                        wrkAxisPrisStep = _dclJogging.LargeIncrStep.AxisPrisStep.ToString(CultureInfo.InvariantCulture);
                        break;
                }
                // Rev and Pris units show the rev and pris rows; every other unit type shows the
                // axis, linear and reorient rows.
                switch (_dclJogging.ActiveMechUnit.Type)
                {
                    case MechanicalUnitType.Rev:
                    case MechanicalUnitType.Pris:
                        if (!wrkAxisRevStep.Equals(string.Empty))
                        {
                            tmpItem4.SubItems.Add(wrkAxisRevStep);
                            tmpItem4.SubItems.Add("(rad)");
                            _listView.Items.Add(tmpItem4);
                        }
                        if (!wrkAxisPrisStep.Equals(string.Empty))
                        {
                            tmpItem5.SubItems.Add(wrkAxisPrisStep);
                            tmpItem5.SubItems.Add("(rad)");
                            _listView.Items.Add(tmpItem5);
                        }

                        break;
                    default:

                        if (!wrkAxisStep.Equals(string.Empty))
                        {
                            tmpItem.SubItems.Add(wrkAxisStep);
                            tmpItem.SubItems.Add("(rad)");
                            _listView.Items.Add(tmpItem);
                        }
                        if (!wrkLinStep.Equals(string.Empty))
                        {
                            tmpItem2.SubItems.Add(wrkLinStep);
                            tmpItem2.SubItems.Add("(mm)");
                            _listView.Items.Add(tmpItem2);
                        }
                        if (!wrkReorStep.Equals(string.Empty))
                        {
                            tmpItem3.SubItems.Add(wrkReorStep);
                            tmpItem3.SubItems.Add("(rad)");
                            _listView.Items.Add(tmpItem3);
                        }

                        break;
                }

                // Each row takes 32 pixels plus 28 for the header; for example 3 rows give 124 and
                // 0 rows give 28.
                _listView.Height = _listView.Items.Count * 32 + 28;

                // An empty list shows the error text 8 pixels below the list, at the same offset
                // the label was created with.
                if (_listView.Items.Count == 0)
                {
                    _userIncrDescrLbl.Text = _tpsRM.GetString("QUICKSE_TXT_INCDESCERR");
                    _userIncrDescrLbl.Visible = true;
                    _userIncrDescrLbl.Location = new Point(8, TopBorderOffset + 5 + _listView.Height + 8);
                    _userIncrDescrLbl.BringToFront();
                }
                else if (_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Pris)
                {
                    if (_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Rev &&
                        _dclJogging.ActiveIncrement == IncrementalModeType.UserDef)
                    {
                        _listView.ShowSelection = true;
                        _userIncrDescrLbl.Text = _tpsRM.GetString("QUICKSE_TXT_INCDESC");
                        _userIncrDescrLbl.Visible = true;
                        _userIncrDescrLbl.Location = new Point(8, TopBorderOffset + 5 + _listView.Height + 8);
                        _userIncrDescrLbl.BringToFront();
                    }
                }

                // Layout is resumed and the list repainted on every successful path, including the
                // empty one.
                _listView.ResumeLayout();

                _listView.Invalidate();

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_loadListView", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_loadListView", e);
            }
        }

        /// <summary>
		/// Draw a line between any current and previous button.
		/// </summary>
		private void _DrawLineAndErasePrev(TpsCtrlPicButtonEx ctrlPrev, TpsCtrlPicButtonEx ctrlCur)
		{
			// Painting the previous button's line white erases it, and the current one is drawn in
			// BorderColor. That colour is also the marker GetCurrentButton reads, so exactly one
			// button should hold it. If both arguments are the same button, its line is erased and
			// then drawn again.
			try
			{
                // Erase any previous line.
				if (ctrlPrev != null)
				{
					ctrlPrev.ConnectionLineColor = Color.White;
					_ConnectButton(ctrlPrev, Color.White);
				}

                // Draw line for all buttons in the set, from above->down all the buttons
                // connect in one point on the right side of the GUI.
				if (ctrlCur != null)
				{
					ctrlCur.ConnectionLineColor = BorderColor;
					_ConnectButton(ctrlCur, BorderColor);
				}

                // Redraw the border because we have been erasing parts of it...
				DrawBorderHole();

			}
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_DrawLineAndErasePrev", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_DrawLineAndErasePrev", e);
            }
		}

        /// <summary>
        ///  Connect a button to the border.
        /// </summary>
		private void _ConnectButton(TpsCtrlPicButtonEx btn, Color color)
		{
            // Draws a four-point polyline that runs from the button's connect point to the form's
            // right edge at the quick bar's connect height.
            try
            {
                // Generate line points.
                Point[] linePoints;
                Point p1, p2, p3, p4;

                // First, calculate points that react to our widht and height.
                p1 = btn.ConnectionLineConnectPoint;
                // With Width 640, RightBorderOffset 10, a connect point (200,50) and QBarConnectY
                // 300, the points are (200,50), (630,50), (630,300) and (640,300).
                p2 = new Point(Width - RightBorderOffset, p1.Y);
                p3 = new Point(p2.X, _tpsQuickBarInfo.QBarConnectY);
                p4 = new Point(Width, p3.Y);

                // Set array of points.
                linePoints = new Point[4] { p1, p2, p3, p4 };

                // Draw line.
                btn.ConnectionLineColor = color;
                // The line colour is stored on the button before drawing, so erasing (White) and
                // marking (BorderColor) update the marker as well.
                DrawLine(color, linePoints);

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_ConnectButton", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_ConnectButton", e);
            }
		}

        /// <summary>
        /// Return the active button.
        /// </summary>
        private TpsCtrlPicButtonEx _GetActiveButton()
        {
            // Maps ActiveIncrement to its button. None, and any value with no case, falls back to
            // _cmdNoIncr.
            TpsCtrlPicButtonEx Result;
            try
            {
                Result = _cmdNoIncr;

                switch(_dclJogging.ActiveIncrement)
                {
                    case IncrementalModeType.Small:
                        Result = _cmdSmall;
                        break;
                    case IncrementalModeType.Medium:
                        Result = _cmdMedium;
                        break;
                    case IncrementalModeType.Large:
                        Result = _cmdLarge;
                        break;
                    case IncrementalModeType.UserDef:
                        Result = _cmdUserDef;
                        break;
                }
                return Result;
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_GetActiveButton", ge);
                // Rethrowing after the helper keeps every path either returning or throwing, as C#
                // requires of a method with a return value.
                throw;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_GetActiveButton", e);
                throw;
            }
        }

		/// <summary>
		/// Create and initialize controls.
		/// </summary>
		private void _createControlsAndAdjustDerived()
		{
            try
            {
				// Despite its name, horizontalSpacing is the 8-pixel vertical gap between the
				// stacked buttons.
				int horizontalSpacing = 8;

				int buttonStartY = TopBorderOffset + 5;
				/*
				 * No increment button
				 */
				_cmdNoIncr = new TpsCtrlPicButtonEx();
				_cmdNoIncr.UpImage   = _tpsRM.GetImage("TpsQuickSetIncrNo.gif");
				// The height of the no-increment image sets the pitch for all five buttons, which
				// sit at buttonStartY + n * (height + 8). With a 40-pixel image the offsets are 0,
				// 48, 96, 144 and 192.
				int wButtonHeight	 = _cmdNoIncr.UpImage.Height;
				_cmdNoIncr.DownImage =_tpsRM.GetImage("TpsQuickSetIncrNoSel.gif");
				_cmdNoIncr.Text      = _tpsRM.GetString("QUICKSE_TXT_NOINC");

                // Each button is centred in a 250-pixel column; a 120-pixel-wide button gets X =
                // 65.
                _cmdNoIncr.Location = new Point((250 - _cmdNoIncr.Width) / 2, buttonStartY);
                _cmdNoIncr.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CenterOverImage;
                _cmdNoIncr.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.RightOverTextCenter;
				_cmdNoIncr.ConnectionLineWidth = BorderWidth;
				// Every button starts with the back colour, so no button counts as current until a
				// line is drawn in BorderColor.
				_cmdNoIncr.ConnectionLineColor = this.BackColor;
                _cmdNoIncr.Click += new EventHandler(this._OnIncrModeButtonsClick);
				// The click handler casts this Tag back to IncrementalModeType and writes it to
				// the jogging object.
				_cmdNoIncr.Tag = IncrementalModeType.None;
                AnchorRightAdd(_cmdNoIncr);

				Controls.Add(_cmdNoIncr);
				

				/*
				 * Small button
				 */
				_cmdSmall = new TpsCtrlPicButtonEx();
				_cmdSmall.UpImage = _tpsRM.GetImage("TpsQuickSetIncrSmallUp.gif");
				_cmdSmall.DownImage = _tpsRM.GetImage("TpsQuickSetIncrSmallDown.gif");
				_cmdSmall.Text            = _tpsRM.GetString("QUICKSE_TXT_SMALLINC");

				_cmdSmall.Location 	    = new Point((250 - _cmdSmall.Width) / 2, buttonStartY + wButtonHeight + horizontalSpacing);
				_cmdSmall.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CenterOverImage;
                _cmdSmall.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.RightOverTextCenter;
				_cmdSmall.ConnectionLineWidth = BorderWidth;
				_cmdSmall.ConnectionLineColor = this.BackColor;
                _cmdSmall.Click += new EventHandler(this._OnIncrModeButtonsClick);
				_cmdSmall.Tag = IncrementalModeType.Small;
                AnchorRightAdd(_cmdSmall);

				Controls.Add(_cmdSmall);

				/*
				 * Medium button
				 */
				_cmdMedium = new TpsCtrlPicButtonEx();
				_cmdMedium.UpImage = _tpsRM.GetImage("TpsQuickSetIncrMediumUp.gif");
				_cmdMedium.DownImage = _tpsRM.GetImage("TpsQuickSetIncrMediumDown.gif");
				_cmdMedium.Text = _tpsRM.GetString("QUICKSE_TXT_MEDIUMINC");

                _cmdMedium.Location    = new Point((250 - _cmdMedium.Width) / 2, buttonStartY + 2 * wButtonHeight + 2 * horizontalSpacing);
				_cmdMedium.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CenterOverImage;
                _cmdMedium.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.RightOverTextCenter;
				_cmdMedium.ConnectionLineWidth	= BorderWidth;
				_cmdMedium.ConnectionLineColor = this.BackColor;
                _cmdMedium.Click += new EventHandler(this._OnIncrModeButtonsClick);
				_cmdMedium.Tag = IncrementalModeType.Medium;
                AnchorRightAdd(_cmdMedium);

				Controls.Add(_cmdMedium);

				/*
				 * Large button
				 */
				_cmdLarge = new TpsCtrlPicButtonEx();
				_cmdLarge.UpImage = _tpsRM.GetImage("TpsQuickSetIncrLargeUp.gif");
				_cmdLarge.DownImage = _tpsRM.GetImage("TpsQuickSetIncrLargeDown.gif");
				_cmdLarge.Text = _tpsRM.GetString("QUICKSE_TXT_LARGEINC");

                _cmdLarge.Location     = new Point((250 - _cmdLarge.Width) / 2, buttonStartY + 3 * wButtonHeight + 3 * horizontalSpacing);
				_cmdLarge.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CenterOverImage;
                _cmdLarge.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.RightOverTextCenter;
				_cmdLarge.ConnectionLineWidth = BorderWidth;
				_cmdLarge.ConnectionLineColor = this.BackColor;
                _cmdLarge.Click += new EventHandler(this._OnIncrModeButtonsClick);
				_cmdLarge.Tag = IncrementalModeType.Large;
                AnchorRightAdd(_cmdLarge);

				Controls.Add(_cmdLarge);

				/*
				 * User Defind button
				 */
				_cmdUserDef = new TpsCtrlPicButtonEx();
				_cmdUserDef.UpImage = _tpsRM.GetImage("TpsQuickSetIncrUserUp.gif");
				_cmdUserDef.DownImage = _tpsRM.GetImage("TpsQuickSetIncrUserDown.gif");
				_cmdUserDef.Text = _tpsRM.GetString("QUICKSE_TXT_USERINC");

                _cmdUserDef.Location  = new Point((250 - _cmdUserDef.Width) / 2, buttonStartY + 4 * wButtonHeight + 4 * horizontalSpacing);
				_cmdUserDef.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CenterOverImage;
                _cmdUserDef.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.RightOverTextCenter;
				_cmdUserDef.ConnectionLineWidth = BorderWidth;
				_cmdUserDef.ConnectionLineColor = this.BackColor;
                _cmdUserDef.Click += new EventHandler(this._OnIncrModeButtonsClick);
				_cmdUserDef.Tag = IncrementalModeType.UserDef;
                AnchorRightAdd(_cmdUserDef);

				Controls.Add(_cmdUserDef);

                // Create and add listview to the form controls collection.
                _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
                _listView.View = View.Details;
                _listView.ShowSelection = false;
                _listView.Font = TpsFont.Font10b;
                _listView.Size = new Size(312, 125);
                _listView.Location = new Point(8, TopBorderOffset + 5);
                _listView.SelectionEnabledOverScrollbuttons = true;
                _listView.ItemActivate += new System.EventHandler(this._OnItemClick);
                _listView.SmallImageList = new ImageList();
                _listView.SmallImageList.ImageSize = new Size(32, 32);
                // The order of these three images fixes the ImageIndex values used in
                // _loadListView.
                _listView.SmallImageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMotionAxis13.jpg"));
                _listView.SmallImageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMotionLinear.jpg"));
                _listView.SmallImageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMotionReorient.jpg"));
                // The columns take 2/5, 2/5 and 1/5 of the 312-pixel width: 124, 124 and 62
                // pixels. The first column's width positions the edit textbox.
                _listView.Columns.Add(_tpsRM.GetString("QUICKSE_TXT_INCMODE"), 2 * _listView.Width / 5, HorizontalAlignment.Left);
                _listView.Columns.Add(_tpsRM.GetString("QUICKSE_TXT_INCVAL"), 2 * _listView.Width / 5, HorizontalAlignment.Left);
                _listView.Columns.Add("", _listView.Width / 5, HorizontalAlignment.Left);
                AnchorLeftAdd(_listView);
                this.Controls.Add(_listView);

                // Create and add a numpad to the form controls collection
                _numpad = new TpsCtrlNumPadWrapper();
                // The numpad's right edge sits at x 320, with its bottom 8 pixels above the form's
                // bottom.
                _numpad.Location = new Point(320 - _numpad.Width, this.Height - _numpad.Height - 8);
                AnchorLeftAdd(_numpad);
                this.Controls.Add(_numpad);
                _numpad.Visible = false;
                _numpad.SendToBack();

                // Create and add a textbox to the form controls collection
                _numpadTextbox = new TextBox();
                _numpadTextbox.Size = _numpadTextbox.Size;
                _numpadTextbox.Location = _numpadTextbox.Location;
                _numpadTextbox.Visible = false;
                AnchorLeftAdd(_numpadTextbox);
                this.Controls.Add(_numpadTextbox);

                // Create and add a label to the form controls collection
                _userIncrDescrLbl = new Label();
                _userIncrDescrLbl.Text = _tpsRM.GetString("QUICKSE_TXT_INCDESC"); ;
                _userIncrDescrLbl.Size = new Size(320 - buttonStartY, 25);
                _userIncrDescrLbl.Font = TpsFont.Font10b;
                _userIncrDescrLbl.Location = new Point(8, buttonStartY + _listView.Height + horizontalSpacing);
                AnchorLeftAdd(_userIncrDescrLbl);
                this.Controls.Add(_userIncrDescrLbl);
                _userIncrDescrLbl.Visible = false;
                _userIncrDescrLbl.SendToBack();

                // Create and add a groupbox to the form controls collection
                _groupBox = new GroupBox();
                // The group box matches the numpad's height and top edge and sits at the left (x
                // 4), so the two appear side by side.
                _groupBox.Size = new Size(106, _numpad.Height);
                _groupBox.Location = new Point(4, this.Height - _numpad.Height - 8);
                _groupBox.Title = _tpsRM.GetString("QUICKSE_TXT_INCLIM"); ;

                // The caption and value labels are stacked at Y 25, 65, 105 and 145 inside the
                // group box.
                Label lblMin = new Label();
                lblMin.Font = TpsFont.Font10b;
                lblMin.Text = _tpsRM.GetString("COMMON_TXT_MIN");
                lblMin.Size = new Size(50, 20);
                lblMin.Location = new Point(15, 25);
                _groupBox.Controls.Add(lblMin);
                
                _lblMinVal = new Label();
                _lblMinVal.Font = TpsFont.Font10b;
                _lblMinVal.Size = new Size(50, 20);
                _lblMinVal.Location = new Point(20, 65);
                _groupBox.Controls.Add(_lblMinVal);

                Label lblMax = new Label();
                lblMax.Font = TpsFont.Font10b;
                lblMax.Text = _tpsRM.GetString("COMMON_TXT_MAX");
                lblMax.Size = new Size(50, 20);
                lblMax.Location = new Point(15, 105);
                _groupBox.Controls.Add(lblMax);
                
                _lblMaxVal = new Label();
                _lblMaxVal.Font = TpsFont.Font10b;
                _lblMaxVal.Size = new Size(50, 20);
                _lblMaxVal.Location = new Point(20, 145);
                _groupBox.Controls.Add(_lblMaxVal);
                
                AnchorLeftAdd(_groupBox);
                this.Controls.Add(_groupBox);
                _groupBox.Visible = false;
                _groupBox.SendToBack();

                // Adjust
                _lblRightCaption.Width = 230;

                // Captions.
                LeftCaption = _tpsRM.GetString("QUICKSE_TXT_INCMECHUNIT") + _dclJogging.ActiveMechUnit.Name;
                // The captions set here are refreshed by _UpdateGui; the left caption tracks the
                // active unit's name.
                RightCaption = _tpsRM.GetString("QUICKSE_TXT_INCMODE");

                // Set half|double button caption
                if (Mode == TpsQuickFormModes.Normal)
                    CmdHalfOrDoubleText = _tpsRM.GetString("QUICKSE_TXT_INCHIDE");
                else
                    CmdHalfOrDoubleText = _tpsRM.GetString("QUICKSE_TXT_INCSHOW");

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_createControlsAndAdjustDerived", ge);

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_createControlsAndAdjustDerived", e);
            }
        }

        /// <summary>
        /// Redraws line between panel and clicked incrementel mode button.
        /// </summary>
        private void redrawLine(IncrementalModeType type)
        {
            // Called when the increment changes outside this form. It moves the connection line to
            // the button for the given type and copies that button's images to QuickBarButton so
            // the quick bar icon matches.
            try
            {
                TpsCtrlPicButtonEx tmpBut = _cmdNoIncr;
                switch (type)
                {
                    case IncrementalModeType.Small:
                        tmpBut = _cmdSmall;
                        break;
                    case IncrementalModeType.Medium:
                        tmpBut = _cmdMedium;
                        break;
                    case IncrementalModeType.Large:
                        tmpBut = _cmdLarge;
                        break;
                    case IncrementalModeType.UserDef:
                        tmpBut = _cmdUserDef;
                        break;
                }
                // The previous button is found from the line colour rather than from
                // ActiveIncrement, because ActiveIncrement already holds the new value when this
                // runs.
                _prevCtrl = this.GetCurrentButton();
                _DrawLineAndErasePrev(_prevCtrl, tmpBut);
                QuickBarButton.UpImage = tmpBut.UpImage;
                QuickBarButton.DownImage = tmpBut.DownImage;
                // _prevCtrl ends up on the button that now carries the line.
                _prevCtrl = tmpBut;

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "redrawLine", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "redrawLine", ex);
            }
        }

        /// <summary>
        /// Returns the current button
        /// </summary>
        private TpsCtrlPicButtonEx GetCurrentButton()
        {
            try
            {
                // Buttons are checked in a fixed order and the first one carrying BorderColor
                // wins. The method returns null when none is marked, which _DrawLineAndErasePrev
                // accepts.
                if (_cmdNoIncr.ConnectionLineColor == BorderColor)
                    return _cmdNoIncr;
                if (_cmdSmall.ConnectionLineColor == BorderColor)
                    return _cmdSmall;
                if (_cmdMedium.ConnectionLineColor == BorderColor)
                    return _cmdMedium;
                if (_cmdLarge.ConnectionLineColor == BorderColor)
                    return _cmdLarge;
                if (_cmdUserDef.ConnectionLineColor == BorderColor)
                    return _cmdUserDef;

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GetCurrentButton", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetCurrentButton", ex);
            }
            return null;
        }

        /// <summary>
        /// Updates the min and max limit labels with correct text.
        /// </summary>
        private void _updateLimits()
        {
            // The limit labels hold fixed text per row tag, and tags other than these three leave
            // them unchanged. The entered value is not checked against these labels here; a
            // rejected value shows up as an exception from SetUserDefIncStepSize in
            // _numpad_Closed.
            if (_active_listitem.Tag.ToString() == "INCAXIS")
            {
                this._lblMinVal.Text = "0.0";
                this._lblMaxVal.Text = "0.0025";
            }
            else if (_active_listitem.Tag.ToString() == "INCLINEAR")
            {
                this._lblMinVal.Text = "0.0";
                this._lblMaxVal.Text = "5.0";
            }
            else if (_active_listitem.Tag.ToString() == "INCREORIENT")
            {
                this._lblMinVal.Text = "0.0";
                this._lblMaxVal.Text = "0.009";
            }
            _groupBox.Invalidate();

        }

        /// <summary>
        /// Retrieves information regarding the UAS
        /// </summary>
        private void GetUASInfo()
        {
            // Reads the rights and the view level afresh on every call; nothing is cached beyond
            // the two fields.
            try
            {
                // Retrieve UAS settings
                using (DRAVEVIO.Robotics.Dcl.Controller controller = new DRAVEVIO.Robotics.Dcl.Controller())
                {
                    // The Controller is disposed at the end of the using block. Callers treat a
                    // non-null grant as having the right.
                    _grantCfgProp = controller.CheckUASRights("UAS_CFG_WRITE");
                }
                TpsFPSystemSettings tpsSysSettings = new TpsFPSystemSettings(string.Empty);
                _uasViewLevel = tpsSysSettings.GetProperty("UASViewLevel", "level");

            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_GetUASInfo", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_GetUASInfo", ex);
            }
        }

        #region Event handlers

        /// <summary>
        /// Event handler for clicks on an item.
        /// </summary>
        private void _OnItemClick(Object sender, System.EventArgs e)
        {
            try
            {
                // Rows can be edited only for the user-defined increment, and only when no edit is
                // already open.
                if (_dclJogging.ActiveIncrement == IncrementalModeType.UserDef && _mode != GuiMode.SetNumMode)
                {
                    GetUASInfo();
                    // The rights are re-read on each activation, so a change in rights takes
                    // effect without rebuilding the form.
                    if (_grantCfgProp != null || !_uasViewLevel.Equals(UASViewLevelTypes.Basic.ToString()))
                    {
                        //MOT_IR_USER_DEFINED. Allows poiniting out a list item only in USER mode
                        _active_listitem = _listView.SelectedItem;
                        // The list is cut to the chosen row and its height recomputed (1 * 32 + 28
                        // = 60), which puts that row where _UpdateNumpad places the textbox.
                        _active_listitem.Selected = true;
                        _listView.Items.Clear();
                        _listView.Items.Add(_active_listitem);

                        _listView.Height = _listView.Items.Count * 32 + 28;

                        _userIncrDescrLbl.Visible = false;
                        _userIncrDescrLbl.SendToBack();

                        _listView.Invalidate();

                        // This must come after the list is cut down, because the textbox geometry
                        // reads the list height and the row bounds; the limits need
                        // _active_listitem to be set.
                        _UpdateNumpad(GuiMode.SetNumMode);
                        _updateLimits();
                    }
                }

            }
            catch (GeneralException ge)
            {
                // A GeneralException here is traced and the form stays in its previous state.
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnItemClick", ge);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_OnItemClick", ex);
            }
        }

        /// <summary>
        ///  Change incremental mode from another taf app.
        /// </summary>
        private void Jogging_IncrementalModeChange(object sender, EventArgs args)
        {
            try
            {
                // Invoke runs the twin synchronously on the form's thread. The empty two-element
                // array supplies null sender and null args to match the EventHandler signature.
                this.Invoke(new EventHandler(this._Jogging_IncrementalModeChange), new object[2]);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Jogging_IncrementalModeChange", ex);
            }
        }

        /// <summary>
        /// Change incremental mode from another taf app.
        /// </summary>
        private void _Jogging_IncrementalModeChange(object sender, EventArgs args)
        {
            try
            {
                if (_dclJogging != null)
                {
                    // The line is always moved, but the list is refreshed only in Normal mode, in
                    // line with the other refresh paths.
                    this.redrawLine(_dclJogging.ActiveIncrement);

                    if (Mode == TpsQuickFormModes.Normal)
                    {
                        // Update gui.
                        this._UpdateGui(GuiMode.NormalMode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_Jogging_IncrementalModeChange", ex);
            }
        }

        private void Jogging_ActiveMechUnitChanged(object sender, EventArgs args)
        {
            try
            {
                // Marshalled the same way as the increment change, with null arguments.
                this.Invoke(new EventHandler(this._Jogging_ActiveMechUnitChanged), new object[2]);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Jogging_ActiveMechUnitChanged", ex);
            }
        }

        private void _Jogging_ActiveMechUnitChanged(object sender, EventArgs args)
        {
            try
            {
                // A unit change refreshes the list only while the form is not visible and the
                // jogging object is still set.
                if (!this.Visible && _dclJogging != null)
                {
                    if (Mode == TpsQuickFormModes.Normal)
                    {
                        // Update gui.
                        this._UpdateGui(GuiMode.NormalMode);
                    }

                }

            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_Jogging_ActiveMechUnitChanged", ex);
            }
        }

        private void Jogging_ActiveMechUnitDataChanged(MechUnit sender, MechUnitDataEventArgs data)
        {
            try
            {
                // The sender and event data are passed through Invoke. The twin receives the data
                // as EventArgs, and the as-cast recovers it; if the cast yields null, the twin
                // does nothing.
                this.Invoke(new EventHandler(this._Jogging_ActiveMechUnitDataChanged), new object[2] { sender, data });
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Jogging_ActiveMechUnitDataChanged", ex);
            }
        }

        private void _Jogging_ActiveMechUnitDataChanged(object sender, EventArgs args)
        {
            try
            {
                MechUnitDataEventArgs data = args as MechUnitDataEventArgs;
                if (data != null && !this.Visible)
                {
                    // Only changes whose reason is IncrDefinition rebuild the list; other data
                    // changes are ignored.
                    if (_dclJogging != null && data.Reason == MechanicalUnitDataChangeReason.IncrDefinition
                        && Mode == TpsQuickFormModes.Normal)
                    {
                        // Update gui.
                        this._UpdateGui(GuiMode.NormalMode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_Jogging_ActiveMechUnitDataChanged", ex);
            }
        }

        /// <summary>
        /// Event handler called when an incrementel mode button has been clicked.
        /// </summary>
        private void _OnIncrModeButtonsClick(System.Object sender, System.EventArgs e)
        {
            TpsCtrlPicButtonEx clickedBtn = null;
            try
            {
                clickedBtn = (TpsCtrlPicButtonEx)sender;

                // The previous button must be captured before ActiveIncrement is written, because
                // _GetActiveButton reads that property.
                _prevCtrl = _GetActiveButton();

                // If this write throws, the catch shows an error box and returns before any line
                // is drawn, so the marker stays on the old button.
                _dclJogging.ActiveIncrement = (IncrementalModeType)clickedBtn.Tag;

                // Update gui.
                if (Mode == TpsQuickFormModes.Normal)
                {
                    // Update gui.
                    this._UpdateGui(GuiMode.NormalMode);
                }

            }
            catch (Exception ex)
            {
                GTPUMessageBox.Show(this, null, _tpsRM.GetString("QUICKSE_TXT_INCRERR"), _tpsRM.GetString("QUICKSE_TXT_INCRERRCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnIncrModeButtonsClick", ex);
                return;
            }

            // Drawing has its own try so that a drawing failure is only traced and is not reported
            // to the user as a failed mode change.
            try
            {
                // Redraw line.
                _DrawLineAndErasePrev(_prevCtrl, clickedBtn);
            }
            catch (Exception exception)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "_OnIncrModeButtonsClick", exception);
            }
        }

        /// <summary>
        /// Event handler called when we press half|double gui button.
        /// </summary>
        protected override void  OnHalfOrDoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Mode is read after the base handler has run, to choose the button text. Normal
                // mode also rebuilds the list, because every refresh path skips it outside Normal
                // mode and it may be stale.
                base.OnHalfOrDoubleClick(sender, e);

                if (Mode == TpsQuickFormModes.Normal)
                {
                    // Update caption.
                    CmdHalfOrDoubleText = _tpsRM.GetString("QUICKSE_TXT_INCHIDE");
                    _UpdateGui(GuiMode.NormalMode);
                }
                else
                {
                    // Update caption.
                    CmdHalfOrDoubleText = _tpsRM.GetString("QUICKSE_TXT_INCSHOW");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnHalfOrDoubleClick", ex);
            }
        }

        /// <summary>
        /// A TextBox whose Text setter raises TextChanged exactly once whenever the value actually
        /// changes: the flag is cleared, the base setter runs, and if the base did not raise the
        /// event but the text differs, it is raised here.
        /// </summary>
        private class FixedTextBox : TextBox
        {
            private bool TextChangedFired = false;
            public override string Text
            {
                get
                {
                    return base.Text;
                }
                set
                {
                    string OldText = base.Text;
                    this.TextChangedFired = false;
                    base.Text = value;
                    if (base.Text != OldText  &&  TextChangedFired == false)
                        this.OnTextChanged(EventArgs.Empty);
                }

            }
            protected override void OnTextChanged(EventArgs e)
            {
                // Setting the flag here tells the Text setter that the base already raised the
                // event, which prevents a second call.
                this.TextChangedFired = true;
                base.OnTextChanged(e);
            }

        }

        /// <summary>
        /// Event handler called when user closes the numpad.
        /// </summary>
        private void _numpad_Closed(object sender, EventArgs e)
        {
            try
            {
                // OK leads to a write; any other dialog result restores the normal view.
                if (_numpad.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    if (_mode == GuiMode.SetNumMode)
                    {
                        string errMsg = string.Empty;
                        string errCaption = string.Empty;
                        MessageBoxIcon wrkIcon = MessageBoxIcon.Error;
                        // The text is parsed with invariant culture, so "2.5" and "1,234.5" both
                        // parse. Text that does not parse throws, and the outer catch hands that
                        // to HandleException.
                        double value = double.Parse(_numpad.Target.Text, CultureInfo.InvariantCulture);
                        UserDefIncStepSizeMode type = UserDefIncStepSizeMode.Axis;

                        //MOT_IR_USER_DEFINED change reported Ranks to enum type.
                        switch (_active_listitem.Tag.ToString())
                        {
                            case "INCAXIS":
                                type = UserDefIncStepSizeMode.Axis;
                                break;
                            case "INCLINEAR":
                                // Undoes the ×1000 display scaling, so entering 2.5 writes 0.0025.
                                value /= 1000;
                                type = UserDefIncStepSizeMode.Linear;
                                break;
                            case "INCREORIENT":
                                type = UserDefIncStepSizeMode.Reorient;
                                break;
                            default:
                                // For an unknown tag the type stays Axis if the helper returns.
                                ExceptionHelp.GenerateException(this, "_numpad_Closed", string.Format("Strange Tag {0}", _active_listitem.Tag.ToString()));
                                break;
                        }

                        try
                        {
                            // The temporary MechUnit is disposed in the finally block even when
                            // the write throws.
                            MechUnit mechUnit = new MechUnit(_dclJogging.ActiveMechUnit);
                            try
                            {
                                mechUnit.SetUserDefIncStepSize(type, value);
                            }
                            finally
                            {
                                mechUnit.Dispose();
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // The error message shows the value on the display scale, so the
                            // 0.0025 is turned back into 2.5.
                            if (_active_listitem.Tag.ToString() == "INCLINEAR")
                            {
                                value *= 1000;
                            }
                            errMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_INVALID"), value);
                        }
                        catch (GeneralException ge)
                        {
                            // The HResult is cast to ReturnCodeRobAPI to pick the message. Access
                            // denied gets its own caption and an Information icon; every other
                            // case keeps the Error icon and an empty caption.
                            ReturnCodeRobAPI eReturnCode = (ReturnCodeRobAPI)ge.HResult;
                            switch (eReturnCode)
                            {
                                case ReturnCodeRobAPI.ACCESS_DENIED:
                                    errMsg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
                                    errCaption = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
                                    wrkIcon = MessageBoxIcon.Information;
                                    break;
                                case ReturnCodeRobAPI.MASTER_ERROR:
                                    errMsg = _tpsRM.GetString("VIEWCPSP_TXT_MASTER_ERROR");
                                    break;
                                case ReturnCodeRobAPI.INSPECT_PARAM_NAME_INVALID:
                                    errMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_NAME_INVALID"), value);
                                    break;
                                default:
                                    errMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_INVALID"), value);
                                    break;
                            }
                        }
                        // On error only the message box is shown, and _mode is left unchanged.
                        if (!errMsg.Equals(string.Empty))
                        {
                            GTPUMessageBox.Show(this, null, errMsg, errCaption, wrkIcon, MessageBoxButtons.OK);
                        }
                        else
                        {
                            // After a successful write the one remaining row is the edited one.
                            // _UpdateGui then rebuilds the list, re-reading the stored value from
                            // the controller.
                            this._active_listitem = this._listView.Items[0];
                            this._UpdateGui(GuiMode.NormalMode);
                        }
                    }
                }
                else
                {
                    // User cancelled
                    this._UpdateGui(GuiMode.NormalMode);
                }
            }
            catch (Exception ex)
            {
                // Any failure in this handler, including a parse error, is passed to
                // HandleException.
                ExceptionHelp.HandleException(this, "_numpad_Closed", ex);
            }
        }

        #endregion
    }
}
