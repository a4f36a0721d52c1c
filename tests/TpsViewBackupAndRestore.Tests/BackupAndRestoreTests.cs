/*
 * Drives the backup and restore view inside a freshly started pendant program on the virtual
 * controller, using Pendant.Get and Pendant.Call to reach the view's private fields and handlers.
 * Each test builds its own Pendant under a distinct name and disposes it at the end, which closes
 * all items and puts the settings file back. The helpers act as the user would: Tap chooses a mode
 * button, Pick fills in the folder browser, Ok presses the action item, and BackUp waits for the
 * progress view to appear and then disappear. Message boxes are checked against their resource
 * text and answered by button caption.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using tpl = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Views.Tests
{
	/// <summary>The backup and restore view in the pendant program on the virtual controller.</summary>
	[TestClass]
	public class BackupAndRestoreTests
	{
		/// <summary>
		/// Expected messages are looked up by resource key rather than written out, so a change in
		/// wording does not break the comparisons.
		/// </summary>
		private static readonly TpsResourceManager Texts = new TpsResourceManager();
		/// <summary>
		/// This is the configuration prefix for the backup settings; the tests append backup_name
		/// or backup_path to it to reach a single attribute.
		/// </summary>
		private const string Cfg = "/CONFIG/MMC/BACKUP_DEFAULT/Backup/";

		private static TpsViewBackupAndRestore Open(Pendant p)
		{
			// The view is opened through the site, as a start-panel tap would open it, and the
			// first visible instance under the frame is returned.
			return p.Launch<TpsViewBackupAndRestore>("TpsViewBackupAndRestore.dll");
		}

		private static ModeManager.GuiModes Mode(TpsViewBackupAndRestore view)
		{
			// The tests read the mode of the view's private mode manager to tell which screen it
			// is on, such as Welcome, Restore or RestoreInProgress.
			return ((ModeManager)Pendant.Get(view, "_modeMgr")).Mode;
		}

		private static string Box(TpsViewBackupAndRestore view, string field)
		{
			return ((Control)Pendant.Get(view, field)).Text;
		}

		/// <summary>Taps the Backup or Restore picture button.</summary>
		private static void Tap(TpsViewBackupAndRestore view, string button)
		{
			// One handler serves both picture buttons, so the button control read from the view is
			// passed as the sender to say which button was tapped.
			Pendant.Call(view, "_OnPicButtonClick", Pendant.Get(view, button), EventArgs.Empty);
		}

		/// <summary>Picks a controller folder in the folder browser.</summary>
		private static void Pick(TpsViewBackupAndRestore view, string folder)
		{
			// The folder is created on the controller disk first so that the browser can select
			// it; a folder that already exists is left as it is.
			using (FileSystem fs = new FileSystem())
				if (!fs.DirectoryExists(folder))
					fs.CreateDirectory(folder);
			// The dialog is read from _browserDlg only after the browser click has opened it.
			// Setting OK before CloseMe makes the view take SelectedPath as a confirmed choice.
			Pendant.Call(view, "_OnCmdFileBrowserClick", null, EventArgs.Empty);
			tpl.GTPUFolderBrowserDialog dialog = (tpl.GTPUFolderBrowserDialog)Pendant.Get(view, "_browserDlg");
			dialog.SelectedPath = folder;
			dialog.DialogResult = DialogResult.OK;
			dialog.CloseMe();
		}

		private static void Ok(TpsViewBackupAndRestore view)
		{
			Pendant.Call(view, "ActionItem_Click", null, EventArgs.Empty);
		}

		private static string Local(string path)
		{
			// A controller path such as /hd0a/... is mapped to the matching host path, so that
			// File.Exists and File.WriteAllText can reach the files the virtual controller writes.
			using (FileSystem fs = new FileSystem())
				return fs.ConvertFilePath(path);
		}

		private static void BackUp(Pendant p, TpsViewBackupAndRestore view)
		{
			// The progress view must be present right after the action item is pressed. It must
			// then be gone, with the view back at Welcome, within the WaitFor limit of about 200 ×
			// 50 ms, roughly ten seconds.
			Ok(view);
			Assert.IsNotNull(Pendant.Find<ProgressView>(p.Frame), "progress is shown");
			Assert.IsTrue(Pendant.WaitFor(() => Mode(view) == ModeManager.GuiModes.Welcome && Pendant.Find<ProgressView>(p.Frame) == null));
		}

		[TestMethod]
		public void BackupUnderTheDefaultNameIntoAPickedFolderWritesTheBackupFolder()
		{
			using (Pendant p = new Pendant("BrBackup"))
			{
				TpsViewBackupAndRestore view = Open(p);
				Assert.IsTrue(view.MainPanel.Controls.Contains((Control)Pendant.Get(view, "_picButtonBackup")), "the view opens with its buttons");
				Tap(view, "_picButtonBackup");
				// The default name comes from the seed configuration. Picking /hd0a/picked/ then
				// gives /hd0a/picked/VC_System1_Backup/: the folder, then the name, then a
				// trailing slash.
				Assert.AreEqual("VC_System1_Backup", Box(view, "_nameTextBox"));
				Pick(view, "/hd0a/picked/");
				Assert.AreEqual("/hd0a/picked/VC_System1_Backup/", Box(view, "_createdAtTB"));

				BackUp(p, view);
				// The test treats backinfo.txt under BACKINFO as proof that the backup was
				// written.
				Assert.IsTrue(File.Exists(Local("/hd0a/picked/VC_System1_Backup/BACKINFO/backinfo.txt")));
			}
		}

		[TestMethod]
		public void DefaultNamesAreMadeUniqueAndATypedExistingNameAsksToOverwrite()
		{
			// The setup clears backup_name before the system items start, and the test expects the
			// default name to switch to a dated form as a result.
			using (Pendant p = new Pendant("BrNames", () => new Cfg().WriteData(Cfg + "backup_name", "")))
			{
				TpsViewBackupAndRestore view = Open(p);
				Tap(view, "_picButtonBackup");
				// The date is taken from the controller clock in yyyyMMdd format, not from the
				// host clock.
				string name = "VC_System1_Backup_" + new Controller().Time.ToString("yyyyMMdd");
				Assert.AreEqual(name, Box(view, "_nameTextBox"));
				BackUp(p, view);
				Tap(view, "_picButtonBackup");
				// Once a backup with the dated name exists, the next default name gets _1
				// appended.
				Assert.AreEqual(name + "_1", Box(view, "_nameTextBox"));

				// A typed name containing a colon ("a:b") is expected to be refused with the
				// folder error while the alpha pad stays open. Typing the existing name instead is
				// accepted.
				Pendant.Call(view, "_OnCmdAlphapadClick", null, EventArgs.Empty);
				tpl.AlphaPad pad = Pendant.Find<tpl.AlphaPad>(p.Frame);
				pad.SelectedText = "a:b";
				Press(pad, "OK");
				Assert.AreEqual(Texts.GetString("COMMON_TXT_FDLGERRFOLDER"), p.BoxText);
				p.Answer("OK");
				Assert.IsTrue(pad.Visible, "a bad name keeps the keyboard open");
				pad.SelectedText = name;
				Press(pad, "OK");
				Assert.AreEqual(name, Box(view, "_nameTextBox"));

				// The overwrite question appears only when the backup is started with the existing
				// name. After Yes, the view has to return to Welcome.
				Ok(view);
				Assert.AreEqual(Texts.GetString("VIEWBR_TXT_REPLEXISTBACKUP"), p.BoxText);
				p.Answer(Texts.GetString("COMMON_TXT_YES"));
				Assert.IsTrue(Pendant.WaitFor(() => Mode(view) == ModeManager.GuiModes.Welcome));
			}
		}

		private static void Press(Control pad, string key)
		{
			// Only the direct children of the pad are searched, and every button whose caption
			// matches is clicked.
			foreach (Control c in pad.Controls)
				if (c is Button && c.Text == key)
					((Button)c).PerformClick();
		}

		[TestMethod]
		public void RestoreOfABackupRestoresTheDataAndRestartsTheController()
		{
			using (Pendant p = new Pendant("BrRestore"))
			{
				// The test saves the first Data value, takes a backup directly through the
				// controller API and waits for it to finish, then sets the value to 0 so the
				// restore has something to bring back.
				VcItem data = VcModel.Root.All("Data")[0];
				string value = data["value"];
				Controller c = new Controller();
				c.Backup("ctrl:/hd0a/BACKUP/b1/");
				Assert.IsTrue(Pendant.WaitFor(() => !c.BackupInProgress));
				VcModel.Set(data, "value", "0");

				TpsViewBackupAndRestore view = Open(p);
				Tap(view, "_picButtonRestore");
				Pick(view, "/hd0a/BACKUP/b1/");
				Ok(view);
				// The restore warning has to be confirmed. The old value must be back as soon as
				// Yes returns, while the restart message may come later, which is why WaitFor is
				// used.
				Assert.AreEqual(Texts.GetString("VIEWBR_TXT_RWARNING"), p.BoxText);
				p.Answer(Texts.GetString("COMMON_TXT_YES"));
				Assert.AreEqual(value, data["value"]);
				Assert.IsTrue(Pendant.WaitFor(() => p.BoxText == Texts.GetString("VIEWBR_TXT_VCRESTARTMSG")), "the restart is announced once the controller is back");
				// Exactly one controller restart must be counted.
				Assert.AreEqual(1, VcModel.Controller.Num("restarts"));
			}
		}

		[TestMethod]
		public void RestoreAsksAgainOnABackupOfAnotherSystemAndRestoresWhenConfirmed()
		{
			using (Pendant p = new Pendant("BrMismatch"))
			{
				Controller c = new Controller();
				c.Backup("ctrl:/hd0a/BACKUP/other/");
				Assert.IsTrue(Pendant.WaitFor(() => !c.BackupInProgress));
				// backinfo.txt is overwritten with a different system name and id, so the backup
				// looks as if it came from another system.
				File.WriteAllText(Local("/hd0a/BACKUP/other/BACKINFO/backinfo.txt"), "SYSTEM_NAME Other\nSYSTEM_ID X\n");

				TpsViewBackupAndRestore view = Open(p);
				Tap(view, "_picButtonRestore");
				Pick(view, "/hd0a/BACKUP/other/");
				Ok(view);
				// The first Yes answers the restore warning and the mismatch question follows. A
				// second Yes leaves the view in RestoreInProgress after one restart.
				p.Answer(Texts.GetString("COMMON_TXT_YES"));
				Assert.AreEqual(Texts.GetString("VIEWBR_TXT_RESTORESYSTEMIDMISMATCH"), p.BoxText);
				p.Answer(Texts.GetString("COMMON_TXT_YES"));
				Assert.AreEqual(ModeManager.GuiModes.RestoreInProgress, Mode(view));
				Assert.AreEqual(1, VcModel.Controller.Num("restarts"));
			}
		}

		[TestMethod]
		public void RestoreIsRefusedWithoutTheGrantWhileATaskRunsAndForAFolderWithoutBackinfo()
		{
			using (Pendant p = new Pendant("BrRefuse"))
			{
				// Logged on as Operator, tapping Restore gives the access-denied message. The view
				// is then closed and opened again under the other user.
				new Controller().Logon("Operator", "operator");
				TpsViewBackupAndRestore view = Open(p);
				Tap(view, "_picButtonRestore");
				Assert.AreEqual(Texts.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), p.BoxText);
				p.Answer("OK");
				view.CloseMe();

				new Controller().Logon("Default User", "robotics");
				view = Open(p);
				VcItem task = VcModel.Root.Items("Task")[0];
				// A task in the Running state blocks the restore. Setting it back to Stopped lets
				// the same tap go on to the browser.
				VcModel.Set(task, "executionState", "Running");
				Tap(view, "_picButtonRestore");
				Assert.AreEqual(Texts.GetString("VIEWBR_TXT_TASKRUNNING"), p.BoxText);
				p.Answer("OK");

				VcModel.Set(task, "executionState", "Stopped");
				Tap(view, "_picButtonRestore");
				// Pick creates /hd0a/empty/ but puts no BACKINFO in it, so OK gives the no-folder
				// warning and the view stays in Restore.
				Pick(view, "/hd0a/empty/");
				Ok(view);
				Assert.AreEqual(Texts.GetString("VIEWBR_TXT_RWARNING_NOFOLDER"), p.BoxText);
				p.Answer("OK");
				Assert.AreEqual(ModeManager.GuiModes.Restore, Mode(view));
			}
		}

		[TestMethod]
		public void InSystemFailureTheViewOpensInRestore()
		{
			using (Pendant p = new Pendant("BrSysFail"))
			{
				// After the controller state is set to SysFail, the program is expected to open
				// the view by itself, since Pendant lists it as the sys-fail item. It must open in
				// Restore, with the path box shown and Cancel disabled.
				VcModel.Set(VcModel.Controller, "state", "SysFail");
				Assert.IsTrue(Pendant.WaitFor(() => Pendant.Find<TpsViewBackupAndRestore>(p.Frame) != null));
				TpsViewBackupAndRestore view = Pendant.Find<TpsViewBackupAndRestore>(p.Frame);
				Assert.AreEqual(ModeManager.GuiModes.Restore, Mode(view));
				Assert.IsTrue(view.MainPanel.Controls.Contains((Control)Pendant.Get(view, "_pathTextBox")));
				Assert.IsFalse(view.CancelItemEnabled);
			}
		}

		[TestMethod]
		public void AtStartThePanelsDefaultBackupPathMovesIntoTheConfiguration()
		{
			// Before the program starts, the setup empties backup_path in the configuration and
			// stores a default path in the panel settings.
			Action setup = delegate
			{
				new Cfg().WriteData(Cfg + "backup_path", "");
				using (FPDefPathSysSettings fp = new FPDefPathSysSettings())
					fp.SetAndStoreBackupRestoreDefPath("/hd0a/panel/");
			};
			using (Pendant p = new Pendant("BrSettings", setup))
			{
				string path;
				new Cfg().ReadData(Cfg + "backup_path", out path);
				Assert.AreEqual("/hd0a/panel/", path);
				// UseDefaultPath returning false shows that the panel setting was emptied once the
				// path had moved to the configuration.
				Assert.IsFalse(new FPBackRestoreSysSettings().UseDefaultPath(out path), "the panel's default is cleared");
			}
		}
	}
}
