// Stand-in for the robot controller's motion domain: mechanical units (MechUnit items of the seed) and
// jogging settings (the active unit and, per unit, motion mode, increment, tool, work object and
// payload). Changes are stored in the model and announced from its worker thread.
namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
	/// <summary>Kinds of mechanical unit. Names spelled several ways have equal values.</summary>
	public enum MechanicalUnitType
	{
		None = 0,
		TcpRobot = 1,
		Robot = TcpRobot,
		SingleAxis = 2,
		ExtJointSingleAxis = SingleAxis,
		MultipleAxes = 3,
		GeneralMultiAxis = MultipleAxes,
		Rev = 4,
		Pris = 5,
		Arm = 6
	}

	/// <summary>Jog increments. Names spelled several ways have equal values.</summary>
	public enum IncrementalModeType
	{
		None = 0,
		No = None,
		Small = 1,
		Fine = Small,
		Medium = 2,
		Large = 3,
		Extreme = Large,
		User = 4,
		UserDef = User,
		UserDefined = User
	}
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	public enum CoordinateSystemType
	{
		World = 0,
		Global = World,
		Base = 1,
		Tool = 2,
		Work = 3
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.Controllers.MotionDomain;
	using DRAVEVIO.Robotics.Dcl.Motion;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.VirtualController;

	public enum JogErrorState
	{
		None = 0,
		EnableDevice = 1
	}

	public class JogErrorArgs : EventArgs
	{
		private JogErrorState _state;

		public JogErrorArgs(JogErrorState state)
		{
			_state = state;
		}

		public JogErrorState State
		{
			get { return _state; }
		}
	}

	/// <summary>Joystick direction locks, kept in the model (Joystick item "0").</summary>
	public static class JoyStick
	{
		public static void Lock(bool x, bool y, bool z)
		{
			VcItem j = VcModel.Ensure(VcModel.Root, "Joystick", "0");
			VcModel.Set(j, "lock", (x ? "X" : "") + (y ? "Y" : "") + (z ? "Z" : ""));
		}
	}

	/// <summary>The jogging settings. The active unit is the root attribute jogUnit; each MechUnit item
	/// holds its own motionMode, increment, tool, wobj, payload and totalPayload.</summary>
	public class Jogging : DclBase, IDisposable
	{
		public event EventHandler ActiveMechUnitChanged;
		public event MechUnitDataEventHandler ActiveMechUnitDataChanged;
		public event EventHandler IncrementalModeTypeChanged;
		public event EventHandler JogError;

		public static Jogging CreateDclJogging()
		{
			return new Jogging();
		}

		public Jogging()
		{
			VcModel.Changed += OnChanged;
		}

		protected override void Dispose(bool disposing)
		{
			VcModel.Changed -= OnChanged;
			base.Dispose(disposing);
		}

		private void OnChanged(VcItem item, string attr)
		{
			if (item == VcModel.Root && attr == "jogUnit" && ActiveMechUnitChanged != null)
				ActiveMechUnitChanged(this, EventArgs.Empty);
			else if (item == VcModel.Root && attr == "enableDevice" && !item.Flag(attr) && JogError != null)
				JogError(this, new JogErrorArgs(JogErrorState.EnableDevice));
			else if (item.Kind == "MechUnit" && item == Unit)
			{
				if (attr == "increment" && IncrementalModeTypeChanged != null)
					IncrementalModeTypeChanged(this, EventArgs.Empty);
				if (ActiveMechUnitDataChanged != null)
					ActiveMechUnitDataChanged(new MechUnit(new MechUnitInfo(item)),
						new MechUnitDataEventArgs(attr == "coordinated" ? MechanicalUnitDataChangeReason.CoordinationStateChange
							: attr.StartsWith("incr") ? MechanicalUnitDataChangeReason.IncrDefinition : MechanicalUnitDataChangeReason.Other));
			}
		}

		internal static VcItem Unit
		{
			get
			{
				VcItem u = VcModel.Find("MechUnit", VcModel.Root["jogUnit"]);
				if (u == null && VcModel.Root.Items("MechUnit").Count > 0)
					u = VcModel.Root.Items("MechUnit")[0];
				return u;
			}
		}

		public MechUnitInfo ActiveMechUnit
		{
			get { return new MechUnitInfo(Unit); }
			set { VcModel.Set(VcModel.Root, "jogUnit", value.Name); }
		}

		public MechUnitInfo[] GetMechUnits()
		{
			List<MechUnitInfo> list = new List<MechUnitInfo>();
			foreach (VcItem u in VcModel.Root.Items("MechUnit"))
				list.Add(new MechUnitInfo(u));
			return list.ToArray();
		}

		public MotionModeType ActiveMotionMode
		{
			get { return Controller.Parse(Unit["motionMode"], MotionModeType.None); }
			set { VcModel.Set(Unit, "motionMode", value.ToString()); }
		}

		/// <summary>The motion modes of the active unit: its seed attribute motionModes (comma separated).</summary>
		public MotionModeType[] GetMotionModes()
		{
			List<MotionModeType> list = new List<MotionModeType>();
			foreach (string m in Unit["motionModes"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				list.Add(Controller.Parse(m.Trim(), MotionModeType.None));
			return list.ToArray();
		}

		public IncrementalModeType ActiveIncrement
		{
			get { return Controller.Parse(Unit["increment"], IncrementalModeType.None); }
			set { VcModel.Set(Unit, "increment", value.ToString()); }
		}

		public IncrementalModeType[] GetIncrements()
		{
			return new IncrementalModeType[] { IncrementalModeType.None, IncrementalModeType.Small, IncrementalModeType.Medium, IncrementalModeType.Large, IncrementalModeType.User };
		}

		public IncrementStep NoneIncrStep { get { return new IncrementStep("none"); } }
		public IncrementStep SmallIncrStep { get { return new IncrementStep("small"); } }
		public IncrementStep MediumIncrStep { get { return new IncrementStep("medium"); } }
		public IncrementStep LargeIncrStep { get { return new IncrementStep("large"); } }

		public string ActiveTool
		{
			get { return Unit["tool"]; }
			set { VcModel.Set(Unit, "tool", value); }
		}

		public string ActiveWorkObject
		{
			get { return Unit["wobj"]; }
			set { VcModel.Set(Unit, "wobj", value); }
		}

		public string ActivePayLoad
		{
			get { return Unit["payload"]; }
			set { VcModel.Set(Unit, "payload", value); }
		}

		public string TotalPayLoad
		{
			get { return Unit["totalPayload"]; }
			set { VcModel.Set(Unit, "totalPayload", value); }
		}

		public ModalPayloadActive ModalPayloadMode
		{
			get { return Controller.Parse(VcModel.Root["modalPayload"], ModalPayloadActive.Off); }
		}

		public bool CoordinationExist
		{
			get { return Unit.Flag("coordinated"); }
		}

		public RapidDataInfo[] GetTools() { return Symbols("tooldata"); }
		public RapidDataInfo[] GetWorkObjects() { return Symbols("wobjdata"); }
		public RapidDataInfo[] GetPayLoadObjects() { return Symbols("loaddata"); }

		/// <summary>The RAPID data of one type in the active unit's task.</summary>
		private static RapidDataInfo[] Symbols(string type)
		{
			List<RapidDataInfo> list = new List<RapidDataInfo>();
			VcItem task = VcModel.Find("Task", Unit["task"]);
			if (task != null)
				foreach (VcItem d in task.All("Data"))
					if (d["type"] == type)
						list.Add(new RapidDataInfo(d));
			return list.ToArray();
		}

		/// <summary>The axis being jogged (0 when none) and whether the enabling device is pressed.</summary>
		public void GetJogStatus(ref int axis, ref bool enabled)
		{
			axis = (int)VcModel.Root.Num("jogAxis");
			enabled = VcModel.Root["enableDevice"] == string.Empty || VcModel.Root.Flag("enableDevice");
		}
	}

	/// <summary>The step sizes of one increment (root attributes like smallAxis, smallLinear ...).</summary>
	public class IncrementStep
	{
		private string _prefix;

		internal IncrementStep(string prefix)
		{
			_prefix = prefix;
		}

		public double AxisStep { get { return VcModel.Root.Num(_prefix + "Axis"); } }
		public double LinearStep { get { return VcModel.Root.Num(_prefix + "Linear"); } }
		public double ReorientStep { get { return VcModel.Root.Num(_prefix + "Reorient"); } }
		public double AxisRevStep { get { return VcModel.Root.Num(_prefix + "AxisRev"); } }
		public double AxisPrisStep { get { return VcModel.Root.Num(_prefix + "AxisPris"); } }
	}
}

namespace DRAVEVIO.Robotics.Dcl.Motion
{
	using System;
	using System.Collections;
	using DRAVEVIO.Robotics.Controllers.MotionDomain;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>Motion (jog) modes. Names spelled several ways have equal values: None, Off and LinearMode are
	/// linear jogging; Joint, ExaxAx4Ax6 and ExaxAx7Ax9 are the axis groups 1-3, 4-6 and 7-9.</summary>
	public enum MotionModeType
	{
		None = 0,
		Off = None,
		LinearMode = None,
		Reorient = 2,
		ReorientMode = Reorient,
		Axes1_3 = 3,
		ActiveAxes13 = Axes1_3,
		Joint = Axes1_3,
		Axes4_6 = 4,
		ActiveAxes46 = Axes4_6,
		ExaxAx4Ax6 = Axes4_6,
		Axes7_9 = 5,
		ActiveAxes79 = Axes7_9,
		ExaxAx7Ax9 = Axes7_9,
		Axis123 = 6,
		Axis456 = 7,
		Arm = 9,
		ArmMode = Arm
	}

	public enum MechUnitCoordinatesCode
	{
		NOT_COORDINATED = 0,
		COORDINATED = 1
	}

	public enum MechUnitTypeCode
	{
		ROBOT = 0,
		MANIPULATOR = 1,
		SINGLE = 2
	}

	public enum MotionSwitchState
	{
		SWITCH_OFF = 0,
		SWITCH_ON = 1
	}

	public enum ModalPayloadActive
	{
		Off = 0,
		On = 1,
		Load = On,
		Tool = 2
	}

	public enum MechUnitStatus
	{
		NotCalibrated = 0,
		Calibrated = 1
	}

	public enum UserDefIncStepSizeMode
	{
		Axis = 0,
		Linear = 1,
		Reorient = 2
	}

	public enum MechanicalUnitDataChangeReason
	{
		Other = 0,
		CoordinationStateChange = 1,
		IncrDefinition = 2
	}

	public class MechUnitDataEventArgs : EventArgs
	{
		private MechanicalUnitDataChangeReason _reason;

		public MechUnitDataEventArgs(MechanicalUnitDataChangeReason reason)
		{
			_reason = reason;
		}

		public MechanicalUnitDataChangeReason Reason
		{
			get { return _reason; }
		}
	}

	public delegate void MechUnitDataEventHandler(MechUnit sender, MechUnitDataEventArgs e);

	/// <summary>A mechanical unit of the seed (attributes name, type, axes, task, activated, calibrated).</summary>
	public class MechUnitInfo
	{
		internal VcItem Item;

		internal MechUnitInfo(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public MechanicalUnitType Type
		{
			get { return Controller.Parse(Item["type"], MechanicalUnitType.None); }
		}

		public int NoOfAxis
		{
			get { return (int)Item.Num("axes"); }
		}

		public bool Activated
		{
			get { return Item.Flag("activated"); }
		}

		public string Task
		{
			get { return Item["task"]; }
		}

		/// <summary>Units with a coordinate system (seed attribute coordSystem) are coordinated.</summary>
		public MechUnitCoordinatesCode CoordinatesType
		{
			get { return Item["coordSystem"] == string.Empty ? MechUnitCoordinatesCode.NOT_COORDINATED : MechUnitCoordinatesCode.COORDINATED; }
		}

		/// <summary>TCP robots are robots; other units with axes are manipulators.</summary>
		public MechUnitTypeCode MechUnitType
		{
			get { return Type == MechanicalUnitType.TcpRobot ? MechUnitTypeCode.ROBOT : NoOfAxis > 1 ? MechUnitTypeCode.MANIPULATOR : MechUnitTypeCode.SINGLE; }
		}
	}

	public class MechUnitInfoCollection : ArrayList
	{
		public new MechUnitInfo this[int index]
		{
			get { return (MechUnitInfo)base[index]; }
			set { base[index] = value; }
		}
	}

	/// <summary>Motion services of a controller.</summary>
	public class MotionDomain
	{
		public MotionDomain(Controller controller)
		{
		}

		/// <summary>A unit with a coordinate system (its seed attribute coordSystem).</summary>
		public class CoordinatedMechUnit : MechUnit
		{
			public CoordinatedMechUnit(MechUnitInfo info) : base(info)
			{
			}

			public string CoordinateSystem
			{
				get { return Info.Item["coordSystem"]; }
			}
		}
	}

	/// <summary>The motion server: the units and the lead-through switch (root attribute leadThrough).</summary>
	public class MotionServer : DclBase, IDisposable
	{
		private MotionSwitchState _pending;

		public MotionServer()
		{
			_pending = LeadThroughMotionActivationState;
		}

		public MechUnit[] MechanicalUnits
		{
			get
			{
				System.Collections.Generic.List<MechUnit> list = new System.Collections.Generic.List<MechUnit>();
				foreach (VcItem u in VcModel.Root.Items("MechUnit"))
					list.Add(new MotionDomain.CoordinatedMechUnit(new MechUnitInfo(u)));
				return list.ToArray();
			}
		}

		/// <summary>The switch as applied; a set takes effect at ApplyConfigurationChanges.</summary>
		public MotionSwitchState LeadThroughMotionActivationState
		{
			get { return Controller.Parse(VcModel.Root["leadThrough"], MotionSwitchState.SWITCH_OFF); }
			set { _pending = value; }
		}

		public void ApplyConfigurationChanges()
		{
			VcModel.Set(VcModel.Root, "leadThrough", _pending.ToString());
		}
	}

	/// <summary>The motion system: its mechanical units.</summary>
	public class Motion : DclBase, IDisposable
	{
		public MechUnitInfoCollection MechUnits
		{
			get
			{
				MechUnitInfoCollection c = new MechUnitInfoCollection();
				foreach (VcItem u in VcModel.Root.Items("MechUnit"))
					c.Add(new MechUnitInfo(u));
				return c;
			}
		}
	}

	public partial class MechUnit : DclBase, IDisposable
	{
		private MechUnitInfo _info;

		public MechUnit(MechUnitInfo info)
		{
			_info = info;
		}

		public MechUnitInfo Info
		{
			get { return _info; }
		}

		public MechUnitInfo MechUnitInfo
		{
			get { return _info; }
		}

		public string Name
		{
			get { return _info.Name; }
		}

		public MechanicalUnitType Type
		{
			get { return _info.Type; }
		}

		public string Task
		{
			get { return _info.Task; }
		}

		public static MechUnitStatus GetMechUnitStatus(MechUnitInfo info)
		{
			return info.Item.Flag("calibrated") ? MechUnitStatus.Calibrated : MechUnitStatus.NotCalibrated;
		}

		public double GetUserDefIncStepSize(UserDefIncStepSizeMode mode)
		{
			return _info.Item.Num("incr" + mode);
		}

		public void SetUserDefIncStepSize(UserDefIncStepSizeMode mode, double value)
		{
			// The largest step the controller takes (seed attributes incrLimitAxis, incrLimitLinear, incrLimitReorient).
			string limit = VcModel.Root["incrLimit" + mode];
			if (limit != string.Empty && (value < 0 || value > VcModel.Root.Num("incrLimit" + mode)))
				throw new ArgumentOutOfRangeException("value", value, "0 to " + limit);
			VcModel.Set(_info.Item, "incr" + mode, VcModel.Fmt(value));
		}

		/// <summary>Updates the revolution counters: the unit counts as calibrated afterwards.</summary>
		public void UpdateRevolutionCounters()
		{
			VcModel.Set(_info.Item, "calibrated", "true");
		}
	}
}
