using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.Config.ConfigManager.Shared.Converters;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.Util;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    //! \addtogroup Resources_Devices
	//! \{

	public class DeviceTypes
	{
        /// <summary>
        /// Primary registry from a type code to its DeviceTypeInfo. The AddDeviceTypeInfo overloads
        /// all skip a code already present, so the first registration of a code is the one that
        /// stays. The public overload and GetDeviceTypeInfo assign a fresh copy to this field
        /// rather than adding to the current instance, which is why the field is reassigned and not
        /// readonly.
        /// </summary>
        private static Dictionary<DeviceType, DeviceTypeInfo> m_deviceTypeInfo = new Dictionary<DeviceType, DeviceTypeInfo>();
        /// <summary>
        /// Two-level index that turns a reported hardware id plus a variant into a type code. The
        /// outer key is the byte GetRcppHwId extracts from a hardware version; the inner key is a
        /// plain variant id, zero, or a product and variant pair packed by ComposeLookupKey.
        /// GetDeviceType also falls back to the table stored under hardware id 0xFF when the
        /// reported id has no table of its own.
        /// </summary>
        private static Dictionary<byte, Dictionary<ulong, DeviceType>> m_deviceTypeByHidPidVid = new Dictionary<byte, Dictionary<ulong, DeviceType>>();
        /// <summary>
        /// Name and alias index read by GetType. The builder overload writes through the indexer,
        /// so when two types share a name the later registration owns it, whereas RegisterTypeName
        /// only adds names that are absent. Only entries whose platform enum value exceeds 1000 are
        /// written here.
        /// </summary>
        private static Dictionary<string, DeviceType> m_deviceTypeByName = new Dictionary<string, DeviceType>();
        /// <summary>
        /// Lock target shared by the public AddDeviceTypeInfo overload and GetDeviceTypeInfo, which
        /// serialize their copy-and-swap updates through it. Init and the private overloads write
        /// to the dictionaries without taking it.
        /// </summary>
        private static CLock m_lockAdd = new CLock();

        /// <summary>
        /// Empty class; within this class its only use is as the type of the m_lockAdd lock object,
        /// so only instance identity matters.
        /// </summary>
        public class CLock
        {
        }

        /// <summary>
        /// Returns whichever table instance is current at the moment of the call. Because the
        /// public registration path and GetDeviceTypeInfo replace the field with a new dictionary,
        /// a caller that keeps this reference does not see later additions, while changes a caller
        /// makes through it are shared with every lookup until the next replacement.
        /// </summary>
        public static Dictionary<byte, Dictionary<ulong, DeviceType>> DeviceTypeByHidPidVid
        {
            get { return m_deviceTypeByHidPidVid; }
        }

        /// <summary>
        /// Read-only view of the current registry. The returned object is the instance held at that
        /// moment; entries added later through the copy-and-swap path appear only when the property
        /// is read again.
        /// </summary>
        public static IReadOnlyDictionary<DeviceType, DeviceTypeInfo> DeviceTypeInfo
        {
            get { return m_deviceTypeInfo; }
        }

		/*! Initializes all device types known at the compilation time. */
		public static void Init()
        {
            // Init runs four phases in a fixed order: hard-coded registrations, catalog
            // registrations, derivation of the hardware-id tables from everything registered so
            // far, and loading of the supported-projects list. The order matters because
            // registration keeps the first entry per type code, so a hard-coded entry shadows a
            // catalog entry with the same code, and because the table-derivation loop only sees
            // types already present in m_deviceTypeInfo. TypeCollection.Init is called before any
            // of these phases.
            TypeCollection.Init();

            #region Init all hard-coded devive types (including OEM types)

            // Note: Avoid adding device types through these methods. Instead catalog file inside info.dat should be modified.

            // generic types
            AddDeviceTypeInfo(DeviceType.Unknown                  , "Unknown"           , 1, DTPlatform.Unknown, DTProtocol.Unknown);
			// Unknown and UnknownRcpp go in first and must stay registered: GetDeviceTypeInfo
			// returns the Unknown entry for schemes other than 2 and 3 and reads the UnknownRcpp
			// entry through the indexer, which throws KeyNotFoundException if it is missing. Both
			// use the protocol overload, which never writes to the name index.
			AddDeviceTypeInfo(DeviceType.UnknownRcpp              , "Unknown RCPP"      , 2, DTPlatform.Unknown, DTProtocol.RcpPlus);

            // 0x02 VIDEOJET product line
			AddDeviceTypeInfo(DeviceType.VIDEOJET_GENERIC         , "VideoJet Generic"  , 3, DTPlatform.VideoJet);
			// From here on the five-argument overload is used: name, numeric id, platform, and
			// optionally features and a codename, forwarded with no UI alias. The numeric id is
			// handed to the DeviceTypeInfo constructor unchanged; the ids in this list are not in
			// ascending order, and no code in this class checks their order or uniqueness.
			AddDeviceTypeInfo(DeviceType.VIDEOJET_H323            , "VideoJet H323"     , 4, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_8000_Monitor    , "C100/VIP100"       , 5, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_10SINGLE        , "VideoJet 10S"      , 6, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_10ENCODER       , "VideoJet 10E"      , 7, DTPlatform.VideoJetDecoder);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_100SINGLE       , "VideoJet 100S"     , 8, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_100ENCODER      , "VideoJet 100E"     , 9, DTPlatform.VideoJetDecoder);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_400             , "VideoJet 400"      , 10, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_1000            , "VideoJet 1000"     , 11, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_8000            , "VideoJet 8000/V8"   , 12, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_8004            , "VideoJet 8004/V8x4" , 13, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_8008            , "VideoJet 8008/V8x8" , 14, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIP_10S                  , "VIP 10S"           , 15, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIP_10E                  , "VIP 10E"           , 16, DTPlatform.VideoJetDecoder);
			AddDeviceTypeInfo(DeviceType.VIP_110S                 , "VIP 110S"          , 17, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIP_110E                 , "VIP 110E"          , 18, DTPlatform.VideoJetDecoder);
			AddDeviceTypeInfo(DeviceType.VIP_1000S                , "VIP 1000S"         , 19, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIP_1000E                , "VIP 1000E"         , 20, DTPlatform.VideoJetDecoder);
			AddDeviceTypeInfo(DeviceType.VIP_XD                   , "VIP X1"            , 21, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIJOJET_X20              , "VideoJet X20"      , 30, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VJ_X20_VCA               , "VideoJet X20 VCA"  , 31, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_X20SN           , "VideoJet X20 SN"   , 32, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VJ_X20SN_VCA             , "VideoJet X20 SN VCA", 33, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIJOJET_X40              , "VideoJet X40"      , 34, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.NextGenerationEncoders   , "Extreme Series IP" , 130, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIDEOJET_X40SN           , "VideoJet X40 SN"   , 35, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VIP_XD2                  , "VIP X2"            , 22, DTPlatform.VideoJet);
			AddDeviceTypeInfo(DeviceType.VEGA_SLOT                , "SLOT"              , 27, DTPlatform.VideoJet);
            AddDeviceTypeInfo(DeviceType.VIJOJET_X10              , "VideoJet X10"      , 28, DTPlatform.VideoJet);
            AddDeviceTypeInfo(DeviceType.VIP_X1600_XFM4           , "VIP X1600-M4"      , 82, DTPlatform.VideoJet);
            AddDeviceTypeInfo(DeviceType.VIP_X1600_XFM2           , "VIP X1600-M2"      , 83, DTPlatform.VideoJet);
            AddDeviceTypeInfo(DeviceType.VIP_X1600_XFM4_Small     , "VIP X1600-XFM4"    , 84, DTPlatform.VideoJet);
            AddDeviceTypeInfo(DeviceType.VIP_X2E                  , "VIP X2E"            , 87, DTPlatform.VideoJet);
            // Entries are registered in source order. Because the first registration of a code
            // wins, reordering lines only changes the result if the same DeviceType appears twice,
            // while the name index, when it applies, keeps the last writer of each name.
            AddDeviceTypeInfo(DeviceType.VIJOJET_X10SN            , "VideoJet X10 SN"   , 29, DTPlatform.VideoJet);

            // 0x03 VIDEOJET decoder
            AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER3000     , "VIDEOJET decoder 3000", 201, DTPlatform.VideoJetDecoder);

            // 0x81 VIP XD
			AddDeviceTypeInfo(DeviceType.VIP_XD_4CIF              , "VIP XD"            , 23, DTPlatform.VideoJetDecoder);
            AddDeviceTypeInfo(DeviceType.VIP_X1600_XFMD           , "VIP X1600-XFMD"    , 86, DTPlatform.VideoJetDecoder);

            // 0x86 AUTODOME Easy IP, AUTODOME TFC
            AddDeviceTypeInfo(DeviceType.AUTODOME_EASY_IP         , "AUTODOME Easy IP"      , 124, DTPlatform.CPP3, DeviceFeature.PTZ);

            // 0x81 GEN2 VIP type (no other device with heaxdeciaml value:81 is detected)
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_GEN2_MPEG4, "DINION-IP", 40, DTPlatform.CPP3);
            // Several entries in this block share one platform; the platform value decides later
            // whether the name is indexed (enum value above 1000) and is what GetPlatformType
            // falls back to when a device has no usable capability platform.
            AddDeviceTypeInfo(DeviceType.DINION_NBx_4xxP,      "DINION NBx 4xx P", 41, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.DINION_NBx_4xxP_IVA,  "DINION NBx 4xx P IVA", 42, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.DINION_NBN_921_P,     "DINION NBN-921-P", 43, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP,         "FLEXIDOME-IP", 88, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_GEN2_MPEG4_AUTODOME, "VG4 AUTODOME MPEG-4", 63, DTPlatform.CPP3, DeviceFeature.PTZ);

            // 0x82 GEN2 VIP type (no other device with hexadecimal value:82 is detected)
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_GEN2_H264, "VG4 AUTODOME H.264", 64, DTPlatform.CPP3, DeviceFeature.PTZ);

            // 0x87 IP cameras
            AddDeviceTypeInfo(DeviceType.AUTODOME_EASY_II_IP, "AUTODOME Easy II IP", 125, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_EASY_II_IP_E, "AUTODOME Easy II IP E", 126, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_JR_800_HD_IP, "AUTODOME JR 800 HD", 127, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_JR_800_HD_FIXED_IP, "AUTODOME JR 800 HD FIXED", 128, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_700_IP, "AUTODOME 700", 129, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.NBC225P, "NBC 225 P"		, 131, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NBC255P, "NBC 255 P"		, 132, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NBC255W, "NBC 255 W"		, 133, DTPlatform.CPP3, DeviceFeature.WLAN);
            AddDeviceTypeInfo(DeviceType.NBC265P, "NBC 265 P"		, 134, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NBC265W, "NBC 265 W"		, 135, DTPlatform.CPP3, DeviceFeature.WLAN);
            AddDeviceTypeInfo(DeviceType.NDC225P, "NDC 225 P"		, 136, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NDC255P, "NDC 255 P"		, 137, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NDC265P, "NDC 265 P"		, 138, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NDC225PI, "NDC 225 PI"	, 139, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NDN265PIO, "NDN 265 PIO"	, 142, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NTC255PI, "NTC 255 PI"	, 144, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NTC265PI, "NTC 265 PI"	, 145, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.VOT320V, "VOT 320V"		, 146, DTPlatform.CPP3, DeviceFeature.Thermal);
            AddDeviceTypeInfo(DeviceType.NEI30, "NEI-30 IR Imager"	, 147, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.NEN65, "NEN-65 Ex Protected"	, 148, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.MIC_VIP, "MIC VIP"	, 149, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.NERL2, "DINION NER-L2", 52, DTPlatform.CPP3);

            // 0x84
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF, "VIP X1 XF" , 24, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_GEN2_MPEG4_AUTODOME_E, "AUTODOME 800 HD", 65, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.VIP_X1600_XFM4_MPEG4_PTZ, "VG5-836", 66, DTPlatform.CPP3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_E, "VIP X1 XF E", 25, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.VIP_X1_XF_W, "VIP X1 XF W", 26, DTPlatform.CPP3);

			// 0x8a
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_N4XXP, "FLEXIDOME NDx 4xx P", 89, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_N4XXP_IVA, "FLEXIDOME NDx 4xx P IVA", 90, DTPlatform.CPP3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_N921P, "FLEXIDOME NDN-921-P", 91, DTPlatform.CPP3);

            // 0x0e7d0101 RTC
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_DOME, "RTCAM 7000S dome", 103, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_7000_RD, "FLEXIDOME IP 7000 RD", 104, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_5000_IR, "FLEXIDOME IP outdoor 5000 IR", 105, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INDOOR_5000_IR, "FLEXIDOME IP indoor 5000 IR", 106, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_5000_MP, "FLEXIDOME IP panoramic 5000 MP", 119, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_3000_PAN, "FLEXIDOME IP panoramic 3000", 120, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_5000_MP_VANDAL, "FLEXIDOME IP panoramic 5000 MP VANDAL", 121, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_3000_VANDAL, "FLEXIDOME IP panoramic 3000", 122, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_5000_MP_MSI, "FLEXIDOME IP panoramic 5000 MP MSI", 123, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.NDC274P, "NDC 274 P"		, 140, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.NDC284P, "NDC 284 P"		, 141, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.NDN822, "NDN 822"	, 143, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.MIC_IP_STARLIGHT_7000_HD, "MIC IP starlight 7000 HD", 150, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_IP_SENSOR_SVC, "RTCAM 7000S Special PTZ", 151, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.MIC_IP_STARLIGHT_7000_XT, "MIC IP starlight 7000 XT", 152, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.MIC_IP_DYNAMIC_7000_HD, "MIC IP dynamic 7000 HD", 153, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_IP_SENSOR_SVC_XT, "RTCAM 7000D Special PTZ", 154, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.MIC_IP_DYNAMIC_7000_XT, "MIC IP dynamic 7000 XT", 155, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.EXTEGRA_IP_STARLIGHT_9000_FX, "EXTEGRA IP starlight 9000 FX", 158, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.EXTEGRA_IP_DYNAMIC_9000_FX, "EXTEGRA IP dynamic 9000 FX", 159, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.TINYON_IP_2000, "TINYON IP 2000", 160, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.TINYON_IP2000_HD, "TINYON IP 2000 HD", 161, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.TINYON_IP_2000_WI, "TINYON IP 2000 WI", 162, DTPlatform.CPP4, DeviceFeature.WLAN);
            AddDeviceTypeInfo(DeviceType.TINYON_IP_2000_PIR, "TINYON IP 2000 PIR", 163, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_BULLET_IP_4000, "DINION IP bullet 4000 HD", 164, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_BULLET_IP_5000, "DINION IP bullet 5000 HD", 165, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_5000_BULLET, "RTCAM 5000 bullet", 166, DTPlatform.CPP4);
            // This entry reuses the display name of an earlier bullet entry under a different type
            // code. Both are kept in m_deviceTypeInfo, but if their platform puts them into the
            // name index, GetType on that name returns whichever registered last, and
            // GetTypeFromGUIString returns whichever the dictionary enumerates first.
            AddDeviceTypeInfo(DeviceType.DINION_BULLET_IP_4000_A, "DINION IP bullet 4000 HD", 167, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_5000_BULLET_A, "RTCAM 5000 bullet", 168, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_BULLET_IP_5000_AC, "DINION IP bullet 5000 HD", 169, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_BULLET_IP_5000_AC_A, "DINION IP bullet 5000 HD", 170, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_4000_HD, "FLEXIDOME IP indoor 4000 HD", 174, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_4000_DOME, "RTCAM 4000 dome", 175, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_4000_IR, "FLEXIDOME IP indoor 4000 IR", 176, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_4000_HD, "FLEXIDOME IP outdoor 4000 HD", 177, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_3000, "FLEXIDOME IP outdoor 3000", 178, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_4000_IR, "FLEXIDOME IP outdoor 4000 IR", 179, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_3000_A, "FLEXIDOME IP outdoor 3000", 180, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_5000_HD, "FLEXIDOME IP outdoor 5000 HD", 181, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_5000_IR_A, "FLEXIDOME IP outdoor 5000 IR", 182, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_5000_DOME, "RTCAM 5000 dome", 183, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_OUTDOOR_5000_MP, "FLEXIDOME IP outdoor 5000 MP", 184, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_5000_HD, "FLEXIDOME IP indoor 5000 HD", 185, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_3000, "FLEXIDOME IP indoor 3000", 186, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_5000_IR, "FLEXIDOME IP indoor 5000 IR", 187, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_3000_A, "FLEXIDOME IP indoor 3000", 188, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INTERIOR_5000_MP, "FLEXIDOME IP indoor 5000 MP", 189, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_2000, "FLEXIDOME IP micro 2000", 190, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_2000_HD, "FLEXIDOME IP micro 2000 HD", 191, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_5000_HD, "FLEXIDOME IP micro 5000 HD", 192, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_2000_A, "FLEXIDOME IP micro 2000", 193, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_5000_MP, "FLEXIDOME IP micro 5000 MP", 194, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_2000_B, "FLEXIDOME IP micro 2000", 195, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_CORNER_9000_MP, "FLEXIDOME IP corner 9000 MP", 196, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_DYNAMIC_7000_HD, "DINION IP dynamic 7000 HD", 44, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_DYNAMIC, "RTCAM 7000D", 45, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_STARLIGHT_7000_HD, "DINION IP starlight 7000 HD", 46, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_STATIC, "RTCAM 7000S", 50, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_7000_HD, "DINION IP 7000 HD", 51, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IMAGER_9000_HD, "DINION imager 9000 HD", 53, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_5000_HD, "DINION 5000 HD", 56, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_5000_MP, "DINION 5000 MP", 57, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.DINION_IP_4000_HD, "DINION 4000 HD", 58, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_7000_IP, "AUTODOME 7000 IP", 67, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_7000_HD, "AUTODOME IP 7000 HD", 68, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_STARLIGHT_7000_HD, "AUTODOME IP starlight 7000 HD", 69, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_DYNAMIC_7000_HD, "AUTODOME IP dynamic 7000 HD", 71, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_DYNAMIC_PTZ, "RTCAM 7000D PTZ", 72, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_STATIC_PTZ, "RTCAM 7000S PTZ", 73, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_4000_HD, "AUTODOME IP 4000 HD", 74, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000_HD, "AUTODOME IP 5000 HD", 75, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000_IR, "AUTODOME IP 5000 IR", 76, DTPlatform.CPP4, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP7000_RD, "FLEXIDOME IP dynamic 7000 RD", 92, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_DYNAMIC_7000_VR, "FLEXIDOME IP dynamic 7000 VR", 93, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_DYNAMIC_DOME, "RTCAM 7000D dome", 94, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_7000_VR, "FLEXIDOME IP 7000 VR", 95, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_7000_RD, "FLEXIDOME IP starlight 7000 RD", 96, DTPlatform.CPP4);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_7000_VR, "FLEXIDOME IP starlight 7000 VR", 97, DTPlatform.CPP4);

            // 0x87 CPP5
            AddDeviceTypeInfo(DeviceType.VIDEOJET_MULTI, "VIDEOJET multi 7000", 38, DTPlatform.CPP5);
            AddDeviceTypeInfo(DeviceType.VIDEOJET_MULTI_4000, "VIDEOJET multi 4000", 39, DTPlatform.CPP5);
            AddDeviceTypeInfo(DeviceType.VIP_X16_XF_E, "VIP X16 XF E", 85, DTPlatform.CPP5);

            // 0x0e7d0107 RTC 270
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180, "FLEXIDOME IP panoramic 7000 MP 180°", 107, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_DEWARP, "FLEXIDOME IP panoramic 7000 MP 180° DEWARP", 108, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360, "FLEXIDOME IP panoramic 7000 MP 360°", 109, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_DEWARP, "FLEXIDOME IP panoramic 7000 MP 360° DEWARP", 110, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_IC_180, "FLEXIDOME IP panoramic 7000 IC 180°", 111, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_IC_360, "FLEXIDOME IP panoramic 7000 IC 360°", 112, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180, "FLEXIDOME IP panoramic 6000 MP 180°", 113, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_DEWARP, "FLEXIDOME IP panoramic 6000 MP 180° DEWARP", 114, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360, "FLEXIDOME IP panoramic 6000 MP 360°", 115, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_DEWARP, "FLEXIDOME IP panoramic 6000 MP 360° DEWARP", 116, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_OUTDOOR, "FLEXIDOME IP panoramic 6000 MP outdoor 180°", 248, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_OUTDOOR_DEWARP, "FLEXIDOME IP panoramic 6000 MP outdoor 180° DEWARP", 249, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_OUTDOOR, "FLEXIDOME IP panoramic 6000 MP outdoor 360°", 250, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_OUTDOOR_DEWARP, "FLEXIDOME IP panoramic 6000 MP outdoor 360° DEWARP", 251, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_OUTDOOR, "FLEXIDOME IP panoramic 7000 MP outdoor 180°", 254, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_OUTDOOR_DEWARP, "FLEXIDOME IP panoramic 7000 MP outdoor 180° DEWARP", 255, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_OUTDOOR, "FLEXIDOME IP panoramic 7000 MP outdoor 360°", 252, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_OUTDOOR_DEWARP, "FLEXIDOME IP panoramic 7000 MP outdoor 360° DEWARP", 253, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_180, "FLEXIDOME IP panoramic 6000 IC 180°", 233, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_360, "FLEXIDOME IP panoramic 6000 IC 360°", 236, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_PANORAMIC, "RTCAM 7000 panoramic", 117, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.SNC_HMX70, "SNC-HMX70", 240, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.SNC_HMX72, "SNC-HMX72", 256, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_PANORAMIC_DEWARP, "RTCAM 7000 panoramic DEWARP", 118, DTPlatform.CPP6);

            // 0x0e7d0108 RTC 216
            AddDeviceTypeInfo(DeviceType.DINION_IP_STARLIGHT_8000_MP, "DINION IP starlight 8000 MP", 54, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.RTCAM_8000, "RTCAM 8000", 55, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.DINION_IP_ULTRA_8000_MP, "DINION IP ultra 8000 MP", 59, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.DINION_IP_ULTRA_8000_MP_A, "DINION IP ultra 8000 MP", 60, DTPlatform.CPP6);
            AddDeviceTypeInfo(DeviceType.AVIOTECH_IP_STARLIGHT_8000, "AVIOTEC IP starlight 8000", 61, DTPlatform.CPP6);
			AddDeviceTypeInfo(DeviceType.IXDALIN_FIREEYE, "Fire Eye", 237, DTPlatform.CPP6);

            // 0x0e7d0109 RTC 255 (VEPT)
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_DYNAMIC_FXINT_B, "RTCAM 7000D", 102, DTPlatform.CPP7);
            AddDeviceTypeInfo(DeviceType.DINION_IP_STARLIGHT_7000_HD_B, "DINION IP starlight 7000 HD", 47, DTPlatform.CPP7);
            AddDeviceTypeInfo(DeviceType.DINION_IP_STARLIGHT_6000_HD, "DINION IP starlight 6000 HD", 48, DTPlatform.CPP7);
            AddDeviceTypeInfo(DeviceType.RTCAM_7000_STATIC_FXINT_B, "RTCAM 7000B", 49, DTPlatform.CPP7);
            AddDeviceTypeInfo(DeviceType.DINION_IP_THERMAL_8000, "DINION IP thermal 8000", 62, DTPlatform.CPP7, DeviceFeature.Thermal);
            AddDeviceTypeInfo(DeviceType.DINION_IP_THERMAL_9000_RM, "DINION IP thermal 9000 RM", 271, DTPlatform.CPP7, DeviceFeature.Thermal);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_7000_VR_B, "FLEXIDOME IP starlight 7000 VR", 98, DTPlatform.CPP7);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_6000_VR, "FLEXIDOME IP starlight 6000 VR", 99, DTPlatform.CPP7);

            // 0x0e7d010b RTC 272
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_8000i, "FLEXIDOME IP starlight 8000i", 100, DTPlatform.CPP7_3);
            // The trailing string is the codename passed to the DeviceTypeInfo constructor. Three
            // type codes in this block share the same display name, so name-based lookups cannot
            // tell them apart; only the type code distinguishes them.
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_8000i_2, "FLEXIDOME IP starlight 8000i", 276, DTPlatform.CPP7_3, DeviceFeature.None, "Atlantis13");
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_8000i_3, "FLEXIDOME IP starlight 8000i", 101, DTPlatform.CPP7_3, DeviceFeature.None, "Atlantis13");
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_INDOOR_8000i, "FLEXIDOME IP indoor 8000i", 238, DTPlatform.CPP7_3, DeviceFeature.None, "Interius");

            // Features are a flags value combined with the bitwise or, as here with PTZ and
            // Thermal; entries that pass none default to DeviceFeature.None.
            AddDeviceTypeInfo(DeviceType.MIC_IP_fusion_9000i,"MIC IP fusion 9000i", 156, DTPlatform.CPP7_3, DeviceFeature.PTZ | DeviceFeature.Thermal);
            AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7000i, "MIC IP starlight 7000i", 157, DTPlatform.CPP7_3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.MIC_IP_ultra_7100i, "MIC IP ultra 7100i", 243, DTPlatform.CPP7_3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7100i, "MIC IP starlight 7100i", 244, DTPlatform.CPP7_3, DeviceFeature.PTZ);

            AddDeviceTypeInfo(DeviceType.DINION_IP_BULLET_5100i, "DINION IP bullet 5000 HD", 239, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.DINION_IP_4000i, "DINION IP 4000i IR", 171, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.DINION_IP_5000i, "DINION IP 5000i IR", 172, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.DINION_IP_STARLIGHT_6000i, "DINION IP starlight 6000i IR", 173, DTPlatform.CPP7_3);

            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_4000i, "FLEXIDOME IP 4000i", 197, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_4000i_IR, "FLEXIDOME IP 4000i IR", 198, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i, "FLEXIDOME IP 5000i", 199, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i_IR, "FLEXIDOME IP 5000i IR", 200, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i_IR_5MP, "FLEXIDOME IP 5000i IR - 5MP", 270, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_5000i, "FLEXIDOME IP starlight 5000i", 272, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_STARLIGHT_5000i_IR, "FLEXIDOME IP starlight 5000i IR", 273, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_MICRO_3000i, "FLEXIDOME IP micro 3000i", 259, DTPlatform.CPP7_3, DeviceFeature.None, "Chopper");
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_TURRET_3000i_IR, "FLEXIDOME IP turret 3000i IR", 266, DTPlatform.CPP7_3, DeviceFeature.None, "Chopper");
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_3000i, "FLEXIDOME IP 3000i", 267, DTPlatform.CPP7_3, DeviceFeature.None, "Chopper");
            AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_3000i_IR, "FLEXIDOME IP 3000i IR", 269, DTPlatform.CPP7_3, DeviceFeature.None, "Altair 3000");
            AddDeviceTypeInfo(DeviceType.DINION_IP_3000i,  "DINION IP 3000i",  268, DTPlatform.CPP7_3, DeviceFeature.None, "Chopper");

            AddDeviceTypeInfo(DeviceType.SNC_EMX30, "SNC-EMX30", 260, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.SNC_EMX30R, "SNC-EMX30R", 261, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.SNC_EMX32R, "SNC-EMX32R", 262, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.SNC_EMX50, "SNC-EMX50", 263, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.SNC_EMX50R, "SNC-EMX50R", 264, DTPlatform.CPP7_3);
            AddDeviceTypeInfo(DeviceType.SNC_EMX52R, "SNC-EMX52R", 265, DTPlatform.CPP7_3);

            // Codenames like this one are stored on the info object through the constructor;
            // neither GetType nor GetTypeFromGUIString looks at them, since both match only the
            // name, and GetType also the UI alias.
            AddDeviceTypeInfo(DeviceType.VIDEOJET_ENCODER_5000, "VIDEOJET encoder 5000", 246, DTPlatform.CPP7_3, DeviceFeature.None, "Bumblebee");

            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_7000i, "AUTODOME IP starlight 7000i", 70, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat2");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_7000i_E, "AUTODOME IP starlight 7000i", 245, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat3");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_4000i, "AUTODOME IP 4000i", 77, DTPlatform.CPP7_3, DeviceFeature.PTZ);
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000i, "AUTODOME IP 5000i", 78, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i, "AUTODOME IP starlight 5000i", 257, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_2MP, "AUTODOME IP starlight 5000i - 2MP", 277, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i, "AUTODOME IP starlight 5100i", 274, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_4MP, "AUTODOME IP starlight 5100i - 4MP", 278, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000i_IR, "AUTODOME IP 5000i IR", 79, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_IR, "AUTODOME IP starlight 5000i IR", 258, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_IR_2MP, "AUTODOME IP starlight 5000i IR - 2MP", 279, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_IR, "AUTODOME IP starlight 5100i IR", 275, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
            AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_IR_4MP, "AUTODOME IP starlight 5100i IR - 4MP", 280, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");

            // CPP_ENC
            AddDeviceTypeInfo(DeviceType.VJT_X20XF_E, "VJT-X20XF-E", 36, DTPlatform.CPP_ENC); // For VJ-X20IRRB-0 integrated encoder. DES-46
            AddDeviceTypeInfo(DeviceType.VJT_X40XF_E, "VJT-X40XF-E", 37, DTPlatform.CPP_ENC); // For VJ-X40IRRB-0 integrated encoder. DES-46
            AddDeviceTypeInfo(DeviceType.VIDEOJET_Connect7000, "VIDEOJET connect 7000", 204, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
            AddDeviceTypeInfo(DeviceType.VJT_XTC, "VJT XTC XF", 80, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
            AddDeviceTypeInfo(DeviceType.VIP_XTC_USB, "VIP XTC XF USB", 81, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);

            // DIVAR IP
            AddDeviceTypeInfo(DeviceType.DIP_BVMS_Virtual_Device, "DIVAR IP BVMS", "DIVAR IP 3000/7000", 218, DTPlatform.Bvms);
            AddDeviceTypeInfo(DeviceType.DIP_BVMS_3000_Virtual_Device, "DIVAR IP 3000", 227, DTPlatform.Bvms);
            AddDeviceTypeInfo(DeviceType.DIP_BVMS_7000_Virtual_Device, "DIVAR IP 7000", 231, DTPlatform.Bvms);
            AddDeviceTypeInfo(DeviceType.DIP_BVMS_7000_R2_Virtual_Device, "DIVAR IP 7000 R2", 232, DTPlatform.Bvms);

            // Here too the first string is the name stored on the info object and the second is
            // only an alias in the name index; GetTypeFromGUIString, which compares against Name,
            // matches the first string but not the alias.
            AddDeviceTypeInfo(DeviceType.DiBos, "DiBos8", "DiBos", 216, DTPlatform.DiBos);
            AddDeviceTypeInfo(DeviceType.BRS, "BRS", 217, DTPlatform.DiBos);

            AddDeviceTypeInfo(DeviceType.DVR_AN_3000, "DVR-3000", "DIVAR AN 3000", 208, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_AN_5000, "DVR-5000", "DIVAR AN 5000", 209, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_HDD_3000, "DDH3000", "DIVAR hybrid 3000", 210, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_HDD_5000, "DRH5000", "DIVAR hybrid 5000", 211, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_CDN_2004, "DDN2000", "DIVAR network 2000", 212, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_CDN_3004, "DDN3000", "DIVAR network 3000", 213, DTPlatform.DivarAN3k5k);
            AddDeviceTypeInfo(DeviceType.DVR_CDN_5004, "DRN5000", "DIVAR network 5000", 214, DTPlatform.DivarAN3k5k);

            // DIVAR digital video recorders (Analog)
            AddDeviceTypeInfo(DeviceType.DVR_HDD, "Divar 400", "DVR-400 Series", 205, DTPlatform.DivarAnalog);
            AddDeviceTypeInfo(DeviceType.DVR_CDN, "Divar 600", "DVR-600 Series", 206, DTPlatform.DivarAnalog);
            AddDeviceTypeInfo(DeviceType.DVR_700, "Divar 700", 207, DTPlatform.DivarAnalog);
            AddDeviceTypeInfo(DeviceType.DivarXF, "Divar XF", 215, DTPlatform.DivarAnalog);

            // 0x85 VIDEOJET decoder
			AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER7000     , "VIDEOJET decoder 7000", 202, DTPlatform.DEC);
            AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER8000	  , "VIDEOJET decoder 8000", 203, DTPlatform.DEC);
            // The UI alias here equals the display name of the earlier 7000 decoder entry, so, if
            // both land in the name index, that string now maps to this type code rather than the
            // earlier one, because the later write to the indexer wins.
            AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER7513     , "VIDEOJET decoder 7513", "VIDEOJET decoder 7000", 241, DTPlatform.DEC);
            AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER7523     , "VIDEOJET decoder 7523", "VIDEOJET decoder 7523", 242, DTPlatform.DEC);
            AddDeviceTypeInfo(DeviceType.VIDEOJET_DECODER7533     , "VIDEOJET decoder 7533", "VIDEOJET decoder 7533", 247, DTPlatform.DEC);
            
            AddDeviceTypeInfo(DeviceType.BARCO_RCPAGENT, "BarcoRCPAgent", "Barco RCP Agent", 224, DTPlatform.DEC);
            AddDeviceTypeInfo(DeviceType.VIDOS_MONITOR, "VIDOS Monitor", "Monitor Wall", 234, DTPlatform.DEC);
            AddDeviceTypeInfo(DeviceType.VIP_XD_HD, "VIP XD HD", 235, DTPlatform.DEC);

            // ONVIF
            AddDeviceTypeInfo(DeviceType.ONVIF, "ONVIF", 219, DTPlatform.Onvif);

            // Other
            AddDeviceTypeInfo(DeviceType.VRM, "Storage Manager", "VRM", 221, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DVA_7000_IP, "1200 Series IP Video Storage System", 222, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DVA_7200_IP, "1400 Series IP Video Storage Array", 223, DTPlatform.VRM);

            AddDeviceTypeInfo(DeviceType.DIVAR_IP2000, "DIVAR IP 2000", 225, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DIVAR_IP2000_R2, "DIVAR IP 2000 R2", "DIVAR IP 5000",  226, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DIVAR_IP6000, "DIVAR IP 6000", 228, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DIVAR_IP6000_R2, "DIVAR IP 6000 R2", 229, DTPlatform.VRM);
            AddDeviceTypeInfo(DeviceType.DIP6000_R2_PSS, "DIVAR IP 6000 R2 PSS", 230, DTPlatform.VRM);

            //---------- streaming gateway----------------
            AddDeviceTypeInfo(DeviceType.VRM_PROXY, "VRM Proxy", "Video Streaming Gateway", 220, DTPlatform.VRM_Proxy);

            #endregion

            #region Init device types and product variant ids from Device Management SDK catalog 
            // DEV-67

            IdJsonReader _IdJsonReader = new IdJsonReader();

            // Second phase: entries from the catalog. When Open reports failure the whole phase is
            // skipped, and only the hard-coded list and later run-time registrations are
            // available.
            if (_IdJsonReader.Open())
            {
                // Each catalog pair carries one DeviceTypeInfo and the item it was read from; the
                // same info object is registered once per variant id, so several type codes can
                // map to the same DeviceTypeInfo instance.
                foreach (KeyValuePair<DeviceTypeInfo, IdJsonReaderItem> _kvp in _IdJsonReader.CreateDeviceTypeInfo())
                {
                    // Each variant id listed for the item yields its own type code, all sharing
                    // the item's product id; an empty variant list registers nothing for that
                    // product.
                    foreach (uint _variantID in _kvp.Value.VariantId)
                    {
                        // The code comes from ComposeDeviceType, the same packing GetDeviceType
                        // uses for its first lookup, so a device reporting this product and
                        // variant id finds the entry directly. Example: product 0x12 with variant
                        // 0x34 gives 0x06000000 | 0x1200 | 0x34 = 0x06001234.
                        DeviceType _variantDT = ComposeDeviceType(_kvp.Value.ProductId, _variantID);
                        // Goes through the catalog overload, which adds only when the code is
                        // absent; a code already taken by the hard-coded list keeps the hard-coded
                        // info, and this catalog entry is dropped without any message.
                        AddDeviceTypeInfo(_variantDT, _kvp);
                    }
                }

                // Clear runs only on the success path, after all items have been consumed by the
                // loops above.
                _IdJsonReader.Clear();
            }

            #endregion

            // Resolve rcppHwId and hwId

            foreach (KeyValuePair<DeviceType, DeviceTypeInfo> _kvp in m_deviceTypeInfo)
            {
                // Third phase: build the hardware-id tables from the registry. Only the new RCPP
                // scheme and the RcppVrm scheme take part; every other scheme is left to the
                // arithmetic fallback in GetDeviceType. The loop writes only to
                // m_deviceTypeByHidPidVid and its inner tables, never to the dictionary being
                // enumerated, so the enumeration stays valid.
                if (_kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme || _kvp.Value.TypeScheme == TypeSchemeEn.RcppVrm)
                {
                    // The outer key is the entry's RcppHwId, the same byte GetRcppHwId extracts
                    // from a reported hardware version.
                    byte _hwId    = _kvp.Value.RcppHwId;
                    UInt32 _hwSub = _kvp.Value.HwSubID;

                    // HwSubID serves as the variant key for RcppVrm entries; for new-scheme
                    // entries the local copy is replaced with 0 just below.
                    if (_kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
					{
                        // New-scheme entries are filed under variant key 0, not under their
                        // HwSubID. Because an existing key is never overwritten further down, only
                        // the first new-scheme entry seen for a hardware id takes key 0, and a
                        // hand-written table that already defines key 0 keeps its own mapping.
                        _hwSub = 0;
                    }

					// The hand-written tables are seeded only the first time a hardware id is met
					// in this loop and only for ids that have a case below; a table is therefore
					// installed only if at least one registered type of a qualifying scheme
					// carries that hardware id. Ids without a case get a one-entry table further
					// down.
					if (!m_deviceTypeByHidPidVid.ContainsKey(_hwId))
					{
                        // Hardware ids are matched as decimal case labels; where a trailing
                        // comment gives a hexadecimal form it is the same number, for example 113
                        // is 0x71 and 114 is 0x72.
                        switch (_hwId)
                        {
                        // Each case supplies a complete variant table for one hardware id. Keys
                        // are variant ids as the device reports them; GetDeviceType first tries a
                        // composed product and variant key and then the bare variant id against
                        // these tables. Several keys may map to one type code, so one product can
                        // answer for several reported variants.
                        case 3:
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0, DeviceType.VIP_XD_4CIF},               // VIP XD
                                { 10, DeviceType.BARCO_RCPAGENT}});         // Barco RCPAgent
                            break;

                        case 113: // 0x71 VIPX2 /ENCoders
                            // Key 0 appears next to 0x03 and 0x04 for the same type, so a device
                            // reporting variant 0 also resolves. Keys with bits in 0x0F000000 set
                            // are matched exactly as written; that nibble only affects the result
                            // when nothing matches, because GetDeviceType then moves it into the
                            // top nibble of the generated code.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0, DeviceType.DINION_IP_STARLIGHT_8000_MP},                                   // Old type
                                { 0x03, DeviceType.DINION_IP_STARLIGHT_8000_MP},                                // DINION IP starlight 8000 MP
													{ 0x04, DeviceType.DINION_IP_STARLIGHT_8000_MP},            // DINION IP starlight 8000 MP (No 10Bit)
                                { 0x01000000, DeviceType.RTCAM_8000},                                           // RTCAM 8000
                                                    { 0x01000003, DeviceType.RTCAM_8000},                       // RTCAM 8000 (No 10Bit)
                                                    { 0x01000004, DeviceType.RTCAM_8000},   });                 // RTCAM 8000 (No 10Bit, No WDR)
                            break;

                        case 114: // 0x72 VIPX1 /ENCoders
                            // Example: hardware version 0xF0007200 gives id 0x72, which is 114, so
                            // a device reporting variant 0x0D resolves through this table to the
                            // same type as variant 0x01, even though the reported value differs.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x01, DeviceType.MIC_IP_STARLIGHT_7000_HD},                                   // MIC IP starlight 7000 HD
                                { 0x05, DeviceType.MIC_IP_STARLIGHT_7000_HD},
                                { 0x0D, DeviceType.MIC_IP_STARLIGHT_7000_HD},
                                { 0x0F, DeviceType.MIC_IP_STARLIGHT_7000_HD},
                                { 0x02, DeviceType.MIC_IP_STARLIGHT_7000_XT},                                   // MIC IP starlight 7000 XT
                                { 0x04, DeviceType.MIC_IP_DYNAMIC_7000_XT},                                     // MIC IP dynamic 7000 XT
                                { 0x06, DeviceType.MIC_IP_STARLIGHT_7000_XT},                                   // MIC IP starlight 7000 XT
                                { 0x08, DeviceType.MIC_IP_DYNAMIC_7000_XT},                                     // MIC IP dynamic 7000 XT
                                { 0x03, DeviceType.MIC_IP_DYNAMIC_7000_HD},                                     // MIC IP dynamic 7000 HD
                                { 0x07, DeviceType.MIC_IP_DYNAMIC_7000_HD},
                                { 0x11, DeviceType.MIC_IP_DYNAMIC_7000_HD},
                                { 0x0B, DeviceType.MIC_IP_DYNAMIC_7000_HD},
                                { 0x01000001, DeviceType.RTCAM_7000_IP_SENSOR_SVC},                             // RTCAM 7000S special PTZ
                                { 0x01000005, DeviceType.RTCAM_7000_IP_SENSOR_SVC},
                                { 0x01000009, DeviceType.RTCAM_7000_IP_SENSOR_SVC},
                                { 0x01000003, DeviceType.RTCAM_7000_IP_SENSOR_SVC_XT},                          // RTCAM 7000D special PTZ
                                { 0x01000007, DeviceType.RTCAM_7000_IP_SENSOR_SVC_XT},
                                { 0x0100000B, DeviceType.RTCAM_7000_IP_SENSOR_SVC_XT}});
                            break;

                        case 115: // 0x73 TINYON
                            // Key 0 is listed explicitly here, so any new-scheme entry for this
                            // hardware id that the loop below would file under key 0 is skipped,
                            // and the hand-written mapping for 0 stays in effect.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x01, DeviceType.EXTEGRA_IP_STARLIGHT_9000_FX},                               // EXTEGRA IP starlight 9000 FX
                                { 0x03, DeviceType.EXTEGRA_IP_STARLIGHT_9000_FX},                               // EXTEGRA IP starlight 9000 FX
                                { 0x00, DeviceType.EXTEGRA_IP_DYNAMIC_9000_FX},                                 // EXTEGRA IP dynamic 9000 FX
                                { 0x02, DeviceType.EXTEGRA_IP_DYNAMIC_9000_FX}});                               // EXTEGRA IP dynamic 9000 FX
                            break;

                        case 77: // 0x4D AUTODOME IP3000
                            // Fifteen variant keys here cover four type codes; variants 0x00 to
                            // 0x0F not listed, such as 0x02, get no table hit and fall back to the
                            // generated code in GetDeviceType unless a later entry adds them.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x00, DeviceType.AUTODOME_IP_7000_HD},                                            // AUTODOME IP 7000HD
                                { 0x01, DeviceType.AUTODOME_IP_7000_HD},
                                { 0x05, DeviceType.AUTODOME_IP_7000_HD},
                                { 0x0A, DeviceType.AUTODOME_IP_7000_HD},
                                { 0x0B, DeviceType.AUTODOME_IP_7000_HD},
                                { 0x06, DeviceType.AUTODOME_IP_STARLIGHT_7000_HD},                                  // AUTODOME IP starlight 7000HD
                                { 0x07, DeviceType.AUTODOME_IP_STARLIGHT_7000_HD},
                                { 0x0C, DeviceType.AUTODOME_IP_STARLIGHT_7000_HD},
                                { 0x0D, DeviceType.AUTODOME_IP_STARLIGHT_7000_HD},
                                { 0x0F, DeviceType.AUTODOME_IP_STARLIGHT_7000_HD},
                                { 0x08, DeviceType.AUTODOME_IP_DYNAMIC_7000_HD},                                    // AUTODOME IP dynamic 7000HD
                                { 0x09, DeviceType.AUTODOME_IP_DYNAMIC_7000_HD},
                                { 0x01000000, DeviceType.RTCAM_7000_DYNAMIC_PTZ},                                   // RTCAM 7000D PTZ
                                { 0x01000009, DeviceType.RTCAM_7000_DYNAMIC_PTZ},
                                { 0x01000007, DeviceType.RTCAM_7000_STATIC_PTZ}});                                  // RTCAM 7000S PTZ
                            break;

                        case 101: // RTC 5000
                            // Hardware ids 101 and 102 each get a small table in which one low
                            // variant and one or two 0x01000000-range variants map to two
                            // different type codes; unlisted variants fall back to the generated
                            // code.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x03, DeviceType.FLEXIDOME_IP_OUTDOOR_5000_IR_A},                             // FLEXIDOME IP outdoor 5000 IR
                                { 0x01000003, DeviceType.RTCAM_5000_DOME},                                      // RTCAM 5000 dome
                                { 0x01000026, DeviceType.RTCAM_5000_DOME}});                                    // RTCAM 5000 dome
                            break;

                        case 102: // RTC 5000
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x04, DeviceType.DINION_BULLET_IP_5000},                                      // DINION IP bullet 5000 HD
                                { 0x01000004, DeviceType.RTCAM_5000_BULLET}});                                  // RTCAM 5000 bullet
                            break;

                        case 89: // RTC 4000
                            // Hardware ids 89, 90, 86 and 79 follow the same pattern: low variant
                            // values map to one type code and 0x01000000-range values to a second
                            // one, and for unmatched variants the high nibble also separates the
                            // generated fallback codes.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x15, DeviceType.FLEXIDOME_IP_DYNAMIC_7000_VR },                              // FLEXIDOME IP dynamic 7000VR
                                { 0x16, DeviceType.FLEXIDOME_IP_DYNAMIC_7000_VR },
                                { 0x35, DeviceType.FLEXIDOME_IP_DYNAMIC_7000_VR },
                                { 0x01000016, DeviceType.RTCAM_7000_DYNAMIC_DOME },                             // RTCAM 7000D dome
                                { 0x01000035, DeviceType.RTCAM_7000_DYNAMIC_DOME }});
                            break;

                        case 90: // RTC 4000
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x18, DeviceType.FLEXIDOME_IP_STARLIGHT_7000_VR },                            // FLEXIDOME IP starlight 7000 VR
                                { 0x01000018, DeviceType.RTCAM_7000_DOME },                                     // RTCAM 7000S dome
                                { 0x01000027, DeviceType.RTCAM_7000_DOME },
                                { 0x01000037, DeviceType.RTCAM_7000_DOME },
                                { 0x0100003D, DeviceType.RTCAM_7000_DOME }});
                            break;

                        case 86: // RTC 4000
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x10, DeviceType.DINION_IP_STARLIGHT_7000_HD },                               // DINION IP starlight 7000 HD
                                { 0x20, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x21, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x22, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x23, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x38, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x39, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x0F, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x1E, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x1F, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x2C, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x2D, DeviceType.DINION_IP_STARLIGHT_7000_HD },
                                { 0x0100001F, DeviceType.RTCAM_7000_STATIC },                                   // RTCAM 7000S
                                { 0x01000023, DeviceType.RTCAM_7000_STATIC },
                                { 0x01000039, DeviceType.RTCAM_7000_STATIC },
                                { 0x0100002D, DeviceType.RTCAM_7000_STATIC }});
                            break;

                        case 79: // RTC 4000
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x06, DeviceType.DINION_IP_DYNAMIC_7000_HD},                                  // DINION IP dynamic 7000 HD
                                { 0x07, DeviceType.DINION_IP_DYNAMIC_7000_HD},
                                { 0x08, DeviceType.DINION_IP_DYNAMIC_7000_HD},
                                { 0x1D, DeviceType.DINION_IP_DYNAMIC_7000_HD},
                                { 0x2B, DeviceType.DINION_IP_DYNAMIC_7000_HD},
                                { 0x0100001D, DeviceType.RTCAM_7000_DYNAMIC},                                   // RTCAM 7000D
                                { 0x0100002B, DeviceType.RTCAM_7000_DYNAMIC}});
                            break;

                        case 131: // 0x83
                            // Hardware ids 131 and 132 each map a pair of neighbouring variants to
                            // a single type code.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>(){
                                { 0x00000008, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_180 },                  // FLEXIDOME IP panoramic 6000 IC 180°
                                { 0x00000009, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_180 }});
                            break;

                        case 132: // 0x84
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>(){
                                { 0x0000000A, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_360 },                  // FLEXIDOME IP panoramic 6000 IC 360°
                                { 0x0000000B, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_IC_360 }});
                            break;

                        case 133: // 85H Atlantis/Pollux
                            // Variants 0x3E8 and 0x3E9 (1000 and 1001) sit next to small values in
                            // the same table; every key is matched as a whole 64-bit value, so
                            // there is no range logic, only exact hits.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x00000000, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180 },                  // FLEXIDOME IP panoramic 7000 MP 180°
                                { 0x00000004, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180 },
                                { 0x00000001, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_DEWARP },           // FLEXIDOME IP panoramic 7000 MP 180° DEWARP
                                { 0x00000005, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_DEWARP },
                                { 0x000003E8, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180 },                  // Gemini 180
                                { 0x000003E9, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_DEWARP },           // Gemini 180 DEWARP
                                { 0x00000010, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_OUTDOOR },          // Gemini MP outdoor 180°
                                { 0x00000011, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_180_OUTDOOR_DEWARP },   // Gemini MP outdoor 180° DEWARP
                                { 0x00000012, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_OUTDOOR },          // Gemini MP outdoor 180°
                                { 0x00000013, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_180_OUTDOOR_DEWARP } // Gemini MP outdoor 180° DEWARP
                            });
                            break;

                        case 134: // 0x86
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x00000002, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360 },                  // FLEXIDOME IP panoramic 7000 MP 360°
                                { 0x00000006, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360 },
                                { 0x00000003, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_DEWARP },           // FLEXIDOME IP panoramic 7000 MP 360° DEWARP
                                { 0x00000007, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_DEWARP },
                                { 0x000003EA, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360 },                  // Gemini 360
                                { 0x000003EB, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_DEWARP },           // Gemini 360 DEWARP
                                { 0x00000014, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_OUTDOOR },          // Gemini MP outdoor 360°
                                { 0x00000015, DeviceType.FLEXIDOME_IP_PANORAMIC_6000_MP_360_OUTDOOR_DEWARP },   // Gemini MP outdoor 360° DEWARP
                                { 0x00000016, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_OUTDOOR },
                                { 0x00000017, DeviceType.FLEXIDOME_IP_PANORAMIC_7000_MP_360_OUTDOOR_DEWARP },
                                { 0x01000006, DeviceType.RTCAM_7000_PANORAMIC },                                // RTCAM 7000 panoramic
                                { 0x01000007, DeviceType.RTCAM_7000_PANORAMIC_DEWARP },                         // RTCAM 7000 panoramic DEWARP
                                { 0x03000002, DeviceType.SNC_HMX70 },                                           // SNC-HMX70
                                { 0x03000003, DeviceType.SNC_HMX70 },
                                { 0x03000006, DeviceType.SNC_HMX70 },
                                { 0x03000014, DeviceType.SNC_HMX72 },                                           // SNC-HMX72
                                { 0x03000015, DeviceType.SNC_HMX72 }});
                            break;

                        case 151: // 0x97 Delta
                            // Key 0 maps to the thermal 9000 type while the keys 50 to 67 listed
                            // here map to the 8000 type; a device under this hardware id reporting
                            // an unlisted variant gets no hit and receives the generated code.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>(){
                                { 50, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 51, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 52, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 53, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 60, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 61, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 62, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 64, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 65, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 66, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 67, DeviceType.DINION_IP_THERMAL_8000},                               // DINION IP Thermal 8000 MP
                                { 0x00000000, DeviceType.DINION_IP_THERMAL_9000_RM}});                  // DINION IP Thermal 9000
                            break;

                        case 251:
                            // Keys 0 and 3 are fixed here; a further registered entry for this
                            // hardware id is added under its own sub id when it is RcppVrm, and
                            // under 0 when it is new-scheme, which is already taken.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x00, DeviceType.VRM_PROXY},
                                { 0x03, DeviceType.VRM_PROXY}});
                            break;

                        case 252:
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x00, DeviceType.VRM}});
                            break;

                        case 121: // 0x79 Svilen 
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType> { 
                                { 0x07, DeviceType.FLEXIDOME_IP_INTERIOR_4000_HD}, 
                                { 0x18, DeviceType.FLEXIDOME_IP_INTERIOR_4000_HD}, 
                                { 0x10, DeviceType.FLEXIDOME_IP_INTERIOR_4000_HD}, 
                                { 0x1D, DeviceType.FLEXIDOME_IP_INTERIOR_4000_HD}, 
                                { 0x01000010, DeviceType.RTCAM_4000_DOME}});
                            break;

                        case 129: // systems/clouds
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x00, DeviceType.DINION_BULLET_IP_4000_A},                            // DINION IP bullet 4000 HD
                                { 0x02, DeviceType.DINION_BULLET_IP_4000_A},                            // DINION IP bullet 4000 HD
                                { 0x01, DeviceType.DINION_BULLET_IP_5000_AC},                           // DINION IP bullet 5000 HD
                                { 0x01000001, DeviceType.RTCAM_5000_BULLET_A},                          // RTCAM 5000 bullet
                                { 0x03E9, DeviceType.DINION_BULLET_IP_5000_AC_A}});                     // DINION IP bullet 5000 HD
                            break;

                        case 173: // 0xAD
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType> { 
                                { 0x05, DeviceType.DINION_IP_BULLET_5100i } });
                            break;

                        case 85: // RTC 4000
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType> { 
                                { 0x00, DeviceType.VIP_X16_XF_E }, 
                                { 0x01, DeviceType.VIDEOJET_MULTI_4000} });
                            break;

                        case 144: // 0x90
                            // Decoder variants 0 to 3 map to four type codes that the hard-coded
                            // list registered earlier, so GetDeviceType finds these codes with
                            // registry entries already in place.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType> { 
                                { 0x00, DeviceType.VIDEOJET_DECODER8000},                               // VIDEOJET decoder 8000
                                { 0x01, DeviceType.VIDEOJET_DECODER7513},                               // VIDEOJET decoder 7513
                                { 0x02, DeviceType.VIDEOJET_DECODER7523},                               // VIDEOJET decoder 7523
                                { 0x03, DeviceType.VIDEOJET_DECODER7533}});                             // VIDEOJET decoder 7533
                            break;

                        case 145: // 0x91
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x01, DeviceType.DINION_IP_STARLIGHT_6000_HD},                        // DINION IP starlight 6000 HD
                                { 0x03, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x07, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x09, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x0B, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x0C, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x0D, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x12, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x13, DeviceType.DINION_IP_STARLIGHT_6000_HD},
                                { 0x01000000, DeviceType.RTCAM_7000_STATIC_FXINT_B},                    // RTCAM 7000B
                                { 0x01000002, DeviceType.RTCAM_7000_STATIC_FXINT_B},
                                { 0x0100000A, DeviceType.RTCAM_7000_STATIC_FXINT_B},
                                { 0x0100000C, DeviceType.RTCAM_7000_STATIC_FXINT_B}});
                            break;

                        case 148: // 0x94 Lynx's
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x05, DeviceType.FLEXIDOME_IP_STARLIGHT_6000_VR },                    // FLEXIDOME IP starlight 6000 VR
                                { 0x07, DeviceType.FLEXIDOME_IP_STARLIGHT_6000_VR },
                                { 0x11, DeviceType.FLEXIDOME_IP_STARLIGHT_6000_VR },
                                { 0x0F, DeviceType.FLEXIDOME_IP_STARLIGHT_6000_VR },
                                { 0x01000004, DeviceType.RTCAM_7000_DYNAMIC_FXINT_B},                   // RTCAM 7000D
                                { 0x01000006, DeviceType.RTCAM_7000_DYNAMIC_FXINT_B},
                                { 0x0100000E, DeviceType.RTCAM_7000_DYNAMIC_FXINT_B},
                                { 0x01000010, DeviceType.RTCAM_7000_DYNAMIC_FXINT_B}});
                            break;

                        case 149: // 0x95 Gauss
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x0200000B, DeviceType.IXDALIN_FIREEYE}});              // Fire Eye
                            break;

                        case 150: // 0x96 Omega
                            // The one composed key in this table is ComposeLookupKey(60, 60),
                            // which is (60 << 16) | 60 = 0x003C003C. GetDeviceType tries exactly
                            // that form first, so a device reporting product id 60 and variant id
                            // 60 matches it, while a bare variant of 60 (0x3C) matches the
                            // separate 0x3C entry, which maps to a different type.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x28, DeviceType.FLEXIDOME_IP_3000i_IR},              // FLEXIDOME IP 3000i IR
                                { 0x29, DeviceType.FLEXIDOME_IP_3000i_IR},
                                { 0x2A, DeviceType.FLEXIDOME_IP_3000i_IR},
                                { 0x2B, DeviceType.FLEXIDOME_IP_3000i_IR},
                                { ComposeLookupKey(60, 60), DeviceType.FLEXIDOME_IP_3000i_IR},
                                { 0x04, DeviceType.FLEXIDOME_IP_4000i},                 // FLEXIDOME IP 4000i
                                { 0x05, DeviceType.FLEXIDOME_IP_4000i_IR},              // FLEXIDOME IP 4000i IR
                                { 0x06, DeviceType.FLEXIDOME_IP_4000i},
                                { 0x07, DeviceType.FLEXIDOME_IP_4000i_IR},
                                { 0x0E, DeviceType.FLEXIDOME_IP_STARLIGHT_5000i},       // FLEXIDOME IP starlight 5000i
                                { 0x0F, DeviceType.FLEXIDOME_IP_STARLIGHT_5000i_IR},    // FLEXIDOME IP starlight 5000i IR
                                { 0x10, DeviceType.FLEXIDOME_IP_STARLIGHT_5000i},
                                { 0x11, DeviceType.FLEXIDOME_IP_STARLIGHT_5000i_IR},
                                { 0x12, DeviceType.FLEXIDOME_IP_5000i},                 // FLEXIDOME IP 5000i
                                { 0x14, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x15, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x16, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x17, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x18, DeviceType.FLEXIDOME_IP_4000i},
                                { 0x19, DeviceType.FLEXIDOME_IP_4000i_IR},
                                { 0x1B, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x1C, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x1D, DeviceType.FLEXIDOME_IP_5000i},
                                { 0x1E, DeviceType.FLEXIDOME_IP_5000i_IR},              // FLEXIDOME IP 5000i IR
                                { 0x1F, DeviceType.FLEXIDOME_IP_4000i},
                                { 0x22, DeviceType.FLEXIDOME_IP_4000i},
                                { 0x23, DeviceType.FLEXIDOME_IP_4000i_IR},
                                { 0x24, DeviceType.FLEXIDOME_IP_4000i},
                                { 0x25, DeviceType.FLEXIDOME_IP_4000i_IR},
                                { 0x3C, DeviceType.FLEXIDOME_IP_5000i_IR},
                                { 0x32, DeviceType.FLEXIDOME_IP_5000i_IR_5MP},          // FLEXIDOME IP 5000i IR - 5MP
                                { 0x33, DeviceType.FLEXIDOME_IP_5000i_IR_5MP},
                                { 0x03000004, DeviceType.SNC_EMX30},                    // SNC-EMX30
                                { 0x03000005, DeviceType.SNC_EMX30R},                   // SNC-EMX30R
                                { 0x03000007, DeviceType.SNC_EMX32R},                   // SNC-EMX32R
                                { 0x0300001B, DeviceType.SNC_EMX50},                    // SNC-EMX50
                                { 0x0300001C, DeviceType.SNC_EMX50R},                   // SNC-EMX50R
                                { 0x0300001E, DeviceType.SNC_EMX52R}});                 // SNC-EMX52R
                            break;

                        case 154: // 0x9A RTCAM ADAS
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x02, DeviceType.AUTODOME_IP_5000i},                  // AUTODOME IP 5000i
                                { 0x03, DeviceType.AUTODOME_IP_5000i},                  // AUTODOME IP 5000i
                                { 0x05, DeviceType.AUTODOME_IP_starlight_5000i},        // AUTODOME IP starlight 5000i
                                { 0x06, DeviceType.AUTODOME_IP_starlight_5000i}});      // AUTODOME IP starlight 5000i
                            break;

                        case 183: // 0xB7 2MP cameras
                            // Hardware ids 183 to 186 each cover one camera group with one or two
                            // variants; a variant outside those keys falls back to the generated
                            // code.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x1E, DeviceType.AUTODOME_IP_starlight_5000i_2MP},        //  AUTODOME IP starlight 5000i - 2MP
                                { 0x1F, DeviceType.AUTODOME_IP_starlight_5000i_2MP}});
                            break;

                        case 184: // 0xB8 2MP IR cameras
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x20, DeviceType.AUTODOME_IP_starlight_5000i_IR_2MP}});   //  AUTODOME IP starlight 5000i IR - 2MP
                            break;

                        case 185: // 0xB9 4MP cameras
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x28, DeviceType.AUTODOME_IP_starlight_5100i_4MP },       // AUTODOME IP starlight 5100i - 4MP
                                { 0x29, DeviceType.AUTODOME_IP_starlight_5100i_4MP }});
                            break;

                        case 186: // 0xBA 4MP IR cameras
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x2A, DeviceType.AUTODOME_IP_starlight_5100i_IR_4MP }});  // AUTODOME IP starlight 5100i IR - 4MP
                            break;

                        case 155: // 0x9B
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x04, DeviceType.AUTODOME_IP_5000i_IR},               // AUTODOME IP 5000i IR
                                { 0x07, DeviceType.AUTODOME_IP_starlight_5000i_IR}});   // AUTODOME IP starlight 5000i IR
                            break;

                        case 93: // 0x5D
                            // Hardware ids 93, 94, 98, 99, 139 and 141 reuse the same few variant
                            // values, such as 0x3F2 and 0x3F5, for different types; this is
                            // unambiguous because each table belongs to a separate hardware id.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x000003F1, DeviceType.FLEXIDOME_IP_MICRO_2000_A},    // FLEXIDOME IP micro 2000
                                { 0x000003F2, DeviceType.FLEXIDOME_IP_MICRO_2000_A}});
                            break;
                        
                        case 94: // 0x5E
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003F2, DeviceType.FLEXIDOME_IP_MICRO_2000_B }});
                            break;

                        case 98: // 0x62
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x000003F4, DeviceType.FLEXIDOME_IP_INTERIOR_3000 },  // FLEXIDOME IP indoor 3000
                                { 0x000003F5, DeviceType.FLEXIDOME_IP_INTERIOR_3000 }});
                            break;

                        case 123: // 0x7B RTCAM 4000 Bullets
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003FA, DeviceType.FLEXIDOME_IP_OUTDOOR_3000 }});
                            break;

                        case 124: // 0x7C RTCAM 3000 Domes
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003FB, DeviceType.FLEXIDOME_IP_OUTDOOR_3000_A }});
                            break;

                        case 139: // 0x8B RTCAM Exmore
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003F4, DeviceType.FLEXIDOME_IP_PANORAMIC_3000_PAN }});
                            break;

                        case 141: // 0x8D RTCAM VANDAL
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003F5, DeviceType.FLEXIDOME_IP_PANORAMIC_3000_VANDAL }});
                            break;

                        case 99: // 0x63 RTCAM 3000 Indoor cameras
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { 
                                { 0x000003F5, DeviceType.FLEXIDOME_IP_INTERIOR_3000_A }});
                            break;

                        case 169: // 0xA9 RyGen ISP 4K
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x00, DeviceType.MIC_IP_ultra_7100i},                                 // MIC IP ultra 7100i
                                { 0x01, DeviceType.MIC_IP_ultra_7100i},
                                { 0x64, DeviceType.MIC_IP_ultra_7100i},
                                { 0x03, DeviceType.MIC_IP_starlight_7100i},                             // MIC IP starlight 7100i
                                { 0x04, DeviceType.MIC_IP_starlight_7100i},
                                { 0x06, DeviceType.MIC_IP_starlight_7100i},
                                { 0x07, DeviceType.MIC_IP_starlight_7100i},
                                { 0x67, DeviceType.MIC_IP_starlight_7100i}});
                            break;

                        case 176: // 0xB0 Kestrel
                            // Twenty variant keys spread over four type codes, all between 0x00
                            // and 0x13; any other variant under this hardware id falls back to the
                            // generated code unless the loop below adds it.
                            AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() {
                                { 0x0000, DeviceType.FLEXIDOME_IP_MICRO_3000i},                         // FLEXIDOME IP micro 3000i
                                { 0x0001, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x0002, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x0003, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x000C, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x000D, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x000E, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x000F, DeviceType.FLEXIDOME_IP_MICRO_3000i},
                                { 0x0004, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},                     // FLEXIDOME IP turret 3000i IR
                                { 0x0005, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0006, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0007, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0010, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0011, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0012, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0013, DeviceType.FLEXIDOME_IP_TURRET_3000i_IR},
                                { 0x0008, DeviceType.FLEXIDOME_IP_3000i_IR},                            // FLEXIDOME IP 3000i IR
                                { 0x0009, DeviceType.FLEXIDOME_IP_3000i_IR},
                                { 0x000A, DeviceType.DINION_IP_3000i},                                  // DINION IP 3000i
                                { 0x000B, DeviceType.DINION_IP_3000i}});
                            break;
                        } 
                    }

                    // Fetched again after the switch, because a case may just have created the
                    // table for this id.
                    Dictionary<ulong, DeviceType> _pidvids1;
                    // Every qualifying entry ends up in some table: either added to the existing
                    // one when its key is free, or as the sole entry of a new table for a hardware
                    // id that had no case above. A duplicate key leaves the earlier mapping in
                    // place, so hand-written tables and earlier entries take precedence over later
                    // ones.
                    if (m_deviceTypeByHidPidVid.TryGetValue(_hwId, out _pidvids1))
					{
                        if (!_pidvids1.ContainsKey(_hwSub))
						{
                            // Init adds to the inner table in place, unlike the public
                            // registration path, which copies the table before adding.
                            _pidvids1.Add(_hwSub, _kvp.Value.DeviceType);
                        }
                    }
					else
					{
                        // Reached only when no case matched, since a matching case has just
                        // created the table; AddDevTypeByPidVid does nothing for an id that
                        // already has one.
                        AddDevTypeByPidVid(_hwId, new Dictionary<ulong, DeviceType>() { { _hwSub, _kvp.Value.DeviceType } });
                    }
                }
            }

            // Load list of supported (en-US) projects
            LoadSupportedProjectsList();
        }

        /*! AddDeviceTypeInfo(DeviceType deviceType, KeyValuePair<DeviceTypeInfo, IdJsonReaderItem> kvp)
             \param kvp Device type information and catalog item as read from the catalog.
         
            Adds a device type read from the catalog to DeviceTypes class.
        */
        private static bool AddDeviceTypeInfo(DeviceType deviceType, KeyValuePair<DeviceTypeInfo, IdJsonReaderItem> kvp)
        {
            // Catalog overload: stores the catalog's DeviceTypeInfo object under the composed code
            // and reports whether it was added. It builds no new object and writes no name-index
            // entry.
            if (!m_deviceTypeInfo.ContainsKey(deviceType))
            {
                m_deviceTypeInfo.Add(deviceType, kvp.Key);
                return true;
            }

            // False means the code was already registered; Init does not look at the result.
            return false;
        }

        /*! AddDeviceTypeInfo(DeviceType deviceType, String name, UInt16 id, DTPlatform platform, DTProtocol protocol)
             \param protocol Protocol used by the device type.
         
            Adds generic device type basic information to DeviceTypes class.
        */
        private static void AddDeviceTypeInfo(DeviceType deviceType, String name, UInt16 id, DTPlatform platform, DTProtocol protocol)
        {
            // Protocol overload, used for the generic Unknown entries: builds the DeviceTypeInfo
            // with a protocol instead of features and a codename, and skips both the name index
            // and the platform test.
            if (m_deviceTypeInfo.ContainsKey(deviceType))
                return;

            DeviceTypeInfo _dti = new DeviceTypeInfo(deviceType, id, platform, name, protocol);

            m_deviceTypeInfo.Add(_dti.DeviceType, _dti);
        }

        /// <summary>
        /// Installs a variant table for a hardware id only if none exists yet; a second call for
        /// the same id keeps the first table and discards the new one. Init routes both the switch
        /// cases and the single-entry fallback through it.
        /// </summary>
        private static void AddDevTypeByPidVid(byte hwID, Dictionary<ulong, DeviceType> devTypeByPidVid)
        {
			if (m_deviceTypeByHidPidVid.ContainsKey(hwID))
				return;

			m_deviceTypeByHidPidVid.Add(hwID, devTypeByPidVid);
        }

        /*! AddDeviceTypeInfo
             \param deviceType is a key to search in DeviceTypeInfo dictionary.
         
            Adds device type basic information to DeviceTypes class.
        */
        private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, string uiname, UInt16 id, DTPlatform platform, DeviceFeature features = DeviceFeature.None, string codename = "")
        {
			// Main builder for hard-coded entries. For a code already present it returns the
			// existing info unchanged and ignores every other argument, so callers always get back
			// the registered object.
			if (m_deviceTypeInfo.ContainsKey(deviceType))
				return m_deviceTypeInfo[deviceType];

            // The id, platform, name, features and codename go into the DeviceTypeInfo
            // constructor; the UI alias is not passed to the info object and exists only as a key
            // in the name index.
            DeviceTypeInfo _dti = new DeviceTypeInfo(deviceType, id, platform, name, features, codename);
            m_deviceTypeInfo.Add(_dti.DeviceType, _dti);

            // Only platforms whose enum value is above 1000 are entered in the name index; entries
            // on lower-valued platforms are registered in m_deviceTypeInfo but GetType cannot find
            // them by name.
            if ((int)platform > 1000)
			{
                // avoid building a generic device without device capabilities
                m_deviceTypeByName[name] = _dti.DeviceType;

                // A null alias, as passed by the five-argument overload, adds nothing; an empty
                // string would be indexed like any other name.
                if (uiname != null)
                    m_deviceTypeByName[uiname] = _dti.DeviceType;
            }

			return _dti;
        }

		/// <summary>
		/// Form without a UI alias. Its own duplicate check returns the existing info early;
		/// otherwise it forwards with a null alias to the builder, which checks again before
		/// adding.
		/// </summary>
		private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, UInt16 id, DTPlatform platform, DeviceFeature features = DeviceFeature.None, string codename = "")
		{
			if (m_deviceTypeInfo.ContainsKey(deviceType))
				return m_deviceTypeInfo[deviceType];

            return AddDeviceTypeInfo(deviceType, name, null, id, platform, features, codename);
		}

        /// <summary>
        /// Public, lock-protected registration used at run time by GetDeviceType and
        /// CreateNewDeviceType. Returns false for a code already present and true after adding.
        /// Instead of adding to the shared dictionaries it builds enlarged copies and assigns them
        /// back, so a thread holding the previous instance keeps reading its previous contents.
        /// </summary>
        public static bool AddDeviceTypeInfo(DeviceTypeInfo dti)
        {
            lock (m_lockAdd)
            {
                if (m_deviceTypeInfo.ContainsKey(dti.DeviceType))
                {
                    return false;
                }

                // The copy is taken inside the lock, so two concurrent calls of this method cannot
                // both copy the same old instance and lose one another's entry.
                Dictionary<DeviceType, DeviceTypeInfo> _dti = new Dictionary<DeviceType, DeviceTypeInfo>(m_deviceTypeInfo);
                _dti[dti.DeviceType] = dti;
                m_deviceTypeInfo = _dti;

                // Only new-scheme types are indexed by hardware id here, and under their own
                // HwSubID, whereas Init filed new-scheme entries under key 0; entries of other
                // schemes are added to the registry only.
                if (dti.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
                {
                    UInt32 _subID = dti.HwSubID;

                    Dictionary<UInt64, DeviceType> _pidvids = null; // Dictionary<UInt64, DeviceType> is <Variant ID, Device Type>
                    if (m_deviceTypeByHidPidVid.TryGetValue(dti.RcppHwId, out _pidvids))
                    {
                        // An existing key is left alone, so a variant already mapped by Init or by
                        // an earlier call keeps its type.
                        if (!_pidvids.ContainsKey(_subID))
                        {
                            // Both levels are copied: a new outer dictionary and a new inner table
                            // holding the old entries plus this one, so the inner table other
                            // readers already hold is not modified either.
                            Dictionary<byte, Dictionary<ulong, DeviceType>> _pidvid = new Dictionary<byte, Dictionary<ulong, DeviceType>>(m_deviceTypeByHidPidVid);
                            _pidvid[dti.RcppHwId] = new Dictionary<ulong, DeviceType>(_pidvids) { { _subID, dti.DeviceType } };
                            m_deviceTypeByHidPidVid = _pidvid;
                        }
                    }
                    else
                    {
                        // No table yet for this hardware id: a one-entry table is created and
                        // added to the copied outer dictionary before it replaces the field.
                        Dictionary<byte, Dictionary<ulong, DeviceType>> _pidvid = new Dictionary<byte, Dictionary<ulong, DeviceType>>(m_deviceTypeByHidPidVid);
                        _pidvids = new Dictionary<ulong, DeviceType> { { _subID, dti.DeviceType } };
                        _pidvid.Add(dti.RcppHwId, _pidvids);
                        m_deviceTypeByHidPidVid = _pidvid;
                    }
                }

                // True reports only the registry addition; it is also returned when the
                // hardware-id index already held the sub id and was left unchanged.
                return true;
            }
        }

        /// <summary>
        /// Builds new DeviceType of CPP5 and older devices, and formerscheme devices
        /// </summary>
        /// <param name="HWVersion"></param>
        /// <param name="productID"></param>
        /// <param name="variantID"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
        public static DeviceType CreateNewDeviceType(string HWVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails, ConfCapabilityList deviceCapability = null)
        {
            // Public entry taking the hardware version as text: the string goes through
            // Ut.ParseAsciiHex with the two zero arguments, and the numeric result is passed to
            // the private overload, where a result of 0 yields DeviceType.Unknown.
            UInt32 _hwVersion = Ut.ParseAsciiHex(HWVersion, 0, 0);
            return CreateNewDeviceType(_hwVersion, productID, variantID, typeName, xmlDeviceDetails, deviceCapability);
        }

		/// <summary>
		/// Resolves a hardware version and product and variant ids to a type code through
		/// GetDeviceType, registering a placeholder entry when the resolved code has no registry
		/// entry yet. Codes that are already registered are returned unchanged.
		/// </summary>
		private static DeviceType CreateNewDeviceType(uint hwVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails, ConfCapabilityList deviceCapability)
        {
            if (hwVersion == 0)
            {
                // Zero counts as no hardware version at all; nothing is resolved or registered.
                return DeviceType.Unknown;
            }

			// Compose device type and see if it's known
			DeviceType _deviceType = DeviceTypes.GetDeviceType(hwVersion, productID, variantID, typeName);

			// GetDeviceType may itself have registered the code, for example when it derived a
			// variant from a parent product entry, in which case this check returns it directly.
			if (DeviceTypeInfo.ContainsKey(_deviceType))
                return _deviceType;

            // Without a caller-supplied name the placeholder is named after the hexadecimal part
            // of the hardware version that identifies it, chosen by the scheme
            // DeviceTypeInfo.GetTypeScheme reports for the resolved code.
            if (string.IsNullOrEmpty(typeName))
            {
                switch (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypeInfo.GetTypeScheme(_deviceType))
                {
                    case TypeSchemeEn.RcppDeviceFormerScheme:
                        // The former scheme keeps the top byte in place. Example: hardware version
                        // 0x35001234 gives the name "0x35000000".
                        typeName = "0x" + string.Format("{0:X8}", (0xFF000000 & hwVersion));
                        break;
                        
                    case TypeSchemeEn.RcppDeviceNewScheme:
                        // The new scheme keeps bits 8 to 15. Example: 0xF0009600 gives
                        // "0x00009600", the position of the byte GetRcppHwId returns as 0x96.
                        typeName = "0x" + string.Format("{0:X8}", (0x0000FF00 & hwVersion));
                        break;

                    default:
                        // Any other scheme uses the hardware id DeviceTypeInfo.GetRcppHwID derives
                        // from the resolved code, padded to eight hex digits.
                        typeName = "0x" + string.Format("{0:X8}", Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypeInfo.GetRcppHwID(_deviceType));
                        break;
                }
            }

			// Create a new device type info entry
			DeviceTypeInfo _dti = new DeviceTypeInfo(_deviceType, 0, DTPlatform.Unknown, typeName);
			// The placeholder has id 0 and the Unknown platform; because it is registered through
			// the public overload, it is never written to the name index.
			if (!DeviceTypeInfo.ContainsKey(_dti.DeviceType))
            {
                // A false result, meaning the code was already registered by the time the locked
                // check ran, makes the method return DeviceType.Unknown instead of the code.
                if (!AddDeviceTypeInfo(_dti))
                    return DeviceType.Unknown;

	            // Logging only happens when the System category is active in CmLog; the message
	            // records the new name and its hardware id as two hex digits.
	            if (CmLog.Active.HasFlag(LoggingCategory.System))
		            CmLog.Log(LoggingType.Info, "Created new device type: " + _dti.Name + ", RcppHwId: " + string.Format("0x{0:X2}", _dti.RcppHwId));
            }

            // Returns the code carried by the placeholder, which is also the outcome when the code
            // turned out to be present before the check above.
            return _dti.DeviceType;
        }


        /// <summary>
        /// Composes the lookup key for the m_deviceTypeByHidPidVid dictionary
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="variantID"></param>
        /// <returns></returns>
        private static ulong ComposeLookupKey(uint productID, uint variantID)
        {
            // Packs the product id into bits 16 and up and the variant id into the low bits.
            // Example: product 60, variant 60 gives 0x003C003C, and product 0 gives the bare
            // variant id. Keys stay distinct only while variant ids fit in 16 bits.
            return (((ulong)productID) << 16) | variantID; 
        }

		/// <summary>
		/// Builds the catalog-style type code: 0x06 in the byte GetDeviceTypeInfo reads as the
		/// scheme, the product id shifted to bit 8 and up, the low byte of the variant, and the
		/// variant's 0x0F000000 nibble moved into 0xF0000000. Example: product 0x12, variant
		/// 0x01000034 gives 0x06000000 | 0x1200 | 0x34 | 0x10000000 = 0x16001234. Only the low
		/// variant byte survives, so variants differing only in bits 8 to 23 compose to the same
		/// code, and product ids must fit in 16 bits to leave the 0x06 byte intact.
		/// </summary>
		public static DeviceType ComposeDeviceType(uint productID, uint variantID)
        {
            // The variant's 0x0F000000 nibble is shifted four bits left into the top nibble, the
            // same position GetOemName and IsOemDevice read.
            uint _devSubType = (variantID & 0x0F000000) << 4;
            return (DeviceType)(0x06000000u | productID << 8 | variantID & 0xFF | _devSubType);
        }
        
		/// <summary>
		/// Generate device type from hardware version and product/variant ID provided by the device.
		/// </summary>
		/// <param name="hwVersion">RCP_board_version_upper</param>
		/// <param name="productID">RCP_IP_deviceType</param>
		/// <param name="variantID">RCP_IP_vendorCode</param>
		/// <param name="typeName">Device type name</param>
		/// <returns></returns>
		public static DeviceType GetDeviceType(uint hwVersion, uint productID = 0, uint variantID = 0, string typeName = "", DTPlatform platform = DTPlatform.Unknown, DeviceFeature features = DeviceFeature.None)
        {
            // ----- DET.35 ---------------------- build device type from product ID and variant ID -------------
			DeviceType _deviceType = DeviceType.Unknown;
			// Resolves a type code in two stages. A product id above 0 is first tried against the
			// codes ComposeDeviceType produces, exact variant first and then variant 0 as a
			// parent; either hit returns at once. Otherwise the hardware version is decoded:
			// new-scheme versions are looked up in the variant tables and fall back to a generated
			// code, other versions map to 0x01000000 plus a hardware id byte. A candidate built
			// for platforms in ConfDeviceCapabilities.CPP4PlatformTypes is registered only when
			// decoding ends in Unknown or UnknownRcpp.
			byte rcppHwId;
			// Stays null unless the platform branch below builds a candidate; on the
			// parent-product path it is reassigned and returned before the end of the method.
			DeviceTypeInfo _dti = null;


			// A product id of 0, the default, skips the catalog lookups entirely and leaves
			// resolution to the hardware version.
			if (productID > 0)
			{
                // try wit variant ID nad if not found without variant ID
				DeviceType _typeScheme0 = DeviceTypes.ComposeDeviceType(productID, variantID);
				// Exact hit: a catalog entry or an earlier derived entry for this product and
				// variant. Example: product 0x12, variant 0x34 looks up 0x06001234.
				if (m_deviceTypeInfo.TryGetValue(_typeScheme0, out _dti))
				{
					return _dti.DeviceType;
				}

                // try wihout variant ID
				DeviceType _typeScheme1 = DeviceTypes.ComposeDeviceType(productID, 0);
				// Parent hit: the product is registered with variant 0 but not with this variant.
				// A new DeviceTypeInfo is derived from the parent with the variant id and
				// registered through the public overload, so the next call for the same pair takes
				// the exact-hit path above.
				if (m_deviceTypeInfo.TryGetValue(_typeScheme1, out _dti))	
                {
                    // An empty caller name inherits the parent's name, so the derived entry shows
                    // the parent's display name.
                    if (string.IsNullOrEmpty(typeName))
                        typeName = _dti.Name;

                    _dti = new DeviceTypeInfo(_dti, variantID, typeName, _dti.Platform);
                    // The registration result is not checked; the method returns the derived
                    // entry's DeviceType either way.
                    DeviceTypes.AddDeviceTypeInfo(_dti);
					return _dti.DeviceType;
				}

				// No catalog entry at all: when the caller passes a platform listed in
				// ConfDeviceCapabilities.CPP4PlatformTypes, a candidate is built under the exact
				// composed code with id 0 and the caller's features, but it is only held in _dti
				// until the end of the method.
				if ((int)platform > 0 && ConfDeviceCapabilities.CPP4PlatformTypes.Contains((int)platform))
				{
					// Without a name the candidate takes the platform's GuiName.
					if( string.IsNullOrEmpty(typeName) )
                        typeName = platform.GuiName();

					_dti = new DeviceTypeInfo(_typeScheme0,(ushort)0, platform, typeName, features);
				}
            }

			// ----- DET.35 ---------------- END build device type from product ID and variant ID ---------
			

			// Device type determination
			if ((hwVersion & (uint)0xF0000000) == (uint)0xF0000000)
            {
                // New scheme
                uint hwId = hwVersion & (uint)0x0000FF00;
                // New scheme: the top nibble is all ones and the hardware id is bits 8 to 15.
                // Example: 0xF0009600 gives rcppHwId 0x96.
                rcppHwId = (byte)(hwId >> 8);

				Dictionary<ulong, DeviceType> _pidvids;
				// The table under 0xFF is consulted only when the reported hardware id has no
				// table of its own, since || stops at the first success. If neither exists,
				// _deviceType stays Unknown and the generated code below is used.
				if (m_deviceTypeByHidPidVid.TryGetValue(rcppHwId, out _pidvids) || m_deviceTypeByHidPidVid.TryGetValue(0xFF, out _pidvids))
				{
					// Look for specialized virtual device first (productID + variantID)
					ulong _compoundKey = ComposeLookupKey(productID, variantID);
					// The composed key is tried first, so a product-specific entry such as the
					// ComposeLookupKey(60, 60) one wins over a plain variant entry. With product 0
					// the composed key equals the variant id, so both tries look for the same
					// value.
					if (!_pidvids.TryGetValue(_compoundKey, out _deviceType))
					{
						// A miss leaves the out value at the enum's default, which need not be
						// Unknown, so it is reset to Unknown before the second try.
						_deviceType = DeviceType.Unknown;

						// Look for standard device using variantID only
						if (!_pidvids.TryGetValue(variantID, out _deviceType))
						{
							// Same reset after the bare-variant miss, so the fallback test below
							// sees Unknown.
							_deviceType = DeviceType.Unknown;
						}
					}
				}

                // No table hit: the code is generated from the hardware id and the variant's high
                // nibble.
                if (_deviceType == DeviceType.Unknown)
                {
                    // Hardware id 0xFC gets the 0x03000000 prefix and every other id 0x02000000;
                    // these are the two scheme values GetDeviceTypeInfo can derive from a parent.
                    uint genericPortionOfType = rcppHwId == 0xFC ? 0x03000000u : 0x02000000u;
                    // Same nibble move as in ComposeDeviceType: bits 24 to 27 of the variant
                    // become bits 28 to 31 of the code.
                    uint devSubType = ((variantID & (uint)0x0F000000) << 4);

                    // Example: hardware id 0x96 with variant 0x01000005 yields 0x10000000 |
                    // 0x02000000 | 0x96 = 0x12000096. The low variant bits are not kept, so
                    // unmatched variants of one hardware id share one generated code unless their
                    // 0x0F000000 nibble differs.
                    _deviceType = (DeviceType)(devSubType | genericPortionOfType | (uint)rcppHwId);
                }
            }
            else
            {
                // Old/Base Scheme
                if (hwVersion == 0x100)
                {
                    // A hardware version of exactly 0x100 is mapped to id 0x01; any other
                    // old-scheme version takes its top byte.
                    rcppHwId = 0x01;
                }
                else
                {
                    // Example: 0x35001234 gives id 0x35.
                    rcppHwId = (byte)((hwVersion & (uint)0xFF000000) >> 24);
                }

                // Old-scheme codes are 0x01000000 plus the id, for example 0x01000035; they carry
                // no variant information and are produced without consulting the tables.
                _deviceType = (DeviceType)(0x01000000u | rcppHwId);
            }

            // The candidate only replaces a result of Unknown or UnknownRcpp; any table hit or
            // computed code takes precedence over it.
            if (_dti != null)
            {
                if (_deviceType == DeviceType.Unknown || _deviceType == DeviceType.UnknownRcpp)
                {
                    // Registration goes through the public overload, so it adds nothing if the
                    // composed code was registered in the meantime; the candidate's code is
                    // returned either way.
                    AddDeviceTypeInfo(_dti);
                    return _dti.DeviceType;
                }
            }

            // The returned code may have no registry entry; GetDeviceTypeInfo can derive one for
            // generated scheme 2 and 3 codes, and CreateNewDeviceType registers a placeholder.
            return _deviceType;
        }

        /// <summary>
        /// Extracts the same hardware id byte GetDeviceType computes, without resolving a type:
        /// bits 8 to 15 for new-scheme versions (top nibble all ones), 0x01 for exactly 0x100,
        /// otherwise the top byte. Examples: 0xF0009600 gives 0x96, 0x100 gives 0x01, 0x35001234
        /// gives 0x35, and 0 gives 0.
        /// </summary>
        public static byte GetRcppHwId(uint hwVersion)
        {
            byte id = 0;

            if ((hwVersion & (uint)0xF0000000) == (uint)0xF0000000)
            {
                // New scheme
                uint hwId = hwVersion & (uint)0x0000FF00;
                id = (byte)(hwId >> 8);
            }
            else if(hwVersion == 0x100)
            {
                id = 0x01;
            }
            else
            {
                id = (byte)((hwVersion & (uint)0xFF000000) >> 24);
            }

            return id;
        }

        /*! GetType
             \return Device type or DeviceType.UnknownRcpp if not found.
         
            Returns DeviceType for the given self-explanatory style string. 
            Make sure to add any new entries to DeviceType enumeration in RcppTools \ DeviceCapabilities.cs as well.
        */
		public static DeviceType GetType(string type)
		{
            // Looks a name or alias up in the name index and returns UnknownRcpp for any name
            // never indexed, which includes every name on platforms whose enum value is 1000 or
            // less. Matching uses the dictionary's default ordinal, case-sensitive comparison, and
            // a null argument throws ArgumentNullException.
            if (!m_deviceTypeByName.ContainsKey(type))
                return DeviceType.UnknownRcpp;

            return m_deviceTypeByName[type]; 
        }

        /*! GetTypeFromOEM
             \param type Oem device type to convert

            Returns DeviceType without the "oemName" part to be used in deviceTypeInfo. 
        */
        public static DeviceType GetTypeFromOEM(DeviceType type)
        {
            // Clears the top nibble and bits 16 to 23, keeping bits 24 to 27 and the low 16 bits.
            // Example: 0x12000096 becomes 0x02000096, losing the nibble that GetOemName and
            // IsOemDevice inspect.
            return (DeviceType)(DeviceTypeConverters.ToUint(type) & (uint)0x0F00FFFF);    // Remove the OemName part of the deviceType
        }

        /*! GetTypeString
             \return Name of the device type or "Unknown" if not found.
         
            Returns the name for the given device type. 
        */
		public static string GetTypeString(DeviceType type)
		{
            // Returns the registered name as stored; an unregistered code yields the fixed text
            // "Unknown" rather than the Unknown entry's name, and nothing is derived here, unlike
            // GetDeviceTypeInfo.
            if(m_deviceTypeInfo.ContainsKey(type))
				return m_deviceTypeInfo[type].Name;

		    return "Unknown";
		}

        /*! GetTypeFromGUIString
             \return Device type or DeviceType.Unkown if not found.
         
            Returns DeviceType for the given self-explanatory style string. 
            Make sure to add any new entries to DeviceType enumeration in RcppTools \ DeviceCapabilities.cs as well.
        */
        public static DeviceType GetTypeFromGUIString(string type)
        {
            // Linear search over the registry by the Name property only; UI aliases from the name
            // index are not considered. When several types share a name the first one enumerated
            // wins, and when none matches FirstOrDefault yields a default pair whose Key is the
            // zero value of DeviceType, not necessarily Unknown.
            return m_deviceTypeInfo.FirstOrDefault(x => x.Value.Name == type).Key;
        }

        /*! GetDeviceTypeInfo
             \param type Device type to search for in class' dictionary.
             \return Device Type information.
            
         
            Returns Device Type information for the given device type. Unknown device types of schemes 2 and 3 are
            derived from their parent type, all others resolve to the unknown device type information.
        */ 
        public static DeviceTypeInfo GetDeviceTypeInfo(DeviceType type)
        {
	        // Registry lookup that can create entries: a known code is returned directly; an
	        // unknown code of scheme 2 or 3, as generated by the fallback in GetDeviceType, is
	        // derived from a parent found through its hardware-id table; any other unknown code
	        // resolves to the Unknown or UnknownRcpp entry. The whole method runs under the same
	        // lock as the public registration overload.
	        lock (m_lockAdd)
	        {
		        if (m_deviceTypeInfo.ContainsKey(type))
			        return m_deviceTypeInfo[type];

		        // The code is split into four parts. Example 0x12000096: genericType 0x10000000,
		        // subType 0x00 | 0x01000000 = 0x01000000, rcpgen 0x96, scheme 2.
		        uint deviceType = DeviceTypeConverters.ToUint(type);
		        uint genericType = deviceType & (uint) 0xF0000000;                     // isolate device type platform ( 0x00..00 or 0x40..00 or 0xF0..00 or 0x0F..00 )
		        // subType rebuilds a variant-style value: bits 8 to 15 of the code plus the top
		        // nibble moved back down to bits 24 to 27, reversing the nibble move done in
		        // GetDeviceType.
		        uint subType = (deviceType & (uint) 0x0000FF00) >> 8 | genericType >> 4; // device id (hwid)
		        // For generated codes the low byte holds the hardware id, so it doubles as the key
		        // into the hardware-id tables.
		        uint rcpgen = deviceType & (uint) 0x000000FF;                             // device type (rcpgen)
		        uint scheme = (deviceType & (uint) 0x0F000000) >> 24;                     // device type variant

		        // Only schemes 2 and 3, the two prefixes GetDeviceType generates, are derived; all
		        // others, including catalog codes with 0x06 and old-scheme codes with 0x01, get
		        // the Unknown entry, which is null if Unknown was never registered.
		        if (scheme != 2 && scheme != 3)                                           // SAP.56 - 20150725 - Added Scheme 3 for Device Types Builders
		        {
			        DeviceTypeInfo _unknown;
			        m_deviceTypeInfo.TryGetValue(DeviceType.Unknown, out _unknown);
			        return _unknown;
		        }

		        Dictionary<ulong, DeviceType> pidvids = null; // Dictionary<UInt64, DeviceType> is <Variant ID, Device Type>

		        // check does this device already have an deviceTypeInfo record 
		        if (m_deviceTypeInfo.ContainsKey(type))
			        return m_deviceTypeInfo[type];

		        // find parent device type with all expect variant ID.
		        if (!m_deviceTypeByHidPidVid.TryGetValue((byte) rcpgen, out pidvids))
			        return m_deviceTypeInfo[DeviceType.UnknownRcpp];

		        // if found compose type without variant ID
		        DeviceType _typeParent = (DeviceType) (DeviceTypeConverters.ToUint(pidvids.Values.First()) | genericType);
		        // The parent is the first value the hardware-id table enumerates, with this code's
		        // top nibble or-ed onto it; a missing table already returned UnknownRcpp just
		        // above.
		        DeviceTypeInfo _bte;
		        // Only a registered parent is used; the derived info is built from it with
		        // subType, an empty name and the Unknown platform.
		        if (m_deviceTypeInfo.TryGetValue(_typeParent, out _bte))
		        {
			        // dynamicaly create new deviceType entry
			        DeviceTypeInfo _dti = new DeviceTypeInfo(_bte, subType, "", DTPlatform.Unknown);
			        // Copy-and-swap as in the public overload, so earlier readers of the registry
			        // keep their previous contents.
			        Dictionary<DeviceType, DeviceTypeInfo> _infos = new Dictionary<DeviceType, DeviceTypeInfo>(m_deviceTypeInfo);
			        _infos[_dti.DeviceType] = _dti;
			        m_deviceTypeInfo = _infos;
			        // The derived code is also added to the hardware-id table under the subType
			        // key, again by copying both levels, unless that key already exists. Example:
			        // the code 0x12000096 adds key 0x01000000 to the table for 0x96.
			        if (!pidvids.ContainsKey(subType))
			        {
				        Dictionary<ulong, DeviceType> _newPidvids = new Dictionary<ulong, DeviceType>(pidvids);
				        _newPidvids.Add(subType, _dti.DeviceType);
				        Dictionary<byte, Dictionary<ulong, DeviceType>> _pidvid = new Dictionary<byte, Dictionary<ulong, DeviceType>>(m_deviceTypeByHidPidVid);
				        _pidvid[(byte) rcpgen] = _newPidvids;
				        m_deviceTypeByHidPidVid = _pidvid;
			        }
				// Returns the newly derived info.
				return _dti;
                }

                // A parent code that is not registered yields the UnknownRcpp entry.
                return m_deviceTypeInfo[DeviceType.UnknownRcpp];
            }
        }

        /// <summary>
        /// Evaluates the platform of the device, preferring the platform reported by its capabilities
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
		public static DTPlatform GetPlatformType(IDevice device)
		{
			// A null device maps to Unknown instead of throwing.
			if (device == null)
				return DTPlatform.Unknown;

			if (device.Capabilities != null)
			{
				ConfDeviceCapabilities _Cap;
				// The platform from the device's RCPP capabilities is preferred whenever one is
				// available and is not Other; Other counts as no answer and falls back to the type
				// info.
				if (device.Capabilities.TryGetRcpp(out _Cap) && _Cap.PlatformType != DTPlatform.Other)
					return _Cap.PlatformType;
			}

			// Fallback: the platform stored on the device's own TypeInfo.
			return device.TypeInfo.Platform;
		}

        /// <summary>
        /// Reads only the top nibble: 1 maps to the single named OEM value and every other value,
        /// including other non-zero nibbles that IsOemDevice accepts, maps to None. Example:
        /// 0x12000096 gives the named value, 0x02000096 gives None.
        /// </summary>
        public static OemName GetOemName(DeviceType type)
        {
            uint oemPart = DeviceTypeConverters.ToUint(type) & (uint)0xF0000000;

            if (oemPart == (uint)0x10000000)
            {
                return OemName.RTEC;
            }
            else
            {
                return OemName.None;
            }
        }

        /// <summary>
        /// Returns the device type information for the given device type, or null if it is not known
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DeviceTypeInfo GetDeviceTypeInfoByType(DeviceType dt)
        {
            DeviceTypeInfo _info;
            // Plain registry read, without the lock and without derivation: unlike
            // GetDeviceTypeInfo, an unregistered code gives null instead of a fallback entry.
            if (m_deviceTypeInfo.TryGetValue(dt, out _info))
                return _info;

            return null;
        }

        /*! Returns true if the argument device type is OEM device type (RTEC, Salvador, etc.)
            Returns false otherwise
        */
        public static bool IsOemDevice(DeviceType deviceType)
        {
            // Any non-zero top nibble counts, so this is broader than GetOemName. Example:
            // 0x12000096 and 0x22000096 both return true; 0x02000096 returns false.
            uint oemPart = DeviceTypeConverters.ToUint(deviceType) & (uint)0xF0000000;
            if (oemPart != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Counts devices whose TypeInfo platform is one of the same three platforms IsLinuxDevice
        /// accepts; the capability-reported platform used by GetPlatformType is not consulted. An
        /// empty sequence gives 0.
        /// </summary>
        public static int LinuxDeviceCount(IEnumerable<IDevice> devices)
        {
            int linuxDevices = 0;
            foreach (IDevice d in devices)
            {
                DTPlatform plat = d.TypeInfo.Platform;
                switch (plat)
                {
                    case DTPlatform.CPP14:
                    case DTPlatform.FLEXIDOME:
                    case DTPlatform.AUTODOME:
                        linuxDevices++;
                        break;
                }
            }
            return linuxDevices;
        }

        /// <summary>
        /// Same three-platform test as LinuxDeviceCount for one device, again using only
        /// TypeInfo.Platform; a null device or TypeInfo throws NullReferenceException.
        /// </summary>
        public static bool IsLinuxDevice(IDevice device)
        {
            DTPlatform plat = device.TypeInfo.Platform;
            switch (plat)
            {
                case DTPlatform.CPP14:
                case DTPlatform.AUTODOME:
                case DTPlatform.FLEXIDOME:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Registration of alias name for device type
        /// Needs to be called when name for device type is modified and should exist in project-specific name list, e.g., MIC IP point 9000 HD to 9000 Série Pivotante HD
        /// </summary>
        /// <param name="name"></param>
        /// <param name="deviceType"></param>
        public static void RegisterTypeName(string name, DeviceType deviceType)
        {
            // add alias/new name provided to device type
            if (!m_deviceTypeByName.ContainsKey(name))
                m_deviceTypeByName.Add(name, deviceType);
            
        }

		#region SupportedProjects

		/// <summary>
		/// Must contain a list of en-US product names
		/// </summary>
		public static HashSet<String> SupportedProjects { get; private set; } = new HashSet<String>();

		/// <summary>
		/// Fills SupportedProjects from supported_devices.txt under the configuration root, one
		/// name per line. Lines are added as read, without trimming, so surrounding spaces become
		/// part of the name; empty lines are skipped and the set drops duplicates. An exception is
		/// logged and leaves the names read up to that point.
		/// </summary>
		private static void LoadSupportedProjectsList()
		{
			// The path is built by string concatenation with a backslash separator rather than
			// Path.Combine.
			string _fileName = Config.GetConfPathAppRoot() + @"\supported_devices.txt";
			if (String.IsNullOrEmpty(_fileName))
				return;

			try
			{
				TextReader tr = new StreamReader(_fileName);
				// Reads line by line until ReadLine returns null at end of file; StreamReader
				// opened from a path reads UTF-8 by default and honours a byte order mark.
				String line = tr.ReadLine();

				while (line != null)
				{
					if (line.Length > 0)
						SupportedProjects.Add(line);

					line = tr.ReadLine();
				}
				tr.Close();
			}
			catch (Exception _e)
			{
				// The file name and exception message go into the log; Init completes normally
				// after this, so a failed load only leaves SupportedProjects with fewer or no
				// entries.
				Logger.LogError($"DeviceTypes:LoadSupportedProjectsList: Error read {_fileName}: \"{_e.Message}\"");
			}
		}

		#endregion
	}

	//! \}
}
