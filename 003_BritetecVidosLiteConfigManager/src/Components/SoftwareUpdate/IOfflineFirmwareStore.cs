/*
 * Declares a disposable store that is told about firmware updates found for devices and about
 * packages once they are downloaded. GetMissingPackages takes devices and a dictionary of
 * available packages and returns a new dictionary keyed by string. DownloadedUpdatesCount gives
 * its count as a Task.
 */
using Mivotra.PackageRepository.Client.Generated.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
    public interface IOfflineFirmwareStore:IDisposable
    {
        Dictionary<string, PackageDetails> GetMissingPackages(IEnumerable<IDevice> devices, IDictionary<string , PackageDetails> available);
        Task<int> DownloadedUpdatesCount(IEnumerable<IDevice> devices);
        void FirmwareUpdateFound(IDevice device, Version Version, string PackageId);
        void PackageDownloaded(string PackageId, PackageDetails Details);
    }
}
