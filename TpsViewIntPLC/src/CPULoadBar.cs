using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace TpsViewIntPLC
{
    /// <summary>
    /// Colored bar showing the CPU load level.
    /// </summary>

    public class CPULoadBar : TpsControl
    {
        /// <summary>
        /// Create an instance of <see cref="CPULoadBar"/>.
        /// </summary>

        public CPULoadBar()
        {
            _brush = new SolidBrush(PanelColors.Gray);
            _pen = new Pen(PanelColors.Black);
            _value = CPULoad.None;
        }

        /// <summary>
        /// Release resources used by this instance.
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_brush != null)
                    {
                        _brush.Dispose();
                    }
                    if (_pen != null)
                    {
                        _pen.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get or set the present CPU load.
        /// </summary>
        /// <remarks>
        /// The possible load levels are:
        /// <code>
        /// None
        /// Below40 (up to 40 % of max)
        /// Below60 (up to 60 % of max)
        /// Below80 (up to 80 % of max)
        /// Full
        /// </code>
        /// </remarks>

        public CPULoad Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            // The full area is reset to gray first, which is all that None shows.
            _brush.Color = PanelColors.Gray;
            args.Graphics.FillRectangle(_brush, ClientRectangle);

            switch (_value)
            {
                // The bar fills from the right. With Width 200, Below40 starts at x = 120 and is
                // 80 wide. Integer division rounds both values down.
                case CPULoad.Below40:
                    _brush.Color = PanelColors.Green;
                    args.Graphics.FillRectangle(_brush, (Width * 60) / 100, 0, (Width * 40) / 100, Height);
                    break;
                case CPULoad.Below60:
                    // Below40 and Below60 share green. Only the filled width tells them apart.
                    _brush.Color = PanelColors.Green;
                    args.Graphics.FillRectangle(_brush, (Width * 40) / 100, 0, (Width * 60) / 100, Height);
                    break;
                case CPULoad.Below80:
                    _brush.Color = PanelColors.Orange;
                    args.Graphics.FillRectangle(_brush, (Width * 20) / 100, 0, (Width * 80) / 100, Height);
                    break;
                case CPULoad.Full:
                    _brush.Color = PanelColors.Red;
                    args.Graphics.FillRectangle(_brush, ClientRectangle);
                    break;
            }
            // Drawn last so the border lies over the fill. The size is reduced by one because
            // DrawRectangle includes the right and bottom edge pixels.
            args.Graphics.DrawRectangle(_pen, 0, 0, Width - 1, Height - 1);
        }

        private SolidBrush _brush;
        private Pen _pen;
        private CPULoad _value;
    }
}
