/*
 * Like the after-send hook, but it also receives an untyped output stream, callback and object,
 * and returns a bool.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IRcppBeforeSendHook
    {
        uint OpCode { get; }

        bool OnBeforeSend(IDeviceIdentifiers deviceIdentifiers, IDeviceInterop deviceInterop, uint opCode, uint sessionId, ushort num, object rcpOutputStream, object callback, object obj);
    }
}
