using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace TpsViewIntPLC
{
    /// <summary>
    /// LED with a black border that shows its fore color when on and gray
    /// when off.
    /// </summary>

    public class LEDBox : TpsControl
    {
        /// <summary>
        /// Create an instance of <see cref="LEDBox"/>.
        /// </summary>

        public LEDBox()
        {
            // One brush is reused for both border and face; OnPaint sets its color before each
            // fill.
            _brush  = new SolidBrush(PanelColors.Gray);
        }

        /// <summary>
        /// Release resources used by this instance.
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing && _brush != null)
                {
                    _brush.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get or set the thickness of the black border around the
        /// LED.
        /// </summary>

        public int BorderSize
        {
            get { return _border; }
            set
            {
                if (_border != value)
                {
                    _border = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Get or set the state of the LED.
        /// </summary>

        public bool State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            try
            {
                // The whole area is painted black and then the face is drawn inside, leaving a
                // BorderSize frame.
                _brush.Color = PanelColors.Black;
                args.Graphics.FillRectangle(_brush, ClientRectangle);

                _brush.Color = _state ? ForeColor : PanelColors.Gray;
                // For a 20 x 20 control with border 1, the face is 18 x 18 at (1, 1).
                args.Graphics.FillRectangle(_brush, new Rectangle(BorderSize,
                                                  BorderSize,
                                                  Width - BorderSize * 2,
                                                  Height - BorderSize * 2));
                // Any exception during painting, including from the base class, is discarded.
                base.OnPaint(args);
            }
            catch
            {
            }
        }

        private int _border = 1;
        private SolidBrush _brush;
        private bool _state;
    }
}
