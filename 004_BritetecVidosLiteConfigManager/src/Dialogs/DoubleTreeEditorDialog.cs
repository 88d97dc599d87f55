/*
 * A dialog around the DoubleTreeEditor
 * with OK and Cancel buttons; the IP-matrix and banner pages read the right tree after OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// After ShowDialog returns OK, the caller reads the result from Editor.
    /// </summary>
    public class DoubleTreeEditorDialog : Form
    {
        /// <summary>
        /// Looks up the text under the "DoubleTreeEditorDialog" translation context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("DoubleTreeEditorDialog", text);
        }

        public DoubleTreeEditorDialog(DoubleTreeEditor.InitialParams left, DoubleTreeEditor.InitialParams right)
        {
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            ClientSize = new Size(800, 500);
            Editor = new DoubleTreeEditor(left, right) { Dock = DockStyle.Fill };
            // With right-to-left flow, the first button added (Cancel) sits at the right edge and
            // OK sits to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            ButtonCancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new Size(100, 30) };
            ButtonOK = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new Size(100, 30) };
            buttons.Controls.AddRange(new Control[] { ButtonCancel, ButtonOK });
            // Enter acts as OK and Escape as Cancel; both close the dialog with the button's
            // DialogResult.
            AcceptButton = ButtonOK;
            CancelButton = ButtonCancel;
            // The editor is added before the button panel, so the bottom-docked panel claims its
            // strip first and the filling editor gets the rest.
            Controls.Add(Editor);
            Controls.Add(buttons);
        }

        public DoubleTreeEditor Editor { get; }
        public Button ButtonOK { get; }
        public Button ButtonCancel { get; }
    }
}
