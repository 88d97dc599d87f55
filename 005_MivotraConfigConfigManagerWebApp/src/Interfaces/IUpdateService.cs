using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using System;
using System.Threading;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Interfaces
{
    /// <summary>
    /// The program's firmware update queue behind the software-update jobs; reports each device's progress by UpdateStateChanged.
    /// </summary>
    public interface IUpdateService
    {
        event EventHandler<UpdateStateChangedEventArgs> UpdateStateChanged;

        void AddUpdateRequest(string updateId, IDeviceModel device, SystemFingerprint fingerprint, string packageId, CancellationToken cancellationToken);
    }
}
