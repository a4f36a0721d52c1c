using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

// The GTPU forms DLL shows these menus on its dialogs' command bars.
[assembly: InternalsVisibleTo("DRAVEVIO.Robotics.GTPU.Windows.Forms")]

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// The menu items of a menu or of a menu item, in order.
	/// </summary>
	public class MenuItemCollection : CollectionBase
	{
		private object _owner;

		internal MenuItemCollection(object owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Raised when an item is added or removed.
		/// </summary>
		internal event EventHandler Changed;

		public MenuItem this[int index]
		{
			get { return (MenuItem)List[index]; }
		}

		public int Add(MenuItem item)
		{
			return List.Add(item);
		}

		public void Remove(MenuItem item)
		{
			List.Remove(item);
		}

		public int IndexOf(MenuItem item)
		{
			return List.IndexOf(item);
		}

		internal bool Contains(MenuItem item)
		{
			return List.Contains(item);
		}

		internal void Insert(int index, MenuItem item)
		{
			List.Insert(index, item);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			MenuItem item = (MenuItem)value;
			item.Owner = _owner;
			// An item given an index before it was added takes that place.
			int wanted = Math.Min(item.WantedIndex, InnerList.Count - 1);
			if(wanted >= 0 && wanted != index)
			{
				InnerList.RemoveAt(index);
				InnerList.Insert(wanted, item);
			}
			OnChanged();
		}

		internal void Move(MenuItem item, int index)
		{
			InnerList.Remove(item);
			InnerList.Insert(Math.Max(0, Math.Min(index, InnerList.Count)), item);
			OnChanged();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((MenuItem)value).Owner = null;
			OnChanged();
		}

		protected override void OnClearComplete()
		{
			OnChanged();
		}

		internal void OnChanged()
		{
			if(Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The command menu along the bottom of a pendant dialog.
	/// </summary>
	public class MainMenu : Component
	{
		private MenuItemCollection _items;

		public MainMenu()
		{
			_items = new MenuItemCollection(this);
		}

		/// <summary>
		/// The commands, left to right.
		/// </summary>
		public MenuItemCollection MenuItems
		{
			get { return _items; }
		}
	}

	/// <summary>
	/// A command of a menu or command bar. With items of its own it opens them as a popup menu when
	/// pressed; a toggle item stays pressed until pressed again.
	/// </summary>
	public class MenuItem : Component
	{
		private string _text = string.Empty;
		private bool _enabled = true;
		private bool _checked;
		private bool _dockToRight;
		private bool _toggle;
		private bool _pressed;
		private int _width;
		private Image _image;
		private Image _imageSelected;
		private MenuItemCollection _items;
		private bool _visible = true;
		internal int WantedIndex = -1;
		internal object Owner;

		/// <summary>
		/// Raised when the item is pressed.
		/// </summary>
		public event EventHandler Click;

		/// <summary>
		/// Raised before the item's own items are shown.
		/// </summary>
		public event EventHandler PopUp;

		public MenuItem()
		{
			_items = new MenuItemCollection(this);
			_items.Changed += new EventHandler(OnItemsChanged);
		}

		public MenuItem(string text) : this()
		{
			_text = text;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; OnChanged(); }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; OnChanged(); }
		}

		public bool Checked
		{
			get { return _checked; }
			set { _checked = value; OnChanged(); }
		}

		/// <summary>
		/// Placed at the right end of the bar.
		/// </summary>
		public bool DockToRight
		{
			get { return _dockToRight; }
			set { _dockToRight = value; OnChanged(); }
		}

		/// <summary>
		/// Whether the item is shown on its bar.
		/// </summary>
		internal bool Visible
		{
			get { return _visible; }
			set { _visible = value; OnChanged(); }
		}

		/// <summary>
		/// A press toggles Pressed.
		/// </summary>
		public bool Toggle
		{
			get { return _toggle; }
			set { _toggle = value; }
		}

		/// <summary>
		/// Whether a toggle item is down.
		/// </summary>
		public bool Pressed
		{
			get { return _pressed; }
			set { _pressed = value; OnChanged(); }
		}

		/// <summary>
		/// The width on the bar; 0 shares the bar's width equally.
		/// </summary>
		public int Width
		{
			get { return _width; }
			set { _width = value; OnChanged(); }
		}

		public Image Image
		{
			get { return _image; }
			set { _image = value; OnChanged(); }
		}

		/// <summary>
		/// The image while the item is pressed.
		/// </summary>
		public Image ImageSelected
		{
			get { return _imageSelected; }
			set { _imageSelected = value; OnChanged(); }
		}

		/// <summary>
		/// The items opened by this item.
		/// </summary>
		public MenuItemCollection MenuItems
		{
			get { return _items; }
		}

		/// <summary>
		/// The position in the menu holding the item, -1 when it is in none. Set, it moves the item
		/// there, or places it there when it is added later.
		/// </summary>
		public int Index
		{
			get
			{
				MenuItemCollection owner = OwnerItems;
				return owner == null ? -1 : owner.IndexOf(this);
			}
			set
			{
				WantedIndex = value;
				MenuItemCollection owner = OwnerItems;
				if(owner != null)
				{
					owner.Move(this, value);
				}
			}
		}

		private MenuItemCollection OwnerItems
		{
			get
			{
				if(Owner is MainMenu) return ((MainMenu)Owner).MenuItems;
				if(Owner is MenuItem) return ((MenuItem)Owner).MenuItems;
				if(Owner is CommandBar) return ((CommandBar)Owner).MenuItems;
				return null;
			}
		}

		/// <summary>
		/// Presses the item: toggles it if it is a toggle item, then raises Click.
		/// </summary>
		public void PerformClick()
		{
			if(!_enabled)
			{
				return;
			}
			if(_toggle)
			{
				Pressed = !_pressed;
			}
			OnClick(EventArgs.Empty);
		}

		protected virtual void OnClick(EventArgs e)
		{
			if(Click != null)
			{
				Click(this, e);
			}
		}

		internal void OnPopUp()
		{
			if(PopUp != null)
			{
				PopUp(this, EventArgs.Empty);
			}
		}

		private void OnItemsChanged(object sender, EventArgs e)
		{
			OnChanged();
		}

		private void OnChanged()
		{
			MenuItemCollection owner = OwnerItems;
			if(owner != null)
			{
				owner.OnChanged();
			}
		}
	}

	/// <summary>
	/// A bar of command buttons, one per menu item; DockToRight items stand at the right end. An item
	/// with items of its own opens them as a popup menu above the bar. Without a visible item the bar is hidden.
	/// </summary>
	public class CommandBar : TpsControl
	{
		private MenuItemCollection _items;
		private MenuItemCollection _shown;

		public CommandBar()
		{
			_items = new MenuItemCollection(this);
			_shown = _items;
			_items.Changed += new EventHandler(OnItemsChanged);
			BackColor = Color.FromArgb(200, 205, 215);
			Font = TpsFont.Font10b;
		}

		public MenuItemCollection MenuItems
		{
			get { return _items; }
		}

		/// <summary>
		/// Shows the items of menu instead of its own, or its own again for null.
		/// </summary>
		public void Bind(MainMenu menu)
		{
			if(_shown != _items)
			{
				_shown.Changed -= new EventHandler(OnItemsChanged);
			}
			_shown = menu == null ? _items : menu.MenuItems;
			if(_shown != _items)
			{
				_shown.Changed += new EventHandler(OnItemsChanged);
			}
			OnItemsChanged(this, EventArgs.Empty);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			OnItemsChanged(this, EventArgs.Empty);
		}

		private void OnItemsChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			foreach(Control c in Controls)
			{
				c.Dispose();
			}
			Controls.Clear();
			int count = 0;
			foreach(MenuItem item in _shown)
			{
				if(item.Visible) count++;
			}
			Visible = count > 0;
			if(count > 0)
			{
				int share = Width / Math.Max(4, count);
				int left = 0;
				int right = Width;
				foreach(MenuItem item in _shown)
				{
					if(!item.Visible) continue;
					int w = item.Width > 0 ? item.Width : share;
					System.Windows.Forms.Button b = new System.Windows.Forms.Button();
					b.FlatStyle = FlatStyle.Flat;
					b.Font = Font;
					b.Text = item.Text;
					b.Enabled = item.Enabled;
					b.Image = (item.Pressed && item.ImageSelected != null) ? item.ImageSelected : item.Image;
					b.TextImageRelation = TextImageRelation.ImageBeforeText;
					b.BackColor = (item.Pressed || item.Checked) ? Color.FromArgb(150, 160, 180) : BackColor;
					b.Tag = item;
					b.Click += new EventHandler(OnButtonClick);
					if(item.DockToRight)
					{
						right -= w;
						b.Bounds = new Rectangle(right, 0, w, Height);
					}
					else
					{
						b.Bounds = new Rectangle(left, 0, w, Height);
						left += w;
					}
					Controls.Add(b);
				}
			}
			ResumeLayout();
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
			Control b = (Control)sender;
			MenuItem item = (MenuItem)b.Tag;
			if(item.MenuItems.Count == 0)
			{
				item.PerformClick();
				return;
			}
			item.OnPopUp();
			ContextMenu popup = new ContextMenu();
			foreach(MenuItem sub in item.MenuItems)
			{
				System.Windows.Forms.MenuItem mi = new System.Windows.Forms.MenuItem(sub.Text);
				mi.Enabled = sub.Enabled;
				mi.Checked = sub.Checked;
				MenuItem target = sub;
				mi.Click += delegate { target.PerformClick(); };
				popup.MenuItems.Add(mi);
			}
			popup.Show(b, new Point(0, 0));
		}
	}
}
