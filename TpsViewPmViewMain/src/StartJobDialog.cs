/*
 * A touch-screen dialog in which the operator picks an operation set for one flow, sets a starting
 * layer count and product count, and asks the project to start that job. The constructor stores
 * the resource manager, project and flow name, builds the controls and then fills both lists.
 * Activating a job enables Start and the argument list. Activating an argument row enables Edit,
 * which places a hidden text box over the row and shows a numeric pad that writes into it. When
 * the pad closes with OK, the text is copied back into the row. Start finds the operation set id
 * again, parses both counts and calls RequestJobStart.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
  public class StartJobDialog : TpsForm
  {
    #region ControlElements
    private TpsLabel             tpsHeader;
    private TpsLabel             tpsFlowName;
    private TpsLabel             tpsWarning1;
    private TpsLabel             tpsWarning2;
    private TpsLabel             tpsArguments;

    DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem             _mItemEdit;
    DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem             _mItemCancel;
    DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem             _mItemStart;

    /// <summary>
    /// Created in DRAVEVIOInitialize rather than InitializeComponent, and they are the only
    /// controls Dispose releases by name.
    /// </summary>
    private TpsCtrlNumPadWrapper _NumPad;
    System.Windows.Forms.TextBox              _tbxChangeValue;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView     _lviewListOfJobs;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeaderDirectory;

    private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView     _lviewListOfArguments;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeaderArguments;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeaderArgValues;
    #endregion


    #region ClassMembers
    PmProject m_pmProject;
    TpsResourceManager m_ResMan;
    string m_FlowName;
    /// <summary>
    /// These hold the row indices that Items.Add returns in FillList, and mitemStart_Click reads
    /// column 1 of those rows. Because the list is cleared first, the layer count row is 0 and the
    /// product count row is 1.
    /// </summary>
    int _LayerCountIndex;
    int _ProductCountIndex;

    /// <summary>
    /// The form is sized from these values: width 320 + 320 = 640 and height 324 + 30 + 36 = 390.
    /// </summary>
    const int LEFT_LISTBOX = 20;
    const int RIGHT_LISTBOX = 320;
    const int UP_LISTBOX = 30;
    const int WIDTH_LISTBOX = 320;
    const int HEIGHT_LISTBOX = 324;

    public enum TuneValues { ITEMS, WORKAREAS, ALL }

    #endregion

    #region ClassConstructor
    /// <summary>
    /// Fields must be set before InitializeComponent, which reads m_ResMan for the caption, and
    /// before DRAVEVIOInitialize, which fills the lists from m_pmProject and m_FlowName.
    /// </summary>
    public StartJobDialog(TpsResourceManager ResMan, PmProject PmProj, string Flow)
    {
      m_ResMan = ResMan;
      m_pmProject = PmProj;
      m_FlowName = Flow;
      InitializeComponent();
      DRAVEVIOInitialize();

      if (tpsFlowName != null)
      {
        tpsFlowName.Text = Flow;
      }
    }
    #endregion


    #region ClassDestructor
    protected override void Dispose(bool disposing)
    {
      // This guard makes a second Dispose call do nothing.
      if (!(IsDisposed))
      {
        try
        {
          if (disposing)
          {
            if (_NumPad != null)
            {
              _NumPad.Dispose();
              // Setting the field to null means nothing later can reach the disposed pad.
              _NumPad = null;
            }
            if (_tbxChangeValue != null)
            {
              _tbxChangeValue.Dispose();
              _tbxChangeValue = null;
            }
          }
        }
        finally
        {
          // Called in finally so the form's own resources are released even if disposing a child
          // throws.
          base.Dispose(disposing);
        }
      }
    }
    #endregion


    #region Private Methods
    /// <summary>
    /// Reads m_ResMan for the caption, so the resource manager must already be set.
    /// DRAVEVIOInitialize later replaces that caption with the project's caption text.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartJobDialog));

      this._lviewListOfJobs = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
      this._columnHeaderDirectory = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
      this._lviewListOfArguments = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
      this._columnHeaderArguments = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
      this._columnHeaderArgValues = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();

      this.tpsFlowName  = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
      this.tpsWarning1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
      this.tpsWarning2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
      this.tpsArguments = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
      this.tpsHeader = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();

      this._mItemEdit = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
      this._mItemCancel = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
      this._mItemStart = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();


      this.SuspendLayout();

      // 
      // _lviewListOfJobs
      // 
      this._lviewListOfJobs.Columns.Add(_columnHeaderDirectory);
      this._lviewListOfJobs.Location = new System.Drawing.Point(RIGHT_LISTBOX, UP_LISTBOX - 6);
      this._lviewListOfJobs.Size = new System.Drawing.Size(WIDTH_LISTBOX, HEIGHT_LISTBOX);
      this._lviewListOfJobs.View = System.Windows.Forms.View.Details;
      this._lviewListOfJobs.ShowSelection = true;
      this._columnHeaderDirectory.Width = WIDTH_LISTBOX + 4;

      // 
      // _lviewListOfArguments
      // 
      _lviewListOfArguments.Columns.Add(_columnHeaderArguments);
      _lviewListOfArguments.Columns.Add(_columnHeaderArgValues);
      _lviewListOfArguments.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX + 210);
      _lviewListOfArguments.Size = new System.Drawing.Size(WIDTH_LISTBOX - 40, HEIGHT_LISTBOX - 230);
      _lviewListOfArguments.View = System.Windows.Forms.View.Details;
      _lviewListOfArguments.ShowSelection = true;
      _lviewListOfArguments.Enabled = true;
      _columnHeaderArguments.Width = 190;
      _columnHeaderArgValues.Width = 100;


      // 
      // tpsFlowName
      // 
      this.tpsFlowName.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tpsFlowName.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
      this.tpsFlowName.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX + 30);
      this.tpsFlowName.Name = "tpsFlowName";
      this.tpsFlowName.Size = new System.Drawing.Size(WIDTH_LISTBOX + 6, 39);
      this.tpsFlowName.TabIndex = 0;

      // 
      // tpsWarning1
      // 
      this.tpsWarning1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tpsWarning1.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.tpsWarning1.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX +90);
      this.tpsWarning1.Name = "tpsWarning1";
      this.tpsWarning1.Size = new System.Drawing.Size(WIDTH_LISTBOX + 6, 39);
      this.tpsWarning1.TabIndex = 1;

      // 
      // tpsWarning2
      // 
      this.tpsWarning2.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tpsWarning2.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.tpsWarning2.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX + 120);
      this.tpsWarning2.Name = "tpsWarning2";
      this.tpsWarning2.Size = new System.Drawing.Size(WIDTH_LISTBOX + 6, 39);
      this.tpsWarning2.TabIndex = 2;

      // 
      // tpsArguments
      // 
      this.tpsArguments.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tpsArguments.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
      this.tpsArguments.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX + 180);
      this.tpsArguments.Name = "tpsArguments";
      this.tpsArguments.Size = new System.Drawing.Size(WIDTH_LISTBOX + 6, 39);
      this.tpsArguments.TabIndex = 3;
      // 
      // tpsHeader
      // 
      this.tpsHeader.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tpsHeader.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
      this.tpsHeader.Location = new System.Drawing.Point(LEFT_LISTBOX, UP_LISTBOX);
      this.tpsHeader.Name = "tpsHeader";
      this.tpsHeader.Size = new System.Drawing.Size(WIDTH_LISTBOX + 6, 39);
      this.tpsHeader.TabIndex = 4;

      this._mItemEdit.Checked = false;
      this._mItemEdit.DockToRight = false;
      this._mItemEdit.Enabled = false;
      this._mItemEdit.Image = null;
      this._mItemEdit.ImageSelected = null;
      this._mItemEdit.Index = 2;
      this._mItemEdit.Pressed = false;
      this._mItemEdit.Width = 128;
      this._mItemCancel.Checked = false;
      this._mItemCancel.DockToRight = false;
      this._mItemCancel.Enabled = true;
      this._mItemCancel.Image = null;
      this._mItemCancel.ImageSelected = null;
      this._mItemCancel.Index = 1;
      this._mItemCancel.Pressed = false;
      this._mItemCancel.Width = 128;
      this._mItemStart.Checked = false;
      this._mItemStart.DockToRight = true;
      this._mItemStart.Enabled = false;
      this._mItemStart.Image = null;
      this._mItemStart.ImageSelected = null;
      this._mItemStart.Index = 0;
      this._mItemStart.Pressed = false;
      this._mItemStart.Width = 128;

      // 
      // StartJobDialog
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this._lviewListOfJobs);
      this.Controls.Add(this._lviewListOfArguments);
      this.Controls.Add(this.tpsFlowName);
      this.Controls.Add(this.tpsWarning1);
      this.Controls.Add(this.tpsWarning2);
      this.Controls.Add(this.tpsArguments);
      this.Controls.Add(this.tpsHeader);

      this.MainMenu.MenuItems.Add(this._mItemEdit);
      this.MainMenu.MenuItems.Add(this._mItemStart);
      this.MainMenu.MenuItems.Add(this._mItemCancel);
      this.Size = new System.Drawing.Size(RIGHT_LISTBOX + WIDTH_LISTBOX, HEIGHT_LISTBOX + UP_LISTBOX + 36);
      this.Text = m_ResMan.GetString("OPTPM_STARTJOB_STARTJOB");

      
      this.Controls.SetChildIndex(this.tpsFlowName, 0);
      this.Controls.SetChildIndex(this.tpsWarning1, 0);
      this.Controls.SetChildIndex(this.tpsWarning2, 0);
      this.Controls.SetChildIndex(this.tpsArguments, 0);
      this.Controls.SetChildIndex(this.tpsHeader, 0);
      this.Controls.SetChildIndex(this._lviewListOfJobs, 0);
      this.Controls.SetChildIndex(this._lviewListOfArguments, 0);

      this.ResumeLayout(false);
    }

    /// <summary>
    /// Rebuilds both lists. The job list gets operation sets whose WorkareaIndex equals the flow's
    /// Master. The argument list gets two fixed rows, each with a value column preset to "0".
    /// </summary>
    private void FillList()
    {
      try
      {
        this._lviewListOfJobs.Items.Clear();
        this._lviewListOfJobs.SuspendLayout();

        // Display the names of operation sets, that refer to right Master
        DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem listItem;
        // -1 means no flow with m_FlowName was found, and the job list is then left empty.
        short Master = -1;

        foreach (PmFlow flow in m_pmProject.FlowCollection)
        {
          if (flow.Name == m_FlowName)
          {
            // Only the first flow whose name matches is used.
            Master = flow.Master;
            break;
          }
        }
        if (Master >= 0)
        {
          foreach (PmOperationSet OperSet in m_pmProject.OperationSetList)
          {
            if (OperSet.WorkareaIndex == Master)
            {
              listItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(OperSet.Name);
              listItem.ImageIndex = 0;
              this._lviewListOfJobs.Items.Add(listItem);
            }
          }
        }
        this._lviewListOfJobs.ResumeLayout();

        this._lviewListOfArguments.Items.Clear();
        this._lviewListOfArguments.SuspendLayout();

        // The subitem is added first so that SubItems[1] exists before its text is set.
        listItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(m_ResMan.GetString("OPTPM_STARTJOB_LAYCOUNT"));
        listItem.SubItems.Add(string.Empty);
        listItem.ImageIndex = 0;
        listItem.SubItems[1].Text = "0";
        _LayerCountIndex = this._lviewListOfArguments.Items.Add(listItem);

        listItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(m_ResMan.GetString("OPTPM_STARTJOB_PRODCOUNT"));
        listItem.SubItems.Add(string.Empty);
        listItem.ImageIndex = 0;
        listItem.SubItems[1].Text = "0";
        _ProductCountIndex = this._lviewListOfArguments.Items.Add(listItem);

        this._lviewListOfArguments.ResumeLayout();

      } // exception handling
      catch (System.Exception)
      {
        // Any exception in the fill is reported in a message box. The lists may be left partly
        // filled and their layout suspended.
        GTPUMessageBox.Show(this, null, string.Format("PmViewOpenProject.FillList \n{0}",
          m_ResMan.GetString("OPTPM_COMMON_UNEXPERROR")), m_ResMan.GetString("OPTPM_COMMON_APPERROR"),
          MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Sets the texts, wires the menu handlers, and creates the number pad with its target text
    /// box. It calls FillList and only then attaches ItemActivate, so filling the lists fires no
    /// selection handlers.
    /// </summary>
    private void DRAVEVIOInitialize()
    {
      // Set texts
      this.Text = m_pmProject.CaptionText(m_ResMan.GetString("OPTPM_STARTJOB_STARTJOB"));
      this.tpsHeader.Text = m_ResMan.GetString("OPTPM_STARTJOB_STARTON");
      this.tpsWarning1.Text = m_ResMan.GetString("OPTPM_STARTJOB_VERIFY_1");
      this.tpsWarning2.Text = m_ResMan.GetString("OPTPM_STARTJOB_VERIFY_2");
      this.tpsArguments.Text = m_ResMan.GetString("OPTPM_STARTJOB_RESTSETT");
      _mItemEdit.Text = m_ResMan.GetString("OPTPM_STARTJOB_EDITCOND");
      _mItemCancel.Text = m_ResMan.GetString("OPTPM_COMMON_CANCEL");
      _mItemStart.Text = m_ResMan.GetString("OPTPM_PROD_START");

      _mItemCancel.Click += new EventHandler(this.mitemCancel_Click);
      _mItemStart.Click += new EventHandler(this.mitemStart_Click);
      _mItemEdit.Click += new EventHandler(this.mitemEdit_Click);


      this._NumPad = new DRAVEVIO.Robotics.Tps.Controls.TpsCtrlNumPadWrapper();
      this.Controls.Add(this._NumPad);
      this._NumPad.BringToFront();
      this._NumPad.Visible = false;
      this._NumPad.Enabled = false;
      // With the decimal point and sign disabled, the pad only accepts unsigned whole numbers,
      // which suits int.TryParse in mitemStart_Click.
      this._NumPad.EnablePoint = false;
      this._NumPad.EnableSign = false;
      this._NumPad.Closed += new EventHandler(_NumPad_Closed);
      this._NumPad.Left += 1;


      // The box starts hidden and zero-sized; mitemEdit_Click moves it over the selected row
      // before the pad is shown.
      _tbxChangeValue = new System.Windows.Forms.TextBox();
      _tbxChangeValue.Visible = false;
      _tbxChangeValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
      _tbxChangeValue.Location = new Point(0, 0);
      _tbxChangeValue.Size = new System.Drawing.Size(0, 0);
      // The pad edits this box, and _NumPad_Closed reads the result back through Target.Text.
      _NumPad.Target = _tbxChangeValue;
      this.Controls.Add(this._tbxChangeValue);


      // 
      // _columnHeaderDirectory
      // 
      this._columnHeaderDirectory.Text = m_ResMan.GetString("OPTPM_STARTJOB_JOBSEL");
      //
      // _columnHeaderArguments
      //
      this._columnHeaderArguments.Text = m_ResMan.GetString("OPTPM_STARTJOB_RESTCOND");
      //
      // _columnHeaderArgValues
      //
      this._columnHeaderArgValues.Text = m_ResMan.GetString("OPTPM_IO_VALUE");

      
      this.FillList();

      _lviewListOfJobs.ItemActivate += new EventHandler(this.ListOfJobs_ItemActivate);
      _lviewListOfArguments.ItemActivate += new EventHandler(ListOfArguments_ItemActivate);
    }


    /// <summary>
    /// Both Start and the argument list follow whether a job is selected, so Start cannot be
    /// pressed with nothing chosen.
    /// </summary>
    private void ListOfJobs_ItemActivate(object sender, System.EventArgs e)
    {
      _mItemStart.Enabled = (this._lviewListOfJobs.SelectedItem != null);
      _lviewListOfArguments.Enabled = (this._lviewListOfJobs.SelectedItem != null);
    }

    private void ListOfArguments_ItemActivate(object sender, System.EventArgs e)
    {
      // Edit is enabled only with a selected row, because mitemEdit_Click needs a selected row
      // to edit.
      _mItemEdit.Enabled = (this._lviewListOfArguments.SelectedItem != null);
    }

    /// <summary>
    /// Re-enables the lists that mitemEdit_Click disabled. It writes to SelectedItem, which could
    /// not change while the lists were disabled.
    /// </summary>
    private void _NumPad_Closed(object sender, System.EventArgs e)
    {
      this._lviewListOfArguments.Enabled = true;
      this._lviewListOfJobs.Enabled = true;
      if (_NumPad.DialogResult == DialogResult.OK)
      {
        // On OK, the pad's text replaces the row's value. Any other result keeps the previous
        // value.
        this._lviewListOfArguments.SelectedItem.SubItems[1].Text = this._NumPad.Target.Text;
      }
      this._NumPad.Enabled = false;
      this._NumPad.Visible = false;
      this._tbxChangeValue.Visible = false;
    }
    #endregion




    #region EventHandlers

    protected void mitemStart_Click(object sender, EventArgs e)
    {
      

      // With no job selected, the dialog closes without requesting a start.
      if (this._lviewListOfJobs.SelectedItem != null)
      {
        short Master = -1;
        int OperSetId = -1;
        int LayerCount = 0;
        int ProductCount = 0;

        // Search for flow's Master
        foreach (PmFlow flow in m_pmProject.FlowCollection)
        {
          if (flow.Name == m_FlowName)
          {
            Master = flow.Master;
            break;
          }
        }

        if (Master >= 0)
        {
          // Search for "Operation set" id
          foreach (PmOperationSet OperSet in m_pmProject.OperationSetList)
          {
            // Both the name and the workarea must match, because the same name can appear under
            // different workareas. If nothing matches, OperSetId stays -1 and is passed on as is.
            if (OperSet.WorkareaIndex == Master && OperSet.Name == this._lviewListOfJobs.SelectedItem.Text)
            {
              OperSetId = OperSet.Id;
              break;
            }
          }
        }

        // Get numbers of start layers and products
        if (!int.TryParse(this._lviewListOfArguments.Items[_LayerCountIndex].SubItems[1].Text, out LayerCount) ||
            !int.TryParse(this._lviewListOfArguments.Items[_ProductCountIndex].SubItems[1].Text, out ProductCount))
        {
          // If either value fails to parse, for example an empty string, the method returns
          // without closing, so the operator can correct the value.
          return;
        }

        m_pmProject.RequestJobStart(m_FlowName, OperSetId, LayerCount, ProductCount);
      }

      // Reached after a start request or when no job is selected.
      this.CloseMe();
    } // mitemStart_Click

    #endregion



    /// <summary>
    /// Closes without sending any request to the project.
    /// </summary>
    protected void mitemCancel_Click(object sender, EventArgs e)
    {
      this.CloseMe();
    }

    protected void mitemEdit_Click(object sender, EventArgs e)
    {
      

      // Edit can be clicked through the menu even though it is normally enabled only with a row
      // selected, so this guard is needed.
      if (this._lviewListOfArguments.SelectedItem == null)
      {
        return;
      }
      // The row bounds are relative to the list, so adding the list's top (30 + 210 = 240) plus 3
      // converts them to form coordinates. The left edge is twice the value column width plus 10,
      // which is 210 for the 100-pixel column.
      Rectangle r = this._lviewListOfArguments.SelectedItem.Bounds;
      _tbxChangeValue.Location = new Point(this._lviewListOfArguments.Columns[1].Width + this._lviewListOfArguments.Columns[1].Width + 10, 
        r.Top + UP_LISTBOX + 210 + 3);
      _tbxChangeValue.Size = new Size(this._lviewListOfArguments.Columns[1].Width, r.Height);
      _tbxChangeValue.Text = this._lviewListOfArguments.SelectedItem.SubItems[1].Text;
      _tbxChangeValue.Visible = true;
      _tbxChangeValue.BringToFront();
      _tbxChangeValue.SelectAll();
      _tbxChangeValue.Focus();

      _NumPad.Enabled = true;
      _NumPad.Visible = true;

      // Both lists stay disabled until _NumPad_Closed, which keeps the selected row fixed while
      // its value is being edited.
      this._lviewListOfArguments.Enabled = false;
      this._lviewListOfJobs.Enabled = false;
    } // mItemEdit_Click


  } // class StartJobDialog
} // namespace DRAVEVIO.Robotics.Processes.PickMaster
