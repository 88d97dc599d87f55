using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Service dedicated to forwarding WebSocket/HTTP/HTTPS requests to an external service.
/// </summary>
public class ExternalServiceProxy
{
    #region attributes and constructors

    private readonly HttpRequestForwarder _httpRequestForwarder;
    private readonly ILogger<ExternalServiceProxy> _logger;
    private readonly string _serviceKey;
    private readonly IHttpClientFactory httpClientFactory;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ExternalServiceProxy(
        IHttpClientFactory httpClientFactory,
        HttpRequestForwarder httpRequestForwarder,
        ILogger<ExternalServiceProxy> logger,
        [ServiceKey] string serviceKey)

    {
        _httpRequestForwarder = httpRequestForwarder;
        _logger = logger;
        _serviceKey = serviceKey;
        this.httpClientFactory = httpClientFactory;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Forwards the specified controller base.
    /// </summary>
    public async Task<IActionResult> ForwardAsync(ControllerBase controllerBase, Uri forwardedUrl)
    {
        if (controllerBase is null)
        {
            throw new ArgumentNullException(nameof(controllerBase));
        }

        if (forwardedUrl == null)
        {
            throw new ArgumentNullException(nameof(forwardedUrl));
        }

        var context = controllerBase.HttpContext;

        var serviceDefinition = context.RequestServices.GetRequiredKeyedService<ServiceDefinition>(_serviceKey);
        var baseUri = serviceDefinition.Uri;
        var targetUri = new Uri(baseUri, forwardedUrl);

        try
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                return await HandleWebSocketRequest(context, targetUri).ConfigureAwait(false);
            }

            return await HandleHttpRequest(context, targetUri).ConfigureAwait(false);
        }
        catch (OperationCanceledException exception) when (!context.RequestAborted.IsCancellationRequested && !context.WebSockets.IsWebSocketRequest)
        {
            // HTTP timeout.
            _logger.LogWarning(
                exception: exception,
                message: "Timed out forwarding request to {TargetUri}",
                targetUri);

            return controllerBase.GatewayTimeoutProblem();
        }
        catch (OperationCanceledException)
        {
            // The client aborted the request before the forwarded response completed.
            // Let Kestrel/ASP.NET Core observe the cancellation instead of producing a proxy error.
            throw;
        }
        catch (Exception exception)
        {
            // WebSocket: 
            // close the client connection and let Kestrel return/proxy the normal
            // WebSocket handshake or connection failure behavior.
            _logger.LogError(
                exception: exception,
                message: "Could not forward request to {TargetUri}",
                targetUri);

            if (context.WebSockets.IsWebSocketRequest)
            {
                throw;
            }

            return exception is HttpRequestException or IOException
                ? controllerBase.BadGatewayProblem()
                : controllerBase.ExceptionProblem(exception);
        }
    }

    #endregion

    #region private methods 

    private async Task<IActionResult> HandleHttpRequest(HttpContext context, Uri targetUri)
    {
        _logger.LogInformation("HandleHttpRequest");

        var httpClient = httpClientFactory.CreateClient(_serviceKey);
        if (httpClient == null)
        {
            throw new InvalidOperationException($"HttpClient with key '{_serviceKey}' not found.");
        }

        return await _httpRequestForwarder.ForwardAsync(
            context, 
            targetUri, 
            httpClient.SendAsync).ConfigureAwait(false);
    }

    /// <summary>
    /// Handle a websocker request.
    /// Based on https://learn.microsoft.com/en-us/dotnet/api/system.net.websockets.clientwebsocket.
    /// </summary>
    private async Task<IActionResult> HandleWebSocketRequest(HttpContext context, Uri targetUri)
    {
        _logger.LogInformation("HandleWebSocketRequest");

        var webSocketScheme = targetUri.Scheme == "https" ? "wss" : "ws";

        // Ensure the target URI has the correct scheme for WebSockets: ws or wss.
        targetUri = new Uri($"{webSocketScheme}://{targetUri.Authority}{targetUri.PathAndQuery}");

        // Accept the client WebSocket to finalize the handshake and let SocketFactory correctly manage transfer-encoding.
        var originalWebSocket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);

        // Wrap the accepted WebSocket.
        using var clientWebSocketClientWrapper = new WebSocketWrapper(originalWebSocket);

        // We need to obtain a serverWebSocketClientWrapper wrapping the ClientWebSocket.
        var serverWebSocketClientWrapper = context.RequestServices.GetRequiredKeyedService<IWebSocketWrapper>(_serviceKey);
        CopyRequestHeaders(context.Request, serverWebSocketClientWrapper.Options);

        // Connect to the WebSocket server.
        try
        {
            await serverWebSocketClientWrapper.ConnectAsync(targetUri, context.RequestAborted).ConfigureAwait(false);
        }
        catch (WebSocketException)
        {
            // Connection failed.
            // Close client connection and return 500 back to client.
            await clientWebSocketClientWrapper.CloseOutputAsync(
                WebSocketCloseStatus.InternalServerError,
                statusDescription: "Internal server error",
                context.RequestAborted).ConfigureAwait(false);

            // This reset/close the client websocket with an HTTP status code.
            throw;
        }
        
        // Link the client's abort token to a CancellationTokenSource.
        // HttpContext.RequestAborted is triggered when the client disconnects.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);

        // Start transferring data in both directions concurrently
        var clientToServer = TransferWebSocketData($"client to server", clientWebSocketClientWrapper, serverWebSocketClientWrapper, linkedCts);
        var serverToClient = TransferWebSocketData($"server to client", serverWebSocketClientWrapper, clientWebSocketClientWrapper, linkedCts);

        // Wait for both transfers to finish
        await Task.WhenAll(clientToServer, serverToClient).ConfigureAwait(false);

        // By returning an unmatched IActionResult (non-null),
        // ASP.NET Core prevents any extra status codes from being appended after the WebSocket handshake.
        return new EmptyResult();
    }

    /// <summary>
    /// Transfer data from source to destination websocket until closure or even if closure handshake does not work.
    /// </summary>
    private async Task TransferWebSocketData(
        string name,
        IWebSocketWrapper source,
        IWebSocketWrapper destination,
        CancellationTokenSource cts)
    {
        var buffer = new byte[8192];
        bool closed = false;
        while (!cts.IsCancellationRequested)
        {
            try
            {
                var result = await source
                    .ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token)
                    .ConfigureAwait(false);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await destination.CloseOutputAsync(
                        result.CloseStatus.GetValueOrDefault(),
                        result.CloseStatusDescription ?? string.Empty,
                        cts.Token)
                        .ConfigureAwait(false);

                    closed = true;
                    cts.Cancel(); // stop other transfer
                    break;
                }

                await destination.SendAsync(
                    new ArraySegment<byte>(buffer, 0, result.Count),
                    result.MessageType,
                    result.EndOfMessage,
                    cts.Token)
                    .ConfigureAwait(false);
            }
            catch (WebSocketException ex)
            {
                _logger.LogError(
                    exception: ex,
                    message: "{Name} WebSocketException: {Message}",
                    name,
                    ex.Message);

                break; // falls through to close logic
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogError(
                    exception: ex,
                    message: "{Name} OperationCanceledException: {Message}",
                    name,
                    ex.Message);
                break; // falls through to close logic             
            }
            catch (System.Exception ex)
            {
                _logger.LogError(
                    exception: ex,
                    message: "{Name} Exception: {Message}",
                    name,
                    ex.Message);
                break; // falls through to close logic
            }
        }

        // Centralized closing logic
        if (!closed)
        {
            try
            {
                using var closeCts = new CancellationTokenSource(millisecondsDelay: 2000);
                await destination.CloseOutputAsync(
                    WebSocketCloseStatus.NormalClosure,
                    statusDescription: "Closing",
                    closeCts.Token)
                    .ConfigureAwait(false);
            }
            catch (System.Exception cex)
            {
                _logger.LogError(
                    exception: cex, 
                    message: "{Name} Exception during closing: {Message}", 
                    name,
                    cex.Message);
            }
        }
    }

    /// <summary>
    /// Copy headers from original to copy excluding WebSocket-specific ones.
    /// </summary>
    private static void CopyRequestHeaders(HttpRequest original, ClientWebSocketOptions? copy)
    {
        if (copy == null)
        {
            return;
        }

        foreach (var header in original.Headers)
        {
            if (!header.Key.Equals("Connection", StringComparison.OrdinalIgnoreCase) &&
                !header.Key.Equals("Upgrade", StringComparison.OrdinalIgnoreCase) &&
                !header.Key.Equals("Host", StringComparison.OrdinalIgnoreCase) &&  // Critical for target
                !header.Key.StartsWith("Sec-WebSocket", StringComparison.OrdinalIgnoreCase)) // Let WS client handle these
            {
                copy.SetRequestHeader(header.Key, header.Value);
            }
        }
    }

    #endregion
}
