/*
 * One HTTP exchange with the package repository as an IApiResponse: status, headers, reason
 * phrase and URI from the messages, body, path template and request time from the caller, and the
 * JSON options for the derived response classes that read the body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Mivotra.PackageRepository.Client.Generated.Client
{
    /// <summary>
    /// API Response
    /// </summary>
    public class ApiResponse : IApiResponse
    {
        /// <summary>The JSON options the body is read with</summary>
        protected JsonSerializerOptions _jsonSerializerOptions;

        /// <inheritdoc />
        public HttpStatusCode StatusCode { get; }

        /// <inheritdoc />
        public string RawContent { get; protected set; }

        /// <summary>The body as a stream (octet-stream and zip responses)</summary>
        public Stream RawStreamContent { get; protected set; }

        /// <inheritdoc />
        public bool IsSuccessStatusCode { get; }

        /// <inheritdoc />
        public string ReasonPhrase { get; }

        /// <inheritdoc />
        public DateTime DownloadedAt { get; } = DateTime.UtcNow;

        /// <inheritdoc />
        public HttpResponseHeaders Headers { get; }

        /// <inheritdoc />
        public DateTime RequestedAt { get; }

        /// <inheritdoc />
        public string Path { get; }

        /// <inheritdoc />
        public Uri RequestUri { get; }

        /// <summary>
        /// Construct the response using an HttpResponseMessage
        /// </summary>
        public ApiResponse(HttpRequestMessage httpRequestMessage, HttpResponseMessage httpResponseMessage, string rawContent, Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions)
        {
            StatusCode = httpResponseMessage.StatusCode;
            Headers = httpResponseMessage.Headers;
            IsSuccessStatusCode = httpResponseMessage.IsSuccessStatusCode;
            ReasonPhrase = httpResponseMessage.ReasonPhrase;
            RawContent = rawContent;
            RawStreamContent = rawStreamContent;
            Path = path;
            RequestUri = httpRequestMessage.RequestUri;
            RequestedAt = requestedAt;
            _jsonSerializerOptions = jsonSerializerOptions;
        }
    }
}
