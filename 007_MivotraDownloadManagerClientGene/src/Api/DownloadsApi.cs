/*
 * Sends four calls to a download-job service over an injected HttpClient: cancel by id (DELETE),
 * create (POST), fetch by id (GET) and list (GET). Each *Async method builds the URI from the
 * client's BaseAddress, sets Accept headers, sends the request, and buffers the body as a string
 * or, for octet-stream and zip replies, as a rewound MemoryStream. It wraps that body in a nested
 * response class, logs timing, raises the success event on the shared events object and returns.
 * On any exception it logs, raises the error event and rethrows, while each *OrDefaultAsync turns
 * exceptions into null.
 */
#nullable enable
#pragma warning disable CS8618

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Logging;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public sealed class DownloadsApi : IDownloadsApi
    {
        /// <summary>
        /// Taken once from the options provider in the constructor and handed to every response
        /// object, so request bodies and response parsing use the same converters and naming
        /// policy.
        /// </summary>
        private JsonSerializerOptions _jsonSerializerOptions;
        /// <summary>
        /// Gets the <see cref="Microsoft.Extensions.Logging.ILoggerFactory"/> used in the <see cref="DownloadsApi"/>.
        /// </summary>
        public Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Gets the <see cref="Microsoft.Extensions.Logging.ILogger{DownloadsApi}"/> used in the <see cref="DownloadsApi"/>.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger<DownloadsApi> Logger { get; }

        /// <summary>
        /// Gets the <see cref="HttpClient"/> used in the <see cref="DownloadsApi"/>.
        /// </summary>
        public HttpClient HttpClient { get; }

        /// <summary>
        /// Gets the <see cref="DownloadsApiEvents"/>.
        /// </summary>
        public DownloadsApiEvents Events { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadsApi"/> class.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="loggerFactory"></param>
        /// <param name="httpClient"></param>
        /// <param name="jsonSerializerOptionsProvider"></param>
        /// <param name="downloadsApiEvents"></param>
        public DownloadsApi(Microsoft.Extensions.Logging.ILogger<DownloadsApi> logger, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, HttpClient httpClient, Mivotra.DownloadManager.Client.Generated.Client.JsonSerializerOptionsProvider jsonSerializerOptionsProvider, DownloadsApiEvents downloadsApiEvents)
        {
            // The provider's Options are read here once; each later call reuses this reference
            // instead of asking the provider again.
            _jsonSerializerOptions = jsonSerializerOptionsProvider.Options;
            LoggerFactory = loggerFactory;
            // The Logger property is filled from LoggerFactory here, not from the logger
            // parameter, so the category is always DownloadsApi as created by the factory.
            Logger = LoggerFactory.CreateLogger<DownloadsApi>();
            // This client's BaseAddress must be set before any call: each endpoint dereferences it
            // with the null-forgiving operator while building its URI.
            HttpClient = httpClient;
            // Shared by all four endpoints; each one calls an ExecuteOn* method on success and an
            // ExecuteOnError* method on failure.
            Events = downloadsApiEvents;
        }
        /// <summary>
        /// Runs after a cancel response has been built, just before the success event is raised,
        /// and writes one timing line under the ApiRequestCompleted event id.
        /// </summary>
        private void AfterCancelDownloadJobDefaultImplementation(ICancelDownloadJobApiResponse apiResponseLocalVar, Guid downloadId)
        {
            // The first value is the elapsed time between the response's RequestedAt and
            // DownloadedAt, left-aligned in nine characters by "{0,-9}". For example, 0.25
            // seconds, status OK and the template path give roughly "0.25      | OK |
            // /downloads/{downloadId}".
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Called from the catch block of CancelDownloadJobAsync, before the error event is raised
        /// and the exception is rethrown.
        /// </summary>
        private void OnErrorCancelDownloadJobDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, Guid downloadId)
        {
            // Logged under ApiRequestFailed with the exception attached, so its stack trace
            // appears in the log.
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Failure to comply resulted in a null response. 
        /// </summary>
        /// <param name="downloadId">Download ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="ICancelDownloadJobApiResponse"/?></returns>
        public async Task<ICancelDownloadJobApiResponse?> CancelDownloadJobOrDefaultAsync(Guid downloadId, CancellationToken cancellationToken = default)
        {
            // Delegates to CancelDownloadJobAsync, so the error log line and the error event still
            // fire before the exception reaches this catch.
            try
            {
                return await CancelDownloadJobAsync(downloadId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Every exception becomes a null result, including a cancelled token and an
                // ArgumentNullException; a null here therefore does not tell which failure
                // happened.
                return default;
            }
        }

        /// <summary>
        /// Cancel an accepted download job (DELETE /downloads/{downloadId})
        /// </summary>
        /// <param name="downloadId">Download ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="ICancelDownloadJobApiResponse"/></returns>
        public async Task<ICancelDownloadJobApiResponse> CancelDownloadJobAsync(Guid downloadId, CancellationToken cancellationToken = default)
        {
            // Declared outside the try so the catch block can report whatever path had been set on
            // it when the failure happened.
            UriBuilder uriBuilderLocalVar = new UriBuilder();

            try
            {
                // The request message is disposed when this block ends, which is after the
                // response object has been built from it and returned.
                using (HttpRequestMessage httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    // Scheme, host and port are copied from BaseAddress; if BaseAddress is null,
                    // the dereference throws inside the try and takes the error path.
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/downloads/{downloadId}" : HttpClient.BaseAddress.AbsolutePath + "/downloads/{downloadId}";
                    // UriBuilder escapes the braces when Path is set, so the placeholder is stored
                    // as "%7BdownloadId%7D" and must be replaced in that escaped form. A Guid
                    // prints as 36 hex digits and hyphens, so EscapeDataString leaves it
                    // unchanged.
                    uriBuilderLocalVar.Path = uriBuilderLocalVar.Path.Replace("%7BdownloadId%7D", Uri.EscapeDataString(downloadId.ToString()));


                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    // The server may answer with plain JSON or with a problem+json error body, so
                    // both media types are offered in the Accept header.
                    List<string> contentTypesLocalVar = new List<string>(2);
                    contentTypesLocalVar.Add("application/json");
                    contentTypesLocalVar.Add("application/problem+json");
                    for (int i = 0; i < contentTypesLocalVar.Count; i++)
                    {
                        string contentTypeVar = contentTypesLocalVar[i];
                        // The pattern asks for a type, a slash and an optional "+suffix". Both
                        // listed values match, "application/problem+json" as type "application",
                        // subtype "problem" and suffix "json", so each is kept as is; a value that
                        // did not match would be replaced by "application/json".
                        string contentTypeLocalVar = contentTypeVar is null || System.Text.RegularExpressions.Regex.IsMatch(contentTypeVar, @"^(.*?)/([^+]*?)(?:\+(.*?))?$") ? contentTypeVar : "application/json";

                        // Guards against null or blank entries, which would make the header value
                        // constructor throw.
                        if (!string.IsNullOrWhiteSpace(contentTypeLocalVar))
                        {
                            // Entries are added in list order and without quality values, so both
                            // media types carry equal weight.
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentTypeLocalVar));
                        }
        
                    }

                    // The cancel operation uses DELETE on the job's own URI; no body is attached.
                    httpRequestMessageLocalVar.Method = new HttpMethod("DELETE");

                    // Taken immediately before sending, so the recorded start time leaves out the
                    // URI and header building above.
                    DateTime requestedAtLocalVar = DateTime.UtcNow;

                    // SendAsync with the default completion option buffers the whole body before
                    // returning. A non-success status does not throw here, so 404, 409 or 503
                    // replies come back as response objects.
                    using (HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        // Only the media type is compared, without parameters such as charset; a
                        // missing Content-Type yields null and falls through to the string branch.
                        string? contentTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        // Octet-stream and zip bodies are kept as bytes, matched
                        // case-insensitively; every other media type, including JSON and
                        // problem+json, is read as text.
                        if (string.Equals(contentTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(contentTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStream = (await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false));

                            // If the Content-Type is a stream, write the content to a MemoryStream so that
                            // the StatusCode-specific parser interfaces can read the Stream whenever they are called.
                            responseStreamContentLocalVar = new MemoryStream(); // Will be disposed when the ApiResponse is disposed.
                            // Responses of type stream must be written into a new memory stream and returned to prevent
                            // from it being disposed when the responseMessage is disposed.
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            // Rewinds after the copy; without it a reader of the stream would
                            // start at the end and see no bytes.
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            // Non-binary bodies are read as a string, which the response class
                            // later deserializes; in this branch the stream value stays null.
                            responseContentLocalVar = (await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }

                        // The path argument is the template rather than the expanded URI, so log
                        // lines built from it group by endpoint instead of by job id.
                        var apiResponseLocalVar = new CancelDownloadJobApiResponse(LoggerFactory.CreateLogger<CancelDownloadJobApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/downloads/{downloadId}", requestedAtLocalVar, _jsonSerializerOptions);

                        // The timing line is written before the event, so a throwing event handler
                        // still leaves a completed-request line in the log.
                        AfterCancelDownloadJobDefaultImplementation(apiResponseLocalVar, downloadId);

                        // This call sits inside the try, so an exception from a handler goes to
                        // the catch block, fires the error hooks and is rethrown even though the
                        // HTTP call succeeded.
                        Events.ExecuteOnCancelDownloadJob(apiResponseLocalVar);
                        // Returned while both message objects are still alive; they are disposed
                        // as the using blocks unwind, which is why the body has already been
                        // copied out.
                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                // Passes the template and the path built so far, so the error hook receives both.
                OnErrorCancelDownloadJobDefaultImplementation(e, "/downloads/{downloadId}", uriBuilderLocalVar.Path, downloadId);
                // The error event is raised after the log line and before the rethrow, so handlers
                // see the exception before the caller does.
                Events.ExecuteOnErrorCancelDownloadJob(e);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
        /// <summary>
        /// Called first inside the try of CreateDownloadJobAsync, so a null request fails before
        /// any URI or HTTP work is done.
        /// </summary>
        private void ValidateCreateDownloadJob(CreateDownloadRequest createDownloadRequest)
        {
            // The ArgumentNullException is caught by the caller's catch block, so it is logged,
            // raised as an error event and then rethrown; CreateDownloadJobOrDefaultAsync turns it
            // into null.
            if (createDownloadRequest == null)
                throw new ArgumentNullException(nameof(createDownloadRequest));
        }

        /// <summary>
        /// Writes the same timing line as the other endpoints once the create response exists; the
        /// request argument is not part of the output.
        /// </summary>
        private void AfterCreateDownloadJobDefaultImplementation(ICreateDownloadJobApiResponse apiResponseLocalVar, CreateDownloadRequest createDownloadRequest)
        {
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Invoked from CreateDownloadJobAsync's catch block for validation, serialization,
        /// transport and event-handler failures alike.
        /// </summary>
        private void OnErrorCreateDownloadJobDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, CreateDownloadRequest createDownloadRequest)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Failure to comply resulted in a null response. 
        /// </summary>
        /// <param name="createDownloadRequest">Create a download job request</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="ICreateDownloadJobApiResponse"/?></returns>
        public async Task<ICreateDownloadJobApiResponse?> CreateDownloadJobOrDefaultAsync(CreateDownloadRequest createDownloadRequest, CancellationToken cancellationToken = default)
        {
            // Wraps CreateDownloadJobAsync; the error hooks run inside that call before this
            // method sees the exception.
            try
            {
                return await CreateDownloadJobAsync(createDownloadRequest, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A null request, a serialization error, a cancelled token and a network failure
                // all end up here as a null result.
                return default;
            }
        }

        /// <summary>
        /// Create a new download job for a source URL (POST /downloads)
        /// </summary>
        /// <param name="createDownloadRequest">Create a download job request</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="ICreateDownloadJobApiResponse"/></returns>
        public async Task<ICreateDownloadJobApiResponse> CreateDownloadJobAsync(CreateDownloadRequest createDownloadRequest, CancellationToken cancellationToken = default)
        {
            // Kept outside the try so the catch block can still read its Path, which is the
            // builder's default if the failure came before the path was set.
            UriBuilder uriBuilderLocalVar = new UriBuilder();

            try
            {
                // Validation runs before the request message exists, so nothing needs disposing
                // when it throws.
                ValidateCreateDownloadJob(createDownloadRequest);

                using (HttpRequestMessage httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // Same join rule as the other endpoints: a root base gives "/downloads", a
                    // base with path "/api" gives "/api/downloads". There is no placeholder here,
                    // so no replacement step follows.
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/downloads" : HttpClient.BaseAddress.AbsolutePath + "/downloads";

                    // The request is cast to object so it can be tested against Stream. A Stream
                    // is sent as raw bytes; anything else is serialized to JSON text with the
                    // shared options.
                    if ((object)createDownloadRequest is Stream createDownloadRequestStream)
                        httpRequestMessageLocalVar.Content = new StreamContent(createDownloadRequestStream);
                    else
                        httpRequestMessageLocalVar.Content = new StringContent(JsonSerializer.Serialize(createDownloadRequest, _jsonSerializerOptions));

                    // The URI is assigned after the body, but the order does not matter because
                    // nothing is sent until SendAsync below.
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    // The helper picks a request content type from the one offered; if it returns
                    // null, the content keeps the default header that StringContent or
                    // StreamContent set on construction.
                    var httpRequestContentType = Mivotra.DownloadManager.Client.Generated.Client.ClientUtils.SelectHeaderContentType(new string[] { "application/json" });
                    if (httpRequestContentType != null)
                    {
                        // This replaces the content's existing Content-Type header, for
                        // StringContent its default text/plain with charset, with the chosen media
                        // type.
                        httpRequestMessageLocalVar.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(httpRequestContentType);
                    }

                    // Same Accept pair as the other endpoints: a success body in JSON and error
                    // bodies in problem+json.
                    List<string> contentTypesLocalVar = new List<string>(2);
                    contentTypesLocalVar.Add("application/json");
                    contentTypesLocalVar.Add("application/problem+json");
                    for (int i = 0; i < contentTypesLocalVar.Count; i++)
                    {
                        string contentTypeVar = contentTypesLocalVar[i];
                        // Both fixed entries pass the media-type pattern, so both reach the Accept
                        // header unchanged; the "application/json" fallback only matters for an
                        // entry that fails it.
                        string contentTypeLocalVar = contentTypeVar is null || System.Text.RegularExpressions.Regex.IsMatch(contentTypeVar, @"^(.*?)/([^+]*?)(?:\+(.*?))?$") ? contentTypeVar : "application/json";

                        if (!string.IsNullOrWhiteSpace(contentTypeLocalVar))
                        {
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentTypeLocalVar));
                        }
        
                    }

                    // POST carries the serialized request in its body; the server's job id comes
                    // back in the response, not in the URI.
                    httpRequestMessageLocalVar.Method = new HttpMethod("POST");

                    // Start time for the timing log line, taken after the body was serialized so
                    // serialization time is not counted.
                    DateTime requestedAtLocalVar = DateTime.UtcNow;

                    // Response statuses such as 400, 403 or 503 are returned, not thrown; only
                    // transport failures, cancellation and timeouts raise here.
                    using (HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        string? contentTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        // Binary media types are checked case-insensitively; a reply without a
                        // Content-Type header goes to the string branch.
                        if (string.Equals(contentTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(contentTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStream = (await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false));

                            // If the Content-Type is a stream, write the content to a MemoryStream so that
                            // the StatusCode-specific parser interfaces can read the Stream whenever they are called.
                            responseStreamContentLocalVar = new MemoryStream(); // Will be disposed when the ApiResponse is disposed.
                            // Responses of type stream must be written into a new memory stream and returned to prevent
                            // from it being disposed when the responseMessage is disposed.
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            // Puts the memory stream back at its start so the response parsers
                            // read the whole body.
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            // Text bodies, including problem+json errors, are stored as a string
                            // for the status-specific parsers.
                            responseContentLocalVar = (await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }

                        // The response object receives the request, the response, whichever of the
                        // two body forms was filled, the template path, the start time and the
                        // shared serializer options.
                        var apiResponseLocalVar = new CreateDownloadJobApiResponse(LoggerFactory.CreateLogger<CreateDownloadJobApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/downloads", requestedAtLocalVar, _jsonSerializerOptions);

                        // Logs the completed request before handlers run, so a later handler
                        // failure does not hide it.
                        AfterCreateDownloadJobDefaultImplementation(apiResponseLocalVar, createDownloadRequest);

                        // Handler exceptions thrown here take the catch path below and reach the
                        // caller, even though a response was received.
                        Events.ExecuteOnCreateDownloadJob(apiResponseLocalVar);
                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                // Reports the template "/downloads" and the path that was built, along with the
                // original request object.
                OnErrorCreateDownloadJobDefaultImplementation(e, "/downloads", uriBuilderLocalVar.Path, createDownloadRequest);
                // Error handlers run after the log line and before the exception leaves the
                // method.
                Events.ExecuteOnErrorCreateDownloadJob(e);
                // Rethrows without resetting the stack trace, so callers of CreateDownloadJobAsync
                // see the original failure.
                throw;
            }
        }
        /// <summary>
        /// Logs elapsed time, status code and template path for a fetch-by-id response; the id is
        /// not part of the output.
        /// </summary>
        private void AfterGetDownloadJobDefaultImplementation(IGetDownloadJobApiResponse apiResponseLocalVar, Guid downloadId)
        {
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Receives the failing exception from GetDownloadJobAsync before its error event is
        /// raised.
        /// </summary>
        private void OnErrorGetDownloadJobDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, Guid downloadId)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Failure to comply resulted in a null response. 
        /// </summary>
        /// <param name="downloadId">Download ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="IGetDownloadJobApiResponse"/?></returns>
        public async Task<IGetDownloadJobApiResponse?> GetDownloadJobOrDefaultAsync(Guid downloadId, CancellationToken cancellationToken = default)
        {
            // Awaits the throwing variant; logging and the error event have already run by the
            // time an exception reaches this catch.
            try
            {
                return await GetDownloadJobAsync(downloadId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Swallows every exception type, so callers must treat null as "no response"
                // without knowing why.
                return default;
            }
        }

        /// <summary>
        /// Get the current status of a download job (GET /downloads/{downloadId})
        /// </summary>
        /// <param name="downloadId">Download ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="IGetDownloadJobApiResponse"/></returns>
        public async Task<IGetDownloadJobApiResponse> GetDownloadJobAsync(Guid downloadId, CancellationToken cancellationToken = default)
        {
            // Outside the try so its Path can be reported from the catch block.
            UriBuilder uriBuilderLocalVar = new UriBuilder();

            try
            {
                using (HttpRequestMessage httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // A BaseAddress whose absolute path is "/" gives "/downloads/{downloadId}"; a
                    // prefix such as "/v1" gives "/v1/downloads/{downloadId}".
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/downloads/{downloadId}" : HttpClient.BaseAddress.AbsolutePath + "/downloads/{downloadId}";
                    // The braces were percent-encoded when Path was set, so the search text is the
                    // encoded "%7BdownloadId%7D". The Guid is escaped before insertion, although
                    // its digits and hyphens pass through unchanged.
                    uriBuilderLocalVar.Path = uriBuilderLocalVar.Path.Replace("%7BdownloadId%7D", Uri.EscapeDataString(downloadId.ToString()));


                    // The request URI is taken from the builder after the id has been substituted.
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    List<string> contentTypesLocalVar = new List<string>(2);
                    contentTypesLocalVar.Add("application/json");
                    contentTypesLocalVar.Add("application/problem+json");
                    // Adds each accepted media type in turn; both survive the checks below.
                    for (int i = 0; i < contentTypesLocalVar.Count; i++)
                    {
                        string contentTypeVar = contentTypesLocalVar[i];
                        // A null entry stays null and is then skipped by the blank check; a
                        // malformed one would become "application/json".
                        string contentTypeLocalVar = contentTypeVar is null || System.Text.RegularExpressions.Regex.IsMatch(contentTypeVar, @"^(.*?)/([^+]*?)(?:\+(.*?))?$") ? contentTypeVar : "application/json";

                        if (!string.IsNullOrWhiteSpace(contentTypeLocalVar))
                        {
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentTypeLocalVar));
                        }
        
                    }

                    // Fetching a single job is a bodiless GET on the job's URI.
                    httpRequestMessageLocalVar.Method = new HttpMethod("GET");

                    DateTime requestedAtLocalVar = DateTime.UtcNow;

                    // The body is fully buffered when this await completes; status codes such as
                    // 400, 404 and 503 are handled by the response object, not by exceptions.
                    using (HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        // Reads the media type without parameters; null when the server sent no
                        // Content-Type.
                        string? contentTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        // Only octet-stream and zip are treated as binary; a JSON job description
                        // follows the string path.
                        if (string.Equals(contentTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(contentTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStream = (await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false));

                            // If the Content-Type is a stream, write the content to a MemoryStream so that
                            // the StatusCode-specific parser interfaces can read the Stream whenever they are called.
                            responseStreamContentLocalVar = new MemoryStream(); // Will be disposed when the ApiResponse is disposed.
                            // Responses of type stream must be written into a new memory stream and returned to prevent
                            // from it being disposed when the responseMessage is disposed.
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            // Rewinds so the parsers and callers reading RawStreamContent start
                            // from the first byte.
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            // The JSON job text or problem text is stored as is; parsing is
                            // deferred until a caller asks for a specific status.
                            responseContentLocalVar = (await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }

                        // Built before the message objects are disposed; the template path lets
                        // the timing log group all fetches together.
                        var apiResponseLocalVar = new GetDownloadJobApiResponse(LoggerFactory.CreateLogger<GetDownloadJobApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/downloads/{downloadId}", requestedAtLocalVar, _jsonSerializerOptions);

                        // The timing line is written first so it appears even if the success
                        // handlers throw.
                        AfterGetDownloadJobDefaultImplementation(apiResponseLocalVar, downloadId);

                        // A throwing handler sends control to the catch block, so the caller gets
                        // an exception rather than this response.
                        Events.ExecuteOnGetDownloadJob(apiResponseLocalVar);
                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                // Passes the template, the path built so far and the id to the error hook.
                OnErrorGetDownloadJobDefaultImplementation(e, "/downloads/{downloadId}", uriBuilderLocalVar.Path, downloadId);
                // Raised after the log line, before the exception propagates.
                Events.ExecuteOnErrorGetDownloadJob(e);
                // A bare rethrow keeps the original exception and stack trace.
                throw;
            }
        }
        /// <summary>
        /// Timing line for the list call; this endpoint takes no arguments, so only the response is
        /// passed.
        /// </summary>
        private void AfterListDownloadJobsDefaultImplementation(IListDownloadJobsApiResponse apiResponseLocalVar)
        {
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Called with just the template and the built path, since listing has no parameters.
        /// </summary>
        private void OnErrorListDownloadJobsDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Failure to comply resulted in a null response. 
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="IListDownloadJobsApiResponse"/?></returns>
        public async Task<IListDownloadJobsApiResponse?> ListDownloadJobsOrDefaultAsync(CancellationToken cancellationToken = default)
        {
            // Thin wrapper that converts any failure of ListDownloadJobsAsync into null after its
            // hooks have run.
            try
            {
                return await ListDownloadJobsAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Cancellation, transport errors and handler exceptions all yield null here.
                return default;
            }
        }

        /// <summary>
        /// List known download jobs and their status (GET /downloads)
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><see cref="Task"/><see cref="IListDownloadJobsApiResponse"/></returns>
        public async Task<IListDownloadJobsApiResponse> ListDownloadJobsAsync(CancellationToken cancellationToken = default)
        {
            // Declared before the try so the catch can read the path that was set.
            UriBuilder uriBuilderLocalVar = new UriBuilder();

            try
            {
                using (HttpRequestMessage httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // A root base yields "/downloads"; a base path "/api" yields "/api/downloads".
                    // The list URI has no placeholder.
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/downloads" : HttpClient.BaseAddress.AbsolutePath + "/downloads";

                    // Set before the Accept headers; the request is not sent until SendAsync.
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    List<string> contentTypesLocalVar = new List<string>(2);
                    contentTypesLocalVar.Add("application/json");
                    contentTypesLocalVar.Add("application/problem+json");
                    // Adds "application/json" then "application/problem+json" to Accept, the same
                    // pair used by every endpoint.
                    for (int i = 0; i < contentTypesLocalVar.Count; i++)
                    {
                        string contentTypeVar = contentTypesLocalVar[i];
                        // Both fixed values match the pattern, so neither is swapped for the
                        // fallback.
                        string contentTypeLocalVar = contentTypeVar is null || System.Text.RegularExpressions.Regex.IsMatch(contentTypeVar, @"^(.*?)/([^+]*?)(?:\+(.*?))?$") ? contentTypeVar : "application/json";

                        if (!string.IsNullOrWhiteSpace(contentTypeLocalVar))
                        {
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(contentTypeLocalVar));
                        }
        
                    }

                    // Listing is a bodiless GET on the collection URI.
                    httpRequestMessageLocalVar.Method = new HttpMethod("GET");

                    DateTime requestedAtLocalVar = DateTime.UtcNow;

                    // Returns once the whole body is buffered; a 503 comes back as a response
                    // object, not an exception.
                    using (HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        string? contentTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        // The listing normally arrives as JSON and takes the string branch; only
                        // octet-stream and zip are copied as bytes.
                        if (string.Equals(contentTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(contentTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStream = (await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false));

                            // If the Content-Type is a stream, write the content to a MemoryStream so that
                            // the StatusCode-specific parser interfaces can read the Stream whenever they are called.
                            responseStreamContentLocalVar = new MemoryStream(); // Will be disposed when the ApiResponse is disposed.
                            // Responses of type stream must be written into a new memory stream and returned to prevent
                            // from it being disposed when the responseMessage is disposed.
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            // Rewinds the copied bytes so reading starts at offset zero.
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            // The JSON map of jobs is kept as text until Ok() or TryOk() parses
                            // it.
                            responseContentLocalVar = (await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }

                        // Wraps the buffered body with the "/downloads" template and the start
                        // time recorded before sending.
                        var apiResponseLocalVar = new ListDownloadJobsApiResponse(LoggerFactory.CreateLogger<ListDownloadJobsApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/downloads", requestedAtLocalVar, _jsonSerializerOptions);

                        // Logs elapsed time, status and path before handlers run.
                        AfterListDownloadJobsDefaultImplementation(apiResponseLocalVar);

                        // Handler exceptions here are routed through the catch block and reach the
                        // caller.
                        Events.ExecuteOnListDownloadJobs(apiResponseLocalVar);
                        // The returned object keeps the buffered body, which stays readable after
                        // the message objects are disposed.
                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                // The template and built path are passed to the error hook; there are no other
                // parameters.
                OnErrorListDownloadJobsDefaultImplementation(e, "/downloads", uriBuilderLocalVar.Path);
                // Error handlers see the exception before it is rethrown.
                Events.ExecuteOnErrorListDownloadJobs(e);
                // Rethrows the original exception so ListDownloadJobsOrDefaultAsync or the caller
                // can handle it.
                throw;
            }
        }

        /// <summary>
        /// A Response of type <see cref="ApiResponse"/>
        /// </summary>
        public class CancelDownloadJobApiResponse : Mivotra.DownloadManager.Client.Generated.Client.ApiResponse, ICancelDownloadJobApiResponse
        {
            /// <summary>
            /// Used only to log deserialization failures in the Try* methods of this class; its
            /// category comes from the factory that DownloadsApi holds.
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<CancelDownloadJobApiResponse> Logger { get; }

            /// <summary>
            /// The <see cref="ApiResponse"/> class constructor.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            /// <param name="jsonSerializerOptions"></param>
            public CancelDownloadJobApiResponse(Microsoft.Extensions.Logging.ILogger<CancelDownloadJobApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string rawContent, System.IO.Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // The base constructor receives everything else; this class only adds the logger.
                Logger = logger;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Ok"/>
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="CancelDownloadResponse"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.CancelDownloadResponse? Ok()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.CancelDownloadResponse) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.CancelDownloadResponse?)(object)RawStreamContent;

                // A response with any other status returns null without reading the body, so Ok()
                // on a 404 gives null rather than an error.
                if (!IsOk)
                    return default;

                // Parses the buffered text with the shared options. If the body was kept as a
                // stream, RawContent is null and Deserialize throws; invalid JSON throws a
                // JsonException.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.CancelDownloadResponse>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="CancelDownloadResponse"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public bool TryOk(out Mivotra.DownloadManager.Client.Generated.Model.CancelDownloadResponse? result)
            {
                // Set first so the out value is defined even when Ok() throws.
                result = null;
                try
                {
                    // Any parse failure, including a null body or malformed JSON, is caught below
                    // instead of reaching the caller.
                    result = Ok();
                }
                catch (Exception ex)
                {
                    // The failure is logged together with the status that was being parsed, here
                    // OK.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.OK);
                }

                // True only for a 200 reply whose body parsed into an object; a different status,
                // a JSON "null" body or a parse error all give false.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.NotFound"/>
            /// </summary>
            public bool IsNotFound => System.Net.HttpStatusCode.NotFound == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.NotFound"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? NotFound()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Only a 404 reply is parsed as a Problem; any other status returns null.
                if (!IsNotFound)
                    return default;

                // Problem text is parsed with the same options as success bodies; a missing or
                // malformed body throws.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.NotFound"/>
            /// </summary>
            /// <returns></returns>
            public bool TryNotFound(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Cleared first so callers get null if parsing fails.
                result = null;
                try
                {
                    result = NotFound();
                }
                catch (Exception ex)
                {
                    // Logs the exception tagged with NotFound so the log shows which status failed
                    // to parse.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.NotFound);
                }

                // False when the status is not 404, when parsing threw, or when the JSON was the
                // literal null.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Conflict"/>
            /// </summary>
            public bool IsConflict => System.Net.HttpStatusCode.Conflict == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.Conflict"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? Conflict()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // A 409 is the only status parsed here; others return null without touching the
                // body.
                if (!IsConflict)
                    return default;

                // Deserializes the conflict body; RawContent is null for binary replies, which
                // makes this throw.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.Conflict"/>
            /// </summary>
            /// <returns></returns>
            public bool TryConflict(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Initialized so the out parameter is definite on every path.
                result = null;
                try
                {
                    result = Conflict();
                }
                catch (Exception ex)
                {
                    // Errors are logged with the Conflict status and not rethrown.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.Conflict);
                }

                // True only for a 409 reply whose body parsed into a non-null Problem.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            public bool IsServiceUnavailable => System.Net.HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Returns null for any status other than 503, so it is safe to call after checking
                // a different status.
                if (!IsServiceUnavailable)
                    return default;

                // Parses the 503 body as a Problem with the shared options.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Reset before the attempt so a failure leaves null behind.
                result = null;
                try
                {
                    result = ServiceUnavailable();
                }
                catch (Exception ex)
                {
                    // The failure is logged under ServiceUnavailable instead of propagating.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.ServiceUnavailable);
                }

                // A false result can mean a different status, a null JSON value or a logged parse
                // failure.
                return result != null;
            }

            /// <summary>
            /// Shared by the Try* methods of this class; it logs and returns, so the Try* caller
            /// reports the failure only through its false result.
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // The status code fills the {code} placeholder as a structured value, and the
                // exception is attached to the log entry.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }
        /// <summary>
        /// A Response of type <see cref="ApiResponse"/>
        /// </summary>
        public class CreateDownloadJobApiResponse : Mivotra.DownloadManager.Client.Generated.Client.ApiResponse, ICreateDownloadJobApiResponse
        {
            /// <summary>
            /// Logger for deserialization failures of create responses, obtained from the API's
            /// factory when the response was built.
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<CreateDownloadJobApiResponse> Logger { get; }

            /// <summary>
            /// The <see cref="ApiResponse"/> class constructor.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            /// <param name="jsonSerializerOptions"></param>
            public CreateDownloadJobApiResponse(Microsoft.Extensions.Logging.ILogger<CreateDownloadJobApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string rawContent, System.IO.Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // Stores the logger; request, response, body forms, path, start time and options
                // go to the base class.
                Logger = logger;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Accepted"/>
            /// </summary>
            public bool IsAccepted => System.Net.HttpStatusCode.Accepted == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="CreateDownloadAccepted"/> as <see cref="StatusCode.Accepted"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.CreateDownloadAccepted? Accepted()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.CreateDownloadAccepted) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.CreateDownloadAccepted?)(object)RawStreamContent;

                // Only a 202 reply is parsed as the accepted-job body; every other status returns
                // null.
                if (!IsAccepted)
                    return default;

                // Parses the accepted-job JSON; a binary reply leaves RawContent null and this
                // call throws.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.CreateDownloadAccepted>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="CreateDownloadAccepted"/> as <see cref="StatusCode.Accepted"/>
            /// </summary>
            /// <returns></returns>
            public bool TryAccepted(out Mivotra.DownloadManager.Client.Generated.Model.CreateDownloadAccepted? result)
            {
                // Guarantees the out value is null if Accepted() throws.
                result = null;
                try
                {
                    result = Accepted();
                }
                catch (Exception ex)
                {
                    // Parse errors are logged with the Accepted status and swallowed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.Accepted);
                }

                // True only for a 202 whose body deserialized to a non-null object.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.BadRequest"/>
            /// </summary>
            public bool IsBadRequest => System.Net.HttpStatusCode.BadRequest == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.BadRequest"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? BadRequest()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // A 400 is the only status parsed here.
                if (!IsBadRequest)
                    return default;

                // Reads the problem description of a rejected request from the buffered text.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.BadRequest"/>
            /// </summary>
            /// <returns></returns>
            public bool TryBadRequest(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Cleared before parsing so a failure returns null.
                result = null;
                try
                {
                    result = BadRequest();
                }
                catch (Exception ex)
                {
                    // Logged with BadRequest so the log names the status being parsed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.BadRequest);
                }

                // False for other statuses, a null JSON body or a parse failure.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Forbidden"/>
            /// </summary>
            public bool IsForbidden => System.Net.HttpStatusCode.Forbidden == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.Forbidden"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? Forbidden()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Returns null unless the reply was 403.
                if (!IsForbidden)
                    return default;

                // Deserializes the 403 body as a Problem; missing or invalid text throws.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.Forbidden"/>
            /// </summary>
            /// <returns></returns>
            public bool TryForbidden(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Out value starts as null so the catch path leaves it defined.
                result = null;
                try
                {
                    result = Forbidden();
                }
                catch (Exception ex)
                {
                    // The exception is logged with Forbidden and not rethrown.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.Forbidden);
                }

                // True only when a 403 body produced a Problem object.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            public bool IsServiceUnavailable => System.Net.HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Non-503 replies return null without reading the body.
                if (!IsServiceUnavailable)
                    return default;

                // Parses the 503 problem body with the shared options.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Initialized before the call so failures yield null.
                result = null;
                try
                {
                    result = ServiceUnavailable();
                }
                catch (Exception ex)
                {
                    // Failure is logged with ServiceUnavailable and swallowed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.ServiceUnavailable);
                }

                // Reports success only for a non-null Problem parsed from a 503 reply.
                return result != null;
            }

            /// <summary>
            /// Logs parse failures for create responses under ApiDeserializationFailed; the Try*
            /// caller then returns false.
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // The status value fills the {code} placeholder, and the exception is attached to
                // the entry.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }
        /// <summary>
        /// A Response of type <see cref="ApiResponse"/>
        /// </summary>
        public class GetDownloadJobApiResponse : Mivotra.DownloadManager.Client.Generated.Client.ApiResponse, IGetDownloadJobApiResponse
        {
            /// <summary>
            /// Logger for parse failures of fetch-by-id responses.
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<GetDownloadJobApiResponse> Logger { get; }

            /// <summary>
            /// The <see cref="ApiResponse"/> class constructor.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            /// <param name="jsonSerializerOptions"></param>
            public GetDownloadJobApiResponse(Microsoft.Extensions.Logging.ILogger<GetDownloadJobApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string rawContent, System.IO.Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // Only the logger is kept here; the base class receives the rest.
                Logger = logger;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Ok"/>
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="DownloadJob"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.DownloadJob? Ok()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.DownloadJob) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.DownloadJob?)(object)RawStreamContent;

                // A non-200 reply returns null, so callers should check IsOk or use TryOk to tell
                // "no job" from an error.
                if (!IsOk)
                    return default;

                // Parses the buffered job JSON into a DownloadJob; a null body or malformed text
                // throws.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="DownloadJob"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public bool TryOk(out Mivotra.DownloadManager.Client.Generated.Model.DownloadJob? result)
            {
                // Ensures the out parameter is null when parsing fails.
                result = null;
                try
                {
                    result = Ok();
                }
                catch (Exception ex)
                {
                    // Parse errors are logged with the OK status and swallowed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.OK);
                }

                // True only for a 200 whose body became a non-null DownloadJob.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.BadRequest"/>
            /// </summary>
            public bool IsBadRequest => System.Net.HttpStatusCode.BadRequest == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.BadRequest"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? BadRequest()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Returns null for every status except 400.
                if (!IsBadRequest)
                    return default;

                // Parses the 400 problem body; throws if the text is missing or not valid JSON.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.BadRequest"/>
            /// </summary>
            /// <returns></returns>
            public bool TryBadRequest(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Starts from null so a thrown parse leaves null.
                result = null;
                try
                {
                    result = BadRequest();
                }
                catch (Exception ex)
                {
                    // Logged with BadRequest and not rethrown.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.BadRequest);
                }

                // False for other statuses, a JSON null or a failed parse.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.NotFound"/>
            /// </summary>
            public bool IsNotFound => System.Net.HttpStatusCode.NotFound == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.NotFound"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? NotFound()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Only a 404 reply is parsed here.
                if (!IsNotFound)
                    return default;

                // Reads the not-found problem text with the shared options.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.NotFound"/>
            /// </summary>
            /// <returns></returns>
            public bool TryNotFound(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // The out value is set before the attempt.
                result = null;
                try
                {
                    result = NotFound();
                }
                catch (Exception ex)
                {
                    // Parse failures are logged under NotFound and then ignored.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.NotFound);
                }

                // True only for a 404 whose body parsed into a Problem.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            public bool IsServiceUnavailable => System.Net.HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Any status other than 503 returns null.
                if (!IsServiceUnavailable)
                    return default;

                // Parses the 503 problem body from the buffered text.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Cleared so callers see null on failure.
                result = null;
                try
                {
                    result = ServiceUnavailable();
                }
                catch (Exception ex)
                {
                    // Logged with ServiceUnavailable and swallowed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.ServiceUnavailable);
                }

                // Success only for a non-null Problem from a 503 reply.
                return result != null;
            }

            /// <summary>
            /// Logs fetch-response parse errors; the Try* caller decides the result from the
            /// still-null output.
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // The status goes into {code}, and the exception is attached to the entry.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }
        /// <summary>
        /// A Response of type <see cref="ApiResponse"/>
        /// </summary>
        public class ListDownloadJobsApiResponse : Mivotra.DownloadManager.Client.Generated.Client.ApiResponse, IListDownloadJobsApiResponse
        {
            /// <summary>
            /// Logger for parse failures of list responses.
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<ListDownloadJobsApiResponse> Logger { get; }

            /// <summary>
            /// The <see cref="ApiResponse"/> class constructor.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            /// <param name="jsonSerializerOptions"></param>
            public ListDownloadJobsApiResponse(Microsoft.Extensions.Logging.ILogger<ListDownloadJobsApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string rawContent, System.IO.Stream rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // Keeps the logger; the rest is stored by the base class.
                Logger = logger;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.Ok"/>
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Dictionary{String, DownloadJob}"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public System.Collections.Generic.Dictionary<string, Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>? Ok()
            {
                if (typeof(System.Collections.Generic.Dictionary<string, Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>) == typeof(System.IO.Stream))
                    return (System.Collections.Generic.Dictionary<string, Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>?)(object)RawStreamContent;

                // Non-200 replies return null without parsing.
                if (!IsOk)
                    return default;

                // Parses the body as a JSON object whose property names become keys, each mapped
                // to a DownloadJob. An empty object "{}" gives an empty dictionary, which is not
                // null.
                return JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Dictionary{String, DownloadJob}"/> as <see cref="StatusCode.Ok"/>
            /// </summary>
            /// <returns></returns>
            public bool TryOk(out System.Collections.Generic.Dictionary<string, Mivotra.DownloadManager.Client.Generated.Model.DownloadJob>? result)
            {
                // The out value starts null so a failure returns null.
                result = null;
                try
                {
                    // Malformed JSON, or a body that is not an object of jobs, throws and is
                    // caught below.
                    result = Ok();
                }
                catch (Exception ex)
                {
                    // Parse errors are logged with OK and not rethrown.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.OK);
                }

                // An empty listing still returns true because the dictionary is non-null; false
                // means another status, a JSON null or a parse failure.
                return result != null;
            }
            /// <summary>
            /// True if the response is <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            public bool IsServiceUnavailable => System.Net.HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Deserializes the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?)(object)RawStreamContent;

                // Only a 503 reply is parsed as a Problem.
                if (!IsServiceUnavailable)
                    return default;

                // Deserializes the 503 body; a binary or malformed body throws.
                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }
            /// <summary>
            /// Tries to deserialize the response <see cref="Problem"/> as <see cref="StatusCode.ServiceUnavailable"/>
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable(out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                // Reset so the out value is defined on failure.
                result = null;
                try
                {
                    result = ServiceUnavailable();
                }
                catch (Exception ex)
                {
                    // The failure is logged with ServiceUnavailable and swallowed.
                    OnDeserializationErrorDefaultImplementation(ex, System.Net.HttpStatusCode.ServiceUnavailable);
                }

                // True only when a 503 body produced a non-null Problem.
                return result != null;
            }

            /// <summary>
            /// Logs list-response parse failures; each Try* method then returns false.
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // The status is logged as the structured {code} value with the exception attached.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }

    }
}
#pragma warning restore CS8618
#nullable restore
