using System;
using System.Collections;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Top-level view of the dispensing process. Its Dispose releases every task, equipment, GUI
	/// config and global state it created, and also the controller connection.
	/// </summary>
	public class DispenseSystem : IDisposable
	{
		//Names of Rapid modules
		private const string _baseModule = "DPBASE";

		//Objects Needed for the Solution.
		private static Controller _controller;
		private Task[] _tasks;
		private Module[] _modules;

		//Various objects
		private GlobalState	_globalState;
		private ArrayList	_eqGuiConfigs;
		private ArrayList	_equipments;
		private ArrayList	_dispensingTasks;
		private int			_noOfEquipments;
		private int			_noOfDpTasks;
		private bool		_flowCorrState;
		
		#region Constructors and Destructors
		public DispenseSystem()
		{
			//Lets create the needed objects
			_controller		= new Controller();
			_dispensingTasks= new ArrayList();
			_eqGuiConfigs	= new ArrayList();
			_equipments		= new ArrayList();
		
			//Things that have to be done in the order below
			CreateDPTasks();

			//At least one dp-task exists to have a GS-task
			string gsTask = ((DispensingTask)_dispensingTasks[0]).TaskName;
			// The first dispensing task found supplies the task that global state reads from. If
			// no dispensing task exists, indexing [0] throws and construction fails.
			_globalState = new GlobalState(_controller, gsTask);
		
			// GUI configs read from the first dispensing task, and equipments are built from the
			// kept configs, so these calls must stay in this order.
			GetGuiConfiguration();
			CreateEquipments();
			GetGlobalFlowCorrectionState();
		}
		#endregion

		#region Properties
		public int NoOfEqs
		{
			get{return _noOfEquipments;}
		}
		public int NoOfDpTasks
		{
			get{return _noOfDpTasks;}
		}

		public GlobalState GlobalState
		{
			get{return _globalState;}
		}

		public ArrayList Equipments
		{
			get{return _equipments;}
		}

		public ArrayList GuiConfigs
		{ 
			get{return _eqGuiConfigs;}
		}
		
		public ArrayList DispensingTasks
		{ 
			get{return _dispensingTasks;}
		}

		public bool FlowCorrectionState
		{
			get{return _flowCorrState;}
		}

		/// <summary>
		/// This is static, so every instance shares the controller created last. Dispose on any
		/// instance disposes it and sets it to null.
		/// </summary>
		internal static Controller Controller
		{
			//Used when subscribing to events on Rapid variables or IO-signals in the Equipment class and in the DispensingTask-class
			get{return _controller;}
		}
		#endregion

		private void GetGuiConfiguration()
		{
			GuiConfig_Equipment currentEqConfig;
			try
			{
				// Equipment numbers 1 to 4 are probed, and only configs with ViewEq true are kept.
				// GuiConfigs can therefore hold fewer than four entries, and its positions need
				// not match equipment numbers.
				for(int i=0; i<4; i++)
				{
					currentEqConfig = new GuiConfig_Equipment(i+1, (DispensingTask)_dispensingTasks[0], _controller.Rapid);
					//In GuiConfig, other methods and events are used depending on how the equipment is supposed to be viewed
					//not all materials should be used in the collection
					if(currentEqConfig.ViewEq==true)
						_eqGuiConfigs.Add(currentEqConfig);
					else
						currentEqConfig.Dispose();
				}
			}
			catch(Exception e)
			{throw e;}
		}

		private void CreateEquipments()
		{
			Equipment tmpEq;
			try
			{
				for(int i=0; i<_eqGuiConfigs.Count; i++)
				{
					tmpEq = new Equipment(_controller, (GuiConfig_Equipment)_eqGuiConfigs[i]);
					_equipments.Add(tmpEq);
					_noOfEquipments += 1;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		private void CreateDPTasks()
		{
			try
			{
				_noOfDpTasks = 0;
				_tasks = _controller.Rapid.GetTasks();
				
				for(int i=0; i<_tasks.Length; i++)
				{
					// A task counts as a dispensing task only if its name starts with T_ROB and it
					// has a DPBASE module. The break adds each task once.
					if(_tasks[i].Name.StartsWith("T_ROB"))
					{
						_modules = _tasks[i].GetModules();

						//Is it a dp-task?
						for(int j=0; j<_modules.Length; j++)
						{
							if(_modules[j].Name == _baseModule)
							{
								DispensingTask dp = new DispensingTask(_controller, _tasks[i]);
								_dispensingTasks.Add(dp);
								_noOfDpTasks += 1;
								break;
							}
						}
					}
				}
			}
			catch(Exception e)
			{throw e;}
		}

		private void GetGlobalFlowCorrectionState()
		{
			IRapidData rd = null;
			RapidData globalFlowEnable = null;
			
			try
			{
				// Flow correction defaults to on (true). Only a readable dp_fl_corr_en in T_ROB1
				// can turn it off.
				globalFlowEnable = SymbolSearch.FindRapidData("T_ROB1", "bool", "dp_fl_corr_en");

				if(globalFlowEnable == null)
					_flowCorrState = true;
				else
				{
					rd = globalFlowEnable.Value;
					// Convert.ToBoolean accepts True or False in any letter case. Any other text
					// throws, and the catch sets the state to true.
					_flowCorrState = Convert.ToBoolean(rd.ToString());
				}
			}
			catch(Exception)
			{
				_flowCorrState = true;
			}
			finally
			{
				if(globalFlowEnable != null)
					globalFlowEnable.Dispose();	
				globalFlowEnable = null;
			}
		}

		/// <summary>
		/// no is an equipment number, as CurrentEq holds it: with equipment 1 hidden, no=2 is
		/// equipment 2 and gives "2 - name". It returns an empty string if no config matches.
		/// </summary>
		public string GetCustomizedEquipmentName(int no)
		{
			string text = string.Empty;


			foreach(GuiConfig_Equipment conf in GuiConfigs)
			{
				if(no == conf.EqNo)
				{
					text = string.Format("{0} - {1}", conf.EqNo, conf.Name);
				}//if
			}//foreach

			return text;
		}

		#region IDisposable Members
		/// <summary>
		/// Tasks and equipments unsubscribe and release their data before the controller itself is
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				//Remove all changed event-handlers
				if(_dispensingTasks != null)
				{
					foreach(DispensingTask dp in _dispensingTasks)
					{
						dp.Dispose();
					}
					_dispensingTasks = null;
				}

				if(_equipments != null)
				{
					foreach(Equipment eq in _equipments)
					{
						eq.Dispose();
					}
					_equipments = null;
				}
				
				if(_eqGuiConfigs != null)
				{
					foreach(GuiConfig_Equipment eqconf in _eqGuiConfigs)
					{
						eqconf.Dispose();
					}
					_eqGuiConfigs = null;
				}

				if(_globalState != null)
				{
					_globalState.Dispose();
					_globalState = null;
				}

				if(_controller != null)
				{
					_controller.Dispose();
					_controller = null;
				}

				if(_tasks != null)
				{
					foreach(Task ta in _tasks)
					{
						ta.Dispose();
					}
					_tasks = null;
				}

				if(_modules != null)
				{
					foreach(Module mo in _modules)
					{
						mo.Dispose();
					}
					_modules = null;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion
	}
}
