using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Controls;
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
		private TpsCtrlGroupBox _frame = new TpsCtrlGroupBox();
		private TpsCtrlToolBar _toolBar = new TpsCtrlToolBar();

		public ExampleForm()
		{
			Text = "TreeView example";
			ClientSize = new Size(620, 400);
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

			// The pendant's framed group box around its vertical toolbar: three keyed buttons are added,
			// "Logs" is removed again, and removing a key that was never added changes nothing.
			_frame.Text = "Tools";
			_frame.Bounds = new Rectangle(480, 5, 130, 385);
			_toolBar.Bounds = new Rectangle(12, 25, 106, 350);
			foreach (string name in new string[] { "Jogging", "Info", "Logs" })
			{
				TpsCtrlToolBarButton button = new TpsCtrlToolBarButton();
				button.Text = name;
				_toolBar.Buttons.Add(name, button);
			}
			_toolBar.Buttons.Remove("Logs");
			_toolBar.Buttons.Remove("Calibration");
			_toolBar.ItemSelected += new EventHandler(OnToolSelected);
			_frame.Controls.Add(_toolBar);
			Controls.Add(_frame);
		}

		private void OnToolSelected(object sender, EventArgs e)
		{
			_selected.Text = "Tool: " + _toolBar.SelectedItem.Text;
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
