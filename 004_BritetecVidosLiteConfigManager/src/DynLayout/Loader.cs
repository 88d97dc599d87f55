/*
 * Reads an HTML page that the
 * program carries as an embedded resource (src/DynLayout/Html/<name>). A page the assembly does
 * not hold gives just its placeholder "{safeMessage}", so the message itself is still shown.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class Loader
    {
        public static string LoadHtmlPage(string name)
        {
            Assembly asm = typeof(Loader).Assembly;
            string res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name) || n == name);
            if (res == null) return "{safeMessage}";
            using (Stream s = asm.GetManifestResourceStream(res))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }
    }
}
