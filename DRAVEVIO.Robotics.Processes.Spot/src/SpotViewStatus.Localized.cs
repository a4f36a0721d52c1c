/*
 * Shows the progress of the welding cycle and whether the spot system is running in simulation.
 * The constructor builds the child controls, fills the simulation label from the GlobalState flag,
 * and enables the button according to SpotViewStatus.AutoAppearance. Outside code wires
 * UpdateSimMode and UpdateState as event handlers to refresh the label and the state progress
 * control, and they ignore any exception. The button opens a SpotViewData dialog on "simdata" and
 * replaces any dialog opened earlier. A flag tracks the dialog's Closing subscription so the
 * handler is attached at most once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.RobotDomain;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.SpotWelding;


namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Group showing the welding process progress and the simulation state
	/// </summary>
	internal class WeldingProcess : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
	{	
		private TpsResourceManager _tpsRm;
		private SpotSystem _spotSystem;
		private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlGroupBox _groupBox;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblSimulation;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblSimulationValue;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnSimulation;

		// Hashtable for simulation modes
		private Hashtable _simulationModes;
		
		// Reference to state progress part
		private StateProgressCtrl _stProcessCtrl;

		// Local helper member
		private bool _isSubscribingDialogClosing;

		// Reference for data view dialog 
		private SpotViewData _dataShortcut;

		/// <summary>
		/// Constructor of welding process group
		/// </summary>
		public WeldingProcess(SpotSystem spotSys, TpsResourceManager manager)
		{
			// Both fields must be set before InitializeComponent, which reads every caption and
			// image through _tpsRm.
			_spotSystem = spotSys;
			_tpsRm = manager;
			InitializeComponent();
			// Relies on _simulationModes and _lblSimulationValue, which InitializeComponent
			// creates.
			UpdateGui();
			ShiftModeAppearance();
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		private void InitializeComponent()
		{
			
			_groupBox = new DRAVEVIO.Robotics.Tps.Controls.TpsCtrlGroupBox();
			_stProcessCtrl = new StateProgressCtrl();
			_lblSimulation = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			_lblSimulationValue = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			_btnSimulation = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			_simulationModes = new Hashtable();
			// _groupBox
			_groupBox.Size = new System.Drawing.Size(286, 190);
			_groupBox.Text = _tpsRm.GetString("SPOTSTAT_TXT_WELDPROGRESS");
			_groupBox.Controls.Add(_lblSimulation);
			_groupBox.Controls.Add(_lblSimulationValue);
			_groupBox.Controls.Add(_btnSimulation);
			_groupBox.Controls.Add(_stProcessCtrl);
			// _lblSimulation
			_lblSimulation.Font = TpsFont.Font10b;
			_lblSimulation.Location = new System.Drawing.Point(20, 160);
			_lblSimulation.Size = new System.Drawing.Size(108, 20);
			_lblSimulation.Text = _tpsRm.GetString("SPOTSTAT_TXT_SIMULATION");

			// _lblSimulationValue
			_lblSimulationValue.Font = TpsFont.Font10b;
			_lblSimulationValue.Location = new System.Drawing.Point(128, 160);
			_lblSimulationValue.Size = new System.Drawing.Size(110, 20);

			// _btnSimulation
			_btnSimulation.Location = new System.Drawing.Point(240, 148);
			_btnSimulation.Size = new System.Drawing.Size(33, 30);
			_btnSimulation.BackgroundImage = _tpsRm.GetImage("spotArrowG16.gif");
			_btnSimulation.Click += new System.EventHandler (this.btnSimulation_Clicked);

			// Hash table for setting simulation modes
			_simulationModes[true] = _tpsRm.GetString("SPOTSTAT_TXT_ACT");
			_simulationModes[false] = _tpsRm.GetString("SPOTSTAT_TXT_NOTACT");

			// _stProcessCtrl
			_stProcessCtrl.Font = TpsFont.Font10b;
			_stProcessCtrl.Location = new System.Drawing.Point(24, 32);
			_stProcessCtrl.Size = new System.Drawing.Size(180, 120);
			_stProcessCtrl.AddState(WeldingState.MoveToTarget,_tpsRm.GetString("SPOTSTAT_TXT_MOVTOTARGET"),Color.DarkOrange);
			_stProcessCtrl.AddState(WeldingState.ClosingGun,_tpsRm.GetString("SPOTSTAT_TXT_CLOSINGGUN"),Color.DarkOrange);
			_stProcessCtrl.AddState(WeldingState.Welding,_tpsRm.GetString("SPOTSTAT_TXT_WELDING"),Color.DarkOrange);
			_stProcessCtrl.AddState(WeldingState.EndOfWeldingProcess,_tpsRm.GetString("SPOTSTAT_TXT_WELDCOMP"),Color.Green);      
			
			// this

			Size = new System.Drawing.Size(286, 190);
			Controls.Add(_groupBox);
			
		}

		/// <summary>
		/// Shift mode settings of this panel
		/// </summary>
		internal void ShiftModeAppearance()
		{
			try 
			{
				// If reading AutoAppearance throws, the catch below leaves the button's enabled
				// state unchanged.
				bool enable = SpotViewStatus.AutoAppearance;
				_btnSimulation.Enabled = enable;
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Updates related GUI field
		/// </summary>
		internal void UpdateGui()
		{
			// The IsSimulated boolean is the key into _simulationModes; for example, true selects
			// the text loaded for "SPOTSTAT_TXT_ACT".
			SpotViewStatus.AddLabelText(_lblSimulationValue,(string)_simulationModes[_spotSystem.GlobalState.IsSimulated]);
		}

		/// <summary>
		/// Handles simulation state changes
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		internal void UpdateSimMode(object sender, EventArgs e)
		{
			try 
			{
				UpdateGui();
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// EventHandler of  UpdateState event for GUI 
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		internal void UpdateState(object sender, EventArgs e)
		{
			try 
			{
				// The cast throws if e is not a WeldingStateEventArgs; the catch swallows it, so
				// the progress control keeps its previous state.
				WeldingState weldingState = ((WeldingStateEventArgs)e).Value;
				_stProcessCtrl.SetState(weldingState);
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Registers DataView's Closing event
		/// </summary>
		private void SubscribeDialogClosing()
		{
			// The flag stops OnSpotDialogClosing from being attached twice, which would make it
			// run twice on a single close.
			if(!_isSubscribingDialogClosing)
			{
				_dataShortcut.Closing +=new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
				_isSubscribingDialogClosing = true;
			}
		}

		/// <summary>
		/// Unregisters DataView's Closing event
		/// </summary>
		private void UnSubscribeDialogClosing()
		{
			if(_isSubscribingDialogClosing)
			{
				// Removal with a new delegate instance works because delegates compare equal by
				// target and method.
				_dataShortcut.Closing -=new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
				_isSubscribingDialogClosing = false;
			}
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		/// <param name="disposing">Local boolean</param>
		protected override void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				if(disposing)
				{
					// dispose managed resources

					// unsubscribe from Button.Click event
					if(_btnSimulation != null)
					{
						_btnSimulation.Click -=
							new System.EventHandler(this.btnSimulation_Clicked);
					}


					// dispose contols
					if(_groupBox != null)
					{
						// Disposes every child of the group box, which includes _stProcessCtrl,
						// both labels and the button.
						for(int i = 0; i < _groupBox.Controls.Count; i++)
						{
							if(_groupBox.Controls[i] != null)
							{
								_groupBox.Controls[i].Dispose();
							}
						}
						_groupBox.Dispose();
						_groupBox = null;
					}

					if(_stProcessCtrl != null)
					{
						_stProcessCtrl.Dispose();
						_stProcessCtrl = null;
					}
					if(_dataShortcut!=null)
					{
						// Detaches the handler before disposing, so the dialog keeps no reference
						// back to this control.
						UnSubscribeDialogClosing();
						_dataShortcut.Dispose();
						_dataShortcut = null;
					}

					_lblSimulation = null;
					_lblSimulationValue = null;
					_btnSimulation = null;
					_spotSystem = null;
					_tpsRm = null;
				}

				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Clicked handler for simulation
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void btnSimulation_Clicked(object sender, EventArgs e)
		{
			try
			{
			    // Set the wait cursor for the parent
				Cursor.Current = Cursors.WaitCursor;

				// build data view 

				if (_dataShortcut!=null)
				{
					// Any earlier dialog is detached and disposed first, so only one SpotViewData
					// at a time is tied to this control.
					UnSubscribeDialogClosing();
					_dataShortcut.Dispose();
					_dataShortcut = null;
				}

				// The new dialog gets the current operating mode and selected task, with "simdata"
				// as the data to show.
				_dataShortcut = new SpotViewData(_spotSystem, _tpsRm , _spotSystem.GlobalState.OperatingMode,"simdata", SpotViewStatus.SelectedTask);
				SubscribeDialogClosing();
				// The grandparent control is the owner; if Parent is null this throws, and the
				// catch below reports it.
				_dataShortcut.ShowMe(this.Parent.Parent);
			}
			catch(Exception ej)
			{
				// The full exception text is formatted into the localized message.
				GTPUMessageBox.Show(this.Parent.Parent, null, string.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"),ej.ToString()), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				// Restore the wait cursor for the parent
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		///  DataView closing event handler
		/// </summary>
		private void OnSpotDialogClosing(object sender, CancelEventArgs args)
		{
			try
			{
				if((SpotViewData)sender!=null)
				{
					
					SpotViewData dataView = (SpotViewData)sender;
					// The handler detaches itself and clears the flag, so the next
					// SubscribeDialogClosing can attach to a new dialog.
					dataView.Closing -= new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
					_isSubscribingDialogClosing = false;
					// The dialog is closed through CloseMe and then disposed here, inside its own
					// Closing event.
					dataView.CloseMe();
					if(dataView!=null)
					{
						dataView.Dispose();
						dataView = null;
					}
				}
			}
			catch(Exception )
			{
			}
		}
	}
}
