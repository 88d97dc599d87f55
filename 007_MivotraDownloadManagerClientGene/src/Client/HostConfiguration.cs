/*
 * Registers the download-manager client in a service collection: the JSON options with every
 * model converter, the events classes, the API factory and, through AddApiHttpClients, one typed
 * HttpClient per API whose base address the caller's delegate sets.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// Provides hosting configuration for Mivotra.DownloadManager.Client.Generated
    /// </summary>
    public class HostConfiguration
    {
        private readonly IServiceCollection _services;
        private readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions();

        /// <summary>
        /// True once AddApiHttpClients ran, so that AddApi does not add the clients twice
        /// </summary>
        internal bool HttpClientsAdded { get; private set; }

        /// <summary>
        /// Registers the JSON options, the events classes and the API factory
        /// </summary>
        public HostConfiguration(IServiceCollection services)
        {
            _services = services;
            _jsonOptions.Converters.Add(new DownloadStatusJsonConverter());
            _jsonOptions.Converters.Add(new DownloadStatusNullableJsonConverter());
            _jsonOptions.Converters.Add(new DownloadEventTypeJsonConverter());
            _jsonOptions.Converters.Add(new DownloadEventTypeNullableJsonConverter());
            _jsonOptions.Converters.Add(new GlobalStateJsonConverter());
            _jsonOptions.Converters.Add(new GlobalStateNullableJsonConverter());
            _jsonOptions.Converters.Add(new CancelDownloadResponseJsonConverter());
            _jsonOptions.Converters.Add(new CreateDownloadAcceptedJsonConverter());
            _jsonOptions.Converters.Add(new CreateDownloadRequestJsonConverter());
            _jsonOptions.Converters.Add(new DownloadEventPayloadJsonConverter());
            _jsonOptions.Converters.Add(new DownloadFileRequestJsonConverter());
            _jsonOptions.Converters.Add(new DownloadJobJsonConverter());
            _jsonOptions.Converters.Add(new FileJobJsonConverter());
            _jsonOptions.Converters.Add(new GlobalDownloadStateJsonConverter());
            _jsonOptions.Converters.Add(new ProblemJsonConverter());
            _jsonOptions.Converters.Add(new RetryAcceptedResponseJsonConverter());

            _services.AddSingleton(new JsonSerializerOptionsProvider(_jsonOptions));
            _services.AddSingleton<IApiFactory, ApiFactory>();
            _services.AddSingleton<DownloadsApiEvents>();
            _services.AddSingleton<EventsApiEvents>();
            _services.AddSingleton<FileJobsApiEvents>();
        }

        /// <summary>
        /// Adds a typed HttpClient for each API
        /// </summary>
        /// <param name="configureClient">Sets up each HttpClient, e.g. its BaseAddress</param>
        /// <param name="configureHttpClientBuilder">Sets up each client builder, e.g. its handler</param>
        public HostConfiguration AddApiHttpClients(Action<HttpClient> configureClient = null, Action<IHttpClientBuilder> configureHttpClientBuilder = null)
        {
            Action<HttpClient> client = configureClient ?? (c => { });

            var builders = new List<IHttpClientBuilder>
            {
                _services.AddHttpClient<IDownloadsApi, DownloadsApi>(client),
                _services.AddHttpClient<IEventsApi, EventsApi>(client),
                _services.AddHttpClient<IFileJobsApi, FileJobsApi>(client),
            };

            if (configureHttpClientBuilder != null)
                foreach (IHttpClientBuilder builder in builders)
                    configureHttpClientBuilder(builder);

            HttpClientsAdded = true;
            return this;
        }

        /// <summary>
        /// Called by AddApi once every service is registered: the JSON options are final from
        /// here on and become read-only.
        /// </summary>
        internal void NotifyServicesAdded(IServiceCollection services)
        {
            _jsonOptions.MakeReadOnly(populateMissingResolver: true);
        }
    }
}
