using System;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Interface for a sortable item of a listview
    /// </summary>
    public interface ISortableListViewItem
    {
        /// <summary>
        /// Get the comparable item
        /// </summary>
        /// <param name="column">Column index</param>
        /// <returns>Value of the column</returns>
        Object GetSortValue(int column);
    }
}
