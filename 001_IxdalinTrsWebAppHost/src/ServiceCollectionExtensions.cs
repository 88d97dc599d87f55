/*
 * Registers the host's services with dependency injection. AddWebAppHost finalises HostOptions in
 * a post-configure step and builds a temporary provider to read them. It uses them to aim the
 * cloud update API clients at the configured source with the wrapped certificate check, then
 * registers the web app, update, event, security and web server services plus the caller's host
 * service. AddDownloadManagerService adds the resumable, integrity-checked download components,
 * creating per-download helpers through factory delegates.
 */
using System;
using System.IO.Abstractions;
using System.Net.Http;
using System.Net.Security;
using System.Text.Json;
using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Authentication;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Mivotra.CloudUpdate.Generated.Client;
using Mivotra.CloudUpdate.Generated.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// ReSharper disable CheckNamespace
namespace Ixdalin.Trs.WebApp.Host;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddWebAppHost<T>(
        this IServiceCollection services,
        HostType hostType,
        Action<HostOptions>? configureOptions = null)
        where T : class, IHostService
    {
        // PostConfigure runs after all Configure registrations, so it sees their values. HostType
        // is set before the caller's action, so that action can still change it; the no-op
        // ConfigureHttpClient is likewise only a fallback the action may replace.
        services.PostConfigure<HostOptions>(options =>
        {
            options.HostType = hostType;

            // backup default configuration
            options.ConfigureHttpClient ??= _ => { };

            // update configuration
            configureOptions?.Invoke(options);

            // build callback
            RemoteCertificateValidationCallback httpCertificateCallback =
                CertificateHelper.CreateRemoteCertificateValidationCallback(options.RemoteCertificateValidationCallback);

            // Anything reading the option later gets the wrapped callback, including the default
            // handler below, which reads it at validation time. That handler is only installed
            // when no builder was supplied, so a custom builder gets no certificate hook from
            // here.
            options.RemoteCertificateValidationCallback = httpCertificateCallback;

            // setup certificate callback
            options.ConfigureHttpClientBuilder ??= b => b
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) =>
                        options.RemoteCertificateValidationCallback.Invoke(request, certificate, chain, sslPolicyErrors),
                });
        });

        // build a temporary provider to access options and export configuration
        using ServiceProvider provider = services.BuildServiceProvider();

        // Resolving the options runs the post-configure step, giving the final values that the API
        // client setup captures; registrations made after this call never reach this instance.
        HostOptions hostOptions = provider.GetRequiredService<IOptions<HostOptions>>().Value;

        // configure API
        services.AddApi(o =>
        {
            o.AddApiHttpClients(
                c =>
                {
                    // The caller's client settings run after the base address is set and can
                    // override it.
                    c.BaseAddress = hostOptions.WebAppAutoUpdateSource;
                    hostOptions.ConfigureHttpClient?.Invoke(c);
                },
                hostOptions.ConfigureHttpClientBuilder);
        });

        // add other services
        services.AddSingleton(JsonSerializerOptionsHelper.CreateDefault());
        services.AddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<ISecurityCatalogService, SecurityCatalogService>();
        // Only the updater is transient; every other service registered here is a shared
        // singleton.
        services.AddTransient<IWebAppUpdater, CloudWebAppUpdater>();
        services.AddSingleton<IWebAppManager, WebAppManager>();
        services.AddSingleton<IEventBrokerService, EventBrokerService>();
        services.AddSingleton<IHostService, T>();
        services.AddSingleton<IWebServer, AspNetCoreWebServer>();
        services.AddSingleton<IApiKeyProvider, ApiKeyProvider>();

        return services;
    }

    /// <summary>
    /// Each factory delegate resolves its container dependencies when invoked and adds per-call
    /// values: a file path, hash algorithm and expected hash, or a job updater. It relies on
    /// IFileSystem and JsonSerializerOptions being registered elsewhere, for example by
    /// AddWebAppHost.
    /// </summary>
    public static IServiceCollection AddDownloadManagerService(this IServiceCollection services)
    {
        services.AddSingleton<IDownloadEvents, DownloadEvents>();
        services.AddSingleton<IDownloadPersistenceService, DownloadPersistenceService>();
        services.AddSingleton<IDownloadResumer, DownloadResumer>();
        services.AddSingleton<IDownloadDataIntegrityChecker, DownloadDataIntegrityChecker>();
        services.AddSingleton(sp => new DownloadSessionHelperFactory(
            (filePath, hashAlgorithm, hash) =>
                new DownloadSessionHelper(
                    sp.GetRequiredService<IFileSystem>(),
                    sp.GetRequiredService<IDownloadDataIntegrityChecker>(),
                    sp.GetRequiredService<ILogger<DownloadSessionHelper>>(),
                    sp.GetRequiredService<JsonSerializerOptions>(),
                    filePath,
                    hashAlgorithm,
                    hash)));
        services.AddSingleton(sp => new DownloadClientFactory(
            (IDownloadFileJobUpdater fileJobUpdater) =>
                new DownloadNetClient(
                    sp.GetRequiredService<IOptions<HostOptions>>(),
                    sp.GetRequiredService<ILogger<DownloadNetClient>>(),
                    sp.GetRequiredService<IFileSystem>(),
                    sp.GetRequiredService<IHttpClientFactory>(),
                    fileJobUpdater,
                    sp.GetRequiredService<IDownloadResumer>(),
                    sp.GetRequiredService<DownloadSessionHelperFactory>())));
        services.AddSingleton<IDownloadManagerService, DownloadManagerService>();

        return services;
    }

    /// <summary>
    /// Registers the reverse proxy: the service definitions, and per service its keyed definition, proxy,
    /// WebSocket client and a named HTTP client aimed at the service (with a bearer token when the service
    /// signs in through an OAuth2 provider); the OAuth2 providers are keyed by their id for the sign-in callback.
    /// </summary>
    internal static IServiceCollection AddReverseProxy(
        this IServiceCollection services,
        IEnumerable<ServiceDefinition> serviceDefinitions,
        IWebSocketWrapper? webSocketWrapper,
        Action<IHttpClientBuilder>? configureHttpClientBuilder,
        Action<HttpClient>? configureHttpClient,
        RemoteCertificateValidationCallback? remoteCertificateValidationCallback)
    {
        var definitions = serviceDefinitions.ToList();
        services.AddSingleton<IEnumerable<ServiceDefinition>>(definitions);
        services.AddSingleton<HttpRequestForwarder>();
        services.AddSingleton<CameraServiceProxy>();

        var oAuth2Services = new Dictionary<string, IOAuth2Service>();
        foreach (var definition in definitions)
        {
            services.AddKeyedSingleton(definition.Id, definition);
            services.AddKeyedSingleton<ExternalServiceProxy>(definition.Id);
            services.AddKeyedTransient<IWebSocketWrapper>(definition.Id, (_, _) => webSocketWrapper ?? new WebSocketWrapper());

            var builder = services.AddHttpClient(definition.Id, client =>
            {
                if (definition.Uri.IsAbsoluteUri)
                {
                    client.BaseAddress = definition.Uri;
                }

                configureHttpClient?.Invoke(client);
            });

            if (configureHttpClientBuilder is not null)
            {
                configureHttpClientBuilder(builder);
            }
            else if (remoteCertificateValidationCallback is not null)
            {
                builder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => remoteCertificateValidationCallback(request, certificate, chain, errors),
                });
            }

            var provider = definition.OAuth2Provider;
            if (provider is not null)
            {
                if (!oAuth2Services.TryGetValue(provider.ProviderId, out var oAuth2Service))
                {
                    oAuth2Service = new OAuth2Service(provider);
                    oAuth2Services.Add(provider.ProviderId, oAuth2Service);
                    services.AddKeyedSingleton(provider.ProviderId, provider);
                }

                builder.AddHttpMessageHandler(() => new BearerTokenHandler(oAuth2Service));
            }
        }

        return services;
    }

    /// <summary>
    /// Adds the access token of the service's OAuth2 provider to each forwarded request.
    /// </summary>
    private sealed class BearerTokenHandler(IOAuth2Service oAuth2Service) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await oAuth2Service.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            // Use overwrites the string it hands out afterwards, so the header gets a copy
            token.Use(value => request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", string.Copy(value)));
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
