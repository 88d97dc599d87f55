/*
 * Compares ListView items or DataGridView rows by the IP address in one column, and offers a
 * static CompareIp for plain strings. Compare returns 0 for identical texts and replaces empty
 * text with an address chosen so that blanks end up after other IPv4 addresses. It then parses
 * both texts as addresses, swapping the operands for descending order. Text that is not a bare
 * address is reduced to its address part through RcppTools.Url; if that yields nothing, the texts
 * are compared as strings. Parsed addresses are compared byte by byte.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Controls;
using System;
using System.Net;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    class IpAddressComparer2 : System.Collections.IComparer
    {
        ControlType m_controlType;
        SortOrder m_sortOrder;
        int m_col;
        public IpAddressComparer2(ControlType controlType, int col, System.Windows.Forms.SortOrder sortOrder)
        {
            m_controlType = controlType;
            m_col = col;
            m_sortOrder = sortOrder;
        }
        public int Compare(object x, object y)
        {
            if (m_controlType == ControlType.ListView)
            {
                // A ListView item lacking the sort column ranks before one that has it, whatever
                // the sort order.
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
                sX = Convert.ToString(((System.Windows.Forms.DataGridViewRow)x).Cells[m_col].Value);
                sY = Convert.ToString(((System.Windows.Forms.DataGridViewRow)y).Cells[m_col].Value);
                // Identical texts are equal here, so two blank cells never reach the substitution
                // below.
                if (sX == sY)
                {
                    return 0;
                }
            }
            if (m_controlType == ControlType.ListView)
            {
                iX = ((System.Windows.Forms.ListViewItem)x).SubItems[m_col].Text;
                iY = ((System.Windows.Forms.ListViewItem)y).SubItems[m_col].Text;
                if (iX == iY)
                {
                    return 0;
                }
            }
            if (m_sortOrder == SortOrder.Descending)
            {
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
            }
            else
            {
                if (iX == "")
                {
                    iX = "255.255.255.255";
                }
                if (iY == "")
                {
                    iY = "255.255.255.255";
                }
                if (sX == "")
                {
                    sX = "255.255.255.255";
                }
                if (sY == "")
                {
                    sY = "255.255.255.255";
                }
            }
            // These are declared outside the try so that the catch can fall back on the same
            // texts, already put in sort order.
            string strA = "";
            string strB = "";
            try
            {
                if (m_sortOrder == SortOrder.Ascending)
                {
                    switch (m_controlType)
                    {
                        case ControlType.GridView:
                            strA = sX;
                            strB = sY;
                            break;
                        case ControlType.ListView:
                            strA = iX;
                            strB = iY;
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
                            strA = sY;
                            strB = sX;
                            break;
                        case ControlType.ListView:
                            strA = iY;
                            strB = iX;
                            break;
                        default:
                            return 0;
                    }
                }
                ipA = IPAddress.Parse(strA);
                ipB = IPAddress.Parse(strB);
            }
            catch
            {
                var urlA = new RcppTools.Url(strA);
                var urlB = new RcppTools.Url(strB);
                if (urlA.IpAddress != "" && urlB.IpAddress != "")
                {
                    ipA = IPAddress.Parse(urlA.IpAddress);
                    ipB = IPAddress.Parse(urlB.IpAddress);

                }
                else
                {
                    return strA.CompareTo(strB);
                }
            }

            byte[] bytesA = ipA.GetAddressBytes();
            byte[] bytesB = ipB.GetAddressBytes();

            // IPv4 addresses give 4 bytes and IPv6 addresses give 16, so IPv6 ranks after IPv4.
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
        public static int CompareIp(string ipX, string ipY)
        {
            IPAddress ipA;
            IPAddress ipB;
            try
            {
                if (ipX == "")
                {
                    ipX = "255.255.255.255";
                }
                if (ipY == "")
                {
                    ipY = "255.255.255.255";
                }
                ipA = IPAddress.Parse(ipX);
                ipB = IPAddress.Parse(ipY);
            }
            catch
            {
                bool okA = IPAddress.TryParse(ipX, out ipA);
                bool okB = IPAddress.TryParse(ipY, out ipB);
                if (okA != okB)
                {
                    return okA ? -1 : 1;
                }
                return string.CompareOrdinal(ipX, ipY);
            }

            byte[] bytesA = ipA.GetAddressBytes();
            byte[] bytesB = ipB.GetAddressBytes();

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

    }
}
