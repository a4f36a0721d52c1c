using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Operate
{
	/// <summary>
	/// Marks the namespace that TpsQuickSet.cs imports; the quick set takes nothing from it.
	/// </summary>
	internal sealed class NamespaceMarker
	{
	}
}

namespace DRAVEVIO.Robotics.TPExceptions
{
	/// <summary>
	/// Marks the namespace that TpsQuickSet.cs imports; the quick set takes nothing from it.
	/// </summary>
	internal sealed class NamespaceMarker
	{
	}
}

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Quick bar entry for the jog increment; its panel is TpsIncrModeForm.
	/// </summary>
	public class TpsIncrMode : TpsQuickObject
	{
		private Jogging _dclJogging;
		private TpsResourceManager _tpsRM = new TpsResourceManager();
		private TpsQuickSetBase.TpsQuickFormModes _displayMode = TpsQuickSetBase.TpsQuickFormModes.Small;
		private TpsIncrModeForm _qfrm;

		public TpsIncrMode(Jogging dclJogging)
		{
			_dclJogging = dclJogging;
		}

		public override void Init()
		{
		}

		public override void AddActiveUpAndDownImage()
		{
			string name;
			switch (_dclJogging.ActiveIncrement)
			{
				case IncrementalModeType.Small: name = "Small"; break;
				case IncrementalModeType.Medium: name = "Medium"; break;
				case IncrementalModeType.Large: name = "Large"; break;
				case IncrementalModeType.UserDef: name = "User"; break;
				default:
					UpImage = _tpsRM.GetImage("TpsQuickSetIncrNo.gif");
					DownImage = _tpsRM.GetImage("TpsQuickSetIncrNoSel.gif");
					return;
			}
			UpImage = _tpsRM.GetImage("TpsQuickSetIncr" + name + "Up.gif");
			DownImage = _tpsRM.GetImage("TpsQuickSetIncr" + name + "Down.gif");
		}

		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			Rectangle r = sender.RectangleToScreen(sender.ClientRectangle);
			TpsQuickSetBase.TpsQuickBarInfo info = new TpsQuickSetBase.TpsQuickBarInfo(r.Y + sender.Height / 2 - QuickB.Top, QuickB.Left, QuickB.Top, 384);
			_qfrm = new TpsIncrModeForm(_dclJogging, _displayMode, info);
			_qfrm.QuickBarButton = (TpsCtrlPicButtonEx)sender;
			return _qfrm;
		}

		public override void CloseOption()
		{
			if (_qfrm != null)
				_displayMode = _qfrm.Mode;
			_qfrm = null;
		}
	}

	/// <summary>
	/// Quick bar entry for the run mode (single cycle or continuous); its panel is TpsRunModeForm.
	/// </summary>
	public class TpsRunMode : TpsQuickObject
	{
		private Rapid _dclRapid;
		private Controller _dclController;
		private TpsResourceManager _tpsRM = new TpsResourceManager();

		public TpsRunMode(Rapid dclRapid, Controller dclController)
		{
			_dclRapid = dclRapid;
			_dclController = dclController;
		}

		public override void Init()
		{
		}

		public override void AddActiveUpAndDownImage()
		{
			UpImage = _tpsRM.GetImage("TpsQuickSetEmpty.gif");
			DownImage = _tpsRM.GetImage("TpsQuickSetEmptySel.gif");
		}

		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			Rectangle r = sender.RectangleToScreen(sender.ClientRectangle);
			TpsQuickSetBase.TpsQuickBarInfo info = new TpsQuickSetBase.TpsQuickBarInfo(r.Y + sender.Height / 2 - QuickB.Top, QuickB.Left, QuickB.Top, 384);
			TpsRunModeForm form = new TpsRunModeForm(_dclRapid, this, info);
			form.QuickBarButton = (TpsCtrlPicButtonEx)sender;
			return form;
		}
	}

	/// <summary>
	/// The run-mode panel: "Single cycle" or "Continuous" goes to the controller's execution cycle and
	/// its image to the quick bar button.
	/// </summary>
	public class TpsRunModeForm : TpsQuickSetBase
	{
		private Rapid _dclRapid;
		private TpsRunMode _owner;
		private TpsCtrlPicButtonEx _cmdOnce;
		private TpsCtrlPicButtonEx _cmdForever;

		public TpsRunModeForm(Rapid dclRapid, TpsRunMode owner, TpsQuickBarInfo qBarInfo)
			: base(TpsQuickFormModes.Small, qBarInfo)
		{
			_dclRapid = dclRapid;
			_owner = owner;
			TpsResourceManager rm = new TpsResourceManager();
			RightCaption = "Run mode";
			CmdHalfOrDoubleVisible = false;
			_cmdOnce = Option(rm, "Single cycle", TopBorderOffset + 5);
			_cmdForever = Option(rm, "Continuous", TopBorderOffset + 75);
			ShowActive();
		}

		private TpsCtrlPicButtonEx Option(TpsResourceManager rm, string text, int y)
		{
			TpsCtrlPicButtonEx b = new TpsCtrlPicButtonEx();
			b.UpImage = rm.GetImage("TpsQuickSetEmpty.gif");
			b.DownImage = rm.GetImage("TpsQuickSetEmptySel.gif");
			b.Text = text;
			b.Bounds = new Rectangle(10, y, 180, 62);
			b.Click += new EventHandler(OnOptionClick);
			Controls.Add(b);
			return b;
		}

		/// <summary>
		/// Chooses single cycle (Once) or continuous (Forever).
		/// </summary>
		public void SetCycle(ExecutionCycle cycle)
		{
			_dclRapid.Cycle = cycle;
			ShowActive();
			_owner.AddActiveUpAndDownImage();
			if (QuickBarButton != null)
			{
				QuickBarButton.UpImage = _owner.UpImage;
				QuickBarButton.DownImage = _owner.DownImage;
			}
		}

		private void OnOptionClick(object sender, EventArgs e)
		{
			SetCycle(sender == _cmdOnce ? ExecutionCycle.Once : ExecutionCycle.Forever);
		}

		private void ShowActive()
		{
			TpsCtrlPicButtonEx active = _dclRapid.Cycle == ExecutionCycle.Once ? _cmdOnce : _cmdForever;
			Point p = new Point(active.Right, active.Top + active.Height / 2);
			DrawLine(BorderColor, new Point[] { p, new Point(Width - RightBorderOffset, p.Y),
				new Point(Width - RightBorderOffset, _tpsQuickBarInfo.QBarConnectY), new Point(Width, _tpsQuickBarInfo.QBarConnectY) });
		}
	}

	/// <summary>
	/// Quick bar entry for lead-through; its panel is TpsLeadthroughForm.
	/// </summary>
	public class TpsLeadthrough : TpsQuickObject
	{
		private Controller _dclController;
		private TpsResourceManager _tpsRM = new TpsResourceManager();

		public TpsLeadthrough(Controller dclController)
		{
			_dclController = dclController;
		}

		public override void Init()
		{
		}

		public override void AddActiveUpAndDownImage()
		{
			bool on;
			using (MotionServer server = new MotionServer())
				on = server.LeadThroughMotionActivationState == MotionSwitchState.SWITCH_ON;
			UpImage = _tpsRM.GetImage(on ? TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHON_UP : TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHOFF_UP);
			DownImage = _tpsRM.GetImage(on ? TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHON_DOWN : TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHOFF_DOWN);
		}

		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			Rectangle r = sender.RectangleToScreen(sender.ClientRectangle);
			TpsQuickSetBase.TpsQuickBarInfo info = new TpsQuickSetBase.TpsQuickBarInfo(r.Y + sender.Height / 2 - QuickB.Top, QuickB.Left, QuickB.Top, 384);
			info.ParentButton = (TpsCtrlPicButtonEx)sender;
			return new TpsLeadthroughForm(_dclController, TpsQuickSetBase.TpsQuickFormModes.Small, info);
		}
	}

	/// <summary>
	/// The coordination of the mechanical units as the jogging reports it; the mech unit panel marks
	/// the coordinated units.
	/// </summary>
	internal class TpsCoordMechUnits : IDisposable
	{
		private Jogging _dclJogging;

		public TpsCoordMechUnits(Jogging dclJogging)
		{
			_dclJogging = dclJogging;
		}

		/// <summary>
		/// Whether the active unit moves coordinated with another.
		/// </summary>
		public bool ActiveIsCoordinated
		{
			get { return _dclJogging != null && _dclJogging.CoordinationExist; }
		}

		public void Dispose()
		{
			_dclJogging = null;
		}
	}

	/// <summary>
	/// The mech unit panel: one entry per mechanical unit; a tap makes it the jogged unit.
	/// </summary>
	internal class TpsMecUnitForm : TpsQuickSetBase
	{
		private Jogging _dclJogging;
		private TpsCoordMechUnits _mecCoord;
		private Timer _timer;
		private System.Windows.Forms.ListBox _lbUnits;
		private MechUnitInfo[] _units;

		public event EventHandler TimerEnabledChanged;

		public TpsMecUnitForm(Jogging dclJogging, Controller dclController, TpsQuickFormModes mode,
			TpsQuickBarInfo qBarInfo, TpsCoordMechUnits mecCoord, Timer timer)
			: base(mode, qBarInfo)
		{
			_dclJogging = dclJogging;
			_mecCoord = mecCoord;
			_timer = timer;
			RightCaption = "Mechanical unit";
			CmdHalfOrDoubleVisible = false;
			_lbUnits = new System.Windows.Forms.ListBox();
			_lbUnits.Font = TpsFont.Font12b;
			_lbUnits.Bounds = new Rectangle(10, TopBorderOffset + 5, SmallWidth - 30, qBarInfo.Height - TopBorderOffset - 60);
			Controls.Add(_lbUnits);
			StoreMechUnitList();
			_lbUnits.SelectedIndexChanged += new EventHandler(_lbUnits_SelectedIndexChanged);
		}

		/// <summary>
		/// Reads the units again and marks the active one.
		/// </summary>
		public void StoreMechUnitList()
		{
			_units = _dclJogging.GetMechUnits();
			_lbUnits.Items.Clear();
			foreach (MechUnitInfo u in _units)
			{
				_lbUnits.Items.Add(u.Name);
				if (u.Name == _dclJogging.ActiveMechUnit.Name)
					_lbUnits.SelectedIndex = _lbUnits.Items.Count - 1;
			}
		}

		/// <summary>
		/// Makes the unit the jogged one.
		/// </summary>
		public void SelectMechUnit(string name)
		{
			_lbUnits.SelectedItem = name;
		}

		/// <summary>
		/// The coordination frame blinks: shown on one tick, cleared on the next.
		/// </summary>
		public void InvokeOnTimerEvent(bool show)
		{
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(delegate { BackColor = show && _mecCoord.ActiveIsCoordinated ? Color.FromArgb(255, 240, 160) : Color.FromArgb(255, 255, 192); }));
		}

		private void _lbUnits_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_lbUnits.SelectedIndex < 0 || _units[_lbUnits.SelectedIndex].Name == _dclJogging.ActiveMechUnit.Name)
				return;
			_dclJogging.ActiveMechUnit = _units[_lbUnits.SelectedIndex];
			_timer.Enabled = _mecCoord.ActiveIsCoordinated;
			if (TimerEnabledChanged != null)
				TimerEnabledChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The task panel: a check box per task of the controller's task panel; the checked tasks run
	/// on start.
	/// </summary>
	public class TpsTaskForm : TpsQuickSetBase
	{
		private Rapid _dclRapid;
		private System.Windows.Forms.CheckedListBox _lbTasks;

		public TpsTaskForm(Rapid dclRapid, Controller dclController, TpsQuickFormModes mode, TpsQuickBarInfo qBarInfo)
			: base(mode, qBarInfo)
		{
			_dclRapid = dclRapid;
			RightCaption = "Tasks";
			CmdHalfOrDoubleVisible = false;
			_lbTasks = new System.Windows.Forms.CheckedListBox();
			_lbTasks.Font = TpsFont.Font12b;
			_lbTasks.CheckOnClick = true;
			_lbTasks.Bounds = new Rectangle(10, TopBorderOffset + 5, SmallWidth - 30, qBarInfo.Height - TopBorderOffset - 60);
			foreach (Rapid.TaskPanelItem t in _dclRapid.GetTaskPanel())
				_lbTasks.Items.Add(t.Name, t.State == TaskSelectionState.Selected);
			_lbTasks.ItemCheck += new ItemCheckEventHandler(_lbTasks_ItemCheck);
			Controls.Add(_lbTasks);
		}

		/// <summary>
		/// Selects or deselects a task as its check box does.
		/// </summary>
		public void SelectTask(string task, bool selected)
		{
			_lbTasks.SetItemChecked(_lbTasks.Items.IndexOf(task), selected);
		}

		private void _lbTasks_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			_dclRapid.SetTaskSelection((string)_lbTasks.Items[e.Index], e.NewValue == CheckState.Checked);
		}
	}
}

namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System.Collections;
	using DRAVEVIO.Robotics.Controllers.MotionDomain;

	/// <summary>
	/// A mechanical unit as the teach views list it: its name, the unit and its kind.
	/// </summary>
	public class TpsMechUnitDisplay
	{
		public enum ClassTypes
		{
			Robot,
			Manipulator
		}

		private MechUnit _mechUnit;
		private ClassTypes _classType;
		private string _coordinateSystem;

		public TpsMechUnitDisplay(MechUnit mechUnit, ClassTypes classType, string coordinateSystem)
		{
			_mechUnit = mechUnit;
			_classType = classType;
			_coordinateSystem = coordinateSystem;
		}

		public string MechUnitName
		{
			get { return _mechUnit.Name; }
		}

		public MechUnit MechUnit
		{
			get { return _mechUnit; }
		}

		public ClassTypes ClassType
		{
			get { return _classType; }
		}

		public override string ToString()
		{
			return _coordinateSystem.Length > 0 ? MechUnitName + " (" + _coordinateSystem + ")" : MechUnitName;
		}
	}

	/// <summary>
	/// Helpers of the teach views.
	/// </summary>
	public class TpsTeachHelper
	{
		/// <summary>
		/// Adds the unit to the list; the active jog unit goes first.
		/// </summary>
		public static void AddMechUnitsDisplayAndGetCurrent(ArrayList list, MechUnitInfo info, MotionDomain.CoordinatedMechUnit mechUnit,
			TpsMechUnitDisplay.ClassTypes classType, bool onlyActivated, bool onlyWithTcp, string coordinateSystem)
		{
			if (onlyActivated && !info.Activated)
				return;
			TpsMechUnitDisplay display = new TpsMechUnitDisplay(mechUnit, classType, coordinateSystem);
			using (Jogging jogging = new Jogging())
			{
				if (jogging.ActiveMechUnit != null && jogging.ActiveMechUnit.Name == info.Name)
					list.Insert(0, display);
				else
					list.Add(display);
			}
		}
	}

	/// <summary>
	/// Picks one of the listed mechanical units; a tap sets it as the jogged unit and closes the form.
	/// </summary>
	public class TpsPickAMechUnitForm : Form
	{
		private ListBox _lbUnits = new ListBox();
		private ArrayList _units;

		public TpsPickAMechUnitForm(ArrayList units)
		{
			_units = units;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			ControlBox = false;
			Size = new Size(250, 200);
			_lbUnits.Dock = DockStyle.Fill;
			_lbUnits.Font = TpsFont.Font12b;
			foreach (TpsMechUnitDisplay d in units)
				_lbUnits.Items.Add(d);
			_lbUnits.Click += delegate
			{
				if (_lbUnits.SelectedItem != null)
					using (Jogging jogging = new Jogging())
						jogging.ActiveMechUnit = ((TpsMechUnitDisplay)_lbUnits.SelectedItem).MechUnit.Info;
				Close();
			};
			Controls.Add(_lbUnits);
		}

		public int Count
		{
			get { return _units.Count; }
		}

		/// <summary>
		/// Adds a Cancel button that closes the form without a choice.
		/// </summary>
		public void AddCancelButon()
		{
			System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
			cancel.Text = new TpsResourceManager().GetString("COMMON_TXT_CANCEL");
			cancel.Dock = DockStyle.Bottom;
			cancel.Height = 40;
			cancel.Click += delegate { Close(); };
			Controls.Add(cancel);
		}
	}
}
