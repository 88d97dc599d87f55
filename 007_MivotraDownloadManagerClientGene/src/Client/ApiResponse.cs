/*
 * Wraps one HTTP exchange with the service as an IApiResponse. The constructor copies the status,
 * headers, success flag and reason phrase from the response message, the URI from the request, and
 * the content, path, request time and serializer options from its caller. DownloadedAt is set when
 * the object is created, so together with RequestedAt it spans the time the call took. The
 * serializer options are kept in a protected field for derived classes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// API Response
    /// </summary>
    public class ApiResponse : IApiResponse
    {
        /// <summary>
        /// The <see cref="JsonSerializerOptions"/> set in the constructor
        /// </summary>
        protected JsonSerializerOptions _jsonSerializerOptions;

        /// <summary>
        /// The <see cref="HttpStatusCode"/>
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The raw content
        /// </summary>
        public string RawContent { get; protected set; }

        /// <summary>
        /// The raw content stream
        /// </summary>
        public Stream RawStreamContent { get; protected set; }

        /// <summary>
        /// The IsSuccessStatusCode from the api response
        /// </summary>
        public bool IsSuccessStatusCode { get; }

        /// <summary>
        /// The reason phrase contained in the api response
        /// </summary>
        public string ReasonPhrase { get; }

        /// <summary>
        /// The DateTime when the response was created.
        /// </summary>
        public DateTime DownloadedAt { get; } = DateTime.UtcNow;

        /// <summary>
        /// The headers contained in the api response
        /// </summary>
        public HttpResponseHeaders Headers { get; }

        /// <summary>
        /// The DateTime when the request was retrieved.
        /// </summary>
        public DateTime RequestedAt { get; }

        /// <summary>
        /// The path of the HTTP request.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The <see cref="Uri"/> of the instigating HTTP request.
        /// </summary>
        public Uri RequestUri { get; }

        /// <summary>
        /// Construct the response using an HttpResponseMessage
        /// </summary>
        /// <param name="httpRequestMessage"></param>
        /// <param name="httpResponseMessage"></param>
        /// <param name="rawContent"></param>
        /// <param name="rawStreamContent"></param>
        /// <param name="path"></param>
        /// <param name="requestedAt"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        public ApiResponse(HttpRequestMessage httpRequestMessage, HttpResponseMessage httpResponseMessage, string rawContent, Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions)
        {
            // Headers holds a reference to the response message's own header collection.
            StatusCode = httpResponseMessage.StatusCode;
            Headers = httpResponseMessage.Headers;
            IsSuccessStatusCode = httpResponseMessage.IsSuccessStatusCode;
            ReasonPhrase = httpResponseMessage.ReasonPhrase;
            // Both content forms are stored exactly as passed, with no check that either of them
            // is set.
            RawContent = rawContent;
            RawStreamContent = rawStreamContent;
            Path = path;
            // The URI comes from the request message, not the response.
            RequestUri = httpRequestMessage.RequestUri;
            // The caller supplies RequestedAt, while DownloadedAt is stamped by its initializer
            // before this body runs; a request started 250 ms before construction gives a
            // difference of 250 ms.
            RequestedAt = requestedAt;
            // Kept for derived response types that deserialize the content with the same options.
            _jsonSerializerOptions = jsonSerializerOptions;
        }
    }
}
