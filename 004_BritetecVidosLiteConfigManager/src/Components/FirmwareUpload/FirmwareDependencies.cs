using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    /// <summary>
    /// The firmware dependencies
    /// of each hardware platform as FirmwareDependencyParser reads them from
    /// firmware-depedencies.json.
    /// </summary>
    public class FirmwareDependencies : Dictionary<FirmwarePlatform, PlatformFirmwares>
    {
    }

    /// <summary>
    /// The firmware files of one
    /// platform by version, and the versions a device must pass through (intermediate) on its way
    /// to a newer one.
    /// </summary>
    public class PlatformFirmwares
    {
        public FirmwarePlatform Platform { get; set; }

        public Dictionary<Version, List<string>> Firmwares { get; set; } = new Dictionary<Version, List<string>>();

        public List<Version> Intermediate { get; set; } = new List<Version>();
    }
}
