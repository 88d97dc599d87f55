namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Interface representing a dynamically generated table widget - stacks DynControls for display as a grid view
    /// </summary>
    public interface ITable
    {
        /// <summary>
        /// Gets/sets the number of rows in the table
        /// </summary>
        int RowCount { get; set; }
        /// <summary>
        /// Gets/sets the number of columns in the table
        /// </summary>
        int ColumnCount { get; set; }

        bool HeaderVisible { set; }

        /// <summary>
        /// Adds a control to the table
        /// </summary>
        /// <param name="col">Column for the control to be located</param>
        /// <param name="row">Row for the control to be located</param>
        /// <param name="iDynControl">DynControl to be added</param>
        /// <param name="columnSpan">Number of columns for the control to span</param>
        /// <param name="rowSpan">Number of rows for the control to span</param>
        void AddControl(int col, int row, IDynControl iDynControl, int columnSpan = 1, int rowSpan = 1);
        /// <summary>
        /// Sets attributes of the table from the ValueMap
        /// </summary>
        /// <param name="key">Key of the attribute</param>
        /// <param name="val">Value of the attribute</param>
        void SetAttribute(string key, string val);

        string GetHeaderText(IDynControl control);
    }

    public interface ITableControl : ITable
    {
        string HeaderVM { get; }

        void SetRowVisible(bool visible, int row);
        void SetColumnVisible(bool visible, int column);
    }
}
