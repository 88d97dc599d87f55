/*
 * The left-hand part of
 * the main window. It creates the three resource views (network scan devices, the devices of the
 * configuration database, the preferences), shows each one's tree in a tab, keeps track of the
 * active one and tells the listeners (web host device provider ...) when it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// Holds the three resource views in m_views and their tabs in m_pages, both keyed by each
    /// view's Resource. LoadResource must run before any lookup finds a view, and SetActiveView
    /// keeps the tab selection, each view's ActiveView flag and the configuration panel in step.
    /// </summary>
    public class MainViewResource : UserControl, IMainViewResource
    {
        public delegate void AfterTreeNodesCollapseExpandByUserEvent(IResourceView view);
        /// <summary>
        /// Listeners get the new view and a continuation that shows its configuration pages. The
        /// pages change only when a listener calls that continuation, so a listener can delay the
        /// switch or skip it.
        /// </summary>
        public delegate void ResourceIndexChangedEvent(IResourceView view, Action<IResourceView> continueAction);
        public delegate void TreeReloadedEvent(IResourceView view);

        /// <summary>Title of each resource's tab (dialogs show it beside their own title).</summary>
        public static readonly Dictionary<CM_Resource, string> PageNames = new Dictionary<CM_Resource, string>
        {
            { CM_Resource.Devices, Translator.Translate("MainViewResource", "Devices") },
            { CM_Resource.SystemDevices, Translator.Translate("MainViewResource", "System") },
            { CM_Resource.Preferences, Translator.Translate("MainViewResource", "Preferences") },
        };

        /// <summary>
        /// The right-hand panel. Its ShowConfigView is the last step of every switch of resource.
        /// </summary>
        private readonly MainViewConfig m_config;
        private readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Both dictionaries are filled by SetGuiControl. Registering the same resource again
        /// overwrites its entry in each of them, while another tab is still appended.
        /// </summary>
        private readonly Dictionary<CM_Resource, IFormsResourceView> m_views = new Dictionary<CM_Resource, IFormsResourceView>();
        private readonly Dictionary<CM_Resource, TabPage> m_pages = new Dictionary<CM_Resource, TabPage>();
        /// <summary>
        /// Starts as Devices before any view exists, so SelectedResourceView returns null until
        /// LoadResource has registered the Devices view.
        /// </summary>
        private CM_Resource m_selected = CM_Resource.Devices;

        public event AfterTreeNodesCollapseExpandByUserEvent AfterTreeNodesCollapseExpandByUser;
        public event ResourceIndexChangedEvent ResourceIndexChanged;
        public event SendStatusMsgEvent SendStatusMsg;
        public event TreeReloadedEvent TreeReloaded;

        public FormsDeviceResourceView DeviceResourceView { get; private set; }
        public FormsSystemDeviceResourceView SystemDeviceResourceView { get; private set; }
        public FormsSystemResourceView SystemResourceView { get; private set; }
        public bool CameraSelectionPossible { get; set; }

        public IResourceView SelectedResourceView
        {
            get { return GetIResourceView(m_selected); }
        }

        public MainViewResource(MainViewConfig config)
        {
            m_config = config;
            Controls.Add(m_tabs);
            // Finds the resource of the newly selected tab by searching the pages. With no match,
            // FirstOrDefault yields the default enum value, which is why a null SelectedTab is
            // excluded. The res != m_selected test stops re-entry when SetActiveView itself
            // changes SelectedTab, because m_selected is already updated by then.
            m_tabs.SelectedIndexChanged += (s, e) =>
            {
                CM_Resource res = m_pages.FirstOrDefault(p => p.Value == m_tabs.SelectedTab).Key;
                if (m_tabs.SelectedTab != null && res != m_selected)
                {
                    SetActiveView(res);
                }
            };
        }

        /// <summary>Creates the resource views and hosts them.</summary>
        public void LoadResource()
        {
            // The creation order here is also the tab order: Devices, System, then Preferences.
            DeviceResourceView = new FormsDeviceResourceView();
            SetGuiControl(DeviceResourceView);
            SystemDeviceResourceView = new FormsSystemDeviceResourceView();
            SetGuiControl(SystemDeviceResourceView);
            SystemResourceView = new FormsSystemResourceView();
            SetGuiControl(SystemResourceView);
        }

        public ArrayList GetSelectedDevices(CM_Resource resource)
        {
            IResourceView view = GetIResourceView(resource);
            // Always returns a new list and never null: a missing view, null Targets or null
            // Devices all give an empty list.
            return view?.Targets?.Devices == null ? new ArrayList() : new ArrayList(view.Targets.Devices.ToList());
        }

        public IDevice GetSelectedDevice(CM_Resource resource)
        {
            ArrayList devices = GetSelectedDevices(resource);
            // Returns the first selected device of the resource, or null when nothing is selected.
            return devices.Count > 0 ? (IDevice)devices[0] : null;
        }

        public void SaveSettings()
        {
            foreach (IFormsResourceView view in m_views.Values)
            {
                view.SaveSettings();
            }
        }

        public CM_Resource GetSelectedResource()
        {
            return m_selected;
        }

        public void InitResource(CM_Resource resource)
        {
            IFormsResourceView view = GetFormsIResourceView(resource);
            // An unknown resource is ignored and nothing is reloaded.
            if (view != null)
            {
                view.Reload();
            }
        }

        public IResourceView GetIResourceView(CM_Resource resource)
        {
            return GetFormsIResourceView(resource);
        }

        public IFormsResourceView GetFormsIResourceView()
        {
            return GetFormsIResourceView(m_selected);
        }

        public IFormsResourceView GetFormsIResourceView(CM_Resource resource)
        {
            IFormsResourceView view;
            return m_views.TryGetValue(resource, out view) ? view : null;
        }

        public IResourceView GetSelectedIResourceView()
        {
            return SelectedResourceView;
        }

        public LogicDynTabPage GetSelectedResourceTabPage()
        {
            return SelectedResourceView?.SelectedPage;
        }

        public void EnableResource(CM_Resource resources, bool enabled)
        {
            foreach (KeyValuePair<CM_Resource, TabPage> kvp in m_pages)
            {
                // The mask is tested bitwise, so a combined value enables or disables every page
                // whose key shares a bit with it.
                if ((resources & kvp.Key) != 0)
                {
                    kvp.Value.Enabled = enabled;
                }
            }
        }

        public void SetGuiControl(IFormsResourceView resourceView)
        {
            // PageNames has titles only for Devices, SystemDevices and Preferences. Any other
            // resource makes the indexer below throw KeyNotFoundException, after the view was
            // already stored here.
            m_views[resourceView.Resource] = resourceView;
            // Status messages from every view are passed on through onSendStatusMsg to this
            // control's own SendStatusMsg event.
            resourceView.sendStatusMsg += onSendStatusMsg;
            TabPage page = new TabPage(PageNames[resourceView.Resource]);
            // A view without a Forms control still gets a tab, but the tab stays empty.
            if (resourceView.FormsControl != null)
            {
                resourceView.FormsControl.Dock = DockStyle.Fill;
                page.Controls.Add(resourceView.FormsControl);
            }
            m_pages[resourceView.Resource] = page;
            m_tabs.TabPages.Add(page);
        }

        public void SetActiveView(CM_Resource resource, bool forceEvent = false)
        {
            IResourceView view = GetIResourceView(resource);
            // Returns early for an unknown resource, or when the resource is already selected and
            // its view is active, unless forceEvent is set. At startup m_selected is already
            // Devices but that view is not yet active, so SetActiveView(Devices) still goes
            // through.
            if (view == null || (resource == m_selected && view.ActiveView && !forceEvent))
            {
                return;
            }
            m_selected = resource;
            foreach (KeyValuePair<CM_Resource, IFormsResourceView> kvp in m_views)
            {
                // Leaves exactly one view active: the one for the requested resource.
                kvp.Value.ActiveView = kvp.Key == resource;
            }
            if (m_pages.TryGetValue(resource, out TabPage page) && m_tabs.SelectedTab != page)
            {
                m_tabs.SelectedTab = page;
            }
            // ShowConfigView also sets ActiveView on the configuration views, so the left side and
            // the right side agree.
            Action<IResourceView> showPages = v => m_config.ShowConfigView(v.Resource);
            if (ResourceIndexChanged == null)
            {
                showPages(view);
            }
            else
            {
                // With several subscribers, each one gets the same continuation. Every call to it
                // runs ShowConfigView again.
                ResourceIndexChanged(view, showPages);
            }
        }

        public void onSendStatusMsg(int index, string msg)
        {
            SendStatusMsg?.Invoke(index, msg);
        }

        /// <summary>Shuts the resource views down (main window closing).</summary>
        public void Shutdown()
        {
            // Calls Shutdown on every registered view. A view that was never added through
            // SetGuiControl is not reached.
            foreach (IFormsResourceView view in m_views.Values)
            {
                view.Shutdown();
            }
        }
    }
}
