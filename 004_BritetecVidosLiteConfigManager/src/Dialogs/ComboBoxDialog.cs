/*
 * Asks the user to pick one entry of a list (or type one, for callers that fill the combo box
 * themselves) under a description label, with OK and Cancel buttons. Modal use is ShowDialog
 * followed by reading SelectedIndex or ComboBox.Text.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class ComboBoxDialog : Form
    {
        private readonly System.Windows.Forms.Label m_labelDescription;
        private readonly Button m_buttonOk;
        private readonly Button m_buttonCancel;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("ComboBoxDialog", text);
        }

        /// <param name="items">Entries offered; null leaves the combo box empty for the caller to fill.</param>
        public ComboBoxDialog(List<string> items, string dialogCaption, string valueDescription)
        {
            Text = dialogCaption;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(400, 110);

            m_labelDescription = new System.Windows.Forms.Label { Text = valueDescription, AutoSize = true, Location = new System.Drawing.Point(8, 8) };
            // ComboBox is a get-only property, so it can only be set here in the constructor. The
            // list style allows only the given entries to be chosen; the free-typing style is used
            // when items is null and the caller fills the box.
            ComboBox = new ComboBox
            {
                Location = new System.Drawing.Point(8, 30),
                Width = 384,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                DropDownStyle = items != null ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown
            };
            if (items != null)
            {
                ComboBox.Items.AddRange(items.ToArray());
                // Only a non-empty list gets a first entry preselected. An empty list leaves
                // SelectedIndex at -1.
                if (ComboBox.Items.Count > 0)
                    ComboBox.SelectedIndex = 0;
            }
            // A button with a DialogResult closes the modal dialog with that result when clicked.
            // AcceptButton and CancelButton below tie Enter and Esc to the same results. Cancel
            // spans 272 to 392, which leaves 8 pixels to the 400-wide client edge. The
            // bottom-right anchors keep both buttons there when the dialog grows.
            m_buttonOk = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(120, 33), Location = new System.Drawing.Point(146, 70), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            m_buttonCancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(120, 33), Location = new System.Drawing.Point(272, 70), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            AcceptButton = m_buttonOk;
            CancelButton = m_buttonCancel;
            Controls.AddRange(new Control[] { m_labelDescription, ComboBox, m_buttonOk, m_buttonCancel });
            IxdalinDialog.SetStartPosition(this);
        }

        public ComboBox ComboBox { get; }

        public Button ButtonOK
        {
            get { return m_buttonOk; }
        }

        /// <summary>
        /// The value is -1 when no entry is chosen, for example on an empty list. It is read from
        /// ComboBox, so text the user types in the free-typing style is found in ComboBox.Text
        /// instead.
        /// </summary>
        public int SelectedIndex
        {
            get { return ComboBox.SelectedIndex; }
        }
    }
}
