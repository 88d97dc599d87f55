using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadEvents
{
    /// <summary>
    ///     Publishes events to the event queue in one go.
    /// </summary>
    Task PublishEventsAsync(
        DownloadEventPayload? downloadJobEvent,
        DownloadEventPayload? fileJobEvent,
        CancellationToken cancellationToken);
}
