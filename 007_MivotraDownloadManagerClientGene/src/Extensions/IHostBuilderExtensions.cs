/*
 * Adds the API registrations to a generic host's service setup. Both overloads register a callback
 * that, when the host builds its services, creates a new HostConfiguration over the service
 * collection and passes it to the internal AddApi. The second overload first lets a caller's
 * delegate adjust that configuration with access to the host context. Both return the same builder
 * so calls can be chained.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Extensions
{
    /// <summary>
    /// Provides extensions for <see cref="IHostBuilder"/>
    /// </summary>
    public static class IHostBuilderExtensions
    {
        /// <summary>
        /// Adds apis to the <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static IHostBuilder ConfigureApi(this IHostBuilder builder)
        {
            // This lambda runs later, when the host builds its services, not when ConfigureApi is
            // called.
            builder.ConfigureServices((context, services) =>
            {
                // A new configuration is created each time the callback runs, over that run's
                // service collection.
                var hostConfiguration = new Generated.Client.HostConfiguration(services);

                services.AddApi(
                        hostConfiguration
                    );
            });

            return builder;
        }

        /// <summary>
        /// Adds apis to the <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="options">Configures the client hosts</param>
        /// <returns></returns>
        public static IHostBuilder ConfigureApi(this IHostBuilder builder, Action<HostBuilderContext, Generated.Client.HostConfiguration> options = null)
        {
            builder.ConfigureServices((context, services) =>
            {
                var hostConfiguration = new Generated.Client.HostConfiguration(services);

                // The caller's delegate runs before AddApi, so its settings are already in place
                // during registration; a null delegate is skipped.
                options?.Invoke(context, hostConfiguration);

                services.AddApi(
                        hostConfiguration
                    );
            });

            return builder;
        }
    }
}
