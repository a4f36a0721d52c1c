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
	}
}
