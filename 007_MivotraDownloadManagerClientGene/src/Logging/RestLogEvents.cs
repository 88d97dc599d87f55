/*
 * Defines fixed logging event ids 3000 to 3003, each named after its field, for tagging log
 * entries about completed, failed, undeserializable and forbidden API requests.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace Mivotra.DownloadManager.Client.Generated.Logging
{
	internal static class RestLogEvents
	{
		/// <summary>
		/// The ids are consecutive, so a new event needs an unused number to stay filterable by id.
		/// </summary>
		internal static readonly EventId ApiRequestCompleted = new EventId(3000, nameof(ApiRequestCompleted));
		internal static readonly EventId ApiRequestFailed = new EventId(3001, nameof(ApiRequestFailed));
		internal static readonly EventId ApiDeserializationFailed = new EventId(3002, nameof(ApiDeserializationFailed));
		internal static readonly EventId ApiForbiddenWarning = new EventId(3003, nameof(ApiForbiddenWarning));
	}
}
