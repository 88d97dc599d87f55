/*
 * Tracks which devices, cameras and pools are selected in a database and loads the selected
 * devices' initial values before announcing the new selection. Select records each request under a
 * lock and drops it when it matches the last request; if the config view reports unsaved changes,
 * it saves them first and continues in DoSelect from the save callback. DoSelect makes the
 * requested targets current, clears the view and asks DeviceManager to load initial values;
 * InitialValuesReceivedTask then raises selectedTargetChanged and the static targetsChanges. Under
 * some conditions a failed single-device https load subscribes to that device's status, and a
 * recovered device is queued and reloaded by a two-second timer. Shutdown and Dispose remove the
 * global status subscription, the per-device handlers and the timer.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class ResourceView : IResourceView, IDisposable
    {
        public event SelectedTargetChangedEvent selectedTargetChanged;

        public event SendStatusMsgEvent sendStatusMsg;

        public event FreezeEvent freeze;

        public event Device.StatusChangedEvent deviceStatusChanged;

        public event SelectedTargetChangedEvent selectionStarted;

        /// <summary>
        /// Latest requested selection, which may not be current yet; DoSelect compares it with
        /// m_targets by reference to decide whether to reload.
        /// </summary>
        private IIoTarget m_lastRequestedTargets = new IoTarget();

        protected string m_currentDatabaseID = string.Empty;

        protected string m_lastRequestedDatabaseId = string.Empty;

        /// <summary>
        /// When set, the next DoSelect reloads even if nothing changed and uses
        /// LoadInitialValuesMode.Full instead of Resources_include_Ipv4Config; it is cleared as
        /// soon as that load starts.
        /// </summary>
        protected bool m_forceAllInitialValuesOnNextLoad;

        public IEnumerable<IDevice> Devices { get; protected set; }

        public virtual CM_Resource Resource => CM_Resource.All;

        public virtual IConfigView IConfigView => m_configView;

        protected IIoTarget m_targets = new IoTarget();

        protected IConfigView m_configView;
        /// <summary>
        /// Returned by ShutdownDone; while it is false, Dispose calls Shutdown before releasing its
        /// own resources.
        /// </summary>
        protected bool bnp;
        protected bool m_activeView;

        /// <summary>
        /// Devices whose status left Unreachable, waiting for the timer to reload them in one
        /// batch; every access locks the list itself.
        /// </summary>
        private List<IDevice> m_devicesToLoad = new List<IDevice>();
        /// <summary>
        /// Devices that got OnDeviceStatusChange attached, kept so Dispose can detach the handler
        /// after the selection has moved on.
        /// </summary>
        private List<IDevice> m_statusSubscribedDevices = new List<IDevice>();
        protected ProtocolManagerCollection m_protocolManagerCollection;
        private System.Timers.Timer m_initialValuesTimer;

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Static, so it fires for selections made in any ResourceView instance.
        /// </summary>
        public static event SelectedTargetChangedEvent targetsChanges;

        public virtual bool ActiveView
        {
            get
            {
                return m_activeView;
            }
            set
            {
                m_activeView = value;
                // The freeze argument is the inverse of the flag: activating the view unfreezes
                // it.
                SendFreezeEvent();
            }
        }

        protected virtual void SendFreezeEvent()
        {
            if (freeze != null)
            {
                freeze(!m_activeView);
            }
        }

        public virtual IIoTarget Targets
        {
            get
            {
                string empty = string.Empty;
                // Only the presence of a showForChildDevices attribute on the selected page
                // matters, not its value; when it is present and the targets have parents, the
                // parents are shown instead.
                if (m_targets.Parents != null && m_configView != null && m_configView.SelectedPage != null && m_configView.SelectedPage.ConfigXmlPage != null &&
                    m_configView.SelectedPage.ConfigXmlPage.Attributes.TryGetValue("showForChildDevices", out empty))
                {
                    return m_targets.Parents;
                }
                return m_targets;
            }
        }

        public virtual ISystemConfig CurrentISystemConfig => SystemConfigCollection.Get(m_currentDatabaseID);

        public virtual string CurrentDatabaseID => m_currentDatabaseID;

        public virtual bool ShutdownDone => bnp;

        public ProtocolManagerCollection ProtocolManagerCollection => m_protocolManagerCollection;

        public LogicDynTabPage SelectedPage
        {
            get
            {
                if (IConfigView == null || IConfigView.DynTabControl == null)
                {
                    return null;
                }
                return IConfigView.DynTabControl.SelectedPage;
            }
        }

        public virtual bool TreeUnplugged
        {
            set
            {
            }
        }

        public bool Protected
        {
            get
            {
                if (Targets != null && Targets.Devices != null)
                {
                    // True as soon as one selected device is Online; false when nothing is
                    // selected.
                    return Targets.Devices.Any((IDevice d) => d != null && d.Status == DeviceStatus.Online);
                }
                return false;
            }
        }

        public bool ForceAllInitialValuesOnNextLoad
        {
            get
            {
                return m_forceAllInitialValuesOnNextLoad;
            }
            set
            {
                m_forceAllInitialValuesOnNextLoad = value;
            }
        }

        public ResourceView()
        {
            m_protocolManagerCollection = new ProtocolManagerCollection(this);
            // The static event keeps this instance reachable until Shutdown unsubscribes it.
            DeviceManager.statusChanged += DeviceStatusChanged;
        }

        public virtual void Save(bool nopAfterSave = false)
        {
            if (m_configView != null)
            {
                m_configView.DynTabControl.SaveDeviceSettings(nopAfterSave);
            }
        }

        public virtual void Reload()
        {
            // Only sets the flag; the reload happens on the next DoSelect, for example one
            // triggered by Select with force.
            m_forceAllInitialValuesOnNextLoad = true;
        }

        public virtual void SaveSettings()
        {
        }

        public virtual void Shutdown()
        {
            if (m_targets != null)
            {
                m_targets.Dispose();
            }
            DeviceManager.statusChanged -= DeviceStatusChanged;
            // Clearing the database ID makes the next DoSelect see a change and reload.
            m_currentDatabaseID = "";
            if (m_protocolManagerCollection != null)
            {
                m_protocolManagerCollection.Shutdown();
            }
            // ProtocolManagerCollection returns null from here on.
            m_protocolManagerCollection = null;
        }

        public static string tr(string text)
        {
            return Translator.Translate("ResourceView", text);
        }

        protected virtual bool CheckChangedValues()
        {
            IConfigView iConfigView = IConfigView;
            if (iConfigView == null)
            {
                return false;
            }
            return iConfigView.CheckChangedValues();
        }

        protected void UpdateStatusBar(DBTreeListView treeListView)
        {
            int deviceCount = 0;
            int processedDevices = 0;
            lock (treeListView)
            {
                // Returns the total device node count and writes the count reported as visible
                // into processedDevices, for status slots 1 and 2.
                deviceCount = treeListView.GetNodesCount(null, (uint)SCTreeNodeType.Device, ref processedDevices);
            }
            SendStatusMessage(1, deviceCount.ToString() + " " + tr("device(s) total"));
            SendStatusMessage(2, processedDevices.ToString() + " " + tr("device(s) visible"));
            SendStatusMessage(
                3, ((Targets != null && Targets.Devices != null) ? Targets.Devices.Count().ToString() : "0") + " " + tr("device(s) selected"));
        }

        public void OnSelect(IIoTarget targets, string databaseID)
        {
            Select(targets, databaseID);
        }

        public void Select(IIoTarget targets, string databaseID, bool force = false)
        {
            lock (this)
            {
                // A repeated request is ignored unless forced: same database ID, same selection
                // mode, and element-wise equal camera, device and pool sequences. Clicking the
                // same selection twice therefore loads nothing. targets and its three collections
                // must not be null.
                if (!force && databaseID == m_lastRequestedDatabaseId && targets.SelectionMode == m_lastRequestedTargets.SelectionMode &&
                    targets.Cameras.SequenceEqual(m_lastRequestedTargets.Cameras) &&
                    targets.Devices.SequenceEqual(m_lastRequestedTargets.Devices) &&
                    targets.Pools.SequenceEqual(m_lastRequestedTargets.Pools))
                {
                    return;
                }
                // Stored under the lock so DoSelect, which may run later from the save callback,
                // uses the latest request rather than the one from this call.
                m_lastRequestedTargets = targets;
                m_lastRequestedDatabaseId = databaseID;
                if (force)
                {
                    m_forceAllInitialValuesOnNextLoad = true;
                }
            }
            CmLog.Log(LoggingCategory.DynLayout, "ResourceView.Select()");
            // Pending edits are saved first, with nopAfterSave set to true, and the selection
            // continues only once the save callback runs.
            if (CheckChangedValues() && m_configView != null)
            {
                m_configView.DynTabControl.SaveDeviceSettings(true, delegate
                {
                    DoSelect();
                });
            }
            else
            {
                DoSelect();
            }
        }

        protected virtual void DoSelect()
        {
            // Compares by reference, so a new IoTarget with the same content still counts as a
            // change; a forced call reloads even when the object is unchanged.
            if (m_forceAllInitialValuesOnNextLoad || (object)m_lastRequestedTargets != m_targets ||
                m_currentDatabaseID != m_lastRequestedDatabaseId || (object)m_lastRequestedTargets.Parents != m_targets.Parents)
            {
                if (m_configView != null)
                {
                    // Cleared before the swap so pages do not keep showing values of the previous
                    // devices.
                    m_configView.Clear();
                }
                lock (this)
                {
                    m_targets = m_lastRequestedTargets;
                    m_currentDatabaseID = m_lastRequestedDatabaseId;
                }
                // Uses Targets, which may be the parents; with no devices, for example only
                // cameras or pools, the selection completes without loading anything.
                if (Targets != null && Targets.Devices != null && Targets.Devices.Count() > 0)
                {
                    selectionStarted?.Invoke(Targets);
                    DeviceManager.LoadInitialValues(Targets.Devices.ToList(), m_forceAllInitialValuesOnNextLoad ? LoadInitialValuesMode.Full : LoadInitialValuesMode.Resources_include_Ipv4Config, InitialValuesReceivedTask);
                    // Cleared right after the request, so only this one load runs in Full mode.
                    m_forceAllInitialValuesOnNextLoad = false;
                }
                else
                {
                    OnSelectionCompleted();
                }
            }
        }

        protected virtual void InitialValuesReceivedTask(bool succeeded)
        {
            // Handles one case only: the load failed for exactly one https device that is now
            // Unreachable, and the application has at least one open form.
            if (!succeeded && Targets.Devices.Count() == 1 && Targets.Devices.FirstOrDefault().URL.Protocol == "https" &&
            Targets.Devices.FirstOrDefault().Status == DeviceStatus.Unreachable && Application.OpenForms.Count > 0)
            {
                // Check if there is no application.openform visible to show
                IntPtr foreGroundWindow = GetForegroundWindow();
                FormCollection OpenForms = Application.OpenForms;
                bool isFormActiveVisible = true;
                // Subscription happens only if none of the application's open forms is the
                // foreground window; one match clears the flag and skips it.
                for (int openForm = 0; openForm < OpenForms.Count; openForm++)
                {
                    if (OpenForms[openForm].Handle == foreGroundWindow)
                    {
                        isFormActiveVisible = false;
                        break;
                    }
                }
                if (isFormActiveVisible)
                {
                    // Each handler removes itself on its first call, so it watches only the next
                    // status change.
                    Targets.Devices.ForEach(d => d.statusChanged += OnDeviceStatusChange);
                    lock (m_statusSubscribedDevices)
                    {
                        m_statusSubscribedDevices.AddRange(Targets.Devices);
                    }
                }
            }
            // The selection completes whether or not the load succeeded.
            OnSelectionCompleted();
        }

        /// <summary>
        /// If device returned unreachable status on first load, set initial load to get status online when device
        /// URL is modified with correct protocol.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        private void OnDeviceStatusChange(IDevice device, DeviceStatus status)
        {
            device.statusChanged -= OnDeviceStatusChange; //remove delegate from device object
            // An Unreachable report still removes the handler, so later changes of that device are
            // no longer watched.
            if (status == DeviceStatus.Unreachable)
            {
                return;
            }
            lock (m_devicesToLoad)
            {
                // Duplicates are dropped, so a device that reports several times is loaded once
                // per batch.
                if (!m_devicesToLoad.Contains(device))
                {
                    m_devicesToLoad.Add(device);
                }
                // create and configure timer on need
                if (m_initialValuesTimer == null)
                {
                    m_initialValuesTimer = new System.Timers.Timer();
                    // The first elapse comes 2000 ms after creation; re-enabling a disabled timer
                    // starts a new 2000 ms wait, so changes arriving in that window share one
                    // load.
                    m_initialValuesTimer.Interval = 2000;
                    m_initialValuesTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
                    m_initialValuesTimer.Elapsed += OnInitialValuesTimer_Elapsed;
                    m_initialValuesTimer.Start();
                }
                // activate timer on need
                if (!m_initialValuesTimer.Enabled)
                {
                    m_initialValuesTimer.Enabled = true;
                }
            }
        }

        // When a detailed protocol is changed a delegate is attached to get initial values. As those delegates are
        // not implemented to be thread safe we need to use the SynchronizingObject of the DeviceManager to update
        // the initial values.
        private void OnInitialValuesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_devicesToLoad)
            {
                if (m_devicesToLoad.Count > 0)
                {
                    // The queue is copied before it is cleared, so the load gets its own list
                    // while new devices can be queued again.
                    IEnumerable<IDevice> devices = new List<IDevice>(m_devicesToLoad);
                    m_devicesToLoad.Clear();
                    m_initialValuesTimer.Enabled = false;
                    // The result returns to InitialValuesReceivedTask, which checks the current
                    // Targets and may subscribe again.
                    DeviceManager.LoadInitialValues(devices, m_forceAllInitialValuesOnNextLoad ? LoadInitialValuesMode.Full : LoadInitialValuesMode.Resources_include_Ipv4Config, InitialValuesReceivedTask);
                }
            }
        }

        protected virtual void OnSelectionCompleted()
        {
            SendTargetChanged();
        }

        public virtual void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            // Global handler: it forwards only events for devices in the current Targets, compared
            // by reference.
            if (Targets == null || Targets.Devices == null)
            {
                return;
            }
            bool isTarget = false;
            foreach (IDevice target in Targets.Devices)
            {
                if (device == target)
                {
                    isTarget = true;
                    break;
                }
            }
            if (isTarget && deviceStatusChanged != null)
            {
                Action method = delegate {
                    deviceStatusChanged(device, status);
                };
                // Raised on DeviceManager.SynchronizingObject's thread; asynchronously through
                // BeginInvoke when called from another thread, otherwise directly.
                if (DeviceManager.SynchronizingObject.InvokeRequired)
                {
                    DeviceManager.SynchronizingObject.BeginInvoke(method, null);
                }
                else
                {
                    method();
                }
            }
        }

        protected void SendStatusMessage(int index, string msg)
        {
            // Messages are dropped while the view is inactive.
            if (sendStatusMsg != null && m_activeView)
            {
                sendStatusMsg(index, msg);
            }
        }

        protected void SendTargetChanged()
        {
            // Sends m_targets rather than Targets, so subscribers get the actual selection even
            // when Targets returns the parents.
            selectedTargetChanged?.Invoke(m_targets);
            targetsChanges?.Invoke(m_targets);
        }

        #region IDisposable Support
        private bool m_disposedValue = false; // To detect redundant calls

        /// <summary>
        /// m_disposedValue makes a second call do nothing; afterwards the timer is gone and
        /// m_devicesToLoad is null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    if (!bnp)
                    {
                        Shutdown();
                    }

                        // remove on need previously added delegates to avoid multiple context calls.
                        if (m_targets != null && m_targets.Devices != null)
                    {
                        // Handlers attached in InitialValuesReceivedTask are removed from the
                        // current devices and from every tracked device.
                        m_targets.Devices.ForEach(d => d.statusChanged -= OnDeviceStatusChange);
                    }
                    lock (m_statusSubscribedDevices)
                    {
                        m_statusSubscribedDevices.ForEach(d => d.statusChanged -= OnDeviceStatusChange);
                        m_statusSubscribedDevices.Clear();
                    }
                        // dispose on need created timer  
                        if (m_initialValuesTimer != null)
                    {
                        m_initialValuesTimer.Elapsed -= OnInitialValuesTimer_Elapsed;
                        m_initialValuesTimer.Stop();
                        m_initialValuesTimer.Dispose();
                        m_initialValuesTimer = null;
                    }
                    // remove remaining devices
                    m_devicesToLoad?.Clear();
                    m_devicesToLoad = null;
                }
                m_disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
