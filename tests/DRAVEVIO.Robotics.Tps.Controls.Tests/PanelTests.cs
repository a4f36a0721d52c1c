/*
 * Tests the language control panel, the system info control and a helper for answering message
 * boxes, with the seed reloaded before each test. PickGerman logs a user on, selects the de row in
 * the panel's list, runs the private action handler, and answers the box that follows with Answer.
 * A CloseTaf subscription records whether the program was asked to close. The settings file is
 * saved first and written back afterwards, so the picked language does not stay for later runs.
 * The result is a short string, such as de closed, that each test compares with its expected
 * outcome.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Globalization;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
	/// <summary>The language panel, the system info view and the menu button, on the virtual controller.</summary>
	[TestClass]
	public class PanelTests
	{
		[TestInitialize]
		public void Start()
		{
			VcModel.Load(VcModel.SeedPath);
		}

		/// <summary>
		/// Searches depth-first: a child that is a ListView is returned, otherwise that child's own
		/// children are searched; returns null when there is none.
		/// </summary>
		private static ListView FindList(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				ListView list = c as ListView ?? FindList(c);
				if (list != null)
					return list;
			}
			return null;
		}

		/// <summary>Presses the button of that text on the open box with that caption.</summary>
		internal static bool Answer(string caption, string button)
		{
			// Polls through ExecuteTests.WaitFor, for about 5 s at most, for an open form with
			// that caption and a direct child button with that text. It then calls the form's
			// private OnButtonClick with the button as sender, and returns false if no such button
			// appears in time.
			return ExecuteTests.WaitFor(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.Text == caption)
						foreach (Control c in f.Controls)
							if (c is Button && c.Text == button)
							{
								f.GetType().GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { c, EventArgs.Empty });
								return true;
							}
				return false;
			});
		}

		private static string PickGerman(string user, string password, string caption, string button)
		{
			new Controller().Logon(user, password);
			// The settings file is read before anything changes and is restored in finally,
			// whatever the outcome.
			string saved = File.ReadAllText(TpsFPSystemSettings.DefaultPath);
			bool closed = false;
			// The handler only records that a close was requested; it is removed again in finally.
			TafReflectorEventHandler close = delegate(object s, TafReflectionMessage m) { closed = true; };
			TafReflector.CloseTaf.Add(close, close);
			try
			{
				using (TpsControlPanelLanguage panel = new TpsControlPanelLanguage())
				{
					ListView list = FindList(panel);
					// Selects the row tagged de before the panel's action handler is called.
					list.SelectedIndex = list.Items.IndexOf(FindItem(list, "de"));
					panel.GetType().GetMethod("ActionItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });
					Assert.IsTrue(Answer(caption, button));
					// Only a Yes answer is expected to close the program, so for any other button
					// the wait ends at once.
					ExecuteTests.WaitFor(() => closed || button != "Yes");
					// A Yes answer gives "de closed", while a refused pick keeps "en" and adds
					// nothing.
					return TpsCultureInfo.GetLanguage() + (closed ? " closed" : string.Empty);
				}
			}
			finally
			{
				TafReflector.CloseTaf.Remove(close, close);
				File.WriteAllText(TpsFPSystemSettings.DefaultPath, saved);
			}
		}

		private static DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem FindItem(ListView list, string culture)
		{
			// Matches each row's Tag against the culture code, such as de.
			foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item in list.Items)
				if ((string)item.Tag == culture)
					return item;
			return null;
		}

		/// <summary>A picked language confirmed with Yes is set and the program is closed to restart.</summary>
		[TestMethod]
		public void PickedLanguageIsSetAndTheProgramRestarts()
		{
			Assert.AreEqual("de closed", PickGerman("Default User", "robotics", "Restart", "Yes"));
		}

		/// <summary>Without the configuration grant the language stays.</summary>
		[TestMethod]
		public void LanguageStaysWithoutTheConfigurationGrant()
		{
			Assert.AreEqual("en", PickGerman("Operator", "operator", "Access denied", "OK"));
		}

		/// <summary>The system info tree expands and shows the controller; devices are listed only on
		/// the pendant's own platform (Windows CE).</summary>
		[TestMethod]
		public void SystemInfoShowsControllerAndNoDevicesOffWindowsCE()
		{
			// Built on a new Controller and disposed at the end of the block.
			using (TpsCtrlInfo info = new TpsCtrlInfo(new Controller()))
			{
				ListView tree = FindList(info);
				TextBox text = null;
				foreach (Control c in info.Controls)
					if (c is TextBox)
						text = (TextBox)c;
				// The tree starts with two rows; clicking the first row while it is selected
				// expands it, and the two rows added make four.
				Assert.AreEqual(2, tree.Items.Count);
				tree.SelectedIndex = 0;
				info.GetType().GetMethod("Treelist_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(info, new object[] { tree, EventArgs.Empty });
				Assert.AreEqual(4, tree.Items.Count);
				StringAssert.Contains(text.Text, "VirtualController");
			}
		}
	}
}
