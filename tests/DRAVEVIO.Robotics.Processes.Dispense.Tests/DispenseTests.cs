using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static DRAVEVIO.Robotics.Processes.Tests.ViewDriver;

namespace DRAVEVIO.Robotics.Processes.Dispense.Tests
{
	/// <summary>
	/// The Dispense desktop and its views on the virtual controller's dispense task T_ROB1 (module
	/// DPBASE, beads and equipments in DPUSER; equipments 1 and 3 shown, 2 hidden).
	/// </summary>
	[TestClass]
	public class DispenseTests
	{
		private static readonly TpsResourceManager Rm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Dispense.strings", TafAssembly.Load("FlexPendantDispenseTexts.dll"));
		private static readonly IOSystem Io = new Controller().IOSystem;
		private readonly List<Control> _open = new List<Control>();
		private TpsViewDispenseWelcome _desktop;

		[TestInitialize]
		public void Start()
		{
			new DRAVEVIO.Robotics.Dcl.Controller().Logon("Default User", "robotics");
			Root("operatingMode", "ManualReduced");
			VcModel.Set(VcModel.Controller, "executionState", "Stopped");
			Data("cur_bead", "\"bead1\"");
			Data("cur_equipment", "1");
			Data("bead1", "[100,100,0,0]");
			Data("dp_fl_corr_en", "TRUE");
			Data("dp_dry_run", "FALSE");
			Data("dp_glob_fl1_corr", "100");
			Data("dp_glob_fl2_corr", "100");
			Io.GetSignal("doEqu1Active").Value = 0;
			Pump(100);
			_desktop = new TpsViewDispenseWelcome();
			Host(_desktop);
		}

		[TestCleanup]
		public void Stop()
		{
			for (int i = _open.Count - 1; i >= 0; i--)
				_open[i].Dispose();
			Pump(100);
		}

		// The desktop offers manual actions in manual mode and greys them when the key turns to Auto.
		[TestMethod]
		public void DesktopGreysManualActionsInAuto()
		{
			Control manual = (Control)Field(_desktop, "_picManualActions");
			Assert.IsTrue(manual.Enabled);

			Root("operatingMode", "Auto");

			Assert.IsTrue(Until(() => !manual.Enabled));
		}

		// The status view names the current equipment by its number (3 is the second one shown)
		// and follows the bead.
		[TestMethod]
		public void StatusFollowsEquipmentAndBead()
		{
			DispenseViewStatus status = (DispenseViewStatus)OpenView("_picStatus", "_dispenseViewStatus");
			object instruction = Field(status, "_dispInstruction");
			Control eq = (Control)Field(instruction, "_lblEquipmentValue");
			Control bead = (Control)Field(instruction, "_lblBeadValue");
			Assert.AreEqual("1 - Glue", eq.Text);

			Data("cur_equipment", "3");
			Data("cur_bead", "\"bead2\"");

			Assert.IsTrue(Until(() => eq.Text == "3 - Sealer"));
			Assert.IsTrue(Until(() => bead.Text == "bead2"));
		}

		// The equipment's flow correction 105 is shown with its warning; the global 100 without.
		[TestMethod]
		public void StatusWarnsOfEquipmentCorrection()
		{
			object corr = Field(OpenView("_picStatus", "_dispenseViewStatus"), "_dispCorrFlow");
			Assert.AreEqual("105", ((Control)Field(corr, "_corrF1ValueEq")).Text);
			Assert.IsTrue(((Control)Field(corr, "_picWarning1")).Visible);
			Assert.AreEqual("100", ((Control)Field(corr, "_corrF1ValueGlobal")).Text);
			Assert.IsFalse(((Control)Field(corr, "_picWarning2")).Visible);
		}

		// The Task menu switches the status view to another dispensing task and back.
		[TestMethod]
		public void TaskMenuSwitchesStatusTask()
		{
			VcItem task = VcModel.Ensure(VcModel.Root, "Task", "T_ROB2");
			VcItem module = VcModel.Ensure(task, "Module", "DPBASE");
			foreach (string name in new[] { "cur_bead", "cur_equipment", "int_dp_data" })
				foreach (KeyValuePair<string, string> a in VcModel.Find("Data", name).Attr)
					VcModel.Ensure(module, "Data", name).Attr[a.Key] = a.Value;
			try
			{
				_desktop = new TpsViewDispenseWelcome();
				Host(_desktop);
				DispenseViewStatus status = (DispenseViewStatus)OpenView("_picStatus", "_dispenseViewStatus");
				Control taskName = (Control)Field(Field(status, "_dispProgram"), "_lblTaskValue");
				DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem second = (DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem)Field(status, "_miDpTask2");
				second.PerformClick();
				Assert.AreEqual("T_ROB2", taskName.Text);
				Assert.IsTrue(second.Checked);
				((DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem)Field(status, "_miDpTask1")).PerformClick();
				Assert.AreEqual("T_ROB1", taskName.Text);
			}
			finally
			{
				VcModel.Root.Children.Remove(task);
			}
		}

		// The bead shortcut of the status view edits the current bead and OK writes it.
		[TestMethod]
		public void BeadShortcutWritesBead()
		{
			object instruction = Field(OpenView("_picStatus", "_dispenseViewStatus"), "_dispInstruction");
			Call(instruction, "beadButton_Clicked", this, EventArgs.Empty);
			DataEditView edit = (DataEditView)((DataShortcut)Field(instruction, "_dataShortcut")).DataView;
			edit.Boxes[0].Text = "90";

			Call(edit, "ActionItem_Click", this, EventArgs.Empty);

			Assert.AreEqual("[90,100,0,0]", Value("bead1"));
		}

		// The process-signals view toggles the Active output on and off.
		[TestMethod]
		public void ProcessSignalsToggleActiveOutput()
		{
			object signals = Field(OpenView("_picProcessSignals", "_dispenseViewProcessSignals"), "_statusSignals");
			Control active = (Control)Field(signals, "_btnActive");
			Call(signals, "_btnActive_Click", active, EventArgs.Empty);
			Assert.IsTrue(Until(() => Io.GetSignal("doEqu1Active").Value == 1));
			Assert.IsTrue(Until(() => ((TpsCtrlPicButtonEx)active).UpImage == Rm.GetImage("DPdigital_1_button_up.gif")));

			Call(signals, "_btnActive_Click", active, EventArgs.Empty);

			Assert.IsTrue(Until(() => Io.GetSignal("doEqu1Active").Value == 0));
		}

		// In Auto the status signals are lamps; no button is there to write with.
		[TestMethod]
		public void ProcessSignalsAreLampsInAuto()
		{
			Root("operatingMode", "Auto");
			Pump(100);
			object signals = Field(OpenView("_picProcessSignals", "_dispenseViewProcessSignals"), "_statusSignals");
			Control group = (Control)Field(signals, "_groupBox");
			Assert.IsFalse(group.Controls.Contains((Control)Field(signals, "_btnActive")));
			Assert.IsTrue(group.Controls.Contains((Control)Field(signals, "_active")));
		}

		// A user without UAS_IO_WRITE is told access is denied and the output stays.
		[TestMethod]
		public void ProcessSignalsRefuseUserWithoutIoWrite()
		{
			string user = VcModel.Controller["user"];
			VcModel.Set(VcModel.Controller, "user", "Operator");
			try
			{
				object signals = Field(OpenView("_picProcessSignals", "_dispenseViewProcessSignals"), "_statusSignals");
				Call(signals, "_btnActive_Click", Field(signals, "_btnActive"), EventArgs.Empty);

				Assert.IsTrue(Until(() => BoxShown(Rm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"))));
				Assert.AreEqual(0f, Io.GetSignal("doEqu1Active").Value);
			}
			finally
			{
				VcModel.Set(VcModel.Controller, "user", user);
			}
		}

		// The process-data view lists the task's beads and equipments.
		[TestMethod]
		public void ProcessDataListsBeadsAndEquipments()
		{
			DispenseViewData view = (DispenseViewData)OpenView("_picProcessData", "_dispenseViewProcessData");
			List<string> names = new List<string>();
			foreach (string row in view.List.Items)
				names.Add(row.Split(' ')[0]);
			CollectionAssert.AreEqual(new[] { "bead1", "bead2", "equ1", "equ3" }, names);
		}

		// Flow correction steps and dry mode are written when the manual view closes.
		[TestMethod]
		public void ManualActionsWriteCorrectionsAndDryOnClose()
		{
			DispenseViewManual manual = (DispenseViewManual)OpenView("_picManualActions", "_dispenseViewManualActions");
			object corr = Field(manual, "_dispenseFlowCorr");
			Click(corr, "_picPlus5");
			Click(corr, "_picPlus5");
			Click(corr, "_picMinus1");
			((RadioButton)Field(corr, "_rbtnF2")).Checked = true;
			Click(corr, "_picMinus5");
			Click(corr, "_pic100");
			object wetDry = Field(manual, "_dispenseWetDryMode");
			Call(wetDry, "_picWetDry_Click", this, EventArgs.Empty);

			Call(manual, "ActionItem_Click", this, EventArgs.Empty);

			Assert.AreEqual("109", Value("dp_glob_fl1_corr"));
			Assert.AreEqual("100", Value("dp_glob_fl2_corr"));
			Assert.AreEqual("TRUE", Value("dp_dry_run"));
		}

		// A correction above DP_MAX_FL_CORR is refused: nothing is written and the view stays open.
		[TestMethod]
		public void ManualActionsRefuseCorrectionAboveLimit()
		{
			Data("dp_glob_fl1_corr", "198");
			DispenseViewManual manual = (DispenseViewManual)OpenView("_picManualActions", "_dispenseViewManualActions");
			Click(Field(manual, "_dispenseFlowCorr"), "_picPlus5");

			Call(manual, "ActionItem_Click", this, EventArgs.Empty);

			Assert.AreEqual("198", Value("dp_glob_fl1_corr"));
			Assert.IsFalse(manual.IsDisposed);
			Assert.IsTrue(Until(() => BoxShown(string.Format(Rm.GetString("OPTGLD_ERROR_TXT_WRITEDATA"), ""))));
		}

		// With dp_fl_corr_en FALSE at start the correction buttons are disabled.
		[TestMethod]
		public void ManualCorrectionDisabledWhenNotEnabled()
		{
			Data("dp_fl_corr_en", "FALSE");
			_desktop = new TpsViewDispenseWelcome();
			Host(_desktop);
			DispenseViewManual manual = (DispenseViewManual)OpenView("_picManualActions", "_dispenseViewManualActions");
			Assert.IsFalse(((Control)Field(Field(manual, "_dispenseFlowCorr"), "_groupBoxFlowCorr")).Enabled);
		}

		// The manual view closes itself without writing when the key turns to Auto.
		[TestMethod]
		public void ManualActionsCloseWithoutWritingInAuto()
		{
			DispenseViewManual manual = (DispenseViewManual)OpenView("_picManualActions", "_dispenseViewManualActions");
			Click(Field(manual, "_dispenseFlowCorr"), "_picPlus1");

			Root("operatingMode", "Auto");

			Assert.IsTrue(Until(() => BoxShown(Rm.GetString("OPTGLD_MSGBOX_MANUAL_AUTOMODE"))));
			Assert.AreEqual("100", Value("dp_glob_fl1_corr"));
		}

		// A deactivated desktop leaves the status view as it was; Activate reads the controller again.
		[TestMethod]
		public void ActivateRereadsStatus()
		{
			DispenseViewStatus status = (DispenseViewStatus)OpenView("_picStatus", "_dispenseViewStatus");
			Control bead = (Control)Field(Field(status, "_dispInstruction"), "_lblBeadValue");
			((ITpsViewActivation)_desktop).Deactivate();
			Data("cur_bead", "\"bead2\"");
			Pump(200);
			Assert.AreEqual("bead1", bead.Text);

			((ITpsViewActivation)_desktop).Activate();

			Assert.AreEqual("bead2", bead.Text);
		}

		private Control OpenView(string button, string view)
		{
			Call(_desktop, "DispenseDesktopClicked", Field(_desktop, button), EventArgs.Empty);
			Control c = (Control)Field(_desktop, view);
			Assert.IsNotNull(c, view);
			return c;
		}

		private static void Click(object owner, string button)
		{
			Call(owner, "_pic_Click", Field(owner, button), EventArgs.Empty);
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
			_open.Add(form);
			_open.Add(control);
			Pump(50);
		}

		private static bool BoxShown(string text)
		{
			return Box(t => t.StartsWith(text.Trim())) != null;
		}
	}
}
