/*
 * Operations on one device, reached through IDeviceModel.Interop: connect, reboot, fetch snapshots
 * and images, send raw Rcpp requests by opcode or HTTP requests, open per-line WebSockets and
 * streams, read a tagged value, and replace credentials or host addresses. GetDeviceValue and the
 * two Try methods take no CancellationToken; every other member is asynchronous and cancellable.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IDeviceInterop
    {
        Task Connect(CancellationToken cancellationToken);

        Task Reboot(CancellationToken cancellationToken);

        Task<byte[]> GetSnapshot(int line, string size, CancellationToken cancellationToken);

        Task<Image> GetDeviceImage(CancellationToken cancellationToken);

        Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, byte[] body, CancellationToken cancellationToken);

        Task<HttpResponseMessage> DoHttpRequest(HttpRequestMessage request, CancellationToken cancellationToken);

        Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken);

        /// <summary>
        /// Frames arrive through the receiveFrame callback rather than a return value, and the
        /// caller receives an IDisposable handle.
        /// </summary>
        Task<IDisposable> Stream(int line, int stream, Action<byte[]> receiveFrame, CancellationToken cancellationToken);

        T GetDeviceValue<T>(ushort tagCode, ushort numDescr);

        Task<bool> TryUpdateCredentials(NetworkCredential networkCredential);

        Task<bool> TryUpdateHost(IPAddress ipv4, IPAddress ipv6);
    }
}
