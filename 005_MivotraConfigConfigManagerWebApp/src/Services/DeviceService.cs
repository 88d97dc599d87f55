/*
 * Keeps a dictionary from device id to device model, built by walking a device group tree that is
 * either the stored selected-cameras group or the provider's full tree, depending on the host's
 * selection mode. A one-slot semaphore guards the dictionary. Provider events clear it so the next
 * read rebuilds it. A device-list change also stores the new selected group. State-change events
 * update the cached model and raise OnCameraStateChanged with the converted camera. Lookups by id
 * rebuild once when the id is missing, while SearchDevice reads the full tree without reading or
 * storing the cache.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Converters;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Services
{

    public class DeviceService : IDeviceService, IDisposable
    {

        public event EventHandler<CameraStateEventArgs>? OnCameraStateChanged;

        public IHostBehavior HostBehavior { get; private set; }

        public IDeviceProvider DeviceProvider { get; private set; }

        /// <summary>
        /// Group delivered by the last OnDeviceListChanged event and used as the source in
        /// SelectedCameras mode; while it is null, Groups returns an empty list and DevicesDict
        /// builds an empty dictionary.
        /// </summary>
        private IGroup? m_selectedCameras;

        /// <summary>
        /// Null means the next DevicesDict call with useCache set rebuilds it; every provider event
        /// handler resets it to null.
        /// </summary>
        private Dictionary<Guid, IDeviceModel>? m_cache;

        /// <summary>
        /// Initial and maximum count of 1, so only one caller holds it at a time; SemaphoreSlim is
        /// not reentrant, so DevicesDict must never be called while it is held.
        /// </summary>
        private readonly SemaphoreSlim m_cacheLock = new(1, 1);

        private readonly ICameraModelConverter m_converter;

        /// <summary>
        /// Uses a new CameraModelConverter when no converter is supplied.
        /// </summary>
        public DeviceService(ILoggerProvider loggerProvider, IDeviceProvider deviceProvider, IHostBehavior hostBehavior)
            : this(loggerProvider, deviceProvider, hostBehavior, new CameraModelConverter())
        {
        }

        public DeviceService(ILoggerProvider loggerProvider, IDeviceProvider deviceProvider, IHostBehavior hostBehavior, ICameraModelConverter converter)
        {
            DeviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            HostBehavior = hostBehavior ?? throw new ArgumentNullException(nameof(hostBehavior));
            m_converter = converter ?? throw new ArgumentNullException(nameof(converter));

            // Dispose removes these same three handlers.
            deviceProvider.OnDeviceListChanged += OnDeviceListChanged;
            deviceProvider.OnViewChanged += OnViewChanged;
            deviceProvider.OnDeviceStateChanged += HandleDeviceStateChanged;
        }

        public void HandleDeviceStateChanged(object? sender, DeviceStateChangedEventArgs args)
        {
            // Starts the update and returns without waiting for it to finish.
            HandleCameraStateChangedAsync(args.Id, args.State);
        }

        private async Task HandleCameraStateChangedAsync(Guid guid, DeviceState state)
        {
            // A device the cache does not hold (added since the list was read, or no list read yet) is looked up in the list read again.
            if (m_cache == null || !m_cache.ContainsKey(guid))
            {
                m_cache = null;
                // Called before the lock is taken, because DevicesDict takes the same lock itself.
                await DevicesDict();
            }
            try
            {
                await m_cacheLock.WaitAsync();
                // Checked again because the rebuilt dictionary can still lack the id, for example
                // a device outside the selected group, and then no event is raised.
                if (m_cache != null && m_cache.TryGetValue(guid, out var device))
                {
                    // Changes the cached model itself, so later reads from the cache see the new
                    // state.
                    device.State = state;
                    var camera = m_converter.ToCamera(device);
                    if (camera != null)
                    {
                        OnCameraStateChanged?.Invoke(this, new CameraStateEventArgs(camera));
                    }
                }
            }
            finally
            {
                m_cacheLock.Release();
            }
        }

        /// <summary>
        /// With useCache false the cache is neither returned nor replaced; forceAll reads the full
        /// tree even in SelectedCameras mode. SearchDevice passes false and true, getting a fresh
        /// full-tree dictionary.
        /// </summary>
        private async Task<Dictionary<Guid, IDeviceModel>> DevicesDict(bool useCache = true, bool forceAll = false)
        {
            var devices = new Dictionary<Guid, IDeviceModel>();
            try
            {
                await m_cacheLock.WaitAsync();

                if (m_cache != null && useCache)
                {
                    // Returns the shared cached instance, not a copy, so all callers see the same
                    // dictionary.
                    return m_cache;
                }

                IGroup? cameraGroup = null;
                if (HostBehavior.SelectionMode == SelectionMode.SelectedCameras && !forceAll)
                {
                    //Is in Select Cameras mode
                    cameraGroup = m_selectedCameras;
                }
                else
                {
                    //Is in Select Layout mode
                    cameraGroup = await DeviceProvider.GetDeviceTreeAsync();
                }

                // A null group, such as no selection received yet, leaves the dictionary empty,
                // and with useCache that empty dictionary stays cached until the next event clears
                // it.
                if (cameraGroup != null)
                {
                    AddDevicesToDict(cameraGroup, devices);
                }

                if (useCache)
                {
                    m_cache = devices;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the provider, is wrapped; the finally block
                // still releases the lock.
                throw new InvalidOperationException("Failed to build device cache.", e);
            }
            finally
            {
                m_cacheLock.Release();
            }
            return devices;
        }

        /// <summary>
        /// Async void to match the event handler signature.
        /// </summary>
        private async void OnViewChanged(object? sender, EventArgs e)
        {
            try
            {
                await m_cacheLock.WaitAsync();
                m_cache = null;
            }
            finally
            {
                m_cacheLock.Release();
            }
        }

        private async void OnDeviceListChanged(object? sender, DeviceListChangedEventArgs args)
        {
            try
            {
                await m_cacheLock.WaitAsync();
                // The group and the cleared cache are set together under the lock, so the next
                // rebuild uses the new group.
                m_selectedCameras = args.Group;
                m_cache = null;
            }
            finally
            {
                m_cacheLock.Release();
            }
        }

        public async Task<List<Group>> Groups()
        {
            var groups = new List<Group>();
            switch (HostBehavior.SelectionMode)
            {
                case SelectionMode.AllCameras:
                    {
                        var group = await DeviceProvider.GetDeviceTreeAsync();
                        groups.Add(m_converter.ToGroup(group));
                        break;
                    }
                case SelectionMode.SelectedCameras:
                    {
                        if (m_selectedCameras != null)
                        {
                            groups.Add(m_converter.ToGroup(m_selectedCameras));
                        }
                        break;
                    }
            }
            return groups;
        }


        /// <summary>
        /// Adds a group's own devices and then recurses into each subgroup; an id seen twice keeps
        /// the model visited last.
        /// </summary>
        private void AddDevicesToDict(IGroup group, Dictionary<Guid, IDeviceModel> dict)
        {
            foreach (var device in group.Devices)
            {
                dict[device.Id] = device;
            }
            foreach (var subGroup in group.Groups)
            {
                AddDevicesToDict(subGroup, dict);
            }
        }

        // The list the view shows changes (network scan) without an event: a device the cache does not hold is looked
        // up in the list read again.
        private async Task<Dictionary<Guid, IDeviceModel>> ReadAgainIfMissing(Guid cameraId)
        {
            var dict = await DevicesDict();
            if (dict != null && !dict.ContainsKey(cameraId))
            {
                // Clearing the cache makes the second DevicesDict call read the list again instead
                // of returning the same dictionary.
                m_cache = null;
                dict = await DevicesDict();
            }
            return dict;
        }

        public async Task<List<Camera>> Cameras()
        {
            var dict = await DevicesDict();
            // Each call converts every cached device again and returns a new list.
            return dict?.Values.Select(c => m_converter.ToCamera(c)).ToList() ?? new List<Camera>();
        }

        public async Task<IDeviceModel?> GetDevice(Guid cameraId)
        {
            var dict = await ReadAgainIfMissing(cameraId);
            if (dict == null)
            {
                return null;
            }
            IDeviceModel? device = null;
            dict.TryGetValue(cameraId, out device);
            return device;
        }
        public async Task<IDeviceModel?> SearchDevice(Guid cameraId)
        {
            // Full tree without the cache, so devices outside the selected cameras are found and
            // the cache is left unchanged.
            var dict = await DevicesDict(false, true);
            if (dict == null)
            {
                return null;
            }
            IDeviceModel? device = null;
            dict.TryGetValue(cameraId, out device);
            return device;
        }

        /// <summary>
        /// Goes through ReadAgainIfMissing like GetDevice, and returns null when the id is absent
        /// after the second read.
        /// </summary>
        public async Task<Camera?> GetCameraModel(Guid cameraId)
        {
            var dict = await ReadAgainIfMissing(cameraId);
            if (dict == null)
            {
                return null;
            }
            IDeviceModel? device = null;
            Camera? camera = null;
            if (dict.TryGetValue(cameraId, out device))
            {
                camera = m_converter.ToCamera(device);
            }
            return camera;
        }

        public void Dispose()
        {
            DeviceProvider.OnDeviceListChanged -= OnDeviceListChanged;
            DeviceProvider.OnViewChanged -= OnViewChanged;
            DeviceProvider.OnDeviceStateChanged -= HandleDeviceStateChanged;
            // Also disposes the semaphore, so no method that waits on it may be called after
            // Dispose.
            m_cacheLock?.Dispose();
        }

    }

}
