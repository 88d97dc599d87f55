/*
 * Holds a column's width and a fixed flag as two public mutable fields, which the constructor sets
 * together; the class stores them and has no other behavior.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility.DisplayableValues;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Values;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    internal class ColumnInfo
    {
        public int Width;
        public bool Fixed;

        public ColumnInfo(int w, bool f) {
            Width = w;
            Fixed = f;
        }
    }

}
