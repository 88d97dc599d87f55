/*
 * Compares two boxed ints for a non-generic sort, reversing the order whenever the sort order is
 * anything other than ascending.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    class IntComparer : System.Collections.IComparer
    {
        SortOrder sortOrder;
        public IntComparer(SortOrder sortOrder)
        {
            this.sortOrder = sortOrder;
        }
        /// <summary>
        /// Swapping the operands gives the reverse order. For example, 3 and 7 give -1 for
        /// ascending and 1 otherwise. A null or non-int argument throws on the unboxing casts.
        /// </summary>
        public int Compare(object a, object b)
        {
            int valA, valB;
            if (sortOrder == SortOrder.Ascending)
            {
                valA = (int)a;
                valB = (int)b;
            }
            else
            {
                valA = (int)b;
                valB = (int)a;
            }

            if (valA == valB)
            {
                return 0;
            }
            else if (valA > valB)
            {
                return 1;
            }
            else if (valA < valB)
            {
                return -1;
            }

            // invalid value
            return 0;
        }
    }
}
