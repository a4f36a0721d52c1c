using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Called when a message box is answered.
	/// </summary>
	public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

	/// <summary>
	/// The answer to a message box: the button pressed and the state object given to Show.
	/// </summary>
	public class MessageBoxEventArgs : EventArgs
	{
		private DialogResult _dialogResult;
		private string _buttonText;
		private object _state;

		public MessageBoxEventArgs(DialogResult dialogResult, string buttonText, object state)
		{
			_dialogResult = dialogResult;
			_buttonText = buttonText;
			_state = state;
		}

		public DialogResult DialogResult { get { return _dialogResult; } }

		/// <summary>
		/// The text of the button pressed.
		/// </summary>
		public string ButtonText { get { return _buttonText; } }

		/// <summary>
		/// The state object given to Show: its one element when one was given, else the array or null.
		/// </summary>
		public object State { get { return _state; } }
	}

	/// <summary>
	/// The pendant's message box. It does not block: the answer reaches the MessageBoxEventHandler.
	/// Once the message box server TAC has called Init, boxes open as dialogs of the program's main
	/// frame; before that, over the owner's form, or in a window of their own when there is none.
	/// </summary>
	public class GTPUMessageBox : TpsForm, ITacDialog
	{
		private static ITafTPDialogSite _site;
		private static TacContainerContext _context;

		private MessageBoxEventHandler _callback;
		private object _state;
		private bool _viaSite;
		private Image _image;
		private string _text;
		private TpsCtrlTitlePanel _title = new TpsCtrlTitlePanel();

		/// <summary>
		/// Called by the message box server TAC with the TAF site and its container context at start,
		/// and with nulls when it is uninstalled.
		/// </summary>
		internal static void Init(object site, TacContainerContext context)
		{
			_site = site as ITafTPDialogSite;
			_context = context;
		}

		private GTPUMessageBox(MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons, object state)
		{
			_callback = callback;
			_state = state;
			_text = text == null ? string.Empty : text;
			_image = image;
			FormAppearance = true;
			BackColor = Color.White;
			Size = new Size(480, 260);
			Text = caption == null ? string.Empty : caption;
			_title.FormAppearance = true;
			_title.Text = Text;
			_title.Bounds = new Rectangle(0, 0, Width, 28);
			Controls.Add(_title);
			if(buttons != null)
			{
				int w = 110;
				int left = Width - 10 - buttons.Length * (w + 6);
				for(int i = 0; i < buttons.Length; i++)
				{
					System.Windows.Forms.Button b = new System.Windows.Forms.Button();
					b.Text = buttons[i];
					b.Tag = ResultOf(buttons[i], i);
					b.Font = TpsFont.Font10b;
					b.FlatStyle = FlatStyle.Flat;
					b.Bounds = new Rectangle(left + i * (w + 6), Height - 50, w, 40);
					b.Click += new EventHandler(OnButtonClick);
					Controls.Add(b);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int left = 12;
			if(_image != null)
			{
				e.Graphics.DrawImage(_image, left, 40, _image.Width, _image.Height);
				left += _image.Width + 12;
			}
			TextRenderer.DrawText(e.Graphics, _text, TpsFont.Font10b, new Rectangle(left, 40, Width - left - 12, Height - 100), ForeColor, TextFormatFlags.WordBreak);
		}

		/// <summary>
		/// The answer a button stands for: known texts by name, others by position (OK, Cancel).
		/// </summary>
		private static DialogResult ResultOf(string text, int index)
		{
			TpsResourceManager rm = new TpsResourceManager();
			string[] keys = new string[] { "COMMON_TXT_OK", "COMMON_TXT_CANCEL", "COMMON_TXT_YES", "COMMON_TXT_NO", "COMMON_TXT_ABORT", "COMMON_TXT_RETRY", "COMMON_TXT_IGNORE" };
			DialogResult[] results = new DialogResult[] { DialogResult.OK, DialogResult.Cancel, DialogResult.Yes, DialogResult.No, DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
			for(int i = 0; i < keys.Length; i++)
			{
				if(string.Compare(text, rm.GetString(keys[i]), true) == 0 || string.Compare(text, results[i].ToString(), true) == 0)
				{
					return results[i];
				}
			}
			return index == 0 ? DialogResult.OK : DialogResult.Cancel;
		}

		private static string[] TextsOf(MessageBoxButtons buttons)
		{
			TpsResourceManager rm = new TpsResourceManager();
			string ok = rm.GetString("COMMON_TXT_OK"), cancel = rm.GetString("COMMON_TXT_CANCEL");
			string yes = rm.GetString("COMMON_TXT_YES"), no = rm.GetString("COMMON_TXT_NO");
			switch(buttons)
			{
				case MessageBoxButtons.OKCancel: return new string[] { ok, cancel };
				case MessageBoxButtons.YesNo: return new string[] { yes, no };
				case MessageBoxButtons.YesNoCancel: return new string[] { yes, no, cancel };
				case MessageBoxButtons.RetryCancel: return new string[] { rm.GetString("COMMON_TXT_RETRY"), cancel };
				case MessageBoxButtons.AbortRetryIgnore: return new string[] { rm.GetString("COMMON_TXT_ABORT"), rm.GetString("COMMON_TXT_RETRY"), rm.GetString("COMMON_TXT_IGNORE") };
				default: return new string[] { ok };
			}
		}

		private static Image ImageOf(MessageBoxIcon icon)
		{
			switch(icon)
			{
				case MessageBoxIcon.Error: return SystemIcons.Error.ToBitmap();
				case MessageBoxIcon.Warning: return SystemIcons.Warning.ToBitmap();
				case MessageBoxIcon.Question: return SystemIcons.Question.ToBitmap();
				case MessageBoxIcon.Information: return SystemIcons.Information.ToBitmap();
				default: return null;
			}
		}

		private static object StateOf(object[] state)
		{
			if(state == null || state.Length == 0)
			{
				return null;
			}
			return state.Length == 1 ? state[0] : state;
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
			System.Windows.Forms.Button b = (System.Windows.Forms.Button)sender;
			DialogResult = (DialogResult)b.Tag;
			if(_viaSite)
			{
				object result;
				TacContainerContext context = _context;
				_site.CloseDialog(ref context, this, out result);
			}
			else
			{
				CloseMe();
				if(TopLevel)
				{
					Close();
				}
			}
			if(_callback != null)
			{
				_callback(this, new MessageBoxEventArgs(DialogResult, b.Text, _state));
			}
		}

		void ITacDialog.OpenDialog()
		{
			Focus();
		}

		void ITacDialog.CloseDialog(out object dialogResultObject)
		{
			Visible = false;
			dialogResultObject = DialogResult;
		}

		/// <summary>
		/// Opens the box on the GUI thread and returns it.
		/// </summary>
		private static Control Open(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons, object state)
		{
			Control host = owner != null ? (Control)(owner.FindForm() ?? owner) : (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
			if(host != null && host.InvokeRequired)
			{
				return (Control)host.Invoke(new OpenHandler(Open), new object[] { owner, callback, text, caption, image, buttons, state });
			}
			GTPUMessageBox box = new GTPUMessageBox(callback, text, caption, image, buttons, state);
			if(_site != null)
			{
				box._viaSite = true;
				TacContainerContext context = _context;
				TacDialogStatus status;
				_site.OpenDialog(ref context, box, out status);
			}
			else if(host != null)
			{
				box.ShowMe(host);
			}
			else
			{
				box.TopLevel = true;
				box.StartPosition = FormStartPosition.CenterScreen;
				box.Show();
			}
			return box;
		}

		private delegate Control OpenHandler(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons, object state);

		/// <summary>
		/// A box with text and an OK button. The optional arguments may give the caption (a string), a
		/// MessageBoxIcon or image, MessageBoxButtons or button texts (a string array), in any order.
		/// </summary>
		public static void Show(Control owner, MessageBoxEventHandler callback, string text, params object[] options)
		{
			string caption = null;
			Image image = null;
			string[] buttons = TextsOf(MessageBoxButtons.OK);
			if(options != null)
			{
				foreach(object o in options)
				{
					if(o is string) caption = (string)o;
					else if(o is MessageBoxIcon) image = ImageOf((MessageBoxIcon)o);
					else if(o is Image) image = (Image)o;
					else if(o is MessageBoxButtons) buttons = TextsOf((MessageBoxButtons)o);
					else if(o is string[]) buttons = (string[])o;
				}
			}
			Open(owner, callback, text, caption, image, buttons, null);
		}

		public static void Show(Control owner, MessageBoxEventHandler callback, string text, MessageBoxIcon icon, MessageBoxButtons buttons)
		{
			Open(owner, callback, text, null, ImageOf(icon), TextsOf(buttons), null);
		}

		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon)
		{
			Open(owner, callback, text, caption, ImageOf(icon), TextsOf(MessageBoxButtons.OK), null);
		}

		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons, params object[] state)
		{
			Open(owner, callback, text, caption, ImageOf(icon), TextsOf(buttons), StateOf(state));
		}

		/// <summary>
		/// A box with the given button texts; null gives a box with OK.
		/// </summary>
		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, string[] buttons)
		{
			Open(owner, callback, text, caption, ImageOf(icon), buttons == null ? TextsOf(MessageBoxButtons.OK) : buttons, null);
		}

		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, MessageBoxButtons buttons)
		{
			Open(owner, callback, text, caption, image, TextsOf(buttons), null);
		}

		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons)
		{
			Open(owner, callback, text, caption, image, buttons == null ? TextsOf(MessageBoxButtons.OK) : buttons, null);
		}

		/// <summary>
		/// A box that the caller may close itself: box is the box shown. With null buttons it has none.
		/// </summary>
		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons, out Control box)
		{
			box = Open(owner, callback, text, caption, image, buttons, null);
		}

		/// <summary>
		/// As the form with out box; the state reaches the handler. The flag has no effect here.
		/// </summary>
		public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, Image image, string[] buttons, out Control box, bool flag, params object[] state)
		{
			box = Open(owner, callback, text, caption, image, buttons, StateOf(state));
		}
	}
}
