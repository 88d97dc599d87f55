/*
 * Connects the firmware-repository UI and an offline firmware store to a
 * SoftwareUpdateCheckerService that the constructor builds. UI action requests drive two flows. A
 * check fingerprints RCPP devices, asks the repository for updates and remembers the returned
 * package for each device URL ID in a shared dictionary. A download takes those remembered
 * packages, removes duplicates, adds their dependencies recursively, and fetches whatever the
 * offline store reports as missing. Events from the service flow back the other way: found updates
 * are written onto matching devices and passed to the store, and finished downloads are handed to
 * the store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using DswApi = Mivotra.DownloadManager.Client.Generated.Api;
using PrApi = Mivotra.PackageRepository.Client.Generated.Api;
using PrModel = Mivotra.PackageRepository.Client.Generated.Model;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
    internal class SoftwareUpdateServiceUiWrapper : IDisposable
    {
        public SoftwareUpdateCheckerService Service { get; private set; }
        readonly Microsoft.Extensions.Logging.ILogger m_logger;
        DBControls.IFirmwareRepositoryControl UI { get; set; }
        Controls.IResourceView ResourceView { get; set; }

        /// <summary>
        /// Latest package found for each device URL ID. A check replaces only the entries of the
        /// devices it covers, while a download reads every entry, not only those of the requested
        /// devices.
        /// </summary>
        ConcurrentDictionary<string, PrModel.PackageDetails> PackagesPerDevice { get; set; } = new();
        IServiceProvider? ServiceProvider { get; set; } = null;

        IOfflineFirmwareStore OfflineFirmwareStore { get; set; }

        public SoftwareUpdateServiceUiWrapper(
            DBControls.IFirmwareRepositoryControl ui,
            Controls.IResourceView resourceView,
            PrApi.IPackageApi packageApi,
            DswApi.IDownloadsApi downloadsApi,
            IOfflineFirmwareStore offlineFirmwareStore,
            Microsoft.Extensions.Logging.ILoggerProvider loggerProvider)
        {
            m_logger = loggerProvider.CreateLogger(typeof(SoftwareUpdateServiceUiWrapper).FullName);

            SoftwareUpdateCheckerService sussCheckerService = new SoftwareUpdateCheckerService(ui, packageApi, downloadsApi, loggerProvider);

            Service = sussCheckerService;
            // These handlers are detached again in Dispose, which keeps the service and UI from
            // calling into a disposed wrapper.
            sussCheckerService.firmwareUpdateAvailableChanged += OnFirmwareUpdateFound;

            sussCheckerService.onPackageDownloaded += OnPackageDownloaded;
            ResourceView = resourceView;
            OfflineFirmwareStore = offlineFirmwareStore;

            ui.ActionRequested += Ui_ActionRequested;
            UI = ui;
        }

        private void OnPackageDownloaded(object sender, (string urlId, PrModel.PackageDetails details) e)
        {
            OfflineFirmwareStore.PackageDownloaded(e.urlId, e.details);
        }

        /// <summary>
        /// Runs for every device that shares the URL ID. A null version is also written to RCPP
        /// devices, which clears their flag. The offline store only hears about results that carry
        /// both a version and resolved dependencies, and that call is made for non-RCPP devices
        /// too.
        /// </summary>
        private void OnFirmwareUpdateFound(object sender, (string urlId, Version? version, string? resolvedDependencies) e)
        {
            List<Resources.Devices.IDevice> devicesMatchingUrlId = Resources.Devices.DeviceManager.GetDeviceListByUrlID(e.urlId);
            foreach (var deviceMatchingUrlId in devicesMatchingUrlId)
            {
                Resources.Devices.RcppDevice? device = deviceMatchingUrlId as Resources.Devices.RcppDevice;
                if (device is not null)
                {
                    device.FirmwareUpdateAvailable = e.version;
                }

                if (e.version is not null && !string.IsNullOrEmpty(e.resolvedDependencies))
                {
                    OfflineFirmwareStore.FirmwareUpdateFound(deviceMatchingUrlId, e.version, e.resolvedDependencies);                    
                }
            }
        }

        /// <summary>
        /// As an async void handler, it hands control back to the UI's event raise at the first
        /// await while the work goes on. The target set is the event's own device list when given,
        /// otherwise the resource view's devices, otherwise empty.
        /// </summary>
        private async void Ui_ActionRequested(object? sender, DBControls.FirmwareRepositoryActionEventArgs e)
        {
            IEnumerable<Resources.Devices.IDevice> devices = ResourceView.Devices ?? Array.Empty<Resources.Devices.IDevice>();
            if (e.Devices is not null)
            {
                devices = e.Devices;
            }

            switch (e.Action)
            {
                case DBControls.FirmwareRepositoryAction.CheckForUpdates:
                    foreach (var dev in devices)
                    {
                        // Entries are dropped first so that a device for which the check returns
                        // nothing no longer keeps an earlier package.
                        PackagesPerDevice.TryRemove(dev.URL.ID, out _);
                    }
                    var availablePackages = await CheckForUpdates(devices);
                    foreach (var available in availablePackages)
                    {
                        PackagesPerDevice[available.Key] = available.Value;
                    }
                    break;
                case DBControls.FirmwareRepositoryAction.DownloadUpdates:
                    {

                        // Collects from all remembered packages, then lets the offline store
                        // narrow them to what the target devices still lack. A null or empty
                        // result reports an error to the UI instead of downloading.
                        var uniquePackages = await CollectUniquePackages(PackagesPerDevice);
                        var missingPackages = OfflineFirmwareStore.GetMissingPackages(devices, uniquePackages);
                        if (missingPackages is null || missingPackages.Count == 0)
                        {
                            UI.SetStateError("No updates available to download.");
                            break;
                        }

                        await Service.DownloadAllUpdatesAsync(missingPackages);

                        break;
                    }
                case DBControls.FirmwareRepositoryAction.InstallUpdates:
                    break;
            }
        }
        /// <summary>
        /// Removes duplicate packages by PackageId and adds their dependency trees. Entries with
        /// null details or no Artifact are skipped, and the first package seen for an id wins.
        /// Example: cameras X and Y both map to package A, A depends on B and B on C; the result is
        /// {A, B, C}, and B is fetched only once.
        /// </summary>
        async Task<Dictionary<string, PrModel.PackageDetails>> CollectUniquePackages(
            IDictionary<string, PrModel.PackageDetails> availablePackagesByCamera)
        {
            var uniquePackages = new Dictionary<string, PrModel.PackageDetails>();
            var dependencyCache = new Dictionary<string, PrModel.PackageDetails>(); // Cache for dependencies

            foreach (var kvp in availablePackagesByCamera)
            {
                var packageDetails = kvp.Value;

                if (packageDetails is null || packageDetails.Artifact is null || uniquePackages.ContainsKey(packageDetails.PackageId))
                {
                    continue;
                }

                uniquePackages[packageDetails.PackageId] = packageDetails;

                await ResolveDependencies(uniquePackages, packageDetails.Dependencies, dependencyCache);
            }

            return uniquePackages;
        }

        /// <summary>
        /// Walks dependencies depth-first. An id already in uniquePackages is skipped, which also
        /// ends cycles such as A→B→A, because each package is stored before its own dependencies
        /// are walked. A failed fetch is logged and leaves that dependency and its subtree out. A
        /// null result is not cached, so a later occurrence of the same id fetches again.
        /// Dependencies are not held to the Artifact check that top-level packages pass.
        /// </summary>
        async Task ResolveDependencies(
            Dictionary<string, PrModel.PackageDetails> uniquePackages,
            IEnumerable<PrModel.PackageSummary> dependencies,
            Dictionary<string, PrModel.PackageDetails> dependenciesDetails)
        {
            if (dependencies is null || !dependencies.Any())
            {
                return;
            }

            foreach (var dependency in dependencies)
            {
                if (uniquePackages.ContainsKey(dependency.PackageId))
                    continue;

                PrModel.PackageDetails? dependencyDetails;
                if (!dependenciesDetails.TryGetValue(dependency.PackageId, out dependencyDetails))
                {
                    try
                    {
                        dependencyDetails = await Service.GetPackageDetailsAsync(dependency.PackageId);
                        if (dependencyDetails is not null)
                        {
                            dependenciesDetails[dependency.PackageId] = dependencyDetails;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogError($"Failed to get package details for {dependency.PackageId}: {ex.Message}");
                    }
                }

                if (dependencyDetails is not null)
                {
                    uniquePackages[dependency.PackageId] = dependencyDetails;
                    await ResolveDependencies(uniquePackages, dependencyDetails.Dependencies, dependenciesDetails);
                }
            }
        }

        /// <summary>
        /// Prefers the device's cached human-readable version. Otherwise it reads the version over
        /// RCPP, decodes the reply as ASCII, strips trailing NUL padding and formats it through
        /// VersionTools. RCPP and cancellation errors are logged and rethrown.
        /// </summary>
        async Task<string> GetFirmwareVersion(Resources.Devices.RcppDevice device, CancellationToken cancellationToken)
        {
            try
            {
                if (!string.IsNullOrEmpty(device.SWVersionHR))
                {
                    return device.SWVersionHR;
                }

                var firmwareRawResult = await device.DoRcppRequest(0x002F1030u, 0, null, cancellationToken);

                var swVersionStr = Encoding.ASCII.GetString(firmwareRawResult).TrimEnd('\0');

                return Utility.VersionTools.GetString(Utility.VersionTools.VersionType.VideoJetFirmwareHumanReadable, swVersionStr);
            }
            catch (Mivotra.Config.ConfigManager.WebAppsHost.Exceptions.RcppException ex)
            { 
                m_logger.LogError($"Resolving of resolving firmware version for {device.URL.ID} failed with RcppException: {ex.Message}");
                throw;
            }
            catch (OperationCanceledException)
            {   
                m_logger.LogError($"Operation Canceled while resolving firmware version for {device.URL.ID}");
                throw;
            }
        }

        /// <summary>
        /// Builds a fingerprint of product, variant, platform and current version for each RCPP
        /// device, then sends all of them in one request. Non-RCPP devices, and devices whose
        /// lookup fails or times out, are left out of the request rather than aborting it.
        /// </summary>
        async Task<Dictionary<string, PrModel.PackageDetails>> CheckForUpdates(IEnumerable<Resources.Devices.IDevice> devices)
        {
            var cameras = new Dictionary<string, PrModel.CameraFingerprint>();
            foreach (var dev in devices)
            {
                // Each device gets its own 5000 ms budget, which is shared by the device-info
                // lookup and the firmware-version read.
                using var cts = new CancellationTokenSource(5000);
                if (dev is not Resources.Devices.RcppDevice device)
                {
                    continue;
                }
                try
                {
                    (uint ProductID, uint VariantID, PrModel.CameraPlatform Platform) = await Utils.ResolveDeviceInfo(device, cts.Token);
                    string SWVersion = await GetFirmwareVersion(device, cts.Token);

                    cameras.Add(
                        dev.URL.ID,
                        new PrModel.CameraFingerprint(
                            currentVersion: SWVersion,
                            platform: Platform,
                            productId: (int?)ProductID,
                            variantId: (int?)VariantID
                        )
                    );
                }
                catch (InvalidOperationException)
                {
                    m_logger.LogError($"Camera fingerprint resolving failed: {device.URL.ID}");
                }
                catch (OperationCanceledException)
                {
                    m_logger.LogError($"Camera fingerprint resolving timed out: {device.URL.ID}");
                }
            }

            return await Service.CheckForUpdatesAsync(cameras);
        }

        /// <summary>
        /// Detaches the three handlers wired in the constructor before disposing the service.
        /// </summary>
        public void Dispose()
        {
            Service.firmwareUpdateAvailableChanged -= OnFirmwareUpdateFound;
            Service.onPackageDownloaded -= OnPackageDownloaded;
            UI.ActionRequested -= Ui_ActionRequested;
            Service?.Dispose();
            (ServiceProvider as IDisposable)?.Dispose();
        }
    }
}
