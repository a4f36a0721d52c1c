/*
 * Tests the control panel browser in a full pendant program, and provides helpers that PanelTests
 * reuses. Open selects the first item with the given text and invokes the activate handler, the
 * same path a tap takes. ActivePanel reads _activeControlPanel, which is null while no panel is
 * open. Operating mode and controller state are changed in the virtual controller model, and the
 * browser's reaction is checked through WaitFor polling or short sleeps.
 */
using System.Linq;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Views.Tests
{
	[TestClass]
	public class ControlPanelBrowserTests
	{
		internal static ListView List(TpsViewControlPanelBrowser browser)
		{
			return (ListView)Pendant.Get(browser, "_listView");
		}

		/// <summary>Taps the browser's item whose text is given.</summary>
		internal static void Open(TpsViewControlPanelBrowser browser, string text)
		{
			ListView list = List(browser);
			// First throws if no item has the given text, so a missing panel fails the test at
			// this line.
			list.Items.Cast<ListViewItem>().First(i => i.Text == text).Selected = true;
			Pendant.Call(browser, "ListView_ItemActivate", list, System.EventArgs.Empty);
		}

		internal static object ActivePanel(TpsViewControlPanelBrowser browser)
		{
			return Pendant.Get(browser, "_activeControlPanel");
		}

		[TestMethod]
		public void BrowserListsThePanelsOpensOneAndClosesItWhenTheKeyGoesToAuto()
		{
			using (Pendant p = new Pendant("CpbOpen"))
			{
				TpsViewControlPanelBrowser browser = p.Launch<TpsViewControlPanelBrowser>("TpsViewControlPanelBrowser.dll");
				// Order is ignored; exactly these two panels must be listed.
				CollectionAssert.AreEquivalent(new[] { "Safety Controller", "Date and Time" }, List(browser).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

				Open(browser, "Date and Time");
				TpsControlPanelRegionalSettings panel = ActivePanel(browser) as TpsControlPanelRegionalSettings;
				Assert.IsNotNull(panel);
				Assert.IsTrue(panel.Visible);

				VcModel.Set(VcModel.Controller, "operatingMode", "Auto");
				// Turning the key to Auto must close the open panel and dispose it.
				Assert.IsTrue(Pendant.WaitFor(() => ActivePanel(browser) == null), "the open panel closes in Auto");
				Assert.IsTrue(panel.IsDisposed);
			}
		}

		[TestMethod]
		public void BrowserRefusesPanelsInAutoAndInSystemFailure()
		{
			using (Pendant p = new Pendant("CpbRefuse"))
			{
				TpsViewControlPanelBrowser browser = p.Launch<TpsViewControlPanelBrowser>("TpsViewControlPanelBrowser.dll");
				VcModel.Set(VcModel.Controller, "operatingMode", "Auto");
				// The test waits for _internalState to reach 1 after the switch to Auto before it
				// tries to open a panel. The attempt must then show the in-auto message and leave
				// no panel open.
				Assert.IsTrue(Pendant.WaitFor(() => (int)Pendant.Get(browser, "_internalState") == 1));
				Open(browser, "Date and Time");
				Assert.IsNull(ActivePanel(browser));
				Assert.AreEqual(new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager().GetString("COMMON_TXT_INAUTO"), p.BoxText);
				p.Answer("OK");

				VcModel.Set(VcModel.Controller, "state", "SysFail");
				// SysFail must dispose the browser and show a box. After the box is answered, the
				// browser is launched again to check how it behaves in system failure.
				Assert.IsTrue(Pendant.WaitFor(() => browser.IsDisposed && p.Box != null), "system failure closes the views");
				p.Answer("OK");
				browser = p.Launch<TpsViewControlPanelBrowser>("TpsViewControlPanelBrowser.dll");
				Assert.IsFalse(List(browser).Items.Cast<ListViewItem>().Any(i => i.Enabled), "in system failure the panels are shown disabled");
				Open(browser, "Safety Controller");
				Assert.IsNull(ActivePanel(browser));
				// The key is turned to Auto and back with 300 ms pauses, and _internalState must
				// still read 2 afterwards; the assertion message ties this value to system
				// failure.
				foreach (string mode in new[] { "ManualReduced", "Auto", "ManualReduced" })
				{
					VcModel.Set(VcModel.Controller, "operatingMode", mode);
					System.Threading.Thread.Sleep(300);
				}
				Assert.AreEqual(2, (int)Pendant.Get(browser, "_internalState"), "the key to Auto and back keeps the system failure");
			}
		}
	}
}
