namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Common root of the pendant's Dcl objects (DclBase, the Rapid methods and their parameters).
	/// It holds no state of its own.
	/// </summary>
	public abstract class FPBase
	{
	}
}
