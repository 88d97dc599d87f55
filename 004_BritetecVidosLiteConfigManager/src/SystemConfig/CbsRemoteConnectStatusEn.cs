/*
 * Written for this build (the first commit uses it and lacks it): the remote-connection state the
 * cloud service reports for a device (as text); only an ACCEPTED device is connected through it.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public enum CbsRemoteConnectStatusEn
    {
        ACCEPTED
    }
}
