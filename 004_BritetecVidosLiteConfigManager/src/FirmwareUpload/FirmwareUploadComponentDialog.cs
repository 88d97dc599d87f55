/*
 * The dialog in which the user
 * picks the BiCom subcomponents to update. One row per family ID (module, ID text, device version,
 * file version), each with a check box; a disabled row keeps its check state. Indeterminate (mixed
 * device versions) stays until the user clicks the row.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// Keeps each family's check state in m_states rather than in the list, because a ListView
    /// check box shows only checked or unchecked. Indeterminate therefore lives only in m_states
    /// and shows as an empty box.
    /// </summary>
    public class FirmwareUploadComponentDialog : Form
    {
        private readonly ListView m_list = new ListView();
        private readonly Dictionary<int, ListViewItem> m_items = new Dictionary<int, ListViewItem>();
        /// <summary>
        /// The three-state value per family ID is what GetCheckState reports. It changes only
        /// through SetCheckState or a click accepted by OnItemCheck.
        /// </summary>
        private readonly Dictionary<int, CheckState> m_states = new Dictionary<int, CheckState>();
        private readonly HashSet<int> m_disabled = new HashSet<int>();
        /// <summary>
        /// Set while SetCheckState changes item.Checked, so that OnItemCheck does not write the
        /// box's two-state value back over the stored one. Without it, an Indeterminate state would
        /// at once become Unchecked.
        /// </summary>
        private bool m_settingState;

        private static string tr(string text)
        {
            return Translator.Translate("FirmwareUploadComponentDialog", text);
        }

        public FirmwareUploadComponentDialog()
        {
            Text = tr("Firmware components");
            Size = new Size(620, 360);
            StartPosition = FormStartPosition.CenterParent;
            m_list.View = View.Details;
            m_list.CheckBoxes = true;
            m_list.FullRowSelect = true;
            m_list.Dock = DockStyle.Fill;
            m_list.Columns.Add(tr("Module"), 200);
            m_list.Columns.Add(tr("ID"), 80);
            m_list.Columns.Add(tr("Device version"), 150);
            m_list.Columns.Add(tr("File version"), 150);
            m_list.ItemCheck += OnItemCheck;

            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(m_list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The family ID goes into the row's Tag, so OnItemCheck can map a clicked row index back
        /// to its entry. Each row starts Unchecked.
        /// </summary>
        public void Add(int familyID, string moduleName, string idText, string devVersion, string fileVersion)
        {
            var item = new ListViewItem(new[] { moduleName, idText, devVersion, fileVersion }) { Tag = familyID };
            m_items[familyID] = item;
            m_states[familyID] = CheckState.Unchecked;
            m_list.Items.Add(item);
        }

        public void SetCheckState(int familyID, CheckState state)
        {
            if (!m_items.TryGetValue(familyID, out var item)) return;
            m_states[familyID] = state;
            m_settingState = true;
            // Indeterminate and Unchecked both leave the box empty; only m_states tells them
            // apart.
            item.Checked = state == CheckState.Checked;
            m_settingState = false;
        }

        public CheckState GetCheckState(int familyID)
        {
            // An unknown family ID reads as Unchecked.
            return m_states.TryGetValue(familyID, out var state) ? state : CheckState.Unchecked;
        }

        public void SetEnabled(int familyID, bool enabled)
        {
            if (!m_items.TryGetValue(familyID, out var item)) return;
            // Disabling only records the ID and greys the row. SetCheckState can still change a
            // disabled row; only user clicks are refused.
            if (enabled) m_disabled.Remove(familyID); else m_disabled.Add(familyID);
            item.ForeColor = enabled ? SystemColors.WindowText : SystemColors.GrayText;
        }

        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_settingState) return;
            int familyID = (int)m_list.Items[e.Index].Tag;
            if (m_disabled.Contains(familyID))
            {
                // Putting back the current value cancels the click, so both the box and m_states
                // stay as they were.
                e.NewValue = e.CurrentValue;
                return;
            }
            // ItemCheck fires before the box changes, so NewValue is the state the click leads to.
            // For example, clicking an Indeterminate row, whose box is empty, stores Checked and
            // ends the mixed state.
            m_states[familyID] = e.NewValue;
        }
    }
}
