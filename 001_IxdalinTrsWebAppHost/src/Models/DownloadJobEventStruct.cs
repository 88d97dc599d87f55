/*
 * Supplies the content for an EventStruct built with the label "downloadJob": it holds one
 * DownloadEventPayload and serializes it as JSON into a stream.
 */
using Mivotra.DownloadManager.Server.Generated.Models;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    // Wraps DownloadEventPayload payload in an explicit envelope field.
    public sealed class DownloadJobEventStruct(DownloadEventPayload downloadJob) : EventStruct("downloadJob")
    {
        private readonly DownloadEventPayload downloadJob = downloadJob;

        /// <summary>
        /// Writes only the held payload object, with the caller's options and token; any label
        /// handling belongs to the base class.
        /// </summary>
        protected override async Task SerializeContent(Stream stream, JsonSerializerOptions jsonOptions, CancellationToken cancellationToken = default)
        {
            // Serialize the DownloadEventPayload explicitly
            await JsonSerializer.SerializeAsync(stream, downloadJob, jsonOptions, cancellationToken).ConfigureAwait(false);
        }
    }
}
