/*
 * Registers the API clients and their support services in an IServiceCollection. The public AddApi
 * builds a HostConfiguration, lets a delegate adjust it and forwards it to the internal AddApi.
 * That method adds the default HTTP clients unless the configuration already added them, then
 * registers a CookieContainer. For each registered TokenContainer type that has no TokenProvider
 * yet, it registers a RateLimitProvider and a matching TokenProvider. It finally tells the
 * configuration that services were added.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated.Extensions
{
    /// <summary>
    /// Provides extensions for <see cref="IServiceCollection"/>
    /// </summary>

    public static class IServiceCollectionExtensions
    {
        /// <summary>
        /// Add the apis to the <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        public static void AddApi(
            this IServiceCollection services,
            Action<Generated.Client.HostConfiguration> options = null
        )
        {
            var hostConfiguration = new Generated.Client.HostConfiguration(services);

            // The delegate runs before registration, so anything it sets up is seen by the
            // internal AddApi.
            if (options != null) options(hostConfiguration);

            services.AddApi(
                    hostConfiguration
                );
        }

        internal static void AddApi(
            this IServiceCollection services,
            Generated.Client.HostConfiguration host
        )
        {
            // The flag keeps the HTTP clients from being added twice when the delegate already
            // added them.
            if (!host.HttpClientsAdded)
                host.AddApiHttpClients();

            services.AddSingleton<CookieContainer>();

            // ToArray takes a snapshot first, because the loop body adds to the same collection,
            // and changing it while enumerating would throw.
            foreach (var serviceDescriptor in services.Where(s => s.ServiceType.IsGenericType && s.ServiceType.GetGenericTypeDefinition().IsAssignableFrom(typeof(TokenContainer<>))).ToArray())
            {
                // For a registration such as TokenContainer of T, this picks out T.
                Type tokenType = serviceDescriptor.ServiceType.GenericTypeArguments[0];

                // A TokenProvider already registered for this token type is left as it is; the
                // rate-limiting default is added only when none exists.
                if (services.FirstOrDefault(s => s.ServiceType.IsAssignableFrom(typeof(TokenProvider<>).MakeGenericType(tokenType))) == null)
                {
                    services.AddSingleton(typeof(RateLimitProvider<>).MakeGenericType(tokenType));

                    // The TokenProvider registration resolves to the same RateLimitProvider
                    // singleton, so both service types share one instance.
                    services.AddSingleton(typeof(TokenProvider<>).MakeGenericType(tokenType), s => s.GetRequiredService(typeof(RateLimitProvider<>).MakeGenericType(tokenType)));
                }
            }

            // Runs after every registration above, so the configuration sees the complete
            // collection.
            host.NotifyServicesAdded(services);
        }
    }
}
