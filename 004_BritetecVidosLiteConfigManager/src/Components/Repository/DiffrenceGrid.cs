/*
 * Written for this build (the first commit uses it and lacks it): the grid of DiffrencesView (one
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
