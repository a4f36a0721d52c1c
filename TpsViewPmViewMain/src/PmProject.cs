using System;
using System.Collections;
using System.Xml;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// Project states. Each file of the view spells them its own way; equal values are one state.
	/// NoProject, Running and Idle also tag flow state requests, so they stay distinct.
	/// </summary>
	public enum StateID
	{
		NoProject = 0, Not_Loaded = 0, PmNotLoaded = 0,
		Ready = 1, Stopped = 1, PmIdle = 1,
		Initiating = 2, Starting_Up = 2,
		Running = 3,
		Idle = 4,
		Stopping = 5,
		Fatal_Error = 6
	}

	public class StateUpdateArgs : EventArgs
	{
		public StateUpdateArgs(StateID state) { State = state; }
		public StateID State { get; private set; }
	}

	public class StateErrorArgs : EventArgs
	{
		public StateErrorArgs(string error, string message) { Error = error; Message = message; }
		public string Error { get; private set; }
		public string Message { get; private set; }
	}

	public delegate void StateUpdateEventHandler(StateUpdateArgs e);
	public delegate void StateErrorEventHandler(StateErrorArgs e);
	public delegate void ProjectRequestFailedEventHandler();

	/// <summary>
	/// The PickMaster project as the pendant sees it: the project open on the PickMaster runtime, its
	/// flows, workareas, operation sets, products and grippers, and the requests to the runtime. State
	/// changes and answers are raised as events from the runtime's thread.
	/// </summary>
	public class PmProject : IDisposable
	{
		/// <summary>Restart options of a flow stopped by an error; the views spell them two ways.</summary>
		public enum Options
		{
			NoOption = 0, NO = 0,
			Continue = 1, CONTINUE = 1,
			Layer = 2, LAYER = 2,
			Pallet = 3, PALLET = 3,
			BackPick = 4, REDOLASTPICK = 4
		}

		/// <summary>How a flow was stopped and the restart option chosen for it.</summary>
		public class FlowInfo
		{
			public enum StopState { NoStop, StopWithInfo, StopWithError }

			public string FlowName;
			public bool Stop;
			public StopState State;
			public Options StartOption;
		}

		public class FlowStateEventArgs : EventArgs
		{
			public string Name;
			public PmFlow.FlowStates State;
			public PmFlow.JobStates jobState;
			public long masterBatchId;
			/// <summary>The StateID the request was tagged with; NoProject for an unrequested change.</summary>
			public int UserData;
		}

		/// <summary>The restart options the project allows.</summary>
		public class RestartOptionSet
		{
			public bool Continue;
			public bool RedoLastPick;
			public bool RestartLayer;
			public bool NextPallet;
		}

		public event StateUpdateEventHandler StateChanged;
		public event StateErrorEventHandler StateError;
		public event ProjectRequestFailedEventHandler ProjectStateRequestFailed;
		public event ProjectRequestFailedEventHandler FlowStateRequestFailed;
		public event ProjectRequestFailedEventHandler FlowStartRequestFailed;
		public event ProjectRequestFailedEventHandler FlowStopRequestFailed;
		public event ProjectRequestFailedEventHandler JobStartRequestFailed;
		public event EventHandler<FlowStateEventArgs> FlowStateChanged;

		private TpsResourceManager _resMan;
		private PmRuntime _runtime;
		private PmrcUplink _link;
		private PmUplink _uplink;
		private StateID _state;
		private PmFlowCollection _flows = new PmFlowCollection();
		private ArrayList _workareas = new ArrayList();
		private ArrayList _operationSets = new ArrayList();
		private ArrayList _products = new ArrayList();
		private ArrayList _grippers = new ArrayList();
		private FlowInfo[] _flowStopInfo = new FlowInfo[0];
		private RestartOptionSet _restartOptions = new RestartOptionSet();

		/// <summary>
		/// Connects to the PickMaster runtime and takes over the project it has open.
		/// </summary>
		public PmProject(TpsResourceManager resMan)
		{
			_resMan = resMan;
			_runtime = PmRuntime.Connect();
			_link = _runtime.Uplink;
			_uplink = new PmUplink(_link);
			_link.ProjectState += OnProjectState;
			_link.FlowState += OnFlowState;
			_link.RequestFailed += OnRequestFailed;
			AvailableProjects = new PmAvailableProjects(_runtime);
			string name = _runtime.LoadedProject;
			if (name != null)
				Load(name);
			_state = (StateID)(int)_runtime.State;
		}

		public StateID CurrentState { get { return _state; } }
		public string ProjectName { get; private set; }
		/// <summary>The date of the project when it was opened.</summary>
		public string ProjectDate { get; set; }
		/// <summary>The date of the project on the runtime, read by CheckDate.</summary>
		public string NewProjectDate { get; private set; }
		/// <summary>The version of the project last checked.</summary>
		public string CurrentVersion { get; private set; }
		/// <summary>The oldest project version this view runs.</summary>
		public string MinVersion { get { return "5.0"; } }
		public PmUplink Uplink { get { return _uplink; } }
		public PmAvailableProjects AvailableProjects { get; private set; }
		public PmFlowCollection FlowCollection { get { return _flows; } }
		public ArrayList WorkareaCollection { get { return _workareas; } }
		public ArrayList OperationSetList { get { return _operationSets; } }
		public ArrayList ProductCollection { get { return _products; } }
		public ArrayList GripperCollection { get { return _grippers; } }
		/// <summary>One entry per flow, in flow order.</summary>
		public FlowInfo[] FlowStopInfo { get { return _flowStopInfo; } }
		public RestartOptionSet RestartOptions { get { return _restartOptions; } }
		/// <summary>Set when a workarea signal of the opened project is missing on the controller.</summary>
		public bool ReportMissingWorkAreaSignal { get; set; }
		/// <summary>Set when an event signal of the opened project is missing on the controller.</summary>
		public bool ReportMissingEventSignal { get; set; }

		/// <summary>
		/// The title of a dialog: PickMaster, the dialog's name, the project and its state.
		/// </summary>
		public string CaptionText(string dialog)
		{
			string text = _resMan.GetString("OPTPM_COMMON_PM");
			if (!string.IsNullOrEmpty(dialog))
				text = string.Format("{0} - {1}", text, dialog);
			if (_state == StateID.NoProject)
				return text;
			string state;
			switch (_state)
			{
				case StateID.Initiating: state = _resMan.GetString("OPTPM_PROD_STARTING"); break;
				case StateID.Running:
				case StateID.Idle: state = _resMan.GetString("OPTPM_PROD_RUNNING"); break;
				case StateID.Fatal_Error: state = _resMan.GetString("OPTPM_PROD_ERROR"); break;
				default: state = _resMan.GetString("OPTPM_PROD_STOPPED"); break;
			}
			return string.Format("{0} - {1}: {2}", text, ProjectName, state);
		}

		private XmlElement Definition(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(_runtime.ProjectXml(name));
			return doc.DocumentElement;
		}

		/// <summary>
		/// Whether the project's version is at least MinVersion; CurrentVersion is set to it.
		/// </summary>
		public bool CheckVersion(string name)
		{
			CurrentVersion = Definition(name).GetAttribute("version");
			return new Version(CurrentVersion).CompareTo(new Version(MinVersion)) >= 0;
		}

		public PmInfo ProjectInfo(string name)
		{
			XmlElement p = Definition(name);
			PmInfo info = new PmInfo();
			info.ProjectName = p.GetAttribute("name");
			info.Line = p.GetAttribute("line");
			info.ProjectDate = p.GetAttribute("date");
			info.Version = p.GetAttribute("version");
			info.User = p.GetAttribute("user");
			info.Computer = p.GetAttribute("computer");
			info.projectDescription = p.GetAttribute("description");
			return info;
		}

		/// <summary>
		/// Opens the project on the runtime and reads its parts; the signals it names are looked up on
		/// the controller.
		/// </summary>
		public void OpenProject(string name)
		{
			_runtime.Open(name);
			_state = StateID.Ready;
			XmlElement p = Load(name);
			ArrayList missing = MissingSignals(p);
			ReportMissingWorkAreaSignal = false;
			ReportMissingEventSignal = false;
			foreach (PmWorkarea w in _workareas)
			{
				ReportMissingWorkAreaSignal |= missing.Contains(w.Signal);
				ReportMissingEventSignal |= missing.Contains(w.EventSignal);
			}
			_grippers.Clear();
			foreach (XmlElement g in p.SelectNodes("Gripper"))
				_grippers.Add(new PmGripper(g.GetAttribute("groupOutput"), !missing.Contains(g.GetAttribute("groupOutput"))));
		}

		/// <summary>Reads the project's parts from its definition, which it returns.</summary>
		private XmlElement Load(string name)
		{
			XmlElement p = Definition(name);
			ProjectName = name;
			ProjectDate = NewProjectDate = p.GetAttribute("date");
			_flows.Clear();
			_workareas.Clear();
			_operationSets.Clear();
			_products.Clear();
			foreach (XmlElement e in p.SelectNodes("Flow"))
				_flows.Add(new PmFlow(e));
			foreach (XmlElement e in p.SelectNodes("Workarea"))
				_workareas.Add(new PmWorkarea(e));
			foreach (XmlElement e in p.SelectNodes("OperationSet"))
				_operationSets.Add(new PmOperationSet(e));
			foreach (XmlElement e in p.SelectNodes("Product"))
				_products.Add(new PmProduct(e));
			XmlElement r = (XmlElement)p.SelectSingleNode("RestartOptions");
			_restartOptions = new RestartOptionSet();
			if (r != null)
			{
				_restartOptions.Continue = r.GetAttribute("continue") == "true";
				_restartOptions.RedoLastPick = r.GetAttribute("redoLastPick") == "true";
				_restartOptions.RestartLayer = r.GetAttribute("layer") == "true";
				_restartOptions.NextPallet = r.GetAttribute("pallet") == "true";
			}
			_flowStopInfo = new FlowInfo[_flows.Count];
			for (int i = 0; i < _flowStopInfo.Length; i++)
			{
				_flowStopInfo[i] = new FlowInfo();
				_flowStopInfo[i].FlowName = _flows.Item(i).Name;
			}
			return p;
		}

		/// <summary>The signals of the project's workareas and grippers (of its definition p) that the
		/// controller does not have.</summary>
		private ArrayList MissingSignals(XmlElement p)
		{
			ArrayList missing = new ArrayList();
			ArrayList names = new ArrayList();
			foreach (PmWorkarea w in _workareas)
			{
				names.Add(w.Signal);
				names.Add(w.EventSignal);
			}
			foreach (XmlElement g in p.SelectNodes("Gripper"))
				names.Add(g.GetAttribute("groupOutput"));
			Controller controller = new Controller();
			try
			{
				foreach (string n in names)
				{
					if (n.Length == 0 || missing.Contains(n))
						continue;
					object signal = null;
					try
					{
						signal = controller.IOSystem.GetSignal(n);
					}
					catch (Exception)
					{
					}
					if (signal == null)
						missing.Add(n);
				}
			}
			finally
			{
				controller.Dispose();
			}
			return missing;
		}

		/// <summary>
		/// Whether the project on the runtime still has the date it was opened with; NewProjectDate is
		/// set to the runtime's date.
		/// </summary>
		public bool CheckDate()
		{
			NewProjectDate = Definition(ProjectName).GetAttribute("date");
			return NewProjectDate == ProjectDate;
		}

		public void StartProject()
		{
			Downlink.Start();
		}

		public void StopProject()
		{
			Downlink.Stop();
		}

		public void RequestFlowStart(string flow)
		{
			Downlink.FlowStart(flow);
		}

		/// <summary>Stops the flow with its stop option.</summary>
		public void RequestFlowStop(string flow)
		{
			PmFlow f = _flows.Item(flow);
			Downlink.FlowStop(flow, f != null ? (PMRC_STOP_OPTION)(int)f.StopOption : PMRC_STOP_OPTION.NoOption);
		}

		/// <summary>Asks for the flow's state; the answer carries the tag in UserData.</summary>
		public void RequestFlowState(string flow, StateID tag)
		{
			Downlink.FlowState(flow, (int)tag);
		}

		public void RequestJobStart(string flow, int operationSetId, int layerCount, int productCount)
		{
			Downlink.JobStart(flow, operationSetId, layerCount, productCount);
		}

		public void RequestJobStop(string flow)
		{
			Downlink.JobStop(flow);
		}

		public void RequestWorkareaState(short index)
		{
			Downlink.WorkareaState(index);
		}

		public void RequestLastAckData(short index)
		{
			Downlink.LastAckData(index);
		}

		public void RequestRecoverData(string flow)
		{
			Downlink.RecoverData(flow);
		}

		public void RequestRedoLastPickAllowed(string flow)
		{
			Downlink.RedoLastPickAllowed(flow);
		}

		public void RequestFlowRestartError(string flow, short queueIndex, PMRC_RESTART_ACTION action)
		{
			Downlink.FlowRestartError(flow, queueIndex, action);
		}

		/// <summary>The tune value (mm) of a workarea on the runtime.</summary>
		public int GetTune(short index)
		{
			return Downlink.GetTune(index);
		}

		public void SetTune(short index, int value)
		{
			Downlink.SetTune(index, value);
		}

		private PmRuntime Downlink
		{
			get
			{
				if (_runtime == null)
					throw new InvalidOperationException("PickMaster: the downlink is stopped.");
				return _runtime;
			}
		}

		/// <summary>No more messages of the runtime are received.</summary>
		public void StopUplink()
		{
			if (_uplink == null)
				return;
			_uplink.Stop();
			_link.ProjectState -= OnProjectState;
			_link.FlowState -= OnFlowState;
			_link.RequestFailed -= OnRequestFailed;
		}

		/// <summary>No more requests are sent to the runtime.</summary>
		public void StopDownlink()
		{
			_runtime = null;
		}

		private void OnProjectState(PMRC_PROJECT_STATE state, string error, string message)
		{
			_state = (StateID)(int)state;
			if (error != null)
			{
				StateErrorEventHandler h = StateError;
				if (h != null)
					h(new StateErrorArgs(error, message));
				return;
			}
			StateUpdateEventHandler s = StateChanged;
			if (s != null)
				s(new StateUpdateArgs(_state));
		}

		private void OnFlowState(string name, PMRC_FLOW_STATE state, PMRC_JOB_STATE jobState, int batchId, int userData)
		{
			PmFlow flow = _flows.Item(name);
			if (flow == null)
				return;
			flow.State = (PmFlow.FlowStates)(int)state;
			flow.JobState = (PmFlow.JobStates)(int)jobState;
			EventHandler<FlowStateEventArgs> h = FlowStateChanged;
			if (h != null)
				h(this, new FlowStateEventArgs { Name = name, State = flow.State, jobState = flow.JobState, masterBatchId = batchId, UserData = userData });
		}

		private void OnRequestFailed(string request, string reason)
		{
			ProjectRequestFailedEventHandler h;
			switch (request)
			{
				case "FlowStart": h = FlowStartRequestFailed; break;
				case "FlowStop": h = FlowStopRequestFailed; break;
				case "FlowState": h = FlowStateRequestFailed; break;
				case "JobStart": h = JobStartRequestFailed; break;
				case "ProjectState": h = ProjectStateRequestFailed; break;
				default: return;
			}
			if (h != null)
				h();
		}

		public void Dispose()
		{
			StopUplink();
			_uplink = null;
			StopDownlink();
		}
	}
}
