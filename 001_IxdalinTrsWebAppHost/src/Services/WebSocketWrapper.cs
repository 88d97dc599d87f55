/*
 * Wraps a WebSocket for the reverse proxy. Without an argument it wraps a new ClientWebSocket that connects to the
 * external service; with one it wraps an accepted socket, which cannot connect.
 */
using System.Net.WebSockets;

namespace Ixdalin.Trs.WebApp.Host.Services;

public class WebSocketWrapper : IWebSocketWrapper
{
    private readonly WebSocket webSocket;

    public WebSocketWrapper()
        : this(new ClientWebSocket())
    {
    }

    public WebSocketWrapper(WebSocket webSocket)
    {
        this.webSocket = webSocket;
    }

    public ClientWebSocketOptions? Options => (webSocket as ClientWebSocket)?.Options;

    public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
    {
        if (webSocket is not ClientWebSocket clientWebSocket)
        {
            throw new InvalidOperationException("An accepted WebSocket cannot connect.");
        }

        return clientWebSocket.ConnectAsync(uri, cancellationToken);
    }

    public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        => webSocket.ReceiveAsync(buffer, cancellationToken);

    public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        => webSocket.SendAsync(buffer, messageType, endOfMessage, cancellationToken);

    public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        => webSocket.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);

    public void Dispose() => webSocket.Dispose();
}
