using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.Extensions.Logging;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    public class DeviceService : IDeviceService, IDisposable
    {
        private readonly IDeviceProvider m_deviceProvider;
        private IGroup m_selectedCameras = null;
        private Dictionary<Guid, ICamera> m_cache = null;
        private readonly SemaphoreSlim m_cacheLock = new SemaphoreSlim(1, 1);
        public IHostBehavior HostBehavior { get; private set; }
        public IDeviceProvider DeviceProvider { get; private set; }

        public event Action<Camera> OnCameraStateChanged;

        public DeviceService(ILoggerProvider loggerProvider, IDeviceProvider deviceProvider, IHostBehavior hostBehavior)
        {
            DeviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            HostBehavior = hostBehavior ?? throw new ArgumentNullException(nameof(hostBehavior));

            deviceProvider.OnDeviceListChanged += this.OnDeviceListChanged;
            deviceProvider.OnViewChanged += this.OnViewChanged;
            deviceProvider.OnCameraStateChanged += HandleCameraStateChanged;
        }

        /// <summary>
        /// Handle camera state change event from device provider
        /// </summary>
        /// <param name="guid">The GUID of the camera whose state changed</param>
        /// <param name="state">The new camera state</param>
        public void HandleCameraStateChanged(Guid guid, CameraState state)
        {
            // Invoke the async method without awaiting (fire-and-forget is OK for event handlers)
            _ = HandleCameraStateChangedAsync(guid, state);
        }

        /// <summary>
        /// Async implementation of camera state change handling
        /// </summary>
        /// <param name="guid">The GUID of the camera whose state changed</param>
        /// <param name="state">The new camera state</param>
        private async Task HandleCameraStateChangedAsync(Guid guid, CameraState state)
        {
            try
            {
                await m_cacheLock.WaitAsync();

                // Update cache if we have it
                if (m_cache != null && m_cache.TryGetValue(guid, out ICamera camera))
                {
                    camera.State = state;

                    // Create updated camera model and notify subscribers
                    Camera cameraModel = CreateCameraModel(guid, camera);
                    if (cameraModel != null)
                    {
                        OnCameraStateChanged?.Invoke(cameraModel);
                    }
                }
            }
            finally
            {
                m_cacheLock.Release();
            }
        }

        /// <summary>
        /// Get a dictionary of all cameras indexed by their Guid. </summary>
        /// <returns>A dictionary mapping camera Guids to ICamera instances</returns>
        private async Task<Dictionary<Guid, ICamera>> CamerasDict(bool useCache = true, bool forceAll = false)
        {
            var cams = new Dictionary<Guid, ICamera>();

            try
            {
                await m_cacheLock.WaitAsync();

                if (m_cache != null && useCache)
                {
                    return m_cache;
                }

                IGroup selection = null;

                if (HostBehavior.SelectionMode == SelectionMode.Manual && !forceAll)
                {
                    selection = m_selectedCameras;
                }
                else
                {
                    selection = await DeviceProvider.GetDeviceTreeAsync();
                }

                if (selection is not null)
                {
                    AddCamerasToDict(selection, cams);
                }

                if (useCache)
                {
                    m_cache = cams;
                }

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Failed to build camera cache.", ex);
            }
            finally
            {
                m_cacheLock.Release();
            }

            return cams;
        }

        private Group Create(IGroup group) => new Group
        {
            Id = group.Id,
            Name = group.Name,
            Cameras = group.Cameras.Select(c => Create(c, group.Id)).ToList(),
            Groups = group.Groups.Select(g => Create(g)).ToList()
        };

        /// <summary>
        /// Create a Camera model from an ICamera
        /// </summary>
        /// <param name="camera">The camera to convert</param>
        /// <param name="groupId">The group ID the camera belongs to</param>
        /// <returns>A Camera model</returns>
        private Camera Create(ICamera camera, Guid groupId)
        {
            IDevice device = camera.Device;

            return new Camera
            {
                Id = camera.Id,
                GroupId = groupId,
                Name = camera.Name,
                VideoLine = camera.VideoLine,
                Ctn = device.CTN,
                Model = device.ModelName,
                Mac = device.MacAddress,
                IsReadOnly = false,
                IsSelected = camera.IsSelected,
                State = MapState(camera.State)
            };
        }

        private async void OnViewChanged()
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

        private async void OnDeviceListChanged(IGroup selection)
        {
            try
            {
                await m_cacheLock.WaitAsync();
                m_selectedCameras = selection;
                m_cache = null;
            }
            finally
            {
                m_cacheLock.Release();
            }
        }

        public async Task<List<Group>> Groups()
        {
            List<Group> groups = new List<Group>();

            switch (HostBehavior.SelectionMode)
            {
                case SelectionMode.Manual:
                    if (m_selectedCameras is not null)
                    {
                        groups.Add(Create(m_selectedCameras));
                    }

                    break;
                case SelectionMode.Automatic:
                    var root = await DeviceProvider.GetDeviceTreeAsync();
                    groups.Add(Create(root));

                    break;
            }
            return groups;
        }

        /// <summary>
        /// Recursively add all cameras from a group into the dictionary
        /// </summary>
        /// <param name="group">The group to process</param>
        /// <param name="dict">The dictionary to add cameras to</param>
        private void AddCamerasToDict(IGroup group, Dictionary<Guid, ICamera> dict)
        {
            foreach (var camera in group.Cameras)
            {
                dict[camera.Id] = camera;
            }

            foreach (var subGroup in group.Groups)
            {
                AddCamerasToDict(subGroup, dict);
            }
        }

        /// <summary>
        /// Get a list of all cameras in the cache
        /// </summary>
        /// <returns>A list of all cameras.</returns>
        /// <exception cref="InvalidOperationException">Failed to retrieve the device tree.</exception>
        public async Task<List<Camera>> Cameras()
        {
            var dict = await CamerasDict();
            return dict?.Values.Select(c => CreateCameraModel(c.Id, c)).ToList() ?? new List<Camera>();
        }

        /// <summary>
        /// Get a specific camera by its GUID
        /// </summary>
        /// <param name="cameraId">The GUID of the camera to retrieve</param>
        /// <returns>The camera or null if not found</returns>
        public async Task<ICamera> GetCamera(Guid cameraId)
        {
            var dict = await CamerasDict();
            if (dict == null) return null;

            ICamera camera = null;
            dict.TryGetValue(cameraId, out camera);
            return camera;
        }

        /// <summary>
        /// Get a specific camera by its GUID
        /// </summary>
        /// <param name="cameraId">The GUID of the camera to retrieve</param>
        /// <returns>The camera or null if not found</returns>
        public async Task<ICamera> SearchCamera(Guid cameraId)
        {
            var dict = await CamerasDict(false, forceAll: true);
            if (dict == null) return null;

            ICamera camera = null;
            dict.TryGetValue(cameraId, out camera);
            return camera;
        }

        /// <summary>
        /// Retrieves a Camera model from the cache by its GUID.
        /// </summary>
        /// <param name="cameraId">The GUID of the camera to retrieve.</param>
        /// <returns>The Camera model or null if not found.</returns>
        public async Task<Camera> GetCameraModel(Guid cameraId)
        {
            var dict = await CamerasDict();
            if (dict == null) return null;

            ICamera camera = null;
            Camera res = null;
            if (dict.TryGetValue(cameraId, out camera))
            {
                res = CreateCameraModel(cameraId, camera);
            }

            return res;
        }

        public void Dispose()
        {
            DeviceProvider.OnDeviceListChanged -= this.OnDeviceListChanged;
            DeviceProvider.OnViewChanged -= this.OnViewChanged;
            DeviceProvider.OnCameraStateChanged -= HandleCameraStateChanged;
            m_cacheLock?.Dispose();
        }

        /// <summary>
        /// Create a Camera model from an ICamera
        /// </summary>
        /// <param name="cameraId">The camera Guid identifier</param>
        /// <param name="camera">The ICamera instance</param>
        /// <returns>A Camera model</returns>
        private static Camera CreateCameraModel(Guid cameraId, ICamera camera)
        {
            IDevice device = camera.Device;
            return new Camera
            {
                Id = cameraId,
                GroupId = camera.GroupId,
                Name = camera.Name,
                VideoLine = camera.VideoLine,
                Ctn = device.CTN,
                Model = device.ModelName,
                Mac = device.MacAddress,
                IsReadOnly = false,
                IsSelected = true,
                State = MapState(camera.State)
            };
        }

        /// <summary>
        /// Map internal CameraState to openface-generated Camera.StateEnum
        /// </summary>
        /// <param name="cameraState">The internal camera state</param>
        /// <returns>The Camera StateEnum</returns>
        internal static Camera.StateEnum MapState(CameraState cameraState)
        {
            return cameraState switch
            {
                CameraState.Inactive => Camera.StateEnum.Inactive,
                CameraState.LowIllumination => Camera.StateEnum.LowIllumination,
                CameraState.WrongViewingDirection => Camera.StateEnum.WrongViewingDirection,
                CameraState.Ok => Camera.StateEnum.Ok,
                CameraState.Legacy => Camera.StateEnum.Legacy,
                CameraState.NotSupported => Camera.StateEnum.NotSupported,
                CameraState.Unknown => Camera.StateEnum.Unknown,
                _ => Camera.StateEnum.Inactive
            };
        }

        internal static CameraState MapStateReverse(Camera.StateEnum cameraState)
        {
            return cameraState switch
            {
                Camera.StateEnum.Inactive => CameraState.Inactive,
                Camera.StateEnum.LowIllumination => CameraState.LowIllumination,
                Camera.StateEnum.WrongViewingDirection => CameraState.WrongViewingDirection,
                Camera.StateEnum.Ok => CameraState.Ok,
                Camera.StateEnum.Legacy => CameraState.Legacy,
                Camera.StateEnum.NotSupported => CameraState.NotSupported,
                Camera.StateEnum.Unknown => CameraState.Unknown,
                _ => CameraState.Inactive
            };
        }
    }
}
