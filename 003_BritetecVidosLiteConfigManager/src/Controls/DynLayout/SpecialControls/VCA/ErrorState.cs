/*
 * Delegate passing a single bool named set.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public delegate void ErrorState(bool set);
}
