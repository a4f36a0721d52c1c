// Stand-in for the robot controller (a device): the one in-memory controller model behind the Dcl and
// PC SDK classes of this assembly. It is seeded from one XML file (VirtualController.xml beside the
// assembly, or the file named by the environment variable VC_SEED). Every element of the seed file is an
// item with attributes; writes are stored in the item and announced from a worker thread.
namespace DRAVEVIO.Robotics.VirtualController
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using System.Xml;

	/// <summary>One element of the controller model: a task, a module, a RAPID datum, a signal ...</summary>
	public class VcItem
	{
		public string Kind;
		public VcItem Parent;
		public List<VcItem> Children = new List<VcItem>();
		public Dictionary<string, string> Attr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public VcItem(string kind, VcItem parent)
		{
			Kind = kind;
			Parent = parent;
			if (parent != null)
				lock (VcModel.Lock)
					parent.Children.Add(this);
		}

		public string Name
		{
			get { return this["name"]; }
		}

		/// <summary>An attribute's value, or "" when the item has none.</summary>
		public string this[string attr]
		{
			get
			{
				string v;
				lock (VcModel.Lock)
					return Attr.TryGetValue(attr, out v) ? v : string.Empty;
			}
			set
			{
				lock (VcModel.Lock)
					Attr[attr] = value;
			}
		}

		public double Num(string attr)
		{
			double d;
			return double.TryParse(this[attr], NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		public bool Flag(string attr)
		{
			return string.Compare(this[attr], "true", true) == 0 || this[attr] == "1";
		}

		/// <summary>The direct children of one kind.</summary>
		public List<VcItem> Items(string kind)
		{
			List<VcItem> list = new List<VcItem>();
			lock (VcModel.Lock)
				foreach (VcItem c in Children)
					if (c.Kind == kind)
						list.Add(c);
			return list;
		}

		/// <summary>All descendants of one kind, depth first.</summary>
		public List<VcItem> All(string kind)
		{
			List<VcItem> list = new List<VcItem>();
			lock (VcModel.Lock)
				Collect(kind, list);
			return list;
		}

		private void Collect(string kind, List<VcItem> list)
		{
			foreach (VcItem c in Children)
			{
				if (c.Kind == kind)
					list.Add(c);
				c.Collect(kind, list);
			}
		}

		/// <summary>The direct child of one kind with the name (case ignored), or null.</summary>
		public VcItem Child(string kind, string name)
		{
			foreach (VcItem c in Items(kind))
				if (string.Compare(c.Name, name, true) == 0)
					return c;
			return null;
		}

		/// <summary>The nearest ancestor of one kind, or null.</summary>
		public VcItem Up(string kind)
		{
			VcItem p = Parent;
			while (p != null && p.Kind != kind)
				p = p.Parent;
			return p;
		}
	}

	public delegate void VcChangedHandler(VcItem item, string attr);

	/// <summary>The controller model. Loaded on first use.</summary>
	public static class VcModel
	{
		public static readonly object Lock = new object();
		private static VcItem _root;
		private static string _seedDir;
		private static readonly Queue<ThreadStart> _pending = new Queue<ThreadStart>();
		private static Thread _worker;

		/// <summary>Raised from the model's worker thread after each write, in the order of the writes.</summary>
		public static event VcChangedHandler Changed;

		public static VcItem Root
		{
			get
			{
				lock (Lock)
				{
					if (_root == null)
						Load(SeedPath);
					return _root;
				}
			}
		}

		public static string SeedPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("VC_SEED");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Path.GetDirectoryName(typeof(VcModel).Assembly.Location), "VirtualController.xml");
				return p;
			}
		}

		/// <summary>Replaces the model by the content of a seed file.</summary>
		public static void Load(string seedFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(seedFile);
			lock (Lock)
			{
				_seedDir = Path.GetDirectoryName(Path.GetFullPath(seedFile));
				_root = Read(doc.DocumentElement, null);
			}
		}

		private static VcItem Read(XmlElement e, VcItem parent)
		{
			VcItem item = new VcItem(e.Name, parent);
			foreach (XmlAttribute a in e.Attributes)
				item.Attr[a.Name] = a.Value;
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement)
					Read((XmlElement)n, item);
				else if (n is XmlText || n is XmlCDataSection)
					item.Attr["text"] = n.Value.Trim();
			}
			return item;
		}

		/// <summary>The folder on disk that is the controller's file system (attribute fileSystem of the root).</summary>
		public static string FileSystemRoot
		{
			get
			{
				string dir = Path.Combine(_seedDirOrLoad(), Root["fileSystem"]);
				// The folders that the controller's environment variables name (HOME, BACKUP, SYSTEM) exist.
				foreach (VcItem v in Root.All("EnvVariable"))
					Directory.CreateDirectory(Path.Combine(dir, v["value"].Trim('/')));
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		private static string _seedDirOrLoad()
		{
			VcItem r = Root;
			return _seedDir;
		}

		/// <summary>The first item of a kind with the name anywhere in the model, or null.</summary>
		public static VcItem Find(string kind, string name)
		{
			foreach (VcItem i in Root.All(kind))
				if (string.Compare(i.Name, name, true) == 0)
					return i;
			return null;
		}

		/// <summary>The item of a kind with the name, created under the parent when it does not exist.</summary>
		public static VcItem Ensure(VcItem parent, string kind, string name)
		{
			lock (Lock)
			{
				VcItem i = parent.Child(kind, name);
				if (i == null)
				{
					i = new VcItem(kind, parent);
					i.Attr["name"] = name;
				}
				return i;
			}
		}

		/// <summary>Stores a value and announces the change when it differs from the stored one.</summary>
		public static void Set(VcItem item, string attr, string value)
		{
			lock (Lock)
			{
				if (item[attr] == value)
					return;
				item.Attr[attr] = value;
			}
			Raise(item, attr);
		}

		/// <summary>Stores the value of a signal or RAPID datum as the controller takes it: a signal's number
		/// within its limits (0 or 1 for a digital signal, else the attributes min and max where given), a
		/// datum's text of its type (RapidText.Fits); other values are refused.</summary>
		public static void SetValue(VcItem item, string text)
		{
			if (item.Kind == "Signal")
			{
				double d;
				bool digital = item["type"].StartsWith("Digital");
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
					|| (digital || item["min"] != string.Empty) && d < item.Num("min")
					|| (digital ? d > 1 : item["max"] != string.Empty && d > item.Num("max")))
					throw new ArgumentOutOfRangeException(item.Name, text, "The value is outside the signal's limits.");
				text = Fmt(d);
			}
			else if (!RapidText.Fits(item["value"], text))
				throw new ArgumentException("Not a value of type " + item["type"] + ": " + text, item.Name);
			Set(item, "value", text);
		}

		/// <summary>Announces a change from the worker thread.</summary>
		public static void Raise(VcItem item, string attr)
		{
			Post(delegate
			{
				VcChangedHandler h = Changed;
				if (h != null)
					h(item, attr);
			});
		}

		/// <summary>Runs work on the worker thread, in order with the announced changes.</summary>
		public static void Post(ThreadStart work)
		{
			lock (_pending)
			{
				_pending.Enqueue(work);
				if (_worker == null)
				{
					_worker = new Thread(Work);
					_worker.IsBackground = true;
					_worker.Name = "VirtualControllerEvents";
					_worker.Start();
				}
				Monitor.Pulse(_pending);
			}
		}

		private static void Work()
		{
			while (true)
			{
				ThreadStart next;
				lock (_pending)
				{
					while (_pending.Count == 0)
						Monitor.Wait(_pending);
					next = _pending.Dequeue();
				}
				try
				{
					next();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Virtual controller: event handler failed: " + ex);
				}
			}
		}

		/// <summary>The controller item (the root) that holds state, operating mode and the like.</summary>
		public static VcItem Controller
		{
			get { return Root; }
		}

		public static string Fmt(double d)
		{
			return d.ToString("0.#########", CultureInfo.InvariantCulture);
		}
	}
}
