/*
 * The data shown in a grid box editor: the mask areas (in grid units) and the settings that
 * place the grid (its origin and size in pixels, and the grid's width and height in units).
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class GridBoxEditorLogic
    {
        private int m_x, m_y, m_width, m_height, m_gridWidth, m_gridHeight;

        public Area[] Area { get; set; } = new Area[0];

        public int GridWidth => m_gridWidth;

        public int GridHeight => m_gridHeight;

        public void SetSettings(int x, int y, int width, int height, int gridWidth, int gridHeight)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
            m_gridWidth = gridWidth;
            m_gridHeight = gridHeight;
        }
    }
}
