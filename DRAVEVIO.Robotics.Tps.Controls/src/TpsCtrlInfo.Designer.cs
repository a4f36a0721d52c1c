using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.SystemInfo;
using Microsoft.Win32;
using DRAVEVIO.Robotics.Tps.Resources;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Tps.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// This control is for showing the system information of an already connected controller.
    /// </summary>
    partial class TpsCtrlInfo
    {
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion
    }
}
