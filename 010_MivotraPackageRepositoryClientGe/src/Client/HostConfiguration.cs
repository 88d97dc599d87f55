/*
 * Registers the package-repository client in a service collection: the JSON options with every
 * model converter, the events class and, through AddApiHttpClients, the typed HttpClient of the
 * package API whose base address the caller's delegate sets.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.PackageRepository.Client.Generated.Api;
using Mivotra.PackageRepository.Client.Generated.Model;

namespace Mivotra.PackageRepository.Client.Generated.Client
{
    /// <summary>
    /// Provides hosting configuration for Mivotra.PackageRepository.Client.Generated
    /// </summary>
    public class HostConfiguration
    {
        private readonly IServiceCollection _services;
        private readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions();

        /// <summary>
        /// Registers the JSON options and the events class
        /// </summary>
        public HostConfiguration(IServiceCollection services)
        {
            _services = services;
            _jsonOptions.Converters.Add(new CameraPlatformJsonConverter());
            _jsonOptions.Converters.Add(new CameraPlatformNullableJsonConverter());
            _jsonOptions.Converters.Add(new CameraFingerprintJsonConverter());
            _jsonOptions.Converters.Add(new CameraCommercialTypeNameJsonConverter());
            _jsonOptions.Converters.Add(new SystemFingerprintJsonConverter());
            _jsonOptions.Converters.Add(new InlineObjectJsonConverter());
            _jsonOptions.Converters.Add(new InlineObject1JsonConverter());
            _jsonOptions.Converters.Add(new PackageArtifactJsonConverter());
            _jsonOptions.Converters.Add(new PackageDetailsJsonConverter());
            _jsonOptions.Converters.Add(new PackageSummaryJsonConverter());

            _services.AddSingleton(new JsonSerializerOptionsProvider(_jsonOptions));
            _services.AddSingleton<PackageApiEvents>();
        }

        /// <summary>
        /// Adds the typed HttpClient of the package API
        /// </summary>
        /// <param name="configureClient">Sets up the HttpClient, e.g. its BaseAddress</param>
        /// <param name="configureHttpClientBuilder">Sets up the client builder, e.g. its handler</param>
        public HostConfiguration AddApiHttpClients(Action<HttpClient> configureClient = null, Action<IHttpClientBuilder> configureHttpClientBuilder = null)
        {
            IHttpClientBuilder builder = _services.AddHttpClient<IPackageApi, PackageApi>(configureClient ?? (c => { }));
            configureHttpClientBuilder?.Invoke(builder);
            return this;
        }
    }
}
