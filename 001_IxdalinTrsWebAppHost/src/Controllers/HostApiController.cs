/*
 * Exposes host endpoints under the ApiKeyAuth policy: one returns host information, and the other
 * checks a navigation target and hands it to the host service. Navigation always runs on a
 * background task. When sync is omitted or false, the caller gets 202 with an operation id at
 * once, and the outcome is later published through the event broker as an operation event carrying
 * that id. With sync=true the request waits and returns the result or a problem response.
 */
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Controllers;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

[Authorize(Policy = "ApiKeyAuth")]
public class HostApiController(IHostService host, ILogger<HostApiController> logger, IEventBrokerService eventBrokerService) : Mivotra.Config.Openface.Generated.Controllers.HostApiController
{
    /// <summary>
    /// Gets information about the host system.
    /// </summary>
    /// <returns></returns>
    public override async Task<IActionResult> GetHostInfo()
    {
        HostInfo result = await host.GetHostInfoAsync(this.HttpContext.RequestAborted).ConfigureAwait(false);

        return Ok(result);
    }

    /// <summary>
    /// Override of the PerformHostNavigateAction method - Navigates to specified url on host ui player/browser/player+browser.
    /// </summary>
    /// <param name="hostActionsNavigation"></param>
    /// <param name="cameraIds"></param>
    /// <param name="sync"></param>
    /// <returns></returns>
    public override async Task<IActionResult> PerformHostNavigateAction([FromBody] HostActionsNavigation hostActionsNavigation,
        [FromQuery(Name = "cameraIds")] List<Guid>? cameraIds, [FromQuery(Name = "sync")] bool? sync)
    {
        // A missing body or target gives a null string, which TryCreate rejects, so both end as
        // 400; relative URLs are rejected too.
        if (!Uri.TryCreate(hostActionsNavigation?.Target, UriKind.Absolute, out var url))
        {
            return this.BadRequestProblem("Invalid target URL.");
        }

        logger.LogDebug("Performing host navigate action to URL: {Url}", url);

        // Worked cases: sync null gives !null = null, so true; sync false gives true; only
        // sync=true gives false and waits.
        var isAsync = !sync ?? true;
        // Synchronous calls need no id because the result comes back in the response itself.
        Guid operationId = isAsync ? Guid.NewGuid() : Guid.Empty;

        var opTask = Task.Run(async () =>
        {
            // The token source is disposed when navigation finishes, in both modes.
            using var cts = this.GetTimeoutCts(sync, ControllerBaseExtensions.DefaultTimeoutMs);
            return await host.NavigateAsync(cameraIds, url, cts.Token).ConfigureAwait(false);
        });

        if (isAsync)
        {
            // Not awaited, so the 202 returns before navigation ends, and subscribers learn the
            // outcome from the event keyed by operationId.
            _ = opTask.ContinueWith(async t =>
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var result = new HostActionsResult();
                try
                {
                    result = await t.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failure becomes a result with Success false, so an event is still
                    // published for the operation id.
                    result.Success = false;
                    result.Message = "Navigation failed";
                    logger.LogError(ex, "Host navigate action operation {OperationId} failed: {Error}.", operationId, ex.Message);
                }

                if (eventBrokerService != null)
                    await eventBrokerService
                        .PublishEventAsync(new OperationEventStruct<HostActionsResult>(operationId, result)).ConfigureAwait(false);
            }, TaskScheduler.Default);

            var accepted = Accepted(new OperationAccepted { OperationId = operationId });
            accepted.ContentTypes.Add("application/json"); // Ensure consistent response format for async operations
            return accepted;
        }

        try
        {
            var syncResult = await opTask.ConfigureAwait(false);
            return Ok(syncResult);
        }
        catch (Exception ex)
        {
            // Any exception thrown by navigation is turned into a problem response.
            return this.ExceptionProblem(ex);
        }
    }
}
