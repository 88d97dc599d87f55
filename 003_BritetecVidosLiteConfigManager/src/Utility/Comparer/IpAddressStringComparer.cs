/*
 * Compares values by the IP address in their text form, in the direction given by the SortOrder
 * passed at construction.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class IpAddressStringComparer : System.Collections.IComparer
    {
        private SortOrder m_sortOrder;
        public IpAddressStringComparer(SortOrder sortOrder)
        {
            m_sortOrder = sortOrder;
        }
        public int Compare(object x, object y)
        {
            // A null on either side compares as equal to the other value.
            if (x == null || y == null)
            {
                return 0;
            }

            IPAddress ipA;
            IPAddress ipB;
            try
            {
                if (m_sortOrder == SortOrder.Ascending)
                {
                    ipA = IPAddress.Parse(x.ToString());
                    ipB = IPAddress.Parse(y.ToString());

                }
                else
                {
                    ipA = IPAddress.Parse(y.ToString());
                    ipB = IPAddress.Parse(x.ToString());
                }
            }
            catch
            {
                string a = (m_sortOrder == SortOrder.Ascending) ? x.ToString() : y.ToString();
                string b = (m_sortOrder == SortOrder.Ascending) ? y.ToString() : x.ToString();
                bool okA = IPAddress.TryParse(a, out ipA);
                bool okB = IPAddress.TryParse(b, out ipB);
                if (okA != okB)
                {
                    return okA ? -1 : 1;
                }
                return string.CompareOrdinal(a, b);
            }

            byte[] bytesA = ipA.GetAddressBytes();
            byte[] bytesB = ipB.GetAddressBytes();

            // A longer byte array means IPv6 against IPv4, and IPv6 ranks after IPv4.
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
                    break;
                }
            }
            // byte.CompareTo may return any positive or negative number, so the result is clamped
            // to -1, 0 or 1.
            if (cmp < -1) { cmp = -1; }
            if (cmp > 1) { cmp = 1; }
            return cmp;
        }
    }
}
