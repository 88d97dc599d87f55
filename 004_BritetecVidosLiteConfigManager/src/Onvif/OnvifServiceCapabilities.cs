/*
 * The service capabilities an
 * ONVIF device reports in GetServices (IncludeCapability), by service. A capability is named
 * "Service.Element.Attribute", e.g. "Media.Streaming.RTSPStreaming" reads attribute RTSPStreaming of
 * the element StreamingCapabilities (or Streaming) of the Media service's capabilities; without an
 * element ("Device.Attribute") the attribute of the capabilities element itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class ServiceCapabilitiesBase
    {
        public ServiceCapabilitiesBase(XmlNode capabilities)
        {
            Capabilities = capabilities;
        }

        public XmlNode Capabilities { get; }

        /// <summary>value of "Element.Attribute" or "Attribute"; empty when the device does not report it</summary>
        public string Get(string path)
        {
            if (Capabilities == null || string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string[] parts = path.Split('.');
            XmlNode node = Capabilities;
            for (int i = 0; i < parts.Length - 1 && node != null; i++)
            {
                string name = parts[i];
                node = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.LocalName == name || n.LocalName == name + "Capabilities");
            }
            XmlNode attribute = node?.Attributes?.GetNamedItem(parts[parts.Length - 1]);
            return attribute?.Value ?? string.Empty;
        }
    }

    public class OnvifServiceCapabilities
    {
        private readonly Dictionary<ServiceEn, ServiceCapabilitiesBase> m_services = new Dictionary<ServiceEn, ServiceCapabilitiesBase>();

        public OnvifServiceCapabilities(OnvifDevice device)
        {
            Device = device;
        }

        public OnvifDevice Device { get; }

        public ServiceCapabilitiesBase this[ServiceEn service]
        {
            get
            {
                lock (m_services)
                {
                    return m_services.TryGetValue(service, out ServiceCapabilitiesBase caps) ? caps : null;
                }
            }
            set
            {
                lock (m_services)
                {
                    m_services[service] = value;
                }
            }
        }

        /// <summary>value of "Service.Element.Attribute"; empty when the device does not report it</summary>
        public string Get(string path)
        {
            string[] parts = (path ?? string.Empty).Split(new[] { '.' }, 2);
            if (parts.Length < 2 || !Enum.TryParse(parts[0], true, out ServiceEn service))
            {
                return string.Empty;
            }
            return this[service]?.Get(parts[1]) ?? string.Empty;
        }

        /// <summary>the value all ONVIF devices of the list report; empty when they differ or none is an ONVIF device</summary>
        public static string Get(string path, IEnumerable devices)
        {
            var values = (devices ?? new ArrayList()).OfType<IDevice>().Select(d => d as OnvifDevice ?? d.OnvifDeviceClass)
                .Where(d => d != null).Select(d => d.ServiceCapabilities.Get(path)).Distinct().ToList();
            return values.Count == 1 ? values[0] : string.Empty;
        }

        /// <summary>
        /// The auxiliary commands of AuxiliaryCommands ("tt:Wiper|On tt:Wiper|Off Relay1|On"):
        /// command name to its arguments, the namespace prefix left out.
        /// </summary>
        public static Dictionary<string, List<string>> ParseAuxiliaryCommands(string value)
        {
            var commands = new Dictionary<string, List<string>>();
            foreach (string item in (value ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Split('|');
                string name = parts[0].Contains(':') ? parts[0].Substring(parts[0].IndexOf(':') + 1) : parts[0];
                if (!commands.TryGetValue(name, out List<string> args))
                {
                    args = new List<string>();
                    commands[name] = args;
                }
                args.AddRange(parts.Skip(1));
            }
            return commands;
        }
    }
}
