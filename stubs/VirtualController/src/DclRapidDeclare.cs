// Stand-in for the robot controller's Dcl RAPID declarations: the modules of a task, and RAPID data
// declared, renamed and deleted in the controller model.
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Task
	{
		/// <summary>The modules of the task, in their order.</summary>
		public Module[] GetModules()
		{
			List<Module> list = new List<Module>();
			foreach (VcItem m in Item.Items("Module"))
				list.Add(new Module(new ModuleInfo(m.Name, new TaskInfo(Item))));
			return list.ToArray();
		}
	}

	public partial class Module
	{
		public string Name
		{
			get { return _info.Item.Name; }
		}

		/// <summary>A system module (seed type System) rather than a program module.</summary>
		public bool IsSystemModule
		{
			get { return _info.Item["type"] == "System"; }
		}

		/// <summary>Declares PERS data of the type in the module. Its value is that of the type's first
		/// built-in datum (a datum of a system module), as a new declaration takes the type's default.</summary>
		public RapidDataInfo DeclareData(string name, string dataType)
		{
			VcItem module = _info.Item;
			if (FindData(module.Up("Task"), name) != null)
				throw new ArgumentException("Name already in use: " + name);
			string value = string.Empty;
			foreach (VcItem d in module.Up("Task").All("Data"))
				if (d["type"] == dataType && d.Parent["type"] == "System")
				{
					value = d["value"];
					break;
				}
			VcItem data;
			lock (VcModel.Lock)
			{
				data = new VcItem("Data", module);
				data.Attr["name"] = name;
				data.Attr["type"] = dataType;
				data.Attr["storage"] = "PERS";
				data.Attr["value"] = value;
			}
			VcModel.Raise(module, "Data");
			return new RapidDataInfo(data);
		}

		internal static VcItem FindData(VcItem task, string name)
		{
			foreach (VcItem d in task.All("Data"))
				if (string.Compare(d.Name, name, true) == 0)
					return d;
			return null;
		}
	}

	public partial class RapidData
	{
		/// <summary>Gives the datum a new name, unique in its task.</summary>
		public void Rename(string newName)
		{
			if (Module.FindData(_info.Item.Up("Task"), newName) != null)
				throw new ArgumentException("Name already in use: " + newName);
			VcModel.Set(_info.Item, "name", newName);
		}

		/// <summary>Removes the datum from its module.</summary>
		public void Delete()
		{
			VcItem module = _info.Item.Parent;
			lock (VcModel.Lock)
				module.Children.Remove(_info.Item);
			VcModel.Raise(module, "Data");
		}
	}
}
