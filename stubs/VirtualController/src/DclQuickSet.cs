// Stand-in for the robot controller's RAPID domain (see DclRapid.cs): what the pendant's QuickSet sets
// besides the step mode: the run mode (execution cycle) and the tasks selected in the task panel.
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Rapid
	{
		/// <summary>Single cycle (Once) or continuous (Forever); the controller's executionCycle.</summary>
		public ExecutionCycle Cycle
		{
			get { return Controller.Parse(VcModel.Controller["executionCycle"], ExecutionCycle.Forever); }
			set { VcModel.Set(VcModel.Controller, "executionCycle", value.ToString()); }
		}

		/// <summary>Selects or deselects a task of the task panel.</summary>
		public void SetTaskSelection(string task, bool selected)
		{
			VcItem t = VcModel.Find("Task", task);
			if (t != null)
				VcModel.Set(t, "selected", selected ? "true" : "false");
		}
	}
}
