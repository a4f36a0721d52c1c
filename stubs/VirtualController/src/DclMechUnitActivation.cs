// Stand-in for the robot controller's Dcl mechanical unit: whether a unit is activated (seed attribute
// activated of its MechUnit item).
namespace DRAVEVIO.Robotics.Dcl.Motion
{
	public partial class MechUnit
	{
		public bool Activated
		{
			get { return _info.Item.Flag("activated"); }
		}
	}
}
