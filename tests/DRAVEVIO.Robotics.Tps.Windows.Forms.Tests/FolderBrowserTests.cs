/*
 * Checks that the folder dialog returns a folder opened from its list as a controller path ending
 * in a slash. The folder is created on the file system first, and the dialog starts at its parent.
 * The row is then selected and activated, and the action item confirms.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class FolderBrowserTests
	{
		[TestMethod]
		public void AFolderOpenedByHandIsReturnedAsAControllerPath()
		{
			using (FileSystem fs = new FileSystem())
				fs.CreateDirectory("/hd0a/BACKUP/Picked");
			GTPUFolderBrowserDialog dialog = new GTPUFolderBrowserDialog();
			dialog.SelectedPath = "/hd0a/BACKUP/";
			dialog.ShowMe(new Panel());
			ListView folders = dialog.MainPanel.Controls.OfType<ListView>().Single();
			folders.Items.Cast<ListViewItem>().Single(i => i.Text == "Picked").Selected = true;
			// OnFolderActivate is private and is found by name at run time, so renaming it breaks
			// this test only when it runs.
			typeof(GTPUFolderBrowserDialog).GetMethod("OnFolderActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { folders, EventArgs.Empty });
			dialog.ActionItem.PerformClick();

			Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
			Assert.AreEqual("/hd0a/BACKUP/Picked/", dialog.SelectedPath);
			dialog.Dispose();
			using (FileSystem fs = new FileSystem())
				fs.RemoveDirectory("/hd0a/BACKUP/Picked");
		}
	}
}
