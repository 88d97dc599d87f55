namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Interface that allows to sort items with the help of an object comparer.
    /// Each row must know, how to get a specific value.
    /// Therfore this interface defines a method GetSortValue(int column).
    /// </summary>
    public interface ISortableListViewItem
    {
        /// <summary>
        /// Has to return, how to sort the column specified.
        /// May return null if not sortable.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        object GetSortValue(int column);
    }
}
