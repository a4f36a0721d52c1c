/*
 * Builds a production-statistics dialog with a fixed title, an empty main menu and an enabled
 * cancel item relabelled Back.
 */
using DRAVEVIO.Robotics.Tps.Windows.Forms;


namespace DRAVEVIO.Robotics.Processes.PickMaster {
	/// <summary>
	/// Summary description for PmViewStatistics.
	/// </summary>
	public class PmViewStatistics : GTPUMasterDialog {

		public PmViewStatistics() {

			Text =					"RobotWare PickMaster-Production-Statistics";
			
			Menu =						new MainMenu();
			CancelItemEnabled =			true;
			CancelItem.Text =			"Back";
			
		}
	}
}
