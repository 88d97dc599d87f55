/*
 * Queries a package repository for the firmware available to each camera, downloads chosen
 * packages through a download service, and reports every stage to a UI control. At construction a
 * background probe shows the last sync time stored in app config and whether the repository
 * answers. A full check rewrites that sync time and returns a camera-to-package map, the same
 * shape DownloadAllUpdatesAsync takes. A download creates one job for all packages and polls it
 * until it ends. Public operations link the caller's token to a disposal token, so Dispose cancels
 * the probe and any running check or download.
 */
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Model;
using Mivotra.PackageRepository.Client.Generated.Api;
using Mivotra.PackageRepository.Client.Generated.Client;
using Mivotra.PackageRepository.Client.Generated.Model;
using Microsoft.Extensions.Logging;
using Britetec.VidosLite.ConfigManager.DBControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
    /// <summary>
    /// Service to check for firmware updates from the MivoTra Package Repository
    /// and download updates to the cache
    /// </summary>
    internal class SoftwareUpdateCheckerService
    {
        #region Fields

        private readonly IFirmwareRepositoryControl m_ui;
        private readonly IPackageApi m_packageApi;
        private readonly IDownloadsApi m_downloadsApi;
        /// <summary>
        /// Declared but never read or assigned in the code shown; cancellation runs through the
        /// disposal source and the per-call linked sources instead.
        /// </summary>
        private CancellationTokenSource? m_cancellationTokenSource;
        private Microsoft.Extensions.Logging.ILogger m_logger;
        /// <summary>
        /// Cancelled by Dispose. It is linked into every public call's token and also cancels the
        /// constructor's probe.
        /// </summary>
        private readonly CancellationTokenSource m_disposalCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Holds the probe started by the constructor so Dispose can wait for it to finish before
        /// disposing the token source it uses.
        /// </summary>
        private Task? m_probeDsTask;

        /// <summary>
        /// Config key holding the time of the last complete update check as a round-trip ("o")
        /// string; CheckForUpdatesAsync writes it and ProbeDS reads it.
        /// </summary>
        private const string SettingsLastSyncDS = "/config/ConfigManager/FirmwareUpdateService/LastSyncDS";
        #endregion Fields

        #region Events

        /// <summary>
        /// Event raised when firmware update availability changes for a camera
        /// </summary>
        public event EventHandler<(string DevId, Version? NewVersion, string PackageId)>? firmwareUpdateAvailableChanged;

        /// <summary>
        /// Event raised when a package has been downloaded
        /// </summary>
        public event EventHandler<(string NdbId, PackageDetails Package)>? onPackageDownloaded;
        #endregion Events

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="SoftwareUpdateCheckerService"/>
        /// </summary>
        /// <param name="ui">UI interface to update</param>
        /// <param name="packageApi">Package API client</param>
        /// <param name="downloadsApi">Downloads API client</param>
        public SoftwareUpdateCheckerService(
            IFirmwareRepositoryControl ui,
            IPackageApi packageApi,
            IDownloadsApi downloadsApi,
            Microsoft.Extensions.Logging.ILoggerProvider loggerProvider
        )
        {
            m_logger = loggerProvider.CreateLogger(typeof(SoftwareUpdateCheckerService).FullName!);
            m_ui = ui ?? throw new ArgumentNullException(nameof(ui));
            m_packageApi = packageApi ?? throw new ArgumentNullException(nameof(packageApi));
            m_downloadsApi = downloadsApi ?? throw new ArgumentNullException(nameof(downloadsApi));
            // Task.Run starts the probe on a thread-pool thread, so its UI calls come from that
            // thread and the constructor returns without waiting for the network.
            m_probeDsTask = Task.Run(() => ProbeDS(m_disposalCancellationTokenSource.Token));
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Shows the stored last-sync time, then treats any non-null reply to a package query as
        /// proof of connectivity. Failures, including cancellation, are only logged and leave the
        /// state as not connected.
        /// </summary>
        private async Task ProbeDS(CancellationToken cancellationToken)
        {
            bool connected = false;
            try
            {
                DateTime? lastSync = null;
                string lastSyncStr = Config.GetValue(Config.ConfigFile.AppConfig, SettingsLastSyncDS, string.Empty);
                // A missing or unparsable value leaves lastSync null. RoundtripKind keeps the
                // Local kind written by DateTime.Now in "o" format.
                if (!string.IsNullOrEmpty(lastSyncStr) &&
                    DateTime.TryParse(lastSyncStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsedSync))
                {
                    lastSync = parsedSync;
                }
                m_ui.SetStateConnectionCheck(lastSync);
                // The reply's content is ignored. Only whether a reply arrives at all decides the
                // connected state.
                IGetPackagesApiResponse? result = await m_packageApi.GetPackagesAsync(
                    new CameraFingerprint(
                        "999.0",
                        CameraPlatform.CPP16, // chosen: the code names no platform member 'P' (010's CameraPlatform is the only one)
                        default,
                        default,
                        default
                    ),
                    cancellationToken
                );
                if (result is not null)
                {
                    connected = true;
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError("Probing package API failed: " + ex.Message);
            }
            // After Dispose has cancelled the token, the UI is not touched, so a disposed service
            // leaves the UI state as it was.
            if (!cancellationToken.IsCancellationRequested)
            {
                m_ui.SetStateConnected(connected);
            }
        }

        /// <summary>
        /// Checks for firmware updates for a list of cameras
        /// </summary>
        /// <param name="cameras">Dictionary of NDB IDs to CameraFingerprint</param>
        /// <param name="externalCancellationToken">Optional external cancellation token</param>
        /// <returns>Dictionary of NDB IDs to PackageDetails (only for cameras with updates)</returns>
        public async Task<Dictionary<string, PackageDetails>> CheckForUpdatesAsync(
            Dictionary<string, CameraFingerprint> cameras,
            CancellationToken externalCancellationToken = default)
        {
            // Null and empty input both report an error and return an empty map rather than
            // throwing.
            if (cameras == null || cameras.Count == 0)
            {
                m_ui.SetStateError(tr("No cameras provided for update check"));
                return new Dictionary<string, PackageDetails>();
            }

            // The linked token fires when either the caller cancels or the service is disposed;
            // `using` releases the link when the method returns.
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                externalCancellationToken, 
                m_disposalCancellationTokenSource.Token);
            var cancellationToken = linkedTokenSource.Token;

            try
            {
                m_ui.SetStateCheckingForUpdates(0, (uint)cameras.Count());

                var devicesWithUpdates = new Dictionary<string, PackageDetails>();
                uint updatesAvailable = 0;

                int numChecked = 0;
                foreach (var kvp in cameras)
                {
                    var ndbId = kvp.Key;
                    var cameraFingerprint = kvp.Value;

                    // Cameras are queried one at a time in dictionary order, so progress goes up
                    // by one camera per reply.
                    var response = await m_packageApi.GetPackagesAsync(cameraFingerprint, cancellationToken);

                    // A null reply aborts the whole check. Results already gathered are dropped
                    // and no event is raised for this camera.
                    if (response == null)
                    {
                        m_ui.SetStateError(tr("Failed to connect to firmware repository"));
                        return new Dictionary<string, PackageDetails>();
                    }

                    Version? newVersion = null;
                    string? packageId = null;

                    try
                    {
                        if (response.IsOk && response.TryOk(out var result))
                        {
                            // Only the first package listed is taken as the update. An empty or
                            // null list means no update for this camera, and the camera is still
                            // counted.
                            var packages = result?.Packages?.ToList() ?? Enumerable.Empty<PackageDetails>();

                            var firstPackage = packages.FirstOrDefault();
                            if (firstPackage != null)
                            {
                                devicesWithUpdates[ndbId] = firstPackage;
                                // The Version constructor throws on a malformed VarVersion string.
                                // The outer generic catch turns that into an error state and an
                                // empty result.
                                newVersion = new Version(firstPackage.VarVersion);
                                packageId = firstPackage.PackageId;
                                updatesAvailable += 1;
                            }                            
                        }
                        else
                        {
                            m_ui.SetStateError(tr("Failed to retrieve firmware from repository"));
                            return new Dictionary<string, PackageDetails>();
                        }

                    }
                    finally
                    {
                        // Runs for every camera whose reply was non-null, even when the reply was
                        // not OK or the version failed to parse. In those cases, and when no
                        // package exists, the event carries a null version and package id.
                        firmwareUpdateAvailableChanged?.Invoke(this, (ndbId, newVersion, packageId!));
                    }
                    numChecked++;
                    m_ui.SetStateCheckingForUpdates((uint)numChecked, (uint)cameras.Count());
                }

                // Save last sync time
                {
                    // Written only after every camera was checked without an early return or
                    // exception, so a partial or failed check keeps the previous sync time.
                    string lastSyncStr = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
                    Config.SetValue(Config.ConfigFile.AppConfig, SettingsLastSyncDS, lastSyncStr);
                }

                m_ui.SetStateUpdatesAvailable(updatesAvailable);
                return devicesWithUpdates;
            }
            catch (OperationCanceledException)
            {
                m_ui.SetStateError(tr("Update check cancelled"));
                return new Dictionary<string, PackageDetails>();
            }
            catch (Exception ex)
            {
                m_ui.SetStateError(tr("Error checking for updates: " + ex.Message));
                return new Dictionary<string, PackageDetails>();
            }
        }

        /// <summary>
        /// Gets details for a specific package
        /// </summary>
        /// <param name="packageId">The package ID to retrieve</param>
        /// <param name="externalCancellationToken">Optional external cancellation token</param>
        /// <returns>The package details</returns>
        public async Task<PackageDetails> GetPackageDetailsAsync(string packageId, CancellationToken externalCancellationToken = default)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(packageId))
                throw new ArgumentNullException(nameof(packageId));

            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                externalCancellationToken, 
                m_disposalCancellationTokenSource.Token);
            var cancellationToken = linkedTokenSource.Token;

            // Cancellation is not caught here and reaches the caller as an exception.
            var response = await m_packageApi.GetPackageAsync(packageId, cancellationToken);

            if (response != null && response.IsOk && response.TryOk(out var package))
            {
                return package;
            }

            // A not-found reply gets its own message. Any other non-OK or null reply falls through
            // to the generic failure.
            if (response != null && response.IsNotFound)
            {
                throw new InvalidOperationException($"Package not found: {packageId}");
            }

            throw new InvalidOperationException("Failed to retrieve package details");
        }

        /// <summary>
        /// Downloads all provided software updates to cache
        /// </summary>
        /// <param name="uniquePackages">Dictionary of NDB IDs to PackageDetails to download</param>
        /// <param name="externalCancellationToken">Optional external cancellation token</param>
        public async Task DownloadAllUpdatesAsync(
            Dictionary<string, PackageDetails> uniquePackages,
            CancellationToken externalCancellationToken = default)
        {
            // Null and empty input report an error instead of throwing, matching
            // CheckForUpdatesAsync.
            if (uniquePackages == null || uniquePackages.Count == 0)
            {
                m_ui.SetStateError(tr("No firmware available for download"));
                return;
            }

            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                externalCancellationToken, 
                m_disposalCancellationTokenSource.Token);
            var cancellationToken = linkedTokenSource.Token;

            try
            {
                // Shows the download state at 0 with no ETA until the first poll gives a usable
                // progress value.
                m_ui.SetStateDownloadingUpdates(0, null);
                await DownloadAllPackagesAsync(uniquePackages, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                m_ui.SetStateError(tr("Download cancelled"));
            }
            catch (Exception ex)
            {
                m_ui.SetStateError(tr("Error downloading firmware: " + ex.Message));
            }
        }

        /// <summary>
        /// Downloads all software updates (packages) to cache
        /// </summary>
        private async Task DownloadAllPackagesAsync(
            Dictionary<string, PackageDetails> uniquePackages,
            CancellationToken cancellationToken)
        {
            // Create download requests for all packages
            var downloadRequests = new List<DownloadFileRequest>();
            // Each dictionary key becomes the file request's id through Guid.Parse, so a key that
            // is not a GUID throws FormatException. DownloadAllUpdatesAsync reports that as an
            // error.
            foreach (var kvp in uniquePackages)
            {
                var ndbId = kvp.Key;
                var package = kvp.Value;
                
                var artifact = package.Artifact;
                // Packages without an artifact are skipped silently. The job is refused only if no
                // package at all has one.
                if (artifact != null)
                {
                    // SHA-256 is preferred when present. Otherwise SHA-1 is sent, and with neither
                    // hash an empty string goes out still labelled SHA-1.
                    downloadRequests.Add(new DownloadFileRequest(
                        Guid.Parse(ndbId),
                        artifact.Url,
                        artifact.Sha256 ?? artifact.Sha1 ?? string.Empty,
                        artifact.Sha256 != null 
                            ? DownloadFileRequest.HashAlgorithmEnum.Sha256 
                            : DownloadFileRequest.HashAlgorithmEnum.Sha1
                    ));
                }
            }

            if (downloadRequests.Count == 0)
            {
                m_ui.SetStateError(tr("No valid download requests created"));
                return;
            }

            // All files go into a single job, so one id covers the whole batch of progress and
            // status.
            var createRequest = new CreateDownloadRequest(downloadRequests);
            var response = await m_downloadsApi.CreateDownloadJobAsync(createRequest, cancellationToken);

            if (response == null || !response.IsAccepted)
            {
                m_ui.SetStateError(tr("Failed to create download job"));
                return;
            }

            if (!response.TryAccepted(out var accepted) || accepted?.DownloadId == null)
            {
                m_ui.SetStateError(tr("Failed to get download job ID"));
                return;
            }

            var downloadId = accepted.DownloadId;

            // Monitor download progress
            await MonitorDownloadProgressAsync(downloadId, uniquePackages, cancellationToken);
        }

        /// <summary>
        /// Monitors the progress of a download job
        /// </summary>
        private async Task MonitorDownloadProgressAsync(
            Guid downloadId,
            Dictionary<string, PackageDetails> uniquePackages,
            CancellationToken cancellationToken)
        {
            // Progress is read once a second. A cancellation during the delay or the request
            // throws out of this method, so no downloaded event is raised then.
            var startTime = DateTime.Now;
            DownloadJob? downloadJob = null;
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(1000), cancellationToken);

                var response = await m_downloadsApi.GetDownloadJobAsync(downloadId, cancellationToken);

                // A missing or non-OK poll ends monitoring as a failure. downloadJob may then be
                // null, in which case no package events are raised.
                if (response == null || !response.IsOk || !response.TryOk(out downloadJob) || downloadJob == null)
                {
                    m_ui.SetStateError(tr("Download failed"));
                    break;
                }

                var progressPercent = (int)downloadJob.ProgressPercent;

                // Calculate ETA
                var elapsed = DateTime.Now - startTime;
                // ETA is estimated by linear scaling: at 25 % after 20 s, the total is 20 × 100 /
                // 25 = 80 s, so the ETA is 60 s. The 0 % case is skipped to avoid dividing by
                // zero, and 100 % needs no estimate.
                if (progressPercent > 0 && progressPercent < 100)
                {
                    var totalTime = TimeSpan.FromSeconds(elapsed.TotalSeconds * 100.0 / progressPercent);
                    var eta = totalTime - elapsed;
                    m_ui.SetStateDownloadingUpdates(downloadJob.ProgressPercent, eta);
                }

                // Check status
                if (downloadJob.Status == DownloadStatus.COMPLETED)
                {
                    m_ui.SetStateReadyToInstall();
                    break;
                }
                else if (downloadJob.Status == DownloadStatus.FAILED)
                {
                    m_ui.SetStateError(tr("Download failed"));
                    break;
                }
                else if (downloadJob.Status == DownloadStatus.CANCELLED)
                {
                    m_ui.SetStateError(tr("Download cancelled"));
                    break;
                }
            }

            // Uses the last polled job, whatever state it ended in, so files that finished are
            // reported even when the whole job failed or was cancelled.
            if (downloadJob is not null)
            {
                foreach (var kvp in downloadJob.FileJobs)
                {
                    // A file job is reported only if its key equals a key of the input dictionary
                    // and its own status is COMPLETED.
                    if (uniquePackages.TryGetValue(kvp.Key, out PackageDetails? package) &&
                        kvp.Value.Status == DownloadStatus.COMPLETED)
                    {
                        // Package downloaded successfully
                        onPackageDownloaded?.Invoke(this, (kvp.Key, package));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the text under the "FirmwareRepositoryControl" context. Messages that contain
        /// an exception text are looked up with that text included.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("FirmwareRepositoryControl", text);
        }

        /// <summary>
        /// Disposes the service and cancels all operations
        /// </summary>
        public void Dispose()
        {
            // Cancelling first makes the probe and any linked check or download stop, so the Wait
            // below cannot hang on a pending request.
            m_disposalCancellationTokenSource.Cancel();
            try
            {
                // Exceptions from the probe task surface as AggregateException through Wait and
                // are ignored, so Dispose itself does not throw for them.
                m_probeDsTask?.Wait();
            }
            catch (AggregateException)
            {

            }

            m_disposalCancellationTokenSource.Dispose();
        }
        #endregion Methods
    }
}
