/*
 * Wraps a view named by assembly file and type name, and republishes the base lifecycle calls as
 * public members that only forward to the base class.
 */
namespace DRAVEVIO.Robotics.SDK.Views
{
    using System;
    using DRAVEVIO.Robotics.Tps.SDK.Base;
    using DRAVEVIO.Robotics.Taf.Base;

    public class TpsViewIntPLC : SDKViewWrapper  
	{ 

		public TpsViewIntPLC() : base("TpsViewIntPLC.dll", "TpsViewIntPLC.TpsViewIntPLC")  
		{
		}


		/// <summary>
		/// These use new rather than override, so calls through an SDKViewWrapper reference skip
		/// them; the effect is the same, since each only forwards.
		/// </summary>
		public new void Uninstall()
		{
			base.Uninstall();
		}

		public new bool Install(Object tafSite, Object initData)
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

		public new void InitNewContext(Object o)
		{
			base.InitNewContext(o);
		} 
	}
}
