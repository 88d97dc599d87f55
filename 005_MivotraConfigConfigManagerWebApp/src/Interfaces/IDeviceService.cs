using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Interfaces
{
    /// <summary>
    /// The program's devices as the web host services see them (implemented by Services.DeviceService).
    /// </summary>
    public interface IDeviceService
    {
        event EventHandler<CameraStateEventArgs> OnCameraStateChanged;

        Task<List<Group>> Groups();

        Task<List<Camera>> Cameras();

        Task<IDeviceModel> GetDevice(Guid cameraId);

        Task<IDeviceModel> SearchDevice(Guid cameraId);

        Task<Camera> GetCameraModel(Guid cameraId);
    }
}
