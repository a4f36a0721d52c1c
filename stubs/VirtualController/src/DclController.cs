// Stand-in for the robot controller's Dcl Controller class: state, operating mode, users and grants,
// mastership, backup and restore, options and system values, all kept in the controller model (the root
// item of VirtualController.xml). Changes made here or in the "Virtual controller" window raise the
// events from the model's worker thread.
namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using DRAVEVIO.Robotics.VirtualController;

	public enum MastershipResource
	{
		Rapid = 0,
		Edit = Rapid,
		Motion = 1,
		MotionSystem = Motion,
		HotEdit = 2,
		ControllerConfiguration = 3,
		HighOutputSignals = 4,
		UserInterface = 5
	}

	public class Controller : DclBase, IDisposable
	{
		#region Nested types
		/// <summary>Controller states. Names spelled several ways have equal values.</summary>
		public enum StateType
		{
			Unknown = 0,
			Empty = Unknown,
			Init = 1,
			MotorsOff = 2,
			MotorsOn = 3,
			Running = MotorsOn,
			GuardStop = 4,
			EmergencyStop = 5,
			NoExecPower = 6,
			SysFail = 7,
			SystemFail = SysFail,
			SystemFailure = SysFail,
			SYSTEMFAILURE = SysFail,
			Closed = 8
		}

		/// <summary>Operating modes (the mode key). Names spelled several ways have equal values.</summary>
		public enum OperatingModeType
		{
			Unknown = 0,
			Simulation = Unknown,
			Init = 1,
			ManualReduced = 2,
			Manual = ManualReduced,
			MANUAL = ManualReduced,
			ManualFull = 3,
			ManualFullSpeed = ManualFull,
			Auto = 4,
			Automatic = Auto,
			AUTO = Auto,
			AutoMotorsOff = 5,
			AutoTest = 6,
			ManualFullSpeedTest = 8,
			ManualAutomatic = 7
		}

		public class Grant
		{
			private string _name;

			public Grant(string name)
			{
				_name = name;
			}

			public string Name
			{
				get { return _name; }
			}
		}

		public class StateTypeArgs : EventArgs
		{
			private StateType _state;

			public StateTypeArgs(StateType state)
			{
				_state = state;
			}

			public StateType State
			{
				get { return _state; }
			}
		}

		public class OperatingModeTypeArgs : EventArgs
		{
			private OperatingModeType _mode;

			public OperatingModeTypeArgs(OperatingModeType mode)
			{
				_mode = mode;
			}

			public OperatingModeType Mode
			{
				get { return _mode; }
			}
		}

		[Flags]
		public enum RestoreInclude
		{
			Configuration = 1,
			RapidModules = 2,
			All = Configuration | RapidModules
		}

		[Flags]
		public enum RestoreIgnore
		{
			None = 0,
			SystemId = 1,
			TemplateId = 2,
			All = SystemId | TemplateId
		}

		public enum RestartModeType
		{
			WarmStart = 0,
			ColdStart = 1
		}

		public class BackupEventArgs : EventArgs
		{
		}

		public class ConnectionArgs : EventArgs
		{
		}

		public delegate void BackupEventHandler(object sender, BackupEventArgs e);
		public delegate void ConnectionHandler(object sender, ConnectionArgs args);
		public delegate void StateChangeHandler(object sender, StateTypeArgs data);
		public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs data);
		#endregion

		private static readonly List<Controller> _instances = new List<Controller>();

		public event StateChangeHandler StateChange;
		public event OperatingModeChangeHandler OperatingModeChange;

		public Controller()
		{
			lock (_instances)
			{
				if (_instances.Count == 0)
					VcModel.Changed += OnModelChanged;
				_instances.Add(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (_instances)
				_instances.Remove(this);
			base.Dispose(disposing);
		}

		private static void OnModelChanged(VcItem item, string attr)
		{
			if (item != VcModel.Controller)
				return;
			Controller[] all;
			lock (_instances)
				all = _instances.ToArray();
			foreach (Controller c in all)
			{
				if (attr == "state" && c.StateChange != null)
					c.StateChange(c, new StateTypeArgs(c.State));
				else if (attr == "operatingMode" && c.OperatingModeChange != null)
					c.OperatingModeChange(c, new OperatingModeTypeArgs(c.OperatingMode));
			}
		}

		internal static T Parse<T>(string text, T fallback)
		{
			try
			{
				return (T)Enum.Parse(typeof(T), text, true);
			}
			catch (ArgumentException)
			{
				return fallback;
			}
		}

		/// <summary>Logs a user on; the user and password must be in the seed's Users.</summary>
		public void Logon(string user, string password)
		{
			VcItem u = VcModel.Find("User", user);
			if (u == null || u["password"] != password)
				throw new UasRejectException((int)ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, "Logon", "Controller", user);
			VcModel.Set(VcModel.Controller, "user", u.Name);
		}

		public void LogOff()
		{
			VcModel.Set(VcModel.Controller, "user", string.Empty);
		}

		/// <summary>Waits until the controller has loaded its files: the virtual one has them at once.</summary>
		public void SyncWithFileLoading()
		{
			VcItem r = VcModel.Root;
		}

		public StateType State
		{
			get { return Parse(VcModel.Controller["state"], StateType.Unknown); }
		}

		public OperatingModeType OperatingMode
		{
			get { return Parse(VcModel.Controller["operatingMode"], OperatingModeType.Unknown); }
		}
	}
}
