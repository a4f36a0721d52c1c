/*
 * Tests the status bar system item inside a main frame built the same way as for the quick set, by
 * driving the virtual controller's mode key and its remote mastership requests. Start writes a
 * configuration with one item, loads it through reflection and creates the system items. Each test
 * then acts on the controller and polls with WaitFor, which pumps messages, until the confirmation
 * dialog or the model reaches the expected state. The dialog is found as a visible child control
 * of the frame and its buttons are found by text. ToAuto repeats the acknowledge-and-OK sequence
 * for tests that need Auto first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Views;
using GTPUMasterDialog = DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Controls.StatusBar.Tests
{
	/// <summary>The status bar as a system item of the program on the shipped seed: operating-mode
	/// changes, remote mastership requests and the event log view.</summary>
	[TestClass]
	public class StatusBarTests
	{
		/// <summary>
		/// Built fresh in Start and disposed in Stop, so no dialog or log view carries over from
		/// one test to the next.
		/// </summary>
		private MainFrame _frame;

		[TestInitialize]
		public void Start()
		{
			// Reloads the seed before each test; the first test expects the status text to show
			// ManualReduced on this seed.
			VcModel.Load(VcModel.SeedPath);
			string config = Path.Combine(Path.GetTempPath(), "StatusBarTests.xml");
			File.WriteAllText(config, "<TpsConfiguration><SystemItems>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.Controls.dll' Type='DRAVEVIO.Robotics.Tps.Controls.TpsCtrlStatusBar'/>"
				+ "</SystemItems></TpsConfiguration>");
			_frame = (MainFrame)new TafVC(config).MainVCform;
			// MainFrame.Start without its message loop (the framework's parts are internal).
			object engine = Get(Get(_frame, "RuntimeEnvironment"), "RuntimeEngine");
			// Loads the configuration into the component manager ahead of CreateSystemItems, whose
			// true result the next line asserts.
			Call(Get(engine, "TafComponentManager"), "LoadConfiguration", config);
			_frame.Show();
			Assert.IsTrue((bool)Call(Get(engine, "TafMaster"), "CreateSystemItems"));
		}

		/// <summary>
		/// Reads an instance property of any visibility and throws if the runtime type has no
		/// property of that name.
		/// </summary>
		private static object Get(object o, string property)
		{
			return o.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o, null);
		}

		/// <summary>
		/// Looks among public methods only; Invoke returns the method's result boxed, or null for a
		/// void method.
		/// </summary>
		private static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method).Invoke(o, args);
		}

		[TestCleanup]
		public void Stop()
		{
			_frame.Close();
			_frame.Dispose();
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// Polls up to 100 times, 30 ms apart, for about 3 s, then makes one final check whose
			// result is returned.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(30);
			}
			return condition();
		}

		private GTPUMasterDialog Dialog()
		{
			// Searches only the frame's direct children and skips a hidden dialog, so null means
			// no dialog is showing.
			foreach (Control c in _frame.Controls)
				if (c is GTPUMasterDialog && c.Visible)
					return (GTPUMasterDialog)c;
			return null;
		}

		private static Button ButtonOf(Control dialog, string text)
		{
			// Searches all descendants depth-first and returns the first Button whose text matches
			// exactly.
			foreach (Control c in dialog.Controls)
			{
				if (c is Button && c.Text == text)
					return (Button)c;
				Button b = ButtonOf(c, text);
				if (b != null)
					return b;
			}
			return null;
		}

		private static string Mode()
		{
			return VcModel.Controller["operatingMode"];
		}

		private static string Answer()
		{
			// Reads the answer from the mastership request item named pending.
			return VcModel.Find("MastershipRequest", "pending")["answer"];
		}

		private void ToAuto()
		{
			// The condition must be acknowledged before OK is enabled, so the two clicks must come
			// in this order.
			Controller.TurnModeKey("Auto");
			Assert.IsTrue(WaitFor(() => Dialog() != null), "confirmation dialog");
			ButtonOf(Dialog(), "Acknowledge condition").PerformClick();
			ButtonOf(Dialog(), "OK").PerformClick();
			Assert.IsTrue(WaitFor(() => Mode() == "Auto"));
		}

		[TestMethod]
		public void ModeKeyToAutoListsTheConditionsAndOkAcknowledgesAfterThem()
		{
			TpsCtrlStatusBar bar = (TpsCtrlStatusBar)Array.Find(ToArray(_frame.Controls), c => c is TpsCtrlStatusBar);
			// Before any key turn, the status text names the mode loaded from the seed.
			StringAssert.Contains(bar.StatusText, "ManualReduced");
			Controller.TurnModeKey("Auto");
			Assert.IsTrue(WaitFor(() => Dialog() != null));
			Button ok = ButtonOf(Dialog(), "OK");
			// The first TextBox in the dialog's main panel lists the conditions, and the speed
			// override must be among them.
			StringAssert.Contains(Array.Find(ToArray(Dialog().MainPanel.Controls), c => c is TextBox).Text, "Speed override");
			Assert.IsFalse(ok.Enabled, "the conditions must be acknowledged first");
			ButtonOf(Dialog(), "Acknowledge condition").PerformClick();
			// The ok reference was looked up before the acknowledge and is clicked through that
			// same reference.
			ok.PerformClick();
			// Waits until the mode is Auto and the dialog has closed, then waits for the status
			// text to follow.
			Assert.IsTrue(WaitFor(() => Mode() == "Auto" && Dialog() == null));
			Assert.IsTrue(WaitFor(() => bar.StatusText.StartsWith("Auto")));
		}

		/// <summary>The confirmation's buttons stand in its main panel, above the dialog's command bar.</summary>
		[TestMethod]
		public void ModeConfirmationButtonsAreAboveTheCommandBar()
		{
			Controller.TurnModeKey("Auto");
			Assert.IsTrue(WaitFor(() => Dialog() != null));
			// A button's Bottom is measured in its parent's coordinates and is compared with the
			// main panel's client height.
			Assert.IsTrue(ButtonOf(Dialog(), "OK").Bottom <= Dialog().MainPanel.ClientSize.Height);
			Assert.IsTrue(ButtonOf(Dialog(), "Acknowledge condition").Bottom <= Dialog().MainPanel.ClientSize.Height);
		}

		[TestMethod]
		public void ModeChangesThatNeedNoAcknowledgeCloseTheDialog()
		{
			Controller.TurnModeKey("ManualFull");
			Assert.IsTrue(WaitFor(() => Dialog() != null), "full speed is acknowledged too");
			// Turning the key to ManualFull sets ManualFullSpeedTest at once, while the dialog is
			// still open.
			Assert.AreEqual("ManualFullSpeedTest", Mode());
			Controller.TurnModeKey("ManualReduced");
			// Turning back to ManualReduced closes the pending dialog without anything being
			// acknowledged.
			Assert.IsTrue(WaitFor(() => Dialog() == null), "back to manual before acknowledging");
			Assert.AreEqual("ManualReduced", Mode());
		}

		[TestMethod]
		public void RemoteRequestInAutoIsGrantedThenReleased()
		{
			ToAuto();
			Controller.RemoteMastershipRequest(true);
			Assert.IsTrue(WaitFor(() => Dialog() != null));
			ButtonOf(Dialog(), "Grant").PerformClick();
			// Granting writes the answer text and empties the UserInterface holder. Withdrawing
			// the request then closes the dialog and sets the holder back to pendant.
			Assert.AreEqual("granted Rapid,Cfg", Answer());
			Assert.AreEqual(string.Empty, VcModel.Find("Mastership", "UserInterface")["holder"]);
			Controller.RemoteMastershipRequest(false);
			Assert.IsTrue(WaitFor(() => Dialog() == null));
			Assert.AreEqual("pendant", VcModel.Find("Mastership", "UserInterface")["holder"]);
		}

		[TestMethod]
		public void RemoteRequestIsDeniedByTheUserAndInManualWithoutAsking()
		{
			ToAuto();
			Controller.RemoteMastershipRequest(true);
			Assert.IsTrue(WaitFor(() => Dialog() != null));
			ButtonOf(Dialog(), "Deny").PerformClick();
			Assert.AreEqual("denied", Answer());
			// Deny closes the dialog at once, so no wait is needed before this check.
			Assert.IsNull(Dialog());

			Controller.TurnModeKey("ManualReduced");
			// In ManualReduced the request is denied without showing a dialog; the wait covers an
			// answer that arrives later.
			Controller.RemoteMastershipRequest(true);
			Assert.IsTrue(WaitFor(() => Answer() == "denied"));
			Assert.IsNull(Dialog());
		}

		[TestMethod]
		public void EventLogFromTheMenuListsOpensAndSavesTheMessages()
		{
			// Installs the view with no site or arguments; Find then waits for a visible
			// TpsCtrlEventLog to appear in the frame.
			new TpsViewEventLog().Install(null, null);
			TpsCtrlEventLog log = null;
			Assert.IsTrue(WaitFor(() => (log = Find<TpsCtrlEventLog>(_frame)) != null));
			log.ShowCategory("Motion");
			// On the seed, the Motion category holds one message, which is opened by its index 0.
			Assert.AreEqual(1, log.MessageCount);
			log.OpenMessage(0);
			StringAssert.Contains(log.Details, "Corner path executed as a stop point.");

			string dir = Path.Combine(Path.GetTempPath(), "StatusBarTests.logs");
			// The target directory is removed first, so files from an earlier run cannot satisfy
			// the checks.
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
			log.SaveLogs(dir);
			// The progress window is checked right after SaveLogs returns, which shows the saving
			// continues afterwards; once SavedFile is set, the window must be gone.
			Assert.IsNotNull(Find<TpsCtrlProgressWnd>(log), "progress window while saving");
			Assert.IsTrue(WaitFor(() => log.SavedFile != null));
			Assert.IsNull(Find<TpsCtrlProgressWnd>(log));
			StringAssert.Contains(File.ReadAllText(log.SavedFile), "Emergency stop state");
		}

		private static T Find<T>(Control parent) where T : Control
		{
			// Unlike the quick set tests' Find, this one skips hidden controls of type T but still
			// searches inside them.
			foreach (Control c in parent.Controls)
			{
				if (c is T && c.Visible)
					return (T)c;
				T found = Find<T>(c);
				if (found != null)
					return found;
			}
			return null;
		}

		private static Control[] ToArray(Control.ControlCollection controls)
		{
			Control[] all = new Control[controls.Count];
			controls.CopyTo(all, 0);
			return all;
		}
	}
}
