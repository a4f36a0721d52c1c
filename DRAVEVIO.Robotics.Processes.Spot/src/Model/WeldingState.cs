using System;

namespace DRAVEVIO.Robotics.Controllers.SpotWelding
{
	/// <summary>
	/// The step of the weld process of a spot instruction, as the task reports it in curr_weld_state.
	/// </summary>
	public enum WeldingState
	{
		MoveToTarget = 1,
		ClosingGun = 2,
		Welding = 3,
		EndOfWeldingProcess = 4
	}

	/// <summary>
	/// Carries the new welding state of a task.
	/// </summary>
	public class WeldingStateEventArgs : EventArgs
	{
		private WeldingState _value;

		public WeldingStateEventArgs(WeldingState value)
		{
			_value = value;
		}

		public WeldingState Value
		{
			get { return _value; }
		}
	}
}
