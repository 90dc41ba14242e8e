/*
 * Builds a fixed-size window with a message label above one button; clicking the button, or
 * pressing Enter, closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TTOSDK.Forms
{
    /// <summary>
    /// Shows one message and a button that closes the dialog.
    /// </summary>
    public class MessageDialog : Form
    {
        private Label messageLabel;
        private Button okButton;

        public MessageDialog(string message)
        {
            this.messageLabel = new Label();
            this.okButton = new Button();
            // Layout stays suspended while the controls are placed; ResumeLayout(false) resumes it
            // without forcing an immediate layout pass.
            this.SuspendLayout();
            this.messageLabel.Location = new Point(12, 12);
            this.messageLabel.Size = new Size(260, 60);
            this.messageLabel.Text = message;
            // An x of 105 centres the 75-pixel button in the 284-pixel client area: (284 − 75) / 2
            // = 104.5.
            this.okButton.Location = new Point(105, 80);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            this.ClientSize = new Size(284, 115);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.messageLabel);
            this.AcceptButton = this.okButton;
            this.ResumeLayout(false);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
