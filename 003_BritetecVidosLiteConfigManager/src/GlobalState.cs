/*
 * Holds process-wide state in one lazily created instance: references to the main window and its
 * view objects, shutdown flags and a shutdown event, a message filter, and a dependency-injection
 * container. The container is built the first time ServiceProvider is read. It registers a logger
 * provider at Debug level, firmware queue and store singletons, and hook classes found by scanning
 * assemblies. It also adds two generated API clients whose HttpClient base address comes from the
 * package repository setting, and a software update service. Dispose tears down the message filter
 * and, if it was built, the container, and only does so once.
 */
namespace Britetec.VidosLite.ConfigManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.DependencyInjection.Extensions;
    using Microsoft.Extensions.Logging;

    using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
    using Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Logging;
    using Britetec.VidosLite.ConfigManager.Settings;

    public class GlobalState : IDisposable
    {
        public const long tickMS = 10000;   //one millisecond has 10000 ticks
        public const long TimeToLiveMs = 5100;   //5.1s
        public const long TimeToLive = TimeToLiveMs * tickMS;   //51000000

        public IMainViewResource MainViewResource;
        public MainViewConfig MainViewConfig;
        public ConfigManagerMainWindow MainWindow;

        public List<ManualResetEvent> ShutdownDoneResetEvents = new List<ManualResetEvent>();
        public bool SystemDatabaseReadOnly;
        public bool IsShutdown;

        public bool RunningOnVRM = false;
        public string RunningOnVRMServerAddress = "";
        public event EventHandler ShutdownEvent;

        public MessageFilter MessageFilter;

        /// <summary>
        /// Private, so Instance is the only way to obtain an object; each instance gets its own
        /// MessageFilter, which Dispose later releases.
        /// </summary>
        private GlobalState() {
            this.MessageFilter = new MessageFilter();
        }

        public bool Disposed { get; private set; }


        /// <summary>
        /// After the first call, Disposed is true and later calls return at once, so the filter and
        /// the container are released at most once.
        /// </summary>
        public void Dispose()
        {
            if(this.Disposed) {
                return;
            }

            this.Disposed = true;
            if (this.MessageFilter != null) {
                this.MessageFilter.Dispose();
                this.MessageFilter = null;
            }
             
            // The provider is disposed only if it was built and its type implements IDisposable;
            // the field keeps the reference.
            if (m_serviceProvider != null) 
                (m_serviceProvider as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Passes the caller's sender and args straight to subscribers; with no subscribers nothing
        /// happens.
        /// </summary>
        public void SendShutdownEvent(object sender, EventArgs args)
        {
            if (ShutdownEvent != null)
                ShutdownEvent(sender, args);
        }

        public static string ServiceName="ConfigService"; 

        private static GlobalState s_instance = null;
        /// <summary>
        /// Created on first read and returned unchanged afterwards.
        /// </summary>
        public static GlobalState Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new GlobalState();

                return s_instance;
            }
        }

        private IServiceProvider m_serviceProvider;

        /// <summary>
        /// Built on the first read and then cached, so every consumer resolves from the same
        /// container and singletons are shared.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get
            {
                if (m_serviceProvider == null)
                    m_serviceProvider = BuildServiceProvider();

                return m_serviceProvider;
            }
        }


        /// <summary>
        /// Builds the service provider.
        /// </summary>
        private static IServiceProvider BuildServiceProvider() {

            var services = new ServiceCollection();

            // One provider object is used twice: it is added to the logging builder and also
            // registered as an ILoggerProvider singleton.
            var logProvider = new CmLogProviderWebServer();

            // Create logger
            services.AddLogging(builder => {
                builder.AddProvider(logProvider);
                builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Debug);
            });
            services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Extensions.Logging.ILoggerProvider>(logProvider));

            // Firmware
            services.AddSingleton<IFirmwareUpdateQueue, FirmwareUpdateQueue>();
            services.AddSingleton<IOfflineFirmwareStore, OfflineFirmwareStore>();

            // Hook registration must come before BuildServiceProvider, because later additions to
            // the collection are not seen by the built provider.
            RegisterRcppCommandSendHooks(services);

            // To get APIs
            var hostPackageRepository = new   Mivotra.PackageRepository.Client.Generated.Client.HostConfiguration(services);

            // Call actions and pass HttpClient instance that is already configured
            hostPackageRepository.AddApiHttpClients(client => {
                var address = Settings.Settings.PackageRepositoryUri;
                if (address != null) {
                    address = new Uri(address, "api/v1");
                    client.BaseAddress = address;
                }
            });

            // Uses the same setting and the same resolution rule as the client above.
            var hostCloudUpdate = new Mivotra.DownloadManager.Client.Generated.Client.HostConfiguration(services);
            // Call actions and pass HttpClient instance that is already configured
            hostCloudUpdate.AddApiHttpClients(client => {
                var address = Settings.Settings.PackageRepositoryUri;
                if (address != null) {
                    address = new Uri(address, "api/v1");
                    client.BaseAddress = address;
                }
            });
            
            services.AddSingleton<Mivotra.Config.ConfigManager.WebAppsHost.Interfaces.IUpdateService, SoftwareUpdateService>();

            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Each hook interface is scanned in its own assembly and in this one, so implementations
        /// from either place are registered under that interface.
        /// </summary>
        private static void RegisterRcppCommandSendHooks(IServiceCollection services) {

            // Register hooks implemented outside of main ConfigMngr Assembly
            System.Type interfaceType = typeof(Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IRcppBeforeSendHook); 
            InjectInterfaceImplementationIntoDi(services, interfaceType, interfaceType.Assembly);

            // Register hooks that are contained in ConfigMngr Assembly
            InjectInterfaceImplementationIntoDi(services, interfaceType, typeof(GlobalState).Assembly);

            interfaceType = typeof(Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IRcppAfterSendHook);
            InjectInterfaceImplementationIntoDi(services, interfaceType, interfaceType.Assembly);
            InjectInterfaceImplementationIntoDi(services, interfaceType, typeof(GlobalState).Assembly);
        }

        /// <summary>
        /// Every non-abstract class assignable to interfaceType is added with AddSingleton rather
        /// than TryAdd, so all matches stay registered and can be resolved together as an
        /// enumerable.
        /// </summary>
        private static void InjectInterfaceImplementationIntoDi(IServiceCollection services, Type interfaceType, Assembly assembly) {

            System.Type[] types;
            try {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e) {
                // GetTypes throws when some types fail to load; the exception still carries the
                // loaded ones, with null where loading failed, so those nulls are dropped and the
                // scan continues.
                types = e.Types.Where(t => t != null).ToArray();
            }

            IEnumerable<Type> availableTypes = types
                .Where(t => t != null && interfaceType.IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);

            foreach (Type implementation in availableTypes)
                services.AddSingleton(interfaceType, implementation);
        }
    }
}
