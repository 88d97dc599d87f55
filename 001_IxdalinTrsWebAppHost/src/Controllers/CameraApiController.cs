/*
 * Serves the camera HTTP endpoints: it reads one camera, lists grouped cameras, runs ping,
 * snapshot, device-image and raw protocol (RCP) requests across a list of cameras, and relays a
 * live packet stream over a WebSocket. The multi-camera endpoints share one pattern. They reject
 * an empty camera list, then PrepareAsyncOperation supplies an operation id, a results holder and
 * a per-camera callback. A Task.Run fans out one concurrent call per camera, each with its own
 * timeout token, and reports every outcome through the callback. ExecuteOperationAsync then builds
 * the response from the background task, the ids, a result-map media type and the sync flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.Openface.Generated.AsyncApiModels;
using Mivotra.Config.Openface.Generated.Controllers;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

/// <summary>
/// Camera API V1
/// </summary>
public class CameraApiController : Mivotra.Config.Openface.Generated.Controllers.CameraApiController
{
    /// <summary>
    /// Passed as the buffer size when SendCamerasRcp copies the request body into memory; 16777216
    /// is 2^24 bytes (16 MiB).
    /// </summary>
    private const int MaxContentLength = 16777216;

    /// <summary>
    /// Injected services: the host exposes CameraService, which does all camera work, and the event
    /// broker is passed to the async-operation helpers.
    /// </summary>
    private ILogger<CameraApiController> _logger;
    private IHostService _host;
    private IEventBrokerService _eventBrokerService;

    /// <inheritdoc />
    public CameraApiController(ILogger<CameraApiController> logger, IHostService host, IEventBrokerService eventBrokerService)
    {
        _logger = logger;
        _host = host;
        _eventBrokerService = eventBrokerService;
    }

    #region /v1/cameras

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras/{cameraId:guid}", Order = 1)]
    public override async Task<IActionResult> GetCamera([FromRoute(Name = "cameraId")] [Required] Guid cameraId)
    {
        // An unknown camera can arrive either as a null result or as CameraNotFoundException; both
        // end in the same not-found problem response.
        Camera? camera;
        try
        {
            camera = await _host.CameraService.GetCameraAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        }
        catch (Exceptions.CameraNotFoundException)
        {
            // the camera service reports an unknown camera by this exception
            camera = null;
        }

        if (camera == null)
        {
            return this.CameraNotFoundProblem(cameraId);
        }

        return Ok(camera);
    }

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras", Order = 0)]
    public override async Task<IActionResult> GetCameras()
    {
        // The request-aborted token cancels the lookup if the client disconnects.
        var cameras = await _host.CameraService.GetGroupedCamerasAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Ok(cameras);
    }

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras/ping", Order = 1)]
    public override async Task<IActionResult> PingCameras([FromQuery(Name = "cameraIds")] [Required] List<Guid> cameraIds, [FromQuery(Name = "sync")] bool? sync)
    {
        // Validate
        if (cameraIds is not { Count: > 0 })
        {
            return this.BadRequestProblem("Failed to ping cameras. No camera is attached to the request.");
        }

        (var operationId, var results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(_eventBrokerService, sync);
        // The per-camera work is wrapped in Task.Run so the request does not run it inline;
        // whether the response waits for it is left to ExecuteOperationAsync and the sync flag.
        var backgroundTask = Task.Run(async () =>
        {
            // Select is lazy: the async lambdas only start when Task.WhenAll enumerates them, and
            // then every camera is pinged concurrently.
            var tasks = cameraIds.Select(async cameraId =>
            {
                OperationResult? result = null;
                try
                {
                    // Each camera gets its own token source from GetTimeoutCts, built from the
                    // sync flag and the default timeout, and it is disposed as soon as that
                    // camera's call ends.
                    using (var cts = this.GetTimeoutCts(sync, ControllerBaseExtensions.DefaultTimeoutMs))
                    {
                        var camera = await _host.CameraService.PingAsync(cameraId, cts.Token).ConfigureAwait(false);
                        // A null ping result means the camera is unknown; otherwise the returned
                        // camera is serialized as the JSON result.
                        result = camera == null ? OperationResultFactory.CreateCameraNotFound(cameraId) : OperationResultFactory.CreateJson(camera);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Unlike snapshots and device images, a cancelled or timed-out ping is
                    // reported as an empty no-content result rather than as problem details.
                    result = OperationResultFactory.CreateNoContent();
                }
                catch (Exception ex)
                {
                    result = OperationResultFactory.CreateProblemDetails(ex);
                }

                // Every path above assigns result, so each camera id is reported exactly once; the
                // callback is invoked null-conditionally.
                callback?.Invoke(cameraId, result);
            });

            await Task.WhenAll(tasks).ConfigureAwait(false);
        });

        return await this.ExecuteOperationAsync(
            backgroundTask,
            operationId,
            results,
            cameraIds,
            _eventBrokerService,
            "application/vnd.mivotra.camera-ping-result-map+json",
            sync).ConfigureAwait(false);
    }

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras/snapshot", Order = 1)]
    public override async Task<IActionResult> GetCamerasSnapshot([FromQuery(Name = "cameraIds")] [Required] List<Guid> cameraIds, [FromQuery(Name = "videoLine")] int? videoLine, [FromQuery(Name = "width")] int? width, [FromQuery(Name = "sync")] bool? sync)
    {
        // Validate
        if (cameraIds is not { Count: > 0 })
        {
            return this.BadRequestProblem("Failed to get snapshots. No camera is attached to the request.");
        }

        var snapshotWidth = width ?? 320;

        (var operationId, var results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(_eventBrokerService, sync);
        var backgroundTask = Task.Run(async () =>
        {
            var tasks = cameraIds.Select(async cameraId =>
            {
                OperationResult? result = null;
                try
                {
                    using (var cts = this.GetTimeoutCts(sync, ControllerBaseExtensions.DefaultTimeoutMs))
                    {
                        var image = await _host.CameraService.GetSnapshotAsync(cameraId, videoLine ?? 1, snapshotWidth, cts.Token).ConfigureAwait(false);
                        result = image == null ? OperationResultFactory.CreateCameraNotFound(cameraId) : OperationResultFactory.CreateImage(image);
                    }
                }
                catch (Exception ex)
                {
                    // There is no separate cancellation branch here, so a timeout becomes a
                    // problem-details result for that camera.
                    result = OperationResultFactory.CreateProblemDetails(ex);
                }

                callback?.Invoke(cameraId, result);
            });

            await Task.WhenAll(tasks).ConfigureAwait(false);
        });

        return await this.ExecuteOperationAsync(
            backgroundTask,
            operationId,
            results,
            cameraIds,
            _eventBrokerService,
            "application/vnd.mivotra.camera-image-result-map+json",
            sync).ConfigureAwait(false);
    }

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras/device-image", Order = 1)]
    public override async Task<IActionResult> GetCamerasDeviceImage(
        [FromQuery(Name = "cameraIds")] [Required] List<Guid> cameraIds,
        [FromQuery(Name = "sync")] bool? sync)
    {
        // Validate
        if (cameraIds is not { Count: > 0 })
        {
            return this.BadRequestProblem("Failed to get devices images. No camera is attached to the request.");
        }

        (var operationId, var results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(_eventBrokerService, sync);
        var backgroundTask = Task.Run(async () =>
        {
            var tasks = cameraIds.Select(async cameraId =>
            {
                OperationResult? result = null;
                try
                {
                    using (var cts = this.GetTimeoutCts(sync, ControllerBaseExtensions.DefaultTimeoutMs))
                    {
                        // A null image maps to camera-not-found, and any exception, including a
                        // timeout, maps to problem details.
                        var image = await _host.CameraService.GetDeviceImageAsync(cameraId, cts.Token).ConfigureAwait(false);
                        result = image == null ? OperationResultFactory.CreateCameraNotFound(cameraId) : OperationResultFactory.CreateImage(image);
                    }
                }
                catch (Exception ex)
                {
                    result = OperationResultFactory.CreateProblemDetails(ex);
                }

                callback?.Invoke(cameraId, result);
            });

            await Task.WhenAll(tasks).ConfigureAwait(false);
        });

        return await this.ExecuteOperationAsync(
            backgroundTask,
            operationId,
            results,
            cameraIds,
            _eventBrokerService,
            "application/vnd.mivotra.camera-image-result-map+json",
            sync).ConfigureAwait(false);
    }

    #endregion

    #region /v1/cameras/stream

    /// <inheritdoc />
    [HttpGet]
    [Route("/api/v1/cameras/{cameraId:guid}/stream", Order = 1)]
    public override async Task<IActionResult> GetStream([FromRoute(Name = "cameraId")] [Required] Guid cameraId, [FromQuery(Name = "videoLine")] int? videoLine, [FromQuery(Name = "num")] int? num)
    {
        // The camera is checked before the WebSocket check, so a plain HTTP request for an unknown
        // camera gets not-found rather than bad-request.
        var camera = await _host.CameraService.GetCameraAsync(cameraId, HttpContext.RequestAborted).ConfigureAwait(false);
        if (camera == null)
        {
            return this.CameraNotFoundProblem(cameraId);
        }

        if (!HttpContext.WebSockets.IsWebSocketRequest)
        {
            return this.BadRequestProblem("Must be a WebSocket request");
        }

        _logger.LogInformation("Establishing WebSocket connection");
        // The linked source lets either a client abort or an internal cancel (send failure, socket
        // not open, close frame) stop the packet callback, the receive loop and the delay
        // together.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(HttpContext.RequestAborted);
        IDisposable? stream = null;
        try
        {
            using (var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync().ConfigureAwait(true))
            {
                // The first message on the socket is the stream capability value as UTF-8 text, or
                // an empty text message if GetValue returns null.
                var capability = Encoding.UTF8.GetBytes(StreamCapability.WEBSOCKET.GetValue() ?? string.Empty);
                await webSocket.SendAsync(new ArraySegment<byte>(capability), WebSocketMessageType.Text, true, cts.Token).ConfigureAwait(false);

                _logger.LogInformation("Established WebSocket connection");
                // The callback runs once for each RTP packet and forwards it unchanged as a single
                // binary WebSocket message.
                stream = await _host.CameraService.GetStreamAsync(cameraId, videoLine ?? 1, num ?? 1, async rtpPacket =>
                {
                    // Once the socket leaves the Open state, cancelling ends the receive loop so
                    // the stream is disposed in the finally block.
                    if (webSocket.State != WebSocketState.Open)
                    {
                        _logger.LogWarning("WebSocket not open");
                        cts.Cancel();
                        return;
                    }

                    try
                    {
                        // Cancellation during a send is ignored because shutdown is already under
                        // way; any other send error cancels the whole session.
                        await webSocket.SendAsync(new ArraySegment<byte>(rtpPacket), WebSocketMessageType.Binary, true, cts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Could not send data via WebSocket");
                        cts.Cancel();
                    }
                }, cts.Token).ConfigureAwait(false);

                if (stream == null)
                {
                    // This return runs inside the using block, so the accepted socket is disposed
                    // before the not-found result is returned.
                    return this.CameraNotFoundProblem(cameraId);
                }

                // The loop only keeps the request alive and watches for closure; packets flow
                // independently through the callback registered above.
                while (!cts.IsCancellationRequested)
                {
                    _logger.LogInformation("Checking WebSocket state: {State}", webSocket.State);
                    // Called with an empty buffer, the receive keeps no payload; only the message
                    // type and socket state are inspected to detect a close.
                    var receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(Array.Empty<byte>()), cts.Token).ConfigureAwait(false);
                    _logger.LogInformation("Received message with type {Type} and {Count} bytes", receiveResult.MessageType, receiveResult.Count);
                    if (receiveResult.MessageType == WebSocketMessageType.Close || webSocket.State == WebSocketState.Closed || webSocket.State == WebSocketState.Aborted)
                    {
                        _logger.LogInformation("Closing WebSocket connection");
                        cts.Cancel();
                    }

                    // The one-second pause throws on cancellation, which the catch blocks below
                    // absorb.
                    await Task.Delay(1000, cts.Token).ConfigureAwait(false);
                }
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Runs whether the loop ended by cancellation or by an unhandled exception, so the
            // camera stream is always released; exceptions other than cancellation still propagate
            // afterwards.
            stream?.Dispose();
        }

        // The response has already been taken over by the WebSocket, so nothing more is written.
        return new EmptyResult();
    }

    #endregion

    #region /v1/cameras/rcp

    /// <inheritdoc />
    [HttpPost]
    [Route("/api/v1/cameras/rcp", Order = 1)]
    public override async Task<IActionResult> SendCamerasRcp([FromQuery(Name = "cameraIds")] [Required] List<Guid> cameraIds, [FromQuery(Name = "rcpOpcode")] [Required] [RegularExpression("^0x[0-9A-Fa-f]+$")] string rcpOpcode, [FromQuery(Name = "rcpNum")] int? rcpNum, [FromQuery(Name = "sync")] bool? sync, Stream body)
    {
        // Validate
        if (cameraIds is not { Count: > 0 })
        {
            return this.BadRequestProblem("Failed to send RCP command. No camera is attached to the request.");
        }

        // This rejects a request up front when its header declares a positive length but the
        // content type is missing or is not octet-stream.
        if (Request.ContentLength is > 0 and > 0 && (string.IsNullOrEmpty(Request.ContentType) || !Request.ContentType.StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase)))
        {
            return this.BadRequestProblem("For non empty content the header content-type must be application/octet-stream");
        }

        (var operationId, var results, var callback) = this.PrepareAsyncOperation(_eventBrokerService, sync);
        // Convert.ToUInt32 with base 16 accepts the 0x prefix, so "0x0a4f" yields 2639; values
        // beyond the uint range throw OverflowException here.
        var rcpOpcodeValue = Convert.ToUInt32(rcpOpcode, 16);
        var cameraRequests = new Dictionary<Guid, byte[]?>();

        byte[]? payload = null;
        if (body != null)
        {
            using var memoryStream = new MemoryStream();
            // The whole body is buffered in memory and honours request abort; HttpContext is
            // null-checked, with a fallback to an uncancellable token.
            await body.CopyToAsync(memoryStream, MaxContentLength, HttpContext?.RequestAborted ?? CancellationToken.None).ConfigureAwait(false);
            payload = memoryStream.ToArray();
            // This repeats the content-type rule for bodies that carried no positive
            // Content-Length header, judging by the bytes actually read.
            if (payload is { Length: not 0 } && Request.ContentType?.StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase) != true)
            {
                return this.BadRequestProblem("Content-type application/octet-stream expected");
            }
        }

        foreach (var cameraId in cameraIds)
        {
            // Every camera shares the same payload array. Duplicate ids collapse to a single
            // dictionary entry, so cameraRequests can hold fewer entries than cameraIds.
            cameraRequests[cameraId] = payload;
        }

        var backgroundTask = GetRcppTask(cameraIds, rcpOpcodeValue, rcpNum, cameraRequests, callback, sync);
        return await this.ExecuteOperationAsync(
            backgroundTask,
            operationId,
            results,
            cameraIds,
            _eventBrokerService,
            "application/vnd.mivotra.camera-rcp-result-map+json",
            sync).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public override async Task<IActionResult> SendCamerasRcpMap([FromQuery(Name = "rcpOpcode")] [RegularExpression("^0x[0-9A-Fa-f]+$")] [Required] string rcpOpcode, [FromQuery(Name = "rcpNum")] int? rcpNum, [FromQuery(Name = "sync")] bool? sync, [FromBody] Dictionary<string, byte[]>? requestBody)
    {
        // Validate
        if (requestBody is not { Count: > 0 })
        {
            return this.BadRequestProblem("Failed to send RCP command. No camera is attached to the request.");
        }

        (var operationId, var results, var callback) = this.PrepareAsyncOperation(_eventBrokerService, sync);
        var rcpOpcodeValue = Convert.ToUInt32(rcpOpcode, 16);

        var cameraRequests = new Dictionary<Guid, byte[]?>();

        // parse the string keys to Guid
        foreach (var entry in requestBody)
        {
            // One unparsable key rejects the whole request before any camera is contacted.
            if (!Guid.TryParse(entry.Key, out var cameraId))
            {
                return this.BadRequestProblem($"Invalid camera ID: {entry.Key}");
            }

            // Keys that parse to the same GUID in different text forms overwrite each other, and
            // the last one wins.
            cameraRequests[cameraId] = entry.Value;
        }

        // Derived from the dictionary, so this id list has no duplicates and matches the entries
        // sent.
        var cameraIds = cameraRequests.Keys.ToList();
        var backgroundTask = GetRcppTask(cameraIds, rcpOpcodeValue, rcpNum, cameraRequests, callback, sync);
        return await this.ExecuteOperationAsync(
            backgroundTask,
            operationId,
            results,
            cameraIds,
            _eventBrokerService,
            "application/vnd.mivotra.camera-rcp-result-map+json",
            sync).ConfigureAwait(false);
    }

    /// <summary>
    /// Fans out over the cameraRequests entries, one concurrent raw protocol request per camera
    /// carrying that camera's payload, and reports every result through the callback.
    /// </summary>
    private Task GetRcppTask(List<Guid> cameraIds, uint rcpOpcodeValue, int? rcpNum, Dictionary<Guid, byte[]?> cameraRequests, Action<Guid, OperationResult> callback, bool? sync)
    {
        return Task.Run(async () =>
        {
            await Task.WhenAll(cameraRequests.Select(async kvp =>
            {
                var cameraId = kvp.Key;
                var data = kvp.Value;

                OperationResult? result = null;
                try
                {
                    using (var cts = this.GetTimeoutCts(sync, ControllerBaseExtensions.DefaultTimeoutMs))
                    {
                        // rcpNum defaults to 0 when absent; the remaining fixed arguments are
                        // passed unchanged for every camera.
                        var value = await _host.CameraService.RawCameraProtocolRequestAsync(cameraId, rcpOpcodeValue, rcpNum ?? 0, 0, true, data, cts.Token).ConfigureAwait(false);
                        // A null response is turned into a camera error for that camera rather
                        // than an exception.
                        result = value == null ? OperationResultFactory.CameraError(cameraId, 1, 29, ErrorSubject.RemoteProcedureCall, "HostService return a null response message.") : OperationResultFactory.Rcp(value);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation, including the per-camera timeout, is reported as a busy error
                    // instead of problem details.
                    result = OperationResultFactory.CameraError(cameraId, 1, 29, ErrorSubject.RemoteProcedureCall, "HostService is busy with other resource consuming operations.");
                }
                catch (Exception ex)
                {
                    result = OperationResultFactory.CreateProblemDetails(ex);
                }

                // Unlike the other endpoints, the callback is invoked directly, so it must not be
                // null; every entry is reported exactly once.
                callback(cameraId, result);
            })).ConfigureAwait(false);
        });
    }

    #endregion
}
