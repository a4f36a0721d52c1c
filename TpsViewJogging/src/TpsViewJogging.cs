/*
 * Shows the jogging properties of the active mechanical unit as seven items in a property browser,
 * with three jog buttons below that open the same dialogs as the first three items. Install
 * creates the controller and jogging objects and fills in the texts; Uninstall, also run from
 * Dispose, releases them. Pressing an item or a button picks a dialog by the Tag of the pressed
 * control, which the constructor sets to its index. When the dialog closes, it is disposed and
 * every item's text is read again from the jogging object. The joystick lock is kept only in this
 * view: it is taken from the lock dialog on OK and handed back to that dialog when it opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The jogging view: the jogging properties of the active mechanical unit (mechanical unit, motion
	/// mode, increment, joystick lock, tool, work object, payload) as a property browser. Pressing a
	/// property opens its dialog over the view; when the dialog closes the properties are read again.
	/// </summary>
	[TacStartPanelInfo("VIEWJOG_TXT_ABBMENU", "TpsViewJogging.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewJogging", ImagePath = "tpu-Jogging32.gif", ItemTag = TacStartPanelItemTag.Left)]
	[TacAttribute(TacContainerType.TASKBAR, "VIEWJOG_TXT_TASKBAR", "tpu-Jogging32.gif")]
	public class TpsViewJogging : GTPUMasterDialog, ITacSetup
	{
		private TpsResourceManager _tpsRM = new TpsResourceManager();
		private TpsJoggingPropertyBrowser _browser = new TpsJoggingPropertyBrowser();
		/// <summary>
		/// Seven items, one for each entry of _labels and _images, in the same order.
		/// </summary>
		private TpsJoggingPropertyBrowserItem[] _items = new TpsJoggingPropertyBrowserItem[7];
		private Jogging _dclJogging;
		private Controller _dclController;
		/// <summary>
		/// Not read from the controller; it changes only when the lock dialog closes with OK.
		/// </summary>
		private TpsJoystickDirectionLockType _joystickLock = TpsJoystickDirectionLockType.None;
		private Panel _jogButtons = new Panel();
		private TpsCtrlJoggingButton _mechUnitButton = new TpsCtrlJoggingButton();
		private TpsCtrlJoystickButton _motionModeButton = new TpsCtrlJoystickButton(MotionModeType.LinearMode);
		private TpsCtrlIncrButton _incrButton = new TpsCtrlIncrButton();

		private static readonly string[] _labels = { "VIEWJOG_TXT_MECHANICALUNIT", "VIEWJOG_TXT_ITEMMOTION", "VIEWJOG_TXT_ITEMINCR",
			"VIEWJOG_TXT_ITEMLOCK", "VIEWJOG_TXT_ITEMTOOL", "VIEWJOG_TXT_ITEMWOBJ", "VIEWJOG_TXT_ITEMLOAD" };
		private static readonly string[] _images = { "TpsQuickSetMechUnitRobot.gif", "TpsQuickSetMotionLinear.jpg", "TpsQuickSetIncrNo.gif",
			"TpsJoystickLockUnlocked.jpg", "TpsQuickSetCoordTool.gif", "TpsQuickSetCoordWobj.gif", "TpsQuickSetEmpty.gif" };
		// The increments by value, named as the increment dialog names them.
		private static readonly string[] _increments = { "VIEWJOG_TXT_INCNONE", "VIEWJOG_TXT_INCSMALL", "VIEWJOG_TXT_INCMEDIUM",
			"VIEWJOG_TXT_INCLARGE", "VIEWJOG_TXT_INCUSER" };

		public TpsViewJogging()
		{
			try
			{
				Text = _tpsRM.GetString("VIEWJOG_TXT_ABBMENU");
				Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
				_browser.Dock = DockStyle.Fill;
				_browser.BackColor = Color.White;
				_browser.OffsetX = 20;
				_browser.ItemPaddingX = 20;
				_browser.Name = "JogPropBrw";
				for (int i = 0; i < _items.Length; i++)
				{
					_items[i] = new TpsJoggingPropertyBrowserItem();
					_items[i].image = _tpsRM.GetImage(_images[i]);
					// The Tag is the index Item_Pressed switches on, so the order of _items,
					// _labels, _images and the switch cases must stay the same.
					_items[i].Tag = i;
					_items[i].TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(Item_Pressed);
					_browser.TpsJoggingPropertyBrowserItems.Add(_items[i]);
				}
				// The jog buttons below the list show the unit, motion mode and increment and open their dialogs.
				_jogButtons.Dock = DockStyle.Bottom;
				_jogButtons.Height = 70;
				_jogButtons.BackColor = Color.White;
				Control[] buttons = { _mechUnitButton, _motionModeButton, _incrButton };
				for (int i = 0; i < buttons.Length; i++)
				{
					// The buttons sit 90 pixels apart, at x 20, 110 and 200.
					buttons[i].Location = new Point(20 + 90 * i, 4);
					// Tags 0, 1 and 2 make JogButton_Click pass on the mechanical unit, motion
					// mode and increment items.
					buttons[i].Tag = i;
					buttons[i].Click += new EventHandler(JogButton_Click);
					_jogButtons.Controls.Add(buttons[i]);
				}
				MainPanel.Controls.Add(_browser);
				MainPanel.Controls.Add(_jogButtons);
				Name = "Jog";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsViewJogging", ex);
			}
		}

		/// <summary>
		/// The properties in their order on screen.
		/// </summary>
		public TpsJoggingPropertyBrowser Properties
		{
			get { return _browser; }
		}

		public bool Install(object tafSite, object initData)
		{
			_dclController = new Controller();
			_dclJogging = Jogging.CreateDclJogging();
			// UpdateProperties reads _dclJogging, so the view shows values only after Install has
			// created it.
			UpdateProperties();
			return true;
		}

		public void Uninstall()
		{
			// The fields are set to null after disposal, so a second Uninstall, such as the one
			// from Dispose, does nothing.
			if (_dclJogging != null)
			{
				_dclJogging.Dispose();
				_dclJogging = null;
			}
			if (_dclController != null)
			{
				_dclController.Dispose();
				_dclController = null;
			}
		}

		/// <summary>
		/// Shows each property's name and its current value.
		/// </summary>
		private void UpdateProperties()
		{
			// The values follow the order of _labels. The increment's enum value indexes
			// _increments, so value 2 gives "VIEWJOG_TXT_INCMEDIUM"; the lock is shown by its enum
			// name.
			string[] values = { _dclJogging.ActiveMechUnit.Name, MotionModeText(_dclJogging.ActiveMotionMode), _tpsRM.GetString(_increments[(int)_dclJogging.ActiveIncrement]),
				_joystickLock.ToString(), _dclJogging.ActiveTool, _dclJogging.ActiveWorkObject, _dclJogging.ActivePayLoad };
			_mechUnitButton.MechType = _dclJogging.ActiveMechUnit.Type;
			_motionModeButton.MotionMode = _dclJogging.ActiveMotionMode;
			_incrButton.IncrementalMode = _dclJogging.ActiveIncrement;
			for (int i = 0; i < _items.Length; i++)
			{
				// Clearing Selected and Pressed drops the highlight of the item whose dialog has
				// just closed.
				_items[i].Selected = false;
				_items[i].Pressed = false;
				_items[i].ItemText = _tpsRM.GetString(_labels[i]) + "\n" + values[i];
			}
		}

		/// <summary>
		/// The motion mode named as the motion-mode dialog names it.
		/// </summary>
		private string MotionModeText(MotionModeType mode)
		{
			switch (mode)
			{
				case MotionModeType.LinearMode: return _tpsRM.GetString("QUICKSE_TXT_SELML");
				case MotionModeType.ActiveAxes13: return _tpsRM.GetString("QUICKSE_TXT_SELMA1");
				case MotionModeType.ActiveAxes46: return _tpsRM.GetString("QUICKSE_TXT_SELMA2");
				case MotionModeType.ActiveAxes79: return _tpsRM.GetString("QUICKSE_TXT_SELMA3");
				case MotionModeType.Reorient: return _tpsRM.GetString("QUICKSE_TXT_SELMR");
				case MotionModeType.Arm: return _tpsRM.GetString("QUICKSE_TXT_SELMARM");
				// A mode without a dialog text is shown by its enum name.
				default: return mode.ToString();
			}
		}

		private void JogButton_Click(object sender, EventArgs e)
		{
			// Passes the matching property item, so a button opens the same dialog as pressing
			// that item; the event args are not used.
			Item_Pressed(_items[(int)((Control)sender).Tag], null);
		}

		private void Item_Pressed(object sender, TpsJoggingPropertyBrowserEventArgs e)
		{
			try
			{
				GTPUMasterDialog dialog;
				switch ((int)((Control)sender).Tag)
				{
					case 0: dialog = new TpsJoggingMechUnitDlg(_dclJogging, _dclController); break;
					case 1: dialog = new TpsJoggingMotionModeDlg(_dclJogging); break;
					case 2: dialog = new TpsJoggingIncrDlg(_dclJogging); break;
					case 3: dialog = new TpsJoggingJoystickLockDlg(_dclJogging, _joystickLock); break;
					case 4: dialog = new TpsJoggingToolDlg(_dclJogging, _dclController); break;
					case 5: dialog = new TpsJoggingWorkObjectDlg(_dclJogging, _dclController); break;
					// Tag 6, the payload item, and any other value open the payload dialog.
					default: dialog = new TpsJoggingPayloadDlg(_dclJogging, _dclController); break;
				}
				// Subscribed before ShowMe so that every close refreshes the shown values.
				dialog.Closed += new EventHandler(Dialog_Closed);
				dialog.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Item_Pressed", ex);
			}
		}

		private void Dialog_Closed(object sender, EventArgs e)
		{
			try
			{
				TpsJoggingJoystickLockDlg lockDialog = sender as TpsJoggingJoystickLockDlg;
				if (lockDialog != null && lockDialog.DialogResult == DialogResult.OK)
				{
					// Only OK keeps the chosen lock; any other result leaves the former value.
					_joystickLock = lockDialog.JoystickLock;
				}
				((IDisposable)sender).Dispose();
				// Runs after the dialog is disposed, reading every value again so that changes
				// made in the dialog appear in the list and on the buttons.
				UpdateProperties();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dialog_Closed", ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Uninstall();
			}
			base.Dispose(disposing);
		}
	}
}
