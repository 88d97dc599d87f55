/*
 * Holds what the app knows about one discovered device: its type, address, identity strings and
 * the XML details read from it. TryGetPortByProtocol picks a service port from those details and
 * falls back to the URL's port. SetTypes derives the device type from the hardware revision and
 * adjusts the URL for IP camera types. Both rely on XmlDevDet being filled in first.
 */
using System;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class NsDevice
    {
        public DeviceType DeviceType;
        public ISCSIDeviceType IscsiDeviceType;
        public DeviceClassType DeviceClassType;

        /// <summary>
        /// Starts as an empty Url, so Port, Protocol, Username and ID can be read before a real
        /// address is assigned.
        /// </summary>
        public Url URL = new Url();

        public string Name;
        public string Manufacturer;
        public string Hardware;
        public string SWVersion;
        public string MacAddress = "";
        public string SerialNumber;
        public string ProgID;

        public XmlDeviceDetails XmlDevDet;
        public ConfCapabilityList DeviceCapability;

        public NsDevice()
        {
        }

        public NsDevice(DeviceType deviceType)
        {
            this.DeviceType = deviceType;
        }

        /// <summary>
        /// Starts from URL.Port, so it returns true with that port when XmlDevDet is missing or the
        /// protocol is not http, https or rcpp. It returns false only when the named service is
        /// disabled, and port then still holds URL.Port. Example: "https" with HTTPSPortEnabled and
        /// HttpsPort 443 gives true and 443.
        /// </summary>
        public bool TryGetPortByProtocol(string protocol, out ushort port)
        {
            port = this.URL.Port;
            if (this.XmlDevDet != null)
            {
                switch (protocol)
                {
                    case "http":
                        if (!this.XmlDevDet.HTTPPortEnabled)
                        {
                            return false;
                        }
                        port = this.XmlDevDet.HttpPort;
                        break;
                    case "https":
                        if (!this.XmlDevDet.HTTPSPortEnabled)
                        {
                            return false;
                        }
                        port = this.XmlDevDet.HttpsPort;
                        break;
                    case "rcpp":
                        if (!this.XmlDevDet.RCPPortEnabled)
                        {
                            return false;
                        }
                        port = this.XmlDevDet.RcpPort;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Expects XmlDevDet to be set. Returns false, leaving DeviceType unchanged, unless
        /// HWVersion is exactly eight hex digits (2 * 4), one 32-bit value.
        /// </summary>
        public bool SetTypes()
        {
            if (this.XmlDevDet.HWVersion == null || this.XmlDevDet.HWVersion.Length != 2 * 4)
            {
                return false;
            }

            if (!StringTools.IsHexNumber(XmlDevDet.HWVersion))
            {
                return false;
            }

            UInt32 hwRevision = 0;
            // The length and hex checks make the value fit a UInt32, e.g. "0000001F" gives 31; if
            // the conversion still throws, hwRevision stays 0.
            try { hwRevision = Convert.ToUInt32(this.XmlDevDet.HWVersion, 16); }
            catch { }
            this.DeviceType = DeviceTypes.GetDeviceType(hwRevision,
                this.XmlDevDet.ProductID,
                this.XmlDevDet.VariantID,
                this.XmlDevDet.DeviceTypeGUI,
                DTPlatform.Unknown,
                DeviceFeature.None);
            // IP camera, dome and mini-dome results become DTBhaViD on the "bvms" protocol, with
            // "Admin" as the user when none is set and the URL ID as the name when none is set.
            switch (this.DeviceType)
            {
                case DeviceType.DTIPCamera:
                case DeviceType.DTIPDome:
                case DeviceType.DTIPMiniDome:
                    this.DeviceType = DeviceType.DTBhaViD;
                    if (this.URL.Protocol != "bvms")
                    {
                        this.URL.Protocol = "bvms";
                    }
                    if (this.URL.Username.Length == 0)
                    {
                        this.URL.Username = "Admin";
                    }
                    if(this.Name == null && this.URL.ID.Length > 0)
                    {
                        this.Name = this.URL.ID;
                    }
                    break;
            }
            return true;
        }
    } // end class
} // end namespace
