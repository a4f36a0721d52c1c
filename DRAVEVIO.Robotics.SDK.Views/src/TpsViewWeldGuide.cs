/*
 * Wraps the TpsViewWeldGuide type from TpsViewWeldGuide.dll as an SDK view, and each lifecycle
 * method passes its call unchanged to the base.
 */
using DRAVEVIO.Robotics.Tps.SDK.Base;

namespace DRAVEVIO.Robotics.SDK.Views
{
	public class TpsViewWeldGuide : SDKViewWrapper
	{
		public TpsViewWeldGuide() : base("TpsViewWeldGuide.dll", "TpsViewWeldGuide.TpsViewWeldGuide")
		{
		}

		/// <summary>
		/// Hides, rather than overrides, the base member, so callers holding an SDKViewWrapper
		/// reference call the base method directly.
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
