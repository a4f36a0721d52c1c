/*
 * Tests the menu button panel and the menu form it opens, without a main frame. Start panel
 * entries are added to a TestSite, the panel goes through its install phases, and the private
 * CreateForm and item-activation handlers are called through reflection. Launched views are read
 * back from the site's Launched list in assembly/type form. The TpsDRAVEVIOMenu tests build menu
 * items directly, count the rows each of the four named lists receives, and check which rows stay
 * enabled after SetSysFailState.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
	/// <summary>
	/// Each test builds its own site and its own panel or menu and disposes them; only the grant
	/// test loads the seed and logs on.
	/// </summary>
	[TestClass]
	public class MenuTests
	{
		/// <summary>
		/// Passes the type name in three places and the type name plus .dll once, so a launched
		/// Info entry is recorded as Info.dll/Info.
		/// </summary>
		private static TacStartPanelInfo Info(string type, TacStartPanelItemTag tag, bool inSysFail)
		{
			return new TacStartPanelInfo(type, type + ".dll", type, null, tag, inSysFail, null, null, false);
		}

		private static ListView List(Form menu, string name)
		{
			// Finds the list by control name among the form's direct children and throws
			// IndexOutOfRangeException if no control has that name.
			return (ListView)menu.Controls.Find(name, false)[0];
		}

		private static void Activate(Form menu, ListView list, int index)
		{
			// The selection is set before the private handler runs, and the list is passed to the
			// handler as its sender.
			list.SelectedIndex = index;
			menu.GetType().GetMethod("ListView_ItemActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { list, EventArgs.Empty });
		}

		/// <summary>The panel offers the start panel views of the host; a picked one is launched.</summary>
		[TestMethod]
		public void MenuOffersTheStartPanelViewsAndLaunchesThePickedOne()
		{
			TestSite site = new TestSite();
			site.StartPanel.Add(Info("Info", TacStartPanelItemTag.Action, false));
			// The SectionBasedStartUP entry must stay off the right list, so Info is the one row
			// offered there.
			site.StartPanel.Add(Info("Hidden", TacStartPanelItemTag.SectionBasedStartUP, false));
			TpsDRAVEVIOPanel panel = new TpsDRAVEVIOPanel();
			((ITacSetupPrePhase)panel).Install(site, null);
			((ITacSetup)panel).Install(site, null);
			((ITacSetupPostPhase)panel).Install(site, null);
			// CreateForm is private and returns the menu as a Form.
			Form menu = (Form)panel.GetType().GetMethod("CreateForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, null);
			ListView right = List(menu, "DRAVEVIOMenuRight");
			Assert.AreEqual(1, right.Items.Count);
			Activate(menu, right, 0);
			// Activating row 0 must launch exactly one view, Info.
			CollectionAssert.AreEqual(new object[] { "Info.dll/Info" }, site.Launched);
			menu.Dispose();
			panel.Dispose();
		}

		/// <summary>In Manual a user whose menu grant is false gets the access-denied box and no menu.</summary>
		[TestMethod]
		public void MenuIsRefusedWithoutTheGrantInManual()
		{
			// Loads the seed so the Operator logon below gets that user's grants.
			DRAVEVIO.Robotics.VirtualController.VcModel.Load(DRAVEVIO.Robotics.VirtualController.VcModel.SeedPath);
			new Controller().Logon("Operator", "operator");
			TestSite site = new TestSite();
			using (TpsDRAVEVIOPanel panel = new TpsDRAVEVIOPanel())
			{
				((ITacSetupPrePhase)panel).Install(site, null);
				((ITacSetup)panel).Install(site, null);
				// A left mouse-down on the panel is the request for the menu; Box closes the
				// refusal box as soon as it finds it.
				panel.GetType().GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
				Assert.IsTrue(ExecuteTests.WaitFor(() => ExecuteTests.Box("Access denied") != null));
				// No form named DRAVEVIOMenuWnd may be open after the refusal.
				Assert.IsNull(Application.OpenForms["DRAVEVIOMenuWnd"]);
			}
		}

		/// <summary>Every tag the views carry finds a list; Lock and Restart keep their own rows.</summary>
		[TestMethod]
		public void EveryItemTagIsPlaced()
		{
			ArrayList items = new ArrayList();
			// Eleven tags with one item each, so the four list counts below must add up to 11: 2 +
			// 7 + 1 + 1.
			TacStartPanelItemTag[] tags = { TacStartPanelItemTag.Action, TacStartPanelItemTag.ActionButton, TacStartPanelItemTag.ControlPanel,
				TacStartPanelItemTag.CALIBRATION, TacStartPanelItemTag.Client, TacStartPanelItemTag.TpsViewControls, TacStartPanelItemTag.Both,
				TacStartPanelItemTag.Left, TacStartPanelItemTag.Right, TacStartPanelItemTag.Lock, TacStartPanelItemTag.Restart };
			foreach (TacStartPanelItemTag tag in tags)
			{
				DRAVEVIOMenuItem item = new DRAVEVIOMenuItem();
				item.Text = tag.ToString();
				item.ItemTag = tag;
				items.Add(item);
			}
			// The menu is built for Default User with the motors on.
			using (TpsDRAVEVIOMenu menu = new TpsDRAVEVIOMenu(items, "Default User", Controller.StateType.MotorsOn, new TestSite()))
			{
				Assert.AreEqual(2, List(menu, "DRAVEVIOMenuLeft").Items.Count);
				Assert.AreEqual(7, List(menu, "DRAVEVIOMenuRight").Items.Count);
				Assert.AreEqual(1, List(menu, "DRAVEVIOMenuLock").Items.Count);
				Assert.AreEqual(1, List(menu, "DRAVEVIOMenuRestart").Items.Count);
			}
		}

		/// <summary>In system failure only the items marked for it stay enabled.</summary>
		[TestMethod]
		public void SystemFailureDisablesAllButTheSysFailItems()
		{
			ArrayList items = new ArrayList();
			// Builds two Left items: index 0 (a) is marked for system failure and index 1 (b) is
			// not.
			foreach (bool inSysFail in new bool[] { true, false })
			{
				DRAVEVIOMenuItem item = new DRAVEVIOMenuItem();
				item.Text = inSysFail ? "a" : "b";
				item.ItemTag = TacStartPanelItemTag.Left;
				item.EnabledInSysFail = inSysFail;
				items.Add(item);
			}
			using (TpsDRAVEVIOMenu menu = new TpsDRAVEVIOMenu(items, "Default User", Controller.StateType.MotorsOn, new TestSite()))
			{
				ListView left = List(menu, "DRAVEVIOMenuLeft");
				// Before SetSysFailState the unmarked item is enabled; afterwards only the marked
				// one is.
				Assert.IsTrue(left.Items[1].Enabled);
				menu.SetSysFailState();
				Assert.IsTrue(left.Items[0].Enabled);
				Assert.IsFalse(left.Items[1].Enabled);
			}
		}
	}
}
