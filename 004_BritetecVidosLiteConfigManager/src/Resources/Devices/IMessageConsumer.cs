using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>Receiver of RCP+ messages a device was asked to forward (IDevice.SubscribeMessage).</summary>
    public interface IMessageConsumer
    {
        void MessageReceived(IDevice device, OpCode opCode, ushort num, object val);
    }
}
