/*
 * Derives download status, progress and change events from the per-file entries of download jobs.
 * ResolveFileJobEvents applies a caller's change to one file job, recomputes the parent job's
 * status, percentage and timestamp from all its file jobs, and returns up to two payloads, one for
 * the file and one for the job. GetBatchStatus folds a set of file statuses into one job status.
 * ResolveGlobalDownloadState sums up a list of jobs as one state, with the ids of Downloading jobs
 * and of unfinished files.
 */
using Mivotra.DownloadManager.Server.Generated.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    internal class StateHelper
    {
        internal static (DownloadEventPayload? downloadStateChangedEvent, DownloadEventPayload? downloadJobChangedEvent) ResolveFileJobEvents(DownloadJob downloadJob, FileJob fileJob, Action<FileJob> update)
        {
            DownloadEventPayload? downloadStateChangedEvent = null;
            DownloadEventPayload? downloadJobChangedEvent = null;

            // These values are taken before update runs, because update changes fileJob in place
            // and the comparison needs the old values.
            var oldBytesDownloaded = fileJob.BytesDownloaded;
            var oldStatus = fileJob.Status;
            update(fileJob);

            // Retry is offered only while the file is in Error; the flag is recomputed after every
            // update.
            fileJob.CanRetry = fileJob.Status == DownloadStatus.Error;

            // Raise Downloading event if bytes have been updated
            DownloadEventType fileJobEventType = DownloadEventType.None;

            // Progress wins over a status change. For example, Queued→Downloading with bytes 0→512
            // yields DownloadingFile, not DownloadStatusChanged.
            if (fileJob.Status == DownloadStatus.Downloading && oldBytesDownloaded < fileJob.BytesDownloaded)
            {
                fileJobEventType = DownloadEventType.DownloadingFile;
            }
            else
            if (oldStatus != fileJob.Status)
            {
                if (fileJob.Status == DownloadStatus.Finished)
                {
                    fileJobEventType = DownloadEventType.DownloadedFile;
                }
                else
                {
                    fileJobEventType = DownloadEventType.DownloadStatusChanged;
                }
            }

            // No file payload is made when the status is unchanged and bytes did not grow while
            // Downloading; for example, bytes changing while Paused produce nothing.
            if (fileJobEventType != DownloadEventType.None)
            {
                downloadJobChangedEvent = new DownloadEventPayload
                {
                    EventType = fileJobEventType,
                    Timestamp = DateTime.UtcNow,
                    DownloadId = downloadJob.DownloadId,
                    FileId = fileJob.FileId,
                    BytesDownloaded = fileJob.BytesDownloaded,
                    TotalBytes = fileJob.TotalBytes,
                    ProgressPercent = fileJob.TotalBytes > 0 ? (float)Math.Round(fileJob.BytesDownloaded / (double)fileJob.TotalBytes * 100, 2) : 0
                };
            }

            // Determine the overall status
            DownloadEventType downloadEventType = DownloadEventType.None;

            var oldDownloadStatus = downloadJob.Status;
            // The job status depends only on which statuses occur among its files, because the
            // HashSet collapses duplicates.
            var overallStatus = GetBatchStatus(new HashSet<DownloadStatus>(downloadJob.FileJobs.Values.Select(f => f.Status)));

            // Update total and downloaded bytes for the overall batch
            var totalBytes = downloadJob.FileJobs.Values.Sum(f => f.TotalBytes);
            var bytesDownloaded = downloadJob.FileJobs.Values.Sum(f => f.BytesDownloaded);
            // Example: 1,536 of 4,096 bytes gives 37.5. A zero total gives 0 instead of dividing
            // by zero.
            var progressPercent = totalBytes > 0 ? (float)Math.Round(bytesDownloaded / (double)totalBytes * 100, 2) : 0;

            // The job is changed in place even when no event is returned, and UpdatedAt moves
            // forward on every call.
            downloadJob.Status = overallStatus;
            downloadJob.ProgressPercent = progressPercent;
            downloadJob.UpdatedAt = DateTime.UtcNow;

            // Raise DownloadStatusChanged event if status has changed
            if (oldDownloadStatus != overallStatus)
            {
                // The job payload is made only when the status changes; progress alone is carried
                // only by the file payload.
                if (overallStatus == DownloadStatus.Finished)
                {
                    downloadEventType = DownloadEventType.Downloaded;
                }
                else
                {
                    downloadEventType = DownloadEventType.DownloadStatusChanged;
                }
                downloadStateChangedEvent = new DownloadEventPayload
                {
                    EventType = downloadEventType,
                    Timestamp = DateTime.UtcNow,
                    DownloadId = downloadJob.DownloadId,
                    BytesDownloaded = bytesDownloaded,
                    TotalBytes = totalBytes,
                    ProgressPercent = progressPercent
                };
            }

            return (downloadStateChangedEvent, downloadJobChangedEvent);
        }

        /// <summary>
        /// The checks run in order. Any Queued or Downloading file gives Downloading; otherwise all
        /// Finished gives Finished, then any Error gives Error, then any Paused gives Paused, and
        /// Pending is the remainder. For example, {Finished, Error, Paused} gives Error.
        /// </summary>
        internal static DownloadStatus GetBatchStatus(HashSet<DownloadStatus> statuses)
        {
            if (statuses.Contains(DownloadStatus.Queued) || statuses.Contains(DownloadStatus.Downloading))
            {
                return DownloadStatus.Downloading;
            }

            // All is true for an empty set, so a job with no file jobs reports Finished.
            if (statuses.All(s => s is DownloadStatus.Finished))
            {
                return DownloadStatus.Finished;
            }

            if (statuses.Contains(DownloadStatus.Error))
            {
                return DownloadStatus.Error;
            }

            if (statuses.Contains(DownloadStatus.Paused))
            {
                return DownloadStatus.Paused;
            }

            return DownloadStatus.Pending;
        }

        /// <summary>
        /// A null list gives NoDownload with empty id lists.
        /// </summary>
        internal static GlobalDownloadState ResolveGlobalDownloadState(List<DownloadJob> downloadJobs)
        {
            GlobalState globalState = GlobalState.NoDownload;

            List<Guid> activeDownloads = [];
            List<Guid> missingDownloads = [];

            if (downloadJobs != null)
            {
                activeDownloads = [.. downloadJobs.Where(j => j.Status == DownloadStatus.Downloading).Select(j => j.DownloadId)];
                // Every file job that is not Finished counts as missing, across all jobs, whether
                // it is Queued, Paused or Error.
                missingDownloads = [.. downloadJobs.SelectMany(j => j.FileJobs.Values).Where(fj => fj.Status != DownloadStatus.Finished).Select(fj => fj.FileId)];
                // Ongoing takes precedence over Failed. Failed is decided from file statuses, not
                // from the jobs' own statuses.
                if (downloadJobs.Any(j => j.Status == DownloadStatus.Downloading))
                {
                    globalState = GlobalState.Ongoing;
                }
                else if (downloadJobs.SelectMany(j => j.FileJobs.Values).Any(fj => fj.Status == DownloadStatus.Error))
                {
                    globalState = GlobalState.Failed;
                }
                else
                {
                    // A non-empty list with nothing Downloading, no file in Error and not all jobs
                    // Finished stays NoDownload; all jobs Paused is an example.
                    if (downloadJobs.Count > 0)
                    {
                        if (downloadJobs.All(j => j.Status == DownloadStatus.Finished))
                        {
                            globalState = GlobalState.Complete;
                        }
                    }
                    else
                    {
                        globalState = GlobalState.NoDownload;
                    }
                }
            }
            return new GlobalDownloadState
            {
                State = globalState,
                MissingFiles = missingDownloads,
                ActiveDownloads = activeDownloads
            };
        }
    }
}
