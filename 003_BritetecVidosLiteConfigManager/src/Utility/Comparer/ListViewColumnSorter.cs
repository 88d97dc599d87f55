using System.Collections;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer
{
    public class ListViewColumnSorter : IComparer
    {
        public enum SortType
        {
            CheckBox,
            Text
        }

        public ListViewColumnSorter.SortType[] ColumnSortType
        {
            get { return m_columnSortType; }
        }
         private ListViewColumnSorter.SortType[] m_columnSortType = new ListViewColumnSorter.SortType[25];
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();
            for(int i = 0; i < m_columnSortType.Length; ++i)
            {
                m_columnSortType[i] = ListViewColumnSorter.SortType.Text;
            }
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, neagtive if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            int compareResult = 0;
            ListViewItem listviewX = ((ListViewItem)x);
            ListViewItem listviewY = ((ListViewItem)y);

            switch (m_columnSortType[ColumnToSort])
            {
                case ListViewColumnSorter.SortType.CheckBox:
                    if (listviewX.Checked && listviewY.Checked)
                    {
                        compareResult = 0;
                    }
                    else if (listviewX.Checked && !listviewY.Checked)
                    {
                        compareResult = 1;
                    }
                    else if (!listviewX.Checked && listviewY.Checked)
                    {
                        compareResult = -1;
                    }
                    break;
                case ListViewColumnSorter.SortType.Text:
                default:
                    compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
                    break;
            }
            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation.
        /// </summary>
        public int SortColumn
        {
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }
    }
}
