// Stand-in for the robot controller (see DclController.cs): what the pendant's status bar asks of it.
// A remote client (for example a PC tool) asks the pendant for manual-mode privileges through the
// "Remote request" button of the Virtual controller window; the pendant's answer is kept on the
// request. The mode key turned to Auto or Manual full speed waits in a test mode until the
// change is acknowledged, as the real controller does.
namespace DRAVEVIO.Robotics.Dcl
{
	using DRAVEVIO.Robotics.VirtualController;

	public partial class Controller
	{
		/// <summary>Releases mastership of a resource; forced or not, the virtual controller gives it up.</summary>
		public void ReleaseMaster(MastershipResource resource, bool forced)
		{
			ReleaseMaster(resource);
		}

		/// <summary>A remote client asks for (true) or withdraws (false) manual-mode privileges.</summary>
		public static void RemoteMastershipRequest(bool want)
		{
			VcItem r = VcModel.Ensure(VcModel.Root, "MastershipRequest", "pending");
			VcModel.Set(r, "answer", string.Empty);
			foreach (string[] a in new string[][] { new string[] { "request", want ? "want" : "release" },
				new string[] { "userId", "1" }, new string[] { "alias", "Remote user" },
				new string[] { "location", "PC 127.0.0.1" }, new string[] { "application", "RobotStudio" },
				new string[] { "privileges", "Rapid,Cfg" } })
				VcModel.Set(r, a[0], a[1]);
			VcModel.Set(VcModel.Controller, "mastershipRequest", (VcModel.Controller.Num("mastershipRequest") + 1).ToString());
		}

		/// <summary>The mode key: Auto and Manual full speed wait in AutoTest/ManualFullSpeedTest for the
		/// acknowledge (AcknowledgeAutoChange, AcknowledgeManualFullSpeedChange).</summary>
		public static void TurnModeKey(string mode)
		{
			if (mode == "Auto" || mode == "ManualFull")
				mode = mode == "Auto" ? "AutoTest" : "ManualFullSpeedTest";
			VcModel.Set(VcModel.Controller, "operatingMode", mode);
		}

		private static void CompleteModeChange(OperatingModeType test, string mode)
		{
			VcItem c = VcModel.Controller;
			if (Parse(c["operatingMode"], OperatingModeType.Unknown) == test)
				VcModel.Set(c, "operatingMode", mode);
		}
	}
}
