/*
 * Builds the quick-set panels that open from a quickbar: a speed panel that shows the controller's
 * speed ratio and changes it in steps of 1 or 5 or to a preset of 25, 50 or 100, and the two quick
 * objects that create these panels on demand. TpsSpeedSet and TpsStepMode build their form in
 * CreateOption, passing connection data taken from the sender's screen position. TpsStepMode also
 * keeps the form's display mode from one opening to the next. TpsSpeedForm subscribes to the
 * controller's speed and operating-mode events, runs their handling on the form's thread through
 * Invoke, and unsubscribes in Dispose. When the speed-decrease right is missing, the mode is Auto
 * and the ratio is 100, every speed button is hidden and a denial text is shown instead; each
 * speed change and each mode change checks this again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Data;
using static DRAVEVIO.Robotics.Dcl.Jogging;

namespace DRAVEVIO.Robotics.Tps.Controls {

	/// <summary>
	/// TAF2.0 SpeedForm (replacee TAFSpeedForm)
	/// </summary>
	public class TpsSpeedForm : TpsQuickSetBase
	{
		#region Members
		// Uasviewlevel 
		private string _uasViewLevel = String.Empty;
		// ResourceManager
		private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _tpsRM;
		// Controller which informs us about changes of speed
		private Controller _dclController;
		/// <summary>
		/// Result of CheckUASRights for the speed-decrease right. Null counts as the right being
		/// absent and is one of the three conditions that lock the panel. With any non-null value
		/// the buttons stay visible and mode changes are ignored.
		/// </summary>
		private Grant _grantSPEED;

		// Controls
		private System.Windows.Forms.Label		_lblSpeedDisplay;
		/// <summary>
		/// Read-only multiline text box, hidden at first, that replaces the buttons while the panel
		/// is locked. It has a fixed location and size and is not placed by _LayoutControls.
		/// </summary>
		private System.Windows.Forms.TextBox	_noGrant;

		/// <summary>
		/// The seven buttons are shown and hidden as a group by _disableSpeedChange and
		/// _enableSpeedChange. All of them must already exist when either method runs.
		/// </summary>
		private TpsCtrlPicButtonEx _cmd25;
		private TpsCtrlPicButtonEx _cmdIncr1;
		private TpsCtrlPicButtonEx _cmdDecr1;
		private TpsCtrlPicButtonEx _cmdIncr5;
		private TpsCtrlPicButtonEx _cmdDecr5;
		private TpsCtrlPicButtonEx _cmd100;
		private TpsCtrlPicButtonEx _cmd50;


		#endregion


		#region Construction and destruction
		//------------------------------------------------------------
		// Name: TpsSpeedForm (TAF)
		// Desription:  QuickSet Speedbutton
		//
		//------------------------------------------------------------
		public TpsSpeedForm(DRAVEVIO.Robotics.Dcl.Controller dclController,
			TpsQuickSetBase.TpsQuickFormModes mode, TpsQuickSetBase.TpsQuickBarInfo qBarInfo)
			: base(mode, qBarInfo)
		{
			// The order of steps matters. Controls must exist before _LayoutControls reads their
			// sizes, layout must come before _DrawLine reads the label position, and the events
			// are hooked only after the label exists so a handler never finds it null.
			try 
			{
				_tpsRM = new TpsResourceManager();
				_dclController = dclController;
                _grantSPEED = _dclController.CheckUASRights("UAS_SPEED_DECREASE");
				InitializeComponent();
				RightCaption = _tpsRM.GetString("QUICKSE_TXT_SPEED");
				CmdHalfOrDoubleVisible = false;
				_createControls();
				_LayoutControls();

				// Display current value of SpeedRatio
				// -----------------------------------
				_lblSpeedDisplay.Text = _dclController.SpeedRatio.ToString() + " %";

				// Draw Line between Toolbutton and and Caption bar
				// -----------------------------------------------------
				_DrawLine();
				//register for event on Speed change
				_dclController.SpeedRatioChange += new SpeedChangeHandler(_dclController_SpeedRatioChange);

				//register for event on operating mode change
				_dclController.OperatingModeChange += new OperatingModeChangeHandler(_dclController_OperatingModeChange);

                // Same lock rule as in SetSpeedRatio, applied to the state found when the form
                // opens. For example, with no grant, ratio 100 and Auto, the buttons are hidden
                // and the denial text is shown; with ratio 99 the buttons stay.
                if ((_grantSPEED == null) && (_dclController.SpeedRatio == 100) && (_dclController.OperatingMode == OperatingModeType.Auto))
				{
					_disableSpeedChange();
				}
			}
			catch (GeneralException gex)
			{
				// As in every method here, a GeneralException is passed to
				// ExceptionHelp.ReThrowException and any other exception to GenerateException,
				// with the method name as context.
				ExceptionHelp.ReThrowException(this,"TpsSpeedForm",gex);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "TpsSpeedForm", e);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed check makes any later call a no-op. Child controls are disposed and
			// nulled only when disposing is true, but the controller handlers are removed in both
			// cases, because the controller's event delegates would otherwise keep referencing
			// this form.
			try
			{
				if (!this.IsDisposed)
				{
					if(disposing)
					{
						DclConsole.WriteLine("[TpsSpeedForm]::Dispose !!!");
						// dispose explicitly:
						if(_noGrant != null) 
						{
							_noGrant.Dispose(); 
						}
						_noGrant = null;

						if(_lblSpeedDisplay != null) 
						{
							_lblSpeedDisplay.Dispose(); 
						}
						_lblSpeedDisplay = null;

						if(_cmdIncr1 != null) 
						{
							_cmdIncr1.Dispose(); 
						}
						_cmdIncr1 = null;

						if(_cmdDecr1 != null) 
						{
							_cmdDecr1.Dispose(); 
						}
						_cmdDecr1 = null;

						if(_cmdIncr5 != null) 
						{
							_cmdIncr5.Dispose(); 
						}
						_cmdIncr5 = null;

						if(_cmdDecr5 != null) 
						{
							_cmdDecr5.Dispose(); 
						}
						_cmdDecr5 = null;

						if(_cmd25 != null) 
						{
							_cmd25.Dispose(); 
						}
						_cmd25 = null;

						if(_cmd50 != null) 
						{
							_cmd50.Dispose(); 
						}
						_cmd50 = null;

						if(_cmd100 != null) 
						{
							_cmd100.Dispose(); 
						}
						_cmd100 = null;
					}

					//un register events
					_dclController.SpeedRatioChange -= new SpeedChangeHandler(_dclController_SpeedRatioChange);
					// Removal works with a fresh delegate instance because delegates compare equal
					// when they have the same target and the same method.
					_dclController.OperatingModeChange -= new OperatingModeChangeHandler(_dclController_OperatingModeChange);

					// The base class is disposed last, after the handlers are gone, so no
					// controller event can reach a form that is half torn down.
					base.Dispose( disposing );
				}
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"Dispose",gex);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}
		#endregion

		
		#region Paint Handling
		//------------------------------------------------------------
		// Name: OnPaint (TAF)
		// Description:	The OnPaint method is used to raise the Paint event
		//------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs pe)
		{
			try 
			{
				// Only the base painting runs; the wrapper just routes exceptions.
				base.OnPaint(pe);
			}
			catch(Exception e) 
			{
                ExceptionHelp.GenerateException(this, "OnPaint", e);
			}
		}
		#endregion
		
		#region Misc methods
		//------------------------------------------------------------
		// Name: _LayoutControls (TAF)
		// Description: do the layout
		//------------------------------------------------------------
		private void _LayoutControls()
		{
			try
			{
				// The height between the top and bottom TopBorderOffset is split into four equal
				// rows, and each item is centred on a row midline at 0.5, 1.5, 2.5 and 3.5 steps.
				// For example, Height 400 and TopBorderOffset 20 give hstep 90, so the row centres
				// are at 65, 155, 245 and 335.
				int offset = 2;
				int hstep = ((this.Height - 2 * TopBorderOffset) / 4);
				int vmid = (this.Width / 2);

				// Every button is assumed to have the size of the Incr1 up image, so
				// _createControls must have set that image before this runs.
				int buttonHeight = _cmdIncr1.UpImage.Height;
				int buttonWidth = _cmdIncr1.UpImage.Width;

				int posY;
				posY = TopBorderOffset + (int) (0.5*hstep) - _lblSpeedDisplay.Height/2; 
				_lblSpeedDisplay.Location = new System.Drawing.Point(vmid - (_lblSpeedDisplay.Width/2), posY);

				posY = TopBorderOffset + (int) (1.5*hstep) - buttonHeight / 2;
				// The decrease button sits left of the centre line and the increase button right
				// of it, with offset/2 = 1 px on each side, leaving a 2 px gap.
				_cmdDecr1.Location = new System.Drawing.Point(vmid - offset / 2 - buttonWidth, posY);
				_cmdIncr1.Location = new System.Drawing.Point(vmid + offset / 2, posY);

				posY = TopBorderOffset + (int) (2.5*hstep) - buttonHeight / 2;
				_cmdDecr5.Location = new System.Drawing.Point(vmid - offset / 2 - buttonWidth, posY);
				_cmdIncr5.Location = new System.Drawing.Point(vmid + offset / 2, posY);

				posY = TopBorderOffset + (int) (3.5*hstep) - buttonHeight / 2;
				// The 50 button is centred on vmid, and 25 and 100 sit one width away with a 2 px
				// gap. For example, width 60 and vmid 120 give x = 28, 90 and 152.
				_cmd25.Location = new System.Drawing.Point(vmid - buttonWidth - buttonWidth /2 - offset, posY);
				_cmd50.Location = new System.Drawing.Point(vmid - buttonWidth      / 2          , posY);
				_cmd100.Location = new System.Drawing.Point(vmid + buttonWidth     / 2 + offset, posY);
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "_LayoutControls", e);
			}
		}


		//------------------------------------------------------------
		// Name: _createControls
		// Description:  create the controls
		//------------------------------------------------------------
		private void _createControls()
		{
			try
			{
				// Created first and hidden, so a lock can show it without building anything new.
				_noGrant = new System.Windows.Forms.TextBox();
				_noGrant.Multiline = true;
				_noGrant.WordWrap = true;
				_noGrant.ReadOnly = true;
				_noGrant.Font = TpsFont.Font12b;
				_noGrant.BackColor = this.BackColor;
				_noGrant.Location = new Point(10, 110);
				_noGrant.Size = new Size(220, 250);
				_noGrant.Text = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG2");
				_noGrant.Visible = false;
				this.Controls.Add(_noGrant);
                
				// Create controls --------------------------------------------------
				// Disply speed
				_lblSpeedDisplay = new Label();
				_lblSpeedDisplay.Font = TpsFont.Font12b;
				_lblSpeedDisplay.BackColor = this.BackColor;
				// Fixed size of 62 x 40. Layout centres the label using this width, and _DrawLine
				// starts at its right edge.
				_lblSpeedDisplay.Size = new System.Drawing.Size(62, 40);
				this.Controls.Add(_lblSpeedDisplay);

				// Speed Incr 1 button
				_cmdIncr1 = new TpsCtrlPicButtonEx();
				// The ±1 and ±5 buttons share the same images and differ only in their Text.
				_cmdIncr1.UpImage = _tpsRM.GetImage("TpsQuickSetSpeedIncr.jpg");
				_cmdIncr1.DownImage = _tpsRM.GetImage("TpsQuickSetSpeedIncrSel.jpg");
				_cmdIncr1.Text = "+ 1 %";
				_cmdIncr1.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmdIncr1.Click += new EventHandler(_OnIncr1Click);
				Controls.Add(_cmdIncr1);

				// Speed Decr 1 button
				_cmdDecr1 = new TpsCtrlPicButtonEx();
				_cmdDecr1.UpImage = _tpsRM.GetImage("TpsQuickSetSpeedDecr.jpg");
				_cmdDecr1.DownImage = _tpsRM.GetImage("TpsQuickSetSpeedDecrSel.jpg");
				_cmdDecr1.Text = "- 1 %";
				_cmdDecr1.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmdDecr1.Click += new EventHandler(_OnDecr1Click);
				Controls.Add(_cmdDecr1);

				// Speed Incr 5 button
				_cmdIncr5 = new TpsCtrlPicButtonEx();
				_cmdIncr5.UpImage = _tpsRM.GetImage("TpsQuickSetSpeedIncr.jpg");
				_cmdIncr5.DownImage = _tpsRM.GetImage("TpsQuickSetSpeedIncrSel.jpg");
				_cmdIncr5.Text = "+ 5 %";
				_cmdIncr5.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmdIncr5.Click += new EventHandler(_OnIncr5Click);
				Controls.Add(_cmdIncr5);

				// Speed Decr 5 button
				_cmdDecr5 = new TpsCtrlPicButtonEx();
				_cmdDecr5.UpImage = _tpsRM.GetImage("TpsQuickSetSpeedDecr.jpg");
				_cmdDecr5.DownImage = _tpsRM.GetImage("TpsQuickSetSpeedDecrSel.jpg");
				_cmdDecr5.Text = "- 5 %";
				_cmdDecr5.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmdDecr5.Click += new EventHandler(_OnDecr5Click);
				Controls.Add(_cmdDecr5);

				// Speed 25 button
				_cmd25 = new TpsCtrlPicButtonEx();
				_cmd25.UpImage = _tpsRM.GetImage("TpsQuickSetSpeed25.jpg");
				_cmd25.DownImage = _tpsRM.GetImage("TpsQuickSetSpeed25Sel.jpg");
				_cmd25.Text = "25 %";
				_cmd25.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmd25.Click += new EventHandler(_On25Click);
				Controls.Add(_cmd25);

				// Speed 50 button
				_cmd50 = new TpsCtrlPicButtonEx();
				_cmd50.UpImage = _tpsRM.GetImage("TpsQuickSetSpeed50.jpg");
				_cmd50.DownImage = _tpsRM.GetImage("TpsQuickSetSpeed50Sel.jpg");
				_cmd50.Text = "50 %";
				_cmd50.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmd50.Click += new EventHandler(_On50Click);
				Controls.Add(_cmd50);

				// Speed 100 button
				_cmd100 = new TpsCtrlPicButtonEx();
				_cmd100.UpImage = _tpsRM.GetImage("TpsQuickSetSpeed100.jpg");
				_cmd100.DownImage = _tpsRM.GetImage("TpsQuickSetSpeed100Sel.jpg");
				_cmd100.Text = "100 %";
				_cmd100.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.CENTER;
				_cmd100.Click += new EventHandler(_On100Click);
				Controls.Add(_cmd100);
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "_createControls", e);
			}
		}

		private void _DrawLine()
		{
			// Draw line from ToobarButton and to right QuickCmtbar
			//------------------------------------------------------
			try
			{
				// Four-point polyline: from the label's right edge at its vertical middle
				// (corrected by BorderWidth), across to RightBorderOffset from the form's right
				// edge, then vertically to QBarConnectY from the quickbar info, then out to the
				// form's right edge. It depends on layout having placed the label.
				System.Drawing.Point topLeft  = new System.Drawing.Point(_lblSpeedDisplay.Left+_lblSpeedDisplay.Width,
					_lblSpeedDisplay.Top + (_lblSpeedDisplay.Height-BorderWidth)/2);
				System.Drawing.Point topRight = new System.Drawing.Point(this.Width - RightBorderOffset, topLeft.Y);
				System.Drawing.Point btnRight = new System.Drawing.Point(topRight.X, _tpsQuickBarInfo.QBarConnectY);
				System.Drawing.Point btnLeft  = new System.Drawing.Point(this.Width, btnRight.Y);
				DrawLine(new System.Drawing.Point[] {topLeft, topRight, btnRight, btnLeft});

				// Set borders
				DrawBorderHole();
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "_DrawLine", e);
			}
		}
		#endregion

		#region TAF windows designer
		//------------------------------------------------------------
		// Name: InitializeComponent (TAF)
		// Description:
		//
		//------------------------------------------------------------
		private void InitializeComponent()
		{
		}
		#endregion
		

		//------------------------------------------------------------
		// Name: SetSpeedRatio (TAF)
		// Description:  Set Speed Value
		//
		//------------------------------------------------------------
		private void SetSpeedRatio(int value)
		{
			try
			{
				// Writing the ratio does not update the label. The display changes only when the
				// controller raises SpeedRatioChange. The lock check then uses the requested value
				// rather than re-reading the controller, so choosing 100 in Auto without the grant
				// hides the buttons at once.
				_dclController.SpeedRatio = value;
				if ((_grantSPEED == null) && (value == 100) && (_dclController.OperatingMode == OperatingModeType.Auto))
				{
					_disableSpeedChange();
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"SetSpeedRatio", gex);
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "SetSpeedRatio", e);
			}
		}
		
		//------------------------------------------------------------
		// Name: _OnIncr1Click (TAF)
		// Desription:  Incr Speed 1 button event Handler
		//
		//------------------------------------------------------------
		private void _OnIncr1Click(object sender, EventArgs e)
		{
			try
			{
				// The ratio is read from the controller on each click, so a change made elsewhere
				// is honoured. At 100 nothing happens; 99 goes to 100.
				int value = _dclController.SpeedRatio;
				if (value < 100) {
					SetSpeedRatio(value + 1);
				}
			}
			catch(GeneralException gex) {
                ExceptionHelp.ReThrowException(this, "_OnIncr1Click", gex);
			}
			catch(Exception ex) {
                ExceptionHelp.GenerateException(this, "_OnIncr1Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _OnDecr1Click (TAF)
		// Desription:  Decr Speed 1 button event Handler
		//
		//------------------------------------------------------------
		private void _OnDecr1Click(object sender, EventArgs e)
		{
			try
			{
				int value = _dclController.SpeedRatio;
				// At 0 nothing happens, which keeps the ratio within 0 to 100.
				if (value > 0) {
					SetSpeedRatio(value - 1);
				}
			}
			catch(GeneralException gex) {
                ExceptionHelp.ReThrowException(this, "_OnDecr1Click", gex);
			}
			catch(Exception ex) {
                ExceptionHelp.GenerateException(this, "_OnDecr1Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _OnIncr5Click (TAF)
		// Desription:  Incr Speed 5 button event Handler
		//
		//------------------------------------------------------------
		private void _OnIncr5Click(object sender, EventArgs e)
		{
			try
			{
				int value = _dclController.SpeedRatio;
				// Clamps at the top: 95 goes to 100, and 96 also goes to 100 instead of 101. The
				// else branch is always taken when the first test fails.
				if (value <= 95) {
					SetSpeedRatio(value + 5);
				}
				else if (value > 95) {
					SetSpeedRatio(100);
				}
			}
			catch(GeneralException gex) {
				ExceptionHelp.ReThrowException(this,"_OnIncr5Click", gex);
			}
			catch(Exception ex) {
                ExceptionHelp.GenerateException(this, "_OnIncr5Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _OnDecr5Click (TAF)
		// Desription:  Decr Speed 5 button event Handler
		//
		//------------------------------------------------------------
		private void _OnDecr5Click(object sender, EventArgs e)
		{
			try
			{
				int value = _dclController.SpeedRatio;
				// Clamps at the bottom: 5 goes to 0, and 3 also goes to 0 instead of -2.
				if (value >= 5) {
					SetSpeedRatio(value - 5);
				}
				else if (value < 5) {
					SetSpeedRatio(0);
				}
			}
			catch(GeneralException gex) {
				ExceptionHelp.ReThrowException(this,"_OnDecr5Click", gex);
			}
			catch(Exception ex) {
                ExceptionHelp.GenerateException(this, "_OnDecr5Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _On100Click (TAF)
		// Desription:  Speed 100 button event Handler
		//
		//------------------------------------------------------------
		private void _On100Click(object sender, EventArgs e)
		{
			try
			{
				// Going through SetSpeedRatio means this preset can lock the panel in Auto without
				// the grant.
				SetSpeedRatio(100);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"_On100Click", gex);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException(this, "_On100Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _On50Click (TAF)
		// Desription:  Speed 50 button event Handler
		//
		//------------------------------------------------------------
		private void _On50Click(object sender, EventArgs e)
		{
			try
			{
				// Fixed preset; it passes through the same lock check, which never fires for
				// values below 100.
				SetSpeedRatio(50);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"_On50Click", gex);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException(this, "_On50Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _On25Click (TAF)
		// Desription:  Speed 25 button event Handler
		//
		//------------------------------------------------------------
		private void _On25Click(object sender, EventArgs e)
		{
			try
			{
				// Fixed preset, handled the same way as the 50 button.
				SetSpeedRatio(25);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"_On25Click", gex);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException(this, "_On25Click", ex);
			}
		}

		//------------------------------------------------------------
		// Name: _dclController_SpeedRatioChange
		// Desription:  Changes then speed ratio in the controller
		//
		//------------------------------------------------------------
		private void _dclController_SpeedRatioChange(object sender, SpeedTypeArgs data)
		{
			try 
			{
				// Invoke runs _updateSpeedDisplay synchronously on the thread that owns the form,
				// passing the original SpeedTypeArgs object as the EventArgs argument.
				Invoke(new EventHandler(_updateSpeedDisplay), new object[]{sender,data});
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"_dclController_SpeedRatioChange" , e);
			}
		}

		//------------------------------------------------------------
		// Name: _updateSpeedDisplay
		// Desription:  updates the speed display
		//
		//------------------------------------------------------------
		private void _updateSpeedDisplay(object sender, EventArgs data)
		{
			try 
			{
				// The cast succeeds because Invoke passes on the SpeedTypeArgs object received
				// from the controller.
				SpeedTypeArgs speedData = (SpeedTypeArgs)data;
				_lblSpeedDisplay.Text = speedData.SpeedRatio.ToString()+"%";
				_lblSpeedDisplay.Invalidate();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"_dclController_SpeedRatioChange" , e);
			}
		}

		//------------------------------------------------------------
		// Name: _dclController_OperatingModeChange
		// Desription:  when operating mode is changed
		//
		//------------------------------------------------------------
		private void _dclController_OperatingModeChange(object sender, OperatingModeTypeArgs mode)
		{
			try {
				// Mode changes matter only without the grant. With a grant, the buttons keep their
				// current visibility.
				if (_grantSPEED == null)
				{
					Invoke(new EventHandler(_updateOnOperatingModeChange), new object[]{sender,mode});
				}
			}
			catch(Exception e) {
				ExceptionHelp.GenerateException(this,"_dclController_OperatingModeChange" , e);
			}
		}

		//------------------------------------------------------------
		// Name: _updateOnOperatingModeChange
		// Desription:  enable/disable speed change
		//
		//------------------------------------------------------------
		private void _updateOnOperatingModeChange(object sender, EventArgs data)
		{
			try 
			{
				OperatingModeTypeArgs mode = (OperatingModeTypeArgs)data;
				// The panel locks only when the new mode is Auto and the controller reads 100. Any
				// other combination unlocks it; for example, leaving Auto while at 100 shows the
				// buttons again.
				if ((mode.OperatingMode == OperatingModeType.Auto) && (_dclController.SpeedRatio == 100))
				{
					_disableSpeedChange();
				}
				else
				{
					_enableSpeedChange();
				}
			}
			catch(Exception e) {
				ExceptionHelp.GenerateException(this,"_updateOnOperatingModeChange" , e);
			}
		}

		//------------------------------------------------------------
		// Name: _disableSpeedChange
		// Desription:  Disables buttons (when AUTO and 100%)
		//
		//------------------------------------------------------------
		private void _disableSpeedChange()
		{
			// disable buttons
			_cmdIncr1.Visible = false;
			// The buttons are hidden rather than disabled, so the denial text takes their place.
			// There is no local try block, so an exception goes to the caller's handler.
			_cmdDecr1.Visible = false;
			_cmdIncr5.Visible = false;
			_cmdDecr5.Visible = false;
			_cmd25.Visible =    false;
			_cmd50.Visible =    false;
			_cmd100.Visible =   false;
			// visible info text
			_noGrant.Visible = true;
		}

		//------------------------------------------------------------
		// Name: _enableSpeedChange
		// Desription:  Enables buttons
		//
		//------------------------------------------------------------
		private void _enableSpeedChange()
		{
			// enable buttons
			_cmdIncr1.Visible = true;
			// Exact inverse of _disableSpeedChange.
			_cmdDecr1.Visible = true;
			_cmdIncr5.Visible = true;
			_cmdDecr5.Visible = true;
			_cmd25.Visible =    true;
			_cmd50.Visible =    true;
			_cmd100.Visible =   true;
			// hide info text
			_noGrant.Visible = false;
		}
	}


	/// <summary>
	/// QuickTool Alternatives SpeedSet
	/// </summary>
	public class TpsSpeedSet:TpsQuickObject 
	{
		#region Members
		//ResourceManager
		TpsResourceManager _tpsRM;
		// QuickButtonForm
		TpsSpeedForm _qfrm;
		// used to communicate with the controller
		private Controller _dclController;
		#endregion

		//------------------------------------------------------------
		// Name: TpsSpeedSet
		// Desription:  QuickTool Alternatives SpeedSet construktor
		//
		//------------------------------------------------------------
		public TpsSpeedSet(Controller dclController)
		{
			try 
			{
				// Only stores its dependencies; the form is built later, in CreateOption.
				_tpsRM = new TpsResourceManager();
				_dclController = dclController;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"TpsSpeedSet" ,gex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"TpsSpeedSet" , e);
			}
		}

		public override void Dispose()
		{
			try
			{
				// Only the form from the most recent CreateOption is disposed here.
				if (_qfrm != null){_qfrm.Dispose();}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Dispose" , e);
			}
		}

		//------------------------------------------------------------
		// Name: AddActiveUpAndDownImage
		// Desription:  Overridden method
		//
		//------------------------------------------------------------
		public override void AddActiveUpAndDownImage()
		{
			try{
				// Images for this object's own quickbar button.
				UpImage = _tpsRM.GetImage("TpsQuickSetSpeed.jpg");
				DownImage = _tpsRM.GetImage("TpsQuickSetSpeedSel.jpg");
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"AddActiveUpAndDownImage", gex);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException(this, "AddActiveUpAndDownImage", ex);
			}
		}

		//------------------------------------------------------------
		// Name: Init
		// Desription:  Can not be used in TAF
		//
		//------------------------------------------------------------
		public override void Init()
		{}
			

		//------------------------------------------------------------
		// Name: CreateOption
		// Desription:  Overridden method
		//
		//------------------------------------------------------------
		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			try
			{
				System.Drawing.Rectangle rect = new Rectangle(0,0,0,0);
				// The empty rectangle is replaced at once by the sender's client area in screen
				// coordinates.
				rect = sender.RectangleToScreen(sender.ClientRectangle);

				// Vertical middle of the sender on screen, relative to the quickbar's top. For
				// example, screen Y 300, Height 60 and QuickB.Top 100 give 230.
				int qtoolTop = rect.Y + sender.Height / 2 - QuickB.Top;
				TpsQuickSetBase.TpsQuickBarInfo qBarInfo = new TpsQuickSetBase.TpsQuickBarInfo(qtoolTop, QuickB.Left, QuickB.Top, 384);
				// Each call builds a new form and replaces _qfrm, so Dispose only reaches the
				// newest one.
				_qfrm = new TpsSpeedForm(_dclController, TpsQuickSetBase.TpsQuickFormModes.Small, qBarInfo);
				return _qfrm;
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "CreateOption", e);
				// After reporting, the bare throw rethrows the exception with its stack, so the
				// caller never receives a null form.
				throw;
			}
		}
	}


	/// <summary>
	/// QuickTool Alternatives StepMode 
	/// </summary>
	public class TpsStepMode:TpsQuickObject 
	{
		#region Members
		// yellow form
		TpsStepModeForm _qfrm;
		/// <summary>
		/// _displayMode starts as Small and is updated from the form in CloseOption.
		/// </summary>
		TpsResourceManager _tpsRM;
		private Rapid _dclRapid;
		private Controller _dclController;
		// set the display mode to the last used one
		TpsQuickSetBase.TpsQuickFormModes _displayMode = TpsQuickSetBase.TpsQuickFormModes.Small;
		#endregion

		//------------------------------------------------------------
		// Name: TpsStepMode
		// Desription:  QuickTool Alternatives StepMode construktor
		//
		//------------------------------------------------------------
		public TpsStepMode(Rapid dclRapid, Controller dclController)
		{
			try 
			{
				_tpsRM = new TpsResourceManager();
				_dclRapid = dclRapid;
				_dclController = dclController;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"TpsStepMode" ,gex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"TpsStepMode" , e);
			}
		}

		public override void Dispose()
		{
			try
			{
				if (_qfrm != null){_qfrm.Dispose();}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Dispose" , e);
			}
		}



		//------------------------------------------------------------
		// Name: AddActiveUpAndDownImage
		// Desription:  Overridden method
		//
		//------------------------------------------------------------
		public override void AddActiveUpAndDownImage()
		{
			try{
				// The images follow the current execution mode. StepIn and any mode not listed
				// fall to the default and use the step-in images.
				switch (Rapid.ExecutionMode)
				{
				case ExecutionMode.StepOver:
					UpImage = _tpsRM.GetImage("stepOver62.gif");
					DownImage = _tpsRM.GetImage("stepOverDown62.gif");
					break;
				case ExecutionMode.StepOut:
					UpImage = _tpsRM.GetImage("stepOut62.gif");
					DownImage = _tpsRM.GetImage("stepOutDown62.gif");
					break;
				case ExecutionMode.NextMove:
					UpImage = _tpsRM.GetImage("stepNextMove62.gif");
					DownImage = _tpsRM.GetImage("stepNextMoveDown62.gif");
					break;
				// default to StepIn
				default :
					UpImage = _tpsRM.GetImage("stepIn62.gif");
					DownImage = _tpsRM.GetImage("stepInDown62.gif");
					break;
				} // switch
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"AddActiveUpAndDownImage", gex);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException(this, "AddActiveUpAndDownImage", ex);
			}
		}

		//------------------------------------------------------------
		// Name: Init
		// Desription:  Can not be used in TAF
		//
		//------------------------------------------------------------
		public override void Init()
		{}
			

		//------------------------------------------------------------
		// Name: CreateOption
		// Desription:  Overridden method
		//
		//------------------------------------------------------------
		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			try
			{
				System.Drawing.Rectangle rect = new Rectangle(0,0,0,0);
				rect = sender.RectangleToScreen(sender.ClientRectangle);

				int qtoolTop = rect.Y + sender.Height / 2 - QuickB.Top;
				TpsQuickSetBase.TpsQuickBarInfo qBarInfo = new TpsQuickSetBase.TpsQuickBarInfo(qtoolTop, QuickB.Left, QuickB.Top, 384);
				_qfrm = new TpsStepModeForm(_dclRapid, _dclController, _displayMode, qBarInfo);
				// The sender is cast to TpsCtrlPicButtonEx. Any other control type throws
				// InvalidCastException, which the handler below reports and rethrows.
				_qfrm.QuickBarButton = (TpsCtrlPicButtonEx)sender;
				return _qfrm;
			}
			catch(Exception e)
			{
                ExceptionHelp.GenerateException(this, "CreateOption", e);
				throw;
			}
		}

		/// <summary>
		/// The form's Mode is saved before the base class closes the option, so the next
		/// CreateOption opens in the same display mode.
		/// </summary>
		public override void CloseOption()
		{
			try
			{
				if (_qfrm != null)
				{
					_displayMode = _qfrm.Mode;
				}
				base.CloseOption();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"CloseOption",e);
			}
		}
	}
}
