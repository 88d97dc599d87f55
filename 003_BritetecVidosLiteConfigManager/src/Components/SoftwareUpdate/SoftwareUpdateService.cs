/*
 * Queues firmware update requests for devices and works through them on a background loop, one at
 * a time. For each request it checks that the package is offered for the device's fingerprint and
 * resolves newer dependencies. It then downloads missing artifacts through the download manager,
 * maps completed downloads to files ordered by version, and hands the device's firmware update
 * object to a shared firmware update queue. Progress reaches subscribers through
 * UpdateStateChanged from three sources: download polling, the firmware update's own events, and a
 * one-second timer that resends the state of every active update. Phase durations per device type
 * and version are loaded from a JSON file at construction, used as estimates, added to when an
 * update finishes, and written back by Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;


using Microsoft.Extensions.Logging;

using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;

using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Model;

using Mivotra.PackageRepository.Client.Generated.Api;
using PackageRepository = Mivotra.PackageRepository;

using Mivotra.SoftwareUpdate.Server.Generated.Models;

#pragma warning disable CA1416
namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;


internal class SoftwareUpdateService : IUpdateService, IDisposable
{
    /// <summary>
    /// Raised from several threads (the processing loop, the firmware update event handlers and the
    /// timer callback), so subscribers can be called concurrently and must not assume one thread.
    /// </summary>
    public event EventHandler<UpdateStateChangedEventArgs> UpdateStateChanged;

    private readonly ILogger m_logger;
    private readonly IDownloadsApi m_downloadsApi;
    private readonly IPackageApi m_packageApi;

    /// <summary>
    /// Static, so it is resolved once per process. Downloaded artifacts are found by combining this
    /// folder with each file job's DestinationPath, and the stats file is kept here too.
    /// </summary>
    private static readonly string DownloadRepositoryFolder = Config.GetFirmwareDownloadPath();
    private readonly string PhaseDurationStatsFileName = "PhaseDurationStats.json";

    /// <summary>
    /// Filled by AddUpdateRequest on caller threads and drained only by the processing loop; the
    /// concurrent queue lets both sides run without a lock.
    /// </summary>
    private readonly ConcurrentQueue<UpdateRequest> m_queue = new();
    /// <summary>
    /// Cancelled in Dispose. It ends the loop and is linked into each request's token, so the
    /// request being processed is cancelled as well.
    /// </summary>
    private readonly CancellationTokenSource m_shutdown = new();

    private readonly IFirmwareUpdateQueue m_firmwareUpdateQueue;

    private readonly Task m_processingTask;

    /// <summary>
    /// Links each firmware update handed to the queue back to its request, so the event handlers
    /// and the timer can find the update id, fingerprint and progress tracker. An entry is added
    /// after TryInit succeeds and removed once the update reaches Done, Error or Aborted.
    /// </summary>
    private readonly ConcurrentDictionary<IFirmwareUpdate, UpdateRequest> m_updateMap = new();

    /// <summary>
    /// Keyed by device type, then by firmware version. After construction, every read and write
    /// takes a lock on this dictionary, because the processing loop and the firmware event handlers
    /// touch it from different threads.
    /// </summary>
    private readonly Dictionary<DeviceType, Dictionary<Version, PhaseDurationStats>> m_phaseDurationStats = new();

    private const string DownloadSpeedPath = "/config/ConfigManager/FirmwareUpload/DownloadSpeed";
    /// <summary>
    /// Maximum number of requests taken from the queue per pass. The requests in a chunk are still
    /// processed one after another, not in parallel.
    /// </summary>
    private const int ChunkSize = 5;
    /// <summary>
    /// Measured download throughput in bytes per second, read from the app config at startup with
    /// the third argument as fallback. It is overwritten after each timed download and passed to
    /// every new progress tracker on Initialize.
    /// </summary>
    private static uint LastDownloadSpeedMBps = Config.GetUInt32Value(Config.ConfigFile.AppConfig, DownloadSpeedPath, 6553600u);

    /// <summary>
    /// First fires one second after construction and then every second on a thread-pool thread, so
    /// it can run at the same time as the firmware event handlers.
    /// </summary>
    private readonly System.Threading.Timer m_timedPhaseTimer;


    /// <summary>
    /// Holds the fixed inputs of one request, plus two parts filled during processing: the
    /// intermediate versions and the progress tracker, which is shared with the event handlers.
    /// </summary>
    private class UpdateRequest(string updateId, RcppDevice device, SystemFingerprint fingerprint, string packageId, CancellationToken cancellationToken)
    {
        public string UpdateId { get; } = updateId;
        public RcppDevice Device { get; } = device;
        public SystemFingerprint Fingerprint { get; } = fingerprint;
        public string PackageId { get; } = packageId;
        public CancellationToken CancellationToken { get; } = cancellationToken;

        /// <summary>
        /// Versions of resolved dependency packages other than the requested one; used only to mark
        /// status text as an intermediate step.
        /// </summary>
        public HashSet<Version> IntermediateVersions { get; } = [];

        public UpdateProgressTracker Progress { get; } = new();
    }

    /// <summary>
    /// Serializes running totals and a count rather than averages, so new samples can be added
    /// after a reload; the averages are computed on read and marked JsonIgnore. Example:
    /// TotalUploading 120 s with SampleCount 3 gives Uploading 40 s, while a count of zero yields
    /// zero instead of dividing by zero.
    /// </summary>
    private class PhaseDurationStats
    {
        public int SampleCount { get; set; }
        public TimeSpan TotalUploading { get; set; }
        public TimeSpan TotalFlashing {get; set;}
        public TimeSpan TotalRebooting { get; set; }
        [JsonIgnore] public TimeSpan Uploading => SampleCount == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(TotalUploading.TotalSeconds / SampleCount);
        [JsonIgnore] public TimeSpan Flashing => SampleCount == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(TotalFlashing.TotalSeconds / SampleCount);
        [JsonIgnore] public TimeSpan Rebooting => SampleCount == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(TotalRebooting.TotalSeconds / SampleCount);

        /// <summary>
        /// A first sample starts the count at 1, so each average equals the duration given.
        /// </summary>
        public PhaseDurationStats(TimeSpan uploading, TimeSpan flashing, TimeSpan rebooting)
        {
            TotalUploading = uploading;
            TotalFlashing = flashing;
            TotalRebooting = rebooting;
            SampleCount = 1;
        }

        /// <summary>
        /// Adds one sample. Example: totals of 30 s with count 1, plus 50 s, give 80 s with count
        /// 2, so the average is 40 s.
        /// </summary>
        public void Update(TimeSpan uploading, TimeSpan flashing, TimeSpan rebooting)
        {
            TotalUploading += uploading;
            TotalFlashing += flashing;
            TotalRebooting += rebooting;
            SampleCount++;
        }
    }

    /// <summary>
    /// Starts the processing loop and the timer, then creates the download folder if it is missing
    /// and loads stored stats. Any load error is logged and leaves the stats empty, so the service
    /// still runs without history.
    /// </summary>
    public SoftwareUpdateService(ILoggerProvider provider, IDownloadsApi downloadsApi, IPackageApi packageApi, IFirmwareUpdateQueue firmwareUpdateQueue)
    {
        m_logger = provider.CreateLogger(typeof(SoftwareUpdateService).FullName);
        m_downloadsApi = downloadsApi;
        m_packageApi = packageApi;
        m_firmwareUpdateQueue = firmwareUpdateQueue;

        // Task.Run moves the loop onto the thread pool so the constructor returns at once; Dispose
        // later waits on this task.
        m_processingTask = Task.Run(() => ProcessQueueAsync(m_shutdown.Token));

        m_timedPhaseTimer = new System.Threading.Timer(OnTimedPhaseTick, null, 1000, 1000);

        // Load persisted phase duration stats if available
        DirectoryInfo repositoryFolder = new(DownloadRepositoryFolder);
        if (!repositoryFolder.Exists)
        {
            Directory.CreateDirectory(DownloadRepositoryFolder);
        }
        string filePath = Path.Combine(DownloadRepositoryFolder, PhaseDurationStatsFileName);
        FileInfo statsFileInfo = new(filePath);
        if (statsFileInfo.Exists)
        {
            try
            {
                using var fileStream = statsFileInfo.OpenRead();
                // The file must have the same shape as m_phaseDurationStats. A JSON null gives a
                // null result, which keeps the empty dictionary.
                var stats = JsonSerializer.Deserialize<Dictionary<DeviceType, Dictionary<Version, PhaseDurationStats>>>(fileStream);
                if (stats is not null)
                {
                    lock (m_phaseDurationStats)
                    {
                        m_phaseDurationStats = stats;
                    }
                }
            }
            catch (JsonException ex)
            {
                m_logger.LogError(ex, "Failed to deserialize phase duration stats - json error.");
            }
            catch (IOException ex)
            {
                m_logger.LogError(ex, "Failed to read phase duration stats from file - I/O error.");
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "Failed to read phase duration stats from file - unknown exception");
            }
        }
    }


/// <summary>
/// Looks up the localized form of a text under the SoftwareUpdateService context; every status
/// detail shown to the user passes through here.
/// </summary>
public string tr(string text)
{
    return Britetec.Translator.Translate("SoftwareUpdateService", text);
}


    /// <summary>
    /// Only devices whose Interop is an RcppDevice are queued. Any other device gets an immediate
    /// Failed event with progress 0 on the caller's thread. Accepted requests return at once, and
    /// every later event for them comes from the background loop or the firmware update handlers.
    /// </summary>
    public void AddUpdateRequest(string updateId, IDeviceModel device, SystemFingerprint fingerprint, string packageId, CancellationToken cancellationToken)
    {
        if (device.Interop is not RcppDevice rcppDevice)
        {
            UpdateStateChanged?.Invoke(this, new UpdateStateChangedEventArgs(updateId, fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Device not supported for firmware update"), 0));
            return;
        }

        m_queue.Enqueue(new UpdateRequest(updateId, rcppDevice, fingerprint, packageId, cancellationToken));
    }

    private bool m_disposed;
    /// <summary>
    /// The m_disposed flag makes a second call do nothing. The stats file is written only when at
    /// least one entry exists, so an empty dictionary leaves an existing file as it is. After that,
    /// shutdown is cancelled and the caller blocks until the loop returns; an AggregateException
    /// from the task is swallowed.
    /// </summary>
    public void Dispose()
    {
        if (m_disposed)
        {
            return;
        }

        m_disposed = true;

        lock (m_phaseDurationStats)
        {
            if (m_phaseDurationStats.Count > 0)
            {
                try
                {
                    JsonSerializerOptions options = new()
                    {
                        WriteIndented = true
                    };
                    var serializedStats = JsonSerializer.Serialize(m_phaseDurationStats, options);

                    string filePath = Path.Combine(DownloadRepositoryFolder, PhaseDurationStatsFileName);
                    // Replaces the whole file with indented JSON, in the same shape the
                    // constructor reads back.
                    File.WriteAllText(filePath, serializedStats);
                }
                catch (JsonException ex)
                {
                    m_logger.LogError(ex, "Failed to serialize phase duration stats - json error.");
                }
                catch (IOException ex)
                {
                    m_logger.LogError(ex, "Failed to write phase duration stats to file - I/O error.");
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "Failed to write phase duration stats to file - unknown exception");
                }
            }
        }


        m_shutdown.Cancel();
        try
        {
            m_processingTask?.Wait();
        }
        catch (AggregateException) { }
        m_shutdown.Dispose();

        // Disposed last, so a tick can still run while shutdown is in progress.
        m_timedPhaseTimer?.Dispose();
    }

    /// <summary>
    /// Builds the package repository's camera fingerprint from the device's product, variant and
    /// platform, casting the unsigned ids to int. When the given fingerprint has no CurrentVersion,
    /// the version is read from the device and set on that fingerprint before it is used.
    /// </summary>
    private static async Task<PackageRepository.Client.Generated.Model.SystemFingerprint> GetFingerprint(SystemFingerprint fingerprint, RcppDevice device, CancellationToken cancellationToken)
    {
        (uint ProductID, uint VariantID, PackageRepository.Client.Generated.Model.CameraPlatform Platform) = await Utils.ResolveDeviceInfo(device, cancellationToken);

        if (fingerprint.CurrentVersion is null)
        {
            fingerprint.CurrentVersion = await Utils.GetCurrentFirmwareVersion(device, cancellationToken);
        }

        return new PackageRepository.Client.Generated.Model.CameraFingerprint(
            currentVersion: fingerprint.CurrentVersion,
            platform: Platform,
            productId: (int)ProductID,
            variantId: (int)VariantID
        );
    }

    /// <summary>
    /// Checks the queue again after one second whenever it is empty, and leaves when shutdown
    /// cancels the delay. ProcessRequestAsync catches its own exceptions, so a failing request does
    /// not end the loop, but a slow request delays every request behind it.
    /// </summary>
    private async Task ProcessQueueAsync(CancellationToken shutdownToken)
    {
        while (!shutdownToken.IsCancellationRequested)
        {
            var chunk = DequeueChunk(ChunkSize);
            if (chunk.Count == 0)
            {
                try { await Task.Delay(1000, shutdownToken); }
                catch (OperationCanceledException)
                {
                    break;
                }
                continue;
            }

            foreach (var req in chunk)
            {
                if (shutdownToken.IsCancellationRequested)
                {
                    break;
                }

                await ProcessRequestAsync(req, shutdownToken);
            }
        }
    }

    /// <summary>
    /// Takes at most maxCount requests and returns an empty list when the queue is empty. Example:
    /// with 7 queued and maxCount 5, this pass gets 5 and the next pass gets 2.
    /// </summary>
    private List<UpdateRequest> DequeueChunk(int maxCount)
    {
        List<UpdateRequest> chunk = [];
        while (chunk.Count < maxCount && m_queue.TryDequeue(out var item))
        {
            chunk.Add(item);
        }
        return chunk;
    }

    /// <summary>
    /// Any exit before the hand-off raises Failed with a reason. On success this method raises no
    /// final event, and later status comes from the firmware update handlers. Cancellation from
    /// either the request token or shutdown is reported as a cancelled request.
    /// </summary>
    private async Task ProcessRequestAsync(UpdateRequest request, CancellationToken shutdownToken)
    {
        // combine with service shutdown token
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(request.CancellationToken, shutdownToken);
        // Used for every network call in this method, so either token stops the work.
        var tokenLinked = linkedCts.Token;

        try
        {
            RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Queued, tr("Checking compatibility"), 0);

            PackageRepository.Client.Generated.Model.SystemFingerprint generatedFingerprint = await GetFingerprint(request.Fingerprint, request.Device, tokenLinked);

            var apiResponse = await m_packageApi.GetPackagesAsync(generatedFingerprint, tokenLinked);

            // A non-OK response and a body that cannot be read both count as failure.
            if (apiResponse is not { IsOk: true } || !apiResponse.TryOk(out var inlineObject))
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to retrieve supported packages for device"), 0);
                return;
            }

            // Check whether the package is supported
            IEnumerable<Mivotra.PackageRepository.Client.Generated.Model.PackageDetails> details = inlineObject?.Packages;
            // A null package list gives an empty set, so the requested package is then reported as
            // unsupported.
            HashSet<string> ids = new(details?.Select(p => p.PackageId) ?? Enumerable.Empty<string>());
            if (!ids.Contains(request.PackageId))
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr($"Package {request.PackageId} is not supported by this device"), 0);
                return;
            }

            // Resolve packages + dependencies
            var resolvedPackages = new Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails>();
            // The current version string is parsed with the Version constructor, so a malformed
            // string throws and ends in the generic error branch. During resolution, dependencies
            // that are not newer than this version are skipped.
            var ok = await ResolvePackageWithDependenciesAsync(request.PackageId, resolvedPackages, new Version(generatedFingerprint.CurrentVersion) , tokenLinked);

            if (!ok)
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to resolve package dependencies"), 0);
                return;
            }

            // Identify the intermediate versions required to update to the requested package version
            foreach (var kvp in resolvedPackages)
            {
                if (kvp.Key == request.PackageId)
                {
                    continue;
                }

                if (Version.TryParse(kvp.Value.VarVersion, out var version))
                {
                    request.IntermediateVersions.Add(version);
                }
            }

            // Leaves out packages whose files already exist from completed download jobs, so a
            // repeated update reuses earlier downloads.
            Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails> packagesToInstall =
                await PackagesToDownload(resolvedPackages);

            // Maps each resolved version to a cycle estimate: the recorded averages for this
            // device type and version if present, otherwise the tracker's default. Two packages
            // with the same version make ToDictionary throw, and so does an unparseable version;
            // both end in the generic error branch.
            var phaseDurationStatsForPackage = resolvedPackages.ToDictionary(
                p => new Version(p.Value.VarVersion),
                p =>
                {
                    var version = new Version(p.Value.VarVersion);
                    CycleEstimate cycleEstimate = UpdateProgressTracker.GetDefaultEstimate();
                    lock (m_phaseDurationStats)
                    {
                        // At most one device-type entry can match; the loop breaks whether or not
                        // that entry holds the version.
                        foreach (var deviceKvp in m_phaseDurationStats)
                        {
                            if (deviceKvp.Key == request.Device.Type)
                            {
                                if (!deviceKvp.Value.TryGetValue(version, out var stats))
                                {
                                    break;
                                }

                                cycleEstimate = new CycleEstimate(stats.Uploading.TotalSeconds, stats.Flashing.TotalSeconds, stats.Rebooting.TotalSeconds);
                                break;
                            }
                        }
                    }
                    return cycleEstimate;
                }
            );

            // Sums only the packages still to download, so files already present add no bytes; a
            // null entry or artifact counts as 0.
            long totalBytes = packagesToInstall.Values.Sum(p => p?.Artifact is null ? 0 : p.Artifact.Size);
            request.Progress.Initialize(phaseDurationStatsForPackage, totalBytes, LastDownloadSpeedMBps);

            // Download packages, if needed
            if (packagesToInstall.Count() > 0)
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Downloading, tr("Downloading updates"), 0);

                var sw = Stopwatch.StartNew();

                try
                {
                    var downloaded = await DownloadPackagesAsync(request.UpdateId, request.Fingerprint, packagesToInstall, request.Progress, tokenLinked);
                    if (!downloaded)
                    {
                        RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to download firmware packages"), 0);
                        return;
                    }
                    sw.Stop();

                    //Calculating the download speed
                    if (totalBytes > 0)
                    {
                        if (sw.Elapsed.TotalSeconds > 0)   
                        {
                            // Example: 50,000,000 bytes in 10 s gives 5,000,000. The value is
                            // stored in the app config and used for the next request's tracker,
                            // and the cast drops any fraction.
                            var downloadSpeedMBps = (uint)(totalBytes / sw.Elapsed.TotalSeconds); // in Bytes/s
                            Config.SetUInt32Value(Config.ConfigFile.AppConfig, DownloadSpeedPath, downloadSpeedMBps);
                            LastDownloadSpeedMBps = downloadSpeedMBps;
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Runs on success, failure and exception alike, so the tracker always leaves
                    // the download phase.
                    request.Progress.DownloadDone();
                }
            }
            else
            {
                request.Progress.DownloadDone();
            }

            // SortedList keeps the target files in ascending version order, one entry per version.
            SortedList<Version, TargetFile> targetFiles = [];

            Dictionary<string, DownloadJob> listResp;
            try
            {
                var listApiResp = await m_downloadsApi.ListDownloadJobsAsync(tokenLinked);

                // A non-OK listing is turned into an exception so the single catch below reports
                // it.
                if (!listApiResp.TryOk(out listResp!))
                {
                    throw new InvalidDataException();
                }
            }
            catch (Exception ex)
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to list downloaded firmware packages"), 0);
                m_logger.LogError(ex, "Failed to list downloaded firmware packages");
                return;
            }

            // Scans every download job, not only this request's, and matches completed file jobs
            // to resolved packages by file id. A later match for the same version replaces an
            // earlier one.
            foreach (var job in listResp.Values)
            {
                foreach (var fileJob in job.FileJobs.Values)
                {
                    if (fileJob.Status != DownloadStatus.COMPLETED)
                    {
                        continue;
                    }

                    // Guid.ToString gives the lowercase hyphenated form, so a resolved package id
                    // only matches when written in exactly that form.
                    if (resolvedPackages.TryGetValue(fileJob.FileId.ToString(), out PackageRepository.Client.Generated.Model.PackageDetails? package))
                    {
                        if (!Version.TryParse(package.VarVersion, out Version? version))
                        {
                            continue;
                        }

                        string filePath = Path.Combine(DownloadRepositoryFolder, fileJob.DestinationPath);
                        if (!File.Exists(filePath))
                        {
                            continue;
                        }

                        // Splits the full path into file name and directory for the device update.
                        var targetFile = new TargetFile(Path.GetFileName(filePath), Path.GetDirectoryName(filePath), -1, 0);
                        targetFiles[version] = targetFile;
                    }
                }
            }

            // Every resolved package must map to an existing file. Packages that share a version
            // collapse into one entry and also fail this check.
            if (targetFiles.Count != resolvedPackages.Count)
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to list downloaded firmware packages"), 0);
                return;
            }

            var fwUpdate = request.Device.FirmwareUpdate;
            if (!fwUpdate.TryInit(targetFiles))
            {
                RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Failed to initialize firmware update"), 0);
                return;
            }

            // The map entry and both event subscriptions are set before the update is queued, so
            // even the first event finds its request. AddOrUpdate lets a reused firmware update
            // object report for the newest request.
            m_updateMap.AddOrUpdate(fwUpdate, request, (_, oldValue) => request);
            fwUpdate.stateChanged += OnFwUpdateStateChanged;
            fwUpdate.uploadProgressChanged += OnFwUpdateUploadProgressChanged;

            // Only the request's own token is passed here, not the token linked with shutdown.
            fwUpdate.CancellationToken = request.CancellationToken;
            m_firmwareUpdateQueue.Add(fwUpdate);
        }
        catch (OperationCanceledException)
        {
            RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr("Update request cancelled"), 0);
        }
        catch (Exception ex)
        {
            RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.Failed, tr($"Error processing update: {ex.Message}"), 0);
        }
    }

    /// <summary>
    /// Translates device firmware states into reported statuses; Available is still reported as in
    /// progress. The state handler logs any state missing here as unknown, and the timer skips it.
    /// </summary>
    static readonly IReadOnlyDictionary<FirmwareUpdateState, DeviceUpdate.StatusEnum> s_stateMap = new Dictionary<FirmwareUpdateState, DeviceUpdate.StatusEnum>
    {
        [FirmwareUpdateState.Inited] = DeviceUpdate.StatusEnum.Queued,
        [FirmwareUpdateState.Queued] = DeviceUpdate.StatusEnum.Queued,
        [FirmwareUpdateState.Running] = DeviceUpdate.StatusEnum.InProgress,
        [FirmwareUpdateState.Booting] = DeviceUpdate.StatusEnum.InProgress,
        [FirmwareUpdateState.Available] = DeviceUpdate.StatusEnum.InProgress,
        [FirmwareUpdateState.Done] = DeviceUpdate.StatusEnum.Completed,
        [FirmwareUpdateState.Error] = DeviceUpdate.StatusEnum.Failed,
        [FirmwareUpdateState.Aborted] = DeviceUpdate.StatusEnum.Failed,
    };

    /// <summary>
    /// The tracker turns the per-file upload percentage into overall progress. Events for updates
    /// no longer in the map, such as finished ones, are ignored.
    /// </summary>
    private void OnFwUpdateUploadProgressChanged(IFirmwareUpdate fwUpdate, int progress)
    {
        if (!m_updateMap.TryGetValue(fwUpdate, out var request))
        {
            return;
        }

        int overallProgress = request.Progress.OnUploadProgress(progress, fwUpdate.CurrentUpload);

        var detail = CreateStatusDetail(fwUpdate, request);

        RaiseStateChanged(request.UpdateId, request.Fingerprint, DeviceUpdate.StatusEnum.InProgress, detail, overallProgress);
    }

    /// <summary>
    /// Leaving Queued starts the upload phase in the tracker. Done forces progress to 100 and
    /// records stats, while Available and Booting move the tracker to its next phases. Done, Error
    /// and Aborted unsubscribe and remove the entry, so that update gets no further events or timer
    /// ticks.
    /// </summary>
    private void OnFwUpdateStateChanged(IFirmwareUpdate fwUpdate, FirmwareUpdateState oldState, FirmwareUpdateState newState)
    {
        if (!m_updateMap.TryGetValue(fwUpdate, out var request))
        {
            return;
        }

        // Applies to any move out of Queued, whatever the new state is.
        if (oldState == FirmwareUpdateState.Queued)
        {
            request.Progress.OnStateChanged(State.Uploading, fwUpdate.CurrentUpload);
        }

        if (s_stateMap.TryGetValue(newState, out var mapped))
        {
            int overallProgress = request.Progress.Progress;

            switch (newState)
            {
                case FirmwareUpdateState.Done:
                    request.Progress.OnStateChanged(State.Available, fwUpdate.CurrentUpload);
                    overallProgress = 100;

                    // Store update duration statistics
                    StoreStatistics(request);
                    break;
                case FirmwareUpdateState.Available:
                    overallProgress = request.Progress.OnStateChanged(State.Available, fwUpdate.CurrentUpload);
                    break;
                case FirmwareUpdateState.Booting:
                    overallProgress = request.Progress.OnStateChanged(State.Rebooting, fwUpdate.CurrentUpload);
                    break;
            }

            var detail = CreateStatusDetail(fwUpdate, request);

            RaiseStateChanged(request.UpdateId, request.Fingerprint, mapped, detail, overallProgress);

            // cleanup
            if (newState == FirmwareUpdateState.Done || newState == FirmwareUpdateState.Error || newState == FirmwareUpdateState.Aborted)
            {
                fwUpdate.stateChanged -= OnFwUpdateStateChanged;
                fwUpdate.uploadProgressChanged -= OnFwUpdateUploadProgressChanged;
                m_updateMap.TryRemove(fwUpdate, out _);
            }
        }
        else
        {
            m_logger.LogWarning($"Unknown firmware update state: {newState}");
        }
    }

    /// <summary>
    /// Every second, resends each active update's state and the tracker's current progress, so
    /// status text keeps refreshing between device events. ToArray takes a snapshot, so handlers
    /// can add or remove entries during the loop without disturbing it.
    /// </summary>
    private void OnTimedPhaseTick(object? state)
    {
        foreach (var kvp in m_updateMap.ToArray())
        {
            var fwUpdate = kvp.Key;
            var request = kvp.Value;

            if (s_stateMap.TryGetValue(fwUpdate.State, out var mapped))
            {
                int overallProgress = request.Progress.Progress;

                var detail = CreateStatusDetail(fwUpdate, request);

                RaiseStateChanged(request.UpdateId, request.Fingerprint, mapped, detail, overallProgress);
            }
        }
    }

    /// <summary>
    /// Walks dependencies depth-first, with the resolved dictionary acting as a visited set, so
    /// shared or cyclic dependencies are fetched once and recursion ends. Only dependencies newer
    /// than the current firmware are followed, and those without a version are skipped. Example: on
    /// 1.5, dependencies 1.2 and 2.0 lead to fetching only 2.0.
    /// </summary>
    private async Task<bool> ResolvePackageWithDependenciesAsync(
        string packageId,
        Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails> resolved,
        Version currentFwVersion,
        CancellationToken cancellationToken)
    {
        if (resolved.ContainsKey(packageId))
        {
            return true;
        }

        var apiResp = await m_packageApi.GetPackageAsync(packageId, cancellationToken);

        if (apiResp is not { IsOk: true } || !apiResp.TryOk(out var packageResp) || packageResp is null)
        {
            m_logger.LogError($"Failed to retrieve package details for {packageId}");
            return false;
        }

        // Stored before its dependencies are walked, so a cycle that leads back here returns true
        // instead of recursing again.
        resolved[packageId] = packageResp!;

        if (packageResp!.Dependencies is null)
        {
            return true;
        }

        foreach (var dep in packageResp.Dependencies)
        {
            // A malformed dependency version makes the Version constructor throw, and the
            // exception propagates to the caller's generic catch.
            var depVersion = dep.VarVersion is null ? null : new Version(dep.VarVersion);
            if (!(depVersion is not null && depVersion > currentFwVersion))
            {
                continue;
            }

            // Recursively resolve dependency
            var ok = await ResolvePackageWithDependenciesAsync(dep.PackageId, resolved, currentFwVersion, cancellationToken);
            if (!ok)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Creates one download job for all packages that have an artifact. Package ids must parse as
    /// Guids, or Guid.Parse throws. SHA-256 is preferred over SHA-1, and with neither an empty hash
    /// is sent with SHA-1 as the algorithm. The method then waits for the job to finish.
    /// </summary>
    private async Task<bool> DownloadPackagesAsync(string updateId, SystemFingerprint fingerprint, Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails> packages, UpdateProgressTracker progress, CancellationToken cancellationToken)
    {
        // Prepare files for job
        List<DownloadFileRequest> files = [];
        foreach (var kvp in packages)
        {
            var artifact = kvp.Value.Artifact;
            if (artifact is null)
            {
                continue;
            }

            files.Add(new DownloadFileRequest(
                fileId: Guid.Parse(kvp.Key),
                sourceUrl: artifact.Url,
                hash: artifact.Sha256 ?? artifact.Sha1 ?? string.Empty,
                hashAlgorithm: artifact.Sha256 is not null ? DownloadFileRequest.HashAlgorithmEnum.Sha256 : DownloadFileRequest.HashAlgorithmEnum.Sha1
            ));
        }

        CreateDownloadRequest createReq = new(files);
        var createApiResp = await m_downloadsApi.CreateDownloadJobAsync(createReq, cancellationToken);

        if (createApiResp is not { IsAccepted: true } || !createApiResp.TryAccepted(out CreateDownloadAccepted? created) || created?.DownloadId is null)
        {
            return false;
        }

        if (!(await MonitorDownloadJobAsync(updateId, fingerprint, created.DownloadId, progress, cancellationToken)))
        {
            return false;
        }

        RaiseStateChanged(updateId, fingerprint, DeviceUpdate.StatusEnum.Downloading, tr("Firmware files downloaded"), progress.Progress);
        return true;
    }

    /// <summary>
    /// Checks the job once a second. It returns true only on COMPLETED, and false on FAILED,
    /// CANCELLED or an unreadable response. Cancellation throws from Task.Delay. Events are raised
    /// only when overall progress rises: polls of 10, 10 and 15 give events for 10 and 15, and the
    /// start value of -1 lets even a first 0 through.
    /// </summary>
    private async Task<bool> MonitorDownloadJobAsync(string updateId, SystemFingerprint fingerprint, Guid downloadId, UpdateProgressTracker progress, CancellationToken cancellationToken)
    {
        var downloadProgress = -1;
        while (!cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(1000, cancellationToken);

            var statusResp = await m_downloadsApi.GetDownloadJobAsync(downloadId, cancellationToken);

            if (statusResp is not { IsOk: true } || !statusResp.TryOk(out DownloadJob? job) || job is null)
            {
                return false;
            }

            if (job.Status == DownloadStatus.COMPLETED)
            {
                return true;
            }

            if (job.Status == DownloadStatus.FAILED || job.Status == DownloadStatus.CANCELLED)
            {
                return false;
            }

            var overallProgress = progress.OnDownload(job.ProgressPercent);

            if (downloadProgress < overallProgress)
            {
                RaiseStateChanged(updateId, fingerprint, DeviceUpdate.StatusEnum.Downloading, tr("Downloading updates"), overallProgress);
                downloadProgress = overallProgress;
            }
        }

        return false;
    }

    /// <summary>
    /// The single place where update events are raised; Failed statuses are also logged as errors.
    /// </summary>
    private void RaiseStateChanged(string updateId, SystemFingerprint fingerprint, DeviceUpdate.StatusEnum status, string detail, int progress)
    {
        if (status == DeviceUpdate.StatusEnum.Failed)
        {
            m_logger.LogError($"Update [{updateId}] Status {status} message {detail}");
        }
        UpdateStateChanged?.Invoke(this, new UpdateStateChangedEventArgs(updateId, fingerprint, status, detail, progress));
    }
    /// <summary>
    /// A package counts as present when its key is among the file job keys of completed jobs whose
    /// file exists under the download folder. A null or non-OK listing leaves that list empty, so
    /// every package is downloaded. No cancellation token is passed here.
    /// </summary>
    private async Task<Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails>> PackagesToDownload(Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails> packagesToInstall)
    {
        var listApiResp = await m_downloadsApi.ListDownloadJobsOrDefaultAsync();
        List<string> filesUploaded = [];
        if (listApiResp is not null && listApiResp.TryOk(out var listResp))
        {
            foreach (var kvp in listResp)
            {
                foreach (var fileJobKvp in kvp.Value.FileJobs)
                {
                    if (fileJobKvp.Value.Status == DownloadStatus.COMPLETED)
                    {
                        string filePath = Path.Combine(DownloadRepositoryFolder, fileJobKvp.Value.DestinationPath);
                        if (File.Exists(filePath))
                        {
                            filesUploaded.Add(fileJobKvp.Key);
                        }
                    }
                }
            }
        }

        Dictionary<string, PackageRepository.Client.Generated.Model.PackageDetails> packagesToDownload = [];
        foreach (var kvp in packagesToInstall)
        {
            bool toDownload = !filesUploaded.Contains(kvp.Key);

            if (toDownload)
            {
                packagesToDownload.Add(kvp.Key, kvp.Value);
            }
        }

        return packagesToDownload;
    }

    /// <summary>
    /// Adds one sample per version from the tracker's estimates, creating device and version
    /// entries as needed under the lock. The totals are persisted only when Dispose runs.
    /// </summary>
    private void StoreStatistics(UpdateRequest request)
    {
        foreach (var estimate in request.Progress.CycleEstimates)
        {
            var deviceType = request.Device.Type;
            var version = estimate.Key;

            lock (m_phaseDurationStats)
            {
                if (!m_phaseDurationStats.TryGetValue(deviceType, out var versionDict))
                {
                    versionDict = new Dictionary<Version, PhaseDurationStats>();
                    m_phaseDurationStats[deviceType] = versionDict;
                }

                if (!versionDict.TryGetValue(version, out var stats))
                {
                    stats = new PhaseDurationStats(TimeSpan.FromSeconds(estimate.Value.UploadSeconds), TimeSpan.FromSeconds(estimate.Value.FlashingSeconds), TimeSpan.FromSeconds(estimate.Value.RebootSeconds));
                    versionDict[version] = stats;
                }
                else
                {
                    stats.Update(TimeSpan.FromSeconds(estimate.Value.UploadSeconds), TimeSpan.FromSeconds(estimate.Value.FlashingSeconds), TimeSpan.FromSeconds(estimate.Value.RebootSeconds));
                }
            }
        }
    }

    /// <summary>
    /// Builds the status text from the firmware state and appends " (intermediate step)" when the
    /// version being uploaded is an intermediate one. Example: going from 1.0 to 3.0 through 2.0,
    /// uploading 2.0 reads "Updating to v2.0 (intermediate step)".
    /// </summary>
    private string CreateStatusDetail(IFirmwareUpdate fwUpdate, UpdateRequest request)
    {
        var updatingString = fwUpdate.CurrentUpload is null ? tr("Updating") : $"{tr("Updating to")} v{fwUpdate.CurrentUpload}";
        var restartString = tr("Restarting...");
        var completedString = tr("Completed");
        string baseString = fwUpdate.State switch
        {
            FirmwareUpdateState.Inited => updatingString,
            FirmwareUpdateState.Queued => updatingString,
            FirmwareUpdateState.Running => updatingString,
            FirmwareUpdateState.Booting => restartString,
            FirmwareUpdateState.Available => completedString,
            FirmwareUpdateState.Done => completedString,
            FirmwareUpdateState.Error => $"{tr("Failed")}: {fwUpdate.StateMessage}",
            FirmwareUpdateState.Aborted => $"{tr("Aborted")}: {fwUpdate.StateMessage}",
            _ => $"{tr("Unknown state")}: {fwUpdate.State}",
        };

        string intermediate = fwUpdate.CurrentUpload is not null && request.IntermediateVersions.Contains(fwUpdate.CurrentUpload) ? tr(" (intermediate step)") : string.Empty;

        return baseString + intermediate;
    }
}
#pragma warning restore CA1416
