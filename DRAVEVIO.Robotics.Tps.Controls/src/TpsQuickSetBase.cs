using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The yellow option panel that a quick bar button opens beside the quick bar: a caption bar with
	/// a left and a right caption, a border, a half/double button that switches between the small and
	/// the normal width, and a connection line drawn from the chosen option to the quick bar button.
	/// </summary>
	public class TpsQuickSetBase : TpsControl
	{
		public enum TpsQuickFormModes
		{
			Small,
			Normal
		}

		/// <summary>
		/// Where the panel joins the quick bar: the y of the pressed button's centre (relative to the
		/// bar's top), the bar's left and top on the screen, and the panel's height.
		/// </summary>
		public class TpsQuickBarInfo
		{
			private int _qBarConnectY;
			private int _qBarLeft;
			private int _qBarTop;
			private int _height;

			public TpsQuickBarInfo(int qBarConnectY, int qBarLeft, int qBarTop, int height)
			{
				_qBarConnectY = qBarConnectY;
				_qBarLeft = qBarLeft;
				_qBarTop = qBarTop;
				_height = height;
			}

			public int QBarConnectY { get { return _qBarConnectY; } }
			public int QBarLeft { get { return _qBarLeft; } }
			public int QBarTop { get { return _qBarTop; } }
			public int Height { get { return _height; } }

			/// <summary>
			/// Where a control covering the quick bar button goes within that button.
			/// </summary>
			public Point ParentButtonPos { get { return Point.Empty; } }

			/// <summary>
			/// The quick bar button that opens the panel, handed to the panel as its QuickBarButton.
			/// </summary>
			public TpsCtrlPicButtonEx ParentButton { get; set; }
		}

		protected const int SmallWidth = 250;
		protected const int NormalWidth = 540;
		protected const int TopBorderOffset = 30;
		protected const int RightBorderOffset = 10;
		protected const int BorderWidth = 3;

		protected TpsQuickBarInfo _tpsQuickBarInfo;
		protected System.Windows.Forms.Label _lblLeftCaption;
		protected System.Windows.Forms.Label _lblRightCaption;
		private System.Windows.Forms.Button _cmdHalfOrDouble;
		private TpsQuickFormModes _mode;
		private Point[] _line;
		private Color _lineColor;
		private TpsCtrlPicButtonEx _quickBarButton;
		private System.Collections.ArrayList _anchoredRight = new System.Collections.ArrayList();
		private System.Collections.ArrayList _anchoredLeft = new System.Collections.ArrayList();
		private int _layoutWidth = SmallWidth;

		public TpsQuickSetBase(TpsQuickFormModes mode, TpsQuickBarInfo qBarInfo)
		{
			_tpsQuickBarInfo = qBarInfo;
			_quickBarButton = qBarInfo.ParentButton;
			BackColor = Color.FromArgb(255, 255, 192);
			_lblLeftCaption = new System.Windows.Forms.Label();
			_lblLeftCaption.Font = TpsFont.Font10b;
			_lblLeftCaption.Bounds = new Rectangle(BorderWidth, BorderWidth, 300, TopBorderOffset - 2 * BorderWidth);
			_lblRightCaption = new System.Windows.Forms.Label();
			_lblRightCaption.Font = TpsFont.Font10b;
			_lblRightCaption.TextAlign = ContentAlignment.TopRight;
			_cmdHalfOrDouble = new System.Windows.Forms.Button();
			_cmdHalfOrDouble.Size = new Size(80, 40);
			_cmdHalfOrDouble.Click += new EventHandler(OnHalfOrDoubleClick);
			Controls.Add(_lblLeftCaption);
			Controls.Add(_lblRightCaption);
			Controls.Add(_cmdHalfOrDouble);
			Height = qBarInfo.Height;
			SetMode(mode);
		}

		/// <summary>
		/// Small or Normal width.
		/// </summary>
		public TpsQuickFormModes Mode
		{
			get { return _mode; }
		}

		public string LeftCaption
		{
			get { return _lblLeftCaption.Text; }
			set { _lblLeftCaption.Text = value; }
		}

		public string RightCaption
		{
			get { return _lblRightCaption.Text; }
			set { _lblRightCaption.Text = value; }
		}

		public bool CmdHalfOrDoubleVisible
		{
			get { return _cmdHalfOrDouble.Visible; }
			set { _cmdHalfOrDouble.Visible = value; }
		}

		public string CmdHalfOrDoubleText
		{
			get { return _cmdHalfOrDouble.Text; }
			set { _cmdHalfOrDouble.Text = value; }
		}

		/// <summary>
		/// The quick bar button that opened the panel.
		/// </summary>
		public TpsCtrlPicButtonEx QuickBarButton
		{
			get { return _quickBarButton; }
			set { _quickBarButton = value; }
		}

		public Color BorderColor
		{
			get { return Color.Black; }
		}

		/// <summary>
		/// Remembers the connection line (from an option to the quick bar) and repaints it.
		/// </summary>
		protected void DrawLine(Point[] points)
		{
			DrawLine(BorderColor, points);
		}

		protected void DrawLine(Color color, Point[] points)
		{
			_lineColor = color;
			_line = points;
			Invalidate();
		}

		/// <summary>
		/// Repaints the border with its opening where the connection line leaves the panel.
		/// </summary>
		protected void DrawBorderHole()
		{
			Invalidate();
		}

		/// <summary>
		/// The control keeps its distance to the right border when the width changes.
		/// </summary>
		protected void AnchorRightAdd(Control c)
		{
			_anchoredRight.Add(c);
		}

		/// <summary>
		/// The control keeps its place at the left and shows only in the normal width.
		/// </summary>
		protected void AnchorLeftAdd(Control c)
		{
			_anchoredLeft.Add(c);
		}

		/// <summary>
		/// Lays the anchored controls out for the current width.
		/// </summary>
		protected virtual void Init()
		{
			foreach (Control c in _anchoredRight)
				c.Left += Width - _layoutWidth;
			foreach (Control c in _anchoredLeft)
				c.Visible = _mode == TpsQuickFormModes.Normal;
			_layoutWidth = Width;
		}

		/// <summary>
		/// Opens a pick form over the button and waits until it is closed.
		/// </summary>
		protected void TpsLaunchMechForm(Form pform, Control button)
		{
			pform.StartPosition = FormStartPosition.Manual;
			pform.Location = button.PointToScreen(new Point(0, button.Height));
			pform.ShowDialog();
		}

		/// <summary>
		/// Tells the user that no mechanical unit can be chosen.
		/// </summary>
		protected void _onError()
		{
			GTPUMessageBox.Show(this, null, new TpsResourceManager().GetString(TpsResourceKeys.TPSRM_NOROBMANIPOS), string.Empty, MessageBoxIcon.Exclamation);
		}

		protected virtual void OnHalfOrDoubleClick(object sender, EventArgs e)
		{
			SetMode(_mode == TpsQuickFormModes.Small ? TpsQuickFormModes.Normal : TpsQuickFormModes.Small);
		}

		private void SetMode(TpsQuickFormModes mode)
		{
			_mode = mode;
			Width = mode == TpsQuickFormModes.Small ? SmallWidth : NormalWidth;
			_lblRightCaption.Bounds = new Rectangle(Width - 240, BorderWidth, 230, TopBorderOffset - 2 * BorderWidth);
			_cmdHalfOrDouble.Location = new Point(Width - RightBorderOffset - _cmdHalfOrDouble.Width - 4, Height - _cmdHalfOrDouble.Height - 6);
			Init();
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (Pen pen = new Pen(BorderColor, BorderWidth))
			{
				e.Graphics.DrawRectangle(pen, 1, 1, Width - RightBorderOffset - 2, Height - 3);
				e.Graphics.DrawLine(pen, 0, TopBorderOffset, Width - RightBorderOffset, TopBorderOffset);
			}
			if (_line != null)
				using (Pen pen = new Pen(_lineColor, BorderWidth))
					e.Graphics.DrawLines(pen, _line);
			base.OnPaint(e);
		}
	}

	/// <summary>
	/// One entry of the quick bar: its button images and the option panel it opens.
	/// </summary>
	public abstract class TpsQuickObject : IDisposable
	{
		private Image _upImage;
		private Image _downImage;
		private TpsCtrlPicButtonEx _button;

		public Image UpImage
		{
			get { return _upImage; }
			set { _upImage = value; }
		}

		public Image DownImage
		{
			get { return _downImage; }
			set { _downImage = value; }
		}

		/// <summary>
		/// The quick bar button of this entry.
		/// </summary>
		public TpsCtrlPicButtonEx Button
		{
			get { return _button; }
			set { _button = value; }
		}

		public abstract void Init();
		public abstract void AddActiveUpAndDownImage();
		public abstract TpsQuickSetBase CreateOption(Control sender, Control QuickB);

		/// <summary>
		/// Called when the option panel closes.
		/// </summary>
		public virtual void CloseOption()
		{
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// The quick bar: a column of quick buttons above the QuickSet button; the option panel of the
	/// pressed button opens to its left.
	/// </summary>
	public class Quickbar : TafFormBase
	{
		private const int BarWidth = 90;
		// Seven quick buttons fit the bar's 385 pixels.
		private const int ButtonSpacing = 54;
		internal System.Windows.Forms.Panel _pnlButtons;
		private TpsQuickSet _owner;
		private TpsQuickSetBase _option;

		public Quickbar(TpsQuickSet owner)
		{
			_owner = owner;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			_pnlButtons = new System.Windows.Forms.Panel();
			_pnlButtons.BackColor = Color.FromArgb(255, 255, 192);
			Controls.Add(_pnlButtons);
			Size = new Size(BarWidth, 385);
			_pnlButtons.Bounds = new Rectangle(Width - BarWidth, 0, BarWidth, Height);
		}

		/// <summary>
		/// Adds a quick button under the ones already there.
		/// </summary>
		public void AddButton(TpsCtrlPicButtonEx btn)
		{
			btn.Bounds = new Rectangle(4, 4 + _pnlButtons.Controls.Count * ButtonSpacing, BarWidth - 8, ButtonSpacing - 3);
			_pnlButtons.Controls.Add(btn);
		}

		/// <summary>
		/// The screen x where the bar starts: the bar's right edge lines up with the QuickSet button's.
		/// </summary>
		public int GetLeftPos()
		{
			Point p = _owner.PointToScreen(new Point(_owner.Width, 0));
			return p.X - Width;
		}

		/// <summary>
		/// Shows the option panel left of the buttons; the bar widens to hold it, also when the panel
		/// changes its width.
		/// </summary>
		public void ShowOption(TpsQuickSetBase option)
		{
			CloseOption();
			_option = option;
			option.Location = new Point(0, 0);
			Controls.Add(option);
			LayOutOption(option, EventArgs.Empty);
			option.SizeChanged += new EventHandler(LayOutOption);
		}

		private void LayOutOption(object sender, EventArgs e)
		{
			int right = Right;
			Width = BarWidth + _option.Width;
			Left = right - Width;
			_pnlButtons.Left = _option.Width;
		}

		/// <summary>
		/// Takes the open option panel away.
		/// </summary>
		public void CloseOption()
		{
			if (_option == null)
				return;
			_option.SizeChanged -= new EventHandler(LayOutOption);
			Controls.Remove(_option);
			_option.Dispose();
			_option = null;
			int right = Right;
			Width = BarWidth;
			Left = right - Width;
			_pnlButtons.Left = 0;
		}

		/// <summary>
		/// The open option panel, else null.
		/// </summary>
		public TpsQuickSetBase Option
		{
			get { return _option; }
		}
	}
}
