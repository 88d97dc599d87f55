namespace Britetec.VidosLite.ConfigManager.Certificates
{
   /// <summary>
   /// possible stati of CertificateDialog used to determine creation of signing req or cert & name of resulting Files
   /// </summary>
   public enum CertificateDialogStatusEn
   {
      /// <summary>
      /// nothing selected / no result created selected currently
      /// </summary>
      Close = 0,

      /// <summary>
      /// signing request or certificate should be generated (filtypes define which, currently only certificate)
      /// </summary>
      Generate = 1
   }
}
