namespace Britetec.VidosLite.ConfigManager.Controls
{
   /// <summary>
   /// used in webversion
   /// </summary>
   public enum Position
   {
      /// <summary>
      /// at the bottom of the page
      /// </summary>
      Bottom,
      /// <summary>
      /// at the right of the page
      /// </summary>
      Right
   };
}
