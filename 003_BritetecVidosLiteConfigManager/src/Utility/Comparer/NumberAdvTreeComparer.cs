using System.Collections;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
	public class NumberAdvTreeComparer : IComparer
	{
		protected ColumnHeader m_columnHeader;		
		protected int m_col;// column to sort by		

		#region --- constructor ---

		public NumberAdvTreeComparer(ColumnHeader columnHeader, int col)
		{
			m_columnHeader = columnHeader;
			m_col = col;
		}

		#endregion --- constructor ---

		#region --- methods ---
		public int Compare(object x, object y)
		{
			return Compare(x, y, m_columnHeader, m_col);
		}

		protected int Compare(object x, object y, ColumnHeader columnHeader, int col)
		{
			if (x == null || y == null)
			{
				return 0;
			}
			
			// Validate
			DBTreeListViewNode nodeX = x as DBTreeListViewNode;
			DBTreeListViewNode nodeY = y as DBTreeListViewNode;

			if (nodeX == null || nodeY == null)
			{
				return 0;
			}

			// Get the strings
			string s1 = nodeX.GetSortValue(col);
			string s2 = nodeY.GetSortValue(col);

			if (s1.Length == 0 || s2.Length == 0)
			{
				if (s1.Length == 0 && s2.Length == 0)
				{
					return 0;
				}
				else if (s1.Length == 0 && s2.Length != 0)
				{
					return 1; // grater or less depending on sorting direction
				}
				else
				{
					return -1;// grater or less depending on sorting direction
				}
			}

			// Finally compare and return
			decimal i1;
			i1 = 0;
			decimal i2;
			i2 = 0;
			bool fOk1 = decimal.TryParse(s1, out i1);
			bool fOk2 = decimal.TryParse(s2, out i2);

			if (!fOk1 || !fOk2)
			{
				// If one of them is not a number, then we use string comparer
				if (!fOk1 && !fOk2)
				{
					if (columnHeader.SortDirection != eSortDirection.Ascending)
					{
						return s2.CompareTo(s1);
					}
					else
					{
						return s1.CompareTo(s2);
					}
				}
				// String always is less than int
				else if (!fOk1 && fOk2)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
			else
			{
				if (columnHeader.SortDirection != eSortDirection.Ascending)
				{
					return i2.CompareTo(i1);
				}
				else
				{
					return i1.CompareTo(i2);
				}
			}			
		}
		#endregion --- methods ---		
	}
}
