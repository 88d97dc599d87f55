/*
 * Lets the user pick entries of a list (each entry a key and a text) under a label, with OK and
 * Cancel buttons. SelectedItems holds the picked entries by key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Fill it with Add and set LabelText and SelectionMode before showing it; after OK, read
    /// SelectedItems.
    /// </summary>
    public class ListDialog : Form
    {
        private readonly System.Windows.Forms.Label m_label;
        private readonly ListBox m_listBox;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("ListDialog", text);
        }

        public ListDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            ClientSize = new System.Drawing.Size(320, 300);
            m_label = new System.Windows.Forms.Label { AutoSize = true, Location = new System.Drawing.Point(8, 8) };
            // DisplayMember "Value" shows the text part of each key/value entry; keys are not
            // shown.
            m_listBox = new ListBox { Location = new System.Drawing.Point(8, 30), Size = new System.Drawing.Size(304, 220), DisplayMember = "Value" };
            ButtonOK = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(100, 30), Location = new System.Drawing.Point(106, 260) };
            ButtonCancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(100, 30), Location = new System.Drawing.Point(212, 260) };
            // Enter acts as OK and Escape as Cancel, closing with the button's DialogResult.
            AcceptButton = ButtonOK;
            CancelButton = ButtonCancel;
            Controls.AddRange(new Control[] { m_label, m_listBox, ButtonOK, ButtonCancel });
        }

        public Button ButtonOK { get; }

        public Button ButtonCancel { get; }

        public string LabelText
        {
            get { return m_label.Text; }
            set { m_label.Text = value; }
        }

        /// <summary>
        /// Passed to the list box; a multi-selection mode lets the user pick several entries.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return m_listBox.SelectionMode; }
            set { m_listBox.SelectionMode = value; }
        }

        /// <summary>
        /// The key is returned through SelectedItems when this entry is picked.
        /// </summary>
        public void Add(int key, string text)
        {
            m_listBox.Items.Add(new KeyValuePair<int, string>(key, text));
        }

        /// <summary>Adds an entry keyed by text (shown only; SelectedItems holds the entries with number keys).</summary>
        public void Add(string key, string text)
        {
            m_listBox.Items.Add(new KeyValuePair<string, string>(key, text));
        }

        /// <summary>
        /// Builds a new dictionary on every read, from the entries picked at that moment.
        /// </summary>
        public Dictionary<int, string> SelectedItems
        {
            // Only entries with number keys are kept, so picked text-keyed entries do not appear;
            // picked entries must have distinct keys, because ToDictionary throws on a repeated
            // key.
            get { return m_listBox.SelectedItems.OfType<KeyValuePair<int, string>>().ToDictionary(item => item.Key, item => item.Value); }
        }
    }
}
