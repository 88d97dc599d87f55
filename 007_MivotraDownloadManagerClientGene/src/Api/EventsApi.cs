#nullable enable

using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Logging;
using Mivotra.DownloadManager.Client.Generated.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Mivotra.DownloadManager.Client.Generated.Api
{
    /// <inheritdoc />
    public interface IEventsApi : IApi
    {
        /// <summary>
        /// Stream file-download lifecycle events
        /// </summary>
        /// <remarks>
        /// Server-sent events sent to subscribed clients whenever a file transfer job changes.   Events are emitted on record creation, status transitions (&#x60;Pending&#x60;, &#x60;Downloading&#x60;,  &#x60;Completed&#x60;, &#x60;Cancelled&#x60;, &#x60;Failed&#x60;), and cancellation. Each SSE frame follows  the   &#x60;id:&#x60; / &#x60;event:&#x60; / &#x60;data:&#x60; envelope (blank-line terminated), where &#x60;event&#x60; is the file-job   ID and &#x60;data&#x60; is a &#x60;FileJobDto&#x60;.  Clients reconnect automatically when the connection drops. Send the   &#x60;Last-Event-ID&#x60; header on reconnect to replay any events buffered in the per-client replay window.  The replay window uses a bounded replay buffer whose replay duration defaults to 15 minutes and can be configured via  &#x60;DownloadManager:Sse:ReplayDurationMinutes&#x60; in appsettings.json. A value of &#x60;0&#x60; disables replay buffering. Emits  file-download lifecycle events. The stream is a Server-Sent Events (SSE) stream; namely, each event starts with &#x60;id&#x60;, &#x60;event&#x60;, and &#x60;data&#x60; fields, each of which is optional, and has the event ID, event type, and payload, respectively. Events end with a blank line.  &#x60;data&#x60; fields can span multiple lines. Also, each event has an implicit ID: the index of the event in the stream. However, this is overridden whenever an &#x60;id&#x60; field is present.  In many clients (like a browser&#39;s &#x60;EventSource&#x60;), this ends up making it so that the &#x60;id&#x60; of the last event is submitted to the server when the connection is re-established.  Over the course of a stream, the types of events sent may change.  Should the event or data fields contain newlines, they are split into multiple lines of the same type (but with some redundancy). For more information on SSE and the format, see the [HTML 5.2 Specification](https://html.spec.whatwg.org/multipage/server-sent-events.html).
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <exception cref="ArgumentNullException"><paramref name="lastEventID" /> is <see langword="null" /> (Nothing in Visual Basic).</exception>
        /// <param name="lastEventID">The &#x60;Last-Event-ID&#x60; HTTP header used by clients to auto-reconnect (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;System.IO.Stream&gt;</returns>
        Task<IStreamDownloadEventsApiResponse?> StreamDownloadEventsOrDefaultAsync(Option<string> lastEventID = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Stream file-download lifecycle events
        /// </summary>
        /// <remarks>
        /// Server-sent events sent to subscribed clients whenever a file transfer job changes.   Events are emitted on record creation, status transitions (&#x60;Pending&#x60;, &#x60;Downloading&#x60;,  &#x60;Completed&#x60;, &#x60;Cancelled&#x60;, &#x60;Failed&#x60;), and cancellation. Each SSE frame follows  the   &#x60;id:&#x60; / &#x60;event:&#x60; / &#x60;data:&#x60; envelope (blank-line terminated), where &#x60;event&#x60; is the file-job   ID and &#x60;data&#x60; is a &#x60;FileJobDto&#x60;.  Clients reconnect automatically when the connection drops. Send the   &#x60;Last-Event-ID&#x60; header on reconnect to replay any events buffered in the per-client replay window.  The replay window uses a bounded replay buffer whose replay duration defaults to 15 minutes and can be configured via  &#x60;DownloadManager:Sse:ReplayDurationMinutes&#x60; in appsettings.json. A value of &#x60;0&#x60; disables replay buffering. Emits  file-download lifecycle events. The stream is a Server-Sent Events (SSE) stream; namely, each event starts with &#x60;id&#x60;, &#x60;event&#x60;, and &#x60;data&#x60; fields, each of which is optional, and has the event ID, event type, and payload, respectively. Events end with a blank line.  &#x60;data&#x60; fields can span multiple lines. Also, each event has an implicit ID: the index of the event in the stream. However, this is overridden whenever an &#x60;id&#x60; field is present.  In many clients (like a browser&#39;s &#x60;EventSource&#x60;), this ends up making it so that the &#x60;id&#x60; of the last event is submitted to the server when the connection is re-established.  Over the course of a stream, the types of events sent may change.  Should the event or data fields contain newlines, they are split into multiple lines of the same type (but with some redundancy). For more information on SSE and the format, see the [HTML 5.2 Specification](https://html.spec.whatwg.org/multipage/server-sent-events.html).
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <exception cref="ArgumentNullException"><paramref name="lastEventID" /> is <see langword="null" /> (Nothing in Visual Basic).</exception>
        /// <param name="lastEventID">The &#x60;Last-Event-ID&#x60; HTTP header used by clients to auto-reconnect (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;System.IO.Stream&gt;</returns>
        Task<IStreamDownloadEventsApiResponse> StreamDownloadEventsAsync(Option<string> lastEventID = default, CancellationToken cancellationToken = default);

    }

    /// <summary>
    /// Events emitted by <see cref="EventsApi"/>
    /// </summary>
    public class EventsApiEvents
    {

        /// <inheritdoc cref="StreamDownloadEventsApiResponse"/>
        public event EventHandler<ApiResponseEventArgs>? OnStreamDownloadEvents;

        /// <inheritdoc cref="EventsApi.StreamDownloadEventsAsync"/>
        public event EventHandler<ExceptionEventArgs>? OnErrorStreamDownloadEvents;

        internal void ExecuteOnStreamDownloadEvents(EventsApi.StreamDownloadEventsApiResponse apiResponse)
        {
            OnStreamDownloadEvents?.Invoke(this, new ApiResponseEventArgs(apiResponse));
        }

        internal void ExecuteOnErrorStreamDownloadEvents(Exception exception)
        {
            OnErrorStreamDownloadEvents?.Invoke(this, new ExceptionEventArgs(exception));
        }
    }

    /// <inheritdoc cref="IEventsApi"/>
    public sealed class EventsApi : IEventsApi
    {
        private JsonSerializerOptions _jsonSerializerOptions;

        /// <inheritdoc />
        public ILoggerFactory LoggerFactory { get; }

        /// <inheritdoc />
        public ILogger<EventsApi> Logger { get; }

        /// <inheritdoc />
        public HttpClient HttpClient { get; }

        /// <inheritdoc />
        public EventsApiEvents Events { get; }

        /// <inheritdoc />
        public EventsApi(ILogger<EventsApi> logger, ILoggerFactory loggerFactory, HttpClient httpClient, JsonSerializerOptionsProvider jsonSerializerOptionsProvider, EventsApiEvents eventsApiEvents)
        {
            _jsonSerializerOptions = jsonSerializerOptionsProvider.Options;
            LoggerFactory = loggerFactory;
            Logger = LoggerFactory.CreateLogger<EventsApi>();
            HttpClient = httpClient;
            Events = eventsApiEvents;
        }

        private void ValidateStreamDownloadEvents(Option<string> lastEventID)
        {
            if (lastEventID.IsSet && lastEventID.Value == null)
                throw new ArgumentNullException(nameof(lastEventID));
        }

        private void AfterStreamDownloadEventsDefaultImplementation(IStreamDownloadEventsApiResponse apiResponseLocalVar, Option<string> lastEventID)
        {
            Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        private void OnErrorStreamDownloadEventsDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, Option<string> lastEventID)
        {
            Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <inheritdoc />
        public async Task<IStreamDownloadEventsApiResponse?> StreamDownloadEventsOrDefaultAsync(Option<string> lastEventID = default, CancellationToken cancellationToken = default)
        {
            try
            {
                return await StreamDownloadEventsAsync( lastEventID, cancellationToken).ConfigureAwait(false);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the response for an <see href="https://tools.ietf.org/html/rfc7231#section-4.3.1">HTTP GET</see> call to <c>/downloads/events</c>.
        /// </summary>
        /// <remarks>
        /// Server-sent events sent to subscribed clients whenever a file transfer job changes.   Events are emitted on record creation, status transitions (&#x60;Pending&#x60;, &#x60;Downloading&#x60;,  &#x60;Completed&#x60;, &#x60;Cancelled&#x60;, &#x60;Failed&#x60;), and cancellation. Each SSE frame follows  the   &#x60;id:&#x60; / &#x60;event:&#x60; / &#x60;data:&#x60; envelope (blank-line terminated), where &#x60;event&#x60; is the file-job   ID and &#x60;data&#x60; is a &#x60;FileJobDto&#x60;.  Clients reconnect automatically when the connection drops. Send the   &#x60;Last-Event-ID&#x60; header on reconnect to replay any events buffered in the per-client replay window.  The replay window uses a bounded replay buffer whose replay duration defaults to 15 minutes and can be configured via  &#x60;DownloadManager:Sse:ReplayDurationMinutes&#x60; in appsettings.json. A value of &#x60;0&#x60; disables replay buffering. Emits  file-download lifecycle events. The stream is a Server-Sent Events (SSE) stream; namely, each event starts with &#x60;id&#x60;, &#x60;event&#x60;, and &#x60;data&#x60; fields, each of which is optional, and has the event ID, event type, and payload, respectively. Events end with a blank line.  &#x60;data&#x60; fields can span multiple lines. Also, each event has an implicit ID: the index of the event in the stream. However, this is overridden whenever an &#x60;id&#x60; field is present.  In many clients (like a browser&#39;s &#x60;EventSource&#x60;), this ends up making it so that the &#x60;id&#x60; of the last event is submitted to the server when the connection is re-established.  Over the course of a stream, the types of events sent may change.  Should the event or data fields contain newlines, they are split into multiple lines of the same type (but with some redundancy). For more information on SSE and the format, see the [HTML 5.2 Specification](https://html.spec.whatwg.org/multipage/server-sent-events.html).
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <exception cref="ArgumentNullException"><paramref name="lastEventID" /> is <see langword="null" /> (Nothing in Visual Basic).</exception>
        /// <param name="lastEventID">The &#x60;Last-Event-ID&#x60; HTTP header used by clients to auto-reconnect (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (System.IO.Stream)</returns>
        public async Task<IStreamDownloadEventsApiResponse> StreamDownloadEventsAsync(Option<string> lastEventID = default, CancellationToken cancellationToken = default)
        {
            UriBuilder uriBuilderLocalVar = new UriBuilder();

            try
            {
                ValidateStreamDownloadEvents( lastEventID);

                using (HttpRequestMessage httpRequestMessageLocalVar = new HttpRequestMessage())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress.Scheme;
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress.AbsolutePath == "/" ? "/downloads/events" : (HttpClient.BaseAddress.AbsolutePath + "/downloads/events");

                    if (lastEventID.IsSet)
                        httpRequestMessageLocalVar.Headers.Add("Last-Event-ID", ClientUtils.ParameterToString(lastEventID.Value, "o")); 

                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;
                    foreach (var mediaType in new[] { "text/event-stream", "application/vnd.mivotra.sse-download-event+json", "application/problem+json" })
                    {
                        if (!string.IsNullOrWhiteSpace(mediaType))
                            httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));
                    }

                    httpRequestMessageLocalVar.Method = new HttpMethod("GET");

                    var requestedAtLocalVar = DateTime.UtcNow;

                    HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    bool keepResponseOpenLocalVar = false;
                    try
                    {
                        string? responseContentLocalVar = null;
                        Stream? responseStreamContentLocalVar = null;

                        var contentTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        if (string.Equals(contentTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(contentTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream originalStream = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new MemoryStream();
                            originalStream.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else if (string.Equals(contentTypeLocalVar, "text/event-stream", StringComparison.OrdinalIgnoreCase))
                        {
                            responseStreamContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            keepResponseOpenLocalVar = true;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        var apiResponseLocalVar = new StreamDownloadEventsApiResponse(LoggerFactory.CreateLogger<StreamDownloadEventsApiResponse>(), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar, responseStreamContentLocalVar, "/downloads/events", requestedAtLocalVar, _jsonSerializerOptions);

                        AfterStreamDownloadEventsDefaultImplementation(apiResponseLocalVar, lastEventID);

                        Events.ExecuteOnStreamDownloadEvents(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                    finally
                    {
                        if (!keepResponseOpenLocalVar)
                            httpResponseMessageLocalVar.Dispose();
                    }
                }
            }
            catch(Exception e)
            {
                OnErrorStreamDownloadEventsDefaultImplementation(e, "/downloads/events", uriBuilderLocalVar.Path, lastEventID);
                Events.ExecuteOnErrorStreamDownloadEvents(e);
                throw;
            }
        }

        /// <summary>
        /// A Response Object Representing the HTTP Status and Deserialized Response from a Call to /downloads/events
        /// </summary>
        public class StreamDownloadEventsApiResponse : Client.ApiResponse, IStreamDownloadEventsApiResponse
        {
            /// <summary>
            /// The logger instance.
            /// </summary>
            public ILogger<StreamDownloadEventsApiResponse> Logger { get; }


            /// <summary>
            /// Constructor for a response representing HTTP Status for <see href="/downloads/events"/> 
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            /// <param name="jsonSerializerOptions"></param>
            public StreamDownloadEventsApiResponse(ILogger<StreamDownloadEventsApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string? path, DateTime requestedAt, JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                Logger = logger;
            }

            /// <summary>
            /// Returns true if the response returned an HTTP <seealso cref="System.Net.HttpStatusCode"/> of 200
            /// </summary>
            public bool IsOk =>
                System.Net.HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// Gets the result of the API RFC response, typed as <see cref="System.IO.Stream"/> if the HTTP <seealso cref="System.Net.HttpStatusCode"/> is 200; otherwise null.
            /// </summary>
            public Stream? Ok()
            {
                if (typeof(Stream) == typeof(Stream))
                    return (Stream)(object)RawStreamContent;
                
                if (!IsOk)
                    return null;

                return JsonSerializer.Deserialize<Stream>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to get the result of the API RFC response, typed as <see cref="System.IO.Stream"/> if the HTTP <seealso cref="System.Net.HttpStatusCode"/> is 200; otherwise false.
            /// </summary>
            public bool TryOk(out Stream? result)
            {
                result = default;
                try
                {
                    result = Ok();
                }
                catch (Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.OK);
                }
                return result != null;
            }


            /// <summary>
            /// Returns true if the response returned an HTTP <seealso cref="System.Net.HttpStatusCode"/> of 503
            /// </summary>
            public bool IsServiceUnavailable =>
                System.Net.HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Gets the result of the API RFC response, typed as <see cref="Model.Problem"/> if the HTTP <seealso cref="System.Net.HttpStatusCode"/> is 503; otherwise null.
            /// </summary>
            public Model.Problem? ServiceUnavailable()
            {
                if (typeof(Model.Problem) == typeof(Stream))
                    return (Model.Problem)(object)RawStreamContent;
                
                if (!IsServiceUnavailable)
                    return null;

                return JsonSerializer.Deserialize<Model.Problem>(RawContent, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to get the result of the API RFC response, typed as <see cref="Model.Problem"/> if the HTTP <seealso cref="System.Net.HttpStatusCode"/> is 503; otherwise false.
            /// </summary>
            public bool TryServiceUnavailable(out Model.Problem? result)
            {
                result = default;
                try
                {
                    result = ServiceUnavailable();
                }
                catch (Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, System.Net.HttpStatusCode.ServiceUnavailable);
                }
                return result != null;
            }

            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }
    }
}
