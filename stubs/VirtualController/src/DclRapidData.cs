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
			VcItem task = p.Length > 1 ? VcModel.Find("Task", p[1]) : null;
			VcItem module = task != null && p.Length > 2 ? task.Child("Module", p[2]) : null;
			Item = module != null && p.Length > 3 ? module.Child("Data", p[3]) : null;
			if (Item == null)
				throw new ArgumentException("No RAPID data " + url);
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
	}

	/// <summary>Reads and writes the value of one RAPID datum.</summary>
	public class RapidData : DclBase, IDisposable
	{
		/// <summary>VAR and Value are the same: the value text of the datum.</summary>
		public enum ValueType
		{
			VAR = 0,
			Value = VAR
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

		/// <summary>Stores the value; the model announces the change from its worker thread.</summary>
		public void Write(string value, ValueType type)
		{
			VcModel.Set(_info.Item, "value", value);
		}
	}
}
