/*
 * The ONVIF services the program
 * talks to, with the XML namespace of each service's WSDL and the prefix OnvifDevice writes its
 * SOAP requests with (the namespaces of the ONVIF specifications).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifService
    {
        public OnvifService(ServiceEn service, string ns, string prefix)
        {
            Service = service;
            Namespace = ns;
            Prefix = prefix;
        }

        public ServiceEn Service { get; }

        public string Namespace { get; }

        public string Prefix { get; }
    }

    public static class OnvifServiceCollection
    {
        public static readonly Dictionary<ServiceEn, OnvifService> Services = new Dictionary<ServiceEn, OnvifService>();

        static OnvifServiceCollection()
        {
            Add(ServiceEn.AccessControl, "http://www.onvif.org/ver10/accesscontrol/wsdl", "tac");
            Add(ServiceEn.AccessRules, "http://www.onvif.org/ver10/accessrules/wsdl", "tar");
            Add(ServiceEn.ActionEngine, "http://www.onvif.org/ver10/actionengine/wsdl", "tae");
            Add(ServiceEn.AdvancedSecurity, "http://www.onvif.org/ver10/advancedsecurity/wsdl", "tas");
            Add(ServiceEn.Analytics, "http://www.onvif.org/ver20/analytics/wsdl", "tan");
            Add(ServiceEn.AnalyticsDevice, "http://www.onvif.org/ver10/analyticsdevice/wsdl", "tad");
            Add(ServiceEn.AppMgmt, "http://www.onvif.org/ver10/appmgmt/wsdl", "tam");
            Add(ServiceEn.Credential, "http://www.onvif.org/ver10/credential/wsdl", "tcr");
            Add(ServiceEn.Device, "http://www.onvif.org/ver10/device/wsdl", "tds");
            Add(ServiceEn.DeviceIO, "http://www.onvif.org/ver10/deviceIO/wsdl", "tmd");
            Add(ServiceEn.Display, "http://www.onvif.org/ver10/display/wsdl", "tls");
            Add(ServiceEn.DoorControl, "http://www.onvif.org/ver10/doorcontrol/wsdl", "tdc");
            Add(ServiceEn.Events, "http://www.onvif.org/ver10/events/wsdl", "tev");
            Add(ServiceEn.Imaging, "http://www.onvif.org/ver20/imaging/wsdl", "timg");
            Add(ServiceEn.Media, "http://www.onvif.org/ver10/media/wsdl", "trt");
            Add(ServiceEn.Media2, "http://www.onvif.org/ver20/media/wsdl", "tr2");
            Add(ServiceEn.PTZ, "http://www.onvif.org/ver20/ptz/wsdl", "tptz");
            Add(ServiceEn.Receiver, "http://www.onvif.org/ver10/receiver/wsdl", "trv");
            Add(ServiceEn.Recording, "http://www.onvif.org/ver10/recording/wsdl", "trc");
            Add(ServiceEn.Replay, "http://www.onvif.org/ver10/replay/wsdl", "trp");
            Add(ServiceEn.Schedule, "http://www.onvif.org/ver10/schedule/wsdl", "tsc");
            Add(ServiceEn.Search, "http://www.onvif.org/ver10/search/wsdl", "tse");
            Add(ServiceEn.Uplink, "http://www.onvif.org/ver10/uplink/wsdl", "tup");
        }

        private static void Add(ServiceEn service, string ns, string prefix)
        {
            Services[service] = new OnvifService(service, ns, prefix);
        }

        /// <summary>prefix of the service's namespace in a request ("tds" for Device); empty for none</summary>
        public static string GetPrefix(ServiceEn service)
        {
            return Services.TryGetValue(service, out OnvifService s) ? s.Prefix : string.Empty;
        }

        /// <summary>the service with this WSDL namespace (from GetServices); None when it is not one of them</summary>
        public static ServiceEn GetServiceByNamespace(string ns)
        {
            string n = (ns ?? string.Empty).Trim().TrimEnd('/');
            return Services.Values.FirstOrDefault(s => string.Equals(s.Namespace, n, StringComparison.OrdinalIgnoreCase))?.Service ?? ServiceEn.None;
        }

        /// <summary>the service named in an id's path ("Media2" in "onvif:/Media2/GetProfiles"); None when it is not one</summary>
        public static ServiceEn GetServiceByXpathServiceName(string name)
        {
            return Enum.TryParse(name?.Trim('/'), true, out ServiceEn service) && Services.ContainsKey(service) ? service : ServiceEn.None;
        }
    }
}
