/*
 * Holds a direction state; Backward is zero and so the default value.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    public enum TLBackFwStatusEn
    {
        Backward,
        Forward,
        None
    }
}
