using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Picture button: shows UpImage, and DownImage while pressed, with its text beside or over the
    /// image. It can draw a line from its right side towards a popup border (ConnectionLine*).
    /// </summary>
    public class TpsCtrlPicButtonEx : TpsControl
    {
        /// <summary>
        /// Where the text is drawn. Below and pos_text_bottom are one place, CENTER and
        /// CenterOverImage another.
        /// </summary>
        public enum TpsCtrlPicButtonExTextPos
        {
            Below = 0,
            pos_text_bottom = Below,
            CenterOverImage = 1,
            CENTER = CenterOverImage
        }

        /// <summary>
        /// Where the connection line leaves the button.
        /// </summary>
        public enum TpsCtrlPicButtonExConnectionLinePos
        {
            None = 0,
            NONE = None,
            RightOverTextCenter = 1,
            connect_line_right_middle = RightOverTextCenter
        }

        private Image _upImage;
        private Image _downImage;
        private bool _pressed;
        private bool _crossDisabled;
        private TpsCtrlPicButtonExTextPos _textPos = TpsCtrlPicButtonExTextPos.Below;
        private TpsCtrlPicButtonExConnectionLinePos _connectionLinePos = TpsCtrlPicButtonExConnectionLinePos.None;
        private Color _connectionLineColor = Color.Black;
        private int _connectionLineWidth = 1;

        public TpsCtrlPicButtonEx()
        {
            try
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.UserPaint, true);
                Font = TpsFont.Font10b;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlPicButtonEx", ex);
            }
        }

        /// <summary>
        /// Setting it sizes the button to the image plus the text below it.
        /// </summary>
        public Image UpImage
        {
            get { return _upImage; }
            set
            {
                _upImage = value;
                _FitToImage();
                Invalidate();
            }
        }

        public Image DownImage
        {
            get { return _downImage; }
            set { _downImage = value; Invalidate(); }
        }

        public TpsCtrlPicButtonExTextPos TextPos
        {
            get { return _textPos; }
            set { _textPos = value; _FitToImage(); Invalidate(); }
        }

        public TpsCtrlPicButtonExConnectionLinePos ConnectionLinePos
        {
            get { return _connectionLinePos; }
            set { _connectionLinePos = value; Invalidate(); }
        }

        public Color ConnectionLineColor
        {
            get { return _connectionLineColor; }
            set { _connectionLineColor = value; Invalidate(); }
        }

        public int ConnectionLineWidth
        {
            get { return _connectionLineWidth; }
            set { _connectionLineWidth = value; Invalidate(); }
        }

        /// <summary>
        /// The unit shown moves coordinated with another (the QuickSet's mech unit button).
        /// </summary>
        public bool IsCoordinated { get; set; }

        /// <summary>
        /// A disabled button is drawn with a cross over its image.
        /// </summary>
        public bool CrossDisabled
        {
            get { return _crossDisabled; }
            set { _crossDisabled = value; Invalidate(); }
        }

        /// <summary>
        /// Left edge of the image in the button.
        /// </summary>
        public int ImageLeft
        {
            get { return _upImage == null ? 0 : (Width - _upImage.Width) / 2; }
        }

        public int ImageTop
        {
            get { return 0; }
        }

        /// <summary>
        /// The point, in the parent's coordinates, where the connection line starts: the right
        /// edge of the button at the height of the text centre.
        /// </summary>
        public Point ConnectionLineConnectPoint
        {
            get { return new Point(Right, Top + _TextRect().Top + _TextRect().Height / 2); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _FitToImage();
            base.OnTextChanged(e);
            Invalidate();
        }

        private void _FitToImage()
        {
            if (_upImage == null)
            {
                return;
            }
            int textHeight = (_textPos == TpsCtrlPicButtonExTextPos.Below && Text.Length > 0) ? Font.Height + 2 : 0;
            Size = new Size(_upImage.Width, _upImage.Height + textHeight);
        }

        private Rectangle _TextRect()
        {
            int imageHeight = _upImage == null ? 0 : _upImage.Height;
            if (_textPos == TpsCtrlPicButtonExTextPos.Below && imageHeight < Height)
            {
                return new Rectangle(0, imageHeight, Width, Height - imageHeight);
            }
            return new Rectangle(0, 0, Width, imageHeight > 0 ? imageHeight : Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _pressed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _pressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Image img = (_pressed && _downImage != null) ? _downImage : _upImage;
                if (img != null)
                {
                    g.DrawImage(img, ImageLeft, ImageTop, img.Width, img.Height);
                    if (!Enabled && _crossDisabled)
                    {
                        using (Pen pen = new Pen(Color.Red, 2))
                        {
                            g.DrawLine(pen, ImageLeft, ImageTop, ImageLeft + img.Width, ImageTop + img.Height);
                            g.DrawLine(pen, ImageLeft + img.Width, ImageTop, ImageLeft, ImageTop + img.Height);
                        }
                    }
                }
                if (Text.Length > 0)
                {
                    using (StringFormat format = new StringFormat())
                    using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        g.DrawString(Text, Font, brush, _TextRect(), format);
                    }
                }
                if (_connectionLinePos != TpsCtrlPicButtonExConnectionLinePos.None)
                {
                    Rectangle text = _TextRect();
                    int y = text.Top + text.Height / 2;
                    int x = ImageLeft + (img == null ? 0 : img.Width);
                    if (_textPos == TpsCtrlPicButtonExTextPos.Below && Text.Length > 0)
                    {
                        // A text below the image may be wider than it: the line starts where the text ends.
                        x = Math.Max(x, (Width + TextRenderer.MeasureText(Text, Font).Width) / 2);
                    }
                    using (Pen pen = new Pen(_connectionLineColor, _connectionLineWidth))
                    {
                        g.DrawLine(pen, x, y, Width, y);
                    }
                }
                base.OnPaint(e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }
    }
}
