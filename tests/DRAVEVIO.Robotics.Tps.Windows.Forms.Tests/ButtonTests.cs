using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class ButtonTests
	{
		[TestMethod]
		public void AButtonAsHighAsATextBoxDrawsItsText()
		{
			// The backup view's "..." button: 14 pt bold on a button as high as its 13 pt text box.
			using (Form form = new Form())
			using (Bitmap bmp = new Bitmap(128, 24))
			{
				Button button = new Button();
				button.Font = TpsFont.Font14b;
				button.Text = "...";
				button.Size = bmp.Size;
				form.Controls.Add(button);
				form.Show();
				button.DrawToBitmap(bmp, button.ClientRectangle);
				Assert.IsTrue(Enumerable.Range(2, 124).Any(x => Enumerable.Range(2, 20).Any(y => bmp.GetPixel(x, y).GetBrightness() < 0.4f)));
			}
		}
	}
}
