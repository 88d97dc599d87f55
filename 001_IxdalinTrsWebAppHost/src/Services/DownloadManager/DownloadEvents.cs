/*
 * Forwards download progress events to the event broker, wrapping each payload in
 * DownloadJobEventStruct and tagging it with the namespace of the generated downloads controller.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.DownloadManager.Server.Generated.Models;
using Mivotra.DownloadManager.Server.Generated.Controllers;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    internal class DownloadEvents : IDownloadEvents
    {
        /// <summary>
        /// Falls back to an empty string when the controller type has no namespace.
        /// </summary>
        internal static readonly string EventNamespace =
            typeof(DownloadsApiController).Namespace ?? string.Empty;

        private readonly IEventBrokerService _eventBrokerService;
        public DownloadEvents(IEventBrokerService eventBrokerService)
        {
            _eventBrokerService = eventBrokerService;
        }

        /// <summary>
        /// Either payload may be null and is then skipped. The file-level event is published and
        /// awaited before the job-level one, so an exception from the first publish stops the
        /// second.
        /// </summary>
        public async Task PublishEventsAsync(DownloadEventPayload downloadJobEvent, DownloadEventPayload fileJobEvent, CancellationToken cancellationToken)
        {
            if (fileJobEvent != null)
            {
                await _eventBrokerService.PublishEventAsync(new DownloadJobEventStruct(fileJobEvent), EventNamespace, cancellationToken).ConfigureAwait(false);
            }

            if (downloadJobEvent != null)
            {
                await _eventBrokerService.PublishEventAsync(new DownloadJobEventStruct(downloadJobEvent), EventNamespace, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
