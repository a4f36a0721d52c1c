/*
 * Starts the teach pendant runtime on the virtual controller and checks user handling by the root
 * TAC. The tests cover log-on at start, switching user through the UAS log-on dialog, refusing the
 * menu to a user without the grant, logging off from the start panel and showing the system
 * failure box. Start seeds the virtual controller with users, writes a configuration whose system
 * items include TpsAppRootCtrl, shows the main frame and creates the system items. Each test
 * closes all items and disposes the frame in finally, before the next test starts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Taf.Tests
{
	/// <summary>The root TAC on the virtual controller, started from a configuration as the program does.</summary>
	[TestClass]
	public class RootTacTests
	{
		private static MainFrame Start()
		{
			return Start("");
		}

		private static MainFrame Start(string moreItems)
		{
			string dir = Path.Combine(Path.GetTempPath(), "TafAppRootTests");
			Directory.CreateDirectory(dir);
			string seed = Path.Combine(dir, "seed.xml");
			// Two users: the root is expected to log on Default User at start, and Operator's
			// grant with value false makes the menu refuse Operator.
			File.WriteAllText(seed, "<VirtualController name='VC' fileSystem='vcfiles' state='MotorsOff' operatingMode='ManualReduced'>"
				+ "<User name='Default User' password='robotics'/><User name='Operator' password='op'><Grant name='FP_UAS_DRAVEVIO_MENU_ACCESS' value='false'/></User></VirtualController>");
			VcModel.Load(seed);
			string config = Path.Combine(dir, "TpsConfiguration.xml");
			File.WriteAllText(config, "<TpsConfiguration><SystemItems>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.dll' Type='DRAVEVIO.Robotics.Tps.TpsAppRootCtrl' InitData='/127.0.0.1'/>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.Windows.Forms.dll' Type='DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBoxServer'/>"
				+ moreItems + "</SystemItems></TpsConfiguration>");
			MainFrame frame = (MainFrame)new TafVC(config).MainVCform;
			// Loads the same file into the component manager before CreateSystemItems, which
			// starts the items listed there.
			frame.RuntimeEnvironment.RuntimeEngine.TafComponentManager.LoadConfiguration(config);
			frame.Show();
			Assert.IsTrue(frame.RuntimeEnvironment.RuntimeEngine.TafMaster.CreateSystemItems());
			return frame;
		}

		private static string User()
		{
			string user;
			new Controller().GetCurrentUser(out user);
			return user;
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// Pumps the message loop between checks for at most 100 rounds of 50 ms, about five
			// seconds, and returns the condition's final value.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
			return condition();
		}

		[TestMethod]
		public void RootLogsOnDefaultUserAndSwitchesUserThroughTheLogonDialog()
		{
			MainFrame frame = Start();
			ITafTPDialogSite site = frame.RuntimeEnvironment.RuntimeEngine.Site;
			try
			{
				Assert.AreEqual("Default User", User());

				// A Logon message logs the current user off and opens the log-on dialog; the test
				// expects the user to be empty right after the send.
				TafReflectionMessage msg = new TafReflectionMessage("UAS", "Logon");
				msg.Data = new LogonInfo("Operator", null);
				TafReflector.SendTafReflectorMessage(msg);
				Assert.AreEqual(string.Empty, User(), "logged off");
				TpsDialogUAS dialog = null;
				foreach (Control c in frame.Controls)
					if (c is TpsDialogUAS) dialog = (TpsDialogUAS)c;
				Assert.IsTrue(site.SystemDialogOpen);

				// The dialog's first text box is taken as the user name and the second as the
				// password, in the order of its Controls.
				TextBox[] boxes = Array.ConvertAll(Array.FindAll(ToArray(dialog.Controls), c => c is TextBox), c => (TextBox)c);
				Button login = (Button)Array.Find(ToArray(dialog.Controls), c => c is Button);
				boxes[0].Text = "Operator";
				boxes[1].Text = "wrong";
				login.PerformClick();
				Assert.IsTrue(site.SystemDialogOpen, "a refused logon keeps the dialog");
				boxes[1].Text = "op";
				login.PerformClick();
				Assert.AreEqual("Operator", User());
				Assert.IsFalse(site.SystemDialogOpen);
			}
			finally
			{
				frame.RuntimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
				frame.Dispose();
			}
		}

		private static void LogOn(MainFrame frame, string user, string password)
		{
			TpsDialogUAS dialog = (TpsDialogUAS)Array.Find(ToArray(frame.Controls), c => c is TpsDialogUAS);
			TextBox[] boxes = Array.ConvertAll(Array.FindAll(ToArray(dialog.Controls), c => c is TextBox), c => (TextBox)c);
			boxes[0].Text = user;
			boxes[1].Text = password;
			((Button)Array.Find(ToArray(dialog.Controls), c => c is Button)).PerformClick();
		}

		[TestMethod]
		public void MenuButtonRefusesTheUserLoggedOnAfterItStarted()
		{
			MainFrame frame = Start("<Item Assembly='DRAVEVIO.Robotics.Tps.Controls.dll' Type='DRAVEVIO.Robotics.Tps.Controls.TpsDRAVEVIOPanel'/>");
			ITafTPDialogSite site = frame.RuntimeEnvironment.RuntimeEngine.Site;
			try
			{
				// The panel was started while Default User was logged on, and Operator logs on
				// only afterwards. The refusal therefore shows the check uses the user at click
				// time.
				TafReflector.SendTafReflectorMessage(new TafReflectionMessage("UAS", "Logon"));
				LogOn(frame, "Operator", "op");
				Assert.IsFalse(site.SystemDialogOpen);

				Control menuButton = Array.Find(ToArray(frame.Controls), c => c.GetType().Name == "TpsDRAVEVIOPanel");
				// OnMouseDown is protected on Control, so reflection raises the mouse-down on the
				// panel directly.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menuButton, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
				Assert.IsTrue(site.SystemDialogOpen, "the access-denied box");
			}
			finally
			{
				frame.RuntimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
				frame.Dispose();
			}
		}

		[TestMethod]
		public void ConfiguredLogOffItemOpensTheLogonDialog()
		{
			TafComponentManager manager = new TafComponentManager();
			// Reads the TpsConfiguration.xml deployed beside the tests, not the temp file that
			// Start writes; if several start panel items are tagged Lock, the last one is used.
			manager.LoadConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TpsConfiguration.xml"));
			TacStartPanelInfo logOff = null;
			foreach (TacStartPanelInfo item in manager.StartPanelInfos)
				if (item.ItemTag == TacStartPanelItemTag.Lock) logOff = item;
			Assert.AreEqual("VIEWUAS_TXT_LOGOUT", logOff.ItemDescription, "the key that the menu shows with the user's name");

			MainFrame frame = Start();
			ITafTPDialogSite site = frame.RuntimeEnvironment.RuntimeEngine.Site;
			try
			{
				// Launches the log-off item's control type from its assembly as a new instance
				// through the runtime's site.
				TacLaunchInfo info = new TacLaunchInfo(logOff.AssemblyName, logOff.ControlType, null, true, null);
				TacContainerContext context;
				((ITafSite)site).LaunchTPAppControl(ref info, out context);
				Assert.AreEqual(string.Empty, User(), "logged off");
				Assert.IsTrue(site.SystemDialogOpen, "the Log On dialog");
			}
			finally
			{
				frame.RuntimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
				frame.Dispose();
			}
		}

		[TestMethod]
		public void SystemFailureShowsTheBox()
		{
			MainFrame frame = Start();
			ITafTPDialogSite site = frame.RuntimeEnvironment.RuntimeEngine.Site;
			try
			{
				// Changing the controller state is enough to trigger the box; it is not open at
				// once, so WaitFor pumps messages until the dialog opens.
				VcModel.Set(VcModel.Controller, "state", "SysFail");
				Assert.IsTrue(WaitFor(() => site.SystemDialogOpen), "the system failure box is shown");
				Assert.IsTrue(DclBase.SysFailState);
			}
			finally
			{
				frame.RuntimeEnvironment.RuntimeEngine.TafMaster.CloseAllItems();
				frame.Dispose();
				// SysFailState is static and stays set after the failure, so it is reset for the
				// following tests.
				DclBase.SysFailState = false;
			}
		}

		private static Control[] ToArray(Control.ControlCollection controls)
		{
			// Copies the collection into an array so that Array.Find, FindAll and ConvertAll can
			// search it.
			Control[] all = new Control[controls.Count];
			controls.CopyTo(all, 0);
			return all;
		}
	}
}
