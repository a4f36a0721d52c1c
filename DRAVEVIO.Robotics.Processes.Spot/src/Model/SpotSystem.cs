using System;
using System.Collections;
using System.IO;
using System.Xml;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// The spot welding process of the controller: its spot tasks (the tasks with a SPOTBASE module),
	/// its equipments (one per gun, read from SpotEquipment.xml beside this assembly) and the global
	/// state. A bad SpotEquipment.xml throws XmlException.
	/// </summary>
	public class SpotSystem : IDisposable
	{
		internal const string BaseModule = "SPOTBASE";
		private const string ConfigFile = "SpotEquipment.xml";

		private static Controller _controller;
		private static bool _abortInit;

		private TpsResourceManager _tpsRm;
		private ArrayList _spotTasks = new ArrayList();
		private ArrayList _equipments = new ArrayList();
		private GlobalState _globalState;

		public SpotSystem(TpsResourceManager tpsRm)
		{
			_tpsRm = tpsRm;
			_controller = new Controller();
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Path.GetDirectoryName(typeof(SpotSystem).Assembly.Location), ConfigFile));
			foreach(XmlElement eq in config.DocumentElement.GetElementsByTagName("Equipment"))
			{
				_equipments.Add(new Equipment(_controller.IOSystem, eq));
			}
			foreach(Task task in _controller.Rapid.GetTasks())
			{
				foreach(Module module in task.GetModules())
				{
					if(module.Name == BaseModule)
					{
						_spotTasks.Add(new SpotTask(_controller, task, GunsOf(config, task.Name)));
						break;
					}
				}
			}
			// The first spot task holds the global data; without one, construction fails.
			_globalState = new GlobalState(_controller, ((SpotTask)_spotTasks[0]).TaskName);
		}

		private static Gun[] GunsOf(XmlDocument config, string taskName)
		{
			ArrayList guns = new ArrayList();
			foreach(XmlElement eq in config.DocumentElement.GetElementsByTagName("Equipment"))
			{
				if(eq.GetAttribute("task") == taskName)
				{
					guns.Add(new Gun(eq.GetAttribute("name"), int.Parse(eq.GetAttribute("gun")),
						(GunTypes)Enum.Parse(typeof(GunTypes), eq.GetAttribute("type"))));
				}
			}
			return (Gun[])guns.ToArray(typeof(Gun));
		}

		/// <summary>
		/// Set while a view is closing down: the views stop reacting to controller events.
		/// </summary>
		public static bool AbortInit
		{
			get { return _abortInit; }
			set { _abortInit = value; }
		}

		/// <summary>
		/// The controller connection of the SpotSystem created last.
		/// </summary>
		public static Controller Controller
		{
			get { return _controller; }
		}

		public ArrayList SpotTasks
		{
			get { return _spotTasks; }
		}

		public int NoOfSpotTasks
		{
			get { return _spotTasks.Count; }
		}

		public ArrayList Equipments
		{
			get { return _equipments; }
		}

		public int NoOfEqs
		{
			get { return _equipments.Count; }
		}

		public GlobalState GlobalState
		{
			get { return _globalState; }
		}

		public void Dispose()
		{
			foreach(SpotTask task in _spotTasks)
				task.Dispose();
			_spotTasks.Clear();
			foreach(Equipment eq in _equipments)
				eq.Dispose();
			_equipments.Clear();
			if(_globalState != null)
			{
				_globalState.Dispose();
				_globalState = null;
			}
		}
	}

	/// <summary>
	/// Operating mode, program execution and simulation of the spot process, with an event for a
	/// change of each. The events come on the controller's thread.
	/// </summary>
	public class GlobalState : IDisposable
	{
		private Controller _controller;
		private RapidData _rdSimulated;
		private CtrlOperatingMode _opMode;
		private bool _isExecuting;
		private bool _isSimulated;

		public event EventHandler OperatingModeChanged;
		public event EventHandler ExecutionStatusChanged;
		public event EventHandler SimulatedChanged;

		public GlobalState(Controller controller, string taskName)
		{
			_controller = controller;
			_rdSimulated = controller.Rapid.GetRapidData(taskName, SpotSystem.BaseModule, "sim_active");
			UpdateGlobalData();
			_controller.OperatingModeChanged += OnOperatingModeChanged;
			_controller.Rapid.ExecutionStatusChanged += OnExecutionStatusChanged;
			_rdSimulated.ValueChanged += OnSimulatedChanged;
		}

		public CtrlOperatingMode OperatingMode
		{
			get { return _opMode; }
		}

		public bool IsExecuting
		{
			get { return _isExecuting; }
		}

		public bool IsSimulated
		{
			get { return _isSimulated; }
		}

		/// <summary>
		/// Reads mode, execution and simulation again from the controller.
		/// </summary>
		public void UpdateGlobalData()
		{
			_opMode = ReadOperatingMode();
			_isExecuting = _controller.Rapid.ExecutionStatus == ExecutionStatus.Running;
			_isSimulated = _rdSimulated.Value.ToString().ToUpper() == "TRUE";
		}

		private CtrlOperatingMode ReadOperatingMode()
		{
			return CtrlOperatingModes.From(_controller.OperatingMode);
		}

		private void OnOperatingModeChanged(object sender, EventArgs e)
		{
			_opMode = ReadOperatingMode();
			if(OperatingModeChanged != null)
				OperatingModeChanged(this, EventArgs.Empty);
		}

		private void OnExecutionStatusChanged(object sender, EventArgs e)
		{
			_isExecuting = _controller.Rapid.ExecutionStatus == ExecutionStatus.Running;
			if(ExecutionStatusChanged != null)
				ExecutionStatusChanged(this, EventArgs.Empty);
		}

		private void OnSimulatedChanged(object sender, DataValueChangedEventArgs e)
		{
			_isSimulated = _rdSimulated.Value.ToString().ToUpper() == "TRUE";
			if(SimulatedChanged != null)
				SimulatedChanged(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			if(_controller != null)
			{
				_controller.OperatingModeChanged -= OnOperatingModeChanged;
				_controller.Rapid.ExecutionStatusChanged -= OnExecutionStatusChanged;
				_controller = null;
			}
			if(_rdSimulated != null)
			{
				_rdSimulated.ValueChanged -= OnSimulatedChanged;
				_rdSimulated.Dispose();
				_rdSimulated = null;
			}
		}
	}
}
