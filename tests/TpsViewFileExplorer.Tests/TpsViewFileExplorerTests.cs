/*
 * Tests the file explorer view built directly, against the virtual controller's disk as seen from
 * the host. Before each test, Open logs on, recreates HOME with only user.mod, and stores an empty
 * LASTPATH before it creates the view; Close disposes the view. Private fields and handlers are
 * reached by reflection through Field and Call, and list rows are matched by the DclFileInfoEx
 * held in each item's Tag.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.FileExplorer;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace TpsViewFileExplorer.Tests
{
	/// <summary>
	/// The file explorer on the virtual controller's disk: HOME holds user.mod and nothing else at start.
	/// </summary>
	[TestClass]
	public class TpsViewFileExplorerTests
	{
		private const string Home = "/hd0a/VC_System1/HOME/";
		private DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer _view;
		private string _homeDir;

		[TestInitialize]
		public void Open()
		{
			new Controller().Logon("Default User", "robotics");
			FileSystem fs = new FileSystem();
			// The disk root is a property of VcModel, found through the FileSystem assembly, so
			// HOME can be reset with ordinary host file calls.
			string root = fs.GetType().Assembly.GetType("DRAVEVIO.Robotics.VirtualController.VcModel").GetProperty("FileSystemRoot").GetValue(null, null).ToString();
			_homeDir = Path.Combine(root, "hd0a/VC_System1/HOME");
			if (Directory.Exists(_homeDir))
				Directory.Delete(_homeDir, true);
			Directory.CreateDirectory(_homeDir);
			File.WriteAllText(Path.Combine(_homeDir, "user.mod"), "MODULE user\nENDMODULE\n");
			TpsFPSystemSettings settings = new TpsFPSystemSettings(string.Empty);
			// LASTPATH is stored empty before the view is made, which the first test expects to
			// leave the view listing the home folder.
			settings.SetProperty(typeof(DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer).ToString(), "LASTPATH", string.Empty);
			settings.StoreSettings();
			_view = new DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer();
		}

		[TestCleanup]
		public void Close()
		{
			_view.Dispose();
		}

		private object Field(string name)
		{
			return typeof(DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view);
		}

		private object Call(string method, params object[] args)
		{
			return typeof(DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, args);
		}

		private ListView List { get { return (ListView)Field("_listView"); } }

		private void Select(string name)
		{
			// The last row with a matching file name is the one selected; if no row matches, the
			// selection is left unchanged.
			for (int i = 0; i < List.Items.Count; i++)
				if (((DclFileInfoEx)List.Items[i].Tag).Name == name)
					List.SelectedIndex = i;
		}

		[TestMethod]
		public void FirstStartListsHomeAndCopyPasteNamesTheCopies()
		{
			Assert.AreEqual(1, List.Items.Count, "the home folder is listed without a stored path");
			Select("user.mod");
			// One copy is followed by two pastes into the same folder. The first must be named
			// "Copy of user.mod" and the second "Copy of user (2).mod", so the list grows from 1
			// row to 3.
			Call("_copyMenuItem_Click", this, EventArgs.Empty);
			Call("_pasteMenuItem_Click", this, EventArgs.Empty);
			Call("_pasteMenuItem_Click", this, EventArgs.Empty);
			Assert.IsTrue(File.Exists(Path.Combine(_homeDir, "Copy of user.mod")));
			Assert.IsTrue(File.Exists(Path.Combine(_homeDir, "Copy of user (2).mod")));
			Assert.AreEqual(3, List.Items.Count);
		}

		[TestMethod]
		public void NewFolderAndPropertiesOfAModule()
		{
			// Only the folder name is passed, and it must appear under HOME, the folder the view
			// is showing.
			Call("_createDirectory", "PROGS");
			Assert.IsTrue(Directory.Exists(Path.Combine(_homeDir, "PROGS")));
			Select("user.mod");
			Call("_propertiesMenuItem_Click", this, EventArgs.Empty);
			// The properties dialog is kept in _fileInfoViewer, and a .mod file must be shown as a
			// RAPID module.
			GTPUMasterDialog_Input1 info = (GTPUMasterDialog_Input1)Field("_fileInfoViewer");
			Assert.AreEqual("user.mod", info.LabelItem.Text);
			Assert.AreEqual("RAPID module", info.LabelItemType.Text);
		}

		[TestMethod]
		public void ANewFolderOrRenameOntoAnExistingNameShowsTheExistsMessage()
		{
			Call("_createDirectory", "PROGS");
			Assert.IsTrue(EnterName("NewFolder", "PROGS"), "the pad stays open");
			Assert.IsTrue(BoxShown(_view, "VIEWEXP_TXT_DIREXIST"));
			Select("user.mod");
			// The rename works on _selFileInfo, so that field is set from the selected item's Tag
			// before the rename is tried.
			typeof(DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer).GetField("_selFileInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_view, List.SelectedItem.Tag);
			Assert.IsTrue(EnterName("Rename", "PROGS"), "the pad stays open");
			Assert.IsTrue(BoxShown(_view, "VIEWEXP_TXT_FILEEXIST"));
			// The refused rename must leave user.mod in place.
			Assert.IsTrue(File.Exists(Path.Combine(_homeDir, "user.mod")));
		}

		/// <summary>Closes the alpha pad with OK on a name for a new folder or a rename; true when the view keeps it open.</summary>
		private bool EnterName(string target, string name)
		{
			// The enum value is parsed from its name, for example NewFolder or Rename, so the
			// handler knows what the typed name is for.
			FieldInfo f = typeof(DRAVEVIO.Robotics.Tps.FileExplorer.TpsViewFileExplorer).GetField("_apadTargetType", BindingFlags.Instance | BindingFlags.NonPublic);
			f.SetValue(_view, Enum.Parse(f.FieldType, target));
			AlphaPad pad = new AlphaPad();
			pad.SelectedText = name;
			pad.DialogResult = DialogResult.OK;
			// The handler signals a refused name by setting Cancel, which keeps the pad open;
			// Cancel is therefore the result.
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			Call("_alphaPad_Closing", pad, e);
			return e.Cancel;
		}

		private bool BoxShown(Control c, string key)
		{
			// The expected text comes from the view's own resource manager. The search then walks
			// down the control tree from c and compares the _text of each message box it finds.
			object rm = Field("_tpsRM");
			string text = (string)rm.GetType().GetMethod("GetString", new[] { typeof(string) }).Invoke(rm, new object[] { key });
			if (c is GTPUMessageBox && (string)c.GetType().GetField("_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c) == text)
				return true;
			foreach (Control child in c.Controls)
				if (BoxShown(child, key))
					return true;
			return false;
		}

		[TestMethod]
		public void FolderNamesWithReservedCharactersOrDotsAtTheEndsAreRefused()
		{
			// A space inside a name is accepted. A name that is only blank, a name with a leading
			// or trailing dot, and a name with any of the listed reserved characters must each be
			// refused.
			Assert.IsTrue((bool)Call("_directoryNameOk", "PROGS 2"));
			foreach (string bad in new[] { " ", ".hidden", "end.", "a\\b", "a:b", "a/b", "a*b", "a?b", "a<b", "a|b", "a\"b" })
				Assert.IsFalse((bool)Call("_directoryNameOk", bad), bad);
		}
	}
}
