/*
 * Adapts the shared tab-page logic of LogicDynTabControl to a WinForms FlatTabControl, where each
 * TabPage's Tag holds its LogicDynTabPage (a FormsDynTabPage). Pages are built from the ConfigXml
 * page list, filtered by the selected page group and kept in that list's order, and they are
 * recreated, removed, enabled or activated by CID. Tab switches go through the Deselecting and
 * then the Selecting handler. Deselecting records in m_saveChanges whether the current page has
 * changed values, and Selecting either lets the switch happen or cancels it until a save or an
 * unload-aware control finishes. A nesting counter around the Win32 LockWindowUpdate call stops
 * redraw during bulk changes, and m_init suppresses the save logic while tabs are selected from
 * code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout {
    public class FormsDynTabControl : LogicDynTabControl {
        /// <summary>
        /// The visible tab control that this class drives, which is also the target for marshalled
        /// calls.
        /// </summary>
        private FlatTabControl.FlatTabControl m_formsControl;
        /// <summary>
        /// Set when the control was disabled through FormsControlEnabled, so that RemoveTabPages
        /// re-enables only a control disabled that way.
        /// </summary>
        protected bool m_disabledSet;
        #region Construction

        /// <summary>
        /// Locks drawing of the given window; passing IntPtr.Zero releases the lock.
        /// </summary>
        [DllImport("user32")] //  Preventing Form Drawing with LockWindowUpdate
        public static extern bool LockWindowUpdate(IntPtr hwnd);

        /// <summary>
        /// Translates text under the context "FormsDynTabControl".
        /// </summary>
        protected string tr(string text) {
            return Translator.Translate("FormsDynTabControl", text);
        }

        #endregion

        #region Properties

        public FlatTabControl.FlatTabControl FormsControl {
            get { return m_formsControl; }
        }

        /// <summary>
        /// The tab control serves as the invoke target for callbacks that must run on its UI
        /// thread, for example the preloader in RecreateTabPage.
        /// </summary>
        public override System.ComponentModel.ISynchronizeInvoke Sync {
            get { return m_formsControl; }
        }

        /// <summary>
        /// Reads the page from the selected tab's Tag, or null when no tab is selected. The setter
        /// requires a FormsDynTabPage.
        /// </summary>
        protected override LogicDynTabPage CurrentSelectedTab {
            get { return m_formsControl.SelectedTab != null ? m_formsControl.SelectedTab.Tag as LogicDynTabPage : null; }
            set { m_formsControl.SelectedTab = (value as FormsDynTabPage).TabPage; }
        }

        public override int SelectedIndex {
            get { return m_formsControl.SelectedIndex; }
            set { m_formsControl.SelectedIndex = value; }
        }

        /// <summary>
        /// Optional tool strip whose checked button stands for the active page group.
        /// </summary>
        private DynToolStrip m_toolStrip = null;

        public DynToolStrip ToolStrip {
            set { m_toolStrip = value; }
        }

        /// <summary>
        /// When a tool strip is attached, its selected ID takes the place of the stored group on
        /// reads, and each write also checks the matching button.
        /// </summary>
        protected override string SelectedPageGroup {
            get {
                if (m_toolStrip != null) return m_toolStrip.SelectedID;
                return base.SelectedPageGroup;
            }
            set {
                base.SelectedPageGroup = value;
                if (m_toolStrip != null) m_toolStrip.CheckButton(value);
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Creates the tab control, enables tab tooltips, installs the error painting and wires the
        /// selection events.
        /// </summary>
        public FormsDynTabControl(IResourceView resourceView, IConfigView deviceConfigView)
            : base(resourceView, deviceConfigView) {
            m_formsControl = new FlatTabControl.FlatTabControl();
            m_formsControl.ShowToolTips = true;
            m_formsControl.CustomPaintTools = CustomPaint;

            SetupFormsControl();
        }

        /// <summary>
        /// Paint callback for one tab. Only the selected tab whose page holds at least one IO error
        /// gets red border, background and text. It returns null for every other tab.
        /// </summary>
        private FlatTabControl.FlatTabControl.PaintTools CustomPaint(
            TabPage tp,
            bool tabSelected,
            bool tabInEditMode,
            bool mouseDown,
            bool isMouseHover) {
            // change tab paintering if tab has io error
            if (tabSelected && tp.Tag != null && tp.Tag is FormsDynTabPage) {
                FormsDynTabPage formsDynTabPage = tp.Tag as FormsDynTabPage;
                if (formsDynTabPage.IoErrors != null && formsDynTabPage.IoErrors.Count > 0)
                    return new FlatTabControl.FlatTabControl.PaintTools() {
                        border = new Pen(IxdalinColors2.IxdalinRed_Error),
                        background = new SolidBrush(IxdalinColors2.IxdalinRedW75),
                        text = new SolidBrush(IxdalinColors2.IxdalinRed),
                    };
            }
            return null;
        }

        /// <summary>
        /// Unsubscribes the selection handlers before the base shutdown, inside a redraw lock so
        /// the teardown is not painted step by step.
        /// </summary>
        public override void Shutdown() {
            LockWindowUpdate();
            if (m_formsControl != null) {
                m_formsControl.Deselecting -= OnDeselecting;
            }

            if (m_formsControl != null) {
                m_formsControl.Selecting -= OnSelecting;
            }

            base.Shutdown();
            UnLockWindowUpdate();
        }

        private void SetupFormsControl() {
            // Links the control back to this instance.
            m_formsControl.Tag = this;
            m_formsControl.Name = "FormsDynTabControl";
            m_formsControl.SelectedIndexChanged += OnTabIndexChanged;
            m_formsControl.Deselecting += OnDeselecting;
            m_formsControl.Selecting += OnSelecting;
        }


        /// <summary>
        /// Runs the base reload asynchronously on the control's thread. The skip array is wrapped
        /// in an object[] so that BeginInvoke passes it as one argument instead of spreading its
        /// strings as separate arguments.
        /// </summary>
        public override void ReloadLayout(params string[] skip) {
            if (m_formsControl == null || m_formsControl.IsDisposed) return;
            if (m_formsControl.IsHandleCreated) {
                m_formsControl.BeginInvoke(new Action<string[]>(base.ReloadLayout), new object[] { skip }); 
                return;
            }
            // Handle is first created after the first layouting in Configuration Manager. In order to handle the creation of the static area, 
            // awaiting the HandleCreated-event for reload. 
            EventHandler heandleCreated = null;
            // One-shot handler: it detaches itself first, so a recreated handle does not trigger a
            // second reload.
            heandleCreated = (object o, EventArgs a) => {
                m_formsControl.HandleCreated -= heandleCreated;
                m_formsControl.BeginInvoke(new Action<string[]>((h) => { base.ReloadLayout(h); }), new object[] { skip }); 
            };
            m_formsControl.HandleCreated += heandleCreated;
        }

        /// <summary>
        /// Marks every tab whose page has this CID as always disabled or not. When the selected tab
        /// is the one being disabled, activation of the selected page is continued with enabled set
        /// to false. If several tabs match, the last match decides.
        /// </summary>
        public override void EnableTabPage(string cid, bool status) {
            bool callFinishCreateActivateLastSelectedTabPage = false;
            for (int i = 0; i < m_formsControl.TabPages.Count; i++) {
                TabPage tp = m_formsControl.TabPages[i];
                LogicDynTabPage lTp = tp.Tag as LogicDynTabPage;
                if (cid == lTp.ConfigXmlPage.AbsoluteCID) {
                    callFinishCreateActivateLastSelectedTabPage = CurrentSelectedTab == lTp && !status;
                    lTp.SetAlwaysDisabled(!status);

                }
            }
            m_formsControl.Invalidate();
            if (callFinishCreateActivateLastSelectedTabPage)
                ContinueCreateActivateSelectedPage(false);
        }

        #endregion

        /// <summary>
        /// Gives the position of a page within ConfigXmlPages restricted to the current page group,
        /// where an empty group means all pages. Example: pages A(g1), B(g2), C(g1) with group g1
        /// give the list A, C, so C has index 1. It returns false for null or for pages outside the
        /// group.
        /// </summary>
        private bool TryGetIndex(ConfigXmlPage configXmlPage, out int index) {
            index = -1;
            if (configXmlPage == null)
                return false;
            var p = ConfigXml.ConfigXmlPages.Where(x => (string.IsNullOrEmpty(SelectedPageGroup) || SelectedPageGroup == x.PageGroup)).ToList();
            if (p.Contains(configXmlPage)) {
                index = p.IndexOf(configXmlPage);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the new tab before the first existing tab whose group position is larger, so
        /// tabs keep the ConfigXml order. Example: existing tabs with positions 0 and 2 and a new
        /// page at 1 give insertion at tab position 1. Existing tabs outside the group count as -1
        /// and never come after the new page, and when nothing is larger the tab is appended.
        /// </summary>
        public override void AddDynTabPage(ConfigXmlPage configXmlPage) {
            base.AddDynTabPage(configXmlPage);
            FormsDynTabPage t = new FormsDynTabPage(this, configXmlPage, ConfigXml.ConfigXmlPageGroups, m_formsControl.TabRectSize);
            bool inserted = false;
            int newItemIndex;
            if (m_formsControl.TabPages.Count > 0 && TryGetIndex(configXmlPage, out newItemIndex)) {
                int[] indices = new int[m_formsControl.TabPages.Count];
                for (int i = 0; i < m_formsControl.TabPages.Count; i++) {
                    if (TryGetIndex((m_formsControl.TabPages[i].Tag as FormsDynTabPage)?.ConfigXmlPage, out int index))
                        indices[i] = index;
                    else
                        indices[i] = -1;
                }
                for (int i = 0; i < indices.Length; i++) {
                    if (newItemIndex < indices[i]) {
                        m_formsControl.TabPages.Insert(i, t.TabPage);
                        inserted = true;
                        break;
                    }
                }
            }
            if (!inserted)
                m_formsControl.TabPages.Add(t.TabPage);
            FormsControl.Invalidate();
        }

        /// <summary>
        /// Collects the tabs whose page CID is listed. When a page group is selected, tabs of other
        /// groups are skipped.
        /// </summary>
        private IEnumerable<TabPage> GetTabPages(string[] pages, string selectedPageGroup) {
            if (pages.Length == 0) return Enumerable.Empty<TabPage>();
            var pagesToBeRecreated = new List<TabPage>();
            foreach (TabPage p in m_formsControl.TabPages) {
                LogicDynTabPage lp = (p.Tag as LogicDynTabPage);
                if (p != null && selectedPageGroup.Length > 0 && selectedPageGroup != lp.ConfigXmlPage.PageGroup)
                    continue; // skip inactivated  page groups (for cascading device selection)

                if (pages.Contains(lp.ConfigXmlPage.AbsoluteCID)) pagesToBeRecreated.Add(p);
            }
            return pagesToBeRecreated;
        }

        /// <summary>
        /// Recreates the listed tabs once their missing values are loaded, then runs continueWith
        /// and repaints. With no CIDs, or no matching tab, only continueWith runs.
        /// </summary>
        public override void RecreateTabPage(string[] pages, System.Action continueWith = null) {
            if (pages.Length == 0) {
                continueWith?.Invoke();
                return;
            }
            var pagesToBeRecreated = GetTabPages(pages, SelectedPageGroup);
            if (pagesToBeRecreated.Count() > 0) {
                var pl = new PreLoader();
                Action a = () => {
                    pagesToBeRecreated.Select(p => p.Tag as LogicDynTabPage).ToList().ForEach(p => p.RecreatePage());
                    continueWith?.Invoke();
                    FormsControl.Invalidate();
                };
                // The action is handed to the preloader with a 5000 timeout and the tab control as
                // invoke target. When LoadMissingValues returns true, the action is run here at
                // once.
                if (pl.LoadMissingValues(ResourceView.Targets, ResourceView, pagesToBeRecreated.Select(p => (p.Tag as LogicDynTabPage).ConfigXmlPage), a, Sync, 5000)) a();
            } else continueWith?.Invoke();
        }

        /// <summary>
        /// Rebuilds all tabs once the base reports that work can continue. m_init is held true so
        /// that the Deselecting events raised while tabs are added or removed do not trigger
        /// saving.
        /// </summary>
        protected override bool CreateTabPages(bool firstRequest = true) {
            RemoveTabPages();
            bool continueWork = base.CreateTabPages(firstRequest);
            if (continueWork) {
                m_init = true;
                lock (m_pages) {
                    // Cleared again inside the lock, because the earlier clear ran before the base
                    // call and outside the lock.
                    RemoveTabPages();
                    if (ConfigXml != null) {
                        // m_pages is ordered by each page's position in ConfigXmlPages, so tabs
                        // appear in configuration order.
                        var pagesToShow = m_pages.OrderBy(x => ConfigXml.ConfigXmlPages.IndexOf(x)).ToList();
                        bool hasPages = ConfigXml.ConfigXmlPages.Count > 0;
                        // When the configuration has pages but none apply to the selection, the
                        // first page of the "info_message" configuration is shown with a
                        // no-settings message.
                        if (pagesToShow.Count == 0 && hasPages) {
                            var configXmlCollections = ConfigXmlCollections.ConfigXmlCollectionFactory.ConfigXmlCollection;
                            ConfigXmlCollections.ConfigXml infoMessageConfigXml = configXmlCollections.GetConfigXml("info_message");
                            if (infoMessageConfigXml != null) {
                                InfoMessageItem = new InfoMessageItem(tr("Configuration Manager"), tr("No relevant settings available for selected devices."), InfoMessageIcon.Wrench);
                                ConfigXmlPage infoMessagePage = infoMessageConfigXml.ConfigXmlPages.FirstOrDefault();
                                if (infoMessagePage != null)
                                    pagesToShow.Add(infoMessagePage);
                            }
                        }

                        bool fullScreenMode = false;
                        bool collapseExpand = false;
                        // The fullScreen and collapseTree attributes only count when exactly one
                        // page is shown, and only the value "true" in any letter case turns them
                        // on.
                        if (pagesToShow.Count == 1) {
                            var cp = pagesToShow.FirstOrDefault().Attributes;
                            string vfullScreen;
                            if (cp.TryGetValue("fullScreen", out vfullScreen) && vfullScreen.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)) fullScreenMode = true;
                            string vCollapseExpand;
                            if (cp.TryGetValue("collapseTree", out vCollapseExpand) && vCollapseExpand.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)) collapseExpand = true;
                        }
                        m_formsControl.HeadersVisible = !fullScreenMode;
                        if (IConfigView is IFormsConfigView formsConfigView) formsConfigView.FullScreenMode = fullScreenMode;

                        ICollapseExpand collapsableParentForm = m_formsControl.FindForm() as ICollapseExpand;
                        if (collapsableParentForm != null) {
                            if (collapseExpand)
                                collapsableParentForm.Collapse();
                            else
                                collapsableParentForm.Expand();
                        }

                        // iterate pages
                        foreach (ConfigXmlPage configXmlPage in pagesToShow) {
                            FormsDynTabPage t = new FormsDynTabPage(this, configXmlPage, ConfigXml.ConfigXmlPageGroups, m_formsControl.TabRectSize);
                            // The tab is appended through Controls; ordered placement against
                            // existing tabs is handled by AddDynTabPage.
                            m_formsControl.Controls.Add(t.TabPage);
                        }
                    }
                }
                m_init = false;
            }
            FormsControl.Invalidate();
            return continueWork;
        }

        /// <summary>
        /// Write-only switch for the whole tab control. It does nothing before the control exists.
        /// </summary>
        public bool FormsControlEnabled {
            set {
                if (FormsControl != null) {
                    FormsControl.Enabled = value;
                    m_disabledSet = !value;
                }
            }
        }

        /// <summary>
        /// Nesting lock: only the call that raises the counter from 0 to 1 locks the native window.
        /// Reading Handle creates the handle if it does not exist yet. Failures are only logged.
        /// </summary>
        public override void LockWindowUpdate() {
            bool wasLocked = (m_windowUpdateLocked == 0);
            m_windowUpdateLocked++;
            if (!wasLocked) return;
            try {
                LockWindowUpdate(m_formsControl.Handle);
            } catch {
                Logger.Log("Info", "LockWindowUpdate Failed");
            }
        }

        /// <summary>
        /// The native lock is released only when the counter drops from 1 to 0, and the counter
        /// never goes below 0. Example: Lock, Lock, Unlock, Unlock locks once and releases once.
        /// </summary>
        public override void UnLockWindowUpdate() {
            bool stopLocking = (m_windowUpdateLocked == 1);
            m_windowUpdateLocked--;
            if (m_windowUpdateLocked < 0) m_windowUpdateLocked = 0;
            if (stopLocking) {
                try {
                    LockWindowUpdate(IntPtr.Zero);
                } catch {
                    Logger.Log("Info", "UnLockWindowUpdate Failed");
                }
            }
        }

        /// <summary>
        /// The tab control is disabled while matching tabs are detached and disposed. The
        /// remembered selected page is cleared first if it is the page being removed.
        /// </summary>
        public override void RemoveTabPage(string cid) {
            base.RemoveTabPage(cid);

            m_formsControl.Enabled = false;
            if (SelectedPageAbsoluteCID == cid) m_selectedPage = null;
            foreach (TabPage tabPage in m_formsControl.TabPages) {
                LogicDynTabPage logicDynTabPage = (LogicDynTabPage)tabPage.Tag;
                if (logicDynTabPage != null && logicDynTabPage.ConfigXmlPage.AbsoluteCID == cid) {
                    RemoveEventsHandlers(logicDynTabPage);
                    tabPage.Dispose();
                    m_formsControl.TabPages.Remove(tabPage);
                }
            }
            m_formsControl.Enabled = true;
        }

        /// <summary>
        /// Re-enables the control if FormsControlEnabled had disabled it, then runs the base
        /// removal without redraw.
        /// </summary>
        public override void RemoveTabPages() {
            if (!FormsControl.Enabled && m_disabledSet) FormsControlEnabled = true;
            LockWindowUpdate();
            base.RemoveTabPages();
            UnLockWindowUpdate();
        }

        protected override void PrepareToRemoveTabPages() {
            base.PrepareToRemoveTabPages();
            // a copy: a disposed tab page leaves the collection (under Mono while it is walked, which skipped every other page)
            foreach (TabPage tabPage in m_formsControl.TabPages.Cast<TabPage>().ToList()) {
                LogicDynTabPage logicDynTabPage = (LogicDynTabPage)tabPage.Tag;
                if (logicDynTabPage != null) {
                    // Handlers are detached before disposal so that the disposed page no longer
                    // receives events.
                    RemoveEventsHandlers(logicDynTabPage);
                    tabPage.Dispose();
                }
            }
        }

        /// <summary>
        /// After the base reset every page is frozen.
        /// </summary>
        public override void ResetTabPages() {
            base.ResetTabPages();
            foreach (TabPage tabPage in m_formsControl.TabPages)
                (tabPage.Tag as LogicDynTabPage).Freeze(true);
        }

        public override void ClearValuesChanged() {
            foreach (TabPage tabPage in m_formsControl.TabPages) {
                (tabPage.Tag as LogicDynTabPage).ClearValuesChanged();
            }
        }

        /// <summary>
        /// When CreateTabPages cannot finish now, the finishing step is stored in
        /// m_afterTabPagesCreated to run later.
        /// </summary>
        public override void CreateActivateLastSelectedTabPage() {
            if (CreateTabPages()) {
                FinishCreateActivateLastSelectedTabPage();
            } else m_afterTabPagesCreated = FinishCreateActivateLastSelectedTabPage;
        }

        /// <summary>
        /// Finds the tab of the last selected CID and activates it, enabled unless that page is
        /// always disabled. If no tab matches, index ends equal to the tab count and enabled stays
        /// false. Example: with 3 tabs and no match, it continues with index 3 and enabled false.
        /// </summary>
        private void FinishCreateActivateLastSelectedTabPage() {
            int index = 0;
            bool enabled = false;
            for (index = 0; index < m_formsControl.TabPages.Count; index++) {
                var dynTabPage = m_formsControl.TabPages[index].Tag as LogicDynTabPage;
                if (dynTabPage != null && dynTabPage.ConfigXmlPage.AbsoluteCID == SelectedPageAbsoluteCID) {
                    enabled = !dynTabPage.m_alwaysDisabled;
                    break;
                }
            }
            ContinueCreateActivateSelectedPage(enabled, index);
        }

        protected override int GetPagesCount() {
            return m_formsControl.TabPages.Count;
        }

        /// <summary>
        /// Returns the first tab page with this CID, or null.
        /// </summary>
        protected override LogicDynTabPage GetPageByAbsoluteCID(string absoluteCID) {
            LogicDynTabPage page = null;
            foreach (TabPage tabPage in m_formsControl.TabPages) {
                var logicDynTabPage = (LogicDynTabPage)tabPage.Tag;
                if (logicDynTabPage != null && logicDynTabPage.ConfigXmlPage.AbsoluteCID == absoluteCID) {
                    page = logicDynTabPage;
                    break;
                }
            }
            return page;
        }

        /// <summary>
        /// Does nothing without tabs or without a selected tab. The call is sent synchronously to
        /// the device manager's thread when needed, then the previous page is frozen and activation
        /// completes under a redraw lock.
        /// </summary>
        protected override void ActivatePage() {
            if (GetPagesCount() == 0) {
                return;
            }
            if (m_formsControl.SelectedTab == null) return;
            // Prevent Deadlock, from inside continuation call in Task Manager DownloadOrUpdateConfigFiles
            if (DeviceManager.SynchronizingObject.InvokeRequired) {
                DeviceManager.SynchronizingObject.Invoke(new Action(ActivatePage), null);
                return;
            }

            LockWindowUpdate();
            m_selectedPage?.Freeze(true);
            CompleteActivatePage();

            UnLockWindowUpdate();
        }

        /// <summary>
        /// Selects a tab from code with m_init set, so the resulting Deselecting does not prompt a
        /// save.
        /// </summary>
        private void ActivatePage(int index) {
            m_init = true;
            m_formsControl.SelectedIndex = index;
            ActivatePage();
            m_init = false;
        }

        /// <summary>
        /// The save button state is passed on only while the tab control is visible.
        /// </summary>
        public override void SaveButtonEnabled(bool enabled) {
            if (m_formsControl.Visible)
                base.SaveButtonEnabled(enabled);
        }

        /// <summary>
        /// Reselects the requested tab only if it still exists, since it may have been removed
        /// while the unload check ran.
        /// </summary>
        private void SelectPageAfterUnloadAware(TabPage page) {
            if (page != null && m_formsControl.TabPages.Contains(page))
                // After permitting deselecting, selecting the page, to be set (again) after canceling deselecting
                m_formsControl.SelectedTab = page;
        }

        /// <summary>
        /// Runs after OnDeselecting. The first unload-aware control on the current page may cancel
        /// the switch. Its callback later selects the requested tab again through BeginInvoke.
        /// </summary>
        protected void OnSelecting(object sender, TabControlCancelEventArgs e) {
            if (m_selectedPage != null) {
                var beforeUnload = m_selectedPage.DynControls
                    .Where(c => c is IDynBeforeUnload)
                    .Cast<IDynBeforeUnload>()
                    .Where(c => c.IsBeforeUnloadSupported)
                    .FirstOrDefault();
                if (beforeUnload != null) { // Page has unload aware controls
                    var cancelEventArgs = new System.ComponentModel.CancelEventArgs();
                    var selectPage = new Action(() => SelectPageAfterUnloadAware(e.TabPage));
                    beforeUnload.OnBeforeUnload(cancelEventArgs, () => FormsControl.BeginInvoke((Delegate)selectPage, null));
                    if (cancelEventArgs.Cancel) {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // A pending save, flagged by OnDeselecting, cancels this switch. The handler below
            // reselects the target tab once the save of this same page succeeds, and it
            // unsubscribes itself.
            if (m_saveChanges) {
                m_saveChanges = false;
                Action<IConfigView, LogicDynTabPage, bool, string> afterSave = null;
                afterSave = (c, p, success, s) => {
                    // Save events for other pages are ignored and leave the handler subscribed.
                    if (m_selectedPage != p) return;
                    p.RemoveIoTaks();
                    IConfigView.pageValuesSaved -= afterSave;
                    if (success) m_formsControl.SelectedTab = e.TabPage;
                    afterSave = null;
                };
                IConfigView.pageValuesSaved += afterSave;

                if (m_selectedPage != null) {
                    if (!m_selectedPage.HasWriteTask()) m_selectedPage.SaveValues();
                    // afterSave is still set only if the handler has not already run during
                    // SaveValues, so the switch is cancelled only while the save is still
                    // outstanding.
                    if (afterSave != null) e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Set by OnDeselecting when the page being left has changed values; read and reset by
        /// OnSelecting.
        /// </summary>
        protected bool m_saveChanges = false;
        /// <summary>
        /// Unless tabs are being selected from code, it notifies the current page and records
        /// whether its changes need saving. When there is nothing to save, the page's set button is
        /// disabled.
        /// </summary>
        protected void OnDeselecting(object sender, TabControlCancelEventArgs e) {
            if (!m_init && m_selectedPage != null) m_selectedPage.OnDeselecting();
            m_saveChanges = !m_init && m_selectedPage != null && m_selectedPage.CheckChangedValues(true);
            if (!m_saveChanges && m_selectedPage != null)
                m_selectedPage.ButtonSetEnabled = false;
        }
    }
}
