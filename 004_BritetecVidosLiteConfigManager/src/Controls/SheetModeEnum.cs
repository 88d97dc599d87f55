namespace Britetec.VidosLite.ConfigManager.Controls
{
   /// <summary>
   /// Decides how to edit the weeklytable control
   /// </summary>
   public enum SheetModeEnum
   {
      /// <summary>
      /// edit weekdays / global calendar
      /// </summary>
      Weekdays = 0,

      /// <summary>
      /// edit holidays
      /// </summary>
      Holidays = 1
   }
}
