/*
 * The experimental client AdvHttpClient
 * creates when asked for one (no caller asks yet). It sends like HttpCli, over the given handler's sockets.
 */
using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Net
{
    internal class SocketHttpClient : HttpCli
    {
        public SocketHttpClient(HttpMessageHandler handler)
            : base(handler)
        {
        }
    }
}
