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

	public enum HoldToRunEvent
	{
		None = 0,
		StratedDueToHoldToRun = 1
	}

	public enum StartResult
	{
		Started = 0,
		NotStarted = 1,
		NotPossibleForward = 2,
		NotPossibleBackward = 3,
		RegainError = 4,
		RegainToRetryRegainError = 5,
		TrappedError = 6,
		StartPathRemaining = 7,
		RegainModeFileMismatch = 8,
		RegainModeFileMismatchNonClearIntrpt = 9
	}

	public enum StopMode
	{
		Instruction = 0,
		ResetProgramPointer = 1
	}

	public enum TaskSelectionState
	{
		NotSelected = 0,
		Selected = 1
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

		public TaskInfo(string name)
		{
			Item = VcModel.Find("Task", name);
			if (Item == null)
				throw new ArgumentException("No task " + name);
		}

		public string Name
		{
			get { return Item.Name; }
		}
	}

	public partial class Task : DclBase, IDisposable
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

		public string Name
		{
			get { return Item.Name; }
		}

		/// <summary>The task's number: its position among the tasks, from 1.</summary>
		public int Number
		{
			get { return VcModel.Root.Items("Task").IndexOf(Item) + 1; }
		}

		public RobExecutionLevel ExecutionLevel
		{
			get { return Controller.Parse(Item["executionLevel"], RobExecutionLevel.Normal); }
		}

		/// <summary>Resets the program pointer (kept as the task attribute programPointer).</summary>
		public void ResetPCP()
		{
			VcModel.Set(Item, "programPointer", "main");
		}
	}

	public partial class Rapid : DclBase, IDisposable
	{
		public class HoldToRunArgs : EventArgs
		{
			private HoldToRunEvent _event;

			public HoldToRunArgs(HoldToRunEvent e)
			{
				_event = e;
			}

			public HoldToRunEvent HoldToRunEvent
			{
				get { return _event; }
			}
		}

		public event HoldToRunChangeHandler HoldToRunChange;

		public delegate void HoldToRunChangeHandler(object sender, HoldToRunArgs e);

		/// <summary>A task in the task panel; selected unless the task's attribute selected is false.</summary>
		public class TaskPanelItem
		{
			internal VcItem Item;

			internal TaskPanelItem(VcItem item)
			{
				Item = item;
			}

			public string Name
			{
				get { return Item.Name; }
			}

			public TaskSelectionState State
			{
				get { return Item["selected"] == "false" ? TaskSelectionState.NotSelected : TaskSelectionState.Selected; }
			}
		}

		public Rapid()
		{
			VcModel.Changed += OnChanged;
		}

		protected override void Dispose(bool disposing)
		{
			VcModel.Changed -= OnChanged;
			base.Dispose(disposing);
		}

		private void OnChanged(VcItem item, string attr)
		{
			if (item == VcModel.Root && attr == "holdToRun" && HoldToRunChange != null)
				HoldToRunChange(this, new HoldToRunArgs(item["holdToRun"] == "Start" ? HoldToRunEvent.StratedDueToHoldToRun : HoldToRunEvent.None));
		}

		public TaskPanelItem[] GetTaskPanel()
		{
			List<TaskPanelItem> list = new List<TaskPanelItem>();
			foreach (VcItem t in VcModel.Root.Items("Task"))
				list.Add(new TaskPanelItem(t));
			return list.ToArray();
		}

		/// <summary>The hold-to-run command last given (root attribute holdToRun); Stop stops the tasks.</summary>
		public HoldToRunCommand HoldToRun
		{
			get { return Controller.Parse(VcModel.Root["holdToRun"], HoldToRunCommand.Check); }
			set
			{
				VcModel.Set(VcModel.Root, "holdToRun", value.ToString());
				if (value == HoldToRunCommand.Stop)
					Stop(StopMode.Instruction, RobUseTSPState.No);
			}
		}

		/// <summary>Starts execution: RAPID is not interpreted, the selected tasks (all normal tasks when
		/// the task panel is not used) get the execution state Running. Refused with motors off or in
		/// system failure; off the path (RegainNeeded) without a regain mode it answers RegainError.</summary>
		public StartResult Start(RegainMode regain, StartCheck check, RobUseTSPState useTaskPanel, ExecutionMode mode)
		{
			Controller.StateType state = Controller.Parse(VcModel.Controller["state"], Controller.StateType.Unknown);
			if (state != Controller.StateType.MotorsOn)
				return StartResult.NotStarted;
			if (RegainNeeded(regain != RegainMode.None))
				return StartResult.RegainError;
			ExecutionMode = mode;
			foreach (TaskPanelItem t in GetTaskPanel())
				if (useTaskPanel == RobUseTSPState.No || t.State == TaskSelectionState.Selected)
					VcModel.Set(t.Item, "executionState", ExecutionState.Running.ToString());
			VcModel.Set(VcModel.Controller, "executionState", ExecutionState.Running.ToString());
			return StartResult.Started;
		}

		/// <summary>Whether a start must first regain the path: the robot is off its path (controller attribute
		/// offPath, the window's "Off path") and the start gives no regain mode. A start with one clears it.</summary>
		internal static bool RegainNeeded(bool regain)
		{
			if (!VcModel.Controller.Flag("offPath"))
				return false;
			if (regain)
				VcModel.Set(VcModel.Controller, "offPath", "false");
			return !regain;
		}

		/// <summary>Stops all tasks.</summary>
		public void Stop(StopMode mode, RobUseTSPState useTaskPanel)
		{
			foreach (VcItem t in VcModel.Root.Items("Task"))
			{
				VcModel.Set(t, "executionState", ExecutionState.Stopped.ToString());
				if (mode == StopMode.ResetProgramPointer)
					VcModel.Set(t, "programPointer", "main");
			}
			VcModel.Set(VcModel.Controller, "executionState", ExecutionState.Stopped.ToString());
		}


		/// <summary>The execution mode of all tasks.</summary>
		public static ExecutionMode ExecutionMode
		{
			get { return Controller.Parse(VcModel.Controller["executionMode"], ExecutionMode.Continuous); }
			set { VcModel.Set(VcModel.Controller, "executionMode", value.ToString()); }
		}

		public static Task GetTaskReference(string name)
		{
			return new Task(new TaskInfo(name).Item);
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
