/*
 * One rectangle drawn on a grid box (a privacy mask): corners (X1, Y1) and (X2, Y2) in grid
 * units, its ID, caption and drawing colour.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class Area
    {
        public string ID { get; set; } = "";
        public string Text { get; set; } = "";
        public Color Color { get; set; } = Color.Black;
        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
    }
}
