/*
 * Restricts a layout collection
 * to one layout file (GroupXml, a file name); an empty GroupXml lets every file through.
 */
using System;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigFileFilter
    {
        public string GroupXml { get; }

        public ConfigFileFilter(string groupXml)
        {
            GroupXml = groupXml ?? "";
        }

        public bool IsMatch(string file)
        {
            return GroupXml.Length == 0 || string.Equals(Path.GetFileName(file), GroupXml, StringComparison.OrdinalIgnoreCase);
        }
    }
}
