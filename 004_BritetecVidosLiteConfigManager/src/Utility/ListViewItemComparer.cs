/*
 * Orders ListView items by the text of one subitem column, for use as a ListView sorter.
 * Descending order swaps the two items instead of negating the result.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    // This class is an implementation of the 'IComparer' interface.
    public class ListViewItemComparer : System.Collections.IComparer
    {
        // Specifies the column to be sorted
        private System.Windows.Forms.SortOrder m_sortOrder;
        private int m_col;
        public ListViewItemComparer(int col, System.Windows.Forms.SortOrder so) {
            m_col = col;
            m_sortOrder = so;
        }
        public int Compare(object a, object b)
        {
            // An item lacking column m_col sorts before an item that has it, and equal to another
            // item lacking it; for example, an item with only 2 subitems when m_col is 2.
            if (((ListViewItem)a).SubItems.Count < (m_col + 1))
            {
                return ((ListViewItem)b).SubItems.Count < (m_col + 1) ? 0 : -1;
            }
            if (((ListViewItem)b).SubItems.Count < (m_col + 1))
            {
                return 1;
            }
            
            string aResult;
            string bResult; 

            //compare the current sort aResult and ReverseSort the result
            if (m_sortOrder == SortOrder.Ascending)
            {
                aResult = ((ListViewItem)a).SubItems[m_col].Text;
                bResult = ((ListViewItem)b).SubItems[m_col].Text;
            }
            else
            {
                aResult = ((ListViewItem)b).SubItems[m_col].Text;
                bResult = ((ListViewItem)a).SubItems[m_col].Text;
            }

            // String.Compare without options is culture-sensitive and case-sensitive; the result
            // is returned as is, because the swap above already applied the direction.
            var compareResult = String.Compare(aResult, bResult);
            return compareResult;
        }
    }
}
