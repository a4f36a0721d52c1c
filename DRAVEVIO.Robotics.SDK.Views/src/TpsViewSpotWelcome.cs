/*
 * Wraps one view by giving the base wrapper an assembly file name and a type name, then redeclares
 * its lifecycle methods so each forwards to the base.
 */
using DRAVEVIO.Robotics.Tps.SDK.Base;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.SDK.Views
{
    public class TpsViewSpotWelcome : SDKViewWrapper
    {
        public TpsViewSpotWelcome() : base("TpsViewSpotWelcome.dll", "DRAVEVIO.Robotics.Processes.Spot.TpsViewSpotWelcome")
        {
        }
        /// <summary>
        /// These methods hide rather than override, so a call through an SDKViewWrapper reference
        /// skips them; either path runs the same base code.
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
        public new void InitNewContext(object o)
        {
            base.InitNewContext(o);
        }
    }
}
