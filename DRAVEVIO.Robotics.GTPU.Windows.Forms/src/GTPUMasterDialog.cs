using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// The pendant's standard dialog: a title bar with icon and text, the MainPanel for the content and
	/// a command bar showing Menu. Every menu holds ActionItem (OK) and CancelItem (Cancel) first;
	/// ActionItemEnabled and CancelItemEnabled put them on the bar. OK and Cancel close the dialog
	/// with that DialogResult.
	/// </summary>
	public class GTPUMasterDialog : TpsForm
	{
		private const int TitleHeight = 28;
		private const int BarHeight = 44;

		private TpsCtrlTitlePanel _title = new TpsCtrlTitlePanel();
		private PictureBox _icon = new PictureBox();
		private Panel _mainPanel = new Panel();
		private MenuItem _actionItem;
		private MenuItem _cancelItem;
		private MainMenu _menu;

		public GTPUMasterDialog()
		{
			Size = new Size(640, 390);
			BackColor = Color.White;
			TpsResourceManager rm = new TpsResourceManager();
			_actionItem = new MenuItem(rm.GetString("COMMON_TXT_OK"));
			_actionItem.DockToRight = true;
			_actionItem.Click += new EventHandler(OnActionItemClick);
			_cancelItem = new MenuItem(rm.GetString("COMMON_TXT_CANCEL"));
			_cancelItem.DockToRight = true;
			_cancelItem.Click += new EventHandler(OnCancelItemClick);
			_actionItem.Visible = false;
			_cancelItem.Visible = false;
			_icon.SizeMode = PictureBoxSizeMode.CenterImage;
			_icon.BackColor = Color.Transparent;
			_title.Controls.Add(_icon);
			Controls.Add(_mainPanel);
			Controls.Add(_title);
			Menu = new MainMenu();
			Arrange();
		}

		/// <summary>
		/// The area for the dialog's content.
		/// </summary>
		public Panel MainPanel
		{
			get { return _mainPanel; }
		}

		/// <summary>
		/// The commands on the bar. A menu assigned here gets ActionItem and CancelItem as its first items;
		/// null leaves the dialog without commands.
		/// </summary>
		public new MainMenu Menu
		{
			get { return MainMenu; }
			set
			{
				if(_menu != null)
				{
					_menu.MenuItems.Changed -= new EventHandler(OnMenuChanged);
				}
				_menu = value;
				if(value != null)
				{
					if(!value.MenuItems.Contains(_actionItem))
					{
						value.MenuItems.Insert(0, _actionItem);
					}
					if(!value.MenuItems.Contains(_cancelItem))
					{
						value.MenuItems.Insert(1, _cancelItem);
					}
					value.MenuItems.Changed += new EventHandler(OnMenuChanged);
				}
				MainMenu = value;
				Arrange();
			}
		}

		/// <summary>
		/// The OK command.
		/// </summary>
		public MenuItem ActionItem
		{
			get { return _actionItem; }
		}

		/// <summary>
		/// The Cancel command.
		/// </summary>
		public MenuItem CancelItem
		{
			get { return _cancelItem; }
		}

		/// <summary>
		/// Whether the OK command is on the bar.
		/// </summary>
		public bool ActionItemEnabled
		{
			get { return _actionItem.Visible; }
			set { _actionItem.Visible = value; }
		}

		/// <summary>
		/// Whether the Cancel command is on the bar.
		/// </summary>
		public bool CancelItemEnabled
		{
			get { return _cancelItem.Visible; }
			set { _cancelItem.Visible = value; }
		}

		/// <summary>
		/// The small image in the title bar.
		/// </summary>
		public new Image Icon
		{
			get { return _icon.Image; }
			set { _icon.Image = value; Arrange(); }
		}

		/// <summary>
		/// Called when OK is pressed: closes the dialog with DialogResult OK.
		/// </summary>
		protected virtual void ActionItem_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			CloseMe();
		}

		/// <summary>
		/// Called when Cancel is pressed: closes the dialog with DialogResult Cancel.
		/// </summary>
		protected virtual void CancelItem_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			CloseMe();
		}

		private void OnActionItemClick(object sender, EventArgs e)
		{
			ActionItem_Click(sender, e);
		}

		private void OnCancelItemClick(object sender, EventArgs e)
		{
			CancelItem_Click(sender, e);
		}

		private void OnMenuChanged(object sender, EventArgs e)
		{
			Arrange();
		}

		/// <summary>
		/// Whether the menu shows a command; without one the dialog has no bar.
		/// </summary>
		private bool HasCommands()
		{
			if(_menu != null)
			{
				foreach(MenuItem item in _menu.MenuItems)
				{
					if(item.Visible) return true;
				}
			}
			return false;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_title.Text = (_icon.Image != null ? "      " : string.Empty) + Text;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Arrange();
		}

		/// <summary>
		/// Lays out title, main panel and bar for the dialog's size; without commands the main panel
		/// reaches the bottom.
		/// </summary>
		protected virtual void Arrange()
		{
			if(_mainPanel == null)
			{
				return;
			}
			_title.FormAppearance = FormAppearance;
			_title.Bounds = new Rectangle(0, 0, ClientSize.Width, TitleHeight);
			_icon.Bounds = new Rectangle(2, 2, TitleHeight - 4, TitleHeight - 4);
			_title.Text = (_icon.Image != null ? "      " : string.Empty) + Text;
			int top = TitleHeight;
			_mainPanel.Bounds = new Rectangle(0, top, ClientSize.Width, Math.Max(0, ClientSize.Height - top - (HasCommands() ? BarHeight : 0)));
		}
	}

	/// <summary>
	/// A standard dialog with a header above the main panel: LabelItem and LabelItemType name the item
	/// worked on, LabelAction and LabelDescription say what is asked.
	/// </summary>
	public class GTPUMasterDialog_Input1 : GTPUMasterDialog
	{
		private const int HeaderHeight = 84;

		private Label _labelItem = new Label();
		private Label _labelItemType = new Label();
		private Label _labelAction = new Label();
		private Label _labelDescription = new Label();

		public GTPUMasterDialog_Input1()
		{
			// The header stands above the main panel, so content placed at the panel's top stays visible.
			foreach(Label l in new Label[] { _labelItem, _labelItemType, _labelAction, _labelDescription })
			{
				l.Font = TpsFont.Font10b;
				l.AutoEllipsis = true;
				Controls.Add(l);
			}
			_labelAction.Font = TpsFont.Font12b;
			Arrange();
		}

		public Label LabelItem { get { return _labelItem; } }
		public Label LabelItemType { get { return _labelItemType; } }
		public Label LabelAction { get { return _labelAction; } }
		public Label LabelDescription { get { return _labelDescription; } }

		protected override void Arrange()
		{
			base.Arrange();
			if(MainPanel == null)
			{
				return;
			}
			Rectangle r = MainPanel.Bounds;
			int w = r.Width;
			_labelItem.Bounds = new Rectangle(8, r.Y + 4, w * 2 / 3 - 8, 24);
			_labelItemType.Bounds = new Rectangle(w * 2 / 3, r.Y + 4, w / 3 - 8, 24);
			_labelAction.Bounds = new Rectangle(8, r.Y + 30, w - 16, 24);
			_labelDescription.Bounds = new Rectangle(8, r.Y + 56, w - 16, 24);
			MainPanel.Bounds = new Rectangle(r.X, r.Y + HeaderHeight, r.Width, Math.Max(0, r.Height - HeaderHeight));
		}
	}
}

namespace DRAVEVIO.Robotics.GTPU.Windows.Forms
{
	/// <summary>
	/// A standard dialog that hosts a control in its main panel.
	/// </summary>
	public class GTPUControlDialog : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog
	{
	}
}
