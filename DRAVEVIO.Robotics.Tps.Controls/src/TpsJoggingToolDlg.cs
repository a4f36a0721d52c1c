using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The jogging dialog of the tools: lists the tooldata persistents and makes the chosen one active.
	/// </summary>
	internal class TpsJoggingToolDlg : TpsJoggingDialog
	{
		public TpsJoggingToolDlg(Dcl.Jogging dclJogging, Dcl.Controller dclController)
			: base()
		{
			try
			{
				TpsResourceManager _tpsRM = new TpsResourceManager();
				Init(dclJogging, dclController, TpsJoggingDialog.TpsJoggingDialogType.ToolDialog,
					_tpsRM.GetString("VIEWJOG_TXT_TOOLHEAD"), "", _tpsRM.GetString("VIEWJOG_TXT_PROPTOOL"));
				this.Name = "JogTool";
			}
			catch (System.Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsJoggingToolDlg", ex);
			}
		}
	}

	/// <summary>
	/// The jogging dialog of the work objects: lists the wobjdata persistents and makes the chosen one active.
	/// </summary>
	internal class TpsJoggingWorkObjectDlg : TpsJoggingDialog
	{
		public TpsJoggingWorkObjectDlg(Dcl.Jogging dclJogging, Dcl.Controller dclController)
			: base()
		{
			try
			{
				TpsResourceManager _tpsRM = new TpsResourceManager();
				Init(dclJogging, dclController, TpsJoggingDialog.TpsJoggingDialogType.WorkObjectDialog,
					_tpsRM.GetString("VIEWJOG_TXT_WOBJHEAD"), "", _tpsRM.GetString("VIEWJOG_TXT_PROPWOBJ"));
				this.Name = "JogWobj";
			}
			catch (System.Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsJoggingWorkObjectDlg", ex);
			}
		}
	}
}
