/*
 * Lets the user choose which mechanical unit jogging applies to. A list shows each unit the
 * jogging object reports, with an icon for its type and its activation status. The constructor
 * builds the controls, takes the current selection from the jogging object's active unit, fills
 * the list and records each unit's activation state. Clicking or tapping an item updates the
 * current unit and the label. Confirming writes the choice back to the jogging object under Motion
 * mastership, but only when it differs from the active unit. _currentMechUnit and _currentValue
 * carry the selection between list rebuilds and the confirm handler.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.Messaging;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsJoggingMechUnitDlg : GTPUMasterDialog_Input1
    {
        TpsResourceManager _tpsRM = new TpsResourceManager();
        /// <summary>
        /// Localized status texts, loaded once in the constructor and written into the second
        /// column for each unit by UpdateList.
        /// </summary>
        string _strActivate = "";
        string _strDeactivate = "";
        /// <summary>
        /// Name of the selected unit; UpdateList matches rebuilt items against it by name to
        /// restore the selection.
        /// </summary>
        string _currentValue = "";
        /// <summary>
        /// Created in InitializeComponent, so the constructor must call that before UpdateList,
        /// which reads and fills this list view.
        /// </summary>
        DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView = null;
        DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col1;
        DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col2;
        ImageList _imageList;
        private Jogging _dclJogging = null;
        private Controller _dclController = null;
        /// <summary>
        /// The unit chosen in the dialog; ActionItem_Click compares its name with the jogging
        /// object's active unit to decide whether to write it back.
        /// </summary>
        private MechUnitInfo _currentMechUnit = null;
        /// <summary>
        /// Activation snapshot built by GetMechUnitStatus; stays null when the jogging object
        /// returns no units or the query throws.
        /// </summary>
        private TpsJoggingMechUnitListItem[] _itemsAtStart = null;


        public TpsJoggingMechUnitDlg(Jogging dclJogging, Controller dclController)
            : base()
        {
            try
            {
                _dclJogging = dclJogging;
                _dclController = dclController;

                _strActivate = _tpsRM.GetString("VIEWJOG_TXT_ACTIVATED");
                _strDeactivate = _tpsRM.GetString("VIEWJOG_TXT_DEACTIVATED");

                InitializeComponent();

                // Seeds the selection from the unit currently active for jogging, so UpdateList
                // can mark it when no list item is selected yet.
                _currentMechUnit = _dclJogging.ActiveMechUnit;
                _currentValue = _currentMechUnit.Name;
                UpdateList();

                GetMechUnitStatus();

                ABBinit();
                Name = "JogMechUnit";
            }
            catch (Exception ex)
            {
                // Any failure during construction is passed to ExceptionHelp with the
                // constructor's name.
                ExceptionHelp.GenerateException(this, "TpsJoggingMechUnitDlg", ex);
            }
        }

        /// <summary>
        /// Builds one item per unit holding only its name and activation flag, without adding it to
        /// the list view.
        /// </summary>
        public void GetMechUnitStatus()
        {
            try
            {
                ArrayList arrList = new ArrayList();
                TpsJoggingMechUnitListItem li;
                MechUnitInfo[] mechUnits = _dclJogging.GetMechUnits();

                if (mechUnits != null)
                {
                    foreach (MechUnitInfo m in mechUnits)
                    {
                        li = new TpsJoggingMechUnitListItem(m.Name);
                        // The MechUnit wrapper is disposed as soon as its Activated flag has been
                        // read.
                        using (DRAVEVIO.Robotics.Dcl.Motion.MechUnit mu = new DRAVEVIO.Robotics.Dcl.Motion.MechUnit(m))
                        {
                            if (mu.Activated)
                            {
                                li.Active = true;
                            }
                            else
                            {
                                li.Active = false;
                            }
                        }
                        arrList.Add(li);
                    }
                    // ArrayList.ToArray(Type) returns an Array, so the cast gives the typed item
                    // array.
                    _itemsAtStart = (TpsJoggingMechUnitListItem[])arrList.ToArray(typeof(TpsJoggingMechUnitListItem));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetMechUnitStatus", ex);
            }
        }

        /// <summary>
        /// An item already selected in the list overrides _currentValue, so a selection made before
        /// a rebuild survives it. The list is then cleared and refilled with one item per unit,
        /// each with an icon, a status text and its MechUnitInfo in Tag.
        /// </summary>
        public void UpdateList()
        {
            try
            {
                int currentIndex = -1;

                int selectedIndex = _listView.SelectedIndex;
                if (selectedIndex > -1)
                {
                    _currentMechUnit = ((TpsJoggingMechUnitListItem)_listView.Items[selectedIndex]).Tag as MechUnitInfo;
                    _currentValue = _currentMechUnit.Name;
                    LabelItem.Text = _currentValue;
                }
                else
                {
                    LabelItem.Text = _currentValue;
                }

                // Layout is suspended while the list is cleared and refilled, and resumed after
                // sorting.
                _listView.SuspendLayout();
                _listView.Items.Clear();

                TpsJoggingMechUnitListItem jogListItem;
                // Placeholder never added to the list; if no unit's name matches, IndexOf on it
                // gives -1 and the scroll-and-select step is skipped.
                TpsJoggingMechUnitListItem selectedJogListItem = new TpsJoggingMechUnitListItem();
                DRAVEVIO.Robotics.Dcl.Motion.MechUnitInfo[] mechUnits = _dclJogging.GetMechUnits();
                if (mechUnits != null)
                {
                    foreach (DRAVEVIO.Robotics.Dcl.Motion.MechUnitInfo mechUnit in mechUnits)
                    {
                        jogListItem = new TpsJoggingMechUnitListItem(mechUnit.Name);

                        // The image indices follow the order in which InitializeComponent adds the
                        // images: 0 for a TCP robot, 1 for a single axis, 2 for any other type.
                        if (mechUnit.Type == DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.TcpRobot)
                        {
                            jogListItem.ImageIndex = 0;
                        }
                        else if (mechUnit.Type == DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.SingleAxis)
                        {
                            jogListItem.ImageIndex = 1;
                        }
                        else
                        {
                            jogListItem.ImageIndex = 2;
                        }
                        using (DRAVEVIO.Robotics.Dcl.Motion.MechUnit mu = new DRAVEVIO.Robotics.Dcl.Motion.MechUnit(mechUnit))
                        {
                            if (mu.Activated)
                            {
                                jogListItem.SubItems.Add(_strActivate);
                                jogListItem.Active = true;
                            }
                            else
                            {
                                jogListItem.SubItems.Add(_strDeactivate);
                                jogListItem.Active = false;
                            }
                        }
                        // Tag carries the MechUnitInfo that ListView_Click and the start of
                        // UpdateList read back.
                        jogListItem.Tag = mechUnit;

                        if (_currentValue == mechUnit.Name)
                        {
                            jogListItem.Selected = true;
                            selectedJogListItem = jogListItem;
                            _listView.Items.Add(jogListItem);
                            currentIndex = _listView.Items.IndexOf(jogListItem);
                        }
                        else
                        {
                            _listView.Items.Add(jogListItem);
                        }
                    }

                    // Sorting can move items, so the selected index is looked up again from the
                    // item reference.
                    _listView.Sort();
                    _listView.SelectedIndex = _listView.Items.IndexOf(selectedJogListItem);
                }
                // For example, if the matching unit ends up third after sorting, currentIndex is
                // 2, and that row is scrolled into view and selected.
                currentIndex = _listView.Items.IndexOf(selectedJogListItem);
                _listView.ResumeLayout();
                if (currentIndex > -1)
                {
                    _listView.EnsureVisible(currentIndex);
                    _listView.SelectedIndex = currentIndex;
                    _listView.Invalidate();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateList", ex);
            }
        }


        /// <summary>
        /// Runs only on an explicit dispose of a dialog that is not already disposed. It disposes
        /// the list view, drops the jogging and controller references, then calls base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null)
                        {
                            _listView.Dispose();
                            _listView = null;
                        }

                        _dclJogging = null;
                        _dclController = null;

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


        /// <summary>
        /// The column widths 350 and 286 add up to the list view's width of 636. The three 32x32
        /// icons must stay in this order to match the ImageIndex values set in UpdateList. Both
        /// click and tap-and-hold call ListView_Click.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                _col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
                _col1.Text = _tpsRM.GetString("VIEWJOG_TXT_MECHANICALUNIT");
                _col1.Width = 350;
                _col2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
                _col2.Text = _tpsRM.GetString("VIEWJOG_TXT_ACTIVATESTATUS");
                _col2.Width = 286;
                _imageList = new ImageList();
                _imageList.ImageSize = new Size(32, 32);
                _imageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMechUnitRobot.gif"));
                _imageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMechUnitExternalSingle.gif"));
                _imageList.Images.Add(_tpsRM.GetImage("TpsQuickSetMechUnitExternalMulti.gif"));

                _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
                _listView.Location = new System.Drawing.Point(2, -1);
                _listView.Size = new System.Drawing.Size(636, 224);
                _listView.View = System.Windows.Forms.View.Details;
                _listView.BackColor = Color.White;
                _listView.SmallImageList = _imageList;
                _listView.LargeImageList = _imageList;
                _listView.Columns.Add(_col1);
                _listView.Columns.Add(_col2);
                _listView.ForeColor = Color.Green;
                _listView.ShowNumberOfItems = true;
                _listView.ShowSelection = true;
                _listView.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
                _listView.Click += new EventHandler(this.ListView_Click);
                _listView.TapAndHold += new EventHandler(this.ListView_Click);

                // Add the list view control to the panel control's collection
                MainPanel.Controls.Add(_listView);

                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
                this.CancelItemEnabled = true;
                this.ActionItemEnabled = true;
                this.Text = _tpsRM.GetString("VIEWJOG_TXT_PROPMECH");
                this.LabelDescription.Text = "";
                this.LabelItemType.Text = _tpsRM.GetString("VIEWJOG_TXT_CSEL");
                this.LabelAction.Text = _tpsRM.GetString("VIEWJOG_TXT_SELMECH");
                this.Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
        }

        private void ABBinit()
        {
            _listView.Name = "JogMechUnitLV";
        }

        /// <summary>
        /// Motion mastership is requested only when the chosen unit differs from the active one.
        /// hasMaster ensures the finally block releases it even if setting ActiveMechUnit throws.
        /// For example, with active unit A and chosen unit B, the code requests mastership, sets B
        /// and releases. The base handler runs in every case.
        /// </summary>
        protected override void ActionItem_Click(object sender, System.EventArgs e)
        {
            bool hasMaster = false;
            try
            {
                if (_currentMechUnit.Name != _dclJogging.ActiveMechUnit.Name)
                {
                    _dclController.RequestMaster(MastershipResource.Motion);
                    hasMaster = true;
                    _dclJogging.ActiveMechUnit = _currentMechUnit;
                }

                foreach (TpsJoggingMechUnitListItem jogListItem in _listView.Items)
                {
                    if (jogListItem.Active)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
            finally
            {
                if (hasMaster)
                {
                    _dclController.ReleaseMaster(MastershipResource.Motion);
                }
                base.ActionItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Exceptions from the base cancel handling go to HandleException rather than propagating.
        /// </summary>
        protected override void CancelItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                base.CancelItem_Click(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
            }
        }

        /// <summary>
        /// If the selected index does not address an item, the indexer throws and the exception
        /// goes to HandleException, leaving the selection unchanged.
        /// </summary>
        private void ListView_Click(object sender, System.EventArgs e)
        {
            try
            {
                int selectedIndex = _listView.SelectedIndex;
                _currentMechUnit = ((TpsJoggingMechUnitListItem)_listView.Items[selectedIndex]).Tag as MechUnitInfo;
                _currentValue = _currentMechUnit.Name;
                LabelItem.Text = _currentValue;

                _listView.Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ListView_Click", ex);
            }
        }
    }
}
