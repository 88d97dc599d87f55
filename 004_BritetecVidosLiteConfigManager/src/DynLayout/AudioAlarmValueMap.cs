/*
 * The audio alarm tag's master entry, a control
 * without a GUI of its own that reads and saves its value like any other control of the page.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class AudioAlarmValueMap : DynControl<object>
    {
        public override ClassInfo ClassInfo
        {
            get { return AudioAlarm.GetClassInfo(); }
        }
    }
}
