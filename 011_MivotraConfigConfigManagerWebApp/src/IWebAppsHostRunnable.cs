/*
 * Extends the host with Start and Dispose, so its owner controls the host's lifetime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IWebAppsHostRunnable : IWebAppsHost, IDisposable
    {
        Task Start(CancellationToken ct);
    }
}
