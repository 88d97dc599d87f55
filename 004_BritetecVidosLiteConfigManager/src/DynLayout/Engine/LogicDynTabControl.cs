/*
 * The set of configuration
 * pages of a view without its GUI. SetConfigXml takes a layout and gives its page groups;
 * CreateTabPages keeps the pages of the selected page group that DynLayoutTools.Permitted allows;
 * activating a page builds its controls (once) and loads their values; saving goes to the
 * selected page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IDynTabControl
    {
        LogicDynTabPage SelectedPage { get; }
        string SelectedPageAbsoluteCID { get; }
        IResourceView ResourceView { get; }
        IConfigView IConfigView { get; }
        ISynchronizeInvoke Sync { get; }
        void SaveDeviceSettings(bool nopAfterSave, Action<LogicDynTabPage> done = null);
        bool CheckChangedValues();
        void SaveButtonEnabled(bool enabled);
        void RecreateTabPage(string[] pages, Action continueWith = null);
    }

    public class LogicDynTabControl : IDynTabControl
    {
        protected readonly List<ConfigXmlPage> m_pages = new List<ConfigXmlPage>();
        protected LogicDynTabPage m_selectedPage;
        protected bool m_init;
        protected Action m_afterTabPagesCreated;
        protected int m_windowUpdateLocked;
        private readonly List<LogicDynTabPage> m_logicPages = new List<LogicDynTabPage>();
        private string m_selectedPageGroup = string.Empty;
        private string m_selectedPageAbsoluteCID;

        public event Action<string> groupChanged;
        public event Action<IEnumerable<string>> groupMapChanged;

        public LogicDynTabControl(IResourceView resourceView, IConfigView configView)
        {
            ResourceView = resourceView;
            IConfigView = configView;
        }

        #region Properties
        public IResourceView ResourceView { get; private set; }
        public IConfigView IConfigView { get; private set; }
        public ConfigXml ConfigXml { get; private set; }
        public InfoMessageItem InfoMessageItem { get; set; }
        public virtual ISynchronizeInvoke Sync { get { return null; } }
        public LogicDynTabPage SelectedPage { get { return m_selectedPage; } }

        public string SelectedPageAbsoluteCID
        {
            get { return m_selectedPage?.ConfigXmlPage.AbsoluteCID ?? m_selectedPageAbsoluteCID; }
        }

        /// <summary>The page shown; without a GUI the last page activated.</summary>
        protected virtual LogicDynTabPage CurrentSelectedTab { get; set; }

        public virtual int SelectedIndex { get; set; }

        protected virtual string SelectedPageGroup
        {
            get { return m_selectedPageGroup; }
            set { m_selectedPageGroup = value ?? string.Empty; }
        }

        /// <summary>Pages built so far (without a GUI).</summary>
        protected IList<LogicDynTabPage> LogicPages { get { return m_logicPages; } }
        #endregion

        #region Layout
        /// <summary>Takes the layout and gives the page groups of its permitted pages, in order.</summary>
        public virtual List<string> SetConfigXml(ConfigXml configXml)
        {
            ConfigXml = configXml;
            var groups = new List<string>();
            if (configXml == null) return groups;
            foreach (var p in configXml.ConfigXmlPages.Where(IsPermitted))
                if (!string.IsNullOrEmpty(p.PageGroup) && !groups.Contains(p.PageGroup)) groups.Add(p.PageGroup);
            if (!groups.Contains(SelectedPageGroup)) SelectedPageGroup = groups.FirstOrDefault() ?? string.Empty;
            groupMapChanged?.Invoke(groups);
            return groups;
        }

        protected bool IsPermitted(ConfigXmlPage page)
        {
            if (ResourceView == null || ResourceView.Targets == null) return true;
            return DynLayoutTools.Permitted(page.Attributes, ResourceView, DynLayoutTools.PermmitedLevels.Page);
        }

        /// <summary>Button handler of the page-group navigation.</summary>
        public void SelectGroup(string id)
        {
            if (SelectedPageGroup == id) return;
            SelectedPageGroup = id;
            groupChanged?.Invoke(id);
            CreateActivateLastSelectedTabPage();
        }

        /// <summary>Collects the permitted pages of the selected page group into m_pages.</summary>
        protected virtual bool CreateTabPages(bool firstRequest = true)
        {
            lock (m_pages)
            {
                m_pages.Clear();
                if (ConfigXml == null) return true;
                m_pages.AddRange(ConfigXml.ConfigXmlPages.Where(p =>
                    (string.IsNullOrEmpty(SelectedPageGroup) || p.PageGroup == SelectedPageGroup) && IsPermitted(p)));
            }
            m_afterTabPagesCreated = null;
            return true;
        }

        public virtual void ReloadLayout(params string[] skip)
        {
            CreateActivateLastSelectedTabPage();
        }

        public virtual void CreateActivateLastSelectedTabPage()
        {
            if (!CreateTabPages()) return;
            m_logicPages.Clear();
            foreach (var p in m_pages) m_logicPages.Add(CreateLogicPage(p));
            int index = m_logicPages.FindIndex(p => p.ConfigXmlPage.AbsoluteCID == m_selectedPageAbsoluteCID);
            ContinueCreateActivateSelectedPage(index >= 0 && !m_logicPages[index].m_alwaysDisabled, index);
        }

        /// <summary>A page object for a layout page (GUI tab controls make their own).</summary>
        protected virtual LogicDynTabPage CreateLogicPage(ConfigXmlPage page)
        {
            return new LogicDynTabPage(this, page);
        }

        /// <summary>
        /// Activates the page at index when the last selected page was found there and may be used;
        /// otherwise the first page that is not disabled.
        /// </summary>
        protected void ContinueCreateActivateSelectedPage(bool lastPageUsable, int index = -1)
        {
            int count = GetPagesCount();
            if (count == 0) return;
            if (!lastPageUsable || index < 0 || index >= count)
            {
                index = 0;
                for (int i = 0; i < m_logicPages.Count; i++)
                {
                    if (!m_logicPages[i].m_alwaysDisabled) { index = i; break; }
                }
            }
            m_init = true;
            SelectedIndex = index;
            m_init = false;
            if (index < m_logicPages.Count) CurrentSelectedTab = m_logicPages[index];
            ActivatePage();
        }

        protected virtual void ActivatePage()
        {
            CompleteActivatePage();
        }

        /// <summary>Builds the selected page's controls if not done yet and loads its values.</summary>
        protected void CompleteActivatePage()
        {
            var page = CurrentSelectedTab;
            if (page == null) return;
            if (m_selectedPage != null && m_selectedPage != page) m_selectedPage.Deactivate();
            m_selectedPage = page;
            m_selectedPageAbsoluteCID = page.ConfigXmlPage.AbsoluteCID;
            if (page.DynControls.Count == 0) page.CreatePage();
            page.Freeze(false);
            page.LoadValues();
        }

        /// <summary>Activates the page with the given absolute CID among the pages shown.</summary>
        public bool ActivatePage(string absoluteCID)
        {
            m_selectedPageAbsoluteCID = absoluteCID;
            // the tab pages removed on the way select other tabs, which are not the page asked for
            m_init = true;
            CreateActivateLastSelectedTabPage();
            m_init = false;
            return SelectedPageAbsoluteCID == absoluteCID;
        }

        protected void OnTabIndexChanged(object sender, EventArgs e)
        {
            if (m_init) return;
            ActivatePage();
        }

        public virtual void EnableTabPage(string cid, bool status)
        {
            var p = GetPageByAbsoluteCID(cid);
            p?.SetAlwaysDisabled(!status);
        }

        public virtual void AddDynTabPage(ConfigXmlPage configXmlPage)
        {
            lock (m_pages)
            {
                if (!m_pages.Contains(configXmlPage)) m_pages.Add(configXmlPage);
            }
        }

        public virtual void RecreateTabPage(string[] pages, Action continueWith = null)
        {
            foreach (var p in m_logicPages.Where(p => pages.Contains(p.ConfigXmlPage.AbsoluteCID)).ToList())
                p.RecreatePage();
            continueWith?.Invoke();
        }

        public virtual void RemoveTabPage(string cid)
        {
            lock (m_pages) m_pages.RemoveAll(p => p.AbsoluteCID == cid);
            foreach (var p in m_logicPages.Where(p => p.ConfigXmlPage.AbsoluteCID == cid).ToList())
            {
                RemoveEventsHandlers(p);
                m_logicPages.Remove(p);
            }
        }

        public virtual void RemoveTabPages()
        {
            PrepareToRemoveTabPages();
            m_selectedPage = null;
        }

        protected virtual void PrepareToRemoveTabPages()
        {
            foreach (var p in m_logicPages) RemoveEventsHandlers(p);
            m_logicPages.Clear();
        }

        protected void RemoveEventsHandlers(LogicDynTabPage page)
        {
            page?.Cleanup();
        }

        public virtual void ResetTabPages()
        {
            foreach (var p in m_logicPages) p.Freeze(true);
        }

        public virtual void ClearValuesChanged()
        {
            foreach (var p in m_logicPages) p.ClearValuesChanged();
        }

        protected virtual int GetPagesCount()
        {
            return m_logicPages.Count;
        }

        protected virtual LogicDynTabPage GetPageByAbsoluteCID(string absoluteCID)
        {
            return m_logicPages.FirstOrDefault(p => p.ConfigXmlPage.AbsoluteCID == absoluteCID);
        }
        #endregion

        #region Save
        /// <summary>
        /// Saves the shown page; done gets the page when its values are saved (null without a page). Unless nopAfterSave
        /// is set (a save on the way to another selection), a saved page reads its values back from the devices.
        /// </summary>
        public void SaveDeviceSettings(bool nopAfterSave, Action<LogicDynTabPage> done = null)
        {
            if (m_selectedPage == null)
                done?.Invoke(null);
            else
                m_selectedPage.SaveValues(page =>
                {
                    if (!nopAfterSave && page.State == PageState.Loaded)
                        page.LoadValues(p => SaveButtonEnabled(p.ValuesChanged()));
                    done?.Invoke(page);
                });
        }

        public bool CheckChangedValues()
        {
            return m_selectedPage != null && m_selectedPage.CheckChangedValues(true);
        }

        public virtual void SaveButtonEnabled(bool enabled)
        {
            IConfigView?.SaveButtonEnabled(enabled);
        }
        #endregion

        public virtual void LockWindowUpdate()
        {
            m_windowUpdateLocked++;
        }

        public virtual void UnLockWindowUpdate()
        {
            if (m_windowUpdateLocked > 0) m_windowUpdateLocked--;
        }

        public virtual void Shutdown()
        {
            RemoveTabPages();
            m_pages.Clear();
        }
    }
}
