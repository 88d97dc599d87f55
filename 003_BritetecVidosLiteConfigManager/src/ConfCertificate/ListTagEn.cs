/*
 * Numbers the fields of a certificate list entry as 16-bit values from 0 to 6, with None set apart
 * at 255.
 */
namespace Britetec.VidosLite.ConfigManager.ConfCertificate
{
    public enum ListTagEn : short
    {
        ListEntry                =   0,
        EntryLabel               =   1,
        Type                     =   2,
        SubjectCommonName        =   3,
        Protection               =   4,
        IssuerCommonName         =   5,
        NotAfter                 =   6,
        None                     = 255
    }
}
