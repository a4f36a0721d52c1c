using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

using DRAVEVIO.Robotics.Dcl.Motion;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	[TacAttribute(DRAVEVIO.Robotics.Taf.Base.TacContainerType.TASKBAR, "VIEWCAL_TXT_TASKBAR", "calibration16x16.gif")]
	[TacStartPanelInfoAttribute("VIEWCAL_TXT_ABBMENU", "TpsViewCalibration.dll", "DRAVEVIO.Robotics.Tps.Calibration.TpsViewCalibration", ItemTag = TacStartPanelItemTag.CALIBRATION, ImagePath = "calibration32x32.gif")]
	public class TpsViewCalibration : TpsCtrlMasterListViewCalib, ITacSetup, ITacActivation
	{
		#region Local variables

		/// <summary>
		/// Status refresh period in milliseconds: 5000 ms is five seconds.
		/// </summary>
		private const int _clocktick = 5000;

		#endregion

		#region Local classes

		/// <summary>
		/// The view state decides whether a unit may be opened for calibration.
		/// </summary>
		private enum InternalState
		{
			Normal,
			ManualFullSpeed,
			Auto,
			SystemFailure
		}

		#endregion

		#region Constructors

		public TpsViewCalibration(): base()
		{
			// Stays empty unless Install reads the level from the system settings.
			_uasViewLevel = String.Empty;

			try
			{
				// Visual component control initialization
				InitializeComponent();

				// The resource manager strings are loaded
				InitializeText();

				ABBinit();

				// Add a standard DRAVEVIO menu
				this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

				// The name of the form
				this.Name = "Cal";

				// Lock shared by the timer thread and the UI thread for every access to the list
				// view items.
				_lvItemsSyncRoot = ((ICollection)_lvItems.Items).SyncRoot;

				// Initialize the callback to update the status every 5 seconds
				TimerCallback tcb = new TimerCallback(TimerTick);
				
				// Create a timer and disable it as default
				_timer = new System.Threading.Timer(tcb, null, Timeout.Infinite, Timeout.Infinite);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsViewCalibration", ex);
			}
		}

		#endregion
		
		private string _uasViewLevel;

		/// <summary>
		/// Replaces the resource keys set in InitializeComponent with localized strings, so it must
		/// run after InitializeComponent.
		/// </summary>
		protected void InitializeText()
		{
			_chHeader1.Text = _calibTpsRM.GetString("VIEWCAL_TXT_MECHUNIT");
			_chHeader2.Text = _calibTpsRM.GetString("VIEWCAL_TXT_STATUS");
			LabelAction.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_ACTION");
			LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_DESC");
			this.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_CAPTION");
		}

		#region Overridden methods

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						_motion.Dispose();

						if (_mechUnit != null)
						{
							_mechUnit.Dispose();
						}

						if (_dclController != null)
						{
							// Handlers are detached before the controller is disposed so no
							// further mode or state event reaches this view.
							_dclController.StateChange -= new Controller.StateChangeHandler(_dclController_StateChange);
							_dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(_dclController_OperatingModeChange);

							_dclController.Dispose();
						}

						if (_timer != null)
						{
							_timer.Dispose();
							// Set to null because TimerTick, Activate and Deactivate use null to
							// tell that the timer is gone.
							_timer = null;
						}
					}

					base.Dispose(disposing);
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
		#endregion

		#region Public methods

		public void Init(Motion motion)
		{
			try
			{
				// Set the DRAVEVIO desktop dialog window icon
				this.Icon = _calibTpsRM.GetImage("calibration32x32.gif");

				_motion = motion;

				_mechUnits = _motion.MechUnits;

				// Set before GetMechUnitsStatus adds the first images.
				_ilImages.ImageSize = new Size(46, 46);
				GetMechUnitsStatus();
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Init", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}
		#endregion

		#region Timer handling methods

		private void TimerTick(object state)
		{
			try
			{
				bool refreshUI = false;

				// Check if the status has changed
				lock (_lvItemsSyncRoot)
				{
					// The list is rebuilt with the lock released between clearing and adding, so a
					// tick can see fewer items than units. Statuses are compared only on a full
					// list, where item i belongs to mech unit i.
					if (_mechUnits.Count == _lvItems.Items.Count)
					{
						for(int i=0; i<_mechUnits.Count; i++)
						{
							if (_calibTpsRM.GetStatusMechUnit(_mechUnits[i]) != _lvItems.Items[i].SubItems[1].Text)
							{
								refreshUI = true;
								break;
							}
						}
					}
				}
				
				// The status for one or more mech unit is changed
				if (refreshUI)
				{
					GetMechUnitsStatus();
				}
			}
			catch(Exception ex)
			{
				// Stop the timer so a failing tick is not repeated every five seconds. Only
				// Activate starts it again.
				if (_timer != null)
				{
					// Disable the timer
					_timer.Change(Timeout.Infinite, Timeout.Infinite);
				}

				ExceptionHelp.HandleException(this, "TimerTick", ex);
			}
		}

		/// <summary>
		/// Get the status of the mech unit(s). Add an item in the list view of
		/// the system with the mech unit(s), and the corresponding status
		/// </summary>

		private void GetMechUnitsStatus()
		{
			// The timer callback runs on a thread-pool thread, so the list view is rebuilt through
			// Invoke on the UI thread. Invoke waits until the rebuild has finished.
			this.Invoke(new EventHandler(_getMechUnitsStatus), new object[]{this, null});
		}

		/// <summary>
		/// This method is called by <seealso cref="GetMechUnitsStatus"/> except
		/// from the thread user-interface which call this method through Invoke
		/// method.
		/// </summary>

		private void _getMechUnitsStatus(object sender, EventArgs e)
		{
			// Clear the image list
			_ilImages.Images.Clear();

			Image img;

			DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem myitem;

			// Clear the list view items
			lock (_lvItemsSyncRoot)
			{
				_lvItems.Items.Clear();
			}

			// Use the lock command to surround the list with a critical
			// section. This will pre-empt any other thread from accessing the
			// list while we remove the cells.

			foreach (MechUnitInfo mechUnit in _mechUnits)
			{
				// Set the image corresponding to the mechanic type
				img = _calibTpsRM.GetImage(mechUnit.Type);

				// A unit type without an image still gets a 1x1 bitmap. This keeps the image and
				// item indices aligned.
				if (img == null)
				{
					// Add an empty image to the image list
					img = new Bitmap(1, 1);
				}

				// Add the bitmap to the image list
				_ilImages.Images.Add(img);

				// Add the item in the ListView, the corresponding name of the mech unit
				// whether it is calibrated or not
				myitem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(mechUnit.Name);

				// Images and items are added in the same order, so the image just added sits at
				// Count - 1. For example, the third unit gets image index 2.
				myitem.ImageIndex = _ilImages.Images.Count - 1;

				myitem.SubItems.Add(_calibTpsRM.GetStatusMechUnit(mechUnit));

				// The unit info is kept on the item for the status refresh and for opening the
				// calibration dialog.
				myitem.Tag = mechUnit;

				// Use the lock command to surround the list with a critical
				// section. This will pre-empt any other thread from accessing
				// the list while we add a new cell.
				lock (_lvItemsSyncRoot)
				{
					_lvItems.Items.Add(myitem);
				}
			}
		}

		#endregion
		
		#region Initialization

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			//
			// _ilImages
			//
			_ilImages = new System.Windows.Forms.ImageList();
			//
			// _lvItems
			//
			_lvItems.SmallImageList = _ilImages;
			this._lvItems.ItemActivate += new System.EventHandler(this.OnItems_ItemActivate);
			//
			// _chHeader1
			//
			_chHeader1.Text = "VIEWCAL_TXT_MECHUNIT";
			//
			// _chHeader2
			//
			_chHeader2.Text = "VIEWCAL_TXT_STATUS";
			//
			// LabelAction
			//
			LabelAction.Text = "VIEWCAL_TXT_VIEW_ACTION";
			//
			// LabelDescription
			//
			LabelDescription.Text = "VIEWCAL_TXT_VIEW_DESC";
			LabelDescription.Height = 2 * LabelDescription.Height;
			//
			// LabelItem
			//
			LabelItem.Text =  "";
			LabelItem.Visible = false;
			LabelItem.SendToBack();
			//
			// LabelItemType
			//
			LabelItemType.Text = "";
			LabelItemType.Visible = false;
			LabelItemType.SendToBack();
			//
			// _ilImages
			//
			_ilImages.ImageSize = new Size(46, 46);
			//
			// TpsMasterListViewCalibration
			//
			this.Text = "VIEWCAL_TXT_VIEW_CAPTION";
		}

		/// <summary>
		/// Modifications made to the user interface.
		/// </summary>

		private void ABBinit()
		{
			_lvItems.Name = "CalLV";
		}
		#endregion

		#region Event handling methods

		/// <summary>
		/// Event for selecting mech unit to calibrate.
		/// </summary>

		private void OnItems_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				if (sender == null)
				{
					return;
				}

				// A calibration dialog is opened only in Normal state. Every other state shows its
				// warning instead.
				if(_internalState == InternalState.Normal)
				{
					_itemClicked = ((DRAVEVIO.Robotics.Tps.Windows.Forms.ListView) sender).SelectedItem;

					try
					{
						_mechUnit = new MechUnit((MechUnitInfo) _itemClicked.Tag);
		
						_calibUI = new TpsCtrlMechUnitCalib();

						_calibUI.Text = Text + " - " + ((MechUnitInfo) _itemClicked.Tag).Name;

						// The dialog's default icon is disposed before it is replaced by the view
						// icon.
						if (_calibUI.Icon != null)
						{
							_calibUI.Icon.Dispose();
						}

						_calibUI.Icon = null;

						_calibUI.Icon = _calibTpsRM.GetImage("calibration32x32.gif"); 
						
						_calibUI.Closed += new EventHandler(MechUnitCtrl_Closed);

						_calibUI.Init(_mechUnit);

						_calibUI.ShowMe(this);
					}
					catch(Exception error)
					{
						// A failure while opening the dialog is only written to the console. It is
						// not passed to the outer handler.
						DclConsole.WriteLine("[TpsViewCalibration] Exception: {0}", error.Message);
					}
				}
				else if(_internalState == InternalState.Auto)
				{
					GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INAUTO"), _calibTpsRM.GetString("COMMON_TXT_INAUTOTITLE"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
				else if(_internalState == InternalState.ManualFullSpeed)
				{
					GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INMANFULLSPEED"), _calibTpsRM.GetString("COMMON_TXT_INMANFULLSPEEDTITLE"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
				else if(_internalState == InternalState.SystemFailure)
				{
					GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"), _calibTpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
			}
			catch (Exception ex)
			{   
				ExceptionHelp.HandleException(this, "OnItems_ItemActivate", ex);
			}
		}

		/// <summary>
		/// Event raised when the mech unit calibration dialog is closed.
		/// </summary>

		private void MechUnitCtrl_Closed(object sender, EventArgs e)
		{
			try
			{
				// Get the current status
				lock (_lvItemsSyncRoot)
				{
					// The dialog may have changed calibration, so every row's status is read again
					// instead of waiting for the next tick.
					foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem in _lvItems.Items)
					{
						lvItem.SubItems[1].Text = _calibTpsRM.GetStatusMechUnit((MechUnitInfo) lvItem.Tag);
					}
					
					_itemClicked.Selected = false;
				}

				_mechUnit.Dispose();
				
				_calibUI.Dispose();
				// Cleared so that inAuto, inManualFullSpeed and inSystemFailure do not close a
				// dialog that has already been disposed.
				_calibUI = null;						
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "MechUnitCtrl_Closed", ex);
			}
		}

		#endregion

		#region Methods from ITacSetup

		public void Uninstall()
		{
			_initData = null;
			_itafSite = null;
		}

		public bool Install (object tafSite, object initData)
		{
			try
			{
				_initData = initData;
				_itafSite = (ITafSite) tafSite;

				Init(new Motion());

				_dclController = new Controller();
				
				_internalState = InternalState.Normal;

				// The MANUAL operating mode maps to ManualFullSpeed. Any mode other than MANUAL or
				// AUTO stays Normal.
				if (_dclController.OperatingMode == Controller.OperatingModeType.MANUAL)
				{
					_internalState = InternalState.ManualFullSpeed;

				}
				else if (_dclController.OperatingMode == Controller.OperatingModeType.AUTO)
				{
					_internalState = InternalState.Auto;
				}
				
				// Checked after the operating mode so that a system failure overrides Auto and
				// ManualFullSpeed.
				if (_dclController.State == Controller.StateType.SYSTEMFAILURE)
				{
					_internalState = InternalState.SystemFailure;
				}

				_dclController.StateChange += new Controller.StateChangeHandler(_dclController_StateChange);
				_dclController.OperatingModeChange += new Controller.OperatingModeChangeHandler(_dclController_OperatingModeChange);

                fpSystemSetting = new TpsFPSystemSettings(string.Empty);
                _uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Install", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Install", ex);
			}

			return true;
		}

		private void _dclController_StateChange(object sender, Controller.StateTypeArgs state)
		{
			try
			{
				if(state.State == Controller.StateType.SYSTEMFAILURE)
				{
					_internalState = InternalState.SystemFailure;
					
					// Controller events may arrive off the UI thread, so the dialog is closed
					// through Invoke.
					this.Invoke(new EventHandler(inSystemFailure), new object[2]);
				}
			}
			catch(Exception ex)
			{   
				ExceptionHelp.GenerateException(this, "_dclController_StateChange", ex);
			}
		}

		private void _dclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs mode)
		{
			try
			{
				if(mode.OperatingMode == Controller.OperatingModeType.AUTO)
				{
					if(_internalState != InternalState.SystemFailure)
						_internalState = InternalState.Auto;
					
					this.Invoke(new EventHandler(inAuto), new object[2]);
				}
				else if (mode.OperatingMode == Controller.OperatingModeType.MANUAL)
				{
					if(_internalState != InternalState.SystemFailure)
						_internalState = InternalState.ManualFullSpeed;

					this.Invoke(new EventHandler(inManualFullSpeed), new object[2]);
				}
				else
				{
					// Leaving Auto or Manual returns to Normal, except after a system failure. No
					// mode change here leaves SystemFailure once it is set.
					if(_internalState != InternalState.SystemFailure)
					{
						_internalState = InternalState.Normal;
					}
				}
			}
			catch(Exception ex)
			{   
				ExceptionHelp.GenerateException(this, "_dclController_OperatingModeChange", ex);
			}
		}

		private void inAuto(object sender, EventArgs e)
		{
			try
			{
				if (_calibUI != null)
				{
					_calibUI.CloseMe();
				}
			}
			catch (Exception ex)
			{   
				ExceptionHelp.GenerateException(this, "inAuto", ex);
			}
		}

		private void inManualFullSpeed(object sender, EventArgs e)
		{
			try
			{
				if (_calibUI != null)
				{
					_calibUI.CloseMe();
				}
			}
			catch (Exception ex)
			{   
				ExceptionHelp.GenerateException(this, "inManualFullSpeed", ex);
			}
		}

		private void inSystemFailure(object sender, EventArgs e)
		{
			try
			{
				if (_calibUI != null)
				{
					_calibUI.CloseMe();
				}
			}
			catch (Exception ex)
			{   
				ExceptionHelp.GenerateException(this, "inSystemFailure", ex);
			}
		}
		#endregion

		#region Methods from ITacActivation

		public void Activate()
		{
			try
			{
				if (_timer != null)
				{
					// Start the timer
					_timer.Change(0, _clocktick);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Activate", ex);
			}
		}

		public void Deactivate()
		{
			try
			{
				if (_timer != null)
				{
					_timer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Deactivate", ex);
			}
		}

		#endregion

		#region Local members
		
		private InternalState _internalState;
		private Controller _dclController;

		private TpsCtrlMechUnitCalib _calibUI;

		private object _initData;
		private ITafSite _itafSite;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList _ilImages;

		private MechUnitInfoCollection _mechUnits;

		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _itemClicked;
		private Motion _motion;
		private MechUnit _mechUnit;
		private TpsFPSystemSettings fpSystemSetting;
		private System.Threading.Timer _timer;

		object _lvItemsSyncRoot;
#endregion
	}
}
