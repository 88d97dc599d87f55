using System.Collections;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
	public class StringAdvTreeComparer : IComparer
	{
		protected ColumnHeader m_columnHeader;		
		protected int m_col;// column to sort by
		protected IComparer m_secondComparer;


		public StringAdvTreeComparer(ColumnHeader columnHeader, int col, IComparer secondComparer = null)
		{
			m_secondComparer = secondComparer;
			m_columnHeader = columnHeader;
			m_col = col;
		}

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
			int sortDir = columnHeader.SortDirection == eSortDirection.Ascending ? 1 : -1;

			// It must be guarenteed that the group is always been grouped before the items
			if (((nodeX.Type ^ nodeY.Type) & 2u) != 0u)
			{
				if (nodeX.IsType(SCTreeNodeType.Group))
				{
					return -sortDir;
				}
				else
				{
					return sortDir;
				}
			}
			else
			{
				int res = sortDir * s1.CompareTo(s2);
				if (res == 0 && m_secondComparer != null)
				{
					// If string value is the same, then we check for second comparer, if any
					res = m_secondComparer.Compare(x, y);
				}
				return res;
			}				
		}
		#endregion --- methods ---		
	}

	public class OrderAdvTreeComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			SCTreeNode X = x as SCTreeNode;            
			SCTreeNode Y = y as SCTreeNode;
			if (X != null && Y != null)
			{
				// Shortcut. They are unordered group nodes. Always use the first.
				while (X.ScElement == null && X.Nodes.Count > 0)
				{
					X = X.Nodes[0] as SCTreeNode;
				}

				while (Y.ScElement == null && Y.Nodes.Count > 0)
				{
					Y = Y.Nodes[0] as SCTreeNode;
				}

				if (X.ScElement != null && Y.ScElement != null)
				{
					return (X.ScElement.OrderID - Y.ScElement.OrderID);
				}
			}
			return 0;
		}
	}
}
