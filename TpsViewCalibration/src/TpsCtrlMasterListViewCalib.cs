using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// Texts and images of the calibration view: the common pendant texts, this assembly's own
	/// texts, the picture of a mechanical unit type and the text of a unit's calibration status.
	/// </summary>
	public class CalibResourceManager : TpsResourceManager
	{
		public CalibResourceManager() : base("DRAVEVIO.Robotics.Tps.Calibration.strings", typeof(CalibResourceManager).Assembly)
		{
		}

		/// <summary>
		/// The picture of a unit type (image "mu_&lt;type&gt;.gif"), null when there is none.
		/// </summary>
		public Image GetImage(MechanicalUnitType type)
		{
			return GetImage("mu_" + type.ToString().ToLower() + ".gif");
		}

		/// <summary>
		/// "Calibrated" or "Not calibrated", as the controller reports the unit.
		/// </summary>
		public string GetStatusMechUnit(MechUnitInfo mechUnit)
		{
			return GetString(MechUnit.GetMechUnitStatus(mechUnit) == MechUnitStatus.Calibrated ? "VIEWCAL_TXT_CALIBRATED" : "VIEWCAL_TXT_NOTCALIBRATED");
		}
	}

	/// <summary>
	/// A standard dialog with the header labels over a two-column list, the base of the calibration
	/// view. Its window handle is made at construction, so that the list can be filled through Invoke
	/// before the view is shown.
	/// </summary>
	public class TpsCtrlMasterListViewCalib : GTPUMasterDialog_Input1
	{
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lvItems;
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chHeader1;
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chHeader2;
		protected CalibResourceManager _calibTpsRM;

		public TpsCtrlMasterListViewCalib()
		{
			_calibTpsRM = new CalibResourceManager();
			_lvItems = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			_chHeader1 = _lvItems.Columns.Add(string.Empty, 380, HorizontalAlignment.Left);
			_chHeader2 = _lvItems.Columns.Add(string.Empty, 240, HorizontalAlignment.Left);
			_lvItems.View = View.Details;
			_lvItems.Bounds = new Rectangle(8, 110, MainPanel.Width - 16, MainPanel.Height - 114);
			_lvItems.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			MainPanel.Controls.Add(_lvItems);
			CreateHandle();
		}
	}
}
