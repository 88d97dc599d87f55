using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Logging;
using Mivotra.DownloadManager.Client.Generated.Model;
using Microsoft.Extensions.Logging;

#pragma warning disable CS1591
#nullable enable

namespace Mivotra.DownloadManager.Client.Generated.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public sealed class FileJobsApi : IFileJobsApi
    {
        private readonly JsonSerializerOptions _jsonSerializerOptions;

        /// <summary>
        /// The logger factory
        /// </summary>
        public Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// The logger
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger<FileJobsApi> Logger { get; }

        /// <summary>
        /// The <see cref="System.Net.Http.HttpClient"/>.
        /// </summary>
        public System.Net.Http.HttpClient HttpClient { get; }

        /// <summary>
        /// The events raised after a request completes or fails.
        /// </summary>
        public FileJobsApiEvents Events { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileJobsApi"/> class.
        /// </summary>
        /// <returns></returns>
        public FileJobsApi(Microsoft.Extensions.Logging.ILogger<FileJobsApi> logger, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, System.Net.Http.HttpClient httpClient, JsonSerializerOptionsProvider jsonSerializerOptionsProvider, FileJobsApiEvents fileJobsApiEvents)
        {
            _jsonSerializerOptions = jsonSerializerOptionsProvider.Options;
            LoggerFactory = loggerFactory;
            Logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<FileJobsApi>(LoggerFactory);
            HttpClient = httpClient;
            Events = fileJobsApiEvents;
        }

        /// <summary>
        /// A event to execute after the deserialization of the response to getFileJob.
        /// </summary>
        /// <param name="apiResponse"></param>
        private void AfterGetFileJobDefaultImplementation(IGetFileJobApiResponse apiResponseLocalVar, System.Guid fileId)
        {
             Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// A event to execute if the method fails with an exception..
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="pathFormat"></param>
        /// <param name="path"></param>
        private void OnErrorGetFileJobDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, System.Guid fileId)
        {
             Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Gets a file job
        /// </summary>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="fileId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>The return value of <see cref="GetFileJobOrDefaultAsync"/></returns>
        public async System.Threading.Tasks.Task<IGetFileJobApiResponse> GetFileJobOrDefaultAsync(System.Guid fileId, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                return await GetFileJobAsync(fileId, cancellationToken).ConfigureAwait(false);

            }
            catch (System.Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Gets a file job
        /// </summary>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="fileId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<IGetFileJobApiResponse> GetFileJobAsync(System.Guid fileId, System.Threading.CancellationToken cancellationToken = default)
        {
            UriBuilder uriBuilderLocalVar = new ();

            try
            {
                using (System.Net.Http.HttpRequestMessage httpRequestMessageLocalVar = new ())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress!.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress!.Scheme;
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress!.AbsolutePath == "/" ?"/downloads/files/{fileId}" : HttpClient.BaseAddress.AbsolutePath +"/downloads/files/{fileId}";
                    uriBuilderLocalVar.Path = uriBuilderLocalVar.Path.Replace("%7BfileId%7D", System.Uri.EscapeDataString(fileId.ToString()));
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;
                    foreach(string acceptLocalVar in new[] { "application/json", "application/problem+json" })
                    {
                        if (!string.IsNullOrWhiteSpace(acceptLocalVar))
                          httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(acceptLocalVar));
                    }

                    httpRequestMessageLocalVar.Method = new System.Net.Http.HttpMethod("GET");

                    System.DateTime requestedAtLocalVar = System.DateTime.UtcNow;
                    using (System.Net.Http.HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {

                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStreamContentTemp = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new MemoryStream();
                            responseStreamContentTemp.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        var apiResponseLocalVar = new GetFileJobApiResponse(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<GetFileJobApiResponse>(LoggerFactory), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar!, responseStreamContentLocalVar!, "/downloads/files/{fileId}", requestedAtLocalVar, _jsonSerializerOptions);
                        AfterGetFileJobDefaultImplementation(apiResponseLocalVar, fileId);

                        Events.ExecuteOnGetFileJob(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                OnErrorGetFileJobDefaultImplementation(e, "/downloads/files/{fileId}", uriBuilderLocalVar.Path, fileId);
                Events.ExecuteOnErrorGetFileJob(e);
                throw;
            }
        }

        /// <summary>
        /// A event to execute after the deserialization of the response to listFileJobs.
        /// </summary>
        /// <param name="apiResponse"></param>
        private void AfterListFileJobsDefaultImplementation(IListFileJobsApiResponse apiResponseLocalVar)
        {
             Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// A event to execute if the method fails with an exception..
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="pathFormat"></param>
        /// <param name="path"></param>
        private void OnErrorListFileJobsDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar)
        {
             Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Lists all file jobs
        /// </summary>
        /// <remarks>
        /// Returns a dictionary keyed by fileId. SharePoint, SMB, and HTTP file jobs are included.
        /// </remarks>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>The return value of <see cref="ListFileJobsOrDefaultAsync"/></returns>
        public async System.Threading.Tasks.Task<IListFileJobsApiResponse> ListFileJobsOrDefaultAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                return await ListFileJobsAsync(cancellationToken).ConfigureAwait(false);

            }
            catch (System.Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Lists all file jobs
        /// </summary>
        /// <remarks>
        /// Returns a dictionary keyed by fileId. SharePoint, SMB, and HTTP file jobs are included.
        /// </remarks>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<IListFileJobsApiResponse> ListFileJobsAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            UriBuilder uriBuilderLocalVar = new ();

            try
            {
                using (System.Net.Http.HttpRequestMessage httpRequestMessageLocalVar = new ())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress!.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress!.Scheme;
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress!.AbsolutePath == "/" ?"/downloads/files" : HttpClient.BaseAddress.AbsolutePath +"/downloads/files";
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;
                    foreach(string acceptLocalVar in new[] { "application/json", "application/problem+json" })
                    {
                        if (!string.IsNullOrWhiteSpace(acceptLocalVar))
                          httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(acceptLocalVar));
                    }

                    httpRequestMessageLocalVar.Method = new System.Net.Http.HttpMethod("GET");

                    System.DateTime requestedAtLocalVar = System.DateTime.UtcNow;
                    using (System.Net.Http.HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {

                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStreamContentTemp = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new MemoryStream();
                            responseStreamContentTemp.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        var apiResponseLocalVar = new ListFileJobsApiResponse(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<ListFileJobsApiResponse>(LoggerFactory), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar!, responseStreamContentLocalVar!, "/downloads/files", requestedAtLocalVar, _jsonSerializerOptions);
                        AfterListFileJobsDefaultImplementation(apiResponseLocalVar);

                        Events.ExecuteOnListFileJobs(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                OnErrorListFileJobsDefaultImplementation(e, "/downloads/files", uriBuilderLocalVar.Path);
                Events.ExecuteOnErrorListFileJobs(e);
                throw;
            }
        }

        /// <summary>
        /// A event to execute after the deserialization of the response to retryFileJob.
        /// </summary>
        /// <param name="apiResponse"></param>
        private void AfterRetryFileJobDefaultImplementation(IRetryFileJobApiResponse apiResponseLocalVar, System.Guid fileId)
        {
             Logger.LogInformation(RestLogEvents.ApiRequestCompleted, "{0,-9} | {1} | {2}", (apiResponseLocalVar.DownloadedAt - apiResponseLocalVar.RequestedAt).TotalSeconds, apiResponseLocalVar.StatusCode, apiResponseLocalVar.Path);
        }

        /// <summary>
        /// A event to execute if the method fails with an exception..
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="pathFormat"></param>
        /// <param name="path"></param>
        private void OnErrorRetryFileJobDefaultImplementation(Exception exceptionLocalVar, string pathFormatLocalVar, string pathLocalVar, System.Guid fileId)
        {
             Logger.LogError(RestLogEvents.ApiRequestFailed, exceptionLocalVar, "An error occurred while sending the request to the server.");
        }

        /// <summary>
        /// Retries a failed file job
        /// </summary>
        /// <remarks>
        /// Schedules a failed file job to be retried. Returns a messageId only if the job is waiting for retry and has not already been marked to retry.
        /// </remarks>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="fileId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>The return value of <see cref="RetryFileJobOrDefaultAsync"/></returns>
        public async System.Threading.Tasks.Task<IRetryFileJobApiResponse> RetryFileJobOrDefaultAsync(System.Guid fileId, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                return await RetryFileJobAsync(fileId, cancellationToken).ConfigureAwait(false);

            }
            catch (System.Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Retries a failed file job
        /// </summary>
        /// <remarks>
        /// Schedules a failed file job to be retried. Returns a messageId only if the job is waiting for retry and has not already been marked to retry.
        /// </remarks>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown when fails to make API call.</exception>
        /// <param name="fileId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<IRetryFileJobApiResponse> RetryFileJobAsync(System.Guid fileId, System.Threading.CancellationToken cancellationToken = default)
        {
            UriBuilder uriBuilderLocalVar = new ();

            try
            {
                using (System.Net.Http.HttpRequestMessage httpRequestMessageLocalVar = new ())
                {
                    uriBuilderLocalVar.Host = HttpClient.BaseAddress!.Host;
                    uriBuilderLocalVar.Port = HttpClient.BaseAddress!.Port;
                    uriBuilderLocalVar.Scheme = HttpClient.BaseAddress!.Scheme;
                    uriBuilderLocalVar.Path = HttpClient.BaseAddress!.AbsolutePath == "/" ?"/downloads/files/{fileId}/retry" : HttpClient.BaseAddress.AbsolutePath +"/downloads/files/{fileId}/retry";
                    uriBuilderLocalVar.Path = uriBuilderLocalVar.Path.Replace("%7BfileId%7D", System.Uri.EscapeDataString(fileId.ToString()));
                    httpRequestMessageLocalVar.RequestUri = uriBuilderLocalVar.Uri;
                    foreach(string acceptLocalVar in new[] { "application/json", "application/problem+json" })
                    {
                        if (!string.IsNullOrWhiteSpace(acceptLocalVar))
                          httpRequestMessageLocalVar.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(acceptLocalVar));
                    }

                    httpRequestMessageLocalVar.Method = new System.Net.Http.HttpMethod("POST");

                    System.DateTime requestedAtLocalVar = System.DateTime.UtcNow;
                    using (System.Net.Http.HttpResponseMessage httpResponseMessageLocalVar = await HttpClient.SendAsync(httpRequestMessageLocalVar, cancellationToken).ConfigureAwait(false))
                    {

                        string? responseContentLocalVar = default;
                        Stream? responseStreamContentLocalVar = default;

                        string? mediaTypeLocalVar = httpResponseMessageLocalVar.Content.Headers.ContentType?.MediaType;
                        if (string.Equals(mediaTypeLocalVar, "application/octet-stream", StringComparison.OrdinalIgnoreCase) || string.Equals(mediaTypeLocalVar, "application/zip", StringComparison.OrdinalIgnoreCase))
                        {
                            Stream responseStreamContentTemp = await httpResponseMessageLocalVar.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            responseStreamContentLocalVar = new MemoryStream();
                            responseStreamContentTemp.CopyTo(responseStreamContentLocalVar);
                            responseStreamContentLocalVar.Position = 0;
                        }
                        else
                        {
                            responseContentLocalVar = await httpResponseMessageLocalVar.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        var apiResponseLocalVar = new RetryFileJobApiResponse(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<RetryFileJobApiResponse>(LoggerFactory), httpRequestMessageLocalVar, httpResponseMessageLocalVar, responseContentLocalVar!, responseStreamContentLocalVar!, "/downloads/files/{fileId}/retry", requestedAtLocalVar, _jsonSerializerOptions);
                        AfterRetryFileJobDefaultImplementation(apiResponseLocalVar, fileId);

                        Events.ExecuteOnRetryFileJob(apiResponseLocalVar);

                        return apiResponseLocalVar;
                    }
                }
            }
            catch(Exception e)
            {
                OnErrorRetryFileJobDefaultImplementation(e, "/downloads/files/{fileId}/retry", uriBuilderLocalVar.Path, fileId);
                Events.ExecuteOnErrorRetryFileJob(e);
                throw;
            }
        }

        /// <summary>
        /// Represents a response of <see cref="IFileJobsApi.ListFileJobsAsync"/>
        /// </summary>
        public class ListFileJobsApiResponse : Client.ApiResponse, IListFileJobsApiResponse
        {
            /// <summary>
            /// The logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<ListFileJobsApiResponse> Logger { get; }


            /// <summary>
            /// The logger is available to validate the response.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            public ListFileJobsApiResponse(Microsoft.Extensions.Logging.ILogger<ListFileJobsApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, System.Text.Json.JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                Logger = logger;
            }

            /// <summary>
            /// Returns true if <see cref="Ok"/> returns success.
            /// </summary>
            public bool IsOk => HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// All file jobs, keyed by fileId
            /// </summary>
            public Dictionary<string, FileJob>? Ok()
            {
                if (typeof(Dictionary<string, FileJob>) == typeof(Stream))
                    return (Dictionary<string, FileJob>?) (object) RawStreamContent;

                if (!IsOk)
                    return default;

                return JsonSerializer.Deserialize<Dictionary<string, FileJob>>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryOk([NotNullWhen(true)]out Dictionary<string, FileJob>? result)
            {
                result = default;

                try
                {
                    result = Ok();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.OK);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="ServiceUnavailable"/> returns success.
            /// </summary>
            public bool IsServiceUnavailable => HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?) (object) RawStreamContent;

                if (!IsServiceUnavailable)
                    return default;

                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable([NotNullWhen(true)]out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                result = default;

                try
                {
                    result = ServiceUnavailable();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.ServiceUnavailable);
                }

                return result != null;
            }

            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                 Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }

        /// <summary>
        /// Represents a response of <see cref="IFileJobsApi.RetryFileJobAsync"/>
        /// </summary>
        public class RetryFileJobApiResponse : Client.ApiResponse, IRetryFileJobApiResponse
        {
            /// <summary>
            /// The logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<RetryFileJobApiResponse> Logger { get; }


            /// <summary>
            /// The logger is available to validate the response.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            public RetryFileJobApiResponse(Microsoft.Extensions.Logging.ILogger<RetryFileJobApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, System.Text.Json.JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                Logger = logger;
            }

            /// <summary>
            /// Returns true if <see cref="Accepted"/> returns success.
            /// </summary>
            public bool IsAccepted => HttpStatusCode.Accepted == StatusCode;

            /// <summary>
            /// Retry accepted
            /// </summary>
            public RetryAcceptedResponse? Accepted()
            {
                if (typeof(RetryAcceptedResponse) == typeof(Stream))
                    return (RetryAcceptedResponse?) (object) RawStreamContent;

                if (!IsAccepted)
                    return default;

                return JsonSerializer.Deserialize<RetryAcceptedResponse>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryAccepted([NotNullWhen(true)]out RetryAcceptedResponse? result)
            {
                result = default;

                try
                {
                    result = Accepted();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.Accepted);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="NotFound"/> returns success.
            /// </summary>
            public bool IsNotFound => HttpStatusCode.NotFound == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? NotFound()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?) (object) RawStreamContent;

                if (!IsNotFound)
                    return default;

                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryNotFound([NotNullWhen(true)]out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                result = default;

                try
                {
                    result = NotFound();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.NotFound);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="Conflict"/> returns success.
            /// </summary>
            public bool IsConflict => HttpStatusCode.Conflict == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? Conflict()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?) (object) RawStreamContent;

                if (!IsConflict)
                    return default;

                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryConflict([NotNullWhen(true)]out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                result = default;

                try
                {
                    result = Conflict();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.Conflict);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="ServiceUnavailable"/> returns success.
            /// </summary>
            public bool IsServiceUnavailable => HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Mivotra.DownloadManager.Client.Generated.Model.Problem? ServiceUnavailable()
            {
                if (typeof(Mivotra.DownloadManager.Client.Generated.Model.Problem) == typeof(Stream))
                    return (Mivotra.DownloadManager.Client.Generated.Model.Problem?) (object) RawStreamContent;

                if (!IsServiceUnavailable)
                    return default;

                return JsonSerializer.Deserialize<Mivotra.DownloadManager.Client.Generated.Model.Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable([NotNullWhen(true)]out Mivotra.DownloadManager.Client.Generated.Model.Problem? result)
            {
                result = default;

                try
                {
                    result = ServiceUnavailable();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.ServiceUnavailable);
                }

                return result != null;
            }

            private void OnDeserializationErrorDefaultImplementation(Exception exception, System.Net.HttpStatusCode httpStatusCode)
            {
                 Logger.LogError(RestLogEvents.ApiDeserializationFailed, exception, "An error occurred while deserializing the {code} response.", httpStatusCode);
            }
        }

        /// <summary>
        /// Represents a response of <see cref="IFileJobsApi.GetFileJobAsync"/>
        /// </summary>
        public class GetFileJobApiResponse : Client.ApiResponse, IGetFileJobApiResponse
        {
            /// <summary>
            /// The logger
            /// </summary>
            public Microsoft.Extensions.Logging.ILogger<GetFileJobApiResponse> Logger { get; }


            /// <summary>
            /// The logger is available to validate the response.
            /// </summary>
            /// <param name="logger"></param>
            /// <param name="httpRequestMessage"></param>
            /// <param name="httpResponseMessage"></param>
            /// <param name="rawContent"></param>
            /// <param name="rawStreamContent"></param>
            /// <param name="path"></param>
            /// <param name="requestedAt"></param>
            public GetFileJobApiResponse(Microsoft.Extensions.Logging.ILogger<GetFileJobApiResponse> logger, System.Net.Http.HttpRequestMessage httpRequestMessage, System.Net.Http.HttpResponseMessage httpResponseMessage, string? rawContent, System.IO.Stream? rawStreamContent, string path, DateTime requestedAt, System.Text.Json.JsonSerializerOptions jsonSerializerOptions) : base(httpRequestMessage, httpResponseMessage, rawContent, rawStreamContent, path, requestedAt, jsonSerializerOptions)
            {
                Logger = logger;
            }

            /// <summary>
            /// Returns true if <see cref="Ok"/> returns success.
            /// </summary>
            public bool IsOk => HttpStatusCode.OK == StatusCode;

            /// <summary>
            /// File job status
            /// </summary>
            public FileJob? Ok()
            {
                if (typeof(FileJob) == typeof(Stream))
                    return (FileJob?) (object) RawStreamContent;

                if (!IsOk)
                    return default;

                return JsonSerializer.Deserialize<FileJob>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryOk([NotNullWhen(true)]out FileJob? result)
            {
                result = default;

                try
                {
                    result = Ok();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.OK);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="BadRequest"/> returns success.
            /// </summary>
            public bool IsBadRequest => HttpStatusCode.BadRequest == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Problem? BadRequest()
            {
                if (typeof(Problem) == typeof(Stream))
                    return (Problem?) (object) RawStreamContent;

                if (!IsBadRequest)
                    return default;

                return JsonSerializer.Deserialize<Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryBadRequest([NotNullWhen(true)]out Problem? result)
            {
                result = default;

                try
                {
                    result = BadRequest();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.BadRequest);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="NotFound"/> returns success.
            /// </summary>
            public bool IsNotFound => HttpStatusCode.NotFound == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Problem? NotFound()
            {
                if (typeof(Problem) == typeof(Stream))
                    return (Problem?) (object) RawStreamContent;

                if (!IsNotFound)
                    return default;

                return JsonSerializer.Deserialize<Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryNotFound([NotNullWhen(true)]out Problem? result)
            {
                result = default;

                try
                {
                    result = NotFound();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.NotFound);
                }

                return result != null;
            }
            /// <summary>
            /// Returns true if <see cref="ServiceUnavailable"/> returns success.
            /// </summary>
            public bool IsServiceUnavailable => HttpStatusCode.ServiceUnavailable == StatusCode;

            /// <summary>
            /// Problem details document
            /// </summary>
            public Problem? ServiceUnavailable()
            {
                if (typeof(Problem) == typeof(Stream))
                    return (Problem?) (object) RawStreamContent;

                if (!IsServiceUnavailable)
                    return default;

                return JsonSerializer.Deserialize<Problem>(RawContent!, _jsonSerializerOptions);
            }

            /// <summary>
            /// Tries to return whether there is success result found.
            /// </summary>
            /// <returns></returns>
            public bool TryServiceUnavailable([NotNullWhen(true)]out Problem? result)
            {
                result = default;

                try
                {
                    result = ServiceUnavailable();
                }
                catch(Exception e)
                {
                    OnDeserializationErrorDefaultImplementation(e, HttpStatusCode.ServiceUnavailable);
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
