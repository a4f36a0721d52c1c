using System;
using System.Drawing;
using System.Windows.Forms;
using RenbeTo.Beltetix.Controls;

namespace RenbeTo.Beltetix.Misc
{
    /// <summary>
    /// Warns before write access to a running machine. The user confirms by typing the
    /// confirmation word; only then is the OK button enabled, and the dialog returns
    /// DialogResult.OK. F1 opens the help.
    /// </summary>
    public class WriteWarningForm : Form
    {
        private readonly string confirmationWord;
        private readonly ChmHelpStarter helpStarter;
        private readonly TextBox confirmBox = new TextBox();
        private readonly Button okButton = new Button();

        /// <param name="message">The warning text.</param>
        /// <param name="confirmationWord">The word to type to confirm.</param>
        /// <param name="okText">The text of the OK button.</param>
        /// <param name="confirmText">The prompt above the text box.</param>
        /// <param name="caption">The window title.</param>
        /// <param name="helpStarter">Opens the help on F1; may be null.</param>
        public WriteWarningForm(string message, string confirmationWord, string okText, string confirmText, string caption, ChmHelpStarter helpStarter)
        {
            this.confirmationWord = confirmationWord;
            this.helpStarter = helpStarter;

            Text = caption;
            Font = UISettings.DefaultFont;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;
            ClientSize = new Size(420, 200);

            Label messageLabel = new Label { Text = message, Location = new Point(12, 12), Size = new Size(396, 90) };
            Label confirmLabel = new Label { Text = confirmText, Location = new Point(12, 108), Size = new Size(396, 18) };
            confirmBox.Location = new Point(12, 130);
            confirmBox.Width = 200;
            confirmBox.TextChanged += delegate { okButton.Enabled = IsConfirmed(confirmBox.Text); };

            okButton.Text = okText;
            okButton.Location = new Point(252, 164);
            okButton.DialogResult = DialogResult.OK;
            okButton.Enabled = false;
            Button cancelButton = new Button { Text = "Cancel", Location = new Point(333, 164), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { messageLabel, confirmLabel, confirmBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The typed word must equal the confirmation word, without case.
        /// </summary>
        private bool IsConfirmed(string typed)
        {
            return string.Compare((typed ?? "").Trim(), confirmationWord, StringComparison.OrdinalIgnoreCase) == 0;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (helpStarter != null)
            {
                helpStarter.ShowHelp();
            }
            hevent.Handled = true;
        }
    }
}
