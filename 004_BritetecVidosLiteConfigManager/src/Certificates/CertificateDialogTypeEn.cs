namespace Britetec.VidosLite.ConfigManager.Certificates
{
   /// <summary>
   /// possible types of CertificateDialog used to determine creation of signing req or cert
   /// </summary>
   public enum CertificateDialogTypeEn
   {
      /// <summary>
      /// generate certificate
      /// </summary>
      Certificate = 0,

      /// <summary>
      /// generate signing request
      /// </summary>
      SigningRequest = 1,

      /// <summary>
      /// create scep credentials
      /// </summary>
      SCEP = 2,

      /// <summary>
      /// edit usage of certificate ("Server", "Client", etc)
      /// </summary>
      UsageEdit = 3
   }
}
