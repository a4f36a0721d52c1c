/*
 * Builds the dispense welcome desktop, a row of four picture buttons that each open a subview:
 * status, process signals, process data and manual actions. The constructor loads the resource
 * texts, creates the DispenseSystem, picks a default task and hooks the global-state events. If
 * any of this fails, it shows an error panel in place of the desktop. A button click records the
 * chosen view in _activeView, refreshes the controller data that view needs, replaces any earlier
 * instance of that subview, shows it and then subscribes to the controller. The subview's Closing
 * event undoes those subscriptions and returns to the desktop, and the pendant's Activate and
 * Deactivate calls suspend and resume them while a subview stays open. The manual-actions button
 * is greyed out in Auto mode or while a program is executing.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
  /// <summary>
  /// Acts as the desktop dialog and receives activation calls from the pendant through
  /// ITpsViewActivation, so subscriptions can be dropped while the view is hidden.
  /// </summary>
  public class TpsViewDispenseWelcome : DispensMasterDialog, ITpsViewActivation
  {
    /// <summary>
    /// Which subview is open; None means the desktop itself is showing, and only then do the mode
    /// and execution handlers repaint the desktop.
    /// </summary>
    enum ActiveView
    {
      None           = 0,
      Status         = 1,
      ProcessSignals = 2,
      ProcessData    = 3,
      ManualActions  = 4
    };

    /// <summary>
    /// Parallel lists: the label at index i belongs to the button at index i, in the order status,
    /// signals, data, manual, as filled in CreateDesktopLayout; the layout loop and Dispose both
    /// walk them.
    /// </summary>
    private ArrayList       _lblArray = new ArrayList();
    private ArrayList       _picBoxArray = new ArrayList();
    /// <summary>
    /// Cached operating mode, kept current by on_GlobalState_OperatingModeChanged; it decides the
    /// manual button's state and is handed to the process-signals view.
    /// </summary>
    private CtrlOperatingMode _opMode;
    private DispenseSystem _dispenseSystem = null;
    private TpsResourceManager _tpsRm = null;
    private DispenseViewStatus _dispenseViewStatus = null;
    private DispenseViewProcess _dispenseViewProcessSignals = null;
    private DispenseViewData _dispenseViewProcessData = null;
    private DispenseViewManual _dispenseViewManualActions = null;
    private ActiveView _activeView = ActiveView.None;
    private TpsLabel _lblStatus = null;
    private TpsLabel _lblProcessSignals = null;
    private TpsLabel _lblProcessData = null;
    private TpsLabel _lblManualActions = null;
    private TpsCtrlPicButtonEx _picStatus = null;
    private TpsCtrlPicButtonEx _picProcessSignals = null;
    private TpsCtrlPicButtonEx _picProcessData = null;
    private TpsCtrlPicButtonEx _picManualActions = null;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _picRobotWareDispense = null;
    private System.Windows.Forms.Panel _introPanel = null;
    /// <summary>
    /// Static, so the chosen task outlives this view instance; the first construction sets it to
    /// the first dispensing task, and leaving the status or process-data view copies that view's
    /// selection back.
    /// </summary>
    private static string _selectedTask = null;
    /// <summary>
    /// Fixed vertical position of the button row, in pixels.
    /// </summary>
    private int _ySpacing = 145;
    /// <summary>
    /// Nominal icon width used only to work out the horizontal gaps; each button's own width is
    /// used for placement.
    /// </summary>
    private int _iconWidth = 72;
    /// <summary>
    /// Gap between buttons, computed in CreateDesktopLayout.
    /// </summary>
    private int _xSpacing = 0;
    /// <summary>
    /// Set when a Closing handler is attached to a subview; Dispose detaches handlers only while it
    /// is set.
    /// </summary>
    private bool _isSubscribingDialogClosing = false;
    private bool _isExecuting = false;
    /// <summary>
    /// Guards SubscribeToCtrl and UnSubscribeToCtrl so repeated calls neither subscribe twice nor
    /// unsubscribe what was never subscribed.
    /// </summary>
    private bool _isSubscribingToController = false;
    /// <summary>
    /// Same guard for the equipment active-signal subscriptions.
    /// </summary>
    private bool _isSubscribingActiveSignal = false;

    public TpsViewDispenseWelcome()
    {
      try
      {
        // Every later text and image comes from this manager; if it cannot be created, nothing
        // else can be looked up, so the handler below uses literal text.
        this._tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Dispense.strings",
                                              TafAssembly.Load(
                                              "FlexPendantDispenseTexts.dll"));
      }
      catch (System.Exception ex)
      {
        // The error label is built with fixed English text because no resource strings are
        // available on this path.
        TpsLabel lblError = new TpsLabel();
        lblError.Size = new System.Drawing.Size(540, 300);
        lblError.BackColor = Color.LightSteelBlue;
        lblError.Location = new System.Drawing.Point(50, 50);
        lblError.Font = TpsFont.Font14b;
        lblError.Text =  "RobotWare Dispense.\n " +
                        "An unexpected error occurred while starting up.\n\n" +
                        "Close view and check RobotWare Dispense installation.\n\n" +
                        "Error message: " + ex.ToString() ;
        lblError.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
        lblError.WordWrap = true;
        // create panel and add message
        _introPanel = new System.Windows.Forms.Panel();                        
        _introPanel.Size = new System.Drawing.Size(640, 390);
        _introPanel.Location = new System.Drawing.Point(0,0);
        _introPanel.BackColor = Color.White;
        _introPanel.Controls.Add(lblError);
        // add panel to master dialog
        this.Controls.Add(_introPanel);
        _introPanel.BringToFront();
        // Leaves the constructor with no DispenseSystem and no buttons; the error panel is the
        // whole view.
        return;
      }

      try
      {
        this._dispenseSystem = new DispenseSystem();
        // Only the first construction chooses a task, taking the name of the task at index 0;
        // later instances keep the static value.
        if (_selectedTask == null)
          _selectedTask = ((DispensingTask)this._dispenseSystem.DispensingTasks[0]).TaskName;
        // Snapshots mode and execution state before UpdateDispenseView uses them below.
        this._opMode = this._dispenseSystem.GlobalState.OperatingMode;
        this._isExecuting = _dispenseSystem.GlobalState.IsExecuting;
        // The layout is built before the handlers are attached, so a state event that calls
        // UpdateDispenseView finds the buttons already created.
        this.CreateDesktopLayout();
        this._dispenseSystem.GlobalState.OperatingModeChanged += new EventHandler(
            this.on_GlobalState_OperatingModeChanged);
        _dispenseSystem.GlobalState.ExecutionStatusChanged += new EventHandler(
            this.GlobalState_ExecutionStatusChanged);
        _dispenseSystem.GlobalState.SimulatedChanged += new EventHandler(
           this.on_SimulatedChanged);

        // Shows the dry-mode picture from the current IsDry value; on_SimulatedChanged keeps it
        // current afterwards.
        _picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;
        // Needed at startup because CreateDesktopLayout gives the manual button no images; this
        // call picks the normal or grey set.
        this.UpdateDispenseView();
      }    
      catch (XmlException ex)
      {
        // only used to displayed modal
        GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure),
          string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_STARTUPCONFIGFILE"), ex.ToString()),
          _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_STARTUPNOK"),
          MessageBoxIcon.Error,
          MessageBoxButtons.OK);
      }
      catch (System.Exception ex)
      {
        // only used to displayed modal
        GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure),
          string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_STARTUPNOK"), ex.ToString()),
          _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_STARTUPNOK"),
          MessageBoxIcon.Error,
          MessageBoxButtons.OK);
      }
      catch
      {
        // only used to displayed modal
        GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure), _tpsRm.GetString("OPTGLD_MSGBOX_TXT_STARTUPNOK"),
          _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_STARTUPNOK"),
          MessageBoxIcon.Error,
          MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Creates the four buttons and labels, the centred banner picture, and spaces the buttons
    /// evenly across the view's width.
    /// </summary>
    private void CreateDesktopLayout()
    {
      this.Text = this._tpsRm.GetString("OPTGLD_DESKTOP_TXT_CAPTION");

      // create buttons etc
      this._picStatus = new TpsCtrlPicButtonEx();
      this._picProcessSignals = new TpsCtrlPicButtonEx();
      this._picProcessData = new TpsCtrlPicButtonEx();
      this._picManualActions = new TpsCtrlPicButtonEx();

      this._lblStatus = new TpsLabel();
      this._lblProcessSignals = new TpsLabel();
      this._lblProcessData = new TpsLabel();
      this._lblManualActions = new TpsLabel();

      this._picRobotWareDispense = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
      // The banner is centred horizontally: x is half the panel width minus half the image width,
      // and y is 40.
      this._picRobotWareDispense.Size = this._tpsRm.GetImage("RobotWareDispense.jpg").Size;
      this._picRobotWareDispense.Location = new System.Drawing.Point(this.MainPanel.Width / 2 - this._tpsRm.GetImage("RobotWareDispense.jpg").Width / 2, 40);
      this._picRobotWareDispense.Image = this._tpsRm.GetImage("RobotWareDispense.jpg");
      
      // add buttons to desktop
      this.MainPanel.Controls.Add(this._picStatus);
      this.MainPanel.Controls.Add(this._picProcessSignals);
      this.MainPanel.Controls.Add(this._picProcessData);
      this.MainPanel.Controls.Add(this._picManualActions);

      this.MainPanel.Controls.Add(_lblStatus);
      this.MainPanel.Controls.Add(_lblProcessSignals);
      this.MainPanel.Controls.Add(_lblProcessData);
      this.MainPanel.Controls.Add(_lblManualActions);
      this.MainPanel.Controls.Add(this._picRobotWareDispense);

      // add button base arrays
      this._picBoxArray = new ArrayList();
      this._lblArray = new ArrayList();

      this._picBoxArray.Add(this._picStatus);
      this._lblArray.Add(this._lblStatus);
      this._picBoxArray.Add(this._picProcessSignals);
      this._lblArray.Add(this._lblProcessSignals);
      this._picBoxArray.Add(this._picProcessData);
      this._lblArray.Add(this._lblProcessData);
      this._picBoxArray.Add(this._picManualActions);
      this._lblArray.Add(this._lblManualActions);

      // create buttons
      this._picStatus.UpImage = _tpsRm.GetImage("DPStatus_up72.gif");
      this._picStatus.DownImage = _tpsRm.GetImage("DPStatus_dn72.gif");
      // The status button's size comes from its up image; the other three copy it, so every button
      // uses the same size.
      this._picStatus.Size = _tpsRm.GetImage("DPStatus_up72.gif").Size;
      this._picStatus.Click += new System.EventHandler(this.DispenseDesktopClicked);

      this._lblStatus.Font = TpsFont.Font13b;
      this._lblStatus.ForeColor = Color.Black;
      // Labels are 30 pixels wider than the icon, and the placement loop shifts them 15 pixels
      // left so they are centred under it.
      this._lblStatus.Size = new System.Drawing.Size(_tpsRm.GetImage("DPStatus_up72.gif").Size.Width + 30, 50);
      this._lblStatus.Text = _tpsRm.GetString("OPTGLD_DESKTOP_TXT_STATUS");
      this._lblStatus.TextAlignment = ContentAlignment.TopCenter;
      this._lblStatus.WordWrap = true;

      this._picProcessSignals.UpImage = _tpsRm.GetImage("DPIO_up72.gif");
      this._picProcessSignals.DownImage = _tpsRm.GetImage("DPIO_dn72.gif");
      this._picProcessSignals.Size = _picStatus.Size;
      this._picProcessSignals.Click += new System.EventHandler(this.DispenseDesktopClicked);

      this._lblProcessSignals.Font = _lblStatus.Font;
      this._lblProcessSignals.ForeColor = _lblStatus.ForeColor;
      this._lblProcessSignals.Size = _lblStatus.Size;
      this._lblProcessSignals.Text = _tpsRm.GetString("OPTGLD_DESKTOP_TXT_PROCESS");
      this._lblProcessSignals.TextAlignment = _lblStatus.TextAlignment;
      this._lblProcessSignals.WordWrap = _lblStatus.WordWrap;

      this._picProcessData.UpImage = _tpsRm.GetImage("DPData_up72.gif");
      this._picProcessData.DownImage = _tpsRm.GetImage("DPData_dn72.gif");
      this._picProcessData.Size = _picStatus.Size;
      this._picProcessData.Click += new System.EventHandler(this.DispenseDesktopClicked);

      this._lblProcessData.Font = _lblStatus.Font;
      this._lblProcessData.ForeColor = _lblStatus.ForeColor;
      this._lblProcessData.Size = _lblStatus.Size;
      this._lblProcessData.Text = _tpsRm.GetString("OPTGLD_DESKTOP_TXT_DATA");
      this._lblProcessData.TextAlignment = _lblStatus.TextAlignment;
      this._lblProcessData.WordWrap = _lblStatus.WordWrap;

      // No images are set here for the manual button; UpdateDispenseView chooses the normal or
      // grey pair.
      this._picManualActions.Size = _picStatus.Size;
      this._picManualActions.Click += new System.EventHandler(this.DispenseDesktopClicked);

      this._lblManualActions.Font = _lblStatus.Font;
      this._lblManualActions.ForeColor = _lblStatus.ForeColor;
      this._lblManualActions.Size = _lblStatus.Size;
      this._lblManualActions.Text = _tpsRm.GetString("OPTGLD_DESKTOP_TXT_MANUAL");
      this._lblManualActions.TextAlignment = _lblStatus.TextAlignment;
      this._lblManualActions.WordWrap = _lblStatus.WordWrap;

      // Width left after four 72-pixel icons, split into five equal gaps (before, between and
      // after). For example, a width of 640 leaves 352, and 352 / 5 gives gaps of 70 with integer
      // division.
      int totalSpacing = this.Width - this._iconWidth * this._picBoxArray.Count;
      this._xSpacing = totalSpacing / (this._picBoxArray.Count + 1);

      for (int i = 0; i <= this._picBoxArray.Count - 1; i++)
      {
        TpsCtrlPicButtonEx btn = (TpsCtrlPicButtonEx)_picBoxArray[i];
        // Button i sits at gap + i × (gap + width): with a gap of 70 and width 72 the x values are
        // 70, 212, 354 and 496; each label sits 80 pixels lower and 15 pixels further left.
        btn.Location = new System.Drawing.Point(_xSpacing + i * (_xSpacing + btn.Size.Width), this._ySpacing);
        ((Control)this._lblArray[i]).Location = new System.Drawing.Point(btn.Location.X-15, btn.Location.Y + 80);
      }
      
    }

    /// <summary>
    /// Shows an error box under this view's parent, with the message inserted into the common
    /// unexpected-error text and no callback.
    /// </summary>
    private void ShowErrorMessageBox(string message)
    {
      GTPUMessageBox.Show(this.Parent,
       null,
       string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_COMMON_UNEXPECTED"), message),
       _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
       MessageBoxIcon.Error,
       MessageBoxButtons.OK);
    }

    /// <summary>
    /// The manual-actions button is only usable in a non-Auto mode with nothing executing;
    /// otherwise it gets grey images, is disabled and its label turns grey.
    /// </summary>
    private void UpdateDispenseView()
    {
      if (_opMode == CtrlOperatingMode.Auto || _isExecuting)
      {
        _picManualActions.UpImage = _tpsRm.GetImage("DPManual_grey_up72.gif");
        _picManualActions.DownImage = _tpsRm.GetImage("DPManual_grey_dn72.gif");
        this._picManualActions.Enabled = false;
        this._lblManualActions.ForeColor = Color.Gray;
      }
      else
      {
        _picManualActions.UpImage = _tpsRm.GetImage("DPManual_up72.gif");
        _picManualActions.DownImage = _tpsRm.GetImage("DPManual_dn72.gif");
        this._picManualActions.Enabled = true;
        this._lblManualActions.ForeColor = Color.Black;
      }
    }

    /// <summary>
    /// Refreshes only what the active view shows: status refreshes global data, each equipment's
    /// active signal and each task's data; process signals refreshes all signals; manual actions
    /// refreshes global data; process data and None read nothing.
    /// </summary>
    private void UpdateControllerValues()
    {
      try
      {
        if (this._activeView == ActiveView.Status)
        {
          this._dispenseSystem.GlobalState.UpdateGlobalData();
          foreach (Equipment equipment in _dispenseSystem.Equipments)
            equipment.UpdateActiveSignalValue();
          foreach (DispensingTask task in this._dispenseSystem.DispensingTasks)
            task.UpdateTaskData();
        }
        else if (this._activeView == ActiveView.ProcessSignals)
        {
          foreach (Equipment equipment in _dispenseSystem.Equipments)
            equipment.UpdateAllSignalValues();
        }
        else if (this._activeView == ActiveView.ManualActions)
        {
          this._dispenseSystem.GlobalState.UpdateGlobalData();
        }
      }
      catch (System.Exception ex)
      {
        throw (ex);
      }
    }

    /// <summary>
    /// Only the status and process-signals views subscribe to anything, but the flag is set for
    /// every view, so UnSubscribeToCtrl still runs its branch later, for example to save the
    /// process-data task.
    /// </summary>
    private void SubscribeToCtrl()
    {
      try
      {
        if (this._isSubscribingToController == false)
        {
          if (this._activeView == ActiveView.Status)
          {
            // Task subscriptions are activated in the controller for the status view's selected
            // task before the view subscribes to its own events.
            this._dispenseViewStatus.ActivateTaskSubscriptionsInController(DispenseViewStatus.SelectedDPTask);
            this._dispenseViewStatus.Subscribe();
          }
          else if (this._activeView == ActiveView.ProcessSignals)
            this._dispenseViewProcessSignals.ActivateEquipmentsSubscriptionsInController();

          this._isSubscribingToController = true;
        }
      }
      catch (System.Exception ex)
      {
        this.ShowErrorMessageBox(ex.ToString());
      }
    }

    /// <summary>
    /// Undoes SubscribeToCtrl for the active view. For status it removes the view's subscriptions,
    /// then the task and active-signal subscriptions, and saves the selected task; for process data
    /// it only saves the task. Errors are shown in a message box rather than thrown.
    /// </summary>
    private void UnSubscribeToCtrl()
    {
      try
      {
        if (this._isSubscribingToController == true)
        {
          if (this._activeView == ActiveView.Status)
          {
            this._dispenseViewStatus.UnSubscribe();
            this._dispenseViewStatus.DeActivateTaskSubscriptionsInController(DispenseViewStatus.SelectedDPTask);
            this.DeActivateActiveSignalSubscriptionsInController();
            // Saving the task here makes the next status or process-data view open on the same
            // task.
            _selectedTask = DispenseViewStatus.SelectedTask;
          }
          else if (this._activeView == ActiveView.ProcessSignals)
          {
            this._dispenseViewProcessSignals.DeActivateEquipmentsSubscriptionsInController();
          }
          else if (this._activeView == ActiveView.ProcessData)
          {
            _selectedTask = DispenseViewData.SelectedTask;
          }

          // The flag is cleared only if every step above succeeded; after an exception it stays
          // set.
          this._isSubscribingToController = false;
        }
      }
      catch (System.Exception ex)
      {
        this.ShowErrorMessageBox(ex.ToString());
      }
    }

    /// <summary>
    /// Subscribes each equipment to its active signal once; the flag is set even when there is no
    /// equipment, which keeps this call and the deactivate call paired.
    /// </summary>
    public void ActivateActiveSignalSubscriptionsInController()
    {
      if (!this._isSubscribingActiveSignal)
      {
        if (this._dispenseSystem.Equipments.Count > 0)
        {
          foreach (Equipment equipment in this._dispenseSystem.Equipments)
            equipment.SubscribeActiveSig();
        }
        this._isSubscribingActiveSignal = true;
      }
    }

    /// <summary>
    /// Reverses ActivateActiveSignalSubscriptionsInController, and does nothing if it is not
    /// active.
    /// </summary>
    public void DeActivateActiveSignalSubscriptionsInController()
    {
      if (this._isSubscribingActiveSignal)
      {
        if (this._dispenseSystem.Equipments.Count > 0)
        {
          foreach (Equipment equipment in this._dispenseSystem.Equipments)
            equipment.UnSubscribeActiveSig();
        }
        this._isSubscribingActiveSignal = false;
      }
    }

    /// <summary>
    /// Runs when the startup error box is closed and covers the dialog with a white panel holding
    /// the resource "close view" text.
    /// </summary>
    private void StartUpFailure(object sender, MessageBoxEventArgs e)
    {
      TpsLabel lblError = new TpsLabel();
      lblError.Size = new System.Drawing.Size(540, 240);
      lblError.BackColor = Color.LightSteelBlue;
      lblError.Location = new System.Drawing.Point(50, 50);
      lblError.Font = TpsFont.Font16b;
      lblError.Text = this._tpsRm.GetString("OPTGLD_ERROR_TXT_CLOSEVIEW");
      lblError.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
      lblError.WordWrap = true;
      // create panel and add message
      _introPanel = new System.Windows.Forms.Panel();                        
      _introPanel.Size = new System.Drawing.Size(640, 390);
      _introPanel.Location = new System.Drawing.Point(0,0);
      _introPanel.BackColor = Color.White;
      _introPanel.Controls.Add(lblError);
      // add panel to master dialog
      this.Controls.Add(_introPanel);
      _introPanel.BringToFront();
    }

    #region DPBut_Click()
    /// <summary>
    /// Shared click handler for the four buttons; the sender decides which subview opens.
    /// </summary>
    private void DispenseDesktopClicked(object sender, EventArgs e)
    {
      try
      {
        try
        {
          // A wait cursor is shown while the view is built; the outer finally always restores the
          // default cursor, even after an error.
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

          if (sender == this._picStatus)
          {
            // The active view must be set first, because the two calls below branch on it.
            _activeView = ActiveView.Status;
            ActivateActiveSignalSubscriptionsInController();
            UpdateControllerValues();
            
            // Any earlier status view is disposed so only one instance exists at a time.
            if (this._dispenseViewStatus != null)
            {
              this._dispenseViewStatus.Dispose();
              this._dispenseViewStatus = null;
            }

            // The new view opens on the saved task.
            this._dispenseViewStatus = new DispenseViewStatus(_dispenseSystem, _tpsRm, _selectedTask);   
            this._dispenseViewStatus.Closing += new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);
            // Records that a Closing handler is now attached, so Dispose knows to detach it.
            this._isSubscribingDialogClosing = true;
            this._dispenseViewStatus.ShowMe(this); // opens and activates view
          }
          else if (sender == this._picProcessSignals)
          {
            _activeView = ActiveView.ProcessSignals;
            UpdateControllerValues();

            if (this._dispenseViewProcessSignals != null)
            {
              this._dispenseViewProcessSignals.Dispose();
              this._dispenseViewProcessSignals = null;
            }

            this._dispenseViewProcessSignals = new DispenseViewProcess(_dispenseSystem, _tpsRm, this._opMode);
            this._dispenseViewProcessSignals.Closing += new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);
            this._isSubscribingDialogClosing = true;
            this._dispenseViewProcessSignals.ShowMe(this); // opens and activates view
          }
          else if (sender == this._picProcessData) 
          {
            // Process data needs no controller refresh before opening.
            _activeView = ActiveView.ProcessData;
            if (this._dispenseViewProcessData != null)
            {
              this._dispenseViewProcessData.Dispose();
              this._dispenseViewProcessData = null;
            }

            this._dispenseViewProcessData = new DispenseViewData(_dispenseSystem, _tpsRm, _selectedTask);
            this._dispenseViewProcessData.Closing += new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);
            this._isSubscribingDialogClosing = true;
            this._dispenseViewProcessData.ShowMe(this); // opens and activates view
          }
          else if (sender == this._picManualActions)
          {
            // Manual actions refreshes global data before its view opens.
            _activeView = ActiveView.ManualActions;
            UpdateControllerValues();

            if (this._dispenseViewManualActions != null)
            {
              this._dispenseViewManualActions.Dispose();
              this._dispenseViewManualActions = null; 
            }
            this._dispenseViewManualActions = new DispenseViewManual(_dispenseSystem, _tpsRm);
            this._dispenseViewManualActions.Closing += new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);
            this._isSubscribingDialogClosing = true;
            this._dispenseViewManualActions.ShowMe(this);
          }

          // Subscribing happens after the view is shown, and it is skipped if an earlier step
          // threw.
          this.SubscribeToCtrl();
        }
        catch (System.Exception ex)
        {
          // The failing view's name is kept for the message before the state goes back to None,
          // which lets state events repaint the desktop again.
          string activeView = _activeView.ToString();
          this._activeView = ActiveView.None;
          GTPUMessageBox.Show(this.Parent.Parent,
            null,
            string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_ERROPENVIEW"), activeView, ex.Message),
            _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
            MessageBoxIcon.Error,
            MessageBoxButtons.OK);
        }
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
      }
    }
    #endregion


    #region on Dialog Closing event
    /// <summary>
    /// Runs when any subview closes: it unsubscribes, detaches itself, closes and disposes the
    /// subview, and returns the desktop to None.
    /// </summary>
    private void OnDispenseDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
    {
      try
      {
        // A sender that is not a GTPUMasterDialog throws here, and the catch below just resets the
        // state to None.
        GTPUMasterDialog obj = (GTPUMasterDialog)sender;

        if (obj != null)
        {
          this.UnSubscribeToCtrl();

          // For status this also catches the case where UnSubscribeToCtrl skipped its branch; if
          // the signals are already off, the flag makes this a no-op.
          if (this._activeView == ActiveView.Status)
            this.DeActivateActiveSignalSubscriptionsInController();

          // The handler is removed before CloseMe, so any Closing raised by that call does not
          // come back here.
          obj.Closing -= new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);
          this._isSubscribingDialogClosing = false;
          obj.CloseMe();//just to ensure that closed
          obj.Dispose();
          obj = null;

          // Mode and execution changes were not painted while the subview was open, so the manual
          // button is updated now before the state returns to None.
          this.UpdateDispenseView();
          this._activeView = ActiveView.None;
        }
      }
      catch (System.Exception)
      {
        this._activeView = ActiveView.None;
        return;
      }
    }
    #endregion

    #region on Controller Statechanged event
    /// <summary>
    /// The mode is always cached, but the desktop is repainted only when no subview is open; Invoke
    /// runs the repaint on the control's thread.
    /// </summary>
    private void on_GlobalState_OperatingModeChanged(object sender, EventArgs e)
    {
      this._opMode = this._dispenseSystem.GlobalState.OperatingMode;
      if (this._activeView == ActiveView.None)
       this.Invoke(new EventHandler(this._onCtrlStatusChange), new object[] { sender, e });
    }
    #endregion

    #region on GlobalState_ExecutionStatusChanged event
    /// <summary>
    /// Same pattern as the mode handler, for the executing flag.
    /// </summary>
    private void GlobalState_ExecutionStatusChanged(object sender, EventArgs e)
    {
      this._isExecuting = _dispenseSystem.GlobalState.IsExecuting;
      if (this._activeView == ActiveView.None)
        this.Invoke(new EventHandler(this._onCtrlStatusChange), new object[] { sender, e });
    }
    #endregion

    #region onCtrlStatusChange()
    /// <summary>
    /// Repaints the manual button and ignores any exception, so a failed repaint does not escape
    /// the Invoke call.
    /// </summary>
    private void _onCtrlStatusChange(object sender, EventArgs e)
    {
      try
      {
        this.UpdateDispenseView();
      }
      catch (System.Exception)
      {
      }
    }
    #endregion    
    
    /// <summary>
    /// Unlike the other state handlers, this updates the dry-mode picture whatever view is active.
    /// </summary>
    private void on_SimulatedChanged(object sender, EventArgs e)
    {
      this.Invoke(new EventHandler(this._invoke_SimulatedChanged), new object[] { sender, e });
    }

    private void _invoke_SimulatedChanged(object sender, EventArgs e)
    {
      _picDPdrymode.Visible = this._dispenseSystem.GlobalState.IsDry;
    }

    /// <summary>
    /// When the pendant hides this view, subscriptions are dropped but _activeView is kept, so
    /// Activate can restore them; exceptions are ignored.
    /// </summary>
    void ITpsViewActivation.Deactivate()
    {
      try
      {
        if (this._activeView != ActiveView.None)
        {
          this.UnSubscribeToCtrl();
          if (this._activeView == ActiveView.Status)
            this.DeActivateActiveSignalSubscriptionsInController();
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// Restores an open subview after the pendant shows this view again: it refreshes data, redraws
    /// the subview and resubscribes. Process data only resubscribes, which does nothing for it.
    /// </summary>
    void ITpsViewActivation.Activate()
    {
      try
      {
        if (this._activeView != ActiveView.None)
        {
          if (this._activeView == ActiveView.Status)
          {
            this.ActivateActiveSignalSubscriptionsInController();
            this.UpdateControllerValues();
            _dispenseViewStatus.UpdateAppearance();
          }
          else if (this._activeView == ActiveView.ProcessSignals)
          {
            this.UpdateControllerValues();
            _dispenseViewProcessSignals.DisplaySignals();
          }
          else if (this._activeView == ActiveView.ManualActions)
          {
            this.UpdateControllerValues();
            _dispenseViewManualActions.UpdateAppearance();
          }
          this.SubscribeToCtrl();
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// Tears down in order: controller subscriptions, then subviews with their Closing handlers,
    /// then the state-event handlers and the DispenseSystem, then the desktop controls. The
    /// IsDisposed check makes a second call do nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (!this.IsDisposed)
        {
          if (disposing)
          {
            // Subscriptions are removed while the subviews and the DispenseSystem they use still
            // exist.
            this.UnSubscribeToCtrl();

            this.DeActivateActiveSignalSubscriptionsInController();

            if (this._dispenseViewStatus != null)
            {
              // The handler is detached only if one was recorded as attached.
              if (this._isSubscribingDialogClosing)
                this._dispenseViewStatus.Closing -= new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);

              this._dispenseViewStatus.Dispose();
              this._dispenseViewStatus = null;
            }

            if (this._dispenseViewProcessData != null)
            {
              if (this._isSubscribingDialogClosing)
                this._dispenseViewProcessData.Closing -= new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);

              this._dispenseViewProcessData.Dispose();
              this._dispenseViewProcessData = null;
            }

            if (this._dispenseViewProcessSignals != null)
            {
              if (this._isSubscribingDialogClosing)
                this._dispenseViewProcessSignals.Closing -= new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);

              this._dispenseViewProcessSignals.Dispose();
              this._dispenseViewProcessSignals = null;
            }

            if (this._dispenseViewManualActions != null)
            {
              if (this._isSubscribingDialogClosing)
                this._dispenseViewManualActions.Closing -= new System.ComponentModel.CancelEventHandler(this.OnDispenseDialogClosing);

              this._dispenseViewManualActions.Dispose();
              this._dispenseViewManualActions = null;
            }

            // The state handlers are detached before the system is disposed, so no event reaches
            // this half-disposed view.
            if (this._dispenseSystem != null)
            {
              this._dispenseSystem.GlobalState.OperatingModeChanged -= new System.EventHandler(this.on_GlobalState_OperatingModeChanged);
              this._dispenseSystem.GlobalState.ExecutionStatusChanged -= new System.EventHandler(this.GlobalState_ExecutionStatusChanged);
              this._dispenseSystem.GlobalState.SimulatedChanged -= new System.EventHandler(this.on_SimulatedChanged);
              this._dispenseSystem.Dispose();
              this._dispenseSystem = null;
            }

            if (this._introPanel != null)
            {
              this._introPanel.Dispose();
              this._introPanel = null;
            }

            if (this._picRobotWareDispense != null)
            {
              this._picRobotWareDispense.Dispose();
              this._picRobotWareDispense = null;
            }

            if (this._picBoxArray != null)
            {
              foreach (TpsCtrlPicButtonEx btn in this._picBoxArray)
              {
                if (btn != null)
                  btn.Dispose();
              }
              this._picBoxArray = null;
            }

            if (this._lblArray != null)
            {
              foreach (TpsLabel lbl in this._lblArray)
              {
                if (lbl != null)
                  lbl.Dispose();
              }
              this._lblArray = null;
            }

            // Only the reference is dropped here; the manager is not disposed.
            if (this._tpsRm != null)
              this._tpsRm = null;
          }
          base.Dispose(disposing);
        }
      }
      catch (System.Exception ex)
        {
        // The text is hard-coded because the resource manager may already be released at this
        // point.
        GTPUMessageBox.Show(this.Parent.Parent,
          null,
          "An unexpected error occurred while closing down the RobotWare Dispense application.\n\n" +
          "You need to restart the FlexPendant, and possibly warm start the controller.\n\n" +
          "Error message: " + ex.Message,
          "Application Error",
          MessageBoxIcon.Error,
          MessageBoxButtons.OK);
      }
    }
  }
}
