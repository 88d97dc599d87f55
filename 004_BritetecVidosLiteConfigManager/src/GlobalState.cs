/*
 * Process-wide singleton holding the main window, view configuration, shutdown signalling, the VRM
 * flags and a message filter, and lazily building the dependency injection container. The
 * container registers a web-server log provider, the firmware queue and offline store, and the
 * software update service. It also registers package repository and download manager HTTP clients,
 * plus every RCPP send hook class found by reflection. Dispose releases the message filter and the
 * container, which disposes the singletons it created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Automation;
using System.Runtime.CompilerServices;
using Microsoft.SqlServer.Server;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;
using Mivotra.PackageRepository.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Client;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System.Windows.Documents;

namespace Britetec.VidosLite.ConfigManager
{
    public class GlobalState : IDisposable
    {
        /// <summary>
        /// Created on the first access to Instance and kept for the life of the process.
        /// </summary>
        private static GlobalState s_instance = null;

        public static string ServiceName = "ConfigService";

        /// <summary>
        /// Raised by SendShutdownEvent; handlers run synchronously on the caller's thread.
        /// </summary>
        public event EventHandler ShutdownEvent;

        public List<ManualResetEvent> ShutdownDoneResetEvents = new List<ManualResetEvent>();

        public IMainViewResource MainViewResource;

        public MainViewConfig MainViewConfig;

        public ConfigManagerMainWindow MainWindow;

        public bool SystemDatabaseReadOnly;

        public bool Disposed { get; private set; }

        public bool IsShutdown;

        /// <summary>
        /// Windows ticks are 100 ns, so 10000 ticks make one millisecond.
        /// </summary>
        public const long tickMS = 10000;

		public const long TimeToLiveMs = 5100;

		// 5.1 seconds in windows ticks
		public const long TimeToLive = 10000 * 5100; // = TimeToLiveMs * 10000

		public bool RunningOnVRM;

        public string RunningOnVRMServerAddress = "";

		public MessageFilter MessageFilter;

        private GlobalState()
        {
			MessageFilter = new MessageFilter();
		}

        public static GlobalState Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GlobalState();
                }

                return s_instance;
            }
        }

        private IServiceProvider m_serviceProvider;

        /// <summary>
        /// Built on first access, so registrations happen only when something first asks for a
        /// service.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get
            {
                if (m_serviceProvider == null)
                {
                    m_serviceProvider = BuildServiceProvider();
                }
                return m_serviceProvider;
            }
        }

        /// <param name="args">The event data.</param>
        public void SendShutdownEvent(object sender, EventArgs args)
        {
            if (ShutdownEvent != null)
            {
                ShutdownEvent(sender, args);
            }
        }

        /// <summary>
        /// Repeated calls return at once. MessageFilter is set to null so later code can tell it
        /// was released.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;

            if (MessageFilter != null)
            {
                MessageFilter.Dispose();
                MessageFilter = null;
            }

            if (m_serviceProvider != null)
            {
                (m_serviceProvider as IDisposable)?.Dispose();
            }
        }

        private static IServiceProvider BuildServiceProvider()
        {
            var services = new ServiceCollection();

            // One provider instance is added to the logging pipeline and also registered as
            // ILoggerProvider, so code resolving the provider gets the same instance that receives
            // log messages.
            var logProvider = new CmLogProviderWebServer();
            
            services.AddLogging(builder =>
            {
                builder.AddProvider(logProvider);
                builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Debug);
            });

            // Register the provider itself
            services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Extensions.Logging.ILoggerProvider>(logProvider));

            // Register firmware update service for DI
            services.AddSingleton<IFirmwareUpdateQueue, FirmwareUpdateQueue>();

            services.AddSingleton<IOfflineFirmwareStore, OfflineFirmwareStore>();

            RegisterRcppCommandSendHooks(services);

            new Mivotra.PackageRepository.Client.Generated.Client.HostConfiguration(services).AddApiHttpClients(
                configureClient: (client) =>
                {
                    var packageRepositoryUri = Settings.Settings.PackageRepositoryUri;
                    if (packageRepositoryUri != null)
                    {
                        packageRepositoryUri = new Uri(packageRepositoryUri, "api/v1");
                        client.BaseAddress = packageRepositoryUri;
                    }
                },
                configureHttpClientBuilder: null
            );

            // Same base address rule as for the package repository clients above.
            new Mivotra.DownloadManager.Client.Generated.Client.HostConfiguration(services).AddApiHttpClients(
                configureClient: (client) =>
                {
                    var packageRepositoryUri = Settings.Settings.PackageRepositoryUri;
                    if (packageRepositoryUri != null)
                    {
                        packageRepositoryUri = new Uri(packageRepositoryUri, "api/v1");
                        client.BaseAddress = packageRepositoryUri;
                    }
                },
                configureHttpClientBuilder: null
            );

            services.AddSingleton<IUpdateService, SoftwareUpdateService>();

            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Scans both the hook interface's own assembly and this assembly, so hooks defined in
        /// either are registered. Each concrete class becomes one singleton registration, and
        /// resolving an IEnumerable of the interface yields all of them.
        /// </summary>
        private static void RegisterRcppCommandSendHooks(IServiceCollection services)
        {
            var type = typeof(IRcppBeforeSendHook);
            InjectInterfaceImplementationIntoDi(services, type, type.Assembly);
            InjectInterfaceImplementationIntoDi(services, type, typeof(GlobalState).Assembly);

            type = typeof(IRcppAfterSendHook);
            InjectInterfaceImplementationIntoDi(services, type, type.Assembly);
            InjectInterfaceImplementationIntoDi(services, type, typeof(GlobalState).Assembly);
        }

        /// <summary>
        /// Registers every non-abstract class assignable to interfaceType as a singleton for it.
        /// When some types fail to load, the ones that did load are still scanned instead of
        /// failing the whole container build.
        /// </summary>
        private static void InjectInterfaceImplementationIntoDi(IServiceCollection services, Type interfaceType, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => t != null && Implements(interfaceType, t)))
            {
                services.AddSingleton(interfaceType, type);
            }
        }

        /// <summary>Whether the type is a non-abstract class implementing the interface; a type that fails to load on
        /// this check (under Mono the WPF splash screen, whose field type is missing) is not.</summary>
        private static bool Implements(Type interfaceType, Type type)
        {
            try
            {
                return interfaceType.IsAssignableFrom(type) && type.IsClass && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}
