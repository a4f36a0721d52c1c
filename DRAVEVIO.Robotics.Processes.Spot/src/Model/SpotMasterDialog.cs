using System.Drawing;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// The dialog every Spot view is: a pendant master dialog with the "simulated" icon in the top
	/// right corner, shown while the spot process runs in simulation.
	/// </summary>
	public class SpotMasterDialog : GTPUMasterDialog
	{
		protected PictureBox _iconSimulated;

		public SpotMasterDialog()
		{
			_iconSimulated = new PictureBox();
			_iconSimulated.Image = new TpsResourceManager().GetImage("tpu-information32.gif");
			_iconSimulated.Size = new Size(32, 32);
			_iconSimulated.Location = new Point(MainPanel.Width - 36, 2);
			_iconSimulated.Visible = false;
			MainPanel.Controls.Add(_iconSimulated);
		}

		/// <summary>
		/// The Spot views address their own first two commands as MenuItems[0] and [1], so OK and
		/// Cancel are put after them.
		/// </summary>
		public new MainMenu Menu
		{
			get { return base.Menu; }
			set
			{
				if(value != null && value.MenuItems.IndexOf(ActionItem) < 0)
				{
					value.MenuItems.Add(ActionItem);
					value.MenuItems.Add(CancelItem);
				}
				base.Menu = value;
			}
		}
	}
}
