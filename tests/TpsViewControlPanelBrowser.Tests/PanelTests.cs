/*
 * Tests the safety controller panel and the date and time panel as they open from the browser in a
 * full pendant program. OpenPanel launches the browser, taps the item by its text and casts
 * whatever panel is active. Tap and Keys stand in for touches on a panel's lists and number pad,
 * and message boxes are read and answered through Pendant. Disposing the Pendant at the end of
 * each test closes all items.
 */
using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Views.Tests
{
	/// <summary>The PSC and the date and time panels, opened from the control panel browser.</summary>
	[TestClass]
	public class PanelTests
	{
		private static readonly TpsResourceManager Texts = new TpsResourceManager();

		private static T OpenPanel<T>(Pendant p, string text) where T : class
		{
			TpsViewControlPanelBrowser browser = p.Launch<TpsViewControlPanelBrowser>("TpsViewControlPanelBrowser.dll");
			ControlPanelBrowserTests.Open(browser, text);
			// A direct cast is used, so a null panel passes through as null while a panel of the
			// wrong type throws.
			return (T)ControlPanelBrowserTests.ActivePanel(browser);
		}

		private static void Tap(object view, string listField, string handler, int row)
		{
			// The row is selected and the named handler is invoked with the list as the sender, as
			// a tap on that row would do.
			ListView list = (ListView)Pendant.Get(view, listField);
			list.Items[row].Selected = true;
			Pendant.Call(view, handler, list, EventArgs.Empty);
		}

		private static void Keys(TpsControlPanelPosSafeCtrl panel, string keys)
		{
			// Keys are separated by single spaces. Each key clicks the first pad button with that
			// caption, and a caption the pad does not have throws.
			TpsCtrlNumPadWrapper pad = (TpsCtrlNumPadWrapper)Pendant.Get(panel, "_NumPad");
			foreach (string key in keys.Split(' '))
				pad.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == key).PerformClick();
		}

		[TestMethod]
		public void PscPanelShowsStatusAndChecksumAndActivatesAUnitWithItsPinThenRestarts()
		{
			using (Pendant p = new Pendant("CpbPsc"))
			{
				TpsControlPanelPosSafeCtrl panel = OpenPanel<TpsControlPanelPosSafeCtrl>(p, "Safety Controller");
				ListView units = (ListView)Pendant.Get(panel, "_lviewPSCUnits");
				// Each row reads as the unit number followed by its status column, for example "1
				// Enabled".
				CollectionAssert.AreEqual(new[] { "1 Enabled", "2 Disabled" }, units.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray());
				Tap(panel, "_lviewPSCUnits", "_lviewPSCUnits_ItemActivate", 0);
				// Activating unit 1 must show this checksum in _numSignValueLabel.
				Assert.AreEqual("3A7F09C2", ((TpsLabel)Pendant.Get(panel, "_numSignValueLabel")).Text);

				Tap(panel, "_lviewPSCUnits", "_lviewPSCUnits_ItemActivate", 1);
				// 5, 6, 7 and OK must be refused because of the digit count. Adding 8 and OK
				// afterwards must give 5678 in the third column of unit 2, so the first three
				// digits stay entered.
				Keys(panel, "5 6 7 OK");
				Assert.AreEqual(Texts.GetString("VIEWCPPSC_TXT_WRONG_NB_DIGITS"), p.BoxText, "three digits are refused");
				p.Answer("OK");
				Keys(panel, "8 OK");
				Assert.AreEqual("5678", units.Items[1].SubItems[2].Text);

				// The action item must confirm the PIN and offer a restart. Choosing restart
				// counts one restart, after which unit 2 reports status 0, which the assertion
				// message calls active.
				Pendant.Call(panel, "ActionItem_Click", null, EventArgs.Empty);
				Assert.AreEqual(Texts.GetString("VIEWCPPSC_TXT_PIN_CORRECT"), p.BoxText);
				p.Answer(Texts.GetString("VIEWCPPSC_TXT_RESTART"));
				Assert.AreEqual(1, VcModel.Controller.Num("restarts"));
				PSCUnit[] now;
				new Controller().GetPSCUnits(out now);
				Assert.AreEqual(0, now[1].Status, "the unit is active after the restart");
			}
		}

		[TestMethod]
		public void PscPanelShowsAUnitsFileAsATreeWithoutThePin()
		{
			using (Pendant p = new Pendant("CpbPscView"))
			{
				TpsControlPanelPosSafeCtrl panel = OpenPanel<TpsControlPanelPosSafeCtrl>(p, "Safety Controller");
				Tap(panel, "_lviewPSCUnits", "_lviewPSCUnits_ItemActivate", 0);
				// Viewing the unit opens a viewer whose tree starts at SafetyConfiguration. Seal
				// is searched for only after row 0 is tapped; if Seal is absent, FindIndex gives
				// -1 and the tap on it throws.
				Pendant.Call(panel, "_view_Click", null, EventArgs.Empty);
				PosSafeCtrlViewer viewer = (PosSafeCtrlViewer)Pendant.Get(panel, "viewer");
				ListView tree = (ListView)Pendant.Get(viewer, "_treeList");
				Assert.AreEqual("SafetyConfiguration", tree.Items[0].Text.Trim());

				Tap(viewer, "_treeList", "Treelist_Click", 0);
				int seal = tree.Items.Cast<ListViewItem>().ToList().FindIndex(i => i.Text.Trim() == "Seal");
				Tap(viewer, "_treeList", "Treelist_Click", seal);
				string attributes = ((System.Windows.Forms.Control)Pendant.Get(viewer, "_textBox")).Text;
				StringAssert.Contains(attributes, "3A7F09C2");
				// The text shown for Seal must contain the checksum but not the text "1234".
				Assert.IsFalse(attributes.Contains("1234"), "the pin is not shown");
			}
		}

		[TestMethod]
		public void DateAndTimePanelStepsTheDateAndOffTheControllerOnlyReportsTheVirtualController()
		{
			using (Pendant p = new Pendant("CpbTime"))
			{
				TpsControlPanelRegionalSettings panel = OpenPanel<TpsControlPanelRegionalSettings>(p, "Date and Time");
				DateTime start = (DateTime)Pendant.Get(panel, "_time");
				Pendant.Call(panel, "_btDayPlusMouseDown", null, null);
				Pendant.Call(panel, "_btMinuteMinusMouseDown", null, null);
				// At minute 0 the test adds 59 minutes instead of subtracting 1, which keeps the
				// day. For example, the 5th at 00:00 plus a day is the 6th at 00:00; minus one
				// minute that would be the 5th at 23:59, but plus 59 it is the 6th at 00:59.
				DateTime stepped = start.AddDays(1).AddMinutes(start.Minute == 0 ? 59 : -1);
				Assert.AreEqual(stepped.Day.ToString(), ((System.Windows.Forms.Label)Pendant.Get(panel, "_lbDay")).Text);
				Assert.AreEqual(stepped.Minute.ToString(), ((System.Windows.Forms.Label)Pendant.Get(panel, "_lbMinute")).Text);

				Pendant.Call(panel, "ActionItem_Click", null, EventArgs.Empty);
				// Running off the controller's own platform, the panel must only report that this
				// is a virtual controller and leave clockOffset empty.
				Assert.AreEqual(Texts.GetString("COMMON_TXT_VIRTUALCONTROLLER"), p.BoxText, "the clock is written only on the pendant's own platform");
				Assert.AreEqual(string.Empty, VcModel.Controller["clockOffset"]);
			}
		}

		[TestMethod]
		public void PanelsRefuseAUserWithoutTheGrant()
		{
			using (Pendant p = new Pendant("CpbGrant"))
			{
				// As Operator, activating unit 2 must give the not-allowed message with the pad
				// disabled, and OK on the date panel must give access denied.
				new Controller().Logon("Operator", "operator");
				TpsControlPanelPosSafeCtrl psc = OpenPanel<TpsControlPanelPosSafeCtrl>(p, "Safety Controller");
				Tap(psc, "_lviewPSCUnits", "_lviewPSCUnits_ItemActivate", 1);
				Assert.AreEqual(Texts.GetString("VIEWCPPSC_TXT_UAS_NOT_ALLOWED"), p.BoxText);
				Assert.IsFalse(((TpsCtrlNumPadWrapper)Pendant.Get(psc, "_NumPad")).Enabled);
				p.Answer("OK");
				psc.CloseMe();

				TpsControlPanelRegionalSettings time = OpenPanel<TpsControlPanelRegionalSettings>(p, "Date and Time");
				Pendant.Call(time, "ActionItem_Click", null, EventArgs.Empty);
				Assert.AreEqual(Texts.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), p.BoxText);
			}
		}
	}
}
