/*
 * The kinds of tree-grid rows, as
 * the values of DBTreeListViewNode.Type (4 = device, (2 << 16) = video input, as NSTreeListView sets them).
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public enum SCTreeNodeType
    {
        Group = 1,
        Device = 4,
        VideoInput = 2 << 16
    }
}
