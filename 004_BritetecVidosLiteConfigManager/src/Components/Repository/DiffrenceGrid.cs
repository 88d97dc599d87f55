/*
 * The grid of DiffrencesView (one
 * row per differing setting), double-buffered against flicker while it fills.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Components.Repository.DiffrenceView2
{
    public class DiffrenceGrid : DataGridView
    {
        public DiffrenceGrid()
        {
            DoubleBuffered = true;
        }
    }
}
