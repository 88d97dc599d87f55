using System;
using System.Collections.Generic;
using System.Collections;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Controls;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility.Comparer 
{
    /// <summary>
    /// Utility class for sorting the ListView control items by a given column index, assuming the items in the column are of <c>int</c>.
    /// </summary>
    internal class LVIIntComparer : IComparer
    {
        #region --- attribute vartiables ---

        private Mivotra.Config.ConfigManager.Shared.Enumerators.Controls.ControlType m_controlType;
        private SortOrder m_sortOrder;
        private int m_col;// column to sort by

        #endregion --- attribute vartiables ---

        #region --- constructor ---

        public LVIIntComparer(Mivotra.Config.ConfigManager.Shared.Enumerators.Controls.ControlType controlType, int col, SortOrder sortOrder) {
            m_controlType = controlType;
            m_col = col;
            m_sortOrder = sortOrder;
        }

        #endregion --- constructor ---

        #region --- methods ---
        /// <param name="a">the first string</param>
        /// <param name="b">the second string</param>
        /// <returns>An Int indicating the relationship between the two comparands:<para/> <list type="bullet">0=Equal<para/>1=a less than b<para/>-1=a greater than b</list>
        ///Use of Empty string instead of "#See 'BUGFIX. There Is A Definite Reason." means less than anything but empty string.</returns>
        public int Compare(Object a, Object b)
        {
            // Validate
            if (((ListViewItem)(a)).SubItems.Count < m_col+1)
            {
                return ((ListViewItem)(b)).SubItems.Count < m_col+1 ? 0 : -1;
            }
            if (((ListViewItem)(b)).SubItems.Count < m_col+1)
            {
                return 1;
            }

            // Compare the columns by index and return if it's the same for both.
            if (((ListViewItem)(a)).SubItems[m_col].Text == ((ListViewItem)(b)).SubItems[m_col].Text)
            {
                return 0;
            }

            // Get the strings

            string s1, s2;
            if (m_sortOrder == SortOrder.Ascending)
            {
                s1 = ((ListViewItem)(a)).SubItems[m_col].Text;
                s2 = ((ListViewItem)(b)).SubItems[m_col].Text;

                //BUGFIX. There Is A Definite Reason.
                if (s1 == "" && s2 != "")
                {
                    return 1;// Empty string is greater than anything.
                }
                else if (s2 == "" && s1 != "")
                {
                    return -1;// Anything is less than empty string
                }
                //BUGFIX. There Is A Definite Reason.
            }
            else
            {
                s1 = ((ListViewItem)(b)).SubItems[m_col].Text;
                s2 = ((ListViewItem)(a)).SubItems[m_col].Text;
                
                //BUGFIX. There Is A Definite Reason.
                if (s1 == "" && s2 != "")
                {
                    return -1;// Anything is less than empty string
                }
                else if (s2 == "" && s1 != "")
                {
                    return 1;// Empty string is greater than anything.
                }
                //BUGFIX. There Is A Definite Reason.
            }
            if (s2 == s1)
            {
                return 0;
            }

            // cast to Int 
            int i1, i2;
            try
            {
                i1 = Convert.ToInt32(s1);
            }
            catch (Exception)
            {
                i1 = Int32.MaxValue;
            }
            try
            {
                i2 = Convert.ToInt32(s2);
            }
            catch (Exception)
            {
                i2 = Int32.MaxValue;
            }

            // Finally compare and return
            if (i1 < i2)
            {
                return 1;
            }
            else if (i1 > i2)
            {
                return -1;
            }
            return 0;
        }

        #endregion --- methods ---
    }
}
