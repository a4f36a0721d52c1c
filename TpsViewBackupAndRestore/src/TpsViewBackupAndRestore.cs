/*
 * Provides a view for backing up the controller to a folder and restoring it from a folder. A
 * ModeManager holds the current mode: Welcome, Backup, Restore, RestoreAdvanced, or one of the
 * in-progress modes. The mode decides which controls sit on MainPanel, what the command bar shows
 * and what is painted, and each mode change reaches ModeUpdate either directly or through the
 * paint handler when it comes from another thread. A backup starts asynchronously and ends in the
 * BackupFinished handler; USB targets are staged on the controller disk and copied over
 * afterwards. A restore runs through message-box callbacks that validate the folder, stage
 * removable media, run CheckRestore and then Restore under motion and configuration mastership,
 * and retry with relaxed ID filters after an ID mismatch.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Dcl.Rapid;
using tap=DRAVEVIO.Robotics.Tps.Controls;
using tpl=DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Views;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using StateType = DRAVEVIO.Robotics.Dcl.Controller.StateType;
using RestoreInclude = DRAVEVIO.Robotics.Dcl.Controller.RestoreInclude;
using RestoreIgnore = DRAVEVIO.Robotics.Dcl.Controller.RestoreIgnore;
using BackupEventArgs = DRAVEVIO.Robotics.Dcl.Controller.BackupEventArgs;
using BackupEventHandler = DRAVEVIO.Robotics.Dcl.Controller.BackupEventHandler;
using Grant = DRAVEVIO.Robotics.Dcl.Controller.Grant;
using ConnectionArgs = DRAVEVIO.Robotics.Dcl.Controller.ConnectionArgs;
using ConnectionHandler = DRAVEVIO.Robotics.Dcl.Controller.ConnectionHandler;

namespace DRAVEVIO.Robotics.Tps.Views 
{
  /// <summary>
  /// The EnabledInSysFail flag in this attribute goes with the constructor's SystemFail branch,
  /// which opens the view straight into Restore mode.
  /// </summary>
  [TacStartPanelInfoAttribute("VIEWBR_TXT_ABBMENU","TpsViewBackupAndRestore.dll","DRAVEVIO.Robotics.Tps.Views.TpsViewBackupAndRestore",
  ImagePath="Backup32x32.gif", ItemTag=TacStartPanelItemTag.Client,
  EnabledInSysFail=true)]
  [TacAttribute(TacContainerType.Task, "VIEWBR_TXT_TASKBAR","Backup16x16.gif")]

  public class TpsViewBackupAndRestore : tpl.GTPUMasterDialog, ITacSetup, ITacActivation, ITacDialog
	{ 
    #region Members
    /// <summary>
    /// Collects every control built in code, whether it is currently on MainPanel or not. Dispose
    /// walks this list, so controls that a mode change removed from the panel are still disposed.
    /// </summary>
    private ArrayList _components = new ArrayList();
    /// <summary>
    /// One brush shared by all painting helpers; each helper sets its Color before drawing, so the
    /// colour left by one pass never leaks into the next.
    /// </summary>
    private SolidBrush _brush = new SolidBrush(Color.Black);
    private int _borderw = 1;
    private Color _textcolor = Color.Black;
    private Color _bordercolor = Color.Black;
    /// <summary>
    /// Controller staging folder used on WinCE when restoring from removable media. The backup is
    /// copied here, and CheckRestore and Restore then run against it. It is removed before each
    /// copy and after failed restores.
    /// </summary>
    private const string TEMPBACKUP = "ctrl:/hd0a/temp/TempBACKUP/";
    /// <summary>
    /// Format for configuration parameter URLs: {0} is DclBase.ControllerUrl and {1} is one of the
    /// four parameter names below, read through ReadBackupSetting.
    /// </summary>
    private const string CfgBackupFormat = "{0}/CONFIG/MMC/BACKUP_DEFAULT/Backup/{1}";
    /// <summary>
    /// backup_name and backup_path hold free text. unique_name and disable_name_change must hold
    /// "0" or "1", because ToBool rejects any other value.
    /// </summary>
    private const string BackupNameParam = "backup_name";
    private const string BackupPathParam = "backup_path";
    private const string UniqueNameParam = "unique_name";
    private const string DisableChangeParam = "disable_name_change";

    /// <summary>
    /// Controller result codes compared with GeneralException.HResult. The first is treated as
    /// "nothing to remove" when clearing TEMPBACKUP, and all three are given their own text in
    /// ReportForBackupAndRestore.
    /// </summary>
    private const int RemoteFileNotFoundResult = -1073478141;
    private const int RemoteFileErrorResult = -1073478139;
    private const int RestoreRejectedByExecStateResult = -1073442809;

    /// <summary>
    /// For a backup to a /USB path, tmpBackupDir is the controller staging folder the backup is
    /// written into. orgBackupDir is the USB target it is copied to on success, and backupFromUSB
    /// marks that case. For other targets tmpBackupDir is the target itself.
    /// </summary>
    private string tmpBackupDir;
    private string orgBackupDir;
    private bool backupFromUSB;
    /// <summary>
    /// Set only once both mastership resources are held, so the finally blocks in
    /// _OnMessageBoxAnswer release them exactly when they were taken.
    /// </summary>
    private bool _masterTakenByRestore;
    private TpsResourceManager _tpsRM;
    private FileSystem _dclFileSystem;
    private Controller _dclController;
    private Cfg _cfg;
    private ModeManager _modeMgr;
    /// <summary>
    /// Defers ModeUpdate to the next MainPanel paint when the mode changes on a thread other than
    /// the UI thread.
    /// </summary>
    private bool _bThreadSwitch;
    /// <summary>
    /// Tracks whether _OnBackupFinished is subscribed, so Dispose, Uninstall and the removable
    /// copy-failure path remove the handler only when it is attached.
    /// </summary>
    private bool _bBackupFinishedEventOn;
    private tap.TpsCtrlPicButtonEx _picButtonBackup;
    private tap.TpsCtrlPicButtonEx _picButtonRestore;
    private tpl.TpsLabel _lblBackup;
    private tpl.TpsLabel _lblRestore;
    private TextBox _pathTextBox;
    private tpl.Button _cmdFileBrowser;
    private tpl.GTPUFolderBrowserDialog _browserDlg;
    private ProgressView _prgView;
    private PaintEventArgs _pe;
    private TextBox _nameTextBox;
    private tpl.Button _cmdAlphapad;
    private TextBox _createdAtTB;
    private Panel _pnlinclude;
    private Label _rblblTitle;
    private RadioButton _rbIncludeAll;
    private RadioButton _rbIncludeCfg;
    private RadioButton _rbIncludeModules;
    private Panel _pnlignore;
    private Label _lblTitle;
    private RadioButton _rdIgnoreAll;
    private RadioButton _rdIgnoreNone;
    private RadioButton _rdOptions;
    private CheckBox _chkSystemID;
    private CheckBox _chkTemplateID;

    /// <summary>
    /// Left and top offsets of the intro line, set to 10 and 8 by _drawMessage.
    /// </summary>
    private int _ybias, _xbias;

    /// <summary>
    /// Filters passed to CheckRestore and Restore. The advanced view sets both, and ID-mismatch
    /// retries add SystemId or TemplateId flags to the ignore filter. Declines and final rejections
    /// reset only the ignore filter to None; the include filter keeps its last value.
    /// </summary>
    private RestoreInclude _restore_include_filter = RestoreInclude.All;
    private RestoreIgnore _restore_ignore_filter = RestoreIgnore.None;

    /// <summary>
    /// UAS view level read from system settings. When it equals the expert level, a button whose
    /// grant is missing is not created, and with both grants missing the welcome text reports no
    /// access.
    /// </summary>
    private string _uasViewLevel = string.Empty;

    private ITafSite _itafSite = null;
    private TpsFPSystemSettings _tpsFPSystemSettings = null;
		private FPBackRestoreSysSettings _fpSysSettings = null;
    /// <summary>
    /// The code treats a null grant as the right being denied. _grantCfg gates every configuration
    /// write in WriteCfg.
    /// </summary>
    private Grant _grantBackup = null;
    private Grant _grantRestore = null;
    private Grant _grantCfg = null;

    /// <summary>
    /// Set by ActionItem_Click from the storage device list and read later by _OnMessageBoxAnswer
    /// to choose between staging the backup and restoring in place.
    /// </summary>
    private bool _removeableStorage;

    /// <summary>
    /// Holds only Normal-type Rapid tasks with their execution-state handlers attached. It stays
    /// null in system failure or when the controller reports no tasks.
    /// </summary>
    private ArrayList _rapidTasks;
    private Rapid _rapid;
    private tpl.MainMenu _mainMenu;
    /// <summary>
    /// True once the removable backup has been copied into TEMPBACKUP and not yet used. An
    /// ID-mismatch retry then reuses the staged copy instead of copying again.
    /// </summary>
    private bool _bRemovableBackupCopied;
    #endregion
    #region Construction and Destruction

    // TpsViewBackupAndRestore()
		//
		public TpsViewBackupAndRestore() 
		{
            // Order matters. InitializeComponent sets the 640x390 size that the layout code reads
            // through Width and Height, and _GetUASInfo fills the grants before
            // _CreatePictureButtons decides which buttons to build. A GeneralException is rethrown
            // through ExceptionHelp; other exceptions go through GenerateException.
            try {
                // Create resource manager
                _tpsRM = new TpsResourceManager();
                
                this._mainMenu = new tpl.MainMenu();

                InitializeComponent();

                // Create controls
                _dclController = new Controller();
                _dclFileSystem = new FileSystem();
                _cfg = new Cfg();
                // TpsFPSystemSettings supplies the UAS view level. FPBackRestoreSysSettings stores
                // the last used path and the fallback default path.
                _tpsFPSystemSettings = new TpsFPSystemSettings("");
								_fpSysSettings = new FPBackRestoreSysSettings();

                _GetUASInfo();
                _CreateCmdBarAndCmdItems();
                _CreatePictureButtons();
                _CreateTextBoxAndBtns();

                // In system failure the view opens in Restore with the action enabled and cancel
                // disabled. No Rapid tasks are gathered, so IsAnyTaskExecuting reports false here.
                if (_dclController.State == StateType.SystemFail) 
				        {
                    // Use for recovery
                    _modeMgr = new ModeManager(ModeManager.GuiModes.Restore);
                    _modeMgr.ModeChange += new EventHandler(_OnModeChange);
                    MainPanel.Paint += new PaintEventHandler(this.MainPanel_Paint);

                    ActionItem.Enabled = true;
                    CancelItemEnabled = false;
                } 
                else 
                {
                    // Mode manager
                    if (_dclController.BackupInProgress) 
                    {
                        _modeMgr = new ModeManager(ModeManager.GuiModes.BackupInProgress);
                    } 
                    else 
                    {
                        _modeMgr = new ModeManager(ModeManager.GuiModes.Welcome);
                    }
                    _modeMgr.ModeChange += new EventHandler(_OnModeChange);
                    MainPanel.Paint += new PaintEventHandler(this.MainPanel_Paint);

                    // Create Rapid
                    _rapid = new Rapid();

                    // Create Rapid tasks
                    if(_rapid != null)
					{
						TaskInfo[] taskInfo = _rapid.Tasks;
						// Only Normal tasks are kept and watched; tasks of any other type are
						// disposed at once.
						if( taskInfo.Length > 0 )
						{
                            _rapidTasks = new ArrayList();
							Task t;
							foreach( TaskInfo info in taskInfo )
							{
								t = new Task( info );
								if( t != null )
								{
									if( t.Type == TaskType.Normal )
										_rapidTasks.Add( t );
									else
										t.Dispose();
								}
								else
								{
									DclConsole.WriteLine("TpsCtrlStatusBar: Install Rapid task is null");
								}
							}

							// Each kept task reports state changes through Rapid_ExecutionChange,
							// which passes them to the UI thread.
							foreach(Task task in _rapidTasks)
							{
								task.ExecutionStateChange += new Task.ExecutionStateChangeHandler(Rapid_ExecutionChange);
							}
						}
						else
						{
							DclConsole.WriteLine("TpsCtrlStatusBar: Install Rapid tasks is empty");
						}
					}
                    // Applies the running-task rule to the action item for the starting mode; the
                    // handler changes nothing unless that mode is Restore.
                    Rapid_ExecutionChangeUI(null, null);
                } 
                // Builds the controls, command bar text and menu for whichever starting mode was
                // chosen above.
                ModeUpdate();
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "TpsViewBackupAndRestore", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "TpsViewBackupAndRestore", gex);
            }
   }

    /// <summary>
    /// Parses a configuration flag: "0" gives false and "1" gives true. Any other text, including
    /// the empty string a failed ReadCfg returns, throws ArgumentOutOfRangeException to the caller
    /// of UseUniqueName or DisableNameChange.
    /// </summary>
    private bool ToBool(string data)
    {
        bool retVal = true;
        if(data == "0")
        {
            retVal = false;
        }
        else if(data == "1")
        {
            retVal = true;
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
        return retVal;
    }
    #region Parameter URLs helper
    /// <summary>
    /// Example: for "backup_path" the URL is the controller URL followed by
    /// /CONFIG/MMC/BACKUP_DEFAULT/Backup/backup_path.
    /// </summary>
    private string CfgBackupUrl(string name)
    {
        return String.Format(CfgBackupFormat, DclBase.ControllerUrl, name);
    }
    /// <summary>
    /// Empty when the parameter is unset or cannot be read; CreateName then builds a name from the
    /// system name and date.
    /// </summary>
    private string BackupName
    {
        get
        {
            return ReadBackupSetting(BackupNameParam);
        }
    }
    /// <summary>
    /// Empty when unset; UpdateBackupPath then falls back to the stored default path.
    /// </summary>
    private string BackupPath
    {
        get
        {
            return ReadBackupSetting(BackupPathParam);
        }
    }
    /// <summary>
    /// Decides whether CreateUniqueName appends an index to avoid a folder that already exists.
    /// </summary>
    private bool UseUniqueName
    {
        get
        {
            bool retval = true;
            string data = ReadBackupSetting(UniqueNameParam);
            retval = ToBool(data);
            return retval;
        }
    }
    /// <summary>
    /// When true, _AddOrRemoveBackupControls disables the browse and keypad buttons and both text
    /// boxes in Backup mode.
    /// </summary>
    private bool DisableNameChange
    {
        get
        {
            bool retval = false;
            string data = ReadBackupSetting(DisableChangeParam);
            retval = ToBool(data);
            return retval;
        }
    }
    /// <summary>
    /// Returns false without writing when the configuration-write grant is missing or the write
    /// throws.
    /// </summary>
    private bool WriteBackupPath(string path)
    {
        return WriteBackupSetting(BackupPathParam, path);
    }
    #endregion
    private string ReadBackupSetting(string parameter)
    {
        return ReadCfg(CfgBackupUrl(parameter));
    }
    private bool WriteBackupSetting(string parameter, string data)
    {
        return WriteCfg(CfgBackupUrl(parameter), data);
    }
    /// <summary>
    /// Recreates the Cfg reader if it has been cleared. A failed read goes to
    /// ExceptionHelp.HandleException, and the method returns data, which is String.Empty unless
    /// ReadData filled it.
    /// </summary>
    private string ReadCfg(string url)
    {
        string data = String.Empty;
        try
        {
            CreateCfg();
            if(_cfg != null)
            {
                _cfg.ReadData(url, out data);
            }
        }
        catch (Exception e)
        {
            ExceptionHelp.HandleException(this, "ReadCfg", e);
        }
        return data;
    }

    /// <summary>
    /// Lazily recreates _cfg after Dispose has released it.
    /// </summary>
    private void CreateCfg()
    {
        if (_cfg == null)
        {
            _cfg = new Cfg();
        }
    }
    
    /// <summary>
    /// Writes only when _grantCfg is present. Returns true once WriteData returns without throwing,
    /// false in every other case.
    /// </summary>
    private bool WriteCfg(string url, string data)
    {
        bool retVal = false;
        try
        {
            if (_grantCfg != null)
            {
                CreateCfg();
                if(_cfg != null)
                {
                    _cfg.WriteData(url, data);
                    retVal = true;
                }
            }
        }
        catch (Exception e)
        {
            ExceptionHelp.HandleException(this, "WriteCfg", e);
        }
        return retVal;
    }

    /// <summary>
    /// Takes the motion system and then the controller configuration for a restore. When the
    /// second is refused, the first is released again before the refusal is passed on.
    /// </summary>
    private void RequestRestoreMastership()
    {
        // Callers set _masterTakenByRestore only after this returns, so when either request throws
        // their finally blocks release nothing; the catch below undoes the first request itself.
        _dclController.RequestMaster(MastershipResource.MotionSystem);
        try
        {
            _dclController.RequestMaster(MastershipResource.ControllerConfiguration);
        }
        catch (GeneralException)
        {
            _dclController.ReleaseMaster(MastershipResource.MotionSystem);
            throw;
        }
    }

    #region Methods controlled by Rapid

		/// <summary>
		/// Determine the tasks of the controller is executing.
		/// </summary>
		/// <returns>True if a task is executing else false.</returns>
		private bool IsAnyTaskExecuting()
		{
			bool bRet = false;
			try
			{
				// Only the Normal tasks kept by the constructor are checked, and with no list the
				// result is false. Exceptions are handled, and the result then reflects only the
				// tasks checked before the failure.
				if(_rapidTasks != null)
				{
					foreach(Task task in _rapidTasks)
					{
						if(task.ExecutionState == ExecutionState.Running)
						{
							bRet = true;
							break;
						}
					}
				}
			} 
			catch(GeneralException ge) 
			{
                ExceptionHelp.HandleException(this, "IsAnyTaskExecuting", ge);
			}
			catch(Exception ex) 
			{
                ExceptionHelp.HandleException(this, "IsAnyTaskExecuting", ex);
			}
			return bRet;
		}

		/// <summary>
		/// Helper delegate to be able to use BeginInvoke method.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="data">The data.</param>
		private void Rapid_ExecutionChange(object sender, Task.ExecutionStateArgs data)
		{
			// Task events can arrive on a thread other than the UI thread. BeginInvoke queues the
			// UI update on the control's thread without blocking the event source.
			BeginInvoke(new EventHandler(Rapid_ExecutionChangeUI), new object[] { sender, data});
		}
		
		/// <summary>
		/// Handler to handle if status of one Rapid Task has been changed.
		/// Updates the UI.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The args.</param>
		private void Rapid_ExecutionChangeUI(object sender, EventArgs args)
		{
            try {
			// Check if status has changed to something else then Running
			bool bIsAnyTaskExecuting = false;

            // Only Restore mode reacts; in other modes the action item is left as it is.
            ModeManager.GuiModes mode = _modeMgr.Mode;
            if (mode == ModeManager.GuiModes.Restore)
            {
                // Disable restore if any task is running
                bIsAnyTaskExecuting = IsAnyTaskExecuting();
                ActionItem.Enabled = false;

                if (!bIsAnyTaskExecuting)
                {
                    ActionItem.Enabled = true;
                }
            }
             } catch(GeneralException ge) 
                    {
                        ExceptionHelp.HandleException(this, "Rapid_ExecutionChangeUI", ge);
                    }
                    catch(Exception gex) 
                    {
                        ExceptionHelp.HandleException(this, "Rapid_ExecutionChangeUI", gex);
          }
        }
        #endregion
    /// <summary>
    /// The enabled state of both ID check boxes follows the Options radio button. The same handler
    /// is attached to all three ignore radios, so any switch re-evaluates it.
    /// </summary>
    private void _On_radiosChanged(object sender, EventArgs e)
    {
        try
        {
            _chkSystemID.Enabled = _rdOptions.Checked;
            _chkTemplateID.Enabled = _rdOptions.Checked;
        }
        catch(Exception gex)
        {
          ExceptionHelp.GenerateException(this, "_On_radiosChanged", gex);
        }
    }
    /// <summary>
    /// Single entry point that brings the UI in line with _modeMgr.Mode: it swaps the picture
    /// buttons, the path and name controls and the advanced panels, then updates the action text
    /// and menu. It touches controls, so it must run on the UI thread.
    /// </summary>
    private void ModeUpdate()
    {
        _AddRemovePicButtons();
        _AddOrRemoveBackupControls();
        _AddRemoveAdvancedRestoreControls();
        _UpdateCmdBar();
    }

		/// <summary>
		/// When raised on a thread other than the UI thread, the control work is deferred by
		/// setting _bThreadSwitch. The invalidation below then triggers MainPanel_Paint, which
		/// calls ModeUpdate on the UI thread.
		/// </summary>
		private void _OnModeChange(object sender, EventArgs e) 
    { 
            try 
            {
                // Use a flag to switch thread in paint function
                if (InvokeRequired)
                {
                    _bThreadSwitch = true;
                }
                else
                {
                    ModeUpdate();
                }

                // Invalidation runs in both branches; without it the deferred ModeUpdate would not
                // be reached and the heading would not repaint.
                Invalidate();
                MainPanel.Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnModeChange", ex);
            }
		}

    /// <summary>
    /// May run on a thread other than the UI thread. Unsubscribing first makes the handler fire
    /// once per CreateBackup, and the result is then handed to the UI thread with BeginInvoke.
    /// </summary>
    private void _OnBackupFinished(object sender, BackupEventArgs e)
    {
        try
        {
            _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);
            _bBackupFinishedEventOn = false;
            BeginInvoke(new EventHandler(_OnBackupFinishedUpdate), new object[] { this, e });
        }
        catch(Exception ex)
        {
            ExceptionHelp.HandleException(this, "_OnBackupFinished", ex);
        }
    }


    /// <summary>
    /// Closes the progress dialog first. On success it moves a USB backup from the staging folder
    /// to its target and returns to Welcome; on failure it returns to Welcome and shows an error.
    /// </summary>
    private void _OnBackupFinishedUpdate(object sender, EventArgs e)
    {
        try
        {
            BackupEventArgs be = (BackupEventArgs)e;

             _closeProgressDialog();

            if (be.Succeeded) 
            {
                // The copy and removal run only on success. The fields are cleared so the next
                // backup starts without a staged target.
                if (backupFromUSB)
                {
                    using(FileSystem dclFilesystem = new FileSystem())
                    {
                        dclFilesystem.CopyDirectory(tmpBackupDir, orgBackupDir);
                        dclFilesystem.RemoveDirectory(tmpBackupDir);
                        tmpBackupDir = string.Empty;
                        orgBackupDir = string.Empty;
                        backupFromUSB = false;
                    }
                }
                _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                MainPanel.Invalidate();
            } 
            else 
            {
                _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_BACKUPFAILED"), _tpsRM.GetString("VIEWBR_TXT_CMDBACKUP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }
        catch(Exception ex)
        {
            ExceptionHelp.HandleException(this, "_OnBackupFinishedUpdate", ex);
        }
    }

		/// <summary>
		/// Handles the command-bar action for the current mode. Backup starts a backup or asks
		/// about an occupied folder, Restore validates the folder and asks for confirmation, and
		/// RestoreAdvanced commits the option radios into the filters. The current folder is stored
		/// as the last path before any of this.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs ce) 
    {
            try 
            {
                string backupPath = string.Empty;

                _fpSysSettings.SetAndStoreLastPath(_dclFileSystem.CurrentDirectory);

                if (_modeMgr.Mode == ModeManager.GuiModes.Backup) 
                {
                    // Controller paths need the ctrl: prefix for the file system calls, so
                    // "/hd0a/BACKUP/B1/" becomes "ctrl:/hd0a/BACKUP/B1/". A /USB current directory
                    // or text that already has the prefix is used as it stands.
                    backupPath = _createdAtTB.Text;
                    if (!_dclFileSystem.CurrentDirectory.StartsWith("/USB") && !_createdAtTB.Text.StartsWith("ctrl:"))
                    {
                        backupPath = string.Format("ctrl:{0}",_createdAtTB.Text);
                    }

					            // A missing folder, or one with at most two listing entries, goes
					            // straight to CreateBackup. Otherwise the user is asked to
					            // overwrite an existing backup or told the folder is not empty.
					            if (_backupDirectoryOK(backupPath)) 
                    {
                        CreateBackup(backupPath);
                    }  
                    else 
                    {
                        ShowPreBackupMessage(backupPath);
                    }
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.Restore) 
                {
                    //
							      // Check removeable disks
                    //
                    string backupPathFull = _dclFileSystem.CurrentDirectory; 
                    string backupPathTemp = string.Empty;
                    string[] drives;

                    // The platform decides how the drive part is split off. On WinCE, "/USB1/a/"
                    // splits into "", "USB1", "a" and "". That gives backupPathTemp = "/USB1" and
                    // drives[1] = "/USB1/". On other platforms the part after a "ctrl:" prefix is
                    // split the same way. In both branches the path needs at least one
                    // separator, or drives[1] is out of range.
                    if (System.Environment.OSVersion.Platform == PlatformID.WinCE) 
                    {
                        drives = Regex.Split(backupPathFull, "/");
                        backupPathTemp = string.Format("/{0}", drives[1]);
												drives[1] = string.Format("/{0}/",drives[1]);
                    } 
                    else 
                    {
                        drives = Regex.Split(backupPathFull.Substring(backupPathFull.IndexOf(':') + 1), "/");
                        backupPathTemp = string.Format("/{0}", drives[1]);
                        drives[1] = string.Format("/{0}/", drives[1]);
                    }

                    // A device counts as removable only when its name matches the first path
                    // segment, either exactly as "/USB1/" or by starting with "/USB1", and its
                    // type is Usb, UsbFlash or CF.
                    _removeableStorage = false;
                    System.Collections.Generic.List<StorageDeviceInfo> strInfo =
                            _dclController.GetStorageDevices();
                    foreach (StorageDeviceInfo str in strInfo)
                    {
                      
                        if(str.Name==drives[1] || str.Name.StartsWith(backupPathTemp))
                        {
                          if(str.Type == StorageDeviceType.Usb || 
                            str.Type == StorageDeviceType.UsbFlash ||
                            str.Type == StorageDeviceType.CF)
                          {
                            _removeableStorage = true;
                            break;
                          }
                        }
                    }

                    // The restore folder is accepted only if a BACKINFO subfolder exists under the
                    // text in the path box.
                    string BACKINFO=string.Format("{0}/BACKINFO",_pathTextBox.Text);

                    bool showMessageBox = false;
                    // For /USB paths the check uses System.IO directly on the local file system;
                    // other removable paths and controller paths go through the DCL FileSystem.
                    if (_removeableStorage)
                    {
                        // Access to removeable is made thru api protocol

                        if (backupPathFull.StartsWith("/USB")) 
                        {
                            //  Use File access
                            if (!Directory.Exists(BACKINFO))	showMessageBox = true;
                        }
                        else
                        {
                            // Use Dcl Filesystem
                            if(!_dclFileSystem.DirectoryExists(BACKINFO)) showMessageBox=true;
                        }
                    }
                    else
                    {
                        if(!_dclFileSystem.DirectoryExists(BACKINFO)) showMessageBox = true;
                    }

                    // A missing BACKINFO shows an error whose callback returns to Restore mode.
                    // Otherwise a Yes/No warning, with its own wording for removable media, hands
                    // the answer to _OnMessageBoxAnswer.
                    if(showMessageBox)
                    {
                        tpl.GTPUMessageBox.Show(this, 
                                                new tpl.MessageBoxEventHandler(_OnMessageBoxRestoreNoDirectory), 
                                                _tpsRM.GetString("VIEWBR_TXT_RWARNING_NOFOLDER"), 
                                                _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), 
                                                MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else
                    {
					    if (_removeableStorage) 
                        {
                            tpl.GTPUMessageBox.Show(this, new tpl.MessageBoxEventHandler(_OnMessageBoxAnswer), _tpsRM.GetString("VIEWBR_TXT_RWARNING_REMOVEABLE"), _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                        } 
                        else 
                        {
                            tpl.GTPUMessageBox.Show(this, new tpl.MessageBoxEventHandler(_OnMessageBoxAnswer), _tpsRM.GetString("VIEWBR_TXT_RWARNING"), _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                        }
                    }
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.RestoreAdvanced) 
                {
                    // The include radios map one to one onto filter values; with no radio checked
                    // the previous filter stays.
                    if (_rbIncludeAll.Checked) 
                    {
                        _restore_include_filter = RestoreInclude.All;
                    } 
                    else if (_rbIncludeCfg.Checked) 
                    {
                        _restore_include_filter = RestoreInclude.Configuration;
                    } 
                    else if (_rbIncludeModules.Checked) 
                    {
                        _restore_include_filter = RestoreInclude.RapidModules;
                    }
                    if (_rdIgnoreAll.Checked) 
                    {
                        _restore_ignore_filter = RestoreIgnore.All;
                    } 
                    else if (_rdIgnoreNone.Checked) 
                    {
                        _restore_ignore_filter = RestoreIgnore.None;
                    } 
                    else if (_rdOptions.Checked) 
                    {
                        // Options starts from None and adds only the ticked IDs. Ticking both
                        // gives SystemId | TemplateId, and ticking neither behaves like Ignore
                        // none.
                        _restore_ignore_filter = RestoreIgnore.None;
                        if (_chkSystemID.Checked)
                        {
                            _restore_ignore_filter |=  RestoreIgnore.SystemId;
                        }
                        if (_chkTemplateID.Checked)
                        {
                            _restore_ignore_filter |= RestoreIgnore.TemplateId;
                        }
                    }
                    // Returning to Restore keeps the filters for the next restore confirmation;
                    // nothing is restored here.
                    _modeMgr.Mode = ModeManager.GuiModes.Restore;
                }
            } 
            catch (GeneralException ge) 
            {
                // For a rejection with a report, this closes any progress dialog, drops the
                // BackupFinished subscription and returns to Welcome. It then shows the rejection
                // heading followed by the reported text.
                string reportMessage = string.Empty;
                if(ReportForBackupAndRestore(ge.HResult, out reportMessage))
                {
                    _closeProgressDialog();
                    _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);
                    _bBackupFinishedEventOn = false;
                    _modeMgr.Mode = ModeManager.GuiModes.Welcome;

                    tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_BACKUPREJECTHEADING") + reportMessage, _tpsRM.GetString("VIEWBR_TXT_CMDBACKUP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.HandleException(this, "ActionItem_Click", ge);
                }
            } 
            catch (Exception ex) 
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
		}

    /// <summary>
    /// Called when the missing-BACKINFO error is dismissed. It clears the staged-copy flag and the
    /// ignore filter and stays in Restore so another folder can be chosen.
    /// </summary>
    private void _OnMessageBoxRestoreNoDirectory(object sender, tpl.MessageBoxEventArgs me)
    {
        _bRemovableBackupCopied = false;
        _restore_ignore_filter = RestoreIgnore.None;
        _modeMgr.Mode = ModeManager.GuiModes.Restore;
    }

		/// <summary>
		/// Runs the restore after the user confirms. On WinCE with removable media the backup is
		/// first staged into TEMPBACKUP; otherwise the chosen folder is used directly with a ctrl:
		/// prefix. Both paths run CheckRestore before requesting mastership and calling Restore. An
		/// ID-mismatch rejection comes back here through a new message box, with an extra ignore
		/// flag set.
		/// </summary>
		private void _OnMessageBoxAnswer(object sender, tpl.MessageBoxEventArgs me) 
    {
            try 
            {
                if (me.DialogResult == DialogResult.Yes) 
                {
                    string restorePath = _pathTextBox.Text;
                    try 
                    {
                        // Check USB/CF cards
                        if (_removeableStorage && System.Environment.OSVersion.Platform == PlatformID.WinCE) 
                        {
                            
                            // Skipped on an ID-mismatch retry, when the staged copy from the first
                            // pass is still in place.
                            if(!_bRemovableBackupCopied)
                            {
                        				// Switch mode
                                _modeMgr.Mode = ModeManager.GuiModes.PrepareRestoreFromUSB;
                                // Launch progress form
                                _launchProgressDialog();
                                // Set wait cursor
                                Cursor.Current = Cursors.WaitCursor;
                                if (_prgView != null) _prgView.Refresh();

                                // Remove previous remains from earlier restore
                                try 
                                {
                                    // Clears leftovers from an earlier staging. The not-found
                                    // result means there is nothing to remove; any other failure
                                    // aborts the restore.
                                    _dclFileSystem.RemoveDirectory(TEMPBACKUP);
                                    // Switch mode
                                    _modeMgr.Mode = ModeManager.GuiModes.PrepareRestoreFromUSB;
                                } 
                                catch (GeneralException ge) 
                                {
                                    if (ge.HResult != RemoteFileNotFoundResult) 
                                    {
                                        ExceptionHelp.ReThrowException(this, "_OnMessageBoxAnswer_RemoveDirectory", ge);
                                    }
                                    // Else backup directory does not exist.
                                }
                                // Reset cursor
                                Cursor.Current = Cursors.Default;
                                // Create and copy client side backup to target system
                                Cursor.Current = Cursors.WaitCursor;
                                Refresh();

                                // Set before copying so that the catch below removes a partly
                                // copied folder through deleteTEMPBackupDir.
                                _bRemovableBackupCopied = true;
                                _dclFileSystem.CreateDirectory(TEMPBACKUP);
                                // Only the copy is guarded here. A failure while creating
                                // TEMPBACKUP reaches the outer GeneralException catch instead.
                                try
                                {
                                    _dclFileSystem.CopyDirectory(restorePath, TEMPBACKUP);
                                }
                                catch (Exception ex)
                                {
                                    // A failed copy undoes everything this pass set up: the event
                                    // subscription, the staged folder, the mode and the progress
                                    // dialog. It then rethrows with an added message.
                                    if (_bBackupFinishedEventOn)
                                    {
                                        _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);
                                        _bBackupFinishedEventOn = false;
                                    }
                                    if (_bRemovableBackupCopied)
                                    {
                                        deleteTEMPBackupDir();
                                        _bRemovableBackupCopied = false;
                                    }
                                    // Switch mode
                                    _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                                    // Close progress form
                                    _closeProgressDialog();
                                    Refresh();
                                    ExceptionHelp.ReThrowException(this, "_OnMessageBoxAnswer", ex, 
                                        " Copy from removable disk failed! ");
                                }
                            }
                            // Switch mode
                            _modeMgr.Mode = ModeManager.GuiModes.Restore;
                            // Close progress form
                            _closeProgressDialog();
                            Refresh();

                            // A rejection from CheckRestore is thrown before any mastership is
                            // requested and reaches the outer catch, which turns ID mismatches
                            // into a retry.
                            _dclController.CheckRestore(TEMPBACKUP, _restore_include_filter, _restore_ignore_filter);
                            // Switch mode
                            _modeMgr.Mode = ModeManager.GuiModes.RestoreInProgress;
                            _closeProgressDialog();
                            Refresh();
                            // Cleared once the check passes, so a later confirmation copies the
                            // backup afresh instead of reusing this staged copy.
                            _bRemovableBackupCopied = false;
                            try 
                            {
                                try 
                                {

                                    // Mastership failures and Restore rejections are handled
                                    // inside this block and are not passed to the outer catch, so
                                    // they never start the mismatch retry.
                                    RequestRestoreMastership();
                                    _masterTakenByRestore = true;
                                    _dclController.Restore(TEMPBACKUP, _restore_include_filter, _restore_ignore_filter, true);
                                } 
                                catch (GeneralException ge) 
                                {
                                    ExceptionHelp.HandleException(this, "_OnMessageBoxAnswer request master", ge);
                                }
                            } 
                            finally 
                            {
                                // Releases both resources only if both were taken;
                                // RequestRestoreMastership has already undone a partial grant.
                                if (_masterTakenByRestore) 
                                {
                                    _dclController.ReleaseMaster(MastershipResource.MotionSystem);
                                    _dclController.ReleaseMaster(MastershipResource.ControllerConfiguration);
                                    _masterTakenByRestore = false;
                                }
                            }
                        }
                        else
                        {
                            // An in-place restore runs on a ctrl: path, so "/hd0a/BACKUP/B1/"
                            // becomes "ctrl:/hd0a/BACKUP/B1/".
                            if (!restorePath.StartsWith("ctrl:")) 
                            {
                                restorePath = "ctrl:" + restorePath;
                            }

                            _dclController.CheckRestore(restorePath, _restore_include_filter, _restore_ignore_filter);
                            // Switch mode
                            _modeMgr.Mode = ModeManager.GuiModes.RestoreInProgress;
                            Refresh();

                            try 
                            {
                                try 
                                {
                                    RequestRestoreMastership();
                                    _masterTakenByRestore = true;
                                    _dclController.Restore(restorePath, _restore_include_filter, _restore_ignore_filter, false);
                                } 
                                catch (GeneralException ge) 
                                {
                                    ExceptionHelp.HandleException(this, "_OnMessageBoxAnswer request master", ge);
                                }
                            }
                            finally 
                            {
                                if (_masterTakenByRestore) 
                                {
                                    // Outside WinCE the release waits 5000 ms before giving
                                    // mastership back.
                                    if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                                    {
                                        System.Threading.Thread.Sleep(5000);
                                    }
                                    _dclController.ReleaseMaster(MastershipResource.MotionSystem);
                                    _dclController.ReleaseMaster(MastershipResource.ControllerConfiguration);
                                    _masterTakenByRestore = false;
                                }
                            }
                        }

                        // Outside WinCE the view waits for the controller connection to come back
                        // and then shows the restart message; on WinCE it closes and disposes
                        // itself at once.
                        if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                        {
                            _dclController.NetConnection +=
                                new ConnectionHandler(_dclController_NetConnection);
                        }
                        else
                        {
                            CloseMe();
                            Dispose(true);
                        }
                    }
                    catch (GeneralException ge)
                    {
                        string reportMessage = string.Empty;
                        bool showMessageAgin = false;


                        // Both mismatch codes add the matching ignore flags and re-ask using the
                        // reported text, wired again to this method, so Yes retries CheckRestore
                        // with the relaxed filter. Any other reported code deletes the staged copy
                        // if one exists.
                        if(ReportForBackupAndRestore(ge.HResult, out reportMessage))
                        {
                            switch((ReturnCodeRobAPI)ge.HResult)
                            {
                                case ReturnCodeRobAPI.DirRestoreSystemIdMisMatch:
                                    _restore_ignore_filter |= RestoreIgnore.SystemId;
                                    showMessageAgin = true;
                                    break;
                                case ReturnCodeRobAPI.DirRestoreSystemAndTemplateIdMisMatch:
                                    _restore_ignore_filter |= RestoreIgnore.TemplateId;
                                    _restore_ignore_filter |= RestoreIgnore.SystemId;
                                    showMessageAgin = true;
                                    break;
                                default:
                                    if (_bRemovableBackupCopied)
                                    {
                                        deleteTEMPBackupDir();
                                        _bRemovableBackupCopied = false;
                                    }
                                    break;
                            }

                            if (showMessageAgin)
                            {
					                        tpl.GTPUMessageBox.Show(this, new tpl.MessageBoxEventHandler(_OnMessageBoxAnswer), reportMessage, _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                            }
                            else
                            {
                                // Final rejection: clears the staged-copy flag and the ignore
                                // filter and goes back to Welcome before showing the heading plus
                                // the reported text.
                                _bRemovableBackupCopied = false;
                                _restore_ignore_filter = RestoreIgnore.None;
                                _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                                tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_RESTOREREJECTHEADING") + reportMessage, _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                            }
                        }
                        else
                        {
                            if (_bRemovableBackupCopied)
                            {
                                deleteTEMPBackupDir();
                                _bRemovableBackupCopied = false;
                            }
                            ExceptionHelp.HandleException(this, "_OnMessageBoxAnswer", ge);
                        }
                    } 
                    catch (Exception ex) 
                    {
                        ExceptionHelp.HandleException(this, "_OnMessageBoxAnswer", ex);
                    }
                } else {
                    // Answering No clears the staged-copy flag and the ignore filter and stays in
                    // Restore. Any TEMPBACKUP left behind is removed at the start of the next
                    // staging.
                    _bRemovableBackupCopied = false;
                    _restore_ignore_filter = RestoreIgnore.None;
                    _modeMgr.Mode = ModeManager.GuiModes.Restore;
                }
            } 
            finally 
            {
                // Restores the default cursor whichever branch ran, including after exceptions.
                Cursor.Current = Cursors.Default;
            }
		}

        /// <summary>
        /// Removes TEMPBACKUP if the file system object still exists; failures go to
        /// ExceptionHelp.HandleException.
        /// </summary>
        private void deleteTEMPBackupDir()
        {
            try
            {
                if(_dclFileSystem != null)
                {
                    _dclFileSystem.RemoveDirectory(TEMPBACKUP);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "deleteTEMPBackupDir", ex);
            }
        }
        
		/// <summary>
		/// Callback for the overwrite question in ShowPreBackupMessage. me.State carries the backup
		/// path that was passed to GTPUMessageBox.Show, and Yes starts CreateBackup with it. A
		/// missing path raises ArgumentException, which the generic catch handles.
		/// </summary>
		private void _OnOverwriteBackupAck(object sender, tpl.MessageBoxEventArgs me) 
    {
            try 
            {
                if (me.DialogResult == DialogResult.Yes) 
                {
                    string path = me.State as string;
                    if (path != null) 
                    {
                        try 
                        { 
                            Cursor.Current = Cursors.WaitCursor;
                        } 
                        finally 
                        {
                            Cursor.Current = Cursors.Default;
                        }
                        CreateBackup(path);
                    } 
                    else 
                    {
                        throw new System.ArgumentException(" Could not get path to Backup! ");
                    }
                }
            } 
            catch (GeneralException ge) 
            {
                string reportMessage = string.Empty;
                if(ReportForBackupAndRestore(ge.HResult, out reportMessage))
                {
                    _closeProgressDialog();
                    _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);
                    _bBackupFinishedEventOn = false;
                    _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                    tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_BACKUPREJECTHEADING") + reportMessage, _tpsRM.GetString("VIEWBR_TXT_CMDBACKUP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.HandleException(this, "ActionItem_Click", ge);
                }
            } 
            catch (Exception ex) 
            {
                ExceptionHelp.HandleException(this, "_OnOverwriteBackupAck", ex);
            }
		}

		/// <summary>
		/// Cancel steps back one level: from the advanced options to Restore, and from every other
		/// mode to Welcome.
		/// </summary>
		protected override void CancelItem_Click(object sender, EventArgs ce) 
    {
            try 
            {
                if (_modeMgr.Mode == ModeManager.GuiModes.RestoreAdvanced) 
                {
                    _modeMgr.Mode = ModeManager.GuiModes.Restore;
                } 
                else 
                {
                    _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
            }
		}

		/// <summary>
		/// Switches to the advanced restore options. OK there commits them through
		/// ActionItem_Click, and Cancel returns to Restore.
		/// </summary>
		private void _OnCmdBarItemZeroClick(object sender, EventArgs ce) 
    {
            try 
            {
                _modeMgr.Mode = ModeManager.GuiModes.RestoreAdvanced;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnCmdBarItemZeroClick", ex);
            }
		}

		/// <summary>
		/// Each picture button's Tag holds the mode it opens. Clicks are refused while a backup
		/// runs. Restore also needs the restore grant and no running Normal task; Backup needs the
		/// backup grant.
		/// </summary>
		private void _OnPicButtonClick(object sender, EventArgs e) 
        {
            try
            {
                if (_dclController.BackupInProgress)
                {
                    tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_BACKUPING"),
                      _tpsRM.GetString("COMMON_TXT_SYSINFOCAPTION"), MessageBoxIcon.Information,
                      MessageBoxButtons.OK);
                }
                else if (((ModeManager.GuiModes)((tap.TpsCtrlPicButtonEx)sender).Tag) == ModeManager.GuiModes.Restore)
                {
                    if (_grantRestore == null)
                    {
                        tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                            _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Information,
                            MessageBoxButtons.OK);
                    } 
                    else if (IsAnyTaskExecuting())
                    {
                        tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_TASKRUNNING"),
                            _tpsRM.GetString("COMMON_TXT_SYSINFOCAPTION"), MessageBoxIcon.Information,
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        _modeMgr.Mode = (ModeManager.GuiModes)((tap.TpsCtrlPicButtonEx)sender).Tag;
                        ActionItem.Enabled = true;
                    }
                }
                else
                {
                    if (_grantBackup == null)
                    {
                        tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                            _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Information,
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        _modeMgr.Mode = (ModeManager.GuiModes)((tap.TpsCtrlPicButtonEx)sender).Tag;
                        ActionItem.Enabled = true;
                    }
                }
            }
            catch (GeneralException ge)
            {
                // A mastership-taken result gets its own warning; other controller errors go to
                // the generic handler.
                if (ge.HResult == (int)ReturnCodeRobAPI.MotionSysMastershipTaken)
                {
                    tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_RESTOREREJECMASTERTHEADING"), _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.HandleException(this, "_OnPicButtonClick", ge);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnPicButtonClick", ex);
            }
        }

		/// <summary>
		/// Only one browser dialog exists at a time, so a click while it is open does nothing. It
		/// starts in the configured default folder when UseDefaultPath finds one, otherwise in the
		/// file system's current directory.
		/// </summary>
		private void _OnCmdFileBrowserClick(object sender, EventArgs e) 
    {
            try 
            {
                if (_browserDlg == null) 
                {
                    _browserDlg = new tpl.GTPUFolderBrowserDialog();
                    string defaultPath = string.Empty;
                    if (UseDefaultPath(out defaultPath) == true) 
                    {
                        _browserDlg.InitialDirectory = defaultPath;
                        _browserDlg.SelectedPath = defaultPath;
                    } 
                    else 
                    {
                        _browserDlg.InitialDirectory = _dclFileSystem.CurrentDirectory;
                        _browserDlg.SelectedPath = _dclFileSystem.CurrentDirectory;
                    }
                    _browserDlg.Title = _tpsRM.GetString("COMMON_TXT_FDLGOPENDIRTITLE") ;
                    _browserDlg.Closed += new EventHandler(this._OnBrowserDlgClosed);

                    _browserDlg.ShowMe(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnCmdFileBrowserClick", ex);
            }
    }

		/// <summary>
		/// Normalises the chosen folder. A trailing "/" is added, the text box shows the path
		/// without "ctrl:", and the file system gets the ctrl: form. Example: "/hd0a/BACKUP" shows
		/// as "/hd0a/BACKUP/" and sets the current directory to "ctrl:/hd0a/BACKUP/", while
		/// "ctrl:/hd0a/X/" shows as "/hd0a/X/".
		/// </summary>
		private void _OnBrowserDlgClosed(object sender, EventArgs e) 
    {
            try 
                {
                    string dialogPath = String.Empty;
                    if (_browserDlg != null) 
                    {
                        if (_browserDlg.DialogResult==DialogResult.OK) 
                        {
                            dialogPath = _browserDlg.SelectedPath;
                            if (!dialogPath.EndsWith("/")) 
                            {
                                dialogPath += "/";
                            }
                            
                            // /USB paths are used as they stand, both for display and for the
                            // current directory.
                            if (dialogPath.StartsWith("/USB"))
                            {
                                _pathTextBox.Text = dialogPath;
                            }
                            else if(!dialogPath.StartsWith("ctrl:")) 
                            { 
                                _pathTextBox.Text = dialogPath;
                                dialogPath = string.Format("ctrl:{0}", dialogPath);
                            }
                            else 
                            {
                                _pathTextBox.Text = dialogPath.Substring(5);
                            }

                            _dclFileSystem.CurrentDirectory = dialogPath;

                            // In Backup mode the proposed name is checked again for uniqueness in
                            // the new folder, and all three text boxes are refreshed.
                            if (_modeMgr.Mode == ModeManager.GuiModes.Backup) 
                            {
                                string path = _pathTextBox.Text;
                                string uniqueName = CreateUniqueName(path, _nameTextBox.Text);
                                
                                UpdateTextBoxes(path, uniqueName);
                            }
                        }
                        // The dialog is disposed and cleared whether or not OK was pressed, which
                        // lets _OnCmdFileBrowserClick open a new one.
                        try 
                        {
                            if (_browserDlg != null) 
                            {
                              _browserDlg.Dispose();
                            }
                            _browserDlg = null;
                        } 
                        catch (Exception ex) 
                        {
                            ExceptionHelp.HandleException(this, "_OnBrowserDlgClosed", ex);
                        }
                    }
                } 
                catch (Exception ex) 
                {
                    ExceptionHelp.HandleException(this, "_OnBrowserDlgClosed", ex);
                }
		}

		/// <summary>
		/// Opens the keypad pre-filled with the current name. Validation happens in the Closing
		/// handler and the result is applied in the Closed handler.
		/// </summary>
		private void _OnCmdAlphapadClick(object sender, EventArgs e) 
    {
            try 
            { 
                tpl.AlphaPad alphaPad = new tpl.AlphaPad();
                
                alphaPad.SelectedText = _nameTextBox.Text;
                alphaPad.Enabled = true;
                alphaPad.Text = _tpsRM.GetString("VIEWBR_TXT_FDLGBACKUPTITLE");
                alphaPad.Closing += new CancelEventHandler(this._OnAlphapadClosing);
                alphaPad.Closed += new EventHandler(this._OnAlphapadClosed);
                alphaPad.ShowMe(this);
            } 
            catch (Exception ex) 
            {
                ExceptionHelp.HandleException(this, "_OnCmdAlphapadClick", ex);
            }
		}
		/// <summary>
		/// Setting e.Cancel keeps the keypad open when OK is pressed with an empty name or one
		/// containing a character that _backupFolderNameOK rejects.
		/// </summary>
		private void _OnAlphapadClosing(object sender, CancelEventArgs e) 
    {	  
            try 
            {
                tpl.AlphaPad alphaKeyboard = (tpl.AlphaPad)sender;
                if (alphaKeyboard.DialogResult == DialogResult.OK) 
                {
                    if (_backupFolderNameOK(alphaKeyboard.SelectedText) == false 
                        || (alphaKeyboard.SelectedText == String.Empty)) 
                    {
                        tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_FDLGERRFOLDER"), _tpsRM.GetString("VIEWBR_TXT_RHWARNING"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                        e.Cancel = true;
                    }
                }
            } 
            catch (Exception ex) 
            {
                ExceptionHelp.HandleException(this, "_OnAlphapadClosing", ex);
            }
    }
 
		/// <summary>
		/// Applies an accepted name and rebuilds the full target: path "/hd0a/BACKUP/" and name
		/// "B1" give "/hd0a/BACKUP/B1/". The keypad is disposed whether or not OK was pressed.
		/// </summary>
		private void _OnAlphapadClosed(object sender, EventArgs e) 
    {	  
            try 
            {
                tpl.AlphaPad alphaKeyboard = (tpl.AlphaPad)sender;
                if (alphaKeyboard.DialogResult == DialogResult.OK) 
                {
                    string resultName = alphaKeyboard.SelectedText;
                    if(resultName.EndsWith("/"))
                    {
                        resultName=resultName.Remove(resultName.Length-1,1);
                    } 
                    _nameTextBox.Text = resultName;
                    _createdAtTB.Text		= string.Format("{0}{1}/",_pathTextBox.Text,_nameTextBox.Text);
                }
                alphaKeyboard.Dispose();
            } 
            catch (Exception ex) 
            {
                ExceptionHelp.HandleException(this, "_OnAlphapadClosed", ex);
            }
		}

        /// <summary>
        /// Builds two 256x280 panels side by side at x 36 and x 348. The include panel defaults to
        /// All, and the ignore panel defaults to Ignore all with both ID boxes disabled. Only the
        /// panels go into _components; their child controls are held by the panels.
        /// </summary>
        private void _CreateAdvancedRestoreView()
        {
            try
            {
                // Panel include
                _pnlinclude = new Panel();
                _pnlinclude.Size = new Size(256, 280);
                _pnlinclude.Location = new Point(36, 40);
                _components.Add(_pnlinclude);

                _rblblTitle	= new Label();
                _rblblTitle.Font	= tpl.TpsFont.Font12b;
                _rblblTitle.Text	= _tpsRM.GetString("VIEWBR_TXT_INCLUDE");
                _rblblTitle.Size	= new Size(208, 24);
                _rblblTitle.Location	= new Point(16, 16);
                _pnlinclude.Controls.Add(_rblblTitle);

                _rbIncludeAll = new RadioButton();
                _rbIncludeAll.Font	= tpl.TpsFont.Font12b;
                _rbIncludeAll.Text	= _tpsRM.GetString("VIEWBR_TXT_SELIALL");
                _rbIncludeAll.Size	= new Size(176, 24);
                _rbIncludeAll.Location	= new Point(40, 56);
                _rbIncludeAll.Checked	= true;
                _pnlinclude.Controls.Add(_rbIncludeAll);

                _rbIncludeCfg = new RadioButton();
                _rbIncludeCfg.Font	= tpl.TpsFont.Font12b;
                _rbIncludeCfg.Text	= _tpsRM.GetString("VIEWBR_TXT_SELICFG");
                _rbIncludeCfg.Size	= new Size(176, 24);
                _rbIncludeCfg.Location	= new Point(40, 104);
                _rbIncludeCfg.Checked	= false;
                _pnlinclude.Controls.Add(_rbIncludeCfg);
                
                _rbIncludeModules = new RadioButton();
                _rbIncludeModules.Font	= tpl.TpsFont.Font12b;
                _rbIncludeModules.Text	= _tpsRM.GetString("VIEWBR_TXT_SELIMOD");
                _rbIncludeModules.Size	= new Size(176, 24);
                _rbIncludeModules.Location	= new Point(40, 144);
                _pnlinclude.Controls.Add(_rbIncludeModules);

                // Panel ignore
                _pnlignore = new Panel();
                _pnlignore.Size = new Size(256, 280);
                _pnlignore.Location = new Point(348, 40);
                _components.Add(_pnlignore);

                _lblTitle	= new Label();
                _lblTitle.Font	= tpl.TpsFont.Font12b;
                _lblTitle.Text	= _tpsRM.GetString("VIEWBR_TXT_IGNORE");
                _lblTitle.Size	= new Size(208, 24);
                _lblTitle.Location	= new Point(16, 16);
                _pnlignore.Controls.Add(_lblTitle);

                _rdIgnoreAll = new RadioButton();
                _rdIgnoreAll.Font	= tpl.TpsFont.Font12b;
                _rdIgnoreAll.Text	= _tpsRM.GetString("VIEWBR_TXT_SELMALL");
                _rdIgnoreAll.Size	= new Size(176, 24);
                _rdIgnoreAll.Location	= new Point(40, 56);
                _rdIgnoreAll.Checked	= true;
                _rdIgnoreAll.CheckedChanged += new EventHandler(this._On_radiosChanged);
                _pnlignore.Controls.Add(_rdIgnoreAll);

                _rdIgnoreNone = new RadioButton();
                _rdIgnoreNone.Font	= tpl.TpsFont.Font12b;
                _rdIgnoreNone.Text	= _tpsRM.GetString("VIEWBR_TXT_SELMNONE");
                _rdIgnoreNone.Size	= new Size(176, 24);
                _rdIgnoreNone.Location	= new Point(40, 96);
                _rdIgnoreNone.Checked	= false;
                _rdIgnoreNone.CheckedChanged += new EventHandler(this._On_radiosChanged);
                _pnlignore.Controls.Add(_rdIgnoreNone);

                _rdOptions = new RadioButton();
                _rdOptions.Font	= tpl.TpsFont.Font12b;
                _rdOptions.Text	= _tpsRM.GetString("VIEWBR_TXT_SELMOPT");
                _rdOptions.Size	= new Size(176, 24);
                _rdOptions.Location	= new Point(40, 136);
                _rdOptions.Checked	= false;
                _rdOptions.CheckedChanged += new EventHandler(this._On_radiosChanged);
                _pnlignore.Controls.Add(_rdOptions);

                _chkSystemID = new CheckBox();
                _chkSystemID.Font	= tpl.TpsFont.Font12b;
                _chkSystemID.Text	= _tpsRM.GetString("VIEWBR_TXT_SELMOPT1");
                _chkSystemID.Size	= new Size(144, 24);
                _chkSystemID.Location	= new Point(64, 160);
                _chkSystemID.Enabled	= false;
                _chkSystemID.Checked	= false;
                _pnlignore.Controls.Add(_chkSystemID);

                _chkTemplateID = new CheckBox();
                _chkTemplateID.Font	= tpl.TpsFont.Font12b;
                _chkTemplateID.Text	= _tpsRM.GetString("VIEWBR_TXT_SELMOPT2");
                _chkTemplateID.Size	= new Size(144, 24);
                _chkTemplateID.Location	= new Point(64, 200);
                _chkTemplateID.Enabled	= false;
                _chkTemplateID.Checked	= false;
                _pnlignore.Controls.Add(_chkTemplateID);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_CreateAdvancedRestoreView", ex);
            }
        }

		/// <summary>
		/// Lays out the two buttons symmetrically. With the 640-pixel width the backup button is
		/// centred on x 195 and the restore button on 640 - 195 = 445, both 20 pixels above the
		/// vertical centre, each with a 244x35 label 8 pixels below. A button and its label are
		/// built when its grant exists or the view level is not expert.
		/// </summary>
		private void _CreatePictureButtons() 
    {
            try 
            {
                int baseline = 195;
                int rightbaseline = this.Width - baseline;
                int yoffs = 8;	// Offset from bottom of buttons
                int width = 244;	// Width of text boxes
                int height = 35;	// Height of text boxes

                if (_grantBackup != null || (null==_grantBackup && !tap.UASViewLevelTypes.expert.ToString().Equals(_uasViewLevel))) 
                {
                _picButtonBackup = new tap.TpsCtrlPicButtonEx();  /*SPR 72926 name given for button*/
                _picButtonBackup.Name = "BacResBacBtn";
                _picButtonBackup.TextPos = tap.TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.Below;
                _picButtonBackup.UpImage = _tpsRM.GetImage("TpsBackup.gif");
                _picButtonBackup.DownImage = _tpsRM.GetImage("TpsBackupPressed.gif");
                _picButtonBackup.Tag = ModeManager.GuiModes.Backup;
                _picButtonBackup.Location = new Point(baseline - _picButtonBackup.Width / 2, (this.Height - _picButtonBackup.Height) / 2 - 20);
                _picButtonBackup.ConnectionLinePos = tap.TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.None;
                _picButtonBackup.Click += new EventHandler(this._OnPicButtonClick);
                _components.Add(_picButtonBackup);

                tpl.TpsLabel lbl = _lblBackup = new tpl.TpsLabel();
                lbl.WordWrap = true;
                lbl.Font = tpl.TpsFont.Font10b;
                lbl.TextAlignment = ContentAlignment.TopCenter;
                lbl.Width = width;
                lbl.Height = height;
                lbl.Location = new Point(baseline - lbl.Width / 2, _picButtonBackup.Bottom + yoffs);
                lbl.Text = _tpsRM.GetString("VIEWBR_TXT_BBACKUP");
                _components.Add(lbl);
                }

                if (_grantRestore != null || (null==_grantRestore && !tap.UASViewLevelTypes.expert.ToString().Equals(_uasViewLevel))) 
                {
                _picButtonRestore = new tap.TpsCtrlPicButtonEx();  /*SPR 72926 name given for button*/
                _picButtonRestore.Name = "BacResResBtn";
                _picButtonRestore.TextPos = tap.TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.Below;
                _picButtonRestore.UpImage = _tpsRM.GetImage("TpsRestore.gif");
                _picButtonRestore.DownImage = _tpsRM.GetImage("TpsRestorePressed.gif");
                _picButtonRestore.Tag = ModeManager.GuiModes.Restore;
                _picButtonRestore.Location = new Point(rightbaseline - _picButtonRestore.Width / 2, (this.Height - _picButtonRestore.Height) / 2 - 20);
                _picButtonRestore.ConnectionLinePos = tap.TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.None;
                _picButtonRestore.Click += new EventHandler(this._OnPicButtonClick);
                _components.Add(_picButtonRestore);

                tpl.TpsLabel lbl = _lblRestore = new tpl.TpsLabel();
                lbl.WordWrap = true;
                lbl.Font = tpl.TpsFont.Font10b;
                lbl.TextAlignment = ContentAlignment.TopCenter;
                lbl.Width = width;
                lbl.Height = height;
                lbl.Location = new Point(rightbaseline - lbl.Width / 2, _picButtonRestore.Bottom + yoffs);
                lbl.Text = _tpsRM.GetString("VIEWBR_TXT_BRESTORE");
                _components.Add(lbl);
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "_CreatePictureButtons", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_CreatePictureButtons", gex);
            }
		}

    /// <summary>
    /// Reads the three UAS rights and the view level. Whether each grant is null drives button
    /// creation, the click checks and configuration writes.
    /// </summary>
    private void _GetUASInfo()
    {
        try 
        {
            _grantRestore = _dclController.CheckUASRights("UAS_RESTORE");
            _grantBackup = _dclController.CheckUASRights("UAS_BACKUP");
            _grantCfg = _dclController.CheckUASRights("UAS_CFG_WRITE");
            _uasViewLevel = _tpsFPSystemSettings.GetProperty("UASViewLevel", "level");
        } 
        catch(GeneralException ge) 
        {
            ExceptionHelp.ReThrowException(this, "_GetUASInfo", ge);
        }
        catch(Exception gex) 
        {
            ExceptionHelp.GenerateException(this, "_GetUASInfo", gex);
        }
    }

		/// <summary>
		/// Enables both command items; the constructor's system-failure branch then disables cancel
		/// again.
		/// </summary>
		private void _CreateCmdBarAndCmdItems() 
    {
            try 
            {
                ActionItemEnabled = true;
                CancelItemEnabled = true;
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_CreateCmdBarAndCmdItems", gex);
            }
		}

		/// <summary>
		/// Layout for 640x390: the path box is 70% wide (448) and the browse button 20% (128), so
		/// the pair starts at x = (640 - 576) / 2 = 32, at y = 260 - 1.5 box heights. The name row
		/// sits two box heights above, and the created-at box two below and widened to 576. Box
		/// height is the measured height of "Default" plus 2.
		/// </summary>
		private void _CreateTextBoxAndBtns() 
    {
  		      try
            {
                // Profile path text box
                _pathTextBox = new TextBox();
                _pathTextBox.Font = tpl.TpsFont.Font13;
                _pathTextBox.TextAlign = HorizontalAlignment.Left;
                _pathTextBox.ReadOnly = true;
                _pathTextBox.BackColor = Color.White;
                SizeF size = this.CreateGraphics().MeasureString("Default", _pathTextBox.Font);
                _pathTextBox.Size = new Size(70 * this.Width / 100, (int)size.Height+2);

                // Profile name text box
                _nameTextBox = new TextBox();
                _nameTextBox.Font = tpl.TpsFont.Font13;
                _nameTextBox.TextAlign = HorizontalAlignment.Left;
                _nameTextBox.Size = _pathTextBox.Size;
                _nameTextBox.ReadOnly = true;
                _nameTextBox.BackColor = Color.White;

                // Profile created at text box
                _createdAtTB = new TextBox();
                _createdAtTB.Font = tpl.TpsFont.Font13;
                _createdAtTB.TextAlign = HorizontalAlignment.Left;
                _createdAtTB.ReadOnly = true;
                _createdAtTB.Size = new Size(_pathTextBox.Size.Width + 20 * this.Width / 100, 
                    _pathTextBox.Size.Height);

                _components.Add(_pathTextBox);
                _components.Add(_nameTextBox);
                _components.Add(_createdAtTB);

                // File browse btn
                _cmdFileBrowser = new tpl.Button();
                _cmdFileBrowser.Name = "BacResFileBrwBtn";
                _cmdFileBrowser.Font = tpl.TpsFont.Font14b;
                _cmdFileBrowser.Text = "...";
                _cmdFileBrowser.Size = new Size(20 * this.Width / 100, _pathTextBox.Height);
                _cmdFileBrowser.Click += new EventHandler(this._OnCmdFileBrowserClick);

                // Alphapad button
                _cmdAlphapad = new tpl.Button();
                _cmdAlphapad.Name = "BacResAlphaPadBtn";
                _cmdAlphapad.Font = tpl.TpsFont.Font14;
                _cmdAlphapad.Text = _tpsRM.GetString("COMMON_TXT_FDLGABC");
                _cmdAlphapad.Size = _cmdFileBrowser.Size;
                _cmdAlphapad.Click += new EventHandler(this._OnCmdAlphapadClick);

                // Add controls
                _pathTextBox.Location = new Point((this.Width-(_pathTextBox.Width + _cmdFileBrowser.Width))/2, 
                    2*this.Height / 3 - (int)(_pathTextBox.Height * 1.5));
                _cmdFileBrowser.Location = new Point (_pathTextBox.Right, _pathTextBox.Top);
                _nameTextBox.Location = new Point(_pathTextBox.Location.X, _pathTextBox.Location.Y - (_pathTextBox.Height * 2));
                _cmdAlphapad.Location = new Point (_nameTextBox.Right, _nameTextBox.Top);
                _createdAtTB.Location = new Point(_pathTextBox.Location.X, _pathTextBox.Location.Y + (_pathTextBox.Height * 2));
                _components.Add(_cmdFileBrowser);
                _components.Add(_cmdAlphapad);
            } 
            catch (Exception ex)  
            {
                ExceptionHelp.GenerateException(this, "_CreateTextBoxAndBtns", ex);
            }
            
		}
        #region Utility functions
        /// <summary>
        /// Maps a controller result code to a localized explanation for the rejection dialogs. The
        /// three numeric constants are cast to the enum so they can share the switch; unlisted
        /// codes are traced with their value and leave message empty.
        /// </summary>
        private bool ReportForBackupAndRestore(int hRes, out string message) 
        {
            bool retval=true;
            message = string.Empty;

            try
            {
                ReturnCodeRobAPI code = (ReturnCodeRobAPI)hRes;

                switch (code) 
                {
                    case (ReturnCodeRobAPI)RemoteFileNotFoundResult:
                    case (ReturnCodeRobAPI)RemoteFileErrorResult:
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPREMOTEFILEERR");
                        break;

                    case ReturnCodeRobAPI.FilRepcrDownMaxReached:
                        // NativeFS: URL_PROT_FILREPCR_DOWN_MAXCOUNT_REACHED
                        message = _tpsRM.GetString("VIEWBR_TXT_MAXLIMITERR");
                        break;

                    case ReturnCodeRobAPI.NativeFsGeneralFileErr:
                        // NativeFS: GENERAL_FILE_ERROR
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPGENERALFILEERR");
                        break;

                    case ReturnCodeRobAPI.NativeFsDevFull:
                        // NativeFS: DEV_FULL
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPDEVFULL");
                        break;

                    case ReturnCodeRobAPI.FileOpenError:
                        // NativeFS: FILE_OPEN_ERROR
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTOREINVALIDPATH");
                        break;

                    case ReturnCodeRobAPI.NativeFsDevInvalid:
                        // NativeFS: DEV_INVALID
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPDEVINVALID");
                        break;

                    case ReturnCodeRobAPI.NativeFsMkdirFailed:
                        // NativeFS: MKDIR_FAILED
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPUNABLECREATEDIR");
                        break;

                    case ReturnCodeRobAPI.DirRestoreNotExist:
                        // NativeFS: URL_NOT_MOUNTED
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTOREDIRNOTEXIST");
                        break;

                    case ReturnCodeRobAPI.NativeFSDirNotEmpty:
                        // NativeFS: RMDIR_FAILED & DIR_BUSY & DIR_NOT_EMPTY
                        message = _tpsRM.GetString("VIEWBR_TXT_BACKUPDIRNOTEMPTY");
                        break;

                    case ReturnCodeRobAPI.DirRestoreSystemIdMisMatch:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTORESYSTEMIDMISMATCH");
                        break;

                    case ReturnCodeRobAPI.DirRestoreSystemAndTemplateIdMisMatch:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTORETEMPLATEIDMISMATCH");
                        break;

                    case ReturnCodeRobAPI.DirRestoreNotComplete:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTOREDIRNOTCOMPL");
                        break;

                    case ReturnCodeRobAPI.DirRestoreCfgNok:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTORECFGNOK");
                        break;

                    case ReturnCodeRobAPI.RestoreNotByInterface:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTOREJBYSAFETY");
                        break;

                    case (ReturnCodeRobAPI)RestoreRejectedByExecStateResult:
                        // Restore
                        message = _tpsRM.GetString("VIEWBR_TXT_RESTOREJEXESTATE");
                        break;

                    default:
                        Dcl.NetTrace.Write("[TpsViewBackupAndRestore] ReportForBackupAndRestore hRES = {0}\n", hRes);
                        retval = true;
                        break;
                }
            }
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "ReportForBackupAndRestore", ge);
            }
            catch (Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "ReportForBackupAndRestore", gex);
            }
            return retval;
        }

        /// <summary>
        /// Naming scheme:
        /// 1) pre-defined profile name stored in backup parameter or
        /// 2) controller name_time-date.
        /// </summary>
        private string CreateName()
        {
            // The configured backup_name wins. Otherwise the name is the system name, then
            // "_Backup_", then the controller date as the year followed by a two-digit month and a
            // two-digit day.
            string result = BackupName;
            if(result.Length == 0)
            {
                DateTime dt = _dclController.Time;
                string datestr = _formatDate(dt.Year, dt.Month, dt.Day);
                result = String.Format("{0}_Backup_{1}", _dclController.SystemName, datestr); 
            }
            return result;
        }
        /// <summary>
        /// Determines whether the provided name is unique. 
        /// When it is not unique then a
        /// new name is constructed from the provided name by appending an
        /// index to the provided name; the new name is then unique.
        /// </summary>
        private string CreateUniqueName(string path, string name)
        {
            // Example: if "B1" exists under path, "B1_1" is tried, then "B1_2", and the first
            // missing name is used. A GeneralException from DirectoryExists ends the search, and
            // the finally keeps the candidate that was being checked when it was thrown.
            string result = name;
            if(UseUniqueName)
            {
                string unique = name;
                try
                {
                    int index = 0;
                    while(_dclFileSystem.DirectoryExists(path + unique))
                    {
                        index++;
                        unique = String.Format("{0}_{1}", name, index.ToString());
                    }
                }
                catch(GeneralException)
                {
                    // do nothing;
                }
                finally
                {
                    result = unique;
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the created-at text equal to path + name + "/"; callers pass path with its
        /// trailing slash.
        /// </summary>
        private void UpdateTextBoxes(string path, string name)
        {
            _pathTextBox.Text = path;
            _nameTextBox.Text = name;
            _createdAtTB.Text =  String.Format("{0}{1}/", path, name);
        }

        /// <summary>
        /// Expands a leading environment-variable volume. The volume is the text before the first
        /// ':' or '/' when that separator is at index 2 or later, or the whole path when there is
        /// none; a separator at index 0 or 1 leaves the path unchanged, as does an unset variable.
        /// Example: "BACKUP:/daily" with BACKUP set to "/hd0a/bk" gives "/hd0a/bk//daily",
        /// collapsed to "/hd0a/bk/daily"; "BACKUP:" alone gives "/hd0a/bk".
        /// </summary>
        private string ConvertFilePath(string path)
        {
            string result = path;
            try
            {
                char[] seps = {':','/'};
                int index = path.IndexOfAny(seps);
                string volume = String.Empty;
                if(index > 1)
                {
                    volume = path.Substring(0,index);
                }
                if(index < 0)
                {
                    volume = path;
                }
                if((volume != null) && (volume.Length > 0))
                {
                    string rest = String.Empty;;
                    _dclController.GetEnvVariable(volume, ref rest);
                    if((rest != null) && (rest.Length > 0))
                    {
                        if(index < 0)
                        {
                            result = rest;
                        }
                        else
                        {
                            index++;
                            if(path.Length > index)
                            {
                                string tail = path.Substring(index);
                                result = String.Format("{0}/{1}", rest, tail);
                                result = result.Replace("//", "/");
                            }
                            else
                            {
                                result = rest;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "ConvertFilePath", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns true with a path ending in "/" only when a configured backup path exists after
        /// variable expansion. A missing folder yields false and an empty path, so callers fall
        /// back to other sources.
        /// </summary>
        private bool UseDefaultPath(out string path)
        { 
            bool retval = false;
            path = string.Empty;
            try
            {
                retval = UpdateBackupPath(out path);
                if(retval == true && (path != null && path != string.Empty))
                {
                    path = ConvertFilePath(path);
                    if(_dclFileSystem.DirectoryExists(path))
                    {
                        if(!path.EndsWith("/"))
                        {
                            path = path + "/";
                        }
                    }
                    else
                    {
                        path = string.Empty;
                        retval = false;
                    }
                }
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "UseDefaultPath", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.GenerateException(this, "UseDefaultPath", gex);
            }
            return retval;
        }

        /// <summary>
        /// Prefers the backup_path configuration parameter. When it is empty the stored default
        /// path is used, and if writing it into backup_path succeeds, which needs the
        /// configuration-write grant, the stored default is cleared so the path lives only in
        /// configuration.
        /// </summary>
        private bool UpdateBackupPath(out string path)
        {
            bool retval = false;
            path = String.Empty;
            try
            {
                path = BackupPath;
                retval = path.Length > 0;
                if(retval == false)
                {
                    retval = _fpSysSettings.UseDefaultPath(out path);
	                if(retval && WriteBackupPath(path))
		            {
			            using(FPDefPathSysSettings fp = new FPDefPathSysSettings())
			            {
				            fp.SetAndStoreBackupRestoreDefPath(string.Empty);
			            }
	                }
                }
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "UpdateBackupPath", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.GenerateException(this, "UpdateBackupPath", gex);
            }
            return retval;
        }

        /// <summary>
        /// Runs UpdateBackupPath for its side effect of moving the stored default path into
        /// configuration; the returned path is discarded.
        /// </summary>
        public void UpdateBackupSettings()
        {
            string retVal = string.Empty;
            UpdateBackupPath(out retVal);
        }
        #endregion
        /// <summary>
        /// Treats a missing folder as usable. For an existing folder the listing is taken with that
        /// folder as the current directory, which is set back afterwards. A null listing or more
        /// than two entries makes the folder not usable.
        /// </summary>
        private bool _backupDirectoryOK(string dirPath)
        {
            bool result = true;
            try
            {
                if(_dclFileSystem.DirectoryExists(dirPath)) 
                {
                    string currpath = _dclFileSystem.CurrentDirectory;
                    _dclFileSystem.CurrentDirectory = dirPath;
                    DclFileInfo[] files;
                    _dclFileSystem.GetFiles("", out files);
                    if(files == null)
                    {
                        result = false;
                    }
                    else if(files.Length > 2)
                    {
                        result = false;
                    }
                    _dclFileSystem.CurrentDirectory = currpath;
                }
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_backupDirectoryOK", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.GenerateException(this, "_backupDirectoryOK", gex);
            }
            return result;
        }
		/// <summary>
		/// Subscribes to BackupFinished before the backup is started, then starts it and switches
		/// to BackupInProgress. A /USB target is redirected to an emptied controller staging
		/// folder, which _OnBackupFinishedUpdate copies to the USB folder on success.
		/// </summary>
		private void CreateBackup(string backupPath) 
    {
            try 
            { 
                tmpBackupDir = backupPath;
                // Launch progress form
                _launchProgressDialog();
                // Subscribe to the backup event handler
                _dclController.BackupFinished += new BackupEventHandler(_OnBackupFinished);
                _bBackupFinishedEventOn = true;

				if (backupPath.StartsWith("/USB"))
				{
					tmpBackupDir = "ctrl:/hd0a/temp/USB_BACKUP/";

					orgBackupDir = backupPath;
					backupFromUSB = true;
					using(FileSystem dclFilesystem = new FileSystem())
					{
						// Older staging content is removed so the later copy to USB holds only
						// this backup.
						if(dclFilesystem.DirectoryExists(tmpBackupDir))
						{
							dclFilesystem.RemoveDirectory(tmpBackupDir);
						}
						dclFilesystem.CreateDirectory(tmpBackupDir);
					}
				}
				else
				{
					backupFromUSB = false;
				}

                // Starts the backup process
                _dclController.Backup(tmpBackupDir);
                _modeMgr.Mode = ModeManager.GuiModes.BackupInProgress;
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "ExecuteBackup", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "ExecuteBackup", gex);
            }
		}

		/// <summary>
		/// A folder counts as holding a backup only if BACKINFO, BACKINFO/backinfo.txt and
		/// system.xml all exist. A missing trailing separator is added first.
		/// </summary>
		private bool ContainsBackup(string backupPath) 
    {
            try 
            {
                string testPath = backupPath;
                if (!testPath.EndsWith("/") && !testPath.EndsWith("\\"))
                {
                    testPath += "/";
                }
                if (!_dclFileSystem.DirectoryExists(testPath+"BACKINFO"))
                {
                    return false;
                }
                if (!_dclFileSystem.FileExists(testPath + "BACKINFO/backinfo.txt"))
                {
                    return false;
                }
                if (!_dclFileSystem.FileExists(testPath + "system.xml"))
                {
                    return false;
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "ContainsBackup", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "ContainsBackup", gex);
            }
            return true;
		}

		/// <summary>
		/// Reached when the chosen folder exists and is not usable as it is. An existing backup can
		/// be overwritten after Yes, with the path passed as message-box state; any other content
		/// only gives a warning, and no backup starts.
		/// </summary>
		private void ShowPreBackupMessage(string backupPath) 
    {
            try 
            {
                if (ContainsBackup(backupPath)) 
                {
                    tpl.GTPUMessageBox.Show(this, new tpl.MessageBoxEventHandler(_OnOverwriteBackupAck), _tpsRM.GetString("VIEWBR_TXT_REPLEXISTBACKUP"), _tpsRM.GetString("VIEWBR_TXT_REPLBACKUPCAPT"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo, backupPath);
                } 
                else 
                {
                    tpl.GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWBR_TXT_BACKUPDIRNOTEMPTY"), _tpsRM.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "ShowPreBackupMessage", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "ShowPreBackupMessage", gex);
            }
		}

    /// <summary>
    /// The advanced panels are on MainPanel only in RestoreAdvanced. Removing a control that is not
    /// in the collection has no effect in Windows Forms, so repeated calls do not fail.
    /// </summary>
    private void _AddRemoveAdvancedRestoreControls()
    {
        try
        {
            if (ModeManager.GuiModes.RestoreAdvanced == _modeMgr.Mode) 
            { // In restore mode
                MainPanel.Controls.Add(_pnlignore);
                MainPanel.Controls.Add(_pnlinclude);
            } 
            else 
            { // In backup or welcome mode
                MainPanel.Controls.Remove(_pnlignore);
                MainPanel.Controls.Remove(_pnlinclude);
            }
        }
        catch(Exception gex)
        {
            ExceptionHelp.GenerateException(this, "_AddRemoveAdvancedRestoreControls", gex);
        }
    }

    /// <summary>
    /// Rejects names containing \ / : * ? " &lt; &gt; |. An empty name passes here and is rejected
    /// by the Closing handler instead.
    /// </summary>
    private bool _backupFolderNameOK(string folder)
    {
        bool result = true;
        try
        {
            if(folder.IndexOf("\\") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("/") != -1)
            {
                result = false;
            }
            if(folder.IndexOf(":") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("*") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("?") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("\"") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("<") != -1)
            {
                result = false;
            }
            if(folder.IndexOf(">") != -1)
            {
                result = false;
            }
            if(folder.IndexOf("|") != -1)
            {
                result = false;
            }
        }
        catch(Exception gex)
        {
            ExceptionHelp.GenerateException(this, "_backupFolderNameOK", gex);
        }
    return result;
    }

    /// <summary>
    /// Outside Backup and Restore the five path and name controls are removed. Inside them the
    /// folder is chosen in this order: the configured default path, then the last used path if it
    /// still exists, then the BACKUP environment folder (created if missing), and finally the
    /// current directory if that lookup throws.
    /// </summary>
    private void _AddOrRemoveBackupControls()
    {
            try
            {
            if (_modeMgr.Mode != ModeManager.GuiModes.Backup && _modeMgr.Mode != ModeManager.GuiModes.Restore) 
                { // Not in backup or in restore mode
                MainPanel.Controls.Remove(_pathTextBox);
                MainPanel.Controls.Remove(_cmdFileBrowser);
                MainPanel.Controls.Remove(_nameTextBox);
                MainPanel.Controls.Remove(_cmdAlphapad);
                MainPanel.Controls.Remove(_createdAtTB);
                return;
                }

            string path = string.Empty;
                bool setByPathVar = false;
                string defaultPath;
            if (this.UseDefaultPath(out defaultPath)) 
                {
                path = defaultPath;
            } 
            else 
                {
                string lastPath = _fpSysSettings.LastPath;
                if (lastPath != null && lastPath != string.Empty)
				        {
					try
					{
						// The last path is checked with its final character dropped, and a
						// trailing "/" is ensured before it is used.
						setByPathVar = _dclFileSystem.DirectoryExists(lastPath.Substring(0,lastPath.Length-1));
						if (setByPathVar)
						{
							path = lastPath;
							if (!path.EndsWith("/"))
							{
								path += "/";
							}
						}
					}
					catch (Exception e)
					{
                        setByPathVar=false;
						ExceptionHelp.TraceHandledSystemExceptions(this, "_AddOrRemoveBackupControls", e,
                            string.Format(" Could not resolve if directory '{0}' exist. Path is set to 'system'/Backup ", lastPath.Substring(0,lastPath.Length-1)) );

					}
				}

                if(setByPathVar==false)
                {
                    try
                    {
                        // GetEnvVariable fills path from the BACKUP variable; the folder is
                        // created when missing and then made current.
                        _dclController.GetEnvVariable("BACKUP", ref path);
                        if (!path.EndsWith("/"))
                        {
                            path += "/";
                        }
                        if(!_dclFileSystem.DirectoryExists(path))
                        {
                            _dclFileSystem.CreateDirectory(path);
                        }
                        _dclFileSystem.CurrentDirectory = path;
                    }
                    catch (GeneralException ge)
                    {
                        // Assume that path does not exist
                        path = _dclFileSystem.CurrentDirectory;
                        ExceptionHelp.TraceHandledSystemExceptions(this, "_AddOrRemoveBackupControls", ge,
                            string.Format(" Could not resolve if directory '{0}' exist. Path is set to current directory ", path) );
                    }
                }
            }
            // The display text drops the ctrl: prefix while the file system gets it.
            // "ctrl:/hd0a/B/" shows as "/hd0a/B/", and "/hd0a/B/" sets the current directory to
            // "ctrl:/hd0a/B/"; /USB paths stay as they are for both.
            string cusmPath = string.Empty;
            if(!path.StartsWith("/USB"))
            {
                if(path.StartsWith("ctrl:"))
                {
                    cusmPath = path;
                    path  = path.Substring(5);
                }
                else
                {
                    cusmPath = "ctrl:" + path;
                }
            }
            else
            {
                cusmPath = path;
            }
            _dclFileSystem.CurrentDirectory=cusmPath;
            
            // Restore needs only the folder box and the browse button. Backup also proposes a
            // unique name and shows the name and created-at rows. BringToFront keeps each one
            // above anything already on the panel.
            if(_modeMgr.Mode == ModeManager.GuiModes.Restore) 
            {
                _pathTextBox.Text = path;

				MainPanel.Controls.Add(_pathTextBox);
				_pathTextBox.BringToFront();
				MainPanel.Controls.Add(_cmdFileBrowser);
				_cmdFileBrowser.BringToFront();
            } 
            else 
            {
                // With disable_name_change set to "1" the user can neither browse nor rename.
                bool enableBtns = !DisableNameChange;
                _cmdFileBrowser.Enabled = _cmdAlphapad.Enabled = enableBtns;
                _pathTextBox.Enabled = _nameTextBox.Enabled = enableBtns;
                string name = CreateName();
                string uName = CreateUniqueName(path, name);
                UpdateTextBoxes(path, uName);
                
                MainPanel.Controls.Add(_pathTextBox);
                _pathTextBox.BringToFront();
                MainPanel.Controls.Add(_cmdFileBrowser);
                _cmdFileBrowser.BringToFront();
                MainPanel.Controls.Add(_nameTextBox);
                _nameTextBox.BringToFront();
                MainPanel.Controls.Add(_cmdAlphapad);
                _cmdAlphapad.BringToFront();
                MainPanel.Controls.Add(_createdAtTB);
                _createdAtTB.BringToFront();
            }
        } 
        catch(GeneralException ge) 
        {
            ExceptionHelp.ReThrowException(this, "_AddOrRemoveBackupControls 1", ge);
        }
        catch(Exception gex) 
        {
            ExceptionHelp.GenerateException(this, "_AddOrRemoveBackupControls 2", gex);
        }
    }

    /// <summary>
    /// Builds the date part of the generated name. The year is used as it is, and the month and day
    /// are padded by _formatInteger, so month 3 and day 14 add "0314" after the year.
    /// </summary>
    private string _formatDate(int year, int month, int day) 
    {
            string datestr = string.Empty;
            try 
            {
                datestr = _formatInteger(year) + _formatInteger(month)
                    + _formatInteger(day);
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_formatDate", gex);
            }
            return datestr;
    }

    /// <summary>
    /// Pads values below 10 with one leading zero: 7 gives "07", and 12 gives "12".
    /// </summary>
    private string _formatInteger(int integer) 
    {
            string format = string.Empty;
            try 
            {
                if (integer < 10) 
                {
                    format = "0" + integer.ToString();
                } 
                else 
                {
                    format = integer.ToString();
                }
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_formatInteger", gex);
            }
            return format;
    }

		/// <summary>
		/// Sets the action text for the mode and shows the main menu only in Backup, Restore and
		/// RestoreAdvanced; every other mode clears Menu.
		/// </summary>
		private void _UpdateCmdBar() 
    { 
            try 
            {
                ModeManager.GuiModes mode = _modeMgr.Mode;
                if (mode == ModeManager.GuiModes.Backup) 
                {
                    ActionItem.Text = _tpsRM.GetString("VIEWBR_TXT_CMDBACKUP");
                    Menu = _mainMenu;
                } 
                else if (mode == ModeManager.GuiModes.Restore) 
                {
                    ActionItem.Text = _tpsRM.GetString("VIEWBR_TXT_CMDRES");
                    Menu = _mainMenu;
                } 
                else if (mode == ModeManager.GuiModes.RestoreAdvanced) 
                {
                    ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
                    Menu = _mainMenu;
                } 
                else 
                {
                    // Mode welcome
                    Menu = null;
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "_UpdateCmdBar", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_UpdateCmdBar", gex);
            }
    }

    /// <summary>
    /// The two picture buttons and their labels are on the panel only in Welcome and
    /// BackupInProgress.
    /// </summary>
    private void _AddRemovePicButtons() 
    {
            try 
            {
                if (_modeMgr.Mode == ModeManager.GuiModes.Welcome || _modeMgr.Mode == ModeManager.GuiModes.BackupInProgress) {
                    // Add pic buttons
                    MainPanel.Controls.Add(_picButtonBackup);	
                    MainPanel.Controls.Add(_picButtonRestore);	
                    // Add button labels to panel
                    MainPanel.Controls.Add(_lblBackup);	
                    MainPanel.Controls.Add(_lblRestore);	
                } 
                else 
                {
                    // Remove pic buttons
                    MainPanel.Controls.Remove(_picButtonBackup);	
                    MainPanel.Controls.Remove(_picButtonRestore);	
                    // Remove button labels
                    MainPanel.Controls.Remove(_lblBackup);	
                    MainPanel.Controls.Remove(_lblRestore);	
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "_AddRemovePicButtons", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_AddRemovePicButtons", gex);
            }
    }

    /// <summary>
    /// Fills four strips _borderw pixels thick along the top, right, bottom and left edges of the
    /// view.
    /// </summary>
    private void _drawBorder(PaintEventArgs pe) 
    {
            try 
            {
                _brush.Color = _bordercolor;
                // Draw border
                pe.Graphics.FillRectangle(_brush, 0, 0, Width, _borderw);								// Upper
                pe.Graphics.FillRectangle(_brush, Width-_borderw, 0, _borderw, Height);			// Right
                pe.Graphics.FillRectangle(_brush, 0, Height-_borderw, Width, _borderw);			// Lower
                pe.Graphics.FillRectangle(_brush, 0, 0, _borderw, Height);						// Left
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_drawBorder", gex);
            }
		}

		/// <summary>
		/// Sets the title text and icon for the mode. Backup changes only the text, both restore
		/// modes also switch to the restore icon, and the other modes keep the default title and
		/// backup icon.
		/// </summary>
		private void _drawHeading(PaintEventArgs pe) 
    {
            try 
            {
                string text = _tpsRM.GetString("VIEWBR_TXT_TITLE");
                Image img = _tpsRM.GetImage("backup32x32.gif");
                switch (_modeMgr.Mode) 
                {
                    case ModeManager.GuiModes.Backup:
                        text = _tpsRM.GetString("VIEWBR_TXT_BTITLE");
                        break;
                    case ModeManager.GuiModes.Restore:
                        text = _tpsRM.GetString("VIEWBR_TXT_RTITLE");
                        img = _tpsRM.GetImage("restore16x16.gif");
                        break;
                    case ModeManager.GuiModes.RestoreAdvanced:
                        text = _tpsRM.GetString("VIEWBR_TXT_RADVTITLE");
                        img = _tpsRM.GetImage("restore16x16.gif");
                        break;
                }
                Text = text;
                Icon = img;
            }
                catch(GeneralException ge) 
                {
                    ExceptionHelp.ReThrowException(this, "_drawHeading", ge);
                }
                catch(Exception gex) 
                {
                    ExceptionHelp.GenerateException(this, "_drawHeading", gex);
                }
		}

		/// <summary>
		/// Draws the intro line at (10, 8). In Welcome and BackupInProgress it is empty unless both
		/// grants are missing and the view level is expert, in which case the no-access text
		/// appears.
		/// </summary>
		private void _drawMessage(PaintEventArgs pe) 
    {
            try 
            {
                _xbias = 10;
                _ybias = 8;
                _brush.Color = _textcolor;
                if (_modeMgr.Mode == ModeManager.GuiModes.Welcome || _modeMgr.Mode == ModeManager.GuiModes.BackupInProgress) 
                {
                    string txt = string.Empty;
                    if(_grantBackup == null && _grantRestore == null  && tap.UASViewLevelTypes.expert.ToString().Equals(_uasViewLevel)) 
                    {
                        txt = _tpsRM.GetString("VIEWBR_TXT_NOACCESS");
                    }
                    pe.Graphics.DrawString(txt, tpl.TpsFont.Font12b, _brush, _xbias, _ybias);
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.Backup) 
                {
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_BWELCOME"), tpl.TpsFont.Font12b, _brush, _xbias, _ybias);
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.Restore) 
                {
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_RWELCOME"), tpl.TpsFont.Font12b, _brush, _xbias, _ybias);
                }
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "_drawMessage", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_drawMessage", gex);
            }
		}

    /// <summary>
    /// Draws each caption just above its text box by subtracting the measured caption height from
    /// the box's top. RestoreInProgress centres a progress caption in the view. RestoreAdvanced
    /// frames each panel with 1-pixel lines one pixel outside it; the include panel at (36, 40)
    /// gets a top line at (35, 39), 258 pixels wide.
    /// </summary>
    private void _drawMiscStrings(PaintEventArgs pe) 
    {
            try 
            {
                _brush.Color = _textcolor;
                if (_modeMgr.Mode == ModeManager.GuiModes.Backup) 
                {
                    // Folder text
                    SizeF size = pe.Graphics.MeasureString(_tpsRM.GetString("VIEWBR_TXT_PATHTITLE"), tpl.TpsFont.Font10b);
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_PATHTITLE"), tpl.TpsFont.Font10b, _brush, _pathTextBox.Left, _pathTextBox.Top-size.Height);
                    // Name text
                    size = pe.Graphics.MeasureString(_tpsRM.GetString("VIEWBR_TXT_NAMETITLE"), tpl.TpsFont.Font10b);
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_NAMETITLE"), tpl.TpsFont.Font10b, _brush, _nameTextBox.Left, _nameTextBox.Top-size.Height);
                    // CreatedAt string
                    size = pe.Graphics.MeasureString(_tpsRM.GetString("VIEWBR_TXT_CREATEDATTITLE"),tpl.TpsFont.Font10b);
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_CREATEDATTITLE"), tpl.TpsFont.Font10b, _brush, _createdAtTB.Left, _createdAtTB.Top-size.Height);
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.Restore) 
                {
                    // Folder text string
                    SizeF size = pe.Graphics.MeasureString(_tpsRM.GetString("VIEWBR_TXT_RPATHTITLE"),tpl.TpsFont.Font10b);
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_RPATHTITLE"), tpl.TpsFont.Font10b, _brush, _pathTextBox.Left, _pathTextBox.Top-size.Height);
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.BackupInProgress) 
                {
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.RestoreInProgress) 
                {
                    SizeF size = pe.Graphics.MeasureString(_tpsRM.GetString("VIEWBR_TXT_RPROGRESS"), tpl.TpsFont.Font14b);
                    pe.Graphics.DrawString(_tpsRM.GetString("VIEWBR_TXT_RPROGRESS"), tpl.TpsFont.Font14b, _brush, (Width-size.Width)/2, (Height-size.Height)/2);
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.RestoreAdvanced) 
                {
                    // Draw borders for panels
                    _brush.Color = _bordercolor;
                    // Upper
                    pe.Graphics.FillRectangle(_brush,_pnlinclude.Left-1,_pnlinclude.Top-1,_pnlinclude.Width+2,1);
                    // Right
                    pe.Graphics.FillRectangle(_brush,_pnlinclude.Left+_pnlinclude.Width+1,_pnlinclude.Top-1,1,_pnlinclude.Height+2);
                    // Lower
                    pe.Graphics.FillRectangle(_brush,_pnlinclude.Left-1,_pnlinclude.Top+_pnlinclude.Height+1,_pnlinclude.Width+2,1);
                    // Left
                    pe.Graphics.FillRectangle(_brush,_pnlinclude.Left-1,_pnlinclude.Top-1,1,_pnlinclude.Height+2);
                    // Upper
                    pe.Graphics.FillRectangle(_brush,_pnlignore.Left-1,_pnlignore.Top-1,_pnlignore.Width+2,1);
                    // Right
                    pe.Graphics.FillRectangle(_brush,_pnlignore.Left+_pnlignore.Width+1,_pnlignore.Top-1,1,_pnlignore.Height+2);
                    // Lower
                    pe.Graphics.FillRectangle(_brush,_pnlignore.Left-1,_pnlignore.Top+_pnlignore.Height+1,_pnlignore.Width+2,1);
                    // Left
                    pe.Graphics.FillRectangle(_brush,_pnlignore.Left-1,_pnlignore.Top-1,1,_pnlignore.Height+2);
                }
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_drawMiscStrings", gex);
            }
    }

    /// <summary>
    /// Picks the progress style from the mode: Backup and BackupInProgress give BackupInProgress,
    /// PrepareRestoreFromUSB stays as it is, and every other mode gives RestoreInProgress. The
    /// dialog opens through the site stored by Install, so Install must have run first.
    /// </summary>
    private void _launchProgressDialog() 
    {
            try 
            {
                ModeManager.GuiModes guiMode = _modeMgr.Mode;
                if (_modeMgr.Mode == ModeManager.GuiModes.BackupInProgress || _modeMgr.Mode == ModeManager.GuiModes.Backup) 
                {
                    guiMode = ModeManager.GuiModes.BackupInProgress;
                } 
                else if (_modeMgr.Mode == ModeManager.GuiModes.PrepareRestoreFromUSB) 
                {
                    guiMode = ModeManager.GuiModes.PrepareRestoreFromUSB;
                } 
                else 
                {
                    guiMode = ModeManager.GuiModes.RestoreInProgress;
                }
                _prgView = new ProgressView(guiMode);
                TacDialogStatus status;
                TacContainerContext context;
                _itafSite.GetContainerContext(this, out context);
                ((ITafTPDialogSite)_itafSite).OpenDialog(ref context, _prgView, out status);
            } 
            catch (Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_launchProgressDialog", gex);
            }
    }

    /// <summary>
    /// Closes and disposes the open progress dialog and clears _prgView, so the repeated calls made
    /// on several restore paths do nothing after the first.
    /// </summary>
    private void _closeProgressDialog() 
    {
            try 
            {
            if (_prgView != null) 
                {
                    object dialogResult;
                    TacContainerContext context;
                    _itafSite.GetContainerContext(this, out context);
                    ((ITafTPDialogSite)_itafSite).CloseDialog(ref context, _prgView, out dialogResult);
                    _prgView.Dispose();
                    _prgView = null;
                }
            } 
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "_closeProgressDialog", gex);
            }
    }

		/// <summary>
		/// Paints the heading, message and captions, then runs any ModeUpdate deferred by
		/// _OnModeChange and clears the flag, so each deferred change is applied once.
		/// </summary>
		protected void MainPanel_Paint(object sender, PaintEventArgs pe) 
		{
            try
            {
                _pe = pe;

                _drawHeading(pe);
                _drawMessage(pe);
                _drawMiscStrings(pe);

                if( _bThreadSwitch )
                {
					ModeUpdate();
                    _bThreadSwitch = false;
                }
            }
            catch(Exception gex)
            {
                ExceptionHelp.HandleException(this, "MainPanel_Paint", gex);
            }
		}

    /// <summary>
    /// Releases the settings objects, every control in _components, Cfg, the controller (after
    /// removing the BackupFinished handler if attached), the file system, the browser dialog, the
    /// brush, the Rapid tasks (after detaching their handlers) and Rapid. The IsDisposed check
    /// stops a second run. The picture buttons are also in _components, hence their IsDisposed
    /// checks at the end.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
            try 
            {
            if (disposing && !base.IsDisposed) 
                {
                    if (_tpsFPSystemSettings != null)
                    {
                       _tpsFPSystemSettings = null;
                    }

						if (_fpSysSettings!= null)
						{
							_fpSysSettings.Dispose();
						}
						_fpSysSettings=null;

                    if (_components != null)
                    {
                        foreach (System.ComponentModel.Component component in _components)
                        {
                            if (component != null)
                            {
                                component.Dispose();
                            }
                        }
                    }
                    if (_cfg != null)
                    {
                        _cfg.Dispose();
                        _cfg = null;
                    }
                    if (_dclController != null) 
                    {
                        if (_bBackupFinishedEventOn)
                        {
                            _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);
                        }
                        _dclController.Dispose();
                        _dclController = null;
                    }
                    if (_dclFileSystem != null)
                    {
                        _dclFileSystem.Dispose();
                        _dclFileSystem = null;
                    }
                    if (_browserDlg != null)
                    {
                        _browserDlg.Dispose();

                        _browserDlg = null;
                    }
		            _brush.Dispose();

					if( _rapidTasks != null ) 
					{
						foreach( Task task in _rapidTasks )
						{
							task.ExecutionStateChange -= new Task.ExecutionStateChangeHandler(Rapid_ExecutionChange);
							task.Dispose();
						}
					}
					if( _rapid != null )
					{
						_rapid.Dispose();
						_rapid = null;
					}
                    if (_picButtonBackup != null && !_picButtonBackup.IsDisposed)
                    {
					    _picButtonBackup.Dispose();
                    }
                    if (_picButtonRestore != null && !_picButtonRestore.IsDisposed)
                        _picButtonRestore.Dispose();
                }
                base.Dispose(disposing);
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "Dispose", gex);
            }
    }

    /// <summary>
    /// Fixed size that all layout code reads through Width and Height.
    /// </summary>
    private void InitializeComponent() 
    {
            this.Size = new Size(640,390);
    }

		/// <summary>
		/// Detaches the BackupFinished handler if attached and releases only the controller and
		/// file system objects.
		/// </summary>
		public void Uninstall() 
    {
            try 
            {
                if (_dclController != null) 
                {
                    if (_bBackupFinishedEventOn)
                    {
                        _dclController.BackupFinished -= new BackupEventHandler(_OnBackupFinished);	
                    }
                    _dclController.Dispose();
				}
                _dclController = null;
                if (_dclFileSystem != null)
				{
                    _dclFileSystem.Dispose();
				}
				_dclFileSystem = null;
            } 
            catch(GeneralException ge) 
            {
                ExceptionHelp.ReThrowException(this, "Uninstall", ge);
            }
            catch(Exception gex) 
            {
                ExceptionHelp.GenerateException(this, "Uninstall", gex);
            }
        }

        /// <summary>
        /// Keeps the site as ITafSite; the progress dialog helpers use it through a cast to
        /// ITafTPDialogSite. Returns true in every case.
        /// </summary>
        public bool Install(object tafSite, object initData) 
        {
            _itafSite = tafSite as ITafSite;

            return true;
        }

		/// <summary>
		/// This component uses no special Activate handling
		/// </summary>
		public void Activate()
		{
		}

		/// <summary>
		/// This component uses no special Deactivate handling
		/// </summary>
		public void Deactivate()
		{
		}

		/// <summary>
		/// This component uses no special OpenDialog handling
		/// </summary>
		public void OpenDialog()
		{
		}

		/// <summary>
		/// This component uses no special CloseDialog handling
		/// </summary>
		public void CloseDialog(out object dialogResultObject)
		{
			dialogResultObject = null;
		}

    /// <summary>
    /// Waits for a Connected status, then unsubscribes so it acts once. It uses Invoke to switch
    /// synchronously to the UI thread and show the restart message.
    /// </summary>
    private void _dclController_NetConnection(object sender, ConnectionArgs args)
    {
            try
            {
                if (args.Status == ConnectionStatus.Connected)
                {
                    _dclController.NetConnection -= new ConnectionHandler(_dclController_NetConnection);
                    Invoke(new EventHandler(_vcRestartDialog), new object[] { this, EventArgs.Empty });
                }
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.HandleException(this, "_dclController_NetConnection", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.HandleException(this, "_dclController_NetConnection", gex);
            }
    }

    /// <summary>
    /// Returns to Welcome and shows a message with no buttons, whose callback closes and disposes
    /// the view.
    /// </summary>
    private void _vcRestartDialog(object sender, EventArgs e)
    {
            try
            {
                _modeMgr.Mode = ModeManager.GuiModes.Welcome;
                MainPanel.Invalidate();
                tpl.GTPUMessageBox.Show(this, new tpl.MessageBoxEventHandler(_OnVCRestartMessageOK), _tpsRM.GetString("VIEWBR_TXT_VCRESTARTMSG"), _tpsRM.GetString("VIEWBR_TXT_VCRESTARTMSGCAP"), MessageBoxIcon.None, (string[])null);
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.HandleException(this, "_vcRestartDialog", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.HandleException(this, "_vcRestartDialog", gex);
            }
    }

    /// <summary>
    /// Closing and then disposing ends the view once the restart notice is acknowledged.
    /// </summary>
    private void _OnVCRestartMessageOK(object sender, tpl.MessageBoxEventArgs e)
    {
            try
            {
                CloseMe();
                Dispose(true);
            }
            catch(GeneralException ge)
            {
                ExceptionHelp.HandleException(this, "_OnVCRestartMessageOK", ge);
            }
            catch(Exception gex)
            {
                ExceptionHelp.HandleException(this, "_OnVCRestartMessageOK", gex);
            }
    }
        
    #endregion
  }
}
