/*
 * Holds the timeline mode; LiveVideo is zero and so the default.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    public enum TLModeEn
    {
        LiveVideo,
        Recording
    }
}
