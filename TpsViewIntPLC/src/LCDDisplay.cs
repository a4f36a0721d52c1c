/*
 * Renders up to six characters as seven-segment glyphs built from one bitmap per segment. Setting
 * Value maps each of the first six characters through ResolveLines to a set of LCDLines flags
 * stored in _digits. OnPaint fills the control with the display color and then, for each digit,
 * draws every segment bitmap whose flag is in that digit's set. Segment bitmaps are drawn with a
 * color key equal to the display color, so their background pixels let the fill show through.
 * ShowRunMode, ShowDiagError and ShowDiagLevel only build a string and pass it through Value.
 * LCDImage pairs a segment flag with a bitmap that it owns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace TpsViewIntPLC
{
    /// <summary>
    /// Shared colors for the brushes and pens of the panel controls.
    /// </summary>
    internal static class PanelColors
    {
        public static readonly Color Gray = Color.FromArgb(128, 128, 128);
        public static readonly Color Green = Color.FromArgb(0, 255, 0);
        public static readonly Color Orange = Color.FromArgb(255, 128, 0);
        public static readonly Color Red = Color.FromArgb(255, 0, 0);
        public static readonly Color Black = Color.Black;

        /// <summary>
        /// Used both as the LCD fill color and as the transparent key for segment bitmaps.
        /// </summary>
        public static readonly Color Display = Color.FromArgb(122, 255, 56);
    }

    /// <summary>
    /// Seven-segment LCD display showing six characters, used for the run
    /// mode and for diagnostic error codes and levels.
    /// </summary>

    public class LCDDisplay : TpsControl
    {
        /// <summary>
        /// Each mode string has six characters so it fills every digit position, and characters
        /// with no glyph, such as the space, stay blank.
        /// </summary>
        private const string ModeNone    = "AC 500";
        private const string ModeRun     = " run  ";
        private const string ModeStop    = " StoP ";
        /// <summary>
        /// The type is written without padding and the code is padded to at least three digits, so
        /// type 2 and code 7 give "E2 007". Longer numbers push characters past the sixth position,
        /// and those characters are not shown.
        /// </summary>
        private const string DiagError   = "E{0:D} {1:D3}";
        private const string DiagLevel   = "d{0:D} {1:D3}";

        /// <summary>
        /// Each cell is 15 by 29 pixels with 3 pixels between cells, so digit i starts at x = 18 *
        /// i, and the sixth digit spans x 90 to 105.
        /// </summary>
        private const int ImageWidth  = 15;
        private const int ImageHeight = 29;
        private const int ImageSpace  = 3;

        /// <summary>
        /// One bitmap per segment; InitializeImages fills all seven slots.
        /// </summary>
        private const int MaxImages = 7;
        private const int MaxDigits = 6;

        /// <summary>
        /// Create an instance of <see cref="LCDDisplay"/>.
        /// </summary>

        public LCDDisplay()
        {
            _images     = new LCDImage[MaxImages];
            _digits     = new LCDLines[MaxDigits];
            _value      = string.Empty;

            _attributes = new ImageAttributes();
            // Pixels of exactly the display color become transparent when a segment bitmap is
            // drawn with these attributes.
            _attributes.SetColorKey(PanelColors.Display, PanelColors.Display);

            _brush      = new SolidBrush(PanelColors.Display);

            // This must run after _images is allocated, because it writes into that array.
            InitializeImages();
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
                    if (_images != null)
                    {
                        foreach (LCDImage image in _images)
                        {
                            image.Dispose();
                        }
                        // Clearing the array reference stops the bitmaps from being disposed a
                        // second time on a later call.
                        _images = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get or set the text shown on the display.
        /// </summary>
        /// <remarks>
        /// The display shows the first six characters of the value.
        /// </remarks>

        public string Value
        {
            get { return _value; }
            set
            {
                // Strings compare by value, so setting the same text again skips the recompute and
                // the repaint.
                if (_value != value)
                {
                    if (value != null)
                    {
                        for (int i = 0; i < MaxDigits; i++)
                        {
                            // Positions past the end of the text become blank, and characters
                            // after the sixth are ignored. For example, "run" fills digits 0 to 2
                            // and leaves 3 to 5 empty.
                            _digits[i] = i < value.Length ? ResolveLines(value[i]) : LCDLines.None;
                        }
                    }
                    else
                    {
                        // A null value blanks every digit, and the getter then returns null.
                        for (int i = 0; i < MaxDigits; i++)
                        {
                            _digits[i] = LCDLines.None;
                        }
                    }
                    _value = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Show the current run mode of the controller.
        /// </summary>

        public void ShowRunMode(RunMode mode)
        {
            switch (mode)
            {
                case RunMode.Running:
                    Value = ModeRun;
                    break;
                case RunMode.Stopped:
                    Value = ModeStop;
                    break;
                // Any mode other than Running or Stopped shows the default text.
                default:
                    Value = ModeNone;
                    break;
            }
        }

        /// <summary>
        /// Show a diagnostic error created by RAPID.
        /// </summary>

        public void ShowDiagError(uint type, uint code)
        {
            Value = string.Format(DiagError, type, code);
        }

        /// <summary>
        /// Show a diagnostic error level created by RAPID.
        /// </summary>

        public void ShowDiagLevel(uint level, uint code)
        {
            Value = string.Format(DiagLevel, level, code);
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            // Filling the whole client area first erases the segments of any previous text.
            args.Graphics.FillRectangle(_brush, ClientRectangle);

            for (int i = 0; i < MaxDigits; i++)
            {
                // Blank positions skip the segment loop entirely.
                if (_digits[i] != LCDLines.None)
                {
                    foreach (LCDImage image in _images)
                    {
                        // A segment is drawn when its flag is in the digit's set, so '8', which
                        // resolves to All, draws all seven bitmaps.
                        if ((image.Lines & _digits[i]) != 0)
                        {
                            // The top-left 15 by 29 pixels of the bitmap are copied into a cell of
                            // the same size, so no scaling happens.
                            args.Graphics.DrawImage(
                                image.Image,
                                new Rectangle(
                                (ImageWidth + ImageSpace) * i,
                                0,
                                ImageWidth,
                                ImageHeight),
                                0,
                                0,
                                ImageWidth,
                                ImageHeight,
                                GraphicsUnit.Pixel,
                                _attributes);
                        }
                    }
                }
            }
            base.OnPaint(args);
        }

        private void InitializeImages()
        {
            _images[0] = new LCDImage(LCDLines.Lower,      Images.DigitLower);
            _images[1] = new LCDImage(LCDLines.LowerLeft,  Images.DigitLowerLeft);
            _images[2] = new LCDImage(LCDLines.LowerRight, Images.DigitLowerRight);
            _images[3] = new LCDImage(LCDLines.Center,     Images.DigitCenter);
            _images[4] = new LCDImage(LCDLines.UpperLeft,  Images.DigitUpperLeft);
            _images[5] = new LCDImage(LCDLines.UpperRight, Images.DigitUpperRight);
            _images[6] = new LCDImage(LCDLines.Upper,      Images.DigitUpper);
        }

        /// <summary>
        /// Matching is case-sensitive, so 'd' has a glyph but 'D' does not. Any unmatched character
        /// returns None and shows as a blank. 'S' and '5' produce the same segment set.
        /// </summary>
        private LCDLines ResolveLines(char value)
        {
            switch (value)
            {
                case '0':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.LowerRight |
                           LCDLines.UpperLeft | LCDLines.UpperRight | LCDLines.Upper;
                case '1':
                    return LCDLines.LowerRight | LCDLines.UpperRight;
                case '2':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.Center | LCDLines.UpperRight | LCDLines.Upper;
                case '3':
                    return LCDLines.Lower | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperRight | LCDLines.Upper;
                case '4':
                    return LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.UpperRight;
                case '5':
                    return LCDLines.Lower | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.Upper;
                case '6':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.Upper;
                case '7':
                    return LCDLines.LowerRight | LCDLines.UpperRight | LCDLines.Upper;
                case '8':
                    return LCDLines.All;
                case '9':
                    return LCDLines.Lower | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.UpperRight | LCDLines.Upper;
                case 'd':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperRight;
                case 'n':
                    return LCDLines.LowerLeft | LCDLines.LowerRight | LCDLines.Center;
                case 'o':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.LowerRight | LCDLines.Center;
                case 'r':
                    return LCDLines.LowerLeft | LCDLines.Center;
                case 'u':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.LowerRight;
                case 't':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.Center | LCDLines.UpperLeft;
                case 'P':
                    return LCDLines.LowerLeft | LCDLines.Center | LCDLines.UpperLeft | LCDLines.UpperRight | LCDLines.Upper;
                case 'A':
                    return LCDLines.LowerLeft | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.UpperRight | LCDLines.Upper;
                case 'C':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.UpperLeft | LCDLines.Upper;
                case 'E':
                    return LCDLines.Lower | LCDLines.LowerLeft | LCDLines.Center | LCDLines.UpperLeft | LCDLines.Upper;
                case 'S':
                    return LCDLines.Lower | LCDLines.LowerRight | LCDLines.Center | LCDLines.UpperLeft | LCDLines.Upper;
                default:
                    return LCDLines.None;
            }
        }

        private ImageAttributes _attributes;
        private SolidBrush _brush;
        private LCDImage[] _images;
        private LCDLines[] _digits;
        private string _value;
    }

    /// <summary>
    /// Owns its bitmap: Dispose releases it once and sets it to null, so later Dispose calls do
    /// nothing.
    /// </summary>
    internal class LCDImage : IDisposable
    {
        public LCDImage(LCDLines lines, Image image)
        {
            _lines = lines;
            _image = image;
        }

        public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }

        public LCDLines Lines
        {
            get { return _lines; }
        }

        public Image Image
        {
            get { return _image; }
        }

        private LCDLines _lines;
        private Image _image;
    }
}
