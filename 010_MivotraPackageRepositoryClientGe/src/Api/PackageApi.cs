/*
 * Sends HTTP requests to a package repository service and wraps each reply in a typed response
 * object. Each of the three public operations follows the same path: validate the argument, build
 * the URI from HttpClient.BaseAddress, set Accept headers (and, for the POST, a JSON body), send,
 * buffer the body as a string or a memory stream, build the response object, log the elapsed time,
 * raise the success event and return. Any exception on that path is logged, raised through the
 * matching error event and rethrown, while the OrDefault variants turn it into null. The nested
 * response classes expose, for each status code they handle, a status check, an accessor and a Try
 * method, and deserialize the buffered body only when an accessor is called, using the serializer
 * options of this API instance.
 */
#pragma warning disable CS8618
#pragma warning disable CS8600
#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8603
#pragma warning disable CS8625
#nullable enable

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.PackageRepository.Client.Generated.Client;
using Mivotra.PackageRepository.Client.Generated.Logging;

using Mivotra.PackageRepository.Client.Generated.Model;

namespace Mivotra.PackageRepository.Client.Generated.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public sealed class PackageApi : IPackageApi
    {
        /// <summary>
        /// Read once from the options provider in the constructor and passed into every response
        /// object, so the query value, the request body and all response models share one
        /// serializer configuration.
        /// </summary>
        private JsonSerializerOptions _jsonSerializerOptions;

        /// <summary>
        /// The logger factory
        /// </summary>
        public ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// The logger
        /// </summary>
        public ILogger<PackageApi> Logger { get; }

        /// <summary>
        /// The <see cref="HttpClient"/>.
        /// </summary>
        public HttpClient HttpClient { get; }

        /// <summary>
        /// Provides a collection of <see cref="PackageApiEvents"/>
        /// </summary>
        public PackageApiEvents Events { get; }

        /// <summary>
        /// A new instance of the <see cref="PackageApi"/> class.
        /// </summary>
        public PackageApi(ILogger<PackageApi> logger, ILoggerFactory loggerFactory, HttpClient httpClient, Mivotra.PackageRepository.Client.Generated.Client.JsonSerializerOptionsProvider jsonSerializerOptionsProvider, PackageApiEvents packageApiEvents)
        {
            // The provider's Options object is kept as given; the constructor does no other setup,
            // so each argument must already be fully configured.
            _jsonSerializerOptions = jsonSerializerOptionsProvider.Options;
            LoggerFactory = loggerFactory;
            Logger = LoggerFactory.CreateLogger<PackageApi>();
            // HttpClient must have a BaseAddress before any call. Each operation reads its host,
            // port, scheme and path inside its try block, so a null BaseAddress fails there and is
            // logged, raised as an error event and rethrown.
            HttpClient = httpClient;
            // Shared events object. On success each operation calls its ExecuteOn method after
            // logging; on failure it calls the matching ExecuteOnError method before rethrowing.
            Events = packageApiEvents;
        }

        /// <summary>
        /// Validates the request parameters
        /// </summary>
        /// <param name="packageId"></param>
        private void ValidateGetPackage(string packageId)
        {
            // Only null is rejected. An empty id passes and yields a path ending in /packages/,
            // with an empty last segment.
            if (packageId == null)
                throw new ArgumentNullException(nameof(packageId));
        }

        /// <summary>
        /// Processes the server response
        /// </summary>
        private void AfterGetPackageDefaultImplementation(IGetPackageApiResponse apiResponseLocalVar, string packageId)
        {
            // Logs the seconds between RequestedAt and DownloadedAt, left-aligned in a
            // nine-character column, then the status code and the stored path. For example, a call
            // started at 12:00:00.000 and downloaded at 12:00:00.350 logs 0.35, then OK, then
            // /packages/{packageId}.
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Logs the response and exception
        /// </summary>
        private void OnErrorGetPackageDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, string packageId)
        {
            // Only the exception goes into the log entry; the path and id arguments are accepted
            // but do not appear in the message.
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// <![CDATA[Returns package information for a specific version of a package.]]>
        /// </summary>
        /// <param name="packageId">The package id.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IGetPackageApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IGetPackageApiResponse?> GetPackageOrDefaultAsync(string packageId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Delegates to GetPackageAsync, so the error log and error event fire there before
                // this wrapper turns the failure into null.
                return await GetPackageAsync(packageId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Every exception ends up here as null, including ArgumentNullException for a null
                // id and OperationCanceledException from the token. Callers therefore cannot tell
                // a failed call from a cancelled one.
                return null;
            }
        }

        /// <summary>
        /// <![CDATA[Returns package information for a specific version of a package.]]>
        /// </summary>
        /// <exception cref="Exception">Thrown when fails to make API call</exception>
        /// <param name="packageId">The package id.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IGetPackageApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IGetPackageApiResponse> GetPackageAsync(string packageId, CancellationToken cancellationToken = default)
        {
            // Created before the try so the catch block can still read its Path. If validation
            // throws first, that Path is still the builder's default.
            var uriBuilderLocalVar = new System.UriBuilder();

            try
            {
                // Validation runs inside the try, so a null id is also logged and raised through
                // the error event before it reaches the caller.
                ValidateGetPackage(packageId);

                // The request message is disposed when this block ends, after the response object
                // has been built and returned.
                using (var httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    // Only host, port, scheme and path are taken from BaseAddress; a query or
                    // fragment on the base address is not carried into the request URI.
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // A base path of / is left out, which gives /packages/{packageId} instead of a
                    // doubled slash. Any other base path is prefixed, so a base address with path
                    // /repo gives /repo/packages/{packageId}.
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/packages/{packageId}" : HttpClient.BaseAddress.AbsolutePath + "/packages/{packageId}";
                    // Setting UriBuilder.Path escapes the braces, so the placeholder is found in
                    // its escaped form %7BpackageId%7D. It is replaced with the data-escaped id:
                    // an id of pkg-1 gives /packages/pkg-1, and a slash inside an id becomes %2F
                    // instead of adding a segment.
                    uriBuilderLocalVar.Path = uriBuilderLocalVar.Path.Replace("%7BpackageId%7D", System.Uri.EscapeDataString(packageId.ToString()));
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    // Both the details media type and the problem media type are listed, so an
                    // error reply with a Problem body can still be read through the response
                    // object. Null or blank entries are skipped by the loop below.
                    string?[] accepts = new string?[] {"application/vnd.mivotra.softwareupdate.package-details+json", "application/problem+json" };

                    foreach (var accept in accepts)
                        if (!string.IsNullOrWhiteSpace(accept))
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(accept));

                    httpRequestMessageLocalVar.Method = new HttpMethod("GET");

                    // Taken immediately before SendAsync and passed into the response as
                    // RequestedAt. It is the start point of the duration logged after the call.
                    var requestedAtLocalVar = DateTime.UtcNow;

                    // With the default completion option, SendAsync reads the whole body into
                    // memory before it returns. A cancelled token, a network failure or a timeout
                    // throws here and goes to the catch block.
                    using (var httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        // Exactly one of these two is filled, depending on the media type. The
                        // response object receives both, and its accessors read RawContent.
                        string? responseContentLocalVar = null;
                        System.IO.Stream? responseStreamContentLocalVar = null;

                        // A reply without a Content-Type header leaves this null, which does not
                        // match either binary type and so falls through to the string branch.
                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;

                        // Binary media types are copied into a MemoryStream and rewound to
                        // position 0. Readers then start at the first byte, and the bytes stay
                        // readable after the HTTP response is disposed at the end of this block.
                        // Every other type, JSON and problem details included, is read as a
                        // string.
                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            var responseStream = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new System.IO.MemoryStream();
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        // The unresolved template /packages/{packageId}, not the final URI, is
                        // stored as the response path, so logs group calls by endpoint rather than
                        // by id.
                        var apiResponseLocalVar = new PackageApi.GetPackageApiResponse(LoggerFactory.CreateLogger<PackageApi.GetPackageApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/packages/{packageId}", requestedAtLocalVar, _jsonSerializerOptions);
                        // Logging runs before the success event, so handlers see the response only
                        // after its timing has been logged. An exception thrown by a handler is
                        // still inside the try and is reported below as a request failure.
                        AfterGetPackageDefaultImplementation(apiResponseLocalVar, packageId);

                        Events.ExecuteOnGetPackage(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception exception)
            {
                // Receives both the template and the builder's current path. Depending on where
                // the failure happened, that path is the default, the path with the placeholder,
                // or the fully resolved path.
                OnErrorGetPackageDefaultImplementation(exception, "/packages/{packageId}", uriBuilderLocalVar.Path, packageId);
                Events.ExecuteOnErrorGetPackage(exception);
                // The bare throw rethrows the original exception with its stack trace, after the
                // log entry and the error event.
                throw;
            }
        }

        /// <summary>
        /// Validates the request parameters
        /// </summary>
        /// <param name="fingerprint"></param>
        private void ValidateGetPackages(SystemFingerprint fingerprint)
        {
            // Only a null fingerprint is rejected; its contents are not checked here and are sent
            // exactly as they serialize.
            if (fingerprint == null)
                throw new ArgumentNullException(nameof(fingerprint));
        }

        /// <summary>
        /// Processes the server response
        /// </summary>
        private void AfterGetPackagesDefaultImplementation(IGetPackagesApiResponse apiResponseLocalVar, SystemFingerprint fingerprint)
        {
            // Same timing log as for a single package; the fingerprint itself is not written to
            // the log.
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Logs the response and exception
        /// </summary>
        private void OnErrorGetPackagesDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, SystemFingerprint fingerprint)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// <![CDATA[Returns a list of available packages based on uploaded system fingerprints.]]>
        /// </summary>
        /// <param name="fingerprint">A normalized system fingerprint.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IGetPackagesApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IGetPackagesApiResponse?> GetPackagesOrDefaultAsync(SystemFingerprint fingerprint, CancellationToken cancellationToken = default)
        {
            try
            {
                // Failures are already logged and raised as events by GetPackagesAsync before this
                // wrapper returns null.
                return await GetPackagesAsync(fingerprint, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Any exception, cancellation included, becomes null here.
                return null;
            }
        }

        /// <summary>
        /// <![CDATA[Returns a list of available packages based on uploaded system fingerprints.]]>
        /// </summary>
        /// <exception cref="Exception">Thrown when fails to make API call</exception>
        /// <param name="fingerprint">A normalized system fingerprint.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IGetPackagesApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IGetPackagesApiResponse> GetPackagesAsync(SystemFingerprint fingerprint, CancellationToken cancellationToken = default)
        {
            // Declared outside the try, like in GetPackageAsync, so the catch can pass its current
            // path on.
            var uriBuilderLocalVar = new System.UriBuilder();

            try
            {
                ValidateGetPackages(fingerprint);

                using (var httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // Same base-path rule as for a single package, but with no placeholder: a base
                    // path of / gives /packages, and a base path of /repo gives /repo/packages.
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/packages" : HttpClient.BaseAddress.AbsolutePath + "/packages";

                    // ParseQueryString on an empty string gives an empty collection whose ToString
                    // URL-encodes keys and values. It is used here only to build the query.
                    var parseQueryStringLocalVar = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    // The whole fingerprint is serialized to JSON with the shared options and sent
                    // as a single query value. For example, a serialized value of {} appears in
                    // the URL as fingerprint=%7b%7d, so a larger fingerprint gives a longer URL.
                    parseQueryStringLocalVar["fingerprint"] = JsonSerializer.Serialize(fingerprint, _jsonSerializerOptions);
                    // The builder starts without a query, so fingerprint is the only query
                    // parameter on the request.
                    uriBuilderLocalVar.Query = parseQueryStringLocalVar.ToString();

                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;

                    // The list media type is requested here, together with the problem type for
                    // error replies.
                    string?[] accepts = new string?[] {"application/vnd.mivotra.softwareupdate.package-details-list+json", "application/problem+json" };

                    foreach (var accept in accepts)
                        if (!string.IsNullOrWhiteSpace(accept))
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(accept));

                    httpRequestMessageLocalVar.Method = new HttpMethod("GET");

                    var requestedAtLocalVar = DateTime.UtcNow;

                    // Sending, buffering and the binary-or-string choice below work as in
                    // GetPackageAsync.
                    using (var httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = null;
                        System.IO.Stream? responseStreamContentLocalVar = null;

                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;

                        // Only application/octet-stream and application/zip, compared without
                        // regard to case, take the stream branch.
                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            var responseStream = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new System.IO.MemoryStream();
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        // The stored path /packages is the same string that
                        // ListPackageSummariesAsync stores. The completion log shows only the
                        // path, so log lines from these two operations show the same path.
                        var apiResponseLocalVar = new PackageApi.GetPackagesApiResponse(LoggerFactory.CreateLogger<PackageApi.GetPackagesApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/packages", requestedAtLocalVar, _jsonSerializerOptions);
                        AfterGetPackagesDefaultImplementation(apiResponseLocalVar, fingerprint);

                        // The success event fires after logging, and a handler exception is
                        // reported through the catch below.
                        Events.ExecuteOnGetPackages(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception exception)
            {
                // The catch logs the failure and raises the error event before rethrowing, whether
                // validation, URI building, serialization or the send failed.
                OnErrorGetPackagesDefaultImplementation(exception, "/packages", uriBuilderLocalVar.Path, fingerprint);
                Events.ExecuteOnErrorGetPackages(exception);
                throw;
            }
        }

        /// <summary>
        /// Validates the request parameters
        /// </summary>
        /// <param name="requestBody"></param>
        private void ValidateListPackageSummaries(Dictionary<string, SystemFingerprint> requestBody)
        {
            // Only null is rejected. An empty dictionary passes and is sent as an empty JSON
            // object {}.
            if (requestBody == null)
                throw new ArgumentNullException(nameof(requestBody));
        }

        /// <summary>
        /// Processes the server response
        /// </summary>
        private void AfterListPackageSummariesDefaultImplementation(IListPackageSummariesApiResponse apiResponseLocalVar, Dictionary<string, SystemFingerprint> requestBody)
        {
            // Uses the same log line format as the other operations; the request body is not
            // logged.
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// Logs the response and exception
        /// </summary>
        private void OnErrorListPackageSummariesDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, Dictionary<string, SystemFingerprint> requestBody)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// <![CDATA[Returns a dictionary of available packages based on uploaded system fingerprints.]]>
        /// </summary>
        /// <param name="requestBody">A dictionary of system fingerprints, with the keys being the system ids</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IListPackageSummariesApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IListPackageSummariesApiResponse?> ListPackageSummariesOrDefaultAsync(Dictionary<string, SystemFingerprint> requestBody, CancellationToken cancellationToken = default)
        {
            try
            {
                // Failures are logged and raised as events inside ListPackageSummariesAsync before
                // this wrapper turns them into null.
                return await ListPackageSummariesAsync(requestBody, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Cancellation and validation failures also become null here.
                return null;
            }
        }

        /// <summary>
        /// <![CDATA[Returns a dictionary of available packages based on uploaded system fingerprints.]]>
        /// </summary>
        /// <exception cref="Exception">Thrown when fails to make API call</exception>
        /// <param name="requestBody">A dictionary of system fingerprints, with the keys being the system ids</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns><seealso cref="IListPackageSummariesApiResponse"/></returns>
        public async System.Threading.Tasks.Task<IListPackageSummariesApiResponse> ListPackageSummariesAsync(Dictionary<string, SystemFingerprint> requestBody, CancellationToken cancellationToken = default)
        {
            // Kept outside the try so its path is available to the error handler.
            var uriBuilderLocalVar = new System.UriBuilder();

            try
            {
                ValidateListPackageSummaries(requestBody);

                using (var httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    // Same endpoint path as GetPackagesAsync. The two are told apart by the HTTP
                    // method set below.
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/packages" : HttpClient.BaseAddress.AbsolutePath + "/packages";
                    // The dictionary is serialized to JSON with the shared options and wrapped in
                    // StringContent, which encodes as UTF-8. For example, entries keyed a and b
                    // produce a JSON object with properties a and b.
                    httpRequestMessageLocalVar.Content = (requestBody as object) is System.IO.Stream requestBodyStream ? (HttpContent)new StreamContent(requestBodyStream) : new StringContent(JsonSerializer.Serialize(requestBody, _jsonSerializerOptions));
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;
                    // StringContent starts with a text/plain content type. When a content type is
                    // selected here it replaces that header; otherwise the default stays.
                    string? contentTypeLocalVar = Mivotra.PackageRepository.Client.Generated.Client.ClientUtils.SelectHeaderContentType(new string[] { "application/vnd.mivotra.softwareupdate.system-fingerprints+json" });
                    if (contentTypeLocalVar != null && httpRequestMessageLocalVar.Content != null)
                        httpRequestMessageLocalVar.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentTypeLocalVar);

                    string?[] accepts = new string?[] {"application/vnd.mivotra.softwareupdate.system-package-results+json", "application/problem+json" };

                    foreach (var accept in accepts)
                        if (!string.IsNullOrWhiteSpace(accept))
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(accept));

                    // POST sends the fingerprints in the body rather than in the query string as
                    // GetPackagesAsync does, so several systems fit in one request.
                    httpRequestMessageLocalVar.Method = new HttpMethod("POST");

                    // Taken just before sending, as in the other operations, for the logged
                    // duration.
                    var requestedAtLocalVar = DateTime.UtcNow;

                    using (var httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {
                        string? responseContentLocalVar = null;
                        System.IO.Stream? responseStreamContentLocalVar = null;

                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;

                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            var responseStream = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new System.IO.MemoryStream();
                            responseStream.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            // Non-binary replies, including problem bodies, are kept as a string
                            // for later deserialization by the accessors.
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        // Uses the template /packages as its path and gets its own response type,
                        // so the accessors match this operation's results.
                        var apiResponseLocalVar = new PackageApi.ListPackageSummariesApiResponse(LoggerFactory.CreateLogger<PackageApi.ListPackageSummariesApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/packages", requestedAtLocalVar, _jsonSerializerOptions);
                        AfterListPackageSummariesDefaultImplementation(apiResponseLocalVar, requestBody);

                        // The success event runs after the completion log, inside the try block.
                        Events.ExecuteOnListPackageSummaries(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception exception)
            {
                // The request body is passed to the error handler but is not written to the log
                // message.
                OnErrorListPackageSummariesDefaultImplementation(exception, "/packages", uriBuilderLocalVar.Path, requestBody);
                Events.ExecuteOnErrorListPackageSummaries(exception);
                throw;
            }
        }

        /// <summary>
        /// A Response containing the package information.
        /// </summary>
        public class GetPackageApiResponse : Mivotra.PackageRepository.Client.Generated.Client.ApiResponse, IGetPackageApiResponse
        {
            /// <summary>
            /// Logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<PackageApi.GetPackageApiResponse> Logger { get; }

            /// <summary>
            /// The IApiResponse class to hold the response from the Api
            /// </summary>
            public GetPackageApiResponse(Microsoft.Extensions.Logging.ILogger<PackageApi.GetPackageApiResponse> logger, HttpRequestMessage httpRequestMessage, HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // This logger is used only to report deserialization failures caught by the Try
                // methods; all other arguments go to the base ApiResponse.
                Logger = logger;
            }

            /// <summary>
            /// Indicates whether <see cref="Ok" /> is executable.
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="PackageDetails" />, or null if the current response code is not 200.]]>
            /// </summary>
            /// <returns><see cref="PackageDetails" /></returns>
            public PackageDetails? Ok()
            {
                // Checks whether the model type is Stream. For the PackageDetails model the
                // comparison is false, so execution goes on to the status check.
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.PackageDetails) == typeof(System.IO.Stream))
                    return (PackageDetails?)(object)RawStreamContent;
                // The status must be exactly 200. Any other code, including other 2xx codes,
                // returns null without reading the body.
                if (!IsOk)
                    return null;
                // Deserializes the buffered string on each call, so repeated calls return separate
                // objects. A null RawContent from a binary reply makes the serializer throw
                // ArgumentNullException, malformed JSON throws JsonException, and a literal null
                // body returns null.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.PackageDetails>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="PackageDetails" />.]]>
            /// </summary>
            /// <returns><see cref="PackageDetails" /></returns>
            public bool TryOk(out PackageDetails? result)
            {
                // Cleared first so that result is null whenever the method returns false.
                result = null;

                try
                {
                    // Any exception from Ok is caught, logged with status 200 and not rethrown.
                    result = Ok();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.OK);
                }

                // Returns true only for a non-null model. A 401 reply returns false without
                // logging; a 200 with malformed JSON returns false after logging.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="Unauthorized" /> is executable.
            /// </summary>
            public bool IsUnauthorized => System.Net.HttpStatusCode.Unauthorized == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 401.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? Unauthorized()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 401 matches; the Problem model is read from the same buffered string that
                // Ok would use.
                if (!IsUnauthorized)
                    return null;
                // Deserialization failures propagate from here; only TryUnauthorized catches them.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryUnauthorized(out Problem? result)
            {
                // Cleared first so that a false result always leaves result null.
                result = null;

                try
                {
                    result = Unauthorized();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.Unauthorized);
                }

                // A 401 whose body is the JSON literal null also yields false.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="NotFound" /> is executable.
            /// </summary>
            public bool IsNotFound => System.Net.HttpStatusCode.NotFound == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 404.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? NotFound()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 404 matches; other codes return null.
                if (!IsNotFound)
                    return null;
                // Reads the 404 body as a Problem. A reply sent with a binary media type has no
                // string body, so the serializer throws here.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryNotFound(out Problem? result)
            {
                result = null;

                try
                {
                    result = NotFound();
                }
                catch(Exception e)
                {
                    // The log entry records NotFound as the status, even though the exception came
                    // from Ok's sibling accessor for 404.
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.NotFound);
                }

                // False when the status is not 404, when deserialization failed, or when the body
                // is null.
                return result != null;
            }

            /// <summary>
            /// Logs the deserialization error
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // Logs under the deserialization event id with the status code as a structured
                // value, so failures can be filtered by code. The exception is not rethrown to the
                // Try method's caller.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);

                return;
            }
        }

        /// <summary>
        /// A Response containing the list of available packages.
        /// </summary>
        public class GetPackagesApiResponse : Mivotra.PackageRepository.Client.Generated.Client.ApiResponse, IGetPackagesApiResponse
        {
            /// <summary>
            /// Logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<PackageApi.GetPackagesApiResponse> Logger { get; }

            /// <summary>
            /// The IApiResponse class to hold the response from the Api
            /// </summary>
            public GetPackagesApiResponse(Microsoft.Extensions.Logging.ILogger<PackageApi.GetPackagesApiResponse> logger, HttpRequestMessage httpRequestMessage, HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // Stores the logger for deserialization failures; the request, response, buffered
                // body, path, start time and options go to ApiResponse.
                Logger = logger;
            }

            /// <summary>
            /// Indicates whether <see cref="Ok" /> is executable.
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="InlineObject" />, or null if the current response code is not 200.]]>
            /// </summary>
            /// <returns><see cref="InlineObject" /></returns>
            public InlineObject? Ok()
            {
                // For the InlineObject model this type test is false, so execution goes on to the
                // 200 check.
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.InlineObject) == typeof(System.IO.Stream))
                    return (InlineObject?)(object)RawStreamContent;
                // Any status other than 200 returns null without reading RawContent.
                if (!IsOk)
                    return null;
                // Deserialized anew on each call from the buffered string with the options passed
                // in at construction.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.InlineObject>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="InlineObject" />.]]>
            /// </summary>
            /// <returns><see cref="InlineObject" /></returns>
            public bool TryOk(out InlineObject? result)
            {
                // Reset so that result is null on every false return.
                result = null;

                try
                {
                    result = Ok();
                }
                catch(Exception e)
                {
                    // A JSON error here is logged with status 200 and then swallowed.
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.OK);
                }

                // True only when a 200 body deserialized to a non-null object.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="BadRequest" /> is executable.
            /// </summary>
            public bool IsBadRequest => System.Net.HttpStatusCode.BadRequest == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 400.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? BadRequest()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 400 matches; for those replies the body is expected to be a Problem.
                if (!IsBadRequest)
                    return null;
                // Throws on malformed JSON or on a null RawContent; BadRequest does not catch.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryBadRequest(out Problem? result)
            {
                result = null;

                try
                {
                    // Failures from BadRequest are logged with status 400 and not rethrown.
                    result = BadRequest();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.BadRequest);
                }

                // False for any status other than 400, or when deserialization failed or returned
                // null.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="Unauthorized" /> is executable.
            /// </summary>
            public bool IsUnauthorized => System.Net.HttpStatusCode.Unauthorized == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 401.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? Unauthorized()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 401 matches; other codes return null.
                if (!IsUnauthorized)
                    return null;
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryUnauthorized(out Problem? result)
            {
                result = null;

                try
                {
                    // Exceptions from Unauthorized are logged with status 401 here.
                    result = Unauthorized();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.Unauthorized);
                }

                // True only for a non-null Problem parsed from a 401 reply.
                return result != null;
            }

            /// <summary>
            /// Logs the deserialization error
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // Same logging as the other response classes, under the deserialization event id
                // with the status code.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);

                return;
            }
        }

        /// <summary>
        /// A Response containing the list of available packages.
        /// </summary>
        public class ListPackageSummariesApiResponse : Mivotra.PackageRepository.Client.Generated.Client.ApiResponse, IListPackageSummariesApiResponse
        {
            /// <summary>
            /// Logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<PackageApi.ListPackageSummariesApiResponse> Logger { get; }

            /// <summary>
            /// The IApiResponse class to hold the response from the Api
            /// </summary>
            public ListPackageSummariesApiResponse(Microsoft.Extensions.Logging.ILogger<PackageApi.ListPackageSummariesApiResponse> logger, HttpRequestMessage httpRequestMessage, HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                // Keeps the logger for Try-method failures; everything else is handled by the
                // ApiResponse constructor.
                Logger = logger;
            }

            /// <summary>
            /// Indicates whether <see cref="Ok" /> is executable.
            /// </summary>
            public bool IsOk => System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="System.Collections.Generic.Dictionary<string, SystemPackageResult>" />, or null if the current response code is not 200.]]>
            /// </summary>
            /// <returns><see cref="System.Collections.Generic.Dictionary<string, SystemPackageResult>" /></returns>
            public System.Collections.Generic.Dictionary<string, SystemPackageResult>? Ok()
            {
                // For a dictionary result type this comparison is false, so execution goes on to
                // the status check.
                if (typeof(System.Collections.Generic.Dictionary<string, SystemPackageResult>) == typeof(System.IO.Stream))
                    return (System.Collections.Generic.Dictionary<string, SystemPackageResult>?)(object)RawStreamContent;
                // Any status other than 200 returns null.
                if (!IsOk)
                    return null;
                // Each JSON property in the 200 body becomes one dictionary entry keyed by its
                // property name. For example, a body with properties a and b gives two entries, a
                // and b. A null RawContent or malformed JSON throws.
                return JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, SystemPackageResult>>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="System.Collections.Generic.Dictionary<string, SystemPackageResult>" />.]]>
            /// </summary>
            /// <returns><see cref="System.Collections.Generic.Dictionary<string, SystemPackageResult>" /></returns>
            public bool TryOk(out System.Collections.Generic.Dictionary<string, SystemPackageResult>? result)
            {
                // Reset so that a false result leaves result null.
                result = null;

                try
                {
                    // Exceptions from Ok are caught below rather than passed to the caller.
                    result = Ok();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.OK);
                }

                // An empty JSON object deserializes to an empty but non-null dictionary, so it
                // returns true.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="BadRequest" /> is executable.
            /// </summary>
            public bool IsBadRequest => System.Net.HttpStatusCode.BadRequest == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 400.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? BadRequest()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 400 matches; the body is read as a Problem.
                if (!IsBadRequest)
                    return null;
                // Throws on malformed or missing string content; only TryBadRequest catches this.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryBadRequest(out Problem? result)
            {
                result = null;

                try
                {
                    // Failures are logged with status 400 and not rethrown.
                    result = BadRequest();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.BadRequest);
                }

                // False for any status other than 400, a failed parse, or a literal null body.
                return result != null;
            }

            /// <summary>
            /// Indicates whether <see cref="Unauthorized" /> is executable.
            /// </summary>
            public bool IsUnauthorized => System.Net.HttpStatusCode.Unauthorized == StatusCode;

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />, or null if the current response code is not 401.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public Problem? Unauthorized()
            {
                if (typeof(Mivotra.PackageRepository.Client.Generated.Model.Problem) == typeof(System.IO.Stream))
                    return (Problem?)(object)RawStreamContent;
                // Only 401 matches; other codes return null before the body is read.
                if (!IsUnauthorized)
                    return null;
                // Parsed from the buffered string with the shared options.
                return JsonSerializer.Deserialize<Mivotra.PackageRepository.Client.Generated.Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// <![CDATA[Returns the <see cref="Problem" />.]]>
            /// </summary>
            /// <returns><see cref="Problem" /></returns>
            public bool TryUnauthorized(out Problem? result)
            {
                result = null;

                try
                {
                    // Any exception from Unauthorized is logged with status 401 below.
                    result = Unauthorized();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.Unauthorized);
                }

                // True only for a non-null Problem from a 401 reply.
                return result != null;
            }

            /// <summary>
            /// Logs the deserialization error
            /// </summary>
            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                // The status code is logged as a structured value, so failures for this operation
                // can be filtered by code.
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);

                return;
            }
        }
    }
}
