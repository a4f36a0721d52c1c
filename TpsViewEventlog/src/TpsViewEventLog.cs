/*
 * Acts as a start-panel entry whose Install opens the event log view through the status bar
 * control instead of building a view of its own; Uninstall does nothing.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;


namespace DRAVEVIO.Robotics.Tps.Views
{
    #region TAC
    // The type name string in these attributes matches this class's namespace and name.
    [TacAttribute(TacContainerType.TacStartPanel)]
    [TacStartPanelInfoAttribute("VIEWEVT_TXT_TAF_ABBMENU", "TpsViewEventlog.dll",
        "DRAVEVIO.Robotics.Tps.Views.TpsViewEventLog",
        ImagePath = "tpu-EventLog32.gif", ItemTag = TacStartPanelItemTag.TpsViewControls,
        EnabledInSysFail = true)]
    #endregion
    public class TpsViewEventLog : ITacSetup
    {
        public TpsViewEventLog()
        {
        }
        public void Uninstall()
        {
            //no implementation needed
        }
        public bool Install(object tafSite, object initData)
        {
            try
            {
                
                // Neither tafSite nor initData is used.
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.EventLogView);

            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Install", ex);
            }
            // Returns true whether or not opening succeeded; any failure has already been passed
            // to ExceptionHelp.
            return true;
        }
    }
}
