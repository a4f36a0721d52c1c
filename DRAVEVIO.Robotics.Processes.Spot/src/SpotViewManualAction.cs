/*
 * Shows the manual spot-welding actions for one spot task. The constructor picks the selected
 * task, falling back to the first one, and reads the gun type of that task's first available gun.
 * It then builds either a servo or a pneumatic gun panel, the task and gun-type labels, and a task
 * menu with up to four entries. Operating-mode, execution and simulation events from the global
 * state are passed to the UI thread with Invoke. The selected task and the auto-appearance flag
 * are static, so every instance shares them, and Dispose unsubscribes before it releases the
 * controls.
 */
using System;
using System.Drawing;
using System.Collections;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{	
	/// <summary>
	/// Summary description for SpotViewManualAction.
	/// </summary>
	public class SpotViewManualAction : SpotMasterDialog
	{
		#region Data Members
		
		// Connection Members
		private SpotSystem                            _spotSystem                      = null;
		/// <summary>
		/// Stays valid until Dispose clears it; the event handlers and panels read through it.
		/// </summary>
		private TpsResourceManager                    _tpsRm                           = null;
		/// <summary>
		/// Guards Subscribe and UnSubscribe so that each handler is attached at most once and
		/// detached only if it was attached.
		/// </summary>
		private bool                                  _isSubscribing                   = false;
		
		/// <summary>
		/// Shared by all instances. It is true only when the mode is not Automatic and nothing is
		/// executing, and is set by the constructor and by UpdateModeAppearance.
		/// </summary>
		private static bool                           _autoAppearance                  = false;
		
		// GUI components
		private ServoGunPanel                         _spotServoGunPanel               = null;
		/// <summary>
		/// Only one of the two gun panels is created, chosen by _gunType; the other stays null,
		/// which UpdateModeAppearance and Dispose rely on.
		/// </summary>
		private PneumaticGunPanel                     _spotPneumaticGunPanel           = null;
		private TpsLabel                              _lblGunType                      = null;
		private TpsLabel                              _lblGunTypeValue                 = null;
		private TpsLabel                              _lblTask                         = null;
		private TpsLabel                              _lblTaskValue                    = null;
		
		// Main Menu
		private MainMenu                              _mainMenu                        = null;
		private MenuItem                              _miView                          = null;
		private MenuItem                              _miSpotTask1                     = null;
		/// <summary>
		/// Task items 2 to 4 are created only when that many tasks exist, so they may stay null.
		/// </summary>
		private MenuItem                              _miSpotTask2                     = null;
		private MenuItem                              _miSpotTask3                     = null;
		private MenuItem                              _miSpotTask4                     = null;
		
		#endregion Data Members
		
		#region Constructors
		
		// Static members
		private static string                         _selectedTask                    = null;
		/// <summary>
		/// Outlives a single dialog because it is static; every constructor call overwrites it with
		/// the name it is given.
		/// </summary>
		public static string SelectedTask
		{
			get { return SpotViewManualAction._selectedTask; }
		}
		public static bool AutoAppearance
		{
			get { return SpotViewManualAction._autoAppearance; }
		}
		
		// Active 'GunType' and SpotTask
		private GunTypes                              _gunType;
		
		/// <summary>
		/// Reference to the <see cref="DRAVEVIO.Robotics.Processes.Spot.SpotSystem"/> and the <see cref="DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager"/> from the Controller
		/// </summary>
		public SpotViewManualAction(SpotSystem spotSys, TpsResourceManager tpsRm, CtrlOperatingMode opMode, string selectedTaskName)
		{
			_spotSystem = spotSys;
			_tpsRm = tpsRm;
			
			// For active SpotTask
			SpotViewManualAction._selectedTask = selectedTaskName;
			// A null name falls back to the first task; an empty SpotTasks list would throw here.
			if (SpotViewManualAction.SelectedTask == null)
			{
				SpotViewManualAction._selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
			}
		
	      SpotTask selectedSpotTask = null; 
      	
      	// Keeps the last task whose name matches. If none matches, selectedSpotTask stays null and
      	// reading AvailableGuns below throws.
      	foreach (SpotTask sTask in _spotSystem.SpotTasks) 
      	{
      			if (sTask.TaskName == SpotViewManualAction.SelectedTask) 
      			{
      			selectedSpotTask = sTask;
	      	}
	      }

			// Init gun type
		var availableGuns = selectedSpotTask.AvailableGuns;
		// Only the first available gun decides whether the servo or the pneumatic panel is built.
		_gunType = availableGuns[0].GunType;

			// Find out mode
			SpotViewManualAction._autoAppearance = opMode != CtrlOperatingMode.Automatic && !_spotSystem.GlobalState.IsExecuting;
			
			// Must run before UpdateCheckedTask and Subscribe, which use the task label and menu
			// items created here.
			InitializeComponent();
			UpdateCheckedTask(SpotViewManualAction.SelectedTask);
			Subscribe();
		}
		
		// Helper method for constructor
		private void InitializeComponent()
		{
this.Size = new System.Drawing.Size(640, 390);
_lblGunType = new TpsLabel();
_lblGunType.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
_lblGunType.Location = new System.Drawing.Point(420, 60);
_lblGunType.Size = new System.Drawing.Size(90, 20);
_lblGunType.Text = _tpsRm.GetString("SPOT_COMMON_TXT_TYPE:");
_lblGunType.TextAlignment = System.Drawing.ContentAlignment.TopRight;
_lblGunTypeValue = new TpsLabel();
_lblGunTypeValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
_lblGunTypeValue.Location = new System.Drawing.Point(515, 60);
_lblGunTypeValue.Size = new System.Drawing.Size(120, 20);

_lblTask = new TpsLabel();
_lblTask.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
_lblTask.Location = new System.Drawing.Point(420, 25);
_lblTask.Size = new System.Drawing.Size(90, 20);
_lblTask.Text = _tpsRm.GetString("SPOTPROGDAT_COMMON_TXT_TASK");
_lblTask.TextAlignment = System.Drawing.ContentAlignment.TopRight;
_lblTaskValue = new TpsLabel();
_lblTaskValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
_lblTaskValue.Location = new System.Drawing.Point(515, 25);
_lblTaskValue.Size = new System.Drawing.Size(100, 25);
_lblTaskValue.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

if (_gunType == GunTypes.Servo) 
{
	_spotServoGunPanel = new ServoGunPanel(_spotSystem, _tpsRm, SpotViewManualAction.SelectedTask);
	_spotServoGunPanel.Size = new System.Drawing.Size(410, 290);
	_spotServoGunPanel.Location = new System.Drawing.Point(40, 28);

	_lblGunTypeValue.Text = _tpsRm.GetString("SPOT_TXT_SERVO");
}
else 
{
	_spotPneumaticGunPanel = new PneumaticGunPanel(_spotSystem, _tpsRm, SpotViewManualAction.SelectedTask);
	_spotPneumaticGunPanel.Size = new System.Drawing.Size(410, 225);
	_spotPneumaticGunPanel.Location = new System.Drawing.Point(40, 28);
	
	_lblGunTypeValue.Text = _tpsRm.GetString("SPOT_TXT_PNEU");
}

// Temporary variables for menus
int noOfTasks = _spotSystem.NoOfSpotTasks;
ArrayList tasksList = _spotSystem.SpotTasks;

// Main menu
_mainMenu = new MainMenu();
_miView = new MenuItem();
_miView.Text = _tpsRm.GetString("SPOT_COMMON_TXT_TASK");
_miView.DockToRight = true;

_mainMenu.MenuItems.Add(_miView);

// SubMenuItem --> Task1
_miSpotTask1 = new MenuItem();
_miSpotTask1.Text = ((SpotTask)tasksList[0]).TaskName;
_miSpotTask1.Click += new EventHandler(_miSpotTask1To4_Click);

_miView.MenuItems.Add(_miSpotTask1);

if (noOfTasks > 1)
{
	// SubMenuItem --> Task2
	_miSpotTask2 = new MenuItem();
	_miSpotTask2.Text = ((SpotTask)tasksList[1]).TaskName;
	_miSpotTask2.Click += new EventHandler(_miSpotTask1To4_Click);
	
	_miView.MenuItems.Add(_miSpotTask2);
}
if (noOfTasks > 2)
{
	// SubMenuItem --> Task3
	_miSpotTask3 = new MenuItem();
	_miSpotTask3.Text = ((SpotTask)tasksList[2]).TaskName;
	_miSpotTask3.Click += new EventHandler(_miSpotTask1To4_Click);
	
	_miView.MenuItems.Add(_miSpotTask3);
}
if (noOfTasks > 3)
{
	// SubMenuItem --> Task4
	_miSpotTask4 = new MenuItem();
	_miSpotTask4.Text = ((SpotTask)tasksList[3]).TaskName;
	_miSpotTask4.Click += new EventHandler(_miSpotTask1To4_Click);
	
	_miView.MenuItems.Add(_miSpotTask4);
}

this.Menu = _mainMenu;
this.Text = _tpsRm.GetString("SPOTMAN__COMMON_TXT_MANACTIONS");
if (_gunType == GunTypes.Servo) 
{
	MainPanel.Controls.Add(_spotServoGunPanel);
}
else 
{
	MainPanel.Controls.Add(_spotPneumaticGunPanel);
}
MainPanel.Controls.Add(_lblGunType);
MainPanel.Controls.Add(_lblGunTypeValue);
MainPanel.Controls.Add(_lblTask);
MainPanel.Controls.Add(_lblTaskValue);

CancelItemEnabled = true;
CancelItem.Text = _tpsRm.GetString("SPOT_COMMON_TXT_CLOSE");
		}
		
		#endregion Constructors

		#region Eventhandling		

		/// <summary>
		/// Global-state events may arrive off the UI thread. Invoke blocks until
		/// UpdateModeAppearance has run on the control's thread.
		/// </summary>
		private void on_ExecutionStatusChanged(object sender, System.EventArgs e) 
		{
			Invoke(new EventHandler(UpdateModeAppearance), new object[] {sender, e});
		}

		private void on_OperatingModeChanged(object sender, System.EventArgs e) 
		{
			Invoke(new EventHandler(UpdateModeAppearance), new object[] {sender, e});
		}

		/// <summary>
		/// Adapts the parameterless UpdateModeAppearance to the EventHandler signature that Invoke
		/// needs.
		/// </summary>
		private void UpdateModeAppearance(object sender, System.EventArgs e) 
		{
			UpdateModeAppearance();
		}

		private void on_SimulatedChanged(object sender, System.EventArgs e) 
		{
			Invoke(new EventHandler(_invoke_SimulatedChanged), new object[] {sender, e});
		}

		/// <summary>
		/// Runs on the UI thread and mirrors the simulation state on the icon.
		/// </summary>
		private void _invoke_SimulatedChanged(object sender, System.EventArgs e) 
		{
			_iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;			
		}
		
		/// <summary>
		/// Shared by all four task items; the clicked item's Text is the new task name.
		/// </summary>
		private void _miSpotTask1To4_Click(object sender, System.EventArgs e) 
		{
			try 
			{
				string tmpSelectedTask = SpotViewManualAction.SelectedTask;
				
				// The static selection changes before the comparison. Only the label and check
				// marks are refreshed; the gun panel built in the constructor stays as it is.
				SpotViewManualAction._selectedTask = ((MenuItem)sender).Text;
				if (SpotViewManualAction.SelectedTask != tmpSelectedTask)
				{
					UpdateCheckedTask(SpotViewManualAction.SelectedTask);
				}
			}
			catch (Exception exc) 
			{
				// Any exception is shown to the user with its full text instead of propagating out
				// of the click.
				string caption = String.Empty;
				string message = String.Empty;
				caption = _tpsRm.GetString("SPOTSTAT_TXT_ERR_NOVALIDDATA");
				message = exc.ToString();
				GTPUMessageBox.Show(this, null, caption, message, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}
		
		#endregion Eventhandling

		#region Public Methods
		
		/// <summary>
		/// Also syncs the simulated icon with the current state, because the state may have changed
		/// before the handlers were attached.
		/// </summary>
		public void Subscribe()
		{
			if (!_isSubscribing) 
			{
				_spotSystem.GlobalState.OperatingModeChanged += new System.EventHandler(on_OperatingModeChanged);
				_spotSystem.GlobalState.ExecutionStatusChanged += new System.EventHandler(on_ExecutionStatusChanged);
				_spotSystem.GlobalState.SimulatedChanged += new System.EventHandler(on_SimulatedChanged);
				_iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
				_isSubscribing = true;
			}
		}

		public void UnSubscribe() 
		{
			if (_isSubscribing) 
			{
				// Removing with new delegate instances works because delegates compare equal by
				// target and method.
				_spotSystem.GlobalState.OperatingModeChanged -= new System.EventHandler(on_OperatingModeChanged);
				_spotSystem.GlobalState.ExecutionStatusChanged -= new System.EventHandler(on_ExecutionStatusChanged);
				_spotSystem.GlobalState.SimulatedChanged -= new System.EventHandler(on_SimulatedChanged);
				_isSubscribing = false;
			}
		}

		public void UpdateModeAppearance() 
		{
			try 
			{
				// Auto appearance means a mode other than Automatic and no execution running, so
				// executing or Automatic gives false. The panel is shifted only when this value
				// actually flips, never on repeated events with the same result.
				if (SpotViewManualAction.AutoAppearance != (_spotSystem.GlobalState.OperatingMode != CtrlOperatingMode.Automatic && !_spotSystem.GlobalState.IsExecuting)) 
				{
					// Example: in Manual mode with no execution the flag is true; when a program
					// starts, IsExecuting becomes true, the expression gives false, and the flag
					// flips and the panel shifts once.
					SpotViewManualAction._autoAppearance = _spotSystem.GlobalState.OperatingMode != CtrlOperatingMode.Automatic && !_spotSystem.GlobalState.IsExecuting;
					// At most one panel exists, so only one ShiftModeAppearance call is made.
					if (_spotPneumaticGunPanel != null) 
					{
						_spotPneumaticGunPanel.ShiftModeAppearance();
					}
					else if (_spotServoGunPanel != null) 
					{
						_spotServoGunPanel.ShiftModeAppearance();
					}
				}
			}
			catch (Exception exc) 
			{
				// The error box appears only when the flag is now false, and it is owned by the
				// grandparent control.
				if (!SpotViewManualAction.AutoAppearance) 
				{
					string message = exc.Message;
					
					GTPUMessageBox.Show(this.Parent.Parent, null, _tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxButtons.OK);
				}
			}
		}
		
		/// <summary>
		/// Marks the item whose text equals the given name; if two tasks share a name, both are
		/// checked.
		/// </summary>
		private void UpdateCheckedTask(string selectedTaskName)
		{
			_lblTaskValue.Text = selectedTaskName;

			// Each item is null-checked because items for missing tasks were never created.
			if (_miSpotTask1 != null)
			{
				_miSpotTask1.Checked = (selectedTaskName == _miSpotTask1.Text);
			}
			if (_miSpotTask2 != null)
			{
				_miSpotTask2.Checked = (selectedTaskName == _miSpotTask2.Text);
			}
			if (_miSpotTask3 != null)
			{
				_miSpotTask3.Checked = (selectedTaskName == _miSpotTask3.Text);
			}
			if (_miSpotTask4 != null)
			{
				_miSpotTask4.Checked = (selectedTaskName == _miSpotTask4.Text);
			}
		}
		
		#endregion
		
		#region Dispose
		/// <summary>
		/// The IsDisposed check makes a second Dispose do nothing.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			if( !IsDisposed ) 
			{
				if( disposing ) 
				{
					// Unsubscribing first stops global-state events from calling Invoke on a form
					// that is being torn down.
					UnSubscribe();
					if (_spotServoGunPanel != null)
					{
						_spotServoGunPanel.Dispose();
						_spotServoGunPanel = null;
					}
					if (_spotPneumaticGunPanel != null)
					{
						_spotPneumaticGunPanel.Dispose();
						_spotPneumaticGunPanel = null;
					}
					if (_lblGunType != null)
					{
						_lblGunType.Dispose();
						_lblGunType = null;
					}
					if (_lblGunTypeValue != null)
					{
						_lblGunTypeValue.Dispose();
						_lblGunTypeValue = null;
					}
					if (_lblTaskValue != null)
					{
						_lblTaskValue.Dispose();
						_lblTaskValue = null;
					}
					if (_lblTask != null)
					{
						_lblTask.Dispose();
						_lblTask = null;
					}
					if (_miSpotTask1 != null)
					{
						// The click handler is detached before disposal so that the menu item no
						// longer refers to this form.
						_miSpotTask1.Click -= new System.EventHandler(_miSpotTask1To4_Click);
						_miSpotTask1.Dispose();
						_miSpotTask1 = null;
					}
					if (_miSpotTask2 != null)
					{
						_miSpotTask2.Click -= new System.EventHandler(_miSpotTask1To4_Click);
						_miSpotTask2.Dispose();
						_miSpotTask2 = null;
					}
					if (_miSpotTask3 != null)
					{
						_miSpotTask3.Click -= new System.EventHandler(_miSpotTask1To4_Click);
						_miSpotTask3.Dispose();
						_miSpotTask3 = null;
					}
					if (_miSpotTask4 != null)
					{
						_miSpotTask4.Click -= new System.EventHandler(_miSpotTask1To4_Click);
						_miSpotTask4.Dispose();
						_miSpotTask4 = null;
					}
					if (_miView != null)
					{
						_miView.Dispose();
						_miView = null;
					}
					if (_mainMenu != null)
					{
						_mainMenu.Dispose();
						_mainMenu = null;
					}
					// Drops the shared references so that later event handlers cannot reach the
					// system through this form.
					_spotSystem = null;
					_tpsRm = null;
				}
				// The base class is called once for each form that was not yet disposed, whether
				// disposing is true or false.
				base.Dispose ( disposing );
			}
		}
		#endregion
		
    }
}
