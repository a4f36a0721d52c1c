/*
 * Turns mouse actions and typed limits into new world bounds on a Scale it shares with the
 * plotter, then has the plotter update and repaint. Mouse zooms build a pixel rectangle, with its
 * origin at the top left and Y growing down. setZoom flips that rectangle and maps it onto the
 * current bounds by linear interpolation. The Scale setters then clamp each bound to the data
 * extents, unless Expand lets that axis grow. The pixel/world helpers read Xscale and Yscale, so
 * RecalcScale must have run for the current bounds before they are used; setZoom reruns it at its
 * end.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StdPlot
{
    /// <summary>
    /// Used for calculating the new world coordinates according to the zoom
    /// </summary>
    public class Zoom
    {
        /// <summary>
        /// The same Scale object the plotter passed in; every zoom writes its bounds in place.
        /// </summary>
        private Scale _globalScale;
        private Plotter _plotter;

        /// <summary>
        /// Sets the plotter and scale used for zoom calculations
        /// </summary>
        /// <param name="plotter">plotter instance</param>
        /// <param name="globalScale">scale class instance</param>
        public Zoom(Plotter plotter, Scale globalScale)
        {
            _plotter = plotter;
            _globalScale = globalScale;
        }

        internal void ZoomOut( MouseEventArgs e)
        {

            // The zoom-out window is twice the plot size and centred on the mouse. For example,
            // width 200 and x 50 give pixels -150 to 250, which setZoom maps to points beyond the
            // current bounds.
            int zoomWidth = 2 * _globalScale.Size.Width;
            int zoomLeft = e.X - zoomWidth / 2;
            int zoomRight = e.X + zoomWidth / 2;

            double left = getXCordinate(zoomLeft);
            double right = getXCordinate(zoomRight);

            // If the window is wider than the whole data range, it shrinks to the data range in
            // pixels and centres on the data's middle. Otherwise it is shifted so it does not run
            // past the data's left or right edge.
            if (right - left > _globalScale.maxXmax - _globalScale.minXmin)
            {
                zoomWidth = (int)((_globalScale.maxXmax - _globalScale.minXmin) / _globalScale.Xscale);
                zoomLeft = getXPoint((_globalScale.minXmin + _globalScale.maxXmax) / 2) - zoomWidth / 2;
            }
            else if (left < _globalScale.minXmin)
            {
                zoomLeft = getXPoint(_globalScale.minXmin );
            }
            else if (right > _globalScale.maxXmax)
            {
                zoomLeft = getXPoint(_globalScale.maxXmax) - zoomWidth;
            }


            int zoomHeight = 2 * _globalScale.Size.Height;
            int zoomTop = e.Y - zoomHeight / 2;
            int zoomBottom = e.Y + zoomHeight / 2;

            // Pixel Y grows downward, so top holds the larger world value and bottom the smaller.
            double top = getYCordinate(zoomTop);
            double bottom = getYCordinate(zoomBottom);

            if (top - bottom > _globalScale.maxYmax - _globalScale.minYmin)
            {
                zoomHeight = (int)((_globalScale.maxYmax - _globalScale.minYmin) / _globalScale.Yscale);
                zoomTop = getYPoint((_globalScale.minYmin + _globalScale.maxYmax) / 2) - zoomHeight / 2;
            }
            else if (bottom < _globalScale.minYmin)
            {
                // Shifts the window so its bottom pixel lands on minYmin. The next branch instead
                // puts its top pixel on maxYmax.
                zoomTop = getYPoint(_globalScale.minYmin) - zoomHeight;
            }
            else if (top > _globalScale.maxYmax)
            {
                zoomTop = getYPoint(_globalScale.maxYmax);
            }

            
            Rectangle r = new Rectangle(zoomLeft, zoomTop, zoomWidth, zoomHeight);
            setZoom(r);

            _plotter.updatePlot();
            _plotter.Invalidate();
        }

        internal void DoClickZoom(MouseEventArgs e)
        {
            // A click zoom takes a window half the plot size, centred on the click, and slides it
            // back inside the plot. For example, width 200 and x 190 give 140 to 240, which is
            // moved to 100 to 200.
            int zoomWidth = _globalScale.Size.Width / 2;
            int zoomLeft = e.X - zoomWidth / 2;
            int zoomRight = e.X + zoomWidth / 2;
            int tmpZ = zoomLeft;

            if (zoomLeft < 0)
            {
                tmpZ = 0;
            }
            else if (zoomRight > _globalScale.Size.Width)
            {
                tmpZ = _globalScale.Size.Width - zoomWidth;
            }

            int zoomHeight = _globalScale.Size.Height / 2;
            int zoomTop = e.Y - zoomHeight / 2;
            int zoomBottom = e.Y + zoomHeight / 2;
            int tmpY = zoomTop;

            if (zoomTop < 0)
            {
                tmpY = 0;
            }
            else if (zoomBottom > _globalScale.Size.Height)
            {
                tmpY = _globalScale.Size.Height - zoomHeight;
            }
            
            Rectangle rect = new Rectangle(tmpZ, tmpY, zoomWidth, zoomHeight);
            setZoom(rect);

            _plotter.updatePlot();
            _plotter.Invalidate();
        }

        internal void DoDragZoom(MouseEventArgs e)
        {
            Rectangle rect = _plotter.getZoomRect(e.X, e.Y);
            // A drag under 10 pixels in either direction is treated as a click zoom at the mouse
            // position.
            if (rect.Width < 10 | rect.Height < 10 )
            {
                this.DoClickZoom(e);
                return;
            }

            setZoom(rect);

            _plotter.updatePlot();
            _plotter.Invalidate();
        }

        internal void doZoom(double xMin, double xMax, double yMin, double yMax)
        {
            // Each setter clamps to the data extents unless Expand, as left by the last setZoom,
            // lets that axis grow. RecalcScale(true) then raises the scale's Changed event.
            _globalScale.Xmin = xMin;
            _globalScale.Xmax = xMax;
            _globalScale.Ymin = yMin;
            _globalScale.Ymax = yMax;

            _globalScale.RecalcScale(true);

            _plotter.updatePlot();
            _plotter.Invalidate();
        }

        internal void ResetZoom()
        {
            // Restores the full data extents and recalculates without an event, because
            // RefreshZoom follows and raises it through setZoom.
            _globalScale.Xmin = _globalScale.minXmin;
            _globalScale.Xmax = _globalScale.maxXmax;
            _globalScale.Ymin = _globalScale.minYmin;
            _globalScale.Ymax = _globalScale.maxYmax;
            _globalScale.RecalcScale(false);

            RefreshZoom();
        }

        internal void RefreshZoom()
        {
            // The whole plot area is used as the rectangle, so setZoom leaves the bounds as they
            // are apart from the axis-equal adjustment. When the current X span is wider than the
            // data, the width shrinks to the data span and is centred on it.
            int zoomWidth = _globalScale.Size.Width;
            int zoomLeft = 0;
            int zoomRight = zoomWidth;
            int tmpZ = zoomLeft;

            double left = getXCordinate(zoomLeft);
            double right = getXCordinate(zoomRight);

            if (right - left > _globalScale.maxXmax - _globalScale.minXmin )
            {
                zoomWidth = (int)((_globalScale.maxXmax - _globalScale.minXmin) / _globalScale.Xscale);
                tmpZ = getXPoint((_globalScale.minXmin + _globalScale.maxXmax) / 2) - zoomWidth / 2;
            }

            int zoomHeight = _globalScale.Size.Height;
            int zoomTop = 0;
            int zoomBottom = zoomHeight;
            int tmpY = zoomTop;

            double top = getYCordinate(zoomTop);
            double bottom = getYCordinate(zoomBottom);

            if (bottom - top > _globalScale.maxYmax - _globalScale.minYmin)
            {
                zoomHeight = (int)((_globalScale.maxYmax - _globalScale.minYmin) / _globalScale.Yscale);
                tmpY = getYPoint((_globalScale.minYmin + _globalScale.maxYmax) / 2) - zoomHeight / 2;
            }

            Rectangle r = new Rectangle(tmpZ, tmpY, zoomWidth, zoomHeight);
            setZoom(r);
            
        }

        /// <summary>
        /// Uses the specified pixel rectangle to calulcate the new min and max values of the scale
        /// </summary>
        /// <param name="rect">rectangle in pixel coordinates</param>
        void setZoom(Rectangle rect)
        {
            double defenition = 0.01;
            // The current bounds are read before any setter runs, because the interpolation below
            // must use the old range while the setters overwrite it.
            double minXmin = _globalScale.Xmin;
            double maxXmax = _globalScale.Xmax;
            double minYmin = _globalScale.Ymin;
            double maxYmax = _globalScale.Ymax;
           
            // Flips the rectangle so its Top counts pixels up from the bottom edge. For example,
            // height 100 with Top 10 and Height 30 becomes Top 60, spanning 60 to 90.
            rect = new Rectangle(rect.Left, _globalScale.Size.Height - rect.Top - rect.Height, rect.Width, rect.Height);

            if (_plotter.AxisEqual)
            {
                // With equal axes the rectangle is reshaped in place. The returned type tells the
                // Scale setters which axis may grow past the data extents.
                _globalScale.Expand =  _plotter.getAxisEqualRectangle(ref rect);                
            }
            else
            {
                _globalScale.Expand = ExpandType.Nothing;
            }

            #region Xmin and Xmax

            // Interpolates within the old range. For example, bounds 0 to 100, width 200 and a
            // rectangle from pixel 50 to 150 give Xmin 25 and Xmax 75.
            _globalScale.Xmin = minXmin + (maxXmax - minXmin) * ((double)rect.Left / (double)_globalScale.Size.Width);
            _globalScale.Xmax = minXmin + (maxXmax - minXmin) * ((double)rect.Right / (double)_globalScale.Size.Width);
                    
            double deltaX = ( _globalScale.Xmax - _globalScale.Xmin ) * defenition;
            double meanX;
            // deltaX is one hundredth of the new span, and the span is compared with it. The test
            // therefore holds only when Xmax has come out below Xmin. The pair is then rebuilt
            // from its midpoint, or placed against whichever data edge it would cross.
            if (_globalScale.Xmax - _globalScale.Xmin < deltaX)
            {
                meanX = (_globalScale.Xmin + _globalScale.Xmax) /2;
                if (meanX + deltaX/2 > _globalScale.maxXmax)
                {
                    _globalScale.Xmax = _globalScale.maxXmax;
                    _globalScale.Xmin = _globalScale.maxXmax - deltaX;
                }
                else if (meanX - deltaX/2 < _globalScale.minXmin)
                {
                    _globalScale.Xmax = _globalScale.minXmin + deltaX;
                    _globalScale.Xmin = _globalScale.minXmin;
                }
                else
                {
                    _globalScale.Xmax = meanX + deltaX/2;
                    _globalScale.Xmin = meanX - deltaX/2;
                }
            }
            #endregion Xmin and Xmax

            #region Ymin and Ymax

            // The same interpolation is applied to Y on the flipped rectangle, so its Top gives
            // Ymin and its Bottom gives Ymax.
            _globalScale.Ymin = minYmin + (maxYmax - minYmin) * ((double)rect.Top / (double)_globalScale.Size.Height);
            _globalScale.Ymax = minYmin + (maxYmax - minYmin) * ((double)rect.Bottom / (double)_globalScale.Size.Height);

            deltaX = (_globalScale.Ymax - _globalScale.Ymin) * defenition;
            if (_globalScale.Ymax - _globalScale.Ymin < deltaX)
            {
                meanX = (_globalScale.Ymin + _globalScale.Ymax) / 2;
                if (meanX + deltaX / 2 > _globalScale.maxYmax)
                {
                    _globalScale.Ymax = _globalScale.maxYmax;
                    _globalScale.Ymin = _globalScale.maxYmax - deltaX;
                }
                else if (meanX - deltaX / 2 < _globalScale.minYmin)
                {
                    _globalScale.Ymax = _globalScale.minYmin + deltaX;
                    _globalScale.Ymin = _globalScale.minYmin;
                }
                else
                {
                    _globalScale.Ymax = meanX + deltaX / 2;
                    _globalScale.Ymin = meanX - deltaX / 2;
                }
            }
            #endregion Ymin and Ymax

            // Updates Xscale and Yscale for the new bounds and raises Changed.
            _globalScale.RecalcScale( true );

        }

        /// <summary>
        /// Calculates the X coordinate from the specified horisonatal pixel cordinate
        /// </summary>
        /// <param name="xPoint"></param>
        /// <returns></returns>
        private double getXCordinate(int xPoint)
        {
            // Xscale is span / (Width - 1). For example, bounds 0 to 99 on width 100 give 1 unit
            // per pixel, so pixel 40 maps to 40.
            return xPoint * _globalScale.Xscale + _globalScale.Xmin;
        }

        /// <summary>
        /// Calculates the Y coordinate from the specified vertical pixel cordinate 
        /// </summary>
        /// <param name="yPoint"></param>
        /// <returns></returns>
        private double getYCordinate(int yPoint)
        {
            // Counts from the bottom edge, so pixel 0 maps to Height × Yscale above Ymin, slightly
            // past Ymax.
            return (_globalScale.Size.Height - yPoint) * _globalScale.Yscale + _globalScale.Ymin;
        }

        /// <summary>
        /// Calculates the X pixel cordinate from the specified world cordinate
        /// </summary>
        /// <param name="xCordinate"></param>
        /// <returns></returns>
        private int getXPoint( double xCordinate )
        {
            // The int cast truncates toward zero, dropping any fraction of a pixel.
            return (int)( ( xCordinate - _globalScale.Xmin ) / _globalScale.Xscale );
        }

        /// <summary>
        /// Calculates the Y pixel cordinate from the specified world cordinate
        /// </summary>
        /// <param name="yCordinate"></param>
        /// <returns></returns>
        private int getYPoint( double yCordinate )
        {
            // The inverse of getYCordinate: world values above Ymin count up from the bottom edge.
            return _globalScale.Size.Height - (int)( ( yCordinate - _globalScale.Ymin ) / _globalScale.Yscale );
        }
    }
}
