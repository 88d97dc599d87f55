using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

public interface IDownloadFileJobUpdater
{
    /// <summary>
    ///     Executes the given action as an atomic operation on the download job store.
    /// </summary>
    Task UpdateFileJob(Guid downloadId, Guid fileId, Action<FileJob>? update = null, bool storeState = true);
}
