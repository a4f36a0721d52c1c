using System;

using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Digital status output of an equipment: overspeed (doEqu{n}OvrSpd) or error (doEqu{n}Err).
	/// It reads and writes its signal as a gun output does; StatusSignalChanged has the signal as sender.
	/// </summary>
	public class StatusSignal : GunSignal
	{
		public event System.EventHandler StatusSignalChanged;

		public StatusSignal(string dName, string pName, int no, IOSystem io): base(dName, pName, no, io)
		{
			GunSignalChanged += delegate(object sender, EventArgs e)
			{
				if(StatusSignalChanged!=null)
					StatusSignalChanged(this, e);
			};
		}
	}
}
