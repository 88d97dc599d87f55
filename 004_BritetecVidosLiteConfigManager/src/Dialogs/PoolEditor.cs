/*
 * Lets the user edit
 * the name of a new pool, with OK and Cancel buttons. PoolName is the name shown first and, after
 * OK, the name entered.
 */
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// The layout is fixed: a 320 by 100 client area with absolutely placed controls.
    /// </summary>
    public class PoolEditor : Form
    {
        private readonly System.Windows.Forms.TextBox m_name;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("PoolEditor", text);
        }

        public PoolEditor()
        {
            Text = tr("Pool");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            ClientSize = new System.Drawing.Size(320, 100);
            var label = new System.Windows.Forms.Label { AutoSize = true, Text = tr("Name"), Location = new System.Drawing.Point(8, 12) };
            m_name = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(80, 8), Size = new System.Drawing.Size(232, 24) };
            // The OK and Cancel buttons end at x 206 and 312, which leaves an 8 px margin on the
            // right of the 320 px client area; both sit 10 px above the bottom edge.
            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(100, 30), Location = new System.Drawing.Point(106, 60) };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(100, 30), Location = new System.Drawing.Point(212, 60) };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, m_name, ok, cancel });
        }

        public string PoolName
        {
            // Leading and trailing blanks are removed, so "  North  " gives "North" and an
            // all-blank entry gives an empty string. OK is not blocked on an empty name.
            get { return m_name.Text.Trim(); }
            // A null value shows as an empty text box.
            set { m_name.Text = value ?? string.Empty; }
        }
    }
}
