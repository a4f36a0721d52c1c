/*
 * Builds a manual-actions page of six picture buttons, each with a label, and starts a named
 * spot-gun service routine in the selected task when one is clicked. InitializeComponent creates
 * and places the controls. ShiftModeAppearance then reads the shared
 * SpotViewManualAction.AutoAppearance flag and either enables every button with its enabled images
 * or disables and greys them all. ManualActionClicked creates one ServiceRoutine on first use,
 * keeps it, and maps the sender to a routine name. Dispose unhooks the click handlers, disposes
 * the group box children and drops every reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;



namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Manual actions page for a pneumatic spot welding gun
	/// </summary>
	internal class PneumaticGunPanel : TpsControl
	{

		#region Data members
		//***********************************************************************
		// Data members
		//***********************************************************************

		//the spot system
		SpotSystem _spotSystem;

		/// <summary>
		/// Supplies every caption, message text and button image; all sizes below come from its
		/// images.
		/// </summary>
		TpsResourceManager _tpsRm;

		TpsCtrlGroupBox _groupBox;
		/// <summary>
		/// Created lazily on the first click and disposed only in Dispose.
		/// </summary>
		ServiceRoutine _spotServiceRoutine;

		TpsCtrlPicButtonEx _btnOpenGun;
		TpsCtrlPicButtonEx _btnCloseGun;
		TpsCtrlPicButtonEx _btnWeld;
		TpsCtrlPicButtonEx _btnSetForce;
		TpsCtrlPicButtonEx _btnOpenHilift;
		TpsCtrlPicButtonEx _btnCloseHilift;

		TpsLabel _lblOpenGun;
		TpsLabel _lblCloseGun;
		TpsLabel _lblWeld;
		TpsLabel _lblSetForce;
		TpsLabel _lblOpenHilift;
		TpsLabel _lblCloseHilift;

		/// <summary>
		/// Index-paired with _lblArray: entry i of each list forms one button and label cell in the
		/// layout grid.
		/// </summary>
		ArrayList _picBoxArray;
		ArrayList _lblArray;

		/// <summary>
		/// Replaced from SpotViewManualAction.SelectedTask on every click, so the constructor value
		/// is never used to start a routine.
		/// </summary>
		string _selectedTask;
		/// <summary>
		/// Cached copy of SpotViewManualAction.AutoAppearance, refreshed only when
		/// ShiftModeAppearance runs.
		/// </summary>
		bool _manualMode;
		#endregion Data members


		#region Properties
		//***********************************************************************
		// Properties
		//***********************************************************************

		bool ManualMode
		{
			get { return _manualMode; }
		}
		Color TextColor
		{
			// Black in manual mode, gray otherwise; applied to every label so captions match the
			// button state.
			get { return ManualMode == true ? Color.Black : Color.Gray; }
		}
		#endregion Properties


		#region Methods
		//***********************************************************************
		// Methods
		//***********************************************************************

		/// <summary>
		/// Constructor
		/// </summary>
		public PneumaticGunPanel(SpotSystem spotSys,
								 TpsResourceManager manager, string selectedTask)
		{
			_spotSystem = spotSys;
			_tpsRm = manager;
			_spotServiceRoutine = null;
			// InitializeComponent must run first, because ShiftModeAppearance sets images and
			// colours on the buttons and labels it creates.
			InitializeComponent();
			ShiftModeAppearance();
			_selectedTask = selectedTask;
		}


		/// <summary>
		/// Places the paired lists in two columns, left to right and then down: column is i % 2 and
		/// row is i / 2. For a 48 by 48 button, the label is 48 + 85 = 133 wide. Item 3 then sits
		/// at x = 20 + 48 + 133 + 10 = 211 and y = 20 + 1 * (48 + 22) = 90. Its label is 5 px to
		/// the right of the button and 48/2 - 20/2 = 14 px lower, which centres it vertically.
		/// </summary>
		private void InitializeComponent()
		{
			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Text = _tpsRm.GetString("SPOTMAN_TXT_COMMACT");
			_groupBox.Size = new Size(410, 225);

			_btnWeld = new TpsCtrlPicButtonEx();
			_btnSetForce = new TpsCtrlPicButtonEx();
			_btnCloseGun = new TpsCtrlPicButtonEx();
			_btnOpenGun = new TpsCtrlPicButtonEx();
			_btnCloseHilift = new TpsCtrlPicButtonEx();
			_btnOpenHilift = new TpsCtrlPicButtonEx();
			
			_lblWeld = new TpsLabel();
			_lblSetForce = new TpsLabel();
			_lblCloseGun = new TpsLabel();
			_lblOpenGun = new TpsLabel();
			_lblCloseHilift = new TpsLabel();
			_lblOpenHilift = new TpsLabel();

			_groupBox.Controls.Add( _btnWeld);
			_groupBox.Controls.Add(_btnSetForce);
			_groupBox.Controls.Add(_btnCloseGun);
			_groupBox.Controls.Add(_btnOpenGun);
			_groupBox.Controls.Add(_btnCloseHilift);
			_groupBox.Controls.Add(_btnOpenHilift);
			_groupBox.Controls.Add(_lblWeld);
			_groupBox.Controls.Add(_lblSetForce);
			_groupBox.Controls.Add(_lblCloseGun);
			_groupBox.Controls.Add(_lblOpenGun);
			_groupBox.Controls.Add(_lblCloseHilift);
			_groupBox.Controls.Add(_lblOpenHilift);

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

			_picBoxArray.Add(_btnCloseHilift);
			_lblArray.Add(_lblCloseHilift);
			
			_picBoxArray.Add(_btnOpenHilift);
			_lblArray.Add(_lblOpenHilift);


			_btnWeld.Size = _tpsRm.GetImage("spotPerformWeldEnabled48down.gif").Size;
			_btnWeld.Click += new EventHandler(ManualActionClicked);

			_lblWeld.Font = TpsFont.Font10b;
			_lblWeld.Size = new Size(_tpsRm.GetImage("spotPerformWeldEnabled48up.gif").Size.Width + 85, 20);
			_lblWeld.Text = _tpsRm.GetString("SPOTMAN_TXT_WELDSPOT");
			_lblWeld.TextAlignment = System.Drawing.ContentAlignment.TopLeft;


			_btnSetForce.Size = _tpsRm.GetImage("spotSetForceEnabled48down.gif").Size;
			_btnSetForce.Click += new EventHandler(ManualActionClicked);

			_lblSetForce.Font = TpsFont.Font10b;
			_lblSetForce.Size = new Size(_tpsRm.GetImage("spotSetForceEnabled48up.gif").Size.Width + 85, 20);
			_lblSetForce.Text = _tpsRm.GetString("SPOTMAN_TXT_SETFORCE");
			_lblSetForce.TextAlignment = System.Drawing.ContentAlignment.TopLeft;


			_btnCloseGun.Size = _tpsRm.GetImage("spotGunClosedEnabled48down.gif").Size;
			_btnCloseGun.Click += new EventHandler(ManualActionClicked);

			_lblCloseGun.Font = TpsFont.Font10b;
			_lblCloseGun.Size = new Size(_tpsRm.GetImage("spotGunClosedEnabled48up.gif").Size.Width + 85, 20);
			_lblCloseGun.Text = _tpsRm.GetString("SPOTMAN_COMMON_TXT_CLOSEGUN");
			_lblCloseGun.TextAlignment = System.Drawing.ContentAlignment.TopLeft;


			_btnOpenGun.Size = _tpsRm.GetImage("spotGunOpenEnabled48down.gif").Size;
			_btnOpenGun.Click += new EventHandler(ManualActionClicked);

			_lblOpenGun.Font = TpsFont.Font10b;
			_lblOpenGun.Size = new Size(_tpsRm.GetImage("spotGunOpenEnabled48up.gif").Size.Width + 85, 20);
			_lblOpenGun.Text = _tpsRm.GetString("SPOTMAN_COMMON_TXT_OPENGUN");
			_lblOpenGun.TextAlignment = System.Drawing.ContentAlignment.TopLeft;


			_btnCloseHilift.Size = _tpsRm.GetImage("spotCloseHiliftEnabled48down.gif").Size;
			_btnCloseHilift.Click += new EventHandler(ManualActionClicked);

			_lblCloseHilift.Font = TpsFont.Font10b;
			_lblCloseHilift.Size = new Size(_tpsRm.GetImage("spotCloseHiliftEnabled48up.gif").Size.Width + 85, 20);
			_lblCloseHilift.Text = _tpsRm.GetString("SPOTMAN_TXT_CLOSEHILIFT");
			_lblCloseHilift.TextAlignment = System.Drawing.ContentAlignment.TopLeft;


			_btnOpenHilift.Size = _tpsRm.GetImage("spotOpenHiliftEnabled48down.gif").Size;
			_btnOpenHilift.Click += new EventHandler(ManualActionClicked);

			_lblOpenHilift.Font = TpsFont.Font10b;
			_lblOpenHilift.Size = new Size(_tpsRm.GetImage("spotOpenHiliftEnabled48up.gif").Size.Width + 85, 20);
			_lblOpenHilift.Text = _tpsRm.GetString("SPOTMAN_TXT_OPENHILIFT");
			_lblOpenHilift.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

			for (int i = 0; i <= _picBoxArray.Count - 1; i++)
			{
				Control btn = (Control)_picBoxArray[i];
				Control lbl = (Control)_lblArray[i];

				int count_X = 20 + (i % 2) * (btn.Size.Width
					+ lbl.Size.Width + 10);
				int count_Y = 20 + ((i - (i % 2)) / 2) * (btn.Size.Height + 22);
				int incr_X  = 5 + btn.Size.Width;
				int incr_Y = btn.Size.Height / 2 - lbl.Size.Height / 2;

				btn.Location = new Point(count_X, count_Y);
				lbl.Location = new Point(btn.Location.X + incr_X,
					btn.Location.Y + incr_Y);
			}

			Size = new Size(410, 225);
			Controls.Add(_groupBox);
		} 
		    


		/// <summary>
		/// Call again whenever the mode changes; each button and label is updated from the same
		/// cached flag.
		/// </summary>
		internal void ShiftModeAppearance()
		{
			try
			{
				// Cached before use so every control below sees the same value during this pass.
				_manualMode = SpotViewManualAction.AutoAppearance;

				_btnWeld.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnWeld.UpImage = _tpsRm.GetImage("spotPerformWeldEnabled48up.gif");
					_btnWeld.DownImage = _tpsRm.GetImage("spotPerformWeldEnabled48down.gif");
				}
				else
				{
					_btnWeld.UpImage = _tpsRm.GetImage("spotPerformWeldDisabled48.gif");
					// A disabled button shows one image for both up and down, so pressing it gives
					// no visual change.
					_btnWeld.DownImage = _btnWeld.UpImage;
				}

				_lblWeld.ForeColor = TextColor;


				_btnSetForce.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnSetForce.UpImage = _tpsRm.GetImage("spotSetForceEnabled48up.gif");
					_btnSetForce.DownImage = _tpsRm.GetImage("spotSetForceEnabled48down.gif");
				}
				else
				{
					_btnSetForce.UpImage = _tpsRm.GetImage("spotSetForceDisabled48.gif");
					_btnSetForce.DownImage = _btnSetForce.UpImage;
				}

				_lblSetForce.ForeColor = TextColor;


				_btnCloseGun.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnCloseGun.UpImage = _tpsRm.GetImage("spotGunClosedEnabled48up.gif");
					_btnCloseGun.DownImage = _tpsRm.GetImage("spotGunClosedEnabled48down.gif");
				}
				else
				{
					_btnCloseGun.UpImage = _tpsRm.GetImage("spotGunClosedDisabled48.gif");
					_btnCloseGun.DownImage = _btnCloseGun.UpImage;
				}

				_lblCloseGun.ForeColor = TextColor;


				_btnOpenGun.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnOpenGun.UpImage = _tpsRm.GetImage("spotGunOpenEnabled48up.gif");
					_btnOpenGun.DownImage = _tpsRm.GetImage("spotGunOpenEnabled48down.gif");
				}
				else
				{
					_btnOpenGun.UpImage = _tpsRm.GetImage("spotGunOpenDisabled48.gif");
					_btnOpenGun.DownImage = _btnOpenGun.UpImage;
				}

				_lblOpenGun.ForeColor = TextColor;


				_btnCloseHilift.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnCloseHilift.UpImage = _tpsRm.GetImage("spotCloseHiliftEnabled48up.gif");
					_btnCloseHilift.DownImage = _tpsRm.GetImage("spotCloseHiliftEnabled48down.gif");
				}
				else
				{
					_btnCloseHilift.UpImage = _tpsRm.GetImage("spotCloseHiliftDisabled48.gif");
					_btnCloseHilift.DownImage = _btnCloseHilift.UpImage;
				}

				_lblCloseHilift.ForeColor = TextColor;


				_btnOpenHilift.Enabled = ManualMode;

				if (ManualMode)
				{
					_btnOpenHilift.UpImage = _tpsRm.GetImage("spotOpenHiliftEnabled48up.gif");
					_btnOpenHilift.DownImage = _tpsRm.GetImage("spotOpenHiliftEnabled48down.gif");
				}
				else
				{
					_btnOpenHilift.UpImage = _tpsRm.GetImage("spotOpenHiliftDisabled48.gif");
					_btnOpenHilift.DownImage = _btnOpenHilift.UpImage;
				}

				_lblOpenHilift.ForeColor = TextColor;

				// Forces an immediate repaint so the new images and colours show at once.
				this.Refresh();
			}
			catch (Exception ex)
			{
				string s = ex.Message;

				// The error box is owned by the panel's grandparent control.
				GTPUMessageBox.Show(Parent.Parent, null, _tpsRm.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
					_tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}	


		/// <summary>
		/// Shared handler for all six buttons; the sender identity chooses which routine name is
		/// started.
		/// </summary>
		private void ManualActionClicked(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Reads the current task at click time, so a task change after construction is
				// honoured.
				_selectedTask = SpotViewManualAction.SelectedTask;

				// The routine lives until the panel is disposed, so an open regain prompt can
				// still start it again with the chosen regain mode.
				if (_spotServiceRoutine == null)
				{
					_spotServiceRoutine = new ServiceRoutine(_tpsRm);
				}

				if (_spotServiceRoutine != null)
				{
					if (sender == _btnWeld)
					{
						// Each button maps to exactly one routine name; a sender matching no
						// button starts nothing.
						_spotServiceRoutine.Start(_selectedTask, "ManSpot");
						// The return still passes through finally, which restores the cursor.
						return;
					}
					else if (sender == _btnSetForce)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManSetForce");
						return;
					}
					else if (sender == _btnCloseGun)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManCloseGun");
						return;
					}
					else if (sender == _btnOpenGun)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManOpenGun");
						return;
					}
					else if (sender == _btnOpenHilift)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManOpenHLift");
						return;
					}
					else if (sender == _btnCloseHilift)
					{
						_spotServiceRoutine.Start(_selectedTask, "ManCloseHLift");
						return;
					}
				}
			}
			catch (Exception ex)
			{
				string warningTitle = String.Empty;
				warningTitle = _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED");

				// Shows the full exception text inside the localized message, with the panel as
				// owner.
				GTPUMessageBox.Show(this, null, String.Format(_tpsRm.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
					warningTitle, MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				// Runs on every path, including the early returns, so the wait cursor never stays
				// on.
				Cursor.Current = Cursors.Default;
			}
		}


		protected override void Dispose(bool disposing)
		{
			// The IsDisposed guard turns a second Dispose call into a no-op.
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					// The routine is disposed before the controls so nothing started from this
					// panel outlives it.
					if (_spotServiceRoutine != null)
					{
						_spotServiceRoutine.Dispose();
						_spotServiceRoutine = null;
					}

					if (_picBoxArray != null)
					{
						// Handlers are removed through the list because the button fields are
						// still set at this point.
						for (int i = 0; i < _picBoxArray.Count; i++)
						{
							((TpsCtrlPicButtonEx)_picBoxArray[i]).Click -=
								new System.EventHandler(ManualActionClicked);
						}
					}

					if (_groupBox != null)
					{
						// Disposes every child of the group box, which covers all six buttons and
						// labels.
						for (int i = 0; i < _groupBox.Controls.Count; i++)
						{
							if (_groupBox.Controls[i] != null &&
								_groupBox.Controls[i] != null)
							{
								(_groupBox.Controls[i]).Dispose();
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

					_lblOpenGun = null;
					_lblCloseGun = null;
					_lblOpenHilift = null;
					_lblWeld = null;
					_lblSetForce = null;
					_lblCloseHilift = null;

					_btnWeld = null;
					_btnSetForce = null;
					_btnCloseGun = null;
					_btnOpenGun = null;
					_btnOpenHilift = null;
					_btnCloseHilift = null;

					// Only the reference is dropped; the spot system and resource manager are
					// passed in by the caller and not disposed here.
					_spotSystem = null;
					_tpsRm = null;
				}

				base.Dispose(disposing);
			}
		}
		#endregion Methods
	}
}
