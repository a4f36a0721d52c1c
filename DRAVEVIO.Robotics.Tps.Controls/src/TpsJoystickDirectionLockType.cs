namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The joystick directions locked. Each axis is one bit, so that a combination is the sum of its axes:
	/// the lock dialog adds the value of an axis pressed and subtracts the value of an axis released.
	/// </summary>
	public enum TpsJoystickDirectionLockType
	{
		None = 0,
		XAxis = 1,
		YAxis = 2,
		XYAxis = 3,
		ZAxis = 4,
		XZAxis = 5,
		YZAxis = 6,
		XYZAxis = 7
	}
}
