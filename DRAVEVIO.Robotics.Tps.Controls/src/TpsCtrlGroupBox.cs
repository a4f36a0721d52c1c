/*
 * Draws a group-box style frame: a rectangle inset from the control's edges, with the caption
 * drawn over its top edge on a patch of the background color. One pen and one brush are created in
 * the constructor, recolored on every paint, and released in Dispose. Changing BorderColor
 * triggers a repaint.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlGroupBox : TpsControl
    {
        #region Public Properties

        /// <summary>
        /// Setting the color invalidates the control so the next OnPaint redraws the border; the
        /// pen itself is recolored there, not here.
        /// </summary>
        public Color BorderColor
        {
            get { return _borderColor; }
            set 
            { 
                _borderColor = value;
                Invalidate();
            }
        }

        #endregion
        #region Private Variables
		private Color _borderColor = Color.Black;
        /// <summary>
        /// Inset in pixels of the border from every client edge; the text offsets place the caption
        /// relative to the control's top-left corner, independent of this inset.
        /// </summary>
        private int _offset = 10;
        private int _textXOffset = 15;
        private int _textYOffset = 2;

        /// <summary>
        /// Created once in the constructor and reused by every paint; this control owns both and
        /// frees them in Dispose.
        /// </summary>
        private Pen _pen;
        private SolidBrush _solidBrush;
        #endregion

        #region Overrided and Constructors

        public TpsCtrlGroupBox()
        {
            try
            {
                _borderColor = Color.Black;
                _pen = new Pen(_borderColor);
                _solidBrush = new SolidBrush(Color.Black);
                InitializeComponent();

                this.Font = TpsFont.Font10b;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlGroupBox", e);
            }
        }

        /// <summary>
        /// The IsDisposed check keeps a second call from disposing the pen and brush again; they
        /// are freed only on explicit disposal, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        _pen.Dispose();
                        _solidBrush.Dispose();
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }
        #endregion

        #region Private Implementation
        private void InitializeComponent()
        {

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // Shrinks the client area by _offset on each side, so a 200 by 100 control with
                // offset 10 gets a 180 by 80 border.
                Rectangle boxRectangle = new Rectangle(
                            ClientRectangle.X + _offset,
                            ClientRectangle.X + _offset,
                            ClientRectangle.Width - 2 * _offset,
                            ClientRectangle.Height - 2 * _offset );


                _pen.Color = _borderColor;
                e.Graphics.DrawRectangle(_pen, boxRectangle);

                SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);

                // Draw a background rectangle to hide the border
                _solidBrush.Color = this.BackColor;
                // The border is drawn first so that this patch, sized to the measured caption, can
                // cover the part of the top edge under the text before the caption is drawn on
                // top.
                e.Graphics.FillRectangle(_solidBrush,
                                new Rectangle(_textXOffset, 
                                              _textYOffset, 
                                              (int)textSize.Width, 
                                              (int)textSize.Height));

                // Draw the text
                _solidBrush.Color = this.ForeColor;
                e.Graphics.DrawString(this.Text, this.Font, _solidBrush, _textXOffset, _textYOffset);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        #endregion
    }
}
