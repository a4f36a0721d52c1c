// Stand-in for the WeldGuide option's view (TpsViewWeldGuide.dll), which is not in this project:
// a plain view that shows its name and whether it is active.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;

namespace TpsViewWeldGuide
{
	public class TpsViewWeldGuide : UserControl, ITpsViewSetup, ITpsViewActivation
	{
		private Label _label = new Label();

		public TpsViewWeldGuide()
		{
			Text = "WeldGuide";
			BackColor = Color.White;
			_label.Dock = DockStyle.Fill;
			_label.TextAlign = ContentAlignment.MiddleCenter;
			_label.Text = "WeldGuide";
			Controls.Add(_label);
		}

		public bool Install(object sender, object data)
		{
			return true;
		}

		public void Uninstall()
		{
		}

		public void Activate()
		{
			_label.Text = "WeldGuide (active)";
		}

		public void Deactivate()
		{
			_label.Text = "WeldGuide";
		}
	}
}
