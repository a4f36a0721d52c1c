// Stand-in for the PickMaster PC runtime, the server that runs PickMaster projects and commands the
// robot controllers, and for its RC interface (the PMRC_* enums, the message structs, the downlink that
// takes requests and the uplink that brings answers and state messages). Projects, flows and
// workareas are held in memory from the seed file PickMasterRuntime.xml; requests are answered and
// state messages raised from the runtime's own thread. Running jobs are simulated: every tick the
// master workarea of a running flow picks one product; a workarea whose errorAt count is reached goes
// into error, which stops its flow and leaves the project idle until the flow is restarted.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>Queue state of a workarea (target queue), under every spelling the views use.</summary>
	public enum PMRC_TGTQUEUE_STATE
	{
		PMRC_TGTQUEUE_STATE_INVALID = -1, PMRC_TGTQ_INVALID = -1,
		PMRC_TGTQUEUE_STATE_UNUSED0 = 0,
		PMRC_TGTQUEUE_STATE_STARTING = 1, PMRC_TGTQUEUE_STARTING = 1,
		PMRC_TGTQUEUE_STATE_RUNNING = 2, PMRC_TGTQUEUE_RUNNING = 2, TQ_RUNNING = 2,
		PMRC_TGTQUEUE_STATE_PAUSED = 3,
		PMRC_TGTQUEUE_STATE_ERROR = 4, PMRC_TGTQUEUE_ERROR = 4, PMRC_TGTQ_ERROR = 4,
		PMRC_TGTQUEUE_STATE_STOPPING = 5, PMRC_TGTQUEUE_STOPPING = 5,
		PMRC_TGTQUEUE_STATE_STOPPED = 6, PMRC_TGTQUEUE_STOPPED = 6
	}

	/// <summary>How a flow stopped by an error is restarted.</summary>
	public enum PMRC_RESTART_ACTION
	{
		PMRC_MASTER_CONTINUE, PMRC_MASTER_REDO_LAST_PICK, PMRC_MASTER_LAYER, PMRC_MASTER_PALLET
	}

	/// <summary>Kind of operation of a workarea.</summary>
	public enum PMRC_OP_TYPE
	{
		PMRC_OP_PICK_FROM_METHOD, PMRC_OP_PLACE_TO_METHOD
	}

	/// <summary>Project states, in the order of the pendant's StateID.</summary>
	public enum PMRC_PROJECT_STATE
	{
		PMRC_PROJ_NOT_LOADED, PMRC_PROJ_STOPPED, PMRC_PROJ_STARTING, PMRC_PROJ_RUNNING, PMRC_PROJ_IDLE, PMRC_PROJ_STOPPING, PMRC_PROJ_FATAL_ERROR
	}

	/// <summary>Flow states, in the order of the pendant's PmFlow.FlowStates.</summary>
	public enum PMRC_FLOW_STATE
	{
		Created, Connected, Running, FinishingCycle, FinishingLayer, FinishingPallet, Stopped, Paused, Error, EmptyPallet, Ready, Destroyed
	}

	/// <summary>Job states, in the order of the pendant's PmFlow.JobStates.</summary>
	public enum PMRC_JOB_STATE
	{
		StoppedNoJob, RunningJob, StoppingJob
	}

	/// <summary>Stop options, in the order of the pendant's PmFlow.StopOptions.</summary>
	public enum PMRC_STOP_OPTION
	{
		NoOption, FinishCycle, FinishLayer, FinishPallet, Custom
	}

	/// <summary>The queue state message of one workarea.</summary>
	public struct pmrc_queue_state
	{
		public short queue_index;
		public PMRC_TGTQUEUE_STATE queue_state;
	}

	/// <summary>The last acknowledge of one workarea: the batch (operation set) and the products done.</summary>
	public struct pmrc_ack_data
	{
		public short queue_index;
		public int batch_id;
		public int number_of_products_accu;
	}

	/// <summary>The recovery data of one workarea of a flow stopped by an error.</summary>
	public struct pmrc_recovery_data
	{
		public short queue_index;
		public PMRC_TGTQUEUE_STATE queue_state;
		public PMRC_OP_TYPE op_type;
		public int product_id;
		public int rem_products_in_layer;
		public int layer_number;
		public int operations_in_batch;
	}

	public delegate void PmrcProjectStateHandler(PMRC_PROJECT_STATE state, string error, string message);
	public delegate void PmrcFlowStateHandler(string flow, PMRC_FLOW_STATE state, PMRC_JOB_STATE jobState, int batchId, int userData);
	public delegate void PmrcQueueStateHandler(pmrc_queue_state state);
	public delegate void PmrcAckDataHandler(pmrc_ack_data data);
	public delegate void PmrcRecoveryDataHandler(string flow, pmrc_recovery_data master, pmrc_recovery_data[] slaves, short currentSlave, int productsInTool);
	public delegate void PmrcRedoAllowedHandler(string flow, bool allowed);
	public delegate void PmrcRequestFailedHandler(string request, string reason);

	/// <summary>
	/// The messages the runtime sends to its clients. Every one is raised from the runtime's thread.
	/// </summary>
	public class PmrcUplink
	{
		public event PmrcProjectStateHandler ProjectState;
		public event PmrcFlowStateHandler FlowState;
		public event PmrcQueueStateHandler QueueState;
		public event PmrcAckDataHandler AckData;
		public event PmrcRecoveryDataHandler RecoveryData;
		public event PmrcRedoAllowedHandler RedoAllowed;
		public event PmrcRequestFailedHandler RequestFailed;

		internal void OnProjectState(PMRC_PROJECT_STATE s, string e, string m) { PmrcProjectStateHandler h = ProjectState; if (h != null) h(s, e, m); }
		internal void OnFlowState(string f, PMRC_FLOW_STATE s, PMRC_JOB_STATE j, int b, int u) { PmrcFlowStateHandler h = FlowState; if (h != null) h(f, s, j, b, u); }
		internal void OnQueueState(pmrc_queue_state s) { PmrcQueueStateHandler h = QueueState; if (h != null) h(s); }
		internal void OnAckData(pmrc_ack_data d) { PmrcAckDataHandler h = AckData; if (h != null) h(d); }
		internal void OnRecoveryData(string f, pmrc_recovery_data m, pmrc_recovery_data[] s, short c, int p) { PmrcRecoveryDataHandler h = RecoveryData; if (h != null) h(f, m, s, c, p); }
		internal void OnRedoAllowed(string f, bool a) { PmrcRedoAllowedHandler h = RedoAllowed; if (h != null) h(f, a); }
		internal void OnRequestFailed(string r, string why) { PmrcRequestFailedHandler h = RequestFailed; if (h != null) h(r, why); }
	}

	/// <summary>
	/// The PickMaster runtime: its projects from the seed file, the loaded project, and the requests of
	/// the downlink. A request that names something unknown throws an exception whose message starts
	/// with "PickMaster"; the answers come through Uplink.
	/// </summary>
	public class PmRuntime : IDisposable
	{
		private class Workarea
		{
			public short Index; public string Name; public int ErrorAt; public bool ErrorDone;
			public PMRC_TGTQUEUE_STATE State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STOPPED;
			public int BatchId; public int Products; public int Tune;
		}

		private class Flow
		{
			public string Name; public short Master; public short[] Slaves;
			public PMRC_FLOW_STATE State = PMRC_FLOW_STATE.Created;
			public PMRC_JOB_STATE Job = PMRC_JOB_STATE.StoppedNoJob;
			public PMRC_STOP_OPTION StopOption;
			public int BatchId, PerLayer = 1, Layers = 1, Layer = 1, InLayer, InTool;
			public short CurrentSlave = -1;
		}

		private static PmRuntime _instance;
		private static string _seedFile;

		private readonly object _lock = new object();
		private XmlDocument _seed = new XmlDocument();
		private XmlElement _project;
		private PMRC_PROJECT_STATE _state = PMRC_PROJECT_STATE.PMRC_PROJ_NOT_LOADED;
		private Hashtable _workareas = new Hashtable();
		private ArrayList _flows = new ArrayList();
		private Queue _work = new Queue();
		private ArrayList _messages = new ArrayList();
		private Thread _thread;
		private bool _stop;
		private int _tick = 500;
		private PmrcUplink _uplink = new PmrcUplink();

		/// <summary>
		/// The seed file: PickMasterRuntime.xml beside this assembly unless set before the first Connect.
		/// </summary>
		public static string SeedFile
		{
			get { return _seedFile != null ? _seedFile : Path.Combine(Path.GetDirectoryName(typeof(PmRuntime).Assembly.Location), "PickMasterRuntime.xml"); }
			set { _seedFile = value; }
		}

		/// <summary>
		/// The runtime of this machine, started from the seed file on the first call.
		/// </summary>
		public static PmRuntime Connect()
		{
			lock (typeof(PmRuntime))
			{
				if (_instance == null)
					_instance = new PmRuntime(SeedFile);
				return _instance;
			}
		}

		/// <summary>
		/// Ends the runtime; the next Connect starts a new one from the seed file.
		/// </summary>
		public static void Shutdown()
		{
			lock (typeof(PmRuntime))
			{
				if (_instance != null)
					_instance.Dispose();
				_instance = null;
			}
		}

		private PmRuntime(string seedFile)
		{
			_seed.Load(seedFile);
			if (_seed.DocumentElement.HasAttribute("tick"))
				_tick = int.Parse(_seed.DocumentElement.GetAttribute("tick"));
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Name = "PickMaster runtime";
			_thread.Start();
		}

		public PmrcUplink Uplink { get { return _uplink; } }

		public PMRC_PROJECT_STATE State { get { lock (_lock) return _state; } }

		/// <summary>Name and description of every project the runtime holds.</summary>
		public string[][] Projects()
		{
			ArrayList list = new ArrayList();
			foreach (XmlElement p in _seed.DocumentElement.SelectNodes("Project"))
				list.Add(new string[] { p.GetAttribute("name"), p.GetAttribute("description") });
			return (string[][])list.ToArray(typeof(string[]));
		}

		/// <summary>The definition of a project as XML text.</summary>
		public string ProjectXml(string name)
		{
			return Find(name).OuterXml;
		}

		/// <summary>The name of the loaded project, or null.</summary>
		public string LoadedProject
		{
			get { lock (_lock) return _project != null ? _project.GetAttribute("name") : null; }
		}

		private XmlElement Find(string name)
		{
			foreach (XmlElement p in _seed.DocumentElement.SelectNodes("Project"))
				if (p.GetAttribute("name") == name)
					return p;
			throw new InvalidOperationException(string.Format("PickMaster: project '{0}' is not in the runtime.", name));
		}

		private Flow FindFlow(string name)
		{
			foreach (Flow f in _flows)
				if (f.Name == name)
					return f;
			throw new InvalidOperationException(string.Format("PickMaster: flow '{0}' is not in the project.", name));
		}

		private Workarea Wa(short index)
		{
			Workarea w = (Workarea)_workareas[index];
			if (w == null)
				throw new InvalidOperationException(string.Format("PickMaster: workarea {0} is not in the project.", index));
			return w;
		}

		/// <summary>Loads a project; refused while a project runs.</summary>
		public void Open(string name)
		{
			lock (_lock)
			{
				if (_state != PMRC_PROJECT_STATE.PMRC_PROJ_NOT_LOADED && _state != PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED)
					throw new InvalidOperationException("PickMaster: the running project must be stopped first.");
				_project = Find(name);
				_workareas.Clear();
				_flows.Clear();
				foreach (XmlElement w in _project.SelectNodes("Workarea"))
				{
					Workarea wa = new Workarea();
					wa.Index = short.Parse(w.GetAttribute("index"));
					wa.Name = w.GetAttribute("name");
					wa.ErrorAt = w.HasAttribute("errorAt") ? int.Parse(w.GetAttribute("errorAt")) : 0;
					_workareas[wa.Index] = wa;
				}
				foreach (XmlElement f in _project.SelectNodes("Flow"))
				{
					Flow flow = new Flow();
					flow.Name = f.GetAttribute("name");
					flow.Master = short.Parse(f.GetAttribute("master"));
					string[] s = f.GetAttribute("slaves").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					flow.Slaves = new short[s.Length];
					for (int i = 0; i < s.Length; i++)
						flow.Slaves[i] = short.Parse(s[i].Trim());
					_flows.Add(flow);
				}
				Post(delegate { SetState(PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED); });
				_state = PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED;
			}
		}

		/// <summary>Starts the loaded project: the workareas start, the flows connect.</summary>
		public void Start()
		{
			lock (_lock)
			{
				if (_state != PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED)
				{
					Post(delegate { Emit(_uplink.OnRequestFailed, "ProjectState", "PickMaster: no stopped project to start."); });
					return;
				}
				_state = PMRC_PROJECT_STATE.PMRC_PROJ_STARTING;
			}
			Post(delegate
			{
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_STARTING);
				foreach (Workarea w in _workareas.Values)
				{
					w.State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STARTING; w.Products = 0; w.BatchId = 0; w.ErrorDone = false;
					SendQueue(w);
					w.State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_RUNNING;
					SendQueue(w);
				}
				foreach (Flow f in _flows)
				{
					f.State = PMRC_FLOW_STATE.Connected; f.Job = PMRC_JOB_STATE.StoppedNoJob;
					SendFlow(f, 0);
				}
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_RUNNING);
			});
		}

		/// <summary>Stops the running project: flows are destroyed, workareas stop.</summary>
		public void Stop()
		{
			Post(delegate
			{
				if (_state == PMRC_PROJECT_STATE.PMRC_PROJ_NOT_LOADED || _state == PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED)
				{
					Emit(_uplink.OnRequestFailed, "ProjectState", "PickMaster: the project is not running.");
					return;
				}
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_STOPPING);
				foreach (Flow f in _flows)
				{
					f.State = PMRC_FLOW_STATE.Destroyed; f.Job = PMRC_JOB_STATE.StoppedNoJob;
					SendFlow(f, 0);
				}
				foreach (Workarea w in _workareas.Values)
				{
					w.State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_STOPPED;
					SendQueue(w);
				}
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_STOPPED);
			});
		}

		public void FlowStart(string name)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				if (_state != PMRC_PROJECT_STATE.PMRC_PROJ_RUNNING && _state != PMRC_PROJECT_STATE.PMRC_PROJ_IDLE)
				{
					Emit(_uplink.OnRequestFailed, "FlowStart", "PickMaster: the project is not running.");
					return;
				}
				if (f.State == PMRC_FLOW_STATE.Error)
				{
					Emit(_uplink.OnRequestFailed, "FlowStart", "PickMaster: a flow in error is restarted with a restart option.");
					return;
				}
				f.State = PMRC_FLOW_STATE.Running;
				f.StopOption = PMRC_STOP_OPTION.NoOption;
				SendFlow(f, 0);
			});
		}

		public void FlowStop(string name, PMRC_STOP_OPTION option)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				if (f.State != PMRC_FLOW_STATE.Running && f.State != PMRC_FLOW_STATE.Paused)
				{
					Emit(_uplink.OnRequestFailed, "FlowStop", "PickMaster: the flow is not running.");
					return;
				}
				f.StopOption = option;
				switch (option)
				{
					case PMRC_STOP_OPTION.FinishLayer: f.State = PMRC_FLOW_STATE.FinishingLayer; break;
					case PMRC_STOP_OPTION.FinishPallet: f.State = PMRC_FLOW_STATE.FinishingPallet; break;
					case PMRC_STOP_OPTION.Custom: f.State = PMRC_FLOW_STATE.Stopped; f.Job = PMRC_JOB_STATE.StoppedNoJob; break;
					default: f.State = PMRC_FLOW_STATE.FinishingCycle; break;
				}
				SendFlow(f, 0);
			});
		}

		public void FlowState(string name, int userData)
		{
			Flow f = FindFlow(name);
			Post(delegate { SendFlow(f, userData); });
		}

		/// <summary>Starts a job: the operation set of the flow's master, with the layer and product counts to restart from.</summary>
		public void JobStart(string name, int batchId, int layers, int products)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				XmlElement set = null;
				foreach (XmlElement o in _project.SelectNodes("OperationSet"))
					if (int.Parse(o.GetAttribute("id")) == batchId && short.Parse(o.GetAttribute("workarea")) == f.Master)
						set = o;
				if (set == null || f.State != PMRC_FLOW_STATE.Running || f.Job != PMRC_JOB_STATE.StoppedNoJob)
				{
					Emit(_uplink.OnRequestFailed, "JobStart", "PickMaster: the job cannot be started.");
					return;
				}
				f.BatchId = batchId;
				f.PerLayer = Math.Max(1, Attr(set, "productsPerLayer", 1));
				f.Layers = Math.Max(1, Attr(set, "layers", 1));
				f.Layer = Math.Min(f.Layers, layers + 1);
				f.InLayer = Math.Min(f.PerLayer - 1, Math.Max(0, products));
				f.Job = PMRC_JOB_STATE.RunningJob;
				Workarea m = Wa(f.Master);
				m.BatchId = batchId;
				SendAck(m);
				SendFlow(f, 0);
			});
		}

		public void JobStop(string name)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				if (f.Job != PMRC_JOB_STATE.RunningJob)
				{
					Emit(_uplink.OnRequestFailed, "JobStop", "PickMaster: no job to stop.");
					return;
				}
				f.Job = PMRC_JOB_STATE.StoppingJob;
				SendFlow(f, 0);
			});
		}

		public void WorkareaState(short index)
		{
			Workarea w = Wa(index);
			Post(delegate { SendQueue(w); });
		}

		public void LastAckData(short index)
		{
			Workarea w = Wa(index);
			Post(delegate { SendAck(w); });
		}

		/// <summary>Sends the recovery data of a flow: its master and slaves as they stopped.</summary>
		public void RecoverData(string name)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				pmrc_recovery_data master = Recovery(f, f.Master, PMRC_OP_TYPE.PMRC_OP_PICK_FROM_METHOD);
				pmrc_recovery_data[] slaves = new pmrc_recovery_data[f.Slaves.Length];
				for (int i = 0; i < slaves.Length; i++)
					slaves[i] = Recovery(f, f.Slaves[i], PMRC_OP_TYPE.PMRC_OP_PLACE_TO_METHOD);
				Emit(_uplink.OnRecoveryData, f.Name, master, slaves, f.CurrentSlave, f.InTool);
			});
		}

		private pmrc_recovery_data Recovery(Flow f, short index, PMRC_OP_TYPE type)
		{
			Workarea w = Wa(index);
			pmrc_recovery_data d = new pmrc_recovery_data();
			d.queue_index = w.Index;
			d.queue_state = w.State;
			d.op_type = type;
			d.product_id = ProductOf(f.BatchId);
			d.rem_products_in_layer = f.Job == PMRC_JOB_STATE.StoppedNoJob ? -1 : f.PerLayer - f.InLayer;
			d.layer_number = f.Job == PMRC_JOB_STATE.StoppedNoJob ? 0 : f.Layer;
			d.operations_in_batch = f.PerLayer * f.Layers;
			return d;
		}

		/// <summary>Redo of the last pick is allowed when the tool still holds the product picked last.</summary>
		public void RedoLastPickAllowed(string name)
		{
			Flow f = FindFlow(name);
			Post(delegate { Emit(_uplink.OnRedoAllowed, f.Name, f.InTool > 0); });
		}

		/// <summary>Restarts a flow stopped by an error or an immediate stop, as the action says.</summary>
		public void FlowRestartError(string name, short queueIndex, PMRC_RESTART_ACTION action)
		{
			Flow f = FindFlow(name);
			Post(delegate
			{
				if (f.State != PMRC_FLOW_STATE.Error && f.State != PMRC_FLOW_STATE.Stopped)
				{
					Emit(_uplink.OnRequestFailed, "FlowStart", "PickMaster: the flow is not stopped.");
					return;
				}
				if (action == PMRC_RESTART_ACTION.PMRC_MASTER_LAYER)
					f.InLayer = 0;
				else if (action == PMRC_RESTART_ACTION.PMRC_MASTER_PALLET)
				{
					f.InLayer = 0; f.Layer = 1;
				}
				else if (action == PMRC_RESTART_ACTION.PMRC_MASTER_REDO_LAST_PICK && f.InLayer > 0)
					f.InLayer--;
				f.InTool = 0;
				foreach (short i in Members(f))
				{
					Workarea w = Wa(i);
					if (w.State == PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_ERROR)
					{
						w.State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_RUNNING;
						SendQueue(w);
					}
				}
				f.State = PMRC_FLOW_STATE.Running;
				f.StopOption = PMRC_STOP_OPTION.NoOption;
				// The project's new state goes before the flow's reply: a client settles its menus on
				// the state, and answers the reply with its offer to restart the robot program.
				UpdateIdle();
				SendFlow(f, 0);
			});
		}

		/// <summary>The tune value (in mm) of a workarea.</summary>
		public int GetTune(short index)
		{
			lock (_lock) return Wa(index).Tune;
		}

		public void SetTune(short index, int value)
		{
			lock (_lock) Wa(index).Tune = value;
		}

		private short[] Members(Flow f)
		{
			short[] m = new short[f.Slaves.Length + 1];
			m[0] = f.Master;
			f.Slaves.CopyTo(m, 1);
			return m;
		}

		private int ProductOf(int batchId)
		{
			foreach (XmlElement o in _project.SelectNodes("OperationSet"))
				if (int.Parse(o.GetAttribute("id")) == batchId)
					return Attr(o, "product", 0);
			return 0;
		}

		private static int Attr(XmlElement e, string name, int def)
		{
			return e.HasAttribute(name) ? int.Parse(e.GetAttribute(name)) : def;
		}

		private void SetState(PMRC_PROJECT_STATE state)
		{
			_state = state;
			Emit(_uplink.OnProjectState, state, null, null);
		}

		private void SendFlow(Flow f, int userData)
		{
			Emit(_uplink.OnFlowState, f.Name, f.State, f.Job, f.BatchId, userData);
		}

		private void SendQueue(Workarea w)
		{
			pmrc_queue_state s = new pmrc_queue_state();
			s.queue_index = w.Index;
			s.queue_state = w.State;
			Emit(_uplink.OnQueueState, s);
		}

		private void SendAck(Workarea w)
		{
			pmrc_ack_data a = new pmrc_ack_data();
			a.queue_index = w.Index;
			a.batch_id = w.BatchId;
			a.number_of_products_accu = w.Products;
			Emit(_uplink.OnAckData, a);
		}

		/// <summary>The project is idle while a flow stands in error, and runs again once none does.</summary>
		private void UpdateIdle()
		{
			bool error = false;
			foreach (Flow f in _flows)
				error |= f.State == PMRC_FLOW_STATE.Error;
			if (error && _state == PMRC_PROJECT_STATE.PMRC_PROJ_RUNNING)
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_IDLE);
			else if (!error && _state == PMRC_PROJECT_STATE.PMRC_PROJ_IDLE)
				SetState(PMRC_PROJECT_STATE.PMRC_PROJ_RUNNING);
		}

		/// <summary>One step of every running flow: finishing flows stop, running jobs pick one product.</summary>
		private void Step()
		{
			foreach (Flow f in _flows)
			{
				if (f.State == PMRC_FLOW_STATE.FinishingCycle || f.State == PMRC_FLOW_STATE.FinishingLayer || f.State == PMRC_FLOW_STATE.FinishingPallet)
				{
					f.State = PMRC_FLOW_STATE.Ready;
					f.Job = PMRC_JOB_STATE.StoppedNoJob;
					SendFlow(f, 0);
					continue;
				}
				if (f.State != PMRC_FLOW_STATE.Running)
					continue;
				if (f.Job == PMRC_JOB_STATE.StoppingJob)
				{
					f.Job = PMRC_JOB_STATE.StoppedNoJob;
					SendFlow(f, 0);
					continue;
				}
				if (f.Job != PMRC_JOB_STATE.RunningJob)
					continue;
				foreach (short i in Members(f))
				{
					Workarea w = Wa(i);
					w.Products++;
					w.BatchId = f.BatchId;
					f.CurrentSlave = i == f.Master ? (short)-1 : i;
					SendAck(w);
					if (w.ErrorAt > 0 && !w.ErrorDone && w.Products >= w.ErrorAt)
					{
						w.ErrorDone = true;
						w.State = PMRC_TGTQUEUE_STATE.PMRC_TGTQUEUE_STATE_ERROR;
						f.State = PMRC_FLOW_STATE.Error;
						f.InTool = i == f.Master ? 1 : 0;
						SendQueue(w);
						SendFlow(f, 0);
						Emit(_uplink.OnProjectState, _state, "PickMaster: workarea " + w.Name, "The workarea stopped with an error.");
						UpdateIdle();
						break;
					}
				}
				if (f.State != PMRC_FLOW_STATE.Running)
					continue;
				f.InTool = 0;
				if (++f.InLayer >= f.PerLayer)
				{
					f.InLayer = 0;
					if (++f.Layer > f.Layers)
					{
						f.Layer = 1;
						f.Job = PMRC_JOB_STATE.StoppedNoJob;
						f.State = PMRC_FLOW_STATE.EmptyPallet;
						SendFlow(f, 0);
					}
				}
			}
		}

		/// <summary>
		/// Keeps a message with the values it has now; the messages are sent once the runtime has let go
		/// of its model, so that a client may call the runtime while it handles one.
		/// </summary>
		private void Emit(Delegate message, params object[] args)
		{
			_messages.Add((ThreadStart)delegate { message.DynamicInvoke(args); });
		}

		private void Post(ThreadStart work)
		{
			lock (_work)
			{
				_work.Enqueue(work);
				Monitor.Pulse(_work);
			}
		}

		private void Run()
		{
			DateTime next = DateTime.Now.AddMilliseconds(_tick);
			while (!_stop)
			{
				ThreadStart work = null;
				lock (_work)
				{
					if (_work.Count == 0)
						Monitor.Wait(_work, Math.Max(1, (int)(next - DateTime.Now).TotalMilliseconds));
					if (_work.Count > 0)
						work = (ThreadStart)_work.Dequeue();
				}
				try
				{
					if (work != null)
						lock (_lock) work();
					else if (DateTime.Now >= next)
					{
						lock (_lock) Step();
						next = DateTime.Now.AddMilliseconds(_tick);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("PickMaster runtime: " + e.Message);
				}
				ArrayList messages = _messages;
				_messages = new ArrayList();
				foreach (ThreadStart m in messages)
				{
					try
					{
						m();
					}
					catch (Exception e)
					{
						Console.Error.WriteLine("PickMaster runtime: " + e.Message);
					}
				}
			}
		}

		public void Dispose()
		{
			_stop = true;
			lock (_work) Monitor.Pulse(_work);
		}
	}
}
