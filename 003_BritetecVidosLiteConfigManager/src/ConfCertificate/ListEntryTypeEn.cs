/*
 * Flag bits for a certificate list entry. Each value is a distinct power of two, so values can be
 * combined; for example Certificate | PrivateKey gives 5. No member is zero, so the default value
 * has no name.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfCertificate
{
    [Flags]
    public enum ListEntryTypeEn
    {
        Certificate                         =  1,
        SigningRequest                      =  2,
        PrivateKey                          =  4,
        EncryptedPrivateKey                 =  8,
        CertificateGenerationInProgress     = 16,
        SigningRequestGenerationInProgress  = 32,
        KeyDecryptionInProgress             = 64
    }
}
