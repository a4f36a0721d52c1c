using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.SystemSettings
{
	/// <summary>
	/// Marks the namespace that TpsControls.cs imports; the status bar takes nothing from it.
	/// </summary>
	internal sealed class NamespaceMarker
	{
	}
}

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The status bar at the top of the pendant: it shows the operating mode, the controller state
	/// and the logged-on user. While it is installed (Active) its InfoBarBase answers operating-mode
	/// changes and remote mastership requests; OpenView opens the views it offers.
	/// </summary>
	[TacAttribute(TacContainerType.FrameCustomControl)]
	public class TpsCtrlStatusBar : TpsControl, ITacSetup
	{
		public enum ViewType
		{
			EventLogView
		}

		private static bool _active;
		private static ITafSite _tafSite;

		private Controller _dclController;
		private InfoBarBase _infoBar;
		private System.Windows.Forms.Label _lbStatus;
		private System.Windows.Forms.Timer _timer;

		public TpsCtrlStatusBar()
		{
			_lbStatus = new System.Windows.Forms.Label();
			_lbStatus.Font = TpsFont.Font10b;
			_lbStatus.Bounds = new Rectangle(4, 2, 392, 41);
			_lbStatus.Click += new EventHandler(_lbStatus_Click);
			Controls.Add(_lbStatus);
			Size = new Size(400, 45);
		}

		/// <summary>
		/// True while a status bar is installed; the InfoBarBase handlers do nothing otherwise.
		/// </summary>
		public static bool Active
		{
			get { return _active; }
		}

		/// <summary>
		/// The text shown: operating mode, controller state and user.
		/// </summary>
		public string StatusText
		{
			get { return _lbStatus.Text; }
		}

		public bool Install(object tafSite, object initData)
		{
			try
			{
				_tafSite = (ITafSite)tafSite;
				_dclController = new Controller();
				_active = true;
				_infoBar = new InfoBarBase(this, _tafSite, _dclController);
				_infoBar.RefreshData += new EventHandler(_infoBar_RefreshData);
				_timer = new System.Windows.Forms.Timer();
				_timer.Interval = 500;
				_timer.Tick += new EventHandler(_infoBar_RefreshData);
				_timer.Enabled = true;
				ShowStatus();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Install", ex);
			}
			return true;
		}

		public void Uninstall()
		{
			_active = false;
			if (_timer != null)
				_timer.Dispose();
			if (_infoBar != null)
				_infoBar.Dispose();
			if (_dclController != null)
				_dclController.Dispose();
			_timer = null;
			_infoBar = null;
			_dclController = null;
		}

		/// <summary>
		/// Opens a view of the status bar in the installed program.
		/// </summary>
		public static void OpenView(ViewType view)
		{
			if (_tafSite == null)
				throw new InvalidOperationException("The status bar is not installed.");
			TacLaunchInfo info = new TacLaunchInfo("DRAVEVIO.Robotics.Tps.Controls.dll",
				typeof(TpsCtrlEventLog).FullName, null, false, null);
			TacContainerContext context;
			_tafSite.LaunchTPAppControl(ref info, out context);
		}

		internal void ShowStatus()
		{
			if (_dclController == null)
				return;
			string user;
			_dclController.GetCurrentUser(out user);
			_lbStatus.Text = string.Format("{0}   {1}\n{2}  {3}", _dclController.OperatingMode,
				_dclController.State, _dclController.SystemName, user);
		}

		private void _infoBar_RefreshData(object sender, EventArgs e)
		{
			ShowStatus();
		}

		private void _lbStatus_Click(object sender, EventArgs e)
		{
			OpenView(ViewType.EventLogView);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
				Uninstall();
			base.Dispose(disposing);
		}
	}
}
