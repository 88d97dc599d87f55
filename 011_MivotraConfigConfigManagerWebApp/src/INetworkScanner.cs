/*
 * Looks up a device on the network from its scan identifiers, asynchronously and cancellably.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface INetworkScanner
    {
        Task<INetworkScanDevice> Detect(INetworkScanIdentifiers networkScanIdentifiers, CancellationToken cancellationToken);
    }
}
