/*
 * A WebSocket as the reverse proxy uses it: the accepted socket of the browser on one side, a client socket to the
 * external service on the other (its Options carry the copied request headers).
 */
using System.Net.WebSockets;

namespace Ixdalin.Trs.WebApp.Host.Services;

public interface IWebSocketWrapper : IDisposable
{
    ClientWebSocketOptions? Options { get; }

    Task ConnectAsync(Uri uri, CancellationToken cancellationToken);

    Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
}
