using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// The pendant's 640x480 main window: the frame controls along the top (DRAVEVIO menu, status bar,
	/// close button), the views in the client area over the background, and the task bar at the bottom
	/// with one button per view and the task controls (QuickSet) at its right end.
	/// </summary>
	public class MainFrame : Form
	{
		private const int BarHeight = 45;

		private RuntimeEnvironment _runtimeEnvironment;
		private TafPanel _clientArea;
		private Panel _taskBar;
		private Button _closeButton;
		private int _frameControlsRight;
		private int _taskControlsLeft = 640;
		private bool _shutDown;
		/// <summary>
		/// Each frame control's place before it was added: the edge that its removal gives back.
		/// </summary>
		private Hashtable _places = new Hashtable();

		public MainFrame()
		{
			Text = "FlexPendant";
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			ClientSize = new Size(640, 480);
			BackColor = Color.White;

			_clientArea = new TafPanel();
			_clientArea.Bounds = new Rectangle(0, BarHeight, 640, 480 - 2 * BarHeight);
			_clientArea.BackColor = Color.FromArgb(224, 224, 224);
			_taskBar = new Panel();
			_taskBar.Bounds = new Rectangle(0, 480 - BarHeight, 640, BarHeight);
			_taskBar.BackColor = Color.FromArgb(192, 192, 192);
			_closeButton = new Button();
			_closeButton.Bounds = new Rectangle(640 - BarHeight, 0, BarHeight, BarHeight);
			_closeButton.Text = "X";
			_closeButton.Enabled = false;
			_closeButton.Click += new EventHandler(CloseButton_Click);
			Controls.Add(_clientArea);
			Controls.Add(_taskBar);
			Controls.Add(_closeButton);

			TafReflector.ActivateCloseButton.Add(this, new EventHandler(Reflector_ActivateCloseButton));
			TafReflector.DeactivateCloseButton.Add(this, new EventHandler(Reflector_DeactivateCloseButton));
			TafReflector.ShowCloseButton.Add(this, new EventHandler(Reflector_ShowCloseButton));
			TafReflector.HideCloseButton.Add(this, new EventHandler(Reflector_HideCloseButton));
			TafReflector.CloseTaf.Add(this, new TafReflectorEventHandler(Reflector_CloseTaf));
			TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(Reflector_FormNotify), "TafFormBase.Notify");

			_runtimeEnvironment = new RuntimeEnvironment(this);
		}

		internal RuntimeEnvironment RuntimeEnvironment
		{
			get { return _runtimeEnvironment; }
		}

		internal TafPanel ClientArea
		{
			get { return _clientArea; }
		}

		/// <summary>
		/// Reads the configuration, shows the frame, creates the system items and runs the message
		/// loop until the frame is closed.
		/// </summary>
		public void Start()
		{
			RuntimeEngine engine = _runtimeEnvironment.RuntimeEngine;
			engine.TafComponentManager.LoadConfiguration(TafApp.AppConfigFilePath);
			Show();
			((ITafSite)engine.Site).StartSysItems();
			TafSync.SynchronizeStarted();
			Application.Run(this);
			ExceptionHelp.Terminate();
		}

		/// <summary>
		/// Closes the frame; the items are closed first.
		/// </summary>
		public void ShutDown()
		{
			_shutDown = true;
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			if (!_shutDown)
				_runtimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
			base.OnClosed(e);
		}

		/// <summary>
		/// The background image of the client area, read from the file.
		/// </summary>
		public string ImageFile
		{
			set { _clientArea.Image = (value != null) ? Image.FromFile(value) : null; }
		}

		/// <summary>
		/// Enables or disables the frame's own controls, all but the caller.
		/// </summary>
		public void Enable(Control caller, EnableStates eState)
		{
			foreach (Control c in Controls)
			{
				if (c != caller && c != _clientArea && !c.Contains(caller))
					c.Enabled = (eState == EnableStates.Enabled);
			}
			foreach (Control c in _taskBar.Controls)
			{
				if (c != caller && !c.Contains(caller))
					c.Enabled = (eState == EnableStates.Enabled);
			}
		}

		/// <summary>
		/// Places a system item's control: task controls at the right end of the task bar, the others
		/// along the top from the left.
		/// </summary>
		internal void AddFrameControl(Control control, TacContainerType containerType)
		{
			_places[control] = (containerType == TacContainerType.Task) ? _taskControlsLeft : _frameControlsRight;
			if (containerType == TacContainerType.Task)
			{
				_taskControlsLeft -= control.Width;
				control.Location = new Point(_taskControlsLeft, 0);
				_taskBar.Controls.Add(control);
			}
			else
			{
				control.Location = new Point(_frameControlsRight, 0);
				_frameControlsRight += control.Width;
				Controls.Add(control);
			}
		}

		/// <summary>
		/// Gives back a system item's place; the items close in the reverse order of their start.
		/// </summary>
		internal void RemoveFrameControl(Control control)
		{
			if (control.Parent == _taskBar)
				_taskControlsLeft = (int)_places[control];
			else
				_frameControlsRight = (int)_places[control];
			_places.Remove(control);
		}

		internal void AddTaskBarButton(TaskBarButton button)
		{
			_taskBar.Controls.Add(button);
			LayoutTaskBarButtons();
		}

		internal void RemoveTaskBarButton(TaskBarButton button)
		{
			_taskBar.Controls.Remove(button);
			LayoutTaskBarButtons();
		}

		private void LayoutTaskBarButtons()
		{
			int x = 0;
			foreach (Control c in _taskBar.Controls)
			{
				if (c is TaskBarButton)
				{
					c.Location = new Point(x, 2);
					x += c.Width;
				}
			}
		}

		internal void SetCloseButton(bool enabled)
		{
			_closeButton.Enabled = enabled;
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			_runtimeEnvironment.RuntimeEngine.TafMaster.CloseActiveViewItem();
		}

		private void OnGui(EventHandler handler)
		{
			if (InvokeRequired)
				BeginInvoke(handler, new object[] { this, EventArgs.Empty });
			else
				handler(this, EventArgs.Empty);
		}

		private void Reflector_ActivateCloseButton(object sender, EventArgs e)
		{
			OnGui(delegate { _closeButton.Enabled = true; });
		}

		private void Reflector_DeactivateCloseButton(object sender, EventArgs e)
		{
			OnGui(delegate { _closeButton.Enabled = false; });
		}

		private void Reflector_ShowCloseButton(object sender, EventArgs e)
		{
			OnGui(delegate { _closeButton.Visible = true; });
		}

		private void Reflector_HideCloseButton(object sender, EventArgs e)
		{
			OnGui(delegate { _closeButton.Visible = false; });
		}

		/// <summary>
		/// Raises the frame, then the forms that the pendant's platform keeps above it: the topmost
		/// forms and the borderless popups. No window manager does that here.
		/// </summary>
		public new void BringToFront()
		{
			base.BringToFront();
			foreach (Form form in Application.OpenForms)
			{
				if (form != this && form.Visible && (form.TopMost || form.FormBorderStyle == FormBorderStyle.None))
					form.BringToFront();
			}
		}

		/// <summary>
		/// A popup that is shown (TafFormBase.Notify "True") comes up in front.
		/// </summary>
		private void Reflector_FormNotify(object sender, TafReflectionMessage message)
		{
			if (message.Message == bool.TrueString)
				OnGui(delegate { BringToFront(); });
		}

		/// <summary>
		/// CloseTaf ends the application: every item is closed, then the frame.
		/// </summary>
		private void Reflector_CloseTaf(object sender, TafReflectionMessage message)
		{
			NetTrace.Write("[Taf] CloseTaf: {0}\n", message.Message);
			OnGui(delegate { _runtimeEnvironment.RuntimeEngine.Site.ShutDown(); });
		}
	}
}
