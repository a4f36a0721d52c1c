/*
 * Builds the Spot start desktop: a row of four picture buttons with labels that each open a
 * sub-view dialog for status, process signals, process data or manual actions. The constructor
 * loads the text and image resources and lays out the icons, and `Install` then creates the
 * `SpotSystem`, reads the operating mode and execution state, and hooks their change events. A
 * click creates a fresh dialog, records it in `_activeView` and subscribes it to the controller.
 * Closing the dialog unsubscribes it and refreshes the desktop. `_activeView` and
 * `_isSubscribingToController` are the shared state that keeps subscribe and unsubscribe calls
 * paired across clicks, activation changes and disposal.
 */
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /////////////////////////////////////
    //
    //					TpsViewSpotWelcome
    //	This is a View like a User control in Windows.
    //	This View is loaded from DRAVEVIO.Robotics.Processes.Spot and is the
    // startup View for the Spot Event Component in the HMI application.                             
    // Below you will find some methods that are trigged from 
    //  the implementation of ITpsView (TpsViewBaseClass template)
    //    
    /////////////////////////////////////
    public class TpsViewSpotWelcome : SpotMasterDialog,
        ITpsViewActivation, ITpsViewSetup
    {
        #region Class Viariables (Attribute):s
        /////////////////////////////////////
        //
        //	Class attributes
        //  Below you will find the variables that are used in the whole class.                             
        //    
        /////////////////////////////////////

        private ITpsViewLaunchServices _iTpsSite = null;
        /// <summary>
        /// Operating mode as last read from the global state. It is passed to every sub-view when
        /// that view is created, and it decides whether the manual actions icon is enabled.
        /// </summary>
        private CtrlOperatingMode _opMode;
        /// <summary>
        /// Created in `Install`, not in the constructor, so it stays null until `Install` has run.
        /// The click handlers and the mode handlers all read it.
        /// </summary>
        private SpotSystem _spotSystem = null;
        /// <summary>
        /// Resource manager for strings and images. `Dispose` clears this field partway through, so
        /// `Dispose` keeps its own local copy for error messages.
        /// </summary>
        private TpsResourceManager _tpsRm = null;
        /// <summary>
        /// Only one of these four sub-view fields is live at a time for subscription purposes: the
        /// one named by `_activeView`. The others may still hold an earlier dialog until the next
        /// click disposes it.
        /// </summary>
        private SpotViewStatus _spotViewStatus = null;
        private SpotViewProcess _spotViewProcessSignals = null;
        private SpotViewData _spotViewProcessData = null;
        private SpotViewManualAction _spotViewManualActions = null;
        /// <summary>
        /// Names the sub-view dialog currently open. None means the desktop itself is showing, and
        /// only then do mode and execution changes repaint the icons directly.
        /// </summary>
        private ActiveView _activeView = ActiveView.None;

        private TpsLabel _lblStatus;
        private TpsLabel _lblProcessSignals;
        private TpsLabel _lblProcessData;
        private TpsLabel _lblManualActions;

        private TpsCtrlPicButtonEx _btnStatus;
        private TpsCtrlPicButtonEx _btnProcessSignals;
        private TpsCtrlPicButtonEx _btnProcessData;
        private TpsCtrlPicButtonEx _btnManualActions;

        /// <summary>
        /// Parallel lists: the button at index i and the label at index i are positioned together
        /// by the layout loop and disposed together. Their order (status, signals, data, manual)
        /// sets the left-to-right order on screen.
        /// </summary>
        private ArrayList _picBoxArray;
        private ArrayList _lblArray;

        private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _picRobotWareSpot;
        private System.Windows.Forms.Panel _introPanel;

        /// <summary>
        /// Fixed y position of the icon row in pixels. Labels are placed 80 pixels below it.
        /// </summary>
        private int _ySpacing = 145;
        /// <summary>
        /// Gap between icons, computed once in `CreateDesktopLayout` from the view width. It is not
        /// recomputed if the width changes.
        /// </summary>
        private int _xSpacing;
        /// <summary>
        /// Assumed icon width used only to work out the spacing. The actual button positions step
        /// by each button's real width.
        /// </summary>
        private int _iconWidth = 72;
        private ServiceRoutine _spotServiceRoutine;
        /// <summary>
        /// True while a sub-view's `Closing` event is hooked to `OnSpotDialogClosing`. `Dispose`
        /// checks it before removing the handler from each remaining dialog.
        /// </summary>
        private bool _isSubscribingDialogClosing = false;
        /// <summary>
        /// Mirrors the global execution state. While true, manual actions are greyed out just as in
        /// Auto mode.
        /// </summary>
        private bool _isExecuting = false;
        /// <summary>
        /// Static, so the selected task name is shared by every instance of this view and survives
        /// between openings of the sub-views. It is seeded with the first task's name in `Install`
        /// when still null. It is refreshed from a sub-view's own static `SelectedTask` when that
        /// view unsubscribes.
        /// </summary>
        private static string _selectedTask = null;
        /// <summary>
        /// Guards `SubscribeToCtrl` and `UnSubscribeToCtrl` so that each subscribe is matched by at
        /// most one unsubscribe, whichever path (close, deactivate, dispose) reaches it first.
        /// </summary>
        private bool _isSubscribingToController = false;
        #endregion


        /// <summary>
        /// Values match the four desktop buttons, plus None for no open sub-view. The switch
        /// statements in the subscribe methods and in `Activate` dispatch on it.
        /// </summary>
        private enum ActiveView
        {
            None = 0,
            Status = 1,
            ProcessSignals = 2,
            ProcessData = 3,
            ManualActions = 4
        }

        /////////////////////////////////////
        //
        //	public TpsViewSpotWelcome ()
        //	Syntax of TpsViewSpotWelcome
        /////////////////////////////////////
        public TpsViewSpotWelcome()
        {
        
        //control flag that abort init task if there is an error!
        SpotSystem.AbortInit = false;
         // Any failure while loading resources or building the layout is caught here, so the view
         // still constructs and shows an error panel instead of failing to load.
         try
            {
            
            // The strings resource is read from a separately loaded satellite assembly. If it
            // cannot be loaded, the catch below runs with `_tpsRm` still null, which is why that
            // branch uses only literal text.
            this._tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Spot.strings",
                                    TafAssembly.Load("SpotTexts.dll"));
            // Must come after the resource manager is set, because every caption and image in the
            // layout is fetched from `_tpsRm`.
            CreateDesktopLayout();
			}
         catch (Exception tae)
		    {
			// Error display built without the resource manager: a 540 by 300 label offset 50
			// pixels into a 640 by 390 white panel that carries the full exception text.
			TpsLabel lb = new TpsLabel();
			lb.Size = new System.Drawing.Size(540,300);
			lb.BackColor = Color.LightSteelBlue;
			lb.Location = new System.Drawing.Point(50,50);
			lb.Font = TpsFont.Font14b;
			lb.Text = "RobotWare Spot.\n An unexpected error occurred while starting up.\n\nClose view and check RobotWare Spot installation.\n\nError message: " + tae.ToString();
			lb.TextAlignment = ContentAlignment.TopCenter;
            lb.WordWrap = true;
            // The panel is added straight to this view's `Controls`, not to `MainPanel`, and is
            // brought to the front. It therefore covers any icons that `CreateDesktopLayout`
            // managed to add before it threw.
            _introPanel = new System.Windows.Forms.Panel();
            _introPanel.Size = new Size(640,390);
			_introPanel.Location = new Point(0, 0);
			_introPanel.BackColor = Color.White;
			_introPanel.Controls.Add(lb);
            Controls.Add(_introPanel);
			this._introPanel.BringToFront();
            }
        }

        //------------------------------------------------------------//
        //
        //	Method for Creating the Desktop Layout for the icons
        //
        //------------------------------------------------------------//
        private void CreateDesktopLayout()
        {
            // Sets the view title, then creates all buttons, labels and the banner picture before
            // configuring them, so the later steps can copy size and font values from the status
            // controls.
            this.Text = this._tpsRm.GetString("SPOTDSK_TXT_WELCOME");
            this._btnStatus = new TpsCtrlPicButtonEx();
            this._btnProcessSignals = new TpsCtrlPicButtonEx();
            this._btnProcessData = new TpsCtrlPicButtonEx();
            this._btnManualActions = new TpsCtrlPicButtonEx();
            this._lblStatus = new TpsLabel();
            this._lblProcessSignals = new TpsLabel();
            this._lblProcessData = new TpsLabel();
            this._lblManualActions = new TpsLabel();
            this._picRobotWareSpot = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
            this._picRobotWareSpot.Image = this._tpsRm.GetImage("RobotWareSpot.jpg");
            // Centres the banner horizontally in `MainPanel`, 40 pixels from the top. For example,
            // a 640-wide panel and a 300-wide image give x = 320 - 150 = 170.
            this._picRobotWareSpot.Location = new System.Drawing.Point((this.MainPanel.Width / 2) - (this._tpsRm.GetImage("RobotWareSpot.jpg").Width / 2), 40);
            this._picRobotWareSpot.Size = this._tpsRm.GetImage("RobotWareSpot.jpg").Size;
            this.MainPanel.Controls.Add(this._btnStatus);
            this.MainPanel.Controls.Add(this._btnProcessSignals);
            this.MainPanel.Controls.Add(this._btnProcessData);
            this.MainPanel.Controls.Add(this._btnManualActions);
            this.MainPanel.Controls.Add(this._lblStatus);
            this.MainPanel.Controls.Add(this._lblProcessSignals);
            this.MainPanel.Controls.Add(this._lblProcessData);
            this.MainPanel.Controls.Add(this._lblManualActions);
            this.MainPanel.Controls.Add(this._picRobotWareSpot);

            // Buttons and labels are added to the two lists in matching order. The layout loop and
            // `Dispose` both rely on index i in one list pairing with index i in the other.
            this._picBoxArray = new ArrayList();
            this._lblArray = new ArrayList();

            this._picBoxArray.Add(this._btnStatus);
            this._lblArray.Add(this._lblStatus);

            this._picBoxArray.Add(this._btnProcessSignals);
            this._lblArray.Add(this._lblProcessSignals);

            this._picBoxArray.Add(this._btnProcessData);
            this._lblArray.Add(this._lblProcessData);

            this._picBoxArray.Add(this._btnManualActions);
            this._lblArray.Add(this._lblManualActions);

            // The status button sets the template: its image size and its label's font, colour,
            // size, alignment and wrapping are copied by the other three below.
            this._btnStatus.UpImage = this._tpsRm.GetImage("Status_up72.gif");
            this._btnStatus.DownImage = this._tpsRm.GetImage("Status_dn72.gif");
            this._btnStatus.Size = this._tpsRm.GetImage("Status_up72.gif").Size;
            // All four buttons share one click handler, which tells them apart by comparing the
            // sender with each button field.
            this._btnStatus.Click += new EventHandler(SpotDesktopClicked);
            this._lblStatus.Font = TpsFont.Font13b;
            this._lblStatus.ForeColor = Color.Black;
            // Label width is the icon width plus 30. Together with the 15-pixel left shift in the
            // layout loop, this centres the text under its icon.
            this._lblStatus.Size = new Size(this._tpsRm.GetImage("Status_up72.gif").Size.Width + 30, 50);
            this._lblStatus.Text = this._tpsRm.GetString("SPOTDSK_TXT_STATUS");
            this._lblStatus.TextAlignment = ContentAlignment.TopCenter;
            this._lblStatus.WordWrap = true;

            this._btnProcessSignals.UpImage = this._tpsRm.GetImage("IO_up72.gif");
            this._btnProcessSignals.DownImage = this._tpsRm.GetImage("IO_dn72.gif");
            this._btnProcessSignals.Size = this._btnStatus.Size;
            this._btnProcessSignals.Click += new EventHandler(SpotDesktopClicked);
            this._lblProcessSignals.Font = this._lblStatus.Font;
            this._lblProcessSignals.ForeColor = this._lblStatus.ForeColor;
            this._lblProcessSignals.Size = this._lblStatus.Size;
            this._lblProcessSignals.Text = this._tpsRm.GetString("SPOTDSK_TXT_EQUIPMENT");
            this._lblProcessSignals.TextAlignment = this._lblStatus.TextAlignment;
            this._lblProcessSignals.WordWrap = this._lblStatus.WordWrap;

            this._btnProcessData.UpImage = this._tpsRm.GetImage("Data_up72.gif");
            this._btnProcessData.DownImage = this._tpsRm.GetImage("Data_dn72.gif");
            this._btnProcessData.Size = this._btnStatus.Size;
            this._btnProcessData.Click += new EventHandler(SpotDesktopClicked);
            this._lblProcessData.Font = this._lblStatus.Font;
            this._lblProcessData.ForeColor = this._lblStatus.ForeColor;
            this._lblProcessData.Size = this._lblStatus.Size;
            this._lblProcessData.Text = this._tpsRm.GetString("SPOTDSK_TXT_DATA");
            this._lblProcessData.TextAlignment = this._lblStatus.TextAlignment;
            this._lblProcessData.WordWrap = this._lblStatus.WordWrap;

            // The manual actions button gets no images here. `UpdateSpotView`, called from
            // `Install`, assigns either the normal or the grey pair depending on mode and
            // execution state.
            this._btnManualActions.Size = this._btnStatus.Size;
            this._btnManualActions.Click += new EventHandler(SpotDesktopClicked);
            this._lblManualActions.Font = this._lblStatus.Font;
            this._lblManualActions.ForeColor = this._lblStatus.ForeColor;
            this._lblManualActions.Size = this._lblStatus.Size;
            this._lblManualActions.Text = this._tpsRm.GetString("SPOTDSK_TXT_MANACTIONS");
            this._lblManualActions.TextAlignment = this._lblStatus.TextAlignment;
            this._lblManualActions.WordWrap = this._lblStatus.WordWrap;

            // Spreads the icons evenly: the width left after the icons is split into count + 1
            // equal gaps. For example, a width of 640 with four 72-wide buttons gives xDelta = 352
            // and spacing = 352 / 5 = 70 (integer division). The buttons land at x = 70, 212, 354
            // and 496.
            int xDelta = this.Width - (_iconWidth * this._picBoxArray.Count);
            _xSpacing = xDelta / (this._picBoxArray.Count + 1);
            for (int i = 0; i <= this._picBoxArray.Count - 1; i++)
            {
                TpsCtrlPicButtonEx ctrl = (TpsCtrlPicButtonEx)this._picBoxArray[i];
                // Each button is one gap plus one button width to the right of the previous one.
                // Its label is set 15 pixels left of the button and 80 pixels below it.
                ctrl.Location = new Point(_xSpacing + i * (_xSpacing + ctrl.Size.Width), _ySpacing);
                ((System.Windows.Forms.Control)this._lblArray[i]).Location = new Point(ctrl.Location.X - 15, ctrl.Location.Y + 80);
            }
        }

        /// <summary>
        /// Wraps a message into the localized "unexpected" template and shows it with a hand icon
        /// and an OK button, owned by this view's parent. It is used by the subscribe and
        /// unsubscribe methods.
        /// </summary>
        private void ShowErrorMessageBox(string message)
        {
            GTPUMessageBox.Show(
                    this.Parent, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOT_MSGBOX_COMMON_UNEXPECTED"), (object)message), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
        }
        //---------------------------------------------------------
        //
        //	Method to update the Spot application 
        //	depending of controller mode
        //
        //---------------------------------------------------------
        private void UpdateSpotView()
        {
            // Manual actions are allowed only outside Auto mode and only while no program is
            // executing. Both the up and down images are set to the grey picture, so a press shows
            // no change while the button is disabled.
            if (this._opMode == CtrlOperatingMode.Auto || _isExecuting)
            {
                this._btnManualActions.UpImage = this._tpsRm.GetImage("Manual_grey_up72.gif");
                this._btnManualActions.DownImage = this._tpsRm.GetImage("Manual_grey_up72.gif");
                this._btnManualActions.Enabled = false;
                this._lblManualActions.ForeColor = System.Drawing.Color.Gray;
            }
            else
            {
                // Restores the normal image pair and black text. This is how the button becomes
                // usable again after a mode or execution change once the desktop is visible.
                this._btnManualActions.UpImage = this._tpsRm.GetImage("Manual_up72.gif");
                this._btnManualActions.DownImage = this._tpsRm.GetImage("Manual_dn72.gif");
                this._btnManualActions.Enabled = true;
                this._lblManualActions.ForeColor = System.Drawing.Color.Black;
            }
        }

        //---------------------------------------------------------
        //
        //	Method for disabling all icons of the Spot Application
        //  when the start up fails.
        //
        //---------------------------------------------------------
        private void StartUpFailure()
        {
            // Called only from the `Install` error paths. It greys out and disables all four
            // icons, so none of the click handlers, which need `_spotSystem`, can be reached after
            // a failed start.
            this._btnStatus.UpImage = this._tpsRm.GetImage("Status_grey_up72.gif");
            this._btnStatus.DownImage = this._tpsRm.GetImage("Status_grey_up72.gif");
            this._btnStatus.Enabled = false;
            this._lblStatus.ForeColor = System.Drawing.Color.Gray;

            this._btnProcessSignals.UpImage = this._tpsRm.GetImage("IO_grey_up72.gif");
            this._btnProcessSignals.DownImage = this._tpsRm.GetImage("IO_grey_up72.gif");
            this._btnProcessSignals.Enabled = false;
            this._lblProcessSignals.ForeColor = System.Drawing.Color.Gray;

            this._btnProcessData.UpImage = this._tpsRm.GetImage("Data_grey_up72.gif");
            this._btnProcessData.DownImage = this._tpsRm.GetImage("Data_grey_up72.gif");
            this._btnProcessData.Enabled = false;
            this._lblProcessData.ForeColor = System.Drawing.Color.Gray;

            this._btnManualActions.UpImage = this._tpsRm.GetImage("Manual_grey_up72.gif");
            this._btnManualActions.DownImage = this._tpsRm.GetImage("Manual_grey_up72.gif");
            this._btnManualActions.Enabled = false;
            this._lblManualActions.ForeColor = System.Drawing.Color.Gray;
        }

        //-----------------------------------------------------
        //
        //	Methods for subscribe of Signals (Class Attributes)
        //  in current active View SpotViewStatus, SpotViewProcess, ....
        //
        //-----------------------------------------------------
        private void SubscribeToCtrl()
        {
            // Exceptions from a sub-view's `Subscribe` are reported in a message box instead of
            // propagating. The flag is then left false, so a later call can try again.
            try
            {
                // Skips when already subscribed, so repeated calls from a click and from
                // `Activate` do not subscribe the same view twice.
                if(!_isSubscribingToController)
                {
                    switch (this._activeView)
                    {
                        case ActiveView.Status:
                            _spotViewStatus.Subscribe();
                            break;
                        case ActiveView.ProcessSignals:
                            _spotViewProcessSignals.Subscribe();
                            break;
                        case ActiveView.ProcessData:
                            _spotViewProcessData.Subscribe();
                            break;
                        case ActiveView.ManualActions:
                            _spotViewManualActions.Subscribe();
                            break;
                    // With no active view nothing is subscribed, yet the flag below is still set
                    // true, and the next `UnSubscribeToCtrl` simply clears it.
                    default:
                            break;
                    }

                // Set only after the view's `Subscribe` returned without throwing.
                _isSubscribingToController = true;
                }
            }
            catch (Exception tse)
            {
                ShowErrorMessageBox(tse.ToString());
            }
        }

        //-----------------------------------------------------
        //
        //	Methods for unsubscribe of Signals (Class Attributes)
        //  in current active View SpotViewStatus, SpotViewProcess, ....
        //
        //-----------------------------------------------------
        private void UnSubscribeToCtrl()
        {
            // Mirror of `SubscribeToCtrl`. It does nothing unless a subscription is recorded,
            // which makes it harmless to call from `Deactivate`, from `OnSpotDialogClosing` and
            // again from `Dispose`.
            try
            {
                if(_isSubscribingToController)
                {
                    switch (this._activeView)
                    {
                        case ActiveView.Status:
                            _spotViewStatus.UnSubscribe();
                            // After unsubscribing, the task the user picked in the sub-view is
                            // copied into the shared `_selectedTask`, so the next sub-view opens
                            // on the same task. The status, data and manual views are copied this
                            // way.
                            _selectedTask = SpotViewStatus.SelectedTask;
                            break;
                        case ActiveView.ProcessSignals:
                            _spotViewProcessSignals.UnSubscribe();
                            break;
                        case ActiveView.ProcessData:
                            _spotViewProcessData.UnSubscribe();
                            _selectedTask = SpotViewData.SelectedTask;
                            break;
                        case ActiveView.ManualActions:
                            _spotViewManualActions.UnSubscribe();
                            _selectedTask = SpotViewManualAction.SelectedTask;
                            break;
                    default:
                            break;
                    }
                    // Cleared only when the switch finished without an exception. If an
                    // `UnSubscribe` throws, the flag stays true and a later call will retry.
                    _isSubscribingToController = false;
                }
            }

            catch (Exception tse)
            {
                ShowErrorMessageBox(tse.ToString());
            }
        }
		

        //-----------------------------------------------------
        //
        //	Method for showing View after pressing
        //  the icon at the desktop.
        //
        //-----------------------------------------------------
        private void SpotDesktopClicked(object sender, System.EventArgs e)
        {
            // Each click follows the same sequence: record the active view, dispose any earlier
            // dialog of that kind, build a new one with the current mode (and task where taken),
            // hook its `Closing`, show it, and finally subscribe it. `SubscribeToCtrl` therefore
            // always acts on the dialog just created.
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                if (sender == this._btnStatus)
                {
                    this._activeView = ActiveView.Status;
                    // Global data is refreshed before the status dialog is built, so it is created
                    // from current values.
                    _spotSystem.GlobalState.UpdateGlobalData();
                    // A dialog left from a previous opening is disposed and replaced, so every
                    // click starts with a fresh instance.
                    if (this._spotViewStatus != null)
                    {
                        this._spotViewStatus.Dispose();
                        this._spotViewStatus = null;
                    }
                    this._spotViewStatus = new SpotViewStatus(this._spotSystem, this._tpsRm, _opMode, _selectedTask);
                    _spotViewStatus.Closing += new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = true;
                    _spotViewStatus.ShowMe(this);
                }
                else if (sender == this._btnProcessSignals)
                {
                    this._activeView = ActiveView.ProcessSignals;
                    if (this._spotViewProcessSignals != null)
                    {
                        this._spotViewProcessSignals.Dispose();
                        this._spotViewProcessSignals = null;
                    }
                    this._spotViewProcessSignals = new SpotViewProcess(this._spotSystem, this._tpsRm, _opMode);
                    _spotViewProcessSignals.Closing += new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = true;

                    _spotViewProcessSignals.ShowMe(this);
                }
                else if (sender == this._btnProcessData)
                {
                    this._activeView = ActiveView.ProcessData;
                    if (this._spotViewProcessData != null)
                    {
                        this._spotViewProcessData.Dispose();
                        this._spotViewProcessData = null;
                    }
                    // The data view receives an empty string for its fourth argument and the
                    // shared selected task after it.
                    this._spotViewProcessData = new SpotViewData(this._spotSystem, this._tpsRm, _opMode, string.Empty, _selectedTask);
                    _spotViewProcessData.Closing += new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = true;

                    _spotViewProcessData.ShowMe(this);
                }
                else if (sender == this._btnManualActions)
                {
                    this._activeView = ActiveView.ManualActions;
                    if (this._spotViewManualActions != null)
                    {
                        this._spotViewManualActions.Dispose();
                        this._spotViewManualActions = null;
                    }

                    this._spotViewManualActions = new SpotViewManualAction(this._spotSystem, this._tpsRm, _opMode, _selectedTask);
                    _spotViewManualActions.Closing += new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = true;

                    _spotViewManualActions.ShowMe(this);
                    // After the manual actions dialog is shown, the service routine object checks
                    // the Spot tasks for an active routine. `Activate` repeats this check when the
                    // view comes back.
                    _spotServiceRoutine.CheckActiveRoutine(_spotSystem.SpotTasks);
                }
                // Subscription happens last, after the dialog exists and `_activeView` names it,
                // because `SubscribeToCtrl` dispatches on `_activeView`.
                SubscribeToCtrl();
            }
            catch (Exception tae)
            {
                // The view name is captured before `_activeView` is reset, so the error text says
                // which view failed to open. The reset keeps later mode changes repainting the
                // desktop.
                string viewName = this._activeView.ToString();
                this._activeView = ActiveView.None;
                GTPUMessageBox.Show(
                    this.Parent.Parent, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"), (object)viewName, (object)tae.Message), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
            }
            finally 
            {
                // Runs on both the success and the error path, so the wait cursor never stays on
                // after a click.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Runs when a sub-view dialog starts closing. Its order matters: it unsubscribes first
        /// (which also saves the selected task), then unhooks this handler, closes and disposes the
        /// dialog, refreshes the manual actions icon, and only then marks no view as active.
        /// </summary>
        private void OnSpotDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            try
            {
                if ((GTPUMasterDialog)sender != null)
                {
                    UnSubscribeToCtrl();

                    GTPUMasterDialog sid = (GTPUMasterDialog)sender;
                    // The handler is removed and `_isSubscribingDialogClosing` cleared before
                    // `CloseMe`, so the dialog is no longer linked to this view when it is closed
                    // and disposed, and `Dispose` will not try to unhook it again.
                    sid.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = false;
                    sid.CloseMe();
                    if (sid != null)
                    {
                        sid.Dispose();
                        sid = null;
                    }
                    // Catches up on any mode or execution change that arrived while the dialog was
                    // open, because the change handlers skip repainting while `_activeView` is not
                    // None.
                    UpdateSpotView();
                    this._activeView = ActiveView.None;
                }
            }

            catch (Exception ee)
            {
                // Whatever failed, the desktop is treated as visible again so that later state
                // changes repaint it.
                this._activeView = ActiveView.None;
            }
        }

        /// <summary>
        /// Always records the new mode. The icons are repainted through `Invoke` on the control's
        /// thread, but only while the desktop itself is showing. Otherwise the refresh waits until
        /// the open dialog closes.
        /// </summary>
        private void on_GlobalState_OperatingModeChanged(object sender, System.EventArgs e)
        {
            // Updates _opMode to how it is now in SpotSystem and updates the view on demand.
            _opMode = _spotSystem.GlobalState.OperatingMode;
            if (this._activeView == ActiveView.None)
            {
                this.Invoke(new System.EventHandler(_onCtrlStatusChange), new Object[] { sender, e });
            }
        }

        /// <summary>
        /// Same pattern as the mode handler, for the executing flag. Both conditions feed
        /// `UpdateSpotView`, which greys manual actions if either applies.
        /// </summary>
        private void GlobalState_ExecutionStatusChanged(object sender, System.EventArgs e)
        {
            // Updates _isExecuting to how it is now in SpotSystem and updates the view on demand.
            _isExecuting = _spotSystem.GlobalState.IsExecuting;
            if (this._activeView == ActiveView.None)
            {
                this.Invoke(new System.EventHandler(_onCtrlStatusChange), new Object[] { sender, e });
            }
        }

        /// <summary>
        /// Target of the `Invoke` calls above. Any exception from the repaint is swallowed so that
        /// it does not propagate back through the `Invoke` call.
        /// </summary>
        private void _onCtrlStatusChange(object sender, System.EventArgs e)
        {
            try
            {
                this.UpdateSpotView();
            }
            catch (System.Exception ex)
            {
            };
        }

        /// <summary>
        /// Always marshals to the control's thread with `Invoke`, whatever view is active, because
        /// it only toggles the simulated indicator.
        /// </summary>
        private void on_SimulatedChanged(object sender, System.EventArgs e)
        {
            System.EventHandler eh = new System.EventHandler(_invoke_SimulatedChanged);
            this.Invoke(eh, new Object[] { sender, e });
        }

        /// <summary>
        /// Shows the simulated icon exactly when the global state reports simulation. `Install`
        /// sets the same value once at start.
        /// </summary>
        private void _invoke_SimulatedChanged(object sender, System.EventArgs e)
        {
            this._iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
        }

        //-----------------------------------------------------
        //
        //	ITpsViewActivation interface implementated methods
        //  Deactivate () and Activate () 
        //  are called from HMI engine when this View is loaded or
        //  removed from GUI
        //-----------------------------------------------------

        void ITpsViewActivation.Deactivate() //ITpsViewActivation member
        {
            // When the host hides this view while a sub-view is open, the controller subscription
            // is dropped and the wait cursor is shown during the call. The dialog itself stays
            // open and `_activeView` keeps its value, so `Activate` can restore it.
            try 
            {
                if (this._activeView != ActiveView.None)
                {
                    Cursor curs = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
				UnSubscribeToCtrl();
                    Cursor.Current = curs;
                }
            }
            catch (Exception ex)
            {
            };
        }

        /// <summary>
        /// Counterpart of `Deactivate`: it re-subscribes the still-open sub-view and refreshes its
        /// display, since controller changes made while the view was inactive were not received.
        /// The data view is only re-subscribed and gets no appearance refresh.
        /// </summary>
        void ITpsViewActivation.Activate() //ITpsViewActivation member
        {
            try 
            {
                if (this._activeView != ActiveView.None)
                {
                    Cursor _curs = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;

                    SubscribeToCtrl();
                    if (this._activeView == ActiveView.Status)
                    {
                        // The status view is the only one that reloads global data before
                        // redrawing.
                        _spotSystem.GlobalState.UpdateGlobalData();
                        this._spotViewStatus.UpdateAppearance();
                    }
                    else if (_activeView == ActiveView.ProcessSignals)
                    {
                        this._spotViewProcessSignals.UpdateAppearance();
                    }
                    else if (_activeView == ActiveView.ManualActions)
                    {
                        this._spotViewManualActions.UpdateModeAppearance();
                        this._spotServiceRoutine.CheckActiveRoutine(this._spotSystem.SpotTasks);
                    }
                // Restores the cursor that was active before. If an exception is thrown earlier,
                // this line is skipped and the error is swallowed.
                Cursor.Current = _curs;
            }
            }
            catch (Exception ex)
            {
            };
        }

        /// <summary>
        /// Sets the shared abort flag back to true, the opposite of the reset done at the start of
        /// the constructor.
        /// </summary>
        public void Uninstall()
        {
            SpotSystem.AbortInit = true;
        }

        //---------------------------------------------------------------
        //
        //	Method Installed for initial settings of Spot application
        //  method is mandatory, specified in interface ITpsViewSetup 
        //
        //---------------------------------------------------------------
        public  bool Install(object sender, object data)
        {
            
        // Second start-up stage after the constructor. It creates the Spot system and service
        // routine, seeds the shared task, reads the initial mode and execution state, hooks the
        // three global state events, and paints the manual actions icon. Any failure disables all
        // icons and shows a start-up message.
        try
            {
                // Stays null if the sender does not implement `ITpsViewLaunchServices`, because
                // `as` gives null in that case rather than throwing.
                this._iTpsSite = sender as ITpsViewLaunchServices;

                this._spotSystem = new SpotSystem(this._tpsRm);
                this._spotServiceRoutine = new ServiceRoutine(this._tpsRm);
                // Seeded only once per process, because the field is static. Later instances keep
                // whatever task the user last selected, and this assumes the Spot system lists at
                // least one task.
                if (_selectedTask == null)
                {
                    _selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
                }

                // The initial values are read before the handlers are attached, and
                // `UpdateSpotView` then paints from them. Later changes arrive through the events.
                this._opMode = _spotSystem.GlobalState.OperatingMode;
                this._isExecuting = _spotSystem.GlobalState.IsExecuting;

                _spotSystem.GlobalState.OperatingModeChanged += new EventHandler(on_GlobalState_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(GlobalState_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
                _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;

                UpdateSpotView();
            }
            catch (XmlException xe)
            {
                StartUpFailure();
                GTPUMessageBox.Show(
                    this, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOTEXE_TXT_ERR_CONFIGERR"), (object)xe.ToString()), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
            }
            catch (Exception e)
            {
                StartUpFailure();
                GTPUMessageBox.Show(
                   this, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_STARTUPNOK"), (object)e.ToString()), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
            }
            catch
            {
                StartUpFailure();
                GTPUMessageBox.Show(
                    this, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_STARTUPNOK"), (object)string.Empty), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
			}       
            // Returns true whether or not start-up succeeded. A failure is reported only through
            // the greyed icons and the message box.
            return true;
        }
        #region Desposing


        /////////////////////////////////////
        //
        // protected override void Dispose( bool disposing )
        // Cleans up resources                                
        //
        /////////////////////////////////////
        protected override void Dispose(
        bool disposing)
        {
            // Kept in a local because `_tpsRm` is set to null below, while the catch block still
            // needs it for its message.
            TpsResourceManager rm = this._tpsRm;
            try
            {
                // Cleanup runs at most once: after `base.Dispose` the `IsDisposed` check skips
                // everything on a repeated call.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Unsubscribing comes first, while the active dialog still exists for
                        // `UnSubscribeToCtrl` to call into.
                        this.UnSubscribeToCtrl();
                        if (this._spotServiceRoutine != null)
                        {
                            this._spotServiceRoutine.Dispose();
                            this._spotServiceRoutine = null;
                        }
                        if (this._spotViewStatus != null)
                        {
                            // The `Closing` handler is removed only while the flag says a dialog
                            // is still hooked. A dialog that already went through
                            // `OnSpotDialogClosing` has had it removed there.
                            if (_isSubscribingDialogClosing)
                            {
                                this._spotViewStatus.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                            }
                            this._spotViewStatus.Dispose();
                            this._spotViewStatus = null;
                        }
                        if (this._spotViewProcessData != null)
                        {
                            if(_isSubscribingDialogClosing)
                            {
                                this._spotViewProcessData.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                            }
                            this._spotViewProcessData.Dispose();
                            this._spotViewProcessData = null;
                        }
                        if (this._spotViewProcessSignals != null)
                        {
                            if (_isSubscribingDialogClosing)
                            {
                                this._spotViewProcessSignals.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                            }
                            this._spotViewProcessSignals.Dispose();
                            this._spotViewProcessSignals = null;
                        }
                        if (this._spotViewManualActions != null)
                        {
                            if (_isSubscribingDialogClosing)
                            {
                                this._spotViewManualActions.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                            }
                            this._spotViewManualActions.Dispose();
                            this._spotViewManualActions = null;
                        }

                        if (this._introPanel != null)
                        {
                            this._introPanel.Dispose();
                            this._introPanel = null;
                        }
                        if (this._picRobotWareSpot != null)
                        {
                            this._picRobotWareSpot.Dispose();
                            this._picRobotWareSpot = null;
                        }
                        // The buttons and labels are disposed through the two lists. The lists are
                        // then cleared so that a second pass finds nothing to dispose.
                        if (this._picBoxArray != null)
                        {
                            foreach (TpsCtrlPicButtonEx ctrl in this._picBoxArray)
                            {
                                if (ctrl != null)
                                {
                                    ctrl.Dispose();
                                }
                            }
                            this._picBoxArray = null;
                        }
                        if (this._lblArray != null)
                        {
                            foreach (TpsLabel lb in this._lblArray)
                            {
                                if (lb != null)
                                {
                                    lb.Dispose();
                                }
                            }
                            this._lblArray = null;
                        }
                        if (this._tpsRm != null)
                        {
                           
                            this._tpsRm = null;
                        }
                        // The three global state handlers are detached before the Spot system is
                        // disposed, so its events can no longer call into this disposed view.
                        if (this._spotSystem != null)
                        {
                            _spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(on_GlobalState_OperatingModeChanged);
                            _spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(GlobalState_ExecutionStatusChanged);
                            _spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);
                            this._spotSystem.Dispose();
                            this._spotSystem = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                // Any cleanup error is shown using the local resource manager copy, owned by the
                // grandparent control, and is not rethrown.
                GTPUMessageBox.Show(
                    this.Parent.Parent, (MessageBoxEventHandler)null, rm.GetString("SPOT_MSGBOX_TXT_CLOSINGDOWN") + e.Message, rm.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
            }
        }
        #endregion
    }
}
