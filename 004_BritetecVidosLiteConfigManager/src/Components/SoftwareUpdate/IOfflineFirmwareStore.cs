/*
 * Local store of firmware packages. It is told when an update is found for a device and when a
 * package finishes downloading. It counts downloaded updates asynchronously and returns the
 * available packages that are still missing, keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivotra.PackageRepository.Client.Generated.Model;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate {
    public interface IOfflineFirmwareStore : IDisposable {
        System.Collections.Generic.Dictionary<string, PackageDetails> GetMissingPackages(IEnumerable<IDevice> devices, System.Collections.Generic.IDictionary<string, PackageDetails> available);
        Task<int> DownloadedUpdatesCount(IEnumerable<IDevice> devices);
        void FirmwareUpdateFound(IDevice device, Version Version, string PackageId);
        void PackageDownloaded(string PackageId, PackageDetails Details);
    }
}
