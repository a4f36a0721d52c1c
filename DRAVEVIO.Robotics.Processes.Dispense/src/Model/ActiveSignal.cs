using System;

using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Digital output telling that the equipment is active (doEqu{n}Active).
	/// It reads and writes its signal as a gun output does; ActiveSignalChanged has the signal as sender.
	/// </summary>
	public class ActiveSignal : GunSignal
	{
		public event System.EventHandler ActiveSignalChanged;

		public ActiveSignal(string dName, string pName, int no, IOSystem io): base(dName, pName, no, io)
		{
			GunSignalChanged += delegate(object sender, EventArgs e)
			{
				if(ActiveSignalChanged!=null)
					ActiveSignalChanged(this, e);
			};
		}
	}
}
