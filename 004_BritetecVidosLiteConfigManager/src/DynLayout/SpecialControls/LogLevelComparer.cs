/*
 * Orders tree-list rows by the ImageIndex of their DBTreeListViewNode, so rows group by status
 * icon. The header's sort direction is read on every comparison, and descending flips the sign of
 * each result.
 */
using System.Collections;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class LogLevelComparer : IComparer
    {
        private ColumnHeader m_columnHeader;
        private int m_col;

        public LogLevelComparer(ColumnHeader columnHeader, int col)
        {
            m_columnHeader = columnHeader;
            m_col = col;
        }

        public int Compare(object x, object y)
        {
            int direction = m_columnHeader.SortDirection == eSortDirection.Ascending ? 1 : -1;
            // A null on either side counts as equal.
            if (x == null || y == null)
                return 0;

            // Objects that are not DBTreeListViewNode get -1, so in ascending order they come
            // before any node with a non-negative index.
            int leftIndex = -1;
            int rightIndex = -1;
            DBTreeListViewNode leftNode = x as DBTreeListViewNode;
            DBTreeListViewNode rightNode = y as DBTreeListViewNode;
            if (leftNode != null)
                leftIndex = leftNode.ImageIndex;
            if (rightNode != null)
                rightIndex = rightNode.ImageIndex;

            // Indexes 2 and 5 give -1 ascending and 1 descending.
            return direction * leftIndex.CompareTo(rightIndex);
        }
    }
}
