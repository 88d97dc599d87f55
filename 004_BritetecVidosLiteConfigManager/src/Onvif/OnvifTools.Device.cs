/*
 * The part of OnvifTools that needs
 * the ONVIF device class (the SOAP fault of an operation's reply, the IPv6 address of its network
 * interface).
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public static partial class OnvifTools
    {
        private static readonly string[] s_ipv6SetTypes = { "Manual", "FromDHCP", "FromRA", "LinkLocal" };

        /// <summary>
        /// The first IPv6 address the device's GetNetworkInterfaces reply names, and how it was set
        /// (Manual, FromDHCP, FromRA or LinkLocal); false when it names none.
        /// </summary>
        public static bool GetAnyIPv6Address(OnvifDevice device, ref string address, ref string setType)
        {
            foreach (string type in s_ipv6SetTypes)
            {
                string value = device.GetOnvifValue("onvif:/Device/GetNetworkInterfaces/NetworkInterfaces/IPv6/Config/" + type + "/Address");
                if (value.Length > 0)
                {
                    address = value;
                    setType = type;
                    return true;
                }
            }
            return false;
        }

        public static string TryGetErrorMessage(OnvifDevice.OnvifOperation operation)
        {
            return TryGetErrorMessage(GetNode(operation?.XmlDocResponse?.ChildNodes, "Envelope/Body/Fault"));
        }
    }
}
