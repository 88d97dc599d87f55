/*
 * Sorts AdvTree rows by the text of one column so that dotted or colon-separated numbers order
 * numerically. Compare reads each row's text from a DBTreeListViewNode sort value or from the
 * matching cell of a plain Node. It pushes empty text to the end. When both texts begin with a
 * digit, it widens every number with expandV4 before a string comparison whose sign follows the
 * header's current sort direction.
 */
using System;
using System.Text;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class IpAddressAdvTreeComparer : System.Collections.IComparer
    {
        /// <summary>
        /// To sort ip addresses, all 0's are inserted before the first digit.
        /// IPv6 addresses are quite long.
        /// </summary>
        private DevComponents.AdvTree.ColumnHeader m_columnHeader;
        private int m_col;
        public IpAddressAdvTreeComparer(DevComponents.AdvTree.ColumnHeader columnHeader, int col)
        {
            m_columnHeader = columnHeader;
            m_col = col;
        }
        string expandV4(string url)
        {
            var sb = new StringBuilder();
            int segment = 0;
            foreach (char c in url)
            {
                if (char.IsDigit(c))
                {
                    segment = segment * 10 + (c - '0');
                }

                if (c == '.' || c == ':')
                {
                    sb.Append(segment.ToString("D3"));
                    segment = 0;
                }
            }
            sb.Append(segment.ToString("D3"));
            return sb.ToString();
        }
        /// <summary>
        /// The direction is read from the header on every call, so the comparer follows direction
        /// changes without being rebuilt. A null row compares equal to anything.
        /// </summary>
        public int Compare(object x, object y)
        {
            int order = (m_columnHeader.SortDirection == DevComponents.AdvTree.eSortDirection.Ascending) ? 1 : -1;
            if (x == null || y == null)
            {
                return 0;
            }

            // Convert type Node or DBTreeListViewNode to item string
            string v4a = string.Empty;
            string v4b = string.Empty;
            DBTreeListViewNode itemx = x as DBTreeListViewNode;
            DBTreeListViewNode itemy = y as DBTreeListViewNode;
            if (itemx != null)
            {
                v4a = itemx.GetSortValue(m_col);
            }
            else
            {
                DevComponents.AdvTree.Node node = x as DevComponents.AdvTree.Node;
                if ((m_col >= 0) && (node.Cells.Count > m_col))
                {
                    v4a = node.Cells[m_col].Text;
                }
            }

            if (itemy != null)
            {
                v4b = itemy.GetSortValue(m_col);
            }
            else
            {
                DevComponents.AdvTree.Node node = y as DevComponents.AdvTree.Node;
                if ((m_col >= 0) && (node.Cells.Count > m_col))
                {
                    v4b = node.Cells[m_col].Text;
                }
            }
            // Empty values are decided before the direction factor is applied, so a row without
            // text sorts after filled rows in both ascending and descending order.
            if (v4a.Length == 0 || v4b.Length == 0)
            {
                if (v4a.Length == 0 && v4b.Length == 0)
                {
                    return 0;
                }
                else if (v4a.Length == 0 && v4b.Length != 0)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            if (char.IsDigit(v4a[0]) && char.IsDigit(v4b[0]))
            {
                v4a = expandV4(v4a);
                v4b = expandV4(v4b);
            }

            int result = order * v4a.CompareTo(v4b);

            return result;
        }
    }
}
