/*
 * The kinds of progress that
 * ProgressManager reports. StartApp is the start-up of the program (MainStartup), UpdateProgress a
 * progress value the splash screen shows.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public enum ProgressManagerEventType
    {
        StartApp,
        UpdateProgress
    }
}
