/*
 * Tracks which firmware package each device should get for each version, and which packages are
 * already downloaded, so callers can count ready updates and work out what still has to be
 * downloaded. FirmwareUpdateFound fills the per-device map. PackageDownloaded fills the downloaded
 * set, and so does the first successful DownloadedUpdatesCount call, which rebuilds entries from
 * completed file jobs reported by the downloads API. GetMissingPackages walks each device's
 * package ids, and recursively their dependencies, against a catalogue the caller supplies, and
 * skips ids already downloaded. Writes to the downloaded set go through a one-slot semaphore, but
 * GetMissingPackages reads it without taking the semaphore.
 */
namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Model;
using Mivotra.PackageRepository.Client.Generated.Model;
using Microsoft.Extensions.Logging;
using Resources.Devices;

internal class OfflineFirmwareStore : IOfflineFirmwareStore, IDisposable
{
    /// <summary>
    /// Downloaded packages, keyed by package id.
    /// </summary>
    private readonly ConcurrentDictionary<string, PackageDetails>
        m_downloadedPackageDetails =
            new ConcurrentDictionary<string, PackageDetails>();

    /// <summary>
    /// Per device, maps a firmware version to the package id that installs it; a stored inner
    /// dictionary is replaced, never mutated.
    /// </summary>
    private readonly ConcurrentDictionary<IDevice, Dictionary<Version, string>>
        m_updatePackagesPerDevice =
            new ConcurrentDictionary<IDevice,
                Dictionary<Version, string>>();

    private readonly IDownloadsApi m_api;
    private readonly ILogger m_logger;
    /// <summary>
    /// One-slot semaphore that serializes writes to m_downloadedPackageDetails and the one-time
    /// rebuild from download jobs.
    /// </summary>
    private readonly SemaphoreSlim m_downloadedPackageDetailsSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);

    /// <summary>
    /// Set only after a successful job listing, so a null or non-OK response makes the next
    /// DownloadedUpdatesCount call list the jobs again.
    /// </summary>
    private bool m_initialCheckDone;
    private bool m_disposedValue;

    public OfflineFirmwareStore(
        IDownloadsApi api, ILoggerProvider loggerProvider)
    {
        // The logger is named after the class's full type name, and a null logger from the
        // provider is rejected.
        m_logger = loggerProvider.CreateLogger(typeof(OfflineFirmwareStore).FullName!)
                   ?? throw new ArgumentNullException(nameof(loggerProvider));

        m_api = api ?? throw new ArgumentNullException(nameof(api));
    }

    /// <inheritdoc />
    public Dictionary<string, PackageDetails> GetMissingPackages(
        IEnumerable<IDevice> devices,
        IDictionary<string, PackageDetails> uniquePackages)
    {
        if (devices == null)
        {
            throw new ArgumentNullException(nameof(devices));
        }

        Dictionary<string, PackageDetails> missingPackages = new Dictionary<string, PackageDetails>();
        // Devices with no recorded update are skipped. A package id missing from uniquePackages is
        // dropped together with its dependencies. For example, device {2.0 → "fw-a"} where "fw-a"
        // depends on "lib-b", both in the catalogue and neither downloaded, yields {fw-a, lib-b}.
        foreach (IDevice device in devices)
        {
            if (!m_updatePackagesPerDevice.TryGetValue(
                    device, out Dictionary<Version, string>? packagesPerVersion))
            {
                continue;
            }

            foreach (KeyValuePair<Version, string> packages in packagesPerVersion)
            {
                // If the top package is already downloaded, its dependencies are not examined at
                // all.
                if (!m_downloadedPackageDetails.ContainsKey(packages.Value) &&
                    uniquePackages.TryGetValue(packages.Value, out PackageDetails? details))
                {
                    missingPackages[packages.Value] = details;
                    ResolveDependencies(missingPackages, details.Dependencies, uniquePackages);
                }
            }
        }

        return missingPackages;
    }

    private void ResolveDependencies(
        Dictionary<string, PackageDetails> missingPackages,
        IEnumerable<PackageSummary> dependencies,
        IDictionary<string, PackageDetails> uniquePackages)
    {
        // A null or empty dependency list ends this branch of the recursion.
        if (dependencies == null || dependencies.Count() == 0)
        {
            return;
        }

        foreach (PackageSummary dependency in dependencies)
        {
            PackageDetails? uniqueDetails;
            if (uniquePackages.TryGetValue(dependency.PackageId, out uniqueDetails))
            {
                // An already-downloaded dependency is not added, but it is still recursed into, so
                // its own missing dependencies are still collected.
                if (!m_downloadedPackageDetails.ContainsKey(dependency.PackageId))
                {
                    missingPackages[dependency.PackageId] = uniqueDetails;
                }

                ResolveDependencies(missingPackages, uniqueDetails.Dependencies, uniquePackages);
            }
        }
    }

    /// <inheritdoc />
    public async Task<int> DownloadedUpdatesCount(IEnumerable<IDevice> devices)
    {
        int downloaded = 0;
        await m_downloadedPackageDetailsSemaphore.WaitAsync();
        try
        {
            // The first successful call rebuilds the downloaded set from the jobs the download
            // service already holds.
            if (!m_initialCheckDone)
            {
                var response = await m_api.ListDownloadJobsAsync();
                if (response != null && response.TryOk(out var jobs))
                {
                    foreach (DownloadJob job in jobs.Values)
                    {
                        // try to reconstruct the package details from file jobs
                        foreach (var fileJob in job.FileJobs)
                        {
                            // Only COMPLETED file jobs count. The file job key is used as the
                            // package id, and the details are rebuilt from its source URL, byte
                            // count and hash with version "0.0.0".
                            if (fileJob.Value.Status == DownloadStatus.COMPLETED)
                            {
                                m_downloadedPackageDetails[fileJob.Key] =
                                    new PackageDetails(
                                        fileJob.Key,
                                        "0.0.0",
                                        new PackageArtifact(fileJob.Value.SourceUrl,
                                            fileJob.Value.BytesDownloaded, fileJob.Value.Hash));
                            }
                        }
                    }

                    m_initialCheckDone = true;
                }
            }

            foreach (IDevice device in devices)
            {
                // A device counts only when it reports an available version, that version maps to
                // a package id, and that id is downloaded.
                if (device.FirmwareUpdateAvailable != null &&
                    m_updatePackagesPerDevice.TryGetValue(
                        device, out Dictionary<Version, string>? packagesPerVersion) &&
                    packagesPerVersion.TryGetValue(device.FirmwareUpdateAvailable, out string? packageId) &&
                    m_downloadedPackageDetails.ContainsKey(packageId))
                {
                    downloaded++;
                }
            }
        }
        catch (Exception e)
        {
            // On any exception the error is logged and the count reached so far is returned
            // instead of throwing.
            m_logger.LogError(e, "Failed to get downloaded updates count");
        }
        finally
        {
            m_downloadedPackageDetailsSemaphore.Release();
        }

        return downloaded;
    }

    /// <inheritdoc />
    public void FirmwareUpdateFound(IDevice device, Version Version, string PackageId)
    {
        // Calls with a null device or version, or an empty package id, are silently ignored.
        if (device == null || Version == null || string.IsNullOrEmpty(PackageId))
        {
            return;
        }

        // The update path copies the existing dictionary before setting the version, so a reader
        // enumerating the stored dictionary never sees it change; a repeated version overwrites
        // its package id.
        m_updatePackagesPerDevice
            .AddOrUpdate(
                device,
                (d) => new Dictionary<Version, string>
                {
                    [Version] = PackageId,
                },
                (d, dict) =>
                {
                    return new Dictionary<Version, string>(dict)
                    {
                        [Version] = PackageId,
                    };
                });
    }

    /// <inheritdoc />
    public void PackageDownloaded(string PackageId, PackageDetails Details)
    {
        // This synchronous wait blocks the calling thread, possibly while DownloadedUpdatesCount
        // awaits its API call; an existing entry for the id is overwritten.
        m_downloadedPackageDetailsSemaphore.Wait();
        try
        {
            m_downloadedPackageDetails[PackageId] =
                Details;
        }
        finally
        {
            m_downloadedPackageDetailsSemaphore.Release();
        }
    }

    #region IDisposable Support

    protected virtual void Dispose(bool disposing)
    {
        if (!m_disposedValue)
        {
            // Only the two maps are cleared; later calls are no-ops because m_disposedValue is
            // set.
            if (disposing)
            {
                m_downloadedPackageDetails.Clear();
                m_updatePackagesPerDevice.Clear();
            }

            m_disposedValue = true;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
