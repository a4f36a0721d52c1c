using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
	public class PopupForm : TafFormBase
	{
	}

	public class PopupButton : TacFormLauncherBase
	{
		public PopupForm Form;
		protected override TafFormBase CreateForm() { Form = new PopupForm(); return Form; }
		protected override Point GetNewFormPos() { return new Point(5, 50); }
		public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); }
	}

	[TestClass]
	public class PopupTests
	{
		/// <summary>P8: the first press opens the form under the button, the second closes it; each is announced.</summary>
		[TestMethod]
		public void FirstPressOpensTheFormSecondClosesIt()
		{
			ArrayList notes = new ArrayList();
			TafReflectorEventHandler h = delegate(object s, TafReflectionMessage m) { notes.Add(m.Message); };
			TafReflector.SubscribeCategory(this, h, "TafFormBase.Notify");
			using (PopupButton button = new PopupButton())
			{
				button.Press();
				Assert.IsTrue(button.Form.Visible);
				Assert.AreEqual(new Point(5, 50), button.Form.Location);
				button.Press();
				Assert.IsFalse(button.Form.Visible);
			}
			TafReflector.UnsubscribeCategory(this, h, "TafFormBase.Notify");
			CollectionAssert.AreEqual(new object[] { "True", "False" }, notes);
		}
	}
}
