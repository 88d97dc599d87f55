/*
 * What the tree views share about
 * the system database: their view style, and the system configuration a row belongs to.
 */
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCTreeView
    {
        public enum ViewStyleEn
        {
            Devices
        }

        /// <summary>
        /// The system configuration of the nearest SCTreeNode at or above the node; with none, the
        /// root configuration when rootAsDefault is set, else null.
        /// </summary>
        public static ISystemConfig GetSystemConfig(DBTreeListViewNode node, bool rootAsDefault)
        {
            for (Node n = node; n != null; n = n.Parent)
            {
                SCTreeNode scNode = n as SCTreeNode;
                if (scNode != null && scNode.SystemConfig != null)
                    return scNode.SystemConfig;
            }
            return rootAsDefault ? SystemConfigCollection.RootSystemConfig : null;
        }
    }
}
