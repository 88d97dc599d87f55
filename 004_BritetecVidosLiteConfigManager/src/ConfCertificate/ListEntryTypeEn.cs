/*
 * Bit flags for certificate list entries.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfCertificate
{
   /// <summary>
   /// possible types of ListEntries
   /// grined for easier comparison as combination of multibe types
   /// </summary>
   [Flags]
   public enum ListEntryTypeEn
   {
      /// <summary>
      /// Each member is one bit, so Certificate | PrivateKey is 0x5, and HasFlag or a mask tests
      /// each part.
      /// </summary>
      Certificate = 0x1, 

      SigningRequest = 0x2,

      PrivateKey = 0x4,

      EncryptedPrivateKey = 0x8,

      CertificateGenerationInProgress = 0x10,
      SigningRequestGenerationInProgress = 0x20,
      KeyDecryptionInProgress = 0x40
   }
}
