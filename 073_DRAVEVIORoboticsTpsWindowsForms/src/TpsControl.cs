using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Base of the pendant's controls. Its window handle is created at construction, so that a control
	/// can Invoke onto the GUI thread before it is shown.
	/// </summary>
	public class TpsControl : UserControl
	{
		/// <summary>
		/// A control with its handle created.
		/// </summary>
		public TpsControl()
		{
			CreateHandle();
		}
	}
}
