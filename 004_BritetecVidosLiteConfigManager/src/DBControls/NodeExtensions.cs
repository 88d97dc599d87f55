/*
 * Node.DbNode(), the tree-grid row
 * behind a tree node (null for other nodes).
 */
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public static class NodeExtensions
    {
        public static DBTreeListViewNode DbNode(this Node node)
        {
            return node as DBTreeListViewNode;
        }
    }
}
