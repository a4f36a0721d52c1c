/*
 * Production screen for a project made of flows. A list shows each flow's state and current job.
 * Two button groups start and stop the selected flow, all flows, or a job, and menus start and
 * stop the project, restart the controller's RAPID program and pick a per-flow stop option.
 * Operator actions become requests on PmProject, and replies come back as project and uplink
 * events that are passed through Invoke to _UI methods; these rewrite list rows, row icons and the
 * enabled state of buttons and menu items. The project's FlowStopInfo array, indexed in list
 * order, records whether a stopped flow needs restart handling and which restart option was
 * chosen. Starting such a flow first requests recovery data, whose reply either opens the restart
 * dialog or asks the operator to confirm the chosen option. The constructor must run the setup
 * steps in a fixed order, and Dispose removes every event subscription it made.
 */
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using System;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
    /// <summary>
    /// Builds on GTPUMasterDialog and fills the base MainPanel, Menu and CancelItem. All screen
    /// state lives in the fields below, and the project object carries the per-flow stop records
    /// shared with other views.
    /// </summary>
    public class PmViewProduction : GTPUMasterDialog
    {
        /// <summary>
        /// Subitem positions used to read and write a row's columns. Rows are built with the flow
        /// name as item text plus four empty subitems, so indices 1 to 3 address the flow state,
        /// job name and job state columns.
        /// </summary>
        private const short LISTVIEW_INDEX_NAME = 0;
        private const short LISTVIEW_INDEX_STATE = 1;
        private const short LISTVIEW_INDEX_JOB_NAME = 2;
        private const short LISTVIEW_INDEX_JOB_STATE = 3;
        /// <summary>
        /// Supplies every shown string and image by key; it must be set before any other setup
        /// step, because they all call it.
        /// </summary>
        private TpsResourceManager _ResMan;
        /// <summary>
        /// _cmdArray and _lblArray are parallel: the layout loop pairs the i-th button with the
        /// i-th label, so entries must be added in the same left-to-right order. The same rule
        /// links _cmdJobArray with _lblJobArray.
        /// </summary>
        private ArrayList _cmdArray = new ArrayList();
        /// <summary>
        /// Job start and stop buttons, laid out in their own group box by the second layout loop.
        /// </summary>
        private ArrayList _cmdJobArray = new ArrayList();
        private MenuItem _mitemProject;
        private MenuItem _mitemStartProject;
        private MenuItem _mitemStopProject;
        private MenuItem _mitemRestartRapid;
        private MenuItem _mitemStopOptions;
        private MenuItem _mitemView;
        private MenuItem _mitemStatus;
        private MenuItem _mitemMessage;
        private MenuItem _mitemUndo;
        private MenuItem _mitemFinishCycle;
        private MenuItem _mitemFinishLayer;
        private MenuItem _mitemFinishPallet;
        private MenuItem _mitemStop;
        private ListView _lviewProject;
        private ColumnHeader _columnHeaderFlow;
        private ColumnHeader _columnHeaderJobStatus;
        private ColumnHeader _columnHeaderJobName;
        private ColumnHeader _columnHeaderStatus;
        private GroupBox _groupBoxFlows;
        private GroupBox _groupBoxJobs;
        private Button _picStartFlow;
        private Button _picStopFlow;
        private Button _picStartAllFlows;
        private Button _picStopAllFlows;
        private Button _picStartJob;
        private Button _picStopJob;
        /// <summary>
        /// Top Y of the buttons inside both group boxes; each label is placed 65 pixels below this
        /// line.
        /// </summary>
        private int _iySpacing = 25;
        /// <summary>
        /// Width assumed for each button when dividing the spare width of a group box into gaps.
        /// The positions themselves add the real image width, so images of a different width shift
        /// the layout.
        /// </summary>
        private int _iIconWidth = 62;
        /// <summary>
        /// Gap between buttons, computed first for the flow box and then overwritten for the job
        /// box, so after layout it holds the job box value.
        /// </summary>
        private int _ixSpacing;
        /// <summary>
        /// Set when a flow update starts an automatic program restart. While it is set, later flow
        /// updates do not start another one. RestartRapid clears it when a start completes or a
        /// regain mode was chosen.
        /// </summary>
        private bool _regainMessage = false;
        private Label _lblStartFlow;
        private Label _lblStopFlow;
        private Label _lblStartAllFlows;
        private Label _lblStopAllFlows;
        private Label _lblStartJob;
        private Label _lblStopJob;
        private ArrayList _lblArray = new ArrayList();
        private ArrayList _lblJobArray = new ArrayList();
        /// <summary>
        /// Embedded workarea status panel; it is created hidden and shown by the Status menu item
        /// for the selected flow.
        /// </summary>
        private WorkareaStatusData _pmWorkareaData;
        /// <summary>
        /// Job selection dialog; a new one replaces and disposes the previous one on each job
        /// start.
        /// </summary>
        private StartJobDialog _pmStartJobDialog;
        private PmProject _pmProject;
        private ImageList _imgList;
        /// <summary>
        /// Restart options dialog. Its RestartOption value decides which confirmation message a
        /// recovery-data reply produces.
        /// </summary>
        private PmViewRestart _pmRestart;
        private PmViewErrorMessages _errMsg;
        /// <summary>
        /// Controller connection owned by this form, used to read RAPID task states, the operating
        /// mode and to start execution; Dispose releases it.
        /// </summary>
        private Controller _controller;
        /// <summary>
        /// Regain mode handed to Rapid.Start. The regain prompts set it, and RestartRapid resets it
        /// to None when it finishes.
        /// </summary>
        private RegainMode _regainmode;
        /// <summary>
        /// Routes the next recovery-data reply. True opens the restart options dialog; false shows
        /// the confirmation for the option chosen in that dialog. Each setter also sends the
        /// request whose reply reads it.
        /// </summary>
        private bool bUpdateRecDataForRestartOptionMenu = false;
        /// <summary>
        /// Queue index of the selected flow's current workarea for layer and pallet restarts; -1
        /// means no matching flow was found.
        /// </summary>
        private short _current_queueindex = -1;

        /// <summary>
        /// Stores the project and resources, builds the controls, subscribes to project events and
        /// refreshes menus and buttons. It then asks each workarea for its queue state so the row
        /// icons start correct.
        /// </summary>
        public PmViewProduction(PmProject PmProj, TpsResourceManager ResMan)
        {
            try
            {
                _ResMan = ResMan;
                _pmProject = PmProj;

                // Own controller connection, disposed with the form.
                _controller = new Controller();
                _regainmode = RegainMode.None;
                // Creating the window handle now lets event handlers call Invoke before the form
                // is first shown, since Invoke needs a handle.
                CreateHandle();

                // Order matters. InitializeComponent creates the list and column headers that
                // DRAVEVIOInitialize labels. DRAVEVIOInitialize creates _pmWorkareaData, which Subscribe
                // uses. CreateDesktopLayout creates the buttons that UpdateButtons reads.
                InitializeComponent();
                DRAVEVIOInitialize();
                CreateDesktopLayout();

                // Subscribed only after every control exists, because the handlers write to the
                // list, buttons and menu items.
                Subscribe();

                // Fills the rows before the menu and button updates, which read the list
                // selection; nothing is selected yet, so those updates disable most items.
                SetupFlowList();
                UpdateProjectMenu();
                UpdateStatusMenu();
                UpdateStopOptionsMenu();
                UpdateButtons();

                // Request Workarea state for each workarea so that the queue state is
                // known.
                foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                {
                    // Each request has its own try so a failure for one workarea does not skip the
                    // others; failures are ignored here.
                    try
                    {
                        _pmProject.RequestWorkareaState((short)Work.Index);
                    }
                    catch (Exception) { }
                }

                // Create new Error Messages Dialog, but do not show yet
                _errMsg = new PmViewErrorMessages(_pmProject, _ResMan);
            }
            catch (Exception)
            {
                // Any failure during construction ends here with a generic error box, leaving
                // members built after the failing step unset.
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmViewProduction: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    _ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Creates the flow and job group boxes, adds four flow buttons and two job buttons with
        /// image-sized bounds and captions, spaces them evenly and wires their click handlers.
        /// </summary>
        private void CreateDesktopLayout()
        {
            try
            {
                // Create & add a flow control groupbox
                _groupBoxFlows = new GroupBox
                {
                    Size = new Size(380, 120),
                    Location = new Point(20, 190),
                    Title = _ResMan.GetString("OPTPM_PROD_FLOW_CONTROL"),
                    BackColor = Color.White
                };
                // The flow box sits below the 176-pixel-high list, at y 190.
                MainPanel.Controls.Add(_groupBoxFlows);

                // Add a job control groupbox
                _groupBoxJobs = new GroupBox
                {
                    Size = new Size(200, 120),
                    Location = new Point(420, 190),
                    Title = _ResMan.GetString("OPTPM_PROD_JOB_CONTROL"),
                    BackColor = Color.White
                };
                MainPanel.Controls.Add(_groupBoxJobs);

                // Add 4 buttons to the flow groupbox
                _picStartFlow = new Button();
                _picStopFlow = new Button();
                _picStartAllFlows = new Button();
                _picStopAllFlows = new Button();
                // Adding the buttons to the group box makes their locations relative to the box,
                // not to the panel.
                _groupBoxFlows.Controls.Add(_picStartFlow);
                _groupBoxFlows.Controls.Add(_picStopFlow);
                _groupBoxFlows.Controls.Add(_picStartAllFlows);
                _groupBoxFlows.Controls.Add(_picStopAllFlows);

                // Resize them to resource-size to get correct button dimensions
                _picStartFlow.Size = _ResMan.GetImage("PmStartFlowDown.gif").Size;
                // All buttons start with their "Down" image; UpdateButtons later swaps in the "Up"
                // image for enabled buttons.
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                // Adding order fixes the left-to-right position: start, stop, start all, stop all.
                _cmdArray.Add(_picStartFlow);
                _picStopFlow.Size = _ResMan.GetImage("PmStopFlowDown.gif").Size;
                _picStopFlow.BackgroundImage = _ResMan.GetImage("PmStopFlowDown.gif");
                _cmdArray.Add(_picStopFlow);
                _picStartAllFlows.Size = _ResMan.GetImage("PmStartAllFlowsDown.gif").Size;
                _picStartAllFlows.BackgroundImage = _ResMan.GetImage("PmStartAllFlowsDown.gif");
                _cmdArray.Add(_picStartAllFlows);
                _picStopAllFlows.Size = _ResMan.GetImage("PmStopAllFlowsDown.gif").Size;
                _picStopAllFlows.BackgroundImage = _ResMan.GetImage("PmStopAllFlowsDown.gif");
                _cmdArray.Add(_picStopAllFlows);

                // Add 2 buttons to the job groupbox
                _picStartJob = new Button();
                _picStopJob = new Button();
                _groupBoxJobs.Controls.Add(_picStartJob);
                _groupBoxJobs.Controls.Add(_picStopJob);
                // The job buttons reuse the single-flow start and stop images.
                _picStartJob.Size = _ResMan.GetImage("PmStartFlowDown.gif").Size;
                _picStartJob.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                _cmdJobArray.Add(_picStartJob);
                _picStopJob.Size = _ResMan.GetImage("PmStopFlowDown.gif").Size;
                _picStopJob.BackgroundImage = _ResMan.GetImage("PmStopFlowDown.gif");
                _cmdJobArray.Add(_picStopJob);

                // Create labels
                _lblStartFlow = new Label();
                _lblStopFlow = new Label();
                _lblStartAllFlows = new Label();
                _lblStopAllFlows = new Label();
                _lblStartFlow.Text = _ResMan.GetString("OPTPM_PROD_START");
                _lblStopFlow.Text = _ResMan.GetString("OPTPM_PROD_STOP");
                _lblStartAllFlows.Text = _ResMan.GetString("OPTPM_PROD_STARTAFLOW");
                _lblStopAllFlows.Text = _ResMan.GetString("OPTPM_PROD_STOPAFLOW");
                _groupBoxFlows.Controls.Add(_lblStartFlow);
                _groupBoxFlows.Controls.Add(_lblStopFlow);
                _groupBoxFlows.Controls.Add(_lblStartAllFlows);
                _groupBoxFlows.Controls.Add(_lblStopAllFlows);

                // Each label is a fixed 100 by 16 box with centred text; the layout loop centres
                // the box under its button.
                _lblStartFlow.Size = new Size(100, 16);
                _lblStartFlow.Font = TpsFont.Font8b;
                _lblStartFlow.TextAlign = ContentAlignment.TopCenter;
                _lblArray.Add(_lblStartFlow);

                _lblStopFlow.Size = new Size(100, 16);
                _lblStopFlow.Font = TpsFont.Font8b;
                _lblStopFlow.TextAlign = ContentAlignment.TopCenter;
                _lblArray.Add(_lblStopFlow);

                _lblStartAllFlows.Size = new Size(100, 16);
                _lblStartAllFlows.Font = TpsFont.Font8b;
                _lblStartAllFlows.TextAlign = ContentAlignment.TopCenter;
                _lblArray.Add(_lblStartAllFlows);

                _lblStopAllFlows.Size = new Size(100, 16);
                _lblStopAllFlows.Font = TpsFont.Font8b;
                _lblStopAllFlows.TextAlign = ContentAlignment.TopCenter;
                _lblArray.Add(_lblStopAllFlows);


                _lblStartJob = new Label();
                _lblStopJob = new Label();
                _lblStartJob.Text = _ResMan.GetString("OPTPM_PROD_START");
                _lblStopJob.Text = _ResMan.GetString("OPTPM_PROD_STOP");
                _groupBoxJobs.Controls.Add(_lblStartJob);
                _groupBoxJobs.Controls.Add(_lblStopJob);

                _lblStartJob.Size = new Size(100, 16);
                _lblStartJob.Font = TpsFont.Font8b;
                _lblStartJob.TextAlign = ContentAlignment.TopCenter;
                _lblJobArray.Add(_lblStartJob);

                _lblStopJob.Size = new Size(100, 16);
                _lblStopJob.Font = TpsFont.Font8b;
                _lblStopJob.TextAlign = ContentAlignment.TopCenter;
                _lblJobArray.Add(_lblStopJob);


                // Calc spacing & display buttons & labels
                int iTotSpaceWidth = _groupBoxFlows.Width - (_iIconWidth * _cmdArray.Count);
                // The spare width is split into one more gap than there are buttons. With the
                // 380-pixel box and four 62-pixel icons, (380 - 248) / 5 = 26 by integer division.
                _ixSpacing = iTotSpaceWidth / (_cmdArray.Count + 1);
                for (int i = 0; i <= _cmdArray.Count - 1; i++)
                {
                    // Items are taken from the untyped lists by cast, so only Button objects may
                    // be added to _cmdArray.
                    Button btn = (Button)_cmdArray[i];

                    // Display buttons
                    btn.Location = new Point(_ixSpacing + i * (_ixSpacing + (btn.Size.Width)), _iySpacing);

                    // Display labels
                    Label lbl = (Label)_lblArray[i];
                    // Centres the 100-pixel label under its button and puts it 65 below the
                    // button's top. For a button at x 26 and 62 wide: 26 + 31 - 50 = 7, at y 90.
                    lbl.Location = new Point((btn.Location.X + ((btn.Width) / 2)) - (lbl.Width / 2), (btn.Location.Y) + 65);
                }

                iTotSpaceWidth = _groupBoxJobs.Width - (_iIconWidth * _cmdJobArray.Count);
                // Same rule for the 200-pixel job box with two icons: (200 - 124) / 3 = 25, giving
                // buttons at x 25 and 112 with 62-pixel images.
                _ixSpacing = iTotSpaceWidth / (_cmdJobArray.Count + 1);
                for (int i = 0; i <= _cmdJobArray.Count - 1; i++)
                {
                    Button btn = (Button)_cmdJobArray[i];

                    // Display buttons
                    btn.Location = new Point(_ixSpacing + i * (_ixSpacing + (btn.Size.Width)), _iySpacing);

                    // Display labels
                    Label lbl = (Label)_lblJobArray[i];
                    lbl.Location = new Point((btn.Location.X + ((btn.Width) / 2)) - (lbl.Width / 2), (btn.Location.Y) + 65);
                }

                // Subscribe to button-clicked events
                _picStartFlow.Click += StartFlow_Click;
                // Handlers are attached only after layout, so no click can arrive while the
                // buttons are still being built.
                _picStopFlow.Click += StopFlow_Click;
                _picStopAllFlows.Click += StopAllFlows_Click;
                _picStartAllFlows.Click += StartAllFlows_Click;
                _picStartJob.Click += StartJob_Click;
                _picStopJob.Click += StopJob_Click;

            }
            catch (Exception)
            {
                // Restores the normal cursor before showing the error, since a wait cursor may be
                // active.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.CreateDesktopLayout: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    _ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Builds the four-column detail list and adds it to the panel. The column widths 160 + 140
        /// + 200 + 140 add up to the 640-pixel list width, and the header texts are set later from
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            _lviewProject = new ListView();

            _columnHeaderFlow = new ColumnHeader();
            _columnHeaderStatus = new ColumnHeader();
            _columnHeaderJobName = new ColumnHeader();
            _columnHeaderJobStatus = new ColumnHeader();

            _lviewProject.Columns.Add(_columnHeaderFlow);
            _lviewProject.Columns.Add(_columnHeaderStatus);
            _lviewProject.Columns.Add(_columnHeaderJobName);
            _lviewProject.Columns.Add(_columnHeaderJobStatus);

            _lviewProject.Size = new Size(640, 176);
            _lviewProject.View = View.Details;
            _columnHeaderFlow.Width = 160;
            _columnHeaderStatus.Width = 140;
            _columnHeaderJobName.Width = 200;
            _columnHeaderJobStatus.Width = 140;

            MainPanel.Controls.Add(_lviewProject);
        }

        /// <summary>
        /// Rebuilds one disabled row per flow showing "stopped" and an idle job, and resets each
        /// flow's stop record. Flows without a stop option get FinishCycle. While a project is
        /// active, it starts the flow-state request chain, and it loads the two row icons.
        /// </summary>
        private void SetupFlowList()
        {
            // Runs outside the try, so the list is emptied even when filling it fails.
            _lviewProject.Items.Clear();
            try
            {
                ListViewItem FlowListItem;
                int i = 0;
                // The counter i keeps FlowStopInfo in the same order as the flow collection and
                // the list rows. Handlers later index FlowStopInfo with a row's Index, which
                // depends on this order.
                foreach (PmFlow Flow in _pmProject.FlowCollection)
                {
                    var strName = Flow.Name;
                    FlowListItem = new ListViewItem(strName);
                    // Four empty subitems follow the name so the state and job indices exist
                    // before they are written.
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    // Rows stay disabled until the project reaches Running or Idle
                    // (UpdateProjectMenu) or a flow state update enables them.
                    FlowListItem.Enabled = false;
                    // Image 0 is the normal flow icon and image 1 the warning icon, in the order
                    // the image list is filled below.
                    FlowListItem.ImageIndex = 0;
                    FlowListItem.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");
                    FlowListItem.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                    FlowListItem.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                    _lviewProject.Items.Add(FlowListItem);
                    // Clears the restart-needed flag and records the flow name, which other
                    // methods use to find this record by name.
                    _pmProject.FlowStopInfo[i].Stop = false;
                    _pmProject.FlowStopInfo[i].FlowName = strName;

                    // A flow with no stop option gets FinishCycle, so the stop options menu always
                    // has one item to check.
                    if (Flow.StopOption == PmFlow.StopOptions.NoOption)
                    {
                        SetStopOption(ref FlowListItem, Flow.Name, PmFlow.StopOptions.FinishCycle);
                    }
                    else
                    {
                        SetStopOption(ref FlowListItem, Flow.Name, Flow.StopOption);
                    }

                    i++;
                }

                // Request the state of the flows so that the current state is displayed.
                if ((_pmProject.CurrentState != StateID.NoProject) && (_pmProject.CurrentState != StateID.Ready))
                {
                    // Asks only for the first flow, passing Idle as user data. Each reply with
                    // that marker asks for the next flow (see the end of UpdateFlowListItem). With
                    // flows A, B and C, the reply for A requests B and the reply for B requests C.
                    _pmProject.RequestFlowState(_pmProject.FlowCollection.Item(0).Name, StateID.Idle);
                }

                // A new image list is built on every call; the order of Add calls fixes the
                // indices used for ImageIndex.
                _imgList = new ImageList();
                _imgList.Images.Add(_ResMan.GetImage("PmFlow.gif"));
                _imgList.Images.Add(_ResMan.GetImage("Pmwarning16.gif"));

            }
            catch (Exception)
            {
            }
            // Assigned outside the try; if an exception skipped the creation above, the list gets
            // whatever _imgList held before.
            _lviewProject.SmallImageList = _imgList;
        }

        /// <summary>
        /// Creates the main menu with Project, View and Stop options entries, sets column header
        /// texts and the Close caption, and wires the menu handlers. It also creates the hidden
        /// workarea status panel and the restart dialog, hooking the dialog's OK and Cancel items.
        /// </summary>
        private void DRAVEVIOInitialize()
        {
            Menu = new MainMenu();

            _columnHeaderFlow.Text = _ResMan.GetString("OPTPM_PROD_FLOW");
            _columnHeaderJobStatus.Text = _ResMan.GetString("OPTPM_PROD_JOB_STATUS");
            _columnHeaderJobName.Text = _ResMan.GetString("OPTPM_PROD_JOB_NAME");
            _columnHeaderStatus.Text = _ResMan.GetString("OPTPM_PROD_FLOW_STATUS");

            // Cancel item
            CancelItemEnabled = true;
            // The base dialog's cancel item serves as the Close command.
            CancelItem.Text = _ResMan.GetString("OPTPM_COMMON_CLOSE");

            // Project menu
            _mitemProject = new MenuItem(_ResMan.GetString("OPTPM_PROD_PROJECT"));
            _mitemStartProject = new MenuItem(_ResMan.GetString("OPTPM_PROD_START"));
            _mitemStopProject = new MenuItem(_ResMan.GetString("OPTPM_PROD_STOP"));
            _mitemRestartRapid = new MenuItem(_ResMan.GetString("OPTPM_PROD_RESTART"));
            // Submenu order is Stop, Start, Restart; the Project_Click handler tells the items
            // apart by reference, not by position.
            _mitemProject.MenuItems.Add(_mitemStopProject);
            _mitemProject.MenuItems.Add(_mitemStartProject);
            _mitemProject.MenuItems.Add(_mitemRestartRapid);

            // View Menu
            _mitemStopOptions = new MenuItem(_ResMan.GetString("OPTPM_PROD_STOPOPTIONS"));
            _mitemView = new MenuItem(_ResMan.GetString("OPTPM_IO_VIEW"));

            _mitemStatus = new MenuItem(_ResMan.GetString("OPTPM_PROD_STATUS"));
            _mitemMessage = new MenuItem(_ResMan.GetString("OPTPM_PROD_MESS"));
            _mitemView.MenuItems.Add(_mitemStatus);
            _mitemView.MenuItems.Add(_mitemMessage);

            // stop/restart menu
            _mitemUndo = new MenuItem(_ResMan.GetString("OPTPM_PROD_UNDO"));
            _mitemFinishCycle = new MenuItem(_ResMan.GetString("OPTPM_PROD_FINCYC"));
            _mitemFinishPallet = new MenuItem(_ResMan.GetString("OPTPM_PROD_FINPALL"));
            _mitemFinishLayer = new MenuItem(_ResMan.GetString("OPTPM_PROD_FINLAY"));
            _mitemStop = new MenuItem(_ResMan.GetString("OPTPM_PROD_IMMSTOP"));
            _mitemStopOptions.MenuItems.Add(_mitemUndo);
            _mitemStopOptions.MenuItems.Add(_mitemFinishCycle);
            _mitemStopOptions.MenuItems.Add(_mitemFinishLayer);
            _mitemStopOptions.MenuItems.Add(_mitemFinishPallet);
            _mitemStopOptions.MenuItems.Add(_mitemStop);

            // Toggle menu buttons
            _mitemStatus.Toggle = true;
            // Status and Messages are toggle items; Project_Click clears Status's pressed state
            // when it hides the status panel.
            _mitemStatus.Enabled = true;
            _mitemMessage.Toggle = true;
            _mitemMessage.Enabled = true;

            // Main menu
            Menu.MenuItems.Add(_mitemProject);
            Menu.MenuItems.Add(_mitemView);
            Menu.MenuItems.Add(_mitemStopOptions);

            // Add handlers
            _mitemStartProject.Click += Project_Click;
            _mitemStopProject.Click += Project_Click;
            _mitemRestartRapid.Click += Project_Click;
            _mitemStatus.Click += Status_Click;
            _mitemMessage.Click += Message_Click;

            // All stop option items share one handler, which tells them apart by sender. The
            // parent Stop options item is wired too, but it matches no branch there, so clicking
            // it only refreshes the check marks.
            _mitemUndo.Click += StopOptions_Click;
            _mitemFinishCycle.Click += StopOptions_Click;
            _mitemFinishLayer.Click += StopOptions_Click;
            _mitemFinishPallet.Click += StopOptions_Click;
            _mitemStopOptions.Click += StopOptions_Click;
            _mitemStop.Click += StopOptions_Click;
            // ItemActivate is the only list event handled, so buttons and menus follow the
            // selection only when a row is activated.
            _lviewProject.ShowSelection = true;
            _lviewProject.ItemActivate += FlowList_ItemActivate;
            _mitemStopOptions.Enabled = true;

            // Caption text comes from the project, using the production title from resources.
            UpdateTitle();

            // Embedded dialogs
            _pmWorkareaData = new WorkareaStatusData(_pmProject, _ResMan);
            // The 470 by 280 status panel is centred horizontally in the main panel at y 30 and
            // stays hidden until the Status item is used.
            _pmWorkareaData.Size = new Size(470, 280);
            _pmWorkareaData.Location = new Point((MainPanel.Width - _pmWorkareaData.Width) / 2, 30);
            _pmWorkareaData.Visible = false;
            MainPanel.Controls.Add(_pmWorkareaData);

            // Restart script dialog
            _pmRestart = new PmViewRestart(_pmProject, _ResMan);
            // Restart dialog results are handled by RestartOK_Click and RestartCancel_Click, which
            // store the chosen option in the selected flow's stop record.
            _pmRestart.ItemOK.Click += RestartOK_Click;
            _pmRestart.ItemCancel.Click += RestartCancel_Click;
        }

        /// <summary>
        /// Requests a start for every enabled row whose flow is found and is neither Running nor in
        /// Error. Stopped, paused and other flows are included. On failure the error is shown and
        /// the buttons are refreshed.
        /// </summary>
        private void StartAllFlows_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (ListViewItem Item in _lviewProject.Items)
                {
                    // Disabled rows belong to flows the screen treats as unavailable, so they are
                    // never started.
                    if (Item.Enabled == false) continue;

                    var flow = _pmProject.FlowCollection.Item(Item.Text);
                    // Error flows are left out because they need the restart handling in
                    // StartFlow_Click, which a plain start request would skip.
                    if (flow == null || flow.State == PmFlow.FlowStates.Running || flow.State == PmFlow.FlowStates.Error) continue;
                    _pmProject.RequestFlowStart(Item.Text);
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                // Messages that begin with a ten-character marker get the failure text from
                // resources above the rest of the message; any other exception gets the generic
                // error.
                if (string.Compare(exc.Message.Substring(0, 10), "PickMaster") == 0)
                {
                    string strError = string.Format("{0}\n{1}", _ResMan.GetString("OPTPM_PROD_FAIL_FLOW"),
                        exc.Message.Substring(10));
                    GTPUMessageBox.Show(this, null, strError, _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else
                {
                    GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.StartAllFlows_Click: \n{0}",
                        _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                        _ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }

                // Buttons are refreshed only on failure; after a successful request they follow
                // the flow state events that come back.
                UpdateButtons();
            }
        }

        /// <summary>
        /// Sends a stop request only for rows whose flow is Running; flows already finishing or
        /// stopped are left alone.
        /// </summary>
        private void StopAllFlows_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (ListViewItem Item in _lviewProject.Items)
                {
                    if (Item.Enabled == false) continue;

                    var flow = _pmProject.FlowCollection.Item(Item.Text);
                    if (flow == null || flow.State != PmFlow.FlowStates.Running) continue;
                    _pmProject.RequestFlowStop(Item.Text);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.StopAllFlows_Click: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sends a stop for the selected flow and does nothing when no row is selected; the stop
        /// option stored on the flow decides how the stop is carried out.
        /// </summary>
        private void StopFlow_Click(object sender, EventArgs e)
        {
            if (_lviewProject.SelectedItem == null) return;
            _pmProject.RequestFlowStop(_lviewProject.SelectedItem.Text);
        }

        /// <summary>
        /// Starts the selected flow, with extra steps when its stop record says it stopped and
        /// needs restart handling. Depending on the record, it sends a plain start, a request for
        /// recovery data that leads to a confirmation, a redo-last-pick query, or a request for
        /// recovery data that opens the restart dialog.
        /// </summary>
        private void StartFlow_Click(object sender, EventArgs e)
        {
            try
            {
                if (_lviewProject.SelectedItem != null)
                {
                    var currentFlow = _pmProject.FlowCollection.Item(_lviewProject.SelectedItem.Text);
                    // Uses the row Index as the FlowStopInfo index, which holds only while rows
                    // are kept in flow collection order.
                    if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop)
                    {
                        //FlowsInEmptyState functionality
                        if (currentFlow.State == PmFlow.FlowStates.EmptyPallet || currentFlow.State == PmFlow.FlowStates.Ready)
                        {
                            // A flow stopped with the custom stop option that has reached an
                            // empty-pallet or ready state is simply started again, without restart
                            // options.
                            if (currentFlow.StopOption == PmFlow.StopOptions.Custom)
                            {
                                _pmProject.RequestFlowStart(_lviewProject.SelectedItem.Text);
                                return;
                            }
                        }

                        // An option was already chosen in the restart dialog, so the recovery-data
                        // reply will show the confirmation for it (flag false).
                        if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption == PmProject.Options.Continue
                            || _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption == PmProject.Options.Layer
                            || _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption == PmProject.Options.Pallet
                            || _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption == PmProject.Options.BackPick)
                        {
                            // The start button stays disabled while the confirmation is pending;
                            // cancelling that confirmation enables it again.
                            _picStartFlow.Enabled = false;
                            _lblStartFlow.Enabled = _picStartFlow.Enabled;

                            bUpdateRecDataForRestartOptionMenu = false;
                            _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
                        }
                        else if (_pmProject.RestartOptions.RedoLastPick)
                        {
                            // When redo-last-pick is a project restart option, the controller is
                            // first asked whether redo is allowed;
                            // PmViewProduction_RedoLastPickData_UI handles the reply and then
                            // opens the dialog.
                            _pmProject.RequestRedoLastPickAllowed(_lviewProject.SelectedItem.Text);
                        }
                        else
                        {
                            // Prepares the restart dialog for this flow with the project's enabled
                            // restart options and nothing checked; it is shown once the recovery
                            // data arrives.
                            _pmRestart.CurrentFlowName = _lviewProject.SelectedItem.Text;
                            _pmRestart.Text = string.Format("{0} - {1} - {2}: {3}",
                                _ResMan.GetString("OPTPM_COMMON_PM"), _ResMan.GetString("OPTPM_PROD_RES_OPTIONS"),
                                _pmProject.ProjectName, _ResMan.GetString("OPTPM_PROD_STOPPED"));
                            _pmRestart.EnableRestartButtons(_pmProject.RestartOptions.Continue, _pmProject.RestartOptions.RedoLastPick,
                                                        _pmProject.RestartOptions.RestartLayer, _pmProject.RestartOptions.NextPallet);
                            _pmRestart.SetRestartButtonChecked(PmProject.Options.NoOption);
                            // True makes the coming recovery-data reply open the restart dialog
                            // instead of a confirmation.
                            bUpdateRecDataForRestartOptionMenu = true;

                            _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
                        }
                    }
                    else
                    {
                        // A flow without the restart-needed flag gets a plain start request.
                        _pmProject.RequestFlowStart(_lviewProject.SelectedItem.Text);
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                if (string.Compare(exc.Message.Substring(0, 10), "PickMaster") == 0)
                {
                    string strError = string.Format("{0}\n{1}", _ResMan.GetString("OPTPM_PROD_FAIL_FLOW"), exc.Message.Substring(10));
                    GTPUMessageBox.Show(this, null, strError, _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else
                {
                    GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.StartFlow_Click: \n{0}",
                        _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Opens the job selection dialog for the selected flow, but only when that flow is running
        /// and has no job; otherwise the click does nothing.
        /// </summary>
        private void StartJob_Click(object sender, EventArgs e)
        {
            try
            {
                if (_lviewProject.SelectedItem != null)
                {
                    PmFlow Flow;
                    Flow = _pmProject.FlowCollection.Item(_lviewProject.SelectedItem.Text);

                    // Then show job list dialog
                    if ((Flow.State == PmFlow.FlowStates.Running) &&
                        (Flow.JobState == PmFlow.JobStates.StoppedNoJob))
                    {
                        // Any earlier job dialog is disposed first so only one exists at a time.
                        if (_pmStartJobDialog != null)
                        {
                            _pmStartJobDialog.Dispose();
                            _pmStartJobDialog = null;
                        }
                        _pmStartJobDialog = new StartJobDialog(_ResMan, _pmProject, _lviewProject.SelectedItem.Text);
                        // OnPmDialogClosed detaches this handler and disposes the dialog once it
                        // closes.
                        _pmStartJobDialog.Closed += OnPmDialogClosed;
                        _pmStartJobDialog.ShowMe(this);
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                if (string.Compare(exc.Message.Substring(0, 10), "PickMaster") == 0)
                {
                    string strError = string.Format("{0}\n{1}", _ResMan.GetString("OPTPM_PROD_FAIL_FLOW"),
                        exc.Message.Substring(10));
                    GTPUMessageBox.Show(this, null, strError, _ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
                }
                else
                {
                    GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.StartJob_Click: \n{0}",
                        _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Asks for confirmation; OnStopJobConfirm sends the job stop for the selected row when the
        /// answer is Yes.
        /// </summary>
        private void StopJob_Click(object sender, EventArgs e)
        {
            if (_lviewProject.SelectedItem != null)
            {
                GTPUMessageBox.Show(this, OnStopJobConfirm, string.Format("{0}\n\n{1}", _ResMan.GetString("OPTPM_PROD_WILLSTOPJOB"),
                    _ResMan.GetString("OPTPM_PROD_DOUSTOJOB")), _ResMan.GetString("OPTPM_PROD_STOPROD"), MessageBoxIcon.Question,
                    MessageBoxButtons.YesNo);
            }
        }

        /// <summary>
        /// Result of the "continue" restart confirmation. OK clears the selected flow's stop record
        /// and sends a continue restart with queue index -1. Cancel enables the start button again
        /// and re-requests recovery data, so the restart dialog opens again with the earlier choice
        /// kept.
        /// </summary>
        private void ContinuePickPlace(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.OK)
            {
                // Clearing Stop, State and StartOption makes the next start of this flow a plain
                // start.
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop = false;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.NoStop;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = PmProject.Options.NoOption;
                // Back to the plain start image, since the flow no longer carries restart
                // information.
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                _pmProject.RequestFlowRestartError(_lviewProject.SelectedItem.Text, -1,
                    PMRC_RESTART_ACTION.PMRC_MASTER_CONTINUE);
            }
            else
            {
                // The start button was disabled in StartFlow_Click while this message was open.
                _picStartFlow.Enabled = true;
                _lblStartFlow.Enabled = _picStartFlow.Enabled;
                // Only a record that holds a dialog choice (StopWithInfo) restores its option as
                // checked in the dialog.
                if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State == PmProject.FlowInfo.StopState.StopWithInfo)
                {
                    _pmRestart.SetRestartButtonChecked(_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption);
                }
                // True makes the coming reply reopen the restart dialog instead of another
                // confirmation.
                bUpdateRecDataForRestartOptionMenu = true;
                _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
            }
        }

        /// <summary>
        /// Result of the "restart layer" confirmation. OK clears the stop record and sends a layer
        /// restart for the selected flow's current queue index. Cancel returns to the restart
        /// dialog the same way as ContinuePickPlace.
        /// </summary>
        private void RestartLayer(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.OK)
            {
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop = false;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.NoStop;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = PmProject.Options.NoOption;
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                _current_queueindex = -1;
                // Finds the selected flow by name to get the workarea queue it is working on; if
                // none matches, the method returns after clearing the stop record, without sending
                // a restart.
                foreach (PmFlow Flow in _pmProject.FlowCollection)
                {
                    if (Flow.Name == _lviewProject.SelectedItem.Text)
                    {
                        _current_queueindex = Flow.CurrentQueueIndex;
                        break;
                    }
                }

                if (_current_queueindex == -1) return;
                _pmProject.RequestFlowRestartError(_lviewProject.SelectedItem.Text, _current_queueindex,
                    PMRC_RESTART_ACTION.PMRC_MASTER_LAYER);
            }
            else
            {
                _picStartFlow.Enabled = true;
                _lblStartFlow.Enabled = _picStartFlow.Enabled;
                if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State == PmProject.FlowInfo.StopState.StopWithInfo)
                {
                    _pmRestart.SetRestartButtonChecked(_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption);
                }
                bUpdateRecDataForRestartOptionMenu = true;
                _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
            }
        }

        /// <summary>
        /// Result of the "next pallet" confirmation; the same steps as RestartLayer, but with the
        /// pallet restart action.
        /// </summary>
        private void NextPallet(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.OK)
            {
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop = false;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.NoStop;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = PmProject.Options.NoOption;
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                _current_queueindex = -1;
                foreach (PmFlow Flow in _pmProject.FlowCollection)
                {
                    if (Flow.Name == _lviewProject.SelectedItem.Text)
                    {
                        _current_queueindex = Flow.CurrentQueueIndex;
                        break;
                    }
                }

                if (_current_queueindex == -1) return;
                _pmProject.RequestFlowRestartError(_lviewProject.SelectedItem.Text, _current_queueindex,
                    PMRC_RESTART_ACTION.PMRC_MASTER_PALLET);
            }
            else
            {
                _picStartFlow.Enabled = true;
                _lblStartFlow.Enabled = _picStartFlow.Enabled;
                if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State == PmProject.FlowInfo.StopState.StopWithInfo)
                {
                    _pmRestart.SetRestartButtonChecked(_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption);
                }
                bUpdateRecDataForRestartOptionMenu = true;
                _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
            }
        }

        /// <summary>
        /// Result of the "redo last pick" confirmation. OK clears the stop record and sends a redo
        /// restart with queue index -1; Cancel returns to the restart dialog.
        /// </summary>
        private void RedoLastPick(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.OK)
            {
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop = false;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.NoStop;
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = PmProject.Options.NoOption;
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                _pmProject.RequestFlowRestartError(_lviewProject.SelectedItem.Text, -1,
                    PMRC_RESTART_ACTION.PMRC_MASTER_REDO_LAST_PICK);
            }
            else
            {
                _picStartFlow.Enabled = true;
                _lblStartFlow.Enabled = _picStartFlow.Enabled;
                if (_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State == PmProject.FlowInfo.StopState.StopWithInfo)
                {
                    _pmRestart.SetRestartButtonChecked(_pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption);
                }
                bUpdateRecDataForRestartOptionMenu = true;
                _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
            }
        }

        /// <summary>
        /// Update the indicators next to the stop option menu items depending on the currently selected flow.
        /// </summary>
        private void UpdateStopOptionsMenu()
        {
            try
            {
                if (_lviewProject.SelectedItem != null)
                {
                    var strCurrentFlowName = _lviewProject.SelectedItem.Text;
                    var currentFlow = _pmProject.FlowCollection.Item(strCurrentFlowName);

                    // Checks exactly one item for the four known options; any other stop option
                    // leaves the check marks as they were.
                    switch (currentFlow.StopOption)
                    {
                        case PmFlow.StopOptions.FinishCycle:
                            _mitemFinishCycle.Checked = true;
                            _mitemFinishLayer.Checked = false;
                            _mitemFinishPallet.Checked = false;
                            _mitemStop.Checked = false;
                            break;
                        case PmFlow.StopOptions.FinishLayer:
                            _mitemFinishCycle.Checked = false;
                            _mitemFinishLayer.Checked = true;
                            _mitemFinishPallet.Checked = false;
                            _mitemStop.Checked = false;
                            break;
                        case PmFlow.StopOptions.FinishPallet:
                            _mitemFinishCycle.Checked = false;
                            _mitemFinishLayer.Checked = false;
                            _mitemFinishPallet.Checked = true;
                            _mitemStop.Checked = false;
                            break;
                        case PmFlow.StopOptions.Custom:
                            _mitemFinishCycle.Checked = false;
                            _mitemFinishLayer.Checked = false;
                            _mitemFinishPallet.Checked = false;
                            _mitemStop.Checked = true;
                            break;
                    }

                    // Enables items by flow state. Running allows every stop choice but no undo.
                    // Finishing or Error allows undo and the custom stop. Stopped allows only
                    // undo. Paused allows only the custom stop. Every other state matches Running.
                    if (currentFlow.State == PmFlow.FlowStates.Running)
                    {
                        // Running
                        _mitemUndo.Enabled = false;
                        _mitemFinishCycle.Enabled = true;
                        _mitemFinishLayer.Enabled = true;
                        _mitemFinishPallet.Enabled = true;
                        _mitemStop.Enabled = true;
                    }
                    else if ((currentFlow.State == PmFlow.FlowStates.FinishingCycle) ||
                         (currentFlow.State == PmFlow.FlowStates.FinishingLayer) ||
                         (currentFlow.State == PmFlow.FlowStates.FinishingPallet) ||
                         (currentFlow.State == PmFlow.FlowStates.Error))
                    {
                        // Finishing Cycle
                        // Finishing Layer
                        // Finishing Pallet
                        // Error
                        _mitemUndo.Enabled = true;
                        _mitemFinishCycle.Enabled = false;
                        _mitemFinishLayer.Enabled = false;
                        _mitemFinishPallet.Enabled = false;
                        _mitemStop.Enabled = true;
                    }
                    else if (currentFlow.State == PmFlow.FlowStates.Stopped)
                    {
                        // Stopped
                        _mitemUndo.Enabled = true;
                        _mitemFinishCycle.Enabled = false;
                        _mitemFinishLayer.Enabled = false;
                        _mitemFinishPallet.Enabled = false;
                        _mitemStop.Enabled = false;
                    }
                    else if (currentFlow.State == PmFlow.FlowStates.Paused)
                    {
                        // Paused
                        _mitemUndo.Enabled = false;
                        _mitemFinishCycle.Enabled = false;
                        _mitemFinishLayer.Enabled = false;
                        _mitemFinishPallet.Enabled = false;
                        _mitemStop.Enabled = true;
                    }
                    else
                    {
                        // All other states
                        _mitemUndo.Enabled = false;
                        _mitemFinishCycle.Enabled = true;
                        _mitemFinishLayer.Enabled = true;
                        _mitemFinishPallet.Enabled = true;
                        _mitemStop.Enabled = true;
                    }
                }
                else
                {
                    // With no selected row every option is disabled; the parent Stop options item
                    // stays enabled.
                    _mitemUndo.Enabled = false;
                    _mitemFinishCycle.Enabled = false;
                    _mitemFinishLayer.Enabled = false;
                    _mitemFinishPallet.Enabled = false;
                    _mitemStop.Enabled = false;
                }
            }
            catch (Exception)
            {
                // Resets the cursor and shows the generic error; reached, for example, when the
                // selected name is not found in the flow collection.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.UpdateStopOptionsMenu: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Enable the Status menu item when a flow is selected.
        /// </summary>
        private void UpdateStatusMenu()
        {
            // The status panel needs a selected flow name, so the item is enabled only while a row
            // is selected.
            _mitemStatus.Enabled = _lviewProject.SelectedItem != null;
        }

        private void UpdateProjectMenu()
        {
            // Start is enabled only in Ready. Stop is enabled in every state except NoProject and
            // Ready. Restart program is enabled only in Idle.
            _mitemStartProject.Enabled = ((_pmProject.CurrentState == StateID.Ready) &&
                                          !(_pmProject.CurrentState == StateID.Idle));
            _mitemStopProject.Enabled = ((_pmProject.CurrentState != StateID.NoProject) &&
                                          !(_pmProject.CurrentState == StateID.Ready));
            _mitemRestartRapid.Enabled = (_pmProject.CurrentState == StateID.Idle);

            // Once the project is Running or Idle, every row becomes usable and the buttons are
            // recomputed for the current selection.
            if ((_pmProject.CurrentState == StateID.Running) || (_pmProject.CurrentState == StateID.Idle))
            {
                foreach (ListViewItem Item in _lviewProject.Items)
                {
                    Item.Enabled = true;
                }
                _lviewProject.Invalidate();
                UpdateButtons();
            }

        }

        /// <summary>
        /// Caption is the project's caption text built around the production title.
        /// </summary>
        private void UpdateTitle()
        {
            Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_PROD_PRODUCTION"));
        }

        /// <summary>
        /// Make all the project-related event subscriptions
        /// </summary>
        private void Subscribe()
        {
            // Global state update event handlers
            _pmProject.StateChanged += PmProject_StateChanged;
            // Each handler subscribed here passes its work to a matching _UI method through
            // Invoke, so the list and buttons are changed on the form's thread; UnSubscribe must
            // remove exactly this set.
            _pmProject.StateError += Project_StateError;
            _pmProject.ProjectStateRequestFailed += PmProject_ProjectStateRequestFailed;

            // Flow state update event handlers
            _pmProject.FlowStateChanged += PmProject_FlowStateChanged;
            _pmProject.FlowStateRequestFailed += PmProject_FlowStateRequestFailed;

            // Event hndler relating to starting a flow
            _pmProject.FlowStartRequestFailed += PmProject_FlowStartRequestFailed;

            // Event hndler relating to starting a job
            _pmProject.JobStartRequestFailed += PmProject_JobStartRequestFailed;

            // Event handler relating to stopping a flow
            _pmProject.FlowStopRequestFailed += PmProject_FlowStopRequestFailed;

            // Uplink event handler
            _pmProject.Uplink.ErrorRecoveryData += Uplink_ErrorRecoveryData;
            _pmProject.Uplink.RedoLastPickData += Uplink_RedoLastPickData;
            _pmProject.Uplink.WorkareaState += Uplink_WorkareaState;

            // Event to close open embedded dialogs
            _pmWorkareaData.Subscribe();
        }

        /// <summary>
        /// Shows the "could not stop flow" message on the form's thread.
        /// </summary>
        private void PmProject_FlowStopRequestFailed_UI(object sender, EventArgs e)
        {
            GTPUMessageBox.Show(this, null, string.Format("{0}",
                _ResMan.GetString("OPTPM_PROD_USTOPFLOW")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Raised when a flow stop request fails; Invoke runs the _UI method on the form's thread
        /// and waits for it. If Invoke itself throws, a generic error is shown from the current
        /// thread.
        /// </summary>
        private void PmProject_FlowStopRequestFailed()
        {
            try
            {
                Invoke(new EventHandler(PmProject_FlowStopRequestFailed_UI), this, EventArgs.Empty);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_FlowStopRequestFailed: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Shows the "could not start flow" message on the form's thread.
        /// </summary>
        private void PmProject_FlowStartRequestFailed_UI(object sender, EventArgs e)
        {
            GTPUMessageBox.Show(this, null, string.Format("{0}",
                _ResMan.GetString("OPTPM_PROD_USTARTFLOW")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Raised when a flow start request fails; passes the message to the form's thread.
        /// </summary>
        private void PmProject_FlowStartRequestFailed()
        {
            try
            {
                Invoke(new EventHandler(PmProject_FlowStartRequestFailed_UI), this, EventArgs.Empty);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_FlowStartRequestFailed: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Shows the "could not start job" message on the form's thread.
        /// </summary>
        private void PmProject_JobStartRequestFailed_UI(object sender, EventArgs e)
        {
            GTPUMessageBox.Show(this, null, string.Format("{0}",
                _ResMan.GetString("OPTPM_PROD_USTARTJOB")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Error, MessageBoxButtons.OK);

        }

        /// <summary>
        /// Raised when a job start request fails; passes the message to the form's thread.
        /// </summary>
        private void PmProject_JobStartRequestFailed()
        {
            try
            {
                Invoke(new EventHandler(PmProject_JobStartRequestFailed_UI), this, EventArgs.Empty);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_JobStartRequestFailed: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Shows the "could not read flow state" message on the form's thread.
        /// </summary>
        private void PmProject_FlowStateRequestFailed_UI(object sender, EventArgs e)
        {
            GTPUMessageBox.Show(this, null, string.Format("{0}", _ResMan.GetString("OPTPM_PROD_UFLOWSTATE")),
                _ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Raised when a flow state request fails; passes the message to the form's thread.
        /// </summary>
        private void PmProject_FlowStateRequestFailed()
        {
            try
            {
                Invoke(new EventHandler(PmProject_FlowStateRequestFailed_UI), this, EventArgs.Empty);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_FlowStateRequestFailed: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Passes the project's sender and flow state arguments unchanged to the _UI method, which
        /// casts them back.
        /// </summary>
        private void PmProject_FlowStateChanged(object sender, PmProject.FlowStateEventArgs e)
        {
            try
            {
                Invoke(new EventHandler(PmProject_FlowStateChanged_UI), sender, e);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_FlowStateChanged: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Finds the row for the flow named in the update and applies the state, job and user data
        /// to it. It then refreshes the status menu, stop options menu and buttons, since the
        /// selected flow may have changed state.
        /// </summary>
        private void PmProject_FlowStateChanged_UI(object sender, EventArgs e)
        {
            var args = (PmProject.FlowStateEventArgs)e;

            // Find the flow named in the state message
            ListViewItem flowItem = null;

            // Rows are matched by display text, so flow names must be unique; if none matches,
            // flowItem stays null.
            foreach (ListViewItem item in _lviewProject.Items)
            {
                if (item.Text == args.Name)
                {
                    flowItem = item;
                    break;
                }
            }

            // A null row is allowed: UpdateFlowListItem then skips the row changes but still
            // continues the Idle request chain.
            UpdateFlowListItem(ref flowItem, args.State, args.jobState, args.masterBatchId, _pmProject.FlowCollection.Item(args.Name).StopOption, args.Name, args.UserData);
            // Menus are refreshed before the buttons; all three read the flow state just stored in
            // the collection.
            UpdateStatusMenu();
            UpdateStopOptionsMenu();
            UpdateButtons();
        }

        /// <summary>
        /// Sets the enabled state and image of the four single-flow and job buttons from the
        /// selected flow, and the two all-flows buttons from every flow. On an Error flow, the
        /// start image shows whether a restart choice is stored.
        /// </summary>
        private void UpdateButtons()
        {
            try
            {

                // Update start/stop buttons
                if (_lviewProject.SelectedItem != null)
                {
                    var currentFlowName = _lviewProject.SelectedItem.Text;
                    var Flow = _pmProject.FlowCollection.Item(currentFlowName);

                    // A selected name with no matching flow leaves the single-flow buttons as they
                    // were.
                    if (Flow != null)
                    {
                        // Enabled for states from which a start is possible; for example a flow in
                        // Error gets an enabled start button, and a Running one does not.
                        _picStartFlow.Enabled = GetNextPlayButtonEnableState(Flow.State);
                        _lblStartFlow.Enabled = _picStartFlow.Enabled;
                        _picStartFlow.BackgroundImage = _picStartFlow.Enabled ? _ResMan.GetImage("PmStartFlowUp.gif") : _ResMan.GetImage("PmStartFlowDown.gif");

                        _picStartJob.Enabled = GetJobStartButtonEnableState(Flow.State, Flow.JobState);
                        _lblStartJob.Enabled = _picStartJob.Enabled;
                        _picStartJob.BackgroundImage = _picStartJob.Enabled ? _ResMan.GetImage("PmStartFlowUp.gif") : _ResMan.GetImage("PmStartFlowDown.gif");

                        // For a flow in Error while the project is not Ready, the start image
                        // reflects the flow's stop record: info when a dialog choice is stored,
                        // warning when it stopped with an error, plain otherwise.
                        if ((_pmProject.CurrentState != StateID.Ready) && (Flow.State == PmFlow.FlowStates.Error))
                        {
                            // Need to test since this button status update comes after the status update
                            for (var i = 0; i < _pmProject.FlowStopInfo.Length; i++)
                            {
                                if (_pmProject.FlowStopInfo[i].FlowName == currentFlowName)
                                {
                                    if (_pmProject.FlowStopInfo[i].State == PmProject.FlowInfo.StopState.StopWithInfo)
                                    {
                                        // The selection is checked again before the image is set,
                                        // so the icon is changed only for the row still selected.
                                        if (_lviewProject.SelectedItem != null &&
                                            _lviewProject.SelectedItem.Text == currentFlowName)
                                            _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowUpInfo.gif");
                                    }
                                    else if (_pmProject.FlowStopInfo[i].State == PmProject.FlowInfo.StopState.StopWithError)
                                    {
                                        if (_lviewProject.SelectedItem != null &&
                                            _lviewProject.SelectedItem.Text == currentFlowName)
                                            _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowUpWarning.gif");
                                    }
                                    else
                                        _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowUp.gif");

                                }
                            }
                        }

                        // Whether stop is possible depends on the state and, for Paused, on the
                        // stop option.
                        _picStopFlow.Enabled = GetNextStopButtonEnableState(Flow.State, Flow.StopOption);
                        _lblStopFlow.Enabled = _picStopFlow.Enabled;
                        _picStopFlow.BackgroundImage = _picStopFlow.Enabled ? _ResMan.GetImage("PmStopFlowUp.gif") : _ResMan.GetImage("PmStopFlowDown.gif");

                        _picStopJob.Enabled = GetJobStopButtonEnableState(Flow.State, Flow.JobState);
                        _lblStopJob.Enabled = _picStopJob.Enabled;
                        _picStopJob.BackgroundImage = _picStopJob.Enabled ? _ResMan.GetImage("PmStopFlowUp.gif") : _ResMan.GetImage("PmStopFlowDown.gif");
                    }
                }
                else
                {
                    // No selection: both flow buttons, both job buttons and their labels are
                    // disabled and shown with the "Down" images.
                    _picStartFlow.Enabled = false;
                    _picStopFlow.Enabled = false;

                    _lblStartFlow.Enabled = _picStartFlow.Enabled;
                    _picStartFlow.BackgroundImage = _picStartFlow.Enabled ? _ResMan.GetImage("PmStartFlowUp.gif") : _ResMan.GetImage("PmStartFlowDown.gif");

                    _lblStopFlow.Enabled = _picStopFlow.Enabled;
                    _picStopFlow.BackgroundImage = _picStopFlow.Enabled ? _ResMan.GetImage("PmStopFlowUp.gif") : _ResMan.GetImage("PmStopFlowDown.gif");

                    _picStartJob.Enabled = false;
                    _lblStartJob.Enabled = false;
                    _picStopJob.Enabled = false;
                    _lblStopJob.Enabled = false;
                    _picStartJob.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                    _picStopJob.BackgroundImage = _ResMan.GetImage("PmStopFlowDown.gif");
                }

                // Update start/stop all buttons based on status of all flows
                var enableAllStart = false;
                var enableAllStop = false;
                // Start all is enabled when at least one flow could be started and is neither
                // Stopped nor in Error, and only while the project is Running or Idle. Stop all is
                // enabled when at least one flow could be stopped.
                foreach (PmFlow flow in _pmProject.FlowCollection)
                {
                    if (GetNextPlayButtonEnableState(flow.State) == true)
                    {
                        // Of the startable states this leaves Connected, EmptyPallet and Ready;
                        // Stopped and Error flows must be started one at a time.
                        if (flow.State != PmFlow.FlowStates.Stopped && flow.State != PmFlow.FlowStates.Error)
                        {
                            // Only enable while the project is running or idle
                            if (_pmProject.CurrentState == StateID.Running || _pmProject.CurrentState == StateID.Idle)
                            {
                                enableAllStart = true;
                            }

                        }
                    }
                    // A flow that is Running or finishing is enough to enable stop all.
                    if (GetNextStopButtonEnableState(flow.State, flow.StopOption) == true)
                    {
                        enableAllStop = true;
                    }
                }

                _picStartAllFlows.Enabled = enableAllStart;
                _picStopAllFlows.Enabled = enableAllStop;

                _lblStartAllFlows.Enabled = _picStartAllFlows.Enabled;
                _lblStopAllFlows.Enabled = _picStopAllFlows.Enabled;

                _picStartAllFlows.BackgroundImage = _picStartAllFlows.Enabled ? _ResMan.GetImage("PmStartAllFlowsUp.gif") : _ResMan.GetImage("PmStartAllFlowsDown.gif");

                _picStopAllFlows.BackgroundImage = _picStopAllFlows.Enabled ? _ResMan.GetImage("PmStopAllFlowsUp.gif") : _ResMan.GetImage("PmStopAllFlowsDown.gif");

            }
            catch (Exception)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.UpdateButtons: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Get the start button enabled state based on the flow state
        /// </summary>
        private bool GetNextPlayButtonEnableState(PmFlow.FlowStates flowState)
        {
            // Start is enabled for Connected, Stopped, Error, EmptyPallet and Ready. It is
            // disabled for the other listed states and for any state not listed.
            var buttonEnabled = false;

            switch (flowState)
            {
                case PmFlow.FlowStates.Running:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Connected:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.Destroyed:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Created:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Stopped:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.FinishingCycle:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.FinishingLayer:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.FinishingPallet:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Error:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.Paused:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.EmptyPallet:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.Ready:
                    buttonEnabled = true;
                    break;
            }
            return buttonEnabled;
        }

        /// <summary>
        /// Get the stop button enabled state based on the flow state
        /// </summary>
        private bool GetNextStopButtonEnableState(PmFlow.FlowStates flowState, PmFlow.StopOptions stopOption)
        {
            // Stop is enabled for Running and the three finishing states, and for Paused only when
            // the stop option is Custom. Every other state disables it.
            var buttonEnabled = false;

            switch (flowState)
            {
                case PmFlow.FlowStates.Running:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.Connected:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Destroyed:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Created:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Stopped:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.FinishingCycle:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.FinishingLayer:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.FinishingPallet:
                    buttonEnabled = true;
                    break;
                case PmFlow.FlowStates.Paused:
                    // Paused with the custom stop option keeps stop available; other stop options
                    // do not.
                    if (stopOption == PmFlow.StopOptions.Custom)
                    {
                        buttonEnabled = true;
                    }
                    else
                    {
                        buttonEnabled = false;
                    }
                    break;
                case PmFlow.FlowStates.Error:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.EmptyPallet:
                    buttonEnabled = false;
                    break;
                case PmFlow.FlowStates.Ready:
                    buttonEnabled = false;
                    break;
            }
            return buttonEnabled;
        }

        /// <summary>
        /// Get the JobStart button enabled state based on the flow state
        /// </summary>
        private bool GetJobStartButtonEnableState(PmFlow.FlowStates flowState, PmFlow.JobStates jobState)
        {
            // A job can be started only on a running flow that has no job.
            var buttonEnabled = false;
            if ((flowState == PmFlow.FlowStates.Running) && (jobState == PmFlow.JobStates.StoppedNoJob))
            {
                buttonEnabled = true;
            }
            return buttonEnabled;
        }

        /// <summary>
        /// Get the JobStop button enabled state based on the flow state
        /// </summary>
        private bool GetJobStopButtonEnableState(PmFlow.FlowStates flowState, PmFlow.JobStates jobState)
        {
            // A job can be stopped only on a running flow that is running a job.
            var buttonEnabled = false;
            if ((flowState == PmFlow.FlowStates.Running) && (jobState == PmFlow.JobStates.RunningJob))
            {
                buttonEnabled = true;
            }
            return buttonEnabled;
        }

        /// <summary>
        /// Update the supplied flow list item with the suplied info
        /// </summary>
        private void UpdateFlowListItem(ref ListViewItem item, PmFlow.FlowStates state, PmFlow.JobStates jobState,
            long masterBatchId, PmFlow.StopOptions stopOption, string flowName, int userData)
        {
            // Writes a flow's state and job into its row and updates that flow's stop record. It
            // can start a program restart, rebuild the whole list when userData carries the
            // Running marker, and ask for the next flow's state when userData carries the Idle
            // marker. The item is passed by ref because a rebuild replaces it.
            if (item != null)
            {
                // Rows are enabled only while a project is active, that is, in neither NoProject
                // nor Ready; every known state below applies this value.
                var isConnected = _pmProject.CurrentState != StateID.NoProject &&
                      !(_pmProject.CurrentState == StateID.Ready);
                
                switch (state)
                {
                    case PmFlow.FlowStates.Running:
                        // Read before the state text is overwritten, so it tells whether this
                        // update moves the row from the stopped text to running.
                        var runIsStopped = item.SubItems[LISTVIEW_INDEX_STATE].Text == _ResMan.GetString("OPTPM_PROD_STOPPED");
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_RUNNING");
                        item.Enabled = isConnected;

                        #region Restart Rapid

                        // Test requirements for restart rapid.
                        // Flow 1 & 2 are both stopped with error
                        // Flow 1 is restarted and moves out of emptystate to running
                        // Flow 2 will then transition to empty state, but needs a call to check
                        // if a Restart Rapid is required.
                        try
                        {
                            // Only an update carrying the NoProject marker as user data, for a row
                            // that was showing stopped, checks whether the program must be
                            // restarted.
                            if (userData == Convert.ToInt32(StateID.NoProject))
                            {
                                if (runIsStopped)
                                {
                                    // If no enabled task is executing, the program has stopped
                                    // even though the flow reports Running, so a restart is
                                    // offered.
                                    var tasks = _controller.Rapid.GetTasks();
                                    var regainMsg = true;
                                    foreach (Task task in tasks)
                                    {
                                        if (task.Enabled && task.ExecutionState == ExecutionState.Running)
                                        {
                                            regainMsg = false;
                                            break;
                                        }
                                    }

                                    // _regainMessage ensures only one automatic restart attempt
                                    // until RestartRapid clears it; the Restart menu item is
                                    // enabled so the operator can retry by hand.
                                    if (regainMsg && !_regainMessage)
                                    {
                                        _regainMessage = true;
                                        _mitemRestartRapid.Enabled = true;

                                        RestartRapid();
                                    }

                                    // The task objects from GetTasks are disposed here because a
                                    // new set is fetched on each check.
                                    for (var i = 0; i < tasks.Length; i++)
                                    {
                                        tasks[i].Dispose();
                                        tasks[i] = null;
                                    }
                                }
                            }
                        }
                        catch { }
                        #endregion //Restart Rapid
                        break;
                    // A ready flow shows "stopped" and its restart-needed flag is cleared, so its
                    // next start is a plain start.
                    case PmFlow.FlowStates.Ready:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");

                        // Find selected flow in global list and clear the stop flag
                        for (var i = 0; i < _pmProject.FlowStopInfo.Length; i++)
                        {
                            if (_pmProject.FlowStopInfo[i].FlowName == flowName)
                            {
                                _pmProject.FlowStopInfo[i].Stop = false;
                                break;
                            }
                        }

                        item.Enabled = isConnected;
                        break;
                    // A flow in error is marked as needing restart handling. A record that already
                    // holds a dialog choice (StopWithInfo) keeps it; any other record becomes
                    // StopWithError.
                    case PmFlow.FlowStates.Error:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");

                        // Find selected flow in global list and set the stop flag
                        for (var i = 0; i < _pmProject.FlowStopInfo.Length; i++)
                        {
                            if (_pmProject.FlowStopInfo[i].FlowName == flowName)
                            {
                                if (_pmProject.FlowStopInfo[i].State == PmProject.FlowInfo.StopState.StopWithInfo)
                                {
                                    _pmProject.FlowStopInfo[i].Stop = true;
                                }
                                else
                                {
                                    _pmProject.FlowStopInfo[i].Stop = true;
                                    _pmProject.FlowStopInfo[i].State = PmProject.FlowInfo.StopState.StopWithError;
                                }
                                break;
                            }
                        }

                        item.Enabled = isConnected;
                        break;
                    // A destroyed flow also clears its job columns to an idle job.
                    case PmFlow.FlowStates.Destroyed:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                        item.Enabled = isConnected;
                        break;
                    // A connected flow shows "stopped" with an idle job.
                    case PmFlow.FlowStates.Connected:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                        item.Enabled = isConnected;
                        break;
                    case PmFlow.FlowStates.FinishingCycle:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPACYC");
                        item.Enabled = isConnected;
                        break;
                    case PmFlow.FlowStates.FinishingLayer:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPALAY");
                        item.Enabled = isConnected;
                        break;
                    case PmFlow.FlowStates.FinishingPallet:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPAPALL");
                        item.Enabled = isConnected;
                        break;
                    case PmFlow.FlowStates.EmptyPallet:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                        item.Enabled = isConnected;
                        break;
                    // Paused is shown with the error text in the state column.
                    case PmFlow.FlowStates.Paused:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_ERROR");
                        item.Enabled = isConnected;
                        break;
                    // Stopped is shown with the process-interrupted text.
                    case PmFlow.FlowStates.Stopped:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_PROCINTR");
                        item.Enabled = isConnected;
                        break;
                    // An unknown state blanks the row and disables it whatever the project state.
                    default:
                        item.SubItems[LISTVIEW_INDEX_STATE].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = "";
                        item.Enabled = false;
                        break;
                }

                // Deselect if no longer enabled
                if ((_lviewProject.SelectedItem == item) && (!item.Enabled))
                {
                    // A disabled row cannot stay selected, so the selection is cleared and the
                    // buttons then treat nothing as selected.
                    _lviewProject.SelectedIndex = -1;
                }

                // User data equal to the Running marker rebuilds the whole list. The rebuild
                // resets every row and stop record and starts a new Idle request chain while a
                // project is active.
                if (userData == Convert.ToInt32(StateID.Running))
                {
                    // After the rebuild, only this flow's state text and enabled flag are carried
                    // over; other rows show "stopped" until their own updates arrive.
                    SetupFlowList();
                    // Continue with the rebuilt row for this flow, keeping the state just shown.
                    foreach (ListViewItem newItem in _lviewProject.Items)
                    {
                        if (newItem.Text == flowName)
                        {
                            newItem.SubItems[LISTVIEW_INDEX_STATE].Text = item.SubItems[LISTVIEW_INDEX_STATE].Text;
                            newItem.Enabled = item.Enabled;
                            // Points the ref parameter at the new row so the job columns below,
                            // and the caller, use the row now in the list.
                            item = newItem;
                            break;
                        }
                    }
                    // A flow with the custom stop option is flagged as needing restart handling
                    // again, since the rebuild cleared that flag.
                    if (stopOption == PmFlow.StopOptions.Custom)
                    {
                        // Find the flow in global list and set the stop flag
                        for (var i = 0; i < _pmProject.FlowStopInfo.Length; i++)
                        {
                            if (_pmProject.FlowStopInfo[i].FlowName == flowName)
                            {
                                _pmProject.FlowStopInfo[i].Stop = true;
                                break;
                            }
                        }
                    }
                }

                // Job columns: no job shows an idle job, a running job shows its name, a stopping
                // job keeps its name, and any other job state shows an idle job.
                switch (jobState)
                {
                    case PmFlow.JobStates.StoppedNoJob:
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                        break;
                    case PmFlow.JobStates.RunningJob:
                        // The job name is found by the flow's master workarea index; -1 remains
                        // when no flow has this name.
                        short master = -1;
                        foreach (PmFlow flow in _pmProject.FlowCollection)
                        {
                            if (flow.Name == flowName)
                            {
                                master = (short)flow.Master;
                                break;
                            }
                        }

                        // Looks for the operation set on the master workarea whose Id equals the
                        // reported batch id; if none matches, the job name column keeps its
                        // previous text.
                        if (master >= 0)
                        {
                            foreach (PmOperationSet OperationSet in _pmProject.OperationSetList)
                            {
                                if (OperationSet.WorkareaIndex == master)
                                {
                                    if (OperationSet.Id == masterBatchId)
                                    {
                                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = OperationSet.Name;
                                        break;
                                    }
                                }
                            }
                        }
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_RUNNING");
                        break;
                    // While stopping, only the job state text changes, so the job name stays
                    // visible.
                    case PmFlow.JobStates.StoppingJob:
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_STOPPING");
                        break;
                    default:
                        item.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                        item.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                        break;
                }
            }

            // Repaints even when no row matched.
            _lviewProject.Invalidate();

            // Request the state of the next flow in the collection
            if (userData == Convert.ToInt32(StateID.Idle))
            {
                // The chain stops at a flow whose state is Connected, Destroyed or Created; any
                // other state asks for the next flow, again with the Idle marker.
                if (state != PmFlow.FlowStates.Connected && state != PmFlow.FlowStates.Destroyed && state != PmFlow.FlowStates.Created)
                {
                    // The loop ends one short of the last flow, so the last flow never asks for a
                    // successor. With A, B and C: A at 0 requests B, B at 1 requests C, and C at 2
                    // is not checked, so the chain ends.
                    for (var i = 0; i < _pmProject.FlowCollection.Count - 1; i++)
                    {
                        if (_pmProject.FlowCollection.Item(i).Name == flowName)
                        {
                            i = i + 1;
                            _pmProject.RequestFlowState(_pmProject.FlowCollection.Item(i).Name, StateID.Idle);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Starts the RAPID program continuously with the current regain mode. It refuses with a
        /// message when any enabled task is already executing or the controller is in manual full
        /// speed. After starting, it shows the regain or path prompt that the start result calls
        /// for. Errors are swallowed and _regainmode always ends as None.
        /// </summary>
        private void RestartRapid()
        {
            try
            {
                var OkToRestartRapid = true;

                // One executing enabled task is enough to refuse the restart, with a single
                // message.
                var tasks = _controller.Rapid.GetTasks();
                foreach (Task task in tasks)
                {
                    if (task.Enabled && task.ExecutionState == ExecutionState.Running)
                    {
                        GTPUMessageBox.Show(this, null, _ResMan.GetString("CTRLEXEC_TXT_STARTERRORMSG7"),
                            _ResMan.GetString("CTRLEXEC_TXT_STARTERRORCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                        OkToRestartRapid = false;
                        break;
                    }
                }

                // The fetched task objects are disposed before the mode check and start.
                for (var i = 0; i < tasks.Length; i++)
                {
                    tasks[i].Dispose();
                    tasks[i] = null;
                }

                // Manual full speed blocks the restart even when no task is running.
                if (OkToRestartRapid && _controller.OperatingMode == ControllerOperatingMode.ManualFullSpeed)
                {
                    OkToRestartRapid = false;
                    GTPUMessageBox.Show(this, null, _ResMan.GetString("OPTPM_VIEWPROJ_MANFULLSPEED"),
                        _ResMan.GetString("CTRLEXEC_TXT_STARTERRORCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                if (OkToRestartRapid)
                {
                    // A start with a regain mode chosen by the operator clears the one-attempt
                    // flag, so a later flow update may offer a restart again.
                    if (_regainmode == RegainMode.Regain || _regainmode == RegainMode.RegainNoIntrptClear)
                    {
                        _regainMessage = false;
                    }

                    var res = StartResult.NotStarted;

                    try
                    {
                        // Start reports its outcome through the returned result; the two exception
                        // types below are turned into messages.
                        res = _controller.Rapid.Start(_regainmode, ExecutionMode.Continuous);
                    }
                    catch (ResourceHeldException)
                    {
                        OkToRestartRapid = false;
                        GTPUMessageBox.Show(null, null, _ResMan.GetString("CTRLEXEC_TXT_STARTERRORMSG5"),
                            _ResMan.GetString("CTRLEXEC_TXT_STARTERRORCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    catch (InvalidOperationException)
                    {
                        OkToRestartRapid = false;
                        GTPUMessageBox.Show(null, null, _ResMan.GetString("COMMON_TXT_RESTRICTEDINAUTO_MSG"),
                            _ResMan.GetString("CTRLEXEC_TXT_STARTERRORCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    // The regain mode applies to this start only.
                    _regainmode = RegainMode.None;
                    if (OkToRestartRapid)
                    {
                        // A regain-related result shows a prompt through _showMsg, passing the
                        // mode as the sender argument; the answer sets _regainmode, which the
                        // Start call here reads on the next restart.
                        if (res == StartResult.RegainModeFileMismatch)
                        {
                            Invoke(new EventHandler(_showMsg), Modes.RegainRequest, new EventArgs());
                        }
                        else if (res == StartResult.RegainModeFileMismatchNonClearIntrpt)
                        {
                            Invoke(new EventHandler(_showMsg), Modes.RegainRequestNoClear, new EventArgs());
                        }
                        else if (res == StartResult.StartPathRemaining)
                        {
                            Invoke(new EventHandler(_showMsg), Modes.PathRemain, new EventArgs());
                        }
                        else
                        {
                            // A result that needs no prompt counts as done: the flag is cleared
                            // and the Restart menu item is disabled.
                            _regainmode = RegainMode.None;
                            _regainMessage = false;
                            _mitemRestartRapid.Enabled = false;
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on every exit, including the swallowed exceptions.
                _regainmode = RegainMode.None;
            }
        }

        /// <summary>
        /// Which prompt _showMsg shows, passed to it boxed as the sender.
        /// </summary>
        private enum Modes
        {
            RegainRequest, RegainRequestNoClear, PathRemain, SimulateInstruction
        }

        /// <summary>
        /// Shows the prompt for the Modes value given as sender. The two regain modes report their
        /// answer to MsgBoxRegainRequest_Closed; the path message has no callback; any other value
        /// shows nothing.
        /// </summary>
        private void _showMsg(object sender, EventArgs e)
        {
            try
            {
                Modes msgmode = (Modes)sender;
                switch (msgmode)
                {
                    case Modes.RegainRequestNoClear:
                        GTPUMessageBox.Show(null, MsgBoxRegainRequest_Closed, _ResMan.GetString("VIEWRCO_TXT_REGAINMSG"),
                            _ResMan.GetString("VIEWRCO_TXT_REGAINMSGTITLE"), _ResMan.GetImage("tpu-information32.gif"),
                            new string[] { _ResMan.GetString("COMMON_TXT_OK"), _ResMan.GetString("COMMON_TXT_CANCEL") });
                        break;
                    case Modes.RegainRequest:
                        GTPUMessageBox.Show(null, MsgBoxRegainRequest_Closed, _ResMan.GetString("VIEWRCO_TXT_REGAINMSG2"),
                            _ResMan.GetString("VIEWRCO_TXT_REGAINMSGTITLE"), _ResMan.GetImage("tpu-information32.gif"),
                            new string[] { _ResMan.GetString("COMMON_TXT_YES"), _ResMan.GetString("COMMON_TXT_NO"), _ResMan.GetString("COMMON_TXT_CANCEL") });
                        break;
                    case Modes.PathRemain:
                        GTPUMessageBox.Show(null, null, _ResMan.GetString("VIEWRCO_TXT_PATHREMAINMSG"),
                            _ResMan.GetString("VIEWRCO_TXT_PATHREMAINTITLE"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles the answer to either regain prompt. Yes or OK selects full regain for the next
        /// program start. No asks a second question whose OK selects regain without clearing
        /// interrupts; Cancel leaves the mode unchanged.
        /// </summary>
        private void MsgBoxRegainRequest_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                UpdateButtons();

                // Buttons are refreshed first, before the answer is evaluated.
                if (e.DialogResult == DialogResult.Yes || e.DialogResult == DialogResult.OK)
                {
                    _regainmode = RegainMode.Regain;
                }
                else if (e.DialogResult == DialogResult.No)
                {
                    // The second question's answer goes to MsgBoxRegainRequest2_Closed.
                    GTPUMessageBox.Show(null, MsgBoxRegainRequest2_Closed, _ResMan.GetString("OPTPM_VIEWPROJ_REGAIN"),
                        _ResMan.GetString("VIEWRCO_TXT_REGAINMSGTITLE"), _ResMan.GetImage("tpu-information32.gif"),
                        new string[] { _ResMan.GetString("COMMON_TXT_OK"), _ResMan.GetString("COMMON_TXT_CANCEL") });
                }

            }
            catch { }
        }

        /// <summary>
        /// OK selects regain without clearing interrupts for the next program start; any other
        /// answer keeps the current mode.
        /// </summary>
        private void MsgBoxRegainRequest2_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.OK)
                {
                    _regainmode = RegainMode.RegainNoIntrptClear;
                }
            }
            catch { }
        }

        /// <summary>
        /// Refreshes the caption and reports that the project state could not be read.
        /// </summary>
        private void PmProject_ProjectStateRequestFailed_UI(object sender, EventArgs e)
        {
            UpdateTitle();
            GTPUMessageBox.Show(this, null, string.Format("{0}",
                _ResMan.GetString("OPTPM_PROD_UPROJSTATE")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Raised when a project state request fails; passes the message to the form's thread.
        /// </summary>
        private void PmProject_ProjectStateRequestFailed()
        {
            try
            {
                Invoke(new EventHandler(PmProject_ProjectStateRequestFailed_UI), this, EventArgs.Empty);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_ProjectStateRequestFailed: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Passes the state update arguments to the form's thread.
        /// </summary>
        private void PmProject_StateChanged(StateUpdateArgs e)
        {
            try
            {
                Invoke(new EventHandler(PmProject_StateChanged_UI), this, e);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmProject_StateChanged: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }

        }

        /// <summary>
        /// Reacts to a project state change: shows the wait cursor during Initiating and Stopping,
        /// refreshes the project menu, rebuilds the rows while initiating and updates the caption.
        /// </summary>
        private void PmProject_StateChanged_UI(object sender, EventArgs e)
        {
            var args = (StateUpdateArgs)e;

            // Change the cursor
            if ((args.State == StateID.Initiating) || (args.State == StateID.Stopping))
            {
                // The wait cursor stays until a later state change resets it.
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            }
            else
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }

            // Runs before the rebuild below, so in Running or Idle it enables the rows that exist
            // at that moment.
            UpdateProjectMenu();

            // Rebuild the flow list while the project is initiating
            if (_pmProject.CurrentState == StateID.Initiating)
            {
                // Same row and stop-record rebuild as SetupFlowList, without the state request or
                // the image list. FlowStopInfo again follows the collection order.
                _lviewProject.Items.Clear();
                ListViewItem FlowListItem;
                var index = 0;
                foreach (PmFlow Flow in _pmProject.FlowCollection)
                {
                    var strName = Flow.Name;
                    FlowListItem = new ListViewItem(strName);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.SubItems.Add(string.Empty);
                    FlowListItem.Enabled = false;
                    FlowListItem.ImageIndex = 0;
                    FlowListItem.SubItems[LISTVIEW_INDEX_STATE].Text = _ResMan.GetString("OPTPM_PROD_STOPPED");
                    FlowListItem.SubItems[LISTVIEW_INDEX_JOB_NAME].Text = "";
                    FlowListItem.SubItems[LISTVIEW_INDEX_JOB_STATE].Text = _ResMan.GetString("OPTPM_PROD_JOB_IDLE");
                    _lviewProject.Items.Add(FlowListItem);
                    // Every restart-needed flag is cleared while the project initiates.
                    _pmProject.FlowStopInfo[index].Stop = false;

                    _pmProject.FlowStopInfo[index].FlowName = Flow.Name;
                    if (Flow.StopOption == PmFlow.StopOptions.NoOption)
                    {
                        SetStopOption(ref FlowListItem, Flow.Name, PmFlow.StopOptions.FinishCycle);
                    }
                    else
                    {
                        SetStopOption(ref FlowListItem, Flow.Name, Flow.StopOption);
                    }
                    index++;
                }
            }

            // Update title
            Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_PROD_PRODUCTION"));
        }

        /// <summary>
        /// Passes a project state error to the form's thread.
        /// </summary>
        private void Project_StateError(StateErrorArgs e)
        {
            try
            {
                Invoke(new EventHandler(Project_StateError_UI), this, e);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.Project_StateError: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }

        }

        /// <summary>
        /// Shows the error code and its message text from the project.
        /// </summary>
        private void Project_StateError_UI(object sender, EventArgs e)
        {
            var args = (StateErrorArgs)e;

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            GTPUMessageBox.Show(this, null, string.Format("{0}\n{1}", args.Error, args.Message), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Handle a workarea queue state update in order to adjust the flow listview icon
        /// </summary>
        private void Uplink_WorkareaState(PmUplink.WorkareaStateEventArgs e)
        {
            try
            {
                Invoke(new EventHandler(Uplink_WorkareaState_UI), this, e);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.Uplink_WorkareaState: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Stores the reported queue state on its workarea, then finds every flow that uses that
        /// workarea as master or slave. Those rows get the warning icon when the queue reports an
        /// error; otherwise the icon is recomputed from the stored states of each flow's other
        /// workareas. Finally the buttons are refreshed.
        /// </summary>
        private void Uplink_WorkareaState_UI(object sender, EventArgs e)
        {
            var args = e as PmUplink.WorkareaStateEventArgs;
            var flows = new ArrayList();

            // If the stopped workarea is part of any current flows, change the icon for those flows
            if (args != null)
            {
                foreach (PmWorkarea work in _pmProject.WorkareaCollection)
                {
                    // Stores the new state first, so the master check below sees the current value
                    // for this workarea.
                    if (work.Index == args.State.queue_index)
                    {
                        work.QueueState = args.State.queue_state;
                        break;
                    }
                }
            }

            // Find the corresponding flow(s)
            foreach (PmFlow flow in _pmProject.FlowCollection)
            {
                // A flow whose master and slave lists both contain this index is added twice; the
                // later steps give the same icon both times.
                if (flow.Master == args.State.queue_index)
                {
                    flows.Add(flow.Name);
                }
                // Slave entries are converted to short before being compared with the reported
                // queue index.
                foreach (var index in flow.Slaves)
                {
                    if (Convert.ToInt16(index) == args.State.queue_index)
                    {
                        flows.Add(flow.Name);
                    }
                }
            }

            // If the workarea is in error, then any flows that it forms part of
            // should be displayed in the error colour
            if (args.State.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
            {
                // Only the first row with each name gets the warning icon.
                foreach (string flowName in flows)
                {
                    foreach (ListViewItem flowItem in _lviewProject.Items)
                    {
                        if (flowItem.Text == flowName)
                        {
                            flowItem.ImageIndex = 1;
                            break;
                        }
                    }
                }
            }
            else
            {
                // If the workarea is not now in error state and part of a flow, check whether
                // the whole flow is no longer in error state
                foreach (string flowName in flows)
                {
                    // A workarea leaving the error state clears the icon only if no other workarea
                    // of the flow is still in error.
                    var bFlowInError = false;

                    var currentFlow = _pmProject.FlowCollection.Item(flowName);

                    // First check the master workarea for errors
                    var bMasterInError = false;
                    // The master is judged by its stored queue state, which may be the state just
                    // stored above.
                    foreach (PmWorkarea work in _pmProject.WorkareaCollection)
                    {
                        if (!bMasterInError && work.Index == currentFlow.Master &&
                            work.QueueState == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
                        {
                            bFlowInError = true;
                            bMasterInError = true;
                        }
                    }

                    // THEN check for erros in slaves flows
                    foreach (var slaveIndex in currentFlow.Slaves)
                    {
                        // The reported slave is skipped, since this branch means it is no longer
                        // in error.
                        if (Convert.ToInt16(slaveIndex) != args.State.queue_index)
                        {
                            foreach (PmWorkarea work in _pmProject.WorkareaCollection)
                            {
                                if (work.Index == Convert.ToInt16(slaveIndex))
                                {
                                    if (work.QueueState == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
                                    {
                                        bFlowInError = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // reset the icon if required
                    if (!bFlowInError)
                    {
                        // Back to the normal flow icon.
                        foreach (ListViewItem flowItem in _lviewProject.Items)
                        {
                            if (flowItem.Text == flowName)
                            {
                                flowItem.ImageIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        foreach (ListViewItem flowItem in _lviewProject.Items)
                        {
                            if (flowItem.Text == flowName)
                            {
                                flowItem.ImageIndex = 1;
                            }
                        }
                    }
                }
            }
            // Button states are recomputed after every workarea update.
            UpdateButtons();

        }

        /// <summary>
        /// Handle the error recovery data received in a message from the controller via the uplink
        /// </summary>
        private void Uplink_ErrorRecoveryData(object sender, PmUplink.ErrorRecDataArgs e)
        {
            try
            {
                Invoke(new EventHandler(Uplink_ErrorRecoveryData_UI), this, e);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.Uplink_ErrorRecoveryData: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                    new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Builds the "continue" confirmation: fixed lines, the count of products in the tool, and
        /// one entry per workarea in error. Each entry gives the workarea name, the remaining
        /// products in the layer with a product name or noun, and the layer number. The answer goes
        /// to ContinuePickPlace.
        /// </summary>
        private void ErrorRecoveryData_Continue(PmUplink.ErrorRecDataArgs recData)
        {
            string line1, line2, line3, line4, line5;
            line1 = _ResMan.GetString("OPTPM_PROD_MESS_CONT1");
            line2 = _ResMan.GetString("OPTPM_PROD_MESS_CONT2");
            line3 = _ResMan.GetString("OPTPM_PROD_MESS_CONT3");
            line4 = string.Format("{0} {1}", _ResMan.GetString("OPTPM_PROD_MESS_CONT4"), recData.ProductsInTool);

            line5 = "";
            var strName = "";
            var strProduct = "";
            var strLayer = "";

            // The master contributes an entry only when its queue is in error.
            if (recData.Master.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
            {
                foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                {
                    if (Work.Index == recData.Master.queue_index)
                    {
                        strName = Work.Name;
                        // A product name is looked up only when products remain in the layer.
                        if (recData.Master.rem_products_in_layer > 0)
                        {
                            foreach (PmProduct Product in _pmProject.ProductCollection)
                            {
                                if (Product.Index == recData.Master.product_id)
                                {
                                    strProduct = " " + Product.Name;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
                // Without a product name, the count picks the noun: 0 or less gives none, 1 gives
                // the singular, more gives the plural.
                if (strProduct == "")
                {
                    if (recData.Master.rem_products_in_layer <= 0)
                    {
                        strProduct = "";
                    }
                    else if (recData.Master.rem_products_in_layer == 1)
                    {
                        strProduct = " " + _ResMan.GetString("OPTPM_PROD_MESS_PRODUCT");
                    }
                    else
                    {
                        strProduct = " " + _ResMan.GetString("OPTPM_PROD_MESS_PRODUCTS");
                    }
                }

                // A layer number of 0 or less is shown as N/A.
                if (recData.Master.layer_number > 0)
                {
                    strLayer = (recData.Master.layer_number).ToString();
                }
                else
                {
                    strLayer = "N/A";
                }
                // A negative remaining count is shown as N/A; for example 3 remaining on layer 2
                // gives "name: 3 productname (layer 2)".
                if (recData.Master.rem_products_in_layer < 0)
                {
                    line5 = string.Format("{0}: N/A{1} ({2} {3})", strName, strProduct, _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                }
                else
                {
                    line5 = string.Format("{0}: {1}{2} ({3} {4})", strName, recData.Master.rem_products_in_layer, strProduct,
                        _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                }
            }
            // Each slave in error adds an entry; entries after the first are joined with ", ".
            for (var i = 0; i < recData.Slaves.Length; i++)
            {

                if (recData.Slaves[i].queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
                {
                    // A slave in error with queue index -1 ends the scan; later slaves are not
                    // read.
                    if (recData.Slaves[i].queue_index == -1)
                    {
                        break;
                    }
                    foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                    {
                        if (Work.Index == recData.Slaves[i].queue_index)
                        {
                            strName = Work.Name;
                            if (recData.Slaves[i].rem_products_in_layer > 0)
                            {
                                foreach (PmProduct Product in _pmProject.ProductCollection)
                                {
                                    if (Product.Index == recData.Slaves[i].product_id)
                                    {
                                        strProduct = " " + Product.Name;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                    if (strProduct == "")
                    {
                        if (recData.Slaves[i].rem_products_in_layer <= 0)
                        {
                            strProduct = "";
                        }
                        else if (recData.Slaves[i].rem_products_in_layer == 1)
                        {
                            strProduct = " " + _ResMan.GetString("OPTPM_PROD_MESS_PRODUCT");
                        }
                        else
                        {
                            strProduct = " " + _ResMan.GetString("OPTPM_PROD_MESS_PRODUCTS");
                        }
                    }

                    if (recData.Slaves[i].layer_number > 0)
                    {
                        strLayer = (recData.Slaves[i].layer_number).ToString();
                    }
                    else
                    {
                        strLayer = "N/A";
                    }

                    // Negative counts again show N/A; the joined form puts the product text before
                    // N/A.
                    if (recData.Slaves[i].rem_products_in_layer < 0)
                    {
                        if (line5 == "")
                        {
                            line5 = string.Format("{0}: N/A{1} ({2} {3})", strName, strProduct, _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                        }
                        else
                        {
                            line5 = string.Format("{0}, {1}: {2}N/A ({3} {4})", line5, strName, strProduct, _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                        }
                    }
                    else
                    {
                        if (line5 == "")
                        {
                            line5 = string.Format("{0}: {1}{2} ({3} {4})", strName, recData.Slaves[i].rem_products_in_layer, strProduct,
                                _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                        }
                        else
                        {
                            line5 = string.Format("{0}, {1}: {2}{3} ({4} {5})", line5, strName, recData.Slaves[i].rem_products_in_layer, strProduct,
                                _ResMan.GetString("OPTPM_PROD_LAYER"), strLayer);
                        }
                    }
                }
            }

            // OK continues the flow; Cancel goes back to the restart dialog.
            GTPUMessageBox.Show(this, ContinuePickPlace, string.Format("\n{0} {1}\n{2}\n{3}\n{4}", line1, line2, line3, line4, line5),
                _ResMan.GetString("OPTPM_PROD_MESS_CONT"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);
        }

        /// <summary>
        /// Builds the "restart layer" confirmation. It names the layer of the selected flow's
        /// current workarea, the other workareas in error, and the current workarea's name as the
        /// restart dialog sees it. The answer goes to RestartLayer. Without a matching flow no
        /// message is shown.
        /// </summary>
        private void ErrorRecoveryData_Layer(PmUplink.ErrorRecDataArgs recData)
        {
            string line1, line2, line3, line4, line5, line6;
            line1 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER1");
            line2 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER2");
            line3 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER3");
            line4 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER4");
            line5 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER5");
            line6 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER6");

            var strName = "";
            var strLayer = "";
            var strLayers = "";
            var strCur = "";
            _current_queueindex = -1;

            // The current queue index comes from the selected flow; a flow not found by name ends
            // the method with no message.
            foreach (PmFlow Flow in _pmProject.FlowCollection)
            {
                if (Flow.Name == _lviewProject.SelectedItem.Text)
                {
                    _current_queueindex = Flow.CurrentQueueIndex;
                    break;
                }
            }
            if (_current_queueindex == -1) return;

            if (recData.Master.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
            {
                foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                {
                    // strCur uses the restart dialog's CurrentQueueIndex, while the layer number
                    // below uses the selected flow's current queue index.
                    if (Work.Index == _pmRestart.CurrentQueueIndex)
                    {
                        strCur = Work.Name;
                    }
                    if ((Work.Index == recData.Master.queue_index) && (Work.Index != _pmRestart.CurrentQueueIndex))
                    {
                        strLayers = Work.Name;
                    }
                }
                // The layer number is taken only from the workarea the flow is currently on.
                if (_current_queueindex == recData.Master.queue_index)
                {
                    if (recData.Master.layer_number > 0)
                    {
                        strLayer = (recData.Master.layer_number).ToString();
                    }
                    else
                    {
                        strLayer = "N/A";
                    }
                }
            }

            // Slaves in error other than the dialog's current workarea are appended to the list;
            // queue index -1 ends the scan.
            for (int i = 0; i < recData.Slaves.Length; i++)
            {
                if (recData.Slaves[i].queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
                {
                    if (recData.Slaves[i].queue_index == -1)
                    {
                        break;
                    }
                    foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                    {
                        if (Work.Index == recData.Slaves[i].queue_index)
                        {
                            strName = Work.Name;
                            if (Work.Index != _pmRestart.CurrentQueueIndex)
                            {
                                if (strLayers != "")
                                {
                                    strLayers = strLayers + ", " + strName;
                                }
                                else
                                {
                                    strLayers = strName;
                                }
                            }
                            break;
                        }
                    }
                    if (_current_queueindex == recData.Slaves[i].queue_index)
                    {
                        if (recData.Slaves[i].layer_number > 0)
                        {
                            strLayer = (recData.Slaves[i].layer_number).ToString();
                        }
                        else
                        {
                            strLayer = "N/A";
                        }
                    }
                }
            }
            // Empty parts are shown as N/A so the message always has every field.
            if (strLayers == "")
            {
                strLayers = "N/A";
            }
            if (strCur == "")
            {
                strCur = "N/A";
            }
            if (strLayer == "")
            {
                strLayer = "N/A";
            }
            // OK restarts the layer; Cancel goes back to the restart dialog.
            GTPUMessageBox.Show(this, RestartLayer, string.Format("\n{0} {1}.\n{2}\n{3}\n{4} {5}\n{6}{7}\n{8}", line1, strLayer, line2,
                line3, line4, strLayers, line5, strCur, line6), _ResMan.GetString("OPTPM_PROD_MESS_LAYER"),
                MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);
        }

        /// <summary>
        /// Builds the "next pallet" confirmation, listing the workareas in error other than the
        /// restart dialog's current one, or N/A. The answer goes to NextPallet.
        /// </summary>
        private void ErrorRecoveryData_Pallet(PmUplink.ErrorRecDataArgs recData)
        {
            string line1, line2, line3, line4, line5, line6;
            line1 = _ResMan.GetString("OPTPM_PROD_MESS_PALLET1");
            line2 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER2");
            line3 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER3");
            line4 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER4");
            line5 = _ResMan.GetString("OPTPM_PROD_MESS_PALLET5");
            line6 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER6");

            var strName = "";

            var strLayers = "";

            if (recData.Master.queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
            {
                foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                {
                    if (Work.Index == recData.Master.queue_index)
                    {
                        strName = Work.Name;

                        if (Work.Index != _pmRestart.CurrentQueueIndex)
                        {
                            strLayers = strName;
                        }
                        break;
                    }
                }
            }


            for (var i = 0; i < recData.Slaves.Length; i++)
            {
                if (recData.Slaves[i].queue_state == PMRC_TGTQUEUE_STATE.PMRC_TGTQ_ERROR)
                {
                    if (recData.Slaves[i].queue_index == -1)
                    {
                        break;
                    }
                    foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                    {
                        if (Work.Index == recData.Slaves[i].queue_index)
                        {
                            strName = Work.Name;
                            if (Work.Index != _pmRestart.CurrentQueueIndex)
                            {
                                if (strLayers != "")
                                {
                                    strLayers = strLayers + ", " + strName;
                                }
                                else
                                {
                                    strLayers = strName;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            if (strLayers == "")
            {
                strLayers = "N/A";
            }

            // OK moves to the next pallet; Cancel goes back to the restart dialog.
            GTPUMessageBox.Show(this, NextPallet, string.Format("\n{0}\n{1}\n{2}\n{3} {4}\n{5}\n{6}", line1, line2, line3, line4, strLayers, line5, line6),
                _ResMan.GetString("OPTPM_PROD_MESS_PALLET"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);

        }

        /// <summary>
        /// Builds the "redo last pick" confirmation. It names the workarea of the last pick, taken
        /// from the master when that operation picked from the method and otherwise from the
        /// current slave, with the wording picked by how many operations are in the batch. The
        /// answer goes to RedoLastPick.
        /// </summary>
        private void ErrorRecoveryData_Redo(PmUplink.ErrorRecDataArgs recData)
        {
            string line1, line2, line3, line4, line5;
            line1 = _ResMan.GetString("OPTPM_PROD_MESS_REDO1");
            line2 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER2");
            line3 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER3");
            line4 = "";
            line5 = _ResMan.GetString("OPTPM_PROD_MESS_LAYER6");
            var strName = "";


            // More than one operation in the batch selects the plural wording, otherwise the
            // singular one.
            if (recData.Master.op_type == PMRC_OP_TYPE.PMRC_OP_PICK_FROM_METHOD)
            {
                foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                {
                    if (Work.Index == recData.Master.queue_index)
                    {
                        strName = Work.Name;
                        if (recData.Master.operations_in_batch > 1)
                        {
                            line4 = string.Format("{0} {1}", _ResMan.GetString("OPTPM_PROD_MESS_REDO3"), strName);
                        }
                        else
                        {
                            line4 = string.Format("{0} {1}", _ResMan.GetString("OPTPM_PROD_MESS_REDO2"), strName);
                        }
                        break;
                    }
                }
            }
            else
            {
                // Searches the slaves for the one reported as current; the search stops at the
                // first match.
                for (var i = 0; i < recData.Slaves.Length; i++)
                {
                    if (recData.Slaves[i].queue_index != -1)
                    {
                        if (recData.Slaves[i].queue_index == recData.CurrentSlaveIndex)
                        {
                            foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                            {
                                if (Work.Index == recData.CurrentSlaveIndex)
                                {
                                    strName = Work.Name;
                                    if (recData.Slaves[i].operations_in_batch > 1)
                                    {
                                        line4 = string.Format("{0} {1}", _ResMan.GetString("OPTPM_PROD_MESS_REDO3"), strName);
                                    }
                                    else
                                    {
                                        line4 = string.Format("{0} {1}", _ResMan.GetString("OPTPM_PROD_MESS_REDO2"), strName);
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // OK redoes the last pick; Cancel goes back to the restart dialog.
            GTPUMessageBox.Show(this, RedoLastPick, string.Format("\n{0}.\n{1}\n{2}\n{3}\n{4}", line1, line2, line3, line4, line5),
                _ResMan.GetString("OPTPM_PROD_MESS_REDO"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);

        }

        /// <summary>
        /// Routes recovery data from the controller. When the routing flag is set, the flag is
        /// cleared and the data fills and opens the restart dialog. Otherwise the dialog's
        /// RestartOption selects one of the four confirmation builders. Any other option, or data
        /// of another type, does nothing.
        /// </summary>
        private void Uplink_ErrorRecoveryData_UI(object sender, EventArgs e)
        {
            var recData = e as PmUplink.ErrorRecDataArgs;
            if (recData != null)
            {
                // Juts getting recovery data in order to display the window dialog
                if (bUpdateRecDataForRestartOptionMenu)
                {
                    // The flag is cleared before showing the dialog, so the next reply goes to a
                    // confirmation unless something sets it again.
                    bUpdateRecDataForRestartOptionMenu = false;
                    _pmRestart.recData = recData;
                    _pmRestart.MasterInfoUpdate();
                    _pmRestart.ShowMe(this);
                    return;
                }

                // The choice comes from the restart dialog, not from the flow's stop record.
                if (_pmRestart.RestartOption == PmProject.Options.Continue)
                {
                    ErrorRecoveryData_Continue(recData);
                    return;
                }

                if (_pmRestart.RestartOption == PmProject.Options.Layer)
                {
                    ErrorRecoveryData_Layer(recData);
                    return;
                }

                if (_pmRestart.RestartOption == PmProject.Options.Pallet)
                {
                    ErrorRecoveryData_Pallet(recData);
                    return;
                }

                if (_pmRestart.RestartOption == PmProject.Options.BackPick)
                {
                    ErrorRecoveryData_Redo(recData);
                }

            }

        }

        /// <summary>
        /// Reply to the redo-allowed query from StartFlow_Click. It sets up the restart dialog like
        /// the direct path, but the redo button follows the controller's answer, then requests
        /// recovery data so the reply opens the dialog.
        /// </summary>
        private void PmViewProduction_RedoLastPickData_UI(object sender, EventArgs e)
        {
            var args = (PmUplink.RedoLastPickDataArgs)e;
            try
            {
                _pmRestart.CurrentFlowName = _lviewProject.SelectedItem.Text;
                _pmRestart.Text = string.Format("{0} - {1} - {2}: {3}", _ResMan.GetString("OPTPM_COMMON_PM"),
                    _ResMan.GetString("OPTPM_PROD_RES_OPTIONS"), _pmProject.ProjectName, _ResMan.GetString("OPTPM_PROD_STOPPED"));
                // args.Enabled takes the place of the project's redo-last-pick option here.
                _pmRestart.EnableRestartButtons(_pmProject.RestartOptions.Continue, args.Enabled,
                    _pmProject.RestartOptions.RestartLayer, _pmProject.RestartOptions.NextPallet);
                _pmRestart.SetRestartButtonChecked(PmProject.Options.NoOption);
                bUpdateRecDataForRestartOptionMenu = true;
                _pmProject.RequestRecoverData(_lviewProject.SelectedItem.Text);
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.PmViewProduction_RedoLastPickData_UI: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), new object[] { MessageBoxIcon.Error, MessageBoxButtons.OK });
            }
        }

        /// <summary>
        /// Passes the reply to the form's thread.
        /// </summary>
        private void Uplink_RedoLastPickData(object sender, PmUplink.RedoLastPickDataArgs e)
        {
            Invoke(new EventHandler(PmViewProduction_RedoLastPickData_UI), this, e);
        }

        /// <summary>
        /// Removes every subscription made in Subscribe, so the project stops calling into this
        /// form; Dispose calls it first.
        /// </summary>
        private void UnSubscribe()
        {
            // Global state update event handlers
            _pmProject.StateChanged -= PmProject_StateChanged;
            _pmProject.StateError -= Project_StateError;
            _pmProject.ProjectStateRequestFailed -= PmProject_ProjectStateRequestFailed;

            // Flow state update event handlers
            _pmProject.FlowStateChanged -= PmProject_FlowStateChanged;
            _pmProject.FlowStateRequestFailed -= PmProject_FlowStateRequestFailed;

            // Event hndler relating to starting a flow
            _pmProject.FlowStartRequestFailed -= PmProject_FlowStartRequestFailed;

            // Event hndler relating to starting a job
            _pmProject.JobStartRequestFailed -= PmProject_JobStartRequestFailed;

            // Event handler relating to stopping a flow
            _pmProject.FlowStopRequestFailed -= PmProject_FlowStopRequestFailed;

            // Uplink event handler
            _pmProject.Uplink.ErrorRecoveryData -= Uplink_ErrorRecoveryData;
            _pmProject.Uplink.RedoLastPickData -= Uplink_RedoLastPickData;
            _pmProject.Uplink.WorkareaState -= Uplink_WorkareaState;

            // Event to close open embedded dialogs
            _pmWorkareaData.UnSubscribe();
        }


        /// <summary>
        /// Activating a row tells the status panel which flow to show (empty name with no
        /// selection) and refreshes the status menu, stop options menu and buttons for that row.
        /// </summary>
        private void FlowList_ItemActivate(object sender, EventArgs e)
        {
            if (_lviewProject.SelectedItem != null)
            {
                _pmWorkareaData.CurrentFlowName = _lviewProject.SelectedItem.Text;
            }
            else
            {
                _pmWorkareaData.CurrentFlowName = "";
            }

            UpdateStatusMenu();
            UpdateStopOptionsMenu();
            UpdateButtons();
        }

        /// <summary>
        /// Shows the status panel for the selected row and brings it in front of the list; it does
        /// not hide the panel when already visible.
        /// </summary>
        private void Status_Click(object sender, EventArgs e)
        {
            _pmWorkareaData.CurrentFlowName = _lviewProject.SelectedItem.Text;
            if (!_pmWorkareaData.Visible)
            {
                _pmWorkareaData.Visible = true;
            }
            _pmWorkareaData.BringToFront();
        }

        /// <summary>
        /// Shows the error messages dialog created in the constructor.
        /// </summary>
        private void Message_Click(object sender, EventArgs e)
        {
            _errMsg.ShowMe(this);
        }

        /// <summary>
        /// Stores the stop option on the flow in the project's flow collection; the rows have no
        /// stop option column, so nothing on screen changes.
        /// </summary>
        private void SetStopOption(ref ListViewItem listViewItem, string flowName, PmFlow.StopOptions stopOption)
        {
            _pmProject.FlowCollection.Item(flowName).StopOption = stopOption;
        }

        /// <summary>
        /// Applies the chosen stop option item to the selected flow. Undo resets the option to
        /// FinishCycle and restarts a flow that is finishing, stopped or in error. The custom stop
        /// item also flags the flow as needing restart handling. With no selection nothing happens.
        /// </summary>
        private void StopOptions_Click(object sender, EventArgs e)
        {
            var selItem = (MenuItem)sender;
            var listItem = _lviewProject.SelectedItem;
            if (listItem == null)
            {
                return;
            }

            // The menu is refreshed from the option before the change below; the check marks
            // follow the new option on the next refresh, such as a flow state update or row
            // activation.
            UpdateStopOptionsMenu();

            var dummyName = listItem.Text;
            var currentFlow = _pmProject.FlowCollection.Item(dummyName);

            // Menu items are told apart by reference to the fields created in the menu setup.
            if (selItem == _mitemUndo)
            {
                // Reset the stop option to FinishCycle and, if the flow is stopping, stopped
                // or in error, request the flow to start again.
                try
                {
                    SetStopOption(ref listItem, _lviewProject.SelectedItem.Text, PmFlow.StopOptions.FinishCycle);

                    // Only flows that are finishing, stopped or in error are started again; a
                    // running flow just gets FinishCycle.
                    if (currentFlow.State == PmFlow.FlowStates.FinishingPallet ||
                        currentFlow.State == PmFlow.FlowStates.FinishingCycle ||
                        currentFlow.State == PmFlow.FlowStates.FinishingLayer ||
                        currentFlow.State == PmFlow.FlowStates.Stopped ||
                        currentFlow.State == PmFlow.FlowStates.Error)
                    {
                        _pmProject.RequestFlowStart(_lviewProject.SelectedItem.Text);
                    }
                }
                catch (Exception exc)
                {
                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                    // The same ten-character marker check as the start handlers, here with the
                    // undo-failed text.
                    if (string.Compare(exc.Message.Substring(0, 10), "PickMaster") == 0)
                    {
                        string strError = string.Format("{0}\n{1}", _ResMan.GetString("OPTPM_PROD_UNDO_FAILED"),
                            exc.Message.Substring(10));
                        GTPUMessageBox.Show(this, null, strError, _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else
                    {
                        GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.StopOptions_Click: \n{0}",
                            _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    UpdateButtons();
                }

            }
            else if (selItem == _mitemFinishCycle)
            {
                // Update the state of the item
                SetStopOption(ref listItem, _lviewProject.SelectedItem.Text, PmFlow.StopOptions.FinishCycle);
            }
            else if (selItem == _mitemFinishPallet)
            {
                SetStopOption(ref listItem, _lviewProject.SelectedItem.Text, PmFlow.StopOptions.FinishPallet);
            }
            else if (selItem == _mitemFinishLayer)
            {
                SetStopOption(ref listItem, _lviewProject.SelectedItem.Text, PmFlow.StopOptions.FinishLayer);
            }
            else if (selItem == _mitemStop)
            {
                // Sets the restart-needed flag at once, so the next start of this flow goes
                // through the restart handling in StartFlow_Click.
                _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].Stop = true;
                SetStopOption(ref listItem, _lviewProject.SelectedItem.Text, PmFlow.StopOptions.Custom);
            }
        }

        /// <summary>
        /// Handles the three Project items. Stop hides the status panel, marks every workarea queue
        /// state invalid and asks for confirmation. Start checks the project date, resets every
        /// stop record and starts. Restart runs RestartRapid.
        /// </summary>
        private void Project_Click(object sender, EventArgs e)
        {
            try
            {
                var selItem = (MenuItem)sender;

                if (selItem == _mitemStopProject)
                {
                    // Close the status view dialog if it's open (prevents showing partially
                    // updated strings when all the flow states change)
                    if (_pmWorkareaData.Visible)
                    {
                        // The item is a toggle, so its pressed state is cleared along with hiding
                        // the panel.
                        _mitemStatus.Pressed = false;
                        _pmWorkareaData.Visible = false;
                        _pmWorkareaData.SendToBack();
                    }

                    // Set the workareas's queue state as invalid so that they will show their
                    // current state when the project is re-started.
                    foreach (PmWorkarea Work in _pmProject.WorkareaCollection)
                    {
                        Work.QueueState = PMRC_TGTQUEUE_STATE.PMRC_TGTQ_INVALID;
                    }

                    GTPUMessageBox.Show(this, OnStopConfirm, string.Format("{0}\n\n{1}", _ResMan.GetString("OPTPM_PROD_WILLSTOPROD"), _ResMan.GetString("OPTPM_PROD_DOUSTOPROD")), _ResMan.GetString("OPTPM_PROD_STOPROD"), MessageBoxIcon.Question, MessageBoxButtons.YesNo);
                }
                else if (selItem == _mitemStartProject)
                {
                    // Checking for project with expired date
                    if (!_pmProject.CheckDate())
                    {

                        // When CheckDate fails, a warning asks to go on; OnStartConfirm does the
                        // start on OK, and this click ends here.
                        GTPUMessageBox.Show(this, OnStartConfirm,
                            string.Format("{0}\n\n{1}\n\n{2}", _ResMan.GetString("OPTPM_COMMON_WARNING"),
                            _ResMan.GetString("OPTPM_PROJ_TRANSFER1"), _ResMan.GetString("OPTPM_PROJ_TRANSFER2")),
                            _ResMan.GetString("OPTPM_PROD_TRANSFER"), MessageBoxIcon.Warning, MessageBoxButtons.OKCancel);
                        return;
                    }

                    // Every flow's stop record is cleared, so no flow carries restart handling
                    // into the new run.
                    for (var i = 0; i < _pmProject.FlowStopInfo.Length; i++)
                    {
                        _pmProject.FlowStopInfo[i].StartOption = PmProject.Options.NoOption;
                        _pmProject.FlowStopInfo[i].State = PmProject.FlowInfo.StopState.NoStop;
                        _pmProject.FlowStopInfo[i].Stop = false;
                    }
                    _pmProject.StartProject();
                }
                else if (selItem == _mitemRestartRapid)
                {
                    RestartRapid();
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                GTPUMessageBox.Show(this, null, string.Format("PmViewProduction.Project_Click: \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// On OK, takes the new project date, reopens the project by name and starts it. Errors
        /// with the marker prefix show their full message; others show the generic error.
        /// </summary>
        private void OnStartConfirm(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.OK)
                {
                    // The date is replaced before reopening, so the project opens with the new
                    // date.
                    _pmProject.ProjectDate = _pmProject.NewProjectDate;
                    _pmProject.OpenProject(_pmProject.ProjectName);
                    _pmProject.StartProject();
                }
            }
            catch (Exception error)
            {
                // Unlike the start handlers, the whole message, prefix included, is shown.
                if (string.Compare(error.Message.Substring(0, 10), "PickMaster") == 0)
                {
                    GTPUMessageBox.Show(this, null, string.Format("{0}", error.Message), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return;
                }

                GTPUMessageBox.Show(this, null, string.Format("ViewProduction (OnStartConfirm()): \n{0}",
                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// On Yes, resets the start image and every row icon to the normal flow icon, then stops
        /// the project.
        /// </summary>
        private void OnStopConfirm(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.Yes)
            {
                _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowDown.gif");
                foreach (ListViewItem Item in _lviewProject.Items)
                {
                    Item.ImageIndex = 0;
                }
                _pmProject.StopProject();
            }
        }

        /// <summary>
        /// On Yes, sends a job stop for the row selected at the moment of the answer.
        /// </summary>
        private void OnStopJobConfirm(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.Yes)
            {
                _pmProject.RequestJobStop(_lviewProject.SelectedItem.Text);
            }
        }

        /// <summary>
        /// Detaches itself and disposes the closed dialog; senders that are not a TpsForm are
        /// ignored.
        /// </summary>
        private void OnPmDialogClosed(object sender, EventArgs args)
        {
            var dialog = sender as TpsForm;
            if (dialog != null)
            {
                dialog.Closed -= OnPmDialogClosed;
                dialog.Dispose();
            }
        }

        /// <summary>
        /// OK in the restart dialog stores the chosen option on the selected flow as StopWithInfo
        /// and shows the info start image, so the next start goes to the confirmation for that
        /// option.
        /// </summary>
        protected void RestartOK_Click(object sender, EventArgs e)
        {
            _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.StopWithInfo;
            _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = _pmRestart.RestartOption;
            _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowUpInfo.gif");
        }

        /// <summary>
        /// Cancel in the restart dialog enables the start button again, marks the selected flow
        /// StopWithError with the dialog's current option and shows the warning start image.
        /// </summary>
        protected void RestartCancel_Click(object sender, EventArgs e)
        {
            _picStartFlow.Enabled = true;
            _lblStartFlow.Enabled = _picStartFlow.Enabled;
            _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].State = PmProject.FlowInfo.StopState.StopWithError;
            _pmProject.FlowStopInfo[_lviewProject.SelectedItem.Index].StartOption = _pmRestart.RestartOption;
            _picStartFlow.BackgroundImage = _ResMan.GetImage("PmStartFlowUpWarning.gif");
        }

        /// <summary>
        /// Disposes once only; the IsDisposed check makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribing comes first, so no project or uplink event reaches controls
                    // that are about to be disposed. The list, both dialogs, the controller and
                    // the status panel are then disposed and cleared.
                    UnSubscribe();
                    if (_lviewProject != null)
                    {
                        _lviewProject.Dispose();
                        _lviewProject = null;
                    }

                    if (_pmRestart != null)
                    {
                        _pmRestart.Dispose();
                        _pmRestart = null;
                    }

                    if (_errMsg != null)
                    {
                        _errMsg.Dispose();
                        _errMsg = null;
                    }


                    if (_controller != null)
                    {
                        _controller.Dispose();
                        _controller = null;
                    }

                    if (_pmWorkareaData != null)
                    {
                        _pmWorkareaData.Dispose();
                        _pmWorkareaData = null;
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
