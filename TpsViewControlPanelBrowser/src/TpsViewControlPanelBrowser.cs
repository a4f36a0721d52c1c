/*
 * Lists the control panel items the host site offers, launches the chosen one as a dialog and
 * blocks launches depending on controller state. The constructor builds the list view; Install
 * stores the site and init data, creates a Controller, derives the internal state from its
 * operating mode and state, subscribes to its change events and then fills the list. Activating an
 * item reads its TacControlPanelInfo from the item's Tag, checks the state, loads the type by
 * reflection and shows it, tracking it in _activeControlPanel. Controller events update the state
 * and close the open panel; the panel's Closed handler disposes it, and Dispose unsubscribes from
 * the controller.
 */
namespace DRAVEVIO.Robotics.Tps.Views
{
	using System;
	using System.Drawing;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.GTPU.Windows.Forms;
	using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Taf.Base;
	using Taf.BaseInternal;

	/// <summary>
	/// This view is a container for Control Panel Items
	/// </summary>
	[TacStartPanelInfo("VIEWCPB_TXT_ABBMENU", "TpsViewControlPanelBrowser.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewControlPanelBrowser", ImagePath="tpu-controlPanel32.gif", ItemTag=TacStartPanelItemTag.ControlPanel, EnabledInSysFail=true)]
	[TacAttribute(TacContainerType.TaskBar, "VIEWCPB_TXT_TASKBAR", "tpu-controlPanel16.gif")]
	public class TpsViewControlPanelBrowser : GTPUMasterDialog, ITacSetup
	{
		/// <summary>
		/// Restriction level used when filling the list and when launching. SystemFailure outranks
		/// Auto, and Auto outranks Normal: neither mode handler replaces SystemFailure.
		/// </summary>
		enum InternalState
		{
			Normal,
			Auto,
			SystemFailure
		}
		private const int notDefined = -1; 

		private TpsViewControlPanelBrowser.InternalState _internalState = InternalState.Normal;
		private TpsResourceManager _tpsRM = new TpsResourceManager();
		private object _initData = null;
		private ITafSite _itafSite = null;
		private System.Windows.Forms.ImageList _imageListLarge = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chName = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chComment = null;
		/// <summary>
		/// The one panel opened from this browser, or null. The controller handlers use it to
		/// decide whether a panel needs closing.
		/// </summary>
		private GTPUMasterDialog _activeControlPanel = null;
		/// <summary>
		/// Created in Install and disposed here only when disposing is true, after its two handlers
		/// are removed.
		/// </summary>
		private DRAVEVIO.Robotics.Dcl.Controller _dclController = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public TpsViewControlPanelBrowser()
		{
			// Builds the list view before ABBinit, which names _listView and needs it to exist.
			try
			{
				InitializeComponent();
				ABBinit();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsViewControlPanelBrowser", e);
			}
		}

		/// <summary>
		/// Must run after Install has set _itafSite and _internalState, because it reads both. If
		/// the site does not implement ITafTPAppControlInfoSite, the list keeps its columns but
		/// gets no items.
		/// </summary>
		private void InitializeControlPanelListView()
		{
			
			// We need to set the width of each column
			_chName = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
			_chName.Width				  = 200;
			_chName.Text				  = _tpsRM.GetString("VIEWCPB_TXT_LHNAME");

			
			_chComment	= new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
			_chComment.Width					= 440;
			_chComment.Text						= _tpsRM.GetString("VIEWCPB_TXT_LHCOM");

			_imageListLarge				= new System.Windows.Forms.ImageList();
			_imageListLarge.ImageSize	= new Size(32, 32);

			// Details view is needed for the two column headers and sub-item comments to be
			// displayed.
			_listView.View				= System.Windows.Forms.View.Details;
			_listView.ShowNumberOfItems	= true;
			_listView.Columns.Add(_chName);
			_listView.Columns.Add(_chComment);
			_listView.ItemHeigth		= 34;
			_listView.SmallImageList	= _imageListLarge;

			// Fill control with items
			//
			DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item;
			ITafTPAppControlInfoSite pages = _itafSite as ITafTPAppControlInfoSite;
			if (pages != null)
			{
				TacControlPanelInfos tafControlPanelInfos;
				pages.GetControlPanelTypes(out tafControlPanelInfos);

				// Layout is suspended while items are added and resumed once after the loop.
				_listView.SuspendLayout();

				foreach (TacControlPanelInfo tacInfo in tafControlPanelInfos)
				{
					/// listView shall only to show control panel items that have
					// set ShowInCPListView
					//
					if (tacInfo.ShowInCPListView)
					{
						item		 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(tacInfo.ItemDescription);
						item.SubItems.Add(tacInfo.Comment);
						// store the control type, assemblyname etc. vi the items Tag
						// property
						item.Tag	 = tacInfo;
						
						// The new image is always last, so its index is Count-1; for example, the
						// third image added gets index 2. Items without an image keep the list's
						// default index.
						if (tacInfo.ItemImage != null)
						{
							_imageListLarge.Images.Add(tacInfo.ItemImage);
							item.ImageIndex = _imageListLarge.Images.Count-1;
						}

						// Disabling depends only on the state at fill time; later state changes do
						// not revisit existing items.
						if (this._internalState == InternalState.SystemFailure && tacInfo.EnabledInSysFail==false)
						{
							item.Enabled = false;
						}
						
						_listView.Items.Add(item);
					}
				}
				_listView.ResumeLayout();
			}
		}
        
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				// The IsDisposed guard makes a second Dispose call do nothing.
				if( !this.IsDisposed )
				{
					if( disposing )
					{
						if(_listView != null)
						{
							_listView.Dispose();
						}
						_listView				   = null;
						
						// Remove events
						//
						if(_dclController != null)
						{
							// Removing a freshly created delegate works because delegates compare
							// equal by target and method.
							_dclController.StateChange -= new Controller.StateChangeHandler(this._dclController_StateChange);
							_dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(this._dclController_OperatingModeChange);
							_dclController.Dispose();
						}

					}

					// At last, dispose base
					//
					base.Dispose( disposing );
				}
			}
			catch (GeneralException gEx)
			{
				// Handled, but rethrow
				ExceptionHelp.ReThrowException(this, "Dispose", gEx);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		/// <summary>
		/// Sizes the list to MainPanel's client area as it is at construction time.
		/// </summary>
		private void InitializeComponent()
		{
			_listView					  = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			_listView.Location			  = new Point(0, -1);
			_listView.Width				  = MainPanel.ClientRectangle.Width;
			_listView.Height			  = MainPanel.ClientRectangle.Height;
			_listView.ItemActivate		 += new EventHandler(this.ListView_ItemActivate);
			Text						  = _tpsRM.GetString("VIEWCPB_TXT_TITLE");
			Icon						  = _tpsRM.GetImage("tpu-controlPanel16.gif");
			MainPanel.Controls.Add(_listView);
		}

		private void ABBinit()
		{
			_listView.Name					= "ConPanLV";		
		}

		/// <summary>
		/// Uninstall
		/// </summary>
		public void Uninstall()
		{}

		/// <summary>
		/// install
		/// </summary>
		public bool Install(object tafSite, object initData)
		{
			try
			{
				_initData				   = initData;
				_itafSite				   = (ITafSite)tafSite;
				// create dcl-instance
				_dclController		   	   = new Controller();
				// SystemFailure is tested last so that it overrides Auto when both apply.
				_internalState = InternalState.Normal;
				if (_dclController.OperatingMode == Controller.OperatingModeType.Auto)
				{
					_internalState = InternalState.Auto;
				}
				if (_dclController.State == Controller.StateType.SystemFailure)
				{
					_internalState = InternalState.SystemFailure;
				}

				// Handlers are attached only after the initial state has been read, so later
				// changes update it.
				_dclController.StateChange+= new Controller.StateChangeHandler(this._dclController_StateChange);
				_dclController.OperatingModeChange+= new Controller.OperatingModeChangeHandler(this._dclController_OperatingModeChange);

				InitializeControlPanelListView();
			}
			catch (GeneralException gEx)
			{
				// Handled, but rethrow
				ExceptionHelp.ReThrowException(this, "Install", gEx);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Install", e);
			}
			// True whenever the method returns normally.
			return true;
		}

		/// <summary>
		/// The user has selected a control panel item.
		/// </summary>
		/// <param name="sender">The sender of this event</param>
		/// <param name="e">The event arguments</param>
		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item = _listView.SelectedItem;
				if (item!=null)
				{
					// All three states share one branch; the checks below decide whether the item
					// may open.
					switch (_internalState)
					{
						case InternalState.Normal:
						case InternalState.Auto:
						case InternalState.SystemFailure:
							TacControlPanelInfo tacInfo = (TacControlPanelInfo)item.Tag;
							// In SystemFailure only the SysParam and SysDiag panels open, and in
							// Auto only SysDiag. For example, SysParam under Auto shows the
							// in-auto warning, while SysDiag opens in every state.
							if (this._internalState == InternalState.SystemFailure && 
								tacInfo.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysParam" &&
								tacInfo.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysDiag")
							{
								GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"), _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"), System.Windows.Forms.MessageBoxIcon.Warning);
							}
							else if (this._internalState == InternalState.Auto &&
								tacInfo.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysDiag")
							{
								GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INAUTO"), _tpsRM.GetString("COMMON_TXT_INAUTOTITLE"), System.Windows.Forms.MessageBoxIcon.Warning);
							}
							else
							{
								
								TacLaunchInfo launchControl				   = new TacLaunchInfo(tacInfo.AssemblyName, tacInfo.ControlType, null, true, null);
								System.Reflection.Assembly assembly		   = TafAssembly.Load(launchControl.AssemblyName);
								Type type								   = null;
								// If the assembly or type cannot be found, activation does nothing
								// and shows no message.
								if (assembly!=null)
								{
									type = assembly.GetType(launchControl.ControlType);
									if (type!=null)
									{
										object view							= Activator.CreateInstance(type);
										// Install runs before the cast below; a type that is not a
										// GTPUMasterDialog throws there and is handled by the
										// general catch.
										if (view is ITacSetup)
										{
											((ITacSetup)view).Install(this._itafSite, this._initData);
										}
										this._activeControlPanel			= (GTPUMasterDialog)view;
										// The title joins this view's title and the item text, as
										// in "Browser - ItemName".
										this._activeControlPanel.Text		= String.Format("{0} - {1}", this.Text, item.Text);
										// The Closed handler disposes this panel and clears the
										// reference.
										this._activeControlPanel.Closed    += new System.EventHandler(this.ControlPanelItem_Closed);
										this._activeControlPanel.ShowMe(this);
									}
								}
							}
							break;
						default:
							break;
					}
				}
			}
			catch (GeneralException gEx)
			{
				// Handled, but rethrow
				if (gEx.HResult==unchecked((int)0xC004A804))
				{
					// A GeneralException with this HResult is shown as a warning; other
					// GeneralExceptions go to the general handler.
					GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_NOMECHUNIT"), _tpsRM.GetString("COMMON_TXT_NOMECHUNITTITLE"), System.Windows.Forms.MessageBoxIcon.Warning);
				}
				else
				{
					ExceptionHelp.HandleException(this, "ListView_ItemActivate", gEx);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
			}
		}

		/// <summary>
		/// _dclController_StateChange
		/// </summary>
		private void _dclController_StateChange(object sender, Controller.StateTypeArgs state)
		{
			try
			{
				// Other states leave _internalState unchanged here, so once set, SystemFailure
				// stays until Install runs again.
				if (state.State == Controller.StateType.SystemFailure)
				{
					_internalState = InternalState.SystemFailure;

					// close the open control panel item
					//
					if (this._activeControlPanel!=null)
					{
						// Invoke runs ClosePanelItem synchronously on the thread that owns this
						// control.
						Invoke(new EventHandler(ClosePanelItem), new object[] {sender, new System.EventArgs()});
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_dclController_StateChange", ex);
			}
		}

		/// <summary>
		/// _dclController_OperatingModeChange
		/// </summary>
		private void _dclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs mode)
		{
			try
			{
				bool bIsAuto = mode.OperatingMode == Controller.OperatingModeType.Auto;
				if (bIsAuto)
				{
					// Entering Auto never replaces SystemFailure, but the open panel is still
					// closed.
					if (_internalState != InternalState.SystemFailure)
					{
						_internalState = InternalState.Auto;
					}

					// close the open control panel item
					//
					if (this._activeControlPanel!=null)
					{
						Invoke(new EventHandler(ClosePanelItem), new object[] {sender, new System.EventArgs()});
					}

					// Returning early keeps the Auto case from reaching the reset to Normal below.
					return;
				}

				// Neither entering nor leaving Auto clears SystemFailure.
				if (_internalState != InternalState.SystemFailure)
				{
					// Leaving Auto returns to Normal unless a system failure is in effect.
					_internalState = InternalState.Normal;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_dclController_OperatingModeChange", ex);
			}
		}

		/// <summary>
		/// ControlPanelItemClosed
		/// </summary>
		private void ControlPanelItem_Closed(object sender, EventArgs e)
		{
			// Clearing the reference after disposing lets later controller events see that no
			// panel is open.
			try
			{
				// Close control panel item
				//
				this._activeControlPanel.Dispose();
				this._activeControlPanel = null;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ControlPanelItem_Closed", ex);
			}
		}

		/// <summary>
		/// Close the control panel item
		/// </summary>
		/// <param name="sender">The sender of this event</param>
		/// <param name="e">An empty EventArgs with no info</param>
		private void ClosePanelItem(object sender, EventArgs e)
		{
			// Only asks the panel to close; disposing it and clearing the reference are left to
			// ControlPanelItem_Closed, the panel's Closed handler.
			try
			{
				// Close control panel item
				//
				this._activeControlPanel.CloseMe();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ClosePanelItem", ex);
			}
		}
	}
}
