/*
 * Wraps one analog controller signal for an equipment, found by its physical name or by its
 * default name when none is mapped, and caches its value, minimum and maximum. The value cache is
 * refreshed by UpdateValue, by the Changed handler once subscribed, and by WriteToController, and
 * FlowSignalChanged is raised after each change that comes from the controller.
 */
using System;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Diagnostics;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	public class FlowSignal : EquipmentSignal
	{
		private AnalogSignal	_analog;

		protected float			_curMinVal, _curMaxVal;
		
		//Update events
		public event System.EventHandler FlowSignalChanged;

		#region Constructors and Destructors
		public FlowSignal(string dName, string pName, int no, IOSystem io):
			base(dName, pName, no, io)
		{
			try
			{
				if(pName.Equals(string.Empty))
					_analog = (AnalogSignal)_ioSystem.GetSignal(dName);
				else
					_analog = (AnalogSignal)_ioSystem.GetSignal(pName);

				// A missing signal only logs a trace here; later UpdateValue and Subscribe calls
				// then hit a null reference and rethrow it with both names in the message.
				if(_analog != null)
				{
					_curVal		= _analog.Value;
					// Minimum and maximum are read only here, so UpdateValue leaves them as they
					// were at construction.
					_curMinVal	= _analog.MinValue;
					_curMaxVal	= _analog.MaxValue;
				}
				else
				{
					Trace.WriteLine(string.Format("Signal {0} does not exist in the I/O system and could not be updated.", _physicalName));
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Properties
		public float MinValue
		{
			get{return _curMinVal;}
		}

		public float MaxValue
		{
			get{return _curMaxVal;}
		}
		#endregion

		#region Update methods
		public override void UpdateValue()
		{
			try{_curVal = _analog.Value;}
			catch(NullReferenceException e)
			{
				throw new Exception(string.Format("Update FlowSignal failed, signal could not be found. \nPhysical name: {0} \nDefault name: {1} \nMessage: {2}", this.RealName, this.DefaultName, e.Message), e);
			}
			catch(Exception e){throw e;}
		}
		#endregion

		#region EventsHandling
		public override void Subscribe()
		{
			try
			{
				_analog.Changed += new SignalChangedEventHandler(_flowSignal_Changed);
			}
			catch(NullReferenceException e)
			{
				throw new Exception(string.Format("Subscribe FlowSignal failed, signal could not be found. \nPhysical name: {0} \nDefault name: {1} \nMessage: {2}", this.RealName, this.DefaultName, e.Message), e);
			}
			catch(Exception e){throw e;}
		}

		public override void UnSubscribe()
		{
			try{_analog.Changed -=new SignalChangedEventHandler(_flowSignal_Changed);}
			catch(Exception e){throw e;}
		}
		#endregion

		#region Write method
		public override void WriteToController(float newValue)
		{
			try
			{
				// The cache is set only after the controller write succeeds, so a failed write
				// leaves Value unchanged.
				_analog.Value = newValue;
				_curVal = newValue;
			}
			catch(Exception e){throw e;}
		}
		#endregion

		#region Destructors
		public override void Dispose()//Dispose
		{
			try
			{
				if(_analog != null)
				{
					_analog.Dispose();
					_analog = null;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Event Handling
		private void _flowSignal_Changed(object sender, SignalChangedEventArgs e)
		{
			try
			{
				// The cache is set before the event is raised, so handlers that read Value see the
				// new state.
				_curVal = e.NewSignalState.Value;

				//Raise my own new event
				if(FlowSignalChanged != null)
					FlowSignalChanged(this, new EventArgs());
			}
			catch(Exception ee)
			{throw ee;}
		}
		#endregion
	}
}
