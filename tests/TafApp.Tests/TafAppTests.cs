/*
 * Tests the TAF runtime engine with small TACs, defined here, that record their calls into static
 * lists. Engine writes a configuration with system items and system-failure items, creates the
 * main frame from it and loads it into the component manager. Launch starts a type from this
 * assembly through the site. The tests then compare the recorded calls with the expected order.
 * The lists and the frame are static, so each test clears the lists it reads and CloseFrame
 * disposes the frame after every test.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.SDK.Views;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.SDK.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Taf.Tests
{
	/// <summary>A system TAC that records its install calls.</summary>
	public class RecordingTac : ITacSetup, ITacSetupPrePhase, ITacSetupPostPhase
	{
		/// <summary>
		/// Shared by every instance and every test. Entries carry the phase and the initData, so an
		/// item without InitData records "post " with a trailing space.
		/// </summary>
		public static ArrayList Calls = new ArrayList();
		bool ITacSetupPrePhase.Install(object site, object initData) { Calls.Add("pre " + initData); return true; }
		bool ITacSetup.Install(object site, object initData) { Calls.Add("setup " + initData); return true; }
		bool ITacSetupPostPhase.Install(object site, object initData) { Calls.Add("post " + initData); return true; }
		void ITacSetup.Uninstall() { Calls.Add("uninstall"); }
	}

	/// <summary>A root TAC that records whether it was closed.</summary>
	[Tac(TacContainerType.TpuTp)]
	public class RootTac : ITacSetup
	{
		/// <summary>
		/// Install clears the flag so a value left by an earlier test does not count; only
		/// Uninstall sets it.
		/// </summary>
		public static bool Closed;
		public bool Install(object site, object initData) { Closed = false; return true; }
		public void Uninstall() { Closed = true; }
	}

	/// <summary>A view that records its activation calls.</summary>
	public class RecordingView : UserControl, ITacSetup, ITacActivation
	{
		/// <summary>
		/// OtherView inherits these methods and writes to the same list. Name is empty for launched
		/// views, so installs record " install" with a leading space.
		/// </summary>
		public static ArrayList Calls = new ArrayList();
		public bool Install(object site, object initData) { Calls.Add(Name + " install"); return true; }
		public void Uninstall() { Calls.Add(Name + " uninstall"); }
		public void Activate() { Calls.Add("activate"); }
		public void Deactivate() { Calls.Add("deactivate"); }
	}

	public class OtherView : RecordingView
	{
	}

	[TestClass]
	public class TafAppTests
	{
		/// <summary>
		/// Assembly name used both in TacLaunchInfo and in the configuration's Assembly attribute,
		/// so types are looked up in this test assembly.
		/// </summary>
		private const string Me = "TafApp.Tests.dll";
		private static MainFrame _frame;

		[TestCleanup]
		public void CloseFrame()
		{
			if (_frame != null)
				_frame.Dispose();
			_frame = null;
		}

		private static RuntimeEngine Engine(string systemItems, string sysFailItems)
		{
			string path = Path.Combine(Path.GetTempPath(), "TafAppTests.xml");
			// Both sections are written every time, empty when no items are given, at the same
			// temp path for every test.
			File.WriteAllText(path, "<TpsConfiguration><SystemItems>" + systemItems + "</SystemItems><SysFailItems>" + sysFailItems + "</SysFailItems></TpsConfiguration>");
			_frame = (MainFrame)new TafVC(path).MainVCform;
			RuntimeEngine engine = _frame.RuntimeEnvironment.RuntimeEngine;
			engine.TafComponentManager.LoadConfiguration(path);
			return engine;
		}

		private static bool Launch(RuntimeEngine engine, string type, bool createNew, out TacContainerContext context)
		{
			TacLaunchInfo info = new TacLaunchInfo(Me, type, null, createNew, null);
			return ((ITafSite)engine.Site).LaunchTPAppControl(ref info, out context);
		}

		[TestMethod]
		public void StartInstallsSystemItemsInPhasesWithTheirInitData()
		{
			RecordingTac.Calls.Clear();
			RuntimeEngine engine = Engine("<Item Assembly='" + Me + "' Type='Taf.Tests.RecordingTac' InitData='/127.0.0.1' />", "");

			Assert.IsTrue(engine.TafMaster.CreateSystemItems());
			// Each system item gets the pre, setup and post install in that order, each with the
			// item's InitData.
			CollectionAssert.AreEqual(new string[] { "pre /127.0.0.1", "setup /127.0.0.1", "post /127.0.0.1" }, RecordingTac.Calls);
			Assert.IsTrue(engine.TafMaster.CreateSystemItems(), "a running system item starts again, as after a log-on");
			// The first three entries belong to the first start, so GetRange(3, 4) holds the
			// restart: the running item is uninstalled before its three installs.
			CollectionAssert.AreEqual(new string[] { "uninstall", "pre /127.0.0.1", "setup /127.0.0.1", "post /127.0.0.1" }, RecordingTac.Calls.GetRange(3, 4));
		}

		[TestMethod]
		public void StartReportsBadConfigurationAndMissingItems()
		{
			// A configuration file that does not exist throws, while a listed assembly that cannot
			// be loaded only makes CreateSystemItems return false.
			Assert.ThrowsException<FileNotFoundException>(() => new TafComponentManager().LoadConfiguration(Path.Combine(Path.GetTempPath(), "missing-TpsConfiguration.xml")));
			RuntimeEngine engine = Engine("<Item Assembly='Missing.dll' Type='X.Y' />", "");
			Assert.IsFalse(engine.TafMaster.CreateSystemItems());
			Assert.IsNotNull(DRAVEVIO.Robotics.WinCore.TPAppFwk.TafApp.ResourceManager);
			// The unexpected-message text holds a {2} placeholder, which formatting fills from a
			// third argument.
			StringAssert.Contains(engine.TafComponentManager.ResourceManager.GetString("COMMON_TXT_UNEXPECTEDMESSAGE"), "{2}");
		}

		[TestMethod]
		public void SwitchingAndClosingViewsActivatesAndDeactivates()
		{
			RecordingView.Calls.Clear();
			RuntimeEngine engine = Engine("", "");
			ITafSite site = engine.Site;
			TacContainerContext first, second, again;
			Assert.IsTrue(Launch(engine, "Taf.Tests.RecordingView", true, out first));
			Assert.IsTrue(Launch(engine, "Taf.Tests.OtherView", true, out second));
			Assert.IsTrue(site.IsCurrentApp_A_TestApp("Taf.Tests.OtherView"));

			Assert.IsTrue(Launch(engine, "Taf.Tests.RecordingView", false, out again));
			// With createNew false, the running RecordingView is brought forward and returned with
			// the same descriptor instead of a second instance.
			Assert.AreEqual((int)first.Descriptor, (int)again.Descriptor, "the running view is reused");
			Assert.IsTrue(site.IsCurrentApp_A_TestApp("Taf.Tests.RecordingView"));

			site.CloseTPAppControl(ref again);
			Assert.IsTrue(site.IsCurrentApp_A_TestApp("Taf.Tests.OtherView"));
			// Trace: RecordingView installs and activates; OtherView installs, RecordingView
			// deactivates and OtherView activates; the reuse launch swaps them back. Closing
			// deactivates RecordingView, activates OtherView and only then uninstalls
			// RecordingView.
			CollectionAssert.AreEqual(new string[] { " install", "activate", " install", "deactivate", "activate", "deactivate", "activate",
				"deactivate", "activate", " uninstall" }, RecordingView.Calls);
		}

		[TestMethod]
		public void ViewThatClosesItselfLeavesTheTaskBar()
		{
			RecordingView.Calls.Clear();
			RuntimeEngine engine = Engine("", "");
			TacContainerContext view;
			Launch(engine, "Taf.Tests.RecordingView", true, out view);
			Control control = null;
			foreach (Control c in _frame.ClientArea.Controls)
				if (c is RecordingView) control = c;

			// Removing the view from its parent counts as the view closing itself: the engine
			// drops it as the active item, removes its task bar button and uninstalls it.
			control.Parent.Controls.Remove(control);
			Assert.IsNull(engine.TafMaster.GetActiveItem());
			Assert.AreEqual(string.Empty, engine.TafMaster.GetTaskBarButtonText(ref view), "its button is gone");
			Assert.IsTrue(RecordingView.Calls.Contains(" uninstall"));
		}

		[TestMethod]
		public void SystemFailureClosesViewsAndStartsSysFailItems()
		{
			RecordingTac.Calls.Clear();
			RecordingView.Calls.Clear();
			RuntimeEngine engine = Engine("<Item Assembly='" + Me + "' Type='Taf.Tests.RecordingTac' />", "<Item Assembly='" + Me + "' Type='Taf.Tests.OtherView' />");
			engine.TafMaster.CreateSystemItems();
			TacContainerContext view;
			Launch(engine, "Taf.Tests.RecordingView", true, out view);

			// SysFailState is static; it is set only around the two calls and reset in finally, so
			// other tests run with it off.
			DclBase.SysFailState = true;
			try
			{
				((ITafSite)engine.Site).CloseItemsEx();
				((ITafSite)engine.Site).StartSysItems();
			}
			finally
			{
				DclBase.SysFailState = false;
			}
			// The system item starts again, the launched view is uninstalled, and the
			// system-failure item OtherView becomes the current app.
			Assert.AreEqual("post ", RecordingTac.Calls[RecordingTac.Calls.Count - 1], "system items start again");
			Assert.IsTrue(RecordingView.Calls.Contains(" uninstall"), "views are closed");
			Assert.IsTrue(((ITafSite)engine.Site).IsCurrentApp_A_TestApp("Taf.Tests.OtherView"));
		}

		// The root TAC closes the items before it logs off; only the root TAC stays, so nothing is offered.
		[TestMethod]
		public void LogOffClosesEverySystemItemButTheRootTac()
		{
			RecordingTac.Calls.Clear();
			RuntimeEngine engine = Engine("<Item Assembly='" + Me + "' Type='Taf.Tests.RootTac' /><Item Assembly='" + Me + "' Type='Taf.Tests.RecordingTac' />", "");
			engine.TafMaster.CreateSystemItems();

			((ITafSite)engine.Site).CloseItemsEx();

			Assert.AreEqual("uninstall", RecordingTac.Calls[RecordingTac.Calls.Count - 1]);
			// Closed stays false because CreateSystemItems installed RootTac and CloseItemsEx did
			// not uninstall it.
			Assert.IsFalse(RootTac.Closed);
		}

		[TestMethod]
		public void ReflectorDeliversCategoriesAndCommandEvents()
		{
			ArrayList got = new ArrayList();
			TafReflectorEventHandler handler = delegate(object s, TafReflectionMessage m) { got.Add(m.Category + ":" + m.Message); };
			// Subscribes to two categories. OTHER is not among them, and the second UAS message is
			// sent after unsubscribing, so only one entry arrives.
			TafReflector.SubscribeCategory(this, handler, "UAS", "JOGGINGKEYS");
			TafReflector.SendTafReflectorMessage(new TafReflectionMessage("UAS", "Logon"));
			TafReflector.SendTafReflectorMessage(new TafReflectionMessage("OTHER", "x"));
			TafReflector.UnsubscribeCategory(this, handler, "UAS", "JOGGINGKEYS");
			TafReflector.SendTafReflectorMessage(new TafReflectionMessage("UAS", "Logon"));
			CollectionAssert.AreEqual(new string[] { "UAS:Logon" }, got);

			_frame = new MainFrame();
			Button close = null;
			// The last button among the frame's own controls is taken as the close button; a bare
			// MainFrame is enough for the reflector calls to reach it.
			foreach (Control c in _frame.Controls)
				if (c is Button) close = (Button)c;
			TafReflector.ActivateTafCloseButton();
			Assert.IsTrue(close.Enabled);
			TafReflector.DecactivateTafCloseButton();
			Assert.IsFalse(close.Enabled);
		}

		[TestMethod]
		public void SdkWrapperLoadsItsViewAndToleratesAMissingOne()
		{
			SDKViewWrapper wrapper = new DRAVEVIO.Robotics.SDK.Views.TpsViewWeldGuide();
			// Install with no site and no init data loads the wrapped view and adds it as the
			// first child control.
			Assert.IsTrue(wrapper.Install(null, null));
			Assert.AreEqual("TpsViewWeldGuide.TpsViewWeldGuide", wrapper.Controls[0].GetType().FullName);
			wrapper.Uninstall();
			// An unknown assembly makes Install return false instead of throwing.
			Assert.IsFalse(new SDKViewWrapper("Missing.dll", "Missing.View").Install(null, null));
		}
	}
}
