// Stand-in for the robot controller's Dcl device classes: motion and mechanical units, jogging, I/O,
// configuration, device server (hard keys and joystick), file system, Tpx, system info and event log.
// Every value is kept in the controller model seeded from VirtualController.xml.
namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	public enum IODataType
	{
		Digital = 0,
		Analog = 1,
		Group = 2
	}

	[Flags]
	public enum IOFilterType
	{
		Simple = 1,
		Input = 2,
		Output = 4
	}

	/// <summary>Names one signal (a Signal item of the seed).</summary>
	public class IODataInfo
	{
		internal VcItem Item;

		public IODataInfo(string location, string name, IODataType type, IOFilterType filter)
		{
			Item = VcModel.Find("Signal", name);
			if (Item == null)
				throw new ArgumentException("No signal " + name);
		}
	}

	/// <summary>The controller's texts by number (Text items of the seed with number and text).</summary>
	public class MessageTables
	{
		public string TranslateText(int number)
		{
			foreach (VcItem t in VcModel.Root.Items("Text"))
				if ((int)t.Num("number") == number)
					return t["text"];
			return number.ToString();
		}
	}

	public class IOSignalState
	{
		private bool _blocked;

		internal IOSignalState(bool blocked)
		{
			_blocked = blocked;
		}

		public bool Blocked
		{
			get { return _blocked; }
		}
	}

	/// <summary>Reads and writes signals of the model; a pulse sets the signal and clears it after the
	/// seed's pulse length (attribute pulseMs, 200 ms when absent).</summary>
	public class IOSystem : DclBase, IDisposable
	{
		public MessageTables GetMessageTables()
		{
			return new MessageTables();
		}

		public void ReadSignal(IODataInfo info, out IOSignalState state)
		{
			state = new IOSignalState(info.Item.Flag("blocked"));
		}

		public void BlockSignal(IODataInfo info, bool block)
		{
			VcModel.Set(info.Item, "blocked", block ? "true" : "false");
		}

		public void WriteSignal(IODataInfo info, int value)
		{
			VcModel.Set(info.Item, "value", value.ToString());
		}

		public void WriteSignalInvert(IODataInfo info)
		{
			WriteSignal(info, info.Item.Num("value") == 0 ? 1 : 0);
		}

		public void WriteSignalPulse(IODataInfo info)
		{
			WriteSignal(info, 1);
			int ms = info.Item["pulseMs"] == string.Empty ? 200 : (int)info.Item.Num("pulseMs");
			new System.Threading.Timer(delegate (object o) { WriteSignal(info, 0); }, null, ms, System.Threading.Timeout.Infinite);
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	using System;
	using DRAVEVIO.Robotics;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>Paths and read transactions on the configuration (Cfg items named domain/type/instance/attribute).</summary>
	public static class CfgDomain
	{
		public static string ConfDomainPath(string domain)
		{
			return domain;
		}

		public static string ConfTypePath(string domain, string type)
		{
			return domain + "/" + type;
		}

		public static string ConfAttributePath(string domain, string type, string instance, string attribute)
		{
			return domain + "/" + type + "/" + instance + "/" + attribute;
		}

		public class CfgAttribute
		{
			private object _value;

			internal CfgAttribute(object value)
			{
				_value = value;
			}

			/// <summary>An int when the stored value is a whole number, else the text.</summary>
			public object Value
			{
				get { return _value; }
			}
		}

		public class CfgTransaction
		{
			public CfgAttribute ReadAttributeDef(string typePath, string attributePath)
			{
				VcItem c = VcModel.Find("Cfg", attributePath);
				if (c == null)
					throw new CfgValueException((int)ReturnCodeRobAPI.SYS_CTRL_E_UNEXPECTED, "ReadAttributeDef", "CfgTransaction", attributePath);
				int i;
				return int.TryParse(c["value"], out i) ? new CfgAttribute(i) : new CfgAttribute(c["value"]);
			}

			public void Abort()
			{
			}
		}
	}

	/// <summary>Configuration values: Cfg items of the seed named by their path after "/CONFIG/"
	/// (domain/type/instance/attribute), with attribute value.</summary>
	public class Cfg : DclBase, IDisposable
	{
		private static string Key(string url)
		{
			int i = url.IndexOf("/CONFIG/", StringComparison.OrdinalIgnoreCase);
			return i < 0 ? url : url.Substring(i + 8);
		}

		public void ReadData(string url, out string data)
		{
			VcItem c = VcModel.Find("Cfg", Key(url));
			if (c == null)
				throw new CfgValueException((int)ReturnCodeRobAPI.SYS_CTRL_E_UNEXPECTED, "ReadData", "Cfg", url);
			data = c["value"];
		}

		public void WriteData(string url, string data)
		{
			VcModel.Set(VcModel.Ensure(VcModel.Root, "Cfg", Key(url)), "value", data);
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	public delegate void DeviceKeyEventHandler();

	/// <summary>The pendant's hard keys. The "Virtual controller" window presses them through Press.</summary>
	public class DeviceServer : DclBase, IDisposable
	{
		private static readonly System.Collections.Generic.List<DeviceServer> _servers = new System.Collections.Generic.List<DeviceServer>();

		public event DeviceKeyEventHandler KeyStart, KeyStartRelease, KeyStop, KeyForward, KeyForwardReleased,
			KeyBackward, KeyBackwardReleased, KeyUser1, KeyUser1Released, KeyUser2, KeyUser2Released,
			KeyUser3, KeyUser3Released, KeyUser4, KeyUser4Released, KeyHoldToRun1, KeyHoldToRun1Released,
			KeyHoldToRun2, KeyHoldToRun2Released, KeyMechsRelease, KeyMotionModeLRRelease,
			KeyMotionModeA12Release, KeyIncrementRelease;

		public DeviceServer()
		{
			lock (_servers)
				_servers.Add(this);
		}

		protected override void Dispose(bool disposing)
		{
			lock (_servers)
				_servers.Remove(this);
			base.Dispose(disposing);
		}

		/// <summary>The delivery of the key pressed last; the next key follows it.</summary>
		private static System.Threading.Tasks.Task _lastKey = System.Threading.Tasks.Task.FromResult(0);

		/// <summary>Raises the key event of that name on every device server, from a worker thread, after the
		/// keys pressed before it.</summary>
		public static void Press(string key)
		{
			lock (_servers)
			{
				DeviceServer[] all = _servers.ToArray();
				_lastKey = _lastKey.ContinueWith(delegate
				{
					foreach (DeviceServer d in all)
					{
						System.Reflection.FieldInfo f = typeof(DeviceServer).GetField(key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
						DeviceKeyEventHandler h = f == null ? null : (DeviceKeyEventHandler)f.GetValue(d);
						if (h != null)
							h();
					}
				});
			}
		}

		/// <summary>Stores the joystick deflection limits of a joystick in the model.</summary>
		public static void ConfigureJoystick(int joystick, int[] positive, int[] negative)
		{
			VcItem j = VcModel.Ensure(VcModel.Root, "Joystick", joystick.ToString());
			VcModel.Set(j, "positive", string.Join(",", Array.ConvertAll(positive, delegate (int i) { return i.ToString(); })));
			VcModel.Set(j, "negative", string.Join(",", Array.ConvertAll(negative, delegate (int i) { return i.ToString(); })));
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using DRAVEVIO.Robotics.VirtualController;

	public enum FileType
	{
		File = 0,
		Directory = 1,
		Device = 2
	}

	public enum StorageDeviceType
	{
		HD = 0,
		CF = 1,
		RD = 2,
		Usb = 3,
		UsbFlash = Usb,
		Removable = 4,
		Network = 5,
		WinXPsystem = 6
	}

	/// <summary>A storage device of the controller: a top folder of the file-system folder (seed items
	/// StorageDevice with name, type and enabled).</summary>
	public class StorageDeviceInfo
	{
		private VcItem _item;

		internal StorageDeviceInfo(VcItem item)
		{
			_item = item;
		}

		public string Name
		{
			get { return _item.Name; }
		}

		public StorageDeviceType Type
		{
			get { return Controller.Parse(_item["type"], StorageDeviceType.HD); }
		}

		public bool Enabled
		{
			get { return _item["enabled"] != "false"; }
		}
	}

	/// <summary>A file or folder of the controller's file system.</summary>
	public class DclFileInfoEx
	{
		private string _path;
		private string _name;
		private FileType _type;

		internal DclFileInfoEx(string path, string name, FileType type)
		{
			_path = path;
			_name = name;
			_type = type;
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>The controller folder holding it, ending with '/'.</summary>
		public string Path
		{
			get { return _path; }
		}

		public string FullName
		{
			get { return _path + _name; }
		}

		public FileType Type
		{
			get { return _type; }
		}

		/// <summary>Names starting with '.' are hidden.</summary>
		public bool IsHidden
		{
			get { return _name.StartsWith("."); }
		}
	}

	public class DclFileInfoExCollection : System.Collections.Generic.List<DclFileInfoEx>
	{
		public DclFileInfoExCollection()
		{
		}

		public DclFileInfoExCollection(int capacity) : base(capacity)
		{
		}

		public object SyncRoot
		{
			get { return ((System.Collections.ICollection)this).SyncRoot; }
		}

		/// <summary>Folders first, then files, each by name.</summary>
		public void SortDirFiles()
		{
			Sort(delegate (DclFileInfoEx a, DclFileInfoEx b)
			{
				int t = b.Type.CompareTo(a.Type);
				return t != 0 ? t : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
			});
		}
	}

	/// <summary>The controller's file system: controller paths ("/hd0a/dir/file", "HOME:/x") are files
	/// under the folder that the seed's fileSystem attribute names.</summary>
	public partial class FileSystem : DclBase, IDisposable
	{
		private string _current = "/hd0a/";

		/// <summary>The local path of a controller path ("/hd0a/x.gif", "HOME:/x.gif"): a file in the
		/// controller's file-system folder.</summary>
		public string ConvertFilePath(string path)
		{
			string p = path.Replace('\\', '/');
			int colon = p.IndexOf(':');
			if (colon >= 0)
				p = p.Substring(colon + 1);
			if (!p.StartsWith("/"))
				p = _current + p;
			return System.IO.Path.Combine(VcModel.FileSystemRoot, p.TrimStart('/'));
		}

		/// <summary>Copies a controller file to a local path.</summary>
		public void GetFileUsingPath(string remotePath, string localPath)
		{
			System.IO.File.Copy(ConvertFilePath(remotePath), localPath, true);
		}

		/// <summary>The folder that relative paths start from, ending with '/'.</summary>
		public string CurrentDirectory
		{
			get { return _current; }
			set { _current = value.EndsWith("/") ? value : value + "/"; }
		}

		/// <summary>The device the system runs from (root attribute systemDevice, "/hd0a/" when absent).</summary>
		public string SystemStorageDevice
		{
			get { return VcModel.Root["systemDevice"] == string.Empty ? "/hd0a/" : VcModel.Root["systemDevice"]; }
		}

		/// <summary>Goes to the parent folder and returns it; "" when there is no parent left.</summary>
		public string MoveUp()
		{
			string p = _current.TrimEnd('/');
			int i = p.LastIndexOf('/');
			if (i <= 0)
				return string.Empty;
			_current = p.Substring(0, i + 1);
			return _current;
		}

		public bool DirectoryExists(string path)
		{
			return System.IO.Directory.Exists(ConvertFilePath(path));
		}

		public bool FileExists(string path)
		{
			return System.IO.File.Exists(ConvertFilePath(path));
		}

		public bool FileInfoExist(string directory, string name)
		{
			string p = (directory.EndsWith("/") ? directory : directory + "/") + name;
			return FileExists(p) || DirectoryExists(p);
		}

		/// <summary>Creates a folder; refused with RuntimemgrTargetAlreadyExists when the name is taken.</summary>
		public void CreateDirectory(string path)
		{
			string p = ConvertFilePath(path);
			if (System.IO.Directory.Exists(p) || System.IO.File.Exists(p))
				throw new GeneralException((int)ReturnCodeRobAPI.RuntimemgrTargetAlreadyExists, "CreateDirectory", "FileSystem", path);
			System.IO.Directory.CreateDirectory(p);
		}

		public void RemoveDirectory(string path)
		{
			System.IO.Directory.Delete(ConvertFilePath(path), true);
		}

		public void RemoveFile(string path)
		{
			System.IO.File.Delete(ConvertFilePath(path));
		}

		/// <summary>Renames a file or folder; a name that is taken is refused with RuntimemgrPathNotFound, as the
		/// controller answers.</summary>
		public void RenameFile(string from, string to)
		{
			string f = ConvertFilePath(from), t = ConvertFilePath(to);
			if (System.IO.Directory.Exists(t) || System.IO.File.Exists(t))
				throw new GeneralException((int)ReturnCodeRobAPI.RuntimemgrPathNotFound, "RenameFile", "FileSystem", to);
			if (System.IO.Directory.Exists(f))
				System.IO.Directory.Move(f, t);
			else
				System.IO.File.Move(f, t);
		}

		public void CopyFile(string from, string to)
		{
			System.IO.File.Copy(ConvertFilePath(from), ConvertFilePath(to), true);
		}

		public void CopyDirectory(string from, string to)
		{
			Copy(ConvertFilePath(from), ConvertFilePath(to));
		}

		internal static void Copy(string from, string to)
		{
			System.IO.Directory.CreateDirectory(to);
			foreach (string f in System.IO.Directory.GetFiles(from))
				System.IO.File.Copy(f, System.IO.Path.Combine(to, System.IO.Path.GetFileName(f)), true);
			foreach (string d in System.IO.Directory.GetDirectories(from))
				Copy(d, System.IO.Path.Combine(to, System.IO.Path.GetFileName(d)));
		}

		/// <summary>The folders and files of the current directory whose names match the pattern ("" for all).</summary>
		public void GetFiles(string pattern, out DclFileInfoExCollection files)
		{
			files = new DclFileInfoExCollection();
			string dir = ConvertFilePath(_current);
			if (pattern == null || pattern == string.Empty)
				pattern = "*";
			foreach (string d in System.IO.Directory.GetDirectories(dir, pattern))
				files.Add(new DclFileInfoEx(_current, System.IO.Path.GetFileName(d), FileType.Directory));
			foreach (string f in System.IO.Directory.GetFiles(dir, pattern))
				files.Add(new DclFileInfoEx(_current, System.IO.Path.GetFileName(f), FileType.File));
		}
	}

	public partial class Controller
	{
		/// <summary>A controller environment variable (EnvVariable items of the seed).</summary>
		public void GetEnvVariable(string name, ref string value)
		{
			VcItem v = VcModel.Find("EnvVariable", name);
			if (v == null)
				throw new GeneralException((int)ReturnCodeRobAPI.SYS_CTRL_E_UNEXPECTED, "GetEnvVariable", "Controller", name);
			value = v["value"];
		}

		/// <summary>The storage devices (StorageDevice items); each is a folder of the file system.</summary>
		public System.Collections.Generic.List<StorageDeviceInfo> GetStorageDevices()
		{
			System.Collections.Generic.List<StorageDeviceInfo> list = new System.Collections.Generic.List<StorageDeviceInfo>();
			foreach (VcItem d in VcModel.Root.Items("StorageDevice"))
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(VcModel.FileSystemRoot, d.Name.Trim('/')));
				list.Add(new StorageDeviceInfo(d));
			}
			return list;
		}
	}

}

namespace DRAVEVIO.Robotics.Dcl.Tpx
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	public class Tpx : DclBase, IDisposable
	{
		/// <summary>A simulated instruction (for example a TPReadFK) waiting for the operator's answer.</summary>
		public class TpxSimEventArgs : EventArgs
		{
			internal VcItem Item;

			internal TpxSimEventArgs(VcItem item)
			{
				Item = item;
			}

			public string InstructionName
			{
				get { return Item["instruction"]; }
			}

			public string Text
			{
				get { return Item["text"]; }
			}

			/// <summary>The task number, as a numeric string.</summary>
			public string TaskNumber
			{
				get { return Item["taskNumber"]; }
			}

			/// <summary>Stores the answer in the model.</summary>
			public void Respond(bool ok)
			{
				VcModel.Set(Item, "response", ok ? "TRUE" : "FALSE");
			}
		}

		public event TpxSimEventHandler TpxSimEvent;

		/// <summary>Raises TpxSimEvent for each simulated instruction the model announces (SimEvent items).</summary>
		public Tpx()
		{
			VcModel.Changed += OnChanged;
		}

		private void OnChanged(VcItem item, string attr)
		{
			if (item.Kind == "SimEvent" && attr == "instruction" && TpxSimEvent != null)
				TpxSimEvent(this, new TpxSimEventArgs(item));
		}

		protected override void Dispose(bool disposing)
		{
			VcModel.Changed -= OnChanged;
			base.Dispose(disposing);
		}

		public delegate void TpxSimEventHandler(object sender, TpxSimEventArgs e);

	}
}

namespace DRAVEVIO.Robotics.Dcl.SystemInfo
{
	using System;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	public enum ModuleType
	{
		Control = 0,
		Drive = 1
	}

	public enum OptionType
	{
		Regular = 0,
		Additional = 1
	}

	/// <summary>System information of the seed's SystemInfo element: serial number, RobotWare version
	/// (attributes major, minor, patch, build, dash, revision), Module, Option and Device items.</summary>
	public static class SystemInfo
	{
		internal static VcItem Info
		{
			get { return VcModel.Ensure(VcModel.Root, "SystemInfo", "SystemInfo"); }
		}

		/// <summary>Sets the language the texts are given in (kept in the model).</summary>
		public static void Init(string language)
		{
			VcModel.Set(Info, "language", language);
		}

		public static string SerialNumber
		{
			get { return Info["serialNumber"]; }
		}

		public static void GetRobotWareVersion(out string major, out string minor, out string patch, out string build, out string dash, out string revision)
		{
			VcItem i = Info;
			major = i["major"]; minor = i["minor"]; patch = i["patch"]; build = i["build"]; dash = i["dash"]; revision = i["revision"];
		}

		public static void GetInstalledModules(ModuleType type, out Module[] modules)
		{
			List<Module> list = new List<Module>();
			foreach (VcItem m in Info.Items("Module"))
				if (Controller.Parse(m["type"], ModuleType.Control) == type)
					list.Add(new Module(m));
			modules = list.ToArray();
		}

		public static void GetInstalledOptions(OptionType type, out Option[] options)
		{
			options = Option.Of(Info, type);
		}
	}

	public class Module
	{
		private VcItem _item;

		internal Module(VcItem item)
		{
			_item = item;
		}

		public string Name
		{
			get { return _item.Name; }
		}

		public string Key
		{
			get { return _item["key"]; }
		}

		public Option[] Options
		{
			get { return Option.Of(_item, null); }
		}
	}

	public class Option
	{
		private VcItem _item;

		internal Option(VcItem item)
		{
			_item = item;
		}

		internal static Option[] Of(VcItem parent, object type)
		{
			List<Option> list = new List<Option>();
			foreach (VcItem o in parent.Items("Option"))
				if (type == null || Controller.Parse(o["type"], OptionType.Regular).Equals(type))
					list.Add(new Option(o));
			return list.ToArray();
		}

		public string Name
		{
			get { return _item.Name; }
		}

		public string Key
		{
			get { return _item["key"]; }
		}

		public string VersionInfo
		{
			get { return _item["version"]; }
		}

		public OptionType Type
		{
			get { return Controller.Parse(_item["type"], OptionType.Regular); }
		}

		public Option[] SubOptions
		{
			get { return Of(_item, null); }
		}
	}

	/// <summary>The device tree of the seed (Device items with Property items: name, value, unit).</summary>
	public class Devices : IDisposable
	{
		public Device[] GetDevices()
		{
			return Device.Of(SystemInfo.Info);
		}

		public Device[] GetDevices(Device parent)
		{
			return parent == null ? new Device[0] : Device.Of(parent.Item);
		}

		public DeviceProperty[] GetProperties(Device device)
		{
			List<DeviceProperty> list = new List<DeviceProperty>();
			if (device != null)
				foreach (VcItem p in device.Item.Items("Property"))
					list.Add(new DeviceProperty(p));
			return list.ToArray();
		}

		public void Dispose()
		{
		}
	}

	public class Device
	{
		internal VcItem Item;

		internal Device(VcItem item)
		{
			Item = item;
		}

		internal static Device[] Of(VcItem parent)
		{
			List<Device> list = new List<Device>();
			foreach (VcItem d in parent.Items("Device"))
				list.Add(new Device(d));
			return list.ToArray();
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public bool Internal
		{
			get { return Item.Flag("internal"); }
		}
	}

	public class DeviceProperty
	{
		private VcItem _item;

		internal DeviceProperty(VcItem item)
		{
			_item = item;
		}

		public string Name
		{
			get { return _item.Name; }
		}

		public bool ValueExist
		{
			get { return _item.Attr.ContainsKey("value"); }
		}

		public string Value
		{
			get { return _item["value"]; }
		}

		public string Unit
		{
			get { return _item["unit"]; }
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.EventLog
{
	using System;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>One event-log message (an Event item of the seed: number, type, title, description).</summary>
	public class EventLogMessage
	{
		private VcItem _item;

		internal EventLogMessage(VcItem item)
		{
			_item = item;
		}

		public int Number { get { return (int)_item.Num("number"); } }
		public string Type { get { return _item["type"]; } }
		public string Title { get { return _item["title"]; } }
		public string Description { get { return _item["description"]; } }
	}

	/// <summary>The controller's event log, by category (EventCategory items of the seed).</summary>
	public class EventLog : DclBase, IDisposable
	{
		public string[] GetCategories()
		{
			List<string> list = new List<string>();
			foreach (VcItem c in VcModel.Root.Items("EventCategory"))
				list.Add(c.Name);
			return list.ToArray();
		}

		public EventLogMessage[] GetMessages(string category)
		{
			List<EventLogMessage> list = new List<EventLogMessage>();
			VcItem c = VcModel.Root.Child("EventCategory", category);
			if (c != null)
				foreach (VcItem e in c.Items("Event"))
					list.Add(new EventLogMessage(e));
			return list.ToArray();
		}

		/// <summary>Writes every category's messages into one file of the folder (a controller path or a
		/// folder of this machine); returns the file's path.</summary>
		public string SaveLogs(string directory)
		{
			string dir = directory;
			if (!System.IO.Directory.Exists(dir))
				using (DRAVEVIO.Robotics.Dcl.FileSystem fs = new DRAVEVIO.Robotics.Dcl.FileSystem())
					dir = fs.ConvertFilePath(directory);
			System.IO.Directory.CreateDirectory(dir);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (string c in GetCategories())
				foreach (EventLogMessage m in GetMessages(c))
					sb.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\n", c, m.Number, m.Type, m.Title, m.Description);
			string file = System.IO.Path.Combine(dir, VcModel.Controller.Name + "_EventLog.txt");
			System.IO.File.WriteAllText(file, sb.ToString());
			return file;
		}
	}
}
