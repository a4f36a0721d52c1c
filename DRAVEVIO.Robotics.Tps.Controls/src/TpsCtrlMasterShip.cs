using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Asks the pendant's user whether a remote client may have manual-mode privileges. Grant and
	/// Deny raise ManualModeRequest with the answer; after a grant the dialog stays open until the
	/// remote client releases (InfoBarBase closes it).
	/// </summary>
	internal class TpsCtrlMasterShip : GTPUMasterDialog, Taf.Base.ITacDialog
	{
		public enum ManualModeRequestAnswer
		{
			Deny,
			Grant
		}

		public class ManualModeRequestArgs : EventArgs
		{
			private ManualModeRequestAnswer _answer;

			public ManualModeRequestArgs(ManualModeRequestAnswer answer)
			{
				_answer = answer;
			}

			public ManualModeRequestAnswer Answer
			{
				get { return _answer; }
			}
		}

		public event EventHandler ManualModeRequest;

		private System.Windows.Forms.Label _lbText;
		private System.Windows.Forms.Button _btnGrant;
		private System.Windows.Forms.Button _btnDeny;

		public TpsCtrlMasterShip(string userAlias, string location, string application)
		{
			Text = "Remote access request";
			_lbText = new System.Windows.Forms.Label();
			_lbText.Bounds = new Rectangle(10, 10, 440, 180);
			_lbText.Font = TpsFont.Font14;
			_lbText.Text = string.Format("{0} at {1} ({2}) asks for write access to the controller.", userAlias, location, application);
			_btnGrant = new System.Windows.Forms.Button();
			_btnGrant.Bounds = new Rectangle(100, 200, 120, 45);
			_btnGrant.Text = "Grant";
			_btnGrant.Click += delegate { Answer(ManualModeRequestAnswer.Grant); };
			_btnDeny = new System.Windows.Forms.Button();
			_btnDeny.Bounds = new Rectangle(250, 200, 120, 45);
			_btnDeny.Text = "Deny";
			_btnDeny.Click += delegate { Answer(ManualModeRequestAnswer.Deny); };
			MainPanel.Controls.Add(_lbText);
			MainPanel.Controls.Add(_btnGrant);
			MainPanel.Controls.Add(_btnDeny);
			FormAppearance = true;
			Size = new Size(472, 333);
		}

		/// <summary>
		/// Answers the request as the Grant or Deny button does.
		/// </summary>
		internal void Answer(ManualModeRequestAnswer answer)
		{
			if (answer == ManualModeRequestAnswer.Grant)
			{
				_lbText.Text += "\n\nAccess granted.";
				_btnGrant.Enabled = false;
			}
			if (ManualModeRequest != null)
				ManualModeRequest(this, new ManualModeRequestArgs(answer));
		}

		void Taf.Base.ITacDialog.OpenDialog()
		{
		}

		void Taf.Base.ITacDialog.CloseDialog(out object dialogResultObject)
		{
			dialogResultObject = null;
		}
	}
}
