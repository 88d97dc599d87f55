/*
 * Compares ListView items by the text of one column for sorting. An item without that column sorts
 * before one that has it, whatever the sort order, and two items both lacking it are equal.
 * Descending order is produced by swapping the two texts before the ordinal-culture
 * String.Compare.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ListViewItemComparer : IComparer
    {
        private SortOrder m_sortOrder;
        private Int32 m_col;

        public ListViewItemComparer(Int32 col, SortOrder so)
        {
            m_col = col;
            m_sortOrder = so;
        }
        public Int32 Compare(object a, object b)
        {
            // Count < m_col + 1 means the column index is out of range for that item.
            if (((ListViewItem)a).SubItems.Count < m_col + 1)
                return ((ListViewItem)b).SubItems.Count < m_col + 1 ? 0 : -1;
            if (((ListViewItem)b).SubItems.Count < m_col + 1)
                return +1;
            String A, B;
            if (m_sortOrder == SortOrder.Ascending)
            {
                A = ((ListViewItem)a).SubItems[m_col].Text;
                B = ((ListViewItem)b).SubItems[m_col].Text;
            }
            else
            {
                A = ((ListViewItem)b).SubItems[m_col].Text;
                B = ((ListViewItem)a).SubItems[m_col].Text;
            }
            return String.Compare(A, B);
        }
    }
}
