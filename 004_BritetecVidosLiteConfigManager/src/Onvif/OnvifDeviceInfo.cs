using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// What OnvifDevice learns about
    /// an ONVIF device from GetCapabilities and GetServices.
    /// </summary>
    public class OnvifDeviceInfo
    {
        /// <summary>TLS versions the device offers (bit per version, TLS 1.0 first)</summary>
        [Flags]
        public enum TLSEn
        {
            None = 0,
            TLS10 = 1,
            TLS11 = 2,
            TLS12 = 4,
        }

        /// <summary>the device's service addresses name another host (the device sits behind NAT)</summary>
        public bool BehindNAT { get; set; }
        /// <summary>an emulated device (no real ONVIF device behind it)</summary>
        public bool IsEmulated { get; set; }
        public bool DynDNS { get; set; }
        public bool NTP { get; set; }
        public bool ZeroConfiguration { get; set; }
        public int MaximumNumberOfProfiles { get; set; }
        public TLSEn TLS { get; set; }
        public bool HttpSystemBackup { get; set; }
        public bool HttpFirmwareUpgrade { get; set; }
        public bool StorageConfiguration { get; set; }
        public int MaxStorageConfigurations { get; set; }
        public List<string> StorageTypesSupported { get; set; }
    }
}
