/*
 * The OEM values of the program's
 * look. OemHomeDir is the folder below the user's (or the machine's) application-data folder that
 * holds the program's data (conf, logs, ...), written with this system's separator; OemName is the
 * OEM brand name, empty for the standard product. VideoBackgroundPicture is what a video window
 * shows while it has no picture: a plain area in the program's dark gray.
 */
using System.Drawing;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Design.ToolStrip
{
    public class IxdalinToolStripColorTable
    {
        public static readonly string OemHomeDir = Path.DirectorySeparatorChar + "ConfigManager";

        public static readonly string OemName = string.Empty;

        public static Image VideoBackgroundPicture
        {
            get
            {
                Bitmap picture = new Bitmap(16, 9);
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(IxdalinColors2.IxdalinDarkGray);
                }
                return picture;
            }
        }
    }
}
