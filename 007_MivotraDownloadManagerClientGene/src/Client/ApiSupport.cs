/*
 * The small support types the API classes share: the IApi and IApiFactory contracts, the event
 * arguments of a failed call, the provider that hands the configured JSON options to every API,
 * the cookie container registered for the clients, and header and parameter formatting.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// Any API class
    /// </summary>
    public interface IApi
    {
        /// <summary>The HttpClient the API sends its requests with</summary>
        HttpClient HttpClient { get; }
    }

    /// <summary>
    /// Creates API classes from the service provider
    /// </summary>
    public interface IApiFactory
    {
        /// <summary>Resolves the API of the given type</summary>
        IResult Create<IResult>() where IResult : IApi;
    }

    /// <summary>
    /// Event arguments of a call that threw
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>The exception of the failed call</summary>
        public Exception Exception { get; }

        /// <summary>Wraps the exception</summary>
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// Hands the JSON options (with the model converters) to the API classes
    /// </summary>
    public class JsonSerializerOptionsProvider
    {
        /// <summary>The options</summary>
        public JsonSerializerOptions Options { get; }

        /// <summary>Wraps the options</summary>
        public JsonSerializerOptionsProvider(JsonSerializerOptions options)
        {
            Options = options;
        }
    }

    /// <summary>
    /// The cookies shared by the API clients
    /// </summary>
    public sealed class CookieContainer
    {
        /// <summary>The cookie container</summary>
        public System.Net.CookieContainer Value { get; } = new System.Net.CookieContainer();
    }

    /// <summary>
    /// Formatting helpers for requests
    /// </summary>
    public static class ClientUtils
    {
        /// <summary>
        /// Picks the content type of a request body: the first JSON type of the list, else the
        /// first one, or null for an empty list.
        /// </summary>
        public static string SelectHeaderContentType(string[] contentTypes)
        {
            if (contentTypes == null || contentTypes.Length == 0)
                return null;

            return contentTypes.FirstOrDefault(IsJsonMime) ?? contentTypes[0];
        }

        /// <summary>
        /// True for application/json and the +json types (e.g. application/problem+json)
        /// </summary>
        public static bool IsJsonMime(string mime)
        {
            if (string.IsNullOrWhiteSpace(mime))
                return false;

            string mediaType = mime.Split(';')[0].Trim().ToLowerInvariant();
            return mediaType == "application/json" || (mediaType.StartsWith("application/") && mediaType.EndsWith("+json"));
        }

        /// <summary>
        /// Writes a parameter as text: dates with the given format, booleans in lower case, the
        /// rest with the invariant culture.
        /// </summary>
        public static string ParameterToString(object obj, string format)
        {
            if (obj is DateTime dateTime)
                return dateTime.ToString(format, CultureInfo.InvariantCulture);

            if (obj is DateTimeOffset dateTimeOffset)
                return dateTimeOffset.ToString(format, CultureInfo.InvariantCulture);

            if (obj is bool boolean)
                return boolean ? "true" : "false";

            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }
    }
}
