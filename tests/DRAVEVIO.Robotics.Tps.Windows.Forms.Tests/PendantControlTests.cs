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
	}
}
