namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// An owner that keeps the handlers registered in its name alive. StaticDelegate holds such
	/// handlers only weakly and gives the owner the strong reference, so they live as long as it.
	/// </summary>
	public interface IPendingEventHandlerObjects
	{
		void AddPendingObject(object obj);

		void RemovePendingObject(object obj);
	}
}
