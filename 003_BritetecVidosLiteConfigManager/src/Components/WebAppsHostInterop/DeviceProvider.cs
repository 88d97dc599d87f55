/*
 * Connects the program's device manager and resource views to a device-provider interface. Native
 * devices become device models arranged in a group tree, and events are raised when a device's
 * state, the selected device list or the main view changes. The constructor subscribes to static
 * device-manager events and to each view's selection event, and Dispose removes those
 * subscriptions. Device-manager events go through FireStateChanged, which compares the computed
 * state with a per-GUID cache and raises an event only on a change. GetDeviceTreeAsync and the
 * selection handler each build a new root group and fill it through AddDeviceToGroup, which also
 * pulls in connected linked sub-devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using System.Collections.Concurrent;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using IDevice = Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice;
using Microsoft.Extensions.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;

internal class DeviceProvider : IDeviceProvider, IDisposable
{
    /// <summary>
    /// Holds the last state sent for each device GUID, so a notification whose computed state did
    /// not change is dropped. Entries are written only by FireStateChanged and never removed, so a
    /// device keeps its last state for the provider's lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DeviceState> m_lastStates = [];
    /// <summary>
    /// Views keyed by resource, filled once in the constructor, with Preferences and null views
    /// left out. The first entry whose ActiveView is set decides IsDatabaseReadOnly, ConfigType,
    /// SupportsNetworkScan and which system config GetDeviceTreeAsync reads.
    /// </summary>
    private readonly Dictionary<CM_Resource, IResourceView> m_resourceViews = [];
    private readonly ILogger? m_logger;

    public event EventHandler<DeviceStateChangedEventArgs>? OnDeviceStateChanged;
    public event EventHandler<DeviceListChangedEventArgs>? OnDeviceListChanged;
    public event EventHandler? OnViewChanged;

    /// <summary>
    /// Subscribes to device-manager events before the views are registered, so a device event can
    /// reach the handlers during construction. The logger is optional, and every log call is
    /// null-conditional. The resourceView array itself is enumerated directly. Two views with the
    /// same Resource make Dictionary.Add throw.
    /// </summary>
    public DeviceProvider(ILoggerProvider loggerProvider, params IResourceView[] resourceView)
    {
        DeviceManager.devicePropertyChanged += DeviceManager_devicePropertyChanged;
        DeviceManager.deviceIsOnline += DeviceManager_deviceIsOnline;
        DeviceManager.statusChanged += DeviceManager_statusChanged;
        m_logger = loggerProvider?.CreateLogger(typeof(DeviceProvider).FullName!);
        m_logger?.LogInformation("Initializing DeviceProvider with {Count} resource views", resourceView?.Length ?? 0);
        foreach (var view in resourceView!.Where(v => v is not null && v.Resource != CM_Resource.Preferences))
        {
            m_logger?.LogDebug("Adding resource view for {Resource}", view.Resource);
            view.selectedTargetChanged += OnSelectionStarted;
            m_resourceViews.Add(view.Resource, view);
        }
        // Main-view changes on the global state are forwarded as OnViewChanged.
        GlobalState.Instance.MainViewResource.ResourceIndexChanged += OnMainViewResourceChanged;
        m_logger?.LogInformation("DeviceProvider initialized successfully with {Count} registered views", m_resourceViews.Count);
    }

    #region Event Handlers for BRITETEC core
    /// <summary>
    /// All three device-manager handlers ignore the event details and recompute the whole state. A
    /// status change, coming online and any property change are therefore handled alike.
    /// </summary>
    private void DeviceManager_statusChanged(IDevice device, DeviceStatus status)
    {
        FireStateChanged(device);
    }

    private void DeviceManager_deviceIsOnline(IDevice device)
    {
        FireStateChanged(device);
    }

    private void DeviceManager_devicePropertyChanged(IDevice device, DBProperty property)
    {
        FireStateChanged(device);
    }
    #endregion

    #region Event Handlers for IDeviceProvider

    /// <summary>
    /// Recomputes the device's state and passes it to the overload below. If the device's GUID
    /// property does not parse, the GUID from GetGuid is used instead, and a device yielding
    /// Guid.Empty is dropped without a cache entry or event. When the property does parse, the
    /// cache is checked under that GUID, and the overload then checks again under GetGuid.
    /// </summary>
    private void FireStateChanged(IDevice device)
    {
        var state = GetDeviceState(device);
        if (!Guid.TryParse(((IDeviceIdentifiers)device).GUID, out var deviceGuid))
        {
            //If there is no GUID, i.e. device property is undefined, use the native BRITETEC method to retrieve a GUID.
            deviceGuid = device.GetGuid();
            if (deviceGuid == Guid.Empty)
                return;
            FireStateChanged(device, state);
            return;
        }
        if (m_lastStates.TryGetValue(deviceGuid, out var previous) && previous == state)
        {
            //No state change. Don't fire an event.
            return;
        }
        FireStateChanged(device, state);
    }

    /// <summary>
    /// Stores the new state before raising the event, so a handler that causes another notification
    /// for the same device already sees the updated cache. Example: successive states Online,
    /// Online, Authenticated produce two events, for the first and the third. The first state ever
    /// seen for a device always fires.
    /// </summary>
    private void FireStateChanged(IDevice device, DeviceState state)
    {
        var deviceGuid = device.GetGuid();
        if (m_lastStates.TryGetValue(deviceGuid, out var previous) && previous == state)
        {
            //No state change. Don't fire an event.
            return;
        }
        //Update the last state cache
        m_lastStates[deviceGuid] = state;
        m_logger?.LogInformation("Device state changed for {DeviceName} (ID: {DeviceId}) to {State}", device.Name, deviceGuid, state);
        OnDeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(deviceGuid, state));
    }

    /// <summary>
    /// Maps a native device to the provider's state, and anything not covered stays Unknown. The
    /// status switch sets a base value, then later checks override it in order. An error, or a
    /// required and verified encrypted connection to an untrusted device, forces ConnectionError. A
    /// firmware update in progress forces Busy, which wins over all the others.
    /// </summary>
    internal static DeviceState GetDeviceState(IDevice device)
    {
        DeviceState state = DeviceState.Unknown;
        if (device is null)
            return state;
        // isValidDevice can only be true for non-CBS devices. The guard below therefore lets CBS
        // devices through, and other devices only as an RcppDevice with a non-null m_rcpClient.
        var isValidDevice = !device.IsCBSDevice && device is RcppDevice { m_rcpClient: { } };
        if (!device.IsCBSDevice && !isValidDevice)
            return state;
        switch (device.Status)
        {
            case DeviceStatus.Unreachable:
                // Unreachable is split by ZombieTTL: 2 gives ConnectionError, and 3 or more gives
                // Offline. Statuses not listed in the switch leave Unknown.
                state = device.ZombieTTL < 3 ? DeviceState.ConnectionError : DeviceState.Offline;
                break;

            case DeviceStatus.Online:
                state = DeviceState.Online;
                break;

            case DeviceStatus.Authenticated:
                state = DeviceState.Authenticated;
                break;
        }

        if (device.HasError)
        {
            state = DeviceState.ConnectionError;
        }

        // Applies only when encryption is Required and CertificateVerificationLevel is not 0. A
        // device whose TrustLevel is then NotTrusted or NoCertificate reports ConnectionError even
        // while Online.
        if (CMSecurity.EncryptConnection == CMSecurity.EncryptionEn.Required && CMSecurity.CertificateVerificationLevel != 0 && (device.TrustLevel == CMSecurity.TrustLevel.NotTrusted || device.TrustLevel == CMSecurity.TrustLevel.NoCertificate))
        {
            state = DeviceState.ConnectionError;
        }

        // Matches only when FirmwareUpdate is non-null and its State lies strictly between None
        // and Available in enum order. A null FirmwareUpdate leaves the state unchanged.
        if (device.FirmwareUpdate is { State: > FirmwareUpdateState.None and < FirmwareUpdateState.Available })
        {
            state = DeviceState.Busy;
        }

        return state;
    }

    /// <summary>
    /// Subscribers of OnViewChanged are notified before the caller's continuation runs with the new
    /// view. A null continuation is skipped.
    /// </summary>
    private void OnMainViewResourceChanged(IResourceView resourceView, Action<IResourceView> continueAction)
    {
        m_logger?.LogInformation("Main view resource changed to {Resource}", resourceView?.Resource);
        OnViewChanged?.Invoke(this, EventArgs.Empty);
        continueAction?.Invoke(resourceView);
        m_logger?.LogDebug("View changed event invoked and continue action executed");
    }

    /// <summary>
    /// Builds a new unnamed root with Guid.Empty from the selected targets and sends it as the new
    /// device list. Nothing here adds subgroups, so the devices and their linked sub-devices sit
    /// flat in the root and the logged group count is 0.
    /// </summary>
    private void OnSelectionStarted(IIoTarget targets)
    {
        var deviceCount = targets?.Devices?.Count() ?? 0;
        m_logger?.LogInformation("Selection started with {DeviceCount} devices", deviceCount);
        Group rootGroup = new(null, Guid.Empty, string.Empty);
        foreach (var device in targets!.Devices)
        {
            m_logger?.LogDebug("Processing device {DeviceName} ({MacAddress})", device.Name, device.MacAddress);
            AddDeviceToGroup(device, rootGroup);
        }
        m_logger?.LogInformation("Device list changed notification sent with {DeviceCount} devices in {GroupCount} groups",
            rootGroup.Devices.Count, rootGroup.Groups.Count);
        OnDeviceListChanged?.Invoke(this, new DeviceListChangedEventArgs(rootGroup));
    }
    #endregion

    #region IDeviceProvider implementation

    /// <summary>
    /// With no active view, or an active view without a loaded system config, the database counts
    /// as read-only.
    /// </summary>
    public bool IsDatabaseReadOnly
    {
        get
        {
            var activeResourceView = m_resourceViews.FirstOrDefault(v => v.Value.ActiveView);
            if (activeResourceView.Value is null)
                return true;
            if (activeResourceView.Value.CurrentISystemConfig == null)
                return true;
            return activeResourceView.Value.CurrentISystemConfig.ReadOnly;
        }
    }

    public DeviceProviderType ConfigType
    {
        get
        {
            // FirstOrDefault on a dictionary yields a default pair with a null Value when no view
            // is active. That case and the Devices view report NetworkScan, and any other active
            // view reports Database.
            var activeResourceView = m_resourceViews.FirstOrDefault(v => v.Value.ActiveView);
            if (activeResourceView.Key == CM_Resource.Devices || activeResourceView.Value is null)
                return DeviceProviderType.NetworkScan;
            return DeviceProviderType.Database;
        }
    }

    public bool SupportsNetworkScan
    {
        get
        {
            // Network scanning is offered for any active view whose config is not a
            // SystemConfigCBS, including one whose config is null.
            var activeResourceView = m_resourceViews.FirstOrDefault(v => v.Value.ActiveView);
            if (activeResourceView.Value is null)
                return false;
            if (activeResourceView.Value.CurrentISystemConfig is SystemConfigCBS)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Wraps the native device in a Device model tagged with the group's Id and appends it. Cameras
    /// are created first when the camera list is empty, so VideoLines has entries. For a host with
    /// connected linked devices, each non-null sub-device is added to the same group by recursion
    /// unless the tree already holds its GUID. The device passed in is added without a duplicate
    /// check.
    /// </summary>
    private void AddDeviceToGroup(IDevice dev, Group group)
    {
        if (dev.Camera.Count == 0)
        {
            m_logger?.LogDebug("Creating cameras for device {DeviceName}", dev.Name);
            dev.CreateCameras();
        }
        m_logger?.LogDebug("Adding device {DeviceName} to group {GroupName} (GroupId: {GroupId})", dev.Name, group.Name, group.Id);
        Device item = new(dev, group.Id);
        group.Devices.Add(item);
        if (dev.SupportLinkedDevice && dev.LinkedDeviceConnected)
        {
            m_logger?.LogDebug("Device {DeviceName} supports linked devices; processing {SubDeviceCount} sub-devices",
                dev.Name, dev.SubDevices.Count());
            foreach (var subDev in dev.SubDevices)
            {
                var subDevice = subDev.Value;
                if (subDevice is null)
                    continue;
                var linkedDeviceGuid = subDevice.GetGuid();
                // The search starts at Root, so it covers the whole tree. Because the host was
                // added just above, a sub-device that links back to its host is skipped instead of
                // recursing without end.
                if (group.Root is not null && !group.Root.ContainsDevice(linkedDeviceGuid))
                {
                    m_logger?.LogDebug("Adding linked sub-device {SubDeviceName} ({LinkedDeviceGuid}) to group {GroupName}", subDevice.Name, linkedDeviceGuid, group.Name);
                    AddDeviceToGroup(subDevice, group);
                }
                else
                {
                    m_logger?.LogDebug("Skipping linked sub-device {SubDeviceName} ({LinkedDeviceGuid}); already present in group {GroupName}", subDevice.Name, linkedDeviceGuid, group.Name);
                }
            }
        }
    }

    /// <summary>
    /// Fills one new root in two passes. The first pass takes the active view's system config with
    /// its group hierarchy. The second adds every device-manager device whose GUID is not yet in
    /// the tree, directly under the root. Nothing is awaited, so the returned task is already
    /// complete.
    /// </summary>
    public async Task<IGroup> GetDeviceTreeAsync()
    {
        m_logger?.LogInformation("Retrieving current device view from {ResourceViewCount} resource views", m_resourceViews.Count);
        var rootGroup = new Group(null, Guid.Empty, string.Empty);
        var activeView = m_resourceViews.Values.FirstOrDefault(v => v.ActiveView);
        if (activeView?.CurrentISystemConfig is not null)
        {
            m_logger?.LogInformation("Converting tree nodes from active resource view {Resource}", activeView.Resource);
            FillResults(rootGroup, activeView.CurrentISystemConfig);
        }
        // the devices the program holds (given on the command line, found by a scan, added), whichever tab is shown
        FillResults(rootGroup, DeviceManager.Devices.Where(d => !rootGroup.ContainsDevice(d.GetGuid())));
        m_logger?.LogInformation("Current device view retrieved with {DeviceCount} devices in {GroupCount} groups",
            rootGroup.Devices.Count, rootGroup.Groups.Count);
        return rootGroup;
    }

    /// <summary>
    /// Adds each device to the given group, without duplicate filtering of its own.
    /// </summary>
    private void FillResults(Group group, IEnumerable<IDevice> devices)
    {
        foreach (var dev in devices)
        {
            m_logger?.LogDebug("Processing device node {DeviceName} with {CameraCount} cameras", dev.Name, dev.Camera.Count);
            AddDeviceToGroup(dev, group);
        }
    }

    /// <summary>
    /// Recursively mirrors one config group and its children under parent, recording each group
    /// both by its tree GUID and by the config's raw ID string. An ID that does not parse as an RFC
    /// 4122 GUID is replaced by a GUID derived from the group's name path; for group B under A,
    /// that path is Path.Combine("A", "B"). A repeated ID or GUID makes Dictionary.Add throw, and
    /// so does a null ID in the string map.
    /// </summary>
    private void CreateGroup(string parentPath, Group parent, SCDeviceGroup? scGroup, Dictionary<Guid, Group> groupsGuidMap, Dictionary<string, Group> nativeGroupsMap)
    {
        if (scGroup is null)
            return;

        var groupPath = System.IO.Path.Combine(parentPath, scGroup.Name);
        if (!Guid.TryParse(scGroup.ID, out var groupGuid) || !groupGuid.IsRfc4122Conform())
        {
            //If the ID is not a valid GUID, or does not comply with RFC 4122, generate a new GUID based on the group path.
            groupGuid = groupPath.GuidFromStringHash();
        }
        Group group = new(parent, groupGuid, scGroup.Name);
        parent.Groups.Add(group);
        groupsGuidMap.Add(groupGuid, group);
        nativeGroupsMap.Add(scGroup.ID, group);
        m_logger?.LogDebug("Created group {GroupName} with GUID {GroupGuid} at path {GroupPath}", group.Name, group.Id, groupPath);

        if (scGroup.ChildGroups is not null)
        {
            foreach (var childGroup in scGroup.ChildGroups)
            {
                CreateGroup(groupPath, group, childGroup, groupsGuidMap, nativeGroupsMap);
            }
        }
    }

    /// <summary>
    /// Reads the config under its read lock, waiting up to 2000 milliseconds. If the lock is not
    /// obtained, the method returns at once and the tree gets only the device-manager pass. Groups
    /// are built before devices, so every device can look up its target group in the maps.
    /// </summary>
    private void FillResults(Group group, Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig)
    {
        if (!systemConfig.SafetyLock.TryEnterReadLock(2000))
            return;
        // The maps are local to one build, so a lookup never finds a group from an earlier tree.
        Dictionary<Guid, Group> groupsGuidMap = [];
        Dictionary<string, Group> nativeGroupsMap = [];
        try
        {
            foreach (var scDevGrp in systemConfig.SCDeviceGroupCollection?.Elements ?? [])
            {
                CreateGroup(string.Empty, group, scDevGrp, groupsGuidMap, nativeGroupsMap);
            }
            foreach (var dev in systemConfig.SCDeviceCollection.Elements)
            {
                m_logger?.LogDebug("Processing device {DeviceName} with {CameraCount} cameras in system config", dev.Name, dev.CameraCount);
                IDevice? superClass = null;
                // Matches the config entry to a live device-manager device: by URL ID alone when
                // no MAC is stored, otherwise by URL ID and MAC. With no match, a device object is
                // created from the config entry, so config devices the manager does not hold still
                // appear.
                if (string.IsNullOrEmpty(dev.MAC))
                {
                    superClass = DeviceManager.GetDeviceByUrlID(dev.URL.ID);
                }
                else
                {
                    superClass = DeviceManager.GetDeviceByUrlIDAndMacAddress(dev.URL.ID, dev.MAC);
                }
                if (superClass is null)
                {
                    m_logger?.LogWarning("Could not find native device for {DeviceName} with URL ID {UrlId} and MAC {MacAddress}", dev.Name, dev.URL.ID, dev.MAC);
                    superClass = Britetec.VidosLite.ConfigManager.Resources.Devices.Device.Create(dev, null);
                }
                Group? targetGroup = null;
                // The entry's Group text is tried first as a GUID among the tree GUIDs, then as a
                // raw config ID. It resolves both for groups keeping their own GUID and for groups
                // whose GUID was derived from the path.
                if (Guid.TryParse(dev.Group, out var groupGuid) && groupsGuidMap.TryGetValue(groupGuid, out var groupFromGuid))
                {
                    targetGroup = groupFromGuid;
                }
                if (targetGroup is null && nativeGroupsMap.TryGetValue(dev.Group, out var groupFromId))
                {
                    targetGroup = groupFromId;
                }
                if (targetGroup is null)
                {
                    //If the target group cannot be found, place the device in the root group.
                    targetGroup = group;
                    // An empty Group means the root, so only a non-empty reference that fails to
                    // resolve is logged.
                    if (!string.IsNullOrEmpty(dev.Group))
                    {
                        m_logger?.LogWarning("Could not find target group for device {DeviceName} with Group ID {GroupId}, adding to root group", dev.Name, dev.Group);
                    }
                }
                AddDeviceToGroup(superClass, targetGroup);
            }
        }
        finally
        {
            // Released in finally, so an exception while reading the config does not leave the
            // read lock held.
            systemConfig.SafetyLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Collects the devices of a group and all its subgroups depth first, skipping those already in
    /// the list. Contains uses Device.Equals, which includes GroupId, so one device placed in two
    /// groups appears twice.
    /// </summary>
    private void GetDevicesOfGroup(IGroup group, List<IDeviceModel> devices)
    {
        foreach (var device in group.Devices)
        {
            if (!devices.Contains(device))
                devices.Add(device);
        }
        foreach (var subGroup in group.Groups)
        {
            GetDevicesOfGroup(subGroup, devices);
        }
    }
    #endregion

    /// <summary>
    /// Detaches from the static device-manager events, which would otherwise keep this instance
    /// reachable and receiving notifications, then detaches from each registered view's selection
    /// event.
    /// </summary>
    public void Dispose()
    {
        DeviceManager.devicePropertyChanged -= DeviceManager_devicePropertyChanged;
        DeviceManager.deviceIsOnline -= DeviceManager_deviceIsOnline;
        DeviceManager.statusChanged -= DeviceManager_statusChanged;
        m_logger?.LogInformation("Disposing DeviceProvider, unregistering {Count} resource views", m_resourceViews.Count);
        foreach (IResourceView resourceView in m_resourceViews.Values)
        {
            m_logger?.LogDebug("Unregistering event handler for resource {Resource}", resourceView.Resource);
            resourceView.selectedTargetChanged -= OnSelectionStarted;
        }
        m_logger?.LogInformation("DeviceProvider disposed successfully");
    }

    /// <summary>
    /// Model over one native device, fixed to a group at creation. State is computed once in the
    /// constructor, while the other properties read the native device on each access.
    /// </summary>
    private sealed class Device : IDeviceModel, IDeviceIdentifiers
    {
        private readonly IDevice m_device;

        #region Properties
        public DeviceState State { get; set; }

        public string Name => m_device.Name ?? string.Empty;

        public string MacAddress => m_device.MacAddress ?? string.Empty;

        public string CTN => m_device.CTN ?? string.Empty;

        public IEnumerable<Guid> LinkedDevices
        {
            get
            {
                // Null means linked devices are unsupported or not connected. An empty list means
                // connected but with no non-null sub-devices.
                if (!m_device.SupportLinkedDevice || !m_device.LinkedDeviceConnected)
                    return null!;
                var devices = new List<Guid>();
                foreach (var subDev in m_device.SubDevices)
                {
                    if (subDev.Value is not null)
                    {
                        devices.Add(subDev.Value.GetGuid());
                    }
                }
                return devices;
            }
        }

        public IEnumerable<VideoLine> VideoLines
        {
            get
            {
                var lines = new List<VideoLine>();
                foreach (var cam in m_device.Camera)
                {
                    // One entry per camera, taking its key and name, in the camera map's
                    // enumeration order.
                    lines.Add(new VideoLine(cam.Key, cam.Value.Name));
                }
                return lines;
            }
        }

        public Uri Uri => ((IDeviceBase)m_device).URL.Uri;

        public string GUID => ((IDeviceIdentifiers)m_device).GUID ?? string.Empty;

        public string ModelName => m_device.TypeInfo?.Name ?? string.Empty;

        public IDeviceInterop Interop => m_device;

        public bool InitialPasswordMode
        {
            get
            {
                var deviceInitialisation = m_device.InitialValuesState;
                // True only when initial values are partly or fully complete, forced-password mode
                // is reported and SWVersionInt reaches the family's threshold: 1024 for
                // storage-manager devices, 1584 for the rest. Example: at 1500, a storage-manager
                // device gives true and any other device gives false.
                if (!(deviceInitialisation == InitialValuesState.PartialComplete || deviceInitialisation == InitialValuesState.Complete) || !m_device.Capabilities.IsInForcePwdMode)
                    return false;
                if ((m_device.IsStorageManagerFamily && m_device.SWVersionInt >= 1024U) || m_device.SWVersionInt >= 1584U)
                    return true;
                return false;
            }
        }

        public INetworkScanIdentifiers NetworkScanIdentifiers
        {
            get
            {
                var identifiers = new NetworkScanIdentifiers();
                // Prefers the XML device details when present. Otherwise it falls back to
                // MacAddress and GUID, using Id when GUID does not parse, and sets the cluster ID
                // only for an RcppDevice. The Parse calls throw on text they cannot read.
                if (m_device.XmlDeviceDetails is not null)
                {
                    identifiers.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse(m_device.XmlDeviceDetails.PhysAddress).GetAddressBytes();
                    identifiers.Guid = Guid.Parse(GuidTools.FormatGUID(m_device.XmlDeviceDetails.DeviceGuid));
                    identifiers.ClusterID = (int)m_device.XmlDeviceDetails.ClusterId;
                }
                else
                {
                    identifiers.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse(MacAddress).GetAddressBytes();
                    identifiers.Guid = Guid.TryParse(GUID, out var guid) ? guid : Id;
                    if (m_device is RcppDevice rcppDevice)
                    {
                        identifiers.ClusterID = (int)rcppDevice.ClusterID;
                    }
                }
                return identifiers;
            }
        }
        #endregion

        /// <summary>
        /// Id comes from GetGuid, while the GUID property returns the device's own identifier
        /// string. The two can differ, for example when that string is empty.
        /// </summary>
        public Device(IDevice device, Guid groupID)
        {
            m_device = device;
            Id = device.GetGuid();
            GroupId = groupID;
            State = GetDeviceState(device);
        }

        #region IEquatable<IDeviceModel> Members
        public Guid Id { get; } = Guid.Empty;

        public Guid GroupId { get; } = Guid.Empty;

        /// <summary>
        /// Compares identity fields, current property values and the video line sequence. Several
        /// of these are read live, so two models equal now may differ later. GetHashCode uses only
        /// Id and GroupId, which never change, so equal models share a hash.
        /// </summary>
        public bool Equals(Device? other)
        {
            if (other is null) return false;
            return Id == other.Id && GroupId == other.GroupId && State == other.State
                && Name == other.Name && MacAddress == other.MacAddress && Uri == other.Uri && GUID == other.GUID && CTN == other.CTN
                && ModelName == other.ModelName && InitialPasswordMode == other.InitialPasswordMode && Equals(Interop, other.Interop)
                && VideoLines.SequenceEqual(other.VideoLines);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceProvider.Device);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ GroupId.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Node of the device tree. Parent links let Root reach the top, and ContainsDevice searches
    /// this node and everything below it. Together they let AddDeviceToGroup check the whole tree.
    /// </summary>
    private class Group : IGroup, IEquatable<IGroup>
    {
        #region Properties
        public virtual Guid Id { get; protected set; }

        public virtual string Name { get; protected set; }

        public virtual List<IGroup> Groups { get; } = [];

        public List<IDeviceModel> Devices { get; } = [];

        public Group Parent { get; private set; }

        /// <summary>
        /// Walks the parent links on every read, and a node without a parent is its own root.
        /// </summary>
        public Group Root
        {
            get
            {
                var root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root;
            }
        }

        public Group(Group parent, Guid id, string name)
        {
            this.Parent = parent;
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Structural comparison of Id, Name, and the subgroups and devices in list order. The same
        /// items in a different order make two groups unequal.
        /// </summary>
        public bool Equals(IGroup? other)
        {
            if (other is null) return false;
            return Id == other.Id && Name == other.Name && Groups.SequenceEqual(other.Groups) && Devices.SequenceEqual(other.Devices);
        }

        public bool ContainsDevice(Guid deviceId)
        {
            // Check devices in this group
            if (Devices.Any(d => d.Id == deviceId))
                return true;

            // Check subgroups recursively
            foreach (var subGroup in Groups)
            {
                // Only subgroups of this Group type are searched further.
                if (subGroup is Group g && g.ContainsDevice(deviceId))
                    return true;
            }

            return false;
        }
        #endregion
    }
}
