/*
 * A column header of the device
 * tree-grid; DBTreeListView.AddColumnHead fills it (text, width, known property).
 */
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class AdvTreeColumnHeader : ColumnHeader
    {
        /// <summary>The device property the column shows (Undefined for other columns).</summary>
        public DBProperty Property { get; set; } = DBProperty.Undefined;
    }
}
