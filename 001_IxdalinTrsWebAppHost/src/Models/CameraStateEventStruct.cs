/*
 * Supplies the content for an EventStruct built with the label "camera": it holds one Camera and
 * serializes it as JSON into a stream.
 */
using Mivotra.Config.Openface.Generated.Models;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    // Wraps Camera payload in an explicit envelope field.
    public sealed class CameraStateEventStruct(Camera camera) : EventStruct("camera")
    {
        private readonly Camera camera = camera;

        /// <summary>
        /// Writes only the held Camera, using the caller's serializer options and cancellation
        /// token.
        /// </summary>
        protected override async Task SerializeContent(Stream stream, JsonSerializerOptions jsonOptions, CancellationToken cancellationToken = default)
        {
            // Serialize the Camera explicitly
            await JsonSerializer.SerializeAsync(stream, camera, jsonOptions, cancellationToken).ConfigureAwait(false);
        }
    }
}
