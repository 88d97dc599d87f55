/*
 * Holds the device, state object, header and input stream of one received callback in a single
 * object, so they travel together; CLock declares an empty class.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class RcpCallbackItem
    {
        public RcppDevice Device;
        public object Obj;
        public IRcpHeader Hdr;
        public RTRcpInputStream Ris;

        public RcpCallbackItem(RcppDevice device, object obj, IRcpHeader hdr, RTRcpInputStream ris)
        {
            Device = device;
            Obj = obj;
            Hdr = hdr;
            Ris = ris;
        }
    }

    internal class CLock
    {
    }
}
