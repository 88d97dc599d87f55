/*
 * Hosts a Kestrel web server that serves web apps from a temporary folder and forwards calls to
 * backend services through a reverse proxy. The constructor stores the injected collaborators and
 * picks a folder path unique to this instance. InitializeAsync creates that folder and builds the
 * host through CreateWebHostBuilder, which chooses the listen endpoints and TLS, orders the
 * middleware, and registers services through ConfigureServices. It then starts the host, records
 * the bound addresses and asks the web app manager to fill the folder and the app map. Uris and
 * WebApps stay empty until InitializeAsync has started the server, and Dispose disposes the host
 * and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Microsoft.Extensions.Configuration;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Middleware;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Serialization;
using Microsoft.AspNetCore.Mvc.Formatters;
using Mivotra.Config.Openface.Generated.Formatters;
using Ixdalin.Trs.WebApp.Host.Binders;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using Ixdalin.Trs.WebApp.Host.Services;
using Newtonsoft.Json.Converters;
using System.Security;
using Microsoft.AspNetCore.StaticFiles;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Authentication;
using Microsoft.AspNetCore.Authentication;
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host
{
    /// <summary>
    /// Implements an instance of a Kestrel HTTP Server.
    /// </summary>
    internal sealed class AspNetCoreWebServer : IWebServer
    {
        private ILogger<AspNetCoreWebServer> logger;
        private IOptions<HostOptions> options;
        private IHostService hostService;
        /// <summary>
        /// Reassigned in ConfigureServices once the default services have been merged in, so after
        /// the host is built it no longer holds only the injected definitions.
        /// </summary>
        private IEnumerable<ServiceDefinition> serviceDefinitions;
        private IWebAppManager webAppManager;
        /// <summary>
        /// This and the other nullable collaborators are null when not injected; ConfigureServices
        /// registers each one only if present, and may replace a null OAuth2 provider with a
        /// default one.
        /// </summary>
        private IOAuth2Provider? oAuth2Provider;
        private IWebSocketWrapper? webSocketWrapper;
        private IApiKeyProvider? apiKeyProvider;
        private ISecurityCatalogService? securityCatalogService;
        private IEventBrokerService? eventBrokerService;

        public const string AppsFolder = "apps";

        /// <summary>
        /// The temp path plus a new GUID gives each instance its own folder, so two servers never
        /// share files; Dispose deletes it recursively.
        /// </summary>
        private readonly string webRoot;
        /// <summary>
        /// Filled from the server's bound addresses after start, so it stays empty if startup fails
        /// or server features are missing.
        /// </summary>
        private readonly List<Uri> uris;
        /// <summary>
        /// Keyed by web app name; Dictionary.Add throws ArgumentException if the manager returns a
        /// name already present.
        /// </summary>
        private readonly Dictionary<string, IWebAppInfo> webApps;
        private IWebHost? webHost;
        private IDownloadManagerService? downloadManagerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetCoreWebServer"/> class.
        /// </summary>
        public AspNetCoreWebServer(
            ILogger<AspNetCoreWebServer> logger,
            IOptions<HostOptions> options,
            IHostService cameraHostService,
            IEnumerable<ServiceDefinition> serviceDefinitions,
            IWebAppManager webAppManager,
            IOAuth2Provider? oAuth2Provider = null,
            IWebSocketWrapper? webSocketWrapper = null,
            IApiKeyProvider? apiKeyProvider = null,
            ISecurityCatalogService? securityCatalogService = null,
            IEventBrokerService? eventBrokerService = null,
            IDownloadManagerService? downloadManagerService = null
            )
        {
            this.logger = logger;
            this.options = options;
            this.hostService = cameraHostService;
            this.serviceDefinitions = serviceDefinitions;
            this.webAppManager = webAppManager;
            this.oAuth2Provider = oAuth2Provider;
            this.webSocketWrapper = webSocketWrapper;
            this.apiKeyProvider = apiKeyProvider;
            this.securityCatalogService = securityCatalogService;
            this.eventBrokerService = eventBrokerService;
            this.downloadManagerService = downloadManagerService;

            webRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            uris = new List<Uri>();
            webApps = new Dictionary<string, IWebAppInfo>();
        }

        /// <summary>
        /// Gets the list of web apps, mapped to their <see cref="System.Security.SecureString"/> independent URL paths.
        /// </summary>
        public IReadOnlyDictionary<string, SecureString> WebApps => webApps.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Path);

        /// <summary>
        /// Gets the URIs assigned to this web server.
        /// </summary>
        public IReadOnlyCollection<Uri> Uris => uris.AsReadOnly();

        /// <inheritdoc/>
        public bool TryGetManifest(string webAppName, [NotNullWhen(true)] out IWebAppManifest? manifest)
        {
            // Obtain the web app path, using the given web app name.
            if (webApps.TryGetValue(webAppName, out var webApp))
            {
                manifest = webApp.Manifest;
                return true;
            }

            // Unknown names, including every name before InitializeAsync has filled the map, give
            // false with a null manifest.
            manifest = null;
            return false;
        }

        /// <summary>
        /// Create a folder on the file system to be used as the root of the web files.
        /// </summary>
        private void CreateWebRoot()
        {
            if (!Directory.Exists(webRoot))
            {
                Directory.CreateDirectory(webRoot);
            }
        }

        /// <summary>
        /// Tries a certificate file with a password first, then a store lookup by subject; if
        /// neither yields a certificate, the endpoint still listens but without TLS, and only a
        /// warning is logged.
        /// </summary>
        private void ConfigureTLS(ListenOptions listenOptions)
        {
            bool configured = false;
            var httpsCert = options.Value.KestrelConfig?.GetCertificateConfig();
            // The file branch needs a path, a password and an existing file; if any is missing, it
            // falls through to the store branch.
            if (httpsCert != null && httpsCert.Path != null && httpsCert.Password != null && File.Exists(httpsCert.Path))
            {
                listenOptions.UseHttps(httpsCert.Path, httpsCert.Password);
                configured = true;
            }
            else if (httpsCert != null && httpsCert.Location != null && httpsCert.Store != null && httpsCert.Subject != null &&
                Enum.TryParse(httpsCert.Store, true, out StoreName storeName) && Enum.TryParse(httpsCert.Location, true, out StoreLocation storeLocation))
            {
                using (X509Store certStore = new X509Store(storeName, storeLocation))
                {
                    certStore.Open(OpenFlags.ReadOnly);
                    // With validOnly false, expired or untrusted certificates also match; the
                    // first match is used.
                    X509Certificate2Collection certCollection = certStore.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, httpsCert.Subject, false);
                    if (certCollection.Count > 0)
                    {
                        listenOptions.UseHttps(certCollection[0]);
                        configured = true;
                    }
                }
            }

            if (!configured)
            {
                // The same message is logged when a store lookup finds nothing, not only when the
                // path or password is unset.
                logger.LogWarning("HTTPS certificate path or password is not set, HTTPS will not be configured.");
            }
        }

        private static IPAddress GetListenAddress(Uri uri) => IPAddress.TryParse(uri.Host, out var address) ? address : IPAddress.Loopback;

        internal IWebHostBuilder CreateWebHostBuilder(string webRoot)
        {
            return new WebHostBuilder()
              .UseKestrel((context, kestrelOptions) =>
              {
                  // Listen where the Kestrel settings say, else on a free port of the host's range.
                  var httpUri = options.Value.KestrelConfig?.GetHttpUri();
                  var httpsUri = options.Value.KestrelConfig?.GetHttpsUri();
                  // The free-port fallback applies only when neither URI is configured; when both
                  // are set, two endpoints are opened.
                  if (httpUri is null && httpsUri is null)
                  {
                      kestrelOptions.Listen(IPAddress.Loopback, PortHelper.GetFreePortInRange());
                  }
                  if (httpUri is not null)
                  {
                      kestrelOptions.Listen(GetListenAddress(httpUri), httpUri.Port);
                  }
                  if (httpsUri is not null)
                  {
                      kestrelOptions.Listen(GetListenAddress(httpsUri), httpsUri.Port, ConfigureTLS);
                  }
              })
              .UseWebRoot(webRoot)
              .UseContentRoot(options.Value.ContentRootPath)
              .ConfigureServices(ConfigureServices)
              .Configure(app =>
              {
                  // The environment decides between the developer exception page and HSTS below.
                  var env = app.ApplicationServices.GetRequiredService<IHostingEnvironment>();
                  // Middleware runs in registration order, so exception handling and the content
                  // security policy wrap everything after them, and authentication runs before
                  // ContentProtectionMiddleware and MVC so those see the authenticated user.
                  app.UseMiddleware<ExceptionHandlingMiddleware>();
                  app.UseMiddleware<ContentSecurityPolicyMiddleware>();

                  if (env.IsDevelopment())
                  {
                      app.UseDeveloperExceptionPage();
                  }
                  else
                  {
                      app.UseHsts();
                  }
                  app.UseWebSockets();
                  app.UseAuthentication();
                  app.UseMiddleware<ContentProtectionMiddleware>();

                  // This provider is handed to the static file middleware at the end, so .wasm
                  // files are served as application/wasm.
                  var contentTypeProvider = new FileExtensionContentTypeProvider();
                  contentTypeProvider.Mappings[".wasm"] = "application/wasm";
                  // MVC runs before the fallback and static files, so controller routes take
                  // precedence over files with the same path.
                  app.UseMvc();

                  // Runs the rest of the pipeline first; a 404 for a path with no extension is
                  // retried as /index.html. For example, "/settings/users" is served index.html,
                  // but "/missing.js" stays a 404.
                  app.Use(async (context, next) =>
                  {
                      await next().ConfigureAwait(false);

                      // Serve index.html for routes without a file extension (probably a React route)
                      if (context.Response.StatusCode == 404)
                      {
                          if (!Path.HasExtension(context.Request.Path.Value))
                          {
                              context.Request.Path = "/index.html";
                              await next().ConfigureAwait(false);
                          }
                      }
                  });

                  // UseDefaultFiles must come before UseStaticFiles, because it only rewrites a
                  // folder request to its default file, which UseStaticFiles then serves.
                  app
                    .UseDefaultFiles()
                    .UseStaticFiles(new StaticFileOptions()
                    {
                        ContentTypeProvider = contentTypeProvider
                    });
              });
        }

        /// <inheritdoc/>
        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug($"Initializing {nameof(AspNetCoreWebServer)}");

            // The folder must exist before the host is built, because the builder is given it as
            // the web root.
            CreateWebRoot();
            logger.LogInformation("Serving web apps from {WebRootFolder}", webRoot);

            var hostBuilder = CreateWebHostBuilder(webRoot);
            webHost = hostBuilder.Build();

            // StartAsync binds the endpoints, so the free port chosen by the builder is only in
            // use from here on.
            await webHost.StartAsync(cancellationToken).ConfigureAwait(true);

            // Cleared once Kestrel holds its ports, so PortHelper stops tracking the ports it
            // handed out.
            PortHelper.ClearAllocatedPorts();

            var serverFeatures = webHost?.ServerFeatures;
            if (serverFeatures is not null)
            {
                // These are the addresses actually bound, including the fallback port, so Uris
                // reflects the real endpoints.
                var serverAddressesFeature = serverFeatures.Get<IServerAddressesFeature>();

                logger.LogDebug(
                    "Using addresses: {Addresses}",
                    string.Join(", ", serverAddressesFeature.Addresses));

                foreach (var address in serverAddressesFeature.Addresses)
                {
                    uris.Add(new Uri(address));
                }

                // Web apps are loaded into the web root only after the server is listening and
                // only when server features are available.
                var appList = await webAppManager.InitializeWebAppsAsync(webRoot, cancellationToken).ConfigureAwait(true);
                foreach (var app in appList)
                {
                    webApps.Add(app.Key, app.Value);
                }
            }
            else
            {
                logger.LogError("Could not obtain server features!");
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // webApps is not cleared here, so TryGetManifest still answers from it after disposal.
            uris.Clear();
            webHost?.Dispose();
            if(Directory.Exists(webRoot))
            {
                Directory.Delete(webRoot, true);
            }
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        private void ConfigureServices(WebHostBuilderContext context, IServiceCollection services)
        {
            // The same options and host service instances given to this class are registered, so
            // controllers resolve the ones passed in rather than new ones.
            services.AddSingleton(options);
            services.AddSingleton(hostService);

            if (eventBrokerService is not null)
            {
                services.AddSingleton(eventBrokerService);
            }

            if(downloadManagerService != null)
            {
                services.AddSingleton<IDownloadManagerService>(downloadManagerService);
                // The same instance is also registered as a hosted service, so the web host starts
                // and stops it with its own lifetime.
                services.AddHostedService(s => downloadManagerService);
            }

            services.Configure<SecurityHeadersOptions>((opts) => opts.CopyFrom(options.Value.SecurityHeaders));

            // The default provider is created only if none was injected and the option allows it;
            // it is stored in the field, so later calls see it too.
            if (oAuth2Provider is null && options.Value.UseDefaultOAuth2Configuration)
            {
                oAuth2Provider = new DefaultOAuth2Provider();
            }

            // Null when there is no provider, in which case AddDefaultServices receives null
            // settings.
            var oAuth2ProviderSettings = oAuth2Provider?.GetOAuth2Provider(options.Value.Browser);

            serviceDefinitions = ServicesConfig.AddDefaultServices(serviceDefinitions, oAuth2ProviderSettings);

            services.AddReverseProxy(
                serviceDefinitions,
                webSocketWrapper,
                options.Value.ConfigureHttpClientBuilder,
                options.Value.ConfigureHttpClient,
                options.Value.RemoteCertificateValidationCallback);

            if (options.Value.ConfigureLogging == null)
            {
                services.AddLogging();
            }
            else
            {
                services.AddLogging(options.Value.ConfigureLogging);
            }

            services
              .AddMvcCore(opts =>
              {
                  // Inserting at index 0 lets the stream formatter and binder handle a request
                  // before the JSON formatter and the built-in binders.
                  opts.InputFormatters.Insert(0, new InputFormatterStream());
                  opts.ModelBinderProviders.Insert(0, new StreamBinderProvider());
              })
              .AddAuthorization()
              .AddFormatterMappings()
              .AddDataAnnotations()
              .AddJsonFormatters()
              .AddCors()
              .SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
              .AddJsonOptions(opts =>
              {
                  // Properties and enum values are written in camelCase, so an enum member
                  // ReadOnly is written as "readOnly".
                  opts.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                  opts.SerializerSettings.Converters.Add(new StringEnumConverter() { NamingStrategy = new CamelCaseNamingStrategy() });
                  opts.SerializerSettings.Converters.Add(new SystemFingerprintJsonConverter());
              });

            // Separate System.Text.Json options for code that uses that serializer; MVC uses the
            // Newtonsoft settings above.
            services.AddSingleton(JsonSerializerOptionsHelper.CreateDefault());

            // With no injected provider, the container builds ApiKeyProvider itself.
            if(apiKeyProvider == null)
            {
                services.AddSingleton<IApiKeyProvider, ApiKeyProvider>();
            }
            else
            {
                services.AddSingleton<IApiKeyProvider>(apiKeyProvider);
            }

            
            if(securityCatalogService is not null)
            {
                services.AddSingleton(securityCatalogService);
            }

            // "ApiKey" becomes the default authentication scheme; the same name must be used in
            // the policy below for the handler to run.
            services.AddAuthentication("ApiKey")
                .AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>("ApiKey", o => { });

            // Inside this lambda, options is the AuthorizationOptions parameter and not the field,
            // which is used again below.
            services.AddAuthorization(options =>
            {
                options.AddPolicy("ApiKeyAuth", policy =>
                {
                    policy.RequireAuthenticatedUser();
                    policy.AuthenticationSchemes.Add("ApiKey");
                });
            });

            // Copies the host's RequireApiKey setting into the options read by the API key
            // authentication code.
            services.Configure<ApiKeyAuthOptions>((opts) => opts.RequireApiKey = options.Value.RequireApiKey);
        }
    }
}
