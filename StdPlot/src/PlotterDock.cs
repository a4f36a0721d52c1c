/*
 * Wraps a Plotter control in a margin where it draws the title, the axis labels and a border, and
 * lets the user edit the outer axis limits by clicking a label. The designer docks the plotter
 * with 50 pixels of padding to leave room for this text. Every redraw goes through updateScale,
 * which paints straight onto the control: it clears the surface, draws the Y labels, then the X
 * labels, then the border and title. It runs on Paint and whenever the plotter raises Changed. A
 * click near an extreme label shows a hidden text box tagged with the limit it edits. Enter, or
 * the next click, parses the value and calls plotter.DoZoom, leaving the other three limits
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace StdPlot
{
    /// <summary>
    /// Plotter for Std Analysis with title and axis
    /// </summary>
    public partial class PlotterDock : UserControl
    {
        /// <summary>
        /// Pixel gap between the plot's edge and the X labels below it. The click hit test also
        /// uses it to find the Y label column.
        /// </summary>
        private const int drawDistanceFromObject = 2;

        /// <summary>
        /// Plotter Dock
        /// </summary>
        public Plotter plotter;

        private string title;
        /// <summary>
        /// The font and brush are disposed in Dispose, so they live as long as the control.
        /// drawFont.Height also sets the height of every label hit-test band in the click handler.
        /// </summary>
        private Font drawFont = new Font("Arial", 10 );
        private SolidBrush drawBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Plotterdock for bode plots
        /// </summary>
        public PlotterDock()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent, which creates plotter. Every change the plotter
            // reports then hides the limit editor and redraws the labels.
            plotter.Changed += plotter1_Changed;
        }
        #region Properties
        /// <summary>
        /// If equal axis should be used in the plotter
        /// </summary>
        [Category("Appearance"), Description("If equal axis should be used in the plotter")]
        public bool AxisEqual
        {
            get
            {
                return plotter.AxisEqual;
            }
            set
            {
                plotter.AxisEqual = value;
            }
        }

        /// <summary>
        /// Number of steps in which the Axis should be divided
        /// </summary>
        [Category("Appearance"), Description("Number of steps in which the Axis should be divided")]
        public int AxisLabelSteps
        {
            get
            {
                return plotter.AxisLabelSteps;
            }
            set
            {
                plotter.AxisLabelSteps = value;
            }
        }

        /// <summary>
        /// Number of significant figures in axis labels
        /// </summary>
        [Category("Appearance"), Description("Number of significant figures in axis labels")]
        public int NumberOfSignificantFigures
        {
            get
            {
                return plotter.NumberOfSignificantFigures;
            }
            set
            {
                plotter.NumberOfSignificantFigures = value;
            }
        }

        /// <summary>
        /// The background color of the plotter
        /// </summary>
        [Category("Appearance"), Description("The background color of the plotter")]
        public Color PlotBackground
        {
            get
            {
                return plotter.PlotBackground;
            }
            set
            {
                plotter.PlotBackground = value;
            }
        }

        /// <summary>
        /// If the grid should be visible in the plotter
        /// </summary>
        [Category("Appearance"), Description("If the grid should be visible in the plotter")]
        public bool ShowGrid
        {
            get
            {
                return plotter.ShowGrid;
            }
            set
            {
                plotter.ShowGrid = value;
            }
        }

        /// <summary>
        /// The title above the plotter
        /// </summary>
        [Category("Appearance"), Description("The title above the plotter")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The value is only stored. The new text appears the next time updateScale runs,
                // for example on the next Paint.
                title = value;
            }
        }
        /// <summary>
        /// Returns the current maximum X value
        /// </summary>
        public double Xmax
        {
            get
            {
                // Reads the plotter's live scale, so after a zoom these four properties give the
                // visible limits, not the full data range.
                return plotter.CurrentScale.Xmax;
            }
        }
        /// <summary>
        /// Returns the current minimum X value
        /// </summary>
        public double Xmin
        {
            get
            {
                return plotter.CurrentScale.Xmin;
            }
        }
        /// <summary>
        /// Returns the current maximum Y value
        /// </summary>
        public double Ymax
        {
            get
            {
                return plotter.CurrentScale.Ymax;
            }
        }
        /// <summary>
        /// Returns the current minimum Y value
        /// </summary>
        public double Ymin
        {
            get
            {
                return plotter.CurrentScale.Ymin;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Plots the points, should always be used as DisplayPoints have to be computed first, then plotted
        /// </summary>
        /// <seealso cref="DisplayPoints"/>
        public void UpdatePlot()
        {
            UpdatePlot(false);
        }

        /// <summary>
        /// Plots the points, will keep zoomed limits between data updates if keepZoom is set to true, should always be used as DisplayPoints have to be computed first, then plotted
        /// </summary>
        /// <seealso cref="DisplayPoints"/>
        /// <param name="keepZoom">true to try and keep zoomed state between data updates</param>
        public void UpdatePlot(bool keepZoom)
        {
            // Nothing is done while the plotter has a zero width or height.
            if (plotter.Size.Width > 0 & plotter.Size.Height > 0)
            {
                // The previous scale is reused only when keepZoom is set and the scale has a
                // non-zero maxLength. ResetScale sets maxLength to 0, so a reset scale falls back
                // to null, and updateScale then labels from CurrentScale.
                Scale scaleToUse = plotter.PreviousScale;
                if (  !keepZoom || ( scaleToUse != null && scaleToUse.maxLength == 0 )  ) {
                    scaleToUse = null;                    
                }
                plotter.updatePlot( scaleToUse );                
                // The same scale drives the labels, so they match the limits the plot was drawn
                // with.
                updateScale( scaleToUse );
            }
        }

        #endregion

        #region Drawing
        /// <summary>
        /// Calculates the scale and axis
        /// </summary>
        private void updateScale()
        {
            updateScale( null );
        }
        private void updateScale( Scale scale )
        {
            // Drawing is skipped for a zero-size plotter, the same guard UpdatePlot uses.
            if ( plotter.Width > 0 && plotter.Height > 0)
            {
                Scale scaleLocal;
                if ( scale == null ) {
                    scaleLocal = plotter.CurrentScale;
                }
                else {
                    scaleLocal = scale;
                }

                // Draws outside the Paint event's Graphics. Clear wipes the whole control in
                // BackColor, so it must come first; the labels, border and title are all redrawn
                // after it each time.
                Graphics g = this.CreateGraphics();
                g.Clear(BackColor);
                drawYAxis(g, scaleLocal);
                drawXAxis(g, scaleLocal);
                drawBorder();
            }
        }
        /// <summary>
        /// Draws the title to the plotter
        /// </summary>
        private void drawTilte()
        {
            Graphics g = this.CreateGraphics();

            StringFormat drawStringFormat = new StringFormat();
            drawStringFormat.Alignment = StringAlignment.Center;

            // Centred on the plot's horizontal middle, with its top one font height plus 2 pixels
            // above the plot's top edge.
            g.DrawString(title, drawFont, drawBrush, plotter.Left + plotter.Width / 2, (float)plotter.Top - drawFont.Height - 2, drawStringFormat);
        }
        /// <summary>
        /// Calculates the vertical axis and draws that in the plotter
        /// </summary>
        /// <param name="g"></param>
        /// <param name="scale"></param>
        private void drawYAxis(Graphics g, Scale scale)
        {
            // Far alignment right-aligns each label, so its text ends at plotter.Left, just left
            // of the plot area.
            StringFormat drawStringFormat = new StringFormat(StringFormatFlags.FitBlackBox);
            drawStringFormat.Alignment = StringAlignment.Far;

            // getAxisValues gives the label values between Ymin and Ymax. A null result draws no Y
            // labels.
            double[] yAxis = Plotter.getAxisValues(scale.Ymin, scale.Ymax, AxisLabelSteps, NumberOfSignificantFigures);

            if (yAxis != null)
            {
                double yStep;
                double yWorldStep;
                foreach (double drawY in yAxis)
                {
                    yStep = drawY;
                    // Maps a value linearly from Ymin..Ymax onto plotter.Bottom..plotter.Top,
                    // because screen Y grows downward. The text is then lifted by half a font
                    // height to centre it on that row. Example: Ymin 0, Ymax 10, Top 50 and Height
                    // 124 give Bottom 174, so the value 5 lands at 174 - 62 = 112.
                    yWorldStep = plotter.Bottom - plotter.Height * ((yStep - scale.Ymin) / (scale.Ymax - scale.Ymin)) - drawFont.Height / 2;
                    
                    // The (float)(int) cast drops the fraction, so each label sits on a whole
                    // pixel row.
                    g.DrawString(
                            Plotter.labelValueToString(yStep, NumberOfSignificantFigures),
                            drawFont,
                            drawBrush,
                            (float)plotter.Left, (float)(int)yWorldStep, drawStringFormat);
                }
            }
        }

        /// <summary>
        /// Calculates the horisontal axis and draws that in the plotter
        /// </summary>
        /// <param name="g"></param>
        /// <param name="scale"></param>
        private void drawXAxis(Graphics g, Scale scale )
        {
            StringFormat drawStringFormat = new StringFormat();
            drawStringFormat.Alignment = StringAlignment.Center;

            double[] xAxis = Plotter.getAxisValues(scale.Xmin, scale.Xmax, AxisLabelSteps, NumberOfSignificantFigures);

            if (xAxis != null)
            {
                double xStep;
                double xWorldStep;

                foreach (double drawX in xAxis)
                {
                    xStep = drawX;
                    // The same linear map is used for X, without flipping: Xmin lands on
                    // plotter.Left and Xmax on plotter.Right. Each label is centred on that point
                    // and starts drawDistanceFromObject pixels below the plot.
                    xWorldStep = plotter.Left + plotter.Width * ((xStep - scale.Xmin) / (scale.Xmax - scale.Xmin));

                    g.DrawString(
                        Plotter.labelValueToString(xStep, NumberOfSignificantFigures),
                        drawFont,
                        drawBrush,
                        (float)(int)xWorldStep,
                        (float)plotter.Bottom + drawDistanceFromObject,
                        drawStringFormat);
                }
            }
        }

        private void drawBorder()
        {           
            // The title is drawn here, so every redraw that reaches the border also restores the
            // title after Clear.
            drawTilte();
            Graphics g = this.CreateGraphics();
            Point[] drawPoint = new Point[5];
            // The five points trace a closed rectangle one pixel outside the plot. Left - 1 and
            // Top - 1 are the pixels just before the plotter, and Right and Bottom are the first
            // pixels past it, so the line never covers the plot's own pixels.
            drawPoint[0] = new Point(plotter.Left-1, plotter.Top-1);
            drawPoint[1] = new Point(plotter.Left-1, plotter.Bottom);
            drawPoint[2] = new Point(plotter.Right, plotter.Bottom);
            drawPoint[3] = new Point(plotter.Right, plotter.Top-1);
            drawPoint[4] = new Point(plotter.Left - 1, plotter.Top - 1);
            g.DrawLines( new Pen(Color.Black), drawPoint);            
        }
        #endregion

        /// <summary>
        /// Stored in the text box's Tag to tell updatePlotLimits which limit the typed value
        /// replaces.
        /// </summary>
        private enum ChangeLimit { Xmin, Xmax, Ymin, Ymax }

        /// <summary>
        /// Places the editor over the clicked label, prefilled with the current limit in label
        /// format and fully selected so typing replaces it. It returns Visible, which is true at
        /// this point, so the click handler stops testing other labels.
        /// </summary>
        private bool showLimitTextBox(Point p, ChangeLimit changeLimit, double currentLimitValue)
        {
            this.textBoxChangeLimit.Location = p;
            this.textBoxChangeLimit.Tag = changeLimit;
            this.textBoxChangeLimit.Text = Plotter.labelValueToString(currentLimitValue, NumberOfSignificantFigures);
            this.textBoxChangeLimit.Visible = true;
            this.textBoxChangeLimit.Focus();
            this.textBoxChangeLimit.SelectAll();
            
            return this.textBoxChangeLimit.Visible;
        }

        private void updatePlotLimits()
        {
            // No edit is pending unless the editor is showing. This makes the call at the start of
            // every click harmless when no edit is open.
            if (!this.textBoxChangeLimit.Visible)
                return;

            double newLimitValue;
            // Commas are turned into dots and the text is parsed with the invariant culture, so
            // "1,5" and "1.5" both give 1.5.
            if (double.TryParse(this.textBoxChangeLimit.Text.Replace(",","."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out newLimitValue))
            {
                double limit_Xmin  = Xmin;
                double limit_Xmax  = Xmax;
                double limit_Ymin  = Ymin;
                double limit_Ymax  = Ymax;

                // The Tag was set by showLimitTextBox, the only place that makes the editor
                // visible, so this cast finds a ChangeLimit.
                ChangeLimit changeLimit = (ChangeLimit) this.textBoxChangeLimit.Tag;
                switch (changeLimit)
                {
                    // Each new limit is clamped against the opposite current limit so the range
                    // cannot invert. For example, with Xmax 10, typing 12 for Xmin gives Xmin 10.
                    case ChangeLimit.Xmin:   limit_Xmin = Math.Min(newLimitValue, limit_Xmax);  break;
                    case ChangeLimit.Xmax:   limit_Xmax = Math.Max(newLimitValue, limit_Xmin);  break;
                    case ChangeLimit.Ymin:   limit_Ymin = Math.Min(newLimitValue, limit_Ymax);  break;
                    case ChangeLimit.Ymax:   limit_Ymax = Math.Max(newLimitValue, limit_Ymin);  break;
                }
                 // All four limits are passed to DoZoom; only the edited one differs from the
                 // current view.
                 plotter.DoZoom(limit_Xmin, limit_Xmax, limit_Ymin, limit_Ymax);
            }
            else
            {
                // The editor stays visible with the rejected text, so the user can correct it.
                MessageBox.Show(this,"Not Valid Number.", "Change Zoom limits", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        #region Event Handlers

        void OnPaint(object sender, PaintEventArgs e)
        {
             // Redraws the labels from the plotter's current scale on every paint of this control.
             updateScale();
        }

        private void plotter1_Changed(object sender, EventArgs e)
        {
            // Any plotter change discards an open limit edit before the labels are redrawn for the
            // new scale.
            this.textBoxChangeLimit.Visible = false;
            updateScale();
        }
        
        private void buttonZoomX_Click(object sender, EventArgs e)
        {
            plotter.DoXzoom();
        }

        private void buttonZoomY_Click(object sender, EventArgs e)
        {
            plotter.DoYzoom();
        }

        private void PlotterDock_Click(object sender, EventArgs e)
        {
            // A click anywhere first commits any edit still open, before the click is tested
            // against the labels.
            updatePlotLimits();

            // Assumes the click came from the mouse, whose Click event carries a MouseEventArgs
            // with the position in this control's coordinates.
            MouseEventArgs mouseEvent = (MouseEventArgs)e;
            int xPoint = mouseEvent.X;
            int yPoint = mouseEvent.Y;

            int xRef;
            int yRef;
            bool textBoxShown = false;

            if (!textBoxShown) // Y max label clicked
            {
                // The Y label column ends drawDistanceFromObject pixels left of the plot and is as
                // wide as the text box. With the designer's plot Left of 50 and box width of 48,
                // that is x from 0 to 48.
                xRef = this.plotter.Left - drawDistanceFromObject;
                if (xPoint <= xRef && xPoint >= xRef - textBoxChangeLimit.Width)
                {
                    // The Ymax hit band is one font height tall and centred on the plot's top
                    // edge, where the top label is drawn. The Ymin band is centred on the bottom
                    // edge in the same way.
                    yRef = this.plotter.Top - drawFont.Height / 2;
                    if (yPoint >= yRef && yPoint <= yRef + drawFont.Height)
                    {
                        Point p = new Point(xRef - textBoxChangeLimit.Width, yRef);
                        textBoxShown = showLimitTextBox(p, ChangeLimit.Ymax, Ymax);
                    }
                    else //Y min label clicked
                    {
                        yRef = this.plotter.Bottom - drawFont.Height / 2;
                        if (yPoint >= yRef && yPoint <= yRef + drawFont.Height)
                        {
                            Point p = new Point(xRef - textBoxChangeLimit.Width, yRef);
                            textBoxShown = showLimitTextBox(p, ChangeLimit.Ymin, Ymin);
                        }
                    }
                }
            }

            if (!textBoxShown) // X max or min label clicked
            {
                // The X label row starts just below the plot, where drawXAxis places the labels,
                // and is one font height tall.
                yRef = this.plotter.Bottom + drawDistanceFromObject;
                if (yPoint >= yRef && yPoint <= yRef + drawFont.Height)
                {
                    // The Xmin and Xmax hit zones are one text box wide and centred on the plot's
                    // left and right edges. The editor opens exactly over the zone that was
                    // clicked.
                    xRef = this.plotter.Left - textBoxChangeLimit.Width / 2;
                    if (xPoint >= xRef && xPoint <= xRef + textBoxChangeLimit.Width)
                    {
                        Point p = new Point(xRef, yRef);
                        textBoxShown = showLimitTextBox(p, ChangeLimit.Xmin, Xmin);
                    }
                    else
                    {
                        xRef = this.plotter.Right - textBoxChangeLimit.Width / 2;
                        if (xPoint >= xRef && xPoint <= xRef + textBoxChangeLimit.Width)
                        {
                            Point p = new Point(xRef, yRef);
                            textBoxShown = showLimitTextBox(p, ChangeLimit.Xmax, Xmax);
                        }
                    }
                }
            }
        }

        private void textBoxChangeLimit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter commits the typed limit; other keys edit the text as usual.
            if (e.KeyChar == '\r')
            {
                updatePlotLimits();
            }
        }

        private void textBoxChangeLimit_Leave(object sender, EventArgs e)
        {
        }
        #endregion

    }

}
