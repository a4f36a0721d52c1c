/*
 * Draws a battery indicator by painting a background bitmap and then, depending on the level being
 * shown, one of three fill bitmaps at a small offset inside it. Setting Value stores the new level
 * in both _value and _shown and repaints. When the level is Empty, a timer flips _shown between
 * Below20 and Empty every two seconds, so the low fill bitmap appears and disappears. Dispose
 * releases the four bitmaps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace TpsViewIntPLC
{
    /// <summary>
    /// Battery load indicator drawn from bitmaps.
    /// </summary>

    public class BatteryBar : TpsControl
    {
        /// <summary>
        /// Milliseconds between blink steps while the load is Empty.
        /// </summary>
        private const int TimerInterval = 2000;
        /// <summary>
        /// Position of the fill bitmap inside the background bitmap, in pixels.
        /// </summary>
        private const int OffsetX = 1;
        private const int OffsetY = 3;

        /// <summary>
        /// Create an instance of <see cref="BatteryBar"/>.
        /// </summary>

        public BatteryBar()
        {
            _backImage = Images.BatteryBack;
            _emptyImage = Images.Battery0_20;
            _mediumImage = Images.Battery20_50;
            _fullImage = Images.Battery50_100;
            _timer = new System.Windows.Forms.Timer();
            // The timer starts stopped and is switched on or off only by the Value setter.
            _timer.Enabled = false;
            _timer.Interval = TimerInterval;
            _timer.Tick += new EventHandler(Timer_Tick);
            _value = BatteryLoad.None;
            _shown = BatteryLoad.None;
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
                    if (_backImage != null)
                    {
                        _backImage.Dispose();
                    }
                    if (_emptyImage != null)
                    {
                        _emptyImage.Dispose();
                    }
                    if (_mediumImage != null)
                    {
                        _mediumImage.Dispose();
                    }
                    if (_fullImage != null)
                    {
                        _fullImage.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get or set the battery load indication.
        /// </summary>
        /// <remarks>
        /// When the empty load is indicated the bar will start blinking.
        /// </remarks>

        public BatteryLoad Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    // Only Empty turns blinking on, and any other new level turns it off.
                    _timer.Enabled = (value == BatteryLoad.Empty);
                    _value = value;
                    // Resetting _shown drops any blink phase left from before, so each new level
                    // is drawn as itself right away.
                    _shown = value;
                    Invalidate();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Empty becomes Below20 (the low fill bitmap is drawn), and Below20 becomes Empty (no
            // fill is drawn), so the first tick after Empty shows the low bitmap.
            _shown = (_shown == BatteryLoad.Below20 ? BatteryLoad.Empty : BatteryLoad.Below20);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            args.Graphics.DrawImage(_backImage, 0, 0);

            // Empty and None match no case, so only the background bitmap is drawn.
            switch (_shown)
            {
                case BatteryLoad.Full:
                    args.Graphics.DrawImage(_fullImage, OffsetX, OffsetY);
                    break;
                case BatteryLoad.Below50:
                    args.Graphics.DrawImage(_mediumImage, OffsetX, OffsetY);
                    break;
                case BatteryLoad.Below20:
                    args.Graphics.DrawImage(_emptyImage, OffsetX, OffsetY);
                    break;
            }
        }

        /// <summary>
        /// The background is not erased here, so the bitmap drawn at the start of OnPaint is the
        /// only background painting.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs args)
        {
        }

        private Image _backImage;
        private Image _emptyImage;
        private Image _mediumImage;
        private Image _fullImage;
        private System.Windows.Forms.Timer _timer;
        private BatteryLoad _value;
        /// <summary>
        /// Level actually painted; it differs from _value only while blinking.
        /// </summary>
        private BatteryLoad _shown;
    }
}
