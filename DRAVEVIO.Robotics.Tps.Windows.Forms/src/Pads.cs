using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// The pendant's on-screen keyboard: the text being edited, a key field, OK and Cancel. Closing
	/// sets DialogResult, and SelectedText holds the text.
	/// </summary>
	public class AlphaPad : TpsForm
	{
		private static readonly string[] Rows = new string[] { "1234567890", "qwertyuiop", "asdfghjkl-", "zxcvbnm_.," };

		private TpsCtrlTitlePanel _title = new TpsCtrlTitlePanel();
		private System.Windows.Forms.TextBox _text = new System.Windows.Forms.TextBox();
		private bool _shift;

		public AlphaPad()
		{
			Size = new Size(560, 330);
			FormAppearance = true;
			BackColor = Color.FromArgb(235, 235, 240);
			_title.FormAppearance = true;
			_title.Bounds = new Rectangle(0, 0, Width, 28);
			_text.Font = TpsFont.Font12b;
			_text.Bounds = new Rectangle(10, 36, Width - 20, 30);
			Controls.Add(_title);
			Controls.Add(_text);
			int top = 74;
			foreach(string row in Rows)
			{
				for(int i = 0; i < row.Length; i++)
				{
					AddKey(row[i].ToString(), new Rectangle(10 + i * 54, top, 50, 40));
				}
				top += 44;
			}
			// The last row holds OK and Cancel beside the others, clear of the letter rows.
			AddKey("Shift", new Rectangle(10, top, 86, 40));
			AddKey(" ", new Rectangle(100, top, 160, 40));
			AddKey("<-", new Rectangle(264, top, 86, 40));
			AddKey("OK", new Rectangle(354, top, 94, 40));
			AddKey("Cancel", new Rectangle(452, top, 94, 40));
		}

		/// <summary>
		/// The edited text.
		/// </summary>
		public string SelectedText
		{
			get { return _text.Text; }
			set { _text.Text = value == null ? string.Empty : value; _text.SelectionStart = _text.Text.Length; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_title.Text = Text;
		}

		private void AddKey(string key, Rectangle bounds)
		{
			System.Windows.Forms.Button b = new System.Windows.Forms.Button();
			b.Text = key;
			b.Font = TpsFont.Font12b;
			b.Bounds = bounds;
			b.FlatStyle = FlatStyle.Flat;
			b.BackColor = Color.White;
			b.Click += new EventHandler(OnKey);
			Controls.Add(b);
		}

		private void OnKey(object sender, EventArgs e)
		{
			string key = ((Control)sender).Text;
			switch(key)
			{
				case "OK":
					DialogResult = DialogResult.OK;
					CloseMe();
					break;
				case "Cancel":
					DialogResult = DialogResult.Cancel;
					CloseMe();
					break;
				case "Shift":
					_shift = !_shift;
					break;
				case "<-":
					int start = _text.SelectionStart;
					if(_text.SelectionLength > 0)
					{
						_text.Text = _text.Text.Remove(start, _text.SelectionLength);
						_text.SelectionStart = start;
					}
					else if(start > 0)
					{
						_text.Text = _text.Text.Remove(start - 1, 1);
						_text.SelectionStart = start - 1;
					}
					break;
				default:
					_text.SelectedText = _shift ? key.ToUpper() : key;
					_shift = false;
					break;
			}
		}
	}
}

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The pendant's numeric keypad. Its keys edit the text of Target, the first one replacing the
	/// text selected in it; OK accepts a number within Min and Max, Cancel restores the text Target
	/// had when it was attached. Both set DialogResult and raise Closed; the keypad stays where it is.
	/// </summary>
	public class TpsCtrlNumPadWrapper : TpsControl
	{
		private System.Windows.Forms.TextBox _target;
		private string _original = string.Empty;
		private double _min = double.MinValue;
		private double _max = double.MaxValue;
		private bool _displayLimits;
		private bool _enableSign = true;
		private bool _enablePoint = true;
		private Font _limitFont = TpsFont.Font8b;
		private DialogResult _dialogResult = DialogResult.None;
		private Label _limits = new Label();
		private System.Windows.Forms.Button _sign;
		private System.Windows.Forms.Button _point;

		/// <summary>
		/// Raised by OK and Cancel.
		/// </summary>
		public event EventHandler Closed;

		public TpsCtrlNumPadWrapper()
		{
			Size = new Size(168, 250);
			// At the right edge of the pendant's 640 x 390 view, above its 44 px command bar; the
			// views leave that side free and move it from there.
			Location = new Point(640 - Width, 390 - 44 - Height);
			BackColor = Color.FromArgb(235, 235, 240);
			string[] keys = new string[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", "-", "." };
			for(int i = 0; i < keys.Length; i++)
			{
				System.Windows.Forms.Button b = AddKey(keys[i], new Rectangle(4 + (i % 3) * 54, 4 + (i / 3) * 42, 50, 38));
				if(keys[i] == "-") _sign = b;
				if(keys[i] == ".") _point = b;
			}
			AddKey("<-", new Rectangle(4, 172, 50, 38));
			AddKey("OK", new Rectangle(58, 172, 50, 38));
			AddKey("Cancel", new Rectangle(112, 172, 50, 38)).Font = TpsFont.Font8b;
			_limits.Bounds = new Rectangle(4, 212, 160, 38);
			_limits.Visible = false;
			Controls.Add(_limits);
		}

		/// <summary>
		/// The text box edited.
		/// </summary>
		public System.Windows.Forms.TextBox Target
		{
			get { return _target; }
			set
			{
				_target = value;
				_original = value == null ? string.Empty : value.Text;
				_dialogResult = DialogResult.None;
			}
		}

		public double Min { get { return _min; } set { _min = value; ShowLimits(); } }
		public double Max { get { return _max; } set { _max = value; ShowLimits(); } }

		/// <summary>
		/// Shows Min and Max below the keys.
		/// </summary>
		public bool DisplayLimits { get { return _displayLimits; } set { _displayLimits = value; ShowLimits(); } }
		public Font LimitFont { get { return _limitFont; } set { _limitFont = value; ShowLimits(); } }
		public bool EnableSign { get { return _enableSign; } set { _enableSign = value; _sign.Enabled = value; } }
		public bool EnablePoint { get { return _enablePoint; } set { _enablePoint = value; _point.Enabled = value; } }

		/// <summary>
		/// OK or Cancel, as the keypad was last closed.
		/// </summary>
		public DialogResult DialogResult
		{
			get { return _dialogResult; }
		}

		private void ShowLimits()
		{
			_limits.Font = _limitFont;
			_limits.Text = string.Format(CultureInfo.InvariantCulture, "Min: {0}\nMax: {1}", _min, _max);
			_limits.Visible = _displayLimits;
		}

		private System.Windows.Forms.Button AddKey(string key, Rectangle bounds)
		{
			System.Windows.Forms.Button b = new System.Windows.Forms.Button();
			b.Text = key;
			b.Font = TpsFont.Font12b;
			b.Bounds = bounds;
			b.FlatStyle = FlatStyle.Flat;
			b.BackColor = Color.White;
			b.Click += new EventHandler(OnKey);
			Controls.Add(b);
			return b;
		}

		private void OnKey(object sender, EventArgs e)
		{
			if(_target == null)
			{
				return;
			}
			string key = ((Control)sender).Text;
			string text = _target.Text;
			if(key != "OK" && key != "Cancel" && _target.SelectionLength > 0)
			{
				// The views select the old value for overwrite: the first key replaces the selection.
				text = text.Remove(_target.SelectionStart, _target.SelectionLength);
				if(key == "<-")
				{
					_target.Text = text;
					return;
				}
			}
			switch(key)
			{
				case "OK":
					double value;
					if(!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < _min || value > _max)
					{
						_limits.Visible = true;
						_limits.ForeColor = Color.Red;
						return;
					}
					_limits.ForeColor = ForeColor;
					Close(DialogResult.OK);
					break;
				case "Cancel":
					_target.Text = _original;
					Close(DialogResult.Cancel);
					break;
				case "<-":
					if(text.Length > 0) _target.Text = text.Substring(0, text.Length - 1);
					break;
				case "-":
					_target.Text = text.StartsWith("-") ? text.Substring(1) : "-" + text;
					break;
				case ".":
					if(text.IndexOf('.') < 0) _target.Text = text + ".";
					break;
				default:
					_target.Text = text + key;
					break;
			}
		}

		private void Close(DialogResult result)
		{
			_dialogResult = result;
			_original = _target.Text;
			if(Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}
	}
}
