/*
 * Declares a download manager that runs as a hosted service, starting and stopping with the host.
 * It creates and cancels download jobs, retries single file jobs, and reports the overall state
 * and string-keyed listings of download and file jobs. Cancel and retry return a
 * DownloadManagerResult together with a status that may be null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivotra.DownloadManager.Server.Generated.Models;
using Microsoft.Extensions.Hosting;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

#pragma warning disable SA1600

/// <summary>
/// Outcome codes that come back with cancel and retry calls.
/// </summary>
public enum DownloadManagerResult
{
    NotFound,
    InvalidStatus,
    Accepted
}

public interface IDownloadManagerService : IHostedService
{
    Task<(Guid DownloadId, DownloadStatus DownloadStatus)> CreateDownloadJobAsync(CreateDownloadRequest createDownloadRequest);
    Task<(DownloadManagerResult, DownloadStatus? DownloadStatus)> CancelDownloadJobAsync(Guid downloadId);
    bool TryGetDownloadJob(Guid downloadId, out DownloadJob job);
    GlobalDownloadState GetDownloadState();
    FileJob FindFileJob(Guid fileId);
    IReadOnlyDictionary<string, DownloadJob> ListDownloadJobs();
    IReadOnlyDictionary<string, FileJob> ListFileJobs();
    Task<(DownloadManagerResult, DownloadStatus? DownloadStatus)> RetryFileJobAsync(Guid fileId, System.Threading.CancellationToken cancellationToken);
}
