/*
 * Compares ListView items or DataGridView rows by the IP address held in one column. Compare reads
 * the column text through GetRowValue or GetListViewItemValue and turns empty text into "0". It
 * parses both texts as addresses, swapping the operands for any order other than ascending, and
 * compares the address bytes. Text that fails to parse falls back to a comparison that puts valid
 * addresses first and otherwise orders by ordinal text.
 */
using System;
using System.Net;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Controls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    class IpAddressComparer : System.Collections.IComparer
    {
        ControlType m_controlType;
        SortOrder m_sortOrder;
        int m_col;
        public IpAddressComparer(ControlType controlType, int col, System.Windows.Forms.SortOrder sortOrder)
        {
            m_controlType = controlType;
            m_col = col;
            m_sortOrder = sortOrder;
        }
        public int Compare(object x, object y)
        {
            if (m_controlType == ControlType.ListView)
            {
                // A ListView item without the sort column ranks before one that has it, whatever
                // the sort order; two such items are equal.
                if (((System.Windows.Forms.ListViewItem)x).SubItems.Count < (m_col + 1))
                {
                    return ((System.Windows.Forms.ListViewItem)y).SubItems.Count < (m_col + 1) ? 0 : -1;
                }
                else if (((System.Windows.Forms.ListViewItem)y).SubItems.Count < (m_col + 1))
                {
                    return 1;
                }
            }
            IPAddress ipA;
            IPAddress ipB;

            string sX = "0";
            string sY = "0";
            string iX = "0";
            string iY = "0";
            if (m_controlType == ControlType.GridView)
            {
                sX = GetRowValue(x as DataGridViewRow);
                sY = GetRowValue(y as DataGridViewRow);
            }
            if (m_controlType == ControlType.ListView)
            {
                iX = GetListViewItemValue(x as ListViewItem);
                iY = GetListViewItemValue(y as ListViewItem);
            }
            if (iX == "")
            {
                iX = "0";
            }
            if (iY == "")
            {
                iY = "0";
            }
            if (sX == "")
            {
                sX = "0";
            }
            if (sY == "")
            {
                sY = "0";
            }
            try
            {
                if (m_sortOrder == SortOrder.Ascending)
                {
                    switch (m_controlType)
                    {
                        case ControlType.GridView:
                            ipA = IPAddress.Parse(sX);
                            ipB = IPAddress.Parse(sY);
                            break;
                        case ControlType.ListView:
                            ipA = IPAddress.Parse(iX);
                            ipB = IPAddress.Parse(iY);
                            break;
                        default:
                            return 0;
                    }
                }
                else
                {
                    switch (m_controlType)
                    {
                        case ControlType.GridView:
                            ipA = IPAddress.Parse(sY);
                            ipB = IPAddress.Parse(sX);
                            break;
                        case ControlType.ListView:
                            ipA = IPAddress.Parse(iY);
                            ipB = IPAddress.Parse(iX);
                            break;
                        default:
                            return 0;
                    }
                }
            }
            catch
            {
                string a = m_controlType == ControlType.GridView ? sX : iX;
                string b = m_controlType == ControlType.GridView ? sY : iY;
                if (m_sortOrder != SortOrder.Ascending)
                {
                    string t = a;
                    a = b;
                    b = t;
                }
                IPAddress tmp;
                bool okA = IPAddress.TryParse(a, out tmp);
                bool okB = IPAddress.TryParse(b, out tmp);
                if (okA != okB)
                {
                    return okA ? -1 : 1;
                }
                return string.CompareOrdinal(a, b);
            }

            byte[] bytesA = ipA.GetAddressBytes();
            byte[] bytesB = ipB.GetAddressBytes();

            // Address byte arrays are 4 bytes for IPv4 and 16 bytes for IPv6, so every IPv6
            // address ranks after every IPv4 address.
            if (bytesA.Length != bytesB.Length)
            {
                if (bytesA.Length > bytesB.Length)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            int cmp = 0;
            for (int n = 0; n < bytesA.Length; n++)
            {
                cmp = bytesA[n].CompareTo(bytesB[n]);
                if (cmp != 0)
                {
                    return cmp;
                }
            }

            return cmp;
        }

        /// <summary>
        /// Returns the cell value as text, or an empty string when the row, the cell or its value
        /// is absent.
        /// </summary>
        private string GetRowValue(DataGridViewRow row)
        {
            string result = string.Empty;
            if (row == null || row.Cells == null || row.Cells.Count < m_col || row.Cells[m_col] == null || row.Cells[m_col].Value == null)
            {
                return result;
            }

            result = row.Cells[m_col].Value.ToString();
            return result;
        }
        /// <summary>
        /// Returns the subitem text for the sort column, or an empty string when the item or
        /// subitem is absent.
        /// </summary>
        private string GetListViewItemValue(ListViewItem lvi)
        {
            string result = string.Empty;
            if (lvi == null || lvi.SubItems == null || lvi.SubItems.Count < m_col || lvi.SubItems[m_col] == null)
            {
                return result;
            }

            result = lvi.SubItems[m_col].Text;
            return result;
        }
    }
}
