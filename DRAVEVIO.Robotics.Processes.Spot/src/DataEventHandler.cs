using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.SpotWelding;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Delegate prototype for data events.
	/// </summary>
	public delegate void DataEventHandler(object sender, DataEventArgs e);
}
