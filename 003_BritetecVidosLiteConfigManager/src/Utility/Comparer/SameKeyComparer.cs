using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
	public class SameKeyComparer<T>:System.Collections.Generic.IComparer<T> where T : System.IComparable
	{
		#region IComparer<T> Members
		public int Compare(T a, T b)
		{
			int res = a.CompareTo(b);
			// This solves the problem, treating it as ">",
			// so the element will be inserted,
			// but never return 0.
			if (res == 0)
			{
				return 1;
			}
			return res;
		}
		#endregion
	}
}
