/*
 * Shows a message under a caption,
 * with an OK button. When rtf is true the message is rich text (RTF), else plain text. The caller
 * sets the size and shows it modally.
 */
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class MessageDialog : Form
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("MessageDialog", text);
        }

        public MessageDialog(string caption, string message, bool rtf)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            var text = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = BackColor };
            if (rtf)
                text.Rtf = message;
            else
                text.Text = message;
            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(100, 30), Dock = DockStyle.Right };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 38, Padding = new Padding(4) };
            bottom.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
            Controls.Add(text);
            Controls.Add(bottom);
        }
    }
}
