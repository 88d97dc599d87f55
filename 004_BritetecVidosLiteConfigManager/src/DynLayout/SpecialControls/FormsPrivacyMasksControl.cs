/*
 * Desktop view of the privacy-mask element (PrivacyMasks<FormsPrivacyMasksControl>): one tab per
 * video input, each a FormsPrivacyMasksPage whose PrivacyMasksPageLogic reads and writes the
 * masks. The selected tab is the page whose values the element shows and sends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Until FinishControlCreation hands over the element, m_parent is null and tab changes notify
    /// nobody. Each tab's Tag holds its video line, which is the page ID reported to the parent.
    /// </summary>
    public class FormsPrivacyMasksControl : UserControl, IPrivacyMasksView
    {
        /// <summary>
        /// The Win32 WM_SETREDRAW message number, the only message SendMessage acts on.
        /// </summary>
        private const int WM_SETREDRAW = 11;
        private readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        private IPrivacyMaskDynControl m_parent;

        public FormsPrivacyMasksControl()
        {
            Size = new Size(900, 520);
            Controls.Add(m_tabs);
            // Each tab switch passes the newly selected video line to the parent; the
            // null-conditional skips this before FinishControlCreation.
            m_tabs.SelectedIndexChanged += (s, e) => m_parent?.ActivatePages(GetSelectedPageID());
        }

        /// <summary>
        /// WM_SETREDRAW stand-in that also runs under Mono: false suspends the layout of the
        /// control behind hWnd, true resumes it. Other messages are not handled.
        /// </summary>
        public static int SendMessage(IntPtr hWnd, int message, bool wParam, int lParam)
        {
            // Returns 0 for a handle that belongs to no managed control or for any other message,
            // and 1 once layout was suspended or resumed; ResumeLayout(true) also runs any pending
            // layout.
            Control control = Control.FromHandle(hWnd);
            if (control == null || message != WM_SETREDRAW)
                return 0;
            if (wParam)
                control.ResumeLayout(true);
            else
                control.SuspendLayout();
            return 1;
        }

        public IDynControl Logic => m_parent;

        public void FinishControlCreation(IPrivacyMaskDynControl parent)
        {
            m_parent = parent;
        }

        public IPrivacyMasksPage CreatePage(int videoLine, int lastLine)
        {
            FormsPrivacyMasksPage page = new FormsPrivacyMasksPage(m_parent, videoLine) { Dock = DockStyle.Fill };
            TabPage tab = new TabPage(string.Format(PrivacyMasksPageLogic.tr("Camera {0}"), videoLine)) { Tag = videoLine };
            tab.Controls.Add(page);
            m_tabs.TabPages.Add(tab);
            return page;
        }

        public int GetSelectedPageID()
        {
            // Gives -1 when no tab is selected or the selected tab's Tag is not an int.
            return m_tabs.SelectedTab?.Tag is int id ? id : -1;
        }

        public bool ContainsSubControl(string id)
        {
            return false;
        }
    }

    /// <summary>One video input's page: the grid box with the masks and the mask settings.</summary>
    public class FormsPrivacyMasksPage : UserControl, IPrivacyMasksPage
    {
        /// <summary>
        /// Combo box entries carry an ID apart from their text; ToString supplies the displayed
        /// text, so SetDefinedMasks can change the text while the ID stays.
        /// </summary>
        private class Item
        {
            public int Id;
            public string Text;
            public override string ToString() => Text;
        }

        /// <summary>
        /// Maps each element the logic names to its control; the mask combo box and checkbox are
        /// registered here but sit inside maskPanel, and the eight active-mask checkboxes live in
        /// m_am instead.
        /// </summary>
        private readonly Dictionary<PageElements, Control> m_elements = new Dictionary<PageElements, Control>();
        /// <summary>
        /// Entries stay null until InitCheckBox fills them; Check returns null for a missing box,
        /// while Element and SetCheckBoxAMVisible index it directly.
        /// </summary>
        private readonly CheckBox[] m_am = new CheckBox[8];
        private readonly FlowLayoutPanel m_settings = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private readonly FormsGridBox m_gridBox = new FormsGridBox { Width = 528, Height = 432, Dock = DockStyle.Left };
        /// <summary>
        /// A Forms timer, so Tick runs on the UI thread; ControlTimer switches it on and off.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer { Interval = 2000 };
        private readonly IPrivacyMaskDynControl m_parent;
        private readonly int m_videoLine;
        /// <summary>
        /// Keeps snapshot requests from overlapping: set when a request goes out, cleared on the UI
        /// thread when it finishes.
        /// </summary>
        private bool m_snapshotPending;

        public FormsPrivacyMasksPage(IPrivacyMaskDynControl parent, int videoLine)
        {
            m_parent = parent;
            m_videoLine = videoLine;
            Func<string, string> tr = PrivacyMasksPageLogic.tr;
            ComboBox maskSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            CheckBox maskEnabled = new CheckBox { Text = tr("Enabled"), AutoSize = true };
            FlowLayoutPanel maskPanel = new FlowLayoutPanel { AutoSize = true };
            maskPanel.Controls.AddRange(new Control[] { maskSelector, maskEnabled });
            // The order of the Add calls is the top-down order of the settings panel.
            Add(PageElements.PrivacyMaskLabel, new Label { Text = tr("Privacy mask"), AutoSize = true });
            Add(PageElements.PrivacyMaskPanel, maskPanel);
            m_elements[PageElements.PrivacyMaskComboBox] = maskSelector;
            m_elements[PageElements.PrivacyMaskCheckBox] = maskEnabled;
            Add(PageElements.PatternItemsComboBox, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 }, tr("Pattern"));
            Add(PageElements.ActiveMasksLabel, new Label { Text = tr("Active masks"), AutoSize = true });
            Add(PageElements.ActiveMasksPanel, new Panel { Width = 200, Height = 8 * 40 });
            Add(PageElements.HideMasksLabel, new Label { Text = tr("Hide masks"), AutoSize = true });
            Add(PageElements.HideMasksCheckBox, new CheckBox { AutoSize = true });
            Add(PageElements.ZoomThresholdLabel, new Label { Text = tr("Zoom threshold"), AutoSize = true, Visible = false });
            Add(PageElements.ZoomThresholdCheckBox, new CheckBox { AutoSize = true, Visible = false });
            Add(PageElements.IVABehindMasksLabel, new Label { Text = tr("VCA behind masks"), AutoSize = true });
            Add(PageElements.IVABehindMasksCheckBox, new CheckBox { AutoSize = true });
            Add(PageElements.LiveVideoButton, new Button { Text = tr("Refresh image"), AutoSize = true });
            Add(PageElements.ClearAllButton, new Button { Text = tr("Clear all"), AutoSize = true });
            // Grid editor and snapshot view resolve to the same grid box, which shows the camera
            // image behind the masks.
            m_elements[PageElements.GridEditor] = m_gridBox;
            m_elements[PageElements.SnapShotView] = m_gridBox;
            // The grid box, added last, is docked first, so it takes the left 528 px and the
            // settings panel fills the rest.
            Controls.Add(m_settings);
            Controls.Add(m_gridBox);

            // The handlers below are attached only after Logic exists, because each lambda calls
            // it; nothing the logic sets while being built raises them.
            Logic = new PrivacyMasksPageLogic(this, parent, videoLine);

            // Passes the selected item's ID, not its position, or -1 with no selection.
            maskSelector.SelectedIndexChanged += (s, e) => Logic.OnComboBoxPrivacyMaskSelectedIndexChanged(GetIdOfSelectesComboBoxItem(PageElements.PrivacyMaskComboBox));
            maskEnabled.CheckedChanged += (s, e) => Logic.OnCheckBoxPrivacyMaskEnabledCheckedChanged();
            ((ComboBox)m_elements[PageElements.PatternItemsComboBox]).SelectedIndexChanged += (s, e) => Logic.OnComboBoxPatternSelectedIndexChanged();
            CheckBox hide = (CheckBox)m_elements[PageElements.HideMasksCheckBox];
            hide.CheckedChanged += (s, e) => Logic.OnCheckBoxHideMasksCheckedChanged(hide.Checked);
            CheckBox iva = (CheckBox)m_elements[PageElements.IVABehindMasksCheckBox];
            iva.CheckedChanged += (s, e) => Logic.OnCheckBoxIVABehindMasksChanged(iva.Checked);
            ((CheckBox)m_elements[PageElements.ZoomThresholdCheckBox]).CheckedChanged += (s, e) => Logic.OncheckBoxZoomThresholdCheckedChanged();
            m_elements[PageElements.ClearAllButton].Click += (s, e) => Logic.OnClearAll();
            m_elements[PageElements.LiveVideoButton].Click += (s, e) => LoadSnapshot();
            m_gridBox.AreaChanged += (s, e) => Logic.OnGridBoxEditorAreaChanged();
            // The timer and the refresh button both go through LoadSnapshot, so both respect the
            // pending-request guard.
            m_timer.Tick += (s, e) => LoadSnapshot();
        }

        private void Add(PageElements element, Control control, string label = null)
        {
            // An optional caption label is placed directly above its control in the top-down flow.
            if (label != null)
                m_settings.Controls.Add(new Label { Text = label, AutoSize = true });
            m_elements[element] = control;
            m_settings.Controls.Add(control);
        }

        public PrivacyMasksPageLogic Logic { get; }

        public IGridBox GridBox => m_gridBox;

        public ComboBox MaskSelector => (ComboBox)m_elements[PageElements.PrivacyMaskComboBox];

        private ComboBox Combo(PageElements element) => m_elements[element] as ComboBox;

        private CheckBox Check(PageElements element, int index)
        {
            // AMCheckBox picks by the extra index, with null outside 0..7; AMCheckBox0 to
            // AMCheckBox7 map by enum offset, so AMCheckBox3 gives m_am[3], which needs those
            // eight values to be consecutive.
            if (element == PageElements.AMCheckBox)
                return index >= 0 && index < m_am.Length ? m_am[index] : null;
            if (element >= PageElements.AMCheckBox0 && element <= PageElements.AMCheckBox7)
                return m_am[element - PageElements.AMCheckBox0];
            // The as cast gives null when the element is not a checkbox.
            return m_elements[element] as CheckBox;
        }

        private Control Element(PageElements element)
        {
            // Same enum offset mapping as Check, so the eight active-mask boxes can be shown,
            // hidden and enabled through their own element values.
            return element >= PageElements.AMCheckBox0 && element <= PageElements.AMCheckBox7 ? m_am[element - PageElements.AMCheckBox0] : m_elements[element];
        }

        public int GetItemCountForComboBox(PageElements element) => Combo(element).Items.Count;

        public int GetSelectedIndexForComboBox(PageElements element) => Combo(element).SelectedIndex;

        /// <summary>
        /// A missing checkbox reads as unchecked.
        /// </summary>
        public bool GetCheckBoxChecked(PageElements element, int additionalDesc) => Check(element, additionalDesc)?.Checked ?? false;

        public int GetIdOfSelectesComboBoxItem(PageElements element) => (Combo(element).SelectedItem as Item)?.Id ?? -1;

        public int GetIdOfSelectesComboBoxItem(PageElements element, int index)
        {
            ComboBox combo = Combo(element);
            // The ID of the entry at that position, or -1 outside the list.
            return index >= 0 && index < combo.Items.Count ? ((Item)combo.Items[index]).Id : -1;
        }

        public void SetControlVisible(PageElements element, bool visible) => Element(element).Visible = visible;

        public void SetControlEnabled(PageElements element, bool enabled) => Element(element).Enabled = enabled;

        public void SetSelectedIndexForComboBox(PageElements element, int selectedIndex)
        {
            ComboBox combo = Combo(element);
            // An index at or past the item count is ignored and the selection stays.
            if (selectedIndex < combo.Items.Count)
                combo.SelectedIndex = selectedIndex;
        }

        public void SelectComboBoxItemById(PageElements element, int id)
        {
            ComboBox combo = Combo(element);
            // An ID with no matching entry makes FirstOrDefault return null, which clears the
            // selection.
            combo.SelectedItem = combo.Items.Cast<Item>().FirstOrDefault(i => i.Id == id);
        }

        public void AddItemToComboBox(PageElements element, string strVal, int index)
        {
            // The index argument is stored as the entry's ID; the entry is appended at the end.
            Combo(element).Items.Add(new Item { Id = index, Text = strVal });
        }

        public void SetCheckBoxAMVisible(int index, bool visible) => m_am[index].Visible = visible;

        public void SetCheckBoxChecked(PageElements element, bool isChecked, int additionalDesc)
        {
            CheckBox box = Check(element, additionalDesc);
            if (box != null)
                box.Checked = isChecked;
        }

        /// <param name="xpos">Vertical position of the box in the active-masks panel.</param>
        public void InitCheckBox(int index, int xpos)
        {
            // The box is numbered from 1 (index 0 gives "Mask 1"), placed at Top = xpos inside the
            // active-masks panel, and hidden until SetCheckBoxAMVisible shows it.
            CheckBox box = new CheckBox { Text = string.Format(PrivacyMasksPageLogic.tr("Mask {0}"), index + 1), Top = xpos, AutoSize = true, Visible = false };
            // The lambda captures this box's index, so each box reports its own mask number.
            box.CheckedChanged += (s, e) => Logic.OnCheckBoxAMCheckedChanged(index);
            m_am[index] = box;
            m_elements[PageElements.ActiveMasksPanel].Controls.Add(box);
        }

        /// <summary>Marks the masks (0-based numbers) that the device has defined in the mask selector.</summary>
        public void SetDefinedMasks(List<int> masks)
        {
            // Iterates a copy because the loop reassigns entries of the Items collection.
            foreach (Item item in MaskSelector.Items.Cast<Item>().ToList())
            {
                // Entry IDs count from 1 and the masks from 0: entry 3 gets " *" when the list
                // contains 2.
                string text = item.Id.ToString() + (masks.Contains(item.Id - 1) ? " *" : "");
                if (item.Text != text)
                {
                    item.Text = text;
                    // Reassigning the entry at its own position makes the combo box show the
                    // changed text; only changed entries are reassigned.
                    MaskSelector.Items[MaskSelector.Items.IndexOf(item)] = item;
                }
            }
        }

        /// <summary>While the page is active its camera image is fetched every two seconds.</summary>
        public void ControlTimer(bool active)
        {
            m_timer.Enabled = active;
            // Fetches an image at once on activation rather than after the first two-second tick.
            if (active)
                LoadSnapshot();
        }

        private void LoadSnapshot()
        {
            Device device = m_parent.SharedValues.Device as Device;
            // Skips without a device, while a request is pending, or before the window handle
            // exists, since BeginInvoke below needs that handle.
            if (device == null || m_snapshotPending || !IsHandleCreated)
                return;
            m_snapshotPending = true;
            // The continuation may run on a worker thread; BeginInvoke moves the result to the UI
            // thread, where the flag is cleared and the image set.
            device.GetSnapshot(m_videoLine, "", CancellationToken.None).ContinueWith(t => BeginInvoke(new Action(() =>
            {
                m_snapshotPending = false;
                // Only a completed task with non-empty bytes replaces the image; a failed or
                // cancelled request just clears the pending flag and keeps the old image.
                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && t.Result != null && t.Result.Length > 0)
                {
                    try
                    {
                        // Image.FromStream throws ArgumentException for bytes that are no readable
                        // image; the old image then stays.
                        m_gridBox.Image = Image.FromStream(new MemoryStream(t.Result));
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            })));
        }

        public void ResizePanels()
        {
            // Lays out the settings flow again, so the elements rearrange to their current size
            // and visibility.
            m_settings.PerformLayout();
        }

        public void SavePrMaskThreshold(int val)
        {
            Logic.SavePrMaskThreshold(val);
        }
    }
}
