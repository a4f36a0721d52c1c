/*
 * Contract for getting a mechanical unit image, button and coordinate drawing.
 */
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public interface IMrsAdaptions
	{
		Image GetMechUnitImageRef();
		TpsCtrlPicButtonEx GetMechUnitPicBtnRef();
		void DrawCoordRect(bool updateOnTimerEvent);
	}
}
