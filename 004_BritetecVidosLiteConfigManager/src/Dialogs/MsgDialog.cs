/*
 * The non-modal message window
 * that MsgDialogManager keeps per id: a message, the buttons of a MessageBoxButtons set (the first
 * one may carry its own caption) and, once a button is pressed, the DialogResult and Closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class MsgDialog : Form
    {
        private readonly Label m_message = new Label { AutoSize = true, MaximumSize = new Size(560, 0), Location = new Point(16, 16) };
        private readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(8) };

        /// <summary>The dialog id the owner handed in (returned with the close notice).</summary>
        public string ID { get; set; }

        public string Message
        {
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        public MsgDialog(string message, string caption, MessageBoxButtons buttons, string buttonCaption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(m_message);
            Controls.Add(m_buttons);
            Message = message;
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: results = new[] { DialogResult.OK }; break;
            }
            // Right to left: add the last button first so that the first stands leftmost.
            for (int i = results.Length - 1; i >= 0; i--)
            {
                DialogResult result = results[i];
                Button b = new Button { Text = i == 0 && !string.IsNullOrEmpty(buttonCaption) ? buttonCaption : result.ToString(), AutoSize = true };
                b.Click += (s, e) =>
                {
                    DialogResult = result;
                    Close();
                };
                m_buttons.Controls.Add(b);
            }
            AlignDialog();
        }

        /// <summary>Sizes the window to the message and the buttons.</summary>
        public void AlignDialog()
        {
            Size pref = m_message.GetPreferredSize(m_message.MaximumSize);
            ClientSize = new Size(System.Math.Max(pref.Width + 32, m_buttons.PreferredSize.Width), pref.Height + 32 + m_buttons.PreferredSize.Height);
        }
    }
}
