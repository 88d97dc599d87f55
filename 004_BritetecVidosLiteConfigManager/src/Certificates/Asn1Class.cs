/*
 * Tag-class values that occupy the top two bits of an ASN.1 identifier octet.
 */
namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Asn1 classes
    /// </summary>
    public enum Asn1Class
    {
        Universal = 0x00,
        Application = 0x40,
        ContextSpecific = 0x80,
        Private = 0xC0
    }
}
