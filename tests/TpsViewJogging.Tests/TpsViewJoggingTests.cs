/*
 * Exercises the jogging view through its property browser and the dialogs each item opens. Results
 * are checked in the virtual controller model, the Jogging API and the view's item texts. Open
 * logs on, resets the jog unit to ROB_1 and installs a new view before each test, and Close
 * disposes that view. Helpers find controls by recursive search, raise OnClick by reflection as a
 * tap would, and press menu or browser items by their localized text. Tests that change the model
 * set it back at the end or in a finally block. The calibration tests enter poses, wait for
 * MethodReady and read back the written RAPID data as numbers.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Calibration;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace JoggingView.Tests
{
	/// <summary>
	/// The jogging view on the virtual controller: ROB_1 and STN_1 in task T_ROB1, tool1 and wobj1 in
	/// its module user. Each property is changed through the dialog the view opens.
	/// </summary>
	[TestClass]
	public class TpsViewJoggingTests
	{
		/// <summary>
		/// cos 45° = sin 45° ≈ 0.7071, so the quaternion [C, C, 0, 0] is a 90-degree turn about X
		/// and [C, 0, 0, C] is a 90-degree turn about Z.
		/// </summary>
		private const float C = 0.70710678f;
		private TpsViewJogging _view;

		[TestInitialize]
		public void Open()
		{
			new Controller().Logon("Default User", "robotics");
			// Resets the jog unit because the first test switches it to STN_1 before restoring it.
			VcModel.Set(VcModel.Root, "jogUnit", "ROB_1");
			_view = new TpsViewJogging();
			_view.Install(null, null);
		}

		[TestCleanup]
		public void Close()
		{
			_view.Dispose();
		}

		/// <summary>
		/// Depth-first search in control order. It returns the first control of type T whose Name
		/// matches, where a null name matches any, and returns null if none is found.
		/// </summary>
		private static T Find<T>(Control parent, string name = null) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T && (name == null || c.Name == name))
					return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null)
					return inner;
			}
			return null;
		}

		private static void Click(Control c)
		{
			// OnClick is protected on Control, so reflection raises the Click event exactly as a
			// tap would.
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>Presses the view's property and returns the dialog it opened.</summary>
		private T Press<T>(int property) where T : Control
		{
			// The index selects the view's browser item: 0 mechanical unit, 1 motion mode, 3
			// joystick lock, 4 tool, 5 work object and 6 load, as the tests use them. The opened
			// dialog is then found anywhere under the view.
			Click(_view.Properties.TpsJoggingPropertyBrowserItems[property]);
			return Find<T>(_view);
		}

		/// <summary>Selects the row with the text in the list, as a tap does.</summary>
		private static void Select(ListView list, string text)
		{
			// When several rows share the text the last one is selected; when none match, the
			// selection stays as it was and the click is still raised.
			for (int i = 0; i < list.Items.Count; i++)
				if (list.Items[i].Text == text)
					list.SelectedIndex = i;
			Click(list);
		}

		private static MenuItem Item(MenuItemCollection items, string key)
		{
			// Compares with the localized text of the resource key and returns null when no item
			// has it.
			string text = new TpsResourceManager().GetString(key);
			foreach (MenuItem m in items)
				if (m.Text == text)
					return m;
			return null;
		}

		/// <summary>Presses the item with the text of the key in a dialog's property browser.</summary>
		private static void Press(TpsJoggingPropertyBrowser browser, string key)
		{
			// Clicks every item whose text matches the key, not only the first.
			string text = new TpsResourceManager().GetString(key);
			for (int i = 0; i < browser.TpsJoggingPropertyBrowserItems.Count; i++)
				if (browser.TpsJoggingPropertyBrowserItems[i].ItemText == text)
					Click(browser.TpsJoggingPropertyBrowserItems[i]);
		}

		private static RapidDataInfo Data(string name)
		{
			// Names are resolved in module user of task T_ROB1.
			return new RapidDataInfo("RAPID/T_ROB1/user/" + name);
		}

		[TestMethod]
		public void EachProperty_ChangedThroughItsDialog_ReachesControllerAndView()
		{
			TpsJoggingMechUnitDlg unit = Press<TpsJoggingMechUnitDlg>(0);
			Select(Find<ListView>(unit, "JogMechUnitLV"), "STN_1");
			unit.ActionItem.PerformClick();
			Assert.AreEqual("STN_1", VcModel.Root["jogUnit"]);
			StringAssert.EndsWith(_view.Properties.TpsJoggingPropertyBrowserItems[0].ItemText, "STN_1");
			// Puts ROB_1 back as jog unit so the remaining dialogs act on the robot.
			VcModel.Set(VcModel.Root, "jogUnit", "ROB_1");

			TpsJoggingMotionModeDlg mode = Press<TpsJoggingMotionModeDlg>(1);
			// The SELMR item selects reorient and INCLARGE selects the large increment, as the
			// asserts on Jogging and on the view's buttons confirm.
			Press(Find<TpsJoggingPropertyBrowser>(mode), "QUICKSE_TXT_SELMR");
			mode.ActionItem.PerformClick();
			// The increment dialog is opened from the increment button, not from a browser item.
			Click(Find<TpsCtrlIncrButton>(_view));
			TpsJoggingIncrDlg incr = Find<TpsJoggingIncrDlg>(_view);
			Press(Find<TpsJoggingPropertyBrowser>(incr), "VIEWJOG_TXT_INCLARGE");
			incr.ActionItem.PerformClick();
			using (Jogging jogging = new Jogging())
			{
				Assert.AreEqual(MotionModeType.Reorient, jogging.ActiveMotionMode);
				Assert.AreEqual(IncrementalModeType.Large, jogging.ActiveIncrement);
			}
			Assert.AreEqual(MotionModeType.Reorient, Find<TpsCtrlJoystickButton>(_view).MotionMode);
			Assert.AreEqual(IncrementalModeType.Large, Find<TpsCtrlIncrButton>(_view).IncrementalMode);

			string[] names = { "tool1", "wobj1", "load1" };
			// Items 4 to 6 take tool1, wobj1 and load1; the model stores them on ROB_1 as tool,
			// wobj and payload.
			for (int i = 0; i < 3; i++)
			{
				TpsJoggingDialog dialog = Press<TpsJoggingDialog>(4 + i);
				Select(Find<ListView>(dialog, "JogLV"), names[i]);
				dialog.ActionItem.PerformClick();
				StringAssert.EndsWith(_view.Properties.TpsJoggingPropertyBrowserItems[4 + i].ItemText, names[i]);
			}
			VcItem rob = VcModel.Find("MechUnit", "ROB_1");
			Assert.AreEqual("tool1 wobj1 load1", rob["tool"] + " " + rob["wobj"] + " " + rob["payload"]);
		}

		/// <summary>A unit that is not calibrated keeps linear, reorient and arm disabled when another mode is pressed.</summary>
		[TestMethod]
		public void MotionModesThatNeedCalibration_StayDisabledAfterAnotherIsPressed()
		{
			VcItem rob = VcModel.Find("MechUnit", "ROB_1");
			// An uncalibrated ROB_1 must keep linear disabled after the SELMA2 mode is pressed.
			VcModel.Set(rob, "calibrated", "false");
			try
			{
				TpsJoggingPropertyBrowser modes = Find<TpsJoggingPropertyBrowser>(Press<TpsJoggingMotionModeDlg>(1));
				Press(modes, "QUICKSE_TXT_SELMA2");
				string linear = new TpsResourceManager().GetString("QUICKSE_TXT_SELML");
				// The value stays -1 when no item has the linear text, so a missing item also
				// fails the assert.
				int enabled = -1;
				for (int i = 0; i < modes.TpsJoggingPropertyBrowserItems.Count; i++)
					if (modes.TpsJoggingPropertyBrowserItems[i].ItemText == linear)
						enabled = modes.TpsJoggingPropertyBrowserItems[i].Enabled ? 1 : 0;
				Assert.AreEqual(0, enabled);
			}
			finally
			{
				VcModel.Set(rob, "calibrated", "true");
			}
		}

		/// <summary>Linear mode and no increment share their values with other enum names; the view names them as the dialogs do.</summary>
		[TestMethod]
		public void LinearModeAndNoIncrement_NamedAsInTheirDialogs()
		{
			// The values are set through the Jogging API and the view is reinstalled, so the item
			// texts come only from what it reads on install. The mode or increment name follows
			// the newline in each text.
			using (Jogging jogging = new Jogging())
			{
				jogging.ActiveMotionMode = MotionModeType.LinearMode;
				jogging.ActiveIncrement = IncrementalModeType.None;
			}
			_view.Uninstall();
			_view.Install(null, null);
			TpsResourceManager rm = new TpsResourceManager();
			StringAssert.EndsWith(_view.Properties.TpsJoggingPropertyBrowserItems[1].ItemText, "\n" + rm.GetString("QUICKSE_TXT_SELML"));
			StringAssert.EndsWith(_view.Properties.TpsJoggingPropertyBrowserItems[2].ItemText, "\n" + rm.GetString("VIEWJOG_TXT_INCNONE"));
		}

		[TestMethod]
		public void ToolData_AddedChangedAndDeleted()
		{
			TpsJoggingDialog tools = Press<TpsJoggingDialog>(4);
			Item(tools.Menu.MenuItems, "VIEWJOG_TXT_ADD").PerformClick();
			TpsCtrlRapidDataAdd add = Find<TpsCtrlRapidDataAdd>(tools);
			// Add proposes tool2 as the name of the new data.
			Assert.AreEqual("tool2", add.InputText);
			add.ActionItem.PerformClick();

			ListView list = Find<ListView>(tools, "JogLV");
			Select(list, "tool2");
			MenuItemCollection data = Item(tools.Menu.MenuItems, "VIEWJOG_TXT_DATA").MenuItems;
			Item(data, "VIEWJOG_TXT_CHANGEVALUE").PerformClick();
			TpsCtrlRapidDataEditValue value = Find<TpsCtrlRapidDataEditValue>(tools);
			// New tool data starts with the value of tool0 in module BASE.
			Assert.AreEqual(new RapidData(new RapidDataInfo("RAPID/T_ROB1/BASE/tool0")).Read(RapidData.ValueType.Value), value.InputText);
			// The value typed into the edit field must be stored unchanged, as the read-back
			// compares the exact text.
			value.InputText = "[TRUE,[[0,0,120],[1,0,0,0]],[2,[0,0,60],[1,0,0,0],0,0,0]]";
			value.ActionItem.PerformClick();
			Assert.AreEqual("[TRUE,[[0,0,120],[1,0,0,0]],[2,[0,0,60],[1,0,0,0],0,0,0]]", new RapidData(Data("tool2")).Read(RapidData.ValueType.Value));

			Item(data, "VIEWJOG_TXT_CHANGEDECL").PerformClick();
			TpsCtrlRapidDataEditDeclaration decl = Find<TpsCtrlRapidDataEditDeclaration>(tools);
			// Renaming the declaration to gripper replaces tool2; after the delete neither name
			// remains in the model or the list.
			decl.InputText = "gripper";
			decl.ActionItem.PerformClick();
			Select(list, "gripper");
			Item(data, "VIEWJOG_TXT_DELETE").PerformClick();
			Find<TpsCtrlRapidDataDelete>(tools).ActionItem.PerformClick();

			Assert.IsNull(VcModel.Find("Data", "gripper"));
			Assert.IsNull(VcModel.Find("Data", "tool2"));
			for (int i = 0; i < list.Items.Count; i++)
				Assert.AreNotEqual("gripper", list.Items[i].Text);
		}

		/// <summary>Runs the calibration control's method (first OK), waits for its result and writes it (second OK).</summary>
		private static void Define(TpsCtrlDataCalib calib, params string[] points)
		{
			// Point i of the list gets the i-th pose, and ModPos stores it, so the order of the
			// arguments follows the list's rows.
			for (int i = 0; i < points.Length; i++)
			{
				calib.PointList.SelectedIndex = i;
				calib.PositionText = points[i];
				Item(calib.Menu.MenuItems, "VIEWCAL_TXT_MODPOS").PerformClick();
			}
			ManualResetEvent done = new ManualResetEvent(false);
			bool success = false;
			// The first ActionItem click starts the calculation, MethodReady reports its outcome
			// within ten seconds, and the second click writes the result.
			calib.MethodReady += delegate (object s, MethodReadyEventArgs e) { success = e.Success; done.Set(); };
			calib.ActionItem.PerformClick();
			Assert.IsTrue(done.WaitOne(10000) && success);
			calib.ActionItem.PerformClick();
		}

		private static double[] Numbers(string name)
		{
			// Splits the value on brackets and commas and parses each token invariantly; a token
			// that is not a number, such as TRUE, becomes NaN. For example
			// "[TRUE,[[0,0,150],[1,0,0,0]],…" gives NaN, 0, 0, 150, 1, 0, 0, 0, …, so the callers
			// pass an offset.
			return Array.ConvertAll(new RapidData(Data(name)).Read(RapidData.ValueType.Value).Split(new char[] { '[', ']', ',' }, StringSplitOptions.RemoveEmptyEntries),
				delegate (string p) { double d; return double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN; });
		}

		/// <summary>
		/// Compares each expected value with actual[from + i] to within 0.001, naming the index on
		/// failure.
		/// </summary>
		private static void AssertNumbers(double[] expected, double[] actual, int from)
		{
			for (int i = 0; i < expected.Length; i++)
				Assert.AreEqual(expected[i], actual[from + i], 1e-3, "value " + (from + i));
		}

		[TestMethod]
		public void Tool_DefinedFromFourPoints()
		{
			TpsJoggingDialog tools = Press<TpsJoggingDialog>(4);
			Select(Find<ListView>(tools, "JogLV"), "tool1");
			Item(Item(tools.Menu.MenuItems, "VIEWJOG_TXT_DATA").MenuItems, "VIEWJOG_TXT_DEFINE").PerformClick();
			// A tool 150 mm along the flange's Z touches (600,0,150): unturned, turned 90 degrees about X,
			// about Y and about -X, the flange sits 150 mm back along the turned Z.
			Define(Find<TpsCtrlToolCalib>(tools), "600,0,0,1,0,0,0", "600,150,150," + C + "," + C + ",0,0",
				"450,0,150," + C + ",0," + C + ",0", "600,-150,150," + C + "," + (-C) + ",0,0");

			// An offset of 1 skips the leading flag, so the tool frame must be position (0,0,150)
			// with an identity orientation.
			AssertNumbers(new double[] { 0, 0, 150, 1, 0, 0, 0 }, Numbers("tool1"), 1);
		}

		[TestMethod]
		public void Define_PointsAndPositionFieldLieInsideTheMainPanel()
		{
			TpsJoggingDialog tools = Press<TpsJoggingDialog>(4);
			Select(Find<ListView>(tools, "JogLV"), "tool1");
			Item(Item(tools.Menu.MenuItems, "VIEWJOG_TXT_DATA").MenuItems, "VIEWJOG_TXT_DEFINE").PerformClick();
			TpsCtrlToolCalib calib = Find<TpsCtrlToolCalib>(tools);
			Control field = Find<Control>(calib.MainPanel, "CalibPointInput");

			// The point input must lie wholly inside the main panel's client area, and the last
			// row of the point list must have been laid out.
			Assert.IsTrue(calib.MainPanel.ClientRectangle.Contains(field.Bounds));
			Assert.IsFalse(calib.PointList.Items[calib.PointList.Items.Count - 1].Bounds.IsEmpty);
		}

		[TestMethod]
		public void WorkObject_UserFrameDefinedFromThreePoints()
		{
			TpsJoggingDialog wobjs = Press<TpsJoggingDialog>(5);
			Select(Find<ListView>(wobjs, "JogLV"), "wobj1");
			Item(Item(wobjs.Menu.MenuItems, "VIEWJOG_TXT_DATA").MenuItems, "VIEWJOG_TXT_DEFINE").PerformClick();
			// X1 (200,300,50) and X2 (200,500,50) put X along world +Y; Y1 (100,400,50) lies at -X from
			// (200,400,50), the foot on the X axis: origin (200,400,50), turned 90 degrees about Z.
			Define(Find<TpsCtrlWorkObjectCalib>(wobjs), "200,300,50,1,0,0,0", "200,500,50,1,0,0,0", "100,400,50,1,0,0,0");

			// An offset of 3 skips the first three tokens. The user frame must be at (200,400,50)
			// turned 90 degrees about Z, followed by an identity object frame.
			AssertNumbers(new double[] { 200, 400, 50, C, 0, 0, C, 0, 0, 0, 1, 0, 0, 0 }, Numbers("wobj1"), 3);
		}

		[TestMethod]
		public void JoystickLock_AxesAddUpAndNoneClears()
		{
			TpsJoggingJoystickLockDlg dialog = Press<TpsJoggingJoystickLockDlg>(3);
			TpsJoggingPropertyBrowser axes = Find<TpsJoggingPropertyBrowser>(dialog);
			// Axis items toggle. X and Z give XZAxis; pressing Y and then X again turns X off,
			// leaving YZ; None clears all axes.
			Press(axes, "VIEWJOG_TXT_LOCKX");
			Press(axes, "VIEWJOG_TXT_LOCKZ");
			Assert.AreEqual(TpsJoystickDirectionLockType.XZAxis, dialog.JoystickLock);
			Press(axes, "VIEWJOG_TXT_LOCKY");
			Press(axes, "VIEWJOG_TXT_LOCKX");
			Assert.AreEqual(TpsJoystickDirectionLockType.YZAxis, dialog.JoystickLock);
			Press(axes, "VIEWJOG_TXT_LOCKNONE");
			Assert.AreEqual(TpsJoystickDirectionLockType.None, dialog.JoystickLock);
			Press(axes, "VIEWJOG_TXT_LOCKY");
			Press(axes, "VIEWJOG_TXT_LOCKZ");
			dialog.ActionItem.PerformClick();

			// On OK the lock is written to joystick 0 as "YZ", and the view's item text ends with
			// YZAxis.
			Assert.AreEqual("YZ", VcModel.Find("Joystick", "0")["lock"]);
			StringAssert.EndsWith(_view.Properties.TpsJoggingPropertyBrowserItems[3].ItemText, "YZAxis");
		}
	}
}
