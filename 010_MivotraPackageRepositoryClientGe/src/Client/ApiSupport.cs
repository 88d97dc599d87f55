/*
 * The small support types the package API shares: the IApi contract, the event arguments of a
 * response and of a failed call, the provider that hands the configured JSON options to the API,
 * the base of token types, and the choice of a request's content type.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace Mivotra.PackageRepository.Client.Generated.Client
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
    /// Event arguments of a response
    /// </summary>
    public class ApiResponseEventArgs : EventArgs
    {
        /// <summary>The api response</summary>
        public ApiResponse ApiResponse { get; }

        /// <summary>Wraps the response</summary>
        public ApiResponseEventArgs(ApiResponse apiResponse)
        {
            ApiResponse = apiResponse;
        }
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
    /// The base of every token type
    /// </summary>
    public abstract class TokenBase
    {
    }

    /// <summary>
    /// Formatting helpers for requests
    /// </summary>
    public static class ClientUtils
    {
        /// <summary>
        /// Picks the content type of a request body: the first JSON type of the list (plain or
        /// +json), else the first one, or null for an empty list.
        /// </summary>
        public static string SelectHeaderContentType(string[] contentTypes)
        {
            if (contentTypes == null || contentTypes.Length == 0)
                return null;

            return contentTypes.FirstOrDefault(IsJsonMime) ?? contentTypes[0];
        }

        /// <summary>
        /// True for application/json and the +json types
        /// </summary>
        public static bool IsJsonMime(string mime)
        {
            if (string.IsNullOrWhiteSpace(mime))
                return false;

            string mediaType = mime.Split(';')[0].Trim().ToLowerInvariant();
            return mediaType == "application/json" || (mediaType.StartsWith("application/") && mediaType.EndsWith("+json"));
        }
    }
}
