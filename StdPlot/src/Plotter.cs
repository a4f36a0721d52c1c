using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace StdPlot
{
    /// <summary>
    /// The plot area of PlotterDock: draws the curves of DisplayPoints in the current scale, with an
    /// optional grid, and zooms with the mouse (click or drag to zoom in, right click to zoom out).
    /// </summary>
    public class Plotter : Control
    {
        private Scale currentScale;
        private Scale previousScale;
        private Zoom zoom;
        private bool axisEqual;
        private int axisLabelSteps = 5;
        private int numberOfSignificantFigures = 3;
        private Color plotBackground = Color.White;
        private bool showGrid = true;
        private Point dragStart;
        private Point dragEnd;
        private bool dragging;
        private static readonly Color[] curveColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple };

        /// <summary>
        /// Raised when the zoom or the data changes the current scale
        /// </summary>
        public event EventHandler Changed;

        public Plotter()
        {
            DoubleBuffered = true;
            currentScale = new Scale(new Size(Math.Max(Width, 2), Math.Max(Height, 2)));
            currentScale.Changed += (s, e) => { if (Changed != null) Changed(this, e); };
            zoom = new Zoom(this, currentScale);
        }

        #region Properties
        /// <summary>
        /// The curves to plot, each an array of points in world coordinates
        /// </summary>
        public PointF[][] DisplayPoints { get; set; }

        public bool AxisEqual
        {
            get { return axisEqual; }
            set { axisEqual = value; }
        }

        public int AxisLabelSteps
        {
            get { return axisLabelSteps; }
            set { axisLabelSteps = value; Invalidate(); }
        }

        public int NumberOfSignificantFigures
        {
            get { return numberOfSignificantFigures; }
            set { numberOfSignificantFigures = value; }
        }

        public Color PlotBackground
        {
            get { return plotBackground; }
            set { plotBackground = value; Invalidate(); }
        }

        public bool ShowGrid
        {
            get { return showGrid; }
            set { showGrid = value; Invalidate(); }
        }

        public Scale CurrentScale
        {
            get { return currentScale; }
        }

        /// <summary>
        /// The scale of the last plot, which PlotterDock.UpdatePlot(true) hands back to keep the zoom
        /// </summary>
        public Scale PreviousScale
        {
            get { return previousScale; }
            set { previousScale = value; }
        }
        #endregion

        #region Plotting
        /// <summary>
        /// Redraws the points in the current scale
        /// </summary>
        public void updatePlot()
        {
            previousScale = (Scale)currentScale.Clone();
            Invalidate();
        }

        /// <summary>
        /// Takes the data bounds from DisplayPoints and shows the whole data, or the limits of
        /// keepScale as far as they lie within the new data
        /// </summary>
        public void updatePlot(Scale keepScale)
        {
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            int length = 0;
            if (DisplayPoints != null)
                foreach (PointF[] curve in DisplayPoints)
                {
                    if (curve == null) continue;
                    length = Math.Max(length, curve.Length);
                    foreach (PointF p in curve)
                    {
                        xMin = Math.Min(xMin, p.X); xMax = Math.Max(xMax, p.X);
                        yMin = Math.Min(yMin, p.Y); yMax = Math.Max(yMax, p.Y);
                    }
                }
            if (length == 0) { xMin = yMin = 0; xMax = yMax = 1; }
            if (xMax == xMin) { xMin -= 1; xMax += 1; }
            if (yMax == yMin) { yMin -= 1; yMax += 1; }

            currentScale.ResetScale();
            currentScale.Size = new Size(Math.Max(ClientSize.Width, 2), Math.Max(ClientSize.Height, 2));
            currentScale.maxLength = length;
            currentScale.minXmin = xMin; currentScale.maxXmax = xMax;
            currentScale.minYmin = yMin; currentScale.maxYmax = yMax;
            if (keepScale == null)
                zoom.ResetZoom();
            else
                zoom.doZoom(keepScale.Xmin, keepScale.Xmax, keepScale.Ymin, keepScale.Ymax);
            previousScale = (Scale)currentScale.Clone();
        }

        /// <summary>
        /// Zooms to the given limits
        /// </summary>
        public void DoZoom(double xMin, double xMax, double yMin, double yMax)
        {
            zoom.doZoom(xMin, xMax, yMin, yMax);
        }

        /// <summary>
        /// Shows the whole data range on the X axis, keeping the Y limits
        /// </summary>
        public void DoXzoom()
        {
            zoom.doZoom(currentScale.minXmin, currentScale.maxXmax, currentScale.Ymin, currentScale.Ymax);
        }

        /// <summary>
        /// Shows the whole data range on the Y axis, keeping the X limits
        /// </summary>
        public void DoYzoom()
        {
            zoom.doZoom(currentScale.Xmin, currentScale.Xmax, currentScale.minYmin, currentScale.maxYmax);
        }

        /// <summary>
        /// Values for the axis labels: steps + 1 values from min to max, or null for an empty range
        /// </summary>
        public static double[] getAxisValues(double min, double max, int steps, int significantFigures)
        {
            if (steps < 1 || !(max > min))
                return null;
            double[] values = new double[steps + 1];
            for (int i = 0; i <= steps; i++)
                values[i] = min + (max - min) * i / steps;
            return values;
        }

        /// <summary>
        /// A label value with the given number of significant figures
        /// </summary>
        public static string labelValueToString(double value, int significantFigures)
        {
            return value.ToString("G" + Math.Max(significantFigures, 1), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The rectangle dragged from the mouse-down point to x, y, in pixels
        /// </summary>
        public Rectangle getZoomRect(int x, int y)
        {
            return Rectangle.FromLTRB(Math.Min(dragStart.X, x), Math.Min(dragStart.Y, y), Math.Max(dragStart.X, x), Math.Max(dragStart.Y, y));
        }

        /// <summary>
        /// Widens or heightens the zoom rectangle around its centre so that both axes get the same
        /// units per pixel, and says which axis was enlarged
        /// </summary>
        internal ExpandType getAxisEqualRectangle(ref Rectangle rect)
        {
            Size size = currentScale.Size;
            double unitsX = (currentScale.Xmax - currentScale.Xmin) * rect.Width / size.Width / size.Width;
            double unitsY = (currentScale.Ymax - currentScale.Ymin) * rect.Height / size.Height / size.Height;
            if (unitsX > unitsY && unitsY > 0)
            {
                int height = (int)Math.Round(rect.Height * unitsX / unitsY);
                rect = new Rectangle(rect.Left, rect.Top - (height - rect.Height) / 2, rect.Width, height);
                return ExpandType.Height;
            }
            if (unitsY > unitsX && unitsX > 0)
            {
                int width = (int)Math.Round(rect.Width * unitsY / unitsX);
                rect = new Rectangle(rect.Left - (width - rect.Width) / 2, rect.Top, width, rect.Height);
                return ExpandType.Width;
            }
            return ExpandType.Nothing;
        }
        #endregion

        #region Drawing and mouse
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            currentScale.Size = new Size(Math.Max(ClientSize.Width, 2), Math.Max(ClientSize.Height, 2));
            currentScale.RecalcScale(true);
            Invalidate();
        }

        private PointF toPixel(PointF p)
        {
            return new PointF((float)((p.X - currentScale.Xmin) / currentScale.Xscale),
                (float)(currentScale.Size.Height - 1 - (p.Y - currentScale.Ymin) / currentScale.Yscale));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(plotBackground);
            if (currentScale.Xscale <= 0 || currentScale.Yscale <= 0)
                return;
            if (showGrid)
                using (Pen grid = new Pen(Color.LightGray))
                {
                    double[] xs = getAxisValues(currentScale.Xmin, currentScale.Xmax, axisLabelSteps, numberOfSignificantFigures);
                    double[] ys = getAxisValues(currentScale.Ymin, currentScale.Ymax, axisLabelSteps, numberOfSignificantFigures);
                    if (xs != null)
                        foreach (double x in xs)
                        {
                            float px = toPixel(new PointF((float)x, 0)).X;
                            g.DrawLine(grid, px, 0, px, Height);
                        }
                    if (ys != null)
                        foreach (double y in ys)
                        {
                            float py = toPixel(new PointF(0, (float)y)).Y;
                            g.DrawLine(grid, 0, py, Width, py);
                        }
                }
            if (DisplayPoints != null)
                for (int i = 0; i < DisplayPoints.Length; i++)
                {
                    if (DisplayPoints[i] == null || DisplayPoints[i].Length < 2) continue;
                    PointF[] pixels = Array.ConvertAll(DisplayPoints[i], toPixel);
                    using (Pen pen = new Pen(curveColors[i % curveColors.Length]))
                        g.DrawLines(pen, pixels);
                }
            if (dragging)
                using (Pen band = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawRectangle(band, getZoomRect(dragEnd.X, dragEnd.Y));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                dragStart = dragEnd = e.Location;
                dragging = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                dragEnd = e.Location;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left && dragging)
            {
                dragging = false;
                zoom.DoDragZoom(e);
            }
            else if (e.Button == MouseButtons.Right)
                zoom.ZoomOut(e);
        }
        #endregion
    }
}
