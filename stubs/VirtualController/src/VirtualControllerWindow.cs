// Stand-in for the robot controller's cabinet and the pendant's hardware: the "Virtual controller"
// window with the operating-mode key, motors on/off, system failure and the hard keys, a row that
// sets the value of a signal or RAPID datum, as the process's I/O and programs would, and one that
// announces a simulated instruction of a task. When the first Dcl Controller is created and the
// environment variable VC_WINDOW is 1, it opens on the pendant's UI thread (Mono's WinForms has one GUI
// thread); the model's events still come from its worker thread.
namespace DRAVEVIO.Robotics.VirtualController
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Internal;

	public class VirtualControllerWindow : Form
	{
		private static bool _opened;
		private Label _status;
		private CheckBox _offPath;
		private Label _answer;
		private int _simulated;

		/// <summary>Opens the window once, when VC_WINDOW is 1: non-modal, shown by the pendant's message loop
		/// when it is first idle, so on the pendant's UI thread.</summary>
		public static void OpenIfWanted()
		{
			lock (typeof(VirtualControllerWindow))
			{
				if (_opened || Environment.GetEnvironmentVariable("VC_WINDOW") != "1")
					return;
				_opened = true;
			}
			Application.Idle += ShowOnIdle;
		}

		private static void ShowOnIdle(object sender, EventArgs e)
		{
			Application.Idle -= ShowOnIdle;
			new VirtualControllerWindow().Show();
		}

		public VirtualControllerWindow()
		{
			Text = "Virtual controller";
			ClientSize = new Size(330, 495);
			// Beside the pendant's 640 x 480 window.
			StartPosition = FormStartPosition.Manual;
			Location = new Point(680, 20);
			FlowLayoutPanel p = new FlowLayoutPanel();
			p.Dock = DockStyle.Fill;
			Controls.Add(p);

			_status = new Label();
			_status.Size = new Size(310, 70);
			p.Controls.Add(_status);

			ComboBox mode = new ComboBox();
			mode.DropDownStyle = ComboBoxStyle.DropDownList;
			mode.Items.AddRange(new object[] { "Auto", "ManualReduced", "ManualFull" });
			mode.SelectedItem = VcModel.Controller["operatingMode"];
			mode.SelectedIndexChanged += delegate { Controller.TurnModeKey((string)mode.SelectedItem); };
			p.Controls.Add(mode);

			p.Controls.Add(Button("Motors on", delegate { Set("state", "MotorsOn"); }));
			p.Controls.Add(Button("Motors off", delegate { Set("state", "MotorsOff"); }));
			CheckBox fail = new CheckBox();
			fail.Text = "System failure";
			fail.CheckedChanged += delegate { Set("state", fail.Checked ? "SysFail" : "MotorsOff"); };
			p.Controls.Add(fail);
			// The robot off its path: a start without a regain mode is answered as one that must regain it.
			_offPath = new CheckBox();
			_offPath.Text = "Off path";
			_offPath.CheckedChanged += delegate { Set("offPath", _offPath.Checked ? "true" : "false"); };
			p.Controls.Add(_offPath);

			p.Controls.Add(Button("Remote request", delegate { Controller.RemoteMastershipRequest(true); }));
			p.Controls.Add(Button("Remote release", delegate { Controller.RemoteMastershipRequest(false); }));
			Key(p, "Start", "KeyStart", "KeyStartRelease");
			Key(p, "Stop", "KeyStop", null);
			Key(p, "Forward", "KeyForward", "KeyForwardReleased");
			Key(p, "Backward", "KeyBackward", "KeyBackwardReleased");
			for (int i = 1; i <= 4; i++)
				Key(p, "P" + i, "KeyUser" + i, "KeyUser" + i + "Released");
			Key(p, "Hold-to-run", "KeyHoldToRun1", "KeyHoldToRun1Released");
			Key(p, "Mech unit", null, "KeyMechsRelease");
			Key(p, "Lin/Reor", null, "KeyMotionModeLRRelease");
			Key(p, "Axes 1-3/4-6", null, "KeyMotionModeA12Release");
			Key(p, "Increment", null, "KeyIncrementRelease");
			CheckBox enable = new CheckBox();
			enable.Text = "Enabling device";
			enable.Checked = true;
			enable.CheckedChanged += delegate { Set("enableDevice", enable.Checked ? "true" : "false"); };
			p.Controls.Add(enable);

			ComboBox item = new ComboBox();
			item.Width = 200;
			foreach (string kind in new string[] { "Signal", "Data" })
				foreach (VcItem i in VcModel.Root.All(kind))
					item.Items.Add(kind + " " + i.Name);
			TextBox value = new TextBox();
			value.Width = 100;
			item.SelectedIndexChanged += delegate { value.Text = Selected(item)["value"]; };
			p.Controls.Add(item);
			p.Controls.Add(value);
			p.Controls.Add(Button("Set value", delegate { SetValue(Selected(item), value.Text); }));

			TextBox instruction = new TextBox();
			instruction.Width = 200;
			ComboBox task = new ComboBox();
			task.DropDownStyle = ComboBoxStyle.DropDownList;
			task.Width = 100;
			foreach (VcItem t in VcModel.Root.Items("Task"))
				task.Items.Add(t.Name);
			task.SelectedIndex = 0;
			p.Controls.Add(instruction);
			p.Controls.Add(task);
			p.Controls.Add(Button("Simulate", delegate { Simulate(instruction.Text, task.SelectedIndex + 1); }));
			_answer = new Label();
			_answer.Width = 200;
			p.Controls.Add(_answer);

			VcModel.Changed += OnChanged;
			ShowStatus();
		}

		private static void Set(string attr, string value)
		{
			VcModel.Set(VcModel.Controller, attr, value);
		}

		/// <summary>Sets a value as the controller takes it; a refused one is shown.</summary>
		private void SetValue(VcItem item, string value)
		{
			try
			{
				if (item != null)
					VcModel.SetValue(item, value.Trim());
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, ex.Message, Text);
			}
		}

		/// <summary>Announces a simulated instruction, its name and arguments as typed ("TPReadFK reg1, ...;"), in
		/// the task of that number, as a program running it would; the pendant's answer is shown below.</summary>
		private void Simulate(string instruction, int taskNumber)
		{
			string[] nameArgs = instruction.Trim().Split(new char[] { ' ' }, 2);
			if (nameArgs[0] == string.Empty)
				return;
			VcItem sim = VcModel.Ensure(VcModel.Root, "SimEvent", "window" + (++_simulated));
			VcModel.Set(sim, "text", nameArgs[0] + "\n" + (nameArgs.Length > 1 ? nameArgs[1] : string.Empty));
			VcModel.Set(sim, "taskNumber", taskNumber.ToString());
			_answer.Text = nameArgs[0] + ": waiting for the answer";
			VcModel.Set(sim, "instruction", nameArgs[0]);
		}

		/// <summary>The signal or datum picked or typed ("Signal name" or "Data name"); null if there is none.</summary>
		private static VcItem Selected(ComboBox item)
		{
			string[] kindName = item.Text.Trim().Split(new char[] { ' ' }, 2);
			if (kindName.Length < 2)
				return null;
			return VcModel.Find(kindName[0].ToLower() == "data" ? "Data" : "Signal", kindName[1].Trim());
		}

		private static Button Button(string text, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.Width = 95;
			b.Click += click;
			return b;
		}

		/// <summary>A hard key: pressing raises the press event, releasing the release event.</summary>
		private static void Key(Control parent, string text, string press, string release)
		{
			Button b = Button(text, null);
			if (press != null)
				b.MouseDown += delegate { DeviceServer.Press(press); };
			if (release != null)
				b.MouseUp += delegate { DeviceServer.Press(release); };
			parent.Controls.Add(b);
		}

		private void OnChanged(VcItem item, string attr)
		{
			if ((item == VcModel.Controller || item.Kind == "MechUnit") && IsHandleCreated)
				BeginInvoke(new MethodInvoker(ShowStatus));
			else if (item.Kind == "SimEvent" && attr == "response" && IsHandleCreated)
				BeginInvoke(new MethodInvoker(delegate { _answer.Text = item["instruction"] + ": answered " + item["response"]; }));
		}

		private void ShowStatus()
		{
			VcItem c = VcModel.Controller;
			VcItem u = VcModel.Find("MechUnit", c["jogUnit"]) ?? new VcItem("MechUnit", null);
			_offPath.Checked = c.Flag("offPath");
			_status.Text = string.Format("{0}: {1}, {2}, {3}, {4}%\nUser: {5}\nJog {6}: {7}, increment {8}\n{9}, {10}, {11}",
				c.Name, c["state"], c["operatingMode"], c["executionState"], c["speedRatio"], c["user"],
				u.Name, u["motionMode"], u["increment"], u["tool"], u["wobj"], u["payload"]);
		}
	}
}
