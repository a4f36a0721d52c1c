using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Picks a folder of the controller's file system: the list shows the folders of the current folder,
	/// a tap opens one, "Up" goes to the parent. OK takes the current folder, a controller path ending
	/// with '/', as SelectedPath.
	/// </summary>
	public class GTPUFolderBrowserDialog : GTPUMasterDialog
	{
		private Label _path = new Label();
		private ListView _folders = new ListView();
		private MenuItem _up;
		private string _initialDirectory = string.Empty;
		private string _selectedPath = string.Empty;
		private string _current;
		private FileSystem _fs = new FileSystem();

		public GTPUFolderBrowserDialog()
		{
			TpsResourceManager rm = new TpsResourceManager();
			_path.Font = TpsFont.Font10b;
			_path.AutoEllipsis = true;
			_folders.View = View.List;
			_folders.ItemActivate += new EventHandler(OnFolderActivate);
			MainPanel.Controls.Add(_path);
			MainPanel.Controls.Add(_folders);
			MainPanel.Resize += delegate { ArrangeList(); };
			ArrangeList();
			_up = new MenuItem(rm.GetString("COMMON_TXT_FDLGUP"));
			_up.Click += new EventHandler(OnUp);
			Menu.MenuItems.Add(_up);
			ActionItemEnabled = true;
			CancelItemEnabled = true;
		}

		/// <summary>
		/// The dialog's title.
		/// </summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// The folder shown first when SelectedPath is not a folder.
		/// </summary>
		public string InitialDirectory
		{
			get { return _initialDirectory; }
			set { _initialDirectory = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// The folder picked; at start the folder shown first.
		/// </summary>
		public string SelectedPath
		{
			get { return _selectedPath; }
			set { _selectedPath = value == null ? string.Empty : value; }
		}

		public override void ShowMe(Control parent)
		{
			string start = _selectedPath != string.Empty && _fs.DirectoryExists(_selectedPath) ? _selectedPath : _initialDirectory;
			Browse(start != string.Empty && _fs.DirectoryExists(start) ? start : _fs.CurrentDirectory);
			base.ShowMe(parent);
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			_selectedPath = _current;
			base.ActionItem_Click(sender, e);
		}

		private void Browse(string path)
		{
			_fs.CurrentDirectory = path;
			_current = _fs.CurrentDirectory;
			_path.Text = _current;
			_folders.Items.Clear();
			DclFileInfoExCollection files;
			_fs.GetFiles(string.Empty, out files);
			files.RemoveAll(delegate (DclFileInfoEx f) { return f.Type != FileType.Directory; });
			files.Sort(delegate (DclFileInfoEx a, DclFileInfoEx b) { return StringComparer.CurrentCultureIgnoreCase.Compare(a.Name, b.Name); });
			foreach(DclFileInfoEx file in files)
			{
				ListViewItem item = new ListViewItem(file.Name);
				item.Tag = _current + file.Name + "/";
				_folders.Items.Add(item);
			}
			_up.Enabled = _current.TrimEnd('/').LastIndexOf('/') > 0;
		}

		private void OnFolderActivate(object sender, EventArgs e)
		{
			if(_folders.SelectedItem != null)
			{
				Browse((string)_folders.SelectedItem.Tag);
			}
		}

		private void OnUp(object sender, EventArgs e)
		{
			string parent = _fs.MoveUp();
			if(parent != string.Empty)
			{
				Browse(parent);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				_fs.Dispose();
			}
			base.Dispose(disposing);
		}

		private void ArrangeList()
		{
			_path.Bounds = new Rectangle(8, 4, MainPanel.Width - 16, 24);
			_folders.Bounds = new Rectangle(8, 30, MainPanel.Width - 16, Math.Max(0, MainPanel.Height - 36));
		}
	}
}
