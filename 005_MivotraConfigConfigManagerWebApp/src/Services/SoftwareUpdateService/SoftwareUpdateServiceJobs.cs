/*
 * Runs software update jobs: each job tracks per-device status for one update ID and streams
 * snapshots of that status to any number of channel subscribers. CreateJob registers a job and
 * then hands each valid target to the update service; targets that fail checks are marked Failed
 * right away. Progress events raised by the update service arrive in OnUpdateStateChanged, which
 * routes them by update ID to the matching job. The job then updates that device, recomputes
 * overall progress and status, and sends a copy of the result to every subscriber. When a job
 * reaches Completed or Failed, all subscriber channels are completed and dropped.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Services.SoftwareUpdateService;

/// <summary>
/// Orchestrates concurrent campaign jobs and exposes per-update channels.
/// This also hooks IUpdateService.UpdateStateChanged events.
/// </summary>
public sealed class SoftwareUpdateServiceJobs : IDisposable
{
    private readonly IDeviceService m_deviceService;
    private readonly IUpdateService m_updateService;
    private readonly ILogger m_logger;
    private readonly ConcurrentDictionary<string, UpdateJobState> m_jobs = new();
    private bool m_disposedValue;

    public SoftwareUpdateServiceJobs(
        ILoggerProvider loggerProvider,
        IDeviceService deviceService,
        IUpdateService updateService)
    {
        m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
        m_updateService = updateService ?? throw new ArgumentNullException(nameof(updateService));
        // The logger is created from the provider with a fixed category name; a null provider
        // throws ArgumentNullException.
        m_logger = (loggerProvider?.CreateLogger("SoftwareUpdateServiceJobs")) ?? throw new ArgumentNullException(nameof(loggerProvider));
        // This handler subscription keeps a reference from the update service to this object until
        // Dispose removes it.
        m_updateService.UpdateStateChanged += OnUpdateStateChanged;
    }

    private void OnUpdateStateChanged(
        object? sender,
        UpdateStateChangedEventArgs args)
    {
        // Events for update IDs with no registered job are ignored.
        if (m_jobs.TryGetValue(args.UpdateID, out UpdateJobState? job))
        {
            job.OnUpdateStateChanged(args.Fingerprint, args.Status, args.StatusDetail, args.Progress);
        }
    }

    public async Task<UpdateJobState> CreateJob(
        string updateId,
        UpdateRequest request,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(updateId))
        {
            // Both a null and an empty ID are rejected with ArgumentNullException.
            throw new ArgumentNullException(nameof(updateId));
        }

        // A null request, a null target list and an empty target list all throw
        // ArgumentNullException.
        if (request == null || request.Targets == null || request.Targets.Count == 0)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Any ScheduledFor value that is a real date counts as scheduled, and such a request is
        // rejected below.
        bool scheduled = request.ScheduledFor != default(DateTime)
            && request.ScheduledFor != DateTime.MinValue
            && request.ScheduledFor != DateTime.MaxValue;

        if (scheduled)
        {
            // Scheduling is not supported: treat as invalid.
            throw new InvalidOperationException("Scheduling not supported");
        }

        // Prepare the DeviceUpdate list (one per camera).
        List<DeviceUpdate> deviceUpdates = new List<DeviceUpdate>();
        // The response starts with Pending status and zero progress, and it holds the same list
        // that the loop below fills.
        UpdateResponse response = new UpdateResponse
        {
            UpdateId = updateId,
            Status = scheduled ? UpdateResponse.StatusEnum.Scheduled : UpdateResponse.StatusEnum.Pending,
            ScheduledFor = scheduled
                ? request?.ScheduledFor ?? default(DateTime)
                : default(DateTime),
            Progress = 0,
            Devices = deviceUpdates
        };

        foreach (UpdateRequestTargetsInner target in request.Targets)
        {
            DeviceUpdate du = new DeviceUpdate();
            du.SystemFingerprint = target.SystemFingerprint;
            du.PackageId = target.PackageId;
            du.Status = DeviceUpdate.StatusEnum.Pending;
            du.Progress = 0;
            deviceUpdates.Add(du);
        }

        // Create job state
        UpdateJobState job = new UpdateJobState(response, cancellationToken);
        // The job is registered before any target is handed over, so events the update service
        // raises while the loop is still running can find it. A duplicate updateId replaces the
        // earlier job, and events for that ID then go only to the new one.
        m_jobs[updateId] = job;

        // Start tasks for each target that is valid. Invalid targets are marked failed.
        foreach (UpdateRequestTargetsInner target in request.Targets)
        {
            // A null fingerprint also takes this branch, and the job's handler then throws
            // ArgumentNullException, which ends CreateJob after the job has already been
            // registered.
            if (target.SystemFingerprint is not SystemUuidFingerprint)
            {
                job.OnUpdateStateChanged(target.SystemFingerprint, DeviceUpdate.StatusEnum.Failed,
                    "Device system fingerprint must be of type SystemUuidFingerprint.", 0);
                continue;
            }

            // Devices are looked up one at a time. A device that is found gets a Pending event
            // sent through the same routing handler as service events, and its request is then
            // passed to the update service with the caller's token.
            IDeviceModel? deviceModel = await m_deviceService.SearchDevice(((SystemUuidFingerprint)target.SystemFingerprint).SystemId);
            if (deviceModel == null)
            {
                job.OnUpdateStateChanged(target.SystemFingerprint, DeviceUpdate.StatusEnum.Failed,
                    $"Camera {((SystemUuidFingerprint)target.SystemFingerprint).SystemId} not found.", 0);
                continue;
            }

            // Raise initial pending state
            OnUpdateStateChanged(
                this,
                new UpdateStateChangedEventArgs(
                    updateId,
                    target.SystemFingerprint,
                    DeviceUpdate.StatusEnum.Pending,
                    null,
                    0));

            // Hand the request over to the update service
            m_updateService.AddUpdateRequest(updateId, deviceModel, target.SystemFingerprint,
                target.PackageId, cancellationToken);
        }

        // The job is returned only after every target has been processed, so some devices may
        // already report progress by then.
        return job;
    }

    /// <summary>
    /// Try get job state by updateId.
    /// </summary>
    public bool TryGetJob(
        string updateId,
        out UpdateJobState? job)
    {
        // Jobs stay in the dictionary after they finish and are only removed by Dispose, so
        // finished jobs can still be looked up.
        return m_jobs.TryGetValue(updateId, out job);
    }

    /// <summary>
    /// Get all snapshots (for spontaneous status lookups).
    /// </summary>
    public IReadOnlyList<UpdateResponse> GetAllSnapshots()
    {
        // These are the live Response objects, not DeepCopy snapshots, and they are read without
        // taking each job's lock.
        return m_jobs.Values.Select(j => j.Response).ToList();
    }

    #region job state

    /// <summary>
    /// Holds the aggregated response for one update and the channels that subscribe to it. Every
    /// change to the response or to the subscriber list happens under m_syncRoot.
    /// </summary>
    public sealed class UpdateJobState
    {
        private readonly object m_syncRoot = new();
        private readonly List<Channel<UpdateResponse>> m_subscribers = new();
        private readonly CancellationToken m_cancellationToken;
        /// <summary>
        /// This is set once a final state is reached, and it is never reset.
        /// </summary>
        private bool m_completed = false;

        public UpdateResponse Response { get; private set; }

        public UpdateJobState(
            UpdateResponse response,
            CancellationToken cancellationToken)
        {
            Response = response ?? throw new ArgumentNullException(nameof(response));
            m_cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Subscribe to this job; returns an unbounded channel.
        /// Each subscriber gets its own Channel instance.
        /// </summary>
        public Channel<UpdateResponse> Subscribe()
        {
            // Each channel allows only one reader. With synchronous continuations off, a write
            // made while the lock is held does not run the reader's continuation on the writing
            // thread.
            UnboundedChannelOptions options = new()
            {
                SingleReader = true,
                SingleWriter = false,
                AllowSynchronousContinuations = false
            };
            Channel<UpdateResponse> channel = System.Threading.Channels.Channel.CreateUnbounded<UpdateResponse>(options);

            lock (m_syncRoot)
            {
                // A subscriber that arrives after the job finished gets a channel that is already
                // complete and holds no items, so it must read Response to see the final state.
                if (m_completed)
                {
                    channel.Writer.TryComplete();
                    return channel;
                }

                // A new subscriber gets only the snapshots from later state changes; the current
                // state is not written to it.
                m_subscribers.Add(channel);
            }

            return channel;
        }

        /// <summary>
        /// Unsubscribe and remove the channel.
        /// </summary>
        public void Unsubscribe(
            Channel<UpdateResponse>? channel)
        {
            if (channel == null)
            {
                return;
            }

            lock (m_syncRoot)
            {
                // Removing a channel does not complete its writer, and removing a channel that is
                // not in the list does nothing.
                m_subscribers.Remove(channel);
            }
        }

        public void OnUpdateStateChanged(
            SystemFingerprint systemFingerprint,
            DeviceUpdate.StatusEnum status,
            string? statusDetail,
            int progress)
        {
            if (systemFingerprint == null)
            {
                throw new ArgumentNullException(nameof(systemFingerprint));
            }

            lock (m_syncRoot)
            {
                // If Devices is null, an empty list is used and stored back, which gives zero
                // progress and Pending status.
                List<DeviceUpdate> devices = Response.Devices ?? new List<DeviceUpdate>();
                // Devices are matched with the fingerprint's Equals. If nothing matches, no device
                // changes, but the totals are still recomputed and a snapshot is still sent.
                int index = devices.FindIndex(d => Equals(d.SystemFingerprint, systemFingerprint));
                if (index >= 0)
                {
                    DeviceUpdate.StatusEnum oldStatus = devices[index].Status;

                    devices[index].Status = status;
                    devices[index].StatusDetail = statusDetail;
                    devices[index].Progress = progress;
                    if (oldStatus == DeviceUpdate.StatusEnum.Pending &&
                        status != DeviceUpdate.StatusEnum.Pending)
                    {
                        // StartedAt is set the first time a device leaves Pending, and this
                        // includes a direct change from Pending to Failed.
                        devices[index].StartedAt = DateTime.UtcNow;
                    }
                    if (oldStatus != DeviceUpdate.StatusEnum.Completed &&
                        status == DeviceUpdate.StatusEnum.Completed)
                    {
                        // CompletedAt is set only when a device enters Completed, never when it
                        // fails.
                        devices[index].CompletedAt = DateTime.UtcNow;
                    }
                }

                // Recompute aggregated progress and overall status
                Response.Devices = devices;
                // The mean is truncated. For example, device progress of 100, 0 and 0 averages
                // 33.33, which gives 33.
                Response.Progress = devices.Count > 0
                    ? (int)devices.Average(d => d.Progress)
                    : 0;
                Response.Status = ComputeOverallStatus(devices);

                // Full record for subscribers
                UpdateResponse snapshot = DeepCopy(Response);

                // Fan out to all subscribers
                bool finalState = snapshot.Status == UpdateResponse.StatusEnum.Completed
                    || snapshot.Status == UpdateResponse.StatusEnum.Failed;
                // Every subscriber receives the same snapshot object, and TryWrite on a channel
                // that is already complete returns false without an error.
                foreach (Channel<UpdateResponse> channel in m_subscribers)
                {
                    channel.Writer.TryWrite(snapshot);

                    // Complete the channel on final state
                    if (finalState)
                    {
                        // The writer is completed after the final snapshot is written, so readers
                        // receive that snapshot before the channel ends.
                        channel.Writer.TryComplete();
                    }
                }

                if (finalState)
                {
                    m_completed = true;
                    // Later events still update Response after this point, but no subscriber is
                    // notified of them.
                    m_subscribers.Clear();
                }
            }
        }

        /// <summary>
        /// The copy gets its own device list and its own device entries, so later changes under the
        /// lock do not show up in snapshots already sent.
        /// </summary>
        private static UpdateResponse DeepCopy(
            UpdateResponse response)
        {
            // Copy the device list to avoid referencing mutable lists across threads.
            return new UpdateResponse
            {
                UpdateId = response.UpdateId,
                ScheduledFor = response.ScheduledFor,
                Progress = response.Progress,
                Status = response.Status,
                Devices = response.Devices?.Select(DeepCopy).ToList()
            };
        }

        private static DeviceUpdate DeepCopy(
            DeviceUpdate device)
        {
            return new DeviceUpdate
            {
                SystemFingerprint = device.SystemFingerprint,
                PackageId = device.PackageId,
                Status = device.Status,
                StatusDetail = device.StatusDetail,
                Progress = device.Progress,
                StartedAt = device.StartedAt,
                CompletedAt = device.CompletedAt
            };
        }

        /// <summary>
        /// The result is Failed only when at least one device failed and every device is Completed
        /// or Failed. For example, Completed plus Failed gives Failed. Failed plus Installing falls
        /// through to InProgress, and Failed plus Pending gives Pending. Completed requires every
        /// device to be Completed, and an empty list gives Pending.
        /// </summary>
        private static UpdateResponse.StatusEnum ComputeOverallStatus(
            IReadOnlyCollection<DeviceUpdate> devices)
        {
            if (devices.Count == 0)
            {
                return UpdateResponse.StatusEnum.Pending;
            }

            bool anyFailed = devices.Any(d => d.Status == DeviceUpdate.StatusEnum.Failed);
            if (anyFailed)
            {
                bool allTerminal = devices.All(d =>
                    d.Status == DeviceUpdate.StatusEnum.Completed
                    || d.Status == DeviceUpdate.StatusEnum.Failed);
                if (allTerminal)
                {
                    return UpdateResponse.StatusEnum.Failed;
                }
            }

            bool allCompleted = devices.All(d => d.Status == DeviceUpdate.StatusEnum.Completed);
            if (allCompleted)
            {
                return UpdateResponse.StatusEnum.Completed;
            }

            bool anyInProgress = devices.Any(d =>
                d.Status == DeviceUpdate.StatusEnum.Downloading ||
                d.Status == DeviceUpdate.StatusEnum.Installing);
            if (anyInProgress)
            {
                return UpdateResponse.StatusEnum.InProgress;
            }

            return UpdateResponse.StatusEnum.Pending;
        }
    }
    #endregion job state

    /// <summary>
    /// Later calls do nothing because of m_disposedValue. Subscriber channels are not completed
    /// here, so readers of unfinished jobs stay open.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!m_disposedValue)
        {
            if (disposing)
            {
                // dispose managed state (managed objects)
                m_jobs?.Clear();

                if (m_updateService != null)
                {
                    m_updateService.UpdateStateChanged -= OnUpdateStateChanged;
                }
            }

            m_disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
