/*
 * The configuration view of a
 * resource view without its GUI. It takes the layout of its collection (the preferences' for the
 * preferences view, else the devices'), hands its page
 * groups on, builds and activates the pages for the selected targets (again whenever they
 * change) and passes saving, reloading and freezing to its tab control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public abstract class DeviceConfigView : IDeviceConfigView
    {
        protected ResourceView m_resourceView;
        protected LogicDynTabControl m_dynTabControl;
        protected bool m_saveEnabled;
        private bool m_activeView;

        public event Action<IConfigView, LogicDynTabPage, bool, string> pageValuesSaved;

        protected DeviceConfigView(ResourceView resourceView)
        {
            m_resourceView = resourceView;
            CreateDynTabControl();
        }

        public virtual bool ActiveView
        {
            get { return m_activeView; }
            set { m_activeView = value; }
        }

        public virtual Controls.DevSysMonitorControl DevSysMonitorControl { get { return null; } }
        public IDynTabControl DynTabControl { get { return m_dynTabControl; } }
        public LogicDynTabPage SelectedPage { get { return m_dynTabControl?.SelectedPage; } }

        protected abstract void CreateDynTabControl();

        protected virtual System.Windows.Forms.Control GetTabControl()
        {
            return null;
        }

        /// <summary>The layout of the view's collection (preferences or devices) is loaded: show it for the current targets.</summary>
        protected virtual void OnConfigCreated(bool isReload)
        {
            var collection = m_resourceView?.Resource == CM_Resource.Preferences
                ? ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences
                : ConfigXmlCollectionFactory.ConfigXmlCollection;
            SetConfigXml(collection?.ConfigXml);
            if (m_resourceView?.Targets != null) m_dynTabControl.CreateActivateLastSelectedTabPage();
        }

        /// <summary>Gives the page groups of the layout.</summary>
        protected virtual List<string> SetConfigXml(ConfigXml configXml)
        {
            return m_dynTabControl.SetConfigXml(configXml);
        }

        public virtual void InitDynLayout()
        {
            InitDynLayoutUpadeSystemMonitor();
        }

        protected virtual void InitDynLayoutUpadeSystemMonitor() { }
        protected virtual void SwitchDevSysMonitorControl(bool start) { }
        protected virtual void UpdateHeaderLayout() { }

        public virtual void UpdateHeadControls(IIoTarget targets)
        {
            UpdateHeaderLayout();
        }

        public void SelectedTargetsChanged(IIoTarget targets)
        {
            UpdateHeadControls(targets);
            if (m_dynTabControl.ConfigXml == null) return;
            SetConfigXml(m_dynTabControl.ConfigXml);
            m_dynTabControl.CreateActivateLastSelectedTabPage();
        }

        public virtual void DeviceStatusChanged(IDevice device, DeviceStatus status) { }

        public void OnFreeze(bool on)
        {
            m_dynTabControl?.SelectedPage?.Freeze(on);
        }

        public void SendPageValuesSaved(LogicDynTabPage page, bool success, string message)
        {
            pageValuesSaved?.Invoke(this, page, success, message);
        }

        public virtual void SaveButtonEnabled(bool enabled)
        {
            m_saveEnabled = enabled;
        }

        public bool CheckChangedValues()
        {
            return m_dynTabControl != null && m_dynTabControl.CheckChangedValues();
        }

        public void SetInfoMessage(InfoMessageItem im)
        {
            if (m_dynTabControl != null) m_dynTabControl.InfoMessageItem = im;
        }

        /// <summary>Shows one full-screen page holding a web view, as large as the page, with the given attributes (e.g. url).</summary>
        public void SetWebApp(IDictionary<string, string> attributes)
        {
            var config = new ConfigXml { Name = "webapp" };
            var page = new ConfigXmlPage(config) { ID = "webapp", Name = "webapp", AbsoluteCID = "/webapp" };
            page.Attributes["fullScreen"] = bool.TrueString;
            var group = new ConfigXmlGroup { ID = "webapp", CID = "webapp", AbsoluteCID = "/webapp/webapp", Page = page };
            var element = new ConfigXmlElement { ID = "webview", CID = "webview", AbsoluteCID = "/webapp/webapp/webview", Parent = group };
            foreach (var a in attributes) element.Attributes[a.Key] = a.Value;
            element.Attributes["control"] = "webview2";
            element.Attributes["width"] = "page";
            element.Attributes["height"] = "page";
            group.ConfigXmlChildNodes.Add(element);
            page.ConfigXmlGroups.Add(group);
            config.ConfigXmlPages.Add(page);
            SetConfigXml(config);
            m_dynTabControl.CreateActivateLastSelectedTabPage();
        }

        public bool TryNavigateToPage(string absoluteCID)
        {
            var page = m_dynTabControl?.ConfigXml?.ConfigXmlPages.FirstOrDefault(p => p.AbsoluteCID == absoluteCID);
            if (page == null) return false;
            m_dynTabControl.SelectGroup(page.PageGroup);
            return m_dynTabControl.ActivatePage(absoluteCID);
        }

        public void ReloadValues()
        {
            m_dynTabControl?.SelectedPage?.LoadValues();
        }

        /// <summary>Removes the pages; with them their changes are gone, so the view has nothing to save.</summary>
        public virtual void Clear()
        {
            m_dynTabControl?.RemoveTabPages();
            m_saveEnabled = false;
            if (ActiveView) SaveButtonEnabled(false);
        }

        public virtual void Shutdown()
        {
            m_dynTabControl?.Shutdown();
        }
    }
}
