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

	public enum IPMethod
	{
		NotConfigured = 0,
		Fixed = 1,
		DHCP = 2
	}

	public partial class Controller : DclBase, IDisposable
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
			ManualFull = 3,
			ManualFullSpeed = ManualFull,
			MANUAL = ManualFull,
			Auto = 4,
			Automatic = Auto,
			AUTO = Auto,
			AutoMotorsOff = 5,
			AutoTest = 6,
			ManualFullSpeedTest = 8,
			ManualAutomatic = 7
		}

		/// <summary>A UAS grant of the logged-on user (Grant items of a User in the seed; value "true"/"false").</summary>
		public class Grant
		{
			private string _name;
			private string _value;

			public Grant(string name, string value)
			{
				_name = name;
				_value = value;
			}

			public string Name
			{
				get { return _name; }
			}

			public string Value
			{
				get { return _value; }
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

		public enum AutoConditionType
		{
			DisabledTasks = 0,
			BlockedSignals = 1,
			IllegalEntryPointMsg = 2,
			SpeedOverride = 3,
			UntilStop = 4,
			StopAtBreakPoints = 5,
			RapidSpyTrace = 6
		}

		public enum AutoConditionConfiguration
		{
			Enable = 0,
			SimulationIO = 1,
			MovePP = 2,
			Remove = 3,
			Started = 4,
			On = 5
		}

		/// <summary>A condition that the change to automatic reports (AutoCondition items of the seed).</summary>
		public class AutoCondition
		{
			private VcItem _item;

			internal AutoCondition(VcItem item)
			{
				_item = item;
			}

			public AutoConditionType Type
			{
				get { return Parse(_item["type"], AutoConditionType.DisabledTasks); }
			}

			public AutoConditionConfiguration Config
			{
				get { return Parse(_item["config"], AutoConditionConfiguration.Enable); }
			}
		}

		public class OperatingModeTypeArgs : EventArgs
		{
			private OperatingModeType _mode;

			public OperatingModeTypeArgs(OperatingModeType mode)
			{
				_mode = mode;
			}

			public OperatingModeType OperatingMode
			{
				get { return _mode; }
			}

			public AutoCondition[] AutoConditions
			{
				get
				{
					List<AutoCondition> list = new List<AutoCondition>();
					foreach (VcItem a in VcModel.Root.Items("AutoCondition"))
						list.Add(new AutoCondition(a));
					return list.ToArray();
				}
			}

			public DRAVEVIO.Robotics.Dcl.Rapid.ExecutionCycle ExecutionCycle
			{
				get { return Parse(VcModel.Controller["executionCycle"], default(DRAVEVIO.Robotics.Dcl.Rapid.ExecutionCycle)); }
			}
		}

		public class SpeedTypeArgs : EventArgs
		{
			private int _ratio;

			public SpeedTypeArgs(int ratio)
			{
				_ratio = ratio;
			}

			public int SpeedRatio
			{
				get { return _ratio; }
			}
		}

		/// <summary>A remote client's request for manual-mode privileges (the root's MastershipRequest item).</summary>
		public class MastershipPrivilegesArgs : EventArgs
		{
			private VcItem _item;

			internal MastershipPrivilegesArgs(VcItem item)
			{
				_item = item;
			}

			public bool RequestType
			{
				get { return _item["request"] == "want"; }
			}

			public string UserID
			{
				get { return _item["userId"]; }
			}

			public string UserAlias
			{
				get { return _item["alias"]; }
			}

			public string Location
			{
				get { return _item["location"]; }
			}

			public string Appl
			{
				get { return _item["application"]; }
			}

			public string Privileges
			{
				get { return _item["privileges"]; }
			}
		}

		public delegate void SpeedChangeHandler(object sender, SpeedTypeArgs data);
		public delegate void MastershipPrivilegesHandler(object sender, MastershipPrivilegesArgs e);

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

		public partial class BackupEventArgs : EventArgs
		{
		}

		public partial class ConnectionArgs : EventArgs
		{
		}

		public delegate void BackupEventHandler(object sender, BackupEventArgs e);
		public delegate void ConnectionHandler(object sender, ConnectionArgs args);
		public delegate void StateChangeHandler(object sender, StateTypeArgs data);
		public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs data);
		#endregion

		private static readonly List<Controller> _instances = new List<Controller>();
		private static bool _subscribed;

		public event StateChangeHandler StateChange;
		public event SpeedChangeHandler SpeedRatioChange;
		public event MastershipPrivilegesHandler MasterShipOtherClient;
		public event OperatingModeChangeHandler OperatingModeChange;

		public Controller()
		{
			lock (_instances)
			{
				if (!_subscribed)
					VcModel.Changed += OnModelChanged;
				_subscribed = true;
				_instances.Add(this);
			}
			VirtualControllerWindow.OpenIfWanted();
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
				else if (attr == "speedRatio" && c.SpeedRatioChange != null)
					c.SpeedRatioChange(c, new SpeedTypeArgs((int)item.Num("speedRatio")));
				else if (attr == "mastershipRequest" && c.MasterShipOtherClient != null)
					c.MasterShipOtherClient(c, c.GetPendingRMMPRequest());
			}
		}

		public static T Parse<T>(string text, T fallback)
		{
			try
			{
				// The exact name first: names that differ only in case (Manual, MANUAL) are other values.
				return (T)Enum.Parse(typeof(T), text, !Enum.IsDefined(typeof(T), text));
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

		public void GetCurrentUser(out string user)
		{
			user = VcModel.Controller["user"];
		}

		public Grant[] GetUserGrants(string user)
		{
			List<Grant> list = new List<Grant>();
			VcItem u = VcModel.Find("User", user);
			if (u != null)
				foreach (VcItem g in u.Items("Grant"))
					list.Add(new Grant(g.Name, g["value"] == string.Empty ? "true" : g["value"]));
			return list.ToArray();
		}

		/// <summary>The grant when the logged-on user holds it, else null.</summary>
		public Grant CheckUASRights(string grant)
		{
			foreach (Grant g in GetUserGrants(VcModel.Controller["user"]))
				if (g.Name == grant && g.Value != "false")
					return g;
			return null;
		}

		/// <summary>Whether the logged-on user holds the grant, and the grant itself.</summary>
		public bool GetUserGrant(string grant, out Grant granted)
		{
			granted = CheckUASRights(grant);
			return granted != null;
		}

		/// <summary>The speed override in percent; a change raises SpeedRatioChange.</summary>
		public int SpeedRatio
		{
			get { return (int)VcModel.Controller.Num("speedRatio"); }
			set { VcModel.Set(VcModel.Controller, "speedRatio", value.ToString()); }
		}

		public DRAVEVIO.Robotics.Dcl.Cfg.CfgDomain.CfgTransaction BeginReadTransaction(string domainPath)
		{
			return new DRAVEVIO.Robotics.Dcl.Cfg.CfgDomain.CfgTransaction();
		}

		public DRAVEVIO.Robotics.Dcl.IOSystem.IOSystem IOSystem
		{
			get { return new DRAVEVIO.Robotics.Dcl.IOSystem.IOSystem(); }
		}

		/// <summary>Takes mastership of a resource; a resource held by another client is refused.</summary>
		public void RequestMaster(MastershipResource resource)
		{
			VcItem m = VcModel.Ensure(VcModel.Root, "Mastership", resource.ToString());
			if (m["holder"] != string.Empty && m["holder"] != "pendant")
				throw new MasterRejectException((int)ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT, "RequestMaster", "Controller", resource.ToString());
			VcModel.Set(m, "holder", "pendant");
		}

		public void ReleaseMaster(MastershipResource resource)
		{
			VcModel.Set(VcModel.Ensure(VcModel.Root, "Mastership", resource.ToString()), "holder", string.Empty);
		}

		public MastershipPrivilegesArgs GetPendingRMMPRequest()
		{
			return new MastershipPrivilegesArgs(VcModel.Ensure(VcModel.Root, "MastershipRequest", "pending"));
		}

		public void GrantManualModePrivileges(string userId, string privileges)
		{
			VcModel.Set(VcModel.Ensure(VcModel.Root, "MastershipRequest", "pending"), "answer", "granted " + privileges);
		}

		public void DenyManualModePrivileges(string userId)
		{
			VcModel.Set(VcModel.Ensure(VcModel.Root, "MastershipRequest", "pending"), "answer", "denied");
		}

		/// <summary>The operator has acknowledged the change to automatic.</summary>
		public void AcknowledgeAutoChange()
		{
			VcModel.Set(VcModel.Controller, "modeAcknowledged", OperatingMode.ToString());
			CompleteModeChange(OperatingModeType.AutoTest, "Auto");
		}

		public void AcknowledgeManualFullSpeedChange()
		{
			VcModel.Set(VcModel.Controller, "modeAcknowledged", OperatingMode.ToString());
			CompleteModeChange(OperatingModeType.ManualFullSpeedTest, "ManualFull");
		}

		public string Name
		{
			get { return VcModel.Controller["controllerName"]; }
		}

		public string Id
		{
			get { return VcModel.Controller["id"]; }
		}

		public string SystemName
		{
			get { return VcModel.Controller["name"]; }
		}

		/// <summary>The systems installed on the controller (InstalledSystem items), or null when there are none.</summary>
		public string[] InstalledSystems
		{
			get
			{
				List<string> list = new List<string>();
				foreach (VcItem i in VcModel.Root.Items("InstalledSystem"))
					list.Add(i.Name);
				return list.Count == 0 ? null : list.ToArray();
			}
		}

		public IPMethod IPConfiguration
		{
			get { return Parse(VcModel.Controller["ipMethod"], IPMethod.NotConfigured); }
		}

		public void GetIPSettings(ref string ip, ref string subnet, ref string gateway)
		{
			ip = VcModel.Controller["ip"];
			subnet = VcModel.Controller["subnet"];
			gateway = VcModel.Controller["gateway"];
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
