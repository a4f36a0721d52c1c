// Stand-in for the robot controller's PC SDK event-log namespace. The code imports the namespace and
// calls nothing in it; the messages themselves are served by Dcl.EventLog.
namespace DRAVEVIO.Robotics.Controllers.EventLogDomain
{
	public class EventLog
	{
	}
}
