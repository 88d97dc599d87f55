using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Represents an event broker controller
/// </summary>
public interface IEventBrokerService
{
    /// <summary>
    /// Gets the number of active subscribers
    /// </summary>
    int ActiveSubscriberCount { get; }

    /// <summary>
    /// Gets the cancellation token source, marked as cancelled when the broker stops. External consumers should listen to it, in order
    /// to stop eventually running connections. The subscription with no other enumeration will stop as well.
    /// </summary>
    CancellationTokenSource BrokerStopped { get; }

    /// <summary>
    /// Publish a new event
    /// </summary>
    /// <param name="eventStruct">The content to send</param>
    /// <param name="eventNamespace">The namespace</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>operation result</returns>
    Task PublishEventAsync(EventStruct eventStruct, string eventNamespace = null, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Subscribe to events in the given namespace
    /// </summary>
    /// <param name="eventNamespace">The namespace</param>
    /// <param name="lastEventId">Last seen event id (will start with next events after this one)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Enumeration of event structs</returns>
    IAsyncEnumerable<EventStruct> SubscribeAsync(string eventNamespace, int? lastEventId = null, CancellationToken cancellationToken = default(CancellationToken));
}
