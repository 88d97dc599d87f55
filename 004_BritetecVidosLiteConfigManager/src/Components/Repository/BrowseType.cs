namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
   /// <summary>
   /// Indicates whether we browse for a file or a directory
   /// </summary>
   public enum BrowseType
   {
      /// <summary>
      /// File
      /// </summary>
      File,

      /// <summary>
      /// directory
      /// </summary>
      Dir,

      /// <summary>
      /// None
      /// </summary>
      None
   }
}
