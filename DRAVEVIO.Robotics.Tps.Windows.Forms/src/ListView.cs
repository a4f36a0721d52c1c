using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Sort order of a list view; NONE is None.
	/// </summary>
	public enum SortOrder
	{
		None = 0,
		NONE = None,
		Ascending = 1,
		Descending = 2
	}

	/// <summary>
	/// A column of a list view in Details view.
	/// </summary>
	public class ColumnHeader : Component
	{
		private string _text = string.Empty;
		private int _width = 60;
		private HorizontalAlignment _textAlign = HorizontalAlignment.Left;

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public HorizontalAlignment TextAlign
		{
			get { return _textAlign; }
			set { _textAlign = value; }
		}
	}

	/// <summary>
	/// A further column's text of a list view item.
	/// </summary>
	public class ListViewSubItem
	{
		private string _text = string.Empty;
		internal ListViewItem Item;

		public ListViewSubItem()
		{
		}

		public ListViewSubItem(string text)
		{
			_text = text;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value == null ? string.Empty : value; if(Item != null) Item.Invalidate(); }
		}
	}

	/// <summary>
	/// The column texts of an item: index 0 is the item's own text.
	/// </summary>
	public class ListViewSubItemCollection : CollectionBase
	{
		private ListViewItem _item;

		internal ListViewSubItemCollection(ListViewItem item)
		{
			_item = item;
		}

		public ListViewSubItem this[int index]
		{
			get { return (ListViewSubItem)List[index]; }
		}

		public ListViewSubItem Add(string text)
		{
			return Add(new ListViewSubItem(text));
		}

		public ListViewSubItem Add(ListViewSubItem item)
		{
			item.Item = _item;
			List.Add(item);
			return item;
		}
	}

	/// <summary>
	/// A row of a list view.
	/// </summary>
	public class ListViewItem : IDisposable
	{
		private ListViewSubItemCollection _subItems;
		private object _tag;
		private int _imageIndex = -1;
		private bool _enabled = true;
		private string _itemName;
		internal ListView Owner;

		public ListViewItem() : this(string.Empty)
		{
		}

		public ListViewItem(string text)
		{
			_subItems = new ListViewSubItemCollection(this);
			_subItems.Add(text);
		}

		/// <summary>
		/// The text of the first column.
		/// </summary>
		public string Text
		{
			get { return _subItems[0].Text; }
			set { _subItems[0].Text = value; }
		}

		/// <summary>
		/// A name kept with the item beside its shown text.
		/// </summary>
		public string ItemName
		{
			get { return _itemName; }
			set { _itemName = value; }
		}

		public ListViewSubItemCollection SubItems
		{
			get { return _subItems; }
		}

		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public int ImageIndex
		{
			get { return _imageIndex; }
			set { _imageIndex = value; Invalidate(); }
		}

		/// <summary>
		/// A disabled item is drawn grey and cannot be selected.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; Invalidate(); }
		}

		/// <summary>
		/// The position in its list view, -1 when in none.
		/// </summary>
		public int Index
		{
			get { return Owner == null ? -1 : Owner.Items.IndexOf(this); }
		}

		/// <summary>
		/// Whether the item is its list view's selected item.
		/// </summary>
		public bool Selected
		{
			get { return Owner != null && Owner.SelectedItem == this; }
			set
			{
				if(Owner == null)
				{
					return;
				}
				if(value)
				{
					Owner.SelectedIndex = Index;
				}
				else if(Owner.SelectedItem == this)
				{
					Owner.SelectedIndex = -1;
				}
			}
		}

		/// <summary>
		/// The row's rectangle in its list view's client area.
		/// </summary>
		public Rectangle Bounds
		{
			get { return Owner == null ? Rectangle.Empty : Owner.GetItemRect(Index); }
		}

		internal void Invalidate()
		{
			if(Owner != null)
			{
				Owner.Invalidate();
			}
		}

		public virtual void Dispose()
		{
			if(Owner != null)
			{
				Owner.Items.Remove(this);
			}
		}
	}

	/// <summary>
	/// The items of a list view.
	/// </summary>
	public class ListViewItemCollection : CollectionBase
	{
		private ListView _owner;

		internal ListViewItemCollection(ListView owner)
		{
			_owner = owner;
		}

		public ListViewItem this[int index]
		{
			get { return (ListViewItem)List[index]; }
		}

		/// <summary>
		/// Adds item at the end and returns its index.
		/// </summary>
		public int Add(ListViewItem item)
		{
			return List.Add(item);
		}

		public void Insert(int index, ListViewItem item)
		{
			List.Insert(index, item);
		}

		public void Remove(ListViewItem item)
		{
			// As in Windows Forms, an item not in the list is no error.
			if (List.Contains(item))
				List.Remove(item);
		}

		public int IndexOf(ListViewItem item)
		{
			return List.IndexOf(item);
		}

		public bool Contains(ListViewItem item)
		{
			return List.Contains(item);
		}

		internal void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((ListViewItem)value).Owner = _owner;
			_owner.OnItemsChanged(index, true);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((ListViewItem)value).Owner = null;
			_owner.OnItemsChanged(index, false);
		}

		protected override void OnClear()
		{
			foreach(ListViewItem item in InnerList)
			{
				item.Owner = null;
			}
		}

		protected override void OnClearComplete()
		{
			_owner.OnItemsChanged(-1, false);
		}
	}

	/// <summary>
	/// The columns of a list view.
	/// </summary>
	public class ColumnHeaderCollection : CollectionBase
	{
		private ListView _owner;

		internal ColumnHeaderCollection(ListView owner)
		{
			_owner = owner;
		}

		public ColumnHeader this[int index]
		{
			get { return (ColumnHeader)List[index]; }
		}

		public int Add(ColumnHeader column)
		{
			return List.Add(column);
		}

		public ColumnHeader Add(string text, int width, HorizontalAlignment textAlign)
		{
			ColumnHeader column = new ColumnHeader();
			column.Text = text;
			column.Width = width;
			column.TextAlign = textAlign;
			List.Add(column);
			return column;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			_owner.Invalidate();
		}
	}

	/// <summary>
	/// The pendant's list: rows of ItemHeigth pixels under a header of HeaderRowHeight, one selected
	/// row, scroll buttons at the right when the rows overflow. A tap on a row selects it; released
	/// within a second it raises ItemActivate, held longer TapAndHold.
	/// </summary>
	public class ListView : TpsControl
	{
		private const int ScrollButtonWidth = 40;
		private const int DefaultItemHeight = 32;
		// With the 1 pixel border a list of n rows is n * 32 + 28 pixels high.
		private const int HeaderRowHeight = 26;
		private const int HoldTime = 1000;

		private ListViewItemCollection _items;
		private ColumnHeaderCollection _columns;
		private int _itemHeight = DefaultItemHeight;
		private int _selectedIndex = -1;
		private int _topIndex;
		private bool _showSelection = true;
		private bool _selectionOverScrollButtons;
		private bool _showNumberOfItems;
		private bool _multiSelect;
		private bool _checkBoxes;
		private bool _scrollable = true;
		private bool _zoomable = true;
		private int _borderSize = 1;
		private View _view = View.Details;
		private SortOrder _sorting = SortOrder.None;
		private IComparer _sorter;
		private ColumnHeaderStyle _headerStyle = ColumnHeaderStyle.Nonclickable;
		private ImageList _smallImageList;
		private ImageList _largeImageList;
		private ImageList _subItemsImageList;
		private bool _pressed;
		private int _pressTime;
		private Image _imgScrollUp;
		private Image _imgScrollDown;

		/// <summary>
		/// Raised when a row is tapped and released within a second.
		/// </summary>
		public event EventHandler ItemActivate;

		/// <summary>
		/// Raised when the selection changes.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Raised when a row is released after being held down for a second.
		/// </summary>
		public event EventHandler TapAndHold;

		public ListView()
		{
			_items = new ListViewItemCollection(this);
			_columns = new ColumnHeaderCollection(this);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = Color.White;
			Font = TpsFont.Font10b;
			TpsResourceManager rm = new TpsResourceManager();
			_imgScrollUp = rm.GetImage("TpsRapidEditorScrollUp.bmp");
			_imgScrollDown = rm.GetImage("TpsRapidEditorScrollDown.bmp");
		}

		public ListViewItemCollection Items { get { return _items; } }
		public ColumnHeaderCollection Columns { get { return _columns; } }

		/// <summary>
		/// The height of a row; -1 sets the default height.
		/// </summary>
		public int ItemHeigth
		{
			get { return _itemHeight; }
			set { _itemHeight = value < 0 ? DefaultItemHeight : Math.Max(1, value); Invalidate(); }
		}

		public View View { get { return _view; } set { _view = value; Invalidate(); } }
		public bool ShowSelection { get { return _showSelection; } set { _showSelection = value; Invalidate(); } }
		/// <summary>
		/// Stored for the callers that set it. Rows stop short of the scroll buttons, so a tap on a drawn
		/// button scrolls either way.
		/// </summary>
		public bool SelectionEnabledOverScrollbuttons { get { return _selectionOverScrollButtons; } set { _selectionOverScrollButtons = value; } }
		/// <summary>
		/// Shows "first-last of count" at the bottom right when the rows overflow.
		/// </summary>
		public bool ShowNumberOfItems { get { return _showNumberOfItems; } set { _showNumberOfItems = value; Invalidate(); } }
		public bool MultiSelect { get { return _multiSelect; } set { _multiSelect = value; } }
		public bool CheckBoxes { get { return _checkBoxes; } set { _checkBoxes = value; } }
		public bool Scrollable { get { return _scrollable; } set { _scrollable = value; Invalidate(); } }
		public bool Zoomable { get { return _zoomable; } set { _zoomable = value; } }
		public int BorderSize { get { return _borderSize; } set { _borderSize = value; Invalidate(); } }
		public ColumnHeaderStyle HeaderStyle { get { return _headerStyle; } set { _headerStyle = value; Invalidate(); } }
		public ImageList SmallImageList { get { return _smallImageList; } set { _smallImageList = value; Invalidate(); } }
		public ImageList LargeImageList { get { return _largeImageList; } set { _largeImageList = value; Invalidate(); } }
		public ImageList SubItemsImageList { get { return _subItemsImageList; } set { _subItemsImageList = value; Invalidate(); } }

		/// <summary>
		/// Sorts the items by text whenever set to Ascending or Descending.
		/// </summary>
		public SortOrder Sorting
		{
			get { return _sorting; }
			set { _sorting = value; Sort(); }
		}

		/// <summary>
		/// Compares items for Sort; null compares their texts.
		/// </summary>
		public IComparer ListViewItemSorter
		{
			get { return _sorter; }
			set { _sorter = value; }
		}

		/// <summary>
		/// Sorts the items by ListViewItemSorter, else by text in the Sorting order. The selected item
		/// stays selected.
		/// </summary>
		public void Sort()
		{
			if(_sorter == null && _sorting == SortOrder.None)
			{
				return;
			}
			ListViewItem selected = SelectedItem;
			_items.Sort(_sorter != null ? _sorter : new TextComparer(_sorting == SortOrder.Descending));
			_selectedIndex = selected == null ? -1 : _items.IndexOf(selected);
			Invalidate();
		}

		private class TextComparer : IComparer
		{
			private bool _descending;

			public TextComparer(bool descending)
			{
				_descending = descending;
			}

			public int Compare(object x, object y)
			{
				int c = string.Compare(((ListViewItem)x).Text, ((ListViewItem)y).Text, StringComparison.CurrentCulture);
				return _descending ? -c : c;
			}
		}

		/// <summary>
		/// The index of the selected item, -1 for none; an index outside the items selects none. A
		/// disabled item cannot be selected.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if(value < -1 || value >= _items.Count)
				{
					value = -1;
				}
				if(value >= 0 && !_items[value].Enabled)
				{
					return;
				}
				if(value != _selectedIndex)
				{
					_selectedIndex = value;
					if(value >= 0)
					{
						EnsureVisible(value);
					}
					Invalidate();
					if(SelectedIndexChanged != null)
					{
						SelectedIndexChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// The selected item, null for none.
		/// </summary>
		public ListViewItem SelectedItem
		{
			get { return _selectedIndex < 0 ? null : _items[_selectedIndex]; }
			set { SelectedIndex = value == null ? -1 : _items.IndexOf(value); }
		}

		/// <summary>
		/// The first row shown.
		/// </summary>
		public ListViewItem TopItem
		{
			get { return _topIndex < _items.Count ? _items[_topIndex] : null; }
		}

		/// <summary>
		/// The index of the first row shown.
		/// </summary>
		public int CurrentScrollIndex
		{
			get { return _topIndex; }
		}

		/// <summary>
		/// Scrolls rows rows down, as far as the last row allows.
		/// </summary>
		public void ScrollDown(int rows)
		{
			_topIndex = Math.Max(0, Math.Min(_topIndex + rows, _items.Count - VisibleRows));
			Invalidate();
		}

		/// <summary>
		/// Scrolls rows rows up.
		/// </summary>
		public void ScrollUp(int rows)
		{
			_topIndex = Math.Max(0, _topIndex - rows);
			Invalidate();
		}

		/// <summary>
		/// Scrolls so that the row index is shown.
		/// </summary>
		public void EnsureVisible(int index)
		{
			if(index < _topIndex)
			{
				_topIndex = index;
			}
			else if(index >= _topIndex + VisibleRows)
			{
				_topIndex = Math.Max(0, index - VisibleRows + 1);
			}
			Invalidate();
		}

		private int HeaderHeight
		{
			get { return (_view == View.Details && _headerStyle != ColumnHeaderStyle.None && _columns.Count > 0) ? HeaderRowHeight : 0; }
		}

		/// <summary>
		/// The number of whole rows that fit.
		/// </summary>
		private int VisibleRows
		{
			get { return Math.Max(1, (Height - HeaderHeight - 2 * _borderSize) / _itemHeight); }
		}

		private bool Overflows
		{
			get { return _scrollable && _items.Count > VisibleRows; }
		}

		/// <summary>
		/// The rectangle of row index in the client area; empty when it is not shown.
		/// </summary>
		internal Rectangle GetItemRect(int index)
		{
			int row = index - _topIndex;
			if(index < 0 || row < 0 || row >= VisibleRows)
			{
				return Rectangle.Empty;
			}
			return new Rectangle(_borderSize, _borderSize + HeaderHeight + row * _itemHeight, RowWidth, _itemHeight);
		}

		private int RowWidth
		{
			get { return Width - 2 * _borderSize - (Overflows ? ScrollButtonWidth : 0); }
		}

		internal void OnItemsChanged(int index, bool inserted)
		{
			if(index < 0)
			{
				_selectedIndex = -1;
				_topIndex = 0;
			}
			else if(_selectedIndex >= 0)
			{
				if(inserted && index <= _selectedIndex)
				{
					_selectedIndex++;
				}
				else if(!inserted && index == _selectedIndex)
				{
					_selectedIndex = -1;
				}
				else if(!inserted && index < _selectedIndex)
				{
					_selectedIndex--;
				}
			}
			_topIndex = Math.Max(0, Math.Min(_topIndex, _items.Count - VisibleRows));
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(Overflows && e.X >= Width - _borderSize - ScrollButtonWidth)
			{
				int mid = HeaderHeight + (Height - HeaderHeight) / 2;
				if(e.Y < mid) ScrollUp(VisibleRows); else ScrollDown(VisibleRows);
				return;
			}
			int index = IndexAt(e.Y);
			if(index >= 0 && _items[index].Enabled)
			{
				SelectedIndex = index;
				_pressed = true;
				_pressTime = Environment.TickCount;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if(_pressed)
			{
				_pressed = false;
				int index = IndexAt(e.Y);
				EventHandler handler = Environment.TickCount - _pressTime < HoldTime ? ItemActivate : TapAndHold;
				if(index >= 0 && index == _selectedIndex && handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}

		private int IndexAt(int y)
		{
			int y0 = y - _borderSize - HeaderHeight;
			if(y0 < 0)
			{
				return -1;
			}
			int index = _topIndex + y0 / _itemHeight;
			return (y0 / _itemHeight < VisibleRows && index < _items.Count) ? index : -1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			int top = _borderSize;
			int width = RowWidth;
			if(HeaderHeight > 0)
			{
				using(SolidBrush b = new SolidBrush(Color.FromArgb(220, 224, 232)))
				{
					g.FillRectangle(b, _borderSize, top, width, HeaderHeight);
				}
				DrawColumns(g, null, new Rectangle(_borderSize, top, width, HeaderHeight), ForeColor);
				top += HeaderHeight;
			}
			ImageList images = _view == View.LargeIcon ? _largeImageList : _smallImageList;
			for(int i = _topIndex; i < _items.Count && i < _topIndex + VisibleRows; i++)
			{
				ListViewItem item = _items[i];
				Rectangle rc = new Rectangle(_borderSize, top + (i - _topIndex) * _itemHeight, width, _itemHeight);
				Color fore = item.Enabled ? ForeColor : SystemColors.GrayText;
				if(i == _selectedIndex && _showSelection)
				{
					g.FillRectangle(Brushes.Blue, rc);
					fore = Color.White;
				}
				int textLeft = rc.X + 4;
				if(images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count)
				{
					Image img = images.Images[item.ImageIndex];
					g.DrawImage(img, textLeft, rc.Y + (rc.Height - img.Height) / 2, img.Width, img.Height);
					textLeft += img.Width + 4;
				}
				DrawColumns(g, item, new Rectangle(textLeft, rc.Y, rc.Right - textLeft, rc.Height), fore);
				using(Pen p = new Pen(Color.LightGray))
				{
					g.DrawLine(p, rc.Left, rc.Bottom - 1, rc.Right, rc.Bottom - 1);
				}
			}
			if(Overflows)
			{
				int x = Width - _borderSize - ScrollButtonWidth;
				int mid = top + (Height - top) / 2;
				DrawScrollButton(g, _imgScrollUp, new Rectangle(x, top, ScrollButtonWidth, mid - top), _topIndex > 0);
				DrawScrollButton(g, _imgScrollDown, new Rectangle(x, mid, ScrollButtonWidth, Height - _borderSize - mid), _topIndex + VisibleRows < _items.Count);
				if(_showNumberOfItems)
				{
					string count = string.Format("{0}-{1} / {2}", _topIndex + 1, Math.Min(_items.Count, _topIndex + VisibleRows), _items.Count);
					TextRenderer.DrawText(g, count, TpsFont.Font8b, new Rectangle(x, Height - 20, ScrollButtonWidth, 18), ForeColor, TextFormatFlags.HorizontalCenter);
				}
			}
			if(_borderSize > 0)
			{
				using(Pen p = new Pen(Color.Black, _borderSize))
				{
					g.DrawRectangle(p, _borderSize / 2, _borderSize / 2, Width - _borderSize, Height - _borderSize);
				}
			}
		}

		private void DrawColumns(Graphics g, ListViewItem item, Rectangle rc, Color fore)
		{
			if(_view != View.Details || _columns.Count == 0)
			{
				TextRenderer.DrawText(g, item == null ? string.Empty : item.Text, Font, rc, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				return;
			}
			int left = rc.X;
			for(int c = 0; c < _columns.Count; c++)
			{
				ColumnHeader column = _columns[c];
				int w = c == 0 ? column.Width - (rc.X - _borderSize) : column.Width;
				string text = item == null ? column.Text : (c < item.SubItems.Count ? item.SubItems[c].Text : string.Empty);
				TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
				if(column.TextAlign == HorizontalAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
				if(column.TextAlign == HorizontalAlignment.Right) flags |= TextFormatFlags.Right;
				TextRenderer.DrawText(g, text, Font, new Rectangle(left, rc.Y, Math.Max(0, Math.Min(w, rc.Right - left)), rc.Height), fore, flags);
				left += w;
			}
		}

		private void DrawScrollButton(Graphics g, Image img, Rectangle rc, bool enabled)
		{
			ControlPaint.DrawButton(g, rc, enabled ? ButtonState.Normal : ButtonState.Inactive);
			if(img != null && enabled)
			{
				g.DrawImage(img, rc.X + (rc.Width - img.Width) / 2, rc.Y + (rc.Height - img.Height) / 2, img.Width, img.Height);
			}
		}
	}
}
