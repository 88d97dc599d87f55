/*
 * Runs the embedded web-app server with options taken from the settings store and then from the
 * command line, which wins. The constructor registers every setting together with its property
 * initializer and a change callback that updates the property and rebuilds the server. It then
 * loads stored values and applies overrides. StartWebserver turns the current properties into a
 * builder chain and starts the host, storing it in WebServer only after that succeeds.
 * RestartWebServer disposes that instance before starting a new one, and port 0 or a missing
 * resource view leaves the server off.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using System.Net.Http;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.ComponentModel;
using Mivotra.Config.ConfigManager.WebAppsHost.Builders;

namespace Britetec.VidosLite.ConfigManager.Settings 
{
    public class WebAppHost
    {
        /// <summary>
        /// Settings-store paths for each option; each is registered in the constructor and read
        /// back in LoadSettings.
        /// </summary>
        public class XPaths
        {
            public const string Server = "/config/ConfigManager/Advanced/webapphost/webserver";
            public const string WebViewDebugPort = "/config/ConfigManager/Advanced/webapphost/webviewdebugport";
            public const string ServerRoot = "/config/ConfigManager/Advanced/webapphost/webroot";
            public const string ApiKeyCheck = "/config/ConfigManager/Advanced/webapphost/apikey";
            public const string AutoUpdates = "/config/ConfigManager/Advanced/webapphost/update/enabled";
            public const string AutoUpdatesPreReleases = "/config/ConfigManager/Advanced/webapphost/update/prereleases";
            public const string AutoUpdatesServerUrl = "/config/ConfigManager/Advanced/webapphost/update/server";
            public const string CSP = "/config/ConfigManager/Advanced/webapphost/csp";
            public const string TLS = "/config/ConfigManager/Advanced/webapphost/tls";
            public const string AccessControlAllowOrigin = "/config/ConfigManager/Advanced/webapphost/AccessControlAllowOrigin";
        }

        /// <summary>
        /// Options bound by CommandLineParser. Value options are nullable and strings may be null,
        /// so an option left off the command line can be told apart from an explicit false or 0 and
        /// leaves the stored value in place.
        /// </summary>
        public class CommandLineOptions
        {
            [CommandLine.Option("webview2-remote-debugging-port", Required = false, HelpText = "WebView debug port.")]
            public int? WebViewDebugPort { get; set; }

            [CommandLine.Option("webapps-host-server-port", Required = false, HelpText = "Web server port.")]
            public int? WebServerPort { get; set; }

            [CommandLine.Option("webapps-host-server-root", Required = false, HelpText = "Server root directory.")]
            public string ServerRoot { get; set; }

            [CommandLine.Option("webapps-host-api-key-check", Required = false, HelpText = "Enable API key check.")]
            public bool? ApiKeyCheck { get; set; }

            [CommandLine.Option("webapps-host-auto-updates", Required = false, HelpText = "Enable automatic updates.")]
            public bool? AutoUpdates { get; set; }

            [CommandLine.Option("webapps-host-auto-updates-pre-releases", Required = false, HelpText = "Enable pre-release updates.")]
            public bool? AutoUpdatesPreReleases { get; set; }

            [CommandLine.Option("webapps-host-auto-updates-server-url", Required = false, HelpText = "Auto-update server URL.")]
            public string AutoUpdatesServerUrl { get; set; }

            [CommandLine.Option("webapps-host-csp", Required = false, HelpText = "Enable Content Security Policy.")]
            public bool? CSP { get; set; }

            [CommandLine.Option("webapps-host-tls", Required = false, HelpText = "Enable TLS.")]
            public bool? TLS { get; set; }

            [CommandLine.Option("webapps-host-access-control-allow-origin", Required = false, HelpText = "Access-Control-Allow-Origin header value.")]
            public string AccessControlAllowOrigin { get; set; }
        }

        /// <summary>
        /// Starting value of AutoUpdatesServerUrl and so the value it is registered with;
        /// LoadSettings replaces it with the stored one.
        /// </summary>
        public const string CustomAIDefaultUpdateUrl = "https://webapps-updates.example/releases/v1";

        private const bool preReleasesDefaultValue = false;

        /// <summary>
        /// The running host; only StartWebserver sets it, and only after Start has completed
        /// without throwing.
        /// </summary>
        internal IWebAppsHost WebServer { get; set; }

        /// <summary>
        /// -1 skips the WithPortNumber call so the builder picks the port, 0 disables the server,
        /// and any positive value is the fixed listening port.
        /// </summary>
        public int WebServerPort { get; private set; } = -1;

        public int WebViewDebugPort { get; private set; }

        public string ServerRoot { get; private set; } = "";

        public bool ApiKeyCheck { get; private set; } = true;

        public bool AutoUpdates { get; private set; } = true;

        public bool AutoUpdatesPreReleases { get; private set; }

        public string AutoUpdatesServerUrl { get; private set; } = CustomAIDefaultUpdateUrl;

        public bool CSP { get; private set; } = true;

        public bool TLS { get; private set; } = true;

        public string AccessControlAllowOrigin { get; private set; } = "";

        /// <summary>
        /// Disposes the current host, if it is disposable, and starts a new one from the current
        /// properties. MainViewConfig is passed both as ISynchronizeInvoke and as IMainViewConfig,
        /// so it must implement both. After a disabled or failed start, WebServer still holds the
        /// instance disposed here.
        /// </summary>
        async Task RestartWebServer()
        {
            if (WebServer is IDisposable disposable) disposable.Dispose();
            await StartWebserver(
                GlobalState.Instance.MainViewConfig,
                GlobalState.Instance.MainViewConfig,
                GlobalState.Instance.MainViewResource,
                TelemetryLogger.Instance);
        }

        internal WebAppHost(CommandLineOptions options)
        {
            // Each registration passes the property's current value, which is still its
            // initializer (for example -1 for the port, true for ApiKeyCheck) because LoadSettings
            // runs afterwards. Each callback converts the incoming object, stores it, then
            // rebuilds the server on a pool thread.
            Settings.Add(
                XPaths.Server,
                WebServerPort,
                async (p, v) =>
                {
                    WebServerPort = Convert.ToInt32(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.WebViewDebugPort,
                WebViewDebugPort,
                async (p, v) =>
                {
                    WebViewDebugPort = Convert.ToInt32(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.ServerRoot,
                ServerRoot,
                async (p, v) =>
                {
                    ServerRoot = v.ToString();
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.ApiKeyCheck,
                ApiKeyCheck,
                async (p, v) =>
                {
                    ApiKeyCheck = Convert.ToBoolean(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.AutoUpdates,
                AutoUpdates,
                async (p, v) =>
                {
                    AutoUpdates = Convert.ToBoolean(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.AutoUpdatesPreReleases,
                AutoUpdatesPreReleases,
                async (p, v) =>
                {
                    AutoUpdatesPreReleases = Convert.ToBoolean(v);
                    // Switching the pre-release setting empties the web-app download folder, the
                    // same path given to WithDownloadPath, before the restart. If delete or create
                    // throws, the error is only logged and the restart still runs.
                    if (Directory.Exists(Config.GetWebAppsPath()))
                    {
                        try
                        {
                            Directory.Delete(Config.GetWebAppsPath(), true);
                            Directory.CreateDirectory(Config.GetWebAppsPath());
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingCategory.WebServer, "Error deleting directory: " + ex.Message);
                        }
                    }

                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.AutoUpdatesServerUrl,
                AutoUpdatesServerUrl,
                async (p, v) =>
                {
                    AutoUpdatesServerUrl = v.ToString();
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.CSP,
                CSP,
                async (p, v) =>
                {
                    CSP = Convert.ToBoolean(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.TLS,
                TLS,
                async (p, v) =>
                {
                    TLS = Convert.ToBoolean(v);
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            Settings.Add(
                XPaths.AccessControlAllowOrigin,
                AccessControlAllowOrigin,
                async (p, v) =>
                {
                    AccessControlAllowOrigin = v.ToString();
                    await Task.Run(RestartWebServer).ConfigureAwait(false);
                });

            // Runs after all registrations; stored values replace the initializers, and the
            // command-line options applied next replace stored values.
            LoadSettings();

            if (options != null)
            {
                ApplyCommandLineOverrides(options);
            }
        }

        private void LoadSettings()
        {
            WebServerPort = Settings.GetInt(XPaths.Server);
            WebViewDebugPort = Settings.GetInt(XPaths.WebViewDebugPort);
            ServerRoot = Settings.GetString(XPaths.ServerRoot, false, true);
            ApiKeyCheck = Settings.GetBool(XPaths.ApiKeyCheck);
            AutoUpdates = Settings.GetBool(XPaths.AutoUpdates);
            AutoUpdatesPreReleases = Settings.GetBool(XPaths.AutoUpdatesPreReleases);
            CSP = Settings.GetBool(XPaths.CSP);
            TLS = Settings.GetBool(XPaths.TLS);
            AccessControlAllowOrigin = Settings.GetString(XPaths.AccessControlAllowOrigin, false, true);
            AutoUpdatesServerUrl = Settings.GetString(XPaths.AutoUpdatesServerUrl, false, true);
        }

        /// <summary>
        /// Value options count when they have a value, strings only when non-empty, so an empty
        /// string cannot clear a stored root, URL or origin. Only the properties change; nothing is
        /// written back, so a later change of that setting replaces the override. Example:
        /// --webapps-host-server-port 0 sets the port to 0, which makes StartWebserver skip
        /// starting.
        /// </summary>
        private void ApplyCommandLineOverrides(CommandLineOptions options)
        {
            if (options.WebServerPort.HasValue) WebServerPort = options.WebServerPort.Value;
            if (options.WebViewDebugPort.HasValue) WebViewDebugPort = options.WebViewDebugPort.Value;
            if (!string.IsNullOrEmpty(options.ServerRoot)) ServerRoot = options.ServerRoot;
            if (options.ApiKeyCheck.HasValue) ApiKeyCheck = options.ApiKeyCheck.Value;
            if (options.AutoUpdates.HasValue) AutoUpdates = options.AutoUpdates.Value;
            if (options.AutoUpdatesPreReleases.HasValue) AutoUpdatesPreReleases = options.AutoUpdatesPreReleases.Value;
            if (!string.IsNullOrEmpty(options.AutoUpdatesServerUrl)) AutoUpdatesServerUrl = options.AutoUpdatesServerUrl;
            if (options.CSP.HasValue) CSP = options.CSP.Value;
            if (options.TLS.HasValue) TLS = options.TLS.Value;
            if (!string.IsNullOrEmpty(options.AccessControlAllowOrigin)) AccessControlAllowOrigin = options.AccessControlAllowOrigin;
        }

        /// <summary>
        /// Builds and starts a host from the current properties. sync and configView feed only the
        /// navigation object, while resourceView also feeds the device provider and host behavior.
        /// Failures inside the main try block are logged, not thrown, so callers learn the outcome
        /// from WebServer.
        /// </summary>
        public async Task StartWebserver(ISynchronizeInvoke sync, IMainViewConfig configView, IMainViewResource resourceView, Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.ITelemetryClient telemetryClient, CancellationToken ct = default)
        {
            // Returns before touching the service container, vault or certificates, and leaves
            // WebServer unchanged.
            if (WebServerPort == 0 || resourceView == null)
            {
                // Don't start the web server with port = 0.
                CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Info, "Web server is disabled or resourceView is null.");
                return;
            }

            // Get the appropriate IUpdateService from the dependency injection container
            Mivotra.Config.ConfigManager.WebAppsHost.Interfaces.IUpdateService updateService = null;
            try
            {
                // GetRequiredService throws InvalidOperationException when no IUpdateService is
                // registered; that case is logged and a null service goes to WithUpdateService.
                updateService = GlobalState.Instance.ServiceProvider.GetRequiredService<Mivotra.Config.ConfigManager.WebAppsHost.Interfaces.IUpdateService>();
            }
            catch (InvalidOperationException)
            {
                CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Info, "IUpdateService not registered");
            }

            IWebAppsHostRunnable webServer = null;
            try
            {
                // A missing entry or an empty password triggers a new 12-character one under user
                // name service, saved to the vault so later starts and restarts reuse it.
                var password = PasswordVault.Get("Temporary camera password");
                if (password == null || password.Password == null || password.Password.Length == 0)
                {
                    CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Info, "Temporary camera password not found in password vault.");
                    password = new NetworkCredential("service", PolicyInfo.GeneratePassword(12, true).ToSecureString());
                    PasswordVault.Set("Temporary camera password", password);
                }

                var certificateValidationCallback = new RemoteCertificateValidationCallback(CMSecurity.RemoteCertificateValidationCallback);
                string serverRoot = Config.GetWebRootPath();
                // A configured root is used only if it is non-empty and exists; otherwise, for
                // example when the folder was removed, the wwwroot folder beside the binaries is
                // served without any log entry.
                if (!string.IsNullOrEmpty(ServerRoot) && Directory.Exists(ServerRoot))
                {
                    serverRoot = ServerRoot;
                }

                bool requireApiKey = ApiKeyCheck;
                if (Settings.PackageRepositoryUri?.IsLoopback == true)
                {
                    requireApiKey = false; // Skip API key check for local package service.
                }

                // One log provider instance serves both the host's logging and the device
                // provider.
                var cmLogProvider = new CmLogProviderWebServer();
                // The navigation getters are lambdas, so the selected config and resource views
                // are read whenever navigation asks rather than captured now. new Uri throws on an
                // empty or relative update URL, which the catch below logs, and no server starts.
                var builder = new Builder()
                    .WithNetworkScanner(new NetworkScanRcpPlusDevices())
                    .WithContentRootPath(serverRoot)
                    .WithDownloadPath(Config.GetWebAppsPath())
                    .WithLoggerProvider(cmLogProvider)
                    .WithRemoteCertificateValidationCallback(certificateValidationCallback)
                    .WithNavigation(new DynLayoutNav(sync, () => configView.SelectedConfigView, () => resourceView.SelectedResourceView))
                    .WithProxy(ProxyConfig.Instance.Proxy)
                    .WithDeviceProvider(
                        new DeviceProvider(cmLogProvider, new IResourceView[] { resourceView.GetIResourceView(CM_Resource.Devices), resourceView.GetIResourceView(CM_Resource.SystemDevices) }),
                        new HostBehavior(resourceView))
                    .WithTelemetryClient(telemetryClient)
                    .WithOAuth2(new BtUserHubForwarder())
                    .WithRequireApiKey(requireApiKey)
                    .WithAutoUpdateEnabled(AutoUpdates)
                    .WithPreReleases(AutoUpdatesPreReleases)
                    .WithAppsUpdateSource(new Uri(this.AutoUpdatesServerUrl))
                    .WithAccessControlAllowOrigin(this.AccessControlAllowOrigin)
                    .WithCSP(CSP)
                    .WithPassword(password.SecurePassword)
                    .WithUpdateService(updateService)
                    .WithPackageServiceUri(Settings.PackageRepositoryUri);
                // Only a positive port is passed; the initial -1 leaves the choice to the builder.
                if (WebServerPort > 0)
                {
                    builder = builder.WithPortNumber(WebServerPort);
                }

                // With TLS on, the certificate file and password are fetched asynchronously and
                // the builder is pointed at the current user's personal (My) store; a failure
                // there also ends in the catch below.
                if (TLS)
                {
                    var (certificateFile, certificatePassword) = await WebServerCertificate.CertificateDetails();
                    builder = builder.WithCertificate(certificateFile, StoreName.My, StoreLocation.CurrentUser, certificatePassword);
                }

                // Start is awaited with the caller's token; URIs and web app names are logged only
                // after it completes.
                webServer = builder.Build();
                await webServer.Start(ct);
                foreach (var uri in webServer.Uris)
                {
                    CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, $"Web server listening on: {uri}");
                }

                foreach (var name in webServer.WebApps.Keys)
                {
                    CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, "Web app loaded: Name=" + name);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the vault, certificate, URI, build or start ends here: only
                // the message is logged and the method returns before assigning WebServer.
                CmLog.LogWebServer("Mivotra.Settings", Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Error starting web server: " + ex.Message);
                return;
            }

            // Reached only after a successful start, so this method never leaves WebServer
            // pointing at a host it failed to start.
            this.WebServer = webServer;
        }
    }
}
