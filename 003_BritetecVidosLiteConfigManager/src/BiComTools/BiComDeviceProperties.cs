/*
 * Holds the identity and capabilities of one device as read from RCPP replies, and turns raw
 * numeric type codes into BiComDeviceType values and display strings. The constructor fixes the
 * RCPP device type. SetType then takes the 16-bit type code, resolves Type through
 * GetBiComDeviceType for that RCPP type, and takes TypeFamily from the code's high byte. Assigning
 * SubcomponentCollection runs SetVG4AutoDomeType, which can refine Type to a 200, 300 or 500
 * series AUTODOME variant using the family IDs in the collection. The Is… queries and
 * GetG4ADMaxScenes read that same collection, some after first checking Type, so they answer from
 * whichever collection was assigned last, or from the one created with the object.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    //
    //  Class capatures all device properites extracted from RCPP protocol
    //
    public class BiComDeviceProperties : IReflectionAware
    {
        #region Variables

        /// <summary>
        /// RCPP device type given to the constructor and never reassigned here. It selects which
        /// code table GetBiComDeviceType applies inside SetType, and it is one of the terms summed
        /// in GetHashCode.
        /// </summary>
        private DeviceType m_rcppDeviceType;

        #endregion

        #region Properties

        // Get device type as from 0xFF01 command and bitwise encoded.
        public BiComDeviceType Type { get; private set; } = BiComDeviceType.Unknown;

        /// <summary>
        /// Set only by SetType, from the high byte of the 16-bit code; for example 0x0D16 gives
        /// family value 0x0D. It stays Unknown until SetType runs.
        /// </summary>
        public BiComDeviceTypeFamily TypeFamily { get; private set; } = BiComDeviceTypeFamily.Unknown;

        // Get unsigned two bytes integer value of the device type
        public ushort IntType { get; private set; }

        // Get CGI driver device type ID as four digit hexadecimale string
        public string TypeStringAsciiHex { get { return string.Format("{0:X4}", (ushort)Type); } }

        // Returns 36x or 26x according to illuminator setup
        public IlluminatorSetupEn IlluminatorSetup { get; set; }

        // Get device software version (Gen4 Autodome only)
        public ushort SwVersion { get; set; }

        // Get SW version in string format
        public string SwVersionString { get { return (((byte)(SwVersion >> 8)).ToString() + '.' + ((byte)SwVersion).ToString()); } }

        // Get device hardware version (Gen4 Autodome only)
        public ushort HwVersion { get; set; }

        // Get device HW version in string format
        public string HwVersionString { get { return string.Format("0x{0:X4}", HwVersion); } }

        //  Get subcomponent collection of device (contains Min./Max./Current Tilt, Pan and Zoom values),
        //  scene settings, preset device setting (Gen4 Autodome only)
        private BiComSubcomponentCollection m_subcomponentCollection = new BiComSubcomponentCollection();
        /// <summary>
        /// Assigning a collection at once re-derives Type for 200, 300 and 500 series AUTODOME
        /// heads. The value must therefore be non-null, because SetVG4AutoDomeType calls methods on
        /// it straight away.
        /// </summary>
        public BiComSubcomponentCollection SubcomponentCollection
        {
            get { return m_subcomponentCollection; }
            set
            {
                // The field is stored first so that SetVG4AutoDomeType inspects the new
                // collection. If none of its family-ID rules match, Type keeps whatever SetType
                // gave it.
                m_subcomponentCollection = value;
                // Determine whether this is G4 AD SD or the mini AD
                SetVG4AutoDomeType();
            }
        }

        #endregion

        #region Constructor / Destructor / Initialization

        /// <summary>
        /// Looks up text under the context key "BiComDeviceProperties"; in this class only the
        /// Unknown device name goes through it.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("BiComDeviceProperties", text);
        }

        /// <summary>
        /// Only the RCPP device type is taken here. Type and TypeFamily stay Unknown and IntType
        /// stays zero until SetType is called.
        /// </summary>
        public BiComDeviceProperties(DeviceType type)
        {
            m_rcppDeviceType = type;
        }

        #endregion

        #region Methods

        //  Get device type as string
        public string GetDeviceTypeString()
        {
            // Uses the current Type, so the result reflects both SetType and any later refinement
            // made when a collection is assigned.
            return GetDeviceTypeString(Type);
        }

        //  Get device type as string
        public static string GetDeviceTypeString(BiComDeviceType type)
        {
            // Maps each listed enum member to a fixed display name, and some names carry a hex
            // code in brackets. Unknown is passed through tr. Any member not listed falls to the
            // enum's own ToString, and a value with no named member prints as its decimal number.
            switch (type)
            {

                // Generic name for a code below 0x0400 when no better type is known.
                // SetVG4AutoDomeType replaces it with one of the series entries below when the
                // family IDs match.
                case BiComDeviceType.G4_AD: return "VG4 AUTODOME";
                case BiComDeviceType.G4_AD_601_26X: return "500 Series 26X Day/Night";
                case BiComDeviceType.G4_AD_601_18X: return "500 Series 18X Day/Night";
                case BiComDeviceType.G4_AD_601C_18X: return "500 Series 18X Color";
                case BiComDeviceType.G4_AD_601N: return "500 Series Fixed Day/Night";
                case BiComDeviceType.G4_AD_601C: return "500 Series Fixed Color";
                case BiComDeviceType.G4_AD_601EL_36X: return "500 Series 36X Day/Night Hi Res";
                case BiComDeviceType.G4_AD_601EL_26X: return "500 Series 26X Day/Night Hi Res";
                case BiComDeviceType.G4_AD_601EL_18X: return "500 Series 18X Day/Night Hi Res";
                case BiComDeviceType.AD_401_26X: return "300 Series 26X Day/Night";
                case BiComDeviceType.AD_401_18X: return "300 Series 18X Day/Night";
                case BiComDeviceType.AD_401C_18X: return "300 Series 18X Color";
                case BiComDeviceType.AD_401N: return "300 Series Fixed Day/Night";
                case BiComDeviceType.AD_401C: return "300 Series Fixed Color";
                case BiComDeviceType.AD_401EL_36X: return "300 Series 36X Day/Night Hi Res";
                case BiComDeviceType.AD_401EL_26X: return "300 Series 26X Day/Night Hi Res";
                case BiComDeviceType.AD_401EL_18X: return "300 Series 18X Day/Night Hi Res";
                case BiComDeviceType.AD_201_26X: return "200 Series 26X Day/Night";
                case BiComDeviceType.AD_201_18X: return "200 Series 18X Day/Night";
                case BiComDeviceType.AD_201C_18X: return "200 Series 18X Color";
                case BiComDeviceType.AD_201N: return "200 Series Fixed Day/Night";
                case BiComDeviceType.AD_201C: return "200 Series Fixed Color";
                case BiComDeviceType.AD_201EL_36X: return "200 Series 36X Day/Night Hi Res";
                case BiComDeviceType.AD_201EL_26X: return "200 Series 26X Day/Night Hi Res";
                case BiComDeviceType.AD_201EL_18X: return "200 Series 18X Day/Night Hi Res";


                case BiComDeviceType.VG4_AUTODOME_XF_NTSC: return "VG4 AUTODOME XF/NTSC (0x051C)";
                case BiComDeviceType.VG4_AUTODOME_XF_PAL: return "VG4 AUTODOME XF/PAL (0x051D)";
                case BiComDeviceType.VG4_AUTODOME_DN_NTSC: return "VG4 AUTODOME DN/NTSC (0x051E)";
                case BiComDeviceType.VG4_AUTODOME_DN_PAL: return "VG4 AUTODOME DN/PAL (0x051F)";




                //  800 series HD
                case BiComDeviceType.AUTODOME_800_HD: return "AUTODOME 800 HD";
                //  7000 series dome
                case BiComDeviceType.AUTODOME_7000_ip: return "AUTODOME 7000 IP";
                case BiComDeviceType.AUTODOME_7000_HD: return "AUTODOME 7000 HD";

                //
                //  devices with baseType : NWC
                //

                //NWC-0455-10P
                case BiComDeviceType.NWC_0455_10P: return "DINION IP NWC-0455-10P (0x041B)";
                //NWC-0455-20P
                case BiComDeviceType.NWC_0455_20P: return "DINION IP NWC-0455-20P (0x041A)";

                //NWC-0495-10P
                case BiComDeviceType.NWC_0495_10P: return "DINION IP NWC-0495-10P (0x0419)";
                //NWC-0495-20P
                case BiComDeviceType.NWC_0495_20P: return "DINION IP NWC-0495-20P (0x0418)";


                //  DINION partial IDs (for backwards compatability)
                //
                //  devices with baseType : NBC
                //
                case BiComDeviceType.NBC_455_P: return "DINION NBC-455-P";
                case BiComDeviceType.NBC_455_P_IVA: return "DINION NBC-455-P IVA";
                //
                //  devices with baseType : NBN
                //
                case BiComDeviceType.NBN_498_P: return "DINION NBN-498-P";
                case BiComDeviceType.NBN_498_P_IVA: return "DINION NBN-498-P IVA";
                //
                //  2.0 IVA = 9000 HD
                //
                case BiComDeviceType.NBN_5381_PI: return "DINION NBN-921-P IVA";

                //
                //  7000 HD dome
                //
                case BiComDeviceType.AUTODOME_DYNAMIC_7000_HD_WHITE: return "DINION IP dynamic 7000 HD";
                case BiComDeviceType.AUTODOME_DYNAMIC_7000_HD: return "DINION IP 7000 HD";
                case BiComDeviceType.AUTODOME_DYNAMICSTARLIGHT_7000_HD: return "DINION IP starlight 7000 HD";

                //
                //  FLEXIDOME IP
                //
                case BiComDeviceType.FLEXIDOME_IP_NTSC: return "FLEXIDOME IP NTSC (0x0714)";
                case BiComDeviceType.FLEXIDOME_IP_PAL: return "FLEXIDOME IP PAL (0x0715)";
                case BiComDeviceType.FLEXIDOME_DN_IP_NTSC: return "FLEXIDOME DN IP NTSC (0x071A)";
                case BiComDeviceType.FLEXIDOME_DN_IP_PAL: return "FLEXIDOME DN IP PAL (0x071B)";

                //
                //  devices with baseType : NDC
                //
                case BiComDeviceType.NDC_455_P: return "FLEXIDOME NDC-455-P";
                case BiComDeviceType.NDC_455_P_IVA: return "FLEXIDOME NDC-455-P IVA";
                //
                //  devices with baseType : NDN
                //
                case BiComDeviceType.NDN_498_P: return "FLEXIDOME NDN-498-P";
                case BiComDeviceType.NDN_498_P_IVA: return "FLEXIDOME NDN-498-P IVA";
                //
                //  2.0 IVA = 9000 HD
                //
                case BiComDeviceType.NDN_5381_PI: return "FLEXIDOME NDN-921-P IVA";

                //
                //  7000 RD dome
                //
                case BiComDeviceType.AUTODOME_DYNAMIC_7000_RD: return "FLEXIDOME IP dynamic 7000 RD";
                //
                //  7000 VR dome
                //
                case BiComDeviceType.AUTODOME_DYNAMIC_7000_VR: return "FLEXIDOME IP dynamic 7000 VR";
                case BiComDeviceType.AUTODOME_GENERIC_7000_VR: return "FLEXIDOME IP 7000 VR";
                //
                //  7000 RD dome
                //
                case BiComDeviceType.AUTODOME_GENERIC_7000_RD: return "FLEXIDOME IP 7000 RD";
                //
                //  7000 RD starlight dome
                //
                case BiComDeviceType.AUTODOME_DYNAMICSTARLIGHT_7000_RD: return "FLEXIDOME IP starlight 7000 RD";
                //
                //  7000 VR starlight dome
                //
                case BiComDeviceType.AUTODOME_DYNAMICSTARLIGHT_7000_VR: return "FLEXIDOME IP starlight 7000 VR";



                //  400 series
                case BiComDeviceType.AUTODOME_EASY_II: return "AUTODOME Easy IP II (0x0D15)";
                case BiComDeviceType.AUTODOME_JR_800HD: return "AUTODOME JR 800 HD (0x0D16)";
                case BiComDeviceType.AUTODOME_JR_800HD_FIXED: return "AUTODOME JR 800 HD FIXED (0x0D17)";

                //  MIC devices
                case BiComDeviceType.NEI_305PIR: return "NEI-30 IR Imager (0x0C10)";
                case BiComDeviceType.NDC_265P: return "NDC-265-P (0x1014)";
                case BiComDeviceType.NDN_265P_IO: return "NDN-265-PIO (0x1114)";
                case BiComDeviceType.NDC_274P: return "NDC-274-P (0x120E)";
                case BiComDeviceType.NDC_284P: return "NDC-284-P (0x130E)";
                case BiComDeviceType.NBC_265: return "NBC-265 (0x1015)";
                case BiComDeviceType.NTC_265PI: return "NTC-265-PI (0x1214)";
                case BiComDeviceType.MIC550IRSERIES_28X_DAYNIGHT: return "MIC550IR Series 28X Day/Night (0x1111)";
                case BiComDeviceType.MIC612: return "MIC612 (0x1711)";
                case BiComDeviceType.MIC7130: return "MIC 7130 (0x1F10)";
                case BiComDeviceType.MIC7230: return "MIC 7230 (0x1F11)";

                case BiComDeviceType.NER_L2: return "Dinion NER-L2 (0x0C11)";

                case BiComDeviceType.IMAGER_9000_HD: return "DINION IP imager 9000 HD";
                //  MPB Indoor
                case BiComDeviceType.DINION_5000_HD: return "DINION IP 5000 HD";
                case BiComDeviceType.DINION_5000_MP: return "DINION IP 5000 MP";
                //  MPB Outdoor          
                case BiComDeviceType.OUTDOOR_4000_HD: return "DINION IP 4000 HD";
                case BiComDeviceType.VOT_320V: return "VOT 320V (0x1016)";
                case BiComDeviceType.NDN_822: return "NDN 822 (0x110E)";
                case BiComDeviceType.MICRO_2000_MPB: return "IP micro 2000";
                case BiComDeviceType.MICRO_2000_HD_MPB: return "IP micro 2000 HD";
                case BiComDeviceType.MICRO_4000_HD_MPB: return "IP bullet 4000 HD";
                case BiComDeviceType.MICRO_5000_HD_MPB: return "IP bullet 5000 HD";

                case BiComDeviceType.MICRO_2000_HD: return "FLEXIDOME IP micro 2000";
                case BiComDeviceType.MICRO_AUTO_2000_HD: return "FLEXIDOME IP micro 2000 HD";
                case BiComDeviceType.MICRO_AUTO_5000_HD: return "FLEXIDOME IP micro 5000 HD";
                case BiComDeviceType.MICRO_AUTO_5000_MP: return "FLEXIDOME IP micro 5000 MP";

                case BiComDeviceType.OUTDOOR_4000_HD_MPB: return "FLEXIDOME IP indoor 4000 HD";
                case BiComDeviceType.OUTDOOR_4000_IR_MPB: return "FLEXIDOME IP indoor 4000 IR";
                case BiComDeviceType.MICRO_AUTO_4000_HD: return "FLEXIDOME IP outdoor 4000 HD";
                case BiComDeviceType.MICRO_AUTO_4000_IR: return "FLEXIDOME IP outdoor 4000 IR";
                case BiComDeviceType.OUTDOOR_5000_HD: return "FLEXIDOME IP outdoor 5000 HD";
                case BiComDeviceType.OUTDOOR_5000_IR: return "FLEXIDOME IP outdoor 5000 IR";
                case BiComDeviceType.OUTDOOR_5000_MP: return "FLEXIDOME IP outdoor 5000 MP";
                case BiComDeviceType.INDOOR_5000_HD: return "FLEXIDOME IP indoor 5000 HD";
                case BiComDeviceType.INDOOR_5000_IR: return "FLEXIDOME IP indoor 5000 IR";
                case BiComDeviceType.INDOOR_5000_MP: return "FLEXIDOME IP indoor 5000 MP";
                case BiComDeviceType.CORNER_9000_MP: return "FLEXIDOME IP corner 9000 MP";

                // Only the Unknown member is translated; every other name is a fixed string.
                case BiComDeviceType.Unknown: return tr("Unknown");
                // Fallback for members without a case here, including types that
                // GetBiComDeviceType can return, such as the MIC_550 and NDC_285P variants; these
                // print their enum member name.
                default: return type.ToString();
            }
        }

        //  Convert device type to standardized format
        public static BiComDeviceType GetBiComDeviceType(ushort type, BiComDeviceType bicomType, DeviceType rcppDeviceType)
        {
            // Check if its base device type is AD
            if ((type & 0xFC00) == 0)
            {
                // Reached when the code is below 0x0400, that is when bits 10 to 15 are all clear:
                // 0x0300 & 0xFC00 = 0, while 0x0C10 & 0xFC00 = 0x0C00. Such a code becomes G4_AD
                // only when no type is known yet. A known bicomType, such as one set earlier by
                // SetVG4AutoDomeType, is kept by the final return.
                if (bicomType == BiComDeviceType.Unknown)
                {
                    return BiComDeviceType.G4_AD;
                }
            }
            else
            {
                //  Dome mode
                switch (rcppDeviceType)
                {
                    //  dome transceiver mode
                    case DeviceType.StyleVideo_Transceiver:
                        // Codes at or above 0x0400 are decoded per RCPP device type, so one number
                        // can mean different devices: 0x0C10 gives MIC_550IR_80_28X_DN_PAL here
                        // but NDN_5381_PI for Generic_Stream_Device. Each result is reached by two
                        // codes two apart, such as 0x0C10 and 0x0C12, and the next codes up,
                        // 0x0C11 and 0x0C13, give the NTSC counterpart.
                        switch (type)
                        {
                            case 0x0C10:
                            case 0x0C12: return BiComDeviceType.MIC_550IR_80_28X_DN_PAL;
                            case 0x0C11:
                            case 0x0C13: return BiComDeviceType.MIC_550IR_60_28X_DN_NTSC;
                        }
                        // A code with no case here leaves the outer switch and the method returns
                        // bicomType unchanged. The same holds for every RCPP mode below and for
                        // RCPP types not listed at all.
                        break;

                    //  dome camera mode
                    case DeviceType.StyleVideo_Camera:
                        // Camera mode uses the 0x0B10 to 0x0B13 codes that
                        // VP_2000x_TOP_Camera_NG_80Series also uses, but with different results.
                        switch (type)
                        {
                            case 0x0B10:
                            case 0x0B12: return BiComDeviceType.MIC_550W_80_28X_C_PAL;
                            case 0x0B11:
                            case 0x0B13: return BiComDeviceType.MIC_550W_60_28X_C_NTSC;
                        }
                        break;

                    //  NBC
                    case DeviceType.FreeStyle_Camera:
                        // The codes 0x0A10 to 0x0A13 are shared with VP_2000x_TOP_Camera_80Series,
                        // where they resolve to NDN_265P_PR types instead of NBC_265.
                        switch (type)
                        {
                            case 0x0A10:
                            case 0x0A12: return BiComDeviceType.NBC_265_PAL;
                            case 0x0A11:
                            case 0x0A13: return BiComDeviceType.NBC_265_NTSC;
                        }
                        break;

                    //  NDC
                    case DeviceType.FX_Camera:
                        // Largest table. Besides the 0x081x and 0x082x NDC codes it covers the
                        // 0x090x, 0x091x and 0x0C1x codes, each split into PAL and NTSC in the
                        // same two-apart pattern.
                        switch (type)
                        {
                            case 0x0810:
                            case 0x0812: return BiComDeviceType.NDC_265P_PAL;
                            case 0x0811:
                            case 0x0813: return BiComDeviceType.NDC_265P_NTSC;
                            case 0x081A:
                            case 0x081C: return BiComDeviceType.NDC_285P_PAL;
                            case 0x081B:
                            case 0x081D: return BiComDeviceType.NDC_285P_NTSC;
                            case 0x081E:
                            case 0x0820: return BiComDeviceType.NDC_275P_PAL;
                            case 0x081F:
                            case 0x0821: return BiComDeviceType.NDC_275P_NTSC;
                            case 0x0822:
                            case 0x0824: return BiComDeviceType.NDC_285P_2MP_PAL;
                            case 0x0823:
                            case 0x0825: return BiComDeviceType.NDC_285P_2MP_NTSC;
                            case 0x090A:
                            case 0x090C: return BiComDeviceType.MIC550_G5_NDC_265P_PAL;
                            case 0x090B:
                            case 0x090D: return BiComDeviceType.MIC550_G5_NDC_265P_NTSC;
                            case 0x0914:
                            case 0x0916: return BiComDeviceType.MIC_550_65IR_PAL;
                            case 0x0915:
                            case 0x0917: return BiComDeviceType.MIC_550_65IR_NTSC;
                            case 0x0C14:
                            case 0x0C16: return BiComDeviceType.MIC_550IR_90_28X_IR_PAL;
                            case 0x0C15:
                            case 0x0C17: return BiComDeviceType.MIC_550IR_90_28X_IR_NTSC;
                        }
                        break;

                    //  NDN
                    case DeviceType.VP_2000x_TOP_Camera_80Series:
                        switch (type)
                        {
                            case 0x0A10:
                            case 0x0A12: return BiComDeviceType.NDN_265P_PR_PAL;
                            case 0x0A11:
                            case 0x0A13: return BiComDeviceType.NDN_265P_PR_NTSC;
                        }
                        break;
                    case DeviceType.VP_2000x_TOP_Camera_NG_80Series:
                        // The codes 0x0C14 to 0x0C17 match the FX_Camera ones but resolve to the
                        // NDN_IR variants of the MIC_550IR_90 types.
                        switch (type)
                        {
                            case 0x0B10:
                            case 0x0B12: return BiComDeviceType.NDN_265_PR_FDI_PAL;
                            case 0x0B11:
                            case 0x0B13: return BiComDeviceType.NDN_265_PR_FDI_NTSC;
                            case 0x0C14:
                            case 0x0C16: return BiComDeviceType.MIC_550IR_90_28X_NDN_IR_PAL;
                            case 0x0C15:
                            case 0x0C17: return BiComDeviceType.MIC_550IR_90_28X_NDN_IR_NTSC;
                        }
                        break;

                    case DeviceType.Generic_Stream_Device:
                        // Generic streaming devices. Most codes here return fixed types, and any
                        // code not listed is cast straight to BiComDeviceType, so the outcome
                        // depends on whether the enum has a member with that value.
                        switch (type)
                        {
                            //# NDN-4xx/5x-P
                            case 0x00B1:
                            case 0x00B2:
                            case 0x00B3:
                                // The codes 0x00B1 to 0x00B3 all become NDN_498_P. IsNTSC and
                                // IsPAL later tell them apart by the parity of IntType's low byte.
                                return BiComDeviceType.NDN_498_P;
                            //  NDN / FW 2.x
                            case 0x0C10:
                            case 0x0C12:
                                // 0x0C10 and 0x0C12 both give NDN_5381_PI here. 0x0C11 and 0x0C13
                                // are not listed, so they reach the default cast.
                                return BiComDeviceType.NDN_5381_PI;
                            //#NDN-265-PIO by MPB
                            case 0x1114:
                                return BiComDeviceType.NDN_265P_IO;

                            //Flexidome/Dinion (from win32 driver)
                            //# starlights
                            //5390 = 0x150E
                            case 0x001E:
                            case 0x001F:
                            case 0x0020:
                            case 0x0021:
                                // The codes 0x001E to 0x0031 form five runs of four consecutive
                                // values, and each run resolves to one 7000 dome type.
                                return BiComDeviceType.AUTODOME_DYNAMICSTARLIGHT_7000_RD;
                            //5134 = 0x140E
                            case 0x0022:
                            case 0x0023:
                            case 0x0024:
                            case 0x0025:
                                return BiComDeviceType.AUTODOME_GENERIC_7000_VR;
                            //5646 = 0x160E
                            case 0x0026:
                            case 0x0027:
                            case 0x0028:
                            case 0x0029:
                                return BiComDeviceType.AUTODOME_DYNAMICSTARLIGHT_7000_VR;
                            //4370 = 0x110E
                            case 0x002A:
                            case 0x002B:
                            case 0x002C:
                            case 0x002D:
                                return BiComDeviceType.AUTODOME_DYNAMIC_7000_RD;
                            //4626 = 0x120E
                            case 0x002E:
                            case 0x002F:
                            case 0x0030:
                            case 0x0031:
                                return BiComDeviceType.AUTODOME_DYNAMIC_7000_VR;

                            //MICRO_2000
                            case 0x0E13:
                            //MICRO_2000_HD
                            case 0x0E0B:
                                // Both 0x0E13 and 0x0E0B resolve to MICRO_2000_HD.
                                return BiComDeviceType.MICRO_2000_HD;
                            //MICRO_AUTO_2000_HD
                            case 0x0E0A:
                            //MICRO_AUTO_5000_HD
                            case 0x0E07:
                            //MICRO_AUTO_5000_MP
                            case 0x0E05:
                                // 0x0E0A, 0x0E07 and 0x0E05 share one test that ignores the code
                                // and uses the RCPP type instead. Its value less 16777216
                                // (0x1000000) is compared with two FLEXI thresholds, highest
                                // first. At or above MicroAuto5000MP gives MICRO_AUTO_5000_MP;
                                // otherwise, at or above MicroAuto gives MICRO_AUTO_5000_HD;
                                // otherwise the result is MICRO_AUTO_2000_HD.
                                return ((rcppDeviceType - 16777216) >= DeviceType.FLEXI_Motorized_Varifocal_Camera_MicroAuto5000MP) ? BiComDeviceType.MICRO_AUTO_5000_MP :
                                        (((rcppDeviceType - 16777216) >= DeviceType.FLEXI_Motorized_Varifocal_Camera_MicroAuto) ? BiComDeviceType.MICRO_AUTO_5000_HD : BiComDeviceType.MICRO_AUTO_2000_HD);

                            //OUTDOOR_4000_HD
                            case 0x0E08:
                                return BiComDeviceType.OUTDOOR_4000_HD;
                            //OUTDOOR_4000_IR
                            case 0x0E09:
                                return BiComDeviceType.OUTDOOR_4000_IR;
                            //MICRO_AUTO_4000_HD
                            case 0x0E20:
                            case 0x0E21:
                            case 0x0E76:
                            //MICRO_AUTO_4000_IR
                            case 0x0E0D:
                                // Same scheme for 0x0E20, 0x0E21, 0x0E76 and 0x0E0D, written with
                                // 0x1000000. At or above MicroAuto4000IR gives MICRO_AUTO_4000_IR;
                                // otherwise, at or above MicroAuto4000HD gives MICRO_AUTO_4000_HD;
                                // otherwise the result is OUTDOOR_4000_IR_MPB.
                                return ((rcppDeviceType - 0x1000000) >= DeviceType.FLEXI_Motorized_Varifocal_Camera_MicroAuto4000IR) ? BiComDeviceType.MICRO_AUTO_4000_IR :
                                        (((rcppDeviceType - 0x1000000) >= DeviceType.FLEXI_Motorized_Varifocal_Camera_MicroAuto4000HD) ? BiComDeviceType.MICRO_AUTO_4000_HD : BiComDeviceType.OUTDOOR_4000_IR_MPB);

                            //AUTODOME_JR_800HD
                            case 0x0D16:
                                return BiComDeviceType.AUTODOME_JR_800HD;

                            //AUTODOME_JR_800HD_FIXED
                            case 0x0D17:
                                return BiComDeviceType.AUTODOME_JR_800HD_FIXED;

                            default:
                                try
                                {
                                    // Passes any other code through unchanged as an enum value. A
                                    // code with no named member stays an unnamed value, which
                                    // GetDeviceTypeString prints as its decimal number.
                                    return (BiComDeviceType)type;
                                }
                                catch
                                {
                                    return (BiComDeviceType.Unknown);
                                }
                        }
                }
            }
            // The caller's bicomType is returned in three cases: the code is below 0x0400 and a
            // type is already known, the RCPP type has no table here, or the code is missing from
            // its table. SetType passes the current Type, so a failed match keeps the previous
            // result.
            return bicomType;
        }

        //  GetHashCode
        public override int GetHashCode()
        {
            // Adds up every stored field plus the collection's own hash, so instances with the
            // same field values hash alike. Because it is a plain sum, swapped values also match:
            // SwVersion 1 with HwVersion 0 hashes the same as SwVersion 0 with HwVersion 1.
            int a = 0;
            a += (int)this.m_rcppDeviceType;
            a += this.IntType;
            a += (int)this.Type;
            a += (int)this.TypeFamily;
            a += this.SwVersion;
            a += this.HwVersion;
            a += (int)this.IlluminatorSetup;
            // A null collection adds zero instead of being dereferenced.
            a += (m_subcomponentCollection != null) ? m_subcomponentCollection.GetHashCode() : 0;
            return a;
        }

        //  Set device type as bitwise encoded byte
        public void SetType(UInt16 type)
        {
            // The raw code is stored first. IsNTSC and IsPAL read its low byte, and the decoder
            // below receives it through this property.
            this.IntType = type;
            // The current Type is passed as the fallback. Calling SetType again with an unmatched
            // code keeps the earlier result, and for codes below 0x0400 a Type refined by an
            // earlier collection assignment is kept rather than reset to G4_AD.
            this.Type = GetBiComDeviceType(this.IntType, this.Type, m_rcppDeviceType);
            try
            {
                // The high byte gives the family: 0x0D16 >> 8 = 0x0D. The byte cast loses nothing,
                // because a ushort shifted right by eight already fits in a byte.
                this.TypeFamily = (BiComDeviceTypeFamily)(byte)((type) >> 8);
            }
            catch
            {
                this.TypeFamily = BiComDeviceTypeFamily.Unknown;
            }
        }

        //  Set G4 Autodome type (LHW, FLEX or LP)
        private void SetVG4AutoDomeType()
        {
            // Three tiers are checked in order, each needing two family IDs together. 785 with 865
            // gives the 500 series G4_AD_601 types, 785 with 864 the 300 series AD_401 types, and
            // 786 with 864 the 200 series AD_201 types. A collection holding 785, 864 and 865
            // therefore lands in the first tier.
            if (m_subcomponentCollection.ContainsFamilyID_AND(new int[] { 785, 865 }))
            {
                // Within a tier the first matching pair wins, in the order 816/817, 820/821,
                // 824/825, 1310/1311, 1308/1309, 836/837, 838/839, 840/841, 848/849. For example
                // 785, 865 and 820 give G4_AD_601_18X, shown as "500 Series 18X Day/Night". If no
                // pair matches, Type is left as it was.
                if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 816, 817 }))
                {
                    Type = BiComDeviceType.G4_AD_601_26X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 820, 821 }))
                {
                    Type = BiComDeviceType.G4_AD_601_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 824, 825 }))
                {
                    Type = BiComDeviceType.G4_AD_601C_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1310, 1311 }))
                {
                    Type = BiComDeviceType.G4_AD_601N;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1308, 1309 }))
                {
                    Type = BiComDeviceType.G4_AD_601C;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 836, 837 }))
                {
                    Type = BiComDeviceType.G4_AD_601EL_36X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 838, 839 }))
                {
                    Type = BiComDeviceType.G4_AD_601EL_26X;
                }
                else
                if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 840, 841 }))
                {
                    Type = BiComDeviceType.G4_AD_601EL_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 848, 849 }))
                {
                    // In all three tiers, 848/849 map to the same 36X type as 836/837.
                    Type = BiComDeviceType.G4_AD_601EL_36X;
                }
            }
            else if (m_subcomponentCollection.ContainsFamilyID_AND(new int[] { 785, 864 }))
            {
                // 300 series tier, entered only when the 785 and 865 test failed; it uses the same
                // pair order as the first tier.
                if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 816, 817 }))
                {
                    Type = BiComDeviceType.AD_401_26X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 820, 821 }))
                {
                    Type = BiComDeviceType.AD_401_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 824, 825 }))
                {
                    Type = BiComDeviceType.AD_401C_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1310, 1311 }))
                {
                    Type = BiComDeviceType.AD_401N;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1308, 1309 }))
                {
                    Type = BiComDeviceType.AD_401C;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 836, 837 }))
                {
                    Type = BiComDeviceType.AD_401EL_36X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 838, 839 }))
                {
                    Type = BiComDeviceType.AD_401EL_26X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 840, 841 }))
                {
                    Type = BiComDeviceType.AD_401EL_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 848, 849 }))
                {
                    Type = BiComDeviceType.AD_401EL_36X;
                }
            }
            else if (m_subcomponentCollection.ContainsFamilyID_AND(new int[] { 786, 864 }))
            {
                // 200 series tier, tried last and entered only when neither earlier two-ID test
                // passed; it uses the same pair order.
                if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 816, 817 }))
                {
                    Type = BiComDeviceType.AD_201_26X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 820, 821 }))
                {
                    Type = BiComDeviceType.AD_201_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 824, 825 }))
                {
                    Type = BiComDeviceType.AD_201C_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1310, 1311 }))
                {
                    Type = BiComDeviceType.AD_201N;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1308, 1309 }))
                {
                    Type = BiComDeviceType.AD_201C;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 836, 837 }))
                {
                    Type = BiComDeviceType.AD_201EL_36X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 838, 839 }))
                {
                    Type = BiComDeviceType.AD_201EL_26X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 840, 841 }))
                {
                    Type = BiComDeviceType.AD_201EL_18X;
                }
                else if (m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 848, 849 }))
                {
                    Type = BiComDeviceType.AD_201EL_36X;
                }
            }
        }



        //  Translate product version to common formatted string
        public static string GetVersionString(int iVersion, int _base)
        {
            // The base picks the format for each field: base 10 gives two decimal digits and base
            // 16 two upper-case hex digits. Any other base leaves the format empty, so only the
            // dots are written and the result is "...".
            string format = "";
            switch (_base)
            {
                case 10: format = "{0:d2}"; break;
                case 16: format = "{0:X2}"; break;
            }
            string version = "";
            int _r = (int)((UInt32)iVersion >> 24);
            version = string.Format(format + ".", (_r) & 0xFF);
            _r = (int)((UInt32)iVersion >> 16);
            version += string.Format(format + ".", (_r) & 0xFF);
            _r = (int)((UInt32)iVersion >> 8);
            version += string.Format(format + ".", (_r) & 0xFF);
            // The last byte needs no shift, because the mask alone isolates it, and no trailing
            // dot is added.
            _r = iVersion;
            version += string.Format(format, (_r) & 0xFF);
            return version;
        }

        /// <summary>
        /// The listed types return fixed counts before the collection is consulted: 99 for
        /// AUTODOME_EASY_II, MIC550IRSERIES_28X_DAYNIGHT, MIC612 and MIC7130, and 255 for MIC7230.
        /// </summary>
        public int GetG4ADMaxScenes()
        {
            if (Type == BiComDeviceType.AUTODOME_EASY_II ||
                Type == BiComDeviceType.MIC550IRSERIES_28X_DAYNIGHT ||
                Type == BiComDeviceType.MIC612 ||
                Type == BiComDeviceType.MIC7130)
            {
                return 99;
            }
            else if (Type == BiComDeviceType.MIC7230)
            {
                return 255;
            }
            // Family 785 is checked before 786, so a collection holding both reports 99 rather
            // than 64.
            if (m_subcomponentCollection.ContainsFamilyID(785))
            {
                return 99;
            }
            else if (m_subcomponentCollection.ContainsFamilyID(786))
            {
                return 64;
            }


            // Zero is returned when none of the listed types matched and neither 785 nor 786 is
            // present.
            return 0;
        }

        /// <summary>
        /// A head counts as colour when any of 822 to 825 is present. Is18xColor checks only 824
        /// and 825, so an 18X colour head also counts here.
        /// </summary>
        public bool IsColor()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 822, 823, 824, 825 });
        }

        /// <summary>
        /// The set includes the tier IDs 864 and 865. Any collection that passed a tier test in
        /// SetVG4AutoDomeType therefore reports day/night, even for a colour head.
        /// </summary>
        public bool IsDayNight()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 816, 817, 818, 819,
                                                                            820, 821, 834, 835,
                                                                            836, 837, 838, 839,
                                                                            840, 841, 848, 849,
                                                                            864, 865, 1310, 1311,
                                                                            4432, 4433, 4434, 4435 });
        }

        /// <summary>
        /// Same test as IsStandard: family 785.
        /// </summary>
        public bool IsIOAvailable()
        {
            return m_subcomponentCollection.ContainsFamilyID(785);
        }

        /// <summary>
        /// A one-element check, true when 865, the ID required by the 500 series tier, is present.
        /// </summary>
        public bool IsVCAAvailable()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 865 });
        }

        /// <summary>
        /// Inverted test: true unless family 787 or one of the fixed-head IDs 1308 to 1311 is
        /// present. A collection with none of these IDs therefore reports PTZ available.
        /// </summary>
        public bool IsPTZAvailable()
        {
            return !m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 787, 1308, 1309, 1310, 1311 });
        }

        /// <summary>
        /// Checks only the fixed-head IDs 1308 to 1311, which SetVG4AutoDomeType turns into the
        /// Fixed Colour and Fixed Day/Night types. IsUnity checks 787 instead, and IsPTZAvailable
        /// is false when either matches.
        /// </summary>
        public bool IsUnityHead()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 1308, 1309, 1310, 1311 });
        }

        /// <summary>
        /// For the eight DINION and FLEXIDOME partial-ID types, the standard comes from IntType's
        /// low byte: even means NTSC. For example 0x00B2 (178) is NTSC, while 0x00B1 (177) is not.
        /// </summary>
        public bool IsNTSC()
        {
            switch (Type)
            {
                case BiComDeviceType.NDN_498_P:
                case BiComDeviceType.NDN_498_P_IVA:
                case BiComDeviceType.NDC_455_P:
                case BiComDeviceType.NDC_455_P_IVA:
                case BiComDeviceType.NBN_498_P:
                case BiComDeviceType.NBN_498_P_IVA:
                case BiComDeviceType.NBC_455_P:
                case BiComDeviceType.NBC_455_P_IVA:
                    int type = (this.IntType & 0xFF);
                    return type % 2 == 0;
            }
            // Other types use family IDs, mostly the even member of each pair used in
            // SetVG4AutoDomeType, such as 816 here against 817 in IsPAL.
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 816, 820, 824, 836, 848, 850, 1308, 1310, 3404, 4432, 4434, 5968 });
        }

        /// <summary>
        /// Mirror of IsNTSC. For the same eight types an odd low byte means PAL, so exactly one of
        /// the two is true. For other types both can be false when the collection holds none of the
        /// listed IDs.
        /// </summary>
        public bool IsPAL()
        {
            switch (Type)
            {
                case BiComDeviceType.NDN_498_P:
                case BiComDeviceType.NDN_498_P_IVA:
                case BiComDeviceType.NDC_455_P:
                case BiComDeviceType.NDC_455_P_IVA:
                case BiComDeviceType.NBN_498_P:
                case BiComDeviceType.NBN_498_P_IVA:
                case BiComDeviceType.NBC_455_P:
                case BiComDeviceType.NBC_455_P_IVA:
                    int type = (this.IntType & 0xFF);
                    return type % 2 != 0;
            }
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 817, 821, 825, 837, 849, 1309, 1311, 3405 });
        }

        /// <summary>
        /// Same family-785 test as IsIOAvailable; 785 is the first ID that the 500 and 300 series
        /// tiers require.
        /// </summary>
        public bool IsStandard()
        {
            return m_subcomponentCollection.ContainsFamilyID(785);
        }

        /// <summary>
        /// 786 is the ID that the 200 series tier requires, and GetG4ADMaxScenes gives it 64
        /// scenes.
        /// </summary>
        public bool IsBasic()
        {
            return m_subcomponentCollection.ContainsFamilyID(786);
        }

        /// <summary>
        /// Checks 787 alone; the same ID also makes IsPTZAvailable false.
        /// </summary>
        public bool IsUnity()
        {
            return m_subcomponentCollection.ContainsFamilyID(787);
        }

        /// <summary>
        /// Both 836/837 and 848/849 count, in line with SetVG4AutoDomeType, which maps both pairs
        /// to the EL_36X types.
        /// </summary>
        public bool Is36XHead()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 836, 837, 848, 849 });
        }

        /// <summary>
        /// 824 and 825 are the pair that SetVG4AutoDomeType turns into the 18X colour types.
        /// </summary>
        public bool Is18xColor()
        {
            return m_subcomponentCollection.ContainsFamilyID_OR(new int[] { 824, 825 });
        }

        /// <summary>
        /// Delegates entirely to Is18xColor, so only heads with family 824 or 825 report support.
        /// </summary>
        public bool SupportShutterSpeedsBelow50()
        {
            return Is18xColor();
        }

        #endregion

    }
}
