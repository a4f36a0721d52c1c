using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Manual dialog - GTPU/GTP based GUI.
	/// </summary>
	public class DispenseViewManual : DispensMasterDialog
	{		
		#region fields		
		/// <summary>
		/// Resources
		/// </summary> 
		private TpsResourceManager _tpsRm;	

		/// <summary>
		/// Dispense system
		/// </summary> 
		private DispenseSystem _dispenseSystem;
		/// <summary>
		/// Dialog for wet/dry mode.
		/// </summary>
		private DispenseWetDryMode _dispenseWetDryMode;
		/// <summary>
		/// Dialog for flow correction
		/// </summary>
		private DispenseFlowCorr _dispenseFlowCorr;		

		/// <summary>
		/// Instruction label.
		/// </summary>
		private TpsLabel _lblInstruction;		
		#endregion		

		#region construction
		/// <summary>
		/// Constructor
		/// </summary>
		public DispenseViewManual(DispenseSystem dispenseSys, TpsResourceManager tpsRM) : base()
		{
			_dispenseSystem = dispenseSys;
			_tpsRm = tpsRM;

			// register event
			_dispenseSystem.GlobalState.OperatingModeChanged += new System.EventHandler(onOperatingModeChanged);
			// These events are raised from a controller thread, so each handler marshals to the UI
			// thread before touching controls.
			_dispenseSystem.GlobalState.ExecutionStatusChanged += new System.EventHandler( onExecutionStatusChanged );
			_dispenseSystem.GlobalState.SimulatedChanged += new System.EventHandler(on_SimulatedChanged);

			// Show dry mode picture
			_picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;


			// Create dialog for flow corrections
			_dispenseFlowCorr = new DispenseFlowCorr(_dispenseSystem, _tpsRm);
			// The flow box spans x 0 to 346 and the wet/dry box starts at 338, an 8-pixel overlap.
			// 338 + 302 = 640 matches the dialog width.
			_dispenseFlowCorr.Size = new System.Drawing.Size(346, 264);
			_dispenseFlowCorr.Location = new System.Drawing.Point(0,60);

			// Create dialog for wet/dry mode.
			_dispenseWetDryMode = new DispenseWetDryMode(_dispenseSystem, _tpsRm);
			_dispenseWetDryMode.Size = new System.Drawing.Size(302, 264);
			_dispenseWetDryMode.Location = new System.Drawing.Point(338,60);
			
			// This runs after both child controls are created, because it adds them to MainPanel.
			InitializeComponent();
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// protection
			if( IsDisposed )
				return;

			if( disposing )
			{				
				// Removing a freshly built delegate works because removal matches target and
				// method. Without this, the global state keeps calling into a disposed dialog.
				_dispenseSystem.GlobalState.OperatingModeChanged -= new System.EventHandler(onOperatingModeChanged);
				_dispenseSystem.GlobalState.ExecutionStatusChanged -= new System.EventHandler( onExecutionStatusChanged );
				_dispenseSystem.GlobalState.SimulatedChanged -= new System.EventHandler(on_SimulatedChanged);
				// Release controls (already in MainPanel)				
				if ( _dispenseWetDryMode != null)
				{
					_dispenseWetDryMode.Dispose();
					_dispenseWetDryMode = null;
				}

				if ( _dispenseFlowCorr != null )
				{
					_dispenseFlowCorr.Dispose();
					_dispenseFlowCorr = null;
				}
			}
			base.Dispose( disposing );
		}		
		#endregion
		
		#region private functions
		private void InitializeComponent()
		{
			// Set title
			Text = _tpsRm.GetString("OPTGLD_MANUAL_TXT_CAPTION");

			// Instruction label
			_lblInstruction					= new TpsLabel();			
			_lblInstruction.Text			= _tpsRm.GetString("OPTGLD_MANUAL_TXT_INSTR");
			_lblInstruction.Font			= TpsFont.Font11b;
			_lblInstruction.Size			= new Size(625, 40);
			_lblInstruction.Location		= new System.Drawing.Point( 15, 10 );
			_lblInstruction.WordWrap		= true;		

			// Add controls in base control
		 	MainPanel.Controls.Add(_lblInstruction);			
			MainPanel.Controls.Add(_dispenseFlowCorr);
			MainPanel.Controls.Add(_dispenseWetDryMode);				
				
			// Set layout
			Menu							= new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
			ActionItemEnabled				= true;
			ActionItem.Text					= _tpsRm.GetString("OPTGLD_COMMON_TXT_CLOSE");
			Size							= new Size(640, 390);
		}
		
		/// <summary>
		/// Writes the flow corrections and wet/dry mode, then closes the dialog.
		/// </summary>
		/// <param name="sender">The object which raised the event</param>
		/// <param name="e">Not in use</param>
		protected override void ActionItem_Click(object sender, EventArgs e) 
		{
			// The writes run in order F1, F2, dry mode. If one throws, earlier writes stay on the
			// controller and the dialog stays open, since base.ActionItem_Click is skipped.
			try
			{								
				// Write flow correction values to the Rapid data									
				_dispenseSystem.GlobalState.GlobalFl1Corr = _dispenseFlowCorr.ValueF1;
				_dispenseSystem.GlobalState.GlobalFl2Corr = _dispenseFlowCorr.ValueF2;
				_dispenseSystem.GlobalState.IsDry = _dispenseWetDryMode.IsDry;	
				// Exit manual screen				
				base.ActionItem_Click( sender, e );
			}
			catch(Exception exception) 
			{
				// Messages containing this code get the access-denied text. Any other failure
				// shows the raw message inside the write-error text.
				if( exception.Message.LastIndexOf( "0xc0048415" ) > 0 )
				{										
					GTPUMessageBox.Show( Parent, null, _tpsRm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
						_tpsRm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL"),
						MessageBoxIcon.Stop, MessageBoxButtons.OK);				
				}
				else
				{
					GTPUMessageBox.Show( Parent, null, String.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_WRITEDATA"), exception.Message), 
						_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Stop, MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Called from RAPID task when execution status is changed.
		/// </summary>
		/// <param name="sender">The object which raised the event</param>
		/// <param name="e">Not in use</param>
		private void onExecutionStatusChanged( object sender, EventArgs e )
		{
			try
			{
				// Only a switch into execution closes the dialog, and a stop is ignored. Invoke is
				// synchronous, so the calling thread waits until the operator dismisses the
				// message box.
				if ( _dispenseSystem.GlobalState.IsExecuting )
					// Event from Stop RAPID thread - invoke this event.
					this.Invoke( new EventHandler( _onRapidChange ), new object[] { sender, e } );			
			}
			catch{}
		}

		/// <summary>
		/// Called through <see cref="onExecutionStatusChanged"/>.
		/// Shows the running mode message and closes the dialog.
		/// </summary>
		/// <param name="sender">Sender with info about event occured.</param>
		/// <param name="e">Event not in use.</param>
		private void _onRapidChange(object sender, EventArgs e)
		{
			GTPUMessageBox.Show( Parent, null, _tpsRm.GetString("OPTGLD_MSGBOX_MANUAL_RUNNINGMODE"), 
				_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_RUNNINGMODE"), MessageBoxIcon.Stop, MessageBoxButtons.OK);
			// This uses the cancel path rather than ActionItem_Click, so edited corrections and
			// dry mode are not written.
			CancelItem_Click(sender, e);
		}

		/// <summary>
		/// Called when the operating mode is changed on robot system.
		/// </summary>
		/// <param name="sender">The object which raised the event</param>
		/// <param name="e">Not in use</param>
		private void onOperatingModeChanged( object sender, EventArgs e )
		{
			try
			{
				// Only a change into Auto closes the dialog, and other modes are ignored. Any
				// exception here, including one from Invoke, is dropped.
				if ( _dispenseSystem.GlobalState.OperatingMode == CtrlOperatingMode.Auto )
					// Invoke this event on the UI thread.
					this.Invoke( new EventHandler( _onAuto ), new object[] { sender, e } );											
			}					
			catch{}
		}

		/// <summary>
		/// Called through <see cref="onOperatingModeChanged"/>.
		/// Shows the auto mode message and closes the dialog.
		/// </summary>
		/// <param name="sender">Sender with info about event occured.</param>
		/// <param name="e">Event not in use.</param>
		private void _onAuto(object sender, EventArgs e)
		{
			GTPUMessageBox.Show( Parent, null, _tpsRm.GetString("OPTGLD_MSGBOX_MANUAL_AUTOMODE"), 
				_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_AUTOMODE"), MessageBoxIcon.Stop, MessageBoxButtons.OK);				
			CancelItem_Click(sender, e);
		}

		/// <summary>
		/// Called when value of IsSimulated changed or been read.
		/// The dry mode picture is then shown or hidden.
		/// </summary>
		/// <param name="sender">Sender with info about event occured.</param>
		/// <param name="e">Event not in use.</param>
		private void on_SimulatedChanged(object sender, EventArgs e)
		{
			this.Invoke( new EventHandler( _invoke_SimulatedChanged ), new object[] { sender, e } );						
		}

		/// <summary>
		/// Method call from function on_SimulatedChanged.
		/// </summary>
		/// <param name="sender">Sender with info about event occured.</param>
		/// <param name="e">Event not in use.</param>
		private void _invoke_SimulatedChanged(object sender, EventArgs e)
		{			
			// This shows the controller's dry value, not the unsaved toggle in the wet/dry box.
			_picDPdrymode.Visible = _dispenseSystem.GlobalState.IsDry;			
		}		

		/// <summary>
		/// Updates flow correction values and wet/dry mode.
		/// </summary>
		public void UpdateAppearance()
		{
			// Both controls are re-read from the controller, which discards unsaved edits.
			_dispenseFlowCorr.UpdateGlobalCorrs();
			_dispenseWetDryMode.ReadIsDryValue();
		}
		
		#endregion
	}
}
