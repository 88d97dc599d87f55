/*
 * Delegate passing two ints, named i and type.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public delegate void SelectionChanged(int i, int type);
}
