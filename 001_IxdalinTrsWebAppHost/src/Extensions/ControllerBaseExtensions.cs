/*
 * Turns controller failures into problem-detail responses and runs camera operations in one of two
 * modes: when sync is true the work is awaited and answered with 200 and the result map, otherwise
 * the answer is 202 with an operation id while completion is observed in the background. The
 * intended order is PrepareAsyncOperation first, which creates the shared results dictionary and a
 * per-camera callback; then work built on SendRcpCommandAsync, ReadRcpAsync or WriteRcpAsync,
 * which report errors through that callback; then ExecuteOperationAsync with the same dictionary.
 * GetTimeoutCts supplies the cancellation for each command, and the event broker, when present,
 * receives results keyed by operation id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Kaitai;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Extensions;

/// <summary>
/// Provides extension methods for ControllerBase to support common API operation patterns.
/// </summary>
/// <remarks>The ControllerBaseExtensions class defines helper methods that simplify common tasks when
/// implementing controllers in ASP.NET Core, such as handling asynchronous operations, tracking results for multiple
/// cameras, and returning appropriately shaped responses. These methods are intended for internal use within the
/// application's controller layer to promote consistency and reduce boilerplate code. The methods are not publicly
/// exposed and are subject to change without notice.</remarks>
internal static partial class ControllerBaseExtensions
{
    /// <summary>
    /// Default timeout for GetTimeoutCts, in milliseconds (10 seconds).
    /// </summary>
    internal const int DefaultTimeoutMs = 10000;

    public static IActionResult BadRequestProblem(
        this ControllerBase controllerBase,
        string error)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status400BadRequest,
            error,
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult NotImplementedProblem(
        this ControllerBase controllerBase,
        string endpoint)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status501NotImplemented,
            $"Endpoint {endpoint} is not implemented",
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult ExceptionProblem(
        this ControllerBase controllerBase,
        Exception exception)
    {
        var problemDetails = ProblemDetailsFactory.Create(exception, controllerBase.HttpContext);
        // Falls back to 500 when the factory leaves Status unset for this exception.
        return ProblemDetailsFactory.CreateResult(problemDetails, problemDetails.Status ?? StatusCodes.Status500InternalServerError);
    }

    public static IActionResult CameraNotFoundProblem(
        this ControllerBase controllerBase,
        Guid cameraId)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status404NotFound,
            $"Camera with id {cameraId} was not found",
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult UpdateNotFoundProblem(
        this ControllerBase controllerBase,
        string updateId)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status404NotFound,
            $"Update job with id {updateId} was not found",
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult ServiceNotFoundProblem(
        this ControllerBase controllerBase,
        string? serviceId,
        Stage? stage)
    {
        // The message depends on which filter values were given. For example, serviceId "abc" with
        // a null stage gives "Service abc was not found", and both null gives "No services found".
        string details = serviceId is not null && stage is not null
            ? $"Service {serviceId} was not found for stage {stage}"
            : serviceId is not null
                ? $"Service {serviceId} was not found"
                : stage is not null
                    ? $"No services found for stage {stage}"
                    : "No services found";
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status404NotFound,
            details,
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult WebSocketProblem(
        this ControllerBase controllerBase,
        Guid cameraId,
        string message)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status500InternalServerError,
            $"Web Socket for camera id {cameraId} can not be used because of: {message}",
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult BadGatewayProblem(
        this ControllerBase controllerBase)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status502BadGateway,
            "Bad Gateway",
            "The request could not be forwarded to the target service.",
            httpContext: controllerBase.HttpContext);
    }

    public static IActionResult GatewayTimeoutProblem(
        this ControllerBase controllerBase)
    {
        return ProblemDetailsFactory.CreateResult(
            StatusCodes.Status504GatewayTimeout,
            "Gateway Timeout",
            "The target service did not respond within the configured timeout.",
            httpContext: controllerBase.HttpContext);
    }

    /// <summary>
    /// Only sync == true takes the blocking path; null and false both answer 202. In sync mode any
    /// exception from the work becomes a problem response instead of propagating.
    /// </summary>
    public static async Task<IActionResult> ExecuteOperationAsync(this ControllerBase controllerBase, Task workTask, Guid operationID, IDictionary<Guid, OperationResult> results, List<Guid> allCameras, IEventBrokerService? eventBrokerService, string? contentType, bool? sync)
    {
        if (sync == true)
        {
            try
            {
                await workTask.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return controllerBase.ExceptionProblem(e);
            }

            // The body is the results dictionary as filled by the callbacks during the work. The
            // vendor media type is used unless the caller supplies contentType.
            var okResult = controllerBase.Ok(results);
            if (!string.IsNullOrEmpty(contentType))
            {
                okResult.ContentTypes.Add(contentType);
            }
            else
            {
                okResult.ContentTypes.Add("application/vnd.mivotra.operation-result-map+json");
            }
            return okResult;
        }
        else
        {
            // This call is not awaited, so the 202 returns at once while the work and its
            // follow-up keep running after the response.
            ObserveOperationCompletionAsync(controllerBase, workTask, operationID, results, allCameras, eventBrokerService);
            var acceptedResult = controllerBase.Accepted(new OperationAccepted()
            {
                OperationId = operationID
            });
            acceptedResult.ContentTypes.Add("application/json");
            return acceptedResult;
        }
    }

    /// <summary>
    /// The caller owns the returned source and must dispose it.
    /// </summary>
    public static CancellationTokenSource GetTimeoutCts(this ControllerBase controllerBase, bool? sync, int timeoutMs = DefaultTimeoutMs)
    {
        CancellationTokenSource timeoutCts;
        if (sync == true)
        {
            // In sync mode the source is linked to RequestAborted, so a client disconnect cancels
            // the command as well as the timeout.
            timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(controllerBase.HttpContext.RequestAborted);
            timeoutCts.CancelAfter(timeoutMs);
        }
        else
        {
            // In async mode the request ends before the work does, so the source is linked to the
            // broker's stop token instead. With no broker service registered, only the timeout
            // cancels.
            var eventBrokerService = controllerBase.HttpContext.RequestServices?.GetService<IEventBrokerService>();
            timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(eventBrokerService?.BrokerStopped.Token ?? CancellationToken.None);
            timeoutCts.CancelAfter(timeoutMs);
        }
        return timeoutCts;
    }

    internal static async Task ObserveOperationCompletionAsync(
        this ControllerBase controllerBase,
        Task workTask,
        Guid operationId,
        IDictionary<Guid, OperationResult> results,
        List<Guid> allCameras,
        IEventBrokerService? eventBrokerService)
    {
        var logger = controllerBase.GetOperationLogger();

        try
        {
            await workTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (workTask.IsCanceled)
        {
            // This branch is taken only when the task itself ended as canceled. An
            // OperationCanceledException from a faulted task falls to the general catch below.
            logger?.LogWarning("Operation {OperationId} worker was cancelled", operationId);
        }
        catch (Exception ex)
        {
            // Flatten unwraps nested AggregateExceptions so each underlying failure is logged.
            // Only exception type names are logged, and ex is used when the task carries no
            // exception.
            var exceptions = workTask.Exception?.Flatten().InnerExceptions;
            if (exceptions is not null)
            {
                foreach (var exception in exceptions)
                {
                    logger?.LogError("Operation {OperationId} worker failed: {ExceptionType}", operationId, exception.GetType().FullName);
                }
            }
            else
            {
                logger?.LogError("Operation {OperationId} worker failed: {ExceptionType}", operationId, ex.GetType().FullName);
            }
        }

        // This runs after success, cancellation or failure alike. It collects error entries for
        // cameras in allCameras that never produced a result.
        var missingResults = ResponseHelper.GetErrorsForMissingResults(allCameras, results);

        if (missingResults != null && missingResults.Count > 0)
        {
            foreach (var item in missingResults)
            {
                // Writes into the shared dictionary, so the synthesized errors sit beside the
                // results the callbacks already recorded.
                results[item.Key] = item.Value;
            }

            // Only the synthesized entries are published, because results added through the async
            // callback were already published one by one.
            if (eventBrokerService != null)
                await PublishOperationEventAsync(eventBrokerService, operationId, missingResults, logger).ConfigureAwait(false);
        }
    }

    private static ILogger? GetOperationLogger(this ControllerBase controllerBase)
    {
        var httpContext = controllerBase.HttpContext;
        if (httpContext is null)
        {
            return null;
        }

        var requestServices = httpContext.RequestServices;
        if (requestServices is null)
        {
            return null;
        }

        // The logger category is the concrete controller type's full name. The method returns null
        // when there is no HttpContext, no request services or no logger factory.
        return requestServices.GetService<ILoggerFactory>()?.CreateLogger(controllerBase.GetType().FullName!);
    }

    private static async Task PublishOperationEventAsync(
        IEventBrokerService eventBrokerService,
        Guid operationId,
        IDictionary<Guid, OperationResult> results,
        ILogger? logger)
    {
        try
        {
            // Publication failures are logged and swallowed, so neither the background observer
            // nor the callback throws because of the broker.
            await eventBrokerService.PublishEventAsync(
                new OperationEventStruct<IDictionary<Guid, OperationResult>>(operationId, results)).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            logger?.LogError("Operation {OperationId} result event publication failed: {ExceptionType}", operationId, exception.GetType().FullName);
        }
    }

    public static (Guid OperationId, ConcurrentDictionary<Guid, OperationResult> Results, Action<Guid, OperationResult> Callback) PrepareAsyncOperation(
        this ControllerBase controllerBase,
        IEventBrokerService? eventBrokerService,
        bool? sync)
    {
        var results = new ConcurrentDictionary<Guid, OperationResult>();
        // Mirrors ExecuteOperationAsync, where anything but true means async. In sync mode the
        // operation id is Guid.Empty.
        var useAsyncResponse = !(sync == true);
        var operationId = useAsyncResponse ? Guid.NewGuid() : Guid.Empty;

        Action<Guid, OperationResult> callback;
        if (useAsyncResponse)
        {
            var logger = controllerBase.GetOperationLogger();
            callback = (cameraId, result) =>
            {
                // The first result for a camera wins. A later duplicate is neither stored nor
                // published.
                if (!results.TryAdd(cameraId, result))
                {
                    // returning because of duplicated responses.
                    return;
                }

                var single = new Dictionary<Guid, OperationResult> { [cameraId] = result };
                // Each accepted result is published as a single-entry map under the operation id,
                // without awaiting the publish.
                _ = PublishOperationEventAsync(eventBrokerService!, operationId, single, logger);
            };
        }
        else
        {
            // In sync mode results are only recorded, and they reach the client in the 200 body.
            callback = (cameraId, result) => results.TryAdd(cameraId, result);
        }

        return (operationId, results, callback);
    }

    /// <summary>
    /// Clears the lowest opcode bit before sending, e.g. 0x0A05 becomes 0x0A04, so this always
    /// issues the read variant.
    /// </summary>
    public static async Task<(TResult? Result, OperationResult? Error)> ReadRcpAsync<TResult, TOpCode>(
        this ControllerBase controllerBase,
        ICameraService cameraService,
        ILogger? logger,
        Guid cameraId,
        TOpCode opCode,
        int numDesc,
        bool? sync,
        Action<Guid, OperationResult>? callback = null)
        where TResult : KaitaiStruct
        where TOpCode : struct, Enum
        => await controllerBase.SendRcpCommandAsync<TResult, TOpCode>(cameraService, logger, cameraId, (TOpCode)Enum.ToObject(typeof(TOpCode), (uint)(object)opCode & 0xFFFFFFFE), numDesc, sync, null, callback).ConfigureAwait(false);

    /// <summary>
    /// Sets the lowest opcode bit, e.g. 0x0A04 becomes 0x0A05, marking the write variant;
    /// requestData carries the payload.
    /// </summary>
    public static async Task<(TResult? Result, OperationResult? Error)> WriteRcpAsync<TResult, TOpCode>(
       this ControllerBase controllerBase,
       ICameraService cameraService,
       ILogger? logger,
       Guid cameraId,
       TOpCode opCode,
       int numDesc,
       byte[]? requestData,
       bool? sync,
       Action<Guid, OperationResult>? callback = null)
       where TResult : KaitaiStruct
       where TOpCode : struct, Enum
       => await controllerBase.SendRcpCommandAsync<TResult, TOpCode>(cameraService, logger, cameraId, (TOpCode)Enum.ToObject(typeof(TOpCode), (uint)(object)opCode | 0x00000001), numDesc, sync, requestData, callback).ConfigureAwait(false);

    public static async Task<(TResult? Result, OperationResult? Error)> SendRcpCommandAsync<TResult, TOpCode>(
        this ControllerBase controllerBase,
        ICameraService cameraService,
        ILogger? logger,
        Guid cameraId,
        TOpCode opCode,
        int numDesc,
        bool? sync,
        byte[]? requestData,
        Action<Guid, OperationResult>? callback = null)
        where TResult : KaitaiStruct
        where TOpCode : struct, Enum
    {
        // Disposed when the method returns, which also ends its timer and its link to the parent
        // token.
        using var cts = controllerBase.GetTimeoutCts(sync);

        var rcpResult = await cameraService.SendRcpCommandResultAsync(cameraId, (uint)(object)opCode, numDesc, requestData, cts.Token).ConfigureAwait(false);

        // The name is taken with the low bit cleared, so the read and write variants log under the
        // same name. The converter receives that name, "n" and the descriptor number, e.g. a
        // descriptor of 2 gives the name followed by "n2".
        var cmdName = ((TOpCode)Enum.ToObject(typeof(TOpCode), (uint)(object)opCode & 0xFFFFFFFE)).ToString();
        var converted = ResponseHelper.ConvertResult<TResult>(
            cameraId,
            rcpResult,
            logger,
            $"{cmdName}n{numDesc}");

        var data = converted.Value;
        var error = converted.Error;

        if (error is not null)
        {
            // Only errors go to the callback here. A successful value is returned without invoking
            // it, so the caller must record successes itself.
            callback?.Invoke(cameraId, error);
            // Clears any converted value, so callers never get data together with an error.
            data = null;
            logger?.LogError(
                "Failed to execute command 0x{Command:X} numeric descriptor {NumDesc} for camera {CameraId}: {ErrorResult}",
                (uint)(object)opCode,
                numDesc,
                cameraId,
                error.ToString());
        }

        return (data, error);
    }
}
