/*
 * Registers every GPV_<name> method of DynLayoutTools as the placeholder "<name>" (lower
 * case, as layout expressions write "$name"). The port families GPV_<port>x answer "<port>1" ..
 * "<port>16" (they read the number after the prefix); GPV_bdt_Name answers "bdt_<type>" for each
 * BiCom device type.
 */
using System;
using System.Linq;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.BiComTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        /// <summary>
        /// Each entry must be lower case and end in "x", because it is compared with the
        /// lower-cased method name, and the trailing character is later cut off.
        /// </summary>
        private static readonly string[] m_portFamilies =
            { "videoinputx", "videooutputx", "audioinputx", "audiooutputx", "digitalinputx", "digitaloutputx" };

        static DynLayoutTools()
        {
            RegisterPlaceholders();
        }

        private static void RegisterPlaceholders()
        {
            foreach (MethodInfo method in typeof(DynLayoutTools).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(m => m.Name.StartsWith("GPV_")))
            {
                // Passing false makes a GPV_ method whose signature does not fit the delegate come
                // back as null, and it is skipped instead of throwing.
                var gpv = (GetPlaceholderValueDelegate)Delegate.CreateDelegate(typeof(GetPlaceholderValueDelegate), method, false);
                if (gpv == null)
                {
                    continue;
                }
                // Substring(4) drops "GPV_". Example: "GPV_DeviceVideoOutput" becomes
                // "devicevideooutput".
                string name = method.Name.Substring(4).ToLowerInvariant();
                if (m_portFamilies.Contains(name))
                {
                    // Example: "videoinputx" becomes "videoinput", so the keys "videoinput1" to
                    // "videoinput16" all share one delegate.
                    string prefix = name.Substring(0, name.Length - 1);
                    for (int port = 1; port <= 16; port++)
                    {
                        // The indexer overwrites an existing key instead of throwing on a
                        // duplicate.
                        m_getPlaceholderValue[prefix + port] = gpv;
                    }
                }
                else if (name == "bdt_name")
                {
                    // The enum names are taken by reflection from the declared type of
                    // BiComDeviceProperties.Type.
                    foreach (string type in Enum.GetNames(typeof(BiComDeviceProperties).GetProperty("Type").PropertyType))
                    {
                        m_getPlaceholderValue["bdt_" + type.ToLowerInvariant()] = gpv;
                    }
                }
                else
                {
                    m_getPlaceholderValue[name] = gpv;
                }
            }
        }
    }
}
