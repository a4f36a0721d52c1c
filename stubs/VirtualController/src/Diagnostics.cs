// Stand-in for the controller SDK's diagnostics trace (DRAVEVIO.Robotics.Diagnostics.Trace): the
// text goes to standard error.
namespace DRAVEVIO.Robotics.Diagnostics
{
	public static class Trace
	{
		public static void WriteLine(string message)
		{
			System.Console.Error.WriteLine(message);
		}
	}
}
