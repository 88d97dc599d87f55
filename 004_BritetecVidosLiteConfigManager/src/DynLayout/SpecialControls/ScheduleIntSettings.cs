/*
 * The VCA profile chosen in the recording scheduler (SharedSettingsRS.SelectedVCAProfile); no
 * caller reads or sets a member of it.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class ScheduleIntSettings
    {
    }
}
