// Stand-in for the robot controller's PC SDK RAPID domain (DRAVEVIO.Robotics.Controllers.RapidDomain):
// tasks, modules and RAPID data of the same controller model as the Dcl classes. RAPID is not
// interpreted: Start sets the execution state; a routine call is recorded in the task.
namespace DRAVEVIO.Robotics.Controllers
{
	using System;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>
	/// Maps the controller model onto SDK-shaped objects: each Task, Module, RapidData, RapidSymbol
	/// and MechanicalUnit keeps the VcItem it was built from and reads its attributes on every
	/// call, so later writes to the model show through. The controller item's state and mode texts
	/// are parsed as Dcl enums and mapped across; anything unmapped gives Unknown for the state and
	/// Init for the mode. Each event hooks VcModel.Changed when its first handler arrives, unhooks
	/// when the last leaves, and passes on only changes to its own item and attribute. Start leaves
	/// its checks to the Dcl Rapid class.
	/// </summary>
	public enum ControllerState
	{
		Init = 0,
		MotorsOff = 1,
		MotorsOn = 2,
		GuardStop = 3,
		EmergencyStop = 4,
		SystemFailure = 5,
		Unknown = 6
	}

	public enum ControllerOperatingMode
	{
		Init = 0,
		Auto = 1,
		ManualReduced = 2,
		ManualFullSpeed = 3,
		AutoChange = 4,
		ManualFullSpeedChange = 5,
		NotApplicable = 6
	}

	public partial class Controller
	{
		private RapidDomain.Rapid _rapid = new RapidDomain.Rapid();
		private EventHandler _modeChanged;

		public RapidDomain.Rapid Rapid
		{
			get { return _rapid; }
		}

		public MotionDomain.MotionSystem MotionSystem
		{
			get { return new MotionDomain.MotionSystem(); }
		}

		public ControllerState State
		{
			get
			{
				switch (DRAVEVIO.Robotics.Dcl.Controller.Parse(VcModel.Controller["state"], DRAVEVIO.Robotics.Dcl.Controller.StateType.Unknown))
				{
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.MotorsOn: return ControllerState.MotorsOn;
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.MotorsOff: return ControllerState.MotorsOff;
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.GuardStop: return ControllerState.GuardStop;
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.EmergencyStop: return ControllerState.EmergencyStop;
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.SysFail: return ControllerState.SystemFailure;
					case DRAVEVIO.Robotics.Dcl.Controller.StateType.Init: return ControllerState.Init;
				}
				return ControllerState.Unknown;
			}
		}

		/// <summary>The operating mode of the model (its Dcl names mapped to the PC SDK ones).</summary>
		public ControllerOperatingMode OperatingMode
		{
			get
			{
				switch (DRAVEVIO.Robotics.Dcl.Controller.Parse(VcModel.Controller["operatingMode"], DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Unknown))
				{
					case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Auto: return ControllerOperatingMode.Auto;
					case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ManualReduced: return ControllerOperatingMode.ManualReduced;
					case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ManualFull: return ControllerOperatingMode.ManualFullSpeed;
				}
				return ControllerOperatingMode.Init;
			}
		}

		public event EventHandler OperatingModeChanged
		{
			add
			{
				if (_modeChanged == null)
					VcModel.Changed += OnChanged;
				_modeChanged += value;
			}
			remove
			{
				_modeChanged -= value;
				if (_modeChanged == null)
					VcModel.Changed -= OnChanged;
			}
		}

		private void OnChanged(VcItem item, string attr)
		{
			EventHandler h = _modeChanged;
			if (item == VcModel.Controller && attr == "operatingMode" && h != null)
				h(this, EventArgs.Empty);
		}
	}
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	using System;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.VirtualController;

	public enum RegainMode
	{
		None = 0,
		NoRegain = None,
		Normal = 1,
		Regain = Normal,
		RegainNoIntrptClear = 2,
		RestartFwd = 3
	}

	public enum ExecutionMode
	{
		Continuous = 0,
		Continue = Continuous,
		Cycle = 1,
		StepIn = 2,
		StepOver = 3,
		StepOut = 4
	}

	public enum ExecutionStatus
	{
		Stopped = 0,
		Running = 1
	}

	public enum ExecutionState
	{
		Stopped = 0,
		Running = 1
	}

	public enum ExecutionType
	{
		None = 0,
		Forward = 1,
		Backward = 2
	}

	public enum StartResult
	{
		Ok = 0,
		Started = Ok,
		NotStarted = 1,
		NotPossibleForward = 2,
		NotPossibleBackward = 3,
		RegainModeFileMismatch = 4,
		RegainModeFileMismatchNonClearIntrpt = 5,
		StartPathRemaining = 6
	}

	public class Rapid : IDisposable
	{
		private EventHandler _statusChanged;

		public Task[] GetTasks()
		{
			List<Task> list = new List<Task>();
			foreach (VcItem t in VcModel.Root.Items("Task"))
				list.Add(new Task(t));
			return list.ToArray();
		}

		public Task GetTask(string name)
		{
			return new Task(new DRAVEVIO.Robotics.Dcl.Rapid.TaskInfo(name).Item);
		}

		/// <summary>The datum at task/module/name.</summary>
		public RapidData GetRapidData(params string[] path)
		{
			VcItem data = path.Length > 2 ? DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo.Find(path[0], path[1], path[2]) : null;
			if (data == null)
				throw new ArgumentException("No RAPID data " + string.Join("/", path));
			return new RapidData(data);
		}

		public ExecutionStatus ExecutionStatus
		{
			get { return DRAVEVIO.Robotics.Dcl.Controller.Parse(VcModel.Controller["executionState"], ExecutionStatus.Stopped); }
		}

		public event EventHandler ExecutionStatusChanged
		{
			add
			{
				if (_statusChanged == null)
					VcModel.Changed += OnChanged;
				_statusChanged += value;
			}
			remove
			{
				_statusChanged -= value;
				if (_statusChanged == null)
					VcModel.Changed -= OnChanged;
			}
		}

		private void OnChanged(VcItem item, string attr)
		{
			EventHandler h = _statusChanged;
			if (item == VcModel.Controller && attr == "executionState" && h != null)
				h(this, EventArgs.Empty);
		}

		/// <summary>Starts all enabled normal tasks (RAPID is not interpreted); refused unless motors are on.
		/// Off the path without a regain mode it answers RegainModeFileMismatch.</summary>
		public StartResult Start(RegainMode regain, ExecutionMode mode)
		{
			DRAVEVIO.Robotics.Dcl.Rapid.Rapid r = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid();
			DRAVEVIO.Robotics.Dcl.Rapid.StartResult res = r.Start(regain != RegainMode.None ? DRAVEVIO.Robotics.Dcl.Rapid.RegainMode.Normal : DRAVEVIO.Robotics.Dcl.Rapid.RegainMode.None,
				DRAVEVIO.Robotics.Dcl.Rapid.StartCheck.DefaultCheck, DRAVEVIO.Robotics.Dcl.Rapid.RobUseTSPState.No, DRAVEVIO.Robotics.Dcl.Rapid.ExecutionMode.Continuous);
			r.Dispose();
			if (res == DRAVEVIO.Robotics.Dcl.Rapid.StartResult.RegainError)
				return StartResult.RegainModeFileMismatch;
			return res == DRAVEVIO.Robotics.Dcl.Rapid.StartResult.Started ? StartResult.Started : StartResult.NotStarted;
		}

		public void Dispose()
		{
			_statusChanged = null;
			VcModel.Changed -= OnChanged;
		}
	}

	public class Task : IDisposable
	{
		internal VcItem Item;

		internal Task(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public string TaskName
		{
			get { return Item.Name; }
		}

		public bool Enabled
		{
			get { return Item["enabled"] != "false"; }
		}

		public ExecutionState ExecutionState
		{
			get { return DRAVEVIO.Robotics.Dcl.Controller.Parse(Item["executionState"], ExecutionState.Stopped); }
		}

		public ExecutionType ExecutionType
		{
			get { return ExecutionState == ExecutionState.Running ? ExecutionType.Forward : ExecutionType.None; }
		}

		/// <summary>The program's name (task attribute program).</summary>
		public string ProgramName
		{
			get { return Item["program"]; }
		}

		public Module[] GetModules()
		{
			List<Module> list = new List<Module>();
			foreach (VcItem m in Item.Items("Module"))
				list.Add(new Module(m));
			return list.ToArray();
		}

		/// <summary>Records the call of a service routine (task attribute calledRoutine); RAPID is not
		/// interpreted. Refused unless the motors are on; off the path without a regain mode it answers
		/// NotPossibleForward.</summary>
		public StartResult CallRoutine(string routine, RegainMode regain)
		{
			if (VcModel.Controller["state"] != "MotorsOn")
				return StartResult.NotStarted;
			if (DRAVEVIO.Robotics.Dcl.Rapid.Rapid.RegainNeeded(regain != RegainMode.None))
				return StartResult.NotPossibleForward;
			VcModel.Set(Item, "calledRoutine", routine);
			return StartResult.Started;
		}

		/// <summary>Where the program pointer is (task attributes programPointer and programPointerModule).</summary>
		public ProgramPosition ProgramPointer
		{
			get { return new ProgramPosition(Item["programPointerModule"], Item["programPointer"]); }
		}

		public Module GetModule(string name)
		{
			VcItem m = Item.Child("Module", name);
			if (m == null)
				throw new ArgumentException("No module " + name);
			return new Module(m);
		}

		public void CancelRoutine()
		{
			VcModel.Set(Item, "calledRoutine", string.Empty);
		}

		/// <summary>The symbols of the task (its RAPID data).</summary>
		public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name)
		{
			List<RapidSymbol> list = new List<RapidSymbol>();
			foreach (VcItem d in Item.All("Data"))
				if ((dataType == string.Empty || d["type"] == dataType) && (name == string.Empty || d.Name == name))
					list.Add(new RapidSymbol(d));
			return list.ToArray();
		}

		public void Dispose()
		{
		}
	}

	public class ProgramPosition
	{
		private string _module;
		private string _routine;

		internal ProgramPosition(string module, string routine)
		{
			_module = module;
			_routine = routine;
		}

		public string Module
		{
			get { return _module; }
		}

		public string Routine
		{
			get { return _routine; }
		}
	}

	[Flags]
	public enum ModuleAttributes
	{
		None = 0,
		NoStepin = 1,
		ProtectModule = 2,
		ReadOnly = 4
	}

	public class Module : IDisposable
	{
		internal VcItem Item;

		internal Module(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		/// <summary>The module attributes (seed attribute attributes, e.g. "ReadOnly, NoStepin").</summary>
		public ModuleAttributes Attributes
		{
			get { return DRAVEVIO.Robotics.Dcl.Controller.Parse(Item["attributes"], ModuleAttributes.None); }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>A component of a record type.</summary>
	public class SymbolDefinition
	{
		private string _name;

		internal SymbolDefinition(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}

	internal static class RecordTypes
	{
		internal static DataTypeDefinition Definition(string typeName)
		{
			List<SymbolDefinition> list = new List<SymbolDefinition>();
			VcItem rec = VcModel.Find("RecordType", typeName);
			if (rec != null)
				foreach (VcItem c in rec.Items("Component"))
					list.Add(new SymbolDefinition(c.Name));
			return new DataTypeDefinition(list.ToArray());
		}
	}

	public class DataTypeDefinition
	{
		private SymbolDefinition[] _components;

		internal DataTypeDefinition(SymbolDefinition[] components)
		{
			_components = components;
		}

		public SymbolDefinition[] Components
		{
			get { return _components; }
		}
	}

	[Flags]
	public enum SymbolTypes
	{
		Data = 1
	}

	public class RapidSymbolSearchProperties
	{
		public SymbolTypes Types;

		public static RapidSymbolSearchProperties CreateDefault()
		{
			RapidSymbolSearchProperties p = new RapidSymbolSearchProperties();
			p.Types = SymbolTypes.Data;
			return p;
		}
	}

	public class RapidSymbol : IDisposable
	{
		private VcItem _item;

		internal RapidSymbol(VcItem item)
		{
			_item = item;
		}

		public string Name
		{
			get { return _item.Name; }
		}

		/// <summary>task, module, name.</summary>
		public string[] Scope
		{
			get { return new string[] { _item.Up("Task").Name, _item.Parent.Name, _item.Name }; }
		}

		public void Dispose()
		{
		}
	}

	public class DataValueChangedEventArgs : EventArgs
	{
	}

	public delegate void DataValueChangedEventHandler(object sender, DataValueChangedEventArgs e);

	/// <summary>A RAPID value as text; FillFromString replaces the text.</summary>
	public interface IRapidData
	{
		void FillFromString(string value);
	}

	/// <summary>The type of a datum; the record components come from the seed's RecordType items
	/// (Component children with name and type).</summary>
	public class RapidDataType : IDisposable
	{
		private string _name;

		internal RapidDataType(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>A record value split into its components (text values).</summary>
	public class UserDefined : IRapidData, IDisposable
	{
		private List<object> _components = new List<object>();

		public UserDefined()
		{
		}

		public UserDefined(RapidDataType type)
		{
			VcItem rec = VcModel.Find("RecordType", type.Name);
			if (rec != null)
				foreach (VcItem c in rec.Items("Component"))
					_components.Add(RapidText.Of(c["type"], c["type"]));
		}

		public object[] Components
		{
			get { return _components.ToArray(); }
		}

		public void FillFromString(string value)
		{
			List<string> parts = RapidText.Split(value);
			for (int i = 0; i < _components.Count && i < parts.Count; i++)
				((IRapidData)_components[i]).FillFromString(parts[i]);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>A datum of the model (Data item: name, type, storage, value).</summary>
	public class RapidData : IDisposable
	{
		internal VcItem Item;
		private DataValueChangedEventHandler _changed;

		internal RapidData(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public RapidDataType DataType
		{
			get { return new RapidDataType(Item["type"]); }
		}

		/// <summary>The routine the datum is local to, "" for module data.</summary>
		public string RoutineName
		{
			get { return Item["routine"]; }
		}

		public bool IsArray
		{
			get { return Item["value"].TrimStart().StartsWith("[") && Item["array"] == "true"; }
		}

		public IRapidData Value
		{
			get { return new RapidText.Value(Item["value"]); }
			set { VcModel.Set(Item, "value", value.ToString()); }
		}

		/// <summary>Replaces element index (from 1) of an array datum.</summary>
		public void WriteItem(IRapidData value, int index)
		{
			VcModel.Set(Item, "value", RapidText.Replace(Item["value"], index - 1, value.ToString()));
		}

		/// <summary>Element index (from 1) of an array datum.</summary>
		public IRapidData ReadItem(int index)
		{
			return new RapidText.Value(RapidText.Split(Item["value"])[index - 1].Trim());
		}

		public event DataValueChangedEventHandler ValueChanged
		{
			add
			{
				if (_changed == null)
					VcModel.Changed += OnChanged;
				_changed += value;
			}
			remove
			{
				_changed -= value;
				if (_changed == null)
					VcModel.Changed -= OnChanged;
			}
		}

		private void OnChanged(VcItem item, string attr)
		{
			DataValueChangedEventHandler h = _changed;
			if (item == Item && attr == "value" && h != null)
				h(this, new DataValueChangedEventArgs());
		}

		public void Dispose()
		{
			if (_changed != null)
				VcModel.Changed -= OnChanged;
			_changed = null;
		}
	}
}

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.VirtualController;

	public class MotionSystem : System.IDisposable
	{
		public void Dispose()
		{
		}

		public MechanicalUnitCollection GetMechanicalUnits()
		{
			MechanicalUnitCollection c = new MechanicalUnitCollection();
			foreach (VcItem u in VcModel.Root.Items("MechUnit"))
				c.Add(new MechanicalUnit(u));
			return c;
		}
	}

	public class MechanicalUnitCollection : List<MechanicalUnit>
	{
	}

	public class MechanicalUnit
	{
		private VcItem _item;

		internal MechanicalUnit(VcItem item)
		{
			_item = item;
		}

		public string Name
		{
			get { return _item.Name; }
		}

		public bool IsCalibrated
		{
			get { return _item.Flag("calibrated"); }
		}

		public void Dispose()
		{
		}
	}
}
