using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Picks a folder: the list shows the folders of the current folder, a tap opens one, "Up" goes to
	/// the parent. OK takes the current folder as SelectedPath.
	/// </summary>
	public class GTPUFolderBrowserDialog : GTPUMasterDialog
	{
		private Label _path = new Label();
		private ListView _folders = new ListView();
		private MenuItem _up;
		private string _initialDirectory = string.Empty;
		private string _selectedPath = string.Empty;
		private string _current;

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
			string start = Directory.Exists(_selectedPath) ? _selectedPath : _initialDirectory;
			Browse(Directory.Exists(start) ? start : Directory.GetCurrentDirectory());
			base.ShowMe(parent);
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			_selectedPath = _current;
			base.ActionItem_Click(sender, e);
		}

		private void Browse(string path)
		{
			_current = Path.GetFullPath(path);
			_path.Text = _current;
			_folders.Items.Clear();
			string[] dirs = Directory.GetDirectories(_current);
			Array.Sort(dirs, StringComparer.CurrentCultureIgnoreCase);
			foreach(string dir in dirs)
			{
				ListViewItem item = new ListViewItem(Path.GetFileName(dir));
				item.Tag = dir;
				_folders.Items.Add(item);
			}
			_up.Enabled = Directory.GetParent(_current) != null;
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
			DirectoryInfo parent = Directory.GetParent(_current);
			if(parent != null)
			{
				Browse(parent.FullName);
			}
		}

		private void ArrangeList()
		{
			_path.Bounds = new Rectangle(8, 4, MainPanel.Width - 16, 24);
			_folders.Bounds = new Rectangle(8, 30, MainPanel.Width - 16, Math.Max(0, MainPanel.Height - 36));
		}
	}
}
