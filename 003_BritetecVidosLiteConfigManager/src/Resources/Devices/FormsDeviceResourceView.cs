/*
 * Builds the device-resources panel: a WinForms user control that stacks an optional firmware
 * repository bar, a filter box and a device tree list, and registers a matching config view with
 * the main view. Filter text drives tree filtering. When the filter contains IP ranges, a
 * one-second timer starts a network scan shortly after the text stops changing. Scan results reach
 * NetworkScanDone and are applied on the tree's UI thread; while the view is inactive they are
 * dropped and the view is marked dirty, then rebuilt from SendFreezeEvent on activation. Column
 * widths and sort settings are read from app config in the constructor, and SaveSettings writes
 * the sort settings back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using Mivotra.PackageRepository.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Api;
using AnchorStyles = System.Windows.Forms.AnchorStyles;

using UserControl = System.Windows.Forms.UserControl;
using Mivotra.PackageRepository.Client.Generated;
using Mivotra.PackageRepository.Client.Generated.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.DownloadManager.Client.Generated;
using DevComponents.DotNetBar;
using GalvoBex = Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class FormsDeviceResourceView : DeviceResourceView, IFormsResourceView, IDisposable
    {
        /// <summary>
        /// Starts true, so the first activation rebuilds the tree from DeviceManager.Devices in
        /// SendFreezeEvent. It is set again whenever a scan finishes while the view is inactive.
        /// </summary>
        private bool m_dirty = true;
        /// <summary>
        /// Assigned in the constructor, so it holds the most recently constructed view.
        /// </summary>
        private static FormsDeviceResourceView m_instance;

        private NSTreeListView m_treeListView;
        private UserControl m_formsControl;
        private FirmwareRepositoryControl m_firmwareRepo;
        private SoftwareUpdateServiceUiWrapper m_softwareUpdate = null;

        private FilterControl m_filterControl;

        /// <summary>
        /// Deadline for a pending filter-triggered scan, where DateTime.MaxValue means none is
        /// pending. OnFilter sets it one second ahead, and OnScanTimer runs the scan once the
        /// deadline has passed.
        /// </summary>
        private DateTime m_scanTime = DateTime.MaxValue;
        /// <summary>
        /// Previous filter text, compared in OnFilter so that only a real change in the text can
        /// schedule a scan.
        /// </summary>
        private string m_lastText = string.Empty;
        /// <summary>
        /// Cleared when a network scan begins and set again once results are applied, so
        /// OnRefreshClick ignores requests while a scan is running.
        /// </summary>
        bool m_refreshEnabled = true;

        public FilterControl FilterControl { get { return m_filterControl; } }
        public UserControl FormsControl { get { return m_formsControl; } }
        public DBTreeListView Tree { get { return m_treeListView; } }
        public override bool TreeUnplugged
        {
            set
            {
                // The assigned value is ignored. Clearing is queued onto the tree's UI thread, and
                // the inner null check covers the tree being nulled by Shutdown before the queued
                // call runs.
                m_treeListView?.BeginInvoke((Action)(() =>
                {
                    m_treeListView?.ClearTree();
                }));
            }
        }

        /// <summary>
        /// Set when a device status changes while the view is inactive. SendFreezeEvent then
        /// reloads once on the next activation and clears the flag.
        /// </summary>
        bool m_auhenticationValidChanged;

        public override bool ActiveView
        {
            get
            {
                return m_activeView;
            }
            set
            {
                m_activeView = value;
                // The global flag is consumed here, so headers are rebuilt once per reported
                // column change rather than on every activation.
                if (Settings.Settings.NSTreeViewColumnChanged)
                {
                    Settings.Settings.NSTreeViewColumnChanged = false;
                    UpdateTreeHeaders();
                }
                m_deviceConfigView.ActiveView = value;

                // Called after the active state is stored, so the deferred rebuild and reload in
                // SendFreezeEvent see the new value.
                SendFreezeEvent();
            }
        }

        /// <summary>
        /// One-second timer that polls m_scanTime. It is created and started at the end of the
        /// constructor.
        /// </summary>
        Timer m_scanTimer;

        public IFormsConfigView FormsConfigView
        {
            get
            {
                return m_deviceConfigView as IFormsConfigView;
            }
        }

        /// <summary>
        /// Sets the host control's name, white background and a default 200x312 size. The
        /// constructor computes the widths and heights of its child controls from this size.
        /// </summary>
        private void InitializeComponent()
        {
            m_formsControl.SuspendLayout();
            m_formsControl.Name = "DeviceResourceView";
            m_formsControl.Size = new System.Drawing.Size(200, 312);
            m_formsControl.BackColor = Color.White;
            m_formsControl.ResumeLayout(false);
        }
        /// <summary>
        /// Hides the base tr and translates text in the "DeviceResourceView" context.
        /// </summary>
        public new static string tr(string text)
        {
            return Translator.Translate("DeviceResourceView", text);
        }

        public FormsDeviceResourceView()
        {
            // Column widths are stored as pipe-separated integers. For example, "120|abc|80" gives
            // [120, -1, 80], because entries that fail to parse become -1. An empty or missing
            // value leaves colWidths null.
            string s = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/DevicesColumnsWidth", string.Empty);
            string[] arr = s.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int[] colWidths = null;
            if (arr.Length > 0)
            {
                colWidths = new int[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    int width = 0;
                    if (int.TryParse(arr[i], out width))
                        colWidths[i] = width;
                    else
                        colWidths[i] = -1;
                }
            }
            m_treeListView = new NSTreeListView(this, colWidths);
            ((NSTreeListView)m_treeListView).selectionChanged += OnSelect;
            DeviceTreeContextMenu.Attach(m_treeListView);

            // The config view is stored in both base fields. FormsConfigView is an 'as' cast of
            // m_deviceConfigView, so the null check guards against views without a forms control.
            m_configView = m_deviceConfigView = new FormsDeviceConfigView(this);
            if (FormsConfigView.FormsControl != null)
            {
                FormsConfigView.FormsControl.Hide();
                FormsConfigView.FormsControl.Dock = DockStyle.Fill;
            }

            m_formsControl = new UserControl();
            InitializeComponent();
            // A 1x1 child control placed at Top -1, one pixel above the host's visible area.
            Control c = new Control();
            c.Width = 1;
            c.Height = 1;
            c.Top = -1;
            m_formsControl.Controls.Add(c);

            IPackageApi packageApi = null;
            IDownloadsApi downloadsApi = null;
            ILoggerProvider loggerProvider = null;
            IOfflineFirmwareStore offlineStore = null;


            // The repository bar and update wrapper exist only when a repository URI is
            // configured. GetRequiredService throws InvalidOperationException for an unregistered
            // service; that case is logged, construction continues, and m_softwareUpdate stays
            // null.
            if (Settings.Settings.PackageRepositoryUri != null)
            {
                try
                {
                    packageApi = GlobalState.Instance.ServiceProvider.GetRequiredService<IPackageApi>();
                    downloadsApi = GlobalState.Instance.ServiceProvider.GetRequiredService<IDownloadsApi>();

                    loggerProvider = GlobalState.Instance.ServiceProvider.GetRequiredService<ILoggerProvider>();
                    offlineStore = GlobalState.Instance.ServiceProvider.GetRequiredService<IOfflineFirmwareStore>();

                    m_firmwareRepo = new FirmwareRepositoryControl(offlineStore);
                    m_firmwareRepo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    m_firmwareRepo.Top = 0;
                    m_firmwareRepo.Height = GalvoBex.WinUtil.REM_3_0;
                    m_firmwareRepo.Width = m_formsControl.Width;
                    m_formsControl.Controls.Add(m_firmwareRepo);

                    m_softwareUpdate = new SoftwareUpdateServiceUiWrapper(m_firmwareRepo, this, packageApi, downloadsApi, offlineStore, loggerProvider);
                }
                catch (InvalidOperationException e)
                {
                    CmLog.Log(LoggingType.Error, e.Message);
                }
            }

            m_filterControl = new FilterControl(true, true, true);
            m_filterControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // The filter sits directly below the repository bar, or at the top when there is no
            // bar.
            m_filterControl.Location = new Point(0, m_firmwareRepo != null ? m_firmwareRepo.Bottom : 0);
            m_filterControl.Width = m_formsControl.Width;
            m_filterControl.ReflectionAutocompleteEnabled = true;
            m_filterControl.SizeChanged += OnFilterControlSizeChanged;
            m_formsControl.Controls.Add(m_filterControl);
            m_filterControl.FilterItemPath = "/config/ConfigManager/MainViewResource/DeviceResourceView";

            m_treeListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_treeListView.Name = "m_treeListView";
            m_treeListView.TabIndex = 0;
            m_treeListView.Location = new Point(0, m_filterControl.Bottom);
            // The tree fills the height left under the filter. The initial Filter call applies
            // empty filter text.
            m_treeListView.Size = new Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
            m_treeListView.Filter(m_filterControl, string.Empty, true, DBTreeListView.FilterEventSource.Ohter);
            m_filterControl.textChangedEvent += OnFilter;
            m_filterControl.selectAllRequested += OnSelectAllRequested;
            m_treeListView.treeFiltered += OnTreeFiltered;

            m_instance = this;

            GlobalState.Instance.MainViewConfig.AddConfigControl(FormsConfigView, CM_Resource.Devices);

            // The sort column defaults to 1. An order string other than "Ascending" or
            // "Descending" leaves the tree's own default direction. SaveSettings writes the enum's
            // ToString, which produces the same two names.
            m_treeListView.SortColumnIndex = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortColumn", 1);
            string s1 = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortOrder", "Ascending");
            if (s1 == "Ascending")
                m_treeListView.ColumnHeaderSortDirection = DevComponents.AdvTree.eSortDirection.Ascending;
            else if (s1 == "Descending")
                m_treeListView.ColumnHeaderSortDirection = DevComponents.AdvTree.eSortDirection.Descending;

            m_treeListView.treeFiltered += UpdateStatusBar;
            // Position and size are applied again after the sort setup, just before the tree is
            // added to the host.
            m_treeListView.Location = new Point(0, m_filterControl.Bottom);
            m_treeListView.Size = new Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
            m_formsControl.Controls.Add(m_treeListView);
            m_formsControl.CreateControl();

            m_filterControl.SetReflectionAutocompleteParent(m_formsControl);

            m_treeListView.MouseLeave += DBTreeListView_MouseLeave;

            m_scanTimer = new Timer(1000);
            m_scanTimer.Elapsed += OnScanTimer;
            // Routes Elapsed through the filter control, so OnScanTimer and the refresh it calls
            // run on the UI thread rather than a timer thread.
            m_scanTimer.SynchronizingObject = FilterControl;
            m_scanTimer.Start();
        }

        /// <summary>
        /// After each filter pass, the repository bar receives the devices that are still visible.
        /// </summary>
        private void OnTreeFiltered(int obj)
        {
            if (m_firmwareRepo != null)
            {
                m_firmwareRepo.Devices = VisibleDevices;
            }

        }

        IEnumerable<Resources.Devices.IDevice> VisibleDevices
        {
            get
            {
                // Gathers devices from the nodes returned by GetNodes and keeps only visible
                // nodes. A device reached through several nodes is added once, because of the
                // Contains check.
                var v = m_treeListView.GetNodes(null, 4);
                List<Resources.Devices.IDevice> list = new List<Resources.Devices.IDevice>();
                foreach (DBTreeListViewNode v1 in v)
                {
                    if (v1.Visible)
                    {
                        var dev = v1.DBSourceObject as Resources.Devices.IDevice;
                        if (dev != null && !list.Contains(dev))
                            list.Add(dev);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Keeps the tree directly under the filter, and resizes it to the remaining height,
        /// whenever the filter's size changes.
        /// </summary>
        private void OnFilterControlSizeChanged(object sender, EventArgs e)
        {
            if (m_treeListView == null || m_filterControl == null)
                return;
            m_treeListView.Location = new Point(0, m_filterControl.Bottom);
            m_treeListView.Size = new Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
        }

        private void OnScanTimer(object sender, ElapsedEventArgs e)
        {
            // The deadline is reset before the refresh call, so one filter change produces at most
            // one scan.
            if (m_scanTime <= DateTime.Now)
            {
                m_scanTime = DateTime.MaxValue;
                OnRefreshClick(sender, new EventArgs());
            }
        }

        void OnSelectAllRequested(object sender, EventArgs args)
        {
            m_treeListView?.SelectAllDevices(null);
        }

        /// <summary>
        /// The tree is always filtered first. A scan is only scheduled when the text differs from
        /// the previous text and the filter has parsed properties; any other case cancels a pending
        /// scan.
        /// </summary>
        private void OnFilter(FilterControl sender, string text, bool scroll, DBTreeListView.FilterEventSource eventSource)
        {
            m_treeListView.Filter(sender, text, scroll, eventSource);
            if (text.CompareTo(m_lastText) != 0 && sender.LastProperties != null)
            {
                if (sender.LastProperties.Any(x => x.IsIpRange))
                {
                    // A warning is shown when a range spans more than 256 addresses or ends before
                    // it starts. For example, start 10 and end 300 give a difference of 290, which
                    // triggers the warning. The scan is scheduled either way, and each further
                    // edit pushes it one second later.
                    bool bad = sender.LastProperties.Any(x => x.IsIpRange && ((x.IpRangeEND - x.IpRangeStart > 256) || (x.IpRangeEND < x.IpRangeStart)));
                    m_filterControl.SetWarningMessage( bad ? ControlStatus.Warning : ControlStatus.None, bad ? tr("IP Address outside of allowed scope.") : null);
                    m_scanTime = DateTime.Now.AddSeconds(1);
                }
                else
                {
                    m_scanTime = DateTime.MaxValue;
                }
            }
            else
                m_scanTime = DateTime.MaxValue;

            m_lastText = text;
        }

        /// <summary>
        /// When the mouse leaves a focused tree with no active edit control, focus moves to the
        /// active tab page, or to the host control if there is none.
        /// </summary>
        private void DBTreeListView_MouseLeave(object sender, EventArgs e)
        {
            if (m_treeListView == null)
                return;
            var ec = m_treeListView.ActiveEditControl?.Invoke();

            if (m_treeListView.Focused)
            {
                if (ec == null || ec.Control == null)
                {
                    if (FormsDynTabPage.ActivePage != null && FormsDynTabPage.ActivePage.TabPage != null)
                    {
                        FormsDynTabPage.ActivePage.TabPage.Focus();
                    }
                    else
                    {
                        m_formsControl.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies the current filter text without scrolling.
        /// </summary>
        public void Filter()
        {
            m_treeListView.Filter(m_filterControl, m_filterControl.Value, false, DBTreeListView.FilterEventSource.Ohter);
        }

        /// <summary>
        /// True places the tree at the top, covering the filter. False places it two pixels below
        /// the filter and adds the filter back if it was removed.
        /// </summary>
        public bool FilterOverTree
        {
            set
            {
                int top = value ? 0 : m_filterControl.Bottom + 2;
                m_treeListView.Location = new Point(0, top);
                m_treeListView.Height = m_formsControl.Height - top;
                if (!value && !m_formsControl.Controls.Contains(m_filterControl))
                {
                    m_formsControl.Controls.Add(m_filterControl);
                }
            }
        }

        public override void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            base.DeviceStatusChanged(device, status);
            // Only status changes seen while the view is inactive are remembered for a reload on
            // the next activation.
            if (!ActiveView)
                m_auhenticationValidChanged = true;
        }

        protected override void NetworkScanBegin()
        {
            // Refresh is disabled before the base starts the scan, so a refresh request during the
            // scan cannot start a second one.
            m_refreshEnabled = false;
            base.NetworkScanBegin();
        }

        protected override void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            // While the view is inactive, results are dropped and the dirty flag makes
            // SendFreezeEvent rebuild the tree later. Once Shutdown has set bnp, results are
            // ignored.
            if (!ActiveView)
            {
                m_dirty = true;
                return;
            }
            else if (this.bnp)
            {
                return;
            }
            m_refreshEnabled = true;

            // Read before the base call, so the first-initialisation state from before this scan
            // decides whether targets are announced.
            bool firstInit = !m_firstInitDone;
            base.NetworkScanDone(devices);
            Action u = () =>
            {
                m_treeListView.Update(devices);
                UpdateStatusBar();
                if (m_firmwareRepo != null)
                {
                    m_firmwareRepo.Devices = VisibleDevices;
                }
                if (firstInit)
                    SendTargetChanged();
            };
            // Tree update, status bar, repository bar and the first-time target notification all
            // run on the tree's UI thread through BeginInvoke.
            m_treeListView.BeginInvoke(u);
        }

        protected override void SendFreezeEvent()
        {
            base.SendFreezeEvent();
            // On activation with pending changes, the device list is rebuilt. It includes
            // non-iSCSI devices, and iSCSI devices that are their own controller and whose type is
            // in the ESeries family. Only devices with ZombieTTL from -1 up to, but not including,
            // MaxTTL are kept; with MaxTTL 3, values -1 to 2 qualify.
            if (m_activeView && m_dirty)
            {
                List<IDevice> dlist = new List<IDevice>();
                foreach (IDevice dev in DeviceManager.Devices)
                {
                    IscsiDevice iDev = dev as IscsiDevice;
                    if (iDev == null || (iDev.Controller == dev && TypeCollection.get(iDev.Type).TypeFamily == TypeFamily.ESeries))
                    {
                        if (dev.ZombieTTL >= -1 && dev.ZombieTTL < dev.MaxTTL)
                        {
                            dlist.Add(dev);
                        }
                    }
                }

                NetworkScanDone(dlist);
            }

            if (m_activeView)
            {
                if (m_auhenticationValidChanged)
                {
                    Reload();
                    m_auhenticationValidChanged = false;
                }
                UpdateStatusBar();
            }
        }

        /// <summary>
        /// Persists the sort column and direction under the same config paths the constructor
        /// reads. It then saves the filter's stored items.
        /// </summary>
        public override void SaveSettings()
        {
            base.SaveSettings();

            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortColumn", m_treeListView.SortColumnIndex.ToString());
            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortOrder", m_treeListView.ColumnHeaderSortDirection.ToString());

            if (m_filterControl != null)
            {
                m_filterControl.SaveFilterItems();
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();

            // The timer is detached and stopped before the tree and host are torn down, so no
            // queued refresh runs afterwards. Setting bnp last makes later NetworkScanDone calls
            // return early.
            m_scanTimer.Elapsed -= OnScanTimer;
            m_scanTimer.Stop();
            m_scanTimer.Dispose();
            m_softwareUpdate?.Dispose();
            m_softwareUpdate = null;

            if (m_treeListView != null)
                m_treeListView.Shutdown();
            m_treeListView = null;

            if (m_formsControl != null)
                m_formsControl.Dispose();
            m_formsControl = null;

            bnp = true;
        }

        /// <summary>
        /// Unhooks each handler the constructor attached to the tree and the filter control.
        /// </summary>
        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            m_treeListView.selectionChanged -= OnSelect;
            m_treeListView.treeFiltered -= UpdateStatusBar;
            m_treeListView.MouseLeave -= DBTreeListView_MouseLeave;
            m_filterControl.SizeChanged -= OnFilterControlSizeChanged;
            m_filterControl.textChangedEvent -= OnFilter;
            m_filterControl.selectAllRequested -= OnSelectAllRequested;
            m_treeListView.treeFiltered -= OnTreeFiltered;
        }

        /// <summary>
        /// The unused parameter lets this method serve as a treeFiltered handler.
        /// </summary>
        void UpdateStatusBar(int i = -1)
        {
            UpdateStatusBar(m_treeListView);
        }

        public void UpdateTreeHeaders()
        {
            if (m_treeListView != null)
                m_treeListView.UpdateColumHeaders();
        }

        public void ShowSettings(IDevice device)
        {
            // A null device is ignored. A single device is wrapped in a list and uses the same
            // tree selection path.
            if (device == null)
                return;
            List<IDevice> l = new List<IDevice>() { device };
            ShowSettings(l);
        }

        public void ShowSettings(IEnumerable<IDevice> devices)
        {
            m_treeListView.SelectTargets(new IoTarget(devices));
        }
        protected override void SetListSelectedDevices()
        {
            if (Targets != null)
            {
                // Targets is locked while its contents are replaced with the tree's current
                // selection in Unknown mode.
                lock (Targets)
                {
                    Targets.Set(m_treeListView.GetSelectedDevicesList(), null, TargetMode.Unknown);
                }
            }
        }

        public void OnRefreshClick(object sender, EventArgs e)
        {
            if (!m_refreshEnabled)
                return;
            // The scan runs as a task, not on the UI thread. Results come back through
            // NetworkScanDone.
            TaskFactory.Instance.Factory.StartNew(NetworkScanRcpPlusDevices.Scan);
        }

        protected override void OnSelectionCompleted()
        {
            base.OnSelectionCompleted();
            UpdateStatusBar();
        }

        public void ShowDeviceAllocationEditor()
        {
            // This view does not provide a device allocation editor, so any call throws.
            throw new NotSupportedException();
        }
    }
}
