/*
 * Sends a telemetry data string to a path, with traceParent and traceState values alongside it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface ITelemetryClient
    {
        Task SubmitTelemetryAsync(string path, string data, string traceParent, string traceState, CancellationToken cancellationToken);
    }
}
