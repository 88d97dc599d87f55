/*
 * Connection protocols; None is zero, so an unset protocol reads as None.
 */
namespace Britetec.VidosLite.ConfigManager.Net
{
    public enum ProtocolEn
    {
        None,
        HTTP,
        HTTPS,
        Rcpp,
        ONVIF
    }
}
