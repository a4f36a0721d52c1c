/*
 * Builds a panel of eight picture buttons, each with a label, that start manual service routines
 * for a spot welding gun on the selected task. The constructor lays the buttons out in a
 * two-column grid. ShiftModeAppearance then enables or disables all of them, with matching images
 * and label colours, from a static flag read from SpotViewManualAction. A click reads the current
 * task from the same class, creates one ServiceRoutine on first use and starts the routine named
 * for the clicked button. Dispose detaches the click handlers, disposes the routine and the child
 * controls, and drops all references.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// The panel's appearance is refreshed only when ShiftModeAppearance runs: once from the
	/// constructor, and again whenever other code calls it.
	/// </summary>
	internal class ServoGunPanel : TpsControl
	{
		private SpotSystem _spotSystem;
		private TpsResourceManager _tpsRm;

		// Controls
		private TpsCtrlGroupBox _groupBox;

		/// <summary>
		/// Created lazily on the first button click, reused for every later click and disposed in
		/// Dispose.
		/// </summary>
		private ServiceRoutine _spotServiceRoutine;

		private TpsCtrlPicButtonEx _btnOpenGun;
		private TpsCtrlPicButtonEx _btnCloseGun;
		private TpsCtrlPicButtonEx _btnServCalibrate;
		private TpsCtrlPicButtonEx _btnWeld;
		private TpsCtrlPicButtonEx _btnCalibrate;
		private TpsCtrlPicButtonEx _btnForceCalibrate;
		private TpsCtrlPicButtonEx _btnSetForce;
		private TpsCtrlPicButtonEx _btnAddGunName;

		private TpsLabel _lblOpenGun;
		private TpsLabel _lblCloseGun;
		private TpsLabel _lblServCalibrate;
		private TpsLabel _lblWeld;
		private TpsLabel _lblCalibrate;
		private TpsLabel _lblForceCalibrate;
		private TpsLabel _lblSetForce;
		private TpsLabel _lblAddGunName;

		/// <summary>
		/// This list and _lblArray are parallel: entry i of this list is the button whose label is
		/// entry i of _lblArray. The layout loop relies on this pairing, and the list order sets
		/// each pair's grid cell.
		/// </summary>
		private ArrayList _picBoxArray;
		private ArrayList _lblArray;

		/// <summary>
		/// Overwritten from SpotViewManualAction.SelectedTask on every click, so routines run on
		/// that value rather than on the one passed to the constructor.
		/// </summary>
		private string _selectedTask;
		/// <summary>
		/// Copy of SpotViewManualAction.AutoAppearance taken in ShiftModeAppearance; true enables
		/// the buttons.
		/// </summary>
		private bool _manualMode;
		
		
		// Properties are read below
		private bool ManualMode { get { return _manualMode; } }
		/// <summary>
		/// Labels are drawn gray while the buttons are disabled and black while they are enabled.
		/// </summary>
		private System.Drawing.Color TextColor { get { if (!ManualMode) { return System.Drawing.Color.Gray; } else { return System.Drawing.Color.Black; } } }
		
		public ServoGunPanel(SpotSystem spotSys, TpsResourceManager manager, string selectedTask)
		{
			_spotSystem = spotSys;
			// _tpsRm must be set before InitializeComponent, which loads every caption and image
			// size from it.
			_tpsRm = manager;
			_spotServiceRoutine = null;

			// InitializeComponent places pair i at x = 20 + (i % 2) * (button width + label width
			// + 10) and y = 20 + (i / 2) * (button height + 22), with each label 85 wider than its
			// image. For example, with 50x50 images the label width is 135, so the open gun pair
			// (i = 3) lands at x = 215, y = 92. The second grid row is close gun then open gun.
			InitializeComponent();			

			ShiftModeAppearance();

			// Assigned after the appearance pass, which does not use it.
			this._selectedTask = selectedTask;
		}

		/// <summary>
		/// Initializes the GUI controls and buttons.
		/// </summary>
		private void InitializeComponent() 
		{
			// TpsCtrlGroupBox
			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Text = _tpsRm.GetString("SPOTMAN_TXT_COMMACT");  //"Command actions:"
			_groupBox.Size = new Size(410, 290);

			this._btnWeld = new TpsCtrlPicButtonEx();
			this._btnSetForce = new TpsCtrlPicButtonEx();
			this._btnCloseGun = new TpsCtrlPicButtonEx();
			this._btnOpenGun = new TpsCtrlPicButtonEx();
			this._btnCalibrate = new TpsCtrlPicButtonEx();
			this._btnAddGunName = new TpsCtrlPicButtonEx();
			this._btnServCalibrate = new TpsCtrlPicButtonEx();
			this._btnForceCalibrate = new TpsCtrlPicButtonEx();

			this._lblWeld = new TpsLabel();
			this._lblSetForce = new TpsLabel();
			this._lblCloseGun = new TpsLabel();
			this._lblOpenGun = new TpsLabel();
			this._lblCalibrate = new TpsLabel();
			this._lblAddGunName = new TpsLabel();
			this._lblServCalibrate = new TpsLabel();
			this._lblForceCalibrate = new TpsLabel();

			_groupBox.Controls.Add(this._btnWeld);
			_groupBox.Controls.Add(this._btnSetForce);
			_groupBox.Controls.Add(this._btnCloseGun);
			_groupBox.Controls.Add(this._btnOpenGun);
			_groupBox.Controls.Add(this._btnCalibrate);			
			_groupBox.Controls.Add(this._btnAddGunName);			
			_groupBox.Controls.Add(this._btnServCalibrate);
			_groupBox.Controls.Add(this._btnForceCalibrate);

			_groupBox.Controls.Add(this._lblWeld);
			_groupBox.Controls.Add(this._lblSetForce);
			_groupBox.Controls.Add(this._lblCloseGun);
			_groupBox.Controls.Add(this._lblOpenGun);
			_groupBox.Controls.Add(this._lblCalibrate);			
			_groupBox.Controls.Add(this._lblAddGunName);			
			_groupBox.Controls.Add(this._lblServCalibrate);
			_groupBox.Controls.Add(this._lblForceCalibrate);
			
			_picBoxArray = new ArrayList();
			_lblArray = new ArrayList();

			_picBoxArray.Add(_btnWeld);
			_lblArray.Add(_lblWeld);

			_picBoxArray.Add(_btnSetForce);
			_lblArray.Add(_lblSetForce);

			_picBoxArray.Add(_btnCloseGun);
			_lblArray.Add(_lblCloseGun);

			_picBoxArray.Add(_btnOpenGun);
			_lblArray.Add(_lblOpenGun);

			_picBoxArray.Add(_btnCalibrate);
			_lblArray.Add(_lblCalibrate);
			
			_picBoxArray.Add(_btnAddGunName);
			_lblArray.Add(_lblAddGunName);
			
			_picBoxArray.Add(_btnServCalibrate);
			_lblArray.Add(_lblServCalibrate);

			_picBoxArray.Add(_btnForceCalibrate);
			_lblArray.Add(_lblForceCalibrate);

			_btnWeld.Size = _tpsRm.GetImage("spotPerformWeldEnabled48down.gif").Size;
			_btnWeld.Click += new EventHandler(this.ManualActionClicked);

			_lblWeld.Font = TpsFont.Font10b;
			_lblWeld.Size = new System.Drawing.Size(_tpsRm.GetImage("spotPerformWeldEnabled48up.gif").Size.Width + 85, 20);
			_lblWeld.Text = _tpsRm.GetString("SPOTMAN_TXT_WELDSPOT"); //"Perform weld";
			_lblWeld.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnSetForce.Size = _tpsRm.GetImage("spotSetForceEnabled48down.gif").Size;
			_btnSetForce.Click += new EventHandler(this.ManualActionClicked);

			_lblSetForce.Font = TpsFont.Font10b;
			_lblSetForce.Size = new System.Drawing.Size(_tpsRm.GetImage("spotSetForceEnabled48up.gif").Size.Width + 85 ,20);			
			_lblSetForce.Text = _tpsRm.GetString("SPOTMAN_TXT_SETFORCE"); //Set force
			_lblSetForce.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
				

			_btnCloseGun.Size = _tpsRm.GetImage("spotGunClosedEnabled48down.gif").Size;
			_btnCloseGun.Click += new EventHandler(this.ManualActionClicked);
			_lblCloseGun.Font = TpsFont.Font10b;
			_lblCloseGun.Size = new System.Drawing.Size(_tpsRm.GetImage("spotGunClosedEnabled48up.gif").Size.Width + 85, 20);
			_lblCloseGun.Text = _tpsRm.GetString("SPOTMAN_COMMON_TXT_CLOSEGUN");  //"Close gun";
			_lblCloseGun.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnOpenGun.Size = _tpsRm.GetImage("spotGunOpenEnabled48down.gif").Size;
			_btnOpenGun.Click += new EventHandler(this.ManualActionClicked);
			_lblOpenGun.Font = TpsFont.Font10b;
			_lblOpenGun.Size = new System.Drawing.Size(_tpsRm.GetImage("spotGunOpenEnabled48up.gif").Size.Width + 85, 20);
			_lblOpenGun.Text = _tpsRm.GetString("SPOTMAN_COMMON_TXT_OPENGUN"); //"Open gun";
			_lblOpenGun.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnServCalibrate.Size = _tpsRm.GetImage("spotServiceCalibrationEnabled48down.gif").Size;
			_btnServCalibrate.Click += new EventHandler(this.ManualActionClicked);

			_lblServCalibrate.Font = TpsFont.Font10b;
			_lblServCalibrate.Size = new System.Drawing.Size(_tpsRm.GetImage("spotServiceCalibrationEnabled48up.gif").Size.Width + 85, 20);
			_lblServCalibrate.Text = _tpsRm.GetString("SPOTMAN_TXT_SERVCALIB");  //"Service calibration";
			_lblServCalibrate.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnAddGunName.Size = _tpsRm.GetImage("spotAddGunNameEnabled48down.gif").Size;
			_btnAddGunName.Click += new EventHandler(this.ManualActionClicked);

			_lblAddGunName.Font = TpsFont.Font10b;
			_lblAddGunName.Size = new System.Drawing.Size(_tpsRm.GetImage("spotAddGunNameEnabled48up.gif").Size.Width + 85, 20);
			_lblAddGunName.Text = _tpsRm.GetString("SPOTMAN_TXT_ADDGUNNAME");  // "Add gun name";
			_lblAddGunName.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnCalibrate.Size = _tpsRm.GetImage("spotCalibrationEnabled48down.gif").Size;
			_btnCalibrate.Click += new EventHandler(this.ManualActionClicked);
			_lblCalibrate.Font = TpsFont.Font10b;
			_lblCalibrate.Size = new System.Drawing.Size(_tpsRm.GetImage("spotCalibrationEnabled48up.gif").Size.Width + 85, 20);
			_lblCalibrate.Text = _tpsRm.GetString("SPOTMAN_TXT_CALIB");  //"Calibration";
			_lblCalibrate.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			_btnForceCalibrate.Size = _tpsRm.GetImage("spotForceCalibrationEnabled48down.gif").Size;
			_btnForceCalibrate.Click += new EventHandler(this.ManualActionClicked);
			_lblForceCalibrate.Font = TpsFont.Font10b;
			_lblForceCalibrate.Size = new System.Drawing.Size(_tpsRm.GetImage("spotForceCalibrationEnabled48up.gif").Size.Width + 85, 20);
			_lblForceCalibrate.Text = _tpsRm.GetString("SPOTMAN_TXT_FORCECALIB");  //"Force calibration";
			_lblForceCalibrate.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			int gm = 20;

			Control picBox;
			Control label;

			for (int i = 0; i <= (_picBoxArray.Count - 1); i++ )
			{
				picBox = (Control) _picBoxArray[i];
				label = (Control) _lblArray[i];

				int x = gm + (i % 2 ) * (picBox.Size.Width + label.Size.Width + 10);
				int y = gm + ((i - (i % 2)) / 2)* (picBox.Size.Height + 22);
				int delta_x = 5 + picBox.Size.Width;

				int delta_y = picBox.Size.Height / 2 - label.Size.Height / 2;
			
				picBox.Location = new System.Drawing.Point(x, y);
				label.Location = new System.Drawing.Point(picBox.Location.X + delta_x, picBox.Location.Y + delta_y);
			}
				
			this.Size = new System.Drawing.Size(410, 290);
			
			this.Controls.Add(_groupBox);
		}

		internal void ShiftModeAppearance()
		{
			try
			{
				// When the flag is true, each button gets separate up and down images and a black
				// label; otherwise it gets one disabled image and a gray label.
				_manualMode = SpotViewManualAction.AutoAppearance;
				
				// Perform weld button
				_btnWeld.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnWeld.UpImage = _tpsRm.GetImage("spotPerformWeldEnabled48up.gif");
					this._btnWeld.DownImage = _tpsRm.GetImage("spotPerformWeldEnabled48down.gif");
				}
				else
				{
					this._btnWeld.UpImage = _tpsRm.GetImage("spotPerformWeldDisabled48.gif");
					// Disabled buttons use the same image for the up and down states.
					this._btnWeld.DownImage = this._btnWeld.UpImage;
				}
				_lblWeld.ForeColor = this.TextColor;

				// Set Force button
				_btnSetForce.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnSetForce.UpImage = _tpsRm.GetImage("spotSetForceEnabled48up.gif");
					this._btnSetForce.DownImage = _tpsRm.GetImage("spotSetForceEnabled48down.gif");
				}
				else
				{
					this._btnSetForce.UpImage = _tpsRm.GetImage("spotSetForceDisabled48.gif");
					this._btnSetForce.DownImage = this._btnSetForce.UpImage;
				}
				_lblSetForce.ForeColor = this.TextColor;

				// Close gun button
				_btnCloseGun.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnCloseGun.UpImage = _tpsRm.GetImage("spotGunClosedEnabled48up.gif");
					this._btnCloseGun.DownImage = _tpsRm.GetImage("spotGunClosedEnabled48down.gif");
				}
				else
				{
					this._btnCloseGun.UpImage = _tpsRm.GetImage("spotGunClosedDisabled48.gif");
					this._btnCloseGun.DownImage = this._btnCloseGun.UpImage;
				}	
				_lblCloseGun.ForeColor = this.TextColor;

				// Open gun button
				_btnOpenGun.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnOpenGun.UpImage = _tpsRm.GetImage("spotGunOpenEnabled48up.gif");
					this._btnOpenGun.DownImage = _tpsRm.GetImage("spotGunOpenEnabled48down.gif");
				}
				else
				{
					this._btnOpenGun.UpImage = _tpsRm.GetImage("spotGunOpenDisabled48.gif");
					this._btnOpenGun.DownImage = this._btnOpenGun.UpImage;
				}
				_lblOpenGun.ForeColor = this.TextColor;

				// Service calibration gun button
				_btnServCalibrate.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnServCalibrate.UpImage = _tpsRm.GetImage("spotServiceCalibrationEnabled48up.gif");
					this._btnServCalibrate.DownImage = _tpsRm.GetImage("spotServiceCalibrationEnabled48down.gif");
				}
				else
				{
					this._btnServCalibrate.UpImage = _tpsRm.GetImage("spotServiceCalibrationDisabled48.gif");
					this._btnServCalibrate.DownImage = this._btnServCalibrate.UpImage;
				}
				_lblServCalibrate.ForeColor = this.TextColor;

				// Add gun name button
				_btnAddGunName.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnAddGunName.UpImage = _tpsRm.GetImage("spotAddGunNameEnabled48up.gif");
					this._btnAddGunName.DownImage = _tpsRm.GetImage("spotAddGunNameEnabled48down.gif");
				}
				else
				{
					this._btnAddGunName.UpImage = _tpsRm.GetImage("spotAddGunNameDisabled48.gif");
					this._btnAddGunName.DownImage = this._btnAddGunName.UpImage;
				}	

				_lblAddGunName.ForeColor = this.TextColor;

				// Calibration button
				_btnCalibrate.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnCalibrate.UpImage = _tpsRm.GetImage("spotCalibrationEnabled48up.gif");
					this._btnCalibrate.DownImage = _tpsRm.GetImage("spotCalibrationEnabled48down.gif");

				}
				else
				{
					this._btnCalibrate.UpImage = _tpsRm.GetImage("spotCalibrationDisabled48.gif");
					this._btnCalibrate.DownImage = this._btnCalibrate.UpImage;
				}
				_lblCalibrate.ForeColor = this.TextColor;

				// Force calibration button
				_btnForceCalibrate.Enabled = ManualMode;
				if (ManualMode)
				{
					this._btnForceCalibrate.UpImage = _tpsRm.GetImage("spotForceCalibrationEnabled48up.gif");
					this._btnForceCalibrate.DownImage = _tpsRm.GetImage("spotForceCalibrationEnabled48down.gif");
				}
				else
				{
					this._btnForceCalibrate.UpImage = _tpsRm.GetImage("spotForceCalibrationDisabled48.gif");
					this._btnForceCalibrate.DownImage = this._btnForceCalibrate.UpImage;
				}
				_lblForceCalibrate.ForeColor = this.TextColor;

				// Repaints once, after all eight buttons and labels are updated.
				this.Refresh();
			}
			catch (Exception ex)
			{
				string txt = ex.Message;
				// Any exception in the pass shows a localized error box owned by the grandparent
				// control, so the panel must sit two levels deep in a parent chain when this runs.
				// The exception text itself is not shown.
				GTPUMessageBox.Show(this.Parent.Parent, (MessageBoxEventHandler)null, _tpsRm.GetString("SPOT_MSGBOX_TXT_manualModeCHANGEERROR"), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		
		/// <summary>
		/// Handles manual action button clicks, starts the matching service routine.
		/// </summary>
		/// <param name="sender">Called object</param>
		/// <param name="e">Event arguments</param>
		private void ManualActionClicked(Object sender, EventArgs e)
		{
			try
			{

				// The wait cursor covers the routine start, and the finally block restores the
				// default cursor even on error.
				Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;


				// Refresh runtime parameters
				// reading seleted task from ui
				_selectedTask = SpotViewManualAction.SelectedTask;
			

				// Only one ServiceRoutine exists per panel and it is kept until Dispose.
				if (_spotServiceRoutine == null) _spotServiceRoutine = new ServiceRoutine(_tpsRm);
		
                if (_spotServiceRoutine != null)
				{
					// The sender is matched by reference against each button; a sender that
					// matches none starts nothing.
					if ((object) sender == (object) this._btnOpenGun)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManOpenGun");
					}
					else 
						if ((object) sender == (object) this._btnCloseGun)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManCloseGun");
					}
					else 
						if ((object) sender == (object) this._btnWeld)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManSpot");
					}
					else 
						if ((object) sender == (object) this._btnSetForce)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManSetForce");
					}
					else 
						if ((object) sender == (object) this._btnServCalibrate)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManServiceCalib");
					}
					else 
						if ((object) sender == (object) this._btnForceCalibrate)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManForceCalib");
					}
					else 
						if ((object) sender == (object) this._btnCalibrate)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManCalib");
					}
					else if ((object) sender == (object) this._btnAddGunName)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManAddGunName");
					}					
				}
			}
			catch(Exception ex)
			{
				string caption = string.Empty;
				caption = _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED");
				// The full exception text, stack trace included, is formatted into the localized
				// message.
				GTPUMessageBox.Show(this.Parent.Parent, (MessageBoxEventHandler)null, string.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()), caption, MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		
		/// <summary>
		/// Releases resources used by the control.
		/// </summary>
		/// <param name="disposing">If true release managed resources reference also,
		/// else release unmanaged resources reference only</param>
		protected override void Dispose(bool disposing)
		{
			// The IsDisposed guard makes a second Dispose call do nothing, including the base
			// call.
			if(!IsDisposed)
			{

				// Release managed resources
				if (disposing)
				{
					if (_spotServiceRoutine != null)
					{
						_spotServiceRoutine.Dispose();
						_spotServiceRoutine = null;
					}

					if (_picBoxArray != null)
					{

						// Detaches the shared click handler from every button in the list before
						// the buttons are disposed below.
						for(int i=0; i<_picBoxArray.Count; i++)
						{
							((TpsCtrlPicButtonEx)_picBoxArray[i]).Click -= new EventHandler(this.ManualActionClicked);							
						}
					}

					if (_groupBox != null)
					{
						if (_groupBox.Controls != null)
						{
							// The group box holds all buttons and labels, so they are disposed
							// through it before the box itself.
							for (int i = 0; i < _groupBox.Controls.Count; i++)
							{
								if (_groupBox.Controls[i] != null)
								{
									if (_groupBox.Controls[i] != null) ((IDisposable)_groupBox.Controls[i]).Dispose();
								}
							}
						}
						_groupBox.Dispose();
						_groupBox = null;
					}


					if (_lblArray != null)
					{
						_lblArray.Clear();
						_lblArray = null;
					}

					if (_picBoxArray != null)
					{
						_picBoxArray.Clear();
						_picBoxArray = null;
					}


					// Only clears references; the controls were disposed through the group box
					// above.
					_lblOpenGun = null;
					_lblCloseGun = null;
					_lblServCalibrate = null;
					_lblWeld = null;
					_lblCalibrate = null;
					_lblForceCalibrate = null;
					_lblSetForce = null;
					_lblAddGunName = null;


					_btnOpenGun = null;
					_btnCloseGun = null;
					_btnServCalibrate = null;
					_btnWeld = null;
					_btnCalibrate = null;
					_btnForceCalibrate = null;
					_btnSetForce = null;
					_btnAddGunName = null;

					this._spotSystem = null;
					this._tpsRm = null;
				}

				// Base disposal runs last, after the panel's own resources are released.
				base.Dispose (disposing);
			}
		}

	}
}
