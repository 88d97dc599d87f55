/*
 * Hook bound to one OpCode; OnAfterSend receives the device, its interop, the opcode, session id
 * and num.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IRcppAfterSendHook
    {
        uint OpCode { get; }

        void OnAfterSend(IDeviceIdentifiers deviceIdentifiers, IDeviceInterop deviceInterop, uint opCode, uint sessionId, ushort num);
    }
}
