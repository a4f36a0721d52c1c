using System;
using System.Drawing;
using System.Windows.Forms;

using TreeView = DRAVEVIO.Robotics.Tps.Windows.Forms.TreeView;

namespace TreeViewExample
{
	/// <summary>
	/// A form with the pendant's tree view: tap a plus/minus box to expand or collapse a node, tap a
	/// row to select it; the label shows the node last selected.
	/// </summary>
	public class ExampleForm : Form
	{
		private TreeView _tree = new TreeView();
		private Label _selected = new Label();

		public ExampleForm()
		{
			Text = "TreeView example";
			ClientSize = new Size(480, 400);
			_tree.ShowPlusMinus = true;
			_tree.Bounds = new Rectangle(10, 10, 460, 330);
			_selected.Bounds = new Rectangle(10, 350, 460, 30);

			TreeNode controller = _tree.Nodes.Add("Controller");
			TreeNode system = controller.Nodes.Add("System");
			system.Nodes.Add("RobotWare");
			system.Nodes.Add("Options");
			controller.Nodes.Add("Network");
			TreeNode modules = _tree.Nodes.Add("Modules");
			modules.Nodes.Add("Control module");
			modules.Nodes.Add("Drive module");
			_tree.Nodes.Add("Devices");

			_tree.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
			// Selecting a node expands its ancestors.
			_tree.SelectedNode = system.Nodes[1];
			_selected.Text = "Selected: " + _tree.SelectedNode.FullPath;

			Controls.Add(_tree);
			Controls.Add(_selected);
		}

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			_selected.Text = "Selected: " + e.Node.FullPath;
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new ExampleForm());
		}
	}
}
