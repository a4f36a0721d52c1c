using System;
using System.Collections;
using System.Xml;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// The I/O of one gun, as its Equipment element in SpotEquipment.xml lists it: three views
	/// (water and air, gun, process cabinet), each with its input, output and group signals, and the
	/// gun's status signals.
	/// </summary>
	public class Equipment : IDisposable
	{
		private int _gunNumber;
		private string _gunName;
		private ArrayList _captions = new ArrayList();
		private ArrayList _statusSignals = new ArrayList();
		private ArrayList _waterAndAirSignals = new ArrayList();
		private ArrayList _gunSignals = new ArrayList();
		private ArrayList _processCabinetSignals = new ArrayList();
		private ArrayList _groupSignals = new ArrayList();
		private bool _isSubscribingStatus;
		private bool _isSubscribingEquipment;

		public Equipment(IOSystem io, XmlElement config)
		{
			_gunNumber = int.Parse(config.GetAttribute("gun"));
			_gunName = config.GetAttribute("name");
			foreach(XmlElement view in config.GetElementsByTagName("View"))
			{
				string caption = view.GetAttribute("caption");
				_captions.Add(caption);
				foreach(XmlElement s in view.GetElementsByTagName("Signal"))
				{
					string type = s.GetAttribute("type");
					string name = s.GetAttribute("name");
					string real = s.GetAttribute("real");
					if(type == "group")
						_groupSignals.Add(new SpotGroupSignal(name, real, caption, _gunNumber, io));
					else if(view.GetAttribute("kind") == "WaterAndAir")
						_waterAndAirSignals.Add(new WaterAndAirSignal(name, real, caption, type, _gunNumber, io));
					else if(view.GetAttribute("kind") == "Gun")
						_gunSignals.Add(new GunSignal(name, real, caption, type, _gunNumber, io));
					else
						_processCabinetSignals.Add(new ProcessCabinetSignal(name, real, caption, type, _gunNumber, io));
				}
			}
			foreach(XmlElement status in config.GetElementsByTagName("Status"))
			{
				foreach(XmlElement s in status.GetElementsByTagName("Signal"))
					_statusSignals.Add(new StatusSignal(s.GetAttribute("name"), s.GetAttribute("real"), _gunNumber, io));
			}
		}

		public int GunNumber
		{
			get { return _gunNumber; }
		}

		public string GunName
		{
			get { return _gunName; }
		}

		/// <summary>
		/// The captions of the gun's signal views, in the order of the configuration.
		/// </summary>
		public ArrayList ProcessSignalsCaptions
		{
			get { return _captions; }
		}

		public ArrayList StatusSignals
		{
			get { return _statusSignals; }
		}

		public ArrayList WaterAndAirSignals
		{
			get { return _waterAndAirSignals; }
		}

		public ArrayList GunSignals
		{
			get { return _gunSignals; }
		}

		public ArrayList ProcessCabinetSignals
		{
			get { return _processCabinetSignals; }
		}

		public ArrayList GroupSignals
		{
			get { return _groupSignals; }
		}

		/// <summary>
		/// Follows the status signals on the controller; a second call changes nothing.
		/// </summary>
		public void SubscribeStatusSignals()
		{
			if(!_isSubscribingStatus)
			{
				foreach(EquipmentSignal s in _statusSignals)
					s.Subscribe();
				_isSubscribingStatus = true;
			}
		}

		public void UnSubscribeStatusSignals()
		{
			if(_isSubscribingStatus)
			{
				foreach(EquipmentSignal s in _statusSignals)
					s.UnSubscribe();
				_isSubscribingStatus = false;
			}
		}

		/// <summary>
		/// Follows the signals of the three views on the controller; a second call changes nothing.
		/// </summary>
		public void SubscribeEquipmentSignals()
		{
			if(!_isSubscribingEquipment)
			{
				foreach(EquipmentSignal s in EquipmentSignals())
					s.Subscribe();
				_isSubscribingEquipment = true;
			}
		}

		public void UnSubscribeEquipmentSignals()
		{
			if(_isSubscribingEquipment)
			{
				foreach(EquipmentSignal s in EquipmentSignals())
					s.UnSubscribe();
				_isSubscribingEquipment = false;
			}
		}

		private ArrayList EquipmentSignals()
		{
			ArrayList all = new ArrayList(_waterAndAirSignals);
			all.AddRange(_gunSignals);
			all.AddRange(_processCabinetSignals);
			all.AddRange(_groupSignals);
			return all;
		}

		public void Dispose()
		{
			UnSubscribeStatusSignals();
			UnSubscribeEquipmentSignals();
			foreach(EquipmentSignal s in _statusSignals)
				s.Dispose();
			foreach(EquipmentSignal s in EquipmentSignals())
				s.Dispose();
		}
	}

	/// <summary>
	/// One I/O signal of a gun, looked up by its real name when the configuration maps it, else by its
	/// default name. A signal the controller does not have reads 0 with a quality other than Good.
	/// While subscribed, the value follows the controller and Updated stays true.
	/// </summary>
	public abstract class EquipmentSignal : IDisposable
	{
		private IOSystem _io;
		private Signal _signal;
		private string _defaultName;
		private string _realName;
		private string _caption;
		private string _signalType;
		private int _gunNumber;
		private float _value;
		private SignalQuality _quality = SignalQuality.Bad;
		private bool _updated;

		protected EquipmentSignal(string defaultName, string realName, string caption, string signalType, int gunNumber, IOSystem io)
		{
			_io = io;
			_defaultName = defaultName;
			_realName = realName == string.Empty ? defaultName : realName;
			_caption = caption;
			_signalType = signalType;
			_gunNumber = gunNumber;
			try
			{
				_signal = io.GetSignal(_realName);
			}
			catch(Exception)
			{
				_signal = null;
			}
			UpdateValue();
		}

		/// <summary>
		/// Raised after a change of the value on the controller, on the controller's thread.
		/// </summary>
		protected abstract void OnChanged();

		public float Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The value as a group signal's whole number.
		/// </summary>
		public uint GValue
		{
			get { return (uint)_value; }
		}

		public string RealName
		{
			get { return _realName; }
		}

		public string DefaultName
		{
			get { return _defaultName; }
		}

		/// <summary>
		/// The caption of the view that shows the signal.
		/// </summary>
		public string Caption
		{
			get { return _caption; }
		}

		/// <summary>
		/// "input", "output" or "group".
		/// </summary>
		public string SignalType
		{
			get { return _signalType; }
		}

		public int GunNumber
		{
			get { return _gunNumber; }
		}

		/// <summary>
		/// True while the signal is subscribed: Value is then kept up to date.
		/// </summary>
		public bool Updated
		{
			get { return _updated; }
		}

		public SignalQuality SignalQuality
		{
			get { return _quality; }
		}

		public IOSystem IOSys
		{
			get { return _io; }
		}

		/// <summary>
		/// The largest value the signal takes, e.g. 255 for an 8-bit group.
		/// </summary>
		public uint MaxValue
		{
			get { return _signal == null ? 0 : (uint)_signal.MaxValue; }
		}

		/// <summary>
		/// Reads the value from the controller.
		/// </summary>
		public void UpdateValue()
		{
			if(_signal == null)
			{
				_value = 0;
				_quality = SignalQuality.Bad;
			}
			else
			{
				_value = _signal is GroupSignal ? ((GroupSignal)_signal).GroupValue : _signal.Value;
				_quality = SignalQuality.Good;
			}
		}

		/// <summary>
		/// Sets a digital output: 0 resets it, any other value sets it.
		/// </summary>
		public void WriteToController(float newValue)
		{
			_signal.Value = newValue == 0 ? 0 : 1;
		}

		/// <summary>
		/// Writes a group output's whole number.
		/// </summary>
		public void WriteGroupToController(uint newValue)
		{
			((GroupSignal)_signal).GroupValue = newValue;
		}

		internal void Subscribe()
		{
			if(_signal != null)
			{
				_signal.Changed += OnSignalChanged;
				UpdateValue();
				_updated = true;
			}
		}

		internal void UnSubscribe()
		{
			if(_signal != null)
				_signal.Changed -= OnSignalChanged;
			_updated = false;
		}

		private void OnSignalChanged(object sender, SignalChangedEventArgs e)
		{
			UpdateValue();
			OnChanged();
		}

		public void Dispose()
		{
			if(_signal != null)
			{
				_signal.Changed -= OnSignalChanged;
				_signal.Dispose();
				_signal = null;
			}
		}
	}

	/// <summary>
	/// A status signal of a gun (air_ok, flow1_ok, flow2_ok, temp_ok, timer_ready, weld_contact).
	/// </summary>
	public class StatusSignal : EquipmentSignal
	{
		public event EventHandler StatusSignalChanged;

		public StatusSignal(string defaultName, string realName, int gunNumber, IOSystem io)
			: base(defaultName, realName, string.Empty, "input", gunNumber, io)
		{
		}

		protected override void OnChanged()
		{
			if(StatusSignalChanged != null)
				StatusSignalChanged(this, EventArgs.Empty);
		}
	}

	public class WaterAndAirSignal : EquipmentSignal
	{
		public event EventHandler WaterAndAirSignalChanged;

		public WaterAndAirSignal(string defaultName, string realName, string caption, string signalType, int gunNumber, IOSystem io)
			: base(defaultName, realName, caption, signalType, gunNumber, io)
		{
		}

		protected override void OnChanged()
		{
			if(WaterAndAirSignalChanged != null)
				WaterAndAirSignalChanged(this, EventArgs.Empty);
		}
	}

	public class GunSignal : EquipmentSignal
	{
		public event EventHandler GunSignalChanged;

		public GunSignal(string defaultName, string realName, string caption, string signalType, int gunNumber, IOSystem io)
			: base(defaultName, realName, caption, signalType, gunNumber, io)
		{
		}

		protected override void OnChanged()
		{
			if(GunSignalChanged != null)
				GunSignalChanged(this, EventArgs.Empty);
		}
	}

	public class ProcessCabinetSignal : EquipmentSignal
	{
		public event EventHandler ProcessCabinetSignalChanged;

		public ProcessCabinetSignal(string defaultName, string realName, string caption, string signalType, int gunNumber, IOSystem io)
			: base(defaultName, realName, caption, signalType, gunNumber, io)
		{
		}

		protected override void OnChanged()
		{
			if(ProcessCabinetSignalChanged != null)
				ProcessCabinetSignalChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A group signal of a gun's view, input or output.
	/// </summary>
	public class SpotGroupSignal : EquipmentSignal
	{
		public event EventHandler GroupSignalChanged;

		public SpotGroupSignal(string defaultName, string realName, string caption, int gunNumber, IOSystem io)
			: base(defaultName, realName, caption, "group", gunNumber, io)
		{
		}

		protected override void OnChanged()
		{
			if(GroupSignalChanged != null)
				GroupSignalChanged(this, EventArgs.Empty);
		}
	}
}
