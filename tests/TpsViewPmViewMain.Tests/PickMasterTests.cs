/*
 * Drives the production views and their PmProject through private handlers and fields reached by
 * reflection. The views run against PmRuntime seeded from an XML file beside the test assembly.
 * Init shuts the runtime down and sets the seed before each test, so each test starts from the
 * seeded projects Pal, Run and Old. Cleanup shuts it down again and runs the message loop briefly,
 * so messages still being handed out reach views that exist. Asynchronous results are awaited with
 * Pump, which polls a condition for up to ten seconds while processing messages and then asserts
 * it. Started opens and runs a project, and Production shows the production view on an activated
 * flow row. Message boxes are found over their owner by text and answered through the button
 * tagged with the chosen result.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using DRAVEVIO.Robotics.Processes.PickMaster;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace TpsViewPmViewMain.Tests
{
	/// <summary>
	/// The PickMaster jobs through the view's own code, on the PickMaster runtime stand-in seeded
	/// with PickMasterTest.xml.
	/// </summary>
	[TestClass]
	public class PickMasterTests
	{
		/// <summary>
		/// One resource manager, loaded from the text assembly, serves every view and supplies the
		/// expected message texts.
		/// </summary>
		private static TpsResourceManager Res = new TpsResourceManager("DRAVEVIO.Robotics.Processes.PickMaster.strings", TafAssembly.Load("PmFlexPendantTexts.dll"));
		private static MessageBoxEventArgs Ok = new MessageBoxEventArgs(DialogResult.OK, "OK", null);

		[TestInitialize]
		public void Init()
		{
			// Shutting down first discards the state of an earlier test; the seed must be set
			// before anything starts the runtime again.
			PmRuntime.Shutdown();
			PmRuntime.SeedFile = Path.Combine(Path.GetDirectoryName(typeof(PickMasterTests).Assembly.Location), "PickMasterTest.xml");
		}

		/// <summary>The runtime ends; messages it is still handing to the views are let through.</summary>
		[TestCleanup]
		public void Cleanup()
		{
			PmRuntime.Shutdown();
			// For 300 ms the loop keeps processing window messages.
			DateTime end = DateTime.Now.AddMilliseconds(300);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		private static T Get<T>(object o, string field)
		{
			// Walks up the base types because GetField with NonPublic does not return private
			// fields declared in a base class; the most derived match wins, and
			// MissingFieldException is thrown when no type has the field.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(field);
		}

		private static void Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				// DeclaredOnly limits each lookup to one type, so a method declared on the most
				// derived type is chosen before a base one of the same name.
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (m != null)
				{
					m.Invoke(o, args);
					return;
				}
			}
			throw new MissingMethodException(method);
		}

		private static void Click(Control c)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>Presses the keys on a numeric keypad.</summary>
		private static void Keys(TpsCtrlNumPadWrapper pad, params string[] keys)
		{
			foreach (string k in keys)
				Call(pad, "OnKey", pad.Controls.Cast<Control>().First(c => c.Text == k), EventArgs.Empty);
		}

		/// <summary>Runs the message loop until the condition holds, for at most ten seconds.</summary>
		private static void Pump(Func<bool> until)
		{
			// The loop ends on success or after ten seconds, and the assert re-evaluates the
			// condition once, so a timeout fails the test.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!until() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.IsTrue(until());
		}

		private static T Shown<T>(T c) where T : Control
		{
			// Reading Handle creates the window handle, so the control can be driven without being
			// shown.
			IntPtr h = c.Handle;
			return c;
		}

		/// <summary>The message box open over owner whose text holds text.</summary>
		private static GTPUMessageBox Box(Control owner, string text)
		{
			// Looks only at the owner's direct children and takes the last box whose private text
			// contains the given text.
			return owner.Controls.OfType<GTPUMessageBox>().LastOrDefault(b => Get<string>(b, "_text").Contains(text));
		}

		/// <summary>Answers the box open over owner whose text holds text.</summary>
		private static void Answer(Control owner, string text, DialogResult result)
		{
			Pump(() => Box(owner, text) != null);
			GTPUMessageBox box = Box(owner, text);
			// The button is the box child whose Tag equals the result, clicked through the box's
			// private OnButtonClick.
			Call(box, "OnButtonClick", box.Controls.Cast<Control>().First(c => result.Equals(c.Tag)), EventArgs.Empty);
		}

		private static PmProject Started(string name)
		{
			PmProject p = new PmProject(Res);
			p.OpenProject(name);
			p.StartProject();
			Pump(() => p.CurrentState == StateID.Running);
			return p;
		}

		private static PmViewProduction Production(PmProject p, int row)
		{
			// Selecting a row and calling the activation handler stands for a tap on that flow.
			PmViewProduction prod = Shown(new PmViewProduction(p, Res));
			ListView list = Get<ListView>(prod, "_lviewProject");
			list.SelectedIndex = row;
			Call(prod, "FlowList_ItemActivate", list, EventArgs.Empty);
			return prod;
		}

		private static string FlowState(PmViewProduction prod, int row, int column)
		{
			// The tests read column 1 as the flow state, column 2 as the job name and column 3 as
			// the job state.
			return Get<ListView>(prod, "_lviewProject").Items[row].SubItems[column].Text;
		}

		/// <summary>The pendant program offers PickMaster on its start panel and opens its desktop as the DRAVEVIO menu does.</summary>
		[TestMethod]
		public void PickMasterOpensFromTheStartPanelOfThePendantProgram()
		{
			string dir = Path.Combine(Path.GetTempPath(), "PickMasterPendant");
			Directory.CreateDirectory(dir);
			// A temporary folder receives a copy of the controller seed and a minimal
			// configuration. It names one system item, the root application control at the
			// loopback address, and the view's assembly.
			string seed = Path.Combine(dir, "VirtualController.xml"), config = Path.Combine(dir, "TpsConfiguration.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualController.xml"), seed, true);
			VcModel.Load(seed);
			File.WriteAllText(config, "<TpsConfiguration><SystemItems><Item Assembly='DRAVEVIO.Robotics.Tps.dll' Type='DRAVEVIO.Robotics.Tps.TpsAppRootCtrl' InitData='/127.0.0.1'/>"
				+ "</SystemItems><Assemblies><Assembly Name='TpsViewPmViewMain.dll'/></Assemblies></TpsConfiguration>");
			MainFrame frame = (MainFrame)new TafVC(config).MainVCform;
			// The runtime engine is reached through a non-public property, and its component
			// manager loads the configuration explicitly before the frame is shown.
			object env = frame.GetType().GetProperty("RuntimeEnvironment", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(frame, null);
			object engine = env.GetType().GetProperty("RuntimeEngine").GetValue(env, null);
			Func<string, object> part = n => engine.GetType().GetProperty(n).GetValue(engine, null);
			part("TafComponentManager").GetType().GetMethod("LoadConfiguration", new[] { typeof(string) }).Invoke(part("TafComponentManager"), new object[] { config });
			frame.Show();
			try
			{
				TacStartPanelInfos infos;
				((ITafTPAppControlInfoSite)part("Site")).GetStartPanelTypes(out infos);
				// Single requires exactly one start panel entry for the main view. Launching it
				// must succeed, and with no project only Open is enabled on the desktop.
				TacStartPanelInfo item = infos.Cast<TacStartPanelInfo>().Single(i => i.ControlType == typeof(DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain).FullName);
				TacLaunchInfo launch = new TacLaunchInfo(item.AssemblyName, item.ControlType, null, true, null);
				TacContainerContext context;
				Assert.IsTrue(((ITafSite)part("Site")).LaunchTPAppControl(ref launch, out context));
				DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain main = Find<DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain>(frame);
				Assert.IsTrue(Get<Button>(main, "_picOpenProject").Enabled);
				Assert.IsFalse(Get<Button>(main, "_picProduction").Enabled);
			}
			finally
			{
				frame.Dispose();
			}
		}

		private static T Find<T>(Control root) where T : Control
		{
			// Checks the direct children first, then searches each child's subtree in order.
			return root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(c => Find<T>(c)).FirstOrDefault(c => c != null);
		}

		/// <summary>The desktop offers Open only without a running project, the others with an open one.</summary>
		[TestMethod]
		public void DesktopButtonsFollowTheProjectState()
		{
			DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain main = Shown(new DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain());
			((ITacActivation)main).Activate();
			string[] names = { "_picOpenProject", "_picProduction", "_picIO", "_picTune" };
			// Four flags for Open, Production, I/O and Tune. They read "1000" with no project and
			// "1111" once a project is open. While running they read "0111" and the title ends in
			// "Pal: Running"; stopping brings back "1111".
			Func<string> enabled = () => string.Concat(names.Select(n => Get<Button>(main, n).Enabled ? "1" : "0"));
			Assert.AreEqual("1000", enabled());

			PmProject project = Get<PmProject>(main, "_pmProject");
			project.OpenProject("Pal");
			Pump(() => enabled() == "1111");
			project.StartProject();
			Pump(() => enabled() == "0111" && main.Text.EndsWith("Pal: Running"));
			project.StopProject();
			Pump(() => enabled() == "1111");
		}

		/// <summary>The projects are listed, an old version is refused, a project opens and its info is shown.</summary>
		[TestMethod]
		public void OpenProjectChecksTheVersion()
		{
			PmProject project = new PmProject(Res);
			PmViewOpenProject open = Shown(new PmViewOpenProject(project, Res));
			ListView list = Get<ListView>(open, "_lviewListOfProjects");
			CollectionAssert.AreEqual(new[] { "Pal", "Run", "Old" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

			list.SelectedIndex = 2;
			// The third project, Old, is refused: the state stays NoProject and a box mentioning
			// "3.1" is shown over the open view.
			Call(open, "ActionItem_Click", null, EventArgs.Empty);
			Assert.AreEqual(StateID.NoProject, project.CurrentState);
			Assert.IsNotNull(Box(open, "3.1"));

			list.SelectedIndex = 0;
			Call(open, "ActionItem_Click", null, EventArgs.Empty);
			// Opening Pal makes it Ready with two flows; its info view has nine rows, the name in
			// row 0 column 1.
			Assert.AreEqual(StateID.Ready, project.CurrentState);
			Assert.AreEqual(2, project.FlowCollection.Count);

			PmViewInfo info = new PmViewInfo(project, Res, "Pal");
			ListView rows = Get<ListView>(info, "_lviewProj");
			Assert.AreEqual("Pal", rows.Items[0].SubItems[1].Text);
			Assert.AreEqual(9, rows.Items.Count);
		}

		/// <summary>One flow and then all flows start and stop.</summary>
		[TestMethod]
		public void FlowsStartAndStop()
		{
			PmProject p = Started("Pal");
			PmViewProduction prod = Production(p, 0);
			Assert.IsTrue(Get<Button>(prod, "_picStartFlow").Enabled);
			// Starting one flow disables its start button and enables stop. Start all then runs
			// the second flow, and stop all returns both flows to Ready before the row shows
			// Stopped.
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			Pump(() => FlowState(prod, 0, 1) == "Running");
			Assert.IsTrue(Get<Button>(prod, "_picStopFlow").Enabled);
			Assert.IsFalse(Get<Button>(prod, "_picStartFlow").Enabled);

			Call(prod, "StartAllFlows_Click", null, EventArgs.Empty);
			Pump(() => FlowState(prod, 1, 1) == "Running");
			Call(prod, "StopAllFlows_Click", null, EventArgs.Empty);
			Pump(() => p.FlowCollection.Item("A").State == PmFlow.FlowStates.Ready && p.FlowCollection.Item("B").State == PmFlow.FlowStates.Ready);
			Pump(() => FlowState(prod, 0, 1) == "Stopped" && Get<Button>(prod, "_picStartAllFlows").Enabled);
		}

		/// <summary>A job is started with counts typed on the keypad, runs and is stopped.</summary>
		[TestMethod]
		public void JobStartsFromTheDialogAndStops()
		{
			PmProject p = Started("Pal");
			PmViewProduction prod = Production(p, 1);
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			// The start job button becomes enabled only after the flow is running, so the test
			// waits for it.
			Pump(() => Get<Button>(prod, "_picStartJob").Enabled);

			Call(prod, "StartJob_Click", null, EventArgs.Empty);
			StartJobDialog dlg = Get<StartJobDialog>(prod, "_pmStartJobDialog");
			ListView jobs = Get<ListView>(dlg, "_lviewListOfJobs");
			Assert.AreEqual("Boxes", jobs.Items[0].Text);
			jobs.SelectedIndex = 0;
			Call(dlg, "ListOfJobs_ItemActivate", jobs, EventArgs.Empty);
			ListView args = Get<ListView>(dlg, "_lviewListOfArguments");
			args.SelectedIndex = 0;
			Call(dlg, "mitemEdit_Click", null, EventArgs.Empty);
			// Ten nines make 9,999,999,999, more than Int32.MaxValue of 2,147,483,647.
			Keys(Get<TpsCtrlNumPadWrapper>(dlg, "_NumPad"), "<-", "9", "9", "9", "9", "9", "9", "9", "9", "9", "9", "OK");
			// A count beyond a whole number starts nothing and leaves the dialog to edit it.
			Call(dlg, "mitemStart_Click", null, EventArgs.Empty);
			Call(dlg, "mitemEdit_Click", null, EventArgs.Empty);
			Keys(Get<TpsCtrlNumPadWrapper>(dlg, "_NumPad"), "<-", "2", "OK");
			Assert.AreEqual("2", args.Items[0].SubItems[1].Text);
			Call(dlg, "mitemStart_Click", null, EventArgs.Empty);
			Pump(() => FlowState(prod, 1, 3) == "Running" && FlowState(prod, 1, 2) == "Boxes");

			// The stop confirmation handler is called directly with Yes, without a message box.
			Call(prod, "OnStopJobConfirm", null, new MessageBoxEventArgs(DialogResult.Yes, "Yes", null));
			Pump(() => FlowState(prod, 1, 3) == "Idle" && Get<Button>(prod, "_picStartJob").Enabled);
		}

		/// <summary>
		/// A workarea error stops the flow and leaves the project idle; the restart dialog's choice
		/// is confirmed and the flow restarts; the RAPID program is restarted in idle.
		/// </summary>
		[TestMethod]
		public void ErrorRecoveryRestartsTheFlowWithTheChosenOption()
		{
			PmProject p = Started("Pal");
			PmViewProduction prod = Production(p, 0);
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			Pump(() => FlowState(prod, 0, 1) == "Running");
			// This job request on flow A ends with the project Idle, flow 0 marked stopped and
			// Restart RAPID enabled.
			p.RequestJobStart("A", 1, 0, 0);
			Pump(() => p.CurrentState == StateID.Idle && p.FlowStopInfo[0].Stop);
			Pump(() => Get<MenuItem>(prod, "_mitemRestartRapid").Enabled);

			// Starting the flow again opens the restart dialog inside the production view;
			// choosing Layer and OK leaves the flow StopWithInfo.
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			PmViewRestart restart = Get<PmViewRestart>(prod, "_pmRestart");
			Pump(() => restart.Parent == prod);
			restart.rButtonLayer.Checked = true;
			restart.ItemOK.PerformClick();
			Assert.AreEqual(PmProject.FlowInfo.StopState.StopWithInfo, p.FlowStopInfo[0].State);

			// The robot is off its path with RAPID stopped: the restart offers a regain, and Yes applies
			// to Restart program.
			using (DRAVEVIO.Robotics.Dcl.Rapid.Rapid rapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid())
				rapid.Stop(DRAVEVIO.Robotics.Dcl.Rapid.StopMode.Instruction, DRAVEVIO.Robotics.Dcl.Rapid.RobUseTSPState.No);
			VcModel.Set(VcModel.Controller, "state", "MotorsOn");
			VcModel.Set(VcModel.Controller, "offPath", "true");
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			// The workarea error box is answered over the production view, and the regain question
			// over the first open form.
			Answer(prod, "Workareas in error: PalletA", DialogResult.OK);
			Answer(Application.OpenForms[0], Res.GetString("VIEWRCO_TXT_REGAINMSG2"), DialogResult.Yes);
			Pump(() => p.CurrentState == StateID.Running && FlowState(prod, 0, 1) == "Running");
			Assert.IsFalse(p.FlowStopInfo[0].Stop);
			// Waits 300 ms before reading the menu state. Restart RAPID must then clear the
			// off-path flag, disable its own item and leave some task executing.
			DateTime settled = DateTime.Now.AddMilliseconds(300);
			Pump(() => DateTime.Now > settled);
			Assert.IsTrue(Get<MenuItem>(prod, "_mitemRestartRapid").Enabled);
			Get<MenuItem>(prod, "_mitemRestartRapid").PerformClick();
			Assert.IsFalse(VcModel.Controller.Flag("offPath"));
			Assert.IsFalse(Get<MenuItem>(prod, "_mitemRestartRapid").Enabled);
			Assert.IsTrue(new DRAVEVIO.Robotics.Controllers.Controller().Rapid.GetTasks().Any(t => t.ExecutionState == DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionState.Running));
		}

		/// <summary>An error raised before Messages is first opened is listed there.</summary>
		[TestMethod]
		public void AnErrorBeforeMessagesIsOpenedIsListed()
		{
			PmProject p = Started("Pal");
			PmViewProduction prod = Production(p, 0);
			Call(prod, "StartFlow_Click", null, EventArgs.Empty);
			Pump(() => FlowState(prod, 0, 1) == "Running");
			p.RequestJobStart("A", 1, 0, 0);
			// The error view already exists before Messages is opened, and its list must fill from
			// the job error.
			ListView messages = Get<ListView>(Get<PmViewErrorMessages>(prod, "_errMsg"), "_lviewMessages");
			Pump(() => messages.Items.Count > 0);
		}

		/// <summary>The project is stopped after confirmation and started again from the menu.</summary>
		[TestMethod]
		public void ProjectStopsAndStartsFromTheProductionMenu()
		{
			PmProject p = Started("Pal");
			PmViewProduction prod = Production(p, 0);
			Get<MenuItem>(prod, "_mitemStopProject").PerformClick();
			// Stopping asks for confirmation; after Yes the project is Ready and the start item is
			// enabled.
			Answer(prod, "stop production", DialogResult.Yes);
			Pump(() => Get<MenuItem>(prod, "_mitemStartProject").Enabled);
			Assert.AreEqual(StateID.Ready, p.CurrentState);
			Get<MenuItem>(prod, "_mitemStartProject").PerformClick();
			Pump(() => p.CurrentState == StateID.Running && Get<MenuItem>(prod, "_mitemStopProject").Enabled);
		}

		/// <summary>A project without flows is run from the run-project view, whose buttons follow its state.</summary>
		[TestMethod]
		public void RunProjectStartsAndShowsTheWorkareas()
		{
			DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain main = Shown(new DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain());
			PmProject project = Get<PmProject>(main, "_pmProject");
			project.OpenProject("Run");
			// Run has no flows, so the Production button opens the run-project view and no
			// production view is created.
			Call(main, "PmDesktopClicked", Get<Button>(main, "_picProduction"), EventArgs.Empty);
			Assert.IsNull(Get<PmViewProduction>(main, "_pmViewProduction"));
			PmViewRunProject run = Shown(Get<PmViewRunProject>(main, "_pmViewRunProject"));
			Button start = Get<Button>(run, "_picStartProj"), stop = Get<Button>(run, "_picStopProj");
			Assert.IsTrue(start.Enabled);
			Assert.IsFalse(stop.Enabled);

			Click(start);
			ListView list = Get<ListView>(run, "_lviewProject");
			// Row 1 column 1 of the run list shows Running after start and Stopped after the
			// confirmed stop.
			Pump(() => !start.Enabled && stop.Enabled && list.Items[1].SubItems[1].Text == "Running");
			Click(stop);
			Answer(run, "stop production", DialogResult.Yes);
			Pump(() => start.Enabled && !stop.Enabled && list.Items[1].SubItems[1].Text == "Stopped");
		}

		/// <summary>The I/O view lists the project's signals; the tune view writes a height to the runtime.</summary>
		[TestMethod]
		public void IOAndTuneViews()
		{
			DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain main = Shown(new DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain());
			Get<PmProject>(main, "_pmProject").OpenProject("Pal");
			Call(main, "PmDesktopClicked", Get<Button>(main, "_picIO"), EventArgs.Empty);
			ListView signals = Get<ListView>(Get<PmViewIO>(main, "_pmViewIO"), "_lviewSignals");
			CollectionAssert.AreEqual(new[] { "doPmInfeed", "diPmInfeed" }, signals.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

			Call(main, "PmDesktopClicked", Get<Button>(main, "_picTune"), EventArgs.Empty);
			PmViewTune tune = Get<PmViewTune>(main, "_pmViewTune");
			ListView list = Get<ListView>(tune, "_lviewWorkareas");
			list.SelectedIndex = 1;
			Call(tune, "Edit_Click", null, EventArgs.Empty);
			// Clearing and typing 15 on row 1 reaches the runtime; the tune view reopened from the
			// desktop shows 15.
			Keys(Get<TpsCtrlNumPadWrapper>(tune, "_numPad"), "<-", "1", "5", "OK");
			Call(main, "PmDesktopClicked", Get<Button>(main, "_picTune"), EventArgs.Empty);
			tune = Get<PmViewTune>(main, "_pmViewTune");
			Assert.AreEqual("15", Get<ListView>(tune, "_lviewWorkareas").Items[1].SubItems[1].Text);
		}

		/// <summary>The keys typed over a tune value replace it, and the runtime gets what was typed.</summary>
		[TestMethod]
		public void TuneValueTypedOverTheOldOneIsWritten()
		{
			PmProject p = new PmProject(Res);
			p.OpenProject("Pal");
			// The two asserts pair row 1 with tune index 2. Typing 2 and 0 over the old 12 must
			// give 20, not 1220, so the typed keys replace the old value.
			p.SetTune(2, 12);
			PmViewTune tune = Shown(new PmViewTune(p, Res));
			Get<ListView>(tune, "_lviewWorkareas").SelectedIndex = 1;
			Call(tune, "Edit_Click", null, EventArgs.Empty);
			Keys(Get<TpsCtrlNumPadWrapper>(tune, "_numPad"), "2", "0", "OK");
			Assert.AreEqual(20, p.GetTune(2));
		}

		/// <summary>The test view is reached from tune and switches lists.</summary>
		[TestMethod]
		public void TestViewFromTuneSwitchesLists()
		{
			PmProject p = Started("Pal");
			PmViewTune tune = Shown(new PmViewTune(p, Res));
			Call(tune, "Test_Click", null, EventArgs.Empty);
			PmViewTest test = Get<PmViewTest>(tune, "_pmViewTest");
			ListView list = Get<ListView>(test, "_listView1");
			// The pattern list has 18 rows; the tool list has 3, starting with Tool1.
			Get<MenuItem>(test, "_mitemPattern").PerformClick();
			Assert.AreEqual(18, list.Items.Count);
			Get<MenuItem>(test, "_mitemTool").PerformClick();
			Assert.AreEqual(3, list.Items.Count);
			Assert.AreEqual("Tool1", list.Items[0].Text);
		}

		/// <summary>
		/// The restart dialog stores each option under the name the production view reads, and Cancel
		/// stores no option.
		/// </summary>
		[TestMethod]
		public void RestartDialogOptionsMapToTheProductionOptions()
		{
			PmProject p = new PmProject(Res);
			p.OpenProject("Pal");
			PmViewRestart restart = new PmViewRestart(p, Res);
			restart.CurrentFlowName = "A";
			// With all four options enabled, each checked button plus OK must give its option, and
			// Cancel must reset it to NoOption.
			restart.EnableRestartButtons(true, true, true, true);
			var cases = new[]
			{
				Tuple.Create(restart.rButtonContinue, PmProject.Options.Continue),
				Tuple.Create(restart.rButtonRedoLastPick, PmProject.Options.BackPick),
				Tuple.Create(restart.rButtonLayer, PmProject.Options.Layer),
				Tuple.Create(restart.rButtonPallet, PmProject.Options.Pallet),
			};
			foreach (var c in cases)
			{
				c.Item1.Checked = true;
				restart.ItemOK.PerformClick();
				Assert.AreEqual(c.Item2, restart.RestartOption);
			}
			restart.ItemCancel.PerformClick();
			Assert.AreEqual(PmProject.Options.NoOption, restart.RestartOption);
		}
	}
}
