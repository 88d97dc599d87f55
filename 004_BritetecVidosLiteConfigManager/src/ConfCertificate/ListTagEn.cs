/*
 * Short-sized tags that name the fields of a certificate list entry, from label and type to
 * subject, protection, issuer and expiry.
 */
namespace Britetec.VidosLite.ConfigManager.ConfCertificate
{
   /// <summary>
   /// possible tags of ListEntries
   /// </summary>
   public enum ListTagEn : short
   {
      /// <summary>
      /// top level tag für LItsentry element
      /// </summary>
      ListEntry = 0,

      /// <summary>
      /// Label of entry (= FileName)
      /// </summary>
      EntryLabel = 1,

      /// <summary>
      /// Type of entry (see  ListEntryTypeEn
      /// </summary>
      Type = 2,

      /// <summary>
      /// Tag values 0 to 6 run consecutively; None sits apart at 255, which still fits in a short.
      /// </summary>
      SubjectCommonName = 3,

      /// <summary>
      /// protection of private (encrypted, plain)
      /// </summary>
      Protection = 4,

      /// <summary>
      /// Issuer of cert
      /// </summary>
      IssuerCommonName = 5,

      /// <summary>
      /// date of validity
      /// </summary>
      NotAfter = 6,

      /// <summary>
      /// unused tag (has been set to none)
      /// </summary>
      None = 255
   }
}
