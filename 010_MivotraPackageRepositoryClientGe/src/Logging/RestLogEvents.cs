/*
 * Logging event ids of the package-repository client: completed, failed and undeserializable
 * API requests.
 */
using Microsoft.Extensions.Logging;

namespace Mivotra.PackageRepository.Client.Generated.Logging
{
	internal static class RestLogEvents
	{
		internal static readonly EventId ApiRequestCompleted = new EventId(3000, nameof(ApiRequestCompleted));
		internal static readonly EventId ApiRequestFailed = new EventId(3001, nameof(ApiRequestFailed));
		internal static readonly EventId ApiDeserializationFailed = new EventId(3002, nameof(ApiDeserializationFailed));
	}
}
