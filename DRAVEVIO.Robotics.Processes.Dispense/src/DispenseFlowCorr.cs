/*
 * Shows two integer flow correction values, F1 and F2, and lets the user change the one whose
 * radio button is checked by ±1 or ±5, or reset it to 100. The starting values come from the
 * dispense system's global state. They are kept in local fields and exposed read-only; this
 * control never writes them back, so the owner must read ValueF1 and ValueF2 to store them. When
 * the system's flow correction state is false, the whole group box is disabled and a notice label
 * is added. The constructor builds the controls first because the later calls use them.
 */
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
	/// User control for flow corrections.
	/// </summary>
	internal class DispenseFlowCorr : TpsControl
	{
		/// <summary>
		/// Shared system object, read for the global correction values and for the enable state.
		/// </summary>
		private DispenseSystem _dispenseSystem;
		/// <summary>
		/// Working copies that start at 100 until UpdateGlobalCorrs overwrites them during
		/// construction.
		/// </summary>
		private int _valueF1 = 100;
		private int _valueF2 = 100;

		private TpsResourceManager _tpsRm;
		private TpsCtrlGroupBox _groupBoxFlowCorr;
		private RadioButton _rbtnF1;
		private RadioButton _rbtnF2;

		private TpsCtrlPicButtonEx _picMinus1;
		private TpsCtrlPicButtonEx _picPlus1;
		private TpsCtrlPicButtonEx _picMinus5;		
		private TpsCtrlPicButtonEx _picPlus5;
		private TpsCtrlPicButtonEx _pic100;
		
		private TpsLabel _lblValueF1;
		private TpsLabel _lblValueF2;
		private TpsLabel _lblPerCent1;
		private TpsLabel _lblPerCent2;

		public DispenseFlowCorr( DispenseSystem dpSystem, TpsResourceManager tpsRm ) : base ()
		{
			_dispenseSystem	= dpSystem;
			_tpsRm			= tpsRm;			

			// Must run before the two calls below, which set label text and group box state on the
			// controls created here.
			InitializeComponent ();

			// Initialize UI with global correction values
			UpdateGlobalCorrs();

			// Fill UI with correction factors
			SetUIControlsEnableState( _dispenseSystem.FlowCorrectionState );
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
				for( int i=0; i < _groupBoxFlowCorr.Controls.Count; i++ )
				{
					if( _groupBoxFlowCorr.Controls[i] != null )
						if( _groupBoxFlowCorr.Controls[i] != null )
							_groupBoxFlowCorr.Controls[i].Dispose();
				}
			}
			base.Dispose( disposing );
		}		

		#region public properties
		/// <summary>
		/// Flow1 correction value <see cref="_valueF1"/>.
		/// </summary>
		internal int ValueF1
		{
			get{ return _valueF1;}
		}

		/// <summary>
		/// Flow2 correction value <see cref="_valueF2"/>.
		/// </summary>
		internal int ValueF2
		{
			get{ return _valueF2;}
		}
		#endregion

		#region private methods

		/// <summary>
		/// Initializes the user control for flow correction.
		/// </summary>
		private void InitializeComponent()
		{
			_groupBoxFlowCorr		= new TpsCtrlGroupBox(); 
			_rbtnF1					= new RadioButton();
			_rbtnF2					= new RadioButton();
			_picMinus1				= new TpsCtrlPicButtonEx();
			_picPlus1				= new TpsCtrlPicButtonEx();
			_picMinus5				= new TpsCtrlPicButtonEx();
			_picPlus5				= new TpsCtrlPicButtonEx();
			_pic100					= new TpsCtrlPicButtonEx();
			_lblPerCent1			= new TpsLabel();
			_lblPerCent2			= new TpsLabel();
			_lblValueF1				= new TpsLabel();
			_lblValueF2				= new TpsLabel();

			// 
			// _groupBoxFlowCorr
			// 
			_groupBoxFlowCorr.Controls.Add(_lblPerCent1);
			_groupBoxFlowCorr.Controls.Add(_lblPerCent2);
			_groupBoxFlowCorr.Controls.Add(_lblValueF1);
			_groupBoxFlowCorr.Controls.Add(_lblValueF2);
			_groupBoxFlowCorr.Controls.Add(_rbtnF1);
			_groupBoxFlowCorr.Controls.Add(_rbtnF2);
			_groupBoxFlowCorr.Controls.Add(_picMinus1);
			_groupBoxFlowCorr.Controls.Add(_picPlus1);
			_groupBoxFlowCorr.Controls.Add(_picMinus5);
			_groupBoxFlowCorr.Controls.Add(_picPlus5);
			_groupBoxFlowCorr.Controls.Add(_pic100);
			_groupBoxFlowCorr.Font			= TpsFont.Font10b;
			_groupBoxFlowCorr.Size			= new Size(346, 264);
			_groupBoxFlowCorr.Text			= _tpsRm.GetString("OPTGLD_MANUAL_GRBOX_CORRS");			
			
			// 
			// _rbtnF1
			// 
			_rbtnF1.Font					= TpsFont.Font11b;
			_rbtnF1.Location				= new Point(42, 40);		
			_rbtnF1.Size					= new Size(55, 24);
			_rbtnF1.Text					= "F1:";
			_rbtnF1.Checked					= true;						
			
			// 
			// _rbtnF2
			// 
			_rbtnF2.Font					= TpsFont.Font11b;
			_rbtnF2.Location				= new Point(190, 40);		
			_rbtnF2.Size					= new Size(55, 24);
			_rbtnF2.Text					= "F2:";									
			
			// 
			// _picMinus1
			// 
			_picMinus1.UpImage				= _tpsRm.GetImage("manual_dec_one_up.gif");
			_picMinus1.DownImage			= _tpsRm.GetImage("manual_dec_one_dn.gif");
			_picMinus1.Location				= new Point(45,92);
			_picMinus1.Size					= _tpsRm.GetImage("manual_inc_five_dn.gif").Size;
			_picMinus1.Click				+= new EventHandler(_pic_Click);
			           			
			// 
			// _picPlus1
			// 
			_picPlus1.UpImage				= _tpsRm.GetImage("manual_inc_one_up.gif");
			_picPlus1.DownImage				= _tpsRm.GetImage("manual_inc_one_dn.gif");
			_picPlus1.Location				= new Point(145,92);
			_picPlus1.Size					= _tpsRm.GetImage("manual_inc_five_dn.gif").Size;
			_picPlus1.Click					+= new EventHandler(_pic_Click);
			
			// 
			// _picMinus5
			// 
			_picMinus5.UpImage				= _tpsRm.GetImage("manual_dec_five_up.gif");
			_picMinus5.DownImage			= _tpsRm.GetImage("manual_dec_five_dn.gif");
			_picMinus5.Location				= new Point(45,172);
			_picMinus5.Size					= _tpsRm.GetImage("manual_inc_five_dn.gif").Size;
			_picMinus5.Click				+= new EventHandler(_pic_Click);
			           			
			// 
			// _picPlus5
			// 
			_picPlus5.UpImage				= _tpsRm.GetImage("manual_inc_five_up.gif");
			_picPlus5.DownImage				= _tpsRm.GetImage("manual_inc_five_dn.gif");
			_picPlus5.Location				= new Point(145,172);
			_picPlus5.Size					= _tpsRm.GetImage("manual_inc_five_dn.gif").Size;
			_picPlus5.Click					+= new EventHandler(_pic_Click);

			// 
			// _pic100
			// 
			_pic100.UpImage					= _tpsRm.GetImage("manual_one_hundred_up.gif");
			_pic100.DownImage				= _tpsRm.GetImage("manual_one_hundred_dn.gif");
			_pic100.Location				= new Point(243,172);
			_pic100.Size					= _tpsRm.GetImage("manual_one_hundred_dn.gif").Size;
			_pic100.Click					+= new EventHandler(_pic_Click);
			
			// 
			// _lblValueF1
			// 
			_lblValueF1.Location			= new Point(_rbtnF1.Location.X+_rbtnF1.Size.Width, 40);
			_lblValueF1.Size				= new Size(34, 24);
			_lblValueF1.Font				= TpsFont.Font11b;
			_lblValueF1.TextAlignment		= ContentAlignment.TopRight;			

			// 
			// _lblValueF2
			// 
			_lblValueF2.Location			= new Point(_rbtnF2.Location.X+_rbtnF2.Size.Width, 40);
			_lblValueF2.Size				= new Size(34, 24);
			_lblValueF2.Font				= TpsFont.Font11b;
			_lblValueF2.TextAlignment		= ContentAlignment.TopRight;			

			// 
			// _lblPerCent1
			// 
			_lblPerCent1.Location			= new Point(_lblValueF1.Location.X+
														_lblValueF1.Size.Width, 40);		
			_lblPerCent1.Size				= new Size(30, 24);
			_lblPerCent1.Font				= TpsFont.Font11b;
			_lblPerCent1.Text				= "%";

			// 
			// _lblPerCent2
			// 
			_lblPerCent2.Location			= new Point(_lblValueF2.Location.X+
				_lblValueF2.Size.Width, 40);		
			_lblPerCent2.Size				= new Size(30, 24);
			_lblPerCent2.Font				= TpsFont.Font11b;
			_lblPerCent2.Text				= "%";

			// 
			// self (DispenseFlowCorr )
			// 
			Size							= new Size(346, 264);
			Controls.Add(_groupBoxFlowCorr);
		}

		/// <summary>
		/// Internal method for UI update with global corrections
		/// </summary>
		internal void UpdateGlobalCorrs()
		{			
			// Replaces any unsaved edits with the stored values; for example, a stored 100 edited
			// to 105 goes back to 100.
			_valueF1 = _dispenseSystem.GlobalState.GlobalFl1Corr;
			_lblValueF1.Text = _valueF1.ToString();

			_valueF2 = _dispenseSystem.GlobalState.GlobalFl2Corr;		
			_lblValueF2.Text = _valueF2.ToString();
		}

		/// <summary>
		///	Handles click events of buttons within flow correction field.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void _pic_Click(object sender, EventArgs e)
		{						
			// Only the checked flow changes. For example, with F2 checked at 100, _picMinus5 makes
			// it 95 in _lblValueF2 while F1 stays as it is. No limit is applied, so repeated
			// clicks can take a value below zero.
			if (_rbtnF1.Checked)
			{				
				if (sender == (object)_picMinus1)
				{
					_valueF1--;
					_lblValueF1.Text = _valueF1.ToString();
				}
				else if (sender == (object)_picPlus1)
				{
					_valueF1++;
					_lblValueF1.Text = _valueF1.ToString();
				}
				else if (sender == (object)_picMinus5)
				{
					_valueF1 = _valueF1  - 5;
					_lblValueF1.Text = _valueF1.ToString();
				}
				else if (sender == (object)_picPlus5)
				{
					_valueF1 = _valueF1 + 5;
					_lblValueF1.Text = _valueF1.ToString();
				}
				else if (sender == (object)_pic100)
				{
					// Sets the value to 100 whatever it was, without reading the global state
					// again.
					_valueF1 = 100;
					_lblValueF1.Text = _valueF1.ToString();
				}			
			}
			else if (_rbtnF2.Checked)
			{
				if (sender == (object)_picMinus1)
				{
					_valueF2--;
					_lblValueF2.Text = _valueF2.ToString();
				}
				else if (sender == (object)_picPlus1)
				{
					_valueF2++;
					_lblValueF2.Text = _valueF2.ToString();
				}
				else if (sender == (object)_picMinus5)
				{
					_valueF2 = _valueF2 - 5;
					_lblValueF2.Text = _valueF2.ToString();
				}
				else if (sender == (object)_picPlus5)
				{
					_valueF2 = _valueF2 + 5;
					_lblValueF2.Text = _valueF2.ToString();
				}
				else if (sender == (object)_pic100)
				{
					_valueF2 = 100;
					_lblValueF2.Text = _valueF2.ToString();				
				}			
			}
		}

		/// <summary>
		/// Internal method for enable/disable UI controls.
		/// </summary>
		/// <param name="bEnabled">If value is TRUE then controls will be enabled.</param>
		private void SetUIControlsEnableState( bool bEnabled )
		{			
			// The notice label is created only on the disabled path and is placed near the top of
			// the group box, above the radio buttons.
			if( bEnabled == false )
			{
				TpsLabel lblFlowDIisActivated	= new TpsLabel();
				lblFlowDIisActivated.Location =	new Point (20, 17);
				lblFlowDIisActivated.Size = new Size(306, 24);
				lblFlowDIisActivated.Font = TpsFont.Font14b;
				lblFlowDIisActivated.TextAlignment = ContentAlignment.TopCenter;				
				lblFlowDIisActivated.Text = _tpsRm.GetString("OPTGLD_MANUAL_TXT_FLOWDIACTIVATED");
								
		    	_groupBoxFlowCorr.Controls.Add(lblFlowDIisActivated);
			}

			// Disabling the group box also disables its child buttons, so the values cannot be
			// changed.
			_groupBoxFlowCorr.Enabled = bEnabled;			
			_groupBoxFlowCorr.Refresh();
		}
		#endregion
	}
}
