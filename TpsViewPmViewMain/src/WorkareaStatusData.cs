/*
 * Shows the live state of one flow's master work area and one selected slave work area in a group
 * box: status text, current operation set and accumulated item count. Setting CurrentFlowName
 * looks the flow up in the project, puts the master's name and index on a label, fills the slave
 * combo and asks the project for state and last acknowledgement data for both indexes. Replies
 * arrive as uplink events on another thread. The handlers marshal them to the UI thread with
 * Invoke, then match the event's queue index against the master label's Tag or the combo's Tag to
 * choose which value labels to update. The parent must call Subscribe after construction and
 * UnSubscribe before deletion, or replies never reach the labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Processes.PickMaster {
  /// <summary>
  /// The status data control class
  /// Contains all the visual controls to display the status data.
  /// that appears at the bottom of the Production View, when displayed
  /// from the Workarea View.
  /// </summary>
  internal class WorkareaStatusData : TpsControl {
    /// <summary>
    /// Used for flow, work area and operation set lookups and to send state requests; set once in
    /// the constructor.
    /// </summary>
    PmProject _pmProject;
    PmFlow _currentFlow;
    /// <summary>
    /// Holds the master's queue index; the master branch of the work-area-state handler overwrites
    /// it whenever a master state event arrives.
    /// </summary>
    short _current_queueindex;
    string _currentFlowName = "";

    //Design manager initialized objects
    DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox _groupBoxStatus;
    /// <summary>
    /// Besides showing the master name, its Tag carries the master work area index, which both UI
    /// handlers use as the match key for incoming events. Until a flow is set the Tag is null, and
    /// Convert.ToInt32(null) gives 0.
    /// </summary>
    TpsLabel _lblMaster;
    TpsLabel _lblMasterStatus;
    TpsLabel _lblMasterOperationSet;
    TpsLabel _lblMasterItemCount;
    TpsLabel _lblMasterStatusValue;
    TpsLabel _lblMasterOperationSetValue;
    TpsLabel _lblMasterItemCountValue;
    /// <summary>
    /// Lists the current flow's slaves by name; its Tag carries the index of the selected slave and
    /// is the slave match key in the event handlers.
    /// </summary>
    DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox _cboSlave;
    TpsLabel _lblSlaveStatus;
    TpsLabel _lblSlaveOperationSet;
    TpsLabel _lblSlaveItemCount;
    TpsLabel _lblSlaveStatusValue;
    TpsLabel _lblSlaveOperationSetValue;
    TpsLabel _lblSlaveItemCountValue;

    TpsResourceManager _ResMan;
    List<string> _lstSlave;
    DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnClose;
    #region ========== Public Properties ===========
    /// <summary>
    /// A value set here can later be replaced by Uplink_WorkareaState_UI when a master state event
    /// comes in.
    /// </summary>
    public short CurrentQueueIndex {
      get { return _current_queueindex; }
      set { _current_queueindex = value; }
    }

    /// <summary>
    /// Update Master and Slave workarea information based on this value.
    /// </summary>
    public string CurrentFlowName {
      get { return _currentFlowName; }
      // Work area lookups compare Index values, so a flow whose master index matches no work area
      // leaves the master label's text and Tag unchanged from before. If several match, the last
      // one wins.
      set {
        _currentFlowName = value;
        _currentFlow = _pmProject.FlowCollection.Item(_currentFlowName);
        foreach (PmWorkarea workArea in _pmProject.WorkareaCollection) {
          if (workArea.Index == _currentFlow.Master) {
            _lblMaster.Text = workArea.Name;
            _lblMaster.Tag = workArea.Index;
          }
        }

        // fill the workarea combo control, is used for view workarea operation set
        _cboSlave.Items.Clear();

        // Each slave entry is converted to short and matched against the work areas; an index with
        // no matching work area adds nothing. Example: slaves {2, 3} with work areas indexed 1 to
        // 3 give two combo items, in slave order.
        foreach (Object obj in _currentFlow.Slaves) {
          foreach (PmWorkarea workArea in _pmProject.WorkareaCollection) {
            if (workArea.Index == Convert.ToInt16(obj)) {
              _lstSlave.Add(workArea.Name);
              _cboSlave.Items.Add(workArea.Name);
            }
          }
        }
        // Selects the first slave, which assumes at least one slave was added above. Changing the
        // selection can also raise SelectedIndexChanged, which sends its own requests.
        _cboSlave.SelectedIndex = 0;
        // The Tag must be refreshed before the requests below read it; otherwise they would target
        // the slave of the previous flow.
        SetComboBoxTagToSlaveIndex();

        // For a flow named Flow1 the title becomes the localized status caption followed by ":
        // Flow1".
        _groupBoxStatus.Title = string.Format("{0}: {1}", _ResMan.GetString("OPTPM_PROD_STATINFO"), _currentFlowName);
        // The answers to these four requests come back only as uplink events, so the labels stay
        // empty unless Subscribe has been called.
        _pmProject.RequestWorkareaState(Convert.ToInt16(_lblMaster.Tag));
        _pmProject.RequestLastAckData(Convert.ToInt16(_lblMaster.Tag));
        _pmProject.RequestWorkareaState(Convert.ToInt16(_cboSlave.Tag));
        _pmProject.RequestLastAckData(Convert.ToInt16(_cboSlave.Tag));
      }
    }
    #endregion

    #region ========== Methods ===========
    /// <summary>
    /// Constructor
    /// </summary>
    public WorkareaStatusData(PmProject PmProj, TpsResourceManager ResMan) {
      // The resource manager must be set before DRAVEVIOInitialize, which reads label texts and the
      // close image from it.
      _ResMan = ResMan;
      _pmProject = PmProj;
      DRAVEVIOInitialize();
    }

    /// <summary>
    /// Builds the fixed layout: a 470 by 280 group box with captions at x 30 and values at x 230.
    /// Master rows are at y 30 to 110, the slave combo is at y 145 and the slave rows are at y 185
    /// to 235. All value labels start empty until events fill them.
    /// </summary>
    private void DRAVEVIOInitialize() {
      #region ========== Design manager created code ==========
      //
      //_groupBoxStatus
      //
      _groupBoxStatus = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();
      _groupBoxStatus.Size = new System.Drawing.Size(470, 280);
      _groupBoxStatus.Visible = true;
      _groupBoxStatus.BackColor = System.Drawing.Color.White;
      this.Controls.Add(_groupBoxStatus);
      //
      //_lblMaster
      //
      _lblMaster = new TpsLabel();
      _lblMaster.Location = new System.Drawing.Point(30, 30);
      _lblMaster.Size = new System.Drawing.Size(150, 16);
      _lblMaster.Text = "";
      _lblMaster.Font = TpsFont.Font11b;
      _groupBoxStatus.Controls.Add(_lblMaster);
      //
      //_lblMasterStatus
      //
      _lblMasterStatus = new TpsLabel();
      _lblMasterStatus.Location = new System.Drawing.Point(30, 62);
      _lblMasterStatus.Size = new System.Drawing.Size(100, 16);
      _lblMasterStatus.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_STATUS"));
      _lblMasterStatus.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterStatus);
      //
      //_lblMasterStatusValue
      //
      _lblMasterStatusValue = new TpsLabel();
      _lblMasterStatusValue.Location = new System.Drawing.Point(230, 60);
      _lblMasterStatusValue.Size = new System.Drawing.Size(150, 16);
      _lblMasterStatusValue.Text = "";
      _lblMasterStatusValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterStatusValue);
      //
      //_lblMasterOperationSet
      //
      _lblMasterOperationSet = new TpsLabel();
      _lblMasterOperationSet.Location = new System.Drawing.Point(30, 85);
      _lblMasterOperationSet.Size = new System.Drawing.Size(194, 16);
      _lblMasterOperationSet.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_OPSET"));
      _lblMasterOperationSet.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterOperationSet);
      //
      //_lblMasterOperationSetValue
      //
      _lblMasterOperationSetValue = new TpsLabel();
      _lblMasterOperationSetValue.Location = new System.Drawing.Point(230, 85);
      _lblMasterOperationSetValue.Size = new System.Drawing.Size(190, 16);
      _lblMasterOperationSetValue.Text = "";
      _lblMasterOperationSetValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterOperationSetValue);
      //
      //_lblMasterItemCount
      //
      _lblMasterItemCount = new TpsLabel();
      _lblMasterItemCount.Location = new System.Drawing.Point(30, 110);
      _lblMasterItemCount.Size = new System.Drawing.Size(140, 16);
      _lblMasterItemCount.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_ICOUNT"));
      _lblMasterItemCount.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterItemCount);
      //
      //_lblMasterItemCountValue
      //
      _lblMasterItemCountValue = new TpsLabel();
      _lblMasterItemCountValue.Location = new System.Drawing.Point(230, 110);
      _lblMasterItemCountValue.Size = new System.Drawing.Size(100, 16);
      _lblMasterItemCountValue.Text = "";
      _lblMasterItemCountValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblMasterItemCountValue);
      //
      //_cboSlave
      //
      _cboSlave = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
      _cboSlave.Location = new System.Drawing.Point(30, 145);
      _cboSlave.Size = new System.Drawing.Size(200, 32);
      _cboSlave.Text = "";
      _cboSlave.Font = TpsFont.Font10b;
      // Wired here so every later change of slave re-tags the combo and requests fresh data for
      // the new slave.
      _cboSlave.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
      _groupBoxStatus.Controls.Add(_cboSlave);
      //
      //_lblSlaveStatus
      //
      _lblSlaveStatus = new TpsLabel();
      _lblSlaveStatus.Location = new System.Drawing.Point(30, 185);
      _lblSlaveStatus.Size = new System.Drawing.Size(100, 16);
      _lblSlaveStatus.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_STATUS"));
      _lblSlaveStatus.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveStatus);
      //
      //_lblSlaveStatusValue
      //
      _lblSlaveStatusValue = new TpsLabel();
      _lblSlaveStatusValue.Location = new System.Drawing.Point(230, 185);
      _lblSlaveStatusValue.Size = new System.Drawing.Size(150, 16);
      _lblSlaveStatusValue.Text = "";
      _lblSlaveStatusValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveStatusValue);
      //
      //_lblSlaveOperationSet
      //
      _lblSlaveOperationSet = new TpsLabel();
      _lblSlaveOperationSet.Location = new System.Drawing.Point(30, 210);
      _lblSlaveOperationSet.Size = new System.Drawing.Size(194, 16);
      _lblSlaveOperationSet.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_OPSET"));
      _lblSlaveOperationSet.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveOperationSet);
      //
      //_lblSlaveOperationSetValue
      //
      _lblSlaveOperationSetValue = new TpsLabel();
      _lblSlaveOperationSetValue.Location = new System.Drawing.Point(230, 210);
      _lblSlaveOperationSetValue.Size = new System.Drawing.Size(180, 16);
      _lblSlaveOperationSetValue.Text = "";
      _lblSlaveOperationSetValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveOperationSetValue);
      //
      //_lblSlaveItemCount
      //
      _lblSlaveItemCount = new TpsLabel();
      _lblSlaveItemCount.Location = new System.Drawing.Point(30, 235);
      _lblSlaveItemCount.Size = new System.Drawing.Size(140, 16);
      _lblSlaveItemCount.Text = string.Format("{0}:", _ResMan.GetString("OPTPM_PROD_ICOUNT"));
      _lblSlaveItemCount.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveItemCount);
      //
      //_lblSlaveItemCountValue
      //
      _lblSlaveItemCountValue = new TpsLabel();
      _lblSlaveItemCountValue.Location = new System.Drawing.Point(230, 235);
      _lblSlaveItemCountValue.Size = new System.Drawing.Size(100, 16);
      _lblSlaveItemCountValue.Text = "";
      _lblSlaveItemCountValue.Font = TpsFont.Font10b;
      _groupBoxStatus.Controls.Add(_lblSlaveItemCountValue);

      //
      // _btnClose
      //
      _btnClose = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
      _btnClose.Location = new System.Drawing.Point(410, 18);
      // Sizing the button from the image makes its clickable area exactly match the picture.
      _btnClose.Size = _ResMan.GetImage("PmCloseButton.gif").Size;
      _btnClose.BackgroundImage = _ResMan.GetImage("PmCloseButton.gif");
      _btnClose.Click += new EventHandler(_btnClose_Click);
      _groupBoxStatus.Controls.Add(_btnClose);
      //====================================================
      #endregion

      _lstSlave = new List<string>();
    }

    /// <summary>
    /// Only STARTING, RUNNING and ERROR get their own text. UNUSED0, PAUSED and any other value all
    /// show the stopped text.
    /// </summary>
    private string TgtQueueStateText(PMRC_TGTQUEUE_STATE state) {
      string displayText;
      switch (state) {
        case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STARTING:
          displayText = _ResMan.GetString("OPTPM_PROD_STARTING");
          break;
        case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_UNUSED0:
          // Should never come here...
          displayText = _ResMan.GetString("OPTPM_PROD_STOPPED");
          break;
        case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_RUNNING:
          displayText = _ResMan.GetString("OPTPM_PROD_RUNNING");
          break;
        case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_PAUSED:
          displayText = _ResMan.GetString("OPTPM_PROD_STOPPED");
          break;
        case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_ERROR:
          displayText = _ResMan.GetString("OPTPM_PROD_ERROR");
          break;
        default:
          displayText = _ResMan.GetString("OPTPM_PROD_STOPPED");
          break;
      }
      return displayText;
    }

    /// <summary>
    /// Finds the work area whose name equals the combo's current text and stores its index in the
    /// Tag; with duplicate names the first match wins. If nothing matches, the Tag keeps its
    /// previous value.
    /// </summary>
    void SetComboBoxTagToSlaveIndex() {
      foreach (PmWorkarea workArea in _pmProject.WorkareaCollection) {
        if (workArea.Name.Equals(_cboSlave.Text)) {
          _cboSlave.Tag = workArea.Index;
          break;
        }
      }
    }

    /// <summary>
    /// Subscribe for update events, must be called by parent after object initialization
    /// </summary>
    public void Subscribe() {
      // Each call adds the handlers again, so calling twice makes every event update the labels
      // twice; pair each call with one UnSubscribe.
      _pmProject.Uplink.AckData += new PmUplink.AckDataEventHandler(Uplink_AckData);
      _pmProject.Uplink.WorkareaState += new PmUplink.WorkareaStateEventHandler(Uplink_WorkareaState);
    }

    /// <summary>
    /// Unsubscribe for update events, must be called by parent before object deletion
    /// </summary>
    public void UnSubscribe() {
      // Removal works with new delegate instances because delegates compare equal when they have
      // the same target and method.
      _pmProject.Uplink.AckData -= new PmUplink.AckDataEventHandler(Uplink_AckData);
      _pmProject.Uplink.WorkareaState -= new PmUplink.WorkareaStateEventHandler(Uplink_WorkareaState);
    }

    /// <summary>
    /// delegate invocation required because uplink delegates are made on uplink server thread,
    /// not the user interface thread of this class
    /// </summary>
    /// <param name="e"></param>
    void Uplink_AckData(PmUplink.AckDataEventArgs e) {
      try {
        // Invoke runs the UI handler on the control's thread and blocks the uplink thread until it
        // returns. It throws if the control's handle is gone, which the catch turns into an error
        // box.
        this.Invoke(new EventHandler(Uplink_AckData_UI), new object[] { this, e });
      } catch (Exception) {
        // Check for form close, without this close can cause error messages.
        GTPUMessageBox.Show(this, null, string.Format("WorkareaStatusData.Uplink_AckData: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), 
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Real display handler, required to synch user interface calls to correct thread.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Uplink_AckData_UI(object sender, EventArgs e) {
      // The 'as' cast yields null for any other argument type, and the handler then does nothing.
      PmUplink.AckDataEventArgs args = e as PmUplink.AckDataEventArgs;
      bool gotcha = false;

      if (args != null) {
        // The master is checked first, so if the master and slave tags hold the same index only
        // the master labels update. Events for any other queue index are ignored.
        if (Convert.ToInt32(_lblMaster.Tag) == Convert.ToInt32(args.AckData.queue_index)) {
          _lblMasterItemCountValue.Text = args.AckData.number_of_products_accu.ToString();

          // Shows the first operation set whose work area and id match the event's queue index and
          // batch id, e.g. "Set1 (Pick)". If none matches, the label is blanked below so it does
          // not keep a stale set.
          foreach (PmOperationSet operationSet in _pmProject.OperationSetList) {
            if (operationSet.WorkareaIndex == Convert.ToInt32(args.AckData.queue_index) && operationSet.Id == args.AckData.batch_id) {
              string displayOperation;
              if (operationSet.Pick) {
                displayOperation = _ResMan.GetString("OPTPM_PROD_PICK");
              } else {
                displayOperation = _ResMan.GetString("OPTPM_PROD_PLACE");
              }
              _lblMasterOperationSetValue.Text = string.Format("{0} ({1})", operationSet.Name, displayOperation);
              gotcha = true;
              break;
            }
          }
          if (!gotcha) {
            _lblMasterOperationSetValue.Text = string.Empty;
          }
        } else if (Convert.ToInt32(_cboSlave.Tag) == Convert.ToInt32(args.AckData.queue_index)) {
          // Same handling as the master branch, applied to the slave labels.
          _lblSlaveItemCountValue.Text = args.AckData.number_of_products_accu.ToString();

          foreach (PmOperationSet operationSet in _pmProject.OperationSetList) {
            if (operationSet.WorkareaIndex == Convert.ToInt32(args.AckData.queue_index) && operationSet.Id == args.AckData.batch_id) {
              string displayOperation;
              if (operationSet.Pick) {
                displayOperation = _ResMan.GetString("OPTPM_PROD_PICK");
              } else {
                displayOperation = _ResMan.GetString("OPTPM_PROD_PLACE");
              }
              _lblSlaveOperationSetValue.Text = string.Format("{0} ({1})", operationSet.Name, displayOperation);
              gotcha = true;
              break;
            }
          }
          if (!gotcha) {
            _lblSlaveOperationSetValue.Text = string.Empty;
          }
        }
      }
    }

    /// <summary>
    /// delegate invocation required because uplink delegates are made on uplink server thread,
    /// not the user interface thread of this class
    /// </summary>
    /// <param name="e"></param>
    void Uplink_WorkareaState(PmUplink.WorkareaStateEventArgs e) {
      try {
        this.Invoke(new EventHandler(Uplink_WorkareaState_UI), new object[] { this, e });
      } catch (Exception) {
        // Check for form close, without this close can cause error messages.
        GTPUMessageBox.Show(this, null, string.Format("WorkareaStatusData.Uplink_WorkareaState: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), 
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Real display handler, required to synch user interface calls to correct thread.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Uplink_WorkareaState_UI(object sender, EventArgs e) {
      PmUplink.WorkareaStateEventArgs args = e as PmUplink.WorkareaStateEventArgs;
      if (args != null) {
        // Only this branch records the queue index into _current_queueindex; slave events never
        // change it.
        if (Convert.ToInt32(_lblMaster.Tag) == Convert.ToInt32(args.State.queue_index)) {
          _current_queueindex = args.State.queue_index;
          _lblMasterStatusValue.Text = TgtQueueStateText(args.State.queue_state);

          // A starting queue shows a count of 0 until the next acknowledgement brings the
          // accumulated number.
          if (args.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STARTING) {
            _lblMasterItemCountValue.Text = Convert.ToString(0);
          }

          // UNUSED0 also blanks the operation set text, while its status shows as stopped.
          if (args.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_UNUSED0) {
            _lblMasterOperationSetValue.Text = string.Empty;
          }
        } else if (Convert.ToInt32(_cboSlave.Tag) == Convert.ToInt32(args.State.queue_index)) {
          // Slave counterpart of the master branch, minus the queue index bookkeeping.
          _lblSlaveStatusValue.Text = TgtQueueStateText(args.State.queue_state);

          if (args.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STARTING) {
            _lblSlaveItemCountValue.Text = Convert.ToString(0);
          }

          if (args.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_UNUSED0) {
            _lblSlaveOperationSetValue.Text = string.Empty;
          }
        }
      }
    }

    /// <summary>
    /// Re-tags before requesting, because the requests read the combo's Tag.
    /// </summary>
    private void OnSelectedIndexChanged(object sender, EventArgs e) {
      SetComboBoxTagToSlaveIndex();
      _pmProject.RequestWorkareaState(Convert.ToInt16(_cboSlave.Tag));
      _pmProject.RequestLastAckData(Convert.ToInt16(_cboSlave.Tag));
    }

    /// <summary>
    /// Only hides the control and moves it behind its siblings. The object and its uplink
    /// subscriptions stay alive, so it keeps updating while hidden.
    /// </summary>
    private void _btnClose_Click(object sender, EventArgs e) {
      if (this.Visible == true) {
        this.Visible = false;
        this.SendToBack();
      }
    }
    #endregion
  }
}
