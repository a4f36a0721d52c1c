/*
 * Shows a dialog of image buttons, one for each jog motion mode the controller offers, records
 * which one the operator presses, and writes that mode to the controller on OK. The constructor
 * reads the active mechanical unit's calibration status and the active mode first. It then calls
 * InitializeComponent to create the button browser and fills it. Two fields are set there and read
 * by the later handlers: _activeMechUnitNotCalibrated and _currentMotionMode. A button press
 * re-enables and resets the other buttons and stores the picked mode. ActionItem_Click asks for
 * motion mastership, writes the mode and releases mastership before the base OK handling.
 * Exceptions are passed to ExceptionHelp in nearly every method.
 */
#region " Imports... "

using System;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Resources;

#endregion

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Lets the operator pick the jog motion mode from image buttons. The current mode starts
    /// pressed, and OK writes the picked mode to the controller.
    /// </summary>
    internal class TpsJoggingMotionModeDlg : GTPUMasterDialog_Input1
    {
        #region " Global data... "

        /// <summary>
        /// The single source of every caption and image in the dialog. The constructor,
        /// InitializeComponent and ActionItem_Click all use this one instance.
        /// </summary>
        TpsResourceManager _tpsRM = new TpsResourceManager();
        /// <summary>
        /// Stays null until InitializeComponent runs. Holds the buttons in display order, and
        /// Dispose disposes it.
        /// </summary>
        TpsJoggingPropertyBrowser _jpBrowser;

        /// <summary>
        /// Supplies the active mechanical unit, the offered modes and the active mode. OK writes
        /// the chosen mode back through it. Dispose sets it to null.
        /// </summary>
        private Jogging _dclJogging = null;
        /// <summary>
        /// Set from the controller's active mode in the constructor, then replaced on each button
        /// press. This is the value ActionItem_Click writes. The Off default remains only if
        /// construction fails before the active mode is read.
        /// </summary>
        private MotionModeType _currentMotionMode = MotionModeType.Off;

        /// <summary>
        /// Only a Calibrated status clears this flag. Any other status keeps the linear, reorient
        /// and arm buttons disabled, while the axis-group buttons stay enabled either way.
        /// </summary>
        private bool _activeMechUnitNotCalibrated = true;

        #endregion

        #region " Public Methods... "

        /// <summary>
        /// Builds the buttons in four steps: read calibration, create the browser, add one button
        /// per offered mode, then adjust the layout for the button count.
        /// </summary>
        public TpsJoggingMotionModeDlg(Jogging dclJogging) : base()
        {
            try
            {
                _dclJogging = dclJogging;

                #region " Activemechunit check start... "

                MechUnitStatus _currStatus;

                // Calibration is read once here. A status change while the dialog is open does not
                // update the buttons.
                _currStatus = DRAVEVIO.Robotics.Dcl.Motion.MechUnit.GetMechUnitStatus(_dclJogging.ActiveMechUnit);
                if (_currStatus == MechUnitStatus.Calibrated)
                {
                    _activeMechUnitNotCalibrated = false;
                }
                else
                {
                    _activeMechUnitNotCalibrated = true;
                }

                #endregion

                // Must run before the loop below, which fills _jpBrowser created here.
                InitializeComponent();

                TpsJoggingPropertyBrowserItem jogPropBrowseItem;

                // Read before the loop so the button for this mode can be marked as pressed.
                _currentMotionMode = this._dclJogging.ActiveMotionMode;
                MotionModeType[] motionModes;
                // The controller's list decides which buttons exist. Its order decides where the
                // appended buttons go.
                motionModes = this._dclJogging.GetMotionModes();

                foreach (MotionModeType motionMode in motionModes)
                {
                    // Axis123 and Axis456 get no button, even when the controller offers them.
                    if (motionMode != MotionModeType.Axis123 &&
                        motionMode != MotionModeType.Axis456)
                    {
                        // Each offered mode gets its own item and its own pair of bitmaps.
                        jogPropBrowseItem = new TpsJoggingPropertyBrowserItem();
                        // The current mode's button starts selected and pressed, and disabled so
                        // it cannot be pressed again. LabelItem shows the same resource text the
                        // button uses.
                        if (motionMode.Equals(_currentMotionMode))
                        {
                            // If the current mode is not one of these cases, LabelItem keeps the
                            // text it already had.
                            switch (motionMode)
                            {
                                case MotionModeType.Off: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELML"); break; }
                                case MotionModeType.ActiveAxes13: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELMA1"); break; }
                                case MotionModeType.ActiveAxes46: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELMA2"); break; }
                                case MotionModeType.ActiveAxes79: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELMA3"); break; }
                                case MotionModeType.Reorient: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELMR"); break; }
                                case MotionModeType.Arm: { this.LabelItem.Text = _tpsRM.GetString("QUICKSE_TXT_SELMARM"); break; }
                            }

                            jogPropBrowseItem.Selected = true;
                            jogPropBrowseItem.Pressed = true;
                            jogPropBrowseItem.Enabled = false;
                        }

                        // Each case sets the normal and selected images and hooks the shared press
                        // handler. It also stores the mode in Tag and sets the button text. Off,
                        // Reorient and Arm are additionally disabled when the unit is not
                        // calibrated.
                        switch (motionMode)
                        {
                            // Off is shown with the linear images and text.
                            case MotionModeType.Off:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionLinear.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionLinearSel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    // The handlers read Tag back as a MotionModeType. A Tag of any
                                    // other type would fail the cast.
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELML");
                                    // This is the same calibration rule that
                                    // UnPressAllButtons(sender) applies when it re-enables
                                    // buttons.
                                    if (_activeMechUnitNotCalibrated)
                                    {
                                        jogPropBrowseItem.Enabled = false;
                                    }
                                    break;
                                }

                            // The axis-group cases never check calibration, so these buttons stay
                            // enabled unless they hold the current mode.
                            case MotionModeType.ActiveAxes13:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis13.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis13Sel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELMA1");
                                    break;
                                }

                            case MotionModeType.ActiveAxes46:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis46.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis46Sel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELMA2");
                                    break;
                                }

                            case MotionModeType.ActiveAxes79:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis79.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionAxis79Sel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELMA3");
                                    break;
                                }

                            case MotionModeType.Reorient:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionReorient.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionReorientSel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELMR");
                                    if (_activeMechUnitNotCalibrated)
                                    {
                                        jogPropBrowseItem.Enabled = false;
                                    }
                                    break;
                                }

                            case MotionModeType.Arm:
                                {
                                    jogPropBrowseItem.image =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionArm.jpg"));
                                    jogPropBrowseItem.imageSelected =
                                        new Bitmap(_tpsRM.GetImage("TpsQuickSetMotionArmSel.jpg"));
                                    jogPropBrowseItem.TpsJoggingPropertyBrowserItemPressed +=
                                        new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                                    jogPropBrowseItem.Tag = motionMode;
                                    jogPropBrowseItem.ItemText = _tpsRM.GetString("QUICKSE_TXT_SELMARM");
                                    if (_activeMechUnitNotCalibrated)
                                    {
                                        jogPropBrowseItem.Enabled = false;
                                    }
                                    break;
                                }
                        }


                        // The axis-group buttons go into fixed slots 0, 1 and 2, so they lead in
                        // 13, 46, 79 order when the modes arrive in that order. All other buttons
                        // are appended. Each insert needs the collection to already hold at least
                        // that many items; for example, inserting at 2 needs two items present.
                        if (motionMode == MotionModeType.ActiveAxes13)
                        {
                            // Trace: offered modes Off, ActiveAxes13, ActiveAxes46 give [Off],
                            // then [13, Off] after the insert at 0, then [13, 46, Off] after the
                            // insert at 1.
                            _jpBrowser.TpsJoggingPropertyBrowserItems.Insert(0, jogPropBrowseItem);
                        }
                        else if (motionMode == MotionModeType.ActiveAxes46)
                        {
                            _jpBrowser.TpsJoggingPropertyBrowserItems.Insert(1, jogPropBrowseItem);
                        }
                        else if (motionMode == MotionModeType.ActiveAxes79)
                        {
                            _jpBrowser.TpsJoggingPropertyBrowserItems.Insert(2, jogPropBrowseItem);
                        }
                        else
                        {
                            (_jpBrowser.TpsJoggingPropertyBrowserItems).Add(jogPropBrowseItem);
                        }
                    }
                }
                // More than five buttons use a narrower layout: offset 35 and padding 40, instead
                // of the 50 and 50 set in InitializeComponent.
                if (_jpBrowser.TpsJoggingPropertyBrowserItems.Count > 5)
                {
                    // The count is taken after Axis123 and Axis456 are skipped. For example, six
                    // offered modes that include Axis123 give five buttons and keep the wider
                    // layout.
                    _jpBrowser.OffsetX = 35;
                    _jpBrowser.ItemPaddingX = 40;
                }

                // Names the browser and the dialog only after every button has been added.
                ABBinit();
                Name = "JogMtnMod";
            }
            catch (Exception ex)
            {
                // Any failure from the calibration read through the naming lands here, together
                // with this dialog and the constructor's name.
                ExceptionHelp.GenerateException(this, "TpsJoggingMotionModeDlg", ex);
            }
        }

        #endregion

        #region " Destructor Methods... "

        /// <summary>
        /// The IsDisposed check makes a repeated call do nothing. With disposing true, the browser
        /// is disposed first and the jogging reference dropped, and only then does the base class
        /// free its resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_jpBrowser != null)
                        {
                            _jpBrowser.Dispose();
                        }

                        // Only the reference is cleared here. The Jogging object itself is not
                        // disposed.
                        _dclJogging = null;

                        // let the base class do the resource freeing !!!
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        #endregion

        #region " Designer generated code... "

        /// <summary>
        /// Creates the browser with the wide layout (offset 50, padding 50) and places it on
        /// MainPanel. Also sets the menu, enables the OK and Cancel items, and fills the title and
        /// caption labels from resources. The constructor's fill loop depends on _jpBrowser
        /// existing afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                _jpBrowser = new TpsJoggingPropertyBrowser();
                _jpBrowser.BackColor = Color.White;
                _jpBrowser.BorderColor = Color.Black;
                _jpBrowser.DisabledColor = Color.White;
                _jpBrowser.ItemPaddingX = 50;
                _jpBrowser.Location = new System.Drawing.Point(2, -1);
                _jpBrowser.OffsetX = 50;
                _jpBrowser.OffsetY = 0;
                _jpBrowser.SelectionColor = Color.Blue;
                _jpBrowser.SelectionVisible = true;
                _jpBrowser.Size = new System.Drawing.Size(636, 224);

                // Add the property browser control to the panel control's collection
                MainPanel.Controls.Add(_jpBrowser);

                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
                this.CancelItemEnabled = true;
                this.ActionItemEnabled = true;
                this.Text = _tpsRM.GetString("VIEWJOG_TXT_PROPM");
                this.LabelDescription.Text = "";
                this.LabelItemType.Text = _tpsRM.GetString("VIEWJOG_TXT_CSEL");
                this.LabelAction.Text = _tpsRM.GetString("VIEWJOG_TXT_SELM");
                this.Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
        }

        /// <summary>
        /// Gives the browser the fixed control name used alongside the dialog's own Name.
        /// </summary>
        private void ABBinit()
        {
            _jpBrowser.Name = "JogMtnModBrw";
        }

        #endregion

        #region  " Event Handling... "

        /// <summary>
        /// Tag holds the MotionModeType set when the button was built. The choice is only stored
        /// here and is written to the controller on OK.
        /// </summary>
        private void Jp_JoggingPropertyBrowserItemPressed(object sender, TpsJoggingPropertyBrowserEventArgs e)
        {
            // The other buttons are reset first. Then the label and the stored mode take the
            // pressed button's values.
            try
            {
                UnPressAllButtons(sender);
                LabelItem.Text = ((TpsJoggingPropertyBrowserItem)sender).ItemText;
                // After construction, this is the only place _currentMotionMode changes. The
                // controller is not touched until OK.
                _currentMotionMode = (MotionModeType)((TpsJoggingPropertyBrowserItem)sender).Tag;
            }
            catch (Exception ex)
            {
                // Unlike most methods here, this handler passes errors to HandleException rather
                // than GenerateException.
                ExceptionHelp.HandleException(this, "Jp_JoggingPropertyBrowserItemPressed", ex);
            }
        }

        /// <summary>
        /// Clears Selected and Pressed on every button and leaves Enabled unchanged on all of them.
        /// </summary>
        private void UnPressAllButtons()
        {
            try
            {
                TpsJoggingPropertyBrowserItem jb;
                for (int i = 0; i < _jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jb = _jpBrowser.TpsJoggingPropertyBrowserItems[i];
                    jb.Selected = false;
                    jb.Pressed = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", ex);
            }

        }

        /// <summary>
        /// Enables (unless blocked by calibration), deselects and unpresses every button except
        /// sender. Sender is disabled so the
        /// chosen mode cannot be pressed twice.
        /// </summary>
        private void UnPressAllButtons(object sender)
        {
            try
            {
                TpsJoggingPropertyBrowserItem jb;
                for (int i = 0; i < _jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jb = _jpBrowser.TpsJoggingPropertyBrowserItems[i];
                    // The sender is the pressed item itself, so reference equality separates it
                    // from the rest.
                    if (!jb.Equals(sender))
                    {
                        MotionModeType jbMode = (MotionModeType)jb.Tag;
                        // Example with an uncalibrated unit: an Arm button ends up disabled and an
                        // ActiveAxes46 button enabled. With a calibrated unit, every button other
                        // than sender is enabled.
                        jb.Enabled = !(_activeMechUnitNotCalibrated &&
                            (jbMode == MotionModeType.Off || jbMode == MotionModeType.Reorient || jbMode == MotionModeType.Arm));
                        jb.Selected = false;
                        jb.Pressed = false;
                    }
                    else
                    {
                        jb.Enabled = false;
                    }
                    _jpBrowser.TpsJoggingPropertyBrowserItems[i] = jb;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", ex);
            }
        }

        /// <summary>
        /// Writes _currentMotionMode to the controller while holding motion mastership. The base OK
        /// handling runs only when no exception occurred.
        /// </summary>
        protected override void ActionItem_Click(object sender, System.EventArgs e)
        {
            // Stays true unless the HResult below is caught. Only then is the base OK handling
            // skipped.
            bool noErrors = true;

            try
            {
                MotionModeType actMotionMode = _dclJogging.ActiveMotionMode;

                // A separate Controller is created for the mastership request and is disposed when
                // the block ends.
                using (Controller dclController = new Controller())
                {
                    // Set only after RequestMaster returns. A failed request therefore never leads
                    // to ReleaseMaster.
                    bool hasMaster = false;
                    try
                    {
                        // Mastership is requested even when the mode is unchanged. The mode is
                        // written only after mastership is granted.
                        dclController.RequestMaster(MastershipResource.Motion);
                        hasMaster = true;
                        // A GeneralException from this write is handled by the catch below. Any
                        // other exception still passes the finally release and then reaches the
                        // outer catch.
                        _dclJogging.ActiveMotionMode = _currentMotionMode;
                    }
                    catch (DRAVEVIO.Robotics.GeneralException ex)
                    {
                        // Only this HResult leads to the message under COMMON_TXT_NOMASTERMSG and
                        // keeps the dialog open. Every other GeneralException goes to
                        // ReThrowException.
                        if (ex.HResult == -1073445862)
                        {
                            noErrors = false;
                            GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_NOMASTERMSG"),
                                _tpsRM.GetString("COMMON_TXT_NOMASTERCAPTION"),
                                MessageBoxIcon.Stop, MessageBoxButtons.OK);
                        }
                        else
                        {
                            // An exception raised from here still goes through the finally block
                            // below before the outer catch sees it.
                            ExceptionHelp.ReThrowException(this, "ActionItem_Click", ex);
                        }
                    }
                    finally
                    {
                        // Released only if it was granted, including when writing the mode failed.
                        if (hasMaster) dclController.ReleaseMaster(MastershipResource.Motion);
                    }
                }

                // Exceptions that reach the outer catch also skip the base OK handling.
                if (noErrors)
                {
                    // Runs only after mastership has been released and the Controller disposed.
                    base.ActionItem_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from creating the Controller, requesting or releasing
                // mastership, writing the mode and the base OK handling, and passes them to
                // HandleException.
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        #endregion
    }
}
