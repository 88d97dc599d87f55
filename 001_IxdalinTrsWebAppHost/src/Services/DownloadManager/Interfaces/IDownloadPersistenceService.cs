using System.Collections.Concurrent;
using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadPersistenceService
{
    /// <summary>
    ///     Loads a json dump from /var/lib/downloadmanager/download_jobs.json. If file or
    ///     parent directory doesn't exists, an empty ConcurrentDictionary is returned.
    /// </summary>
    Task<ConcurrentDictionary<Guid, DownloadJob>> LoadDownloadsFromFile(
        CancellationToken cancellationToken);

    /// <summary>
    ///     Writes contents to /var/lib/downloadmanager/download_jobs.json.
    /// </summary>
    Task WriteJsonToFile(
        byte[] jsonDump,
        CancellationToken cancellationToken);
}
