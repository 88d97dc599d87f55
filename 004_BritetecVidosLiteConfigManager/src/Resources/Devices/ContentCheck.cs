/*
 * Checks the host part of an
 * address the user typed (DeviceEditor). Check gives null when the text is one of the allowed
 * kinds, else the message to show: a host name (labels of letters, digits and '-', not starting
 * or ending with '-', at most 63 characters each and 253 in all, the last not all digits), a
 * dotted IPv4 address (four numbers 0-255) or an IPv6 address (optionally in brackets).
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class ContentCheck
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("ContentCheck", text);
        }

        public static string Check(ContentType allowed, string text)
        {
            text = text ?? string.Empty;
            if (allowed.HasFlag(ContentType.ipv4) && IsIPv4(text))
                return null;
            if (allowed.HasFlag(ContentType.ipv6) && IsIPv6(text))
                return null;
            if (allowed.HasFlag(ContentType.host) && IsHost(text))
                return null;
            return tr("Invalid host name or IP address");
        }

        private static bool IsIPv4(string text)
        {
            string[] parts = text.Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit) && int.Parse(p) <= 255);
        }

        private static bool IsIPv6(string text)
        {
            if (text.StartsWith("[") && text.EndsWith("]"))
                text = text.Substring(1, text.Length - 2);
            return text.Contains(':') && IPAddress.TryParse(text, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        private static bool IsHost(string text)
        {
            if (text.Length == 0 || text.Length > 253)
                return false;
            string[] labels = text.TrimEnd('.').Split('.');
            if (labels.Last().All(char.IsDigit))
                return false;
            return labels.All(l => l.Length > 0 && l.Length <= 63 && l[0] != '-' && l[l.Length - 1] != '-'
                && l.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '-')));
        }
    }
}
