using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Calibration;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A pendant dialog that lists tool, work object or payload persistents and makes the chosen
	/// one active for jogging. Init must be called before showing it, because the parameterless
	/// constructor builds no controls.
	/// </summary>
	internal class TpsJoggingDialog : GTPUMasterDialog_Input1
	{
		#region Static Methods

		#region Declarations
		#endregion

		#endregion

		#region Enums

		#region Declarations
		/// <summary>
		/// Decides which jogging property the dialog reads and writes, which RAPID data type it
		/// lists and creates, and whether Define is offered. Define is never offered for payloads.
		/// </summary>
		public enum TpsJoggingDialogType
		{
			ToolDialog = 0,
			WorkObjectDialog,
			PayLoadDialog
		}
		#endregion

		#endregion

		#region Delegates

		#region Declarations
		#endregion

		#endregion

		#region Private Members

		#region Declarations

		// Component member of this control
		private Jogging _dclJogging;

		// The controller
		private Controller _dclController;

		// The list
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;

		// Common resource manager for customer specific resource file
		private TpsResourceManager _tpsRM = new TpsResourceManager();

		// Columns
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col1;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col2;

		// Context Menu
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miChangeDeclaration;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miChangeValue;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miDelete;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miSpace;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miDefine;

		// Title of the dialog
		private string _title;

		// current selected value name:
		private string _currentValue = string.Empty;

		// Type of Jogging dialog
		private TpsJoggingDialogType _currentJoggingDlgType;

		// The Add MenuBarItem
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _cmdBarAddItem;

		// The Data MenuBarItem
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _cmdBarDataItem;

		//UAS View Level
		private string _uasViewLevel = string.Empty;

		//UAS grant object to check permissions for a set of operations
		private Controller.Grant _grantEDIT;
		private Controller.Grant _grantCURR;
		private RapidDataInfo _currentObject;
		private TpsFPSystemSettings fpSystemSetting;
		#endregion

		#endregion

		#region Constructor

		#region Declarations
		/// <summary>
		/// Default constructor
		/// </summary>
		public TpsJoggingDialog()
		{
		}
		#endregion

		#region Methods
		#endregion

		#endregion

		#region Init Method
		/// <summary>
		/// Used to initialize the dialog.
		/// </summary>
		protected void Init(Jogging dclJogging, Dcl.Controller dclController, TpsJoggingDialogType dialogType, string columnTitle,
							string description, string caption)
		{
			// The order matters here. _title must be set before InitializeComponent uses it as the
			// first column header. The grants and the view level must be read before updateMenu.
			// UpdateList and ABBinit need the _listView that InitializeComponent creates.
			try
			{
				// Save the parameter
				_title = columnTitle;
				LabelDescription.Text = description;
				this.Text = caption;
				_currentJoggingDlgType = dialogType;

				// Jogging object must stay outside using-statement.
				// It is because otherwise we will be unable to listen the
				// jogging events.
				_dclJogging = dclJogging;
				_dclController = dclController;

				// updateMenu treats a null grant as the group not being defined in the user
				// authorization system, not as access refused.
				_grantEDIT = _dclController.CheckUASRights("UAS_RAPID_EDIT");
				_grantCURR = _dclController.CheckUASRights("UAS_RAPID_CURRVALUE");

				// UAS
				fpSystemSetting = new TpsFPSystemSettings(string.Empty);
				// fpSystemSetting is kept in a field because updateMenu reads the level again on
				// each XML_FILE_CHANGED message.
				_uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");

				InitializeComponent();

				// Update the list
				UpdateList(true);

				ABBinit();

				// Add menuitems from dialog type
				this.updateMenu(null, null);

				// Monitor the XML_FILE_CHANGED event
				TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(updateMenu), new string[] { "XML_FILE_CHANGED" });

            //Automation name
            this.Name = "Jog";

			}
			catch(Exception ex)
			{
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}
		#endregion

		#region UpdateList
		/// <summary>
		/// Updates the list of items
		/// </summary>
		public void UpdateList(bool readActive)
		{
			// When readActive is true, the current name is reloaded from the controller. When it
			// is false, the name last clicked is kept, so a refresh after an edit does not lose
			// the user's pending pick.
			try
			{
				int selected = -1;
				DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem listItem;
				DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem itemToSelect = null;

				// Get the list of items
				RapidDataInfo[] listWithLocals = new RapidDataInfo[0];
				// Both arrays start empty, so an unknown dialog type gives an empty list.
				// listWithLocals ends up null only if filtering fails, and the null check below
				// covers that case.
				RapidDataInfo[] list = new RapidDataInfo[0];
				switch (_currentJoggingDlgType)
				{
					case TpsJoggingDialogType.ToolDialog:
						list = _dclJogging.GetTools();
						_removeLocalItemAndArrays(list,out listWithLocals);
						if (readActive)
						{
							_currentValue = _dclJogging.ActiveTool;
						}
						break;
					case TpsJoggingDialogType.WorkObjectDialog:
						list = _dclJogging.GetWorkObjects();
						_removeLocalItemAndArrays(list, out listWithLocals);
						if (readActive)
						{
							_currentValue = _dclJogging.ActiveWorkObject;
						}
						break;
					case TpsJoggingDialogType.PayLoadDialog:
						list = _dclJogging.GetPayLoadObjects();
						_removeLocalItemAndArrays(list, out listWithLocals);
						if (readActive)
						{
							// Which payload is shown depends on the mode. In Load mode, or for a
							// unit that is not an arm, it is the active payload. In Tool mode on
							// an arm it is the total payload. ActionItem_Click, SetValue and
							// CancelItem_Click repeat the same rule, and all four must stay
							// identical or OK would compare or write a different property than the
							// one displayed.
							if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Load || (MechanicalUnitType)_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Arm)
							{
								_currentValue = _dclJogging.ActivePayLoad;
							}
							else if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Tool)
							{
								if ((MechanicalUnitType)_dclJogging.ActiveMechUnit.Type == MechanicalUnitType.Arm)
								{
									_currentValue = _dclJogging.TotalPayLoad;
								}
							}
						}
						break;
					default:
						break;
				}
				LabelItem.Text = _currentValue;

				_listView.SuspendLayout();

				_listView.Items.Clear();

				// Any items to add?
				if (listWithLocals != null)
				{
					// Add items
					foreach (RapidDataInfo info in listWithLocals)
					{
						listItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(info.Name);
						listItem.SubItems.Add(info.ModuleUrl);

						listItem.Tag = info;

						// Select current name
                        if (_currentValue == info.Name)
                        {
                            listItem.Selected = true;
                            itemToSelect = listItem;
                            _listView.Items.Add(listItem);
                            selected = _listView.Items.IndexOf(listItem);
                            // _currentObject is updated only when the current name is found in the
                            // filtered list. Otherwise it keeps its previous value, or stays null
                            // on first load.
                            _currentObject = (RapidDataInfo)listItem.Tag;
                        }
                        else
                        {
                            _listView.Items.Add(listItem);
                        }
					}
				}

				// Sorting reorders the rows, so the index taken when the item was inserted is
				// stale. It is taken again from the item itself below.
				_listView.Sort();

                if (itemToSelect != null)
                {
                    selected = _listView.Items.IndexOf(itemToSelect);
                }

				_listView.ResumeLayout();

				// Only a name found in the filtered list gets selected. Otherwise nothing is
				// selected and OK stays disabled.
				if (selected > -1)
				{
					_listView.EnsureVisible(selected);
					_listView.SelectedIndex = selected;
					// Update the list display
					_listView.Invalidate();
				}

				// Enable actionItem (OK) (May be remainings from last select in edit)
				ActionItem.Enabled = _listView.SelectedIndex > -1;

			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "UpdateList", ex);
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes of the resources (other than memory) used by the <see cref="T:System.Windows.Forms.Control"/>.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose( bool disposing )
		{
			try
			{
				// base.Dispose is called only from this branch, so a call with disposing false, or
				// a second call, does nothing.
				if( !IsDisposed && disposing )
				{
					
					// No longer subscribe to XML file changed
					TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(updateMenu), new string[] { "XML_FILE_CHANGED" });
					
					// Clean up any resources being used.
					if( _listView != null )
					{
						_listView.Dispose();
						_listView = null;
					}

					// Let go of managed objects
					_dclJogging			= null;
					_dclController      = null;

					base.Dispose (disposing);       
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// This method initializes all components in this class.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				//
				// _col1
				//
				_col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				_col1.Text = _title;
				_col1.Width = 250;

				//
				// _col2
				//
				_col2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				_col2.Text = _tpsRM.GetString("VIEWJOG_TXT_DEFINEDIN");
				_col2.Width = 386;

				//
				// _listView
				//
				_listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
				_listView.Location = new System.Drawing.Point (2, -1);
				_listView.Size = new System.Drawing.Size (636, 224);
			
				// Set the view to show details.
				_listView.View = View.Details;
				_listView.BackColor = Color.White;

				// Add columns
				_listView.Columns.Add(_col1);
				_listView.Columns.Add(_col2);

				_listView.ForeColor = Color.Green;

				_listView.ShowNumberOfItems = true;
				_listView.ShowSelection = true;
			
				//
				// _miChangeDeclaration
				//
				_miChangeDeclaration = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_miChangeDeclaration.Text = _tpsRM.GetString("VIEWJOG_TXT_CHANGEDECL");

				//
				// _miChangeValue
				//
				_miChangeValue = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_miChangeValue.Text = _tpsRM.GetString("VIEWJOG_TXT_CHANGEVALUE");

				//
				// _miDelete
				//
				_miDelete = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_miDelete.Text = _tpsRM.GetString("VIEWJOG_TXT_DELETE");

				//
				// _miSpace
				//
				_miSpace = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem("-");

				//
				// _miDefine
				//
				_miDefine = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_miDefine.Text = _tpsRM.GetString("VIEWJOG_TXT_DEFINE");

				//
				// _cmdBarAddItem
				//
				_cmdBarAddItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_cmdBarAddItem.Text = _tpsRM.GetString("VIEWJOG_TXT_ADD");
				_cmdBarAddItem.Enabled = true;

				//
				// _cmdBarDataItem
				//
				_cmdBarDataItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
				_cmdBarDataItem.Text = _tpsRM.GetString("VIEWJOG_TXT_DATA");
				_cmdBarDataItem.Enabled = true;
				
				#region EVENTHANDLERS
				_listView.Click += new System.EventHandler(this.ListView_Click);
				#endregion

				#region GUI INITIATIONS

				LabelItemType.Text = _tpsRM.GetString("VIEWJOG_TXT_CSEL");
				LabelAction.Text = _tpsRM.GetString("VIEWJOG_TXT_SELECTITEM");

				// Add the controls
				MainPanel.Controls.Add(_listView);

				// Set this menu
				Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu ();
				Menu.MenuItems.Add (_cmdBarAddItem);
				Menu.MenuItems.Add (_cmdBarDataItem);
				#endregion

				// Enable Buttons
				CancelItemEnabled = true;
				ActionItemEnabled = true;

				// Set the default action item (OK) to disabled
				ActionItem.Enabled = false;

				this.Icon = _tpsRM.GetImage ("tpu-Jogging32.gif");

			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		#endregion

		#region ABBinit
		/// <summary>
		/// Must run after InitializeComponent, which creates _listView.
		/// </summary>
		private void ABBinit()
		{
				_listView.Name = "JogLV";
		}
		#endregion

		#region Group security attributes for the Add and Data menus
		/// <summary>
		/// Builds the Add and Data menus from the grants and the view level. It runs once from Init
		/// and again on every XML_FILE_CHANGED message, so sender and msg may be null.
		/// </summary>
		private void updateMenu(object sender, TafReflectionMessage msg)
		{
			try
			{
				// Detach the handlers attached by an earlier run before attaching them again
				_cmdBarAddItem.Click -= new System.EventHandler(uas_ListView_Click);
				_cmdBarAddItem.Click -= new System.EventHandler(this.Add_CmdBarItemPressed);
				_miChangeDeclaration.Click -= new System.EventHandler(uas_ListView_Click);
				_miChangeDeclaration.Click -= new System.EventHandler(this.On__miChangeDeclarationClick);
				_miChangeValue.Click -= new System.EventHandler(uas_ListView_Click);
				_miChangeValue.Click -= new System.EventHandler(this.On_miChangeValueClick);
				_miDelete.Click -= new System.EventHandler(uas_ListView_Click);
				_miDelete.Click -= new System.EventHandler(this.On_miDeleteClick);
				_miDefine.Click -= new System.EventHandler(uas_ListView_Click);
				_miDefine.Click -= new System.EventHandler(this.On_miDefineClick);
				_cmdBarDataItem.PopUp -= new System.EventHandler(this._onContextMenuPopup);

				// Get the UAS View Level
				_uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");

				// determine if the UAS View Level is set to Operator, which means we do not support UAS
				bool operatorIsOn = _uasViewLevel.Equals(UASViewLevelTypes.Operator.ToString());

				// if the Edit User group is null (not defined), that means that User Authorization System is not configured
				if (_grantEDIT == null)
				{
					// With no edit group, Add appears only at Operator level, and even then it
					// only shows the access-denied message. At any other level Add is blanked and
					// disabled.
					if (operatorIsOn)
					{
						// set the active text for the Add menu item
						_cmdBarAddItem.Text = _tpsRM.GetString("VIEWJOG_TXT_ADD");
						_cmdBarAddItem.Enabled = true;

						// add the click handler for the Add menu item
						_cmdBarAddItem.Click += new System.EventHandler(uas_ListView_Click);
					}
					else
					{
						// clear the Add menu item
						_cmdBarAddItem.Text = string.Empty;
						_cmdBarAddItem.Enabled = false;
					}

					// remove all of the Data menu items
					_cmdBarDataItem.MenuItems.Remove(_miChangeDeclaration);
					_cmdBarDataItem.MenuItems.Remove(_miChangeValue);
					_cmdBarDataItem.MenuItems.Remove(_miDelete);
					_cmdBarDataItem.MenuItems.Remove(_miSpace);
					_cmdBarDataItem.MenuItems.Remove(_miDefine);

					// if the Current User group is null (not defined), that means that User Authorization System is not configured
					if (_grantCURR == null)
					{
						if (operatorIsOn)
						{
							// set the text for the Data menu item
							_cmdBarDataItem.Text = _tpsRM.GetString("VIEWJOG_TXT_DATA");
							_cmdBarDataItem.Enabled = true;

							// add the click handler for the Change Declaration menu item
							_miChangeDeclaration.Click += new System.EventHandler(uas_ListView_Click);
							_cmdBarDataItem.MenuItems.Add(_miChangeDeclaration);

							// add the click handler for the Change Value menu item
							_miChangeValue.Click += new System.EventHandler(uas_ListView_Click);
							_cmdBarDataItem.MenuItems.Add(_miChangeValue);

							// add the click handler for the Delete menu item
							_miDelete.Click += new System.EventHandler(uas_ListView_Click);
							_cmdBarDataItem.MenuItems.Add(_miDelete);

							// Payload dialogs get no Define item and no separator, because
							// On_miDefineClick has calibration panels only for tools and work
							// objects.
							if (_currentJoggingDlgType != TpsJoggingDialogType.PayLoadDialog)
							{
								_cmdBarDataItem.MenuItems.Add(_miSpace);
								_cmdBarDataItem.MenuItems.Add(_miDefine);

								// add the click handler for the Define menu item
								_miDefine.Click += new System.EventHandler(uas_ListView_Click);
							}
						}
						else
						{
							// clear the Data menu item
							_cmdBarDataItem.Text = string.Empty;
							_cmdBarDataItem.Enabled = false;
						}
					}
					// otherwise, User Authorization System is configured but without an Edit User group
					// we assume that Read Active is ON if User Authorization System is configured and there is no Edit User group
					else
					{
						// add the click handler for the Change Declaration menu item
						if (operatorIsOn)
						{
							// In this branch, only Change Value opens a real editor, so values can
							// at least be viewed. The other items only show access denied, and
							// they are added only at Operator level.
							_miChangeDeclaration.Click += new System.EventHandler(uas_ListView_Click);
							_cmdBarDataItem.MenuItems.Add(_miChangeDeclaration);
						}
						// always allow the user to view the data, even with no Change Value access rights
						_cmdBarDataItem.MenuItems.Add(_miChangeValue);
						_miChangeValue.Click += new System.EventHandler(this.On_miChangeValueClick);

						// add the click handler for the Delete menu item
						if (operatorIsOn)
						{
							_miDelete.Click += new System.EventHandler(uas_ListView_Click);
							_cmdBarDataItem.MenuItems.Add(_miDelete);

							if (_currentJoggingDlgType != TpsJoggingDialogType.PayLoadDialog)
							{
								// if payload is selected we should not show the define and space items
								_cmdBarDataItem.MenuItems.Add(_miSpace);
								_cmdBarDataItem.MenuItems.Add(_miDefine);

								// add the click handler for the Define menu item
								_miDefine.Click += new System.EventHandler(uas_ListView_Click);
							}
						}
					}
				}
				// otherwise, Edit User is defined to a user group, allow Edit User Rights
				else
				{
					// add the click handler for the Change Declaration menu item
					_miChangeDeclaration.Click += new System.EventHandler(this.On__miChangeDeclarationClick);
					_cmdBarDataItem.MenuItems.Add(_miChangeDeclaration);

					// always allow the user to view the data, even with no Change Value access rights
					_cmdBarDataItem.MenuItems.Add(_miChangeValue);
					_miChangeValue.Click += new System.EventHandler(this.On_miChangeValueClick);

					// add the click handler for the Delete menu item
					_miDelete.Click += new System.EventHandler(this.On_miDeleteClick);
					_cmdBarDataItem.MenuItems.Add(_miDelete);

					if (_currentJoggingDlgType != TpsJoggingDialogType.PayLoadDialog)
					{
						// if payload is selected we should not show the define and space items
						_cmdBarDataItem.MenuItems.Add(_miSpace);
						_cmdBarDataItem.MenuItems.Add(_miDefine);

						// add the click handler for the Define menu item
						_miDefine.Click += new System.EventHandler(this.On_miDefineClick);
					}
					_cmdBarDataItem.PopUp += new System.EventHandler(this._onContextMenuPopup);

					// add the click handler for the Add menu item
					_cmdBarAddItem.Click += new System.EventHandler(this.Add_CmdBarItemPressed);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "updateMenu", ex);
			}
		}
		#endregion

		#region ActionItem
		/// <summary>
		/// Will display the dialog box.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event parameter.</param>
		protected override void ActionItem_Click (object sender, System.EventArgs e)
		{
			// OK writes the selection only if it differs from what the controller has active now.
			// Pressing OK on the active item therefore sets nothing and needs no mastership. The
			// dialog closes only when the value was set or was already active. An invalid value
			// keeps it open.
			try
			{
				bool closeDialog = false;
				if (_listView.SelectedIndex != -1)
				{
					// is the selection differnt ?
					///SOMETHING UGLY HERE; IF I USE A COMMON FUNCTION TO CHECK THE CURRENT VALUE;
					/// WHEN THE WINDOW IS OPENED, THE CURRENT VALUE IS NOT SET WELL, SO WHEN YOU PRESS "CANCEL", THE VALUE DOES NOT CHANGE
					/// I KNOW, DIRTY, BUT STILL CAN NOT FIND OUT WHY IT CAUSES THIS ERROR
					string currentTempValue = string.Empty;
					switch (_currentJoggingDlgType)
					{
						case TpsJoggingDialogType.ToolDialog:
							currentTempValue = _dclJogging.ActiveTool;
							break;
						case TpsJoggingDialogType.WorkObjectDialog:
							currentTempValue = _dclJogging.ActiveWorkObject;
							break;
                        case TpsJoggingDialogType.PayLoadDialog:
							if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Load || (MechanicalUnitType)_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Arm)
							{
								currentTempValue = _dclJogging.ActivePayLoad;
							}
							else if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Tool)
							{
								if ((MechanicalUnitType)_dclJogging.ActiveMechUnit.Type == MechanicalUnitType.Arm)
								{
									currentTempValue = _dclJogging.TotalPayLoad;
								}
							}
							break;
						default:
							break;
					}

					// The active name is read fresh from the controller here, not from
					// _currentValue, which holds the user's pick.
					if (currentTempValue != _currentObject.Name)
					{
						closeDialog = SetValue(_currentObject.Name, _currentJoggingDlgType);
					}
					else
					{
						closeDialog = true;
					}
				}

				if (closeDialog)
				{
					base.ActionItem_Click (sender, e);
				}
			}
			catch(GeneralException ex)
			{
				// Mastership request failed
				if(ex.HResult == -1073445862)
				{
					//Inform the user that the controller requires master.
					GTPUMessageBox.Show (this.Parent, null, _tpsRM.GetString("VIEWRCO_TXT_REQMASTERFAILED"),
						_tpsRM.GetString("COMMON_TXT_NOMASTERCAPTION"), MessageBoxIcon.Error,
						MessageBoxButtons.OK);
					//close the dialog
					base.ActionItem_Click(sender, e);
				}

				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}
		#endregion

		#region _removeLocalItemAndArrays
		/// <summary>
		/// Keeps only scalar persistents that are built in or not local. For example, of a
		/// persistent tool, a tool array and a local tool, only the first is kept. clearedList
		/// stays null until the end, so a failure partway through, including a null items array,
		/// leaves it null, and UpdateList checks for that.
		/// </summary>
		private void _removeLocalItemAndArrays(RapidDataInfo[] items, out RapidDataInfo[] clearedList)
		{
			clearedList = null;
			try
			{
				ArrayList clearedRapidDataInfoList = new ArrayList();
				int count = items.Length;
				for (int i = 0 ; i < count ; i++)
				{
                    if (items[i].Dimensions.Length == 0 && items[i].SymbolType == SymbolType.Persistent)
                    {
						// Built-in data is kept even when it is marked local.
						if (items[i].IsBuiltIn || !items[i].IsLocal) // Exclude local
						{
							clearedRapidDataInfoList.Add (items[i]);
						}
                    }
				}

				// Return a cleared list with no arrays and no locals
				clearedList = new RapidDataInfo[clearedRapidDataInfoList.Count];
				// ToArray with the element type is needed for the cast. The untyped overload
				// returns object[], and casting that to RapidDataInfo[] fails.
				clearedList = (RapidDataInfo[])clearedRapidDataInfoList.ToArray(typeof(RapidDataInfo));
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "_removeLocalItemAndArrays", ex);
			}
		}
		#endregion

		#region GetModule
		private Module GetModule(RapidDataInfo info)
		{
			Module module = null;

			// Create the task info object
			TaskInfo taskInfo = new TaskInfo(info.TaskName);

			// Create the module info object (only needs task and name)
			ModuleInfo moduleInfo = new ModuleInfo(info.ModuleName, taskInfo);

			// Create the actual object
			module = new Module(moduleInfo);

			// Return the found or null object
			return module;
		}
		#endregion

		#region IsValid
		/// <summary>
		/// Built-in data is accepted without being read. Other data is read from the controller and
		/// checked, and component receives the part reported invalid so it can be named in the
		/// message. The RapidData is disposed even when the check throws.
		/// </summary>
		private bool IsValid(RapidDataInfo info, ref string component)
		{
			bool valid = false;
			RapidData rapidData = null;

			try
			{
				valid = info.IsBuiltIn;
				if (!valid)
				{
					rapidData = new RapidData(info);
					valid = rapidData.IsValidValue(RapidData.ValueType.NetValue, ref component);
				}
			}
			finally
			{
				if(rapidData != null)
					rapidData.Dispose();
			}
			return valid;
		}
		#endregion

		#region SetValue
		/// <summary>
		/// Mastership is requested only after validation passes. It is released in finally only if
		/// it was granted, so if RequestMaster throws, nothing is released. Validity is checked on
		/// the selected row but the name written is value, so both must refer to the same item.
		/// Returns true only for a valid value, and the caller closes the dialog only then.
		/// </summary>
		private bool SetValue(String value, TpsJoggingDialogType type)
		{
			bool valid = false;
			bool masterGranted = false;
			try
			{
				string component = string.Empty;
				RapidDataInfo info = (RapidDataInfo)_listView.Items[(int)_listView.SelectedIndex].Tag;
				
				// Get the validity AND the invalid component
				valid = IsValid(info, ref component);

				if (valid)
				{
					_dclController.RequestMaster(MastershipResource.Edit);
					// This is set right after the request returns, so a failed request leaves it
					// false and the release in finally is skipped.
					masterGranted = true;

					switch (type)
                    {
                        case TpsJoggingDialogType.WorkObjectDialog:
                            _dclJogging.ActiveWorkObject = value;
                            break;
                        case TpsJoggingDialogType.ToolDialog:
                            _dclJogging.ActiveTool = value;
                            break;
                        case TpsJoggingDialogType.PayLoadDialog:
							if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Load || (MechanicalUnitType)_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Arm)
							{
								_dclJogging.ActivePayLoad = value;
							}
							else if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Tool && (MechanicalUnitType)_dclJogging.ActiveMechUnit.Type == MechanicalUnitType.Arm)
							{
								_dclJogging.TotalPayLoad = value;
							}
							break;
                        default:
                            break;
                    }
				}
				else
				{
					// Inform the user that some value component is incorrect
					string msg = string.Empty;
					
					string caption = _tpsRM.GetString("VIEWJOG_TXT_INVSELCAPTION");

					// Different for wobj's
					if (info.DataType.ToString() == "wobjdata")
					{
						msg = _tpsRM.GetString("VIEWJOG_TXT_INVWOBJSEL");
					}
					else
					{
						msg = String.Format(_tpsRM.GetString("VIEWJGN_TXT_INVALIDSEL"), value, component);
						// To avoid double back slashes inside the message
						msg = msg.Replace(@"\", string.Empty);
					}
					
					// Inform the user about the failure
					GTPUMessageBox.Show (this, null, msg,
						caption, MessageBoxIcon.Exclamation,
						MessageBoxButtons.OK);
				}
			}
			catch(GeneralException ex)
			{
				// A GeneralException is passed on so that ActionItem_Click can react to a failed
				// mastership request.
				ExceptionHelp.ReThrowException(this, "SetValue", ex);
			}

			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetValue", ex);
			}
			finally
			{
				if (masterGranted)
				{
					_dclController.ReleaseMaster(MastershipResource.Edit);
				}
			}
			return valid;
		}
		#endregion
		
		#region CancelItem
		/// <summary>
		/// Closes the dialog without setting a value.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event parameter.</param>
		protected override void CancelItem_Click (object sender, System.EventArgs e)
		{
			try
			{
				string currentTempValue = string.Empty;
				switch (_currentJoggingDlgType)
				{
					case TpsJoggingDialogType.ToolDialog:
						currentTempValue = _dclJogging.ActiveTool;
						break;
					case TpsJoggingDialogType.WorkObjectDialog:
						currentTempValue = _dclJogging.ActiveWorkObject;
						break;
                    case TpsJoggingDialogType.PayLoadDialog:
						if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Load || (MechanicalUnitType)_dclJogging.ActiveMechUnit.Type != MechanicalUnitType.Arm)
						{
							currentTempValue = _dclJogging.ActivePayLoad;
						}
						else if ((ModalPayloadActive)_dclJogging.ModalPayloadMode == ModalPayloadActive.Tool)
						{
							if ((MechanicalUnitType)_dclJogging.ActiveMechUnit.Type == MechanicalUnitType.Arm)
							{
								currentTempValue = _dclJogging.TotalPayLoad;
							}
						}
						break;
					default:
						break;
				}

				// If no object is active, set the first object in the list active
				// This is to avoid neither tool0 being active in the RAPID program
				// pointer nor the visual translational tool being set when starting the
				// system
				if (currentTempValue == string.Empty)
				{
					// This selects row 0 and runs OK on it. Cancel with nothing active therefore
					// sets the first listed item, or keeps the dialog open if that item is
					// invalid.
					_listView.SelectedIndex = 0;
					this.ListView_Click(null, null);
					this.ActionItem_Click (sender, e);
				}
				else
				{
					base.CancelItem_Click (sender, e);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
			}
		}
		#endregion
		
		#region Add_CmdBarItemPressed
		/// <summary>
		/// New data is declared in a writable module of the active mechanical unit's task. An empty
		/// task name means the task could not be read, and the user is told no module is writable.
		/// </summary>
		private void Add_CmdBarItemPressed(object sender, System.EventArgs e)
		{
			try
			{
				string moduleName = this.getNameOfActiveMechUnitTask();
				if (moduleName == string.Empty)
				{
					// inform the user that this is not possible
					GTPUMessageBox.Show (this, null, _tpsRM.GetString("VIEWRDA_TXT_RDATANOWRITEABLEMDL"),
						_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
						MessageBoxIcon.Error,
						MessageBoxButtons.OK);
				}
				else
				{
					// build the module Url
					string moduleUrl = string.Format("{0}/RAPID/{1}", 
						DRAVEVIO.Robotics.Dcl.DclBase.ControllerUrl, moduleName);

					// determine the valid declaring module
					string validDeclaringModuleName = TpsCtrlRapidDataAdd.GetValidDeclaringModule(moduleUrl);

					if (validDeclaringModuleName != string.Empty)
					{
						TpsCtrlRapidDataAdd panel = new TpsCtrlRapidDataAdd();
						panel.Init(getDataTypeName(), validDeclaringModuleName, getDataTypeUrl());
						panel.Closed += new System.EventHandler(this.DialogClosed);
						panel.ShowMe(this);
					}
					else
					{
						// inform the user that this is not possible
						GTPUMessageBox.Show (this, null, _tpsRM.GetString("VIEWRDA_TXT_RDATANOWRITEABLEMDL"),
							_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
							MessageBoxIcon.Error,
							MessageBoxButtons.OK);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Add_CmdBarItemPressed", ex);
			}
		}
		#endregion

		#region _onContextMenuPopup
		/// <summary>
		/// Runs each time Data opens. The edit items are enabled only when the selected item's
		/// module is neither read-only nor view-only. The URL is cut to its first four path parts
		/// to name the module, so /A/B/C/D/E becomes /A/B/C/D. Built-in data, or a URL with fewer
		/// than four parts, disables all four items.
		/// </summary>
		private void _onContextMenuPopup(object sender, System.EventArgs e)
		{
			try
			{
				RapidDataInfo info = _listView.SelectedItem != null ? (RapidDataInfo)_listView.SelectedItem.Tag : null;
				string completeUrl = info != null ? info.CompleteUrl : string.Empty;
				string[] urlPath = completeUrl.Trim(new char[] {'/'}).Split(new char[] {'/'});
				if (info != null && !info.IsBuiltIn && urlPath.Length >= 4)
				{
					string moduleUrl = string.Format("/{0}/{1}/{2}/{3}", urlPath[0], urlPath[1], urlPath[2], urlPath[3]);

					using (Module module = new Module(ModuleInfo.CreateFromUrl (moduleUrl)))
					{
						ModuleAttributes moduleAttributes = module.Attributes;

						if (_miChangeDeclaration != null)
						{
							_miChangeDeclaration.Enabled = !moduleAttributes.ReadOnly && !moduleAttributes.ViewOnly;
						}

						if (_miChangeValue != null)
						{
							_miChangeValue.Enabled = !moduleAttributes.ReadOnly && !moduleAttributes.ViewOnly;
						}

						if (_miDelete != null)
						{
							// Delete also requires the item not to be an array.
							_miDelete.Enabled = !moduleAttributes.ReadOnly && !moduleAttributes.ViewOnly && !info.IsArray;
						}

						if (_miDefine != null)
						{
							_miDefine.Enabled = !moduleAttributes.ReadOnly && !moduleAttributes.ViewOnly;
						}
					}
					
				}
				else
				{
					_miChangeDeclaration.Enabled = false;
					_miChangeValue.Enabled = false;
					_miDelete.Enabled = false;
					_miDefine.Enabled = false;
				}
				
				// Update the buttons
				this.ListView_Click(null, null);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onContextMenuPopup", ex);
			}
		}
		#endregion

		#region uas_ListView_Click
		private void uas_ListView_Click(object sender, System.EventArgs e)
		{
			try
			{
				// inform the user that Access is Denied because user does not have privileges
				GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
					_tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Information,
					MessageBoxButtons.OK);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "uas_ListView_Click", ex);
			}
		}
		#endregion

		#region ListView_Click
		/// <summary>
		/// Only a click that leaves a row selected changes the pick. A click on empty space keeps
		/// the previous pick and the OK state.
		/// </summary>
		private void ListView_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_listView.SelectedIndex != -1)
				{
					// enable the OK button
					ActionItem.Enabled = true;
					int currentSelectedIndex = _listView.SelectedIndex;
					// set the current value and display up on the dialog box
					_currentObject = (RapidDataInfo)_listView.Items[currentSelectedIndex].Tag;
					_currentValue = _currentObject.Name;
					LabelItem.Text = _currentValue;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListView_Click", ex);
			}
		}
		#endregion

		#region On__miChangeDeclarationClick
		private void On__miChangeDeclarationClick(object sender, System.EventArgs e)
		{
			try
			{
				RapidDataInfo info;
				// The handler expects a selected row. With none, the index is -1, the lookup
				// throws, and the exception is handled below.
				int selected = _listView.SelectedIndex;
				info = (RapidDataInfo)_listView.Items[selected].Tag;

				if (info.Name != null)
				{
					TpsCtrlRapidDataEditDeclaration panel = new TpsCtrlRapidDataEditDeclaration();
					panel.Init(info);
					panel.Closed += new System.EventHandler(this.DialogClosed);
					panel.ShowMe(this);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "On__miChangeDeclarationClick", ex);
			}
		}
		#endregion

		#region On_miChangeValueClick
		private void On_miChangeValueClick(object sender, System.EventArgs e)
		{
			try
			{
				RapidDataInfo info;
				int selected = _listView.SelectedIndex;
				info = (RapidDataInfo)_listView.Items[selected].Tag;

				if (info.Name != null)
				{
					TpsCtrlRapidDataEditValue panel = new TpsCtrlRapidDataEditValue();
					panel.Init(info);
					panel.Closed += new System.EventHandler(this.DialogClosed);
					panel.ShowMe(this);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "On_miChangeValueClick", ex);
			}
		}
		#endregion

		#region On_miDeleteClick
		private void On_miDeleteClick(object sender, System.EventArgs e)
		{
			try
			{
				RapidDataInfo info;
				int selected = _listView.SelectedIndex;
				info = (RapidDataInfo)_listView.Items[selected].Tag;

				if (info.Name != null)
				{
					TpsCtrlRapidDataDelete panel = new TpsCtrlRapidDataDelete(info);
					panel.Closed += new System.EventHandler(this.Delete_Close);
					panel.ShowMe(this);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "On_miDeleteClick", ex);
			}
		}
		#endregion

		#region On_miDefineClick
		private void On_miDefineClick(object sender, System.EventArgs e)
		{
			try
			{
				RapidDataInfo info;
				int selected = _listView.SelectedIndex;
				info = (RapidDataInfo)_listView.Items[selected].Tag;

				switch (_currentJoggingDlgType)
				{
					case TpsJoggingDialogType.ToolDialog:
						if (info.Name != null)
						{
				
							TpsCtrlToolCalib panel = new TpsCtrlToolCalib();
							panel.Text = _tpsRM.GetString("VIEWJOG_TXT_DEFINETOOLTITLE");
							panel.Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
							panel.Init(info);
							panel.Closed += new System.EventHandler(this.DialogClosed);
							panel.ShowMe(this);
						}
						break;
					case TpsJoggingDialogType.WorkObjectDialog:
						if (info.Name != null)
						{
				
							TpsCtrlWorkObjectCalib panel = new TpsCtrlWorkObjectCalib();
							panel.Text = _tpsRM.GetString("VIEWJOG_TXT_DEFINEWOBJTITLE");
							panel.Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
							panel.Init(info);
							panel.Closed += new System.EventHandler(this.DialogClosed);
							panel.ShowMe(this);
						}
						break;
					default:
						break;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "On_miDefineClick", ex);
			}
		}
		#endregion

		#region protected DialogClosed
		/// <summary>
		/// Generic method for closing of an opened dialog. It does not take care of any 
		/// specific return code. This method updates the list of rapid data
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Ignored</param>
		protected void DialogClosed(object sender, EventArgs e)
		{
			// Disposes the closed panel, then reloads with readActive false so the user's current
			// pick survives the refresh.
			try
			{
				// Check if the dialog implements the IDisposable interface
				IDisposable disposableObject = sender as IDisposable;
				if(disposableObject != null)
				{
					// Dispose the dialog
					disposableObject.Dispose();
				}

				// Update the list
				UpdateList(false);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "DialogClosed", ex);
			}
		}
		#endregion

		#region protected Delete_Close
		/// <param name="sender">Sender</param>
		/// <param name="e">Ignored</param>
		protected void Delete_Close(object sender, EventArgs e)
		{
			TpsCtrlRapidDataDelete delete = null;

            try
            {
                // Only a confirmed delete clears the selection and reloads the active value from
                // the controller, since the deleted item may have been the pick. The panel is
                // disposed whatever the result.
                delete = (TpsCtrlRapidDataDelete)sender;
                // Clear selection in the list if OK was selected in the deletion widget
                if(delete.DialogResult == DialogResult.OK) 
                {
                    // Clear selection
                    _listView.SelectedIndex = -1;
                    // Update the list
                    UpdateList(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Delete_Close", ex);
            }
            finally
            {
                if (delete != null)
                {
                    delete.Dispose();
                    delete = null;
                }
            }
		}
		#endregion

		#region getMechUnitTask
		/// <summary>
		/// Returns the empty string when the controller reports a GeneralException.
		/// Add_CmdBarItemPressed treats that as no writable module.
		/// </summary>
		private string getNameOfActiveMechUnitTask()
		{
			string taskName = string.Empty;
			try
			{
				using (DRAVEVIO.Robotics.Dcl.Motion.MechUnit mechUnit = new DRAVEVIO.Robotics.Dcl.Motion.MechUnit(_dclJogging.ActiveMechUnit))
				{
					taskName = mechUnit.Task;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "getNameOfActiveMechUnitTask", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "getNameOfActiveMechUnitTask", ex);
			}
            return taskName;
		}
		#endregion

		#region getDataTypeUrl()
		/// <summary>
		/// Any unknown dialog type falls back to work objects. This must stay in step with
		/// getDataTypeName; for example, ToolDialog gives tooldata and RAPID/tooldata.
		/// </summary>
		private string getDataTypeUrl()
		{
			string dataTypeUrl = string.Empty;

			try
			{
				switch(_currentJoggingDlgType)
				{
					case TpsJoggingDialogType.PayLoadDialog:
						dataTypeUrl = @"RAPID/loaddata";
						break;
					case TpsJoggingDialogType.ToolDialog:
						dataTypeUrl = @"RAPID/tooldata";
						break;
					case TpsJoggingDialogType.WorkObjectDialog:
					default:
						dataTypeUrl = @"RAPID/wobjdata";
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "getDataTypeUrl", ex);
			}

			return dataTypeUrl;
		}
		#endregion

		#region getDataTypeName()
		private string getDataTypeName()
		{
			string dataTypeName = string.Empty;

			try
			{
				switch(_currentJoggingDlgType)
				{
					case TpsJoggingDialogType.PayLoadDialog:
						dataTypeName = "loaddata";
						break;
					case TpsJoggingDialogType.ToolDialog:
						dataTypeName = "tooldata";
						break;
					case TpsJoggingDialogType.WorkObjectDialog:
					default:
						dataTypeName = "wobjdata";
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "getDataTypeName", ex);
			}

			return dataTypeName;
		}
		#endregion
	}
}
