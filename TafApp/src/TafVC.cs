/*
 * Extends TafApp for hosting from outside Main: constructing it runs the base setup and traces the
 * configuration path. It also exposes the main frame as a Form, a hook that launches and breaks
 * into a debugger, and the device platform as a number one above its enum value.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	public class TafVC : TafApp
	{
		public TafVC(string appConfigFilePath) : base(appConfigFilePath)
		{
			NetTrace.Write("\n[TafVC] Configuration: '{0}' [{1} ms]\n", appConfigFilePath, Environment.TickCount);
			NetTrace.Write("[TafVC] Runtime version: {0}\n", Environment.Version.ToString());
		}

        public Form MainVCform
		{
			// Returns null if the main frame is missing or is not a Form.
			get { return TafApp._MainFrame as Form; }
		}

        public void DebugVirtualGTPU()
        {
            System.Diagnostics.Debugger.Launch();
            System.Diagnostics.Debugger.Break();
        }

        public int DeviceVersion
        {
            get { return ((int)DclBase.Platform + 1); }
            set
            {
                // Only 2 and 3 are accepted, mapping to enum values 1 and 2; for example, 3 sets
                // (DevicePlatform)2 and the getter then returns 3. Any other value is ignored.
                if ((value > 1) && (value < 4))
                    DclBase.Platform = (DevicePlatform)(value - 1);
            }
        }
	}
}
