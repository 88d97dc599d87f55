/*
 * Describes one device type by decoding its packed 32-bit type code and attaching platform,
 * protocol, feature and class data to it. The bit layout used throughout is: bits 28–31 OEM flags,
 * bits 24–27 type scheme, bits 8–23 hardware sub-ID and variant, and bits 0–7 RCPP hardware ID.
 * Instances come from a JSON catalog item, from a platform with an optional name, protocol or
 * features, or from cloning another entry with a new variant. The three-argument platform
 * constructor sets default protocol and features, which the two overloads chained to it then
 * extend or override.
 */
using System;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Converters;

using Britetec.VidosLite.ConfigManager.RcppTools;


namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class DeviceTypeInfo : IDeviceTypeInfo
{
    public sealed class Cpp14SubTypes
    {
        public const string CPP14_1 = "CPP14.1";

        public const string CPP14_2 = "CPP14.2";

        public const string CPP14_3 = "CPP14.3";

        public const string CPP14_M = "CPP14M";

    }

    /// <summary>
    /// Set only by the platform constructors; the JSON and clone constructors leave it 0.
    /// </summary>
    public ushort ID;


    public DeviceType DeviceType
    {
        get; private set;
    }

    public string Name { get; private set; } = "";

    public DTPlatform Platform { get; private set; }

    public string PlatformSubType { get; private set; }

    /// <summary>
    /// Takes bits 8–15 of the type code; e.g. 0x0000_3400 gives 0x34.
    /// </summary>
    public int ProductID
    {
        get
        {
            var type = DeviceTypeConverters.ToInt(DeviceType);
            type &= 0xFF00;
            return type >> 8;
        }
    }

    public byte RcppHwId
    {
        get
        {
            return GetRcppHwID(DeviceType);
        }
    }

    /// <summary>
    /// Returns the low byte, except that a code whose top four bits are all set yields 0; e.g.
    /// 0x0100_0012 gives 0x12, while 0xF100_0012 gives 0.
    /// </summary>
    public static byte GetRcppHwID(DeviceType deviceType)
    {
        var type = DeviceTypeConverters.ToUint(deviceType);
        if ((type & 0xF000_0000) == 0xF000_0000)
        {
            return 0;
        }
        else
        {
            return (byte)(type & 0x000000FF);
        }
    }

    internal TypeSchemeEn TypeScheme => GetTypeScheme(DeviceType);

    /// <summary>
    /// Takes bits 24–27 of the type code and casts them to the scheme enum; e.g. 0x1300_0000 gives
    /// 3.
    /// </summary>
    public static TypeSchemeEn GetTypeScheme(DeviceType deviceType)
    {
        var typescheme = (TypeSchemeEn)((DeviceTypeConverters.ToUint(deviceType) >> 24) & 0x0f);
        return typescheme;
    }

    /// <summary>
    /// True when any of bits 28–31 is set, whereas GetRcppHwID only reacts when all four are set.
    /// </summary>
    public bool IsOEM => (((DeviceTypeConverters.ToUint(DeviceType) >> 24) & 0xF0) != 0);

    public bool IsCPPxCamera => IsCPPXCamera(Platform, DeviceType);

    /// <summary>
    /// Platform values from CPP3 up to 254, or from 1000 to 1998, count as CPP cameras, as does the
    /// generic camera type on any platform.
    /// </summary>
    public static bool IsCPPXCamera(DTPlatform platform, DeviceType deviceType) =>
        (platform >= DTPlatform.CPP3 && (int)platform < 255) ||
        ((int)platform >= 1000 && (int)platform < 1999) ||
        (deviceType == DeviceType.Generic_camera);


    public string PlatformVersion
    {
        get
        {
            // Works on the enum name, so CPP7_3 yields "7_3" and CPP_ENC yields "_ENC"; any name
            // without the CPP prefix yields "U".
            string platvers = this.Platform.ToString();
            if (platvers.StartsWith("CPP"))
            {
                return platvers.Substring(3);
            }
            else
            {
                return "U";
            }
        }
    }

    public bool PlatformVersionBeCPP14
    {
        get
        {
            switch (Platform)
            {
                case DTPlatform.CPP14:
                case DTPlatform.CPP16:
                case DTPlatform.CPP15:
                    return true;
            }
            return false;
        }
    }


    public string PlatformGuiString
    {
        get
        {
            // A subtype, when given, wins over the platform name; outside expert mode its ".SMARC"
            // suffix is dropped, so "CPP14.1.SMARC" shows as "CPP14.1".
            if (PlatformSubType != null)
            {
                if (!Settings.Settings.ExpertMode)
                    // remove hw suffix
                    return PlatformSubType.Replace(".SMARC", "");
                return PlatformSubType;
            }
            return Platform.ToString();
        }
    }

    public bool IsFirmware
    {
        get
        {
            switch (this.Platform)
            {
                case DTPlatform.CPP3:
                case DTPlatform.CPP4:
                case DTPlatform.CPP_ENC:
                case DTPlatform.CPP5:
                case DTPlatform.CPP6:
                case DTPlatform.CPP7:
                case DTPlatform.CPP7_3:
                case DTPlatform.CPP13:
                case DTPlatform.CPP14:
                case DTPlatform.CPP16:
                case DTPlatform.CPP15:
                case DTPlatform.VideoJet:
                case DTPlatform.VideoJetDecoder:
                case DTPlatform.CPP0:
                case DTPlatform.VRM_Proxy:
                    return true;
                default:
                    // Platforms not listed still count as firmware when the device type itself is
                    // VRM.
                    if (this.DeviceType == DeviceType.VRM)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Moves bits 16–23 and bits 8–15 down one byte each into a 16-bit value; e.g. 0x0012_3400
    /// gives 0x1200 | 0x34 = 0x1234.
    /// </summary>
    public uint HwSubID
    {
        get
        {
            uint fullCode = DeviceTypeConverters.ToUint(DeviceType);
            uint toHi = fullCode & 0x00FF0000;
            toHi >>= 8;
            uint toLo = fullCode & 0x0000FF00;
            toLo >>= 8;
            return toHi | toLo;
        }
    }

    /// <summary>
    /// Keeps the high and low bytes and clears bits 8–23, which strips the sub-ID and variant; e.g.
    /// 0x0112_3456 gives 0x0100_0056.
    /// </summary>
    public DeviceType BaseType
    {
        get
        {
            return (DeviceType)(DeviceTypeConverters.ToUint(DeviceType) & 0xFF0000FF);
        }
    }

    public DTProtocol Protocol { get; private set; } = DTProtocol.RcpPlus;

    public DeviceFeature FeatureSet { get; private set; } = DeviceFeature.Encoder;

    public DeviceClassEn DeviceClass { get; private set; } = DeviceClassEn.Unknown;

    public string ProjectCodeName { get; private set; } = "";
    /// <summary>
    /// Derives class, protocol and features from the catalog item's DeviceClass string.
    /// Unrecognized strings leave Unknown, plain RcpPlus and no features, which replaces the
    /// Encoder default. ID is not set here.
    /// </summary>
    public DeviceTypeInfo(DeviceType deviceType, DTPlatform platform, string platformSubType, IdJsonReaderItem dti)
    {
        DeviceClassEn dc = DeviceClassEn.Unknown;
        DTProtocol protocol = DTProtocol.RcpPlus;
        DeviceFeature devFeatures = 0;
        switch (dti.DeviceClass)
        {
            case "FixedCamera":
                dc = DeviceClassEn.FixedCamera;
                protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                devFeatures = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                break;
            case "MovingCamera":
                dc = DeviceClassEn.MovingCamera;
                protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                devFeatures = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.PTZ | DeviceFeature.VCA;
                break;
            case "MultiSensorCamera":
                dc = DeviceClassEn.MultiSensorCamera;
                protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                devFeatures = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                break;
            case "PanoramicCamera":
                dc = DeviceClassEn.PanoramicCamera;
                protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                devFeatures = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                break;
        }
        Name = dti.MaterialDescription;
        DeviceType = deviceType;
        DeviceClass = dc;
        Platform = platform;
        PlatformSubType = platformSubType;
        Protocol = protocol;
        FeatureSet = devFeatures;
        ProjectCodeName = dti.Project;
    }

    public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform, string name, DTProtocol protocol) : this(deviceType, id, platform)
    {
        Name = name;
        Protocol = protocol;
    }

    /// <summary>
    /// Picks the class by first match: the PTZ feature, then a name containing "panoramic", then
    /// encoder platforms or names, then CPP camera platforms. So a CPP7 device named "VIP X"
    /// becomes Encoder, not FixedCamera. The name must be non-null when PTZ is absent, because
    /// ToLowerInvariant is called on it.
    /// </summary>
    public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform, string name, DeviceFeature features = 0, string codename = "")
        : this(deviceType, id, platform)
    {
        DeviceClassEn dc = DeviceClassEn.Unknown;
        if (features.HasFlag(DeviceFeature.PTZ))
        {
            dc = DeviceClassEn.MovingCamera;
        }
        else if (name.ToLowerInvariant().Contains("panoramic"))
        {
            dc = DeviceClassEn.PanoramicCamera;
        }
        else if ((platform == DTPlatform.VideoJet) ||
            (platform == DTPlatform.CPP_ENC) ||
            (name.IndexOf("VideoJet", StringComparison.OrdinalIgnoreCase) >= 0) ||
            (name.IndexOf("VIP X", StringComparison.OrdinalIgnoreCase) >= 0))   // VIP X is not CPP13 compliant (on discovery without login)
        {
            dc = DeviceClassEn.Encoder;
        }
        else if (IsCPPXCamera(platform, deviceType))
        {
            dc = DeviceClassEn.FixedCamera;
        }
        Name = name;
        DeviceClass = dc;
        // ORed onto the platform-derived set from the chained constructor, so the passed features
        // can add flags but never remove them.
        this.FeatureSet |= features;
        ProjectCodeName = codename;

    }



    /// <summary>
    /// The camera platforms add Camera and VCA to the initial Encoder flag. CPP_ENC adds only VCA,
    /// decoder platforms replace the set with Decoder, Bvms clears it, and unlisted platforms keep
    /// RcpPlus with Encoder.
    /// </summary>
    public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform)
    {
        DeviceType = deviceType;
        ID = id;
        Platform = platform;
        switch (platform)
        {
            case DTPlatform.CPP3:
            case DTPlatform.CPP4:
            case DTPlatform.CPP5:
            case DTPlatform.CPP6:
            case DTPlatform.CPP7:
            case DTPlatform.CPP7_3:
            case DTPlatform.CPP13:
            case DTPlatform.CPP14:
            case DTPlatform.CPP15:
            case DTPlatform.CPP16:
            case DTPlatform.CPP0:
                Protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                FeatureSet |= DeviceFeature.Camera | DeviceFeature.VCA;
                break;

            case DTPlatform.CPP_ENC:
                Protocol = DTProtocol.RcpPlus;
                FeatureSet |= DeviceFeature.VCA;
                break;

            case DTPlatform.VideoJet:
                Protocol = DTProtocol.RcpPlus;
                break;

            case DTPlatform.VideoJetDecoder:
                Protocol = DTProtocol.RcpPlus;
                FeatureSet = DeviceFeature.Decoder;
                break;

            case DTPlatform.DEC:
                FeatureSet = DeviceFeature.Decoder;
                break;

            case DTPlatform.Bvms:
                FeatureSet = 0;
                break;

            default:
                break;

        }
    }

    /// <summary>
    /// Keeps bits 24–31, 16–23 and 0–7 of the clone's code and ORs variantID in at bit 8; e.g.
    /// 0x0112_3456 with variant 0x07 gives 0x0112_0756. Only variantID's low byte fills the cleared
    /// slot, and any higher bits are ORed onto the kept ones. ID stays 0 and PlatformSubType stays
    /// null.
    /// </summary>
    public DeviceTypeInfo(DeviceTypeInfo clone, uint variantID, string typeName = "", DTPlatform platform = DTPlatform.Unknown)
    {
        // {uint}DeviceType {ushort}Id uses only 24bits for unique world wide hardware id.
        // MainbType = DeviceType & 0x0000_FF0_F_FF
        // variantID is used as unique identification for variants.
        // To distinguish between different FW, even FW of the same HW type different identification is needed
        DeviceType = (DeviceType)((DeviceTypeConverters.ToUint(clone.DeviceType) & 0xFF_FF_00_FF) | (variantID << 8));
        Name = (!string.IsNullOrEmpty(typeName)) ? typeName : clone.Name;
        Protocol = clone.Protocol;
        // A platform argument equal to the enum's default value falls back to the clone's
        // platform.
        Platform = (platform != default(DTPlatform)) ? platform : clone.Platform;
        FeatureSet = clone.FeatureSet;
        DeviceClass = clone.DeviceClass;
        ProjectCodeName = clone.ProjectCodeName;
    }

}
