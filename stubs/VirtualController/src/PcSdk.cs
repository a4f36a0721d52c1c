// Stand-in for the robot controller's PC SDK (DRAVEVIO.Robotics.Controllers): the controller and its
// I/O system over the same controller model as the Dcl classes. Signals are the Signal items of the
// seed (attributes name, type, value); writes are stored and raise Changed from the model's worker thread.
namespace DRAVEVIO.Robotics.Controllers
{
	using System;
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Controller : IDisposable
	{
		private IOSystemDomain.IOSystem _io = new IOSystemDomain.IOSystem();

		public IOSystemDomain.IOSystem IOSystem
		{
			get { return _io; }
		}

		public FileSystemDomain.FileSystem FileSystem
		{
			get { return new FileSystemDomain.FileSystem(); }
		}

		public void Dispose()
		{
		}
	}
}

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
	using System;
	using System.Globalization;
	using DRAVEVIO.Robotics.VirtualController;

	public enum SignalType
	{
		DigitalInput = 0,
		DigitalOutput = 1,
		AnalogInput = 2,
		AnalogOutput = 3,
		GroupInput = 4,
		GroupOutput = 5
	}

	public enum SignalQuality
	{
		Bad = 0,
		Good = 1
	}

	public class SignalState
	{
		private float _value;

		internal SignalState(float value)
		{
			_value = value;
		}

		public float Value
		{
			get { return _value; }
		}

		public uint GroupValue
		{
			get { return (uint)_value; }
		}
	}

	public class SignalChangedEventArgs : EventArgs
	{
		private SignalState _state;

		internal SignalChangedEventArgs(SignalState state)
		{
			_state = state;
		}

		public SignalState NewSignalState
		{
			get { return _state; }
		}
	}

	public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

	public class IOSystem : IDisposable
	{
		public void Dispose()
		{
		}

		/// <summary>The signal of that name, typed by its seed attribute type; null when there is none.</summary>
		public Signal GetSignal(string name)
		{
			VcItem s = VcModel.Find("Signal", name);
			if (s == null)
				return null;
			switch (Controller.Parse(s["type"], SignalType.DigitalInput))
			{
				case SignalType.AnalogInput:
				case SignalType.AnalogOutput:
					return new AnalogSignal(s);
				case SignalType.GroupInput:
				case SignalType.GroupOutput:
					return new GroupSignal(s);
			}
			return new DigitalSignal(s);
		}
	}

	internal static class Controller
	{
		internal static T Parse<T>(string text, T fallback)
		{
			return DRAVEVIO.Robotics.Dcl.Controller.Parse(text, fallback);
		}
	}

	public abstract class Signal : IDisposable
	{
		internal VcItem Item;
		private SignalChangedEventHandler _changed;

		internal Signal(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public SignalType Type
		{
			get { return Controller.Parse(Item["type"], SignalType.DigitalInput); }
		}

		/// <summary>Writing is refused (UAS reject 0xc0048415) when the logged-on user does not hold the
		/// UAS_IO_WRITE grant (as the Dcl controller's CheckUASRights tells), and for a value outside the
		/// signal's limits.</summary>
		public float Value
		{
			get { return (float)Item.Num("value"); }
			set
			{
				CheckIoWrite();
				VcModel.SetValue(Item, VcModel.Fmt(value));
			}
		}

		private static void CheckIoWrite()
		{
			using (DRAVEVIO.Robotics.Dcl.Controller c = new DRAVEVIO.Robotics.Dcl.Controller())
				if (c.CheckUASRights("UAS_IO_WRITE") == null)
					throw new DRAVEVIO.Robotics.UasRejectException(unchecked((int)0xc0048415), "Value", "Signal", "I/O write refused for " + VcModel.Controller["user"] + ": UAS reject 0xc0048415");
		}

		public float MaxValue
		{
			get { return (float)Item.Num("max"); }
		}

		public float MinValue
		{
			get { return (float)Item.Num("min"); }
		}

		public event SignalChangedEventHandler Changed
		{
			add
			{
				if (_changed == null)
					VcModel.Changed += OnChanged;
				_changed += value;
				// A new subscriber is answered with the signal's current value first.
				VcModel.Post(delegate { value(this, new SignalChangedEventArgs(new SignalState(Value))); });
			}
			remove
			{
				_changed -= value;
				if (_changed == null)
					VcModel.Changed -= OnChanged;
			}
		}

		private void OnChanged(VcItem item, string attr)
		{
			SignalChangedEventHandler h = _changed;
			if (item == Item && attr == "value" && h != null)
				h(this, new SignalChangedEventArgs(new SignalState(Value)));
		}

		public void Dispose()
		{
			if (_changed != null)
				VcModel.Changed -= OnChanged;
			_changed = null;
		}
	}

	public class DigitalSignal : Signal
	{
		internal DigitalSignal(VcItem item) : base(item) { }

		/// <summary>Sets the signal and clears it after the given milliseconds.</summary>
		public void Pulse(int ms)
		{
			Value = 1;
			new System.Threading.Timer(delegate (object o) { VcModel.Set(Item, "value", "0"); }, null, ms, System.Threading.Timeout.Infinite);
		}

		public void Invert()
		{
			Value = Value == 0 ? 1 : 0;
		}

		/// <summary>Sets the output (refused as a write of Value is).</summary>
		public void Set()
		{
			Value = 1;
		}

		public void Reset()
		{
			Value = 0;
		}
	}

	public class AnalogSignal : Signal
	{
		internal AnalogSignal(VcItem item) : base(item) { }

	}

	public class GroupSignal : Signal
	{
		internal GroupSignal(VcItem item) : base(item) { }

		public uint GroupValue
		{
			get { return (uint)Value; }
			set { Value = value; }
		}
	}
}

namespace DRAVEVIO.Robotics.Controllers.FileSystemDomain
{
	using System;

	/// <summary>The controller's file system (a folder on disk, as for Dcl.FileSystem).</summary>
	public class FileSystem : IDisposable
	{
		private DRAVEVIO.Robotics.Dcl.FileSystem _fs = new DRAVEVIO.Robotics.Dcl.FileSystem();

		public bool Exists(string path)
		{
			return _fs.FileExists(path) || _fs.DirectoryExists(path);
		}

		public void GetFile(string remotePath, string localPath)
		{
			_fs.GetFileUsingPath(remotePath, localPath);
		}

		public void Dispose()
		{
			_fs.Dispose();
		}
	}
}
