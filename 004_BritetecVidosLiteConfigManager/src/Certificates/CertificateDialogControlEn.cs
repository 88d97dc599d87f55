namespace Britetec.VidosLite.ConfigManager.Certificates
{
   /// <summary>
   /// indices for gui controls of Certificaterdialog
   /// </summary>
   public enum CertificateDialogControlEn
   {
      /// <summary>
      /// CancelButton
      /// </summary>
      ButtonCancel = 0,

      /// <summary>
      /// status label
      /// </summary>
      StatusLabel = 1
   }
}
