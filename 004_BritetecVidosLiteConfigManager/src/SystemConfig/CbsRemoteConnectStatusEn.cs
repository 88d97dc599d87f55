/*
 * The remote-connection state the
 * cloud service reports for a device (as text); only an ACCEPTED device is connected through it.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public enum CbsRemoteConnectStatusEn
    {
        ACCEPTED
    }
}
