namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.Resources;
    using System.Drawing.Imaging;
    using DRAVEVIO.Robotics.Dcl;

    /// <summary>
    /// Button appearing in the Application`s Task Bar.
    /// </summary>
    internal class TaskBarButton : Control
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// EventHandler for mouseDown.
        /// </summary>
        private EventHandler taskBarButtonPressedEventHandler;

        /// <summary>
        /// Released button image.
        /// </summary>
        private Image _image;

        /// <summary>
        /// Selected (pressed) button image.
        /// </summary>
        private Image _imageSel;

        /// <summary>
        /// Released button image, while the application interface is not displayed.
        /// </summary>
        private Image _imageX;

        /// <summary>
        /// Is the button selected(pressed)?
        /// </summary>
        private bool _selected;

        /// <summary>
        /// Is the button pressed?
        /// </summary>
        private bool _pressed;

        /// <summary>
        /// The resource manager containing Taf-specific resources.
        /// </summary>
        private ResourceManager _tpsRM;

        /// <summary>
        /// Taf standard font.
        /// </summary>
        private Font _font;

        /// <summary>
        /// Display text.
        /// </summary>
        private string _displayText;

        /// <summary>
        /// Text height.
        /// </summary>
        private float _textHeight;

        /// <summary>
        /// Taf Task Bar Button associated Icon.
        /// </summary>
        private Image _iconImage;

        /// <summary>
        /// Pen for drawing black lines and figures.
        /// </summary>
        private Pen _pen = null;

        /// <summary>
        /// Image attributes.
        /// </summary>
        private ImageAttributes _imageAttributes = null;

        /// <summary>
        /// Brush for filling ligures with black.
        /// </summary>
        private SolidBrush _solidBrush = null;

        /// <summary>
        /// Is the button active or not. A button is not active if another taskbar button is pressed.
        /// </summary>
        private bool _active = true;

        /// <summary>
        /// Amount of text rows.
        /// </summary>
        private int _textRows = 1;

        /// <summary>
        /// IsDisposed.
        /// </summary>
        private bool m_IsDisposed;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. It is assumed that _tpsRM is a valid resource manager with
        /// access to Taf specific resources.
        /// </summary>
        public TaskBarButton(ResourceManager resourceMgr, Font font)
        {
            try
            {
                InitializeComponent();
                // resourceMgr must not be null, and font must be set before the first paint.
                _tpsRM = resourceMgr;
                _font = font;
                // GetObject returns null for a missing resource, and OnPaint then skips the
                // background. A resource that is not an Image makes the cast throw.
                _image = (Image)_tpsRM.GetObject("TpsTaskBarButton.gif");
                _imageSel = (Image)_tpsRM.GetObject("TpsTaskBarButtonSel.gif");
                _imageX = (Image)_tpsRM.GetObject("TpsTaskBarButtonX.gif");

                _pen = new Pen(Color.Black);
                _solidBrush = new SolidBrush(Color.Black);
                _imageAttributes = new ImageAttributes();
                // Magenta pixels in the button images and the icon are drawn transparent.
                _imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);
                Name = "TafTaskBarButton";
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TafTaskBarButton", ex);
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~TaskBarButton()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "~TafTaskBarButton", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overrides the Text property.
        /// </summary>
        public override string Text
        {
            get
            {
                string Return = null;
                try
                {
                    Return = base.Text;
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "Get Text", exc);
                }
                return Return;
            }
            set
            {
                try
                {
                    string OldText = base.Text;
                    base.Text = value;
                    if (OldText != base.Text)
                    {
                        // Clearing the cache makes the next paint recompute the rows and ellipsis.
                        // An unchanged text keeps the cached layout and skips the repaint.
                        _displayText = null;
                        Invalidate();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "Set Text", exc);
                }
            }
        }

        /// <summary>
        /// Icon image to be displayed in this task bar button.
        /// </summary>
        public Image TaskBarIcon
        {
            get
            {
                return _iconImage;
            }
            set
            {
                try
                {
                    _iconImage = value;
                    Invalidate();
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "Set TaskBarIcon", exc);
                }
            }
        }

        /// <summary>
        /// Selected status of the taskbar button.
        /// This is independent of button image to allow for 
        /// grouping of toggle buttons.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                try
                {
                    _selected = value;
                    // Pressed follows Selected, and the repaint happens only when the two
                    // differed.
                    if (Pressed != _selected)
                    {
                        Pressed = value;
                        Invalidate();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "Set Selected", exc);
                }
            }
        }

        /// <summary>
        /// Is the button active or not. A button is not active if another taskbar button is down.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                // Repaints only on a real change.
                if (_active != value)
                {
                    _active = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Is the button pressed?
        /// </summary>
        private bool Pressed
        {
            get
            {
                return _pressed;
            }
            set
            {
                _pressed = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// TaskBarButtonPressed Event.
        /// </summary>
        public event EventHandler TaskBarButtonPressed
        {
            add
            {
                taskBarButtonPressedEventHandler += value;
            }
            remove
            {
                taskBarButtonPressedEventHandler -= value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Manual component initialization.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                Size = new Size(90, 41);
                BackColor = Color.White;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
        }

        /// <summary>
        /// Raises The Pressed Event. It is protected (not virtual) because Subclasses should
        /// not be able to override it.
        /// </summary>
        /// <param name="e"></param>
        protected void OnTaskBarButtonPressed(EventArgs e)
        {
            try
            {
                // Handlers are kept in a private delegate through the custom accessors. An
                // exception from a handler goes to GenerateException.
                if (taskBarButtonPressedEventHandler != null)
                {
                    taskBarButtonPressedEventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnTaskBarButtonPressed", ex);
            }
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Guards against a second Dispose, from the finalizer or a repeated call.
                if (!m_IsDisposed)
                {
                    if (disposing)
                    {
                        // Finalization is suppressed only on an explicit Dispose. The finalizer
                        // path leaves the pen and brush alone, since they may already be
                        // finalized.
                        GC.SuppressFinalize(this);
                        _pen.Dispose();
                        _solidBrush.Dispose();
                    }
                    base.Dispose(disposing);
                    m_IsDisposed = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Sets the text to be displayed inside the control.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="rect"></param>
        private void SetDisplayText(PaintEventArgs e, Rectangle rect)
        {
            try
            {
                // _displayText is null only until the first paint and after a Text change, so the
                // layout is measured once per text.
                if (_displayText == null)
                {
                    SizeF size = e.Graphics.MeasureString(Text, _font);
                    // Height of the text on one line. DrawText multiplies it by _textRows to
                    // center the block vertically.
                    _textHeight = size.Height;
                    _displayText = Text;
                    _textRows = 1;
                    if (size.Width >= rect.Width)
                    {
                        int indexOfFirstSpace = Text.IndexOf(' ');
                        if (indexOfFirstSpace != -1)
                        {
                            _textRows = 2;
                            // The two-row layout keeps only the first and the last word. "Program
                            // Data Editor" becomes "Program" and " Editor", so the middle word is
                            // dropped.
                            string textToDisplayInFirstRow = Text.Substring(0, indexOfFirstSpace);
                            string textToDisplayInSecondRow = string.Empty;
                            int indexOfLastSpace = Text.LastIndexOf(' ');
                            if (indexOfLastSpace != -1 && indexOfLastSpace > indexOfFirstSpace)
                            {
                                // Substring from the last space keeps that space as the first
                                // character of the second row.
                                textToDisplayInSecondRow = Text.Substring(indexOfLastSpace);
                            }
                            else
                            {
                                textToDisplayInSecondRow = Text.Substring(indexOfFirstSpace);
                            }

                            size = e.Graphics.MeasureString(textToDisplayInFirstRow, _font);
                            if (size.Width >= rect.Width - 1)
                            {
                                textToDisplayInFirstRow = cutString(e.Graphics, textToDisplayInFirstRow, rect.Width);
                            }
                            size = e.Graphics.MeasureString(textToDisplayInSecondRow, _font);
                            if (size.Width >= rect.Width - 1)
                            {
                                textToDisplayInSecondRow = cutString(e.Graphics, textToDisplayInSecondRow, rect.Width);
                            }

                            // The space between the parts lets DrawString wrap inside the text
                            // rectangle, which puts each part on its own row.
                            _displayText = string.Format("{0} {1}", textToDisplayInFirstRow, textToDisplayInSecondRow);
                        }
                        else
                        {
                            _displayText = cutString(e.Graphics, Text, rect.Width);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetDisplayText", ex);
            }
        }

        /// <summary>
        /// Cut the text to fit within given width.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string cutString(Graphics g, string text, int width)
        {
            string result = string.Empty;
            try
            {
                StringBuilder builder = new StringBuilder(text);
                // pos is the index of the last character kept before the ellipsis, and characters
                // are removed from there backward. For "ABCDEFGH" the first try is "ABCDE...",
                // then "ABCD...", "ABC..." and so on until the width fits.
                int pos = builder.Length - 4;
                builder.Remove(builder.Length - 3, 3);
                builder.Append("...");
                // Text under three characters makes the Remove above throw. If no prefix fits, pos
                // drops below zero and Remove throws. Either way result stays empty if
                // GenerateException returns.
                while (g.MeasureString(builder.ToString(), _font).Width >= width)
                {
                    builder.Remove(pos--, 1);
                }
                result = builder.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "cutString", ex);
            }
            return result;
        }

        /// <summary>
        /// Draws the text.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="offset"></param>
        private void DrawText(PaintEventArgs e, int offset)
        {
            try
            {
                // With the default 90-pixel width, the text area is 62 pixels wide and starts at x
                // = 25, right of the 16-pixel icon at x = 5.
                Rectangle textRect = new Rectangle(0, 0, Width - 18 - 10, Height);
                textRect.Offset(25 + offset, 0);
                SetDisplayText(e, textRect);
                // Centers the rows vertically. With Height 41, a row height of 15 and two rows, Y
                // = (41 - 30) / 2 = 5.
                textRect.Y = (int)((textRect.Height - (_textHeight * _textRows)) / 2);
                // Applied after centering, so the 1-pixel pressed shift also moves the text down.
                textRect.Y += offset;
                e.Graphics.DrawString(_displayText, _font, _solidBrush, textRect);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DrawText", ex);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Paint the control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                int offset = 0;
                Image image = null;
                // Pressed and active uses the selected image and shifts icon and text by one
                // pixel. Pressed but inactive uses the X image. Released uses the normal image
                // whatever Active is.
                if (Pressed)
                {
                    if (Active == true)
                    {
                        image = _imageSel;
                        offset = 1;
                    }
                    else
                    {
                        image = _imageX;
                    }
                }
                else
                {
                    image = _image;
                }
                if (image != null)
                {
                    // The background is drawn at the image's own size, not stretched to the
                    // control.
                    Rectangle rectDest = new Rectangle(ClientRectangle.X, ClientRectangle.Y, image.Width, image.Height);
                    e.Graphics.DrawImage(image, rectDest, 0, 0, image.Width, image.Height,
                        GraphicsUnit.Pixel, _imageAttributes);
                }
                if (this._iconImage != null)
                {
                    Rectangle rectIcon = new Rectangle(0, 0, _iconImage.Width, _iconImage.Height);
                    rectIcon.Offset(5 + offset, 0 + offset);
                    // Larger icons are scaled down into a 16 by 16 box, while the source rectangle
                    // below still covers the whole icon.
                    if (_iconImage.Width > 16)
                        rectIcon.Width = 16;
                    if (_iconImage.Height > 16)
                        rectIcon.Height = 16;
                    // Centers the icon vertically. With Height 41 and a 16-pixel icon, Y = 12, or
                    // 13 when pressed.
                    rectIcon.Y += (Height - rectIcon.Height) / 2;
                    e.Graphics.DrawImage(_iconImage,
                                         rectIcon,
                                         0, 0, _iconImage.Width, _iconImage.Height,
                                         GraphicsUnit.Pixel,
                                         _imageAttributes);
                }
                DrawText(e, offset);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        /// <summary>
        /// Mouse down event handler.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                if (!Pressed)  // Only if the button is not pressed
                {
                    Pressed = true;
                    // Refresh paints at once, so the pressed image is shown before the event
                    // handlers run.
                    Refresh();                    
                }
                // Raised on every mouse down, also when the button is already pressed. Pressed is
                // cleared only through Selected, never on mouse up.
                OnTaskBarButtonPressed(e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", ex);
            }
        }

        #endregion

    }
}
