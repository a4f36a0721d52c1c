using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class PendantControlTests
	{
		[TestMethod]
		public void OkAndCancelOfTheKeyboardLieOverNoOtherKey()
		{
			using (AlphaPad pad = new AlphaPad())
			{
				System.Windows.Forms.Button[] keys = pad.Controls.OfType<System.Windows.Forms.Button>().ToArray();
				foreach (string text in new[] { "OK", "Cancel" })
				{
					System.Windows.Forms.Button key = keys.Single(k => k.Text == text);
					Assert.IsTrue(pad.ClientRectangle.Contains(key.Bounds), text);
					Assert.IsFalse(keys.Any(k => k != key && k.Bounds.IntersectsWith(key.Bounds)), text);
				}
			}
		}

		[TestMethod]
		public void AControlAddedBeforeItsParentHasAHandleShowsInTheParent()
		{
			// The status panel of the PickMaster production view: added hidden to a view that is shown later.
			using (Form form = new Form())
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(200, 150);
				ListView list = new ListView();
				list.Bounds = new Rectangle(10, 20, 100, 60);
				list.Visible = false;
				form.Controls.Add(list);
				form.Show();
				Assert.IsTrue(list.IsHandleCreated);
				list.Visible = true;
				Application.DoEvents();
				Assert.AreEqual(form.PointToScreen(list.Location), list.PointToScreen(Point.Empty));
			}
		}

		[TestMethod]
		public void RowsOfAGroupAddedBeforeItsParentHasAHandleKeepTheirWindows()
		{
			// The Dispense process signals: rows in a group that is added to the view before the view is shown.
			// Were their windows made again, the old ones would stay on screen after the rows are removed.
			using (Form form = new Form())
			{
				TpsControl group = new TpsControl();
				Label row = new Label();
				group.Controls.Add(row);
				IntPtr window = row.Handle;
				form.Controls.Add(group);
				form.Show();
				Assert.AreEqual(window, row.Handle);
				Assert.AreEqual(form.PointToScreen(group.Location), group.PointToScreen(Point.Empty));
			}
		}

		[TestMethod]
		public void ListRowsHeaderAndSelection()
		{
			ListView list = new ListView();
			// -1 asks for the default row height, as the PickMaster project info does.
			list.ItemHeigth = -1;
			Assert.AreEqual(32, list.ItemHeigth);
			list.Columns.Add("Increment", 100, HorizontalAlignment.Left);
			for (int i = 0; i < 3; i++)
				list.Items.Add(new ListViewItem("row " + i));
			// The increment list's height: three rows under the header.
			list.Height = list.Items.Count * 32 + 28;
			Assert.IsFalse(list.Items[2].Bounds.IsEmpty);
			list.SelectedIndex = 1;
			// A task with fewer rows: the index restored past the rows selects none.
			list.Items.Clear();
			list.Items.Add(new ListViewItem("only"));
			list.SelectedIndex = 1;
			Assert.AreEqual(-1, list.SelectedIndex);
			list.Dispose();
		}

		private class TappedList : ListView
		{
			public void Tap(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		[TestMethod]
		public void TheLowerScrollButtonScrollsAListThatAllowsSelectionOverIt()
		{
			// System Info's tree list sets the flag; with its groups expanded the rows overflow.
			using (TappedList list = new TappedList())
			{
				list.SelectionEnabledOverScrollbuttons = true;
				list.Bounds = new Rectangle(0, 0, 200, 100);
				for (int i = 0; i < 10; i++)
					list.Items.Add(new ListViewItem("row " + i));
				list.Tap(list.Width - 5, list.Height - 5);
				Assert.IsTrue(list.CurrentScrollIndex > 0);
				Assert.AreEqual(-1, list.SelectedIndex);
			}
		}

		[TestMethod]
		public void ASubItemsNewTextRedrawsItsList()
		{
			using (Form form = new Form())
			{
				ListView list = new ListView();
				list.Columns.Add("Workarea", 100, HorizontalAlignment.Left);
				list.Columns.Add("State", 100, HorizontalAlignment.Left);
				ListViewItem item = new ListViewItem("Pallet A");
				item.SubItems.Add("Stopped");
				list.Items.Add(item);
				list.Bounds = new Rectangle(0, 0, 200, 100);
				form.Controls.Add(list);
				form.Show();
				Application.DoEvents();
				bool invalidated = false;
				list.Invalidated += (s, e) => invalidated = true;
				item.SubItems[1].Text = "Running";
				Assert.IsTrue(invalidated);
			}
		}
	}
}
