/*
 * Stand-in for the VCA rule engine (the plug-in host that loads the analytics DLLs of the
 * program's vca_plugins folder). It loads no plug-in and evaluates no rule: it keeps the
 * configurations it is given per type and profile and hands them back. QueryXML has no rule
 * engine to ask and answers with an empty reply.
 */
using System.Collections.Generic;

namespace Ixdalin
{
    public class VCAConfiguration
    {
        public enum VcaConfigType
        {
            VCA_CONFIGURATION_TYPE_DLL,
            VCA_CONFIGURATION_TYPE_VIPROC_RULE_DESC
        }

        private readonly Dictionary<(VcaConfigType, int), byte[]> m_configurations = new Dictionary<(VcaConfigType, int), byte[]>();

        private VCAConfiguration(string pluginDirectory)
        {
            PluginDirectory = pluginDirectory;
        }

        public string PluginDirectory { get; }

        public static VCAConfiguration CreateVcaConfiguration(string pluginDirectory)
        {
            return new VCAConfiguration(pluginDirectory);
        }

        public void SetConfiguration(byte[] data, VcaConfigType type, int profile)
        {
            m_configurations[(type, profile)] = data;
        }

        /// <summary>The configuration last set for type and profile; null if none.</summary>
        public byte[] GetConfiguration(VcaConfigType type, int profile)
        {
            return m_configurations.TryGetValue((type, profile), out byte[] data) ? data : null;
        }

        public string QueryXML(string type, string path, string xml)
        {
            return "";
        }
    }
}
