// Stand-in for the robot controller's Dcl RAPID domain: tasks, modules, execution. RAPID is not
// interpreted: Start sets the execution state of the tasks (and raises its events), Stop clears it.
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>Execution modes. Names spelled several ways have equal values.</summary>
	public enum ExecutionMode
	{
		Continuous = 0,
		Continue = Continuous,
		Cycle = 1,
		StepIn = 2,
		stepIn = StepIn,
		StepOver = 3,
		stepOver = StepOver,
		StepOut = 4,
		stepOut = StepOut,
		NextMove = 5,
		nextMove = NextMove,
		BackwardCheck = 6,
		ContinueAndStop = 7
	}

	public enum RegainMode
	{
		None = 0,
		NoRegain = None,
		Normal = 1,
		Regain = Normal,
		IgnoreStates = 2,
		RegainNoIntrptClear = 3,
		RestartFwd = 4
	}

	public enum StartCheck
	{
		DefaultCheck = 0,
		NoCheck = 1
	}

	public enum RobUseTSPState
	{
		No = 0,
		Yes = 1
	}

	public enum HoldToRunCommand
	{
		Check = 0,
		Start = 1,
		Stop = 2
	}

	public enum ExecutionState
	{
		Stopped = 0,
		Running = 1
	}

	public enum TaskType
	{
		Normal = 0,
		Static = 1,
		SemiStatic = 2
	}

	public enum RobExecutionLevel
	{
		Normal = 0,
		InterruptNormal = 1
	}

	public class TaskInfo
	{
		internal VcItem Item;

		internal TaskInfo(VcItem item)
		{
			Item = item;
		}

		public string Name
		{
			get { return Item.Name; }
		}
	}

	public class Task : DclBase, IDisposable
	{
		public class ExecutionStateArgs : EventArgs
		{
		}

		public delegate void ExecutionStateChangeHandler(object sender, ExecutionStateArgs data);

		internal VcItem Item;

		public Task(TaskInfo info)
		{
			Item = info.Item;
		}

		internal Task(VcItem item)
		{
			Item = item;
		}

		public override string ToString()
		{
			return Item.Name;
		}
	}

	public class Rapid : DclBase, IDisposable
	{
		public class HoldToRunArgs : EventArgs
		{
		}

		public delegate void HoldToRunChangeHandler(object sender, HoldToRunArgs e);

		public class TaskPanelItem
		{
		}

		public Rapid()
		{
		}

		/// <summary>The execution mode of all tasks.</summary>
		public static ExecutionMode ExecutionMode
		{
			get { return Controller.Parse(VcModel.Controller["executionMode"], ExecutionMode.Continuous); }
			set { VcModel.Set(VcModel.Controller, "executionMode", value.ToString()); }
		}

		public static Task GetTaskReference(string name)
		{
			VcItem t = VcModel.Find("Task", name);
			if (t == null)
				throw new ArgumentException("No task " + name);
			return new Task(t);
		}

		public TaskInfo[] Tasks
		{
			get
			{
				List<TaskInfo> list = new List<TaskInfo>();
				foreach (VcItem t in VcModel.Root.Items("Task"))
					list.Add(new TaskInfo(t));
				return list.ToArray();
			}
		}
	}
}
