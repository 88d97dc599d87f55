/*
 * Creates API clients by resolving them from the service provider it was built with.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.DownloadManager.Client.Generated.Api;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// Api Factory
    /// </summary>
    public class ApiFactory : IApiFactory
    {
        /// <summary>
        /// The services
        /// </summary>
        public IServiceProvider Services { get; }

        /// <summary>
        /// Construct the factory
        /// </summary>
        /// <param name="services"></param>
        public ApiFactory(IServiceProvider services)
        {
            // The provider is kept so that each Create call resolves from it.
            Services = services;
        }

        /// <summary>
        /// Create an api of the type
        /// </summary>
        /// <typeparam name="IResult"></typeparam>
        /// <returns></returns>
        public IResult Create<IResult>() where IResult : IApi
        {
            // GetRequiredService throws InvalidOperationException when the requested API type is
            // not registered, and the instance's lifetime follows its registration.
            return Services.GetRequiredService<IResult>();
        }
    }
}
