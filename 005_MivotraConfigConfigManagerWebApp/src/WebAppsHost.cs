/*
 * Builds a private dependency-injection container in the constructor, registers a web app host for
 * T under the "configurationManager" host type, and keeps only the IWebServer resolved from it.
 * Every other member reads from or delegates to that server. Start must run before the host is
 * usable: Status moves to Starting, then to Ready if the server exposes at least one Uri, or to
 * Error if it exposes none.
 */
using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    internal class WebAppsHost<T> : IWebAppsHostRunnable, IWebAppsHost, IDisposable where T : class, IHostService
    {
        private readonly IWebServer m_webServer;

        public WebServerStatus Status { get; private set; }
        public IReadOnlyCollection<Uri> Uris => m_webServer?.Uris;
        public IReadOnlyDictionary<string, SecureString> WebApps => m_webServer?.WebApps;
        public string CertificateThumbprint { get; set; }
        public string ApiBasePath => VersionHelper.GetApiBasePath();

        public void Dispose()
        {
            m_webServer.Dispose();
        }

        public async Task Start(CancellationToken ct)
        {
            if (m_webServer == null)
                throw new InvalidOperationException("Web server is not initialized.");
            
            // If InitializeAsync throws, Status stays Starting, because the final assignment below
            // is never reached.
            Status = WebServerStatus.Starting;
            await m_webServer.InitializeAsync(ct).ConfigureAwait(false);
            // The outcome is judged by bound addresses alone: one or more Uris gives Ready, and
            // zero gives Error even though initialization completed without an exception.
            Status = Uris.Count > 0 ? WebServerStatus.Ready : WebServerStatus.Error;
        }

        /// <summary>
        /// Always reports no capability, with a null out value, whatever the app or capability
        /// name.
        /// </summary>
        public bool TryGetWebAppCapability(string appName, string capabilityName, out object capability)
        {
            capability = null;
            return false;
        }
        
        internal WebAppsHost(Action<ILoggingBuilder> loggerConfigurator, Action<HostOptions> configure, Action<IServiceCollection> injectServices)
        {
            var servicesCollection = new ServiceCollection();
            // The caller's registrations go into the collection first, before logging, HostOptions
            // and the web app host are added.
            injectServices(servicesCollection);
            servicesCollection.AddLogging(loggerConfigurator);
            servicesCollection.Configure(configure);
            servicesCollection.AddWebAppHost<T>(HostType.FromString("configurationManager"), options =>
            {
                // The host receives the same logging configurator as the container, so both are
                // configured by one delegate.
                options.ConfigureLogging = loggerConfigurator;
            });
            // The built provider is kept only through the resolved server; Dispose disposes that
            // server, not the provider.
            var serviceProvider = servicesCollection.BuildServiceProvider();
            m_webServer = serviceProvider.GetRequiredService<IWebServer>();
        }
    }
}
