/*
 * Wraps one digital gun signal for an equipment, much as FlowSignal wraps an analog one. It finds
 * the signal by physical or default name and keeps a cached value refreshed by polling, by
 * subscription or by writes. GunSignalChanged is raised after each change that comes from the
 * controller.
 */
using System;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	public class GunSignal : EquipmentSignal, IDisposable
	{
		//Controller references
		private DigitalSignal	_digital;

		//Update event
		public event System.EventHandler GunSignalChanged;

		#region Constructors and Destructors
		public GunSignal(string dName, string pName, int no, IOSystem io): base(dName, pName, no, io)
		{
			try
			{
				// An empty physical name means no mapping was found, so the default name is used;
				// a signal of another type makes the cast throw.
				if(pName.Equals(string.Empty))
					_digital = (DigitalSignal)_ioSystem.GetSignal(dName);
				else
					_digital = (DigitalSignal)_ioSystem.GetSignal(pName);
				
				if(_digital != null)
					_curVal = _digital.Value;
				else
				{
					DRAVEVIO.Robotics.Diagnostics.Trace.WriteLine(string.Format("Signal {0} does not exist in the I/O system and could not be updated.", _physicalName));
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Update methods
		public override void UpdateValue()
		{
			// A signal that was not found at construction shows up here as a null reference and is
			// rethrown with both names.
			try{_curVal = _digital.Value;}
			catch(NullReferenceException e)
			{
				throw new Exception(string.Format("Update GunSignal failed, signal could not be found. \nPhysical name: {0} \nDefault name: {1} \nMessage: {2}", this.RealName, this.DefaultName, e.Message), e);
			}
			catch(Exception e){throw e;}
		}
		#endregion

		#region EventsHandling
		public override void Subscribe()
		{
			try
			{
				_digital.Changed += new SignalChangedEventHandler(_gunSignal_Changed);
			}
			catch(NullReferenceException e)
			{
				throw new Exception(string.Format("Subscribe GunSignal failed, signal could not be found. \nPhysical name: {0} \nDefault name: {1} \nMessage: {2}", this.RealName, this.DefaultName, e.Message), e);
			}
			catch(Exception e){throw e;}
		}

		public override void UnSubscribe()
		{
			try{_digital.Changed -=new SignalChangedEventHandler(_gunSignal_Changed);}
			catch(Exception e){throw e;}
		}
		#endregion

		#region Write method
		public override void WriteToController(float newValue)
		{
			try
			{
				// Any non-zero value sets the output and zero resets it, but the cache keeps the
				// number given, so writing 5 sets the signal and Value reads 5 until the next
				// update or change event.
				if(newValue == 0)
					_digital.Reset();
				else
					_digital.Set();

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
				// Nulling the field lets a second Dispose skip it.
				if(_digital != null)
				{
					_digital.Dispose();
					_digital = null;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion
		
		#region Event Handling
		private void _gunSignal_Changed(object sender, SignalChangedEventArgs e)
		{
			try
			{
				_curVal = e.NewSignalState.Value;

				//Raise my own new event
				if(GunSignalChanged!=null)
					GunSignalChanged(this, new EventArgs());
			}
			catch(Exception ee)
			{throw ee;}
		}
		#endregion
	}
}
