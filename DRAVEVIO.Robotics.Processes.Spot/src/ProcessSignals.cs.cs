/*
 * Shows six digital status signals for up to two active guns, each signal as an icon with a label,
 * in two rows inside one group box. The constructor builds the first row, adds a second row that
 * is hidden unless at least two guns are active, lays both rows out, and does a first refresh.
 * UpdateStatusValues reads the active gun numbers from SpotViewStatus, resolves them to Equipment
 * objects of the SpotSystem and subscribes them. It also raises per-gun changed flags, which
 * UpdateGui later consumes. Single signal changes arrive through UpdateGuiWhenStatusSignalChange
 * and go straight to UpdateGunValue, which finds the target icon by name suffix and swaps its
 * image through AddImage.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	#region Using directives
	using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
	using DRAVEVIO.Robotics.Tps.Controls;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;
	#endregion

	/// <summary>
	/// This class displays equipment signals in a picture box
	/// </summary>
	internal class ProcessSignals : TpsControl
	{
		#region - Private Members -
		/// <summary>
		/// Source of the Equipments list that gun numbers are matched against in
		/// UpdateStatusValues.
		/// </summary>
		private SpotSystem _spotSystem;
		/// <summary>
		/// Supplies the group box caption, the message box texts and the three icon images (0, 1
		/// and error).
		/// </summary>
		private TpsResourceManager _tpsRm;

		/// <summary>
		/// Nominal icon width, used only to work out horizontal spacing; the actual positions use
		/// each picture box's real width.
		/// </summary>
		private const int _iconWidth = 33;
		/// <summary>
		/// Left and right margin inside the group box; it is subtracted twice from the width when
		/// spacing is computed.
		/// </summary>
		private const int side_space = 12;
		/// <summary>
		/// Gun numbers currently shown in the first and second row; -1 means no gun, so any real
		/// gun number counts as a change.
		/// </summary>
		private int _eq1No = -1, _eq2No = -1;
		private TpsCtrlGroupBox _groupBox;

		private PictureBox _imageAirOk;
		private PictureBox _imageFlow1;
		private PictureBox _imageFlow2;
		private PictureBox _imageTempOk;
		private PictureBox _imageTimerReady;
		private PictureBox _imageWeldCont;
		private TpsLabel _lblAirOk;
		private TpsLabel _lblFlow1;
		private TpsLabel _lblFlow2;
		private TpsLabel _lblTempOk;
		private TpsLabel _lblTimerReady;
		private TpsLabel _lblWeldCont;
		private PictureBox _imageAirOk_2;
		private PictureBox _imageFlow1_2;
		private PictureBox _imageFlow2_2;
		private PictureBox _imageTempOk_2;
		private PictureBox _imageTimerReady_2;
		private PictureBox _imageWeldCont_2;
		private TpsLabel _lblAirOk_2;
		private TpsLabel _lblFlow1_2;
		private TpsLabel _lblFlow2_2;
		private TpsLabel _lblTempOk_2;
		private TpsLabel _lblTimerReady_2;
		private TpsLabel _lblWeldCont_2;
		/// <summary>
		/// Resolved equipment for each row; null when there is no active gun for that row.
		/// </summary>
		private Equipment _eq1, _eq2;
		/// <summary>
		/// Set by UpdateStatusValues when a row's gun number changes, and cleared by UpdateGui once
		/// that row has been redrawn.
		/// </summary>
		private bool _eq1Changed = false, _eq2Changed = false;
		/// <summary>
		/// Parallel to _lblArray: the entry at index i is drawn with the label at the same index,
		/// indices 0-5 belong to the first gun and 6-11 to the second.
		/// </summary>
		private ArrayList _picBoxArray;
		private ArrayList _lblArray;
		/// <summary>
		/// Gap between icons, computed in ArrangeSignals.
		/// </summary>
		private int _xSpacing;
		/// <summary>
		/// Top of the row being placed; ArrangeSignals changes it to 71 for the second row.
		/// </summary>
		private int _ySpacing = 18;
		/// <summary>
		/// Whether the second row is currently visible; UpdateSignalVisibility compares against it
		/// so that it only toggles on a real change.
		/// </summary>
		private bool _multiGun = false;
		#endregion

		#region - Constructors/Destructors -
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="spotSys">The process class</param>
		/// <param name="manager">The resource manager</param>
		public ProcessSignals(SpotSystem spotSys, TpsResourceManager manager)
		{
			_spotSystem = spotSys;
			_tpsRm = manager;
			// Two or more active guns at construction means the second row starts out visible.
			_multiGun = SpotViewStatus.NumOfActiveGuns.Count >= 2 ? true : false;
			// The order matters: InitializeSecondGun copies font, size and image from the
			// first-row controls and adds to _groupBox, so InitializeComponent must run first.
			// ArrangeSignals then needs all twelve entries in the arrays, and UpdateSignals fills
			// in the live values.
			InitializeComponent();

			InitializeSecondGun();
			ArrangeSignals();
			UpdateSignals();
		}
		#endregion

		#region - Methods -

		#region GUI related

		#region InitializeComponent
		/// <summary>
		/// This function is used to initialize the process signal group box
		/// </summary>
		private void InitializeComponent()
		{
			//
			// _groupBox
			//
			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Text = _tpsRm.GetString("SPOTSTAT_TXT_PROCESSSIG");
			_groupBox.Size = new Size(636, 135);
			_picBoxArray = new ArrayList();
			_lblArray = new ArrayList();

			//
			// _imageAirOk
			//
			_imageAirOk = new PictureBox();
			_lblAirOk = new TpsLabel();
			_imageFlow1 = new PictureBox();
			_lblFlow1 = new TpsLabel();
			_imageFlow2 = new PictureBox();
			_lblFlow2 = new TpsLabel();
			_imageTempOk = new PictureBox();
			_lblTempOk = new TpsLabel();
			_imageTimerReady = new PictureBox();
			_lblTimerReady = new TpsLabel();
			_imageWeldCont = new PictureBox();
			_lblWeldCont = new TpsLabel();

			_groupBox.Controls.AddRange(new Control[] {
				this._imageAirOk,
				this._imageFlow1,
				this._imageFlow2,
				this._imageTempOk,
				this._imageTimerReady,
				this._imageWeldCont,
				this._lblAirOk,
				this._lblFlow1,
				this._lblFlow2,
				this._lblTempOk,
				this._lblTimerReady,
				this._lblWeldCont});

			this._lblAirOk.Font = TpsFont.Font8b;
			this._lblAirOk.ForeColor = Color.Black;
			this._lblAirOk.Size = new System.Drawing.Size((_groupBox.Size.Width - 24) / 6 - 1, 20);
			this._lblAirOk.TextAlignment = System.Drawing.ContentAlignment.TopCenter;

			this._imageAirOk.Size = _tpsRm.GetImage("SWdigital_0.gif").Size;
			this._imageAirOk.Image = _tpsRm.GetImage("SWdigital_0.gif");
			//
			// _imageFlow1
			//
			this._lblFlow1.Font = this._lblAirOk.Font;
			this._lblFlow1.ForeColor = this._lblAirOk.ForeColor;
			this._lblFlow1.Size = this._lblAirOk.Size;
			this._lblFlow1.TextAlignment = this._lblAirOk.TextAlignment;

			this._imageFlow1.Size = this._imageAirOk.Size;
			this._imageFlow1.Image = this._imageAirOk.Image;
			//
			// _imageFlow2
			//
			this._lblFlow2.Font = this._lblAirOk.Font;
			this._lblFlow2.ForeColor = this._lblAirOk.ForeColor;
			this._lblFlow2.Size = this._lblAirOk.Size;
			this._lblFlow2.TextAlignment = this._lblAirOk.TextAlignment;

			this._imageFlow2.Size = this._imageAirOk.Size;
			this._imageFlow2.Image = this._imageAirOk.Image;
			//
			// _imageTempOk
			//
			this._lblTempOk.Font = this._lblAirOk.Font;
			this._lblTempOk.ForeColor = this._lblAirOk.ForeColor;
			this._lblTempOk.Size = this._lblAirOk.Size;
			this._lblTempOk.TextAlignment = this._lblAirOk.TextAlignment;

			this._imageTempOk.Size = this._imageAirOk.Size;
			this._imageTempOk.Image = this._imageAirOk.Image;
			//
			// _imageTimerReady
			//
			this._lblTimerReady.Font = this._lblAirOk.Font;
			this._lblTimerReady.ForeColor = this._lblAirOk.ForeColor;
			this._lblTimerReady.Size = this._lblAirOk.Size;
			this._lblTimerReady.TextAlignment = this._lblAirOk.TextAlignment;

			this._imageTimerReady.Size = this._imageAirOk.Size;
			this._imageTimerReady.Image = this._imageAirOk.Image;
			//
			// _imageWeldCont
			//
			this._lblWeldCont.Font = this._lblAirOk.Font;
			this._lblWeldCont.ForeColor = this._lblAirOk.ForeColor;
			this._lblWeldCont.Size = this._lblAirOk.Size;
			this._lblWeldCont.TextAlignment = this._lblAirOk.TextAlignment;


			this._imageWeldCont.Size = this._imageAirOk.Size;
			this._imageWeldCont.Image = this._imageAirOk.Image;

			_picBoxArray.Add(this._imageAirOk);
			_lblArray.Add(this._lblAirOk);
			_picBoxArray.Add(this._imageFlow1);
			_lblArray.Add(this._lblFlow1);
			_picBoxArray.Add(this._imageFlow2);
			_lblArray.Add(this._lblFlow2);
			_picBoxArray.Add(this._imageTempOk);
			_lblArray.Add(this._lblTempOk);
			_picBoxArray.Add(this._imageTimerReady);
			_lblArray.Add(this._lblTimerReady);
			_picBoxArray.Add(this._imageWeldCont);
			_lblArray.Add(this._lblWeldCont);

			this.Size = new Size(636, 135);
			this.Controls.AddRange(new Control[] { this._groupBox });
		}
		#endregion

		#region ArrangeSignals
		/// <summary>
		/// This function is used to arrange and place the signals on the workspace
		/// </summary>
		private void ArrangeSignals()
		{
			try
			{
				// With 12 boxes the first branch is taken. For a 636-wide box: 636 - 33*6 - 12*2 =
				// 414, and 414 / 6 gives 69 pixels of spacing.
				int totXSpacing = 0;
				if (_picBoxArray.Count > 6)
				{
					totXSpacing = _groupBox.Width - _iconWidth * 6 - side_space * 2;
					_xSpacing = totXSpacing / 6;
				}
				else
				{
					// Fallback for six or fewer boxes; it spreads the boxes across the width by
					// their count.
					totXSpacing = _groupBox.Width - _iconWidth * _picBoxArray.Count - side_space * 2;
					_xSpacing = (int)totXSpacing / _picBoxArray.Count;
				}

				for (int i = 0; i <= _picBoxArray.Count - 1; i++)
				{
					int second = 0;
					// Boxes from index 6 on form the second row: they move down to y 71 and reuse
					// column positions 0-5.
					if (i >= 6)
					{
						_ySpacing = 71;
						second = 6;
					}

					PictureBox currBox = (PictureBox)_picBoxArray[i];
					TpsLabel currLbl = (TpsLabel)_lblArray[i];
					// Column x = margin + half a gap + column * (gap + box width). With 33-pixel
					// icons and a gap of 69, index 0 sits at 46 and index 7 at 148 in the lower
					// row.
					currBox.Location = new Point(side_space + (int)(_xSpacing / 2) + (i - second) * (_xSpacing + currBox.Size.Width), _ySpacing);
					// Centres the label horizontally under its icon, one pixel below the icon's
					// bottom edge.
					currLbl.Location = new Point(currBox.Location.X + currBox.Size.Width / 2 - currLbl.Size.Width / 2, currBox.Location.Y + currBox.Size.Height + 1);
				}
			}
			catch (Exception)
			{
				// Any layout failure is reported to the user rather than thrown out of the
				// constructor.
				GTPUMessageBox.Show(this, null, _tpsRm.GetString("SPOT_MSGBOX_TXT_ARRANGESIGNALS"), _tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}
		#endregion

		/// <summary>
		/// Builds the second gun's row as copies of the first row's controls, visible only when
		/// _multiGun was set in the constructor, and appends them to the arrays after the first six
		/// entries.
		/// </summary>
		private void InitializeSecondGun()
		{
			//
			// _imageAirOk
			//
			_imageAirOk_2 = new PictureBox();
			_lblAirOk_2 = new TpsLabel();
			_imageFlow1_2 = new PictureBox();
			_lblFlow1_2 = new TpsLabel();
			_imageFlow2_2 = new PictureBox();
			_lblFlow2_2 = new TpsLabel();
			_imageTempOk_2 = new PictureBox();
			_lblTempOk_2 = new TpsLabel();
			_imageTimerReady_2 = new PictureBox();
			_lblTimerReady_2 = new TpsLabel();
			_imageWeldCont_2 = new PictureBox();
			_lblWeldCont_2 = new TpsLabel();

			// The controls go into the same group box as the first row; only ArrangeSignals
			// separates them vertically.
			_groupBox.Controls.AddRange(new Control[] {
				this._imageAirOk_2,
				this._imageFlow1_2,
				this._imageFlow2_2,
				this._imageTempOk_2,
				this._imageTimerReady_2,
				this._imageWeldCont_2,
				this._lblAirOk_2,
				this._lblFlow1_2,
				this._lblFlow2_2,
				this._lblTempOk_2,
				this._lblTimerReady_2,
				this._lblWeldCont_2});

			// All styling comes from _lblAirOk, which InitializeComponent must already have set
			// up.
			this._lblAirOk_2.Font = _lblAirOk.Font;
			this._lblAirOk_2.ForeColor = _lblAirOk.ForeColor;
			this._lblAirOk_2.Size = this._lblAirOk.Size;
			this._lblAirOk_2.TextAlignment = _lblAirOk.TextAlignment;
			// Every second-row control starts visible or hidden according to _multiGun;
			// UpdateSignalVisibility toggles the same twelve controls later.
			this._lblAirOk_2.Visible = _multiGun;

			this._imageAirOk_2.Size = _imageAirOk.Size;
			this._imageAirOk_2.Image = _imageAirOk.Image;
			this._imageAirOk_2.Visible = _multiGun;
			//
			// _imageFlow1
			//
			this._lblFlow1_2.Font = _lblAirOk.Font;
			this._lblFlow1_2.ForeColor = _lblAirOk.ForeColor;
			this._lblFlow1_2.Size = _lblAirOk.Size;
			this._lblFlow1_2.TextAlignment = _lblAirOk.TextAlignment;
			this._lblFlow1_2.Visible = _multiGun;

			this._imageFlow1_2.Size = _imageAirOk.Size;
			this._imageFlow1_2.Image = _imageAirOk.Image;
			this._imageFlow1_2.Visible = _multiGun;
			//
			// _imageFlow2
			//
			this._lblFlow2_2.Font = _lblAirOk.Font;
			this._lblFlow2_2.ForeColor = _lblAirOk.ForeColor;
			this._lblFlow2_2.Size = _lblAirOk.Size;
			this._lblFlow2_2.TextAlignment = _lblAirOk.TextAlignment;
			this._lblFlow2_2.Visible = _multiGun;

			this._imageFlow2_2.Size = _imageAirOk.Size;
			this._imageFlow2_2.Image = _imageAirOk.Image;
			this._imageFlow2_2.Visible = _multiGun;
			//
			// _imageTempOk
			//
			this._lblTempOk_2.Font = _lblAirOk.Font;
			this._lblTempOk_2.ForeColor = _lblAirOk.ForeColor;
			this._lblTempOk_2.Size = _lblAirOk.Size;
			this._lblTempOk_2.TextAlignment = _lblAirOk.TextAlignment;
			this._lblTempOk_2.Visible = _multiGun;

			this._imageTempOk_2.Size = _imageAirOk.Size;
			this._imageTempOk_2.Image = _imageAirOk.Image;
			this._imageTempOk_2.Visible = _multiGun;
			//
			// _imageTimerReady
			//
			this._lblTimerReady_2.Font = _lblAirOk.Font;
			this._lblTimerReady_2.ForeColor = _lblAirOk.ForeColor;
			this._lblTimerReady_2.Size = _lblAirOk.Size;
			this._lblTimerReady_2.TextAlignment = _lblAirOk.TextAlignment;
			this._lblTimerReady_2.Visible = _multiGun;

			this._imageTimerReady_2.Size = _imageAirOk.Size;
			this._imageTimerReady_2.Image = _imageAirOk.Image;
			this._imageTimerReady_2.Visible = _multiGun;
			//
			// _imageWeldCont
			//
			this._lblWeldCont_2.Font = _lblAirOk.Font;
			this._lblWeldCont_2.ForeColor = _lblAirOk.ForeColor;
			this._lblWeldCont_2.Size = _lblAirOk.Size;
			this._lblWeldCont_2.TextAlignment = _lblAirOk.TextAlignment;
			this._lblWeldCont_2.Visible = _multiGun;


			this._imageWeldCont_2.Size = _imageAirOk.Size;
			this._imageWeldCont_2.Image = _imageAirOk.Image;
			this._imageWeldCont_2.Visible = _multiGun;

			// Adding in the same order as InitializeComponent keeps index i and i+6 in the same
			// column for both guns.
			_picBoxArray.Add(this._imageAirOk_2);
			_lblArray.Add(this._lblAirOk_2);
			_picBoxArray.Add(this._imageFlow1_2);
			_lblArray.Add(this._lblFlow1_2);
			_picBoxArray.Add(this._imageFlow2_2);
			_lblArray.Add(this._lblFlow2_2);
			_picBoxArray.Add(this._imageTempOk_2);
			_lblArray.Add(this._lblTempOk_2);
			_picBoxArray.Add(this._imageTimerReady_2);
			_lblArray.Add(this._lblTimerReady_2);
			_picBoxArray.Add(this._imageWeldCont_2);
			_lblArray.Add(this._lblWeldCont_2);
		}
		#endregion

		#region update GUI related

		#region AddImage
		/// <summary>
		/// This function handles the adding of the image according to the current value and signal quality.
		/// </summary>
		/// <param name="newVal">The new value of the position</param>
		/// <param name="pic">The picturebox</param>
		/// <param name="sigQ">The signal quality</param>
		private void AddImage(float newVal, PictureBox pic, SignalQuality sigQ)
		{
			// The last value drawn is cached in pic.Tag, so repeated updates with the same value
			// do no work.
			try
			{
				// Tag holds the float boxed as an object, so the comparison is done on string
				// forms; a null Tag means nothing has been drawn yet.
				if (pic.Tag == null || pic.Tag.ToString() != newVal.ToString())
				{
					pic.Tag = newVal;
					// Value 1 with good quality shows the "1" icon and value 0 with good quality
					// shows the "0" icon. Any non-good quality shows the error icon whatever the
					// value. Any other value with good quality updates Tag but leaves the image
					// unchanged.
					if (newVal == 1 && sigQ == SignalQuality.Good)
					{
						pic.Image = _tpsRm.GetImage("SWdigital_1.gif");
					}
					else if (newVal == 0 && sigQ == SignalQuality.Good)
					{
						pic.Image = _tpsRm.GetImage("SWdigital_0.gif");
					}
					else if (sigQ != SignalQuality.Good)
					{
						pic.Image = _tpsRm.GetImage("SWdigital_error.gif");
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions propagate to the caller.
				throw ex;
			}
		}
		#endregion

		#region UpdateStatusValue
		/// <summary>
		/// This function is used to update the status value of signal
		/// </summary>
		internal void UpdateStatusValue(StatusSignal s)
		{
			try
			{
				// Reads the value only if the signal does not already report an update, which
				// avoids a second read.
				if (!s.Updated)
					s.UpdateValue();
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		#endregion

		#region UpdateGui
		/// <summary>
		/// This function updates the status signal GUI with new values
		/// </summary>
		private void UpdateGui()
		{
			try
			{
				// A row is redrawn only when its gun has changed since the last redraw; the flag
				// is cleared before the signals are pushed.
				if (Eq1 != null && _eq1Changed)
				{
					_eq1Changed = false;
					foreach (StatusSignal s in Eq1.StatusSignals)
					{
						UpdateGunValue(s.RealName, s.DefaultName, s.Value, 1, s.SignalQuality);
					}
				}

				if (Eq2 != null && _eq2Changed)
				{
					_eq2Changed = false;
					foreach (StatusSignal s in Eq2.StatusSignals)
					{
						UpdateGunValue(s.RealName, s.DefaultName, s.Value, 2, s.SignalQuality);
					}
					// Showing the second row is tied to a second gun being redrawn.
					UpdateSignalVisibility(true);
				}
				else if (Eq2 == null)
				{
					// With no second gun the second row is hidden. If the second gun exists but
					// has not changed, visibility is left as it is.
					UpdateSignalVisibility(false);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region UpdateSignalVisibility
		/// <summary>
		/// This function updates the visibility of the signals if multiGun is true
		/// </summary>
		internal void UpdateSignalVisibility(bool multiGun)
		{
			try
			{
				// Toggling only on a change avoids setting Visible on twelve controls on every
				// refresh.
				if (_multiGun != multiGun)
				{
					_multiGun = multiGun;
					this._imageAirOk_2.Visible = multiGun;
					this._lblAirOk_2.Visible = multiGun;
					this._imageFlow1_2.Visible = multiGun;
					this._lblFlow1_2.Visible = multiGun;
					this._imageFlow2_2.Visible = multiGun;
					this._lblFlow2_2.Visible = multiGun;
					this._imageTempOk_2.Visible = multiGun;
					this._lblTempOk_2.Visible = multiGun;
					this._imageTimerReady_2.Visible = multiGun;
					this._lblTimerReady_2.Visible = multiGun;
					this._imageWeldCont_2.Visible = multiGun;
					this._lblWeldCont_2.Visible = multiGun;
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region UpdateGunValue
		/// <summary>
		/// This function updates the status signal GUI with new values
		/// </summary>
		/// <param name="realName">The real name after mapping</param>
		/// <param name="defaultName">The default name</param>
		/// <param name="newVal">The new value</param>
		/// <param name="choice">The chosen equipment</param>
		/// <param name="sigQ">The signal quality</param>
		internal void UpdateGunValue(string realName, string defaultName, float newVal, int choice, SignalQuality sigQ)
		{
			try
			{
				// Choice 1 targets the first row and any other value targets the second row.
				if (choice == 1)
				{
					// Signals are matched by the suffix of their default name, checked in this
					// order. A signal that matches none of the six suffixes is ignored. The
					// displayed label text comes from realName.
					if (defaultName.EndsWith("air_ok"))
					{
						AddImage(newVal, _imageAirOk, sigQ);
						SpotViewStatus.AddLabelText(_lblAirOk, realName);
					}
					else if (defaultName.EndsWith("flow1_ok"))
					{
						AddImage(newVal, _imageFlow1, sigQ);
						SpotViewStatus.AddLabelText(_lblFlow1, realName);
					}
					else if (defaultName.EndsWith("flow2_ok"))
					{
						AddImage(newVal, _imageFlow2, sigQ);
						SpotViewStatus.AddLabelText(_lblFlow2, realName);
					}
					else if (defaultName.EndsWith("temp_ok"))
					{
						AddImage(newVal, _imageTempOk, sigQ);
						SpotViewStatus.AddLabelText(_lblTempOk, realName);
					}
					else if (defaultName.EndsWith("timer_ready"))
					{
						AddImage(newVal, _imageTimerReady, sigQ);
						SpotViewStatus.AddLabelText(_lblTimerReady, realName);
					}
					else if (defaultName.EndsWith("weld_contact"))
					{
						AddImage(newVal, _imageWeldCont, sigQ);
						SpotViewStatus.AddLabelText(_lblWeldCont, realName);
					}
				}
				else
				{
					if (defaultName.EndsWith("air_ok"))
					{
						AddImage(newVal, _imageAirOk_2, sigQ);
						SpotViewStatus.AddLabelText(_lblAirOk_2, realName);
					}
					else if (defaultName.EndsWith("flow1_ok"))
					{
						AddImage(newVal, _imageFlow1_2, sigQ);
						SpotViewStatus.AddLabelText(_lblFlow1_2, realName);
					}
					else if (defaultName.EndsWith("flow2_ok"))
					{
						AddImage(newVal, _imageFlow2_2, sigQ);
						SpotViewStatus.AddLabelText(_lblFlow2_2, realName);
					}
					else if (defaultName.EndsWith("temp_ok"))
					{
						AddImage(newVal, _imageTempOk_2, sigQ);
						SpotViewStatus.AddLabelText(_lblTempOk_2, realName);
					}
					else if (defaultName.EndsWith("timer_ready"))
					{
						AddImage(newVal, _imageTimerReady_2, sigQ);
						SpotViewStatus.AddLabelText(_lblTimerReady_2, realName);
					}
					else if (defaultName.EndsWith("weld_contact"))
					{
						AddImage(newVal, _imageWeldCont_2, sigQ);
						SpotViewStatus.AddLabelText(_lblWeldCont_2, realName);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions propagate to the caller.
				throw ex;
			}
		}
		#endregion

		#endregion

		#region UpdateSignals
		/// <summary>
		/// This function is used to update status signals
		/// </summary>
		internal void UpdateSignals()
		{
			try
			{
				// Resetting the stored gun numbers to -1 makes UpdateStatusValues treat any active
				// gun as changed. Each refresh therefore re-resolves and re-subscribes the
				// equipment and redraws both rows.
				_eq1No = -1;
				_eq2No = -1;

				// Failures, including a non-numeric gun number, are swallowed here, so the display
				// keeps its previous state.
				UpdateStatusValues();

				UpdateGui();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region UpdateStatusValues
		/// <summary>
		/// This function is used to update status signal values
		/// </summary>
		internal void UpdateStatusValues()
		{
			try
			{
				// The first two entries of the active gun list give the gun numbers for rows 1 and
				// 2. For example, ["3", "5"] gives newEq1 = 3 and newEq2 = 5, and a list with one
				// entry leaves newEq2 at -1.
				ArrayList list = SpotViewStatus.NumOfActiveGuns;
				int newEq1 = -1;
				if (list.Count >= 1)
				{
					newEq1 = Convert.ToInt32(list[0].ToString());
				}

				// The changed flag is only set here, never cleared; UpdateGui clears it after
				// redrawing.
				if (newEq1 != _eq1No)
				{
					_eq1Changed = true;
					_eq1No = newEq1;
				}
				int newEq2 = -1;
				if (list.Count >= 2)
				{
					newEq2 = Convert.ToInt32(list[1].ToString());
				}

				if (newEq2 != _eq2No)
				{
					_eq2Changed = true;
					_eq2No = newEq2;
				}

				// Looks up the equipment whose GunNumber matches and subscribes its status
				// signals. If no equipment matches, _eq1 keeps its previous value.
				if (newEq1 != -1 && _eq1Changed)
				{
					foreach (Equipment eq in this._spotSystem.Equipments)
					{
						if (eq.GunNumber == newEq1)
						{
							this._eq1 = eq;

							this.Eq1.SubscribeStatusSignals();
							break;
						}
					}
				}
				else if ((_eq1Changed && newEq1 == -1) || newEq1 == -1)
				{
					this._eq1 = null;
				}

				// Same lookup and subscription for the second row's gun.
				if (newEq2 != -1 && _eq2Changed)
				{
					foreach (Equipment eq in this._spotSystem.Equipments)
					{
						if (eq.GunNumber == newEq2)
						{
							this._eq2 = eq;
							this.Eq2.SubscribeStatusSignals();
							break;
						}
					}
				}
				else if ((_eq2Changed && newEq2 == -1) || newEq2 == -1)
				{
					this._eq2 = null;
				}

				// After a gun change, reads the initial value of every signal not yet updated, so
				// that UpdateGui has current values to draw.
				if (this.Eq1 != null && _eq1Changed)
				{
					foreach (StatusSignal s in Eq1.StatusSignals)
					{
						if (!s.Updated)
							s.UpdateValue();
					}
				}

				if (this.Eq2 != null && _eq2Changed)
				{

					foreach (StatusSignal s in Eq2.StatusSignals)
					{
						if (!s.Updated)
							s.UpdateValue();
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions propagate to UpdateSignals, which swallows them.
				throw e;
			}
		}
		#endregion

		#region UpdateGuiWhenStatusSignalChange
		/// <summary>
		/// This function Updates the GUI when a status signal changes
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">The event parameters</param>
		internal void UpdateGuiWhenStatusSignalChange(object sender, DataEventArgs e)
		{
			try
			{
				// The sender must be a StatusSignal, and e.Value selects the row as in
				// UpdateGunValue. A failed cast or any other error is swallowed.
				StatusSignal s = (StatusSignal)sender;
				UpdateGunValue(s.RealName, s.DefaultName, s.Value, e.Value, s.SignalQuality);
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region UpdateGuiWhenGunChanged
		/// <summary>
		/// Updates the GUI when gun changes
		/// </summary>
		/// <param name="sender">The gun</param>
		/// <param name="e">The event parameters</param>
		internal void UpdateGuiWhenGunChanged(object sender, EventArgs e)
		{
			try
			{
				// Redraws only rows whose changed flag is set; otherwise this call has no visible
				// effect.
				UpdateGui();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#endregion

		#region - Properties -

		/// <summary>
		/// Gets the first equipment
		/// </summary>
		public Equipment Eq1
		{
			// Null when no first gun is active or before the first refresh.
			get { return _eq1; }
		}

		/// <summary>
		/// Gets the second equipment
		/// </summary>
		public Equipment Eq2
		{
			// Null when fewer than two guns are active; UpdateGui hides the second row in that
			// case.
			get { return _eq2; }
		}
		#endregion


		#region - Destructor -
		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">True if disposing components</param>
		protected override void Dispose(bool disposing)
		{
			// The guard keeps a second Dispose call from touching controls again or calling
			// base.Dispose twice.
			if (!this.IsDisposed)
			{
				if (disposing)
				{

					if (_groupBox != null)
					{
						// Calls Dispose on the group box's child controls, then disposes the group
						// box itself.
						for (int i = 0; i < _groupBox.Controls.Count; i++)
						{
							if (_groupBox.Controls[i] != null && _groupBox.Controls[i] != null)
							{
								_groupBox.Controls[i].Dispose();
							}
						}
						_groupBox.Dispose();
						_groupBox = null;
					}

					// Only the lists are cleared; the controls they referenced belong to the group
					// box.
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

					// References are dropped so that the equipment, the system and the resource
					// manager are no longer held by this control.
					this._eq1 = null;
					this._eq2 = null;
					this._imageAirOk = null;
					this._imageFlow1 = null;
					this._imageFlow2 = null;
					this._imageTempOk = null;
					this._imageTimerReady = null;
					this._imageWeldCont = null;
					this._lblAirOk = null;
					this._lblFlow1 = null;
					this._lblFlow2 = null;
					this._lblTempOk = null;
					this._lblTimerReady = null;
					this._lblWeldCont = null;
					this._imageAirOk_2 = null;
					this._imageFlow1_2 = null;
					this._imageFlow2_2 = null;
					this._imageTempOk_2 = null;
					this._imageTimerReady_2 = null;
					this._imageWeldCont_2 = null;
					this._lblAirOk_2 = null;
					this._lblFlow1_2 = null;
					this._lblFlow2_2 = null;
					this._lblTempOk_2 = null;
					this._lblTimerReady_2 = null;
					this._lblWeldCont_2 = null;
					this._spotSystem = null;
					this._tpsRm = null;
				}

				// The base class disposal runs for both disposing and finalizer calls, but only
				// once.
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}
