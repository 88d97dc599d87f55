/*
 * Names the search modes, with None as zero and Load as 3.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    public enum ConfigSearchMode
    {
        None = 0,
        All = 1,
        Selection = 2,
        Load = 3
    }
}
