using System;
using System.Drawing;
using System.Data;
using System.Runtime;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// User control for wet/dry mode.
	/// </summary>
	internal class DispenseWetDryMode : TpsControl
	{
		#region fields
		private DispenseSystem _dispenseSystem;

		private TpsResourceManager _tpsRm;
		private TpsCtrlGroupBox _groupBoxMode;
		
		private TpsLabel _lblWetDry;

		private Button _picWetDry;

		/// <summary>
		/// This is the local choice. It reaches the controller only when the manual dialog writes
		/// it on close.
		/// </summary>
		private bool _isDry;
		#endregion
		
		#region construction
		/// <summary>
		/// Constructor sets initial properties to the object.
		/// </summary>
		public DispenseWetDryMode( DispenseSystem dpSystem, TpsResourceManager tpsRm ) : base ()
		{
			_dispenseSystem	= dpSystem;
			_tpsRm			= tpsRm;			

			InitializeComponent ();
			// This must follow InitializeComponent, since it sets the button image and label
			// created there.
			ReadIsDryValue();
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
				// release all its controls
				for( int i=0; i < _groupBoxMode.Controls.Count; i++ )
				{
					if( _groupBoxMode.Controls[i] != null )
						if( _groupBoxMode.Controls[i] != null )
							_groupBoxMode.Controls[i].Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region public methods		
		/// <summary>
		/// Restricts _isDry bool variable from outside
		/// </summary>
		internal bool IsDry
		{
			get{ return _isDry;}			
		}
		#endregion

		#region private methods
		private void InitializeComponent()
		{
			_groupBoxMode					= new TpsCtrlGroupBox();
			_lblWetDry						= new TpsLabel();
			_picWetDry						= new Button();

			// 
			// _groupBoxMode
			// 
			_groupBoxMode.Size				= new Size(302, 264);
			_groupBoxMode.Text				= _tpsRm.GetString("OPTGLD_MANUAL_GRBOX_DRY");
			_groupBoxMode.Controls.Add(_lblWetDry);			
			_groupBoxMode.Controls.Add(_picWetDry);			
			
			// 
			// _lblWetDry
			// 
			_lblWetDry.Text					= _tpsRm.GetString("OPTGLD_MANUAL_TXT_WET");
			_lblWetDry.Font					= TpsFont.Font11b;
			_lblWetDry.Size					= new Size(80, 25);
			_lblWetDry.Location				= new Point(55, 110);			

			// 
			// _picWetDry
			// 
			_picWetDry.Image				= _tpsRm.GetImage("manual_wet_mode_up.gif");	
			_picWetDry.Size					= _tpsRm.GetImage("manual_wet_mode_up.gif").Size;				
			_picWetDry.Location				= new Point(140, 92);
			_picWetDry.BorderStyle			= System.Windows.Forms.BorderStyle.None;
			_picWetDry.Click				+= new EventHandler(_picWetDry_Click);
			// 
			// self (DispenseWetDryMode)
			// 
			Size							= new Size(302, 264);
			Controls.Add(_groupBoxMode);
		}
		/// <summary>
		/// Reads the dry mode value from the global state.
		/// </summary>
		internal void ReadIsDryValue()
		{			
			try
			{
				// If the read throws, _isDry and the display keep their previous state, which is
				// wet at start.
				UpdateWetDryMode(_dispenseSystem.GlobalState.IsDry);
			}
			catch(Exception exception)
			{
				// This control is added to MainPanel, so Parent.Parent is the control that holds
				// MainPanel.
				// Before it is added (during construction) Parent is null, so no owner is given.
				GTPUMessageBox.Show( Parent != null ? Parent.Parent : null, null, String.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_READDATA"), 
					exception.Message), 
					_tpsRm.GetString("OPTGLD_MANUAL_TXT_ERROR"), System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxButtons.OK);				
			}						
		}
		
		/// <summary>
		/// Updates UI regarding wet/dry mode.
		/// </summary>
		/// <param name="isDry">The is Dry</param>
		private void UpdateWetDryMode(bool isDry)
		{
			// The value is stored first because the IsDry check below reads this field.
			_isDry = isDry;	
			if( IsDry )
			{
				_picWetDry.Image			= _tpsRm.GetImage("manual_dry_mode_up.gif");		
				_lblWetDry.Text				= _tpsRm.GetString("OPTGLD_MANUAL_TXT_DRY");						
			}
			else
			{
				_picWetDry.Image			= _tpsRm.GetImage("manual_wet_mode_up.gif");	
				_lblWetDry.Text				= _tpsRm.GetString("OPTGLD_MANUAL_TXT_WET");						
			}
		}	
		
		/// <summary>
		/// Updates _IsDry boolean value and _picWetDry image.
		/// </summary>
		private void _picWetDry_Click(object sender, EventArgs e)
		{		
			try
			{
				// This only flips the local value and display, and nothing is written to the
				// controller here.
				UpdateWetDryMode(!IsDry);
			}
			catch(Exception exception)
			{
				GTPUMessageBox.Show( Parent.Parent, null, String.Format(_tpsRm.GetString("OPTGLD_MSGBOX_COMMON_UNEXPECTED"), 
					exception.ToString()), 
					_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxButtons.OK);				
			}			
		}		
		#endregion
	}
}
