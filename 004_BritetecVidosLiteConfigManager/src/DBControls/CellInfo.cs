/*
 * The grid cell a layout control
 * is shown in (row node and column index), as Line hands it to the control's info.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class CellInfo : DBTreeListViewNode.CellInfo
    {
        public CellInfo(DBTreeListViewNode node, int column) : base(node, column)
        {
        }
    }
}
