/*
 * Shows the flow values, gun lamps and status signals of one equipment at a time and keeps them
 * current from controller events. BuildSignalRows creates one value control per flow and gun
 * signal of the current equipment, in the order of its lists, and DisplaySignals fills them by the
 * same index. Signal changes arrive on the controller's thread through OnSignalChanged, which
 * passes only those of the current equipment to the UI thread with Invoke. Mode changes reach the
 * status signals' appearance the same way. The two public methods start and stop subscribing, and
 * Dispose stops it.
 */
using System;
using System.Collections;
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Process signals of one equipment: its flows with their values, its guns as lamps and its
	/// status signals (DispenseStatusSignals), which can be toggled unless the controller is in
	/// Auto. The Equipment menu picks the equipment shown.
	/// </summary>
	public class DispenseViewProcess : DispensMasterDialog
	{
		/// <summary>
		/// Static like the equipment below, so every instance shares the value and AutoAppearance
		/// can read it; the constructor and each mode change set it.
		/// </summary>
		private static bool _autoAppearance;
		/// <summary>
		/// Each constructor resets this to the first equipment, and the Equipment menu changes it.
		/// </summary>
		private static Equipment _currentEquipment;

		private TpsResourceManager _tpsRm;
		private DispenseSystem _dispenseSystem;
		private TpsCtrlGroupBox _grpFlows;
		private TpsCtrlGroupBox _grpGuns;
		private DispenseStatusSignals _statusSignals;
		/// <summary>
		/// The value labels of the flow rows, at the same index as the signals in the current
		/// equipment's FlowSignals; _gunLamps does the same for GunSignals.
		/// </summary>
		private ArrayList _flowLabels = new ArrayList();
		private ArrayList _gunLamps = new ArrayList();
		private MenuItem _miEquipment;
		/// <summary>
		/// Guards the two subscription methods, so a second call of either changes nothing and no
		/// handler is attached twice.
		/// </summary>
		private bool _isSubscribing;

		public DispenseViewProcess(DispenseSystem dpSys, TpsResourceManager tpsRm, CtrlOperatingMode opMode)
		{
			_dispenseSystem = dpSys;
			_tpsRm = tpsRm;
			_autoAppearance = opMode == CtrlOperatingMode.Auto;
			_currentEquipment = (Equipment)dpSys.Equipments[0];
			Text = _tpsRm.GetString("OPTGLD_PROCESS_TXT_CAPTION");

			_grpFlows = new TpsCtrlGroupBox();
			_grpFlows.Text = _tpsRm.GetString("OPTGLD_PROCESS_GRBOX_FLOWS");
			_grpFlows.Bounds = new Rectangle(0, 0, 320, 226);
			_grpGuns = new TpsCtrlGroupBox();
			_grpGuns.Text = _tpsRm.GetString("OPTGLD_PROCESS_GRBOX_GUNS");
			_grpGuns.Bounds = new Rectangle(320, 0, 320, 226);
			_statusSignals = new DispenseStatusSignals(_tpsRm, _dispenseSystem);
			_statusSignals.Location = new Point(0, 230);
			MainPanel.Controls.Add(_grpFlows);
			MainPanel.Controls.Add(_grpGuns);
			MainPanel.Controls.Add(_statusSignals);

			MainMenu menu = new MainMenu();
			_miEquipment = new MenuItem();
			_miEquipment.Text = _tpsRm.GetString("OPTGLD_COMMON_TXT_EQUIPMENT");
			foreach(Equipment eq in dpSys.Equipments)
			{
				MenuItem item = new MenuItem();
				item.Text = dpSys.GetCustomizedEquipmentName(eq.EqNo);
				// The first equipment starts checked, matching _currentEquipment.
				item.Checked = eq == _currentEquipment;
				item.Click += new EventHandler(_miEquipment_Click);
				_miEquipment.MenuItems.Add(item);
			}
			menu.MenuItems.Add(_miEquipment);
			Menu = menu;
			CancelItemEnabled = true;
			CancelItem.Text = _tpsRm.GetString("OPTGLD_COMMON_TXT_CLOSE");

			// This handler is removed again in Dispose.
			_dispenseSystem.GlobalState.OperatingModeChanged += new EventHandler(OnOperatingModeChanged);
			// Comes last, because the DisplaySignals call inside it needs _statusSignals and both
			// group boxes.
			BuildSignalRows();
		}

		/// <summary>
		/// True in Auto: the status signals are shown as lamps and cannot be changed.
		/// </summary>
		public static bool AutoAppearance
		{
			get { return _autoAppearance; }
		}

		/// <summary>
		/// The equipment whose signals are shown.
		/// </summary>
		public static Equipment CurrentEquipment
		{
			get { return _currentEquipment; }
		}

		private void BuildSignalRows()
		{
			// The rows of the previously shown equipment are discarded before the new rows are
			// built.
			DisposeRows(_grpFlows);
			DisposeRows(_grpGuns);
			_flowLabels.Clear();
			_gunLamps.Clear();
			GuiConfig_Equipment conf = _currentEquipment.GuiConfig;
			int y = 35;
			foreach(FlowSignal flow in _currentEquipment.FlowSignals)
			{
				TpsLabel name = new TpsLabel();
				name.Font = TpsFont.Font11b;
				// A flow whose default name ends in F1, such as aoEqu1F1, takes the configured
				// name of flow 1; any other flow takes the name of flow 2.
				name.Text = flow.DefaultName.EndsWith("F1") ? conf.Flow1Name : conf.Flow2Name;
				name.Bounds = new Rectangle(20, y, 140, 24);
				TpsLabel value = new TpsLabel();
				value.Font = TpsFont.Font11b;
				value.Bounds = new Rectangle(165, y, 140, 24);
				_grpFlows.Controls.Add(name);
				_grpFlows.Controls.Add(value);
				_flowLabels.Add(value);
				y += 40;
			}
			// Gun rows start at y 30 and step 36 px; each name sits 2 px lower to line up with its
			// 24 px lamp.
			y = 30;
			foreach(GunSignal gun in _currentEquipment.GunSignals)
			{
				TpsLabel name = new TpsLabel();
				name.Font = TpsFont.Font11b;
				name.Text = gun.DefaultName;
				name.Bounds = new Rectangle(20, y + 2, 160, 24);
				PictureBox lamp = new PictureBox();
				lamp.Bounds = new Rectangle(190, y, 24, 24);
				_grpGuns.Controls.Add(name);
				_grpGuns.Controls.Add(lamp);
				_gunLamps.Add(lamp);
				y += 36;
			}
			DisplaySignals();
		}

		private static void DisposeRows(TpsCtrlGroupBox group)
		{
			// Always disposes index 0; the loop ends because disposing a control takes it out of
			// the group's Controls.
			while(group.Controls.Count > 0)
			{
				group.Controls[0].Dispose();
			}
		}

		/// <summary>
		/// Shows the values the signals of the current equipment hold now.
		/// </summary>
		public void DisplaySignals()
		{
			for(int i = 0; i < _flowLabels.Count; i++)
			{
				// Label i matches FlowSignals[i], as BuildSignalRows added them; for example, a
				// flow at 12 with a range of 0 to 100 reads "12 (0..100)".
				FlowSignal flow = (FlowSignal)_currentEquipment.FlowSignals[i];
				((TpsLabel)_flowLabels[i]).Text = string.Format("{0} ({1}..{2})", flow.Value, flow.MinValue, flow.MaxValue);
			}
			for(int i = 0; i < _gunLamps.Count; i++)
			{
				// Any nonzero gun value shows the lit lamp image, and 0 shows the unlit one.
				GunSignal gun = (GunSignal)_currentEquipment.GunSignals[i];
				((PictureBox)_gunLamps[i]).Image = _tpsRm.GetImage(gun.Value != 0 ? "DPdigital_1.gif" : "DPdigital_0.gif");
			}
			_statusSignals.ShowStatusValues();
		}

		/// <summary>
		/// Subscribes to the changes of every signal of every equipment in the controller.
		/// </summary>
		public void ActivateEquipmentsSubscriptionsInController()
		{
			if(_isSubscribing)
				return;
			foreach(Equipment eq in _dispenseSystem.Equipments)
			{
				// Signals are subscribed before the handlers are attached; DeActivate removes the
				// handlers first and then unsubscribes.
				eq.SubscribeEquipmentSignalsExceptActive();
				eq.SubscribeActiveSig();
				SetHandlers(eq, true);
			}
			_isSubscribing = true;
		}

		public void DeActivateEquipmentsSubscriptionsInController()
		{
			if(!_isSubscribing)
				return;
			foreach(Equipment eq in _dispenseSystem.Equipments)
			{
				SetHandlers(eq, false);
				eq.UnSubscribeEquipmentSignalsExceptActive();
				eq.UnSubscribeActiveSig();
			}
			_isSubscribing = false;
		}

		private void SetHandlers(Equipment eq, bool add)
		{
			// One handler serves every kind of signal; removing it with a new delegate works
			// because delegates on the same method and target are equal.
			EventHandler h = new EventHandler(OnSignalChanged);
			foreach(FlowSignal s in eq.FlowSignals)
				if(add) s.FlowSignalChanged += h; else s.FlowSignalChanged -= h;
			foreach(GunSignal s in eq.GunSignals)
				if(add) s.GunSignalChanged += h; else s.GunSignalChanged -= h;
			foreach(StatusSignal s in eq.StatusSignals)
				if(add) s.StatusSignalChanged += h; else s.StatusSignalChanged -= h;
			if(add) eq.ActiveSignal.ActiveSignalChanged += h; else eq.ActiveSignal.ActiveSignalChanged -= h;
		}

		private void OnSignalChanged(object sender, EventArgs e)
		{
			// Runs on the controller's thread and ignores changes of other equipment. Nothing is
			// invoked on a view that has no handle or is already disposed; otherwise Invoke runs
			// DisplaySignals on the UI thread and waits for it.
			if(((EquipmentSignal)sender).EqNumber == _currentEquipment.EqNo && IsHandleCreated && !IsDisposed)
				Invoke(new EventHandler(InvokeDisplaySignals), new object[] { sender, e });
		}

		private void InvokeDisplaySignals(object sender, EventArgs e)
		{
			DisplaySignals();
		}

		private void OnOperatingModeChanged(object sender, EventArgs e)
		{
			// The static flag is updated here, on the controller's thread, before the appearance
			// switch is marshaled to the UI thread.
			_autoAppearance = _dispenseSystem.GlobalState.OperatingMode == CtrlOperatingMode.Auto;
			if(IsHandleCreated && !IsDisposed)
				Invoke(new EventHandler(InvokeShiftMode), new object[] { sender, e });
		}

		private void InvokeShiftMode(object sender, EventArgs e)
		{
			_statusSignals.ShiftModeAppearance();
		}

		private void _miEquipment_Click(object sender, EventArgs e)
		{
			// The menu items were added in the order of Equipments, so an item's index is its
			// equipment's index.
			int index = _miEquipment.MenuItems.IndexOf((MenuItem)sender);
			_currentEquipment = (Equipment)_dispenseSystem.Equipments[index];
			foreach(MenuItem item in _miEquipment.MenuItems)
				item.Checked = item == sender;
			// Values are read fresh before the rows are rebuilt and shown.
			_currentEquipment.UpdateAllSignalValues();
			BuildSignalRows();
		}

		protected override void Dispose(bool disposing)
		{
			// The !IsDisposed check stops a second Dispose from unsubscribing again; removing both
			// kinds of handler stops controller events from reaching this view.
			if(disposing && !IsDisposed)
			{
				DeActivateEquipmentsSubscriptionsInController();
				_dispenseSystem.GlobalState.OperatingModeChanged -= new EventHandler(OnOperatingModeChanged);
			}
			base.Dispose(disposing);
		}
	}
}
