/*
 * Style marks of a tree-grid row
 * (DBTreeListViewNode.ModifyStyleItem); Bold marks devices new in the scan list.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public enum ElementStyleEn
    {
        Bold
    }
}
