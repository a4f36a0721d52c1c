/*
 * Shows a production view of a project: a list with one row per workarea (name, queue state,
 * active operation set, product count) and Start and Stop buttons for the whole project. The
 * constructor builds the controls, subscribes to project and uplink events, and then asks the
 * project for each workarea's current state and last acknowledge data. Replies come back as events
 * that may be raised off the UI thread. Each handler hands its arguments to a matching _UI method
 * through Invoke, which finds the row whose Tag equals the reported queue index and updates its
 * cells. Dispose removes the same subscriptions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
    public class PmViewRunProject : GTPUMasterDialog
    {
        #region Private declarations
        /// <summary>
        /// Sub-item indexes into each row, matching the order in which DRAVEVIOInitialize adds the
        /// state, operation set and count cells after the workarea name.
        /// </summary>
        private const short LISTVIEW_COL_NAME = 0;
        private const short LISTVIEW_COL_STATE = 1;
        private const short LISTVIEW_COL_OPSET = 2;
        private const short LISTVIEW_COL_COUNT = 3;
        private TpsResourceManager _ResMan;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lviewProject;
        private ColumnHeader _columnHeaderWa;
        private ColumnHeader _columnHeaderStatus;
        private ColumnHeader _columnHeaderOpSet;
        private ColumnHeader _columnHeaderCount;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox _groupBoxFlows;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _picStartProj;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _picStopProj;
        /// <summary>
        /// Start and Stop buttons; _lblArray holds their labels at the same indexes, so
        /// CreateDesktopLayout can pair button i with label i.
        /// </summary>
        private ArrayList _cmdArray = new ArrayList();
        /// <summary>
        /// Horizontal gap between buttons, computed in CreateDesktopLayout; _iySpacing is the top
        /// offset of the buttons inside the group box.
        /// </summary>
        private int _ixSpacing;
        private int _iySpacing = 25;
        private int _iIconWidth = 62;
        private ArrayList _lblArray = new ArrayList();
        private PmProject _pmProject;
        private System.Windows.Forms.Label _lblStartProj;
        private System.Windows.Forms.Label _lblStopProj;
        #endregion

        #region Public methods
        public PmViewRunProject(PmProject PmProj, TpsResourceManager ResMan)
        {
            try
            {
                _ResMan = ResMan;
                _pmProject = PmProj;
                // The handle is created first so that the Invoke calls in the event handlers have
                // a window to marshal to. The list and headers must exist before
                // DRAVEVIOInitialize sets their texts. The buttons must exist before UpdateButtons
                // enables them. Subscribing comes before the state requests below so their replies
                // reach the handlers.
                CreateHandle();
                InitializeComponent();

                DRAVEVIOInitialize();
                CreateDesktopLayout();
                Subscribe();
                this.Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_PROD_PRODUCTION"));
                UpdateButtons();
                
                // Each workarea is queried on its own. A failed request is ignored, and that row
                // keeps its defaults from DRAVEVIOInitialize (stopped, no set, count 0).
                foreach (PmWorkarea wa in _pmProject.WorkareaCollection)
                {
                    try
                    {
                        // Get all the latest workarea states
                        _pmProject.RequestWorkareaState((short)wa.Index);
                        _pmProject.RequestLastAckData((short)wa.Index);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while building the view ends up here and is shown only as a generic
                // error box; the form is still constructed.
                GTPUMessageBox.Show(this,
                    null,
                    string.Format("PmViewRunProject.PmViewRunProject: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Stop,
                    MessageBoxButtons.OK);
            }
        }
        #endregion

        #region Creation
        private void CreateDesktopLayout()
        {
            // Create the group box
            _groupBoxFlows = new GroupBox();
            // Fixed size and position inside the main panel, placed below the 176-pixel-high list
            // view.
            _groupBoxFlows.Size = new System.Drawing.Size(500, 120);
            _groupBoxFlows.Location = new Point(70, 190);
            _groupBoxFlows.Title = "";
            _groupBoxFlows.BackColor = Color.White;
            this.MainPanel.Controls.Add(_groupBoxFlows);

            _picStartProj = new Button();
            _picStopProj = new Button();

            _groupBoxFlows.Controls.Add(_picStartProj);
            _groupBoxFlows.Controls.Add(_picStopProj);

            // Create the Start buttons
            _picStartProj.Size = _ResMan.GetImage("PmStartFlowDown.gif").Size;
            _picStartProj.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
            _cmdArray.Add(_picStartProj);

            _picStopProj.Size = _ResMan.GetImage("PmStopFlowDown.gif").Size;
            _picStopProj.BackgroundImage = _ResMan.GetImage("PmStopFlowDown.gif");
            _cmdArray.Add(_picStopProj);

            _lblStartProj = new System.Windows.Forms.Label();
            _lblStopProj = new System.Windows.Forms.Label();

            _lblStartProj.Text = _ResMan.GetString("OPTPM_PROD_STARTPROJ");
            _lblStopProj.Text = _ResMan.GetString("OPTPM_PROD_STOPPROJ");

            _groupBoxFlows.Controls.Add(_lblStartProj);
            _groupBoxFlows.Controls.Add(_lblStopProj);

            _lblStartProj.Size = new System.Drawing.Size(100, 16);
            _lblStartProj.Font = TpsFont.Font8b;
            _lblStartProj.TextAlign = ContentAlignment.TopCenter;
            _lblArray.Add(_lblStartProj);

            _lblStopProj.Size = new System.Drawing.Size(100, 16);
            _lblStopProj.Font = TpsFont.Font8b;
            _lblStopProj.TextAlign = ContentAlignment.TopCenter;
            _lblArray.Add(_lblStopProj);

            // Spreads the buttons evenly: with two buttons and a 62-pixel icon width, free space
            // is 500 - 124 = 376, so the gap is 376 / 3 = 125. The first button then sits at x =
            // 125 and the second at 125 + (125 + its own width), which is 312 for a 62-pixel
            // image.
            int iFreeSpace = _groupBoxFlows.Width - _iIconWidth * _cmdArray.Count;
            _ixSpacing = iFreeSpace / (_cmdArray.Count + 1);
            for (int i = 0; i <= _cmdArray.Count - 1; i++)
            {
                Button cmd = (Button)_cmdArray[i];
                cmd.Location = new System.Drawing.Point(_ixSpacing + i * (_ixSpacing + cmd.Size.Width), _iySpacing);
                System.Windows.Forms.Label lbl = (System.Windows.Forms.Label)_lblArray[i];
                // Centres each 100-pixel label under its button and places it 65 pixels below the
                // button's top, for example x = 125 + 31 - 50 = 106 for the first button.
                lbl.Location = new System.Drawing.Point(cmd.Location.X + cmd.Width / 2 - lbl.Width / 2, cmd.Location.Y + 65);
            }

            // Start calls the project directly, while Stop goes through a Yes/No confirmation in
            // OnStopProject.
            _picStartProj.Click += new EventHandler(delegate(object sender, EventArgs e) { _pmProject.StartProject(); });
            _picStopProj.Click += new EventHandler(OnStopProject);
        }

        /// <summary>
        /// Runs before DRAVEVIOInitialize, which sets the header texts and adds the rows.
        /// </summary>
        private void InitializeComponent()
        {
            // Create a tabular list with four sub-item default column
            _lviewProject = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();        
            _columnHeaderWa = new ColumnHeader();
            _columnHeaderStatus = new ColumnHeader();
            _columnHeaderOpSet = new ColumnHeader();
            _columnHeaderCount = new ColumnHeader();

            _lviewProject.Columns.Add(_columnHeaderWa);
            _lviewProject.Columns.Add(_columnHeaderStatus);
            _lviewProject.Columns.Add(_columnHeaderOpSet);
            _lviewProject.Columns.Add(_columnHeaderCount);
            _lviewProject.Size = new System.Drawing.Size(640, 176);
            _lviewProject.View = System.Windows.Forms.View.Details;

            _columnHeaderWa.Width = 190;
            _columnHeaderStatus.Width = 110; 
            _columnHeaderOpSet.Width = 230;
            _columnHeaderCount.Width = 110;

            this.MainPanel.Controls.Add(_lviewProject);
        }
        #endregion

        #region Event Subscription Management
        private void Subscribe()
        {
            // Project events drive the caption, cursor and buttons; uplink events drive the
            // per-workarea rows.
            _pmProject.StateChanged += new StateUpdateEventHandler(Project_StateChanged);
            _pmProject.StateError += new StateErrorEventHandler(Project_StateError);
            _pmProject.Uplink.AckData += new PmUplink.AckDataEventHandler(Uplink_AckData);
            _pmProject.Uplink.WorkareaState += new PmUplink.WorkareaStateEventHandler(Uplink_WorkareaState);
        }

        private void UnSubscribe()
        {
            // Removal works with new delegate instances because delegates that name the same
            // method on the same target compare equal.
            _pmProject.StateChanged -= new StateUpdateEventHandler(Project_StateChanged);
            _pmProject.StateError -= new StateErrorEventHandler(Project_StateError);
            _pmProject.Uplink.AckData -= new PmUplink.AckDataEventHandler(Uplink_AckData);
            _pmProject.Uplink.WorkareaState -= new PmUplink.WorkareaStateEventHandler(Uplink_WorkareaState);
        }
        #endregion

        #region Initialize Control
        /// <summary>
        /// Sets the localized header texts, the Close item, and one row per workarea. Each row
        /// starts as stopped, with no operation set and a count of 0, until uplink replies arrive.
        /// </summary>
        private void DRAVEVIOInitialize()
        {
            // Menu                
            this.Menu = new MainMenu();

            // Listview
            _columnHeaderWa.Text = _ResMan.GetString("OPTPM_PROD_WORKAREA");
            _columnHeaderStatus.Text = _ResMan.GetString("OPTPM_PROD_STATUS");
            _columnHeaderOpSet.Text = _ResMan.GetString("OPTPM_PROD_OPSET");
            _columnHeaderCount.Text = _ResMan.GetString("OPTPM_PROD_ICOUNT");

            // Main Panel
            this.CancelItemEnabled = true;
            this.CancelItem.Text = _ResMan.GetString("OPTPM_COMMON_CLOSE");

            _lviewProject.ItemActivate += new EventHandler(_lviewProject_ItemActivate);
            _lviewProject.ShowSelection = false;

            foreach (PmWorkarea wa in _pmProject.WorkareaCollection)
            {
				ListViewItem lvi = new ListViewItem(wa.Name);
				// The workarea index stored in Tag is the key that the uplink handlers compare
				// against queue_index.
				lvi.Tag = wa.Index;
				lvi.SubItems.Add(TgtQueueStateText(PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STOPPED));
				lvi.SubItems.Add(string.Empty);
				lvi.SubItems.Add(Convert.ToString(0));
                _lviewProject.Items.Add(lvi); 
            }
        }

        private void _lviewProject_ItemActivate(object sender, EventArgs e)
        {
            // Activating a row only resets the cursor; rows start no action.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }
        #endregion
        #region Private conmmands
        // Project events
        public void Project_StateChanged(StateUpdateArgs e)
        {
            try
            {
                // Runs the update on the UI thread and waits for it. An exception from the UI
                // method, or from Invoke itself, is caught below and shown as a generic error.
                this.Invoke(new EventHandler(Project_StateChanged_UI), new Object[] { this, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this,
                    null,
                    string.Format("PmViewRunProject.Project_StateChanged: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Stop,
                    MessageBoxButtons.OK);
            }
        }

        private void Project_StateChanged_UI(object sender, EventArgs e)
        {
            // The arguments passed through Invoke arrive typed as EventArgs and are cast back to
            // their real type.
            StateUpdateArgs ea = (StateUpdateArgs)(object)e;

            // The wait cursor is shown only while the project is starting up or stopping. Any
            // other state restores the default cursor.
            if (ea.State == StateID.Starting_Up || ea.State == StateID.Stopping)
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            else
                System.Windows.Forms.Cursor.Current = Cursors.Default;

            UpdateButtons();
            this.Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_PROD_PRODUCTION"));
        }

        public void Project_StateError(StateErrorArgs e)
        {
            try
            {
                // Same UI-thread hand-off as Project_StateChanged, here for project error reports.
                this.Invoke(new EventHandler(Project_StateError_UI), new Object[] { this, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this,
                    null,
                    string.Format("PmViewRunProject.Project_StateError: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Stop,
                    MessageBoxButtons.OK);
            }
        }
        private void Project_StateError_UI(object sender, EventArgs e)
        {
            // The cursor is reset first, so a wait cursor set during start-up or stopping does not
            // stay on behind the error box.
            StateErrorArgs ea = (StateErrorArgs)(object)e;

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            GTPUMessageBox.Show(this,
                null,
                string.Format("{0}\n{1}", ea.Error, ea.Message),
                 _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Stop,
                MessageBoxButtons.OK);
        }

        private void Uplink_AckData(PmUplink.AckDataEventArgs e)
        {
            try
            {
                // Same UI-thread hand-off as the other handlers, for acknowledge data from the
                // uplink.
                this.Invoke(new EventHandler(Uplink_AckData_UI), new Object[] { this, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this,
                    null,
                    string.Format("PmViewRunProject.Uplink_AckData: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Stop,
                    MessageBoxButtons.OK);
            }
        }
        private void Uplink_AckData_UI(object sender, EventArgs e)
        {
            // A null result from the as-cast means the arguments were not acknowledge data, and
            // nothing is changed.
            PmUplink.AckDataEventArgs tmpAck = (object)e as PmUplink.AckDataEventArgs;
            bool found = false;
            if (tmpAck != null)
            {
                foreach (ListViewItem lvi in this._lviewProject.Items)
                {
                    // Only the first row whose Tag equals queue_index is updated. An index with no
                    // row is ignored.
                    if (Convert.ToInt32(lvi.Tag) == Convert.ToInt32(tmpAck.AckData.queue_index))
                    {
                        // The count cell shows the accumulated product number reported by the
                        // controller, replacing the earlier value.
                        lvi.SubItems[LISTVIEW_COL_COUNT].Text = tmpAck.AckData.number_of_products_accu.ToString();
						string op;
						foreach (PmOperationSet opset in _pmProject.OperationSetList)
						{
							// An operation set matches only if it belongs to this workarea and its
							// Id equals the reported batch_id. For a match named "A" that picks,
							// the cell reads "A (" plus the pick text plus ")".
							if (opset.WorkareaIndex == Convert.ToInt32(tmpAck.AckData.queue_index) && opset.Id == tmpAck.AckData.batch_id)
							{
								if (opset.Pick)
									op = _ResMan.GetString("OPTPM_PROD_PICK");
								else
									op = _ResMan.GetString("OPTPM_PROD_PLACE");
								lvi.SubItems[LISTVIEW_COL_OPSET].Text = string.Format("{0} ({1})", opset.Name, op);
								found = true;
								break;
							}
						}
                        // With no matching operation set, the cell is cleared rather than left
                        // showing a previous set.
                        if (!found)
                            lvi.SubItems[LISTVIEW_COL_OPSET].Text = string.Empty;
                        break;
                    }
                }
            }
        }

        private void Uplink_WorkareaState(PmUplink.WorkareaStateEventArgs e)
        {
            try
            {
                // Same UI-thread hand-off as the other handlers, for workarea queue state changes.
                this.Invoke(new EventHandler(Uplink_WorkareaState_UI), new Object[] { this, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this,
                    null,
                    string.Format("PmViewRunProject.Uplink_WorkareaState: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Stop,
                    MessageBoxButtons.OK);
            }
        }

        private void Uplink_WorkareaState_UI(object sender, EventArgs e)
        {
            // We do not check which interface it is, because the Workarea can only
            // be controlled from one interface at a time
            PmUplink.WorkareaStateEventArgs tmpState = (object)e as PmUplink.WorkareaStateEventArgs;

            if (tmpState != null)
            {
				foreach (ListViewItem lvi in this._lviewProject.Items)
				{
					// Rows are matched by workarea index, as in Uplink_AckData_UI.
					if (Convert.ToInt32(lvi.Tag) == Convert.ToInt32(tmpState.State.queue_index))
					{
						lvi.SubItems[LISTVIEW_COL_STATE].Text = TgtQueueStateText(tmpState.State.queue_state);
						// A queue that is starting resets its count to 0, so counts from an
						// earlier run are not shown.
						if (tmpState.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STARTING)
							lvi.SubItems[LISTVIEW_COL_COUNT].Text = Convert.ToString(0);
						// A stopped queue clears its operation set cell. The count stays until the
						// next start.
						if (tmpState.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STOPPED)
						{
							lvi.SubItems[LISTVIEW_COL_OPSET].Text = string.Empty;
						}
						break;
					}
				}
            }
        }

        /// <summary>
        /// Maps a target queue state to localized text. Stopping and any unlisted value show the
        /// same text as stopped.
        /// </summary>
        protected string TgtQueueStateText(PMRC_TGTQUEUE_STATE state)
        {
            string stateText;
            switch(state)
            {
                case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STARTING:
                    stateText = _ResMan.GetString("OPTPM_PROD_STARTING");
                    break;
                case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STOPPED:
                    stateText = _ResMan.GetString("OPTPM_PROD_STOPPED");
                    break;
                case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_RUNNING:
                    stateText = _ResMan.GetString("OPTPM_PROD_RUNNING");
                    break;
                case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STOPPING:
                    stateText = _ResMan.GetString("OPTPM_PROD_STOPPED");
                    break;
                case PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_ERROR:
                    stateText = _ResMan.GetString("OPTPM_PROD_ERROR");
                    break;
                default:
                    stateText = _ResMan.GetString("OPTPM_PROD_STOPPED");
                    break;
            }
            return stateText;
        }


        private void OnStopProject(object sender, EventArgs e)
        {
            // Stopping needs confirmation. The answer arrives asynchronously in OnStopConfirm
            // rather than as a return value.
            GTPUMessageBox.Show(this,
                new MessageBoxEventHandler(OnStopConfirm),
                string.Format("{0}\n\n{1}", _ResMan.GetString("OPTPM_PROD_WILLSTOPROD"), _ResMan.GetString("OPTPM_PROD_DOUSTOPROD")),
                 _ResMan.GetString("OPTPM_PROD_STOPROD"),
                MessageBoxIcon.Question,
                MessageBoxButtons.YesNo);
        }

        private void OnStopConfirm(object sender, MessageBoxEventArgs e)
        {
            // Only Yes stops the project; No leaves it running.
            if (e.DialogResult == DialogResult.Yes)
            {
                _pmProject.StopProject();
            }
        }

        /// <summary>
        /// Start is enabled only when the project is stopped. Stop is enabled in every state except
        /// not loaded and stopped. Each label follows its button's enabled state, so both appear
        /// greyed together. This runs once at construction and again on every project state change.
        /// </summary>
        private void UpdateButtons()
        {
            _picStartProj.Enabled = (_pmProject.CurrentState == StateID.Stopped &&
                _pmProject.CurrentState != StateID.Fatal_Error);
            _lblStartProj.Enabled = _picStartProj.Enabled;

            _picStopProj.Enabled = (_pmProject.CurrentState != StateID.Not_Loaded &&
                _pmProject.CurrentState != StateID.Stopped);
            _lblStopProj.Enabled = _picStopProj.Enabled;
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes a second Dispose call do nothing, so handlers are not
            // removed twice.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribing here means project and uplink events no longer try to Invoke
                    // on this form after it is disposed.
                    UnSubscribe();
                    if (_lviewProject != null)
                        _lviewProject.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
