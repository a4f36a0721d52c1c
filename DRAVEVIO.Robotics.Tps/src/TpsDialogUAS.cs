using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Button = System.Windows.Forms.Button;
using TextBox = System.Windows.Forms.TextBox;

namespace DRAVEVIO.Robotics.Tps
{
	/// <summary>
	/// Log on dialog: user name and password. A successful logon closes the dialog and starts the
	/// system items again; a refused one is shown in the dialog.
	/// </summary>
	public class TpsDialogUAS : TpsControl, ITacDialog
	{
		/// <summary>
		/// The controller of the logged on user, kept while the user is logged on.
		/// </summary>
		private static Controller _logon;

		private ITafSite _tafSite;
		private TextBox _user = new TextBox();
		private TextBox _password = new TextBox();
		private Label _status = new Label();
		private Button _login = new Button();

		/// <summary>
		/// Raised after a successful logon.
		/// </summary>
		internal event EventHandler LoggedOn;

		public TpsDialogUAS(ITafSite tafSite)
		{
			_tafSite = tafSite;
			Size = new Size(400, 200);
			BackColor = Color.White;
			Label title = new Label();
			title.Text = "Log On";
			title.Bounds = new Rectangle(10, 10, 380, 20);
			Label user = new Label();
			user.Text = "User:";
			user.Bounds = new Rectangle(10, 45, 90, 20);
			_user.Bounds = new Rectangle(100, 45, 280, 20);
			Label password = new Label();
			password.Text = "Password:";
			password.Bounds = new Rectangle(10, 80, 90, 20);
			_password.Bounds = new Rectangle(100, 80, 280, 20);
			_password.PasswordChar = '*';
			_status.Bounds = new Rectangle(10, 115, 380, 20);
			_login.Text = "Login";
			_login.Bounds = new Rectangle(290, 150, 90, 35);
			_login.Click += new EventHandler(Login_Click);
			Controls.AddRange(new Control[] { title, user, _user, password, _password, _status, _login });
		}

		private void Login_Click(object sender, EventArgs e)
		{
			try
			{
				Controller c = new Controller();
				try
				{
					c.Logon(_user.Text, _password.Text);
				}
				catch (GeneralException exc)
				{
					ExceptionHelp.TraceHandledSystemExceptions(this, "Login_Click", exc);
					c.Dispose();
					_status.Text = "Logon refused for user '" + _user.Text + "'";
					return;
				}
				if (_logon != null)
					_logon.Dispose();
				_logon = c;

				object result;
				TacContainerContext ctx;
				_tafSite.GetContainerContext(this, out ctx);
				((ITafTPDialogSite)_tafSite).CloseDialog(ref ctx, this, out result);
				TafReflector.ShowTafCloseButton();
				TafReflector.DecactivateTafCloseButton();
				_tafSite.StartSysItems();
				if (LoggedOn != null)
					LoggedOn(this, EventArgs.Empty);
			}
			catch (Exception exc)
			{
				ExceptionHelp.HandleException(this, "Login_Click", exc);
			}
		}

		void ITacDialog.OpenDialog()
		{
			_user.Focus();
		}

		void ITacDialog.CloseDialog(out object dialogResultObject)
		{
			dialogResultObject = new LogonInfo(_user.Text, _password.Text);
		}
	}

	/// <summary>
	/// The log on dialog in its own window, used when the default user cannot log on at start.
	/// </summary>
	public class TpsFormUAS : Form
	{
		public TpsFormUAS(ITafSite tafSite)
		{
			TpsDialogUAS dialog = new TpsDialogUAS(tafSite);
			Text = "Log On";
			TopMost = true;
			ClientSize = dialog.Size;
			dialog.Dock = DockStyle.Fill;
			dialog.LoggedOn += new EventHandler(Dialog_LoggedOn);
			Controls.Add(dialog);
		}

		private void Dialog_LoggedOn(object sender, EventArgs e)
		{
			Close();
		}
	}
}
