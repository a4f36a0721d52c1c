/*
 * Tests a form launcher button and a toolbar. PopupButton gives its launcher base a fixed form and
 * position, and fakes a left press by calling the protected handler directly. The first test
 * subscribes to the notify category before pressing and unsubscribes before comparing, so both
 * announcements must arrive while the subscription is live. The second test fills a toolbar with
 * three keyed buttons, then removes one present key and one absent key.
 */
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
		/// <summary>
		/// Holds the form that CreateForm last made, so the test can inspect what the base class
		/// shows.
		/// </summary>
		public PopupForm Form;
		protected override TafFormBase CreateForm() { Form = new PopupForm(); return Form; }
		protected override Point GetNewFormPos() { return new Point(5, 50); }
		/// <summary>
		/// Feeds a left-button mouse-down at (1, 1) straight to the handler, so no window message
		/// is needed.
		/// </summary>
		public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); }
	}

	[TestClass]
	public class PopupTests
	{
		/// <summary>The first press opens the form under the button, the second closes it; each is announced.</summary>
		[TestMethod]
		public void FirstPressOpensTheFormSecondClosesIt()
		{
			ArrayList notes = new ArrayList();
			TafReflectorEventHandler h = delegate(object s, TafReflectionMessage m) { notes.Add(m.Message); };
			// Subscribed before the button exists so that both notices, "True" for the open and
			// "False" for the close, are recorded in order.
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

		/// <summary>A button removed by its key leaves the toolbar and the others close up.</summary>
		[TestMethod]
		public void RemovedToolBarButtonLeavesTheBar()
		{
			using (TpsCtrlToolBar bar = new TpsCtrlToolBar())
			{
				foreach (string name in new string[] { "a", "b", "c" })
					bar.Buttons.Add(name, new TpsCtrlToolBarButton());
				TpsCtrlToolBarButton c = bar.Buttons["c"];
				bar.Buttons.Remove("a");
				// Removing a key that was never added is expected to change nothing.
				bar.Buttons.Remove("x");
				Assert.AreEqual(2, bar.Controls.Count);
				// With "b" and "c" left, c is expected to start halfway down. For example, a bar
				// 40 high puts c at 20.
				Assert.AreEqual(bar.Height / 2, c.Top);
			}
		}
	}
}
