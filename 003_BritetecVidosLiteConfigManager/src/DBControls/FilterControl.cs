/*
 * A filter bar that combines a text filter combobox, a toggle switch and a "Select all" link, and
 * reports filter changes to listeners through textChangedEvent. Typing in the combobox unchecks
 * the toggle and raises the event with the typed text. Checking or unchecking the toggle clears
 * the text and raises the event with Value, which is a fixed capability expression while the
 * toggle is checked. Each of these two handlers detaches the other control's handler while it
 * changes that control, so one user action raises one event. Edits and changes to the item count
 * are tracked so that SaveFilterItems writes the items only when something differs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class FilterControl : UserControl
    {
        /// <summary>
        /// Raised by the LastProperties setter with the control as sender. Because the field is
        /// static, a subscriber hears changes from every FilterControl instance.
        /// </summary>
        public static System.EventHandler<PropertySolver.PropertyItem[]> lastPropertiesChanged;

        /// <summary>
        /// Filter expression that Value returns in place of the combobox text while the toggle is
        /// checked.
        /// </summary>
        private const string IsCameraInForcePwdMode = @"(Capabilities.DeviceCategory == ""Camera"") && Capabilities.IsInForcePwdMode";
        private ReflectionAutocomplete m_reflectionAutocomplete;

        public event System.EventHandler selectAllRequested;
        public delegate void TextChangedEvent(FilterControl sender, string text, bool scroll, DBTreeListView.FilterEventSource eventSource);
        public event TextChangedEvent textChangedEvent;

        private System.ComponentModel.IContainer components;
        private FilterCombobox m_comboBoxFilter;
        private InputSwitch m_toggleSwitch;
        private DynLinkLabelControl m_selectAll;

        private bool m_changed;
        /// <summary>
        /// Item count recorded when FilterItemPath is set. Changed compares against it, so adding
        /// or removing items counts as a change even when m_changed is false. For example, a
        /// baseline of 5 items that grows to 6 makes Changed true.
        /// </summary>
        private int m_initItems;
        private bool Changed
        {
            get
            {
                return m_changed || (m_comboBoxFilter != null && m_comboBoxFilter.Items != null && m_comboBoxFilter.Items.Count != m_initItems);
            }
        }

        /// <summary>
        /// Set by Filter and cleared by SetFocus, so it suppresses exactly one following SetFocus
        /// call.
        /// </summary>
        private bool m_ignoreFocusTry;
        private PropertySolver.PropertyItem[] m_lastProperties;

        public PropertySolver.PropertyItem[] LastProperties
        {
            get
            {
                return m_lastProperties;
            }
            set
            {
                m_lastProperties = value;
                lastPropertiesChanged?.Invoke(this, m_lastProperties);
            }
        }
        public bool IsFocused { get { return m_comboBoxFilter.Focused; } }

        public string FilterItemPath
        {
            get { return m_comboBoxFilter.FilterItemPath; }
            // The count is read after the path is assigned, so whatever items are present at that
            // moment become the baseline for Changed.
            set { m_comboBoxFilter.FilterItemPath = value; m_initItems = m_comboBoxFilter.Items.Count; }
        }
        public string Value
        {
            get
            {
                if (m_toggleSwitch != null && m_toggleSwitch.Checked)
                {
                    return IsCameraInForcePwdMode;
                }
                else
                {
                    return m_comboBoxFilter.Text;
                }
            }
        }

        /// <summary>
        /// Setting true creates a ReflectionAutocomplete bound to the combobox, but only if none
        /// exists. Setting false disposes it and drops it. Repeating the current value does
        /// nothing.
        /// </summary>
        public bool ReflectionAutocompleteEnabled
        {
            get
            {
                return m_reflectionAutocomplete != null;
            }
            set
            {
                if (value)
                {
                    if (m_reflectionAutocomplete == null)
                    {
                        m_reflectionAutocomplete = new ReflectionAutocomplete(this.m_comboBoxFilter);
                    }
                }
                else
                {
                    if (m_reflectionAutocomplete != null)
                    {
                        m_reflectionAutocomplete.Dispose();
                        m_reflectionAutocomplete = null;
                    }
                }
            }
        }

        public bool IsNetworkScan { get; private set; }

        public static string tr(string text)
        {
            return Britetec.Translator.Translate("FilterControl", text);
        }

        /// <summary>
        /// The height starts as one REM_3_0 row. quickSettings doubles it to show the second row,
        /// where InitializeComponent placed the toggle and link at Top = REM_3_0.
        /// </summary>
        public FilterControl(bool bookmarksEnabled = true, bool quickSettings = false, bool isNetworkScan = false)
        {
            InitializeComponent();

            m_comboBoxFilter.TextChanged += this.m_comboBoxFilter_TextChanged;
            m_comboBoxFilter.MouseWheel += this.onMouseWheel;
            m_comboBoxFilter.changed += this.m_comboBoxFilter_changed;
            m_comboBoxFilter.BookmarksEnabled = bookmarksEnabled;

            m_selectAll.Click += OnSelectAll;

            m_toggleSwitch.CheckedChanged += OnToggleChanged;
            m_toggleSwitch.Label = tr("Uninitialized cameras");
            m_selectAll.Text = tr("Select all");

            // Runs once InitializeComponent has set the initial width. OnSizeChanged repeats it on
            // every resize.
            PositionControls();
            this.PerformLayout();

            IsNetworkScan = isNetworkScan;
            this.Height = WinUtil.REM_3_0;
            if (quickSettings)
            {
                this.Height *= 2;
            }

        }

        private void PositionControls()
        {
            // The toggle is sized to its preferred width and right-aligned, and the link takes the
            // rest of the width on the left. For example, with a width of 320 and a toggle 140
            // wide, the toggle's Left is 180 and the link is 180 wide.
            m_toggleSwitch.Size = m_toggleSwitch.GetPreferredSize(Size.Empty);
            m_toggleSwitch.Left = this.Width - m_toggleSwitch.Width;

            m_selectAll.Width = m_toggleSwitch.Left;
        }

        private void OnToggleChanged(object sender, System.EventArgs e)
        {
            // Detaching TextChanged while clearing the text keeps m_comboBoxFilter_TextChanged
            // from unchecking the toggle that was just checked and from raising a second event.
            m_comboBoxFilter.TextChanged -= this.m_comboBoxFilter_TextChanged;
            m_comboBoxFilter.SetText(string.Empty, 0);
            m_comboBoxFilter.TextChanged += this.m_comboBoxFilter_TextChanged;
            m_toggleSwitch.Focus();

            textChangedEvent?.Invoke(this, Value, true, DBTreeListView.FilterEventSource.FilterControl);
        }

        private void OnSelectAll(object sender, System.EventArgs e)
        {
            selectAllRequested?.Invoke(sender, e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            PositionControls();
        }

        public void SetReflectionAutocompleteParent(Control parent)
        {
            if (m_reflectionAutocomplete != null)
            {
                m_reflectionAutocomplete.SetParent(parent);
            }
        }

        public void SetActiveAtLastPos()
        {
            if (!m_disposed)
            {
                if (m_comboBoxFilter != null)
                {
                    // Re-sets the current text, passing its length as the position.
                    m_comboBoxFilter.SetText(m_comboBoxFilter.Text, m_comboBoxFilter.Text.Length);
                }
            }
        }

        public void SetFocus()
        {
            if (m_ignoreFocusTry)
            {
                m_ignoreFocusTry = false;
                return;
            }

            if (!m_disposed)
            {
                if (m_comboBoxFilter != null)
                {
                    m_comboBoxFilter.Focus();
                    var text = m_comboBoxFilter.Text;
                    // LastSelectionStart is used only when it lies within the text. Otherwise the
                    // caret goes to the end; for example, a stored 12 on 8-character text gives
                    // Select(8, 0).
                    if (m_comboBoxFilter.LastSelectionStart >= 0 && m_comboBoxFilter.LastSelectionStart <= text.Length)
                    {
                        m_comboBoxFilter.Select(m_comboBoxFilter.LastSelectionStart, 0);
                    }
                    else
                    {
                        m_comboBoxFilter.Select(text.Length, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the event without any text change, with the caller's source and scroll flag. The
        /// flag set first makes the next SetFocus call return early.
        /// </summary>
        public void Filter(DBTreeListView.FilterEventSource eventSource, bool scroll = true)
        {
            m_ignoreFocusTry = true;
            textChangedEvent?.Invoke(this, Value, scroll, eventSource);
        }

        public void SaveFilterItems()
        {
            // Nothing is written unless m_changed is set or the item count differs from the
            // baseline.
            if (!Changed) return;
            m_comboBoxFilter.SaveFilteritems();
        }

        private void m_comboBoxFilter_TextChanged(object sender, System.EventArgs e)
        {
            // Detached so that unchecking does not run OnToggleChanged, which would clear the text
            // being typed.
            this.m_toggleSwitch.CheckedChanged -= OnToggleChanged;
            m_toggleSwitch.Checked = false;
            this.m_toggleSwitch.CheckedChanged += OnToggleChanged;
            textChangedEvent?.Invoke(this, Value, true, DBTreeListView.FilterEventSource.FilterControl);
            // Only calls that carry a sender mark the control as changed. A call with a null
            // sender raises the event without setting m_changed.
            if (sender != null)
            {
                m_changed = true;
            }
        }

        /// <summary>
        /// Every wheel event over the combobox is marked handled, so the wheel does not act on the
        /// combobox.
        /// </summary>
        private void onMouseWheel(object sender, MouseEventArgs args)
        {
            (args as HandledMouseEventArgs).Handled = true;
        }

        private bool m_disposed = false;

        protected override void Dispose(bool disposing)
        {
            // Set before the disposing branch, so SetFocus and SetActiveAtLastPos become no-ops on
            // both dispose paths.
            m_disposed = true;

            if (disposing)
            {
                m_comboBoxFilter.TextChanged -= this.m_comboBoxFilter_TextChanged;
                m_comboBoxFilter.MouseWheel -= onMouseWheel;
                m_comboBoxFilter.changed -= this.m_comboBoxFilter_changed;

                m_selectAll.Click -= OnSelectAll;

                m_toggleSwitch.CheckedChanged -= OnToggleChanged;

                if (m_reflectionAutocomplete != null)
                {
                    m_reflectionAutocomplete.Dispose();
                    m_reflectionAutocomplete = null;
                }

                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Britetec.VidosLite.ConfigManager.DBControls.FilterControl));
            this.m_comboBoxFilter = new Britetec.VidosLite.ConfigManager.DBControls.FilterCombobox();
            this.m_toggleSwitch = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.InputSwitch();
            this.m_selectAll = new DynLinkLabelControl();
            this.SuspendLayout();
            // FilterControl
            this.Name = "FilterControl";

            this.Size = new System.Drawing.Size(320, Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil.REM_3_0 * 3);
            this.BackColor = Britetec.VidosLite.ConfigManager.Design.IxdalinColors.IxdalinWhite;

            m_comboBoxFilter.Dock = DockStyle.Top;
            m_comboBoxFilter.FormattingEnabled = true;
            m_comboBoxFilter.Location = new System.Drawing.Point(0, 0);
            m_comboBoxFilter.MaxLength = 1024;
            m_comboBoxFilter.Name = "m_comboBoxFilter";
            m_comboBoxFilter.TabIndex = 1;

            m_toggleSwitch.AutoFitWidth = true;
            m_toggleSwitch.Label = "Uninitialized cameras";
            m_toggleSwitch.Size = m_toggleSwitch.GetPreferredSize(Size.Empty);
            m_toggleSwitch.Top = Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil.REM_3_0;
            m_toggleSwitch.TabIndex = 3;
            m_toggleSwitch.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            m_selectAll.Text = "Select all";
            m_selectAll.Top = WinUtil.REM_3_0;
            m_selectAll.Height = WinUtil.REM_3_0;
            m_selectAll.TabIndex = 2;
            m_selectAll.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.Controls.Add(this.m_comboBoxFilter);
            this.Controls.Add(this.m_selectAll);
            this.Controls.Add(this.m_toggleSwitch);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Passes the status and message to the combobox, then invalidates it so the change is
        /// repainted.
        /// </summary>
        public void SetWarningMessage(ControlStatus status, string message)
        {
            m_comboBoxFilter.SetDisplayStatus(status, message);
            m_comboBoxFilter.Invalidate();
        }

        /// <summary>
        /// Handler for the combobox's changed event. It marks the control so that SaveFilterItems
        /// will save.
        /// </summary>
        private void m_comboBoxFilter_changed()
        {
            m_changed = true;
        }
    }
}
