using System;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Globalization;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using SortOrder = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder;
using View = System.Windows.Forms.View;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// This control panel is used for installing a desired language.
	/// </summary>
	[TacControlPanelInfoAttribute("VIEWCPL_TXT_CONTROL", "VIEWCPL_TXT_COMMENT", "TpsControlPanelLanguage.dll",
		 "DRAVEVIO.Robotics.Tps.Controls.TpsControlPanelLanguage", ImagePath="TpsLanguage32.gif")]
	[TacAttribute(TacContainerType.ControlPanel)]
	public class TpsControlPanelLanguage : GTPUMasterDialog_Input1, ITacSetup
	{
		string _uasViewLevel=string.Empty;
		private object _initData = null;
		private ITafSite _itafSite = null;
		private ListView _listView;
		private ColumnHeader _col;
		// The language list supported in this device.
		private string[] _installedLanguages;
		private ListViewItem item;
		private TpsResourceManager _tpsRM = null;
		private DRAVEVIO.Robotics.Dcl.Controller.Grant _grantCFG;

		/// <summary>
		/// The default constructor.
		/// </summary>
		public TpsControlPanelLanguage()
		{
			try
			{
				_tpsRM=new TpsResourceManager();
				//Getting the grant object to check while enabling/disabling the action button
				_GetUASInfo();
				// InitializeComponent reads _grantCFG and _uasViewLevel to decide whether the
				// action button is shown, so _GetUASInfo must run first. _tpsRM must exist before
				// both, because InitializeComponent loads its texts from it.
				InitializeComponent();
				// This fills _listView, so it must run after InitializeComponent has created the
				// list.
				InitLanguageSettings();
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"TpsControlPanelLanguage",ex);
				
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this,"TpsControlPanelLanguage",ex);
			}
		}

		/// <summary>
		/// This method gets the desired config rights
		/// </summary>
		private void _GetUASInfo()
		{
			try
			{
				//Fetch the config write rights
				using(Controller controller = new Controller())
				{
					// A null grant means the user lacks UAS_CFG_WRITE. Only the grant is kept; the
					// controller is disposed as soon as the check returns.
					_grantCFG = controller.CheckUASRights("UAS_CFG_WRITE");
				}
				//Get the current UAS View mode as its required in the Control Panel Language
				TpsFPSystemSettings systemSettings = new TpsFPSystemSettings(string.Empty);
				// The view level is read once, at construction. A later change to it is not seen
				// by this panel instance.
				_uasViewLevel = systemSettings.GetProperty("UASViewLevel", "level");

			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"_GetUASInfo",ex);
				
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this,"_GetUASInfo",ex);
			}
		}
		#region Event Handlers

		/// <summary>
		/// Event handler for Item gets selected.
		/// </summary>
		/// <param name="sender">Caller</param>
		/// <param name="e">EventArgs</param>
		private void _listView_ItemActivate(object sender,EventArgs e)
		{
			try
			{
				//The action button is enabled if the user has the grant or the view level is not advanced
				if(_grantCFG!=null ||(_grantCFG==null && !UASViewLevelTypes.Advanced.ToString().Equals(_uasViewLevel)))
				{
					// With no grant and a view level other than "Advanced" (including an empty
					// one), the button is still enabled. ActionItem_Click then shows the
					// access-denied notice. The level comparison is exact and case-sensitive.
					ActionItem.Enabled=true;
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this,"_listView_ItemActivate",ex);
			}
		}
		/// <summary>
		/// When action button is clicked.
		/// </summary>
		/// <param name="sender">Caller.</param>
		/// <param name="e">EventArgs.</param>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try 
			{	
				// Assures that something is selected, in other case nothing can
				// be done.
				if (_listView.SelectedItem != null)
				{
					// Without the write grant, stop before any restart prompt, so the language is
					// never changed.
					if(_grantCFG==null)
					{
						//if the grant is null a message is shown that the user attempted to modify a setting
						//that he does not have rights to do so.
						GTPUMessageBox.Show(
							this,
							null,
							_tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
							_tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
							MessageBoxIcon.Information,
							MessageBoxButtons.OK);
						return;
					}
					string msgStr = String.Empty;
					// Different messages on PC and Windows CE
					if(Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						 msgStr = _tpsRM.GetString("VIEWCPL_TXT_VCRESTARTMSG");
					}else{
						msgStr = _tpsRM.GetString("VIEWCPL_TXT_RESTARTMESSAGE");
					}
					// The choice is handled later, in toRestartTheDevice, not here. The list
					// selection must still be present when that handler runs.
					GTPUMessageBox.Show(this,
						new MessageBoxEventHandler(toRestartTheDevice),
						msgStr,
						_tpsRM.GetString("VIEWCPL_TXT_RESTARTTITLE"),
						MessageBoxIcon.Question,
						MessageBoxButtons.YesNo);
				}		
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this,"ActionItem_Click",ex);
			}
		}
		/// <summary>
		/// Handle the retart of the device when the device is a PocketPC.		
		/// </summary>
		/// <param name="sender">Caller.</param>
		/// <param name="args">MessageBoxEventArgs.</param>
		private void toRestartTheDevice(Object sender, MessageBoxEventArgs args)
		{
			try
			{
				// Any answer other than Yes leaves the language and the unit untouched.
				if (args.DialogResult == DialogResult.Yes)
				{
					// Active the selected language
					SetLanguage((string)(_listView.SelectedItem.Tag));
					
					// Different operation on PC and Windows CE after user select 'Yes'
					if(Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						TafReflectionMessage taram = new TafReflectionMessage("TAF", "ShutDownTafNow!!!");
						TafReflector.CloseTAF(taram);
					}else{
						// On Windows CE the device itself is reset. On other platforms only the
						// TAF framework is closed.
						TPU.Reset();
						CloseMe();
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"toRestartTheDevice",ex);

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this,"toRestartTheDevice",ex);
			}
		}
		/// <summary>
		/// Handle the language change and restart the system items.
		/// </summary>
		/// <param name="sender">Caller.</param>
		/// <param name="args">MessageBoxEventArgs.</param>
		private void toChangeLanguage(Object sender, MessageBoxEventArgs args)
		{
			try
			{
				if(args.DialogResult==DialogResult.Yes)
				{
					Cursor.Current = Cursors.WaitCursor;
					// Active the selected language.
					SetLanguage((string)(_listView.SelectedItem.Tag));
					// Close the language dialog.
					CloseMe();
					Cursor.Current = Cursors.WaitCursor;
					// Items are closed before the system items are restarted, so they come back in
					// the newly set language.
					_itafSite.CloseItemsEx();
					Cursor.Current = Cursors.WaitCursor;
					_itafSite.StartSysItems();
					Cursor.Current = Cursors.Default;
				}
			} 
			catch (GeneralException ex)
			{
				// The cursor is put back here because the try block sets the wait cursor several
				// times and would otherwise leave it showing after a failure.
				Cursor.Current = Cursors.Default;
				ExceptionHelp.ReThrowException(this,"toChangeLanguage",ex);
			}
			catch(System.Exception ex)
			{
				Cursor.Current = Cursors.Default;
				ExceptionHelp.GenerateException(this,"toChangeLanguage",ex);
			}
		}
		#endregion  //End of Event Handlers.
		
		#region Misc. Methods
		/// <summary>
		/// Initialize the control panel.
		/// </summary>
		private void InitializeComponent()
		{
			// Define and initialize the table for insatlled languages.
			_col = new ColumnHeader();
			_col.Width = 690;
			_col.Text = _tpsRM.GetString("VIEWCPL_TXT_INSTLANG");
			_listView = new ListView();
			_listView.Location = new System.Drawing.Point(0, -1);
			_listView.Size = new System.Drawing.Size(640, 224);
			_listView.Scrollable = true;
			_listView.View = View.Details;
			_listView.Columns.Add(_col);
			_listView.ForeColor = System.Drawing.Color.Green;
			_listView.ShowNumberOfItems = true;
			_listView.ShowSelection = true;
			_listView.Sorting = SortOrder.None;
			_listView.ItemActivate += new EventHandler(_listView_ItemActivate);
			MainPanel.Controls.Add(_listView);
			//Label for the current language
			LabelItemType.Text = _tpsRM.GetString("VIEWCPL_TXT_CURRLANG");
			LabelAction.Visible = false;
			LabelDescription.Visible = false;
			// Set some attributes of the dialog.
			if(_grantCFG!=null ||(_grantCFG==null && !UASViewLevelTypes.Advanced.ToString().Equals(_uasViewLevel)))
			{
				ActionItemEnabled   = true;
				ActionItem.Enabled=false;		
			}
			CancelItemEnabled   = true;
			Menu = new MainMenu();
			Icon = _tpsRM.GetImage(@"TpsLanguage16.gif");
		}	

		
		/// <summary>
		/// Initialize the Language Settings.
		/// </summary>
		private void InitLanguageSettings()
		{
			try
			{
				String actiLanguage = TpsCultureInfo.GetLanguage();
				// GetEnglishName may return an empty string for a culture. In that case the raw
				// culture name is shown instead.
				LabelItem.Text = TpsCultureInfo.GetEnglishName(actiLanguage);
				// If LabelItem.Text is empty, just show cultural name.
				if (LabelItem.Text == string.Empty)
				{
					LabelItem.Text = actiLanguage;
				}
       
				// Get the installed languages installed in the device
				_installedLanguages = TpsCultureInfo.GetInstalledLanguages();

				// If no languages are installed the list stays empty, and ItemActivate can never
				// enable the action button.
				foreach(String strLang in _installedLanguages)
				{
					// Set attributes for the Listview item.
					item = new ListViewItem();
					item.Text = TpsCultureInfo.GetEnglishName(strLang);
					// If english name is empty, just show cultural name.
					if (item.Text == string.Empty)
					{
						item.Text = strLang;
					}
					// Tag keeps the culture name while Text holds the display name. The handlers
					// read the language back from Tag, so sorting or renaming the display text has
					// no effect on which language is set.
					item.Tag = strLang;
					_listView.Items.Add(item);
				}
				// Sort the Listview items.
				_listView.Sort();
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"InitLanguageSettings",ex);
               
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this,"InitLanguageSettings",ex);
			}
		}

		/// <summary>
		/// Set language for FlexPendant.
		/// </summary>
		private void SetLanguage(string culturalInfoName)
		{
			try
			{
				// Set the language.
				TpsCultureInfo.SetLanguage((string)(_listView.SelectedItem.Tag));

				LabelItem.Text = TpsCultureInfo.GetEnglishName(TpsCultureInfo.GetLanguage());
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"SetLanguage",ex);

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this,"SetLanguage",ex);
			}
		}
		#endregion  //End of Misc. Methods.

		#region ITacSetup Members
		/// <summary>
		/// This method deinitializes the installed control panel.
		/// </summary>
		public void Uninstall()
		{
		}

		/// <summary>
		/// This method initializes the installed control panel.
		/// </summary>
		/// <param name = "tafSite"></param>
		/// <param name = "initData"></param>
		/// <returns>The result of the installation.</returns>
		public bool Install(object tafSite, object initData)
		{
			_initData = initData;
			// If tafSite is not an ITafSite, _itafSite is null. Install still returns true.
			_itafSite = tafSite  as ITafSite;
			return true;
		}
		#endregion
	}
}
