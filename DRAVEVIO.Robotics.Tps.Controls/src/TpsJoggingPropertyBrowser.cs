/*
 * Lays out a row-wrapping panel of picture buttons that toggle when pressed. The browser owns a
 * collection whose Add, Insert and indexer also put each item into the browser's Controls and call
 * Arrange. Arrange sizes and places every item from its image and text, then centres the rows
 * vertically. Each item reads its parent browser's colours and SelectionVisible when it paints,
 * and calls Arrange again when its text changes, because the text can change its width.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The handler of an item's press.
	/// </summary>
	public delegate void TpsJoggingPropertyBrowserEventHandler(object sender, TpsJoggingPropertyBrowserEventArgs e);

	/// <summary>
	/// The press of a property browser item.
	/// </summary>
	public class TpsJoggingPropertyBrowserEventArgs : EventArgs
	{
	}

	/// <summary>
	/// One picture button of a TpsJoggingPropertyBrowser: image, or imageSelected while selected, with
	/// its text below. A press toggles Selected and Pressed and raises TpsJoggingPropertyBrowserItemPressed.
	/// </summary>
	public class TpsJoggingPropertyBrowserItem : TpsControl
	{
		private Image _image;
		private Image _imageSelected;
		private bool _selected;
		private bool _pressed;
		private string _itemText = string.Empty;

		public event TpsJoggingPropertyBrowserEventHandler TpsJoggingPropertyBrowserItemPressed;

		public TpsJoggingPropertyBrowserItem()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			Font = TpsFont.Font10b;
		}

		public Image image
		{
			get { return _image; }
			set { _image = value; Invalidate(); }
		}

		public Image imageSelected
		{
			get { return _imageSelected; }
			set { _imageSelected = value; Invalidate(); }
		}

		public string ItemText
		{
			get { return _itemText; }
			set
			{
				_itemText = value;
				// Arrange runs only when the item already sits in a browser; otherwise only the
				// item itself is repainted.
				TpsJoggingPropertyBrowser browser = Parent as TpsJoggingPropertyBrowser;
				if (browser != null)
				{
					browser.Arrange();
				}
				Invalidate();
			}
		}

		public bool Selected
		{
			get { return _selected; }
			set { _selected = value; Invalidate(); }
		}

		public bool Pressed
		{
			get { return _pressed; }
			set { _pressed = value; Invalidate(); }
		}

		protected override void OnClick(EventArgs e)
		{
			try
			{
				base.OnClick(e);
				// Pressed mirrors Selected, so a second press clears both. An exception from a
				// handler goes to ExceptionHelp.HandleException and does not leave OnClick.
				Selected = !Selected;
				Pressed = Selected;
				if (TpsJoggingPropertyBrowserItemPressed != null)
				{
					TpsJoggingPropertyBrowserItemPressed(this, new TpsJoggingPropertyBrowserEventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnClick", ex);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			TpsJoggingPropertyBrowser browser = Parent as TpsJoggingPropertyBrowser;
			// A disabled item inside a browser takes the browser's DisabledColor, unless it is
			// selected; a selected item keeps the normal background and text colour even when
			// disabled.
			Color back = !Enabled && !_selected && browser != null ? browser.DisabledColor : BackColor;
			e.Graphics.Clear(back);
			Image img = _selected && _imageSelected != null ? _imageSelected : _image;
			int imgHeight = 0;
			if (img != null)
			{
				// The image height is capped so that two text lines still fit: with Height 100 and
				// Font.Height 16 it is at most 68. The image keeps its width and is centred
				// horizontally, 2 pixels from the top.
				imgHeight = Math.Min(img.Height, Height - 2 * Font.Height);
				e.Graphics.DrawImage(img, (Width - img.Width) / 2, 2, img.Width, imgHeight);
			}
			using (StringFormat sf = new StringFormat())
			using (Brush brush = new SolidBrush(Enabled || _selected ? ForeColor : Color.Gray))
			{
				sf.Alignment = StringAlignment.Center;
				// The text starts 4 pixels below the drawn image height, or at 4 when there is no
				// image, and fills the rest of the item.
				e.Graphics.DrawString(_itemText, Font, brush, new RectangleF(0, imgHeight + 4, Width, Height - imgHeight - 4), sf);
			}
			if (_selected && browser != null && browser.SelectionVisible)
			{
				using (Pen pen = new Pen(browser.SelectionColor, 2))
				{
					e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
				}
			}
		}
	}

	/// <summary>
	/// The items of a TpsJoggingPropertyBrowser, in their order on screen.
	/// </summary>
	public class TpsJoggingPropertyBrowserItemCollection
	{
		private ArrayList _items = new ArrayList();
		private TpsJoggingPropertyBrowser _owner;

		internal TpsJoggingPropertyBrowserItemCollection(TpsJoggingPropertyBrowser owner)
		{
			_owner = owner;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public TpsJoggingPropertyBrowserItem this[int index]
		{
			get { return (TpsJoggingPropertyBrowserItem)_items[index]; }
			set
			{
				// The old control is removed from the owner before the new one is stored and
				// added, so it does not stay on screen.
				_owner.Controls.Remove((Control)_items[index]);
				_items[index] = value;
				_owner.Controls.Add(value);
				_owner.Arrange();
			}
		}

		public void Add(TpsJoggingPropertyBrowserItem item)
		{
			Insert(_items.Count, item);
		}

		public void Insert(int index, TpsJoggingPropertyBrowserItem item)
		{
			// An index past the end is clamped to append; a negative index still reaches
			// ArrayList.Insert, which throws.
			_items.Insert(Math.Min(index, _items.Count), item);
			_owner.Controls.Add(item);
			_owner.Arrange();
		}
	}

	/// <summary>
	/// A framed area that lays its picture-button items out in rows, OffsetX/OffsetY from its corner and
	/// ItemPaddingX apart.
	/// </summary>
	public class TpsJoggingPropertyBrowser : TpsControl
	{
		private TpsJoggingPropertyBrowserItemCollection _items;
		private Color _borderColor = Color.Black;
		private Color _disabledColor = Color.White;
		private Color _selectionColor = Color.Blue;
		private bool _selectionVisible = true;
		private int _itemPaddingX = 50;
		private int _offsetX = 50;
		private int _offsetY;

		public TpsJoggingPropertyBrowser()
		{
			_items = new TpsJoggingPropertyBrowserItemCollection(this);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public TpsJoggingPropertyBrowserItemCollection TpsJoggingPropertyBrowserItems
		{
			get { return _items; }
		}

		public Color BorderColor { get { return _borderColor; } set { _borderColor = value; Invalidate(); } }
		public Color DisabledColor { get { return _disabledColor; } set { _disabledColor = value; Invalidate(); } }
		public Color SelectionColor { get { return _selectionColor; } set { _selectionColor = value; Invalidate(); } }
		public bool SelectionVisible { get { return _selectionVisible; } set { _selectionVisible = value; Invalidate(); } }
		public int ItemPaddingX { get { return _itemPaddingX; } set { _itemPaddingX = value; Arrange(); } }
		public int OffsetX { get { return _offsetX; } set { _offsetX = value; Arrange(); } }
		public int OffsetY { get { return _offsetY; } set { _offsetY = value; Arrange(); } }

		/// <summary>
		/// Places the items: each as wide as its image or its text (at least 64) and as high as the image
		/// with two text lines; a row that would pass the right edge continues below. The rows are centred
		/// in the height left below OffsetY.
		/// </summary>
		internal void Arrange()
		{
			// Arrange can be reached before the constructor has assigned _items; it then does
			// nothing.
			if (_items == null)
			{
				return;
			}
			// Layout starts 8 pixels below OffsetY; rowHeight tracks the tallest item of the
			// current row.
			int x = _offsetX, y = _offsetY + 8, rowHeight = 0;
			for (int i = 0; i < _items.Count; i++)
			{
				TpsJoggingPropertyBrowserItem item = _items[i];
				// An item without an image is measured as if its image were 64 by 64.
				Size img = item.image != null ? item.image.Size : new Size(64, 64);
				int textWidth = 0;
				foreach (string line in item.ItemText.Split('\n'))
				{
					// Each line is measured separately, so the widest line plus 8 sets the text
					// width.
					textWidth = Math.Max(textWidth, TextRenderer.MeasureText(line, item.Font).Width + 8);
				}
				// For a 48 by 48 image, a widest line of 100 and Font.Height 16, the size is 100
				// by 88 (48 + 32 + 8).
				Size size = new Size(Math.Max(64, Math.Max(img.Width + 8, textWidth)), img.Height + 2 * item.Font.Height + 8);
				// A wrap happens only after the first item of a row. An item wider than the
				// control therefore still gets a row of its own, starting at OffsetX.
				if (x > _offsetX && x + size.Width > Width)
				{
					x = _offsetX;
					y += rowHeight + 8;
					rowHeight = 0;
				}
				item.Bounds = new Rectangle(new Point(x, y), size);
				item.BackColor = BackColor;
				x += size.Width + _itemPaddingX;
				rowHeight = Math.Max(rowHeight, size.Height);
			}
			// Here y is the top of the last row. With Height 300, y 8 and rowHeight 88, the shift
			// is 102. When the rows overflow, the shift is clamped to 0.
			int shift = Math.Max(0, (Height - y - rowHeight) / 2);
			for (int i = 0; i < _items.Count; i++)
			{
				// The shift is known only after the last row is placed, so it is applied in a
				// second pass.
				_items[i].Top += shift;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Wrapping depends on Width, so every resize lays the items out again.
			Arrange();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, _borderColor, ButtonBorderStyle.Solid);
		}
	}
}
