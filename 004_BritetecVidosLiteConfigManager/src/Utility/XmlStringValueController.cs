/*
 * Reads single XML elements out of a text
 * that need not be well-formed XML (XmlDeviceDetails rebuilds a broken device description from them).
 */
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class XmlStringValueController
    {
        /// <summary>
        /// The first element named nodeName in the text, from its start tag to its end tag
        /// (or its empty-element tag); "" when the text holds none.
        /// </summary>
        public static string GetNodeFromText(string text, string nodeName)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(nodeName))
            {
                return "";
            }
            string name = Regex.Escape(nodeName);
            Match m = Regex.Match(text, "<" + name + @"(\s[^<>]*?)?(/>|>.*?</" + name + @"\s*>)", RegexOptions.Singleline);
            return m.Success ? m.Value : "";
        }
    }
}
