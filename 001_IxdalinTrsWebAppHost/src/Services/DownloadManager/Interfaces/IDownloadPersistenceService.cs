using System.Collections.Concurrent;
using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadPersistenceService
{
    /// <summary>
    ///     Loads the download jobs from downloads.json under the downloads root, else from its
    ///     .backup copy. If neither can be read, an empty ConcurrentDictionary is returned.
    /// </summary>
    Task<ConcurrentDictionary<Guid, DownloadJob>> LoadDownloadsFromFile(
        CancellationToken cancellationToken);

    /// <summary>
    ///     Writes contents to downloads.json under the downloads root, keeping the previous file
    ///     as its .backup copy.
    /// </summary>
    Task WriteJsonToFile(
        byte[] jsonDump,
        CancellationToken cancellationToken);
}
