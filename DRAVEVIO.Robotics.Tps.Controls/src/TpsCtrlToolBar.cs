/*
 * Draws a vertical bar of push buttons and tracks which one is selected. Each TpsCtrlToolBarButton
 * paints itself into an off-screen bitmap and redraws that bitmap only when a property change has
 * set its dirty flag, then copies it to the screen. TpsCtrlToolBar keeps its buttons in
 * TpsCtrlToolBarButtonCollection, which can also index them by key. Every add or remove through
 * the collection calls back into the bar, which puts the button into or takes it out of its child
 * controls and stacks all buttons again. A mouse-down on a button goes to the bar's handler, which
 * moves the pushed state to that button and raises ItemSelected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Imaging;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    #region TpsCtrlToolBarButton

    /// <summary>
    /// Button that shows a background image, an optional description image in its top-left corner,
    /// an error overlay when not valid, and a caption, with a raised or pressed border.
    /// </summary>
    public class TpsCtrlToolBarButton : TpsControl
    {
        #region Contructors

        public TpsCtrlToolBarButton()
        {
            try
            {
                // Magenta is the transparent key: magenta pixels in every image drawn with these
                // attributes are left out.
                _imageAttributes = new ImageAttributes();
                _imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);

                _pen = new Pen(Color.Black);
                _brushBackColor = new SolidBrush(SystemColors.Control);
                _brushForeColor = new SolidBrush(base.ForeColor);

                _cornerMainImage = new Point(0, 0);
                _cornerSecondImage = new Point(0, 0);
                _cornerErrorImage = new Point(0, 0);
                _rectText = new RectangleF(0, 0, 1, 1);

                // _dirty starts true, so the first OnPaint always builds the buffer.
                _valid = true;
                _pushed = false;
                this.Font = TpsFont.Font11b;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlToolBarButton", ex);
            }
        }

        #endregion

        private bool _pushed;
        private bool _valid;
        /// <summary>
        /// Set by every property that changes the look; OnPaint rebuilds the buffer only while this
        /// is true.
        /// </summary>
        private bool _dirty = true;
        private ImageAttributes _imageAttributes;
        private Pen _pen;
        private Brush _brushBackColor;
        private Brush _brushForeColor;
        /// <summary>
        /// Off-screen buffer the size of the client area, rebuilt by OnPaint whenever the control
        /// is resized.
        /// </summary>
        private Bitmap _bitmapDlbBuf;
        private object _tag;

        private Image _backgroundImage;
        private Image _descrImage;
        private Image _errorImage;

        private RectangleF _rectText;
        private Point _cornerMainImage;
        private Point _cornerSecondImage;
        private Point _cornerErrorImage;

        #region Properties

        public Image BackgroundImage
        {
            get { return _backgroundImage; }
            // Only marks the buffer dirty and does not call Invalidate, so a new image appears on
            // the next paint.
            set
            {
                _backgroundImage = value;
                _dirty = true;
            }
        }

        public Image DescriptionImage
        {
            get { return _descrImage; }
            set
            {
                _descrImage = value;
                _dirty = true;
            }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public bool Pushed
        {
            get { return _pushed; }
            // Changes the border style and moves the images and text by 2 pixels in ReCreateImage,
            // then repaints.
            set
            {
                _pushed = value;
                _dirty = true;
                Invalidate();
            }
        }

        public bool Valid
        {
            get { return _valid; }
            // When false, the error icon is loaded; ReCreateImage draws it only when a background
            // image is also set.
            set
            {
                _valid = value;
                if (_valid)
                {
                    _errorImage = null;
                }
                else
                {
                    _errorImage = TpsIcon.Error;
                }
                _dirty = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Declared with new, so it hides Control.BackColor; a set made through a Control or
        /// TpsControl reference goes to the base property and does not rebuild _brushBackColor.
        /// </summary>
        public new Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                try
                {
                    // The old brush is disposed before it is replaced, so each color change leaves
                    // one live brush.
                    if (_brushBackColor != null)
                        _brushBackColor.Dispose();

                    base.BackColor = value;
                    _brushBackColor = new SolidBrush(base.BackColor);
                    _dirty = true;
                    Invalidate();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "BackColor", ex);
                }
            }
        }

        public override Color ForeColor
        {
            get { return (base.ForeColor); }
            set
            {
                try
                {
                    // Setting the same color does nothing, so no brush is rebuilt and no repaint
                    // happens.
                    if (base.ForeColor != value)
                    {
                        _dirty = true;
                        if (_brushForeColor != null)
                            _brushForeColor.Dispose();

                        _brushForeColor = new SolidBrush(value);
                        base.ForeColor = value;
                        Invalidate();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set ForeColor", ex);
                }
            }
        }
        #endregion Properties



        /// <summary>
        /// Works out where the text rectangle and the image corners go, from the current client
        /// size and the images that are set. Example with a 110 x 117 client area: itemMiddle =
        /// 117/2 + 5 = 63 and totalMiddle = 55. Without a description image but with a 32 x 32
        /// background image, the text rectangle is (5, 68, 105, 53) and the main image corner is
        /// (39, 31).
        /// </summary>
        private void TpsCtrlToolBarButton_Layout()
        {
            try
            {
                int offsetText, offsetItem, itemMiddle, totalMiddle;
                offsetText = 5;
                offsetItem = 5;

                // The vertical reference line sits 5 pixels below the centre; images end on it and
                // text starts near it.
                itemMiddle = this.ClientRectangle.Height / 2 + 5;
                totalMiddle = this.ClientRectangle.Width / 2;

                _rectText.X = offsetText;

                // The text is raised to itemMiddle - 5 when there are no images, or when a
                // description image sits in the corner. It goes below the main image only when a
                // background or error image is present.
                if (_backgroundImage == null && _descrImage == null && _errorImage == null)
                    _rectText.Y = itemMiddle - 5;
                else if (_descrImage != null)
                    _rectText.Y = itemMiddle - 5;
                else
                    _rectText.Y = itemMiddle + offsetItem;

                _rectText.Width = this.ClientRectangle.Width - offsetText;
                _rectText.Height = itemMiddle - offsetText - offsetItem;
                if (_backgroundImage != null)
                {
                    _cornerMainImage.X = totalMiddle - _backgroundImage.Width / 2;
                    _cornerMainImage.Y = itemMiddle - _backgroundImage.Height;

                    if (_errorImage != null)
                    {
                        // Integer division puts the error icon over the lower right corner of the
                        // main image. For a 32-pixel image and a 16-pixel icon: X = 55 + 16 - 12 =
                        // 59 and Y = 63 - 12 = 51, so three quarters of the icon overlaps the
                        // image.
                        _cornerErrorImage.X = totalMiddle + _backgroundImage.Width / 2 - _errorImage.Width / 4 * 3;
                        _cornerErrorImage.Y = itemMiddle - _errorImage.Height / 4 * 3;
                    }
                }
                else
                {
                    // Without a background image, the corner still centres a 32 x 32 area, but
                    // ReCreateImage draws nothing there in this case.
                    _cornerMainImage.X = totalMiddle - 16;
                    _cornerMainImage.Y = itemMiddle - 32;
                }

                if (_descrImage != null)
                {
                    _cornerSecondImage.X = 4;
                    _cornerSecondImage.Y = 2;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlToolBarButton_Layout", ex);
            }

        }

        /// <summary>
        /// Paints the whole button into g, which OnPaint takes from the off-screen buffer. The
        /// steps are: fill the back color, run the layout, draw the border, then the main and error
        /// images, then the description image, then the text. Later steps paint over earlier ones.
        /// </summary>
        private void ReCreateImage(Graphics g)
        {
            try
            {
                Rectangle rect;
                // Width and height are reduced by one, so lines drawn at rect.Width or rect.Height
                // fall on the last pixel column or row inside the control.
                rect = new Rectangle(this.ClientRectangle.X,
                                    this.ClientRectangle.Y,
                                    this.ClientRectangle.Width - 1,
                                    this.ClientRectangle.Height - 1);
                int offsetButton;
                int offsetImage;

                offsetButton = 0;
                offsetImage = 0;

                // This fill covers the whole client area, which is why OnPaintBackground can stay
                // empty.
                g.FillRectangle(_brushBackColor, this.ClientRectangle);

                // The layout runs on every rebuild, so positions always follow the current size
                // and images, and any change made to _rectText further down is undone on the next
                // rebuild.
                this.TpsCtrlToolBarButton_Layout();

                // The pressed and raised branches use different sets of DarkSlateGray and
                // SlateGray lines, so the edge looks either sunk or raised.
                if (_pushed)
                {

                    _pen.Color = Color.SlateGray;
                    g.DrawLine(_pen, 2, 0, rect.Width, 0);

                    _pen.Color = Color.DarkSlateGray;
                    g.DrawLine(_pen, rect.Width, rect.Height, 2, rect.Height);
                    g.DrawLine(_pen, 0, rect.Height - 2, 0, 2);

                    _pen.Color = Color.SlateGray;
                    g.DrawLine(_pen, rect.Width - 1, rect.Height - 1, 2, rect.Height - 1);
                    g.DrawLine(_pen, 1, rect.Height - 2, 1, 2);
                    g.DrawLine(_pen, 2, rect.Height - 2, 2, 2);
                    // Pressed content moves 2 pixels left and raised content moves 2 pixels right,
                    // so clicking shifts the picture 4 pixels sideways. offsetImage stays 0 on
                    // both paths, so the vertical position comes only from the layout.
                    offsetButton = -2;
                }
                else
                {
                    _pen.Color = Color.DarkSlateGray;
                    g.DrawLine(_pen, 4, 0, rect.Width, 0);
                    g.DrawLine(_pen, rect.Width - 1, 0, rect.Width - 1, rect.Height);
                    g.DrawLine(_pen, rect.Width, 0, rect.Width, rect.Height);
                    g.DrawLine(_pen, rect.Width, rect.Height, 4, rect.Height);
                    g.DrawLine(_pen, 2, rect.Height - 2, 2, 2);


                    _pen.Color = Color.SlateGray;
                    g.DrawLine(_pen, rect.Width - 1, rect.Height - 1, 4, rect.Height - 1);
                    g.DrawLine(_pen, 3, rect.Height - 2, 3, 2);
                    // In the raised state the right and bottom edges are drawn two pixels thick,
                    // and the left edge starts at x = 2 instead of 0.
                    offsetButton = 2;
                }

                if (_backgroundImage != null)
                {
                    rect = new Rectangle(_cornerMainImage.X + offsetButton, _cornerMainImage.Y + offsetImage, _backgroundImage.Width, _backgroundImage.Height);
                    // The whole source image is drawn at its own pixel size, with magenta keyed
                    // out by _imageAttributes.
                    g.DrawImage(_backgroundImage, rect, 0, 0, _backgroundImage.Width, _backgroundImage.Height, GraphicsUnit.Pixel, _imageAttributes);
                    if (!_valid && _errorImage != null)
                    {
                        rect = new Rectangle(_cornerErrorImage.X + offsetButton, _cornerErrorImage.Y + offsetImage, _errorImage.Width, _errorImage.Height);
                        g.DrawImage(_errorImage, rect, 0, 0, _errorImage.Width, _errorImage.Height, GraphicsUnit.Pixel, _imageAttributes);
                    }
                }

                if (_descrImage != null)
                {
                    // The description image is scaled into a square 4 pixels shorter than the
                    // button, capped at 28 pixels. Examples: a 30-pixel-high button gives 26, and
                    // a 117-pixel-high one gives 28.
                    int height = this.ClientRectangle.Height - 4;
                    if (this.ClientRectangle.Height > 32) height = 28;
                    rect = new Rectangle(_cornerSecondImage.X, _cornerSecondImage.Y, height, height);
                    g.DrawImage(_descrImage, rect, 0, 0, _descrImage.Width, _descrImage.Height, GraphicsUnit.Pixel, _imageAttributes);
                }

                if (this.Text.Length != 0)
                {
                    float x, y, offsetY;
                    SizeF size;
                    x = offsetButton;
                    y = offsetImage;

                    size = g.MeasureString(this.Text, this.Font);
                    // With no image above it, half the text height is subtracted, so the text is
                    // vertically centred on _rectText.Y rather than hanging below it.
                    if (_backgroundImage != null || _errorImage != null)
                    {
                        offsetY = 0;
                    }
                    else
                    {
                        offsetY = size.Height / 2;
                    }

                    // Centres the text horizontally in the text rectangle and adds the press
                    // offset. Example: offsetButton 2, rect X 5, width 105, text width 60 gives x
                    // = 2 + 22.5 + 5 = 29.5.
                    x += ((_rectText.Width - size.Width) / 2);
                    x += _rectText.X;
                    y += _rectText.Y - offsetY;

                    // A negative x means the text is wider than the rectangle. It is then drawn
                    // into _rectText, which makes DrawString wrap it inside the rectangle instead
                    // of starting left of the control.
                    if (x < 0)
                    {
                        _rectText.X += offsetButton;
                        _rectText.Y += -offsetY;
                        g.DrawString(this.Text, this.Font, _brushForeColor, _rectText);
                    }
                    else
                        g.DrawString(this.Text, this.Font, _brushForeColor, x, y);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ReCreateImage", ex);
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // The IsDisposed check keeps a second Dispose call from disposing the pen and
                // brushes again.
                if (!base.IsDisposed)
                {
                    if (disposing)
                    {
                        // free managed resources
                        if (_bitmapDlbBuf != null) _bitmapDlbBuf.Dispose();
                        _pen.Dispose();
                        _brushBackColor.Dispose();
                        _brushForeColor.Dispose();
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // we don'nt need to repaint the background it self, it is fully overlapping
            // this way we save one redraw of the complete control
        }

        protected override void OnTextChanged(EventArgs e)
        {
            try
            {
                base.OnTextChanged(e);
                _dirty = true;
                Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnTextChanged", ex);
            }
        }

        /// <summary>
        /// Double-buffered paint. The buffer is recreated when the client size differs from it; it
        /// is redrawn only while dirty; and in every case the buffer is copied to the screen in one
        /// DrawImage call.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                if (_bitmapDlbBuf == null || _bitmapDlbBuf.Size != this.ClientSize)
                {
                    if (_bitmapDlbBuf != null)
                        _bitmapDlbBuf.Dispose();
                    // A new buffer holds no drawing yet, so it is marked dirty to be painted
                    // before it is shown.
                    _bitmapDlbBuf = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
                    _dirty = true;
                }
                if (_dirty)
                {
                    using (Graphics g = Graphics.FromImage(_bitmapDlbBuf))
                    {
                        // The flag is cleared before drawing, so the next paint does not repeat
                        // the work; ReCreateImage catches its own exceptions.
                        _dirty = false;
                        this.ReCreateImage(g);
                    }
                }
                pe.Graphics.DrawImage(_bitmapDlbBuf, 0, 0);
                base.OnPaint(pe);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }


        #region MouseHandling

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Pushed is set before base.OnMouseDown raises MouseDown, so a toolbar handling
                // that event already sees this button pressed.
                this.Pushed = true;
                base.OnMouseDown(e);
                Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", ex);
            }
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Pushed is not cleared on release; the button stays pressed until something sets
                // Pushed to false, such as the toolbar selecting another button.
                base.OnMouseUp(e);
                Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseUp", ex);
            }
        }

        #endregion  // of MouseHandling        
    }

    #endregion // of TpsCtrlToolBarButton

    #region TpsCtrlToolBar

    /// <summary>
    /// Vertical toolbar that stacks its buttons from the top, keeps one of them selected and
    /// pressed, and raises ItemSelected on every button mouse-down.
    /// </summary>
    public class TpsCtrlToolBar : TpsControl
    {
        #region Contructors

        public TpsCtrlToolBar()
        {
            try
            {
                // InitializeComponent sets Size before it hooks Resize, so the layout handler does
                // not run while _buttons is still null.
                InitializeComponent();
                _buttons = new TpsCtrlToolBarButtonCollection(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlToolBar", ex);
            }
        }

        #endregion

        /// <summary>
        /// Handlers are kept in one multicast delegate field, combined and removed by hand;
        /// Button_MouseDown invokes it.
        /// </summary>
        public event EventHandler ItemSelected
        {
            add
            {
                try
                {
                    _evtItemSelected = (EventHandler)System.Delegate.Combine(_evtItemSelected, value);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Add ItemSelected", ex);
                }
            }

            remove
            {
                try
                {
                    _evtItemSelected = (EventHandler)System.Delegate.Remove(_evtItemSelected, value);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Remove ItemSelected", ex);
                }
            }
        }

        #region Definition

        /// <summary>
        /// Button list tied to its toolbar: each add and remove is passed to the owner, which
        /// updates its child controls and layout. An optional Hashtable lets a button also be found
        /// by a key.
        /// </summary>
        public class TpsCtrlToolBarButtonCollection : ArrayList
        {
            #region Constructors

            public TpsCtrlToolBarButtonCollection(TpsCtrlToolBar owner)
            {
                _owner = owner;
            }

            #endregion

            #region Methods

            public override int Add(Object value)
            {
                // The value is cast to a button, so adding any other type throws
                // InvalidCastException.
                return (this.Add((TpsCtrlToolBarButton)value));
            }

            public int Add(TpsCtrlToolBarButton value)
            {
                // The button goes into the list first, so the owner's layout pass, which walks the
                // list, already includes it.
                int retVal = base.Add(value);

                // If possible, add this item to the owner's Control.ControlCollection.

                if ((null != _owner))
                {
                    _owner.AddButton(value);
                }

                return retVal;
            }

            public int Add(object key, TpsCtrlToolBarButton value)
            {
                int retVal;
                try
                {
                    if (null == _hashCollection)
                        _hashCollection = new Hashtable();

                    lock (_hashCollection.SyncRoot)
                    {
                        // The key goes in before the button. A duplicate key makes Hashtable.Add
                        // throw, the button is not added to the list, and if GenerateException
                        // returns, the result is -1.
                        _hashCollection.Add(key, value);
                    }
                    retVal = this.Add(value);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Add", ex);
                    return -1;
                }

                return (retVal);
            }

            /// <summary>
            /// A button argument is removed directly and its key is found by a linear search on
            /// value identity. Any other argument is taken as a key; its button is looked up,
            /// removed from the table and the list, and taken off the owner.
            /// </summary>
            public override void Remove(Object obj)
            {
                try
                {
                    TpsCtrlToolBarButton butt = obj as TpsCtrlToolBarButton;
                    if (null != butt)
                    {
                        base.Remove(obj);
                        if (null != _owner)
                            _owner.RemoveButton(butt);

                        if ((null != _hashCollection))
                        {
                            lock (_hashCollection.SyncRoot)
                            {
                                object key = null;
                                foreach (object sKey in _hashCollection.Keys)
                                {
                                    if (_hashCollection[sKey] == obj)
                                    {
                                        key = sKey;
                                        break;
                                    }
                                }

                                if (key != null)
                                    _hashCollection.Remove(key);
                            }
                        }
                    }
                    else
                    {
                        object delObj = null;
                        if (_hashCollection != null && _hashCollection.Contains(obj))
                        {
                            lock (_hashCollection.SyncRoot)
                            {
                                delObj = _hashCollection[obj];
                                _hashCollection.Remove(obj);
                            }
                        }
                        base.Remove(delObj);
                        if (null != _owner && null != delObj)
                            _owner.RemoveButton((Control)delObj);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.ReThrowException(this, "Remove", ex);
                }
            }

            /// <summary>
            /// The key of the button at index is removed first, while this[index] still returns
            /// that button; then the button is removed from the list and the owner. An index out of
            /// range throws from the indexer and is passed to ReThrowException.
            /// </summary>
            public override void RemoveAt(int index)
            {
                try
                {
                    if ((null != _hashCollection))
                    {
                        object obj = this[index];
                        if (null != obj)
                        {
                            lock (_hashCollection.SyncRoot)
                            {
                                object key = null;
                                foreach (object sKey in _hashCollection.Keys)
                                {
                                    if (_hashCollection[sKey] == obj)
                                    {
                                        key = sKey;
                                        break;
                                    }
                                }

                                if (key != null)
                                    _hashCollection.Remove(key);
                            }
                        }
                    }

                    Control button = (Control)this[index];
                    base.RemoveAt(index);
                    if (null != _owner)
                        _owner.RemoveButton(button);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.ReThrowException(this, "RemoveAt", ex);
                }
            }

            public override void Clear()
            {
                base.Clear();

                // This clears every child control of the owner, not only the buttons, and does not
                // run the owner's layout again.
                if ((null != _owner))
                    _owner.Controls.Clear();

                if ((null != _hashCollection))
                    lock (_hashCollection.SyncRoot)
                    {
                        _hashCollection.Clear();
                    }
            }

            #endregion

            #region Properties

            new public TpsCtrlToolBarButton this[int displayIndex]
            {
                get
                {
                    return (TpsCtrlToolBarButton)base[displayIndex];
                }
            }

            /// <summary>
            /// Returns null when no key table exists or the key is missing. An int argument binds
            /// to the display-index indexer, so only a value typed as object reaches this one.
            /// </summary>
            public TpsCtrlToolBarButton this[object key]
            {
                get
                {
                    try
                    {
                        if (_hashCollection != null)
                            if (_hashCollection.Contains(key))
                                return (TpsCtrlToolBarButton)_hashCollection[key];
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelp.ReThrowException(this, "key Index operator", ex);
                    }

                    return null;
                }
            }
            #endregion

            //If our ToolBarButton collection is bound to our owner,
            //then we need to tell the owner it has been added.

            private TpsCtrlToolBar _owner;
            private Hashtable _hashCollection;
        }

        #endregion

        #region Properties

        public TpsCtrlToolBarButtonCollection Buttons
        {
            get { return _buttons; }
        }

        /// <summary>
        /// Setting a button that is in Buttons un-pushes the previous selection and pushes the new
        /// one. A null value, or a button not in the collection, returns early and leaves the
        /// selection and pushed states unchanged.
        /// </summary>
        public TpsCtrlToolBarButton SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                try
                {

                    bool isInCollection = false;
                    // Equals compares against each listed button, so this check costs one pass
                    // over the collection.
                    foreach (TpsCtrlToolBarButton button in _buttons)
                    {
                        if (button.Equals(value))
                        {
                            isInCollection = true;
                            break;
                        }
                    }
                    if (!isInCollection)
                        return;

                    if (_selectedItem != null)
                        _selectedItem.Pushed = false;

                    _selectedItem = value;
                    if (value == null)
                        return;
                    _selectedItem.Pushed = true;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "SelectedItem", ex);
                }
            }
        }

        /// <summary>
        /// Switches the layout between dividing the bar's height among all buttons and using
        /// ItemHeight for each. A change takes effect only on the next resize, add or remove.
        /// </summary>
        public bool IntegralHeight
        {
            get { return _integralHeight; }
            set { _integralHeight = value; }
        }

        public int ItemHeight
        {
            get { return _itemHeight; }
            set { _itemHeight = value; }
        }

        #endregion

        #region Methods
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // Each button is disposed, then Clear empties the list, the key table and the
                // bar's child controls.
                if (disposing)
                {
                    // free managed resources
                    foreach (TpsCtrlToolBarButton button in _buttons)
                        button.Dispose();
                    _buttons.Clear();
                }

                base.Dispose(disposing);  // always inside try/catch
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Takes a removed button off the bar and lays the others out again.
        /// </summary>
        internal void RemoveButton(Control button)
        {
            // The layout runs again at once, so the buttons below close the gap.
            this.Controls.Remove(button);
            TpsCtrlToolBarButton_Resize(null, null);
        }

        internal void AddButton(TpsCtrlToolBarButton button)
        {
            try
            {
                this.Controls.Add(button);
                // Each add hooks the bar's mouse-down handler, so clicking any added button
                // updates the selection and raises ItemSelected.
                button.MouseDown += new MouseEventHandler(this.Button_MouseDown);

                TpsCtrlToolBarButton_Resize(null, null);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddButton", ex);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Default size is 112 x 352. Resize is hooked here, so every size change stacks the
        /// buttons again.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(112, 352);

            this.Resize += new EventHandler(this.TpsCtrlToolBarButton_Resize);
        }

        #endregion

        /// <summary>
        /// Places the buttons top to bottom, each starting at x = 2 and 2 pixels narrower than the
        /// bar. Example: height 352 with 3 buttons in integral mode gives 117 pixels each, at tops
        /// 0, 117 and 234, with 1 pixel left over at the bottom.
        /// </summary>
        private void TpsCtrlToolBarButton_Resize(object sender, EventArgs e)
        {
            try
            {
                int top = 0;
                int itemHeight = 0;
                // With no buttons, the fixed ItemHeight is used, which avoids dividing by zero.
                if (_integralHeight && _buttons.Count != 0)
                {
                    itemHeight = this.Height / _buttons.Count;
                }
                else
                {
                    itemHeight = _itemHeight;
                }

                foreach (TpsCtrlToolBarButton button in _buttons)
                {
                    button.Top = top;
                    button.Location = new Point(2, top);
                    button.Size = new Size(this.Width - 2, itemHeight);

                    // The next top comes from the height the button actually took, not from the
                    // planned itemHeight.
                    top += button.Height;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TpsCtrlToolBarButton_Resize", ex);
            }
        }

        private void Button_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Selection changes only when a different button is clicked, but ItemSelected is
                // raised on every click, including a click on the button already selected.
                if (!sender.Equals(_selectedItem))
                    this.SelectedItem = (TpsCtrlToolBarButton)sender;

                if (_evtItemSelected != null)
                    _evtItemSelected(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Button_MouseDown", ex);
            }

        }

        #region Private Members

        private TpsCtrlToolBarButton _selectedItem;
        private TpsCtrlToolBarButtonCollection _buttons;
        /// <summary>
        /// Integral mode is on by default, so buttons fill the bar's height unless it is turned
        /// off.
        /// </summary>
        private bool _integralHeight = true;
        /// <summary>
        /// Fixed height per button, used when integral mode is off or when the bar has no buttons.
        /// </summary>
        private int _itemHeight = 100;
        private EventHandler _evtItemSelected;

        #endregion  // of Private Members
    }

    #endregion // of TpsCtrlToolBar
}
