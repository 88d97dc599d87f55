/*
 * Defines the concrete events for the stream. One carries operation results keyed by Guid under a
 * caller-chosen event name, and the other carries a software update response under the fixed name
 * "update".
 */
using Ixdalin.Trs.WebApp.Host.Services;
namespace Ixdalin.Trs.WebApp.Host.Models;
public class OperationEventStruct<T>(string eventName) : EventStruct(eventName) where T : class
{
    /// <summary>
    /// An "operation" event whose data maps the operation id to its payload.
    /// </summary>
    public OperationEventStruct(Guid operationId, T payload) : this("operation")
    {
        Results = new Dictionary<Guid, T> { [operationId] = payload };
    }

    internal Dictionary<Guid, T>? Results { get; set; }
    protected override async Task SerializeContent(Stream stream, System.Text.Json.JsonSerializerOptions jsonOptions, CancellationToken cancellationToken = default)
    {
        // If Results is still null, the data line holds JSON null.
        await System.Text.Json.JsonSerializer.SerializeAsync(stream, Results, jsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
public sealed class SoftwareUpdateEventStruct(Mivotra.SoftwareUpdate.Server.Generated.Models.UpdateResponse update) : EventStruct("update")
{
    readonly Mivotra.SoftwareUpdate.Server.Generated.Models.UpdateResponse update = update;
    protected override async Task SerializeContent(Stream stream, System.Text.Json.JsonSerializerOptions jsonOptions, CancellationToken cancellationToken = default)
    {
        await System.Text.Json.JsonSerializer.SerializeAsync(stream, update, jsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
