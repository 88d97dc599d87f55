/*
 * A row of the system-database tree
 * (a group or an entry of one system configuration); SystemConfig is the database it belongs to.
 */
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCTreeNode : DBTreeListViewNode
    {
        public SCTreeNode(string text) : base(text)
        {
        }

        public ISystemConfig SystemConfig { get; set; }

        /// <summary>The database element the row shows (null for a group row).</summary>
        public SCElementBase ScElement { get; set; }
    }
}
