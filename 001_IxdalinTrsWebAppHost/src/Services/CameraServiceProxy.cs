/*
 * Forwards an HTTP request from an API controller to a service running on a camera. It first
 * checks through the host's camera service that the camera exists, turning lookup failures into
 * problem responses.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Services;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Ixdalin.Trs.WebApp.Host.Services;

public sealed class CameraServiceProxy
{
    internal const string AppPath = "/app";
    private readonly IHostService _hostService;
    private readonly HttpRequestForwarder _httpRequestForwarder;

    public CameraServiceProxy(IHostService hostService, HttpRequestForwarder httpRequestForwarder)
    {
        _hostService = hostService;
        _httpRequestForwarder = httpRequestForwarder;
    }

    public async Task<IActionResult> ForwardAsync(
        ControllerBase controllerBase,
        Guid cameraId,
        string serviceId,
        Uri forwardedUrl)
    {
        if (controllerBase == null)
            throw new ArgumentNullException(nameof(controllerBase));

        HttpContext context = controllerBase.HttpContext;

        Camera? camera;

        try
        {
            camera = await _hostService.CameraService.GetCameraAsync(cameraId, context.RequestAborted)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation, such as an aborted client request, propagates instead of becoming a
            // problem response.
            throw;
        }
        catch (Exception e)
        {
            return controllerBase.ExceptionProblem(e);
        }

        if (camera == null)
            return controllerBase.CameraNotFoundProblem(cameraId);

        // With serviceId stream and forwardedUrl api/status, the relative target is
        // /app/stream/api/status. The send delegate routes it to this camera through the camera
        // service.
        var toUrl = new Uri($"{AppPath}/{serviceId}/{forwardedUrl}", UriKind.Relative);
        return await _httpRequestForwarder.ForwardAsync(context, toUrl,
                (request, cancellationToken) =>
                    _hostService.CameraService.SendServiceRequestAsync(cameraId, request, cancellationToken))
            .ConfigureAwait(false);
    }
}
