// Stand-in for the robot controller: what the control panels and the backup and restore view ask for
// beyond DclBackup.cs: a restart's duration, the PSC files in the system folder, a PSC unit's status,
// a task's type and execution state, and the plain folder listing.
namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Controller
	{
		/// <summary>How long a restart keeps the connection down.</summary>
		internal const int RestartMilliseconds = 8000;

		/// <summary>Writes psc_user_N.sxml (N the unit's position from 1) into internal/options/psc of the
		/// system folder from the text of each PscUnit item of the seed, unless the file is there.</summary>
		private static void WritePscFiles(string systemPath)
		{
			string dir = Path.Combine(systemPath, "internal/options/psc");
			List<VcItem> units = VcModel.Root.Items("PscUnit");
			for (int i = 0; i < units.Count; i++)
			{
				string file = Path.Combine(dir, "psc_user_" + (i + 1) + ".sxml");
				if (units[i]["text"] == string.Empty || File.Exists(file))
					continue;
				Directory.CreateDirectory(dir);
				File.WriteAllText(file, units[i]["text"]);
			}
		}
	}

	public partial class PSCUnit
	{
		/// <summary>Bit 16 (disabled) is set until the unit's configuration code equals its pin.</summary>
		public int Status
		{
			get { return _item["configCode"] == _item["pin"] ? 0 : 16; }
		}
	}

	/// <summary>An entry of a folder listing; the listing starts with "." and "..", as the controller's does.</summary>
	public class DclFileInfo
	{
		private string _name;

		internal DclFileInfo(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}

	public partial class FileSystem
	{
		/// <summary>".", ".." and the folders and files of the current directory that match the pattern ("" for all).</summary>
		public void GetFiles(string pattern, out DclFileInfo[] files)
		{
			DclFileInfoExCollection found;
			GetFiles(pattern, out found);
			List<DclFileInfo> list = new List<DclFileInfo>();
			list.Add(new DclFileInfo("."));
			list.Add(new DclFileInfo(".."));
			foreach (DclFileInfoEx f in found)
				list.Add(new DclFileInfo(f.Name));
			files = list.ToArray();
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Task
	{
		private ExecutionStateChangeHandler _executionStateChange;

		/// <summary>The task's type (attribute type of the Task item).</summary>
		public TaskType Type
		{
			get { return Controller.Parse(Item["type"], TaskType.Normal); }
		}

		/// <summary>The task's execution state (attribute executionState of the Task item).</summary>
		public ExecutionState ExecutionState
		{
			get { return Controller.Parse(Item["executionState"], ExecutionState.Stopped); }
		}

		/// <summary>Raised from the model's worker thread when the task's execution state changes.</summary>
		public event ExecutionStateChangeHandler ExecutionStateChange
		{
			add
			{
				if (_executionStateChange == null)
					VcModel.Changed += OnTaskChanged;
				_executionStateChange += value;
			}
			remove
			{
				_executionStateChange -= value;
				if (_executionStateChange == null)
					VcModel.Changed -= OnTaskChanged;
			}
		}

		private void OnTaskChanged(VcItem item, string attr)
		{
			ExecutionStateChangeHandler h = _executionStateChange;
			if (item == Item && attr == "executionState" && h != null)
				h(this, new ExecutionStateArgs());
		}
	}
}
