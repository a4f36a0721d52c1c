using System;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// View of the process signals of the selected equipment.
	/// </summary>
	public class SpotViewProcess : SpotMasterDialog
	{
		
		/// <summary>
		/// Static, so the chosen gun index survives closing and reopening the screen; -1 means no
		/// gun has been chosen yet. It indexes both Equipments and the gun menu items, which are
		/// built from Equipments in the same order.
		/// </summary>
		private static int				_selectedEqIndex = -1;								
		private SpotSystem				_spotSystem = null;								
		private TpsResourceManager		_tpsRm;																	
			
		private InputPanel				_spotInputSignals = null;							
		private OutputPanel				_spotOutputSignals = null;							
		private GroupPanel				_spotGroupSignals = null;							
				
		private TpsLabel				_lblViewName = null;								
		private TpsLabel				_lblActiveGun = null, _lblActiveGunValue = null;	
		private TpsLabel				_lblActiveGunType = null, _lblActiveGunTypeValue = null;	

		private MainMenu				_mainMenu = null;									
		private MenuItem    			_miGun = null, _miView = null;
		private MenuItem				_miView1 = null, _miView2 = null, _miView3 = null;
		
		private	TpsCtrlNumPadWrapper	_numPad = null;										
		
		private  EventHandler[]			_curCmdBarItemHandlers;	
	
		/// <summary>
		/// These statics are shared by every instance and are read by other classes through the
		/// public properties. Dispose clears only some of them, so the index, view and task names
		/// carry over to the next instance.
		/// </summary>
		private static Equipment		_curEquipment = null;									
		private static string			_selectedView = string.Empty;
		private int						_noOfEqsInSystem;
		
		static bool						_autoAppearance = false;								
		private	bool					_isSubscribing = false;									
		private static string			_selectedTask = null;
		private static SpotTask			_selectedSpotTask = null;		
		// Number of views constructed and not yet disposed
		private static int				_openInstances = 0;
		
		/// <summary>
		/// selected view string
		/// </summary>
		public static string SelectedView
		{
			get { return _selectedView;}
		}
		
		/// <summary>
		/// static property SelectedSpotTask
		/// </summary>
		public static SpotTask SelectedSpotTask
		{
			get {return _selectedSpotTask;}
		}

		/// <summary>
		/// Static Property CurrentEquipment
		/// </summary>
		public static Equipment CurrentEquipment
		{
			get { return _curEquipment;}			
		}
		
		/// <summary>
		/// mode appearance status
		/// </summary>
		public static bool AutoAppearance
		{
			get { return _autoAppearance;}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public SpotViewProcess(SpotSystem spotSys,TpsResourceManager tpsRm, CtrlOperatingMode opMode)
		{
			_spotSystem = spotSys;
			_noOfEqsInSystem = _spotSystem.NoOfEqs;
		    _tpsRm = tpsRm;
			// True only when the controller is not in automatic mode and no program is executing.
			// Only then are the value buttons enabled. UpdateModeAppearance must compute the same
			// expression.
			_autoAppearance = ( (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Automatic)) && 
				(!_spotSystem.GlobalState.IsExecuting) );
			// On first open the first task is used, which requires at least one task. If the
			// remembered name matches no task, _selectedSpotTask keeps its earlier value.
			if(_selectedTask == null)
				_selectedTask = ( (SpotTask)_spotSystem.SpotTasks[0]).TaskName;
			
			foreach(SpotTask task in _spotSystem.SpotTasks)
			{
				//Check whether the configured task exits in the system parameters								
				if(task.TaskName == _selectedTask)
				{
					_selectedSpotTask = task;
				}
			}
			if(_selectedEqIndex == -1)
				_selectedEqIndex = 0;

			// Requires at least one equipment and an index inside Equipments.
			_curEquipment = (Equipment)_spotSystem.Equipments[_selectedEqIndex];
			// The equipment must provide at least three captions, because the three view menu
			// items read indexes 0 to 2.
			if(SelectedView.Equals(string.Empty))
				_selectedView = (string)CurrentEquipment.ProcessSignalsCaptions[0];
			
			_curCmdBarItemHandlers= new EventHandler[2];
																
			// Components and the handle must exist before Subscribe, since the signal handlers
			// write into the panels through Invoke and Subscribe sets the simulated icon.
			InitializeComponent();
			CreateHandle();
			Subscribe();
			_openInstances++;
		}
			
		#region Internal Private Methods
		/// <summary>
		/// To initialize components
		/// </summary>
		private void InitializeComponent()
		{
			Text = _tpsRm.GetString("SPOT_COMMON_TXT_EQUIPMENT");
			Size = new Size(640,390);
			
			//---------------- Label view name --------------
			_lblViewName = new TpsLabel();
			_lblViewName.Font = TpsFont.Font12b;
			_lblViewName.TextAlignment = ContentAlignment.TopLeft;				
			_lblViewName.Location = new Point(40,2);
			_lblViewName.Size = new Size(202,24);
			
			//---------------- Label Gun Name --------------
			_lblActiveGun = new TpsLabel();
			_lblActiveGun.Font = TpsFont.Font12b;
			_lblActiveGun.TextAlignment = ContentAlignment.TopRight;
			_lblActiveGun.Location = new Point(215,2);
			_lblActiveGun.Size = new Size(90,20);
			_lblActiveGun.Text = _tpsRm.GetString("SPOT_COMMON_TXT_GUN:");
			
			_lblActiveGunValue = new TpsLabel();
			_lblActiveGunValue.Font = TpsFont.Font12b;
			_lblActiveGunValue.Location = new Point(310,2);
			_lblActiveGunValue.Size = new Size(100,20);
			
			//---------------- Label Gun Type --------------
			_lblActiveGunType = new TpsLabel();
			_lblActiveGunType.Font = TpsFont.Font12b;
			_lblActiveGunType.TextAlignment = ContentAlignment.TopRight;
			_lblActiveGunType.Location = new Point(425,2);
			_lblActiveGunType.Size = new Size(90,20);
			_lblActiveGunType.Text = _tpsRm.GetString("SPOT_COMMON_TXT_TYPE:");
			
			_lblActiveGunTypeValue = new TpsLabel();
			_lblActiveGunTypeValue.Font = TpsFont.Font12b;
			_lblActiveGunTypeValue.Location = new Point(520,2);
			_lblActiveGunTypeValue.Size = new Size(120,20);


			//---------------- Input panel --------------
			_spotInputSignals  = new InputPanel(_spotSystem, _tpsRm, SelectedView,CurrentEquipment.GunNumber, 260, 170);
			_spotInputSignals.Location = new Point(40,35);
			
			//---------------- Output panel--------------
			_spotOutputSignals = new OutputPanel(_spotSystem, _tpsRm, SelectedView,CurrentEquipment.GunNumber, 260, 280);
			_spotOutputSignals.Location = new Point(340,35);
			_spotOutputSignals.OnListViewItemClick += new EventHandler(_spotOutputSignals_OnListViewItemClick);
			
			//---------------- Group panel--------------
			_spotGroupSignals = new GroupPanel(_spotSystem, _tpsRm, SelectedView,CurrentEquipment.GunNumber, 260, 100);
			_spotGroupSignals.Location = new Point(40,215);
			_spotGroupSignals.OnListViewItemClick += new EventHandler(_spotGroupSignals_OnListViewItemClick);
			_spotGroupSignals.OnShowNumpad += new EventHandler(_spotGroupSignals_OnShowNumpad);

			//---------------- Main Menu --------------			
			_mainMenu = new MainMenu();
			//Adding 2 Separators
			MenuItem miSeparator1 = new MenuItem();
			_mainMenu.MenuItems.Add(miSeparator1);

			MenuItem miSeparator2 = new MenuItem();
            _mainMenu.MenuItems.Add(miSeparator2);
			
			_miView = new MenuItem();
			_miView.Text = _tpsRm.GetString("SPOT_COMMON_TXT_VIEW");
			_miView.DockToRight = true;
			_mainMenu.MenuItems.Add(_miView);

			_miView1 = new MenuItem();
			_miView1.Text = (string)CurrentEquipment.ProcessSignalsCaptions[0];;
			_miView1.Click += new EventHandler(_miView1To3_Click);
			_miView.MenuItems.Add(_miView1);

			_miView2 = new MenuItem();
			_miView2.Text = (string)CurrentEquipment.ProcessSignalsCaptions[1];;
			_miView2.Click += new EventHandler(_miView1To3_Click);
			_miView.MenuItems.Add(_miView2);	

			_miView3 = new MenuItem();
			_miView3.Text = (string)CurrentEquipment.ProcessSignalsCaptions[2];;
			_miView3.Click += new EventHandler(_miView1To3_Click);
			_miView.MenuItems.Add(_miView3);

			UpdateSelectedView(SelectedView);
			//---------------- Gun mode --------------
			_miGun = new MenuItem();
			_miGun.Text = _tpsRm.GetString("SPOT_COMMON_TXT_GUN");
			_miGun.DockToRight = true;
			_mainMenu.MenuItems.Add(_miGun);			

			foreach(Equipment eq in _spotSystem.Equipments)
			{
				MenuItem miGunMode = new MenuItem();
				miGunMode.Text = eq.GunName;
				miGunMode.Click += new EventHandler(_miEq_Click);
				_miGun.MenuItems.Add(miGunMode);
			}
			
			_lblActiveGunTypeValue.Text = GetGunTypeName(CurrentEquipment.GunNumber);
			UpdateSelectedGun(CurrentEquipment.GunName);

			//---------------- Event handlers --------------			
			Menu = _mainMenu;
		
			//---------------- Cancel Command --------------
			CancelItemEnabled = true;
			CancelItem.Text=_tpsRm.GetString("SPOT_COMMON_TXT_CLOSE");
		
			//------------------------------------------
			MainPanel.Controls.Add(_spotGroupSignals);
			MainPanel.Controls.Add(_spotOutputSignals);
			MainPanel.Controls.Add(_spotInputSignals);
			MainPanel.Controls.Add(_lblViewName);
			MainPanel.Controls.Add(_lblActiveGun);
			MainPanel.Controls.Add(_lblActiveGunValue);
			MainPanel.Controls.Add(_lblActiveGunType);
			MainPanel.Controls.Add(_lblActiveGunTypeValue);
		}
		
		private void SetCmdBarItemClickHandler(EventHandler handler, int index)
		{
			if(_curCmdBarItemHandlers[index] != null)
				Menu.MenuItems[index].Click -= _curCmdBarItemHandlers[index];
			if(handler != null)
				Menu.MenuItems[index].Click += handler;
			_curCmdBarItemHandlers[index] = handler;
		}

		/// <summary>
		/// This method is used to get the gun type name based on the 
		/// gun number passed
		/// </summary>
		/// <param name="gunNum"> obtained from db based on the equipment </param>
		/// <returns>gun type name</returns>
		private string GetGunTypeName(int gunNum)
		{
			try
			{
				// Any exception, such as a missing task or gun, yields an empty type text, and so
				// does any gun type other than servo or pneumatic.
				Gun gun = SelectedSpotTask.FindGun(gunNum);
				switch(gun.GunType)
				{
					case GunTypes.Servo:
						return _tpsRm.GetString("SPOT_TXT_SERVO");
					case GunTypes.Pneu:
						return _tpsRm.GetString("SPOT_TXT_PNEU");
				}
			}
			catch{}
			return string.Empty;
		}

		/// <summary>
		/// To adjust the commandbar for simulating the Input signals 
		/// of the options selected by the user
		/// </summary>
		/// <param name="e"></param>
		private void _adjustCommandBar(SpotEventArgs e)
		{
			try
			{
				// Items 0 and 1 are the two placeholder items added first to the main menu; they
				// serve as the value buttons, so any menu item inserted ahead of them would shift
				// these indexes.
				Menu.MenuItems[0].Enabled = AutoAppearance;
				Menu.MenuItems[1].Enabled = AutoAppearance;

				// A true Value selects the digital output layout with the buttons "0" and "1".
				// Otherwise a group row was chosen: a group input gets blank, disabled buttons,
				// and a group output gets "123...", which opens the keypad.
				if (e.Value == true)
				{
					Menu.MenuItems[0].Text = "0";
					Menu.MenuItems[1].Text = "1";
					SetCmdBarItemClickHandler(new EventHandler(_onSetDigitalValueClick), 0);
					SetCmdBarItemClickHandler(new EventHandler(_onSetDigitalValueClick), 1);
					// Clears the selection in the other list so that only one list holds the row
					// the buttons act on.
					_spotGroupSignals.SelectedIndex = -1;
				}
				else
				{
					if (e.SignalType == SignalType.GroupInput)
					{
						Menu.MenuItems[0].Text = string.Empty;
						Menu.MenuItems[0].Enabled = false;
						Menu.MenuItems[1].Text = string.Empty;
						Menu.MenuItems[1].Enabled = false;
					}
					else
					{
						Menu.MenuItems[0].Text = "123...";
						Menu.MenuItems[1].Text = string.Empty;
						Menu.MenuItems[0].Enabled = true;
						Menu.MenuItems[1].Enabled = true;
					}
					SetCmdBarItemClickHandler(new EventHandler(_onSetGroupDigitalValueClick), 0);
					// In group mode item 1 has no click action.
					SetCmdBarItemClickHandler(null, 1);
					_spotOutputSignals.SelectedIndex = -1;
				}
				// Redraws so the new button texts and states show at once.
				Invalidate(); //Making the buttons to get refreshed
			}
			catch(Exception ee1)
			{
				ee1.ToString();
			}
		}
		
		/// <summary>
		/// To update the Equipment View depending on the View selected by the user
		/// </summary>
		/// <param name="selectedView"></param>
		private void UpdateSelectedView(string selectedView)
		{
			_lblViewName.Text = selectedView; 
			_miView1.Checked = ( (_miView1 != null) && (selectedView == _miView1.Text) );
			_miView2.Checked = ( (_miView2 != null) && (selectedView == _miView2.Text) );
			_miView3.Checked = ( (_miView3 != null) && (selectedView == _miView3.Text) ); 			
		}

		/// <summary>
		/// To update the gun mode in view according to the Gun number selected
		/// </summary>
		/// <param name="selectedGunName"></param>
		private void UpdateSelectedGun(string selectedGunName)
		{
			// Matches by gun name. With duplicate names several items become checked; with no
			// match the label keeps its old text.
			foreach(MenuItem mi in _miGun.MenuItems)
			{
				if(mi.Text == selectedGunName)
				{
					_lblActiveGunValue.Text = selectedGunName;
					mi.Checked = true;
				}
				else
				{
					mi.Checked = false;
				}
			}			
		}

		/// <summary>
		/// To activate subscription to get the signals refereshed 
		/// in the controller physically
		/// </summary>
		private void ActivateEquipmentsSubscriptionsInController()
		{
			// Only the current equipment is subscribed in the controller, while Subscribe wires
			// change events for every equipment.
			CurrentEquipment.SubscribeEquipmentSignals();
		}

		/// <summary>
		/// To deactivate subscription to get the signals refereshed 
		/// in the controller physically
		/// </summary>
		private void DeActivateEquipmentsSubscriptionsInController()
		{
			CurrentEquipment.UnSubscribeEquipmentSignals();			
		}
		
		/// <summary>
		/// To update the view if there is a change in the view
		/// acc to the mode selected
		/// </summary>
		private void UpdateModeAppearance()
		{
			try
			{
				// Acts only when the computed state differs from the cached one. Repeated mode or
				// execution events therefore do not call ShiftModeAppearance on the panels again.
				if ( (AutoAppearance) !=  
					( (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Automatic)) 
					&& (!_spotSystem.GlobalState.IsExecuting) ) )
				{
					_autoAppearance = ( (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Automatic)) 
						&& (!_spotSystem.GlobalState.IsExecuting) );

					Menu.MenuItems[0].Enabled = AutoAppearance;
					Menu.MenuItems[1].Enabled = AutoAppearance;
					
					if (_numPad != null)
					{
						_numPad.Visible = AutoAppearance;
					}
					_spotGroupSignals.ShiftModeAppearance();
					_spotOutputSignals.ShiftModeAppearance();

					Invalidate();
				}
			}
			catch(Exception e)
			{
				e.ToString();
				// The error box appears only while AutoAppearance is false.
				if (!AutoAppearance)
				{
					GTPUMessageBox.Show(this, null, _tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}
		
		/// <summary>
		/// To invoke the function to manage the cmdbar and appearance of 
		/// the view if the user selects Alpha Num Pad for group signals
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _spotGroupSignals_OnShowNumpad(object sender,EventArgs e)
		{
			// Invoke runs the handler on the UI thread and blocks the caller until it returns.
			// Signal and state events can arrive from other threads.
			this.Invoke(new EventHandler(ShowDataNumpad),new object[] {sender,e});
		}

		/// <summary>
		/// To manage the cmd bar and appearance of the view if the user selects 
		/// Alpha Num Pad for group signals
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ShowDataNumpad(object sender,EventArgs e)
		{
			try
			{
				// While the keypad is open, every other control that could change the gun, view or
				// selection is locked. numPad_Closed restores them.
				_miGun.Enabled = false;
				_miView.Enabled = false;
				CancelItem.Enabled = false;
				Menu.MenuItems[0].Enabled = false;
				_spotOutputSignals.EnableListView = false;
				_spotGroupSignals.EnableListView = false;

				// The keypad is created once, moved 50 pixels up and kept behind the other
				// controls until it is needed. Later openings reuse it.
				if (_numPad == null)
				{
					_numPad = new TpsCtrlNumPadWrapper();
					_numPad.Location = new Point(_numPad.Location.X,_numPad.Location.Y-50);
					Controls.Add(_numPad);
					_numPad.SendToBack();
				}

				_numPad.Target = _spotGroupSignals.TextBox;
				// Attached on every opening and detached in numPad_Closed, so exactly one handler
				// is active per opening.
				_numPad.Closed += new EventHandler(numPad_Closed);
				_numPad.DisplayLimits = true;
				_numPad.LimitFont = TpsFont.Font10b;
				// Group values are entered as whole numbers from 0 to the panel's MaxValue, with
				// no sign or decimal point.
				_numPad.Min = 0;
				_numPad.Max = _spotGroupSignals.MaxValue;
				_numPad.EnableSign = false;
				_numPad.EnablePoint = false;

				_numPad.BringToFront();
				// The text box is brought to the front and focused so that keypad input lands in
				// it, with the old value selected for overwrite.
				_spotGroupSignals.TextBox.BringToFront();
				_spotGroupSignals.TextBox.SelectAll();
				_spotGroupSignals.TextBox.Focus();
				_spotGroupSignals.TextBox.Visible = true;
				_numPad.Visible = true;
			}
			catch(Exception e1)
			{
				e1.ToString();
			}
		}

		/// <summary>
		/// To reset the application after the user finishes with 
		/// the alpha num pad control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void numPad_Closed(object sender,EventArgs e)
		{
			try
			{
				_miGun.Enabled = true;
				_miView.Enabled = true;
				CancelItem.Enabled = true;
				Menu.MenuItems[0].Enabled = true;
				_spotOutputSignals.EnableListView = true;
				_spotGroupSignals.EnableListView = true;
				_numPad.Closed -= new EventHandler(numPad_Closed);
				_numPad.SendToBack();
				_numPad.Visible = false;
				// The typed text is always passed on, together with a flag telling whether the
				// keypad closed with OK.
				_spotGroupSignals.UpdateGroupValue(_numPad.Target.Text, _numPad.DialogResult == DialogResult.OK);
			}
			catch(Exception e1)
			{
				e1.ToString();
			}
		}

		/// <summary>
		/// To invoke a function to manage the cmdbar based on the items 
		/// selected in the Group signal list view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _spotGroupSignals_OnListViewItemClick(object sender, EventArgs e)
		{
			this.Invoke(new EventHandler(AdjustCommandBar),new object[] {sender,e});
		}

		/// <summary>
		/// To invoke a function to manage the cmdbar based on the items 
		/// selected in the Ouput signal list view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _spotOutputSignals_OnListViewItemClick(object sender, EventArgs e)
		{
			this.Invoke(new EventHandler(AdjustCommandBar),new object[] {sender,e});
		}
		
		/// <summary>
		/// To manage the command bar of the application
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AdjustCommandBar(object sender, EventArgs e)
		{
			try
			{
				// The cast requires SpotEventArgs. Any other argument type throws and ends up in
				// the catch below.
				_adjustCommandBar((SpotEventArgs)e);
			}
			catch(Exception e1)
			{
				e1.ToString();
				if (!AutoAppearance)
				{
					GTPUMessageBox.Show(this, null, _tpsRm.GetString("SPOT_MSGBOX_TXT_COMMANDBARERROR"), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}
		
		/// <summary>
		/// evt handler for execution 
		/// status changed - spot sys global state
		/// </summary>		
		private void on_ExecutionStatusChanged(object sender, EventArgs e)
		{
			this.Invoke(new EventHandler(UpdateModeAppearance),new object[] {sender,e});
		}
		
		/// <summary>
		/// evt handler for operaing mode
		/// changed for operator mode
		/// </summary>		
		private void on_OperatingModeChanged(object sender, EventArgs e)
		{
			this.Invoke(new EventHandler(UpdateModeAppearance),new object[] {sender,e});
		}
		
		/// <summary>
		/// Event handler to update the application view if there is a 
		/// change of mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateModeAppearance(object sender, EventArgs e)
		{
			UpdateModeAppearance();
		}
		
		/// <summary>
		/// evt handler for simulation state
		/// changed for spot system at global level
		/// </summary>		
		private void on_SimulatedChanged(object sender, EventArgs e)
		{
			this.Invoke(new EventHandler(_invoke_SimulatedChanged),new object[] {sender,e});
		}
		
		/// <summary>
		/// invoke simulated changed for spot system at global level
		/// </summary>		
		private void _invoke_SimulatedChanged(object sender, EventArgs e)
		{
	        _iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;
		}
		
		/// <summary>
		/// To set the digital value in the command bar by clicking on one of the numbers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onSetDigitalValueClick(object sender, EventArgs e)
		{
			try
			{
				// The sender tells which placeholder item was pressed: item 0 writes 0.0 and item
				// 1 writes 1.0 to the selected output.
				if (sender.Equals(Menu.MenuItems[0]) == true)
				{
					_spotOutputSignals.SetSelectedItem(0.0);
				}
				else if (sender.Equals(Menu.MenuItems[1]) == true)
				{
					_spotOutputSignals.SetSelectedItem(1.0);
				}
			}
			catch(Exception e1)
			{
				e1.ToString();
			}
		}
		
		/// <summary>
		/// To open the Alpha Num pad in the cmd bar click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _onSetGroupDigitalValueClick(object sender, EventArgs e)
		{
			try
			{
				_spotGroupSignals.SetSelectedItem();
			}
			catch(Exception e1)
			{
				e1.ToString();
			}
		}
		
		/// <summary>
		/// To select a view in the main menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _miView1To3_Click(object sender, EventArgs e)
		{
			try
			{
				string oldSelectedView = SelectedView;
				// The view is identified by the menu text, which came from ProcessSignalsCaptions.
				_selectedView = ((MenuItem)sender).Text;
				// Reselecting the current view does nothing.
				if(oldSelectedView != SelectedView)
				{
					// The button texts are blanked because the previous row selection no longer
					// applies to the new signal list.
					Menu.MenuItems[0].Text = string.Empty;
					Menu.MenuItems[1].Text = string.Empty;
					Invalidate();
					UpdateSelectedView(SelectedView);
					UpdateAppearance();
				}
				oldSelectedView = null;
			}
			catch(Exception ee)
			{
				GTPUMessageBox.Show(this, null, 
					string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_EQUIPMENTSIGNALCHANGEERROR"), ee.ToString()), 
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), 
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// To select a gun in the main menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _miEq_Click(object sender, EventArgs e)
		{
			try
			{
				int oldSelectedIndex = _selectedEqIndex;
				// The clicked item is found by reference. If it is not among the gun items, the
				// index stays unchanged and nothing happens.
				for(int i = 0; i < _miGun.MenuItems.Count; i++)
				{
					if((MenuItem)sender == _miGun.MenuItems[i])
					{
						_selectedEqIndex = i;
					}
				}
				if(oldSelectedIndex != _selectedEqIndex) //Check if new Equipment selected
				{
					Menu.MenuItems[0].Text = string.Empty;
					Menu.MenuItems[1].Text = string.Empty;
					Invalidate();					
					// Order matters: release the controller subscription of the old equipment
					// before _curEquipment is replaced, then subscribe the new one. Swapping these
					// steps would leave the old gun subscribed.
					DeActivateEquipmentsSubscriptionsInController();
					_curEquipment= (Equipment)_spotSystem.Equipments[_selectedEqIndex];
					ActivateEquipmentsSubscriptionsInController();
					UpdateSelectedGun(CurrentEquipment.GunName);
					_lblActiveGunTypeValue.Text = GetGunTypeName(CurrentEquipment.GunNumber);
					UpdateAppearance();
				}
			}
			catch(Exception ee)
			{
				GTPUMessageBox.Show(this, null, 
					string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_GUNSIGNALCHANGEERROR"), ee.ToString()), 
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), 
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Event Handler for water and air signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void w_WaterAndAirSignalChanged(object sender, EventArgs e)
		{
			try
			{
				// Invoke can throw, for example once the window handle is gone. That failure is
				// reported here instead of reaching the event source.
				this.Invoke(new EventHandler(_WaterAndAirSignalUpdate),new object[] {sender,e});
			}
			catch(Exception e1)
			{
				GTPUMessageBox.Show(this, null,
					_tpsRm.GetString("SPOT_MSGBOX_TXT_WATERANDAIRSIGNALCHANGEERROR"),
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);				
			}
		}

		/// <summary>
		/// Event Handler for water and air signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _WaterAndAirSignalUpdate(object sender, EventArgs e)
		{
			WaterAndAirSignal w;
			w = (WaterAndAirSignal)sender;			
			// Signals of all equipments raise events, but only those whose Caption equals the
			// shown view name update a panel. The view label text must therefore stay equal to the
			// caption strings. Types other than "output" and "input" are ignored, and the
			// comparison is case-sensitive.
			if(string.Compare(w.Caption, _lblViewName.Text) == 0)
			{
				if(string.Compare(w.SignalType, "output") == 0)
				{
					_spotOutputSignals.UpdateListViewItem(w.RealName, w.Value, w.SignalQuality);
				}
				else
				{
					if(string.Compare(w.SignalType,"input") == 0)
					{
						_spotInputSignals.UpdateListViewItem(w.RealName, w.Value, w.SignalQuality);
					}
				}
			}
		}

		/// <summary>
		/// Event Handler for group signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void g_GroupSignalChanged(object sender, EventArgs e)
		{
			try
			{
				this.Invoke(new EventHandler(_GroupSignalUpdate),new object[] {sender,e});
			}
			catch(Exception e1)
			{
				GTPUMessageBox.Show(this, null,
					_tpsRm.GetString("SPOT_MSGBOX_TXT_GROUPSIGNALCHANGEERROR"),
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);				
			}
		}
		
		/// <summary>
		/// invoked event handler for group signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _GroupSignalUpdate(object sender, EventArgs e)
		{
			SpotGroupSignal g;
			g = (SpotGroupSignal)sender;			
			if(string.Compare(g.Caption, _lblViewName.Text) == 0)
			{
				_spotGroupSignals.UpdateListViewItem(g.RealName, g.GValue, g.SignalQuality);
			}
		}
		
		/// <summary>
		/// Event Handler for Gun signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void g_GunSignalChanged(object sender, EventArgs e)
		{
			try
			{
				this.Invoke(new EventHandler(_GunSignalUpdate),new object[] {sender,e});
			}
			catch(Exception e1)
			{
				GTPUMessageBox.Show(this, null,
					_tpsRm.GetString("SPOT_MSGBOX_TXT_GUNSIGNALCHANGEERROR"),
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);				
			}
		}

		/// <summary>
		/// Event Handler for Gun signal updation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _GunSignalUpdate(object sender, EventArgs e)
		{
			GunSignal g;
			g = (GunSignal)sender;			
			if(string.Compare(g.Caption, _lblViewName.Text) == 0)
			{
				if(string.Compare(g.SignalType, "output") == 0)
				{
					_spotOutputSignals.UpdateListViewItem(g.RealName, g.Value, g.SignalQuality);
				}
				else
				{
					if(string.Compare(g.SignalType,"input") == 0)
					{
						_spotInputSignals.UpdateListViewItem(g.RealName, g.Value, g.SignalQuality);
					}
				}
			}
		}
		
		/// <summary>
		/// Event Handler for process cabinet signal changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void p_ProcessCabinetSignalChanged(object sender, EventArgs e)
		{
			try
			{
				this.Invoke(new EventHandler(_ProcessCabinetSignalUpdate),new object[] {sender,e});
			}
			catch(Exception e1)
			{
				GTPUMessageBox.Show(this, null,
					_tpsRm.GetString("SPOT_MSGBOX_TXT_PROCESSSIGNALCHANGEERROR"),
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);				
			}
		}
		
		/// <summary>
		/// Event Handler for process cabinet signal updation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _ProcessCabinetSignalUpdate(object sender, EventArgs e)
		{
			ProcessCabinetSignal p;
			p = (ProcessCabinetSignal)sender;			
			if(string.Compare(p.Caption, _lblViewName.Text) == 0)
			{
				if(string.Compare(p.SignalType, "output") == 0)
				{
					_spotOutputSignals.UpdateListViewItem(p.RealName, p.Value, p.SignalQuality);
				}
				else
				{
					if(string.Compare(p.SignalType,"input") == 0)
					{
						_spotInputSignals.UpdateListViewItem(p.RealName, p.Value, p.SignalQuality);
					}
				}
			}
		}
		
		/// <summary>
		/// To Subcribe the signal changed events
		/// </summary>
		public void Subscribe()
		{
			// The flag prevents attaching the handlers twice, which would update each row twice
			// per event.
			if(!_isSubscribing)
			{
				ActivateEquipmentsSubscriptionsInController();
				Equipment e;
				foreach(object o in _spotSystem.Equipments)
				{				
					e = (Equipment)o;
					//--------------------- w_WaterAndAirSignalChanged--------------------
					foreach(WaterAndAirSignal w in e.WaterAndAirSignals)
					{
						w.WaterAndAirSignalChanged += new EventHandler(w_WaterAndAirSignalChanged);
					}
					//--------------------- g_GunSignalChanged--------------------
					foreach(GunSignal g in e.GunSignals)
					{
						g.GunSignalChanged += new EventHandler(g_GunSignalChanged);
					}
					//--------------------- p_ProcessCabinetSignalChanged--------------------
					foreach(ProcessCabinetSignal p in e.ProcessCabinetSignals)
					{
						p.ProcessCabinetSignalChanged += new  EventHandler(p_ProcessCabinetSignalChanged);;
					}
					//--------------------- g_GroupSignalChanged--------------------
					foreach(SpotGroupSignal s in e.GroupSignals)
					{
						s.GroupSignalChanged += new EventHandler(g_GroupSignalChanged);
					}
				}
				//--------------------- Controller's Global Level Signals ---------
				if(_spotSystem != null)
				{
					_spotSystem.GlobalState.OperatingModeChanged += new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
				}
				// Sets the icon's initial state, since SimulatedChanged reports only later
				// changes.
				_iconSimulated.Visible = _spotSystem.GlobalState.IsSimulated;				
				_isSubscribing = true;
			}			
		}
		
		/// <summary>
		/// To UnSubcribe the signal changed events
		/// </summary>
		public void UnSubscribe()
		{
			if(_isSubscribing)
			{
				//--------------------- Controller's Global Level Signals ---------
				if(_spotSystem != null)
				{
					// Removing works with a new delegate because delegates compare equal when they
					// have the same target and method.
					_spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);
				}
				//---------------------
				Equipment e;
				foreach(object o in _spotSystem.Equipments)
				{
					//--------------------- Gun and Water Air Signals ---------
					e = (Equipment)o;
					//--------------------- w_WaterAndAirSignalChanged--------------------
					foreach(WaterAndAirSignal w in e.WaterAndAirSignals)
					{
						w.WaterAndAirSignalChanged -= new EventHandler(w_WaterAndAirSignalChanged);
					}
					//--------------------- g_GunSignalChanged--------------------
					foreach(GunSignal g in e.GunSignals)
					{
						g.GunSignalChanged -= new EventHandler(g_GunSignalChanged);
					}
					//--------------------- p_ProcessCabinetSignalChanged--------------------
					foreach(ProcessCabinetSignal p in e.ProcessCabinetSignals)
					{
						p.ProcessCabinetSignalChanged -= new  EventHandler(p_ProcessCabinetSignalChanged);;
					}
					//--------------------- g_GroupSignalChanged--------------------
					foreach(SpotGroupSignal s in e.GroupSignals)
					{
						s.GroupSignalChanged -= new EventHandler(g_GroupSignalChanged);
					}
				}
				// Releases the controller subscription of the current equipment last, after no
				// handler can react any more.
				DeActivateEquipmentsSubscriptionsInController();
				_isSubscribing = false;
			}
		}
		
		/// <summary>
		/// To update the view accoring to the mode and equipment
		/// </summary>
		public void UpdateAppearance()
		{
			_spotOutputSignals.UpdateView(SelectedView,CurrentEquipment.GunNumber);
			_spotInputSignals.UpdateView(SelectedView,CurrentEquipment.GunNumber) ;
			_spotGroupSignals.UpdateView(SelectedView,CurrentEquipment.GunNumber);
			UpdateModeAppearance();		                	
		}
		
		/// <summary>
		/// To dispose the components used
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Guards against a second Dispose touching fields already set to null.
			if(!IsDisposed)
			{
				if(disposing)
				{
					// Unsubscribing comes first so that no controller event reaches panels that
					// are about to be disposed.
					UnSubscribe();
					if(_numPad != null)
					{
						_numPad.Dispose();
						_numPad = null;
					}
					SetCmdBarItemClickHandler(null, 0); //Configuring cmdbar for Item 5
					SetCmdBarItemClickHandler(null, 1); //Configuring cmdbar for Item 6
					
					if(_spotInputSignals != null)
					{
						_spotInputSignals.Dispose();
						_spotInputSignals = null;
					}
					if(_spotOutputSignals != null)
					{
						_spotOutputSignals.OnListViewItemClick -= new EventHandler(_spotOutputSignals_OnListViewItemClick);
						_spotOutputSignals.Dispose();
						_spotOutputSignals = null;
					}
					if(_spotGroupSignals != null)
					{
						_spotGroupSignals.OnShowNumpad -= new EventHandler(_spotGroupSignals_OnShowNumpad);
						_spotGroupSignals.Dispose();
						_spotGroupSignals = null;
					}
					if(_lblActiveGun != null)
					{
						_lblActiveGun.Dispose();
						_lblActiveGun = null;
					}
					if(_lblActiveGunValue != null)
					{
						_lblActiveGunValue.Dispose();
						_lblActiveGunValue = null;
					}
					if(_lblActiveGunType != null)
					{
						_lblActiveGunType.Dispose();
						_lblActiveGunType = null;
					}
					if(_lblActiveGunTypeValue != null)
					{
						_lblActiveGunTypeValue.Dispose();
						_lblActiveGunTypeValue = null;
					}
					if(_lblViewName != null)
					{
						_lblViewName.Dispose();
						_lblViewName = null;
					}									
					if(_miView1 != null)
					{
						_miView1.Click -= new EventHandler(_miView1To3_Click);
						_miView1.Dispose();
						_miView1 = null;
					}
					if(_miView2 != null)
					{
						_miView2.Click -= new EventHandler(_miView1To3_Click);
						_miView2.Dispose();
						_miView2 = null;
					}
					if(_miView3 != null)
					{
						_miView3.Click -= new EventHandler(_miView1To3_Click);
						_miView3.Dispose();
						_miView3 = null;
					}
					if(_miView != null)
					{
						_miView.Dispose();
						_miView = null;
					}
					if(_miGun != null)
					{
						_miGun.Dispose();
						_miGun = null;
					}					
					if(_mainMenu != null)
					{
						_mainMenu.Dispose();
						_mainMenu = null;
					}
					// When the last view closes, this clears only these statics. The next constructor
					// reassigns _curEquipment from the remembered index.
					_openInstances--;
					if (_openInstances == 0)
					{
						_curEquipment = null;
						_selectedSpotTask = null;
					}
					_spotSystem = null;
					_tpsRm = null;
				}
				base.Dispose(disposing);
			}
		}
		#endregion
	}

}	//namespace Spot
