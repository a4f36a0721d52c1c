/*
 * Shows a control panel dialog that lists each safety controller unit the controller reports, with
 * its status and a PIN column, and lets the user enter a four-digit PIN for disabled units on an
 * on-screen number pad. The constructor builds all controls, reads the safety-config grant and the
 * view-level setting, then fills the list. Each row's numerical signature comes from a per-unit
 * user file, which is first copied to local storage on Windows CE. Activating a row shows that
 * signature and enables View, which opens the file in a viewer; for a disabled row it also opens a
 * hidden text box as the number pad's target. Closing the pad with four digits stores them in the
 * row and sets a dirty flag, and the action command then sends the stored PINs to the controller
 * and offers a warm restart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.DataModelInterface;

using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

using DRAVEVIO.Robotics.Dcl;
using Tps = DRAVEVIO.Robotics.Tps;

using DRAVEVIO.Robotics.Controllers;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Panel = System.Windows.Forms.Panel;
using Label = System.Windows.Forms.Label;


namespace DRAVEVIO.Robotics.Tps.ControlPanel {
    /// <summary>
    /// The dialog switches between two modes. In browsing mode the list is enabled and the number
    /// pad is disabled. In editing mode the list, OK and cancel are disabled while the pad writes
    /// into the hidden text box. The row-activation handler enters editing mode, and the pad's
    /// Closed handler leaves it.
    /// </summary>
    public class TpsControlPanelPosSafeCtrl : GTPUMasterDialog, DRAVEVIO.Robotics.Taf.Base.ITacSetup {
        /// <summary>
        /// Vertical position of the list inside the main panel. The labels under the list and the
        /// editing text box, whose row bounds are relative to the list, add it to get main-panel
        /// coordinates.
        /// </summary>
        private const int LISTVIEW_OFFSET = 115;

        /// <summary>
        /// Used for the system path, the rights check, the unit list, sending PIN codes and the
        /// restart. The second controller object below is used only for its file system in
        /// GetPSCFile. Both are released in Dispose.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Controller _dclController = null;
        private DRAVEVIO.Robotics.Controllers.Controller _controller = null;
        /// <summary>
        /// Filled by GetSystemPath during setup, before any file path is built from it.
        /// </summary>
        private string _systemPath;

        private TpsResourceManager _tpsRM;

        /// <summary>
        /// Starts visible but disabled, with decimal point and sign input turned off. It is enabled
        /// only while a disabled row is being edited, and its Target is the hidden text box.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlNumPadWrapper _NumPad;

        private ListView _lviewPSCUnits;
        private ColumnHeader _columnPSCUnitID;
        private ColumnHeader _columnPSCStatus;
        private ColumnHeader _columnPIN;

        private System.Windows.Forms.TextBox _tbxChangeValue;

        /// <summary>
        /// Stays null unless the rights check returns a grant whose Name exactly matches the
        /// requested right. Null hides the whole panel in one view level and blocks PIN editing of
        /// disabled rows.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Controller.Grant _grantSafetyConfig = null;
        private TpsFPSystemSettings _fpSystemSettings;
        /// <summary>
        /// Compared with the name of the Tps view-level value to decide whether an unauthorized
        /// user sees the covering panel.
        /// </summary>
        private string _strUASViewLevel = string.Empty;

        private Panel _pnlHide;
        private Label _lblHide;

        private TpsLabel _lblDescription;
        private TpsLabel _lblAction;

        private TpsLabel _numSignLabel;
        private TpsLabel _numSignValueLabel;
        /// <summary>
        /// Signatures kept in row order, so index i holds the value read from file number i + 1. An
        /// empty entry makes the row show a dash.
        /// </summary>
        private System.Collections.Generic.List<string> _checksumList = new System.Collections.Generic.List<string>();
        private MenuItem _view;
        private MenuItem _ok;
        private MenuItem _cancel;
        private PosSafeCtrlViewer viewer;
        /// <summary>
        /// Becomes true only when a valid four-digit PIN has been stored in a row. It enables OK
        /// and decides whether the action command sends PINs or falls through to the base dialog.
        /// </summary>
        private bool _bDirty;


        /// <summary>
        /// Setup must run before GetPSCStatus, because reading the units needs the controller
        /// object and the list created during setup. Framework exceptions go to ReThrowException
        /// and all others to GenerateException.
        /// </summary>
        public TpsControlPanelPosSafeCtrl() {
            try {
                _bDirty = false;
                InitializeComponent();
                DRAVEVIOInit();
                GetPSCStatus();
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "TpsControlPanelPosSafeCtrl", ge);
            }
            catch (Exception e) {
                ExceptionHelp.GenerateException(this, "TpsControlPanelPosSafeCtrl", e);
            }
        }

        private void InitializeComponent() {
        }

        /// <summary>
        /// Creates the controller connections and every control, then places the covering panel on
        /// top when the user lacks the grant.
        /// </summary>
        private void DRAVEVIOInit() {
            try {
                _dclController = new DRAVEVIO.Robotics.Dcl.Controller();
                _controller = new DRAVEVIO.Robotics.Controllers.Controller();
                string systemName = null;
                _dclController.GetSystemPath(ref _systemPath, ref systemName);
                // A returned grant with a different Name is treated the same as no grant, so every
                // later check only has to test for null.
                _grantSafetyConfig = _dclController.CheckUASRights("UAS_SAFETY_CONFIG");
                if ((null != _grantSafetyConfig) && (_grantSafetyConfig.Name != "UAS_SAFETY_CONFIG")) {
                    _grantSafetyConfig = null;
                }
                _fpSystemSettings = new TpsFPSystemSettings(string.Empty);
                _strUASViewLevel = _fpSystemSettings.GetProperty("UASViewLevel", "level");


                _tpsRM = new TpsResourceManager();

                // The pad is added to the form and brought to the front so it stays above the main
                // panel content.
                _NumPad = new TpsCtrlNumPadWrapper();
                Controls.Add(_NumPad);
                _NumPad.BringToFront();
                _NumPad.Visible = true;
                _NumPad.Enabled = false;
                _NumPad.EnablePoint = false;
                _NumPad.EnableSign = false;
                _NumPad.Closed += new EventHandler(_NumPad_Closed);
                _NumPad.Top = MainPanel.Top + 3;

                _NumPad.Left += 1;

                Menu = new MainMenu();
                CancelItemEnabled = true;
                ActionItemEnabled = true;

                _lviewPSCUnits = new ListView();
                // The list is made narrower than the form by the pad's width, less two pixels, so
                // the pad has room beside it.
                _lviewPSCUnits.Size = new Size(Width - _NumPad.Width + 2, 155);
                _lviewPSCUnits.Location = new Point(0, LISTVIEW_OFFSET);
                _lviewPSCUnits.View = System.Windows.Forms.View.Details;
                _lviewPSCUnits.ForeColor = Color.Green;
                _lviewPSCUnits.ShowSelection = true;
                _lviewPSCUnits.SelectionEnabledOverScrollbuttons = true;

                _lviewPSCUnits.ItemActivate += new EventHandler(_lviewPSCUnits_ItemActivate);

                _columnPSCUnitID = new ColumnHeader();
                _columnPSCUnitID.Text = _tpsRM.GetString("VIEWCPPSC_TXT_SAFETY_CONTROLLER");
                // Integer division sets the widths. For a 402-pixel list, 402 / 4 = 100, so the ID
                // column gets 200 and status and PIN get 100 each, leaving two pixels unassigned.
                _columnPSCUnitID.Width = _lviewPSCUnits.Width / 4 * 2;

                _columnPSCStatus = new ColumnHeader();
                _columnPSCStatus.Text = _tpsRM.GetString("VIEWCPPSC_TXT_STATUS");
                _columnPSCStatus.Width = _lviewPSCUnits.Width / 4;

                _columnPIN = new ColumnHeader();
                _columnPIN.Text = _tpsRM.GetString("VIEWCPPSC_TXT_PIN");
                _columnPIN.Width = _lviewPSCUnits.Width / 4;

                _numSignLabel = new TpsLabel();
                // With the offset of 115 and a list height of 155, the caption sits at y = 274 and
                // the value label at y = 298, directly under the list.
                _numSignLabel.Bounds = new Rectangle(8, LISTVIEW_OFFSET + 4 + (int)_lviewPSCUnits.Height, Width - 12, 20);
                _numSignLabel.Font = TpsFont.Font10b;
                _numSignLabel.Text = _tpsRM.GetString("VIEWCPPSC_TXT_NUMERICAL_SIGNATURE");

                _numSignValueLabel = new TpsLabel();
                _numSignValueLabel.Bounds = new Rectangle(8, LISTVIEW_OFFSET + 28 + (int)_lviewPSCUnits.Height, Width - 12, 20);
                // A dash means no signature is known. It is shown until a row with a non-empty
                // checksum is activated.
                _numSignValueLabel.Text = "-";
                _numSignValueLabel.Font = TpsFont.Font12b;


                this.MainPanel.Controls.Add(_numSignLabel);
                this.MainPanel.Controls.Add(_numSignValueLabel);

                _lviewPSCUnits.Columns.Add(_columnPSCUnitID);
                _lviewPSCUnits.Columns.Add(_columnPSCStatus);
                _lviewPSCUnits.Columns.Add(_columnPIN);

                // The text box starts hidden and zero-sized. Row activation moves it over the PIN
                // cell, and it is the pad's input target.
                _tbxChangeValue = new System.Windows.Forms.TextBox();
                _tbxChangeValue.Visible = false;
                _tbxChangeValue.Font = TpsFont.Font12b;
                _tbxChangeValue.Location = new Point(0, 0);
                _tbxChangeValue.Size = new Size(0, 0);
                _NumPad.Target = _tbxChangeValue;

                _lblDescription = new TpsLabel();
                _lblDescription.WordWrap = true;
                _lblDescription.Bounds = new Rectangle(8, 8, 415, 60);
                _lblDescription.Font = TpsFont.Font12b;
                _lblDescription.Text = _tpsRM.GetString("VIEWCPPSC_TXT_DESCRIPTION");

                _lblAction = new TpsLabel();
                _lblAction.WordWrap = true;
                _lblAction.Bounds = new Rectangle(8, 72, 415, 40);
                _lblAction.Font = TpsFont.Font10b;
                _lblAction.Text = _tpsRM.GetString("VIEWCPPSC_TXT_ACTION");
                this.Icon = _tpsRM.GetImage("tpu-cpPosSafeCtrl16.gif");


                // The first two items of the new menu are used as OK and cancel. OK stays disabled
                // until a PIN has been stored.
                _ok = Menu.MenuItems[0];
                _ok.Enabled = false;
                _cancel = Menu.MenuItems[1];
                _cancel.Enabled = true;

                // View stays disabled until a row is activated, so its handler always has a
                // selected row to read.
                _view = new MenuItem(_tpsRM.GetString("STBEVT_TXT_VIEW"));
                _view.Click += new EventHandler(_view_Click);
                _view.Enabled = false;
                Menu.MenuItems.Add(_view);

                this.MainPanel.Controls.Add(_lviewPSCUnits);
                this.MainPanel.Controls.Add(_tbxChangeValue);
                this.MainPanel.Controls.Add(_lblDescription);
                this.MainPanel.Controls.Add(_lblAction);

                // The white panel covers the whole dialog only when there is no grant and the view
                // level matches the Tps name. In other cases users without the grant still see the
                // list but cannot edit disabled rows.
                if ((null == _grantSafetyConfig) && (UASViewLevelTypes.Tps.ToString().Equals(_strUASViewLevel) == true)) {
                    _pnlHide = new Panel();
                    _pnlHide.Size = new Size(640, 390);
                    _pnlHide.Location = new Point(0, 0);
                    _pnlHide.BackColor = Color.White;

                    _lblHide = new Label();
                    _lblHide.Size = new Size(540, 60);
                    _lblHide.Location = new Point(50, 50);
                    _lblHide.TextAlign = ContentAlignment.TopCenter;
                    _lblHide.Font = TpsFont.Font12b;
                    _lblHide.Text = _tpsRM.GetString("VIEWCPPSC_TXT_UAS_NOT_AUTHORIZED");

                    _pnlHide.Controls.Add(_lblHide);
                    Controls.Add(_pnlHide);

                    _pnlHide.BringToFront();
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "DRAVEVIOInit", ge);
            }
            catch (Exception e) {
                ExceptionHelp.GenerateException(this, "DRAVEVIOInit", e);
            }
        }

        /// <summary>
        /// Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _view_Click(object sender, EventArgs e) {
            // The selected index is zero-based and unit files are numbered from one, so row 0
            // opens file 1.
            int pscUnitNo = _lviewPSCUnits.SelectedIndex;
            string safeCtrFileFullPath = GetPSCFile(pscUnitNo + 1);
            // Any viewer still open from an earlier click is disposed before the new one replaces
            // it.
            if (viewer != null) {
                viewer.Dispose();
            }
            viewer = new PosSafeCtrlViewer(safeCtrFileFullPath);
            viewer.Text = this.Text;
            viewer.Closed += new EventHandler(viewer_Closed);
            viewer.ShowMe(this);
        }

        /// <summary>
        /// Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void viewer_Closed(object sender, EventArgs e) {
            // Disposes the closing viewer and clears the field, so the next View click builds a
            // new one.
            if (sender != null) {
                ((PosSafeCtrlViewer)sender).Dispose();
                viewer = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns a readable path to the unit's user file, or an empty string when the file cannot
        /// be fetched or an exception is traced. For unit 2 the controller path ends in
        /// psc_user_2.sxml under internal/options/psc, and on Windows CE the local copy is
        /// /temp/psc_user_2.xml.
        /// </summary>
        private string GetPSCFile(int unitNo) {
            string tmpFile = string.Empty;
            try {
                string fileName = string.Format("{0}/internal/options/psc/psc_user_{1}.sxml", _systemPath, unitNo);


                // Off Windows CE the controller path is returned directly, without checking that
                // the file exists.
                if (Environment.OSVersion.Platform != PlatformID.WinCE) {
                    tmpFile = fileName;
                }
                else {
                    // On Windows CE the file is copied to /temp. An existing local copy is
                    // removed first, so the controller's current file is fetched each time.
                    string localFile = string.Format("/temp/psc_user_{0}.xml", unitNo);
                    if (System.IO.File.Exists(localFile)) {
                        System.IO.File.Delete(localFile);
                    }
                    // If the file is missing on the controller, nothing is copied and the empty
                    // result is returned.
                    using (DRAVEVIO.Robotics.Controllers.FileSystemDomain.FileSystem fileSys = _controller.FileSystem) {
                        if (fileSys.Exists(fileName)) {
                            fileSys.GetFile(fileName, localFile);
                            tmpFile = localFile;
                        }
                    }
                }
            }
            catch (System.Exception e) {
                ExceptionHelp.TraceHandledSystemExceptions(this, "GetPSCFile", e);
            }
            return tmpFile;
        }

        /// <summary>
        /// GetPSCChecksum
        /// </summary>
        /// <param name="pscUnitNo"></param>
        /// <returns></returns>
        private string GetPSCChecksum(int pscUnitNo) {
            // Reads the CheckSumReadBack attribute of the first Seal element in the unit file. A
            // missing attribute gives an empty string. An empty path from GetPSCFile makes
            // OpenRead throw, which is traced and also leaves the result empty.
            string pscCheckSum = string.Empty;
            try {
                string pscFilePath = GetPSCFile(pscUnitNo);
                using (System.IO.FileStream xtr = System.IO.File.OpenRead(pscFilePath)) {
                    using (XmlReader trXml = XmlReader.Create(xtr)) {
                        // Reading stops at the first Seal element, so any later Seal elements are
                        // ignored.
                        while (trXml.Read()) {
                            if ((trXml.NodeType == XmlNodeType.Element) &&
                                (trXml.Name == "Seal")) {
                                pscCheckSum = trXml.GetAttribute("CheckSumReadBack") ?? string.Empty;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e) {
                ExceptionHelp.TraceHandledSystemExceptions(this, "GetPSCChecksum", e);
            }
            return pscCheckSum;
        }

        /// <summary> Read status and update ListView
        ///   
        /// </summary>
        private void GetPSCStatus() {
            // Rebuilds the list rows from the units the controller returns, reading each row's
            // signature file as it goes.
            string strId = null;
            string strChecksum = null;
            try {
                // Read status
                DRAVEVIO.Robotics.Dcl.PSCUnit[] units;
                _dclController.GetPSCUnits(out units);
                _lviewPSCUnits.Items.Clear();

                // Update ListView
                if (units.Length > 0) {
                    for (int i = 0; i < units.Length; i++) {
                        strId = units[i].Id.ToString();
                        // The file number comes from the row position (i + 1), not from the unit's
                        // Id.
                        strChecksum = GetPSCChecksum(i + 1);
                        _lviewPSCUnits.Items.Add(new ListViewItem(strId));
                        // Two empty sub-items are added first so that indexes 1 (status) and 2
                        // (PIN) exist before they are written.
                        _lviewPSCUnits.Items[i].SubItems.Add(new ListViewSubItem());
                        _lviewPSCUnits.Items[i].SubItems.Add(new ListViewSubItem());
                        _checksumList.Add(strChecksum);

                        // If the Status value has bit 16 set, the unit is shown disabled with an
                        // empty PIN and tag NOT_OK. Otherwise it is shown enabled with the
                        // placeholder xxxx and tag OK. For example, 18 has the bit set and 15 does
                        // not.
                        if (((int)units[i].Status & 16) == 16) {
                            _lviewPSCUnits.Items[i].SubItems[1].Text = _tpsRM.GetString("VIEWCPPSC_TXT_DISABLED");
                            _lviewPSCUnits.Items[i].SubItems[2].Text = string.Empty;
                            _lviewPSCUnits.Items[i].Tag = "NOT_OK";
                        }
                        else {
                            _lviewPSCUnits.Items[i].SubItems[1].Text = _tpsRM.GetString("VIEWCPPSC_TXT_ENABLED");
                            _lviewPSCUnits.Items[i].SubItems[2].Text = "xxxx";
                            _lviewPSCUnits.Items[i].Tag = "OK";
                        }
                    }
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "GetPSCStatus", ge);
            }
            catch (Exception e) {
                ExceptionHelp.GenerateException(this, "GetPSCStatus", e);
            }
        }

        /// <summary>
        /// Passed as the callback of every message box that the action command shows, and each of
        /// those boxes offers only a restart label.
        /// </summary>
        private void WarmStartController(object sender, MessageBoxEventArgs e) {
            try {
                _dclController.Restart(DRAVEVIO.Robotics.Dcl.Controller.RestartModeType.WarmStart);
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "WarmStartController", ge);
            }
            catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "WarmStartController", ex);
            }
        }

        /// <summary>
        /// Returns true only when no element is negative, following the HRESULT rule that negative
        /// values mean failure. An empty array gives true, and an exception such as a null array
        /// gives false.
        /// </summary>
        private bool CheckHResult(int[] hRes) {
            bool result = true;
            try {
                for (int i = 0; i < hRes.Length; i++) {
                    if (hRes[i] < 0) {
                        result = false;
                        break;
                    }
                }
            }
            catch (Exception e) {
                result = false;
                ExceptionHelp.TraceHandledSystemExceptions(this, "CheckHResult", e);
            }
            return result;
        }


        /// <summary>
        /// When a PIN has been stored, sends the entered codes and reports the result with a
        /// restart prompt. Otherwise it defers to the base dialog's action.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e) {
            string failedSC = string.Empty;
            if (_bDirty == true) {
                try {
                    // Rows that are skipped or tagged OK keep the value 0, so they count as
                    // successes in CheckHResult.
                    int[] hRes = new int[_lviewPSCUnits.Items.Count];
                    string failedPSCNumbers = string.Empty;
                    ListViewItem item = null;
                    for (int i = 0; i < _lviewPSCUnits.Items.Count; i++) {
                        item = _lviewPSCUnits.Items[i];
                        // Only rows with PIN text take part. Enabled rows always hold xxxx and are
                        // tagged OK, so they get 0 without a controller call, while disabled rows
                        // with a stored PIN are sent.
                        if (item.SubItems[2].Text != string.Empty) {
                            // Records the last row attempted, so the exception message can name
                            // the unit whose call threw.
                            failedSC = item.SubItems[0].Text;
                            if ((string)item.Tag != "OK") {
                                // The unit Id is parsed from the first column. Non-numeric text
                                // throws and leads to the exception message below.
                                hRes[i] = _dclController.SetPSCConfigCode(Convert.ToInt32(item.SubItems[0].Text), item.SubItems[2].Text);
                            }
                            else {
                                hRes[i] = 0;
                            }
                            if (hRes[i] < 0) {
                                // Failed Ids build up with trailing spaces. For example, failures
                                // on units 1 and 3 give "1 3 ".
                                failedPSCNumbers = failedPSCNumbers + item.SubItems[0].Text + " ";
                            }
                        }
                    }
                    string[] restartLabel = new string[] { _tpsRM.GetString("VIEWCPPSC_TXT_RESTART") };
                    // Success and failure both show one restart button wired to
                    // WarmStartController. Only the text and icon differ.
                    if (CheckHResult(hRes)) {
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(WarmStartController),
                            _tpsRM.GetString("VIEWCPPSC_TXT_PIN_CORRECT"), _tpsRM.GetString("VIEWCPPSC_TXT_SAFETY_CONTROLLER"),
                            MessageBoxIcon.Asterisk, restartLabel);
                    }
                    else {
                        GTPUMessageBox.Show(this,
                            new MessageBoxEventHandler(WarmStartController),
                            string.Format(_tpsRM.GetString("VIEWCPPSC_TXT_PIN_NOT_CORRECT"),
                            failedPSCNumbers),
                            _tpsRM.GetString("VIEWCPPSC_TXT_SAFETY_CONTROLLER"),
                            _tpsRM.GetImage("tpu-error32.gif"), restartLabel);
                    }
                }
                catch (System.Exception ex) {


                    ExceptionHelp.TraceHandledSystemExceptions(this, "ActionItem_Click", ex,
                        " Failed to set pincode for SC: " + failedSC);

                    // The exception path also offers the restart and names the unit that was being
                    // sent.
                    string[] restartLabel = new string[] { _tpsRM.GetString("VIEWCPPSC_TXT_RESTART") };
                    GTPUMessageBox.Show(this,
                        new MessageBoxEventHandler(WarmStartController),
                        string.Format(_tpsRM.GetString("VIEWCPPSC_TXT_PIN_EXCEPTION"),
                        failedSC),
                        _tpsRM.GetString("VIEWCPPSC_TXT_SAFETY_CONTROLLER"),
                        _tpsRM.GetImage("tpu-error32.gif"), restartLabel);
                }
            }
            else {
                base.ActionItem_Click(sender, e);
            }
        }

        private void _lviewPSCUnits_ItemActivate(object sender, EventArgs e) {
            try {
                // The checksum list and the list rows are filled in the same loop, so the selected
                // row index picks that row's signature.
                string checksum = _checksumList[((ListView)sender).SelectedIndex];
                if (string.IsNullOrEmpty(checksum)) {
                    _numSignValueLabel.Text = "-";
                }
                else {
                    _numSignValueLabel.Text = checksum;
                }

                ListViewItem item = ((ListView)sender).SelectedItem;
                _view.Enabled = true;
                // Enabled rows cannot be edited. Activating one leaves editing mode off and
                // enables OK only if a PIN is already stored.
                if (Convert.ToString(item.Tag) == "OK") {
                    _tbxChangeValue.Visible = false;
                    _NumPad.Enabled = false;
                    _ok.Enabled = _bDirty;
                    _cancel.Enabled = true;
                }
                else {
                    // Without the grant, a disabled row only shows a notice. The signature and the
                    // enabled View command from above still apply.
                    if (_grantSafetyConfig == null) {
                        GTPUMessageBox.Show(this, null,
                            _tpsRM.GetString("VIEWCPPSC_TXT_UAS_NOT_ALLOWED"),
                            _tpsRM.GetString("VIEWCPPSC_TXT_UAS_INFO"),
                            MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                        return;
                    }

                    Rectangle rect = item.Bounds;
                    // Places the text box over the PIN cell. Its x is the first two column widths
                    // plus 10, and its y is the row's top plus the list offset plus 3, converting
                    // list coordinates to main-panel coordinates. With columns of 200 and 100, x
                    // is 310.
                    _tbxChangeValue.Location = new Point(_lviewPSCUnits.Columns[0].Width + _lviewPSCUnits.Columns[1].Width + 10, rect.Top + LISTVIEW_OFFSET + 3);
                    _tbxChangeValue.Size = new Size(_lviewPSCUnits.Columns[2].Width - 10, rect.Height);
                    _tbxChangeValue.Text = item.SubItems[2].Text;
                    _tbxChangeValue.Visible = true;
                    _tbxChangeValue.BringToFront();
                    // Selecting the existing text lets the first digit typed replace it.
                    _tbxChangeValue.SelectAll();
                    _tbxChangeValue.Focus();
                    _NumPad.Enabled = true;
                    _ok.Enabled = false;
                    _cancel.Enabled = false;
                    // The list is disabled so the selection cannot change before the pad closes,
                    // because the Closed handler writes into SelectedItem.
                    _lviewPSCUnits.Enabled = false;

                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.HandleException(this, "_lviewPSCUnits_ItemActivate", ge);
            }
            catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_lviewPSCUnits_ItemActivate", ex);
            }
        }

        /// <summary>
        /// Checks the pad result and, when accepted, stores the PIN in the selected row and returns
        /// to browsing mode.
        /// </summary>
        private void _NumPad_Closed(object sender, EventArgs e) {
            bool process = true;
            try {
                if (_NumPad.DialogResult == DialogResult.OK) {
                    // Exactly four characters are required. Both "123" and "12345" are rejected.
                    if (_NumPad.Target.Text.Length != 4) {
                        // Leaving this false skips the restore in the finally block, so the dialog
                        // stays in editing mode and the user can enter the PIN again.
                        process = false;
                        GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWCPPSC_TXT_WRONG_NB_DIGITS"),
                            _tpsRM.GetString("VIEWCPPSC_TXT_SAFETY_CONTROLLER"),
                            _tpsRM.GetImage("tpu-error32.gif"), MessageBoxButtons.OK);
                    }
                    else {
                        // Marking the form dirty here is what later makes the action command send
                        // PINs instead of calling the base action.
                        _bDirty = true;
                        _lviewPSCUnits.SelectedItem.SubItems[2].Text = _NumPad.Target.Text;
                    }
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.HandleException(this, "_NumPad_Closed", ge);
            }
            catch (Exception e2) {
                ExceptionHelp.HandleException(this, "_NumPad_Closed", e2);
            }
            finally {
                // When the pad closes without OK, or an exception was handled, the flag is still
                // true and browsing mode is restored.
                if (process) {
                    _lviewPSCUnits.Enabled = true;
                    _NumPad.Enabled = false;
                    _tbxChangeValue.Visible = false;
                    _ok.Enabled = _bDirty;
                    _cancel.Enabled = true;
                }
            }
        }

        /// <summary>
        /// ITacSetup override
        /// </summary>
        public void Uninstall() { }

        /// <summary>
        /// ITacSetup override
        /// </summary>
        /// <returns></returns>
        public bool Install(object tafSite, object initData) {
            // Always reports success without using either argument.
            return true;
        }

        /// <summary>
        /// The IsDisposed guard makes a second call do nothing. Each released field is set to null
        /// so a later null check skips it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (!this.IsDisposed) {
                    if (disposing) {
                        if (null != _dclController) {
                            _dclController.Dispose();
                            _dclController = null;
                        }
                        if (null != _controller) {
                            _controller.Dispose();
                            _controller = null;
                        }
                        if (null != _NumPad) {
                            _NumPad.Dispose();
                            _NumPad = null;
                        }
                        if (null != _lviewPSCUnits) {
                            _lviewPSCUnits.Dispose();
                            _lviewPSCUnits = null;
                        }
                        if (_tbxChangeValue != null) {
                            _tbxChangeValue.Dispose();
                            _tbxChangeValue = null;
                        }
                        if (_pnlHide != null) {
                            _pnlHide.Dispose();
                            _pnlHide = null;
                        }
                        if (_lblHide != null) {
                            _lblHide.Dispose();
                            _lblHide = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (System.Exception ex) {
                // Exceptions thrown during cleanup go to GenerateException.
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
    }





    /// <summary>
    /// Registers the panel with the control panel host by title and comment resource keys, assembly
    /// file, type name and icon. ShowInCPListView decides whether the host lists it.
    /// </summary>
    [TacControlPanelInfoAttribute("VIEWCPPSC_TXT_TITLE",
         "VIEWCPPSC_TXT_COMMENT", "TpsControlPanelPosSafeCtrl.dll",
         "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelPosSafeCtrl", ImagePath = "tpu-cpPosSafeCtrl32.gif")]
    [TacAttribute(TacContainerType.ControlPanel)]
    public class Validate : ITafValidate {

        public Validate() {
        }

        /// <summary>
        /// ITafValidate override
        /// </summary>
        /// <returns></returns>
        public bool ShowInCPListView() {
            try {
                // A short-lived controller connection is opened for each query and released by the
                // using block.
                using (DRAVEVIO.Robotics.Dcl.Controller ctrl = new DRAVEVIO.Robotics.Dcl.Controller()) {
                    return ctrl.IsOptionPresent("PSC");
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "ShowInCPListView", ge);
            }
            catch (Exception e) {
                ExceptionHelp.GenerateException(this, "ShowInCPListView", e);
            }
            // Reached only when an exception handler returns instead of throwing, so the panel is
            // not listed.
            return false;
        }
    }
}
