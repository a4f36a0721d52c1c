/*
 * Tests tree selection and touch taps. TappedTree paints into an off-screen bitmap before each
 * tap, then feeds the protected mouse handlers directly, and counts AfterSelect events. Selecting
 * a node in code expands its ancestors without raising AfterSelect. A tap selects a row, and it
 * toggles only when plus boxes are shown and the tap lands on one.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class TreeViewTests
	{
		/// <summary>
		/// Paints and taps the tree as the pendant's touch screen does.
		/// </summary>
		private class TappedTree : TreeView
		{
			/// <summary>
			/// Number of AfterSelect events, starting at 0 for each new tree.
			/// </summary>
			public int Selections;

			public TappedTree()
			{
				Size = new Size(300, 200);
				AfterSelect += delegate { Selections++; };
			}

			public void Tap(int x, int y)
			{
				using(Bitmap bmp = new Bitmap(300, 200))
				using(Graphics g = Graphics.FromImage(bmp))
				{
					// Paints first, as a screen would before a tap; the bitmap matches the 300 by
					// 200 size set in the constructor.
					OnPaint(new PaintEventArgs(g, ClientRectangle));
				}
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		[TestMethod]
		public void SelectingANodeExpandsItsAncestors()
		{
			TappedTree tree = new TappedTree();
			TreeNode leaf = tree.Nodes.Add("Controller").Nodes.Add("System").Nodes.Add("Options");

			tree.SelectedNode = leaf;

			Assert.AreSame(leaf, tree.SelectedNode);
			Assert.IsTrue(leaf.Parent.IsExpanded && leaf.Parent.Parent.IsExpanded);
			// Setting SelectedNode in code expands the ancestors but raises no AfterSelect.
			Assert.AreEqual(0, tree.Selections);
		}

		[TestMethod]
		public void TapOnThePlusBoxTogglesAndSelectsTheRow()
		{
			TappedTree tree = new TappedTree();
			tree.ShowPlusMinus = true;
			TreeNode controller = tree.Nodes.Add("Controller");
			TreeNode system = controller.Nodes.Add("System");

			// Rows are 32 high; the box spans x 20..46 at indent 20.
			tree.Tap(30, 10);
			Assert.IsTrue(controller.IsExpanded);
			Assert.AreSame(controller, tree.SelectedNode);

			// The child is now the second row; a tap on its text selects without toggling.
			tree.Tap(120, 40);
			Assert.AreSame(system, tree.SelectedNode);
			Assert.IsTrue(controller.IsExpanded);

			tree.Tap(30, 10);
			Assert.IsFalse(controller.IsExpanded);
			// One AfterSelect per tap: controller, then system, then controller again.
			Assert.AreEqual(3, tree.Selections);
		}

		[TestMethod]
		public void WithoutPlusBoxesATapSelectsButNeverToggles()
		{
			TappedTree tree = new TappedTree();
			TreeNode controller = tree.Nodes.Add("Controller");
			controller.Nodes.Add("System");

			tree.Tap(30, 10);
			// The child stays collapsed, so y 100 is below the only row and this tap changes
			// nothing.
			tree.Tap(30, 100);

			Assert.IsFalse(controller.IsExpanded);
			Assert.AreSame(controller, tree.SelectedNode);
			// Only the first tap counted, and the tap on the row never toggled it.
			Assert.AreEqual(1, tree.Selections);
		}
	}
}
