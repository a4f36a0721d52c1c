using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Text alignment of the pendant's buttons.
	/// </summary>
	public enum ContentAlignmentDRAVEVIO
	{
		TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight
	}

	/// <summary>
	/// The pendant's standard icons.
	/// </summary>
	public class TpsIcon
	{
		private static Image _error;

		/// <summary>
		/// The error icon.
		/// </summary>
		public static Image Error
		{
			get
			{
				if(_error == null)
				{
					_error = SystemIcons.Error.ToBitmap();
				}
				return _error;
			}
		}
	}

	/// <summary>
	/// A view or dialog of the pendant. It is no window of its own: ShowMe places it over the control
	/// that opens it, CloseMe takes it away and raises Closing and Closed as a closed form does.
	/// </summary>
	public class TpsForm : Form
	{
		private BorderStyle _controlBorderStyle = BorderStyle.None;
		private bool _formAppearance;
		private MainMenu _mainMenu;
		private CommandBar _bar;

		/// <summary>
		/// A view without a window frame.
		/// </summary>
		public TpsForm()
		{
			TopLevel = false;
			FormBorderStyle = FormBorderStyle.None;
			Font = TpsFont.Font10b;
		}

		/// <summary>
		/// The frame drawn round the view.
		/// </summary>
		public BorderStyle ControlBorderStyle
		{
			get { return _controlBorderStyle; }
			set
			{
				_controlBorderStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// True: shown as a framed popup centred over its parent at its own size; false: it fills the parent.
		/// </summary>
		public bool FormAppearance
		{
			get { return _formAppearance; }
			set
			{
				_formAppearance = value;
				if(value)
				{
					_controlBorderStyle = BorderStyle.FixedSingle;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// The commands on the bar along the bottom of the view; the bar is made with the first use and
		/// shows while it holds a visible command.
		/// </summary>
		public MainMenu MainMenu
		{
			get
			{
				if(_mainMenu == null)
				{
					MainMenu = new MainMenu();
				}
				return _mainMenu;
			}
			set
			{
				_mainMenu = value;
				if(_bar == null)
				{
					_bar = new CommandBar();
					_bar.Height = 44;
					_bar.Dock = DockStyle.Bottom;
					Controls.Add(_bar);
				}
				_bar.Bind(value);
			}
		}

		/// <summary>
		/// Shows the view over parent.
		/// </summary>
		public virtual void ShowMe(Control parent)
		{
			if(parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			if(Parent != parent)
			{
				parent.Controls.Add(this);
			}
			if(_formAppearance)
			{
				Location = new Point(Math.Max(0, (parent.ClientSize.Width - Width) / 2), Math.Max(0, (parent.ClientSize.Height - Height) / 2));
			}
			else
			{
				Bounds = parent.ClientRectangle;
			}
			Visible = true;
			BringToFront();
			Focus();
		}

		/// <summary>
		/// Closes the view unless a Closing handler cancels: it is taken from its parent and Closed is raised.
		/// </summary>
		public virtual void CloseMe()
		{
			CancelEventArgs ce = new CancelEventArgs();
			OnClosing(ce);
			if(ce.Cancel)
			{
				return;
			}
			Visible = false;
			if(Parent != null)
			{
				Parent.Controls.Remove(this);
			}
			OnClosed(EventArgs.Empty);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if(_controlBorderStyle != BorderStyle.None)
			{
				ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, _controlBorderStyle == BorderStyle.Fixed3D ? ButtonBorderStyle.Inset : ButtonBorderStyle.Solid);
			}
		}
	}

	/// <summary>
	/// The pendant's title bar: the text on a dark band when it belongs to a popup form, else on a light band.
	/// </summary>
	public class TpsCtrlTitlePanel : TpsControl
	{
		private bool _formAppearance;

		public TpsCtrlTitlePanel()
		{
			Font = TpsFont.Font12b;
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// Drawn as the title of a popup form.
		/// </summary>
		public bool FormAppearance
		{
			get { return _formAppearance; }
			set
			{
				_formAppearance = value;
				Invalidate();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color back = _formAppearance ? Color.FromArgb(0, 40, 110) : Color.FromArgb(220, 224, 232);
			Color fore = _formAppearance ? Color.White : Color.Black;
			using(SolidBrush b = new SolidBrush(back))
			{
				e.Graphics.FillRectangle(b, ClientRectangle);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(6, 0, Width - 12, Height), fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}

	/// <summary>
	/// A label whose text is also its Title.
	/// </summary>
	public class TpsLabel : Label
	{
		private bool _wordWrap = true;

		public TpsLabel()
		{
			Font = TpsFont.Font10b;
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// The text, as the designer names it.
		/// </summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// Where the text stands.
		/// </summary>
		public ContentAlignment TextAlignment
		{
			get { return TextAlign; }
			set { TextAlign = value; }
		}

		/// <summary>
		/// Whether the text breaks into lines; if not it is cut with an ellipsis.
		/// </summary>
		public bool WordWrap
		{
			get { return _wordWrap; }
			set
			{
				_wordWrap = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			TextFormatFlags flags = _wordWrap ? TextFormatFlags.WordBreak : (TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			switch(TextAlign)
			{
				case ContentAlignment.TopCenter: flags |= TextFormatFlags.HorizontalCenter; break;
				case ContentAlignment.TopRight: flags |= TextFormatFlags.Right; break;
				case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter; break;
				case ContentAlignment.MiddleCenter: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter; break;
				case ContentAlignment.MiddleRight: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Right; break;
				case ContentAlignment.BottomLeft: flags |= TextFormatFlags.Bottom; break;
				case ContentAlignment.BottomCenter: flags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
				case ContentAlignment.BottomRight: flags |= TextFormatFlags.Bottom | TextFormatFlags.Right; break;
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, flags);
		}
	}

	/// <summary>
	/// A flat pendant button with a frame style and an image.
	/// </summary>
	public class Button : System.Windows.Forms.Button
	{
		private BorderStyle _borderStyle = BorderStyle.FixedSingle;

		public Button()
		{
			FlatStyle = FlatStyle.Flat;
			Font = TpsFont.Font10b;
		}

		/// <summary>
		/// The frame: none, a single line or raised.
		/// </summary>
		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set
			{
				_borderStyle = value;
				FlatStyle = value == BorderStyle.Fixed3D ? FlatStyle.Standard : FlatStyle.Flat;
				FlatAppearance.BorderSize = value == BorderStyle.None ? 0 : 1;
			}
		}

		/// <summary>
		/// Where the text stands on the button.
		/// </summary>
		public new ContentAlignmentDRAVEVIO TextAlign
		{
			get { return (ContentAlignmentDRAVEVIO)Array.IndexOf(Alignments, base.TextAlign); }
			set { base.TextAlign = Alignments[(int)value]; }
		}

		private static readonly ContentAlignment[] Alignments = new ContentAlignment[] {
			ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight,
			ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight,
			ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight };

		/// <summary>
		/// Mono leaves out a text higher than the space 4 px in from the button's edges (a button as
		/// high as a text box): such a text is drawn here, centred on the whole button.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if(Height < Font.Height + 9)
			{
				TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			}
		}
	}

	/// <summary>
	/// The pendant's picture box.
	/// </summary>
	public class PictureBox : System.Windows.Forms.PictureBox
	{
	}

	/// <summary>
	/// A group box whose caption is its Title.
	/// </summary>
	public class GroupBox : System.Windows.Forms.GroupBox
	{
		public GroupBox()
		{
			Font = TpsFont.Font10b;
		}

		/// <summary>
		/// The caption.
		/// </summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}
	}

	/// <summary>
	/// The pendant's text box.
	/// </summary>
	public class TextBox : System.Windows.Forms.TextBox
	{
		private bool _caretVisible = true;

		/// <summary>
		/// False for a box that only shows text: it then takes no focus, so no caret blinks in it.
		/// </summary>
		public bool CaretVisible
		{
			get { return _caretVisible; }
			set
			{
				_caretVisible = value;
				SetStyle(ControlStyles.Selectable, value);
			}
		}

		/// <summary>
		/// Whether the selected text is shown highlighted when the box has no focus.
		/// </summary>
		public bool SelectionVisible
		{
			get { return !HideSelection; }
			set { HideSelection = !value; }
		}
	}

	/// <summary>
	/// The pendant's combo box.
	/// </summary>
	public class ComboBox : System.Windows.Forms.ComboBox
	{
		/// <summary>
		/// An index that no item has yet selects nothing, so a view may set it before it fills the list.
		/// </summary>
		public override int SelectedIndex
		{
			get { return base.SelectedIndex; }
			set { base.SelectedIndex = value < Items.Count ? value : -1; }
		}
	}

	/// <summary>
	/// The pendant's radio button.
	/// </summary>
	public class RadioButton : System.Windows.Forms.RadioButton
	{
	}

	/// <summary>
	/// The pendant's tab control: the pages are shown in the order they are added to TabPages.
	/// </summary>
	public class TabControl : System.Windows.Forms.TabControl
	{
		protected override Control.ControlCollection CreateControlsInstance()
		{
			return new PageCollection(this);
		}

		/// <summary>
		/// A page that is added again moves to the end, as a view's designer code adds each page to
		/// Controls and then, in the order shown, to TabPages.
		/// </summary>
		private class PageCollection : ControlCollection
		{
			public PageCollection(TabControl owner) : base(owner)
			{
			}

			public override void Add(Control value)
			{
				if(Contains(value))
					Remove(value);
				base.Add(value);
			}
		}
	}

	/// <summary>
	/// A page of the pendant's tab control.
	/// </summary>
	public class TabPage : System.Windows.Forms.TabPage
	{
	}
}
