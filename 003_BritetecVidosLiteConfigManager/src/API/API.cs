/*
 * Loads API definition files embedded as manifest resources in this assembly. TryGetApi builds the
 * resource name from the namespace path plus the given file name and reports whether the stream
 * exists.
 */
namespace Britetec.VidosLite.ConfigManager.API
{
    using System.IO;
    using System.Reflection;

    internal class API
    {
        public static readonly string AudioAI = "AudioAI.yaml";

        private static Assembly resourceAssembly = Assembly.GetAssembly(typeof(API));

        public static bool TryGetApi(string apiName, out Stream stream)
        {
            stream = resourceAssembly.GetManifestResourceStream($"{nameof(Britetec)}.{nameof(VidosLite)}.{nameof(ConfigManager)}.{nameof(API)}.{apiName}");
            return stream != null;
        }
    }
}
