using System;
using System.Drawing;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// The dialog every Dispense view is: a pendant master dialog with the dry-mode icon in the top
	/// right corner, shown while the process runs dry.
	/// </summary>
	public class DispensMasterDialog : GTPUMasterDialog
	{
		protected PictureBox _picDPdrymode;

		public DispensMasterDialog()
		{
			_picDPdrymode = new PictureBox();
			try
			{
				_picDPdrymode.Image = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Dispense.strings",
					TafAssembly.Load("FlexPendantDispenseTexts.dll")).GetImage("process_dry.gif");
			}
			catch(Exception)
			{
			}
			_picDPdrymode.Size = new Size(48, 48);
			_picDPdrymode.Location = new Point(MainPanel.Width - 52, 2);
			_picDPdrymode.Visible = false;
			MainPanel.Controls.Add(_picDPdrymode);
		}
	}
}
