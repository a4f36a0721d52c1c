namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The kind of controller that the native Connect reports. No caller names a value.
	/// </summary>
	public enum ControllerType
	{
	}
}
