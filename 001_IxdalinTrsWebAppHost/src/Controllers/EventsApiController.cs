using System.Text;
using System.Text.Json;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

public class EventsApiController(ILogger<CameraApiController> logger, IEventBrokerService eventBroker) : EventApiController
{
    /// <summary>
    /// Override of GetAllEvents endpoint - Streams all events
    /// </summary>
    /// <param name="lastEventID">Last event identifier.</param>
    public override async Task<IActionResult> GetAllEvents([FromHeader(Name = "Last-Event-ID")] string? lastEventID)
    {
        logger.LogInformation("Received request for all events with Last-Event-ID: {LastEventID}", lastEventID);

        // SSE response with correct encoding and headers
        this.Response.StatusCode = StatusCodes.Status200OK;
        this.Response.Headers["Content-Type"] = "text/event-stream";
        this.Response.Headers["Cache-Control"] = "no-cache";
        this.Response.Headers["Connection"] = "keep-alive";

        // Immediately write an empty newline to start the SSE stream
        var initialComment = Encoding.UTF8.GetBytes("\n");
        await Response.Body.WriteAsync(initialComment, 0, initialComment.Length, HttpContext.RequestAborted).ConfigureAwait(false);
        await Response.Body.FlushAsync(HttpContext.RequestAborted).ConfigureAwait(false);

        // Convert lastEventID to a nullable int for reconnection support
        int? resumeFromId = null;
        if (!string.IsNullOrEmpty(lastEventID) && int.TryParse(lastEventID, out var id))
        {
            resumeFromId = id;
            logger.LogInformation("Resuming from event ID: {EventId}", id);
        }

        try
        {
            var jsonOptions = HttpContext.RequestServices.GetService<JsonSerializerOptions>();

            // Subscribe to events in the local namespace
            // replaying from resumeFromId if provided
            IAsyncEnumerable<EventStruct> subscription =
                eventBroker.SubscribeAsync(EventNamespace, resumeFromId, this.HttpContext.RequestAborted);

            await foreach (var evt in subscription.ConfigureAwait(false))
                await evt.WriteToSseStreamAsync(Response.Body, jsonOptions, HttpContext.RequestAborted).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("Client disconnected from event stream");
        }

        // No further HTTP response bodies needed for SSE
        return new EmptyResult();
    }

    private static readonly string EventNamespace = typeof(EventApiController).Namespace ?? string.Empty;
}
