namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Holds the schedule sheet mode; Weekdays is zero and so the default.
    /// </summary>
    public enum SheetModeEnum {
        Weekdays,
        Holidays
    };
}
