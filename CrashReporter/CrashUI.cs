/*
 * Windows Forms dialog asking whether a prepared crash report may be sent; the caller reads the
 * DialogResult set by the two buttons and, on Send, takes the typed comment from UserMessage.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Asks the user whether the crash report may be sent. Send closes with DialogResult.OK,
    /// Don't send with DialogResult.Cancel; the link opens the report folder so the user can see
    /// what would be sent.
    /// </summary>
    public class CrashUI : Form
    {
        private readonly string folderPath;
        private PictureBox errorPictureBox;
        private Label messageLabel;
        private LinkLabel reportLinkLabel;
        private Label commentLabel;
        private TextBox commentTextBox;
        private Button sendButton;
        private Button dontSendButton;

        public CrashUI(string folderPath)
        {
            this.folderPath = folderPath;
            InitializeComponent();
        }

        /// <summary>
        /// The user's comment, sent with the report.
        /// </summary>
        public string UserMessage
        {
            // Read after the dialog closes; empty when nothing was typed.
            get { return commentTextBox.Text; }
        }

        private void reportLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opening a folder path this way shows it in the shell's file browser.
                Process.Start(folderPath);
            }
            catch (Exception)
            {
                // No file browser to show the folder.
            }
        }

        /// <summary>
        /// Builds the controls in code; AcceptButton and CancelButton make Enter and Esc give the
        /// same results as the two buttons.
        /// </summary>
        private void InitializeComponent()
        {
            errorPictureBox = new PictureBox();
            messageLabel = new Label();
            reportLinkLabel = new LinkLabel();
            commentLabel = new Label();
            commentTextBox = new TextBox();
            sendButton = new Button();
            dontSendButton = new Button();

            errorPictureBox.Image = Intuit.FenriVex.CrashReporter.Properties.Resources.Error_Icon;
            errorPictureBox.Location = new Point(12, 12);
            errorPictureBox.Size = new Size(32, 32);
            errorPictureBox.SizeMode = PictureBoxSizeMode.Zoom;

            messageLabel.Location = new Point(56, 12);
            messageLabel.Size = new Size(356, 48);
            messageLabel.Text = "The application has run into a problem and has to close. A crash report has been "
                + "prepared. Please send it, so that the problem can be fixed.";

            reportLinkLabel.Location = new Point(56, 62);
            reportLinkLabel.Size = new Size(356, 18);
            reportLinkLabel.Text = "What does the report contain?";
            reportLinkLabel.LinkClicked += reportLinkLabel_LinkClicked;

            commentLabel.Location = new Point(12, 88);
            commentLabel.Size = new Size(400, 18);
            commentLabel.Text = "What were you doing when the problem happened? (optional)";

            commentTextBox.Name = "commentTextBox";
            commentTextBox.Location = new Point(12, 108);
            commentTextBox.Size = new Size(400, 80);
            commentTextBox.Multiline = true;
            commentTextBox.ScrollBars = ScrollBars.Vertical;

            sendButton.Name = "sendButton";
            sendButton.Location = new Point(226, 200);
            sendButton.Size = new Size(90, 26);
            sendButton.Text = "Send";
            sendButton.DialogResult = DialogResult.OK;

            dontSendButton.Name = "dontSendButton";
            dontSendButton.Location = new Point(322, 200);
            dontSendButton.Size = new Size(90, 26);
            dontSendButton.Text = "Don't send";
            dontSendButton.DialogResult = DialogResult.Cancel;

            AcceptButton = sendButton;
            CancelButton = dontSendButton;
            ClientSize = new Size(424, 238);
            Controls.AddRange(new Control[] { errorPictureBox, messageLabel, reportLinkLabel, commentLabel, commentTextBox, sendButton, dontSendButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Text = "Crash report";
        }
    }
}
