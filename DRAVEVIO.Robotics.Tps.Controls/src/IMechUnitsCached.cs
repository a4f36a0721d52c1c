/*
 * Contract for looking up a motion mechanical unit from its info.
 */
using DRAVEVIO.Robotics.Dcl.Motion;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal interface IMechUnitsCached
	{
		MechUnit GetMechUnit(MechUnitInfo mechInfo);
	} //interface
} //namespace
