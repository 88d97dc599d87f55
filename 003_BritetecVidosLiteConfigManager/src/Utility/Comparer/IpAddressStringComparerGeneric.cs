/*
 * Sorts "address:port" strings by their parsed IP address and then by the port text, in the
 * direction given at construction. Each string is split at its first colon, so the text before it
 * is parsed as the address. Descending order is obtained by swapping the operands.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Net;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class IpAddressStringComparerGeneric : System.Collections.Generic.IComparer<string>
    {
        private SortOrder m_sortOrder;

        public IpAddressStringComparerGeneric(SortOrder sortOrder)
        {
            m_sortOrder = sortOrder;
        }

        /// <summary>
        /// If either argument is null, the two are reported as equal.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return 0;
            }
            String s1 = "";
            String s2 = "";
            int pos = x.IndexOf(':');
            if (pos > 0)
            {
                s1 = x.Substring(pos + 1);
                x = x.Substring(0, pos);
            }

            pos = y.IndexOf(':');
            if (pos > 0)
            {
                s2 = y.Substring(pos + 1);
                y = y.Substring(0, pos);
            }
            IPAddress ipAddress1;
            IPAddress ipAddress2;
            try
            {
                // Swapping the parsed operands for descending order makes the byte comparison
                // below reverse the result without any extra negation.
                if (m_sortOrder == SortOrder.Ascending)
                {
                    ipAddress1 = System.Net.IPAddress.Parse(x);
                    ipAddress2 = System.Net.IPAddress.Parse(y);
                }
                else
                {
                    ipAddress1 = System.Net.IPAddress.Parse(y);
                    ipAddress2 = System.Net.IPAddress.Parse(x);
                }
            }
            catch
            {
                // Ascending, an invalid address sorts after the valid ones; invalid ones by text, then port.
                bool okX = IPAddress.TryParse(x, out ipAddress1);
                bool okY = IPAddress.TryParse(y, out ipAddress2);
                int invalidResult = (okX != okY) ? (okX ? -1 : 1) : string.CompareOrdinal(x, y);
                if (invalidResult == 0)
                {
                    invalidResult = s1.CompareTo(s2);
                }
                return (m_sortOrder == SortOrder.Ascending) ? invalidResult : -invalidResult;
            }

            byte[] ip1 = ipAddress1.GetAddressBytes();
            byte[] ip2 = ipAddress2.GetAddressBytes();


            // Compare the bytes.
            if (ip1.Length != ip2.Length)
            {
                if (ip1.Length > ip2.Length)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            int result = 0;
            for (int i = 0; i < ip1.Length; i++)
            {
                result = ip1[i].CompareTo(ip2[i]);
                if (result != 0)
                {
                    break;
                }
            }
            // Clamps the byte comparison to the range -1 to 1.
            if (result < -1)
            {
                result = -1;
            }
            if (result > 1)
            {
                result = 1;
            }
            if (result == 0)
            {
                // Ports are compared as text rather than as numbers, so "443" sorts before "80"
                // because '4' comes before '8'.
                result = (m_sortOrder == SortOrder.Ascending) ? s1.CompareTo(s2) : s2.CompareTo(s1);// compare the port
            }
            return result;
        }
    }
}
