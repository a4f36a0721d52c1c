using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Processes;
using DRAVEVIO.Robotics.Processes.Spot;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static DRAVEVIO.Robotics.Processes.Tests.ViewDriver;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
	/// <summary>
	/// The Spot views on the virtual controller's spot task T_ROB1 (module SPOTBASE, spot data in
	/// SpotUser) and the I/O of guns 1 and 2. The controller is changed as the robot would change it.
	/// </summary>
	[TestClass]
	public class SpotTests
	{
		private static readonly TpsResourceManager Rm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Spot.strings", TafAssembly.Load("SpotTexts.dll"));
		private static readonly IOSystem Io = new Controller().IOSystem;
		private readonly List<Control> _open = new List<Control>();
		private SpotSystem _spot;

		[TestInitialize]
		public void Start()
		{
			new DRAVEVIO.Robotics.Dcl.Controller().Logon("Default User", "robotics");
			Root("operatingMode", "ManualReduced");
			Root("state", "MotorsOn");
			Root("offPath", "false");
			VcModel.Set(TaskItem(), "executionState", "Stopped");
			VcModel.Set(VcModel.Find("MechUnit", "STN_1"), "calibrated", "true");
			Data("curr_spot_name", "[\"spot10\",\"\"]");
			Data("curr_gun_name", "[\"gun1\",\"\"]");
			Data("spot10", "[1,2000,2,0.5]");
			Set("G1_air_ok", 1);
			Set("G1_water_start", 0);
			Set("G1_prog_no", 0);
			Pump(200);
			_spot = new SpotSystem(Rm);
		}

		[TestCleanup]
		public void Stop()
		{
			foreach (Control c in _open)
				c.Dispose();
			_spot.Dispose();
			Pump(100);
		}

		// The desktop offers manual actions in manual mode and greys them when the key turns to Auto.
		[TestMethod]
		public void DesktopGreysManualActionsInAuto()
		{
			TpsViewSpotWelcome view = new TpsViewSpotWelcome();
			Host(view);
			((ITpsViewSetup)view).Install(null, null);
			Control manual = (Control)Field(view, "_btnManualActions");
			Assert.IsTrue(manual.Enabled);

			Root("operatingMode", "Auto");

			Assert.IsTrue(Until(() => !manual.Enabled));
		}

		// The status view follows curr_spot_name and the gun's status signals.
		[TestMethod]
		public void StatusFollowsSpotDataAndStatusSignals()
		{
			SpotViewStatus status = Status();
			Control spotName = (Control)Field(Field(status, "_spotInstruction"), "_lblSpotNameValue");
			PictureBox airOk = (PictureBox)Field(Field(status, "_spotSignals"), "_imageAirOk");
			Assert.AreEqual("spot10", spotName.Text);
			Assert.AreSame(Rm.GetImage("SWdigital_1.gif"), airOk.Image);

			Data("curr_spot_name", "[\"spot20\",\"\"]");
			Set("G1_air_ok", 0);

			Assert.IsTrue(Until(() => spotName.Text == "spot20"));
			Assert.IsTrue(Until(() => airOk.Image == Rm.GetImage("SWdigital_0.gif")));
		}

		// The spot shortcut of the status view opens the data view on spotdata, and the status
		// view keeps following its task after that view has closed.
		[TestMethod]
		public void SpotShortcutOpensSpotDataAndStatusKeepsItsTask()
		{
			SpotViewStatus status = Status();
			object instruction = Field(status, "_spotInstruction");
			Call(instruction, "btnSpot_Clicked", this, EventArgs.Empty);
			SpotViewData data = (SpotViewData)Field(instruction, "_dataShortcut");
			Assert.AreEqual("spotdata", Field(data, "_selectedDataType"));

			data.CloseMe();
			Data("curr_spot_name", "[\"spot20\",\"\"]");

			Control spotName = (Control)Field(instruction, "_lblSpotNameValue");
			Assert.IsTrue(Until(() => spotName.Text == "spot20"));
		}

		// In the equipment view a digital output is set with "1" and a group output written with the
		// keypad.
		[TestMethod]
		public void EquipmentViewSetsOutputAndGroupOutput()
		{
			SpotViewProcess view = EquipmentView("Water and air");
			Assert.IsFalse(BoxShown(Rm.GetString("SPOT_MSGBOX_TXT_WATERANDAIRSIGNALCHANGEERROR")));
			ListView outputs = (ListView)Field(Field(view, "_spotOutputSignals"), "_listViewOutputSignals");
			Select(outputs, "G1_water_start");
			Call(Field(view, "_spotOutputSignals"), "_onIOSignalItemClick", outputs, EventArgs.Empty);
			view.Menu.MenuItems[1].PerformClick();
			Assert.IsTrue(Until(() => Io.GetSignal("G1_water_start").Value == 1));
			view.Dispose();

			SpotViewProcess cabinet = EquipmentView("Process cabinet");
			object groups = Field(cabinet, "_spotGroupSignals");
			Select((ListView)Field(groups, "_listViewGroupSignals"), "G1_prog_no");
			Call(groups, "_onGroupSignalItemClick", this, EventArgs.Empty);
			cabinet.Menu.MenuItems[0].PerformClick();
			((TextBox)Field(groups, "_numpadTextbox")).Text = "12";
			Press((Control)Field(cabinet, "_numPad"), "OK");
			Assert.IsTrue(Until(() => ((GroupSignal)Io.GetSignal("G1_prog_no")).GroupValue == 12));
		}

		// In Auto the equipment view writes nothing.
		[TestMethod]
		public void EquipmentViewRefusesOutputInAuto()
		{
			Root("operatingMode", "Auto");
			Pump(100);
			SpotViewProcess view = EquipmentView("Water and air");
			ListView outputs = (ListView)Field(Field(view, "_spotOutputSignals"), "_listViewOutputSignals");
			Select(outputs, "G1_water_start");
			Call(Field(view, "_spotOutputSignals"), "_onIOSignalItemClick", outputs, EventArgs.Empty);
			view.Menu.MenuItems[1].PerformClick();

			Pump(200);
			Assert.AreEqual(0f, Io.GetSignal("G1_water_start").Value);
		}

		// The data view lists the task's spotdata with the module of each.
		[TestMethod]
		public void DataViewListsSpotData()
		{
			SpotViewData view = Open(new SpotViewData(_spot, Rm, CtrlOperatingMode.ManualReduced, "spotdata", "T_ROB1"));
			ListView list = (ListView)Field(Field(view, "_spotDataListView"), "_lvData");
			List<string> rows = new List<string>();
			foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item in list.Items)
				rows.Add(item.Text + " " + item.SubItems[2].Text);
			CollectionAssert.IsSubsetOf(new[] { "spot10 SpotUser", "spot20 SpotUser" }, rows);
		}

		// A spotdata field is edited within MAX_TIP_FORCE, undone, edited again and written with OK.
		[TestMethod]
		public void EditWritesFieldWithinLimitAfterUndo()
		{
			object edit = Edit("spot10");
			EnterValue(edit, "tip_force :=", "4000");
			Call(edit, "OnUndoClick", this, EventArgs.Empty);
			Assert.AreEqual("[1,2000,2,0.5]", Field(edit, "_changedRapidValues"));

			EnterValue(edit, "tip_force :=", "4500");
			Call(edit, "ActionItem_Click", this, EventArgs.Empty);

			Assert.AreEqual("[1,4500,2,0.5]", Value("spot10"));
		}

		// A write that the controller refuses is reported, and Undo brings back the stored record.
		[TestMethod]
		public void EditReportsARefusedWrite()
		{
			object edit = Edit("spot10");
			EnterValue(edit, "tip_force :=", "4500");
			VcItem data = VcModel.Find("Data", "spot10");
			int index = data.Parent.Children.IndexOf(data);
			data.Parent.Children.Remove(data);
			try
			{
				Call(edit, "ActionItem_Click", this, EventArgs.Empty);
			}
			finally
			{
				data.Parent.Children.Insert(index, data);
			}
			Control box = Box(t => t.Contains("spot10"));
			Assert.IsNotNull(box);
			_open.Add(box);
			Press(box, Rm.GetString("COMMON_TXT_OK"));
			Call(edit, "OnUndoClick", this, EventArgs.Empty);
			Assert.AreEqual("[1,2000,2,0.5]", Field(edit, "_changedRapidValues"));
		}

		// A value above MAX_TIP_FORCE is refused by the keypad and the record stays.
		[TestMethod]
		public void EditRefusesValueAboveLimit()
		{
			object edit = Edit("spot10");
			EnterValue(edit, "tip_force :=", "6000");
			Assert.AreEqual(5000.0, ((DRAVEVIO.Robotics.Tps.Controls.TpsCtrlNumPadWrapper)Field(edit, "_numPad")).Max);
			Assert.AreEqual("[1,2000,2,0.5]", Field(edit, "_changedRapidValues"));
		}

		// A record in a NoStepin module (SPOTBASE) opens with its fields disabled.
		[TestMethod]
		public void EditIsRefusedInProtectedModule()
		{
			object edit = Edit("spot1");
			ListView rows = (ListView)Field(edit, "_lvData");
			Assert.IsTrue(rows.Items.Count > 1);
			Assert.IsFalse(rows.Items[1].Enabled);
		}

		// A manual action of the gun panel calls its service routine; with the motors off it is refused.
		[TestMethod]
		public void ManualActionRunsServiceRoutineOnlyWithMotorsOn()
		{
			SpotViewManualAction view = Open(new SpotViewManualAction(_spot, Rm, CtrlOperatingMode.ManualReduced, "T_ROB1"));
			object panel = Field(view, "_spotPneumaticGunPanel");
			Call(panel, "ManualActionClicked", Field(panel, "_btnWeld"), EventArgs.Empty);
			Assert.IsTrue(Until(() => TaskItem()["calledRoutine"] == "ManSpot"));

			TaskItem()["calledRoutine"] = string.Empty;
			Root("state", "MotorsOff");
			Pump(100);
			Call(panel, "ManualActionClicked", Field(panel, "_btnCloseGun"), EventArgs.Empty);

			Assert.AreEqual(string.Empty, TaskItem()["calledRoutine"]);
			Assert.IsTrue(Until(() => BoxShown(Rm.GetString("COMMON_TXT_STATEMOFF"))));
		}

		// Off its path, a manual action asks how to regain it, and Yes runs the routine with a regain.
		[TestMethod]
		public void ManualActionOffPathRunsRoutineAfterRegainAnswer()
		{
			Root("offPath", "true");
			SpotViewManualAction view = Open(new SpotViewManualAction(_spot, Rm, CtrlOperatingMode.ManualReduced, "T_ROB1"));
			object panel = Field(view, "_spotPneumaticGunPanel");
			Call(panel, "ManualActionClicked", Field(panel, "_btnWeld"), EventArgs.Empty);
			Assert.IsTrue(Until(() => BoxShown(Rm.GetString("VIEWRCO_TXT_REGAINMSG2"))));
			Assert.AreEqual(string.Empty, TaskItem()["calledRoutine"]);

			Press(Box(t => t == Rm.GetString("VIEWRCO_TXT_REGAINMSG2")), Rm.GetString("COMMON_TXT_YES"));

			Assert.IsTrue(Until(() => TaskItem()["calledRoutine"] == "ManSpot"));
			Assert.IsFalse(VcModel.Controller.Flag("offPath"));
		}

		// A routine running forward is reported when manual actions open; No cancels it.
		[TestMethod]
		public void RunningRoutineIsOfferedAndCancelledWithNo()
		{
			VcModel.Set(TaskItem(), "executionState", "Running");
			VcModel.Set(TaskItem(), "calledRoutine", "ManSpot");
			Pump(100);
			ServiceRoutine routine = Open(new ServiceRoutine(Rm));
			routine.CheckActiveRoutine(_spot.SpotTasks);
			Control box = (Control)Field(routine, "_activRoutineMsg");
			Assert.IsNotNull(box);

			Press(box, Rm.GetString("COMMON_TXT_NO"));

			Assert.IsTrue(Until(() => TaskItem()["calledRoutine"] == string.Empty));
		}

		private SpotViewStatus Status()
		{
			SpotViewStatus status = Open(new SpotViewStatus(_spot, Rm, CtrlOperatingMode.ManualReduced, "T_ROB1"));
			status.Subscribe();
			return status;
		}

		private SpotViewProcess EquipmentView(string caption)
		{
			SpotViewProcess view = Open(new SpotViewProcess(_spot, Rm, CtrlOperatingMode.ManualReduced));
			foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem item in ((DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem)Field(view, "_miView")).MenuItems)
				if (item.Text == caption)
					item.PerformClick();
			return view;
		}

		/// <summary>The edit view of the spotdata record, opened from the data view's list.</summary>
		private object Edit(string record)
		{
			SpotViewData view = Open(new SpotViewData(_spot, Rm, CtrlOperatingMode.ManualReduced, "spotdata", "T_ROB1"));
			object list = Field(view, "_spotDataListView");
			Select((ListView)Field(list, "_lvData"), record);
			Call(list, "_lvData_ItemActivate", this, EventArgs.Empty);
			Call(view, "Value_Click", this, EventArgs.Empty);
			object edit = Field(view, "_spotEditDataView");
			_open.Add((Control)edit);
			return edit;
		}

		/// <summary>Edits one field of the edit view with the keypad and presses OK on it.</summary>
		private void EnterValue(object edit, string field, string value)
		{
			Select((ListView)Field(edit, "_lvData"), field);
			Call(edit, "_lvData_ItemActivate", this, EventArgs.Empty);
			((TextBox)Field(edit, "_numpadTextbox")).Text = value;
			Press((Control)Field(edit, "_numPad"), "OK");
		}

		private T Open<T>(T control) where T : Control
		{
			Host(control);
			return control;
		}

		private void Host(Control control)
		{
			Form form = new Form();
			form.Size = new System.Drawing.Size(660, 420);
			if (control is Form)
				((Form)control).TopLevel = false;
			form.Controls.Add(control);
			form.Show();
			control.Show();
			_open.Add(control);
			_open.Add(form);
			Pump(50);
		}

		private static void Select(ListView list, string text)
		{
			for (int i = 0; i < list.Items.Count; i++)
				if (list.Items[i].Text == text)
					list.SelectedIndex = i;
			Assert.AreEqual(text, list.SelectedItem.Text);
		}

		private static void Press(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
				if (c is Button && c.Text == text)
				{
					((Button)c).PerformClick();
					Pump(50);
					return;
				}
			Assert.Fail("No button " + text);
		}

		private static bool BoxShown(string text)
		{
			return Box(t => t == text) != null;
		}

		private static VcItem TaskItem()
		{
			return VcModel.Find("Task", "T_ROB1");
		}

		private static void Set(string name, float value)
		{
			Signal s = Io.GetSignal(name);
			if (s is GroupSignal)
				((GroupSignal)s).GroupValue = (uint)value;
			else
				s.Value = value;
		}
	}
}
