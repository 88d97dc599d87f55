using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.DownloadManager.Server.Generated.Controllers;
using Mivotra.DownloadManager.Server.Generated.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

[Authorize(Policy = "ApiKeyAuth")]
public class DownloadsApiController(
    ILogger<DownloadsApiController> logger,
    IDownloadManagerService downloadManager,
    IEventBrokerService eventBrokerService,
    JsonSerializerOptions jsonSerializerOptions)
    : Mivotra.DownloadManager.Server.Generated.Controllers.DownloadsApiController
{
    /// <summary>
    /// Override of CancelDownloadJob endpoint - Requests cancellation of a download job
    /// </summary>
    /// <param name="downloadId">Identifier of the download job</param>
    public override async Task<IActionResult> CancelDownloadJob([FromRoute(Name = "downloadId")] [Required] Guid downloadId)
    {
        var (result, status) = await downloadManager.CancelDownloadJobAsync(downloadId).ConfigureAwait(false);

        return result switch
        {
            DownloadManagerResult.NotFound =>
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status404NotFound,
                    "Download job not found",
                    $"Download job '{downloadId}' not found.",
                    HttpContext),

            DownloadManagerResult.InvalidStatus =>
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status409Conflict,
                    "Cannot cancel job",
                    $"Cannot cancel job with status={status}.",
                    HttpContext),

            _ => new ObjectResult(new CancelDownloadResponse { DownloadId = downloadId, Accepted = true })
            {
                StatusCode = StatusCodes.Status200OK
            }
        };
    }

    /// <summary>
    /// Override of CreateDownloadJob endpoint - Creates a new download job
    /// </summary>
    /// <param name="createDownloadRequest"></param>
    public override async Task<IActionResult> CreateDownloadJob([FromBody] CreateDownloadRequest createDownloadRequest)
    {
        try
        {
            var (id, status) = await downloadManager.CreateDownloadJobAsync(createDownloadRequest)
                .ConfigureAwait(false);

            return new ObjectResult(new CreateDownloadAccepted { DownloadId = id, Status = status })
            {
                StatusCode = StatusCodes.Status202Accepted
            };
        }
        catch (Exception ex) when (ex is ArgumentException or KeyNotFoundException or NotSupportedException or UriFormatException)
        {
            logger.LogError(ex, "CreateDownloadJob failed for request {Request}", createDownloadRequest);
            return this.BadRequestProblem(ex.Message);
        }
    }

    /// <summary>
    /// Override of GetDownloadJob endpoint - Get details of a download job
    /// </summary>
    /// <param name="downloadId">Identifier of the download job</param>
    public override Task<IActionResult> GetDownloadJob([FromRoute(Name = "downloadId")] [Required] Guid downloadId)
    {
        if (!downloadManager.TryGetDownloadJob(downloadId, out var job))
        {
            logger.LogWarning("Download job {DownloadId} not found.", downloadId);
            return Task.FromResult<IActionResult>(
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status404NotFound,
                    "Download job not found",
                    $"Download job '{downloadId}' not found.",
                    HttpContext));
        }

        IActionResult ok = new ObjectResult(job) { StatusCode = StatusCodes.Status200OK };
        return Task.FromResult(ok);
    }

    /// <summary>
    /// Override of GetDownloadState endpoint - Get the state information of the download manager
    /// </summary>
    public override Task<IActionResult> GetDownloadState()
    {
        IActionResult ok = new ObjectResult(downloadManager.GetDownloadState())
        {
            StatusCode = StatusCodes.Status200OK
        };
        return Task.FromResult(ok);
    }

    /// <summary>
    /// Override of GetFileJob endpoint - Get details of a file job
    /// </summary>
    /// <param name="fileId">Identifier of the file job</param>
    public override Task<IActionResult> GetFileJob([FromRoute(Name = "fileId")] [Required] Guid fileId)
    {
        var file = downloadManager.FindFileJob(fileId);
        if (file is null)
        {
            logger.LogWarning("File job {FileId} not found.", fileId);
            return Task.FromResult<IActionResult>(
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status404NotFound,
                    "File job not found",
                    $"File job '{fileId}' not found.",
                    HttpContext));
        }

        IActionResult ok = new ObjectResult(file)
        {
            StatusCode = StatusCodes.Status200OK
        };
        return Task.FromResult(ok);
    }

    /// <summary>
    /// Override of ListDownloadJobs endpoint - Lists all download jobs
    /// </summary>
    public override Task<IActionResult> ListDownloadJobs()
    {
        IActionResult ok = new ObjectResult(downloadManager.ListDownloadJobs())
        {
            StatusCode = StatusCodes.Status200OK
        };
        return Task.FromResult(ok);
    }

    /// <summary>
    /// Override of ListFileJobs endpoint - Lists all file jobs
    /// </summary>
    public override Task<IActionResult> ListFileJobs()
    {
        IActionResult ok = new ObjectResult(downloadManager.ListFileJobs())
        {
            StatusCode = StatusCodes.Status200OK
        };
        return Task.FromResult(ok);
    }

    /// <summary>
    /// Override of RetryFileJob endpoint - Requests retry of a failed/canceled download job
    /// </summary>
    /// <param name="fileId">Identifier of the download job to retry</param>
    public override async Task<IActionResult> RetryFileJob([FromRoute(Name = "fileId")] [Required] Guid fileId)
    {
        var (result, status) = await downloadManager.RetryFileJobAsync(fileId, this.HttpContext.RequestAborted).ConfigureAwait(false);
        return result switch
        {
            DownloadManagerResult.NotFound =>
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status404NotFound,
                    "File job not found",
                    $"File job '{fileId}' not found.",
                    HttpContext),

            DownloadManagerResult.InvalidStatus =>
                ProblemDetailsFactory.CreateResult(
                    StatusCodes.Status409Conflict,
                    "File job cannot be retried",
                    $"File job '{fileId}' cannot be retried (status={status}).",
                    HttpContext),

            _ => new ObjectResult(new RetryAcceptedResponse { Accepted = true, Action = RetryAcceptedResponse.ActionEnum.Retry, FileId = fileId })
            {
                StatusCode = StatusCodes.Status202Accepted
            }
        };
    }

    /// <summary>
    /// Override of StreamDownloadEvents endpoint - Streams all download manager download events
    /// </summary>
    /// <param name="lastEventID">Last event identifier.</param>
    public override async Task<IActionResult> StreamDownloadEvents([FromHeader(Name = "Last-Event-ID")] string? lastEventID)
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
            // Subscribe to events in the local namespace
            // replaying from resumeFromId if provided
            IAsyncEnumerable<EventStruct> subscription =
                eventBrokerService.SubscribeAsync(EventNamespace, resumeFromId, this.HttpContext.RequestAborted);

            await foreach (var evt in subscription.ConfigureAwait(false))
                await evt.WriteToSseStreamAsync(Response.Body, jsonSerializerOptions, HttpContext.RequestAborted).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("Client disconnected from event stream");
        }
        return new EmptyResult();
    }

    private static readonly string EventNamespace = typeof(Mivotra.DownloadManager.Server.Generated.Controllers.DownloadsApiController).Namespace ?? string.Empty;
}
