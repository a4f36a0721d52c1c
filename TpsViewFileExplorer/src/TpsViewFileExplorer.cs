using System;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Settings;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.FileExplorer
{
    /// <summary>
    /// File Explorer for the TPU
    /// </summary>
    [TacStartPanelInfo("VIEWEXP_TXT_FPEXPLORER", "TpsViewFileExplorer.dll", "DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer", ImagePath="TpsOpenSaveOpenFolder.gif", ItemTag=TacStartPanelItemTag.ActionButton)]
    [TacAttribute(TacContainerType.TaskBar, "VIEWEXP_TXT_TASKBAR", "TpsOpenSaveOpenFolder24x24.gif" )]
    public class TpsViewFileExplorer : GTPUMasterDialog, ITacSetup, ITacDialog, ITacActivation
    {
        //Defines GUI components
        private ListView _listView;
        /// <summary>
        /// Small icons for the list items. The order in which _LoadImages adds images fixes the
        /// indices that _TraverseDirectory, _getImageIndex and _getDeviceImageIndex hand out, so
        /// inserting or reordering an image shifts every icon that comes after it.
        /// </summary>
        private ImageList _imageList;
        /// <summary>
        /// Strip above the list that holds the two view buttons and the path label;
        /// InitializeComponent sizes the list view from its height.
        /// </summary>
        private Panel _topPnl;
        /// <summary>
        /// Pressing this button switches the list to View.List; the shared click handler tells the
        /// two buttons apart by comparing the sender with this field.
        /// </summary>
        private TpsCtrlPicButtonEx _listImage;
        private TpsCtrlPicButtonEx _detailsImage;
        /// <summary>
        /// Shows the current path while a directory is listed and is hidden at device level. When
        /// read access is denied, the constructor reuses this same field as a large label that
        /// carries the access-denied text instead.
        /// </summary>
        private Label _pathLbl;
        /// <summary>
        /// Parent menu that holds Copy, Move, Paste, Rename, Delete and Properties; it is only
        /// added to the main menu when write access exists or the view level is the command level.
        /// </summary>
        private MenuItem _menuCmdBarItem;
        /// <summary>
        /// Enabled only while a directory is listed, through UpdateNewFolderMenuAndPath, since a
        /// folder cannot be created at device level.
        /// </summary>
        private MenuItem _newFolderItem;
        private MenuItem _upOneLevelItem;
        private MenuItem _copyMenuItem;
        private MenuItem _moveMenuItem;
        /// <summary>
        /// Enabled whenever an entry has been stored by Copy or Move, whatever is currently
        /// selected, so the user can navigate elsewhere and still paste.
        /// </summary>
        private MenuItem _pasteMenuItem;
        private MenuItem _renameMenuItem;
        private MenuItem _deleteMenuItem;
        private MenuItem _propertiesMenuItem;
        /// <summary>
        /// Property name under which the last location is saved, keyed by this type's full name;
        /// its value is either a directory path or the marker "StoDev" for the device list, and
        /// _initListView and Activate read it back.
        /// </summary>
        private const string LASTPATHTAG = "LASTPATH";
        //action to perform when alphapad closes
        internal enum AlphaPadTargetType
        {
            /// <summary>
            /// Chosen in _launchAlphaPad and read in _alphaPad_Closing to decide whether the
            /// entered text creates a folder or renames the selected entry; _alphaPad_Closed resets
            /// it to unknown.
            /// </summary>
            NewFolder = 0,
            Rename,
            unknown,
        }
        
        /// <summary>
        /// Define at which action to perform with copy file
        /// during a paste action
        /// </summary>
        internal enum PasteAction
        {
            /// <summary>
            /// Set by the Copy and Move commands and read by Paste. With Unknown, which failures
            /// set, Paste performs neither operation even if an entry is still stored.
            /// </summary>
            Copy = 0,
            Move,
            Unknown
        }
        //reources manager
        private TpsResourceManager _tpsRM;
        //file manager
        private FileSystem _dclFileSystem;
        //Controller
        private Controller _dclController;
        //image containers
        private Image _listUpImage;
        private Image _detailsUpImage;
        /// <summary>
        /// The New Folder menu item swaps between these two images in UpdateNewFolderMenuAndPath to
        /// show whether it is enabled.
        /// </summary>
        private Image _newFolderEnabledImage;
        private Image _newFolderDisabledImage;

        //used to hold the last device or directory fileinfo object singe
        //if no files or directories were selected
        private DclFileInfoEx _prevTapInfo = null;
        //selected DclFileInfo
        private DclFileInfoEx _selFileInfo;
        //info abt copied file
        private DclFileInfoEx _copiedDclFileInfo;
        //the last selected item's index in the list
        private int _latestSelectedIndex = -1;
        //user settings
        private DRAVEVIO.Robotics.Tps.Settings.TpsFPSystemSettings _tpsFPSystemSettings;
        /// <summary>
        /// A null read grant makes the constructor show only an access-denied label, and Activate
        /// then skips all loading because the list view was never created.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Controller.Grant _grantREAD;
        /// <summary>
        /// A null write grant leads InitializeComponent either to attach the access-denied handler
        /// to the edit commands (command view level) or to leave the edit menus out entirely.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Controller.Grant _grantWRITE;
        //Determines the current action to perform when AlphaPad closes
        private AlphaPadTargetType _apadTargetType = AlphaPadTargetType.unknown;
        //determines the copy option
        private PasteAction _pasteAction = PasteAction.Unknown;
        /// <summary>
        /// Read from the "UASViewLevel" setting and compared with the name of UASCommandViewLevel
        /// to decide how the menus look without write access.
        /// </summary>
        private string _uasViewLevel = string.Empty;
        //info viewer for .pg, .prg and .mod files
        private FileInfoViewer _fileInfoViewer;
        /// <summary>
        /// Prefix of the path label. The constructor replaces it from resources, and its length
        /// also enters the split position computed in _updateCurrentPathString.
        /// </summary>
        private string _pathColon = "Path: ";
        private string _strFile = "File";
        private string _strFolder = "Folder";
        /// <summary>
        /// Prefix put before the name when an entry is pasted into the directory it came from, so a
        /// file "prog.mod" becomes "Copy of prog.mod".
        /// </summary>
        private string _copyName = "Copy of ";
        
        // Defines the top N visible item, others item will be hidden, and the scroll bar appears.
        private const int _maxVisibleListViewItems = 7;

        /// <summary>
        /// File Explorer Constructor
        /// </summary>
        public TpsViewFileExplorer()
        {
            // Order matters here: _LoadImages must run before InitializeComponent, which gives
            // _imageList to the list view, and _initListView needs the list view, path label and
            // menu items to exist because navigation updates all of them.
            try
            {
                _tpsRM = new TpsResourceManager();
                _dclFileSystem = new FileSystem();
                _dclController = new Controller();
                _tpsFPSystemSettings = new TpsFPSystemSettings(string.Empty);

                //Load formatting strings
                _pathColon = _tpsRM.GetString("VIEWEXP_TXT_PATHCOLON");
                _strFile = _tpsRM.GetString("VIEWEXP_TXT_FIVFILE");
                _strFolder = _tpsRM.GetString("COMMON_TXT_FDLGFOLDERTYPE");

                // A null result from CheckUASRights is treated as the right being absent; the read
                // grant picks the branch below and the write grant is used later by
                // InitializeComponent.
                _grantREAD = _dclController.CheckUASRights("UAS_FTP_READ");
                _grantWRITE = _dclController.CheckUASRights("UAS_FTP_WRITE");

                _uasViewLevel = _tpsFPSystemSettings.GetProperty("UASViewLevel", "level");

                // Without read access no list, menus or images are built, only a label with the
                // denial message; every later method that touches the list must therefore be
                // guarded, as Activate is.
                if (_grantREAD == null)
                {
                    this.Text = _tpsRM.GetString("VIEWEXP_TXT_FPEXPLORER");
                    this.Icon = _tpsRM.GetImage("TpsOpenSaveOpenFolder24x24.gif");

                    _pathLbl = new Label();
                    _pathLbl.Font = TpsFont.Font14;
                    _pathLbl.Location = new Point(10, 40);
                    _pathLbl.Size = new Size(600, 400);
                    _pathLbl.Text = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
                    this.MainPanel.Controls.Add(_pathLbl);
                }
                else
                {
                    _LoadImages();
                    InitializeComponent();
                    _DRAVEVIONameInitialize();
                    _initListView();
                    // Calling the view-button handler with _detailsImage as sender selects Details
                    // view; any sender other than _listImage gives Details.
                    _viewInListViewChange_Click(_detailsImage, null);
                }
                // The control name is set in both branches, so the view is identifiable even when
                // access is denied.
                this.Name = "TPFileExplorer";
            } 
            catch (GeneralException ce) 
            {
                ExceptionHelp.ReThrowException(this, "TpsViewFileExplorer", ce); 
            }
            catch (Exception ex) 
            {
                ExceptionHelp.GenerateException(this, "TpsViewFileExplorer", ex); 
            }
        }

        /// <summary>
        /// disposes the object
        /// </summary>
		protected override void Dispose(bool disposing)
		{
            // The IsDisposed guard makes a second call do nothing, including skipping
            // base.Dispose. Each member is nulled after disposal so event handlers that fire late
            // see null rather than a disposed object. The image list only has its images cleared
            // before the reference is dropped.
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_dclController != null)
                        {
                            _dclController.Dispose();
                        }
                        _dclController = null;
                        
                        if (_topPnl != null)
                        {
                            _topPnl.Dispose();
                        }
                        _topPnl = null;

                        if (_listView != null)
                        {
                            _listView.Dispose();
                        }
                        _listView = null;
                        //dispose DCL FileSystem
                        if (_dclFileSystem != null)
                        {
                            _dclFileSystem.Dispose();
                        }
                        _dclFileSystem = null;

						if (_fileInfoViewer != null) 
						{
							_fileInfoViewer.Dispose();
						}
						_fileInfoViewer = null;

                        if (_imageList != null)
                        {
                           	_imageList.Images.Clear();
                        }
                        _imageList = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex) 
            {
                // Errors during disposal are passed on with the extra false argument rather than
                // through the usual overload.
                ExceptionHelp.GenerateException(this, "Dispose", ex, false); 
            }
		}

        /// <summary>
        /// cancel item click event handler
        /// </summary>
        protected override void CancelItem_Click(object sender, EventArgs e)
		{
			// InitializeComponent labels this item as Refresh. If the first list item carries a
			// StorageDeviceInfo the device list is rebuilt; otherwise the current directory is
			// read again and the menu states are recomputed from whatever selection remains.
			try 
			{
                // jump to root level in TPU.
                if (_listView.Items.Count > 0)
                {
                    if (_listView.Items[0].Tag is StorageDeviceInfo)
                    {
                        _listDevices();
                    }
                    else
                    {
                        _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                        _updateMenuCmdBarItems(false);
                    }
                }
                else
                {
			        // An empty list can be an empty directory or a path that no longer exists, so
			        // the current directory is read again rather than the device list.
			        _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                    _updateMenuCmdBarItems(false);
                }
			} 
			catch (Exception ex) 
			{
                ExceptionHelp.TraceHandledSystemExceptions(this, "CancelItem_Click", ex, new string[] { "Refresh" });
			}
        }

        /// <summary>
        /// ListView ItemClick handler
        /// </summary>
        void _listView_ItemClick(object sender, EventArgs e)
        {
            // Wired to the list view's ItemActivate event in InitializeComponent.
            try
            {
                //get the selected item from the ListView
                object tag = ((ListView)sender).SelectedItem.Tag;
                //get the selected item's current index
                _latestSelectedIndex = ((ListView)sender).SelectedItem.Index;

                // Passed to _updateMenuCmdBarItems as its disableAll flag. It stays true after
                // opening a directory or a device, because the list is rebuilt and the per-item
                // commands must not act on a vanished selection.
                bool updateMenuEnabledOnly = true;

                if (tag is DclFileInfoEx)
                {
                    DclFileInfoEx fi = (DclFileInfoEx)tag;

                    if (fi.Type == FileType.Directory)
                    {
                        // A directory opens only on the second activation of the same
                        // DclFileInfoEx (compared with ==). The first stores it in _prevTapInfo
                        // and leaves it selected so it can be copied or renamed. Activating a file
                        // in between does not reset _prevTapInfo, so dir A, a file, then dir A
                        // again opens A. The path is built as Path + Name + "/", for example
                        // "/d/x/" and "sub" give "/d/x/sub/".
                        if ((_prevTapInfo == fi) && (_prevTapInfo != null))
                        {
                            // tapped directory twice
                            this._TraverseDirectory(fi.Path + fi.Name + "/");
                            _prevTapInfo = null;
                        }
                        else
                        {
                            _prevTapInfo = fi;
                            updateMenuEnabledOnly = false;
                        }
                    }
                    else
                    {
                        // A file only becomes the selection; the commands are enabled for it.
                        updateMenuEnabledOnly = false;
                    }
                }
                else if (tag is StorageDeviceInfo)
                {
                    // A device opens on a single activation, with its name used as the directory
                    // path, and any pending directory tap is forgotten.
                    _prevTapInfo = null;
                    StorageDeviceInfo devInfo = (StorageDeviceInfo)tag;
                    _TraverseDirectory(devInfo.Name);
                }

                _updateMenuCmdBarItems(updateMenuEnabledOnly);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_listView_ItemClick", ex);
            }
        }

        /// <summary>
        /// Selecting between List View and Detail view
        /// </summary>
        private void _viewInListViewChange_Click(object sender, EventArgs e)
        {
            try
            {
                // Comparing the sender with _listImage is the only test, so any other sender,
                // including the constructor's direct call, yields Details.
                if (sender.Equals(_listImage))
                {
                    _listView.View = View.List;
                }
                else
                {
                    _listView.View = View.Details;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_viewInListViewChange_Click", ex);
            }
        }

		/// <summary>
        /// Copy the selection within the list view
		/// </summary>
		private void _copyMenuItem_Click(object sender, EventArgs e) 
		{
			try 
			{
                // Clearing first means a failing cast or missing selection leaves no stale entry
                // behind. No file is touched here; the entry and the Copy action are only used
                // when Paste runs, and the stored entry is what enables Paste.
                _copiedDclFileInfo = null;
                _copiedDclFileInfo = (DclFileInfoEx)_listView.SelectedItem.Tag;
                _pasteAction = PasteAction.Copy;
                _updateMenuCmdBarItems(false);
			} 
            catch (Exception ex) 
			{
                _pasteAction = PasteAction.Unknown;
                ExceptionHelp.TraceHandledSystemExceptions(this, "_copyMenuItem_Click", ex);
            }
        }

        /// <summary>
        /// Move the file
        /// </summary>
        private void _moveMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Same as Copy but with the Move action; the source is removed or renamed only
                // when Paste runs, so the user can still change their mind by copying something
                // else.
                _copiedDclFileInfo = null;
                _copiedDclFileInfo = (DclFileInfoEx)_listView.SelectedItem.Tag;
                _pasteAction = PasteAction.Move;
                _updateMenuCmdBarItems(false);
            }
            catch (Exception ex)
            {
                _pasteAction = PasteAction.Unknown;
                ExceptionHelp.TraceHandledSystemExceptions(this, "_moveMenuItem_Click", ex);
            }
        }

		/// <summary>
        /// paste within the list view
		/// </summary>
		private void _pasteMenuItem_Click(object sender, EventArgs e) 
		{
			try 
			{
                // Nothing is pasted until Copy or Move has stored an entry.
                if (_copiedDclFileInfo != null)
                {
                    // A directory must not be pasted into itself or below itself. Both paths get a
                    // trailing "/" so that "/d/a" does not match "/d/ab". Example: source "/d/a/"
                    // (length 5) and destination "/d/a/b/" (length 7): the first 5 characters of
                    // the destination equal the source, so the paste is refused. Destination "/d/"
                    // is shorter than the source and is allowed.
                    if (_copiedDclFileInfo.Type == FileType.Directory)
                    {
                        string src = _copiedDclFileInfo.FullName;
                        string dst = _dclFileSystem.CurrentDirectory;
                        if (!src.EndsWith("/"))
                        {
                            src += "/";
                        }
                        if (!dst.EndsWith("/"))
                        {
                            dst += "/";
                        }

                        // The comparison uses String.Compare with its default options and matches
                        // the source against the leading part of the destination.
                        if ((dst.Length >= src.Length) && (String.Compare(src, dst.Substring(0, src.Length)) == 0))
                        {
                            //show dialog stating that the destination directory equals the source directory
                            string caption = _tpsRM.GetString("COMMON_TXT_FDLGERRORCAP");
                            string msg = string.Format("{0}\n\n{1}", _tpsRM.GetString("COMMON_TXT_FDLGOPERATIONERROR"), _tpsRM.GetString("VIEWEXP_TXT_DESTSOURCESAME"));
                            _showErrorDialog(msg, caption);
                            return;
                        }
                    }

                    // For a move the name clash is checked here because _MoveFileOrDirectory does
                    // not ask; a Yes answer goes to _OnOverwriteExistingCopyAnswer, which removes
                    // the existing target and then moves.
                    if (_pasteAction == PasteAction.Move)
                    {
                        if (_dclFileSystem.FileInfoExist(_dclFileSystem.CurrentDirectory, _copiedDclFileInfo.Name))
                        {
                            string msg = string.Empty;
                            string msgCaption = string.Empty;
                            if (_copiedDclFileInfo.Type == FileType.Directory)
                            {
                                msg = string.Format(_tpsRM.GetString("VIEWEXP_TXT_OVERWRDIRMSG"), _copiedDclFileInfo.Name);
                                msgCaption = _tpsRM.GetString("VIEWEXP_TXT_OVERWRDIRCAP");
                            }
                            else
                            {
                                msg = string.Format(_tpsRM.GetString("VIEWEXP_TXT_OVERWRFILEMSG"), _copiedDclFileInfo.Name);
                                msgCaption = _tpsRM.GetString("VIEWEXP_TXT_OVERWRFILECAP");
                            }
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this._OnOverwriteExistingCopyAnswer), msg, msgCaption, MessageBoxIcon.Question, MessageBoxButtons.YesNo);
                        }
                        else
                        {
                            _MoveFileOrDirectory();
                        }
                    }
                    else if (_pasteAction == PasteAction.Copy)
                    {
                        //Copy file
                        if (_copiedDclFileInfo.Type == FileType.File)
                        {
                            // The copy helpers check for name clashes themselves, asking to
                            // overwrite or choosing a "Copy of" name.
                            _CopyFile();
                        }
                        //Copy directory
                        else if (_copiedDclFileInfo.Type == FileType.Directory)
                        {
                            _CopyDirectory();
                        }
                    }
                }
			}
            catch (GeneralException ce)
            {
                // Errors rethrown by the copy and move helpers arrive here as GeneralException;
                // the HResult is read as a ReturnCodeRobAPI code to pick a message, then the
                // exception is traced.
                string msg = string.Empty;
                string caption = string.Empty;
                this._getErrorMessage((ReturnCodeRobAPI)ce.HResult, out msg, out caption);
                _showErrorDialog(msg, caption);

                ExceptionHelp.TraceHandledSystemExceptions(this, "_pasteMenuItem_Click", ce);
            }
            catch (Exception ex) 
			{
                ExceptionHelp.TraceHandledSystemExceptions(this, "_pasteMenuItem_Click", ex);
			}
		}

        /// <summary>
        /// rename the file
        /// </summary>
        private void _renameMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // _selFileInfo must stay set until the pad closes, because _launchAlphaPad uses it
                // to prefill the name and _renameFile uses it as the source. Device entries are
                // not renamed.
                _selFileInfo = (DclFileInfoEx)_listView.SelectedItem.Tag;
                if (_selFileInfo.Type != FileType.Device)
                {
                    _launchAlphaPad(AlphaPadTargetType.Rename);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_renameMenuItem_Click", ex);
            }
        }

        /// <summary>
        /// handle access denied event
        /// </summary>
        private void _uasMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Attached instead of the edit handlers when write access is missing at the
                // command view level, so the commands stay visible but only show this warning.
                GTPUMessageBox.Show(this,
                                    null,
                                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                                    _tpsRM.GetString("COMMON_TXT_FDLGWARNINGTITLE"),
                                    MessageBoxIcon.Warning,
                                    MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_uasMenuItem_Click", ex);
            }
        }

        /// <summary>
        /// deletes the file or directory from the filesystem
        /// </summary>
        private void _deleteMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The warning text depends on the type; for any other type it stays empty. The
                // deletion itself runs in _OnDeleteAnswer after the user answers, which reads
                // _selFileInfo, so this field must not change while the question is open.
                _selFileInfo = (DclFileInfoEx)_listView.SelectedItem.Tag;
                string msg = string.Empty;
                if (_selFileInfo.Type == FileType.Directory)
                {
                    msg = string.Format(_tpsRM.GetString("COMMON_TXT_FDLGDELETEDIRWARNING"), _selFileInfo.Name);
                }
                else if (_selFileInfo.Type == FileType.File)
                {
                    msg = string.Format(_tpsRM.GetString("COMMON_TXT_FDLGDELETEWARNING"), _selFileInfo.Name);
                }
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(this._OnDeleteAnswer), msg, _tpsRM.GetString("COMMON_TXT_FDLGWARNINGTITLE"), MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_deleteMenuItem_Click", ex);
            }
        }

        /// <summary>
        /// views properties of a file
        /// </summary>
        private void _propertiesMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
				// Only one property viewer exists at a time: an earlier one is disposed before a
				// new one is created for the selected entry, and its Closed handler disposes and
				// clears it again.
				if (_fileInfoViewer != null) 
				{
					_fileInfoViewer.Dispose();
				}
				if (_listView.SelectedItem != null) 
				{
					_fileInfoViewer = new FileInfoViewer((DclFileInfoEx)_listView.SelectedItem.Tag);
					_fileInfoViewer.Closed += new EventHandler(_fileInfoViewer_Closed);
					_fileInfoViewer.ShowMe(this);
				}
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_propertiesMenuItem_Click", ex);
            }
        }

		/// <summary>
		/// handles the file information viewer close event
		/// </summary>
		private void _fileInfoViewer_Closed(object sender, EventArgs e) 
		{
			try 
			{
				// The null check covers the case where this handler runs after the viewer has
				// already been replaced or disposed.
				if (_fileInfoViewer != null) 
				{
					_fileInfoViewer.Dispose();
					_fileInfoViewer = null;
				}
			} 
            catch (Exception ex) 
			{
                ExceptionHelp.HandleException(this, "_fileInfoViewer_Closed", ex);
            }
		}

		/// <summary>
		/// Delete existing file or directory with the same name
		/// on OverWrite Delete dialog results.
		/// </summary>
		private void _OnDeleteAnswer(object sender, MessageBoxEventArgs me)
		{
            try
            {
                // Only Yes acts; No leaves the file system and the stored copy entry untouched.
                if (me.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    //If the deleted object is the copied
                    if (_copiedDclFileInfo != null)
                    {
                        if (_selFileInfo.FullName == _copiedDclFileInfo.FullName)
                        {
                            _copiedDclFileInfo = null;
                        }
                    }

                    // The full path is built as Path + Name; for directories RemoveDirectory is
                    // used and for files RemoveFile.
                    if (_selFileInfo.Type == FileType.Directory)
                    {
                        _dclFileSystem.RemoveDirectory(_selFileInfo.Path + _selFileInfo.Name);
                    }
					//If file
                    else if (_selFileInfo.Type == FileType.File)
                    {
                        _dclFileSystem.RemoveFile(_selFileInfo.Path + _selFileInfo.Name);
                    }

                    //Refresh
					_TraverseDirectory(_dclFileSystem.CurrentDirectory);
					// After the refresh the list holds new objects, so the old selection is
					// cleared and the per-item commands disabled.
					_selFileInfo = null;
					_updateMenuCmdBarItems(true);

					//select the latest selected item.
					if (_latestSelectedIndex != -1 && _latestSelectedIndex != 0)
					{
						//if last item;
						if (_listView.Items.Count <= _latestSelectedIndex)
						{
							_latestSelectedIndex--;
						}

						_listView.EnsureVisible(_latestSelectedIndex);
						_latestSelectedIndex = -1;
					}
                }
            }
            catch (GeneralException ce)
            {
                string errMessage = string.Empty;
                string caption = string.Empty;
                // Two codes get type-specific texts under the delete caption: CantRemoveDir and
                // PathNotFound. Any other code is mapped by _getErrorMessage, which also replaces
                // the caption. An empty message, as for an entry that is neither file nor
                // directory, is only traced.
                ReturnCodeRobAPI err = (ReturnCodeRobAPI)ce.HResult;
                caption = _tpsRM.GetString("VIEWEXP_TXT_ERRDELCAPT");
                if (err == ReturnCodeRobAPI.RuntimemgrCantRemoveDir)
                {
                    if (_selFileInfo.Type == FileType.Directory)
                    {
                        errMessage = _tpsRM.GetString("VIEWEXP_TXT_ERRDELDIR");
                    }
                    else if (_selFileInfo.Type == FileType.File)
                    {
                        errMessage = _tpsRM.GetString("VIEWEXP_TXT_ERRDELFILE");
                    }

                }
                else if (err == ReturnCodeRobAPI.RuntimemgrPathNotFound)
                {
                    if (_selFileInfo.Type == FileType.Directory)
                    {
                        errMessage = _tpsRM.GetString("VIEWEXP_TXT_ERRDELDIRLOST");
                    }
                    else if (_selFileInfo.Type == FileType.File)
                    {
                        errMessage = _tpsRM.GetString("VIEWEXP_TXT_ERRDELFILELOST");
                    }
                }
                else
                {
                    _getErrorMessage(err, out errMessage, out caption);
                }

                if (errMessage != string.Empty)
                {
                    _showErrorDialog(errMessage, caption);
                }
                else
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "_OnDeleteAnswer", ce);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnDeleteAnswer", ex);
            }
            finally
            {
                // The wait cursor set on Yes is restored here for every outcome, including errors.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
		}

        /// <summary>
        /// create a new folder
        /// </summary>
        private void _newFolderItem_Click(object sender, EventArgs e)
        {
            try
            {
                _launchAlphaPad(AlphaPadTargetType.NewFolder);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_newFolderItem_Click", ex);
            }
        }

        /// <summary>
        /// Menu option to navigate up one level
        /// </summary>
        private void _upOneLevelItem_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty result from MoveUp is taken to mean there is no parent left, so the
                // device list is shown instead of a directory.
                if (_dclFileSystem.MoveUp() != string.Empty)
                {
                    _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                    _updateMenuCmdBarItems(true);
                }
                else
                {
                    _listDevices();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_upOneLevelItem_Click", ex);
            }
        }

        /// <summary>
        /// handles the alpha pad closing event
        /// </summary>
        private void _alphaPad_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Only OK triggers work; any other result closes the pad without action. An
                // invalid name sets e.Cancel, which keeps the pad open for correction and shows
                // the invalid-name message. The trimmed text is validated, while the empty test
                // uses the untrimmed text.
                AlphaPad apad = (AlphaPad)sender;
                if (apad.DialogResult == DialogResult.OK)
                {
                    if (!_directoryNameOk(apad.SelectedText.Trim()) || apad.SelectedText == string.Empty)
                    {
                        e.Cancel = true;
                        string msg = _tpsRM.GetString("VIEWEXP_TXT_INVNAME");
                        string caption = _tpsRM.GetString("VIEWEXP_TXT_INVNAMECAPT");
                        _showErrorDialog(msg, caption);
                    }
                    else
                    {
                        try
                        {
                            // The target type chosen in _launchAlphaPad decides the operation;
                            // both receive the trimmed name.
                            switch (_apadTargetType)
                            {
                                case AlphaPadTargetType.NewFolder:
                                    _createDirectory(apad.SelectedText.Trim());
                                    break;
                                case AlphaPadTargetType.Rename:
                                    _renameFile(apad.SelectedText.Trim());
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (GeneralException ce)
                        {
                            // A failed operation also keeps the pad open so the user can enter
                            // another name.
                            e.Cancel = true;
                            string errMessage = string.Empty;
                            string errCaption = string.Empty;
                            // For a rename, a PathNotFound code with an entry of the new name
                            // already in the same folder is reported as "file exists" rather than
                            // as a generic error.
                            if (_apadTargetType == AlphaPadTargetType.Rename && ce.HResult == (int)ReturnCodeRobAPI.RuntimemgrPathNotFound)
                            {
                                if (_dclFileSystem.FileInfoExist(_selFileInfo.Path, apad.SelectedText.Trim()))
                                {
                                    errMessage = _tpsRM.GetString("VIEWEXP_TXT_FILEEXIST");
                                    errCaption = _tpsRM.GetString("VIEWEXP_TXT_FILEEXISTCAPT");
                                }
                                else
                                {
                                    _getErrorMessage((ReturnCodeRobAPI)ce.HResult, out errMessage, out errCaption);
                                }
                            }
                            else
                            {
                                _getErrorMessage((ReturnCodeRobAPI)ce.HResult, out errMessage, out errCaption);
                            }
                            _showErrorDialog(errMessage, errCaption);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_alphaPad_Closing", ex);
            }
        }

        /// <summary>
        /// handles the alpha pad closed event 
        /// </summary>
        private void _alphaPad_Closed(object sender, EventArgs e)
        {
            try
            {
                AlphaPad apad = (AlphaPad)sender;
                // Closing has already run by the time this fires, so resetting the target type
                // here does not affect validation; the pad is disposed because each launch creates
                // a new one.
                _apadTargetType = AlphaPadTargetType.unknown;
                apad.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_alphaPad_Closed", ex);
            }
        }
		
		/// <summary>
		/// Overwrite existing file or directory with the same name
		/// on OverWrite Existing Copy dialog results(Yes!). Deletes the original existing file or directory and calls again
		/// the paste item to copy the new file to the destination.  
		/// </summary>
		private void _OnOverwriteExistingCopyAnswer(object sender, MessageBoxEventArgs me)
		{
			try 
			{
				// No leaves everything as it was, including the stored entry and action, so the
				// user can paste elsewhere.
				if (me.DialogResult == DialogResult.Yes) 
				{
					//Since the user is copying a directory into the same directory
					//a new copied directory name "Copy of 'Dir name'" already exists.
					if (_copiedDclFileInfo.Path == _dclFileSystem.CurrentDirectory)
					{
						return;
					}

                    //delete the existing file or directory
                    if (_copiedDclFileInfo.Type == FileType.Directory)
                    {
                        _dclFileSystem.RemoveDirectory(_dclFileSystem.CurrentDirectory + _copiedDclFileInfo.Name);
                    }
                    else
                    {
                        _dclFileSystem.RemoveFile(_dclFileSystem.CurrentDirectory + _copiedDclFileInfo.Name);
                    }

                    // With the target gone, the operation is run again; the copy helpers then
                    // normally find no clash and copy under the plain name without asking.
                    if (_pasteAction == PasteAction.Move)
					{
                        _MoveFileOrDirectory();
                    }
					//Copy file
					else if (_copiedDclFileInfo.Type == FileType.File)
					{
                        _CopyFile();
                    }
					//Copy directory
					else if (_copiedDclFileInfo.Type == FileType.Directory)
					{
                        _CopyDirectory();
                    }
					//Refresh
					_TraverseDirectory(_dclFileSystem.CurrentDirectory);
					// The list is rebuilt from disk and the menu states recomputed from the new
					// selection.
					_updateMenuCmdBarItems(false);
				}
			} 
            catch (GeneralException ce) 
			{
				string errMsg = string.Empty;
                string errCaption = string.Empty;
                _getErrorMessage((ReturnCodeRobAPI)ce.HResult, out errMsg, out errCaption);
                _showErrorDialog(errMsg, errCaption);

				ExceptionHelp.TraceHandledSystemExceptions(this, "_OnOverwriteExistingCopyAnswer", ce);
			}
            catch (Exception ex) 
			{
                // Errors other than GeneralException get the generic error dialog before being
                // traced.
                _showErrorDialog();
                ExceptionHelp.TraceHandledSystemExceptions(this, "_OnOverwriteExistingCopyAnswer", ex);
			}
		}

		/// <summary>
		/// whether the network device is the Device
		/// in the file system
		/// </summary>
		/// <param name="source"> Copied File </param>
		/// <param name="dest"> Destination file </param>
		private bool SameDevice(string source, string dest)
		{
			// Compares only the first path segment of both paths. Splitting "/d/x/f" on "/" gives
			// "", "d", "x", "f"; the leading empty part is skipped, so "d" is compared with the
			// destination's first segment. A path without a leading "/" uses its first part
			// directly.
			bool equal = false;
			try 
			{
				string[] src = source.Split("/".ToCharArray());
				string[] dst = dest.Split("/".ToCharArray());

				int srcCnt = 0;
				int dstCnt = 0;
				// Look for the beginning of the string after first
				// "/".
				if (src[srcCnt] == string.Empty) 
				{
					srcCnt++;
				}
				if (dst[dstCnt] == string.Empty) 
				{
					dstCnt++;
				}

				//Compare first directories.
				equal = (src[srcCnt] == dst[dstCnt]);
			} 
            catch (GeneralException ce) 
			{
				ExceptionHelp.ReThrowException(this, "SameDevice", ce);
			}
            catch (Exception ex) 
			{
                ExceptionHelp.GenerateException(this, "SameDevice", ex);
            }
			return equal;
		}
		
		/// <summary>
		/// Move file or directory
		/// </summary>
		private void _MoveFileOrDirectory()
		{
			try 
			{
				//if in same device, just move it to destination
				if (SameDevice(_copiedDclFileInfo.FullName, _dclFileSystem.CurrentDirectory + _copiedDclFileInfo.Name))
				{
					// Within one device a move is a rename of the full path to current directory +
					// name; across devices it is a copy followed by removal of the source, and the
					// removal runs only after the copy call returns.
					_dclFileSystem.RenameFile(_copiedDclFileInfo.FullName, _dclFileSystem.CurrentDirectory + _copiedDclFileInfo.Name);
                }
                else
				{
					//Copy directory
					if (_copiedDclFileInfo.Type == FileType.Directory)
					{
						_CopyDirectory();
						_dclFileSystem.RemoveDirectory(_copiedDclFileInfo.FullName);
					}
					//Copy file
					else
					{
						_CopyFile();
						_dclFileSystem.RemoveFile(_copiedDclFileInfo.FullName);
                    }
				}
                
				//Refresh
				_TraverseDirectory(_dclFileSystem.CurrentDirectory);

                //the _TraverseDirectory() method has created new DclFileInfoEx objects, 
                //pointed by the ListView items. Instead of fiddling with the right ItemIndex,
                //we have to search for the right object in the list view item
                //store item name
                string itemName = _copiedDclFileInfo.Name;

                //deselect the copied item
				_copiedDclFileInfo = null;

                //search for the right list view item
                foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem in _listView.Items)
                {
                    // The refresh created new DclFileInfoEx objects, so the moved entry is found
                    // again by its name. It becomes the stored entry and the selection, which
                    // keeps Paste enabled for it.
                    if (lvItem.Text == itemName)
                    {
				        _copiedDclFileInfo = (DclFileInfoEx)lvItem.Tag;

                        _listView.SelectedIndex = lvItem.Index;
                        _listView.EnsureVisible(lvItem.Index);
                        break;
                    }
                }

                // if not found, deactivate the copy
                if (_copiedDclFileInfo == null)
                {
                    // If the moved entry is not in the refreshed list, the paste action is cleared
                    // so Paste does nothing further.
                    _pasteAction = PasteAction.Unknown;
                }
                _updateMenuCmdBarItems(false);
            }
			catch (GeneralException ce) 
			{
				// On failure the stored entry and the action are cleared before the exception is
				// passed on, so a later Paste cannot repeat a half-finished move.
				_copiedDclFileInfo = null;
                _pasteAction = PasteAction.Unknown;
				ExceptionHelp.ReThrowException(this, "_MoveFileOrDirectory", ce);
			}
            catch (Exception ex) 
			{
				_copiedDclFileInfo = null;
                _pasteAction = PasteAction.Unknown;
				ExceptionHelp.GenerateException(this, "_MoveFileOrDirectory", ex);
			}
		}

		/// <summary>
		/// copies the directory to the destination
		/// </summary>
		private void _CopyDirectory()
		{
			try 
			{
				// The destination is the current directory, with a "/" added only when neither it
				// ends with one nor the name starts with one; for example "/d/x" and "sub" give
				// "/d/x/sub".
				string copiedDirName = string.Empty;
				StringBuilder fullNameBuilder = new StringBuilder(_dclFileSystem.CurrentDirectory);
				if (!fullNameBuilder.ToString().ToString().EndsWith("/") &&  !_copiedDclFileInfo.Name.StartsWith("/"))
				{
                    fullNameBuilder.Append("/");
				}

				//The directory already exist in current path. Ask user to overwrite
				if (_dclFileSystem.FileInfoExist(_dclFileSystem.CurrentDirectory, _copiedDclFileInfo.Name))
				{
					//If Not same path - ask if user wants to overWrite existing file.
					if(_dclFileSystem.CurrentDirectory != _copiedDclFileInfo.Path)
					{
                        // A directory of the same name exists elsewhere than the source's folder:
                        // the user is asked, and this method returns; a Yes answer continues in
                        // _OnOverwriteExistingCopyAnswer.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this._OnOverwriteExistingCopyAnswer),
									        string.Format(_tpsRM.GetString("VIEWEXP_TXT_OVERWRDIRMSG"), _copiedDclFileInfo.Name), 
									        _tpsRM.GetString("VIEWEXP_TXT_OVERWRDIRCAP"), 
									        MessageBoxIcon.Question, MessageBoxButtons.YesNo);
						return;
					}
					else
					{
                        // Pasting into the source's own folder gives the copy the "Copy of "
                        // prefix, for example "Copy of sub".
                        copiedDirName = _copyName + _copiedDclFileInfo.Name;
                    }
				}
				else
				{
                    copiedDirName = _copiedDclFileInfo.Name;
				}
				fullNameBuilder.Append(copiedDirName);
                // The copy runs from the source's full path to the built destination, after which
                // the list is rebuilt and the menu states recomputed.
                _dclFileSystem.CopyDirectory(_copiedDclFileInfo.FullName, fullNameBuilder.ToString());
				//Refresh
				_TraverseDirectory(_dclFileSystem.CurrentDirectory);
				_updateMenuCmdBarItems(false);
			} 
			catch (GeneralException ce) 
			{
				// A failed copy clears the stored entry and the action before the exception is
				// passed on, so Paste is disabled afterwards.
				_copiedDclFileInfo = null;
                _pasteAction = PasteAction.Unknown;
				ExceptionHelp.ReThrowException(this, "_CopyDirectory", ce);
			}
            catch (Exception ex) 
            {
                ExceptionHelp.GenerateException(this, "_CopyDirectory", ex);
            }
		}
		
		/// <summary>
		/// copies the file to destination
		/// </summary>
		private void _CopyFile()
		{
			try 
			{
                // The destination path is built the same way as in _CopyDirectory: current
                // directory, a "/" only if neither side supplies one, then the chosen name.
                StringBuilder fullNameBuilder = new StringBuilder(_dclFileSystem.CurrentDirectory);
                if (!fullNameBuilder.ToString().ToString().EndsWith("/") && !_copiedDclFileInfo.Name.StartsWith("/"))
                {
                    fullNameBuilder.Append("/");
                }

				//The file already exist in current path. Ask user to overwrite
				if (_dclFileSystem.FileInfoExist(_dclFileSystem.CurrentDirectory, _copiedDclFileInfo.Name))
				{
					//If Not same path - ask if user wants to overwrite existing file.
					if(_copiedDclFileInfo.Path != _dclFileSystem.CurrentDirectory)
					{
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this._OnOverwriteExistingCopyAnswer),
											string.Format(_tpsRM.GetString("VIEWEXP_TXT_OVERWRFILEMSG"), _copiedDclFileInfo.Name), 
											_tpsRM.GetString("VIEWEXP_TXT_OVERWRFILECAP"), 
											MessageBoxIcon.Question, MessageBoxButtons.YesNo);
						return;
					}

					// Pasting into the source's own folder tries the "Copy of " name first and
					// adds a number only if that name is also taken.
					string copiedFileName = _copyName + _copiedDclFileInfo.Name;
					//If the 'copy of..' already exist add count number
					if(_dclFileSystem.FileInfoExist(_dclFileSystem.CurrentDirectory, copiedFileName))
					{
						// Numbering starts at 2 and counts up to the first free name. Example:
						// "Copy of prog.mod" exists, so the last dot splits it into "Copy of prog"
						// and ".mod"; "Copy of prog (2).mod" is tried, then "(3)" and so on.
						// Without a dot the extension is empty and the number ends the name.
						int count = 2;
						int indexOfDot = copiedFileName.LastIndexOf(".");
						if (indexOfDot == -1)
						{
							indexOfDot = copiedFileName.Length;
						}
						string fileName = copiedFileName.Substring(0, indexOfDot);
						string extension = copiedFileName.Substring(indexOfDot, copiedFileName.Length - indexOfDot);
						while (_dclFileSystem.FileInfoExist(_dclFileSystem.CurrentDirectory, fileName + " (" + count.ToString() + ")" + extension)) 
						{
							count++;
						}

                        fullNameBuilder.Append(fileName);
                        fullNameBuilder.Append(" (");
                        fullNameBuilder.Append(count.ToString());
                        fullNameBuilder.Append(")");
                        fullNameBuilder.Append(extension);
                    }
					else
					{
                        fullNameBuilder.Append(_copyName + _copiedDclFileInfo.Name);
                    }
				}
				else
				{
                    fullNameBuilder.Append(_copiedDclFileInfo.Name);
                }
				//Copy file
				_dclFileSystem.CopyFile(_copiedDclFileInfo.FullName, fullNameBuilder.ToString());

				//Refresh
				_TraverseDirectory(_dclFileSystem.CurrentDirectory);
				// The list is rebuilt after the copy and the menu states recomputed from the new
				// selection.
				_updateMenuCmdBarItems(false);
			} 
			catch (GeneralException ce) 
			{
				// On failure the stored entry and action are cleared before the exception is
				// passed on, as in _CopyDirectory.
				_copiedDclFileInfo = null;
                _pasteAction = PasteAction.Unknown;
				ExceptionHelp.ReThrowException(this, "_CopyFile", ce);
			}
            catch (Exception ex) 
			{
                ExceptionHelp.GenerateException(this, "_CopyFile", ex);
            }
		}

        /// <summary>
        /// create a new directory in the tpu
        /// </summary>
        /// <param name="dirName"> directory name</param>
        private void _createDirectory(string dirName)
        {
            try
            {
                // The new path is the current directory and the name joined without adding a
                // separator; the name has already passed _directoryNameOk in the pad's Closing
                // handler, which also receives any error rethrown here.
                _dclFileSystem.CreateDirectory(_dclFileSystem.CurrentDirectory + dirName);

                _TraverseDirectory(_dclFileSystem.CurrentDirectory);
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_createDirectory", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_createDirectory", ex);
            }
        }

        /// <summary>
        /// rename a file
        /// </summary>
        /// <param name="newFileName"> new file name</param>
        private void _renameFile(string newFileName)
        {
            try
            {
                //get the file name
                StringBuilder pathNameBuilder = new StringBuilder(_selFileInfo.Path);

                // The renamed entry stays in its own folder: its Path with a "/" ensured plus the
                // new name, so "/d/x/" and "b.mod" give "/d/x/b.mod", renamed from the old
                // FullName.
                if (!pathNameBuilder.ToString().ToString().EndsWith("/"))
                {
                    pathNameBuilder.Append("/");
                }

                pathNameBuilder.Append(newFileName);

                //rename file
                _dclFileSystem.RenameFile(_selFileInfo.FullName, pathNameBuilder.ToString());

                _TraverseDirectory(_dclFileSystem.CurrentDirectory);
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_renameFile", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_renameFile", ex);
            }
            // Cleared once the rename and refresh have run, so a later Rename or Delete must take
            // the selection again.
            _selFileInfo = null;
        }

        /// <summary>
        /// show error message box to user
        /// </summary>
        private void _showErrorDialog()
        {
            try
            {
                // Generic error box with fixed resource texts, used when no return code is
                // available.
                GTPUMessageBox.Show(this,
                                    null,
                                    _tpsRM.GetString("COMMON_TXT_FDLGOPERATIONERROR"), 
                                    _tpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE"), 
                                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_showErrorDialog", ex);
            }
        }

        /// <summary>
        /// display an error dialog 
        /// </summary>
        /// <param name="errorMessage"> The error message</param>
        /// <param name="caption"> The dialog caption</param>
        private void _showErrorDialog(string errorMessage, string caption)
        {
            try
            {
                // Shows the given text and caption with the error icon and an OK button; no answer
                // handler is attached.
                GTPUMessageBox.Show(this,
                                    null,
                                    errorMessage, 
                                    caption, 
                                    MessageBoxIcon.Hand, 
                                    MessageBoxButtons.OK);
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_showErrorDialog", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_showErrorDialog", ex);
            }
        }

        /// <summary>
        /// check a directory name for validity
        /// </summary>
        /// <param name="name"> The directory name to check</param>
        /// <returns>true if valid directory name</returns>
        private bool _directoryNameOk(string name)
        {
            // Used for both new folder names and renames. Rejects names that are blank, start or
            // end with ".", or contain "\" or any of : / * ? < > | and the double quote. Example:
            // "a.b" passes, ".x", "x." and "a:b" fail.
            try
            {
                //empty name - not valid
                if (name.Trim() == string.Empty)
                {
                    return false;
                }

                //must not begin with "."
                if (name.StartsWith("."))
                {
                    return false;
                }
                
                //must not end with "."
                if (name.EndsWith("."))
                {
                    return false;
                }

                //check for illegal "\"
                if (name.IndexOf('\\') != -1)
                {
                    return false;
                }

                //check for illegal characters
                Match match = Regex.Match(name, @"[:/\*\?<>\|\""]");

                // A failed Regex match has an empty Value, so a non-empty Value means a forbidden
                // character was found.
                if (match.Value != string.Empty)
                {
                    return false;
                }

                // assume that the name is valid and return true
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_directoryNameOk", ex);
            }
            // Reached only when an exception occurred during the checks, so the name counts as
            // invalid.
            return false;
        }

        /// <summary>
        /// launch the alpha pad with variant settings
        /// </summary>
        /// <param name="type"> the alpha pad target type</param>
        private void _launchAlphaPad(AlphaPadTargetType type)
        {
            try
            {
                // show alphapad
                if (type != AlphaPadTargetType.unknown)
                {
                    // Each launch creates a new pad that _alphaPad_Closed disposes; an unknown
                    // target type shows nothing and only writes a trace.
                    AlphaPad apad = new AlphaPad();
                    string strNewFolder = _tpsRM.GetString("COMMON_TXT_FDLGENTERFOLDERNAME");
                    apad.Enabled = true;
                    // Stored before the pad is shown because its Closing handler reads this field
                    // to choose the operation.
                    _apadTargetType = type;

                    switch (_apadTargetType)
                    {
                        case AlphaPadTargetType.NewFolder:
                            // The prompt resource replaces the pad's title only when it is not
                            // blank; the text starts empty so the user types a fresh folder name.
                            if (strNewFolder.Trim() != string.Empty)
                            {
                                apad.Text = strNewFolder;
                            }
                            apad.SelectedText = string.Empty;
                            break;
                        case AlphaPadTargetType.Rename:
                            // A rename shows the current name in the title and prefills it as the
                            // text; it relies on _selFileInfo having been set by the Rename
                            // command.
                            apad.Text = _tpsRM.GetString("COMMON_TXT_FDLGCMDRENAME") + " " + _selFileInfo.Name;
                            apad.SelectedText = _selFileInfo.Name;
                            break;
                        default:
                            NetTrace.Write("[TpsViewFileExplorer] Launch Alphapad failed: could not determine AlphaPadTargetType.\n");
                            break;
                    }


                    // Closing validates and performs the operation, possibly cancelling the close;
                    // Closed resets the target type and disposes the pad.
                    apad.Closing += new CancelEventHandler(_alphaPad_Closing);
                    apad.Closed += new System.EventHandler(_alphaPad_Closed);
                    apad.ShowMe(this);
                }
                else
                {
                    NetTrace.Write("[TpsViewFileExplorer] Launch Alphapad failed: AlphaPadTargetType = unknown\n");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_launchAlphaPad", ex);
            }
        }

		/// <summary>
		/// fill list view with device names
		/// </summary>
		private void _listDevices()
		{
			try 
			{
                // When the controller reports no devices the list and settings are left exactly as
                // they were.
                List<StorageDeviceInfo> devInfo = _dclController.GetStorageDevices();

				if (devInfo.Count > 0)
				{
					// Layout is suspended while the list is cleared and refilled and resumed after
					// sorting.
					_listView.SuspendLayout();
					
					//empty list
					_listView.Items.Clear();
					
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem;
                    foreach (StorageDeviceInfo sInfo in devInfo)
                    {
                        lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(sInfo.Name);
                        lvItem.ImageIndex = _getDeviceImageIndex(sInfo);
                        lvItem.SubItems.Add(_getDeviceText(sInfo));
                        lvItem.Tag = sInfo;
                        // Unavailable devices are listed but disabled, with the disabled icon
                        // picked by _getDeviceImageIndex.
                        lvItem.Enabled = sInfo.Enabled;
                        _listView.Items.Add(lvItem);
                    }

					// Items are sorted after adding, so the order does not depend on the order the
					// controller returns.
					_listView.Sort();
					_listView.ResumeLayout();

					//update menu items
					_updateMenuCmdBarItems(true);
					// At device level the path label is hidden and New Folder disabled, and
					// "StoDev" is stored so the next activation or start shows devices again.
					this.UpdateNewFolderMenuAndPath(false);
					_tpsFPSystemSettings.SetProperty(this.GetType().ToString(), LASTPATHTAG, "StoDev");
				}
			} 
			catch (GeneralException ce) 
			{
				ExceptionHelp.ReThrowException(this, "_listDevices", ce);
			}
            catch (Exception ex) 
			{
                ExceptionHelp.GenerateException(this, "_listDevices", ex);
            }
        }

        /// <summary>
        /// determine the image index of passed in StorageDeviceInfo
        /// </summary>
        /// <param name="devInfo"> The StorageDeviceInfo object</param>
        /// <returns>the image index</returns>
        private int _getDeviceImageIndex(StorageDeviceInfo devInfo)
        {
            // Indices follow the order in _LoadImages. Enabled: HD and RD give 10 (local), Network
            // 11 (mounted), Removable and WinXPsystem 9 (floppy1). Disabled: 14, 15 and 13
            // respectively. Any other type gives 15, also the value returned when an exception
            // occurs.
            int imageIndex = 15; // unknown
            try
            {
                // enabled
                if (devInfo.Enabled)
                {
                    //depending on mounted type icon gets selected
                    switch (devInfo.Type)
                    {
                        case StorageDeviceType.HD:
                        case StorageDeviceType.RD:
                            imageIndex = 10;
                            break;
                        case StorageDeviceType.Network:
                            imageIndex = 11;
                            break;
                        case StorageDeviceType.Removable:
                        case StorageDeviceType.WinXPsystem:
                            imageIndex = 9;
                            break;
                        default:
                            imageIndex = 15;
                            break;
                    }
                }
                // disabled
                else
                {
                    //depending on mounted type icon gets selected
                    switch (devInfo.Type)
                    {
                        case StorageDeviceType.HD:
                        case StorageDeviceType.RD:
                            imageIndex = 14;
                            break;
                        case StorageDeviceType.Network:
                            imageIndex = 15;
                            break;
                        case StorageDeviceType.Removable:
                        case StorageDeviceType.WinXPsystem:
                            imageIndex = 13;
                            break;
                        default:
                            imageIndex = 15;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getDeviceImageIndex", ex);
            }
            return imageIndex;
        }

        /// <summary>
        /// determine the type text of passed in StorageDeviceInfo
        /// </summary>
        /// <param name="devInfo"> The StorageDeviceInfo object</param>
        /// <returns>the device type text</returns>
        private string _getDeviceText(StorageDeviceInfo devInfo)
        {
            // The unknown text is loaded first so it is also what comes back if reading the device
            // type throws.
            string name = _tpsRM.GetString("COMMON_TXT_DEVUNKNOWN"); 
            try
            {
                //depending on mounted type text gets selected
                switch (devInfo.Type)
                {
                    case StorageDeviceType.HD:
                    case StorageDeviceType.RD:
                        {
                            name = _tpsRM.GetString("COMMON_TXT_HARDDRIVE");
                        } 
                        break;
                    case StorageDeviceType.Network:
                        {
                            name = _tpsRM.GetString("COMMON_TXT_NETWORKDRIVE");
                        }
                        break;
                    case StorageDeviceType.Removable:
                    case StorageDeviceType.WinXPsystem:
                        {
                            name = _tpsRM.GetString("COMMON_TXT_REMOVABLE");
                        }
                        break;
                    default:
                        name = _tpsRM.GetString("COMMON_TXT_DEVUNKNOWN"); 
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getDeviceText", ex);
            }
            return name;
        }

        /// <summary>
        /// Find proper image for current file type
        /// </summary>
        /// <param name="extension"> The file extension</param>
        /// <returns>The image index</returns>
		private int _getImageIndex(string extension)
		{
			// The extension includes its dot and is compared in upper case, so ".mod" gives 4
			// (MOD). Any other extension, including the empty one for names without a dot, gives
			// 2, the generic document icon.
			int imageIndex = 2; // other
            try
            {
                switch (extension.ToUpper())
                {
                    case ".CFG":
                        imageIndex = 3;
                        break;
                    case ".MOD":
                        imageIndex = 4;
                        break;
                    case ".PGF":
                        imageIndex = 5;
                        break;
                    case ".PRG":
                        imageIndex = 6;
                        break;
                    case ".SYS":
                        imageIndex = 7;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getImageIndex", ex);
            }
            return imageIndex;
		}

		/// <summary>
		/// Traverses through the source directory and
		/// adds all files and directory info's.
		/// </summary>
		/// <param name="source"></param>
        /// <returns>always -1</returns>
        private int _TraverseDirectory( string source )
		{
           	// The return value is -1 in every path that returns; callers use only the side
           	// effects.
           	int index = -1;
            try
            {
                string extension;

                DclFileInfoExCollection dclFileInfoExCollection = null;
                // The current directory is set before reading, so even if the listing fails the
                // later Up, Refresh and Paste operations work from this path.
                _dclFileSystem.CurrentDirectory = source;
                try
                {
                    // A PathNotFound code is swallowed and leads to an empty list; any other
                    // failure is passed on.
                    _dclFileSystem.GetFiles(string.Empty, out dclFileInfoExCollection);
                }
                catch (GeneralException ce)
                {
                    if (ce.HResult != (int)ReturnCodeRobAPI.RuntimemgrPathNotFound)
                    {
                        ExceptionHelp.ReThrowException(this, "_TraverseDirectory", ce);
                    }
                }
                if (dclFileInfoExCollection == null)
                {
                    // An empty collection lets the rest of the method clear the list and update
                    // the path label as usual.
                    dclFileInfoExCollection = new DclFileInfoExCollection(0);
                }

                if (dclFileInfoExCollection.Count > 0)
                {
                    // Sorting happens under the collection's SyncRoot lock.
                    lock (dclFileInfoExCollection.SyncRoot)
                    {
                        dclFileInfoExCollection.SortDirFiles();
                    }
                }

                _listView.SuspendLayout();

                //empty list
                _listView.Items.Clear();
                // make room in ListViewItem array.
                if (_listView.Items.Count < dclFileInfoExCollection.Count)
                {
                    // Capacity is raised to the number of entries before adding so the item array
                    // need not grow repeatedly.
                    _listView.Items.Capacity = dclFileInfoExCollection.Count;
                }

                // copy DclFileInfo to ListViewItem
                for (int i = 0; i < dclFileInfoExCollection.Count; i++)
                {
                    // Null and hidden entries are skipped, as are directories whose name starts
                    // with "."; entries that are neither directories nor files are not added.
                    if (dclFileInfoExCollection[i] != null)
                    {
                        if (!dclFileInfoExCollection[i].IsHidden)
                        {
                            if ((dclFileInfoExCollection[i].Type == FileType.Directory)
                                && (!dclFileInfoExCollection[i].Name.StartsWith(".")))
                            {
                                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(dclFileInfoExCollection[i].Name);
                                lvItem.ImageIndex = 0;    // directory
                                lvItem.SubItems.Add(_strFolder);
                                lvItem.Tag = dclFileInfoExCollection[i];
                                _listView.Items.Add(lvItem);
                            }
                            else if (dclFileInfoExCollection[i].Type == FileType.File)
                            {
                                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(dclFileInfoExCollection[i].Name);
                                // The extension starts at the last dot, so "a.b.mod" gives ".mod"
                                // and "readme" gives an empty extension. It chooses the icon and
                                // forms the type column, for example ".mod File".
                                int indexOfDot = dclFileInfoExCollection[i].Name.LastIndexOf('.');
                                if (indexOfDot == -1)
                                {
                                    extension = string.Empty;
                                }
                                else
                                {
                                    extension = dclFileInfoExCollection[i].Name.Substring(indexOfDot);
                                }
                                lvItem.ImageIndex = _getImageIndex(extension);
                                lvItem.SubItems.Add(extension + " " + _strFile);
                                lvItem.Tag = dclFileInfoExCollection[i];
                                _listView.Items.Add(lvItem);
                            }
                            // When exactly seven items have been added, the layout is resumed and
                            // refreshed once, so the first screenful is painted before the
                            // remaining items are added.
                            if (_listView.Items.Count == _maxVisibleListViewItems)
                            {
                                _listView.ResumeLayout();
                                _listView.Refresh();
                                _listView.SuspendLayout();
                            }
                        }
                    }
                }
                _listView.ResumeLayout();

                // The path label is refitted, New Folder enabled, and the new path stored under
                // LASTPATHTAG so the next start reopens it.
                _pathLbl.Text = _updateCurrentPathString();
                this.UpdateNewFolderMenuAndPath(true);
                _tpsFPSystemSettings.SetProperty(this.GetType().ToString(), LASTPATHTAG, _dclFileSystem.CurrentDirectory);
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_TraverseDirectory", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_TraverseDirectory", ex);
            }
            return index;
		}

		/// <summary>
		/// returns an error message and caption corresponding to the given ReturnCode
		/// </summary>
		/// <param name="error"> The ReturnCode x</param>
		/// <param name="message"> The message</param>
		/// <param name="caption"> The caption</param>
        /// <returns> whether the error was handled </returns>
		private bool _getErrorMessage(ReturnCodeRobAPI error, out string message, out string caption)
		{
			// Outputs start empty and the caption starts as the unexpected-error title. Three
			// codes, timeout, device full and target already exists, get their own texts and
			// return true. Every other code gets the generic operation-error message and returns
			// false.
			message = string.Empty;
            caption = string.Empty;
            bool handled = false;
            try
            {
                caption = _tpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE");
                switch (error)
                {
                    case ReturnCodeRobAPI.RuntimemgrTimeout:
                        caption = _tpsRM.GetString("VIEWEXP_TXT_TIMEOUTCAPTION");
                        message = _tpsRM.GetString("VIEWEXP_TXT_TIMEOUTMSG");
                        handled = true;
                        break;
                    case ReturnCodeRobAPI.RuntimemgrDeviceFull:
                        caption = _tpsRM.GetString("VIEWEXP_TXT_DEVICEFULLCAPTION");
                        message = _tpsRM.GetString("VIEWEXP_TXT_DEVICEFULLMSG");
                        handled = true;
                        break;
                    case ReturnCodeRobAPI.RuntimemgrTargetAlreadyExists:
                        caption = _tpsRM.GetString("COMMON_TXT_FDLGFOLDER");
                        message = _tpsRM.GetString("VIEWEXP_TXT_DIREXIST");
                        handled = true;
                        break;
                    default:
                        message = _tpsRM.GetString("COMMON_TXT_FDLGOPERATIONERROR");
                        break;
                }
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_getErrorMessage", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getErrorMessage", ex);
            }
            return handled;
		}
		
		/// <summary>
		/// Loads all images to be used here
		/// </summary>
		private void _LoadImages()
		{
			// The order of additions fixes the indices used elsewhere: 0 directory, 2 to 7 the
			// document types, 9 to 11 enabled devices and 13 to 15 their disabled forms.
			try 
			{
				//image list
				_imageList = new ImageList();
				// Images are shown at 16 by 16 pixels in the list.
				_imageList.ImageSize = new Size(16,16);
				
				// Directory
                _imageList.Images.Add(_tpsRM.GetImage("TpsOpenSaveClosedFolder.gif"));
                // Up Directory
				_imageList.Images.Add(_tpsRM.GetImage("TpsOpenSaveOpenFolder.gif"));
				
				//File types
				_imageList.Images.Add(_tpsRM.GetImage("tpu-docother.gif"));	// other (2)
				_imageList.Images.Add(_tpsRM.GetImage("tpu-doccfg.gif"));	// CFG
				_imageList.Images.Add(_tpsRM.GetImage("tpu-docmod.gif"));	// MOD
				_imageList.Images.Add(_tpsRM.GetImage("tpu-docpgf.gif"));	// PGF
				_imageList.Images.Add(_tpsRM.GetImage("tpu-docprg.gif"));	// PRG
				_imageList.Images.Add(_tpsRM.GetImage("tpu-docsys.gif"));	// SYS (7)
				
                //removable, available
				_imageList.Images.Add(_tpsRM.GetImage("cd1.gif"));			// (8)
				_imageList.Images.Add(_tpsRM.GetImage("floppy1.gif"));		// (9)
				_imageList.Images.Add(_tpsRM.GetImage("local.gif"));		// (10)
				_imageList.Images.Add(_tpsRM.GetImage("mounted.gif"));		// (11)
				
                //removable, not available
				_imageList.Images.Add(_tpsRM.GetImage("cd1_disabled.gif"));			// (12)
				_imageList.Images.Add(_tpsRM.GetImage("floppy1_disabled.gif"));		// (13)
				_imageList.Images.Add(_tpsRM.GetImage("local_disabled.gif"));		// (14)
				_imageList.Images.Add(_tpsRM.GetImage("mounted_disabled.gif"));		// (15)
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_LoadImages", ex);
            }
		}

        /// <summary>
        /// Returns the text unchanged when its measured width fits within maxWidth minus 2 pixels.
        /// Otherwise splitText is inserted after the first splitPosition characters and characters
        /// right after splitText are removed one at a time until the result fits.
        /// </summary>
        private string GetFitText(string text, int maxWidth, Graphics graphics, Font font, 
                                  string splitText, int splitPosition)
        {
            string modiStr = text;

            try
            {
                SizeF strSize = graphics.MeasureString(text, font);

                // return original text if it fits
                if ((int)strSize.Width <= maxWidth - 2)
                {
                    // Text that already fits is returned without any shortening.
                    return modiStr;
                }
                StringBuilder strBuilder = new StringBuilder(text.Substring(0, splitPosition));
				int endPosition = (strBuilder.Length + 1);
				strBuilder.Append(splitText);
                strBuilder.Append(text.Substring(endPosition, text.Length - endPosition));
                endPosition += splitText.Length;
                strSize = graphics.MeasureString(text, font);

                // Find the first substring that fits in the label.
                while ((int)strSize.Width > maxWidth - 2)
                {
                    // Each pass removes the character right after splitText and measures again, so
                    // the visible tail of the path shrinks from its start.
                    strBuilder.Remove(endPosition, 1);
                    modiStr = strBuilder.ToString();
                    // If nothing is left after splitText, an empty string is returned.
                    if (endPosition >= modiStr.Length)
                    {
                        modiStr = string.Empty;
                        break;
                    }
                    strSize = graphics.MeasureString(modiStr, font);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetFitText", ex);
            }
            return modiStr;
        }

        /// <summary>
        /// Builds the path label text and shortens it to the label width, keeping the device part
        /// before the ellipsis.
        /// </summary>
        private string _updateCurrentPathString()
        {
            string tmpStr = string.Empty;
            try
            {
                tmpStr = _pathColon + _dclFileSystem.CurrentDirectory;

                // Measure drawn string.
                // Get output device.
                using (Graphics graphics = this.CreateGraphics())
                {
                    // Split current directory after device name
                    string currentDir = _dclFileSystem.CurrentDirectory;
                    // IndexOf starts at 1, skipping the leading "/", so it finds the slash after
                    // the device name. Example with "/d/x/" and a six-character prefix: the slash
                    // is at 2, so position is 2 + 1 + 6 = 9, right after "/d/". Without a second
                    // slash IndexOf gives -1 and position is just the prefix length.
                    int position = (currentDir.IndexOf("/", 1, currentDir.Length - 1) + 1 + _pathColon.Length);
                    tmpStr = GetFitText(tmpStr, _pathLbl.Width, graphics, _pathLbl.Font, "...", position);

                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_updateCurrentPathString", ex);
            }
            return tmpStr;
        }

        /// <summary>
        /// True inside a directory and false at device level; the label visibility and New Folder
        /// state always change together.
        /// </summary>
        private void UpdateNewFolderMenuAndPath(bool enabledVisible)
        {
            _pathLbl.Visible = enabledVisible;
            _newFolderItem.Enabled = enabledVisible;
            if (_newFolderItem.Enabled)
            {
                _newFolderItem.Image = _newFolderEnabledImage;
            }
            else
            {
                _newFolderItem.Image = _newFolderDisabledImage;
            }
        }

		/// <summary>
		/// updates the list view menu 
		/// </summary>
		/// <param name="disableAll"></param>
        private void _updateMenuCmdBarItems(bool disableAll)
        {
            // With disableAll false, the per-item commands are enabled only when the selection's
            // tag is a DclFileInfoEx; a selected device or no selection falls through to the
            // disabled state.
            try
            {
                if (!disableAll)
                {
                    if (_listView.SelectedIndex > -1)
                    {
                        if ((_listView.SelectedItem != null) &&
                            (_listView.SelectedItem.Tag is DclFileInfoEx))
                        {
                            //cut and copy
                            _copyMenuItem.Enabled = (_listView.SelectedIndex > -1);
                            _moveMenuItem.Enabled = (_listView.SelectedIndex > -1);
                            _pasteMenuItem.Enabled = (_copiedDclFileInfo != null);
                            _renameMenuItem.Enabled = (_listView.SelectedIndex > -1);
                            _deleteMenuItem.Enabled = (_listView.SelectedIndex > -1);
                            _propertiesMenuItem.Enabled = (_listView.SelectedItem != null);
                        }
                        else
                        {
                            disableAll = true;
                        }

                    }
                    else
                    {
                        disableAll = true;
                    }
                }

                if (disableAll)
                {
                    _copyMenuItem.Enabled = false;
                    _moveMenuItem.Enabled = false;
                    // Paste follows only whether an entry is stored, also when everything else is
                    // disabled.
                    _pasteMenuItem.Enabled = (_copiedDclFileInfo != null);
                    _renameMenuItem.Enabled = false;
                    _deleteMenuItem.Enabled = false;
                    _propertiesMenuItem.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_updateMenuCmdBarItems", ex);
            }
        }

        /// <summary>
        /// initialize listview
        /// </summary>
        private void _initListView()
        {
            // Start location: the stored "StoDev" marker shows devices, a stored path that still
            // exists is opened, and no path or a vanished path falls back to the home directory.
            try
            {
                string lastPath = _tpsFPSystemSettings.GetProperty(this.GetType().ToString(), LASTPATHTAG);

                // last path is known
                bool haveLastPath = ((lastPath != null) && (lastPath != string.Empty));

                // default home path is to be used
                bool useHomePath = !haveLastPath;

                // last path was known -> use it
                if (haveLastPath)
                {
                    // devices
                    if (lastPath == "StoDev")
                    {
                        // After listing devices the current directory is set to the system storage
                        // device so directory operations have a base.
                        _listDevices();
                        _dclFileSystem.CurrentDirectory = _dclFileSystem.SystemStorageDevice;
                    }
                    // stored directory is valid -> navigate to it
                    else if (_dclFileSystem.DirectoryExists(lastPath))
                    {
                        // The stored directory must still exist; otherwise the home path below is
                        // used.
                        _dclFileSystem.CurrentDirectory = lastPath;
                        _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                    }
                    // stored directory is not valid -> take home path
                    else
                    {
                        useHomePath = true;
                    }
                }

                // setup path to show
                if (useHomePath)
                {
                    string homeStr = string.Empty;
                    try
                    {
                        // Home is read from the controller's HOME variable; if that fails the file
                        // system's current directory is used instead.
                        _dclController.GetEnvVariable("HOME", ref homeStr);
                    }
                    catch (GeneralException)
                    {
                        homeStr = _dclFileSystem.CurrentDirectory;
                    }
                    // The home path is stored and the settings written at once, before it is
                    // listed.
                    _tpsFPSystemSettings.SetProperty(this.GetType().ToString(), LASTPATHTAG, homeStr);
                    _tpsFPSystemSettings.StoreSettings();
                    _dclFileSystem.CurrentDirectory = homeStr;
                    _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                }
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "_initListView", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_initListView", ex);
            }
        }

        /// <summary>
        /// adding _ataching names to DRAVEVIO classes
        /// </summary>
        private void _DRAVEVIONameInitialize()
        {
            // Gives the view buttons and list fixed control names.
            _listImage.Name = "TpsFileExplorerListBtn";
            _detailsImage.Name = "TpsFileExplorerDetailsListBtn";
            _listView.Name = "TpsFileExplorerList";
        }

        /// <summary>
        /// creates and lays out the controls and menus
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
			this.Text = _tpsRM.GetString("VIEWEXP_TXT_FPEXPLORER");
			this.Icon = _tpsRM.GetImage("TpsOpenSaveOpenFolder24x24.gif");

			_listImage = new TpsCtrlPicButtonEx();
            _listImage.UpImage = _tpsRM.GetImage("TpsOpenSaveList.gif");
            _listImage.DownImage = _tpsRM.GetImage("TpsOpenSaveListSel.gif");
			_listImage.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.NONE;
			_listImage.Location = new System.Drawing.Point(10, 5);
            _listImage.Click += new System.EventHandler(_viewInListViewChange_Click);
            _listUpImage = _listImage.UpImage;

			_detailsImage = new TpsCtrlPicButtonEx();
            _detailsImage.UpImage = _tpsRM.GetImage("TpsOpenSaveDetails.gif");
            _detailsImage.DownImage = _tpsRM.GetImage("TpsOpenSaveDetailsSel.gif");
			_detailsImage.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.NONE;
			_detailsImage.Location = new System.Drawing.Point(_listImage.Right + 10, _listImage.Top);
            _detailsImage.Click += new System.EventHandler(_viewInListViewChange_Click);
            _detailsUpImage = _detailsImage.UpImage;

			_topPnl = new Panel();
            _topPnl.BackColor = MainPanel.BackColor;
            _topPnl.Size = new Size(MainPanel.Width, _listImage.Bottom + 5);
            _topPnl.Location = new Point(0,0);
			_topPnl.Controls.Add(_listImage);
			_topPnl.Controls.Add(_detailsImage);
			MainPanel.Controls.Add(_topPnl);
            
			_pathLbl = new Label();
			_pathLbl.Font = TpsFont.Font11b;
			_pathLbl.TextAlign = ContentAlignment.TopLeft;
			//get size of path string
			SizeF textSize;
			using (Graphics graphics = this.CreateGraphics())
			{
				textSize = graphics.MeasureString(_pathColon, _pathLbl.Font);
			}
			_pathLbl.Location = new System.Drawing.Point(160, (_topPnl.Height - _pathLbl.Height)/2);
			_pathLbl.Size = new System.Drawing.Size(_topPnl.Width - _pathLbl.Location.X - 5, (int)textSize.Height + 2);
			_topPnl.Controls.Add(_pathLbl);

			this.Menu = new MainMenu();

			_menuCmdBarItem = new MenuItem();
			_menuCmdBarItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_MENUCMDBAR"));
            _menuCmdBarItem.Toggle = true;
            MenuItem ItemBar = new MenuItem("-");
			_copyMenuItem = new MenuItem();
            _moveMenuItem = new MenuItem();
            _pasteMenuItem = new MenuItem();
			_renameMenuItem = new MenuItem();
			_deleteMenuItem = new MenuItem();
			_propertiesMenuItem = new MenuItem();

			_menuCmdBarItem.MenuItems.Add(_copyMenuItem);
			_menuCmdBarItem.MenuItems.Add(_moveMenuItem);
            _menuCmdBarItem.MenuItems.Add(_pasteMenuItem);
			_menuCmdBarItem.MenuItems.Add(ItemBar);
			_menuCmdBarItem.MenuItems.Add(_renameMenuItem);
			_menuCmdBarItem.MenuItems.Add(ItemBar);
			_menuCmdBarItem.MenuItems.Add(_deleteMenuItem);
			_menuCmdBarItem.MenuItems.Add(ItemBar);
			_menuCmdBarItem.MenuItems.Add(_propertiesMenuItem);

			_copyMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_COPY"));
            _copyMenuItem.Enabled = false;
			_moveMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_MOVE"));
            _moveMenuItem.Enabled = false;
			_pasteMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_PASTE"));
            _pasteMenuItem.Enabled = false;
			_renameMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_RENAME"));
            _renameMenuItem.Enabled = false;
			_deleteMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_DELETE"));
            _deleteMenuItem.Enabled = false;
			_propertiesMenuItem.Text = (_tpsRM.GetString("VIEWEXP_TXT_PROPERTIES"));
            _propertiesMenuItem.Enabled = false;

            _newFolderEnabledImage = _tpsRM.GetImage("TpsOpenSaveNew.gif");
            _newFolderDisabledImage = _tpsRM.GetImage("TpsOpenSaveNew-gray.gif");
            _newFolderItem = new MenuItem();
            _newFolderItem.Image = _newFolderEnabledImage;
            _upOneLevelItem = new MenuItem();
            _upOneLevelItem.Image = _tpsRM.GetImage("TpsOpenSaveUp.gif");
            _upOneLevelItem.Click += new EventHandler(this._upOneLevelItem_Click);

			this.CancelItemEnabled = true;
			this.CancelItem.Text = (_tpsRM.GetString("COMMON_TXT_REFRESH"));
	
            if (_grantWRITE == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.UASCommandViewLevel.ToString()))
                {
                    this.Menu.MenuItems.Add(this._menuCmdBarItem);
                    this.Menu.MenuItems.Add(this._newFolderItem);

                    this._copyMenuItem.Click += new EventHandler(this._uasMenuItem_Click);
                    this._moveMenuItem.Click += new EventHandler(this._uasMenuItem_Click);
                    this._pasteMenuItem.Click += new EventHandler(this._uasMenuItem_Click);
                    this._renameMenuItem.Click += new EventHandler(this._uasMenuItem_Click);
                    this._deleteMenuItem.Click += new EventHandler(this._uasMenuItem_Click);
                    this._newFolderItem.Click += new EventHandler(this._uasMenuItem_Click);
                }
            }
            else
            {
                this.Menu.MenuItems.Add(this._menuCmdBarItem);
                this.Menu.MenuItems.Add(this._newFolderItem);

                this._copyMenuItem.Click += new EventHandler(this._copyMenuItem_Click);
                this._moveMenuItem.Click += new EventHandler(this._moveMenuItem_Click);
                this._pasteMenuItem.Click += new EventHandler(this._pasteMenuItem_Click);
                this._renameMenuItem.Click += new EventHandler(this._renameMenuItem_Click);
                this._deleteMenuItem.Click += new EventHandler(this._deleteMenuItem_Click);
                this._propertiesMenuItem.Click += new EventHandler(this._propertiesMenuItem_Click);
                this._newFolderItem.Click += new EventHandler(this._newFolderItem_Click);
            }
            this.Menu.MenuItems.Add(this._upOneLevelItem);

			_listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _listView.View = View.Details;
			_listView.SmallImageList = _imageList;
			_listView.Size = new System.Drawing.Size(MainPanel.Width-10, MainPanel.Height - _topPnl.Height - 2);
			_listView.Location = new System.Drawing.Point((MainPanel.Width - _listView.Width)/2, _topPnl.Bottom);
			_listView.ShowNumberOfItems = true;
			_listView.ShowSelection = true;
			_listView.ItemActivate += new EventHandler(_listView_ItemClick);

            int width = _listView.Width / 3;
            _listView.Columns.Add(_tpsRM.GetString("VIEWEXP_TXT_NAMECOLHEAD"), 2 * width, HorizontalAlignment.Left);
            _listView.Columns.Add(_tpsRM.GetString("VIEWEXP_TXT_TYPECOLHEAD"), width, HorizontalAlignment.Left);
			MainPanel.Controls.Add(_listView);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
		}

        #region ITacSetup
		/// <summary>
		/// Writes the settings, including the last location stored under LASTPATHTAG, so it is
		/// available at the next start.
		/// </summary>
		public void Uninstall()
        {
            try
            {
                if (_tpsFPSystemSettings != null)
                {
                    _tpsFPSystemSettings.StoreSettings();
                }
            } 
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Uninstall", ex);
            }
        }
        /// <summary>
        /// Nothing to prepare; installation always reports success.
        /// </summary>
        public bool Install(object tafSite, object initData) { return true; }

		/// <summary>
		/// Opening and closing as a dialog need no work, and the closing result is always null.
		/// </summary>
		public void OpenDialog() {}
        public void CloseDialog(out object dialogResultObject) { dialogResultObject = null; }

        public void Deactivate() {}
        /// <summary>
        /// Each activation reloads the stored location, devices for "StoDev" or else the current
        /// directory, so changes made while the view was hidden appear. Without read access the
        /// list does not exist, so nothing is loaded.
        /// </summary>
        public void Activate()
        {
            try
            {
                if (_grantREAD != null)
                {
                    string lastPath = _tpsFPSystemSettings.GetProperty(this.GetType().ToString(), LASTPATHTAG);
                    bool showDevices = ((lastPath != null) && (lastPath == "StoDev"));
                    if (showDevices)
                    {
                        _listDevices();
                    }
                    else
                    {
                        _TraverseDirectory(_dclFileSystem.CurrentDirectory);
                    }
                }
            }
            catch (GeneralException ce)
            {
                ExceptionHelp.ReThrowException(this, "Activate", ce);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Activate", ex);
            }
        }
        #endregion
    }
}
