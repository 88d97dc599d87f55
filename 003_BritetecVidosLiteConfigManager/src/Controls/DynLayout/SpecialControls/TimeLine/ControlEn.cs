/*
 * Names the timeline controls, numbered from zero with Step first.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    public enum ControlEn {
        Step,
        Play,
        Stop,
        LiveVideo,
        Recording,
        Timeline,
        PlayPause
    }
}
