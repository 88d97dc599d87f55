/*
 * The one text form of device GUIDs
 * (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, lower case), so that GUIDs from devices, device descriptions
 * and the system database compare equal; a device's GUID as a Guid, and (as extensions) the
 * deterministic GUIDs of the web host's GuidTools (part 005).
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class GuidTools
    {
        /// <summary>The GUID in the one text form, from any form Guid reads (32 digits, dashes, braces); null when the text is no GUID.</summary>
        public static string FormatGUID(string guid)
        {
            return Guid.TryParse(guid?.Trim(), out Guid g) ? g.ToString("D") : null;
        }

        /// <summary>A device's GUID: the one of its device description when that is a GUID, else its own (formatted when it is a GUID).</summary>
        public static string FormatGUID(IDevice device, string guid, string xmlGuid)
        {
            return FormatGUID(xmlGuid) ?? FormatGUID(guid) ?? guid;
        }

        /// <summary>A device's GUID; for a device without one, the GUID its MAC address gives (GuidFromStringHash); Guid.Empty when it has neither.</summary>
        public static Guid GetGuid(this IDevice device)
        {
            if (Guid.TryParse(((Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IDeviceIdentifiers)device).GUID, out Guid guid))
                return guid;
            string mac = ((Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IDeviceIdentifiers)device).MacAddress;
            return string.IsNullOrEmpty(mac) ? Guid.Empty : GuidFromStringHash(mac);
        }

        public static Guid GuidFromStringHash(this string input)
        {
            return Mivotra.Config.ConfigManager.WebAppsHost.GuidTools.GuidFromStringHash(input);
        }

        public static bool IsRfc4122Conform(this Guid guid)
        {
            return Mivotra.Config.ConfigManager.WebAppsHost.GuidTools.IsRfc4122Conform(guid);
        }
    }
}
