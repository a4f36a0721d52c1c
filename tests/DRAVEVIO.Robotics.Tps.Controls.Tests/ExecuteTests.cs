using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
	/// <summary>
	/// The hard keys and programmable keys as the pendant raises them, on the virtual controller and the
	/// shipped FP settings (key 1 toggles DO_KEY1 and is blocked in Auto, key 2 is press-release on
	/// DO_KEY2, key 3 pulses DI_KEY3, key 4 moves the program pointer to main).
	/// </summary>
	[TestClass]
	public class ExecuteTests
	{
		private TestSite _site;
		private Controller _ctrl;
		private DeviceServer _keys;
		private TpsExecute _exec;

		/// <summary>Runs a test with the keys handler made on the test's own thread, whose messages it pumps.</summary>
		private void Run(Action test)
		{
			VcModel.Load(VcModel.SeedPath);
			_site = new TestSite();
			_ctrl = new Controller();
			_ctrl.Logon("Default User", "robotics");
			_keys = new DeviceServer();
			_exec = new TpsExecute(null, _site, _keys, _ctrl, new Rapid());
			try
			{
				test();
			}
			finally
			{
				_exec.Dispose();
				_keys.Dispose();
			}
		}

		internal static bool WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 250; i++)
			{
				if (done())
					return true;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return false;
		}

		/// <summary>The open message box with that caption (closed on the way), or null.</summary>
		internal static Form Box(string caption)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f.Text == caption)
				{
					f.Close();
					return f;
				}
			}
			return null;
		}

		private static string Signal(string name)
		{
			return VcModel.Find("Signal", name)["value"];
		}

		private static void Mode(string mode, string state)
		{
			VcModel.Set(VcModel.Controller, "operatingMode", mode);
			VcModel.Set(VcModel.Controller, "state", state);
		}

		/// <summary>Key 1 toggles its output; key 2 sets its output while held.</summary>
		[TestMethod]
		public void ProgrammableKeysWriteTheirOutputs()
		{
			Run(delegate
			{
				DeviceServer.Press("KeyUser1");
				Assert.IsTrue(WaitFor(() => Signal("DO_KEY1") == "1"));
				DeviceServer.Press("KeyUser2");
				Assert.IsTrue(WaitFor(() => Signal("DO_KEY2") == "1"));
				DeviceServer.Press("KeyUser2Released");
				Assert.IsTrue(WaitFor(() => Signal("DO_KEY2") == "0"));
			});
		}

		/// <summary>A key set "not in Auto" does nothing in Auto; without the I/O grant no key writes.</summary>
		[TestMethod]
		public void KeysAreBlockedInAutoAndWithoutTheIOGrant()
		{
			Run(delegate
			{
				Mode("Auto", "MotorsOff");
				DeviceServer.Press("KeyUser1");
				DeviceServer.Press("KeyUser2");
				Assert.IsTrue(WaitFor(() => Signal("DO_KEY2") == "1"));
				Assert.AreEqual("0", Signal("DO_KEY1"));
				_ctrl.Logon("Operator", "operator");
				DeviceServer.Press("KeyUser2Released");
				Assert.IsTrue(WaitFor(() => Box("Access denied") != null));
				Assert.AreEqual("1", Signal("DO_KEY2"));
			});
		}

		/// <summary>The system key moves the program pointer of every task to main and says so.</summary>
		[TestMethod]
		public void SystemKeyMovesThePointerToMain()
		{
			Run(delegate
			{
				ArrayList reset = new ArrayList();
				TafReflectorEventHandler h = delegate(object s, TafReflectionMessage m) { if (m.Message == "RESET_PP") reset.Add(m.Data); };
				TafReflector.SubscribeCategory(this, h, "PRG_KEYS");
				VcModel.Set(VcModel.Find("Task", "T_ROB1"), "programPointer", "routine1");
				DeviceServer.Press("KeyUser4");
				Assert.IsTrue(WaitFor(() => reset.Count == 1));
				TafReflector.UnsubscribeCategory(this, h, "PRG_KEYS");
				Assert.AreEqual("T_ROB1", reset[0]);
				Assert.AreEqual("main", VcModel.Find("Task", "T_ROB1")["programPointer"]);
			});
		}

		/// <summary>In Auto with the motors on, Start runs the program and Stop stops it where it is.</summary>
		[TestMethod]
		public void StartRunsAndStopStopsInAuto()
		{
			Run(delegate
			{
				Mode("Auto", "MotorsOn");
				DeviceServer.Press("KeyStart");
				Assert.IsTrue(WaitFor(() => VcModel.Controller["executionState"] == "Running"));
				VcModel.Set(VcModel.Find("Task", "T_ROB1"), "programPointer", "routine1");
				DeviceServer.Press("KeyStop");
				Assert.IsTrue(WaitFor(() => VcModel.Controller["executionState"] == "Stopped"));
				Assert.AreEqual("routine1", VcModel.Find("Task", "T_ROB1")["programPointer"], "Stop keeps the program pointer");
			});
		}

		/// <summary>In Manual the program starts only from a test view.</summary>
		[TestMethod]
		public void StartInManualNeedsATestView()
		{
			Run(delegate
			{
				Mode("ManualReduced", "MotorsOn");
				DeviceServer.Press("KeyStart");
				Assert.IsTrue(WaitFor(() => Box("No test view") != null));
				Assert.AreEqual("Stopped", VcModel.Controller["executionState"]);
			});
		}

		/// <summary>A simulated instruction asks the operator; the answer goes back to the controller.</summary>
		[TestMethod]
		public void SimulatedInstructionIsAnswered()
		{
			Run(delegate
			{
				VcItem sim = VcModel.Ensure(VcModel.Root, "SimEvent", "sim1");
				VcModel.Set(sim, "text", "TPReadFK\nreg1, \"Continue?\", \"Yes\", \"No\";");
				VcModel.Set(sim, "taskNumber", "1");
				VcModel.Set(sim, "instruction", "TPReadFK");
				Assert.IsTrue(PanelTests.Answer("Simulated instruction", "No"));
				Assert.IsTrue(WaitFor(() => sim["response"] == "FALSE"));
			});
		}

		/// <summary>Once the views are started, turning the key to Auto opens the view set for Auto.</summary>
		[TestMethod]
		public void AutoModeOpensTheConfiguredView()
		{
			Run(delegate
			{
				_exec.AutoStartViews();
				Assert.AreEqual(0, _site.Launched.Count);
				Mode("Auto", "MotorsOff");
				Assert.IsTrue(WaitFor(() => _site.Launched.Count == 1));
				Assert.AreEqual("TpsViewInfo.dll/DRAVEVIO.Robotics.Tps.Views.TpsViewInfo", _site.Launched[0]);
			});
		}
	}
}
