using System;
using System.Drawing;

namespace StdPlot
{
    /// <summary>
    /// Says which axis may go past the data bounds. The Scale setters skip clamping for that axis.
    /// </summary>
    internal enum ExpandType {Nothing, Width, Height};

    public delegate void ScaleChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Represents the scaling information of the Plotter
    /// </summary>
    public class Scale: ICloneable
    {
        #region Declarations
        private Size size;
        /// <summary>
        /// maxlength is 0 after ResetScale. PlotterDock.UpdatePlot treats 0 as "no usable saved
        /// zoom".
        /// </summary>
        private int maxlength;
        private double xmin;
        private double xmax;
        /// <summary>
        /// These four fields are the data bounds. Setting the limits clamps to them, so they must
        /// be set before Xmin, Xmax, Ymin and Ymax, or the limits clamp to stale bounds.
        /// </summary>
        private double minxmin;
        private double maxxmax;
        private double ymin;
        private double ymax;
        private double minymin;
        private double maxymax;
        private double xscale;
        private double yscale;
        private ExpandType _expandType;

        public event ScaleChangedEventHandler Changed;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Scale( Size size )
        {
            this.size = size;
            Expand = ExpandType.Nothing;
        }

        #region Properties
        /// <summary>
        /// Maximal length of the plot length for all data points, used for zoom calculations
        /// </summary>
        internal int maxLength
        {
            get { return maxlength; }
            set { maxlength = value; }
        }

        /// <summary>
        /// Maximal X value for all data points, used for zoom calculations
        /// </summary>
        internal double maxXmax
        {
            get { return maxxmax; }
            set { maxxmax = value; }
        }

        /// <summary>
        /// Minimal X value for all data points, used for zoom calculations
        /// </summary>
        internal double minXmin
        {
            get { return minxmin; }
            set { minxmin = value; }
        }

        /// <summary>
        /// Maximal Y value for all data points, used for zoom calculations
        /// </summary>
        internal double maxYmax
        {
            get { return maxymax; }
            set { maxymax = value; }
        }

        /// <summary>
        /// Minimal Y value for all data points, used for zoom calculations
        /// </summary>
        internal double minYmin
        {
            get { return minymin; }
            set { minymin = value; }
        }

        internal double Xmin
        {
            get{return xmin;}
            // The limit is clamped to minXmin unless Expand is Width. Example: minXmin 0, setting
            // -5 stores 0. Xmax, Ymin and Ymax follow the same rule with their own bound and axis.
            set
            {
                if (Expand == ExpandType.Width)
                {
                    xmin = value  ;
                }
                else
                {
                    xmin = Math.Max(value, minxmin );
                }                    
            }
        }

        internal double Xmax
        {
            get{return xmax;}
            set
            {
                if (Expand == ExpandType.Width)
                {
                    xmax = value;
                }
                else
                {
                    xmax = Math.Min(value, maxxmax );
                }
            }
        }

        internal double Ymin
        {
            get{return ymin;}
            set
            {
                if (Expand == ExpandType.Height)
                {
                    ymin = value;
                }
                else
                {
                    ymin = Math.Max(minymin, value);
                }
            }
        }
        internal double Ymax
        {
            get{return ymax;}
            set
            {
                if (Expand == ExpandType.Height)
                {
                    ymax = value;
                }
                else
                {
                    ymax = Math.Min(maxymax, value);
                }
            }
        }
        /// <summary>
        /// Scale of X pixels to X world units
        /// </summary>
        internal double Xscale{get{return xscale;}}
        /// <summary>
        /// Scale of Y pixels to Y world units
        /// </summary>
        internal double Yscale{get{return yscale;}}
        internal Size Size
        {
            get { return size; }
            set
            {
                 size = value;
            }
        }

        /// <summary>
        /// How the X and Y scales should be expanded to get a better fit when AxisEqual is used
        /// </summary>
        internal ExpandType Expand
        {
            get { return _expandType; }
            set{_expandType = value;}
        }
        #endregion

        #region Internal
        /// <summary>
        /// recalculates the Xscale and Yscale variables and throws scale changed event if throwEvent is true
        /// </summary>
        /// <param name="throwEvent"></param>
        internal void RecalcScale(bool throwEvent)
        {
            // Units per pixel. Dividing by Width - 1 maps pixel 0 to xmin and the last pixel to
            // xmax. Example: 0..10 over 101 pixels gives 0.1. Size must be at least 2 in each
            // direction for a finite result.
            xscale = (double)(xmax - xmin) / (size.Width - 1);
            yscale = (double)(ymax - ymin) / (size.Height - 1);
            // ResetZoom passes false so no Changed event fires before RefreshZoom sets the final
            // limits.
            if (throwEvent)
                OnScaleChanged(EventArgs.Empty);        
        }

        /// <summary>
        /// Resets all scale information like maximals and minimals and Xmin, Xmax, Ymin and Ymax
        /// </summary>
        internal void ResetScale()
        {
            // Size, Expand and the cached scale factors are left unchanged.
            maxlength = 0;
            xmin = 0;
            xmax = 0;
            maxxmax=0;
            minxmin = 0;
            maxymax = 0;
            minymin = 0;
            ymin = 0;
            ymax = 0;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the scale changed event.
        /// </summary>
        /// <param name="e">event Args</param>
        protected virtual void OnScaleChanged(EventArgs e)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            ScaleChangedEventHandler scaleChanged = Changed;
            if (scaleChanged != null)
                scaleChanged(this, e);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Makes a copy of the current scale instance
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            // This is a shallow copy. The Changed delegate is copied too, so the clone raises
            // events to the same subscribers.
            return this.MemberwiseClone();
        }

        #endregion

    }
}
