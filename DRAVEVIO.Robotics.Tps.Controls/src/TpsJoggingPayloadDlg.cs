/*
 * Opens the shared jogging dialog in payload mode, choosing its prompt from the active unit's type
 * and the modal payload setting. Both branches pass the same heading key and an empty units
 * string. They differ only in the prompt resource key.
 */
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsJoggingPayloadDlg : TpsJoggingDialog
    {
        public TpsJoggingPayloadDlg(Dcl.Jogging dclJogging, Dcl.Controller dclController)
            : base()
        {
            try
            {
                TpsResourceManager _tpsRM = new TpsResourceManager();
                DRAVEVIO.Robotics.Dcl.Motion.ModalPayloadActive modalPLactive = dclJogging.ModalPayloadMode;

                // A unit that is not a TCP robot, or modal payload set to Off, gets the
                // VIEWJOG_TXT_PROPPL prompt.
                if (dclJogging.ActiveMechUnit.Type != DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.TcpRobot || 
                    modalPLactive == DRAVEVIO.Robotics.Dcl.Motion.ModalPayloadActive.Off)
                {
                    string strHead = _tpsRM.GetString("VIEWJOG_TXT_PAYLHEAD1");
                    string strUnits = "";
                    string strText = _tpsRM.GetString("VIEWJOG_TXT_PROPPL");

                    Init(dclJogging, dclController,
                         TpsJoggingDialog.TpsJoggingDialogType.PayLoadDialog,
                         strHead,
                         strUnits,
                         strText);
                }
                else if (dclJogging.ActiveMechUnit.Type == DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.TcpRobot &&
                         modalPLactive == DRAVEVIO.Robotics.Dcl.Motion.ModalPayloadActive.On)
                {
                    // A TCP robot with modal payload On gets the VIEWJOG_TXT_PROPPL1 prompt; Init
                    // runs only in these two branches.
                    string strHead = _tpsRM.GetString("VIEWJOG_TXT_PAYLHEAD1");
                    string strUnits = "";
                    string strText = _tpsRM.GetString("VIEWJOG_TXT_PROPPL1");

                    Init(dclJogging, dclController,
                         TpsJoggingDialog.TpsJoggingDialogType.PayLoadDialog,
                         strHead,
                         strUnits,
                         strText);
                }

                // The name is set whichever branch ran.
                this.Name = "JogPayload";


            }
            catch (System.Exception ex)
            {
                // A failure in the constructor is passed to ExceptionHelp with the constructor's
                // name.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsJoggingPayloadDlg", ex);
            }

        }
    }
}
