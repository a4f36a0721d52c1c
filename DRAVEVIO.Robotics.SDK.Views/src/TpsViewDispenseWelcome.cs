/*
 * Exposes one view that SDKViewWrapper loads from the named assembly and type; each lifecycle call
 * passes straight through to the base class.
 */
using DRAVEVIO.Robotics.Tps.SDK.Base;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.SDK.Views
{
    public class TpsViewDispenseWelcome : SDKViewWrapper
    {
        public TpsViewDispenseWelcome()
            : base("TpsViewDispenseWelcome.dll", "DRAVEVIO.Robotics.Processes.Dispense.TpsViewDispenseWelcome")
        {
            
        }

        /// <summary>
        /// Because these members use new, they hide the base methods rather than override them;
        /// since each only forwards, callers get the same behaviour through either reference type.
        /// </summary>
        public new void Uninstall()
        {
            base.Uninstall();
        }

        public new bool Install(object tafSite, object initData)
        {
            return base.Install(tafSite, initData);
        }

        public new void Deactivate()
        {
            base.Deactivate();
        }

        public new void Activate()
        {
            base.Activate();
        }
    }
}
