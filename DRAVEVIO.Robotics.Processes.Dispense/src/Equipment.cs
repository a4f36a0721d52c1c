/*
 * Builds and manages the I/O signal wrappers for one dispense equipment described by its
 * GuiConfig_Equipment. These are up to two flow signals chosen by the view flags, one gun signal
 * for each of the first NoOfGuns of five gun names, one active signal, and the overspeed and error
 * status signals. Names follow a fixed pattern with the equipment number, and when SigNamesConfig
 * reports changes each name is first mapped to a physical signal. Callers poll through the update
 * methods or subscribe, with the active signal handled apart from the rest and each group guarded
 * by its own flag.
 */
using System;
using System.Collections;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	public class Equipment : IDisposable
	{
		//IO System
		private IOSystem			_ioSystem;	
		
		//Gui Config
		private GuiConfig_Equipment	_guiConfig;
		
		//Equipmentnumber
		private int					_eqNumber;

		//Signal Collections
		private ArrayList			_flowSignals;
		private ArrayList			_gunSignals;	
		private ArrayList			_statusSignals;
		/// <summary>
		/// Kept apart from the status list so it can be updated and subscribed on its own.
		/// </summary>
		private ActiveSignal		_activeSignal;	//Only 1 needed

		//Signal config file
		private static SigNamesConfig _ioConfig; 
		/// <summary>
		/// Read once in the constructor; it decides for every signal whether GetPhysicalSignalName
		/// is consulted.
		/// </summary>
		private bool				_changedNamesExist;

		//Subscription bools
		private bool				_isSubscribing;
		private bool				_isSubscribingActive;

		#region Constructors and Destructors
		public Equipment(Controller controller, GuiConfig_Equipment guiConfig)
		{	
			try
			{
				_eqNumber					= guiConfig.EqNo;
				_ioSystem					= controller.IOSystem;
				_guiConfig					= guiConfig;
				_flowSignals				= new ArrayList();
				_gunSignals					= new ArrayList();
				_statusSignals				= new ArrayList();
				
				// _ioConfig is static, so this assignment replaces the config shared by every
				// Equipment, and GetPhysicalSignalName reads whichever instance was created last.
				_ioConfig					= new SigNamesConfig();

					_changedNamesExist		= _ioConfig.ChangesExist;

				// Signals are created last because they need _ioSystem, _guiConfig and the
				// changed-names flag set above.
				CreateSignalsToShow();
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Properties
		public int EqNo
		{
			get{return _eqNumber;}
		}
		internal GuiConfig_Equipment GuiConfig
		{
			get{return _guiConfig;}
		}

		public ActiveSignal ActiveSignal
		{
			get{return _activeSignal;}
		}
		
		public ArrayList FlowSignals
		{
			get{return _flowSignals;}
		}
		
		public ArrayList GunSignals
		{
			get{return _gunSignals;}
		}

		public ArrayList StatusSignals
		{
			get{return _statusSignals;}
		}
		#endregion

		#region Help Methods

		private void CreateSignalsToShow()
		{
			try
			{
				ArrayList		gunsignals	= new ArrayList();
				
				/////// Flow Signals ///////
		
				//Flow 1
				if(_guiConfig.ViewFlow1 == true)
				{
					// For equipment 3 this gives "aoEqu3F1".
					CreateFlowSignal(string.Format("aoEqu{0}F1", _eqNumber));
				}
		
				//Flow 2
				if(_guiConfig.ViewFlow2 == true)
				{
					CreateFlowSignal(string.Format("aoEqu{0}F2", _eqNumber));
				}

				/////// Gun Signals ///////
				for(int i=1; i<=5; i++)
				{
					// All five names are built whatever the gun count is, and CreateGunSignals
					// uses only the first NoOfGuns; for equipment 2 the first name is
					// "doEqu2Gun1".
					gunsignals.Add(string.Format("doEqu{0}Gun{1}", _eqNumber, i));
					
				}
				CreateGunSignals(gunsignals);
				gunsignals.Clear(); gunsignals = null;

				/////// Status Signals ///////

				//Active
				CreateActiveSignal(string.Format("doEqu{0}Active", _eqNumber));
				
				//Overspeed
				CreateStatusSignal(string.Format("doEqu{0}OvrSpd", _eqNumber));

				//Error
				CreateStatusSignal(string.Format("doEqu{0}Err", _eqNumber));
			}
			catch(Exception e)
			{throw e;}
		}

		//Flow
		private void CreateFlowSignal(string defaultSignal)
		{
			try
			{
				// An empty physical name tells FlowSignal to look the signal up by its default
				// name.
				if(_changedNamesExist == true)
				{
					string realSignal	= GetPhysicalSignalName(defaultSignal);
					FlowSignal tmp		= new FlowSignal(defaultSignal, realSignal, _eqNumber, _ioSystem);
					_flowSignals.Add(tmp);
				}
				else
				{
					FlowSignal tmp		= new FlowSignal(defaultSignal, string.Empty, _eqNumber, _ioSystem);
					_flowSignals.Add(tmp);
				}
			}
			catch(Exception e)
			{throw e;}
		}

		//Gun
		private void CreateGunSignals(ArrayList gunsignals)
		{
			try
			{
				string tmpDefaultName;
				string tmpPhysicalName;

				// With NoOfGuns above five the loop runs past the five prepared names and the
				// ArrayList indexer throws.
				for(int i=0; i<_guiConfig.NoOfGuns; i++)
				{
					tmpDefaultName = (string)gunsignals[i];

					if(_changedNamesExist==true)
					{
						tmpPhysicalName					= GetPhysicalSignalName(tmpDefaultName);
						GunSignal tmpDigital	= new GunSignal(tmpDefaultName, tmpPhysicalName, _eqNumber, _ioSystem);
						_gunSignals.Add(tmpDigital);
					}
					else
					{
						GunSignal tmpDigital	= new GunSignal(tmpDefaultName, string.Empty, _eqNumber, _ioSystem);
						_gunSignals.Add(tmpDigital);
					}
				}
			}
			catch(Exception e)
			{throw e;}
		}


		//Status
		private void CreateStatusSignal(string defaultSignal)
		{
			try
			{
				if(_changedNamesExist == true)
				{
					string realSignal	= GetPhysicalSignalName(defaultSignal);
					StatusSignal tmp	= new StatusSignal(defaultSignal, realSignal, _eqNumber, _ioSystem);
					_statusSignals.Add(tmp);
				}
				else
				{
					StatusSignal tmp	= new StatusSignal(defaultSignal, string.Empty, _eqNumber, _ioSystem);
					_statusSignals.Add(tmp);
				}
			}
			catch(Exception e)
			{throw e;}
		}

		//Active
		private void CreateActiveSignal(string defaultSignal)
		{
			try
			{
				if(_changedNamesExist == true)
				{
					string realSignal	= GetPhysicalSignalName(defaultSignal);
					
					// Each call replaces the single active signal instead of adding to a list.
					_activeSignal		= new ActiveSignal(defaultSignal, realSignal, _eqNumber, _ioSystem);
				}
				else
				{
					_activeSignal		= new ActiveSignal(defaultSignal, string.Empty, _eqNumber, _ioSystem);
				}
			}
			catch(Exception e)
			{throw e;}
		}

		//Rest
		private string GetPhysicalSignalName(string sig)
		{
			try
			{
				//There exist changed names, use them if possible...
				for(int i=0;i<_ioConfig.ChangedSignals.Count;i++)
				{
					// This is a linear scan in which the first entry with a matching default name
					// wins; with no match the default name itself is returned, so an unmapped
					// signal keeps its default name.
					ChangedSignal tmpSig = (ChangedSignal)_ioConfig.ChangedSignals[i];
					if(tmpSig.defaultName == sig)
						return tmpSig.physicalSignal;
				}
				return sig;
			}
			catch(Exception e)
			{throw e;}
		}

		#endregion
		
		#region Update Methods

		public void UpdateAllSignalValues()
		{
			try
			{
				// The null checks let this run after Dispose, which nulls the lists, without
				// throwing.
				if(_flowSignals != null)
				{
					foreach(FlowSignal flo in _flowSignals)
					{flo.UpdateValue();}
				}
				if(_gunSignals != null)
				{
					foreach(GunSignal gun in _gunSignals)
					{gun.UpdateValue();}
				}
				if(_statusSignals!=null)
				{
					foreach(StatusSignal ovr in _statusSignals)
					{ovr.UpdateValue();}
				}
				// The active signal is refreshed here along with the others, and also alone
				// through UpdateActiveSignalValue.
				if(_activeSignal!=null)
					_activeSignal.UpdateValue();
			}
			catch(Exception e)
			{throw e;}
		}

		public void UpdateActiveSignalValue()
		{
			try
			{
				if(_activeSignal!=null)
					_activeSignal.UpdateValue();
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region Event Subscription
		public void SubscribeActiveSig()
		{
			try
			{
				if(_isSubscribingActive==false)
				{
					if(_activeSignal!=null)
						_activeSignal.Subscribe();

					// The flag is set even when there is no active signal, so a later call stays a
					// no-op.
					_isSubscribingActive = true;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		public void UnSubscribeActiveSig()
		{
			try
			{
				if(_isSubscribingActive==true)
				{
					if(_activeSignal!=null)
						_activeSignal.UnSubscribe();
					
					_isSubscribingActive = false;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		public void SubscribeEquipmentSignalsExceptActive()
		{
			try
			{
				// Guarded by its own flag, independent of the active-signal subscription.
				if(_isSubscribing==false)
				{
					if(_flowSignals!=null)
					{
						foreach(FlowSignal fs in _flowSignals)
						{fs.Subscribe();}
					}

					if(_gunSignals!=null)
					{
						foreach(GunSignal gs in _gunSignals)
						{gs.Subscribe();}
					}

					if(_statusSignals!=null)
					{
						foreach(StatusSignal st in _statusSignals)
						{st.Subscribe();}
					}
					_isSubscribing = true;
				}
			}
			catch(Exception e)
			{throw e;}
		}

		public void UnSubscribeEquipmentSignalsExceptActive()
		{
			try
			{
				if(_isSubscribing==true)
				{
					if(_flowSignals!=null)
					{
						foreach(FlowSignal fs in _flowSignals)
						{fs.UnSubscribe();}
					}

					if(_gunSignals!=null)
					{
						foreach(GunSignal gs in _gunSignals)
						{gs.UnSubscribe();}
					}

					if(_statusSignals!=null)
					{
						foreach(StatusSignal st in _statusSignals)
						{st.UnSubscribe();}
					}
					_isSubscribing = false;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			try
			{
				// Signals are disposed before the IOSystem they came from, and the lists are
				// cleared and nulled so later calls skip them.
				if(_flowSignals != null)
				{
					foreach(FlowSignal flow in _flowSignals)
					{flow.Dispose();}
					_flowSignals.Clear();
					_flowSignals = null;
				}
				if(_gunSignals != null)
				{
					foreach(GunSignal gun in _gunSignals)
					{gun.Dispose();}
					_gunSignals.Clear();
					_gunSignals = null;
				}
				if(_statusSignals != null)
				{
					foreach(StatusSignal status in _statusSignals)
					{status.Dispose();}
					_statusSignals.Clear();
					_statusSignals = null;
				}
				if(_activeSignal != null)
				{
					_activeSignal.Dispose();
					_activeSignal = null;
				}
				if(_ioSystem != null)
				{
					_ioSystem.Dispose();
					_ioSystem = null;
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion
	}

	#region EquipmentSignal Class and FlowSignal-, GunSignal-Classes
	/// <summary>
	/// Holds the common state of one signal: its default and physical names, its equipment number
	/// and a float cache used for both analog and digital values. Subclasses supply the controller
	/// access, updating, writing and subscription.
	/// </summary>
	public abstract class EquipmentSignal : IDisposable
	{
		protected IOSystem	_ioSystem;
		protected string	_defaultName;
		protected string	_physicalName;
		protected float		_curVal;
		protected int		_eqNo;

		#region Update methods
		public abstract void UpdateValue();
		#endregion

		//Write method
		public abstract void WriteToController(float newValue);

		//Subscription
		public abstract void Subscribe();
		public abstract void UnSubscribe();

		#region Constructors and Destructors
		public EquipmentSignal(string dName, string pName, int no, IOSystem io)
		{
			try
			{
				_ioSystem		= io;
				_defaultName	= dName;
				_physicalName	= pName;
				_eqNo			= no;
				// The cache stays 0 until a subclass reads the controller.
				_curVal			= 0;
			}
			catch(Exception e)
			{throw e;}
		}

		public abstract void Dispose();
		#endregion

		#region Properties
		public string DefaultName
		{
			get{return _defaultName;}
		}
		public string RealName
		{
			get{return _physicalName;}
		}
		public float Value
		{
			get{return _curVal;}
		}
		public int EqNumber
		{
			get{return _eqNo;}
		}
		#endregion
	}
	#endregion
}
