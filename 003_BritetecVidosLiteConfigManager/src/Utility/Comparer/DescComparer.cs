/*
 * Orders values from largest to smallest by swapping the arguments handed to the default comparer.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class DescComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            return Comparer<T>.Default.Compare(y, x);
        }
    }
}
