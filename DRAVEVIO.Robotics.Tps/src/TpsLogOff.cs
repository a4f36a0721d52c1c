using System;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps
{
	/// <summary>
	/// The DRAVEVIO menu's Lock item: logs the user off. The UAS "Logon" message without a user makes
	/// the root TAC open the Log On dialog. It shows no view.
	/// </summary>
	public class TpsLogOff : ITacSetup
	{
		bool ITacSetup.Install(object tafSite, object initData)
		{
			TafReflector.SendTafReflectorMessage(new TafReflectionMessage("UAS", "Logon"));
			return true;
		}

		void ITacSetup.Uninstall()
		{
		}
	}
}
