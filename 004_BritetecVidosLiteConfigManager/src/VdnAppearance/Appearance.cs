/*
 * The program's appearance images,
 * read by file name from the embedded resources under VDN_Files.Appearance (where IconList reads
 * its icons). A name not embedded gives null,
 * which every caller treats as "no image".
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.VdnAppearance
{
    public static class Appearance
    {
        private const string Prefix = "Britetec.VidosLite.ConfigManager.VDN_Files.Appearance.";

        public static Image GetImage(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Prefix + name);
            return stream == null ? null : Image.FromStream(stream);
        }
    }
}
