using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Event broker service for publishing and subscribing to events with namespace support.
/// Supports clients subscribing with a LastEventId to receive missed events upon reconnection.
/// </summary>
public sealed class EventBrokerService : IEventBrokerService
{
    private static readonly string DefaultNamespace = typeof(Mivotra.Config.Openface.Generated.Controllers.EventApiController).Namespace ?? string.Empty;

    private readonly ICameraService cameraService;
    private readonly int maxHistorySize;

    private bool disposed = false;

    private readonly ConcurrentDictionary<string, ConcurrentDictionary<Guid, Channel<EventStruct>>> subscribers = new();
    private readonly ConcurrentDictionary<string, ConcurrentQueue<EventStruct>> eventHistory = new();
    private readonly SemaphoreSlim publishLock = new(1, 1); // Synchronization lock for publishing events

    /// <summary>
    /// Gets a cancellation token source that is cancelled when the broker is stopped/disposed.
    /// </summary>
    public CancellationTokenSource BrokerStopped { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="EventBrokerService"/> class.
    /// </summary>
    /// <param name="hostService">The host service providing access to camera service.</param>
    /// <param name="maxHistorySize">The maximum number of events to keep in history per namespace. Defaults to 1024. Set to 0 to disable history.</param>
    /// <exception cref="ArgumentNullException">Thrown when hostService is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when maxHistorySize is negative.</exception>
    public EventBrokerService(IHostService hostService, int maxHistorySize = 1024)
    {
        if (hostService == null)
        {
            throw new ArgumentNullException(nameof(hostService));
        }
        if (maxHistorySize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxHistorySize), "must be non-negative");
        }

        cameraService = hostService.CameraService;
        this.maxHistorySize = maxHistorySize;

        // Subscribe to camera state changes and forward them as events
        cameraService.CameraStateChanged += OnCameraStateChanged;
    }

    /// <summary>
    /// Gets the number of currently active subscribers across all namespaces.
    /// </summary>
    public int ActiveSubscriberCount => subscribers.Values.Sum(subscriberChannels => subscriberChannels.Count);

    /// <summary>
    /// Publishes an event to subscribers in the specified namespace.
    /// The event is always stored in history; if no subscribers are active, it is not delivered.
    /// </summary>
    /// <param name="eventStruct">Event container containing event information.</param>
    /// <param name="eventNamespace">Optional namespace filter. Defaults to EventBroker Controller namespace.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
    /// <exception cref="ArgumentNullException">Thrown when eventStruct is null.</exception>
    public async Task PublishEventAsync(
        EventStruct eventStruct,
        string? eventNamespace = null,
        CancellationToken cancellationToken = default)
    {
        eventNamespace = eventNamespace ?? DefaultNamespace;
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(EventBrokerService));
        }
        if (eventStruct == null)
        {
            throw new ArgumentNullException(nameof(eventStruct));
        }

        await publishLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // ALWAYS store the event in history first (if enabled)
            if (!eventHistory.TryGetValue(eventNamespace, out var history))
            {
                history = new ConcurrentQueue<EventStruct>();
                eventHistory[eventNamespace] = history;
            }

            history.Enqueue(eventStruct);

            // Trim history if it exceeds max size (clean up oldest events)
            while (history.Count > maxHistorySize)
            {
                _ = history.TryDequeue(out _);
            }

            // Now try to publish to active subscribers (if any exist in this namespace)
            if (!subscribers.TryGetValue(eventNamespace, out var subscriberChannels))
            {
                // No subscribers in this namespace, but event is already in history
#if DEBUG_PUBLISH_EVENT
                Debug.WriteLine($"PublishEventAsync: Namespace {eventNamespace} has no subscribers, stored event {eventStruct.EventId} in history");
#endif
                return;
            }

            var subscribersToRemove = new List<Guid>();

            foreach (var subscriberEntry in subscriberChannels)
            {
                var subscriberId = subscriberEntry.Key;
                var channel = subscriberEntry.Value;
                try
                {
                    // Write directly to channel - UnboundedChannel never blocks or throws for capacity
#if DEBUG_PUBLISH_EVENT
                    Debug.WriteLine($"PublishEventAsync: Writing event {eventStruct.Event.GetType().Name} async to subscriber {subscriberId}");
#endif
                    await channel.Writer.WriteAsync(eventStruct, cancellationToken).ConfigureAwait(false);
#if DEBUG_PUBLISH_EVENT
                    Debug.WriteLine($"PublishEventAsync: Event {eventStruct.Event.GetType().Name} written async to subscriber {subscriberId}");
#endif
                }
                catch (ChannelClosedException)
                {
                    // Channel is no longer accepting items, client has disconnected
#if DEBUG_PUBLISH_EVENT
                    Debug.WriteLine($"PublishEventAsync: Subscriber {subscriberId} is no longer accepting items, marking for removal");
#endif
                    subscribersToRemove.Add(subscriberId);
#if DEBUG_PUBLISH_EVENT
                    Debug.WriteLine($"PublishEventAsync: Subscriber {subscriberId} marked for removal");
#endif
                }
                catch (OperationCanceledException)
                {
                    // The publisher cancelled: its cancellation reaches the caller and the subscribers stay
                    throw;
                }
            }

            // Remove disconnected subscribers
            foreach (var subscriberId in subscribersToRemove)
            {
                if (subscriberChannels.TryRemove(subscriberId, out var channel))
                {
                    channel.Writer.TryComplete();
                }
            }
        }
        finally
        {
            _ = publishLock.Release();
        }
    }

    /// <summary>
    /// Subscribes to events in the specified namespace and returns an async enumerable.
    /// Supports Last-Event-ID header semantics: if lastEventId is provided, replays all events after that ID before switching to streaming.
    /// </summary>
    /// <param name="eventNamespace">Optional namespace filter. Defaults to EventBroker Controller namespace.</param>
    /// <param name="lastEventId">Optional. If provided, replay events after this ID before streaming new events.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of events in the specified namespace.</returns>
    /// <exception cref="ObjectDisposedException">Thrown when the service has been disposed.</exception>
    public async IAsyncEnumerable<EventStruct> SubscribeAsync(
        string? eventNamespace,
        int? lastEventId = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        eventNamespace = eventNamespace ?? DefaultNamespace;
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(EventBrokerService));
        }

        var subscriberId = Guid.NewGuid();

        // UnboundedChannel: never drops messages, grows unbounded until consumed
        var channel = Channel.CreateUnbounded<EventStruct>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false
        });

        var subscriberChannels = subscribers.GetOrAdd(
            eventNamespace,
            _ => new ConcurrentDictionary<Guid, Channel<EventStruct>>());

        _ = subscriberChannels.TryAdd(subscriberId, channel);

        try
        {
            // Replay missed events if LastEventId is provided (Last-Event-ID semantics)
            if (lastEventId.HasValue && eventHistory.TryGetValue(eventNamespace, out var history))
            {
                var missedEvents = history
                    .Where(e => e.EventId > lastEventId.Value)
                    .OrderBy(e => e.EventId);

                foreach (var evt in missedEvents)
                {
                    yield return evt;
                }
            }

            // Now switch to streaming new events
            while (await channel.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                while (channel.Reader.TryRead(out var eventStruct))
                {
                    yield return eventStruct;
                }
            }
        }
        finally
        {
            // Clean up subscriber when consumer stops processing
            if (subscriberChannels.TryRemove(subscriberId, out var removedChannel))
            {
                removedChannel.Writer.TryComplete();
            }
        }
    }

    /// <summary>
    /// Disposes all resources used by the service and stops all subscribers.
    /// </summary>
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;

        // Complete all subscriber channels
        foreach (var subscriberChannels in subscribers.Values)
        {
            foreach (var channel in subscriberChannels.Values)
            {
                channel.Writer.TryComplete();
            }
        }
        subscribers.Clear();

        // cameraService dispose will be called by HostService
        publishLock.Dispose();
        BrokerStopped.Cancel();
        BrokerStopped.Dispose();
        cameraService.CameraStateChanged -= OnCameraStateChanged; // Unsubscribe from camera state changes

        GC.SuppressFinalize(this);
    }

    private void OnCameraStateChanged(object? sender, CameraStateEventArgs e)
    {
        // Forward camera state changes to the event broker
        if (disposed) return;

        _ = PublishCameraStateEventAsync(e);
    }

    private async Task PublishCameraStateEventAsync(CameraStateEventArgs e)
    {
        // Create and publish the camera state event
        try
        {
            await PublishEventAsync(
                new CameraStateEventStruct(e.Camera),
                cancellationToken: BrokerStopped.Token
            ).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Broker is shutting down, ignore
        }
        catch (ObjectDisposedException)
        {
            // Broker is disposed, ignore
        }
    }
}
