using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// The calibration of one mechanical unit: shows the unit and its status; OK updates the unit's
	/// revolution counters so that it is calibrated, Cancel leaves it as it is. Either closes the dialog.
	/// </summary>
	public class TpsCtrlMechUnitCalib : GTPUMasterDialog_Input1
	{
		private CalibResourceManager _calibTpsRM = new CalibResourceManager();
		private MechUnit _mechUnit;

		public TpsCtrlMechUnitCalib()
		{
			ActionItemEnabled = true;
			CancelItemEnabled = true;
			LabelAction.Text = _calibTpsRM.GetString("VIEWCAL_TXT_CALIB_ACTION");
			LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_CALIB_DESC");
			LabelDescription.Height = 2 * LabelDescription.Height;
		}

		/// <summary>
		/// The unit to calibrate.
		/// </summary>
		public void Init(MechUnit mechUnit)
		{
			_mechUnit = mechUnit;
			LabelItem.Text = mechUnit.MechUnitInfo.Name;
			LabelItemType.Text = _calibTpsRM.GetStatusMechUnit(mechUnit.MechUnitInfo);
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				_mechUnit.UpdateRevolutionCounters();
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, ex.Message, _calibTpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				return;
			}
			base.ActionItem_Click(sender, e);
		}
	}
}
