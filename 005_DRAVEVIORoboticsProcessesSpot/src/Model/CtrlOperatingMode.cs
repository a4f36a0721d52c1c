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
}
