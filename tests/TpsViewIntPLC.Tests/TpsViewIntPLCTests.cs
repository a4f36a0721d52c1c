/*
 * Drives the integrated PLC view against controller I/O signals. Each test sets signals through
 * the shared IOSystem and shows the view in a new Form on a chosen tab. It then acts through
 * private handlers and controls reached by reflection, and checks signal values or displayed text.
 * Open resets the slot, role, connection, mode, error and output signals before every test. Tests
 * that change slot or role signals do so before Show, so the view is built from those values.
 * Watch records every value a signal passes through, so a pulse that has already fallen back is
 * still seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static DRAVEVIO.Robotics.Processes.Tests.ViewDriver;
using TpsViewIntPLC;
using View = TpsViewIntPLC.TpsViewIntPLC;
using TabControl = System.Windows.Forms.TabControl;
using ComboBox = System.Windows.Forms.ComboBox;

namespace TpsViewIntPLC.Tests
{
	/// <summary>
	/// The integrated PLC view on the virtual controller's PLC signals: a PM571 CPU, a DC532 in slot 1, a
	/// DX522 in slot 2 and an AX521 in slot 3. Signals are changed through the controller as the PLC would.
	/// </summary>
	[TestClass]
	public class TpsViewIntPLCTests
	{
		/// <summary>
		/// Static and shared by all tests, so signal values left by one test stay until Open writes
		/// them again.
		/// </summary>
		private static readonly IOSystem Io = new Controller().IOSystem;
		private Form _form;
		private View _view;

		[TestInitialize]
		public void Open()
		{
			// Every test starts as the default user; the refusal test logs on as Operator and
			// restores this user in its finally block.
			new DRAVEVIO.Robotics.Dcl.Controller().Logon("Default User", "robotics");
			// Slots 1 to 3 report modules 1, 2 and 3; the tab tests clear one of them before Show
			// to empty that slot.
			Set("PLC_SYSSIG_IN_ModuleSlot1", 1);
			Set("PLC_SYSSIG_IN_ModuleSlot2", 2);
			Set("PLC_SYSSIG_IN_ModuleSlot3", 3);
			Set("PLC_SYSSIG_OUT_IsMaster", 1);
			Set("PLC_SYSSIG_OUT_IsConnected", 1);
			Set("PLC_SYSSIG_IN_RunMode", 0);
			Set("PLC_SYSSIG_IN_ErrState", 0);
			// Outputs, their feedback and the analog output start at 0, so a toggle reads as 1 and
			// analog steps count from zero.
			Set("PLC_FWDSIG_OUT_Slot1_DO1", 0);
			Set("PLC_FBSIG_IN_Slot1_DO1", 0);
			Set("PLC_FWDSIG_OUT_Slot3_AO1", 0);
			Pump(300);
		}

		[TestCleanup]
		public void Close()
		{
			// Null when a test failed before Show created the form.
			if (_form != null)
				_form.Dispose();
		}

		private void Show(int tab)
		{
			_form = new Form();
			_view = new View();
			_form.Controls.Add(_view);
			_view.Visible = true;
			((ITpsViewSetup)_view).Install(null, null);
			_form.Show();
			((ITpsViewActivation)_view).Activate();
			Tabs.SelectedIndex = tab;
			Pump(100);
		}

		/// <summary>
		/// Group signals take an unsigned integer, so the float is truncated (3.7 would write 3);
		/// other signals take the float unchanged.
		/// </summary>
		private static void Set(string name, float value)
		{
			Signal s = Io.GetSignal(name);
			if (s is GroupSignal)
				((GroupSignal)s).GroupValue = (uint)value;
			else
				s.Value = value;
		}

		private static float Get(string name)
		{
			return Io.GetSignal(name).Value;
		}

		/// <summary>
		/// These accessors read the view's private fields by name, so renaming tabView, cpuPanel,
		/// display or the label fields breaks the tests.
		/// </summary>
		private TabControl Tabs { get { return (TabControl)Field(_view, "tabView"); } }
		private CPUPanel Cpu { get { return (CPUPanel)Field(_view, "cpuPanel"); } }
		private string Lcd { get { return ((LCDDisplay)Field(Cpu, "display")).Value; } }
		private string Title(string label) { return ((TpsLabel)Field(_view, label)).Title; }

		private void Click(string button)
		{
			// Invokes the CPU panel's private handler of that name, with the test object as
			// sender.
			Call(Cpu, button, this, EventArgs.Empty);
		}

		private void Tap(int tab, int x, int y)
		{
			// Sends a left mouse-down at client point (x, y) to the last control of the tab page,
			// the one the slot tests treat as the I/O panel.
			Call(Tabs.TabPages[tab].Controls[Tabs.TabPages[tab].Controls.Count - 1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			Pump(100);
		}

		/// <summary>The values the named signal takes while the action runs.</summary>
		private static List<float> Watch(string name, Action action)
		{
			List<float> seen = new List<float>();
			Signal s = Io.GetSignal(name);
			// Adds to the list are locked, so concurrent Changed handlers cannot corrupt it.
			s.Changed += (o, e) => { lock (seen) seen.Add(e.NewSignalState.Value); };
			action();
			// The wait after the action gives a pulse time to rise and fall; callers then look for
			// 1 among the recorded values.
			Pump(800);
			return seen;
		}

		[TestMethod]
		public void OneTabPerModuleAfterTheCpuTab()
		{
			Show(0);
			Assert.AreEqual("PM571 CPU", Tabs.TabPages[0].Text);
			Assert.AreEqual("DC532 Slot1", Tabs.TabPages[1].Text);
			Assert.AreEqual("DX522 Slot2", Tabs.TabPages[2].Text);
			Assert.AreEqual("AX521 Slot3", Tabs.TabPages[3].Text);
		}

		[TestMethod]
		public void CpuMonitorFollowsItsSignals()
		{
			Show(0);
			Assert.AreEqual(" StoP ", Lcd);
			Set("PLC_SYSSIG_IN_RunMode", 1);
			Set("PLC_SYSSIG_IN_CpuLoad", 3);
			Set("PLC_SYSSIG_IN_BattLoad", 1);
			Set("PLC_SYSSIG_IN_ErrState", 1);
			// With these inputs the display reads " run  ", and load 3 and battery 1 show as
			// "100%" and "20%".
			Assert.IsTrue(Until(() => Lcd == " run  " && Title("loadBox") == "100%" && Title("batteryBox") == "20%"));
			Assert.IsTrue(Until(() => ((LEDBox)Field(Cpu, "errorBox")).State));
			// Once the connection drops, the display shows "AC 500" whatever RunMode holds.
			Set("PLC_SYSSIG_OUT_IsConnected", 0);
			Assert.IsTrue(Until(() => Lcd == "AC 500"));
		}

		[TestMethod]
		public void RunButtonPulsesStartWhenStoppedAndStopWhenRunning()
		{
			Show(0);
			// A stopped CPU answers the run button with a ProgStart pulse, a running one with
			// ProgStop; after disconnection RunMode becomes Reseted and no start pulse is sent.
			CollectionAssert.Contains(Watch("PLC_SYSSIG_OUT_ProgStart", () => Click("RunButton_Click")), 1f);
			Set("PLC_SYSSIG_IN_RunMode", 1);
			Assert.IsTrue(Until(() => Cpu.RunMode == RunMode.Running));
			CollectionAssert.Contains(Watch("PLC_SYSSIG_OUT_ProgStop", () => Click("RunButton_Click")), 1f);
			Set("PLC_SYSSIG_OUT_IsConnected", 0);
			Assert.IsTrue(Until(() => Cpu.RunMode == RunMode.Reseted));
			CollectionAssert.DoesNotContain(Watch("PLC_SYSSIG_OUT_ProgStart", () => Click("RunButton_Click")), 1f);
		}

		[TestMethod]
		public void WarmAndColdResetPulse()
		{
			Show(0);
			// The value button pulses the warm reset, the config button the cold reset.
			CollectionAssert.Contains(Watch("PLC_SYSSIG_OUT_ResetWarm", () => Click("ValueButton_Click")), 1f);
			CollectionAssert.Contains(Watch("PLC_SYSSIG_OUT_ResetCold", () => Click("ConfigButton_Click")), 1f);
		}

		[TestMethod]
		public void DiagnosisStepsThroughTheErrorAndOkAcknowledges()
		{
			Show(0);
			// With ErrState at 0, a diagnosis tap leaves the status text unchanged.
			Click("DiagButton_Click");
			Assert.AreEqual(" StoP ", Lcd, "a tap with no error shows nothing");
			Set("PLC_SYSSIG_IN_ErrClass", 1);
			Set("PLC_SYSSIG_IN_ErrCode", 5);
			Set("PLC_SYSSIG_IN_ErrComp", 11);
			Set("PLC_SYSSIG_IN_ErrDevice", 2);
			Set("PLC_SYSSIG_IN_ErrModule", 3);
			Set("PLC_SYSSIG_IN_ErrChannel", 4);
			Set("PLC_SYSSIG_IN_ErrState", 1);
			// Clearing the output first means a later value of 2 can only come from the OK
			// handler.
			Set("PLC_SYSSIG_OUT_ErrState", 0);
			Pump(200);
			string[] shown = new string[6];
			// The diagnosis button steps through five screens and wraps round on the sixth tap.
			// Its numbers are padded to three digits, so 5 shows as "005" and 11 as "011".
			for (int i = 0; i < 6; i++)
			{
				Click("DiagButton_Click");
				shown[i] = Lcd;
			}
			CollectionAssert.AreEqual(new[] { "E2 005", "d1 011", "d2 002", "d3 003", "d4 004", "E2 005" }, shown);
			// OK returns the display to the run state and acknowledges by writing 2 to the output
			// ErrState.
			Click("OkButton_Click");
			Assert.AreEqual(" StoP ", Lcd);
			Assert.IsTrue(Until(() => Get("PLC_SYSSIG_OUT_ErrState") == 2));
		}

		[TestMethod]
		public void RoleIsReadFromAndWrittenToIsMaster()
		{
			// IsMaster is cleared before the view is built, so the role box starts on Slave; each
			// later selection is written back as 1 or 0.
			Set("PLC_SYSSIG_OUT_IsMaster", 0);
			Pump(100);
			Show(0);
			ComboBox role = (ComboBox)Field(_view, "roleBox");
			Assert.AreEqual(ApplicationRole.Slave, role.SelectedItem);
			role.SelectedItem = ApplicationRole.Master;
			Assert.IsTrue(Until(() => Get("PLC_SYSSIG_OUT_IsMaster") == 1));
			role.SelectedItem = ApplicationRole.Slave;
			Assert.IsTrue(Until(() => Get("PLC_SYSSIG_OUT_IsMaster") == 0));
		}

		[TestMethod]
		public void DigitalOutputToggledAndItsLedFollowsTheFeedback()
		{
			Show(1);
			// This point on the slot 1 panel sets the forward DO1 signal. The LED at index 16 of
			// the panel's fields follows the feedback signal, not the forward one.
			Tap(1, 196, 20);
			Assert.IsTrue(Until(() => Get("PLC_FWDSIG_OUT_Slot1_DO1") == 1));
			object led = ((IList)Field(Tabs.TabPages[1].Controls[1], "fields"))[16];
			Assert.IsFalse((bool)led.GetType().GetProperty("Value").GetValue(led, null));
			Set("PLC_FBSIG_IN_Slot1_DO1", 1);
			Assert.IsTrue(Until(() => (bool)led.GetType().GetProperty("Value").GetValue(led, null)));
			// A tap at (20, 20) lands on an input, and the forward input signal stays 0.
			Tap(1, 20, 20);
			Assert.AreEqual(0f, Get("PLC_FWDSIG_IN_Slot1_DI1"), "inputs are not written");
		}

		[TestMethod]
		public void WithoutTheIoWriteGrantATapOnAnOutputShowsTheRefusal()
		{
			DRAVEVIO.Robotics.Dcl.Controller c = new DRAVEVIO.Robotics.Dcl.Controller();
			// The Operator account lacks the I/O write grant, so the tap must show a message box
			// with the refusal code and leave DO1 at 0.
			c.Logon("Operator", "operator");
			try
			{
				Show(1);
				Tap(1, 196, 20);
				Assert.IsTrue(Until(() => RefusalShown(_form)));
				Assert.AreEqual(0f, Get("PLC_FWDSIG_OUT_Slot1_DO1"));
			}
			finally
			{
				c.Logon("Default User", "robotics");
			}
		}

		/// <summary>
		/// Searches the control tree depth first for a GTPUMessageBox whose private _text holds the
		/// code.
		/// </summary>
		private static bool RefusalShown(Control c)
		{
			if (c is GTPUMessageBox && ((string)Field(c, "_text")).Contains("0xc0048415"))
				return true;
			foreach (Control child in c.Controls)
				if (RefusalShown(child))
					return true;
			return false;
		}

		[TestMethod]
		public void AnalogOutputSteppedUpDownAndZeroed()
		{
			Show(3);
			AnalogSignal ao = (AnalogSignal)Io.GetSignal("PLC_FWDSIG_OUT_Slot3_AO1");
			// Each step is 1% of the range. For example, with MaxValue 10 the step is 0.1: two
			// taps at x 249 give 0.2, a tap at x 194 adds MinValue/100, and x 226 sets 0.
			float step = ao.MaxValue / 100f;
			Tap(3, 189 + 60, 20);
			Tap(3, 189 + 60, 20);
			Assert.AreEqual(2 * step, Get("PLC_FWDSIG_OUT_Slot3_AO1"), 1e-4);
			Tap(3, 189 + 5, 20);
			Assert.AreEqual(2 * step + ao.MinValue / 100f, Get("PLC_FWDSIG_OUT_Slot3_AO1"), 1e-4);
			Tap(3, 189 + 37, 20);
			Assert.AreEqual(0f, Get("PLC_FWDSIG_OUT_Slot3_AO1"));
		}

		[TestMethod]
		public void AnalogStepsStayInsideTheSignalLimits()
		{
			AnalogSignal ao = (AnalogSignal)Io.GetSignal("PLC_FWDSIG_OUT_Slot3_AO1");
			Show(3);
			// The value sits half a step inside the limit, so a further step would cross it, and
			// the tap must leave the value unchanged; the same check is made at MinValue.
			Set("PLC_FWDSIG_OUT_Slot3_AO1", ao.MaxValue - ao.MaxValue / 200f);
			Pump(200);
			Tap(3, 189 + 60, 20);
			Assert.AreEqual(ao.MaxValue - ao.MaxValue / 200f, Get("PLC_FWDSIG_OUT_Slot3_AO1"), 1e-4);
			Set("PLC_FWDSIG_OUT_Slot3_AO1", ao.MinValue - ao.MinValue / 200f);
			Pump(200);
			Tap(3, 189 + 5, 20);
			Assert.AreEqual(ao.MinValue - ao.MinValue / 200f, Get("PLC_FWDSIG_OUT_Slot3_AO1"), 1e-4);
		}

		[TestMethod]
		public void ATabBeyondThePanelsRevertsToTheLastTab()
		{
			// Slot 3 is emptied, which disables tab 3. Selecting it falls back to tab 1, and the
			// slot 1 panel keeps its events enabled.
			Set("PLC_SYSSIG_IN_ModuleSlot3", 0);
			Pump(100);
			Show(1);
			Assert.IsFalse(Tabs.TabPages[3].Enabled);
			Tabs.SelectedIndex = 3;
			Assert.AreEqual(1, Tabs.SelectedIndex, "a tab beyond the two panels is not kept");
			Assert.IsTrue(((IOPanel)Tabs.TabPages[1].Controls[1]).EventsEnabled);
		}

		[TestMethod]
		public void AnEmptySlotDisablesItsOwnTab()
		{
			// Only the empty slot's tab is disabled, so slot 3 stays available and the selected
			// slot 2 tab keeps its panel's events enabled.
			Set("PLC_SYSSIG_IN_ModuleSlot1", 0);
			Pump(100);
			Show(2);
			Assert.IsFalse(Tabs.TabPages[1].Enabled);
			Assert.IsTrue(Tabs.TabPages[3].Enabled);
			Assert.AreEqual(2, Tabs.SelectedIndex, "the slot 2 tab is kept");
			Assert.IsTrue(((IOPanel)Tabs.TabPages[2].Controls[1]).EventsEnabled);
		}

		[TestMethod]
		public void TheAnalogSlotShowsItsWarning()
		{
			Show(3);
			// On the analog slot the view shows tpsLabel3 with its LED warning text.
			TpsLabel warning = (TpsLabel)Field(_view, "tpsLabel3");
			Assert.IsTrue(warning.Visible);
			StringAssert.StartsWith(warning.Title, "A lit LED marks an analog value");
		}
	}
}
