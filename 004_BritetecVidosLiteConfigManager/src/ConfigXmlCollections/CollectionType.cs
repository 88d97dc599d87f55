namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
   /// <summary>
   /// Different Config XML Collection Types
   /// </summary>
   public enum CollectionType
   {
      /// <summary>
      /// Device XML Collection with configured Ixdalin devices.
      /// </summary>
      Devices,

      /// <summary>
      /// User Preferences
      /// </summary>
      Preferences
   }
}
