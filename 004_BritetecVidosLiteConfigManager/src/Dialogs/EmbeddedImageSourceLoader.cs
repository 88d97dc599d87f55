/*
 * Image sources of the WPF splash view from the program's embedded resources. The icon resources
 * (art) are not in the tree and WPF reads no SVG: the splash shows without its icon (null).
 */
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class EmbeddedImageSourceLoader
    {
        public static ImageSource LoadSvg(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName));
            if (name == null)
                return null;
            try
            {
                return BitmapFrame.Create(assembly.GetManifestResourceStream(name));
            }
            catch (System.NotSupportedException)
            {
                return null;
            }
        }
    }
}
