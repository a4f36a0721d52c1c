/*
 * Provides a touch-panel dialog for choosing how production restarts after a stop: continue, redo
 * the last pick, restart the layer or go to the next pallet. The caller sets CurrentFlowName to
 * fill the workarea list with the flow's master and slave workareas. It assigns recData and calls
 * MasterInfoUpdate to show the master workarea, remaining products and layer. It then calls
 * EnableRestartButtons and SetRestartButtonChecked to decide which options appear and which is
 * preselected. Choosing Layer or Pallet reveals the workarea list. OK writes the chosen workarea's
 * index into the matching flow and records the option, Cancel records NO, and the caller reads
 * RestartOption once the form has closed.
 */
namespace DRAVEVIO.Robotics.Processes.PickMaster
{
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
    using TextBox = DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox;
    using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
    using RadioButton = System.Windows.Forms.RadioButton;
    using ImageList = System.Windows.Forms.ImageList;
    using View = System.Windows.Forms.View;

    public class PmViewRestart : TpsForm
    {
        private CommandBar _cmdBarRestart;
        private MenuItem _mItemOK;
        private MenuItem _mItemCancel;
        public RadioButton rButtonPallet;
        public RadioButton rButtonLayer;
        private TextBox textBoxRestart;
        public RadioButton rButtonContinue;
        public RadioButton rButtonRedoLastPick;
        private PmProject _pmProject;
        private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _ResMan;
        /// <summary>
        /// The result the caller reads after the dialog closes; the constructor sets it to
        /// CONTINUE, Cancel sets it to NO, and OK leaves it unchanged when no radio button is
        /// checked.
        /// </summary>
        public PmProject.Options _restartOption;
        private PmFlow _currentFlow;
        private TextBox textBoxMasterWAName;
        private TextBox textBoxLayerInfo;
        private TextBox textBoxProductInfo;
        private TextBox textBoxFlows;
        private ListView listWorkareas;
        /// <summary>
        /// Holds the index of the workarea picked on OK, narrowed from area.Index to short; it
        /// keeps its earlier value when no workarea name matches the selection.
        /// </summary>
        private short _current_queueindex;
        /// <summary>
        /// Must be assigned before MasterInfoUpdate runs; only its Master fields are read.
        /// </summary>
        public PmUplink.ErrorRecDataArgs recData;
        private ImageList _imgList;
        /// <summary>
        /// Starts empty and is set only through CurrentFlowName; OK uses it to find the flow whose
        /// CurrentQueueIndex it updates.
        /// </summary>
        private string _currentFlowName = "";
        private string _currentmasterwainfo = "";
        private string _currentproductinfo = "";
        private string _currentlayerinfo = "";

        public PmViewRestart(PmProject PmProj, DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager ResMan)
        {
            this._pmProject = PmProj;
            this._ResMan = ResMan;
            this._restartOption = PmProject.Options.CONTINUE;
            // DRAVEVIOInitialize wires events and texts onto controls that InitializeComponent creates,
            // so this order is required.
            this.InitializeComponent();
            this.DRAVEVIOInitialize();
        }

        /// <summary>
        /// The IsDisposed guard keeps a second Dispose call from reaching the base, and the finally
        /// makes sure base.Dispose runs once the guard passes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Lays out a 640x390 form: the four radio buttons share x=0x2b and stack by y as Continue
        /// 190, RedoLastPick 0xe1 (225), Layer 260, Pallet 0x127 (295), and the command bar starts
        /// at y=0x15b (347) with height 0x2b (43), reaching the bottom edge at 390.
        /// </summary>
        private void InitializeComponent()
        {
            this._cmdBarRestart = new CommandBar();
            this._mItemOK = new MenuItem();
            this._mItemCancel = new MenuItem();
            this.rButtonContinue = new RadioButton();
            this.rButtonPallet = new RadioButton();
            this.rButtonLayer = new RadioButton();
            this.textBoxRestart = new TextBox();
            this.textBoxFlows = new TextBox();
            this.listWorkareas = new ListView();
            this.rButtonRedoLastPick = new RadioButton();
            this.textBoxMasterWAName = new TextBox();
            this.textBoxLayerInfo = new TextBox();
            this.textBoxProductInfo = new TextBox();
            base.SuspendLayout();
            this._cmdBarRestart.BackColor = Color.Silver;
            this._cmdBarRestart.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font12b").Font;
            this._cmdBarRestart.Location = new Point(-1, 0x15b);
            this._cmdBarRestart.MenuItems.Add(this._mItemOK);
            this._cmdBarRestart.MenuItems.Add(this._mItemCancel);
            this._cmdBarRestart.Size = new Size(640, 0x2b);
            this._cmdBarRestart.TabIndex = 2;
            this._mItemOK.Checked = false;
            this._mItemOK.DockToRight = true;
            this._mItemOK.Enabled = true;
            this._mItemOK.Image = null;
            this._mItemOK.ImageSelected = null;
            this._mItemOK.Index = 0;
            this._mItemOK.Pressed = false;
            this._mItemOK.Width = 0x80;
            this._mItemCancel.Checked = false;
            this._mItemCancel.DockToRight = false;
            this._mItemCancel.Enabled = true;
            this._mItemCancel.Image = null;
            this._mItemCancel.ImageSelected = null;
            this._mItemCancel.Index = 1;
            this._mItemCancel.Pressed = false;
            this._mItemCancel.Width = 0x80;
            this.rButtonContinue.Font = new Font("Tahoma", 12f, FontStyle.Bold);
            this.rButtonContinue.Location = new Point(0x2b, 190);
            this.rButtonContinue.Name = "rButtonContinue";
            this.rButtonContinue.Size = new Size(220, 0x1e);
            this.rButtonContinue.TabIndex = 3;
            this.rButtonContinue.CheckedChanged += new EventHandler(this.rButtonContinue_CheckedChanged);
            this.rButtonPallet.Font = new Font("Tahoma", 12f, FontStyle.Bold);
            this.rButtonPallet.Location = new Point(0x2b, 0x127);
            this.rButtonPallet.Name = "rButtonPallet";
            this.rButtonPallet.Size = new Size(220, 0x1e);
            this.rButtonPallet.TabIndex = 4;
            this.rButtonPallet.TabStop = false;
            this.rButtonPallet.CheckedChanged += new EventHandler(this.rButtonPallet_CheckedChanged);
            this.rButtonLayer.Font = new Font("Tahoma", 12f, FontStyle.Bold);
            this.rButtonLayer.Location = new Point(0x2b, 260);
            this.rButtonLayer.Name = "rButtonLayer";
            this.rButtonLayer.Size = new Size(220, 0x1e);
            this.rButtonLayer.TabIndex = 5;
            this.rButtonLayer.TabStop = false;
            this.rButtonLayer.CheckedChanged += new EventHandler(this.rButtonLayer_CheckedChanged);
            this.rButtonRedoLastPick.Font = new Font("Tahoma", 12f, FontStyle.Bold);
            this.rButtonRedoLastPick.Location = new Point(0x2b, 0xe1);
            this.rButtonRedoLastPick.Name = "rButtonRedoLastPick";
            this.rButtonRedoLastPick.Size = new Size(220, 0x1e);
            this.rButtonRedoLastPick.TabIndex = 9;
            this.rButtonRedoLastPick.TabStop = false;
            this.rButtonRedoLastPick.CheckedChanged += new EventHandler(this.rButtonRedoLastPick_CheckedChanged);
            this.textBoxRestart.BackColor = Color.White;
            this.textBoxRestart.CaretVisible = false;
            this.textBoxRestart.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font12b").Font;
            this.textBoxRestart.Location = new Point(0x11, 0x2a);
            this.textBoxRestart.Multiline = true;
            this.textBoxRestart.ScrollBars = ScrollBars.None;
            this.textBoxRestart.SelectionLength = 0;
            this.textBoxRestart.SelectionStart = 0;
            this.textBoxRestart.SelectionVisible = false;
            this.textBoxRestart.Size = new Size(0x25d, 0x38);
            this.textBoxRestart.TabIndex = 6;
            this.textBoxRestart.Text = "";
            this.textBoxRestart.TextAlign = HorizontalAlignment.Left;
            this.textBoxRestart.WordWrap = true;
            this.textBoxFlows.BackColor = Color.White;
            this.textBoxFlows.CaretVisible = false;
            this.textBoxFlows.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font12b").Font;
            this.textBoxFlows.Location = new Point(0x11f, 0x53);
            this.textBoxFlows.Multiline = true;
            this.textBoxFlows.ScrollBars = ScrollBars.None;
            this.textBoxFlows.SelectionLength = 0;
            this.textBoxFlows.SelectionStart = 0;
            this.textBoxFlows.SelectionVisible = false;
            this.textBoxFlows.Size = new Size(0x12f, 50);
            this.textBoxFlows.TabIndex = 8;
            this.textBoxFlows.Text = "";
            this.textBoxFlows.TextAlign = HorizontalAlignment.Left;
            this.textBoxFlows.WordWrap = true;
            this.textBoxMasterWAName.BackColor = Color.White;
            this.textBoxMasterWAName.CaretVisible = false;
            this.textBoxMasterWAName.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font10b").Font;
            this.textBoxMasterWAName.Location = new Point(0x11, 90);
            this.textBoxMasterWAName.Multiline = false;
            this.textBoxMasterWAName.ScrollBars = ScrollBars.None;
            this.textBoxMasterWAName.SelectionLength = 0;
            this.textBoxMasterWAName.SelectionStart = 0;
            this.textBoxMasterWAName.SelectionVisible = false;
            this.textBoxMasterWAName.Size = new Size(0x10c, 0x16);
            this.textBoxMasterWAName.TabIndex = 10;
            this.textBoxMasterWAName.Text = "";
            this.textBoxMasterWAName.TextAlign = HorizontalAlignment.Left;
            this.textBoxMasterWAName.WordWrap = false;
            this.textBoxLayerInfo.BackColor = Color.White;
            this.textBoxLayerInfo.CaretVisible = false;
            this.textBoxLayerInfo.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font10b").Font;
            this.textBoxLayerInfo.Location = new Point(0x11, 0x86);
            this.textBoxLayerInfo.Multiline = false;
            this.textBoxLayerInfo.ScrollBars = ScrollBars.None;
            this.textBoxLayerInfo.SelectionLength = 0;
            this.textBoxLayerInfo.SelectionStart = 0;
            this.textBoxLayerInfo.SelectionVisible = false;
            this.textBoxLayerInfo.Size = new Size(0x10c, 0x16);
            this.textBoxLayerInfo.TabIndex = 11;
            this.textBoxLayerInfo.Text = "";
            this.textBoxLayerInfo.TextAlign = HorizontalAlignment.Left;
            this.textBoxLayerInfo.WordWrap = false;
            this.textBoxProductInfo.BackColor = Color.White;
            this.textBoxProductInfo.CaretVisible = false;
            this.textBoxProductInfo.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font10b").Font;
            this.textBoxProductInfo.Location = new Point(0x11, 0x70);
            this.textBoxProductInfo.Multiline = false;
            this.textBoxProductInfo.ScrollBars = ScrollBars.None;
            this.textBoxProductInfo.SelectionLength = 0;
            this.textBoxProductInfo.SelectionStart = 0;
            this.textBoxProductInfo.SelectionVisible = false;
            this.textBoxProductInfo.Size = new Size(0x25d, 0x16);
            this.textBoxProductInfo.TabIndex = 12;
            this.textBoxProductInfo.Text = "";
            this.textBoxProductInfo.TextAlign = HorizontalAlignment.Left;
            this.textBoxProductInfo.WordWrap = false;
            this.listWorkareas.BackColor = Color.White;
            this.listWorkareas.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font12b").Font;
            this.listWorkareas.ForeColor = Color.Black;
            this.listWorkareas.HeaderStyle = ColumnHeaderStyle.Clickable;
            this.listWorkareas.Location = new Point(0x11f, 140);
            this.listWorkareas.ShowSelection = true;
            this.listWorkareas.Size = new Size(0x142, 0xbb);
            this.listWorkareas.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.NONE;
            this.listWorkareas.TabIndex = 2;
            this.listWorkareas.View = View.LargeIcon;
            base.AutoScaleMode = AutoScaleMode.Inherit;
            base.BackColor = Color.White;
            base.Controls.Add(this.listWorkareas);
            base.Controls.Add(this.textBoxFlows);
            base.Controls.Add(this.textBoxRestart);
            base.Controls.Add(this.rButtonRedoLastPick);
            base.Controls.Add(this.rButtonLayer);
            base.Controls.Add(this.rButtonPallet);
            base.Controls.Add(this._cmdBarRestart);
            base.Controls.Add(this.rButtonContinue);
            base.Controls.Add(this.textBoxMasterWAName);
            base.Controls.Add(this.textBoxLayerInfo);
            base.Controls.Add(this.textBoxProductInfo);
            base.Size = new Size(640, 390);
            base.Controls.SetChildIndex(this.rButtonContinue, 0);
            base.Controls.SetChildIndex(this._cmdBarRestart, 0);
            base.Controls.SetChildIndex(this.rButtonPallet, 0);
            base.Controls.SetChildIndex(this.rButtonLayer, 0);
            base.Controls.SetChildIndex(this.rButtonRedoLastPick, 0);
            base.Controls.SetChildIndex(this.textBoxRestart, 0);
            base.Controls.SetChildIndex(this.textBoxFlows, 0);
            base.Controls.SetChildIndex(this.listWorkareas, 0);
            base.Controls.SetChildIndex(this.textBoxMasterWAName, 0);
            base.Controls.SetChildIndex(this.textBoxLayerInfo, 0);
            base.Controls.SetChildIndex(this.textBoxProductInfo, 0);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Any exception here is swallowed, so a failing resource lookup stops the remaining
        /// assignments and leaves those controls with empty text.
        /// </summary>
        private void DRAVEVIOInitialize()
        {
            try
            {
                this._mItemOK.Click += new EventHandler(this.mitemOK_Click);
                this._mItemCancel.Click += new EventHandler(this.mitemCancel_Click);
                this.textBoxRestart.Text = this._ResMan.GetString("OPTPM_RESTART_CONT");
                this._mItemOK.Text = this._ResMan.GetString("OPTPM_COMMON_OK");
                this._mItemCancel.Text = this._ResMan.GetString("OPTPM_COMMON_CANCEL");
                this.rButtonContinue.Text = "      " + this._ResMan.GetString("OPTPM_PROD_RES_CONT");
                this.rButtonPallet.Text = "      " + this._ResMan.GetString("OPTPM_PROD_RES_PALLET");
                this.rButtonLayer.Text = "      " + this._ResMan.GetString("OPTPM_PROD_RES_LAYER");
                this.rButtonRedoLastPick.Text = "      " + this._ResMan.GetString("OPTPM_PROD_RES_REDO");
                this.textBoxMasterWAName.Text = "";
                this.textBoxLayerInfo.Text = "";
                this.textBoxProductInfo.Text = "";
                // The explanatory text and the workarea list start hidden because only the Layer
                // and Pallet handlers show them.
                this.textBoxFlows.Hide();
                this.listWorkareas.Hide();
            }
            catch (Exception)
            {
            }
        }

        protected void mitemOK_Click(object sender, EventArgs e)
        {
            // Trim is needed because CurrentFlowName prefixes workareas whose queue is not running
            // with six spaces; without it those names would never match area.Name. This also needs
            // the list to be filled through CurrentFlowName first, so that a selected item exists.
            string str = this.listWorkareas.SelectedItem.Text.Trim();
            foreach (PmWorkarea area in this._pmProject.WorkareaCollection)
            {
                if (area.Name == str)
                {
                    this._current_queueindex = (short)area.Index;
                    break;
                }
            }
            // Only the flow whose name equals _currentFlowName gets the new queue index; the loop
            // stops at the first match.
            foreach (PmFlow flow in this._pmProject.FlowCollection)
            {
                if (flow.Name == this._currentFlowName)
                {
                    flow.CurrentQueueIndex = this._current_queueindex;
                    break;
                }
            }
            // The first checked button in the order Continue, Layer, Pallet, RedoLastPick decides
            // the option.
            if (this.rButtonContinue.Checked)
            {
                this._restartOption = PmProject.Options.CONTINUE;
            }
            else if (this.rButtonLayer.Checked)
            {
                this._restartOption = PmProject.Options.LAYER;
            }
            else if (this.rButtonPallet.Checked)
            {
                this._restartOption = PmProject.Options.PALLET;
            }
            else if (this.rButtonRedoLastPick.Checked)
            {
                this._restartOption = PmProject.Options.REDOLASTPICK;
            }
            base.CloseMe();
        }

        protected void mitemCancel_Click(object sender, EventArgs e)
        {
            // NO tells the caller that no restart was chosen.
            this._restartOption = PmProject.Options.NO;
            base.CloseMe();
        }

        /// <summary>
        /// Closes the dialog when a message box raises this event.
        /// </summary>
        private void ViewProjectFailure(object sender, MessageBoxEventArgs e)
        {
            base.CloseMe();
        }

        /// <summary>
        /// Choosing Layer shows the layer explanation and the workarea list, then selects the first
        /// entry, which is the flow's master when CurrentFlowName found it.
        /// </summary>
        private void rButtonLayer_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rButtonLayer.Checked)
            {
                this.textBoxFlows.Text = this._ResMan.GetString("OPTPM_RESTART_LAYER");
                this.textBoxFlows.Show();
                this.listWorkareas.Show();
                this.listWorkareas.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Behaves like the Layer handler, with the pallet explanation text instead.
        /// </summary>
        private void rButtonPallet_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rButtonPallet.Checked)
            {
                this.textBoxFlows.Text = this._ResMan.GetString("OPTPM_RESTART_PALLET");
                this.textBoxFlows.Show();
                this.listWorkareas.Show();
                this.listWorkareas.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Continue needs no workarea choice, so the list and its text are hidden again.
        /// </summary>
        private void rButtonContinue_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rButtonContinue.Checked)
            {
                this.textBoxFlows.Hide();
                this.listWorkareas.Hide();
            }
        }

        /// <summary>
        /// Redo last pick needs no workarea choice either, so the list and its text are hidden.
        /// </summary>
        private void rButtonRedoLastPick_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rButtonRedoLastPick.Checked)
            {
                this.textBoxFlows.Hide();
                this.listWorkareas.Hide();
            }
        }

        public PmProject.Options RestartOption
        {
            get
            {
                return this._restartOption;
            }
            set
            {
                this._restartOption = value;
            }
        }

        public MenuItem ItemOK
        {
            get
            {
                return this._mItemOK;
            }
        }

        public MenuItem ItemCancel
        {
            get
            {
                return this._mItemCancel;
            }
        }

        /// <summary>
        /// Setting the flow name rebuilds the workarea list: it clears old items, looks the flow up
        /// by name, and installs a one-image list whose icon (index 0) marks running queues. It
        /// adds the master first, then the slaves in the order of the flow's Slaves collection, and
        /// selects the first item.
        /// </summary>
        public string CurrentFlowName
        {
            get
            {
                return this._currentFlowName;
            }
            set
            {
                PmWorkarea area;
                this.listWorkareas.Items.Clear();
                this._currentFlowName = value;
                this._currentFlow = this._pmProject.FlowCollection.Item(this._currentFlowName);
                this._imgList = new ImageList();
                this._imgList.Images.Add(this._ResMan.GetImage("PmWarning16.gif"));
                this.listWorkareas.LargeImageList = this._imgList;
                foreach (PmWorkarea area4 in this._pmProject.WorkareaCollection)
                {
                    if (area4.Index == this._currentFlow.Master)
                    {
                        ListViewItem item = new ListViewItem();
                        item.Text = area4.Name;
                        // Running workareas show the icon; the others get no icon and are indented
                        // by six spaces instead, which OK later removes with Trim.
                        if (area4.QueueState == PMRC_TGTQUEUE_STATE.TQ_RUNNING)
                        {
                            item.ImageIndex = 0;
                            item.Text = area4.Name;
                        }
                        else
                        {
                            item.Text = "      " + area4.Name;
                        }
                        this.listWorkareas.Items.Add(item);
                        // Only the first workarea matching the master index is added.
                        break;
                    }
                }
                // Each slave entry is converted with Convert.ToInt16 before comparing, and the
                // inner loop does not break, so every workarea with that index is added.
                foreach (object current in this._currentFlow.Slaves)
                {
                    foreach (PmWorkarea area2 in this._pmProject.WorkareaCollection)
                    {
                        if (area2.Index == Convert.ToInt16(current))
                        {
                            area = area2;
                            ListViewItem item2 = new ListViewItem();
                            item2.Text = area.Name;
                            if (area.QueueState == PMRC_TGTQUEUE_STATE.TQ_RUNNING)
                            {
                                item2.ImageIndex = 0;
                                item2.Text = area.Name;
                            }
                            else
                            {
                                item2.Text = "      " + area.Name;
                            }
                            this.listWorkareas.Items.Add(item2);
                        }
                    }
                }
                this.listWorkareas.SelectedIndex = 0;
            }
        }

        public short CurrentQueueIndex
        {
            get
            {
                return this._current_queueindex;
            }
            set
            {
                this._current_queueindex = value;
            }
        }

        /// <summary>
        /// Rebuilds the three info lines from recData.Master. For example, queue_index matching
        /// workarea "A", rem_products_in_layer 3 with a matching product "Box" and layer_number 2
        /// gives "A", "&lt;count label&gt;: 3 Box" and "&lt;layer label&gt;: 2". Any exception is
        /// swallowed; once the reset lines have run, the text boxes keep their old text.
        /// </summary>
        public void MasterInfoUpdate()
        {
            try
            {
                this._currentmasterwainfo = "";
                this._currentlayerinfo = "";
                this._currentproductinfo = "";
                foreach (PmWorkarea area in this._pmProject.WorkareaCollection)
                {
                    if (area.Index == this.recData.Master.queue_index)
                    {
                        this._currentmasterwainfo = area.Name;
                        // With no products left in the layer the product lookup is skipped,
                        // leaving the product text empty for the fallback below.
                        if (this.recData.Master.rem_products_in_layer <= 0)
                        {
                            break;
                        }
                        foreach (PmProduct product in this._pmProject.ProductCollection)
                        {
                            if (product.Index == this.recData.Master.product_id)
                            {
                                this._currentproductinfo = string.Format("{0}: {1} {2}", this._ResMan.GetString("OPTPM_PROD_NO_OF_PRODUCTS"), this.recData.Master.rem_products_in_layer, product.Name);
                                break;
                            }
                        }
                        break;
                    }
                }
                // The fallback covers no remaining products or no matching product: a negative
                // count shows N/A, 0 shows 0, 1 uses the singular word and larger counts the
                // plural, so 5 with an unknown product id gives "<count label>: 5 <products
                // word>".
                if (string.IsNullOrEmpty(this._currentproductinfo))
                {
                    if (this.recData.Master.rem_products_in_layer < 0)
                    {
                        this._currentproductinfo = string.Format("{0}: N/A", this._ResMan.GetString("OPTPM_PROD_NO_OF_PRODUCTS"));
                    }
                    else if (this.recData.Master.rem_products_in_layer == 0)
                    {
                        this._currentproductinfo = string.Format("{0}: 0", this._ResMan.GetString("OPTPM_PROD_NO_OF_PRODUCTS"));
                    }
                    else if (this.recData.Master.rem_products_in_layer == 1)
                    {
                        this._currentproductinfo = string.Format("{0}: {1} {2}", this._ResMan.GetString("OPTPM_PROD_NO_OF_PRODUCTS"), this.recData.Master.rem_products_in_layer, this._ResMan.GetString("OPTPM_PROD_MESS_PRODUCT"));
                    }
                    else
                    {
                        this._currentproductinfo = string.Format("{0}: {1} {2}", this._ResMan.GetString("OPTPM_PROD_NO_OF_PRODUCTS"), this.recData.Master.rem_products_in_layer, this._ResMan.GetString("OPTPM_PROD_MESS_PRODUCTS"));
                    }
                }
                // A layer number of 0 or below is shown as N/A.
                if (this.recData.Master.layer_number > 0)
                {
                    this._currentlayerinfo = string.Format("{0}: {1}", this._ResMan.GetString("OPTPM_PROD_CURR_LAYER"), this.recData.Master.layer_number);
                }
                else
                {
                    this._currentlayerinfo = string.Format("{0}: N/A", this._ResMan.GetString("OPTPM_PROD_CURR_LAYER"));
                }
                this.textBoxMasterWAName.Text = this._currentmasterwainfo;
                this.textBoxLayerInfo.Text = this._currentlayerinfo;
                this.textBoxProductInfo.Text = this._currentproductinfo;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each option's Enabled and Visible follow its flag. RedoLastPick is an exception: its
        /// visibility is only forced off when the project's RestartOptions.RedoLastPick is false,
        /// and is otherwise left as it was.
        /// </summary>
        public void EnableRestartButtons(bool EnableContinue, bool EnableRedoLastPick, bool EnableLayer, bool EnableNextPallet)
        {
            this.rButtonContinue.Enabled = EnableContinue;
            this.rButtonContinue.Visible = EnableContinue;
            this.rButtonRedoLastPick.Enabled = EnableRedoLastPick;
            if (!this._pmProject.RestartOptions.RedoLastPick)
            {
                this.rButtonRedoLastPick.Visible = false;
            }
            this.rButtonLayer.Enabled = EnableLayer;
            this.rButtonLayer.Visible = EnableLayer;
            this.rButtonPallet.Enabled = EnableNextPallet;
            this.rButtonPallet.Visible = EnableNextPallet;
            // If any flag is false, Continue is forced on. Together with the case where all flags
            // are true, this means Continue always ends enabled and visible.
            if(!(EnableContinue && EnableRedoLastPick && EnableLayer && EnableNextPallet))
            {
                this.rButtonContinue.Enabled = true;
                this.rButtonContinue.Visible = true;
            }
        }

        /// <summary>
        /// Checks the requested option when its button is enabled; otherwise it falls back through
        /// Continue, RedoLastPick, Layer and Pallet in that order. For example, LAYER with Layer
        /// disabled checks Continue. Checking a button fires its CheckedChanged handler, which
        /// shows or hides the workarea list.
        /// </summary>
        public void SetRestartButtonChecked(PmProject.Options StartOption)
        {
            bool flag = false;
            if (StartOption == PmProject.Options.CONTINUE)
            {
                if (this.rButtonContinue.Enabled)
                {
                    this.rButtonContinue.Checked = true;
                    flag = true;
                }
            }
            else if (StartOption == PmProject.Options.LAYER)
            {
                if (this.rButtonLayer.Enabled)
                {
                    this.rButtonLayer.Checked = true;
                    flag = true;
                }
            }
            else if (StartOption == PmProject.Options.PALLET)
            {
                if (this.rButtonPallet.Enabled)
                {
                    this.rButtonPallet.Checked = true;
                    flag = true;
                }
            }
            else if ((StartOption == PmProject.Options.REDOLASTPICK) && this.rButtonRedoLastPick.Enabled)
            {
                this.rButtonRedoLastPick.Checked = true;
                flag = true;
            }
            // Only enabled state is tested here, not visibility, so a RedoLastPick button hidden
            // by the project setting but still enabled can be chosen.
            if (!flag)
            {
                if (this.rButtonContinue.Enabled)
                {
                    this.rButtonContinue.Checked = true;
                }
                else if (this.rButtonRedoLastPick.Enabled)
                {
                    this.rButtonRedoLastPick.Checked = true;
                }
                else if (this.rButtonLayer.Enabled)
                {
                    this.rButtonLayer.Checked = true;
                }
                else if (this.rButtonPallet.Enabled)
                {
                    this.rButtonPallet.Checked = true;
                }
            }
        }
    }
}
