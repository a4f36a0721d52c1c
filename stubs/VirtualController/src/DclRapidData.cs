// Stand-in for the robot controller's Dcl RAPID data access: RAPID data are the Data items of the
// controller model (Task > Module > Data, with attributes type, storage and value).
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>A link to one RAPID datum. Url is "RAPID/task/module/name".</summary>
	public class RapidDataInfo
	{
		internal VcItem Item;

		public RapidDataInfo(string url)
		{
			string[] p = url.Split('/');
			Item = p.Length > 3 ? Find(p[1], p[2], p[3]) : null;
			if (Item == null)
				throw new ArgumentException("No RAPID data " + url);
		}

		/// <summary>The datum of the task and module, null where one of them is missing.</summary>
		internal static VcItem Find(string task, string module, string name)
		{
			VcItem t = VcModel.Find("Task", task);
			VcItem m = t != null ? t.Child("Module", module) : null;
			return m != null ? m.Child("Data", name) : null;
		}

		internal RapidDataInfo(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}

		public string Url
		{
			get { return "RAPID/" + Item.Up("Task").Name + "/" + Item.Parent.Name + "/" + Item.Name; }
		}

		/// <summary>The Url behind the controller's address: "&lt;ControllerUrl&gt;/RAPID/task/module/name".</summary>
		public string CompleteUrl
		{
			get { return DclBase.ControllerUrl + "/" + Url; }
		}

		public string ModuleUrl
		{
			get { return "RAPID/" + TaskName + "/" + ModuleName; }
		}

		public string TaskName
		{
			get { return Item.Up("Task").Name; }
		}

		public string ModuleName
		{
			get { return Item.Parent.Name; }
		}

		/// <summary>The RAPID type name, e.g. "tooldata".</summary>
		public string DataType
		{
			get { return Item["type"]; }
		}

		/// <summary>Data of system modules are built in.</summary>
		public bool IsBuiltIn
		{
			get { return Item.Parent["type"] == "System"; }
		}

		public bool IsArray
		{
			get { return Item.Flag("array"); }
		}

		/// <summary>The array dimensions (seed attribute dimensions, e.g. "3,2"); empty for a single value.</summary>
		public int[] Dimensions
		{
			get { return Array.ConvertAll(Item["dimensions"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse); }
		}

		/// <summary>Declared LOCAL in its module (seed attribute local).</summary>
		public bool IsLocal
		{
			get { return Item.Flag("local"); }
		}

		/// <summary>The storage class: PERS, VAR or CONST.</summary>
		public SymbolType SymbolType
		{
			get { return Item["storage"] == "PERS" ? SymbolType.Persistent : Item["storage"] == "CONST" ? SymbolType.Constant : SymbolType.Variable; }
		}
	}

	public enum SymbolType
	{
		Variable = 0,
		Persistent = 1,
		Constant = 2
	}

	/// <summary>A module of a task (url ".../task/module").</summary>
	public class ModuleInfo
	{
		internal VcItem Item;

		public ModuleInfo(string name, TaskInfo task)
		{
			Item = task.Item.Child("Module", name);
			if (Item == null)
				throw new ArgumentException("No module " + name);
		}

		/// <summary>The module named by the last two parts of the url (task, module).</summary>
		public static ModuleInfo CreateFromUrl(string url)
		{
			string[] p = url.Trim('/').Split('/');
			return new ModuleInfo(p[p.Length - 1], new TaskInfo(p[p.Length - 2]));
		}
	}

	/// <summary>What may be done with a module (seed attribute attributes, e.g. "ReadOnly").</summary>
	public class ModuleAttributes
	{
		private string _text;

		internal ModuleAttributes(string text)
		{
			_text = text;
		}

		public bool ReadOnly
		{
			get { return _text.Contains("ReadOnly"); }
		}

		public bool ViewOnly
		{
			get { return _text.Contains("ViewOnly"); }
		}
	}

	public partial class Module : DclBase, IDisposable
	{
		private ModuleInfo _info;

		public Module(ModuleInfo info)
		{
			_info = info;
		}

		public ModuleAttributes Attributes
		{
			get { return new ModuleAttributes(_info.Item["attributes"]); }
		}
	}

	/// <summary>Reads and writes the value of one RAPID datum.</summary>
	public partial class RapidData : DclBase, IDisposable
	{
		/// <summary>VAR and Value are the same: the value text of the datum.</summary>
		public enum ValueType
		{
			VAR = 0,
			Value = VAR,
			NetValue = VAR
		}

		private RapidDataInfo _info;
		private string _typeName;

		public RapidData(RapidDataInfo info)
		{
			_info = info;
		}

		/// <summary>Access to a RAPID data type (a RecordType item of the seed).</summary>
		public RapidData(string typeName)
		{
			_typeName = typeName;
		}

		/// <summary>The record components of the type (Component children of its RecordType item).</summary>
		public DRAVEVIO.Robotics.Controllers.RapidDomain.DataTypeDefinition GetDataTypeDefinition()
		{
			return DRAVEVIO.Robotics.Controllers.RapidDomain.RecordTypes.Definition(_typeName);
		}

		public string Read(ValueType type)
		{
			return _info.Item["value"];
		}

		/// <summary>Whether the value text is well formed (brackets and quotes balanced); when not, component
		/// gets the datum's name.</summary>
		public bool IsValidValue(ValueType type, ref string component)
		{
			int depth = 0;
			bool quoted = false;
			foreach (char c in _info.Item["value"])
			{
				if (c == '"')
					quoted = !quoted;
				else if (!quoted && c == '[')
					depth++;
				else if (!quoted && c == ']' && --depth < 0)
					break;
			}
			if (depth == 0 && !quoted)
				return true;
			component = _info.Name;
			return false;
		}

		/// <summary>Stores the value; the model announces the change from its worker thread. Text that is not a
		/// value of the datum's type is refused (RAPID syntax error).</summary>
		public void Write(string value, ValueType type)
		{
			if (!RapidText.Fits(_info.Item["value"], value))
				throw new GeneralException((int)ReturnCodeRobAPI.SYS_CTRL_E_RAPID_SYNTAX_ERROR, "Write", "RapidData", value);
			VcModel.Set(_info.Item, "value", value);
		}
	}
}
