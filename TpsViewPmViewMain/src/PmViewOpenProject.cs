/*
 * Shows a dialog that lists the projects returned by the project object's
 * AvailableProjects.RcProjects, each with its name and description, and opens the chosen one when
 * the action item is pressed. The constructor first builds the list view and then runs
 * DRAVEVIOInitialize, which sets up the menu, the column texts and the icon and fills the list.
 * DRAVEVIOInitialize must run second because it configures the list view. Activating an item
 * enables the action and info items, and the info item opens a PmViewInfo for the selected project
 * name. On the action item, the code checks the project version, opens the project and then checks
 * each gripper's group output. A failure shows an error box whose close callback closes the
 * dialog. With no failure, the dialog closes at once.
 */
using System;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
    //****************************************************************************************
    /// <summary>
    /// Dialog to select and open an existing PickMaster project
    /// </summary>
    /// <remarks>
    /// It contains a list of projects (with name and description).
    /// </remarks>

    public class PmViewOpenProject : GTPUMasterDialog
    {
        ListView _lviewListOfProjects;
        ColumnHeader _columnHeaderDirectory;
        ColumnHeader _columnHeaderDescription;

        /// <summary>
        /// Supplies the caption, the project list, the version check and the open call, and is
        /// passed on to each PmViewInfo.
        /// </summary>
        PmProject _pmProject;

        MenuItem _mitemRefresh;
        MenuItem _mitemView;

        TpsResourceManager _ResMan;
        /// <summary>
        /// Holds the most recently created info dialog so that Dispose can dispose it.
        /// </summary>
        PmViewInfo _pmViewInfo;

        #region Constructor/initialization

        public PmViewOpenProject(
            PmProject PmProj,
            TpsResourceManager ResMan)
        {
            // The fields are assigned before anything else so that the catch block can use _ResMan
            // for its message.
            try
            {
                _pmProject = PmProj;
                _ResMan = ResMan;

                this.InitializeComponent();
                this.DRAVEVIOInitialize();

                this.Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_OPENPROJ_OPENROJ"));
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(
                 this, null,
                 String.Format("PmViewOpenProject: \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                 _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                 System.Windows.Forms.MessageBoxIcon.Error,
                 System.Windows.Forms.MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Builds the list view with two columns whose widths, 180 + 460, add up to the 640-pixel
        /// list width; the column texts are set later in DRAVEVIOInitialize.
        /// </summary>
        private void InitializeComponent()
        {
            _lviewListOfProjects = new ListView();
            _columnHeaderDirectory = new ColumnHeader();
            _columnHeaderDescription = new ColumnHeader();

            _lviewListOfProjects.Columns.Add(_columnHeaderDirectory);
            _lviewListOfProjects.Columns.Add(_columnHeaderDescription);

            _lviewListOfProjects.Size = new System.Drawing.Size(640, 300);
            _lviewListOfProjects.View = View.Details;
            _lviewListOfProjects.ShowSelection = true;

            _columnHeaderDirectory.Width = 180;
            _columnHeaderDescription.Width = 460;

            MainPanel.Controls.Add(_lviewListOfProjects);
        }

        #region FillList
        private void FillList()
        {
            try
            {
                // The list is cleared first so that Refresh reloads it rather than appending
                // duplicates.
                _lviewListOfProjects.Items.Clear();
                var projects = _pmProject.AvailableProjects.RcProjects();

                // Layout is suspended while items are added and resumed once the loop finishes.
                _lviewListOfProjects.SuspendLayout();
                ListViewItem item;
                foreach (var p in projects)
                {
                    // The item text is the project name, which later serves as the key for
                    // CheckVersion, OpenProject and PmViewInfo; the description goes into the
                    // second column.
                    item = new ListViewItem(p.Name);
                    // Index 0 is the single project icon added in DRAVEVIOInitialize; if that
                    // image failed to load, the items simply show no icon.
                    item.ImageIndex = 0;
                    item.SubItems.Add(p.Description);
                    _lviewListOfProjects.Items.Add(item);
                }
                _lviewListOfProjects.ResumeLayout();
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(
                 this, null,
                 String.Format("PmViewOpenProject.FillList \n{0}", _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                 _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                 System.Windows.Forms.MessageBoxIcon.Error,
                 System.Windows.Forms.MessageBoxButtons.OK);
            }
        }
        #endregion

        private void DRAVEVIOInitialize()
        {
            //The dialog menu
            Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            // The action item stays disabled until an item is activated, while Cancel is available
            // from the start.
            ActionItemEnabled = false;
            CancelItemEnabled = true;

            _mitemRefresh = new MenuItem(_ResMan.GetString("OPTPM_OPENPROJ_REFRESH"));
            Menu.MenuItems.Add(_mitemRefresh);
            _mitemRefresh.Click += new EventHandler(_mitemRefresh_Click);

            _mitemView = new MenuItem(_ResMan.GetString("OPTPM_OPENPROJ_INFO"));
            Menu.MenuItems.Add(_mitemView);
            // Info is disabled until an activated item enables it.
            _mitemView.Enabled = false;
            _mitemView.Click += new EventHandler(_mitemView_Click);

            //Column texts
            _columnHeaderDirectory.Text = _ResMan.GetString("OPTPM_OPENPROJ_NAME");
            _columnHeaderDescription.Text = _ResMan.GetString("OPTPM_OPENPROJ_DESCRIP");

            //Add icon
            ImageList imageList = new ImageList();
            // A failure to load the icon is ignored, which leaves the image list empty.
            try
            {
                imageList.Images.Add(_ResMan.GetImage("PmProject.bmp"));
            }
            catch (Exception) { }
            // The image list is assigned before FillList so that the items' image index 0 refers
            // to it.
            _lviewListOfProjects.SmallImageList = imageList;

            FillList();

            // The handler is attached after the initial fill, so the items' enable state only
            // changes on user activation.
            _lviewListOfProjects.ItemActivate += new EventHandler(ListOfProjects_ItemActivate);
        }


        private void ListOfProjects_ItemActivate(object sender, EventArgs e)
        {
            // The action and info items are switched together: both are enabled when there is a
            // selected item and both are disabled when there is none.
            ActionItemEnabled = (_lviewListOfProjects.SelectedItem != null) ? true : false;
            _mitemView.Enabled = (_lviewListOfProjects.SelectedItem != null) ? true : false;
        }

        private void _mitemRefresh_Click(object sender, EventArgs e)
        {
            FillList();
        }

        private void _mitemView_Click(object sender, EventArgs e)
        {
            if (_lviewListOfProjects.SelectedItem != null)
            {
                // The selected item's text, the project name, identifies which project the info
                // dialog describes.
                _pmViewInfo = new PmViewInfo(_pmProject, _ResMan, _lviewListOfProjects.SelectedItem.Text.ToString());
                _pmViewInfo.ShowMe(this);
            }
        }

        /// <summary>
        /// Serves as the close callback for every error box in ActionItem_Click, so dismissing any
        /// of them closes this dialog.
        /// </summary>
        void CreateProjectFailure(object sender, MessageBoxEventArgs e)
        {
            CloseMe();
        }


        #endregion

        #region Disposing
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a repeated Dispose do nothing, and nulling the fields
            // prevents a second Dispose call on them.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_lviewListOfProjects != null)
                    {
                        _lviewListOfProjects.Dispose();
                        _lviewListOfProjects = null;
                    }
                    if (_pmViewInfo != null)
                    {
                        _pmViewInfo.Dispose();
                        _pmViewInfo = null;
                    }
                }
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Action and Cancel items

        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            // Starts true, and each failure below clears it; it decides whether the dialog closes
            // directly or through an error box's callback.
            bool projOpened = true;
            try
            {
                // With no selection, no project is opened, but the gripper loop below still runs
                // over the project's current grippers.
                if (_lviewListOfProjects.SelectedIndex >= 0)
                {
                    // If the version check fails, the project is not opened, and the message lists
                    // the current version and the minimum version.
                    if (!_pmProject.CheckVersion(_lviewListOfProjects.SelectedItem.Text))
                    {
                        projOpened = false;
                        GTPUMessageBox.Show(
                                                 this, new MessageBoxEventHandler(CreateProjectFailure),
                                                 string.Format("{0}\n\n{1} {2}\n{3} {4}", _ResMan.GetString("OPTPM_OPENPROJ_VERSION1"),
                                                 _ResMan.GetString("OPTPM_OPENPROJ_VERSION2"),
                                                 _pmProject.CurrentVersion,
                                                 _ResMan.GetString("OPTPM_OPENPROJ_VERSION3"),
                                                 _pmProject.MinVersion),
                                                 System.Windows.Forms.MessageBoxIcon.Error,
                                                 System.Windows.Forms.MessageBoxButtons.OK);
                    }
                    else
                    {
                        _pmProject.OpenProject(_lviewListOfProjects.SelectedItem.Text);
                    }
                }

                //Display warnings for those grippers that don't have a proper group output assigned
                foreach (PmGripper g in _pmProject.GripperCollection)
                {
                    // The not-configured case is checked before the not-in-controller case, so
                    // each gripper yields at most one box, while several failing grippers each
                    // show their own box.
                    if (g.GroupOutputNotConfigured)
                    {
                        projOpened = false;
                        GTPUMessageBox.Show(
                        this, new MessageBoxEventHandler(CreateProjectFailure),
                        _ResMan.GetString("OPTPM_OPENPROJ_SIGNOTCON"),
                        _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        System.Windows.Forms.MessageBoxIcon.Error,
                        System.Windows.Forms.MessageBoxButtons.OK);
                    }
                    else if (g.GroupOutputNotInRC)
                    {
                        projOpened = false;
                        GTPUMessageBox.Show(
                        this, new MessageBoxEventHandler(CreateProjectFailure),
                        String.Format("{0}{1}", _ResMan.GetString("OPTPM_OPENPROJ_FTOFIND"), g.GroupOutput),
                        _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                        System.Windows.Forms.MessageBoxIcon.Error,
                        System.Windows.Forms.MessageBoxButtons.OK);
                    }
                }

                // The dialog closes here only when nothing failed; after a failure it closes once
                // an error box is dismissed.
                if (projOpened)
                {
                    CloseMe();
                }
            }
            catch (Exception exception)
            {
                // PickMaster exceptions: 'PickMaster' ... errorText
                if (exception.Message.Length >= 10 &&
                    String.Compare(exception.Message.Substring(0, 10), "PickMaster") == 0)
                {
                    // For example, a message such as "PickMaster: file missing" starts with the 10
                    // characters "PickMaster" and is shown as it stands; any other message,
                    // including one shorter than 10 characters (the length check keeps Substring
                    // from throwing), gets the generic text below.
                    GTPUMessageBox.Show(
                     this, new MessageBoxEventHandler(CreateProjectFailure),
                     String.Format("{0}", exception.Message),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                     System.Windows.Forms.MessageBoxIcon.Error,
                     System.Windows.Forms.MessageBoxButtons.OK);
                }
                else
                {
                    GTPUMessageBox.Show(
                     this, new MessageBoxEventHandler(CreateProjectFailure),
                     String.Format("OpenProject (ActionItem_Click()): \n{0}",
                                    _ResMan.GetString("OPTPM_COMMON_UNEXPERROR")),
                     _ResMan.GetString("OPTPM_COMMON_APPERROR"),
                     System.Windows.Forms.MessageBoxIcon.Error,
                     System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
        }

        protected override void CancelItem_Click(object sender, EventArgs e)
        {
            // Cancel closes the dialog without opening a project.
            CloseMe();
        }

        #endregion
    }
}
