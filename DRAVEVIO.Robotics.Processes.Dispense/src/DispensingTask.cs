/*
 * Mirrors the dispense state of one RAPID task. The constructor binds three data items in the
 * task's DPBASE module, and the Get helpers turn their values into cached strings for the current
 * bead, the current equipment and two correction fields. Values are read on demand through
 * UpdateTaskData, or after Subscribe whenever the controller reports a change, and then
 * BeadChanged or EquipmentChanged is raised once the cache is updated. The equipment must be read
 * before the corrections, because the corrections are skipped while the equipment is "0".
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	public class DispensingTask : IDisposable
	{
		//Module name
		private const string _baseModule = "DPBASE";

		//Task-Objects
		private Rapid	_rapid;
		private Task	_task;
		
		//Vars for viewing of date.
		private RapidData	_rdBead;
		private RapidData	_rdEq;
		private RapidData	_rdCorr;

		//TaskObject-attributes
		private string		_taskName = string.Empty;
		private string		_programName = string.Empty;
		private string		_curBead = string.Empty;
		/// <summary>
		/// Starts as "0", so no correction values are read until an equipment other than "0" has
		/// come from the controller.
		/// </summary>
		private string      _curEq = "0";
		private string		_curCorrF1 = string.Empty;
		private string		_curCorrF2 = string.Empty;

		//Subscribing
		private bool		_isSubscribing;

		#region Constructors and Destructors
		public DispensingTask(Controller controller, Task task)
		{
			try
			{
				_rapid	= controller.Rapid;
				_task	= task;
				_taskName = task.Name;
				
				//Create Rapid data objects
				_rdBead	= _rapid.GetRapidData(_taskName, _baseModule, "cur_bead");
				_rdEq	= _rapid.GetRapidData(_taskName, _baseModule, "cur_equipment");
				_rdCorr = _rapid.GetRapidData(_taskName, _baseModule, "int_dp_data");
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Properties and Defines for Events
		public string TaskName
		{
			get{return _taskName;}
		}
		public string ProgramName
		{
			get
			{
				// Keeps the last non-empty program name, so if the task later reports an empty
				// name the previous one is still returned.
				if(_task.ProgramName != string.Empty)
					_programName = _task.ProgramName;
				
				return _programName;
			}
		}
		public string CurrentBead
		{
			get{return _curBead;}
		}
		public string CurrentEq
		{
			get{return _curEq;}
		}
		public string CurrentCorrF1
		{
			get{return _curCorrF1;}
		}
		public string CurrentCorrF2
		{
			get{return _curCorrF2;}
		}
		//Events
		public event System.EventHandler BeadChanged;
		public event System.EventHandler EquipmentChanged;
		#endregion
		
		#region Help Methods
		private void GetCurrentBeadValue()
		{
			IRapidData inBead = null;
			try
			{
				if(_rdBead != null)
				{	
					inBead = _rdBead.Value;
					string rd = (string)inBead.ToString();
					// An empty RAPID string arrives as two quote characters; that case leaves the
					// previous bead name in place instead of clearing it.
					if(!(rd.Equals("\"\"")))
						_curBead = RemoveQuotationMarks(rd);
				}
			}
			catch(Exception e)
			{	 throw e;}
		}

		public void GetCurrentEqValue()
		{
			IRapidData inEq = null;
			try
			{
				if(_rdEq != null)
				{	
					// Unlike the bead, an empty value is stored here, becoming an empty string
					// once the quotes are removed.
					inEq = _rdEq.Value;
					string rd = (string)inEq.ToString();
					_curEq = RemoveQuotationMarks(rd);
				}
			}
			catch(Exception e)
			{	 throw e;}
		}

		private void GetCurrentCorrsValue()
		{
			IRapidData inCorr = null;
			try
			{
				if(_rdCorr != null && _curEq != "0")
				{
					inCorr = _rdCorr.Value;
					string rd = (string)inCorr.ToString();
					// Only the outer brackets are stripped and the text is split on every comma,
					// so nested fields are flattened into one list; fewer than 27 entries make the
					// indexing below throw.
					rd = rd.Trim('[', ']');
					string[] corrs = rd.Split(',');
					
					_curCorrF1 = corrs[20];
					_curCorrF2 = corrs[26];
				}
			}
			catch(Exception e)
			{	 throw e;}
		}
		
		private string RemoveQuotationMarks(string textToModify)
		{
			string text = textToModify;

			try
			{
				// Every quote character is removed, not only the outer pair, so "\"B1\"" becomes
				// "B1".
				int dummy = textToModify.IndexOf("\"");
				if(dummy >= 0)
					text = textToModify.Replace("\"", "");
			}
			catch(Exception e)
			{
				throw e;
			}
			return text;
		}

		#endregion
		
		#region Event handlers
		private void _onBead_ValueChanged(object sender, DataValueChangedEventArgs e)
		{
			try
			{
				GetCurrentBeadValue();
				
				//Raise my event
				if(BeadChanged != null)
					BeadChanged(this, new EventArgs());
			}
			catch(Exception ee)
			{throw ee;}
		}

		private void _onEq_ValueChanged(object sender, DataValueChangedEventArgs e)
		{
			try
			{
				// The equipment is refreshed first because GetCurrentCorrsValue checks _curEq
				// before it reads anything.
				GetCurrentEqValue();
				GetCurrentCorrsValue();//Note sequence matters!!
				
				//Raise my event
				if(EquipmentChanged!=null)
					EquipmentChanged(this,new EventArgs());
			}
			catch(Exception ee)
			{throw ee;}
		}
		#endregion

		public void Subscribe()
		{
			try
			{
				// The flag makes repeated calls harmless, so each handler is attached only once.
				if(_isSubscribing==false)
				{
					_rdBead.ValueChanged	+= new DataValueChangedEventHandler(_onBead_ValueChanged);
					_rdEq.ValueChanged		+= new DataValueChangedEventHandler(_onEq_ValueChanged);
                    _isSubscribing			= true;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		public void UnSubscribe()
		{
			try
			{
				if(_isSubscribing == true)
				{
					// Removing with a new delegate works because delegates compare equal by target
					// and method.
					_rdBead.ValueChanged	-= new DataValueChangedEventHandler(_onBead_ValueChanged);
					_rdEq.ValueChanged		-= new DataValueChangedEventHandler(_onEq_ValueChanged);
					_isSubscribing			= false;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		public void UpdateTaskData()
		{
			// Same order as the event path: the equipment is read before the corrections.
			GetCurrentBeadValue();
			GetCurrentEqValue();
			GetCurrentCorrsValue();
		} 

		#region IDisposable Members
		public void Dispose()
		{
			try
			{
				//Remove all changed event-handlers
				UnSubscribe();

				// The handlers are detached above before the data objects they hang on are
				// disposed, and each field is nulled so a second Dispose skips it.
				if(_rdBead != null)
				{
					_rdBead.Dispose();
					_rdBead = null;
				}
				
				if(_rdEq != null)
				{
					_rdEq.Dispose();
					_rdEq = null;
				}

				if(_rdCorr != null)
				{
					_rdCorr.Dispose();
					_rdCorr= null;
				}

				if(_rapid != null)
				{
					_rapid.Dispose();
					_rapid = null;
				}

				if(_task != null)
				{
					_task.Dispose();
					_task = null;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion
	}
}
