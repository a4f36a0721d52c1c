namespace DRAVEVIO.Robotics.Processes
{
	/// <summary>
	/// The controller's operating mode as the process options see it. Auto is the default value;
	/// Automatic is the same mode under its longer name.
	/// </summary>
	public enum CtrlOperatingMode
	{
		Auto = 0,
		Automatic = Auto,
		ManualReduced,
		ManualFullSpeed,
		/// <summary>Starting up, or changing between modes.</summary>
		Init
	}

	/// <summary>
	/// The process options' view of the controller's operating mode.
	/// </summary>
	public static class CtrlOperatingModes
	{
		/// <summary>The mode a controller mode stands for; any mode in between is Init.</summary>
		public static CtrlOperatingMode From(DRAVEVIO.Robotics.Controllers.ControllerOperatingMode mode)
		{
			switch(mode)
			{
				case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.Auto:
					return CtrlOperatingMode.Auto;
				case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualReduced:
					return CtrlOperatingMode.ManualReduced;
				case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualFullSpeed:
					return CtrlOperatingMode.ManualFullSpeed;
				default:
					return CtrlOperatingMode.Init;
			}
		}
	}
}
