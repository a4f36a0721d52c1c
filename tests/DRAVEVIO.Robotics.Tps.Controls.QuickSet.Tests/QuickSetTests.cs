/*
 * Drives the quick set system item inside a real main frame on the virtual controller seed and
 * checks each change in the controller model. Start writes a configuration with one system item,
 * builds the frame, and uses reflection to load that configuration and create the item, then finds
 * the quick set control. Open raises a mouse-down on that control to show the bar form once,
 * caches the bar in _bar, and taps one of the bar's buttons to get an option panel. Later Open
 * calls in the same test reuse that bar. Taps call the protected click handler and then pump
 * messages, and ExecuteWait polls a condition while pumping so that assertions on later effects do
 * not fail at once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Controls.QuickSet.Tests
{
	/// <summary>The QuickSet as a system item of the program (on the SmartTpu3 platform) on the shipped
	/// seed: its bar, each option panel, and the jog keys.</summary>
	[TestClass]
	public class QuickSetTests
	{
		/// <summary>
		/// The main form built from the temporary configuration; it is closed and disposed after
		/// each test.
		/// </summary>
		private MainFrame _frame;
		/// <summary>
		/// The first TpsQuickSet found under the frame once the system items exist; Open sends the
		/// mouse-down that opens the bar to this control.
		/// </summary>
		private TpsQuickSet _quickSet;
		/// <summary>
		/// Null until the first Open call, which finds the bar among the application's open forms
		/// rather than under the frame; Stop closes it separately.
		/// </summary>
		private Quickbar _bar;

		[TestInitialize]
		public void Start()
		{
			// Each test starts from a freshly loaded seed, so speed, mode or jog unit changes from
			// one test do not carry into the next.
			VcModel.Load(VcModel.SeedPath);
			DclBase.Platform = DevicePlatform.SmartTpu3;
			// The configuration names one system item, the quick set, which is what
			// CreateSystemItems is expected to build here.
			string config = Path.Combine(Path.GetTempPath(), "QuickSetTests.xml");
			File.WriteAllText(config, "<TpsConfiguration><SystemItems>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.Controls.dll' Type='DRAVEVIO.Robotics.Tps.Controls.TpsQuickSet'/>"
				+ "</SystemItems></TpsConfiguration>");
			_frame = (MainFrame)new TafVC(config).MainVCform;
			// MainFrame.Start without its message loop (the framework's parts are internal).
			object engine = Get(Get(_frame, "RuntimeEnvironment"), "RuntimeEngine");
			// The same file is loaded into the component manager before CreateSystemItems runs,
			// and the next assert requires that call to return true.
			Call(Get(engine, "TafComponentManager"), "LoadConfiguration", config);
			_frame.Show();
			Assert.IsTrue((bool)Call(Get(engine, "TafMaster"), "CreateSystemItems"));
			_quickSet = Find<TpsQuickSet>(_frame);
		}

		[TestCleanup]
		public void Stop()
		{
			// _bar is still null in tests that never called Open.
			if (_bar != null)
				_bar.Close();
			_frame.Close();
			_frame.Dispose();
		}

		/// <summary>
		/// Reads an instance property of any visibility. With a wrong name, GetProperty returns
		/// null and the call throws NullReferenceException.
		/// </summary>
		private static object Get(object o, string property)
		{
			return o.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o, null);
		}

		/// <summary>
		/// Looks among public methods only, by name alone, so an overloaded name makes GetMethod
		/// throw AmbiguousMatchException.
		/// </summary>
		private static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method).Invoke(o, args);
		}

		/// <summary>A tap on the control.</summary>
		private static void Tap(Control c)
		{
			// Invokes the protected Control.OnClick directly, which raises Click without mouse
			// input, then pumps messages so posted work runs before the test checks.
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
			Application.DoEvents();
		}

		/// <summary>
		/// Searches depth-first in child order and returns the first control of type T, visible or
		/// not, or null when the tree has none.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T)
					return (T)c;
				T found = Find<T>(c);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Looks only at the direct children of parent and matches the exact text with its spaces,
		/// such as "- 5 %"; returns null when no button matches.
		/// </summary>
		private static TpsCtrlPicButtonEx ButtonOf(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
				if (c is TpsCtrlPicButtonEx && c.Text == text)
					return (TpsCtrlPicButtonEx)c;
			return null;
		}

		/// <summary>Opens the bar and the option panel of the quick button at index.</summary>
		private TpsQuickSetBase Open(int index)
		{
			if (_bar == null)
			{
				// A left mouse-down on the quick set control opens the bar, which is then taken
				// from the open forms. If several Quickbar forms were open, the last one
				// enumerated is kept.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_quickSet, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
				foreach (Form f in Application.OpenForms)
					if (f is Quickbar)
						_bar = (Quickbar)f;
			}
			// The bar's buttons are the children of its first Panel, in order. Tapping one sets
			// Option to the matching panel; for example, index 4 gives the speed panel.
			Tap(Find<Panel>(_bar).Controls[index]);
			return _bar.Option;
		}

		private static string Attr(string attr)
		{
			// Values come back as strings from the controller item, so numbers are compared as
			// text, for example "95".
			return VcModel.Controller[attr];
		}

		[TestMethod]
		public void BarOpensWithOneButtonPerQuickObject()
		{
			Assert.IsNotNull(_quickSet);
			Open(0);
			Assert.IsNotNull(_bar, "the bar opens");
			Assert.AreEqual(7, Find<Panel>(_bar).Controls.Count, "mech unit, increment, run mode, step mode, speed, tasks, lead-through");
		}

		[TestMethod]
		public void SpeedButtonsReachTheSpeedRatioAndTheDisplayFollows()
		{
			TpsQuickSetBase speed = Open(4);
			Assert.IsInstanceOfType(speed, typeof(TpsSpeedForm));
			// The test expects 95 after a single - 5 % tap, so it assumes the seed starts the
			// ratio at 100.
			Tap(ButtonOf(speed, "- 5 %"));
			Assert.AreEqual("95", Attr("speedRatio"));
			Tap(ButtonOf(speed, "25 %"));
			Assert.AreEqual("25", Attr("speedRatio"));
			// Spaces are stripped before the comparison, so a label reading "25 %" or "25%" both
			// match; the label is polled because it updates after the ratio changes.
			Assert.IsTrue(ExecuteWait(() => Array.Exists(ToArray(speed.Controls), c => c is Label && c.Text.Replace(" ", "") == "25%")));
		}

		[TestMethod]
		public void SpeedStaysWithin0And100()
		{
			TpsQuickSetBase speed = Open(4);
			// From 98, + 5 % would give 103, which is clamped to 100; the + 1 % that follows
			// leaves it at 100.
			new Controller().SpeedRatio = 98;
			Tap(ButtonOf(speed, "+ 5 %"));
			Assert.AreEqual("100", Attr("speedRatio"));
			Tap(ButtonOf(speed, "+ 1 %"));
			Assert.AreEqual("100", Attr("speedRatio"));
			// From 3, - 5 % would give -2, which is clamped to 0.
			new Controller().SpeedRatio = 3;
			Tap(ButtonOf(speed, "- 5 %"));
			Assert.AreEqual("0", Attr("speedRatio"));
		}

		[TestMethod]
		public void SpeedInAutoAt100IsLockedWithoutTheGrant()
		{
			// The user and the mode are both set before Open, so the panel builds its buttons in
			// Auto with that user's grants.
			new Controller().Logon("Operator", "operator");
			VcModel.Set(VcModel.Controller, "operatingMode", "Auto");
			TpsQuickSetBase speed = Open(4);
			Assert.IsFalse(ButtonOf(speed, "- 5 %").Visible, "no UAS_SPEED_DECREASE at 100 % in Auto");
		}

		[TestMethod]
		public void StepModeRunModeTasksAndMechUnitAreSet()
		{
			// Each Open in this test reuses the same bar and taps a different button: 3 for step
			// mode, 2 for run mode, 5 for tasks and 0 for the mechanical unit.
			TpsQuickSetBase step = Open(3);
			Tap(Field(step, "_cmdStepOver"));
			Assert.AreEqual(ExecutionMode.StepOver, Rapid.ExecutionMode);

			TpsRunModeForm run = (TpsRunModeForm)Open(2);
			Tap(ButtonOf(run, "Single cycle"));
			Assert.AreEqual("Once", Attr("executionCycle"));

			TpsTaskForm tasks = (TpsTaskForm)Open(5);
			tasks.SelectTask("T_ROB1", false);
			// Task selection is read back as the text "false" on the task item, not as a bool.
			Assert.AreEqual("false", VcModel.Find("Task", "T_ROB1")["selected"]);

			TpsQuickSetBase units = Open(0);
			// Setting SelectedItem on the list is enough to change the jog unit; no tap is needed.
			Find<ListBox>(units).SelectedItem = "STN_1";
			Assert.AreEqual("STN_1", Attr("jogUnit"));
		}

		[TestMethod]
		public void IncrementPanelSetsTheIncrementAndTheButtonImage()
		{
			TpsQuickSetBase incr = Open(1);
			TpsCtrlPicButtonEx small = (TpsCtrlPicButtonEx)Field(incr, "_cmdSmall");
			Tap(small);
			// Both the increment and the image copied to the bar's button at index 1 are polled,
			// because they change after the tap.
			Assert.IsTrue(ExecuteWait(() => new Jogging().ActiveIncrement == IncrementalModeType.Small));
			Assert.IsTrue(ExecuteWait(() => small.UpImage == ((TpsCtrlPicButtonEx)Find<Panel>(_bar).Controls[1]).UpImage), "the quick bar button shows the increment");
		}

		/// <summary>Edits the user-defined linear step (mm) on the numpad and presses OK.</summary>
		private static void EditLinearStep(TpsQuickSetBase incr, string mm)
		{
			// Polls until the row whose tag reads INCLINEAR is selected; the result of this wait
			// is not checked.
			DRAVEVIO.Robotics.Tps.Windows.Forms.ListView list = (DRAVEVIO.Robotics.Tps.Windows.Forms.ListView)Field(incr, "_listView");
			ExecuteWait(() =>
			{
				foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item in list.Items)
					if (item.Tag.ToString() == "INCLINEAR")
						list.SelectedItem = item;
				return list.SelectedItem != null;
			});
			// Calls the private item-click handler with the list as sender; the numpad fields used
			// next are reached only after this call.
			incr.GetType().GetMethod("_OnItemClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(incr, new object[] { list, EventArgs.Empty });
			Field(incr, "_numpadTextbox").Text = mm;
			Control numpad = Field(incr, "_numpad");
			// Clicks every button labelled OK on the numpad. If there is none, the edit is left
			// unconfirmed.
			foreach (Control key in numpad.Controls)
				if (key is Button && key.Text == "OK")
					((Button)key).PerformClick();
		}

		[TestMethod]
		public void UserDefinedStepIsWrittenInMetresWithinItsLimit()
		{
			new Controller().Logon("Default User", "robotics");
			TpsQuickSetBase incr = Open(1);
			Tap(Field(incr, "_cmdUserDef"));
			Assert.IsTrue(ExecuteWait(() => new Jogging().ActiveIncrement == IncrementalModeType.UserDef));
			((Button)typeof(TpsQuickSetBase).GetField("_cmdHalfOrDouble", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(incr)).PerformClick();
			// The step is typed in mm and stored in metres, so 3 becomes 0.003 below, while 9 is
			// refused and leaves the stored 0.001.
			EditLinearStep(incr, "9");
			Assert.AreEqual("0.001", VcModel.Find("MechUnit", "ROB_1")["incrLinear"], "9 mm is above the 5 mm limit");
			EditLinearStep(incr, "3");
			Assert.AreEqual("0.003", VcModel.Find("MechUnit", "ROB_1")["incrLinear"]);
		}

		[TestMethod]
		public void LeadthroughIsSwitchedOnAndOff()
		{
			TpsQuickSetBase lead = Open(6);
			Assert.IsInstanceOfType(lead, typeof(TpsLeadthroughForm));
			Tap(Field(lead, "_cmdOn"));
			// Lead-through is read from the model's root item, not from the controller item.
			Assert.AreEqual("SWITCH_ON", VcModel.Root["leadThrough"]);
			Tap(Field(lead, "_cmdOff"));
			Assert.AreEqual("SWITCH_OFF", VcModel.Root["leadThrough"]);
		}

		/// <summary>
		/// Looks up a private instance field on the runtime type only. A private field declared on
		/// a base class is not found this way, which is why _cmdHalfOrDouble is read through
		/// typeof(TpsQuickSetBase). The cast throws if the value is not a Control.
		/// </summary>
		private static Control Field(object o, string name)
		{
			return (Control)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		[TestMethod]
		public void JogKeysCycleUnitAndIncrementOutsideAuto()
		{
			// The mechanical-unit key moves the jog unit on to STN_1, and the increment key then
			// turns incremental jogging on.
			DeviceServer.Press("KeyMechsRelease");
			Assert.IsTrue(ExecuteWait(() => Attr("jogUnit") == "STN_1"));
			DeviceServer.Press("KeyIncrementRelease");
			Assert.IsTrue(ExecuteWait(() => new Jogging().ActiveIncrement != IncrementalModeType.No));

			VcModel.Set(VcModel.Controller, "operatingMode", "Auto");
			// A condition that is never true makes ExecuteWait pump messages for its full run of
			// about 1.2 s, so the mode change is processed before the next key.
			ExecuteWait(() => false);
			DeviceServer.Press("KeyMechsRelease");
			// Expecting false uses up the whole wait; pressing the key again must not move the jog
			// unit on to ROB_1.
			Assert.IsFalse(ExecuteWait(() => Attr("jogUnit") == "ROB_1"), "the keys do nothing in Auto");
		}

		private static bool ExecuteWait(Func<bool> condition)
		{
			// Polls at most 40 times, 30 ms apart, for about 1.2 s in all, then evaluates the
			// condition once more so a late true still counts.
			for (int i = 0; i < 40 && !condition(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(30);
			}
			return condition();
		}

		private static Control[] ToArray(Control.ControlCollection controls)
		{
			// The collection is copied into an array so that Array.Exists and Array.Find can be
			// used on it.
			Control[] all = new Control[controls.Count];
			controls.CopyTo(all, 0);
			return all;
		}
	}
}
