using System;
using System.Collections;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes
{
	/// <summary>
	/// How a data type name given to SymbolSearch.FindDataTypes is matched.
	/// </summary>
	public enum SymbolSearchMethod
	{
		Exact,
		StartsWith
	}

	/// <summary>
	/// Finds RAPID data of the process options in a task of the controller.
	/// </summary>
	public class SymbolSearch
	{
		private static Controller _controller;

		private static Controller Controller
		{
			get
			{
				if(_controller == null)
					_controller = new Controller();
				return _controller;
			}
		}

		/// <summary>
		/// The data declared in the modules of task taskName whose type is typeName, or, with
		/// StartsWith, whose type begins with typeName. Routine data is included; callers tell it by
		/// RoutineName.
		/// </summary>
		public static RapidSymbol[] FindDataTypes(string taskName, string typeName, SymbolSearchMethod method)
		{
			Task task = Controller.Rapid.GetTask(taskName);
			RapidSymbolSearchProperties props = RapidSymbolSearchProperties.CreateDefault();
			props.Types = SymbolTypes.Data;
			RapidSymbol[] all = task.SearchRapidSymbol(props, string.Empty, string.Empty);
			ArrayList found = new ArrayList();
			foreach(RapidSymbol symbol in all)
			{
				RapidData data = Controller.Rapid.GetRapidData(symbol.Scope);
				string type = data.DataType.Name;
				data.Dispose();
				if(type == typeName || (method == SymbolSearchMethod.StartsWith && type.StartsWith(typeName)))
					found.Add(symbol);
				else
					symbol.Dispose();
			}
			return (RapidSymbol[])found.ToArray(typeof(RapidSymbol));
		}

		/// <summary>
		/// The datum name of type typeName in any module of task taskName. Throws when the task has
		/// no such datum.
		/// </summary>
		public static RapidData FindRapidData(string taskName, string typeName, string name)
		{
			Task task = Controller.Rapid.GetTask(taskName);
			foreach(Module module in task.GetModules())
			{
				RapidData data = null;
				try
				{
					data = Controller.Rapid.GetRapidData(taskName, module.Name, name);
				}
				catch(Exception)
				{
				}
				if(data != null && data.DataType.Name == typeName)
					return data;
				if(data != null)
					data.Dispose();
			}
			throw new ArgumentException(string.Format("No {0} {1} in task {2}.", typeName, name, taskName));
		}
	}
}
