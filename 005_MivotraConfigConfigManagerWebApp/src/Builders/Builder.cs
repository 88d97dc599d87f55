/*
 * Collects the web host's settings and services through chained With* calls, each storing its
 * argument in a field and returning the same builder, and turns them into a
 * WebAppsHost<HostService> in Build. Build fixes the port and the Kestrel endpoint, then hands the
 * host three callbacks: ConfigureLogging, ConfigureOptions and InjectServices. These callbacks
 * read the builder's fields when the host invokes them, not when Build runs. The Kestrel
 * configuration is the one piece of state Build creates itself, and ConfigureOptions passes it on
 * to the host.
 */
using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Converters;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Services;
using Mivotra.Config.ConfigManager.WebAppsHost.Services.SoftwareUpdateService;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Builders
{
    /// <summary>
    /// Collects what the program hands to the web host and builds the host (WebAppsHost of HostService) from it.
    /// </summary>
    public class Builder
    {
        private ILoggerProvider m_loggerProvider;
        private INetworkScanner m_networkScanner;
        private INavigation m_navigation;
        private IDeviceProvider m_deviceProvider;
        private IHostBehavior m_hostBehavior;
        private ITelemetryClient m_telemetryClient;
        private IOAuth2 m_oauth2;
        private IUpdateService m_updateService;
        private IWebProxy m_proxy;
        private RemoteCertificateValidationCallback m_certificateValidationCallback;
        private string m_contentRootPath;
        private string m_downloadPath;
        /// <summary>
        /// Defaults to true, so the host demands an API key unless WithRequireApiKey(false) is
        /// called; m_autoUpdateEnabled and m_csp below also default to true.
        /// </summary>
        private bool m_requireApiKey = true;
        private bool m_autoUpdateEnabled = true;
        private bool m_preReleases;
        private Uri m_appsUpdateSource;
        private string m_accessControlAllowOrigin;
        private bool m_csp = true;
        private SecureString m_password;
        private Uri m_packageServiceUri;
        /// <summary>
        /// Zero or negative makes Build pick a free port from PortHelper's range.
        /// </summary>
        private int m_portNumber;
        /// <summary>
        /// A non-null subject makes Build serve HTTPS; null keeps plain HTTP.
        /// </summary>
        private string m_certificateSubject;
        private StoreName m_certificateStoreName;
        private StoreLocation m_certificateStoreLocation;
        private string m_certificateThumbprint;
        /// <summary>
        /// Created in Build and handed to the host in ConfigureOptions.
        /// </summary>
        private IConfigurationRoot m_kestrelConfig;

        public Builder WithLoggerProvider(ILoggerProvider loggerProvider) { m_loggerProvider = loggerProvider; return this; }

        public Builder WithNetworkScanner(INetworkScanner networkScanner) { m_networkScanner = networkScanner; return this; }

        public Builder WithNavigation(INavigation navigation) { m_navigation = navigation; return this; }

        /// <summary>
        /// The device provider and the host behavior are set together, and InjectServices registers
        /// both as singletons.
        /// </summary>
        public Builder WithDeviceProvider(IDeviceProvider deviceProvider, IHostBehavior hostBehavior)
        {
            m_deviceProvider = deviceProvider;
            m_hostBehavior = hostBehavior;
            return this;
        }

        public Builder WithTelemetryClient(ITelemetryClient telemetryClient) { m_telemetryClient = telemetryClient; return this; }

        public Builder WithOAuth2(IOAuth2 oauth2) { m_oauth2 = oauth2; return this; }

        public Builder WithUpdateService(IUpdateService updateService) { m_updateService = updateService; return this; }

        public Builder WithProxy(IWebProxy proxy) { m_proxy = proxy; return this; }

        public Builder WithRemoteCertificateValidationCallback(RemoteCertificateValidationCallback callback) { m_certificateValidationCallback = callback; return this; }

        public Builder WithContentRootPath(string contentRootPath) { m_contentRootPath = contentRootPath; return this; }

        public Builder WithDownloadPath(string downloadPath) { m_downloadPath = downloadPath; return this; }

        public Builder WithRequireApiKey(bool requireApiKey) { m_requireApiKey = requireApiKey; return this; }

        public Builder WithAutoUpdateEnabled(bool enabled) { m_autoUpdateEnabled = enabled; return this; }

        public Builder WithPreReleases(bool preReleases) { m_preReleases = preReleases; return this; }

        public Builder WithAppsUpdateSource(Uri source) { m_appsUpdateSource = source; return this; }

        public Builder WithAccessControlAllowOrigin(string origin) { m_accessControlAllowOrigin = origin; return this; }

        public Builder WithCSP(bool csp) { m_csp = csp; return this; }

        public Builder WithPassword(SecureString password) { m_password = password; return this; }

        /// <summary>
        /// The package repository the firmware updates come from; web apps reach it through the host's service proxy.
        /// </summary>
        public Builder WithPackageServiceUri(Uri packageServiceUri) { m_packageServiceUri = packageServiceUri; return this; }

        public Builder WithPortNumber(int portNumber) { m_portNumber = portNumber; return this; }

        /// <summary>
        /// Serves HTTPS with the certificate of the given subject from the given store; the thumbprint is what the
        /// program's browser trusts.
        /// </summary>
        public Builder WithCertificate(string subject, StoreName storeName, StoreLocation storeLocation, string thumbprint)
        {
            m_certificateSubject = subject;
            m_certificateStoreName = storeName;
            m_certificateStoreLocation = storeLocation;
            m_certificateThumbprint = thumbprint;
            return this;
        }

        public IWebAppsHostRunnable Build()
        {
            // Without a port of its own the host takes the next free one of its range.
            int port = m_portNumber > 0 ? m_portNumber : PortHelper.GetFreePortInRange();
            // Starts as an empty in-memory configuration; the endpoint, and the certificate if
            // there is one, are filled in through the host library's extension methods.
            m_kestrelConfig = new ConfigurationBuilder().AddInMemoryCollection().Build();
            if (m_certificateSubject != null)
            {
                // Binds to the loopback address only, so the host can be reached only from this
                // machine.
                m_kestrelConfig.SetHttpsUri(new Uri($"https://127.0.0.1:{port}"));
                // Store name and location are passed as their enum names; for example,
                // StoreName.My and StoreLocation.CurrentUser become "My" and "CurrentUser".
                m_kestrelConfig.ConfigureCertificate(m_certificateSubject, m_certificateStoreName.ToString(), m_certificateStoreLocation.ToString(), false);
            }
            else
            {
                m_kestrelConfig.SetHttpUri(new Uri($"http://127.0.0.1:{port}"));
            }

            // The thumbprint stays null when WithCertificate was never called.
            return new WebAppsHost<HostService>(ConfigureLogging, ConfigureOptions, InjectServices)
            {
                CertificateThumbprint = m_certificateThumbprint
            };
        }

        private void ConfigureLogging(ILoggingBuilder logging)
        {
            if (m_loggerProvider != null)
            {
                // TryAddEnumerable registers the provider as an ILoggerProvider but skips it when
                // a provider of the same concrete type is already registered; without a provider,
                // nothing is added here.
                logging.Services.TryAddEnumerable(ServiceDescriptor.Singleton(m_loggerProvider));
            }
        }

        private void ConfigureOptions(HostOptions options)
        {
            // Content root, download path and update source replace the host's values only when
            // they are set, while the assignments after them always run, so a null callback,
            // password or origin reaches the options as null.
            if (m_contentRootPath != null)
            {
                options.ContentRootPath = m_contentRootPath;
            }
            if (m_downloadPath != null)
            {
                options.WebAppAutoUpdateDownloadPath = m_downloadPath;
            }
            if (m_appsUpdateSource != null)
            {
                options.WebAppAutoUpdateSource = m_appsUpdateSource;
            }
            options.WebAppAutoUpdateEnabled = m_autoUpdateEnabled;
            options.WebAppAutoUpdateAllowPrereleases = m_preReleases;
            options.RemoteCertificateValidationCallback = m_certificateValidationCallback;
            options.RequireApiKey = m_requireApiKey;
            options.InitialConfigurationPassword = m_password;
            options.SecurityHeaders.AccessControlAllowOrigin = m_accessControlAllowOrigin;
            // With CSP off, the host gets an empty policy string instead of its default policy.
            options.SecurityHeaders.ContentSecurityPolicy = m_csp ? SecurityHeadersOptions.DefaultCSP : string.Empty;

            // The host wraps options.RemoteCertificateValidationCallback after this runs; the handler reads it when it validates.
            options.ConfigureHttpClientBuilder = b => b.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                Proxy = m_proxy,
                UseProxy = m_proxy != null,
                ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) =>
                    options.RemoteCertificateValidationCallback.Invoke(request, certificate, chain, sslPolicyErrors),
            });
            // Carries the endpoint and certificate settings that Build prepared before it created
            // the host.
            options.KestrelConfig = m_kestrelConfig;
        }

        private void InjectServices(IServiceCollection services)
        {
            // A missing logger provider falls back to NullLoggerProvider, so this registration
            // always exists.
            services.AddSingleton(m_loggerProvider ?? NullLoggerProvider.Instance);
            // The next five registrations have no fallback, and AddSingleton rejects a null
            // instance, so WithDeviceProvider, WithNavigation, WithNetworkScanner and
            // WithTelemetryClient must be called before the host injects its services.
            services.AddSingleton(m_deviceProvider);
            services.AddSingleton(m_hostBehavior);
            services.AddSingleton(m_navigation);
            services.AddSingleton(m_networkScanner);
            services.AddSingleton(m_telemetryClient);
            // OAuth2 is optional: without WithOAuth2, neither IOAuth2 nor IOAuth2Provider is
            // registered.
            if (m_oauth2 != null)
            {
                services.AddSingleton(m_oauth2);
                services.AddSingleton<IOAuth2Provider, OAuth2Provider>();
            }
            if (m_packageServiceUri != null)
            {
                // Registers the package repository under the id "package-repository" at the URI
                // from WithPackageServiceUri; without that URI, no such service definition is
                // registered.
                services.AddSingleton(new ServiceDefinition("package-repository", "Package Repository", "Firmware package repository",
                    Stage.Prod, "/api/v1/services", m_packageServiceUri, null, false));
            }

            // These implementations are fixed and cannot be swapped through the builder.
            services.AddSingleton<ICameraModelConverter, CameraModelConverter>();
            services.AddSingleton<IDeviceService, DeviceService>();
            services.AddSingleton<ICameraService, RcppCameraService>();
            services.AddSingleton<IAccessManagementService, AccessManagementService>();
            // Without WithUpdateService, the NoUpdateService below is used, so an IUpdateService
            // is always registered and each update request then reports failure.
            services.AddSingleton(m_updateService ?? new NoUpdateService());
            services.AddSingleton<SoftwareUpdateServiceJobs>();
            services.AddSingleton<ISoftwareUpdateService, SoftwareUpdateService>();

            // Registers the default IHttpClientFactory; the download manager comes from the host
            // library's extension method.
            services.AddHttpClient();
            services.AddDownloadManagerService();
        }

        /// <summary>
        /// Stands in for the program's update service when it has none: every request fails at once.
        /// </summary>
        private sealed class NoUpdateService : IUpdateService
        {
            /// <summary>
            /// Raised only from AddUpdateRequest.
            /// </summary>
            public event EventHandler<UpdateStateChangedEventArgs> UpdateStateChanged;

            public void AddUpdateRequest(string updateId, IDeviceModel device, SystemFingerprint fingerprint, string packageId, CancellationToken cancellationToken)
            {
                // Reports Failed synchronously, on the caller's thread and before AddUpdateRequest
                // returns; the device, package id and cancellation token are ignored, and with no
                // subscriber nothing happens.
                UpdateStateChanged?.Invoke(this, new UpdateStateChangedEventArgs(updateId, fingerprint, DeviceUpdate.StatusEnum.Failed, "No update service", 0));
            }
        }
    }
}
