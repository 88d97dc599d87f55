/*
 * Orders ListView rows by one column, reading its text as an integer. The sort order is applied by
 * swapping which row is read as "one" and which as "two".
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Compares string values as integers.
    /// </summary>
    public class NumberSorter : IComparer
    {
        private SortOrder m_SortOrder;
        private int m_col;


        public NumberSorter(int col, SortOrder so)
        {
            m_col = col;
            m_SortOrder = so;
        }
        public int Compare(object a, object b)
        {
            // A row too short to have the column is sorted before the other row.
            if (((ListViewItem)a).SubItems.Count < (m_col + 1))
                return ((ListViewItem)b).SubItems.Count < (m_col + 1) ? 0 : -1;
            if (((ListViewItem)b).SubItems.Count < (m_col + 1))
                return 1;

            int one = 0;
            int two = 0;
            // For descending order the rows are read in reverse, so the same comparison below
            // flips the order.
            if (m_SortOrder == SortOrder.Ascending)
            {
                try
                {
                    one = Convert.ToInt32(((ListViewItem)a).SubItems[m_col].Text);
                    two = Convert.ToInt32(((ListViewItem)b).SubItems[m_col].Text);
                }
                catch
                {
                    // Text that cannot be converted comes before numbers when ascending and after
                    // them when descending.
                    return CompareUnparsed(((ListViewItem)a).SubItems[m_col].Text, ((ListViewItem)b).SubItems[m_col].Text);
                }
            }
            else
            {
                try
                {
                    one = Convert.ToInt32(((ListViewItem)b).SubItems[m_col].Text);
                    two = Convert.ToInt32(((ListViewItem)a).SubItems[m_col].Text);
                }
                catch
                {
                    return CompareUnparsed(((ListViewItem)b).SubItems[m_col].Text, ((ListViewItem)a).SubItems[m_col].Text);
                }
            }


            if (one > two)
                return 1;
            else if (one < two)
                return -1;
            else return 0;
        }

        private static int CompareUnparsed(string one, string two)
        {
            int n;
            bool oneOk = Int32.TryParse(one, out n);
            bool twoOk = Int32.TryParse(two, out n);
            if (oneOk == twoOk)
                return 0;
            return oneOk ? 1 : -1;
        }
    }
}
