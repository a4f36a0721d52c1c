using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using tpl = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Views
{
	/// <summary>
	/// The box shown through the host's dialog site while a backup runs, while a restore runs or while
	/// a backup is copied from removable media before a restore; the mode given picks the text.
	/// </summary>
	public class ProgressView : Panel, ITacDialog
	{
		private Label _label = new Label();

		public ProgressView(ModeManager.GuiModes mode)
		{
			TpsResourceManager rm = new TpsResourceManager();
			Size = new Size(400, 120);
			BackColor = Color.White;
			BorderStyle = BorderStyle.FixedSingle;
			_label.Dock = DockStyle.Fill;
			_label.Font = tpl.TpsFont.Font14b;
			_label.TextAlign = ContentAlignment.MiddleCenter;
			_label.Text = rm.GetString(mode == ModeManager.GuiModes.BackupInProgress ? "VIEWBR_TXT_BACKUPING" : "VIEWBR_TXT_RPROGRESS");
			Controls.Add(_label);
		}

		/// <summary>
		/// The text shown.
		/// </summary>
		public override string Text
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		public void OpenDialog()
		{
		}

		public void CloseDialog(out object dialogResultObject)
		{
			dialogResultObject = null;
		}
	}
}
