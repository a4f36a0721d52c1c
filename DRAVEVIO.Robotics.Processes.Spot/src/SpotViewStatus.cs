/*
 * Builds the spot welding status dialog from four child views (signals, instruction, program and
 * welding progress) and a menu listing up to four spot tasks, then keeps those views current by
 * subscribing to controller events. Task and global state events are passed to the UI thread with
 * Invoke or BeginInvoke before the child views redraw. Static fields hold the selected task, the
 * active gun list and the mode appearance flag; every open instance shares them, and the child
 * views read them. A task change moves the event handlers and the controller subscription from the
 * old task to the new one.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using DRAVEVIO.Robotics.Controllers;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Dialog showing a view of spot welding data.
	/// </summary>
	public class SpotViewStatus : SpotMasterDialog
	{
		#region Private Fields

		// ResourceManager
		private TpsResourceManager	_tpsRm;

		// Spot System
		private SpotSystem			_spotSystem;
		
		// The main menu
		private MainMenu			_mainMenu;

		// Menu items
		private MenuItem			_miView;
		
		// Menu items for selecting tasks task 1 - 4
		private MenuItem			_miSpotTask1;
		private MenuItem			_miSpotTask2;
		private MenuItem			_miSpotTask3;
		private MenuItem			_miSpotTask4;
		
		// Signals in the system
		private ProcessSignals		_spotSignals;
		
		// Instruction data from the robot program
		private SpotInstruction		_spotInstruction;

		// Status data from the robot program
		private Program				_spotProgram;

		// Current welding progress
		private WeldingProcess		_weldProgress;

		// Number of active guns
		private	static	int				_activeGuns = 1;
		/// <summary>
		/// Holds distinct gun numbers kept by UpdateNumberOfActiveGuns; every constructor creates a
		/// new list, and it is set to null when the last instance is disposed.
		/// </summary>
		private static ArrayList		_numOfActiveGuns;

		// Number of dialogs constructed and not yet disposed
		private static int				_openInstances = 0;

		// Subscription status
		private bool				_isSubscribing;

		// Automatic appearance
		private static bool				_autoAppearance = false;

		// Selected task
		private static string			_selectedTask;

		// SpotTask object corresponding to _selectedTask
		private static SpotTask			_selectedSpotTask;
		#endregion

		#region Properties
		/// <summary>
		/// Name of the task chosen in the menu; it is static, so it outlives the dialog.
		/// </summary>
		public static string SelectedTask
		{
			get { return _selectedTask; }
		}

		/// <summary>
		/// Read by Program.UpdateTexts; the constructor resolves it before InitializeComponent
		/// creates that view.
		/// </summary>
		public static SpotTask SelectedSpotTask
		{
			get { return _selectedSpotTask; }
		}
		
		public static int ActiveGuns
		{
			get 
			{ 
				return _activeGuns; 
			}
			set
			{
				_activeGuns = value;
			}
		}
		public static ArrayList NumOfActiveGuns
		{
			get { return _numOfActiveGuns; }
		}

		/// <summary>
		/// True when the controller is not in Automatic mode and no program is executing; the
		/// constructor sets it, and UpdateModeAppearance flips it.
		/// </summary>
		public static bool AutoAppearance
		{
			get { return _autoAppearance; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// A null selectedTaskName falls back to the first entry in SpotTasks, so at least one task
		/// must exist. The order below matters: _selectedSpotTask is resolved before
		/// InitializeComponent because the Program view reads it when it is built,
		/// UpdateCheckedTask needs the menu items that InitializeComponent creates, and Subscribe
		/// then attaches to the resolved task.
		/// </summary>
		public SpotViewStatus(	SpotSystem				spotSys,
								TpsResourceManager		tpsRM,
								CtrlOperatingMode		opMode,
								string					selectedTaskName)
							  : base()
		{
			_tpsRm		= tpsRM;
			_spotSystem = spotSys;

			_numOfActiveGuns = new ArrayList();

			_selectedTask = selectedTaskName;
			if (_selectedTask == null)
			{
				_selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
			}

			// Matches tasks by name in a linear pass; if two names are equal, the last match wins.
			foreach (SpotTask task in _spotSystem.SpotTasks)
			{
				if (task.TaskName == _selectedTask)
				{
					_selectedSpotTask = task;
				}
			}

			// Set _autoAppearance static variable according to the operating mode and execution state of the controller
			_autoAppearance = !opMode.Equals(CtrlOperatingMode.Automatic) && !_spotSystem.GlobalState.IsExecuting;

			InitializeComponent();
			UpdateCheckedTask(_selectedTask);
			Subscribe();
			_openInstances++;
		}
		#endregion

		#region Desconstructors
		/// <summary>
		/// UnSubscribe runs first because it dereferences _spotSystem and _selectedSpotTask, and
		/// _spotSystem is cleared further down. Each menu item's Click handler is detached before
		/// that item is disposed. Only the final instance, counted by _openInstances, clears the
		/// shared static state.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			try
			{
				if (!this.IsDisposed)
				{
					// if we are being finalized/disposed manually
					if (disposing)
					{
						UnSubscribe();
				
						if (_spotProgram != null)
						{
							_spotProgram.Dispose();
							_spotProgram = null;
						}
						if (_spotInstruction != null)
						{
							_spotInstruction.Dispose();
							_spotInstruction = null;
						}
						if (_weldProgress != null)
						{
							_weldProgress.Dispose();
							_weldProgress = null;
						}
						if (_spotSignals != null)
						{
							_spotSignals.Dispose();
							_spotSignals = null;
						}
						if (_miSpotTask1 != null)
						{
							_miSpotTask1.Click -= new EventHandler(_miSpotTask1To4_Click);
							_miSpotTask1.Dispose();
							_miSpotTask1 = null;
						}
						if (_miSpotTask2 != null)
						{
							_miSpotTask2.Click -= new EventHandler(_miSpotTask1To4_Click);
							_miSpotTask2.Dispose();
							_miSpotTask2 = null;
						}
						if (_miSpotTask3 != null)
						{
							_miSpotTask3.Click -= new EventHandler(_miSpotTask1To4_Click);
							_miSpotTask3.Dispose();
							_miSpotTask3 = null;
						}
						if (_miSpotTask4 != null)
						{
							_miSpotTask4.Click -= new EventHandler(_miSpotTask1To4_Click);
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

						_spotSystem = null;
						_tpsRm = null;
						// Example: with two dialogs open the count is 2; closing one leaves 1 and
						// keeps the shared gun list, and closing the second reaches 0 and clears
						// it.
						_openInstances--;
						if (_openInstances == 0)
						{
							// When the last dialog closes, this clears the gun list shared by all instances and
							// leaves it null. The selected task name stays stored, so the next dialog can reuse it.
							_numOfActiveGuns.Clear();
							_numOfActiveGuns = null;
							_selectedSpotTask = null;
						}
					}
					base.Dispose(disposing);
				}
			}
			catch (Exception e)
			{
				throw e; // right now we don't want to handle any specific exceptions here
			}
		}
		#endregion

		#region Private methods
		// Initialize the component
		private void InitializeComponent()
		{
			this.Text = _tpsRm.GetString("SPOTSTAT_TXT_STATUS");

			// Create a spot instruction view
			_spotInstruction = new SpotInstruction(_spotSystem, _tpsRm);
			_spotInstruction.Size	 = new System.Drawing.Size(335,120);
			_spotInstruction.Location = new System.Drawing.Point( 6, 205);

			// Create a robot signal view
			_spotSignals = new ProcessSignals(_spotSystem, _tpsRm);
			_spotSignals.Size	 = new System.Drawing.Size(636,135);
			_spotSignals.Location = new System.Drawing.Point( 2, 2 );
			
			// Create the spot program info view
			_spotProgram = new Program(_spotSystem, _tpsRm);
			_spotProgram.Size	 = new System.Drawing.Size(335,70);
			_spotProgram.Location = new System.Drawing.Point( 6, 135 );
			
			// Create a weldingProcess view
			_weldProgress = new WeldingProcess(_spotSystem, _tpsRm);
			_weldProgress.Size   = new System.Drawing.Size(286,190);
			_weldProgress.Location = new System.Drawing.Point(348,135);
			
			// main menu
			_mainMenu	 = new MainMenu();
			int numTasks = _spotSystem.NoOfSpotTasks;
			ArrayList _spotTasks = _spotSystem.SpotTasks;
			
			// "Task" menu item
			_miView		 = new MenuItem();
			_miView.Text = _tpsRm.GetString("SPOT_COMMON_TXT_TASK");
			_miView.DockToRight = true;
			_mainMenu.MenuItems.Add(_miView);
			
			_miSpotTask1 = new MenuItem();
			_miSpotTask1.Text = (_spotTasks[0] as SpotTask).TaskName;
			_miSpotTask1.Click += new EventHandler(_miSpotTask1To4_Click);
			_miView.MenuItems.Add(_miSpotTask1);

			if (numTasks > 1)
			{
				_miSpotTask2 = new MenuItem();
				_miSpotTask2.Text = (_spotTasks[1] as SpotTask).TaskName;
				_miSpotTask2.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask2);
			}
			if (numTasks > 2)
			{
				_miSpotTask3 = new MenuItem();
				_miSpotTask3.Text = (_spotTasks[2] as SpotTask).TaskName;
				_miSpotTask3.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask3);
			}
			if (numTasks > 3)
			{
				_miSpotTask4 = new MenuItem();
				_miSpotTask4.Text = (_spotTasks[3] as SpotTask).TaskName;
				_miSpotTask4.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask4);
			}

			this.Menu				 = _mainMenu;
			this.CancelItemEnabled	 = true;
			this.CancelItem.Text	 = _tpsRm.GetString("SPOT_COMMON_TXT_CLOSE");

			// Add the controls
			MainPanel.Controls.Add(_spotSignals);
			MainPanel.Controls.Add(_spotInstruction);
			MainPanel.Controls.Add(_spotProgram);
			MainPanel.Controls.Add(_weldProgress);		
			
			// Set the dialog size
			this.Size = new System.Drawing.Size(640,390);
		}

        // Handle ExecutionStatusChanged event
        private void on_ExecutionStatusChanged(Object sender, EventArgs e)
        {
            // Invoke blocks the raising thread until UpdateModeAppearance has run on the UI
            // thread.
            this.Invoke( new EventHandler( UpdateModeAppearance ), new Object[]{ sender, e } );
        }

        // Handle OperationModeChanged event
        private void on_OperatingModeChanged(Object sender, EventArgs e)
		{
			this.Invoke( new EventHandler( UpdateModeAppearance ), new Object[]{ sender, e } );
        }

        // Update mode appearance.
        private void UpdateModeAppearance( Object sender, EventArgs e )
        {
			UpdateModeAppearance();
		}

		/// <summary>
		/// Selects the spot task 1 - 4 in the view menu
		/// </summary>
		private void _miSpotTask1To4_Click(object sender, System.EventArgs e)
		{
			// The sender's Text is taken as the task name, so menu texts must equal TaskName
			// values. Clicking the item that is already selected changes nothing. Otherwise the
			// old task's four event handlers and its controller subscription are removed and the
			// new task's are added, so at most one task feeds this dialog; _selectedSpotTask is
			// replaced only when some task's name matches.
			try
			{
				// Remember previous selection
				string oldSelection = _selectedTask;

				_selectedTask = (sender as MenuItem).Text;
				UpdateCheckedTask(_selectedTask);

				if (_selectedTask != oldSelection)
				{
					// Example: with tasks A and B and A selected, clicking B leaves oldSelection
					// as A, so one pass over SpotTasks detaches A and attaches B.
					foreach (SpotTask task in _spotSystem.SpotTasks)
					{
						if (task != null)
						{
							if ( task.TaskName == oldSelection )
							{
								// Unsubscribe from events
								task.CurrentSpotChanged	  -= new EventHandler(on_CurrentSpotChanged);
								task.CurrentTargetChanged -= new EventHandler(on_CurrentTargetChanged);
								task.CurrentGunChanged    -= new EventHandler(on_CurrentGunChanged);
								task.WeldingStateChanged  -= new EventHandler(on_WeldingStateChanged);
								
								DeActivateTaskSubscriptionsInController(task);
							}

							if ( task.TaskName == _selectedTask )
							{
								// Subscribe to events
								task.CurrentSpotChanged   += new EventHandler(on_CurrentSpotChanged);
								task.CurrentTargetChanged += new EventHandler(on_CurrentTargetChanged);
								task.CurrentGunChanged    += new EventHandler(on_CurrentGunChanged);
								task.WeldingStateChanged  += new EventHandler(on_WeldingStateChanged);
								
								// Activate subscriptions on the controller
								ActivateTaskSubscriptionsInController(task);

								// Save selected task object
								_selectedSpotTask = task;
							}
						}
					}
				
					// Update appearance
					UpdateAppearance();
				}
			}
			catch(Exception ex)
			{
				// Any failure during the switch is shown with the exception text; _selectedTask
				// and the menu check marks were already updated before the failure and stay
				// updated.
				GTPUMessageBox.Show( this, null,
					string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_TASKCHANGEERROR"), ex.ToString()), 
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}
		
		private void on_CurrentSpotChanged(Object sender, EventArgs e)
		{
			try
			{
				// The data is fetched on the raising thread and only the redraw is queued with
				// BeginInvoke, so the event source is not held up. Nothing happens while
				// SpotSystem.AbortInit is set, and exceptions are discarded.
				if ( _spotInstruction != null && !SpotSystem.AbortInit)
				{
					_spotInstruction.UpdateSpotData();
					this.BeginInvoke( new EventHandler( _spotInstruction.UpdateGui ), new Object[]{ sender, e } );
				}
			}
			catch(Exception )
			{
			}
		}
		
		private void on_CurrentTargetChanged(Object sender, EventArgs e)
		{
			try
			{
				if ( _spotInstruction != null && !SpotSystem.AbortInit )
				{
					_spotInstruction.UpdateTargetData();
					this.BeginInvoke( new EventHandler( _spotInstruction.UpdateGui ), new Object[]{ sender, e } );
				}
			}
			catch(Exception )
			{
			}
		}
		
		private void on_CurrentGunChanged(Object sender, EventArgs e)
		{
			try
			{
				// A gun change updates two views, the instruction gun data and the signal status
				// values, and each one queues its own redraw.
				if ( _spotInstruction != null && !SpotSystem.AbortInit )
				{
					_spotInstruction.UpdateGunData();
					this.BeginInvoke( new EventHandler( _spotInstruction.UpdateGui ), new Object[]{ sender, e } );
				}

				if ( _spotSignals != null && !SpotSystem.AbortInit )
				{
					_spotSignals.UpdateStatusValues();
					this.BeginInvoke( new EventHandler( _spotSignals.UpdateGuiWhenGunChanged ), new Object[]{ sender, e } );
				}
			}
			catch(Exception )
			{
			}
		}
		
		private void on_SimulatedChanged(Object sender, EventArgs e)
		{
			// Invoke waits until SimulationChanged has finished on the UI thread.
			this.Invoke( new EventHandler( SimulationChanged ), new Object[]{ sender, e } );
		}

		private void SimulationChanged(Object sender, EventArgs e)
		{
			// The simulated icon follows GlobalState.IsSimulated; the welding view receives this
			// dialog as the sender.
			_iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
			if (_weldProgress != null)
			{
				_weldProgress.UpdateSimMode(this, e);
			}
		}
		
		private void on_WeldingStateChanged(Object sender, EventArgs e)
		{
			try
			{
				if (_weldProgress != null && !SpotSystem.AbortInit)
				{
					// Only the redraw is queued here; no data is fetched beforehand, unlike the
					// other task handlers.
					this.BeginInvoke( new EventHandler( _weldProgress.UpdateState ), new Object[]{ sender, e } );
				}
			}
			catch(Exception )
			{
			}
		}

		private void on_StatusSignalChanged(Object sender, EventArgs e)
		{
			try
			{
				// A sender that is not a StatusSignal throws InvalidCastException, which the catch
				// below handles.
				StatusSignal	statusSignal = (StatusSignal)sender;

				// Equipment 1 is checked first, so a signal found in both lists is handled for
				// equipment 1 only. The redraw receives 1 or 2 for the equipment whose list holds
				// the signal.
				if (( _spotSignals != null ) && 
					( statusSignal != null ) &&
					!SpotSystem.AbortInit )
				{
					// Update for eq1
					if ( (_spotSignals.Eq1 != null) && 
						  _spotSignals.Eq1.StatusSignals.Contains(statusSignal) )
					{
						_spotSignals.UpdateStatusValue(statusSignal);
						this.BeginInvoke( new DataEventHandler( _spotSignals.UpdateGuiWhenStatusSignalChange ),
											new Object[]{ sender, new DataEventArgs(1) } );
					}
					else
						// Update for eq2
						if ( (_spotSignals.Eq2 != null) && 
							 _spotSignals.Eq2.StatusSignals.Contains(statusSignal) )
						{
							_spotSignals.UpdateStatusValue(statusSignal);
							this.BeginInvoke( new DataEventHandler( _spotSignals.UpdateGuiWhenStatusSignalChange ),
												new Object[]{ sender, new DataEventArgs(2) } );
						}
				}
			}
			catch (Exception e1)
			{
				// Errors are not reported while initialization is being aborted.
				if (!SpotSystem.AbortInit)
				{
					GTPUMessageBox.Show( this, null,
						string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_STATUSSIGNALCHANGEERROR"), e1.ToString()), 
						_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
						MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}
		
		// Update _numOfActiveGuns with new gun number
		internal static void UpdateNumberOfActiveGuns(int gunNumber)
		{
			// A value of -1 empties the list; any other number is added only once, so reporting
			// guns 1, 2, 1 leaves 1 and 2. When no dialog exists the list is null, and the
			// resulting exception is swallowed, so the call does nothing.
			try
			{
				// If gunnumber = -1 --> clean out entire array
				if ( gunNumber == -1 )
				{
					_numOfActiveGuns.Clear();
				}
				else if ( !_numOfActiveGuns.Contains( gunNumber ) )
				{
					_numOfActiveGuns.Add( gunNumber );
				}
			}
			catch(Exception )
			{
			}
		}

		// Updates label with new text, only if new text differs from old text
		internal static void AddLabelText( TpsLabel lbl, string newText )
		{
			try
			{
				// The assignment is skipped when the text is equal, so the label is left
				// untouched; a null label throws, and the exception is ignored.
				if ( lbl.Text != newText )
					lbl.Text = newText;
			}
			catch(Exception )
			{
			}
		}
		
		// Update CheckState of task submenu items
		private void UpdateCheckedTask(string selectedTaskName)
		{
			// Items exist only for tasks that are present, so with fewer than four tasks the later
			// fields stay null and are skipped; if no text matches, nothing is checked.
			if ( _miSpotTask1 != null )
			{
				_miSpotTask1.Checked = (selectedTaskName == _miSpotTask1.Text);
			}
			if ( _miSpotTask2 != null )
			{
				_miSpotTask2.Checked = (selectedTaskName == _miSpotTask2.Text);
			}
			if ( _miSpotTask3 != null )
			{
				_miSpotTask3.Checked = (selectedTaskName == _miSpotTask3.Text);
			}
			if ( _miSpotTask4 != null )
			{
				_miSpotTask4.Checked = (selectedTaskName == _miSpotTask4.Text);
			}
		}

		private void UpdateModeAppearance()
		{
			try
			{
				// Example: Manual mode with no program executing gives true; Automatic mode, or
				// any executing program, gives false.
				bool autoAppearance = !_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Automatic) &&
									  !_spotSystem.GlobalState.IsExecuting;

				// Switch mode-dependent appearance if necessary
				if ( _autoAppearance != autoAppearance )
				{
					// The child views are shifted only when the flag really changes, so repeated
					// mode or execution events with the same outcome do nothing.
					_autoAppearance = autoAppearance;

					if ( _spotInstruction != null )
						_spotInstruction.ShiftModeAppearance();
					if ( _weldProgress != null )
						_weldProgress.ShiftModeAppearance();
				}
			}
			catch(Exception )
			{
				// The error box appears only while the flag is false.
				if ( !_autoAppearance )
				{
					GTPUMessageBox.Show( this, null,
						_tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"), 
						_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
						MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}

		#region Subscribe/Unsubscribe
		private void ActivateTaskSubscriptionsInController(SpotTask task)
		{	
			task.Subscribe();					
		}
		
		private void DeActivateTaskSubscriptionsInController(SpotTask task)
		{
			task.UnSubscribe();
		}

		private void ActivateStatusSignalSubscriptionsInController()
		{
		}

		private void DeActivateStatusSignalSubscriptionsInController()
		{
			// Releases the controller-side status signal subscriptions of each non-null equipment;
			// UnSubscribe calls this after the event handlers have been detached.
			foreach( Equipment eq in _spotSystem.Equipments )
			{			
				if (eq != null)
				{
					// Free StatusSignals
					eq.UnSubscribeStatusSignals();
				}
			}
		}

		// update all sections of the_spotInstruction. which attributes that are updated 
		// depends on the operating mode
		public void UpdateAppearance()
		{
			// Called after a task switch: recomputes the mode flag first, then has every child
			// view reread its data for the newly selected task.
			UpdateModeAppearance();
			if (_spotInstruction != null)
			{
				_spotInstruction.UpdateGui();
			}
			if (_spotProgram != null)
			{
				_spotProgram.UpdateTexts();
			}
			// update signals in case contents of signallist has changed
			if (_spotSignals != null)
			{
				_spotSignals.UpdateSignals();
			}
			if (_weldProgress != null)
			{
				_weldProgress.UpdateGui();
			}
		}
		#endregion
		#endregion

		#region Public methods (interface towards SpotDialogs)
		/// <summary>
		/// Subscribe to status changes in the controller
		/// </summary>
		public void Subscribe()
		{
			// Subscribe and make GUI
			if (!_isSubscribing)
			{
				// Activate subscriptions on the controller
				ActivateTaskSubscriptionsInController(_selectedSpotTask);
				ActivateStatusSignalSubscriptionsInController();

				// Subscribe to events
				foreach (Equipment eq in _spotSystem.Equipments)
				{
					// Every status signal of every equipment gets the handler, although
					// on_StatusSignalChanged acts only on signals listed under Eq1 or Eq2.
					foreach (StatusSignal statusSignal in eq.StatusSignals)
					{
						statusSignal.StatusSignalChanged += new EventHandler(on_StatusSignalChanged);
					}
				}
				if (_spotSystem != null)
				{				
					_spotSystem.GlobalState.OperatingModeChanged		+= new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged	+= new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged			+= new EventHandler(on_SimulatedChanged);
				}
            
                // Sets the icon once from the current state; later changes arrive through
                // on_SimulatedChanged.
                _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;

                _selectedSpotTask.CurrentSpotChanged	  += new EventHandler(on_CurrentSpotChanged);
                _selectedSpotTask.CurrentTargetChanged += new EventHandler(on_CurrentTargetChanged);
                _selectedSpotTask.CurrentGunChanged	  += new EventHandler(on_CurrentGunChanged);
                _selectedSpotTask.WeldingStateChanged  += new EventHandler(on_WeldingStateChanged);
                
				// The flag makes a second Subscribe call do nothing, so this method never attaches
				// handlers twice, and it tells UnSubscribe that there is something to undo.
				_isSubscribing = true;
			}
		}

		/// <summary>
		/// Unsubscribe if we have subscribed to task events
		/// </summary>
		public void UnSubscribe()
		{
			// Unsubscribe if we have subscribed
			if (_isSubscribing)
			{
				// Undoes what Subscribe did. It relies on _selectedSpotTask still being the
				// subscribed task, which the menu click handler keeps true by moving the handlers
				// whenever it changes the selection.
				if (_spotSystem != null)
				{				
					_spotSystem.GlobalState.OperatingModeChanged		-= new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged	-= new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged			-= new EventHandler(on_SimulatedChanged);
				}

                _selectedSpotTask.CurrentSpotChanged	  -= new EventHandler(on_CurrentSpotChanged);
                _selectedSpotTask.CurrentTargetChanged -= new EventHandler(on_CurrentTargetChanged);
				_selectedSpotTask.CurrentGunChanged    -= new EventHandler(on_CurrentGunChanged);
                _selectedSpotTask.WeldingStateChanged  -= new EventHandler(on_WeldingStateChanged);

				foreach ( Equipment eq in _spotSystem.Equipments )
				{
					foreach (StatusSignal statusSignal in eq.StatusSignals)
					{
						statusSignal.StatusSignalChanged -= new EventHandler(on_StatusSignalChanged);
					}
				}

				// Individually unsubscribe every controller event subscription.
				DeActivateStatusSignalSubscriptionsInController();				
				// The task's controller subscription is released last, after every handler has
				// been removed.
				DeActivateTaskSubscriptionsInController(_selectedSpotTask);                

				// Set flag
				_isSubscribing = false;
			}
		}
		#endregion
	}
}
