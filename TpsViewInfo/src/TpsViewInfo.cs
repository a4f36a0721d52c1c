/*
 * Provides an info view that hosts a TpsCtrlInfo control inside the master dialog's main panel.
 * The constructor creates a Controller, hands it to the info control, sets the title and icon from
 * resources, adds the control to MainPanel and names it. Dispose releases the info control before
 * the controller it was built with.
 */
namespace DRAVEVIO.Robotics.Tps.Views
{
	using System;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.Taf.Base;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Tps.Controls;
    using GTPUDialog = DRAVEVIO.Robotics.GTPU.Windows.Forms.GTPUControlDialog;
    
	/// <summary>
	/// The text key and 16-pixel image named here are the same ones the constructor loads for the
	/// window title and icon.
	/// </summary>
	[TacStartPanelInfo("VIEWINFO_TXT_TAF_ABBMENU", "TpsViewInfo.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewInfo", ImagePath="tpu-info32.gif", ItemTag=TacStartPanelItemTag.Action), TacAttribute(TacContainerType.TASKBAR, "VIEWINFO_TXT_TAF_TASKBAR", "tpu-info16.gif")]
	public class TpsViewInfo : GTPUMasterDialog, ITacSetup
	{
		TpsResourceManager _tpsRM;
		TpsCtrlInfo _infoCtrl;
		Controller _dclController;

		public TpsViewInfo()
        {
       		try
        	{				
				_dclController = new Controller();
				// The Controller must exist first because the info control is built around it.
				_infoCtrl = new TpsCtrlInfo(_dclController);
				_tpsRM = new TpsResourceManager();
				// Must run after _infoCtrl is created, since it adds that control to MainPanel.
				this.InitializeComponent();
				this.Text = _tpsRM.GetString("VIEWINFO_TXT_TAF_ABBMENU");
                this.Icon = _tpsRM.GetImage("tpu-info16.gif");
				ABBinit();
			}
			catch (GeneralException gEx)
			{
				// GeneralException goes to ReThrowException and any other exception to
				// GenerateException, each tagged with the constructor's name.
				ExceptionHelp.ReThrowException(this, "TpsViewInfo", gEx);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsViewInfo", ex);
			}
        }

		#region Clean up
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				// Skipping an already disposed form keeps the members and base from being disposed
				// twice.
				if(this.IsDisposed==false)
				{
					if(disposing)
					{
						if(_infoCtrl!=null)
						{
							_infoCtrl.Dispose();
							_infoCtrl = null;
						}
						if(_dclController!=null)
						{
							_dclController.Dispose();
							_dclController = null;
						}
						_tpsRM = null;
					}
					base.Dispose( disposing );
				}
			}
			catch (GeneralException gEx)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", gEx);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{            
            MainPanel.Controls.Add(this._infoCtrl); 
		}
		#endregion
        
        void ABBinit()
        {
            this._infoCtrl.Name = "ViewInfoCtrl";
        }
		#region ITacSetup

		public void Uninstall()
		{
		}

		public bool Install(object tafSite, object initData)
		{
			// Install reports success without using tafSite or initData.
			return true;
		}
		#endregion
	}
}
