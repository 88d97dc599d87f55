using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadClient
{
    /// <summary>
    ///     Downloads a file ressource from a server. Updates Job state under the respective locks.
    ///     Must be robust enough to be interrupted and trigger cancellation via cancellation token.
    /// </summary>
    Task DownloadAsync(Guid downloadId, FileJob fj, CancellationToken cancellationToken);
}
