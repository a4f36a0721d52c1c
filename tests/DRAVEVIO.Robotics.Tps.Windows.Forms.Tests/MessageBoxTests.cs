/*
 * Tests the message box with and without its server. Without a server, Show builds the box and
 * returns it through an out parameter. A pressed button then calls the handler with the result,
 * the button text and the state object given to Show. With the server installed on DialogSite, the
 * box is opened and closed through the site, which records the control each time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class MessageBoxTests
	{
		/// <summary>
		/// The part of the program's site that shows dialogs: it records what it is asked to open and close.
		/// </summary>
		private class DialogSite : ITafSite, ITafTPDialogSite
		{
			public Control Opened, Closed;
			public TacLaunchInfo GetTacLaunchInfo(string a, string t) => null;
			public bool LaunchTPAppControl(ref TacLaunchInfo l, out TacContainerContext c) { c = null; return false; }
			public void CloseTPAppControl(ref TacContainerContext c) { }
			public bool SuspendTPAppControlLaunch { get; set; }
			public bool GetContainerContext(object item, out TacContainerContext c) { c = new TacContainerContext(); return true; }
			public void CloseItemsEx() { }
			public void StartSysItems() { }
			public bool IsCurrentApp_A_TestApp(string a) => false;
			/// <summary>
			/// True from OpenDialog until CloseDialog. Closed is never reset, so after one close it
			/// stays false.
			/// </summary>
			public bool SystemDialogOpen => Opened != null && Closed == null;
			/// <summary>
			/// Shows the dialog as its own top-level window; the cast means only a Form may be
			/// passed.
			/// </summary>
			public bool OpenDialog(ref TacContainerContext c, Control d, out TacDialogStatus s) { Opened = d; ((Form)d).TopLevel = true; d.Show(); s = TacDialogStatus.Opened; return true; }
			/// <summary>
			/// Records the control, then lets the dialog close itself and passes its result object
			/// back as r.
			/// </summary>
			public bool CloseDialog(ref TacContainerContext c, Control d, out object r) { Closed = d; ((ITacDialog)d).CloseDialog(out r); return true; }
		}

		private static void Press(Control box, string text)
		{
			// Searches only the box's direct children for the first button with exactly this text,
			// and throws if there is none.
			box.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == text).PerformClick();
		}

		[TestMethod]
		public void TheAnswerReachesTheHandlerWithTheStateWithoutAnOwner()
		{
			MessageBoxEventArgs answer = null;
			Control box;
			// The final array is the state object that the handler receives back in the event
			// args.
			GTPUMessageBox.Show(null, (s, e) => answer = e, "Routine running. Stop it?", "Spot", null, new[] { "Yes", "No" }, out box, false, new object[] { "T_ROB1" });

			Press(box, "No");

			Assert.AreEqual(DialogResult.No, answer.DialogResult);
			Assert.AreEqual("No", answer.ButtonText);
			Assert.AreEqual("T_ROB1", answer.State);
			box.Dispose();
		}

		[TestMethod]
		public void OnceTheServerIsInstalledBoxesOpenAndCloseThroughTheSite()
		{
			DialogSite site = new DialogSite();
			ITacSetup server = new GTPUMessageBoxServer();
			DialogResult result = DialogResult.None;
			try
			{
				Assert.IsTrue(server.Install(site, null));
				GTPUMessageBox.Show(null, (s, e) => result = e.DialogResult, "Overwrite?", "Backup", MessageBoxIcon.Warning, MessageBoxButtons.OKCancel);

				Assert.IsNotNull(site.Opened);
				Press(site.Opened, "OK");
				// The same control must pass through both OpenDialog and CloseDialog.
				Assert.AreSame(site.Opened, site.Closed);
				Assert.AreEqual(DialogResult.OK, result);
			}
			finally
			{
				// Runs in finally so that a failed assertion still undoes Install.
				server.Uninstall();
			}
		}
	}
}
