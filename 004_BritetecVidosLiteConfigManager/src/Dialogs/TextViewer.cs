/*
 * A window with a text in a
 * fixed-width font: the converted device log (LogConverter, shown as it is) or a list the user
 * edits (the salvo editors: ShowDialog, then Value on OK). Tabs are shown as tabWidth spaces.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class TextViewer : Form
    {
        private readonly TextBox m_textBox;

        public TextViewer(string text, int tabWidth, bool readOnly, bool wordWrap)
        {
            m_textBox = new TextBox
            {
                Multiline = true,
                ReadOnly = readOnly,
                WordWrap = wordWrap,
                ScrollBars = wordWrap ? ScrollBars.Vertical : ScrollBars.Both,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9f),
                Text = (text ?? string.Empty).Replace("\t", new string(' ', tabWidth > 0 ? tabWidth : 4)).Replace("\r\n", "\n").Replace("\n", "\r\n")
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // shown with Show (the converted log) a button's DialogResult closes nothing: the buttons close the window then
            foreach (Button button in new[] { ok, cancel })
                button.Click += (s, e) => { if (!Modal) Close(); };
            Controls.Add(m_textBox);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>The text as it is now (edited or not).</summary>
        public string Value
        {
            get { return m_textBox.Text; }
        }
    }
}
