/*
 * The row of the grid view that shows one line; it points back at its line until the line is
 * disposed.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    public class GridRow
    {
        public GridRow(Line line)
        {
            Line = line;
        }

        public Line Line { get; set; }
    }
}
