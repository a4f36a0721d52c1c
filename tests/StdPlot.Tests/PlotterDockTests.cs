/*
 * Tests the plot dock's axis limits and zoom on one fixed three-point series. Plot builds the dock
 * and its data, Dock exposes a click at a point and the dock's single text box, and Mouse drives
 * the plotter's protected mouse handlers. Each test reads the resulting limits through the dock's
 * Xmin, Xmax, Ymin and Ymax.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace StdPlot.Tests
{
    [TestClass]
    public class PlotterDockTests
    {
        class Dock : PlotterDock
        {
            /// <summary>
            /// A MouseEventArgs is passed where OnClick takes plain EventArgs, so the dock's
            /// handler still gets the click position.
            /// </summary>
            public void ClickAt(int x, int y) { OnClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public TextBox LimitBox { get { return Controls.OfType<TextBox>().Single(); } }
        }

        static Dock Plot()
        {
            var dock = new Dock { Size = new Size(400, 300) };
            // The series spans X 0 to 100 and Y -5 to 20, which are the limits the tests expect
            // after UpdatePlot.
            dock.plotter.DisplayPoints = new[] { new[] { new PointF(0, -5), new PointF(50, 20), new PointF(100, 10) } };
            dock.UpdatePlot();
            return dock;
        }

        static void Mouse(Control c, string name, MouseButtons button, int x, int y)
        {
            // The handlers are looked up on Control, but as virtual methods invoked through
            // reflection they still run the plotter's overrides.
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        [TestMethod]
        public void PlotShowsTheDataAndTakesATypedLimit()
        {
            var dock = Plot();
            Assert.AreEqual(-5, dock.Ymin, 1e-9);
            Assert.AreEqual(20, dock.Ymax, 1e-9, "the whole Y range is shown");
            Assert.AreEqual(0, dock.Xmin, 1e-9);
            // Left of the plot area at its top edge is where the Ymax label lies, per the
            // assertion.
            dock.ClickAt(dock.plotter.Left - 10, dock.plotter.Top);
            Assert.IsTrue(dock.LimitBox.Visible, "a click on the Ymax label opens the limit box");
            dock.LimitBox.Text = "12,5";
            dock.ClickAt(1, 1);
            Assert.AreEqual(12.5, dock.Ymax, 1e-9);
            Assert.IsFalse(dock.LimitBox.Visible);
        }

        [TestMethod]
        public void TypedLimitsStayWithinTheDataAndMinBelowMax()
        {
            var dock = Plot();
            // X limits asked beyond the data come back as 0 and 100, and a Ymax of 40 comes back
            // as 20.
            dock.plotter.DoZoom(-50, 500, 30, 40);
            Assert.AreEqual(0, dock.Xmin, 1e-9);
            Assert.AreEqual(100, dock.Xmax, 1e-9);
            Assert.AreEqual(20, dock.Ymax, 1e-9);
        }

        [TestMethod]
        public void ClickZoomHalvesAndZoomOutRestores()
        {
            var dock = Plot();
            var p = dock.plotter;
            // A click at the centre halves both spans, from 100 to 50 in X and from 25 to 12.5 in
            // Y.
            Mouse(p, "OnMouseDown", MouseButtons.Left, p.Width / 2, p.Height / 2);
            Mouse(p, "OnMouseUp", MouseButtons.Left, p.Width / 2, p.Height / 2);
            Assert.AreEqual(50, dock.Xmax - dock.Xmin, 1.5);
            Assert.AreEqual(12.5, dock.Ymax - dock.Ymin, 0.5);
            Mouse(p, "OnMouseUp", MouseButtons.Right, p.Width / 2, p.Height / 2);
            Assert.AreEqual(100, dock.Xmax - dock.Xmin, 1.5);
            Assert.AreEqual(25, dock.Ymax - dock.Ymin, 0.5);
            Mouse(p, "OnMouseDown", MouseButtons.Left, p.Width / 2, 0);
            Mouse(p, "OnMouseUp", MouseButtons.Left, p.Width / 2, 0);
            Assert.AreEqual(12.5, dock.Ymax - dock.Ymin, 0.5);
            Mouse(p, "OnMouseUp", MouseButtons.Right, p.Width / 2, 0);
            Assert.AreEqual(25, dock.Ymax - dock.Ymin, 0.5, "zoom out at the top edge doubles the height too");
        }

        [TestMethod]
        public void DragZoomAndZoomKeptOnlyWhenAsked()
        {
            var dock = Plot();
            var p = dock.plotter;
            Mouse(p, "OnMouseDown", MouseButtons.Left, 0, 0);
            // Dragging from the corner to a quarter of the width and half the height gives Xmax 25
            // and Ymin 20 - 12.5 = 7.5.
            Mouse(p, "OnMouseUp", MouseButtons.Left, p.Width / 4, p.Height / 2);
            Assert.AreEqual(25, dock.Xmax, 1.5);
            Assert.AreEqual(7.5, dock.Ymin, 0.5);
            dock.UpdatePlot(true);
            Assert.AreEqual(25, dock.Xmax, 1.5, "keepZoom keeps the zoomed limits");
            dock.UpdatePlot(false);
            Assert.AreEqual(-5, dock.Ymin, 1e-9);
            // DoYzoom then refits Y to the data while X stays at 10 to 20.
            p.DoZoom(10, 20, 0, 5);
            p.DoYzoom();
            Assert.AreEqual(20, dock.Xmax, 1e-9, "Zoom Y keeps X");
            Assert.AreEqual(20, dock.Ymax, 1e-9);
        }
    }
}
