/*
 * Names the connection states of a telemetry client, with Unknown as the zero default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    public enum TelemetryClientStatusEn
    {
        Unknown = 0,
        TryConnect = 1,
        Available = 2,
        Error = 3
    }
}
