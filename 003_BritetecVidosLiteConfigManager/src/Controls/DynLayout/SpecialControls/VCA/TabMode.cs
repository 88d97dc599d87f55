/*
 * Holds a single member, METADATA_INSPECTION, with value 3; zero has no name.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public enum TabMode
    {
        METADATA_INSPECTION = 3
    }
}
