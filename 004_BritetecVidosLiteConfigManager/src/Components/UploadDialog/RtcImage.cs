/*
 * Reads what a device's RTC image file tells by its name: it reads "<device>_<hardware>_<firmware>_<type>.rtc" (a name without the
 * .rtc extension or with fewer than four parts is no RTC image) and takes an encrypted image
 * (RtcImageType.Encrypted) when the extension is ".rtce".
 */
using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Components.Repository;

namespace Britetec.VidosLite.ConfigManager.Components.UploadDialog
{
    public static class RtcImage
    {
        public static bool TryParseFileName(string filePath, string fileName, out string device, out string hardware,
            out string firmware, out string type, out RtcImageType imageType)
        {
            device = hardware = firmware = type = null;
            imageType = RtcImageType.Plain;
            if (string.IsNullOrEmpty(fileName) || (filePath != null && !File.Exists(filePath)))
                return false;

            string extension = Path.GetExtension(fileName);
            if (string.Equals(extension, ".rtce", StringComparison.OrdinalIgnoreCase))
                imageType = RtcImageType.Encrypted;
            else if (!string.Equals(extension, ".rtc", StringComparison.OrdinalIgnoreCase))
                return false;

            // The device part may itself hold '_' (a host name); hardware, firmware and type are the last three parts.
            string[] parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
            if (parts.Length < 4)
                return false;
            int n = parts.Length;
            device = string.Join("_", parts, 0, n - 3);
            hardware = parts[n - 3];
            firmware = parts[n - 2];
            type = parts[n - 1];
            return device.Length > 0;
        }
    }
}
