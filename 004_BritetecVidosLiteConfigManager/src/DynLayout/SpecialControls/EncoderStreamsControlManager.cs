/*
 * Reads each selected camera's base operation modes, encoder profile assignments, per-profile
 * parameters, coder modes and capability tables. It keeps them in per-camera byte buffers and
 * nested dictionaries and turns them into values, value maps and enabled/visible states for up to
 * four streams of registered controls. Controls register under keys of the form "stream.control",
 * and StreamControls slots each one into a role for its stream. LoadValues issues the reads,
 * AddValue parses every answer into the caches, and the OnValuesLoaded override fills the controls
 * from those caches. User edits arrive through valueChanged handlers that patch the cached buffers
 * in place and refresh dependent controls, so SaveValues can write the buffers back whole along
 * with changed coder and parameter values. A stream whose mode is 0, or is described as a copy,
 * mirrors stream 1 and is shown disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Converters.Unicode;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using IComboBox = System.Windows.Forms.ComboBox;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Instances come from the factories in GetClassInfo. FinishControlCreation must run before
    /// LoadValues, because it replaces the empty Target with the parent view's targets and counts
    /// the devices that pass the version check LoadOperationMode depends on.
    /// </summary>
    public class EncoderStreamsControlManager : DynControlManager<object>
    {
        /// <summary>
        /// One entry of an encoder-profile resolution list as parsed by GetResolutions. ToString
        /// yields the "ID=label" pairs used in resolution value maps, so the ID part is what the
        /// resolution control holds as its value.
        /// </summary>
        public class Resolution
        {
            public uint ID;
            public uint Width;
            public uint Height;
            public byte Stream;
            public byte Coder;
            /// <summary>
            /// Set only for blocks whose codec field is 2 in GetResolutions; only such entries
            /// carry a meaningful Stream and Coder, and GetResolutionValueMap then keeps them just
            /// for the matching stream.
            /// </summary>
            public bool EncoderSpecific;

            /// <summary>
            /// Keys are rounded to three decimals the same way ToString rounds Width/Height, so
            /// exact-ratio lookups match. Several ratios share one label, for example 1.25 and
            /// 1.222 both give "5:4". Each Resolution instance builds its own copy of this table.
            /// </summary>
            private readonly Dictionary<decimal, string> aspectRatios = new Dictionary<decimal, string>
                {
                    {Math.Round(    1.1875m, 3), "19:16"},
                    {Math.Round(    1.25m, 3), "5:4"},
                    {Math.Round(1.2222222222222222222222222222m, 3), "5:4"},
                    {Math.Round(1.3333333333333333m, 3), "4:3"},
                    {Math.Round(1.4666666666666666666666666667m, 3), "4:3"},
                    {Math.Round(    0.80m, 3), "4:5"},
                    {Math.Round(          4m, 3), "4:1"},
                    {Math.Round(    0.75m, 3), "3:4"},
                    {Math.Round(    1.50m, 3), "3:2"},
                    {Math.Round(1.3714285714285714m, 3), "48:35"},
                    {Math.Round(1.3750000000000000m, 3), "11:8"},
                    {Math.Round(1.5555555555555556m, 3), "14:9"},
                    {Math.Round(    1.60m, 3), "16:10"},
                    {Math.Round(    1.75m, 3), "7:4"},
                    {Math.Round(    1.85m, 3), "37:20"},
                    {Math.Round(   1.875m, 3), "15:8"},
                    {Math.Round(1.8962962962962962962962962963m, 3), "256:135"},
                    {Math.Round(          2m, 3), "18:9"},
                    {Math.Round(2.1538461538461538461538461538m, 3), "28:13"},
                    {Math.Round(    2.20m, 3), "11:5"},
                    {Math.Round(    2.35m, 3), "47:20"},
                    {Math.Round(2.3703703703703704m, 3), "64:27"},
                    {Math.Round(2.3888888888888889m, 3), "43:18"},
                    {Math.Round(    2.40m, 3), "12:5"},
                    {Math.Round(    2.55m, 3), "51:20"},
                    {Math.Round(2.5925925925925926m, 3), "70:27"},
                    {Math.Round(2.6666666666666667m, 3), "8:3"},
                    {Math.Round(    2.76m, 3), "69:25"},
                    {Math.Round(3.5555555555555556m, 3), "32:9"},
                    {Math.Round(          3.6m, 3), "18:5"},
                    {Math.Round(          12m, 3), "12:1"},
                    {Math.Round(    1.00m, 3), "1:1"}
                };

            /// <summary>
            /// The uncropped text; GetResolutionValueMap compares it across cameras when resolution
            /// IDs differ, so its format must stay identical for equal resolutions.
            /// </summary>
            public override string ToString()
            {
                return ToString(false);
            }

            /// <summary>
            /// The ratio label is chosen in three steps: the exact table, then the tolerance
            /// ranges, then a two-decimal fallback. For example, 1280x960 gives 1.333 and "(4:3)".
            /// 1920x1080 gives 1.778, which is not in the table but lies inside 1.739–1.800, so
            /// "(16:9)". 1000x300 gives 3.333, matched nowhere, so "(3.33:1)".
            /// </summary>
            public string ToString(bool crop)
            {
                // The ranges catch ratios near 16:9 and 9:16 that three-decimal rounding leaves
                // outside the exact table. The first range containing the value wins, and the two
                // ranges do not overlap.
                Dictionary<string, RangeDecimal> customAspectRatio = new Dictionary<String, RangeDecimal>
                {
                    { "16:9", new RangeDecimal(1.739m,1.800m) },
                    { "9:16", new RangeDecimal(0.55m,0.58m) },
                };

                // A zero width or height stands for the device's best resolution and shows the
                // translated "Best" text with no ratio, e.g. "7=Best".
                String s = String.Format("{0}={1}", ID, Width == 0 || Height == 0 ? EncoderStreamsControlManager.tr("Best") : String.Format("{0} x {1}", Width, Height));
                if (Width != 0 && Height != 0)
                {
                    // Rounding here to three places is what lets the pre-rounded table keys match;
                    // without it a ratio such as 4/3 would never be found.
                    decimal currentAspectRatio = decimal.Round(((decimal)Width / (decimal)Height), 3);
                    if (aspectRatios.ContainsKey(currentAspectRatio))
                    {
                        s += String.Format(" ({0})", aspectRatios[currentAspectRatio]);
                    }
                    else
                    {
                        // check if range contains currentAspectRatio
                        string aspectRatio = string.Empty;
                        // Only reached when the exact table has no entry for the rounded ratio.
                        foreach (var x in customAspectRatio)
                        {
                            if (x.Value.InsideRange(currentAspectRatio))
                            {
                                aspectRatio = x.Key;
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(aspectRatio))
                        {
                            s += String.Format(" ({0})", aspectRatio);
                        }
                        else
                        {
                            // Format "0.00" prints the rounded ratio with two decimals, so 3.333
                            // becomes "3.33:1".
                            s += String.Format(" ({0:0.00}:1)", currentAspectRatio);
                        }
                    }

                    // The crop suffix is only added when dimensions are known, so "Best" entries
                    // never carry it.
                    if (crop)
                        s += " cropped";
                }

                return s;
            }

            /// <summary>
            /// ID, Width and Height are filled in after construction by GetResolutions; only the
            /// encoder-specific data is passed here.
            /// </summary>
            public Resolution(bool perEncoder, Byte stream = 0, Byte coder = 0)
            {
                EncoderSpecific = perEncoder;
                Stream = stream;
                Coder = coder;
            }
        }
        /// <summary>
        /// Holds the registered controls that play each role for one stream index. Every role
        /// starts as null and stays so until a matching control registers, so every accessor may
        /// return null and callers check before use.
        /// </summary>
        private class StreamControls
        {
            /// <summary>
            /// Key strings shared with control registration and with GetValue; changing one
            /// requires changing the matching case in GetValue and the name lists in m_controlsIDs.
            /// </summary>
            public const string StreamLimits = "StreamLimits";
            public const string StreamLimitsValueMap = "StreamLimitsValueMap";
            public const string TargetBitrateAttr = "targetBitRate";
            public const string MaxBitrateAttr = "maxBitRate";
            public const string MaxBitrateJPEGAttr = "maxBitRateJPEG";
            public const string ResolutionValue = "resolution";
            public const string FrameRateValue = "frameRate";
            public const string MaxBitrateValue = "mBitrate";
            public const string MaxBitrateJPEGValue = "mBitrateJPEG";
            public const string TargetBitrateValue = "tBitrate";
            public const string ResolutionValueMap = "resolutionValueMap";
            public const string ProfileValue = "profile";
            public const string ActiveProfileValue = "activeProfile";
            public const string MainPropertyValue = "value";
            public const string MainPropertyValueMap = "valueMap";
            public const string VCAOverlayVM = "vcaoverlayValueMap";
            public const string VCAOverlayDM = "vcaoverlayDisplayMap";
            public const string CoderValue = "coder";
            public const string CoderValueMap = "coderValueMap";
            public const string ProfileValueMap = "profileValueMap";
            public const string ActiveProfileValueMap = "activeProfileValueMap";
            public const string FrameRateValueMap = "frameRateValueMap";
            public const string GopStructureValueMap = "gopStructureValueMap";
            public const string StreamPrioritiesValueMap = "streamPrioritiesValueMap";


            /// <summary>
            /// Roles a control can play within one stream.
            /// </summary>
            public enum StreamControl
            {
                Coder,
                MainProperty,
                Profile,
                ActiveProfile,
                Resolution,
                MaxBitrate,
                MaxBitrateJPEG,
                TargetBitrate,
                FrameRate,
                StreamLimits
            }
            /// <summary>
            /// Pre-filled with every role so the indexer and the role properties never miss a key;
            /// Set and Remove only replace values.
            /// </summary>
            private Dictionary<StreamControl, IDynControl> m_controls = new Dictionary<StreamControl, IDynControl>
            {
                { StreamControl.StreamLimits, null },
                { StreamControl.Coder, null },
                { StreamControl.MainProperty, null},
                { StreamControl.Profile, null },
				{ StreamControl.ActiveProfile , null},
                { StreamControl.Resolution, null },
                { StreamControl.MaxBitrate, null },
                { StreamControl.MaxBitrateJPEG, null },
                { StreamControl.TargetBitrate, null },
                { StreamControl.FrameRate, null }
            };

            /// <summary>
            /// Each role is recognised by three names: the control name, the value key, and the
            /// value-map or attribute key. StreamLimits uses its name for all three.
            /// </summary>
            private Dictionary<StreamControl, string[]> m_controlsIDs = new Dictionary<StreamControl, string[]>
            {
                { StreamControl.StreamLimits, new string[]{ "streamLimits", "StreamLimits", "StreamLimits"} },
                { StreamControl.Coder, new string[]{ "Coder", CoderValue, CoderValueMap } },
                { StreamControl.MainProperty, new string[]{ "MainProperty", MainPropertyValue, MainPropertyValueMap } },
                { StreamControl.Profile, new string[]{ "ProfileID", ProfileValue, ProfileValueMap } },
                { StreamControl.ActiveProfile, new string[]{ "ActiveProfileID", ActiveProfileValue, ActiveProfileValueMap }},
                { StreamControl.Resolution, new string[]{ "Resolution", ResolutionValue, ResolutionValueMap } },
                { StreamControl.MaxBitrate, new string[]{ "MaxBitrate", MaxBitrateValue, MaxBitrateAttr} },
                { StreamControl.MaxBitrateJPEG, new string[]{ "MaxBitrateJPEG", MaxBitrateJPEGValue, MaxBitrateJPEGAttr} },
                { StreamControl.TargetBitrate, new string[]{ "TargetBitrate", TargetBitrateValue, TargetBitrateAttr} },
                { StreamControl.FrameRate, new string[]{ "FrameRate", FrameRateValue, FrameRateValueMap } }
            };

            /// <summary>
            /// Matches by reference identity. On failure sc is left at Coder, so only the boolean
            /// result tells whether a role was found.
            /// </summary>
            public bool TryMap(IDynControl c, out StreamControl sc)
            {
                sc = StreamControl.Coder;
                foreach (var kvp in m_controls)
                {
                    if (c == kvp.Value)
                    {
                        sc = kvp.Key;
                        return true;
                    }
                }
                return false;
            }

            public IDynControl Coder
            {
                get { return m_controls[StreamControl.Coder]; }
            }

            public IDynControl MainProperty
            {
                get { return m_controls[StreamControl.MainProperty]; }
            }

            public IDynControl Profile
            {
                get { return m_controls[StreamControl.Profile]; }
            }

            public IDynControl ActiveProfile
            {
                get { return m_controls[StreamControl.ActiveProfile]; }
            }

            public IDynControl Resolution
            {
                get { return m_controls[StreamControl.Resolution]; }
            }

            public IDynControl MaxBitrate
            {
                get { return m_controls[StreamControl.MaxBitrate]; }
            }

            public IDynControl MaxBitrateJPEG
            {
                get { return m_controls[StreamControl.MaxBitrateJPEG]; }
            }

            public IDynControl TargetBitrate
            {
                get { return m_controls[StreamControl.TargetBitrate]; }
            }

            public IDynControl FrameRate
            {
                get { return m_controls[StreamControl.FrameRate]; }
            }

            private IEnumerable<IDynControl> All
            {
                get
                {
                    return m_controls.Values.Where(value => value != null);
                }
            }

            /// <summary>
            /// The per-profile parameter controls of the stream. OnProfileChanged locks them during
            /// a reload and refreshes them afterwards. Null roles are dropped, so callers can
            /// iterate directly.
            /// </summary>
            public IEnumerable<IDynControl> EncoderProfileControls
            {
                get
                {
                    return (new IDynControl[] { Resolution, FrameRate, MaxBitrate, MaxBitrateJPEG, TargetBitrate }).Where(c => c != null);
                }
            }

            /// <summary>
            /// Indexer used by SaveValues to reach a role through the ControlToOpcode keys; it
            /// returns null for roles with no control.
            /// </summary>
            public IDynControl this[StreamControl key]
            {
                get
                {
                    return m_controls[key];
                }
            }

            /// <summary>
            /// Returns without change when key, control or its Info is null. For each role, each of
            /// its names is compared with the key, then with the text after the last '/' of
            /// ControlID, then with the text after the last '.' of ID. The first hit assigns the
            /// control and stops. Key "frameRate", or a ControlID ending in "/FrameRate", both
            /// place the control under FrameRate. A later control matching the same role replaces
            /// the earlier one.
            /// </summary>
            public void Set(IDynControl control, string key, AttributeInfo ai = null)
            {
                if ((key == null) || (control == null) || (control.Info == null))
                    return;

                foreach (var kvp in m_controlsIDs)
                {
                    foreach (var s in kvp.Value)
                    {
                        // The key test comes first, so a registration key decides the role even
                        // when the control's own IDs would name another one.
                        if ((key != null) && (key == s))
                        {
                            m_controls[kvp.Key] = control;
                            return;
                        }
                        if ((control.Info.ControlID != null) && (GetCidCtrlName(control.Info.ControlID) == s))
                        {
                            m_controls[kvp.Key] = control;
                            return;
                        }
                        if ((control.Info.ID != null) && (GetIdCtrlName(control.Info.ID) == s))
                        {
                            m_controls[kvp.Key] = control;
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the text after the last '/', the whole string when there is none, and "" for
            /// null or empty input. "a/b/Resolution" gives "Resolution".
            /// </summary>
            private string GetCidCtrlName(string val)
            {
                if (string.IsNullOrEmpty(val))
                    return "";

                var index = val.LastIndexOf('/');
                if (index < 0)
                    return val;

                return val.Substring(index + 1);
            }

            /// <summary>
            /// Same as GetCidCtrlName but splits on '.', so "1.resolution" gives "resolution" and
            /// "coder" stays "coder".
            /// </summary>
            private string GetIdCtrlName(string val)
            {
                if (string.IsNullOrEmpty(val))
                    return "";

                var index = val.LastIndexOf('.');
                if (index < 0)
                    return val;

                return val.Substring(index + 1);
            }

            /// <summary>
            /// Unlike Set, the ControlID and ID are matched by substring containment. A role is
            /// cleared only when it currently holds this very control, so removing a control never
            /// evicts a different one registered under the same role.
            /// </summary>
            public void Remove(IDynControl control, string key, AttributeInfo ai = null)
            {
                if ((key == null) || (control == null) || (control.Info == null))
                    return;

                foreach (var kvp in m_controlsIDs)
                {
                    foreach (var s in m_controlsIDs[kvp.Key])
                    {
                        if ((key != null) && (key == s))
                        {
                            // The identity check keeps a stale deregistration from clearing a role
                            // that a newer control already took over.
                            if (m_controls[kvp.Key] == control)
                            {
                                m_controls[kvp.Key] = null;
                                return;
                            }
                        }
                        if ((control.Info.ControlID != null) && (control.Info.ControlID.Contains(s)))
                        {
                            if (m_controls[kvp.Key] == control)
                            {
                                m_controls[kvp.Key] = null;
                                return;
                            }
                        }
                        if ((control.Info.ID != null) && (control.Info.ID.Contains(s)))
                        {
                            if (m_controls[kvp.Key] == control)
                            {
                                m_controls[kvp.Key] = null;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read per device from CMD_BASEOPERATIONMODETYPEREQ. CheckResolution switches to
        /// per-profile resolution values as soon as any target device reports UpperLimit.
        /// </summary>
        public enum BaseOperationModeType : ushort
        {
            NoBaseOperationSupported = 0,
            FixedResolution = 1,
            UpperLimit = 2
        }

        /// <summary>
        /// Values of the read coder setting and of the coder option lists. Value 0 (JPEG) also
        /// decides which bitrate controls are visible in SetValuesForRegistredControls. Labels come
        /// from CoderDiplayName.
        /// </summary>
        public enum CoderOperationMode : uint
        {
            JPEG = 0,
            H263 = 1,
            H264 = 2,
            H265 = 3,
            H265_no_bframes = 259
        }

        /// <summary>
        /// The number of target devices that passed the version check in FinishControlCreation.
        /// LoadOperationMode needs it to equal the device count. GetValue and UpdateStream fall
        /// back to the fixed opModeFW450 map when it is zero.
        /// </summary>
        private int m_fwVersionBe450;
        private bool m_controlInitialized;
        /// <summary>
        /// The control registered with ControlID "StreamLimits". Its value is every stream's mode
        /// packed as one BigInteger string; see OnStreamLimitChanged and GetH264Modes(out bool).
        /// </summary>
        private IDynControl StreamLimits;
        public const int InvalidProfile = -1;
        public const string EmptyIoError = "";
        private const int notaStream = -1;

        /// <summary>
        /// Shared by all instances and built lazily by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Short aliases for the opcodes. Being constants, several also serve as case labels and
        /// dictionary keys below, for example BaseFrameRate in AddValue.
        /// </summary>
        private const OpCode GopStructOpt = OpCode.CMD_GOPSTRUCTOPTIONS;
        private const OpCode MPEG4Names = OpCode.CMD_MPEG4NAMES;
        private const OpCode EncoderProfile = OpCode.CMD_ENCODERPROFILE;
        private const OpCode BaseOperationMode = OpCode.CMD_BASEOPERATIONMODE;
        private const OpCode BaseOperationModeCaps = OpCode.CMD_BASEOPERATIONMODECAPS;
        private const OpCode BaseOperationModeCapsVerbose = OpCode.CMD_BASEOPERATIONMODECAPSVERBOSE;
        private const OpCode FrameRate = OpCode.CMD_FR_MAX;
        private const OpCode MaxBitrate = OpCode.CMD_MAX_BITRATE;
        private const OpCode MaxBitrateJPEG = OpCode.CMD_MAX_BITRATEJPEG;
        private const OpCode TargetBitrate = OpCode.CMD_TARGET_BITRATE;
        private const OpCode GopStuct = OpCode.CMD_GOP_STRUCT;
        private const OpCode EncoderProfileParams = OpCode.CMD_ENCODERPROFILEPARAMS;
        private const OpCode BaseOperationModeTypeReq = OpCode.CMD_BASEOPERATIONMODETYPEREQ;
        private const OpCode EncProfileResolutionsOptions = OpCode.CMD_ENCPROFILERESOLUTIONS;
        private const OpCode MPEG4Resolution = OpCode.CMD_MPEG4RES;
        private const OpCode BaseFrameRate = OpCode.CMD_BASEFR_MAX;
        private const OpCode VidoInputFormat = OpCode.CMD_VIDOINPUTFORMAT;
        private const OpCode CoderOperationModeOptions = OpCode.CMD_CODEROPERATIONMODEOPTIONS;
        private const OpCode CoderOperationModeRead = OpCode.CMD_CODEROPERATIONMODEREAD;
        private const OpCode CoderSpecificEncProf = OpCode.CMD_VIDOCODERSPECIFICENCPROFILES;


        /// <summary>
        /// The profile numbers offered in every profile value map and requested when all profiles
        /// are loaded. On per-coder devices each is combined with a coder ID in the high byte.
        /// </summary>
        private static ushort[] encoderProfiles = new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// Shared labels reused by several HDModes entries.
        /// </summary>
        private static string res1280x720 = "1280 x 720";
        private static string res1920x1080 = "1920 x 1080";
        private static string res2592x1944 = "2592 x 1944";
        private static string res1280x960 = "1280 x 960";
        private static string res1440x1080 = "1440 x 1080";

        /// <summary>
        /// Stream indices. They key m_streamControls and both offset tables, and TryGetStreamID
        /// accepts only these four values.
        /// </summary>
        public static int S1 = 1;
        public static int S2 = 2;
        public static int S3 = 3;
        public static int S4 = 4;
        /// <summary>
        /// Placeholder name resolved per device by DynLayoutTools when the bitrate attributes are
        /// asked for.
        /// </summary>
        private static string targetBitRatePlaceholder = "targetBitRateForPlatform";

        /// <summary>
        /// Translated once when the type initializes. GetProfiles shows it as the -1 entry when a
        /// stream's profile number is 0.
        /// </summary>
        private static string configByOnvif = tr("Configured by ONVIF");
        /// <summary>
        /// Label format for profiles the devices gave no name for, producing e.g. "Profile 3".
        /// </summary>
        public static string profileN = tr("Profile {0}");
        // texts of the messages below
        private static string ProfileNotAvailMsg = tr("Encoder profile not available");
        private static string ValueRangeMsg = tr("Value out of range");
        private static string EncoderProfileNotFoundMsg = tr("Encoder profile not found");
        // DynControl.Set key/value that marks a control as changed
        private const string kAttrNameSilentState = "Changed";
        private const bool kAttrValChanged = true;
        /// <summary>
        /// GOP labels keyed by the byte value the devices use.
        /// </summary>
        private static Dictionary<byte, string> gopStructure = new Dictionary<byte, string>
		{
			{0, tr("IP")},
			{1, tr("IBP")},
			{2, tr("IBBP")},
			{3, tr("")},
		};

        /// <summary>
        /// Joins the first three labels into a value map, "0=IP|1=IBP|2=IBBP" before translation.
        /// </summary>
        private static string defGOP = String.Format("0={0}|1={1}|2={2}", gopStructure[0], gopStructure[1], gopStructure[2]);
        /// <summary>
        /// Captures the translated operation-mode map once, at type initialization. It is used when
        /// no target device passed the version check, so a later change of language does not affect
        /// this copy.
        /// </summary>
        private static string opModeFW450 = VALMAP_OPERATION_MODE;
        public static string VALMAP_OPERATION_MODE
        {
            get { return tr("1=H.264 BP+ (HW decoder)|3=H.264 MP Low Latency"); }
        }

        /// <summary>
        /// Every UI text of this class is translated in the "EncoderStreams" context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("EncoderStreams", text);
        }

        /// <summary>
        /// Labels for coder value maps. GetCoderModes falls back to the enum name for values not
        /// listed here.
        /// </summary>
        private static Dictionary<CoderOperationMode, String> CoderDiplayName = new Dictionary<CoderOperationMode, string>
                                                                                    {
                                                                                        {CoderOperationMode.H263, "H.263"},
                                                                                        {CoderOperationMode.H264, "H.264"},
                                                                                        {CoderOperationMode.H265, "H.265"},
                                                                                        {CoderOperationMode.JPEG, "JPEG"},
                                                                                        {CoderOperationMode.H265_no_bframes, "H.265 without B-Frames"},
                                                                                    };

        // byte offset of the encoder profile per stream index
        private static Dictionary<int, int> EncoderProfileOffset = new Dictionary<int, int>
        {
            { S1, 4 },
            { S2, 8 },
            { S3, 12 },
            { S4, 16 }
        };

        // byte offset of the base operation mode per stream index
        public static Dictionary<int, int> BaseOperationModeOffset = new Dictionary<int, int>
        {
            { S1, 0 },
            { S2, 4 },
            { S3, 8 },
            { S4, 12 }
        };
	        
        /// <summary>
        /// The fixed list of all four indices. Unlike ValidStreams, it does not depend on which
        /// controls registered.
        /// </summary>
        private static int[] validStreams = new int[] { S1, S2, S3, S4 };
        /// <summary>
        /// Maps fixed mode IDs to the resolution text shown when a stream's resolution is set by
        /// its mode. CheckResolution also counts membership here as an HD mode, which prevents the
        /// per-profile resolution from being used.
        /// </summary>
        private static Dictionary<uint, String> HDModes = new Dictionary<uint, string>
        {
            {4, res1280x720},
            {5, res1280x720},
            {6, res1920x1080},
            {7, res1280x720},
            {8, res1280x720},
            {9, res1920x1080},
            {11, res2592x1944},
            {15, res1280x960},
            {16, res1440x1080},
            {17, "1280 x 1024"},
            {18, "576 x 1024"},
            {19, res1280x720},
            {20, "2704 x 2032"},
            {21, "2992 x 1680"},
            {22, "3840 x 2160"},
            {23, "4000 x 3000"},
            {24, "3584 x 2016"},
            {25, "800 x 600"},
            {26, "1024 x 768"},
            {27, res1280x960},
            {28, "1600 x 1200"},
            {29, "3648 x 2160"},
            {30, "2640 x 2640"},
            {31, "1792 x 1792"},
            {32, "1024 x 1024"},
            {33, "800 x 800"},
            {34, "1536 x 864"},
            {35, "2560 x 1440"},
            {36, "2560 x 960"},
            {37, "3648 x 1080"},
            {38, "1824 x 1080"},
            {39, "1824 x 540"},
            {40, "1280 x 480"},
            {41, "1536 x 1536"},
            {42, "800 x 800"},
            {43, "768 x 768"},
            {44, "768 x 288"},
            {45, "2048 x 1152"},
            {46, "2688 x 800"},
            {47, "672 x 200"},
            {48, "608 x 360"},
            {49, "640 x 240"},
            {50, "768 x 576"},
            {51, "3584 x 504"},
            {52, "640 x 480"},
            {53, "2992 x 1680"},
            {54, "2704 x 2032"},
            {55, "2640 x 2640"},
            {56, "1792 x 1792"},
            {57, "1824 x 1080"},
            {58, "1216 x 720"},
            {59, "1280 x 1024"},
            {60, "2048 x 1536"},
            {61, "1920 x 1080"},
            {62, "1920 x 1080"},
            {63, "3072 x 1728"},
            {64, "3072 x 1728"},
            {65, "2688 x 1512"},
            {66, "2304 x 1296"},
            {67, "2688 x 1512"},
            {68, "2304 x 1296"},
            {69, "Dual SD"},
            {70, "3264 x 1840"},
            {71, "3264 x 1840"},
            {72, "480 x 480 + 1024 x 1024"},
            {73, "1280 x 720 + 640 x 360"},
            {74, "1920 x 1080 + 176 x 120"},
            {75, "3840 x 2160"},
            {76, "3840 x 2160"},
            {77, "3584 x 2016"},
            {78, "3264 x 1840"},
            {79, "3072 x 1728"},
            {80, "3584 x 2016"},
            {81, "3584 x 2016"},
            {82, "1920 x 1440"},
            {83, "2720 x 1528"},
            {84, "2720 x 1528"},
            {85, "1440 x 1440"},
            {86, "2688 x 1520"},
            {87, "2688 x 1520"},
            {88, "1920 x 1080"},
            {89, "1920 x 1080"},
            {90, "1280 x 720"},
            {91, "1536 x 864"}
        };

        /// <summary>
        /// Mode IDs that CheckResolution counts as SD; any of them lets the stream's resolution
        /// come from the encoder profile.
        /// </summary>
        private static uint[] SDModes = new uint[] { 1, 2, 3, 10, 12, 13, 14 };

        /// <summary>
        /// Maps opcode, then camera, then profile descriptor to a value for each per-profile
        /// parameter and for the read coder mode. AddValue and ParseEncoderParams fill it, the
        /// change handlers edit it in place, and SaveValues writes it back. Reset empties the
        /// innermost dictionaries but keeps the camera keys.
        /// </summary>
        private Dictionary<OpCode, Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, Dictionary<ushort, uint>>> ProfileContainers = new Dictionary<OpCode, Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, Dictionary<ushort, uint>>>
		{
			{MaxBitrate, new Dictionary<Camera, Dictionary<ushort, uint>>() },
            {MaxBitrateJPEG, new Dictionary<Camera, Dictionary<ushort, uint>>() },
            {TargetBitrate, new Dictionary<Camera, Dictionary<ushort, uint>>() },
            {FrameRate, new Dictionary<Camera, Dictionary<ushort, uint>>() },
			{MPEG4Resolution, new Dictionary<Camera, Dictionary<ushort, uint>>() },
			{CoderOperationModeRead, new Dictionary<Camera, Dictionary<ushort, uint>>() },
            {GopStuct, new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, Dictionary<ushort, uint>> ()},
		};

        /// <summary>
        /// Per-camera single values for input format and base frame rate. AddValue stores them only
        /// when the answer is tagged with a camera.
        /// </summary>
        private Dictionary<OpCode, Dictionary<Camera, uint>> CameraContainers = new Dictionary<OpCode, Dictionary<Camera, uint>>
        {
            {VidoInputFormat, new Dictionary<Camera, uint>() },
            {BaseFrameRate, new Dictionary<Camera, uint>() }
        };

        /// <summary>
        /// Starts empty and is replaced in FinishControlCreation by the parent view's targets;
        /// every load and save iterates its devices and cameras.
        /// </summary>
        private IoTarget Target = new IoTarget();

        private Dictionary<string, string> m_attributeMap = new Dictionary<string, string>();
        /// <summary>
        /// Profile names per camera and descriptor. GetProfiles reads them to label the profile
        /// value map.
        /// </summary>
        private Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, Dictionary<ushort, string>> m_mpeg4Names = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.Camera, Dictionary<ushort, string>>();

        /// <summary>
        /// Raw encoder-profile buffer per camera, holding each stream's profile number as four
        /// bytes at EncoderProfileOffset. SetEncoderProfile edits it in place and SaveValues writes
        /// it back whole.
        /// </summary>
        private Dictionary<Camera, byte[]> m_encoderProfile = new Dictionary<Camera, byte[]>();
        /// <summary>
        /// Raw mode buffer per camera, four bytes per stream at BaseOperationModeOffset. Its Count
        /// is compared with the camera count in many places to tell whether every camera answered.
        /// </summary>
        private Dictionary<Camera, byte[]> m_baseOperationMode = new Dictionary<Camera, byte[]>();
        private Dictionary<IDevice, byte[]> m_gopStructOpt = new Dictionary<IDevice, byte[]>();
        /// <summary>
        /// Per device, whether profile descriptors carry the video coder ID in their high byte. A
        /// missing entry reads as false through TryGetValue.
        /// </summary>
        private Dictionary<IDevice, bool> m_profilePerCoder = new Dictionary<IDevice, bool>();

        /// <summary>
        /// Capability tables per camera. Their StreamCount bounds stream propagation and the
        /// building of the mode value maps.
        /// </summary>
        private Dictionary<Camera, H264OperationModeCaps> m_h264OperationModeCaps = new Dictionary<Camera, H264OperationModeCaps>();
        /// <summary>
        /// Mode descriptions from the verbose capability read, keyed by mode ID; the first
        /// description seen for an ID is kept.
        /// </summary>
        private Dictionary<uint, EncModeDesc> m_encModeDesc = new Dictionary<uint, EncModeDesc>();
        /// <summary>
        /// Per camera and coder ID, the coder values the device offers.
        /// </summary>
        private Dictionary<Camera, Dictionary<ushort, uint[]>> m_coderOperationModeOptions = new Dictionary<Camera, Dictionary<ushort, uint[]>>();
        /// <summary>
        /// Per camera, the integer list from CMD_CAMERAINFOPRO; entry n-1 is shown as stream n's
        /// active profile.
        /// </summary>
        private Dictionary<Camera, List<int>> m_encCurrentProfile = new Dictionary<Camera, List<int>>();

        /// <summary>
        /// Parameter reads issued for each active profile descriptor, both by LoadEncoderSettings
        /// and by the forwarded loads in LoadEncoderSettingsAsync.
        /// </summary>
        OpCode[] profileCommands = new OpCode[]
        {
            OpCode.CMD_MPEG4RES,
            OpCode.CMD_MAX_BITRATE,
            OpCode.CMD_MAX_BITRATEJPEG,
            OpCode.CMD_TARGET_BITRATE,
            OpCode.CMD_FR_MAX,
            OpCode.CMD_GOP_STRUCT
        };

        /// <summary>
        /// Roles whose changed value SaveValues writes to each camera's active descriptor.
        /// Resolution is listed here but not in profileOpCodes, so it is saved per profile while
        /// its displayed value comes through GetValue.
        /// </summary>
        private Dictionary<StreamControls.StreamControl, OpCode> ControlToOpcode = new Dictionary<StreamControls.StreamControl, OpCode>
        {
            {StreamControls.StreamControl.Resolution, OpCode.CMD_MPEG4RES },
            {StreamControls.StreamControl.FrameRate, OpCode.CMD_FR_MAX },
            {StreamControls.StreamControl.MaxBitrate, OpCode.CMD_MAX_BITRATE},
            {StreamControls.StreamControl.MaxBitrateJPEG, OpCode.CMD_MAX_BITRATEJPEG},
            {StreamControls.StreamControl.TargetBitrate, OpCode.CMD_TARGET_BITRATE}
        };

        /// <summary>
        /// Resolution lists per camera from CMD_ENCPROFILERESOLUTIONS. GetResolutionValueMap builds
        /// the list from them only when every target camera has one.
        /// </summary>
        private Dictionary<Camera, Resolution[]> m_mpeg4Resolutions = new Dictionary<Camera, Resolution[]>();
        /// <summary>
        /// Per device, the answer to CMD_BASEOPERATIONMODETYPEREQ; GetResolution treats it as
        /// multiple unless every device answered with the same type.
        /// </summary>
        private Dictionary<IDevice, BaseOperationModeType> m_baseOperationModeType = new Dictionary<IDevice, BaseOperationModeType>();

        /// <summary>
        /// One slot set per stream index, created up front so lookups by S1..S4 never miss.
        /// </summary>
        private Dictionary<int, StreamControls> m_streamControls = new Dictionary<int, StreamControls>
        {
            { S1, new StreamControls() },
            { S2, new StreamControls() },
            { S3, new StreamControls() },
            { S4, new StreamControls() }
        };

        /// <summary>
        /// Roles whose displayed value comes straight from ProfileContainers for the active
        /// descriptor, and which OnProfileValueChanged writes back into those containers.
        /// </summary>
        private Dictionary<StreamControls.StreamControl, OpCode> profileOpCodes = new Dictionary<StreamControls.StreamControl, OpCode>
        {
            { StreamControls.StreamControl.MaxBitrate, OpCode.CMD_MAX_BITRATE },
            { StreamControls.StreamControl.MaxBitrateJPEG, OpCode.CMD_MAX_BITRATEJPEG },
            { StreamControls.StreamControl.TargetBitrate, OpCode.CMD_TARGET_BITRATE },
            { StreamControls.StreamControl.FrameRate, OpCode.CMD_FR_MAX },
        };
	        


        public EncoderStreamsControlManager()
        {
        }

        /// <summary>
        /// Maps each overlay capability flag to an index into m_valuemapPermanentMetadataDisplay;
        /// the same index is the value stored in the overlay value map.
        /// </summary>
        private Dictionary<RcppTools.ConfDeviceCapabilities.VcaOverlayEn, int> m_vcaOverlayToVMMD = new Dictionary<RcppTools.ConfDeviceCapabilities.VcaOverlayEn, int>
        {
            { VcaOverlayModeOff, 0 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.On, 1 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.PrivacyMode, 2 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP13, 3 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP14, 4 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.Vehicles, 5 },
            { RcppTools.ConfDeviceCapabilities.VcaOverlayEn.Persons, 6 },
        };
        /// <summary>
        /// Off is the zero flag. The overlay value map always lists it first and skips it in the
        /// capability loop, since a zero flag would match no device.
        /// </summary>
        private const RcppTools.ConfDeviceCapabilities.VcaOverlayEn VcaOverlayModeOff = 0;

        /// <summary>
        /// Overlay labels by the index from m_vcaOverlayToVMMD.
        /// </summary>
        Dictionary<int, string> m_valuemapPermanentMetadataDisplay = new Dictionary<int, string>
        {
            {0, tr("Off")},
            {1, tr("On")},
            {2, tr("Privacy mode: Pixel block")},
            {3, tr("Privacy mode: Full anonymization")},
            {4, tr("Privacy mode: Face anonymization")},
            {5, tr("Privacy mode: Vehicle anonymization")},
            {6, tr("Privacy mode: People anonymization")},
        };

        /// <summary>
        /// Every instance reports the shared class description.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Builds the shared ClassInfo on first use. Both the desktop and the web factory return a
        /// fresh manager and ignore the passed attributes.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("EncoderStreamsControlManager");
                m_classInfo.createControl = delegate(Attributes a)
                {
                    return new EncoderStreamsControlManager();
                };
                m_classInfo.createWebControl = delegate(Attributes a)
                {
                    return new EncoderStreamsControlManager();
                };
            }

            return m_classInfo;
        }


        /// <summary>
        /// Sends one read per device for each descriptor and counts each in m_requestCount. Answers
        /// arrive in AddValue with tag as the ValueOptions tag. A tag that is not a camera makes
        /// AddValue apply the value to all selected cameras of the device.
        /// </summary>
        public void LoadDeviceValue(OpCode opcode, object tag, params ushort[] numDesc)
        {
            foreach (var device in Target.Devices)
            {
                foreach (var d in numDesc)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(opcode, d, new ValueOptions(this, tag));
                }
            }
        }

        /// <summary>
        /// One read per target camera, using the camera ID as descriptor and the camera as tag, so
        /// AddValue stores the answer for that camera only.
        /// </summary>
        public void LoadVideoLineValue(OpCode opcode, object val = null)
        {
            foreach (Camera cam in Target.Cameras)
            {
                m_requestCount++;
                cam.Device.ReadDeviceValue(opcode, (ushort)cam.ID, val,
                    RcpPlusValue.GetRcppDataType(opcode),
                    new ValueOptions(this, cam)
                    );
            }
        }

        /// <summary>
        /// Proceeds only when every target device passed the version check counted in
        /// FinishControlCreation; on false, LoadValues ends the load without any other reads.
        /// </summary>
        private bool LoadOperationMode()
        {

            if (m_fwVersionBe450 != Target.Devices.Count())
            {
                return false;
            }

            LoadVideoLineValue(OpCode.CMD_BASEOPERATIONMODE);

            // The verbose capability read fills m_encModeDesc and is requested only when every
            // device's SWVersionInt is at least 1632. Without it, mode names and copy detection
            // rely on the fixed tables alone.
            if (Target.Devices.All(dev => dev.SWVersionInt >= 1632))
            {
                LoadVideoLineValue(OpCode.CMD_BASEOPERATIONMODECAPSVERBOSE);
            }

            if (m_fwVersionBe450 == Target.Devices.Count())
            {
                LoadVideoLineValue(OpCode.CMD_BASEOPERATIONMODECAPS);
            }

            return true;
        }

        /// <summary>
        /// Skipped unless the device supports individual coder modes. For streams 1 through streams
        /// it reads the current coder value and the option list under the camera's coder ID for
        /// that stream. The stream count comes from the capability table handled in AddValue.
        /// </summary>
        private void LoadCoderSettings(Camera camera, int streams)
        {
            if (!GetIndividualCoderMode(camera.Device))
                return;
            

            for (var stream = 1; stream <= streams; stream++)
            {
                var coderId = camera.GetVideoCoderId(stream);
                m_requestCount++;
                camera.Device.ReadDeviceValue(OpCode.CMD_CODEROPERATIONMODEREAD, coderId, new ValueOptions(this, camera));

                m_requestCount++;
                camera.Device.ReadDeviceValue(OpCode.CMD_CODEROPERATIONMODEOPTIONS, coderId, new ValueOptions(this, camera));
            }
        }

        /// <summary>
        /// Runs in two passes. Names are read for every profile descriptor (onlyActive false), so
        /// the profile value map can label all profiles. Parameters are read only for descriptors
        /// currently assigned to a stream.
        /// </summary>
        private void LoadEncoderSettings(IDevice device)
        {
            OpCode[] commands = profileCommands;

            foreach (var f in GetEncoderSettingsNumDesc(device, false))
            {
                foreach (var d in f.Value)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(OpCode.CMD_MPEG4NAMES, d, new ValueOptions(this, f.Key));
                }
            }

            

            foreach (var encoderProfile in GetEncoderSettingsNumDesc(device, true))
            {
                foreach (var nd in encoderProfile.Value)
                {
                    foreach (var opcode in commands)
                    {
                        if (opcode == OpCode.CMD_MPEG4NAMES)
                            continue;

                        // The GOP read is left out for devices whose frame rate does not depend on
                        // it, which also keeps UpdateFrameRateState from waiting on values it will
                        // not use for them.
                        if ( opcode == OpCode.CMD_GOP_STRUCT && !FrameRateDependsOnGob(device))
                        {
                            continue;
                        }

                        m_requestCount++;
                        device.ReadDeviceValue(opcode, nd, new ValueOptions(this, encoderProfile.Key));
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the active profile parameters of every device through ValueForwarderLoadTask
        /// and runs continueWith once, after the last queued device finishes. Each device is
        /// removed from loadList by its own callback. The closing onLoaded(null) runs the
        /// continuation right away when no device had anything to load. Clearing continueWith under
        /// the lock keeps it from running twice.
        /// </summary>
        private void LoadEncoderSettingsAsync(Action continueWith)
        {
            List<IDevice> loadList = new List<IDevice>();
            Action<IDevice> onLoaded =
                d =>
                {
                    lock (loadList)
                    {
                        if (d != null)
                        {
                            loadList.Remove(d);
                        }

                        if (loadList.Count() == 0)
                        {
                            if (continueWith != null)
                            {
                                continueWith();
                                continueWith = null;
                            }
                        }
                    }
                };


            // Kept per device so the callback can map each returned descriptor back to the camera
            // or device tag it was requested for.
            Dictionary<IDevice, Dictionary<object, ushort[]>> numDesc = new Dictionary<IDevice, Dictionary<object, ushort[]>>();
            foreach (var device in Target.Devices)
            {
                var opCodes = profileCommands;
                var encoderSettings = GetEncoderSettingsNumDesc(device, true);
                numDesc.Add(device, encoderSettings);

                // All active descriptors of the device are merged into one list, so each opcode is
                // forwarded once per device.
                List<ushort> allNumDesc = new List<ushort>();
                foreach (var x in encoderSettings)
                {
                    allNumDesc.AddRange(x.Value);
                }

                var forwardValues = new List<ForwarderValue>();
                // A device with no active descriptors gets no forward values and is never queued,
                // so it cannot hold up the continuation.
                if (encoderSettings.Count > 0)
                {
                    foreach (var opCode in opCodes)
                    {
                        forwardValues.Add(new ForwarderValue(opCode, allNumDesc));
                    }
                }
                

                if (forwardValues.Count > 0)
                {
                    lock (loadList)
                    {
                        loadList.Add(device);
                    }

                    // For each forwarded opcode, the device's cached value is split by descriptor
                    // and fed through AddValue as if it were a normal answer. RequestCount is
                    // raised first so the receive count raised in AddValue stays paired with a
                    // request.
                    new ValueForwarderLoadTask(this, device, forwardValues, 
                        (d, a) =>
                        {
                            Dictionary<object, ushort[]> deviceNumDesc;
                            numDesc.TryGetValue(d, out deviceNumDesc);

                            foreach (var x in a.Values)
                            {
                                RcpPlusValue allCoder = device.GetDeviceValue(x.Value.OpCode);
                                foreach (var nd in x.Value.NumDesciptors)
                                {
                                    ushort srcNumDesc = (ushort) nd;

                                    // A descriptor shared by several cameras maps to the first tag
                                    // found that lists it; a null tag makes AddValue spread the
                                    // value over all selected cameras.
                                    object tag = null;
                                    foreach (var dnd in deviceNumDesc)
                                    {
                                        if (dnd.Value.Contains(srcNumDesc))
                                        {
                                            tag = dnd.Key;
                                            break;
                                        }
                                    }

                                    object val;
                                    // Descriptors the device value has no entry for are skipped
                                    // silently and count neither as requested nor as received.
                                    if (allCoder != null && allCoder.TryGetValue(srcNumDesc, out val))
                                    {
                                        var vo = new ValueOptions(this, tag);
                                        vo.Device = device;
                                        RequestCount++;
                                        AddValue(RcpPlusValue.GetCmd(x.Value.OpCode, srcNumDesc), val, vo);
                                    }
                                }
                            }

                            onLoaded(d);
                        });
                }
            }

            // Covers the case where nothing was queued, so the continuation still runs.
            onLoaded(null);
        }

        /// <summary>
        /// Without per-coder profiles, asking for all profiles gives one entry keyed by the device
        /// with descriptors 1..8. Asking for active ones gives, per selected camera, the distinct
        /// profile numbers of streams that have a Profile control. With per-coder profiles each
        /// descriptor carries the stream's coder ID in its high byte, so coder 1 yields
        /// 0x0101..0x0108 (257..264) for all profiles. Cameras without a profile buffer yet get an
        /// empty array.
        /// </summary>
        private Dictionary<object, ushort[]> GetEncoderSettingsNumDesc(IDevice device, bool onlyActive)
        {
            bool perCoder;
            m_profilePerCoder.TryGetValue(device, out perCoder);

            Dictionary<object, ushort[]> numDesc = new Dictionary<object, ushort[]>();

            if (!perCoder)
            {
                if (!onlyActive)
                {
                    return new Dictionary<object, ushort[]> { {device, encoderProfiles } };
                }

                foreach (var vc in SelectedCameras(device))
                {
                    var profiles = new List<ushort>();
                    foreach (var kvp in ValidStreams)
                    {
                        ushort profile;
                        // Only streams whose buffer slot can be read contribute, so a camera whose
                        // profile answer is short or missing adds fewer descriptors.
                        if (TryGetEncoderPreset(vc, kvp.Key, out profile))
                        {
                            profiles.Add(profile);
                        }
                    }

                    numDesc.Add(vc, profiles.Distinct().ToArray());

                }

                return numDesc;
            }

            foreach (var v in SelectedCameras(device))
            {
                List<ushort> custom = new List<ushort>();

                foreach (var stream in ValidStreams)
                {
                    if (!onlyActive)
                    {
                        // Each of the eight profiles is combined with this stream's coder ID;
                        // Distinct then removes repeats when several streams share a coder.
                        encoderProfiles.ToList().ForEach(desc => custom.Add((ushort)(desc | (v.GetVideoCoderId(stream.Key) << 8))));
                    }
                    else
                    {
                        ushort ap;
                        if (TryGetEncoderPreset(v, stream.Key, out ap))
                        {
                            custom.Add(ap);
                        }

                    }

                }
                numDesc.Add(v, custom.Distinct().ToArray());
            }

            return numDesc;
        }

        /// <summary>
        /// Reads the four-byte profile number for the stream from the camera's buffer and narrows
        /// it to 16 bits. It returns false when no buffer has arrived or the buffer is too short.
        /// streamId must be one of S1..S4, because the offset lookup throws for other keys. The
        /// result is the descriptor under which ProfileContainers and m_mpeg4Names store that
        /// profile's values.
        /// </summary>
        private bool TryGetEncoderPreset(Camera v, int streamId, out ushort profileDescriptor)
        {
            profileDescriptor = 0;
            byte[] ep;
            // each encoder profile block is 4 byte long
            if (!m_encoderProfile.TryGetValue(v, out ep) || ep == null)
            {
                return false;
            }

            // Stream 4's slot ends at byte 20, so a 16-byte buffer serves streams 1 to 3 and
            // rejects stream 4.
            if (EncoderProfileOffset[streamId] + 4 > ep.Length)
            {
                return false;
            }

            profileDescriptor = (ushort)ConvertArray.ToUInt32(ep, EncoderProfileOffset[streamId]);

            bool perCoder = false;
            if (m_profilePerCoder.TryGetValue(v.Device, out perCoder) && perCoder)
            {
                // On per-coder devices the coder ID goes into the high byte, so profile 3 on coder
                // 2 becomes 0x0203 = 515.
                profileDescriptor = (ushort)(profileDescriptor | (ushort)(v.GetVideoCoderId(streamId) << 8));
            }

            return true;
        }

        /// <summary>
        /// Only streams that have a registered Profile control, unlike the static validStreams
        /// list.
        /// </summary>
        private IEnumerable<KeyValuePair<int, StreamControls>> ValidStreams
        {
            get
            {
                return from s in m_streamControls where s.Value.Profile != null select s;
            }
        }

        /// <summary>
        /// Every read below raises m_requestCount, and every answer is counted in AddValue or in
        /// the encoder-profile callback. This keeps requests and receipts paired, including the
        /// follow-up reads issued from within answers.
        /// </summary>
        public override void LoadValues()
        {

            // Reset clears all caches first so values from an earlier selection do not mix into
            // the containers.
            Reset();
            BeginLoad();

            if (!m_controlInitialized)
            {
                m_controlInitialized = true;
            }

            // Mode data is only needed when a stream-limit or main-mode control exists. If not
            // every device passed the version check, the load ends here and nothing else is
            // requested.
            if (StreamLimits != null || m_streamControls.Any(sc => sc.Value.MainProperty != null))
            {
                if (!LoadOperationMode())
                {
                    EndLoad();
                    return;
                }
            }



            if (m_streamControls.Any(sc => sc.Value.FrameRate != null))
            {
                // Devices below 0x710 also report the input format, which GetResolutionValueMap
                // uses for cameras without common capabilities.
                if (Target.Devices.Where(d => d.SWVersionInt < 0x710).Count() > 0)
                {
                    LoadVideoLineValue(OpCode.CMD_VIDOINPUTFORMAT);
                }

                // Base frame rate is read for each physical camera. A device whose selected
                // cameras are all virtual lines is collected in lines and read later through one
                // of its physical cameras.
                List<IDevice> lines = new List<IDevice>();
                foreach (var c in Target.Cameras)
                {
                    if (c.Device.SWVersionInt >= 0x550)
                    {
                        if (c.VirtualLine)
                        {
                            if (!lines.Contains(c.Device))
                            {
                                lines.Add(c.Device);
                            }
                        }
                        else
                        {
                            // A physical camera of the same device takes the device off the list,
                            // since its own read below already covers it.
                            lines.Remove(c.Device);

                            m_requestCount++;
                            c.Device.ReadDeviceValue(
                                OpCode.CMD_BASEFR_MAX,
                                (ushort)c.ID, null,
                                RcpPlusValue.GetRcppDataType(OpCode.CMD_BASEFR_MAX),
                                new ValueOptions(this, c)
                            );

                            // Fills m_encCurrentProfile for the active-profile display; AddValue
                            // keeps only the first answer per camera.
                            m_requestCount++;
                            c.Device.ReadDeviceValue(
                                OpCode.CMD_CAMERAINFOPRO,
                                (ushort) c.ID, null,
                                RcpPlusValue.GetRcppDataType(OpCode.CMD_CAMERAINFOPRO),
                                new ValueOptions(this, c)
                            );
                        }
                    }
                }

                // Each remaining device is read through its first non-virtual camera, which need
                // not be in the target; AddValue stores the answer under that camera.
                if (lines.Count() > 0)
                {
                    lines = new List<IDevice>(lines.Distinct());
                    foreach (var c in lines)
                    {
                        foreach (var x in c.Camera.Values)
                        {
                            var cam = x as Camera;
                            if (cam != null && !cam.VirtualLine)
                            {
                                m_requestCount++;
                                cam.Device.ReadDeviceValue(
                                    OpCode.CMD_BASEFR_MAX,
                                    (ushort)cam.ID,
                                    null,
                                    RcpPlusValue.GetRcppDataType(OpCode.CMD_BASEFR_MAX),
                                    new ValueOptions(this, cam)
                                );
                                break;
                            }
                        }
                    }
                }
            }

            // The profile buffers are needed by every profile-dependent value, so they are read
            // per camera as soon as any stream has a Profile control.
            if (m_streamControls.Any(sc => sc.Value.Profile != null))
            {
                foreach (Camera cam in Target.Cameras)
                {
                    m_requestCount++;
                    var vo = new ValueOptions(this, cam);
                    cam.Device.ReadDeviceValue(OpCode.CMD_ENCODERPROFILE, (ushort)cam.ID, null, RcpPlusValue.GetRcppDataType(OpCode.CMD_ENCODERPROFILE), vo);
                    // The callback counts the answer itself and stores the buffer. The answer that
                    // completes the set of selected cameras for a device issues that device's
                    // follow-up reads. On error it goes to RWError instead and stores nothing.
                    vo.Callback = (id, val, voe) =>
                    {
                        if (voe.Error)
                        {
                            RWError(id, voe);
                        }
                        else
                        {
                            var camera = voe.Tag as Camera;
                            ReceivedCount++;
                            m_encoderProfile[camera] = val as byte[];
                            // Follow-ups wait for all cameras of the device because
                            // GetEncoderSettingsNumDesc needs every camera's profile buffer to
                            // know the active descriptors.
                            if (SelectedCameras(camera.Device).All(c => m_encoderProfile.ContainsKey(c)))
                            {
                                // Devices at 0x650 or newer are asked for the mode type and for
                                // whether profiles are per coder. The per-coder answer in AddValue
                                // then starts LoadEncoderSettings.
                                if (camera.Device.SWVersionInt >= 0x650)
                                {
                                    m_requestCount++;
                                    camera.Device.ReadDeviceValue(
                                        OpCode.CMD_BASEOPERATIONMODETYPEREQ,
                                        0, new ValueOptions(this, null));

                                    m_requestCount++;
                                    camera.Device.ReadDeviceValue(
                                        OpCode.CMD_VIDOCODERSPECIFICENCPROFILES,
                                        0, new ValueOptions(this, null));
                                }
                                else
                                {
                                    // Older devices are marked as not per coder and load their
                                    // parameters immediately.
                                    m_profilePerCoder.Add(camera.Device, false);
                                    LoadEncoderSettings(camera.Device);
                                }
                            }
                        }

                        // The receive check runs on both the success and the error path.
                        CheckReceiveStatus();
                    };
                }
            }


            // Resolution lists are requested per camera on devices at 0x650 or newer; other
            // cameras leave GetResolutionValueMap on its fallback paths.
            foreach (var cam in Target.Cameras)
            {
                if (cam.Device.SWVersionInt >= 0x650)
                {
                    m_requestCount++;
                    cam.Device.ReadDeviceValue(OpCode.CMD_ENCPROFILERESOLUTIONS, (ushort) cam.ID,
                        new ValueOptions(this, cam));
                }
            }
            

            EndLoad();

        }

        /// <summary>
        /// Writes one value per camera, with getVal choosing it; a null from getVal is passed on to
        /// WriteDeviceValue as is.
        /// </summary>
        public void SaveVideoLineValue(OpCode opcode, Func<Camera, object> getVal)
        {
            foreach (Camera cam in Target.Cameras)
            {
                m_requestCount++;
                // Setting bit 0 turns the opcode into the odd form that every write in this class
                // uses. Because opcode is reassigned, later iterations already see the odd value.
                if ((uint)opcode % 2 != 1)
                {
                    opcode = (OpCode)((uint)opcode | 1);
                }
                cam.Device.WriteDeviceValue(opcode, (ushort)cam.ID,
                    getVal(cam),
                    new ValueOptions(this, cam)
                    );
            }
        }

        /// <summary>
        /// Device-wide counterpart of SaveVideoLineValue, writing the same value and descriptor to
        /// every target device.
        /// </summary>
        public void SaveValue(OpCode opcode, object val, ushort numDesc)
        {
            foreach (var device in Target.Devices)
            {
                m_requestCount++;
                if ((uint)opcode % 2 != 1)
                {
                    opcode = (OpCode)((uint)opcode | 1);
                }
                device.WriteDeviceValue(opcode, numDesc, val, new ValueOptions(this, null));
            }
        }

        /// <summary>
        /// Writes in a fixed order: coder values, then the mode buffers, then the profile buffers,
        /// then the per-profile parameters. The parameters are addressed through the descriptors in
        /// the profile buffers, so those must be current.
        /// </summary>
        public override void SaveValues()
        {
            // Nothing is written, and the save is not begun, when the parent view has no devices.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null ||
                Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
                return;

            BeginSave();
            var profileSaved = false;
            // Runs over all four stream indices; streams without a coder control are skipped by
            // the null check.
            foreach (var stream in validStreams)
            {
				if(m_streamControls[stream].Coder != null && m_streamControls[stream].Coder.IsValueChanged){
                    uint value;
                    if(uint.TryParse(m_streamControls[stream].Coder.ValueString, out value)){
						foreach (var x in Target.Cameras) {
							Camera cam = x as Camera;
							m_requestCount++;
							ushort coderId = cam.GetVideoCoderId (stream);
							// Each camera gets the changed coder value under its own coder ID for
							// this stream. The value is written only when the text parses as an
							// unsigned number.
							cam.Device.WriteDeviceValue ((OpCode)((uint)CoderOperationModeRead | 1), coderId, value, new ValueOptions (this, null));
						}
                    }
				}
            }


            // The buffers already hold the edited modes via SetStreamValue, so the whole buffer is
            // written.
            if ((StreamLimits != null) && (StreamLimits.IsValueChanged))
            {
                SaveVideoLineValue(OpCode.CMD_BASEOPERATIONMODE, cam =>
                {
                    if (!m_baseOperationMode.ContainsKey(cam))
                    {
                        return null;
                    }

                    return m_baseOperationMode[cam];
                });

                foreach (var stream in m_streamControls)
                {
                    if (stream.Key == S1)
                        continue;

                    if (stream.Value.Profile == null)
                        continue;

                    // Copy streams take stream 1's profile number so their profile slots follow
                    // stream 1; profileSaved then forces the profile buffers out.
                    if (IsCopyStream(stream.Key))
                    {
                        uint profile = 0;
                        if (UInt32.TryParse(m_streamControls[S1].Profile.ValueString, out profile))
                        {
                            SetEncoderProfile(stream.Key, profile);
                            profileSaved = true;
                        }
                    }
                }    
            }
            // A changed main mode on any stream writes the mode buffers once for all streams.
            if (m_streamControls.Any(kvp => kvp.Value.MainProperty != null && kvp.Value.MainProperty.IsValueChanged))
            {

                SaveVideoLineValue(OpCode.CMD_BASEOPERATIONMODE, cam =>
                    {
                        if (!m_baseOperationMode.ContainsKey(cam))
                        {
                            return null;
                        }

                        return m_baseOperationMode[cam];
                    });

                foreach (var stream in m_streamControls )
                {
                    if (stream.Key == S1)
                        continue;

                    // Only streams that are copies after the edit need stream 1's profile.
                    if (!IsCopyStream(stream.Key))
                        continue;

                    if (stream.Value.MainProperty != null && stream.Value.MainProperty.IsValueChanged)
                    {
                        uint profile = 0;
                        if (UInt32.TryParse(m_streamControls[S1].Profile.ValueString, out profile))
                        {
                            SetEncoderProfile(stream.Key, profile);
                            profileSaved = true;
                        }
                    }
                }

                
            }

            // profileSaved forces the profile buffers out even when no profile control itself
            // changed.
            if (profileSaved || validStreams.Any(x => m_streamControls[x].Profile != null && m_streamControls[x].Profile.IsValueChanged))
            {
                SaveVideoLineValue(OpCode.CMD_ENCODERPROFILE, cam =>
                    {
                        if (!m_encoderProfile.ContainsKey(cam))
                        {
                            return null;
                        }

                        return m_encoderProfile[cam];
                    });
            }

            // Only changed, single-valued controls are written, each to the camera's active
            // descriptor for the stream. Cameras without a preset report ProfileNotAvailMsg, and
            // unparsable text reports ValueRangeMsg.
            foreach (var stream in validStreams)
            {
                if (m_streamControls[stream].Profile == null)
                    continue;

                foreach (var kvp in ControlToOpcode)
                {
                    var c = m_streamControls[stream][kvp.Key];
                    if (c != null && !c.MultipleValue && c.IsValueChanged)
                    {
                        uint value;
                        if (uint.TryParse(c.ValueString, out value))
                        {
                            // The cameras iterated are those that reported values for this opcode,
                            // not Target.Cameras.
                            foreach (var profile in ProfileContainers[kvp.Value])
                            {
                                ushort encoderProfile;
                                if (TryGetEncoderPreset(profile.Key, stream, out encoderProfile))
                                {
                                    m_requestCount++;
                                    profile.Key.Device.WriteDeviceValue((OpCode)(((uint)kvp.Value) | 1), encoderProfile, value, new ValueOptions(this, null));
                                }
                                else
                                {
                                    c.AddErrorMessage(ProfileNotAvailMsg);
                                }
                            }
                        }
                        else
                        {
                            c.AddErrorMessage(ValueRangeMsg);
                        }
                    }
                }
            }

            EndSave();
        }

        /// <summary>
        /// Walks variable-size blocks. Each starts with a 2-byte size and a 2-byte codec field;
        /// codec 2 adds a 4-byte prefix whose first two bytes are stream and coder. Three 4-byte
        /// fields follow: ID, Width, Height. A 16-byte block with codec 0 puts ID at 4, Width at 8
        /// and Height at 12. A 20-byte codec-2 block shifts them to 8, 12 and 16.
        /// </summary>
        public static List<Resolution> GetResolutions(byte[] data)
        {
            List<Resolution> res = new List<Resolution>();

            // Null input gives an empty list rather than an error.
            if (data == null)
            {
                return res;
            }

            int i = 0;
            while (i + 4 <= data.Length)
            {
                ushort blockSize = (ushort)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_WORD](new ArraySegment<byte>(data, i + 0, 2));
                ushort codec = (ushort)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_WORD](new ArraySegment<byte>(data, i + 2, 2));

                // A size below 4 would not advance i past the header, so parsing stops instead of
                // looping forever.
                if (blockSize < 4)
                {
                    break;
                }

                byte stream = 0;
                byte coder = 0;
                bool perEncoder = false;

                var memberOffset = i + 4;
                // Checks that all three 4-byte fields fit before any is read; a truncated last
                // block ends the list.
                if ((codec == 2 ? i + 8 : i + 4) + 12 > data.Length)
                {
                    break;
                }

                if (codec == 2)
                {
                    perEncoder = true;
                    stream = data[i + 4];
                    coder = data[i + 5];
                    memberOffset = i + 8;
                }

                Resolution r = new Resolution(perEncoder, stream, coder);
                r.ID = (uint)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_DWORD](new ArraySegment<byte>(data, memberOffset + 0, 4));
                r.Width = (uint)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_DWORD](new ArraySegment<byte>(data, memberOffset + 4, 4));
                r.Height = (uint)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_DWORD](new ArraySegment<byte>(data, memberOffset + 8, 4));

                // Advancing by the declared size skips any extra bytes a block carries beyond the
                // fields read here.
                i += blockSize;
                res.Add(r);
            }
            return res;
        }

        /// <summary>
        /// Stores the name for the descriptor on each camera after UnicodeConverter.DefaultToUTF8.
        /// value must be a string, since it is cast directly.
        /// </summary>
        private void SetEncoderName(IEnumerable<Camera> cameras, object value, ushort numDescr)
        {
            foreach (Camera camera in cameras)
            {
                if (!m_mpeg4Names.ContainsKey(camera))
                {
                    m_mpeg4Names[camera] = new Dictionary<ushort, string>();
                }
                m_mpeg4Names[camera][numDescr] = UnicodeConverter.DefaultToUTF8((string)value);
            }
        }

        /// <summary>
        /// Splits a parameter payload into blocks with a 2-byte size and a 2-byte tag. Names go to
        /// m_mpeg4Names and numeric parameters to ProfileContainers, for every given camera under
        /// numDescr. Any other tag is skipped by its size.
        /// </summary>
        private void ParseEncoderParams(IEnumerable<Camera> cameras, byte[] payload, ushort numDescr, ValueOptions vo)
        {
            UInt32 opcodeValue;
            uint value;
            ushort blocksize;

            int i = 0;
            while (i + 4 <= payload.Length)
            {
                blocksize = (ushort)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_WORD](new ArraySegment<byte>(payload, i, 2));
                // The tag is shifted into the upper 16 bits and combined with a fixed lower half,
                // so it can be compared with the OpCode values in the switch.
                opcodeValue = (((UInt32)(ushort)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_WORD](new ArraySegment<byte>(payload, i + 2, 2))) << 16) | 0x0830u;

                // Parsing stops at a size below 4 or one that runs past the payload, so a damaged
                // block ends the walk.
                if (blocksize < 4 || i + blocksize > payload.Length)
                {
                    break;
                }

                switch ((OpCode)opcodeValue)
                {
                    case OpCode.CMD_MPEG4NAMES:
                        {
                            string name = (string)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_STRING](new ArraySegment<byte>(payload, i + 4, blocksize - 4));
                            SetEncoderName(cameras, name, numDescr);
                            break;
                        }

                    case OpCode.CMD_FR_MAX:
                    case OpCode.CMD_TARGET_BITRATE:
                    case OpCode.CMD_MPEG4RES:
                    case OpCode.CMD_MAX_BITRATE:
                    case OpCode.CMD_MAX_BITRATEJPEG:
                        {
                            // Numeric values need at least 4 payload bytes after the 4-byte
                            // header.
                            if (blocksize < 8)
                            {
                                break;
                            }
                            value = (uint)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_DWORD](new ArraySegment<byte>(payload, i + 4, blocksize - 4));
                            Dictionary<Camera, Dictionary<ushort, uint>> profileContainer;
                            if (ProfileContainers.TryGetValue((OpCode)opcodeValue, out profileContainer))
                            {
                                foreach (Camera c in cameras)
                                {
                                    if (!profileContainer.ContainsKey(c))
                                    {
                                        profileContainer[c] = new Dictionary<ushort, uint>();
                                    }

                                    try
                                    {
                                        profileContainer[c][numDescr] = Convert.ToUInt32(value);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            break;
                        }
                }

                i += blocksize;
            }

            return;
        }

        /// <summary>
        /// Every device answer ends here, whether direct or forwarded. The id is parsed into opcode
        /// and descriptor. The value is stored according to the opcode, then counted as received
        /// and the receive status checked.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            uint opcodeValue = 0;
            ushort numDescr = 1;

            // Answers while frozen, or without value, parsable id or options, are dropped without
            // being counted.
            if (State == ControlState.Freeze || val == null || String.IsNullOrEmpty(id) || !RcpPlusValue.ParseControlId(id, ref opcodeValue, ref numDescr) || vo == null)
            {
                return;
            }

            // A camera tag scopes the value to that camera. Otherwise it applies to all selected
            // cameras of vo.Device, which is how device-wide profile reads reach every camera.
            Camera camera = vo.Tag as Camera;
            List<Camera> depCameras;
            if (camera == null)
            {
                depCameras = new List<Camera>(SelectedCameras(vo.Device));
            }
            else
            {
                depCameras = new List<Camera>();
                depCameras.Add(camera);
            }

            byte[] b = val as byte[];

            // These opcodes must carry a byte array. Otherwise the read is flagged as failed and
            // the status rechecked without counting a receipt.
            if (new[] { OpCode.CMD_BASEOPERATIONMODECAPS, OpCode.CMD_BASEOPERATIONMODECAPSVERBOSE, OpCode.CMD_ENCPROFILERESOLUTIONS, OpCode.CMD_BASEOPERATIONMODE, OpCode.CMD_CODEROPERATIONMODEOPTIONS }.Contains((OpCode)opcodeValue))
            {
                if (b == null)
                {
                    ReadWriteError = true;
                    CheckReceiveStatus();
                    return;
                }
            }

            switch ((OpCode)opcodeValue)
            {
                case OpCode.CMD_BASEOPERATIONMODECAPS:
                    // The capability table's stream count decides how many streams get coder
                    // reads.
                    m_h264OperationModeCaps[camera] = new H264OperationModeCaps(b);
                    LoadCoderSettings(camera, m_h264OperationModeCaps[camera].StreamCount);
                    break;

                case OpCode.CMD_BASEOPERATIONMODECAPSVERBOSE:
                    AddEncModeDesc(b);
                    break;

                case OpCode.CMD_ENCPROFILERESOLUTIONS:
                    // The parsed list replaces any earlier one for the camera.
                    m_mpeg4Resolutions[camera] = EncoderStreamsControlManager.GetResolutions(b).ToArray();
                    break;

                case OpCode.CMD_BASEOPERATIONMODE:
                    // The array itself becomes the working buffer that SetStreamValue edits and
                    // SaveValues writes back.
                    m_baseOperationMode[camera] = (byte[])val;
                    break;

                case OpCode.CMD_CODEROPERATIONMODEOPTIONS:
                    if (!m_coderOperationModeOptions.ContainsKey(camera))
                    {
                        m_coderOperationModeOptions[camera] = new Dictionary<ushort, uint[]>();
                    }
                    // The option list is read as 4-byte values, so a 12-byte answer gives three
                    // options.
                    var values = new uint[b.Length / 4];
                    for (var i = 0; i < b.Length; i += 4)
                    {
                        values[i >> 2] = (uint)BinUtil.Parsers[Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.DATATYPE_UNSIGNED_DWORD](new ArraySegment<byte>(b, i, 4));
                    }
                    m_coderOperationModeOptions[camera][numDescr] = values;
                    break;

                case OpCode.CMD_VIDOCODERSPECIFICENCPROFILES:
                    // Parameter loads start only here because the per-coder answer decides how
                    // their descriptors are built.
                    m_profilePerCoder[vo.Device] = Convert.ToBoolean(val);
                    LoadEncoderSettings(vo.Device);
                    break;

                case OpCode.CMD_ENCODERPROFILEPARAMS:
                    {
                        // Forwarded through ParseEncoderParams so all parameter blocks of one
                        // answer land under the same descriptor.
                        ParseEncoderParams(depCameras, (byte[])val, numDescr, vo);
                        break;
                    }

                case OpCode.CMD_BASEOPERATIONMODETYPEREQ:
                    {
                        // The mode type is stored per device, not per camera.
                        m_baseOperationModeType[vo.Device] = (BaseOperationModeType)Convert.ToUInt16(val);
                        break;
                    }

                case OpCode.CMD_MPEG4NAMES:
                    {
                        SetEncoderName(depCameras, val, numDescr);
                        break;
                    }

                case OpCode.CMD_GOP_STRUCT:
                    // GOP values share the profile containers so UpdateFrameRateState can look
                    // them up by active descriptor.
                    AddToProfileContainer(depCameras, (OpCode)opcodeValue, numDescr, Convert.ToByte(val));
                    break;

                case OpCode.CMD_FR_MAX:
                case OpCode.CMD_TARGET_BITRATE:
                case OpCode.CMD_MPEG4RES:
                case OpCode.CMD_MAX_BITRATE:
                case OpCode.CMD_MAX_BITRATEJPEG:
                case OpCode.CMD_CODEROPERATIONMODEREAD:
                    // The read coder value is stored like a profile parameter, keyed by coder ID,
                    // so OnCoderChanged and GetCoderValue can use the same container.
                    AddToProfileContainer(depCameras, (OpCode)opcodeValue, numDescr, Convert.ToUInt32(val));
                    break;

                case OpCode.CMD_VIDOINPUTFORMAT:
                case EncoderStreamsControlManager.BaseFrameRate:
                    // Input format and base frame rate are only kept when the answer is tagged
                    // with a camera.
                    if (camera != null)
                    {
                        CameraContainers[(OpCode)opcodeValue][camera] = Convert.ToUInt32(val);
                    }
                    break;
                case OpCode.CMD_CAMERAINFOPRO:
                    // Only the first answer per camera is kept.
                    if (camera != null && !m_encCurrentProfile.ContainsKey(camera))
                    {
                        m_encCurrentProfile.Add(camera, ConvertArray.ToInt32List((byte[])val, 0));
                    }
                    break;
            }

            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Creates the camera entry on demand; a later value for the same descriptor overwrites the
        /// earlier one.
        /// </summary>
        private void AddToProfileContainer(IEnumerable<Camera> cameras, OpCode opcode, ushort numdesc, uint value)
        {
            var v = ProfileContainers[opcode];
            foreach (var c in cameras)
            {
                if (!v.ContainsKey(c))
                {
                    v[c] = new Dictionary<ushort, uint>();
                }
                v[c][numdesc] = value;
            }
        }

        /// <summary>
        /// Cameras of the device that are also in the current target, in the device's order; null
        /// entries are skipped.
        /// </summary>
        private IEnumerable<Camera> SelectedCameras(IDevice dev)
        {
            foreach (Camera camera in dev.Camera.Values.Cast<Camera>())
            {
                if (camera != null && Target.Cameras.Contains(camera))
                    yield return camera;
            }
        }

        /// <summary>
        /// For status 160 an authorization hint is shown in addition to the base class's error
        /// handling.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (vo.Status == 160)
            {
                AddErrorMessage(tr("Authorization required."));
            }

            base.RWError(id, vo);
        }

        /// <summary>
        /// Skips a 4-byte header and reads 36-byte records. A 76-byte answer gives (76-4)/36 = 2
        /// records at offsets 4 and 40, and any remainder is ignored.
        /// </summary>
        private void AddEncModeDesc(byte[] response)
        {
            if (response == null)
            {
                return;
            }

            ConvertArray.ToUInt32(response, 0);
            int e = (response.Length - 4) / 36;
            for (int i = 0; i < e; i++)
            {
                EncModeDesc m = new EncModeDesc(new ArraySegment<byte>(response, 4 + (i * 36), 36));
                // For a repeated mode ID the first record wins, also across cameras.
                if (!m_encModeDesc.ContainsKey(m.EncBaseModeId))
                {
                    m_encModeDesc.Add(m.EncBaseModeId, m);
                }
            }
        }

        /// <summary>
        /// Fills every registered control once the caches are loaded.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            SetValuesForRegistredControls();
        }

        /// <summary>
        /// Clears the manager's change flag and every registered control's flag, so the next save
        /// writes only new edits.
        /// </summary>
        protected override void OnValuesSaved()
        {
            IsValueChanged = false;

            foreach (IDynControl c in m_registeredControlsByKey.Values)
            {
                c.IsValueChanged = false;
            }
        }

        /// <summary>
        /// Clears all caches before a new load. The inner dictionaries of m_mpeg4Names and
        /// ProfileContainers are emptied, but cameras that answered before keep an empty entry.
        /// </summary>
        public override void Reset()
        {
            m_gopStructOpt.Clear();
            m_h264OperationModeCaps.Clear();
            m_encModeDesc.Clear();
            m_baseOperationMode.Clear();
            m_encoderProfile.Clear();

            foreach (var stream in m_mpeg4Names)
            {
                stream.Value.Clear();
            }

            foreach (var op in ProfileContainers)
            {
                foreach (var profile in op.Value)
                {
                    profile.Value.Clear();
                }
            }

            foreach (var op in CameraContainers)
            {
                op.Value.Clear();
            }
            base.Reset();

            m_baseOperationModeType.Clear();

            m_coderOperationModeOptions.Clear();
            m_profilePerCoder.Clear();
            m_encCurrentProfile.Clear();

            // Forgets the profile control still waiting for its post-load change mark.
            m_lastSelectedProfileControl = null;
        }

        /// <summary>
        /// Keys like "2.frameRate" put the control into stream 2's slot set. A null, "value" or
        /// "id" attribute registers the control itself; any other attribute passes an
        /// AttributeInfo. Change handlers are hooked right after the base registration.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            int streamID;
            string controlID;

            if (TryGetStreamID(key, out streamID, out controlID))
            {
                if (attibuteName == null || attibuteName == "value" || attibuteName == "id")
                {
                    m_streamControls[streamID].Set(iDynControl, controlID);
                }
                else
                {
                    m_streamControls[streamID].Set(iDynControl, controlID, new AttributeInfo(iDynControl, attibuteName));
                }
            }

            // Stream limits are a single control outside the per-stream slots.
            if (iDynControl.Info.ControlID == "StreamLimits")
            {
                StreamLimits = iDynControl;
            }

            base.RegisterControl(iDynControl, attibuteName, key);

            // Hooks only this control's handlers, so a control registered after loading still
            // reacts to edits.
            RegisterEventsHandler(iDynControl);
        }

        /// <summary>
        /// An empty key is recovered from the control, so the stream slot it occupied can still be
        /// cleared.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                key = GetKey(iDynControl);
            }

            int streamID;
            string controlID;

            if (TryGetStreamID(key, out streamID, out controlID))
            {
                if (attibuteName == null || attibuteName == "value" || attibuteName == "id")
                {
                    m_streamControls[streamID].Remove(iDynControl, controlID);
                }
                else
                {
                    m_streamControls[streamID].Remove(iDynControl, controlID, new AttributeInfo(iDynControl, attibuteName));
                }
            }

            base.DeregisterControl(iDynControl, attibuteName, key);
        }

        /// <summary>
        /// Pushes GetValue results, such as value maps, into registered attributes, optionally
        /// limited to the given controls. Stream-prefixed keys use that stream; other keys are
        /// asked for with stream -1.
        /// </summary>
        protected void SetRegistredAttributes(IEnumerable<IDynControl> controlsToset)
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> kvp in m_registredAttibutesByKey)
            {
                foreach (AttributeInfo ai in kvp.Value)
                {
                    IDynControl targetControl = ai.TargetIDynControl;
                    if (controlsToset == null || controlsToset.Contains(targetControl))
                    {
                        if (targetControl != null)
                        {
                            string val = "";
                            int streamID;
                            string controlID;

                            if (TryGetStreamID(kvp.Key, out streamID, out controlID))
                            {
                                bool isMultiple, isDisabled;
                                val = GetValue(controlID, streamID, out isMultiple, out isDisabled);
                            }
                            else
                            {
                                bool isMultiple, isDisabled;
                                val = GetValue(kvp.Key, -1, out isMultiple, out isDisabled);
                            }

                            // A null result leaves the attribute untouched, while an empty string
                            // overwrites it.
                            if (val != null)
                            {
                                targetControl.SetAttribute(ai.AttributeName, val);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After loading, hides the stream-limit combo when it offers one choice or none, and hides
        /// all main-mode combos when the largest of them has exactly one item.
        /// </summary>
        private void SetValuesForRegistredControls()
        {
            SetValuesForRegistredControls(null);

            if (StreamLimits != null && (!StreamLimits.MultipleValue))
            {
                if ((StreamLimits.ControlObject is IComboBox) && (StreamLimits.ControlObject as IComboBox).Items.Count <= 1)
                {
                    StreamLimits.Visible = false;
                }
            }

            int maxCount = 0;
            // Only streams with a Profile control are considered.
            foreach (var x in ValidStreams)
            {
                if (x.Value.MainProperty != null)
                {
                    var c = x.Value.MainProperty.ControlObject as IComboBox;

                    if (c.Items.Count > maxCount)
                    {
                        maxCount = c.Items.Count;
                    }
                }
            }

            // With a single entry in the largest map the user has nothing to pick, so every
            // stream's main-mode control is hidden together.
            if (maxCount == 1)
            {
                foreach (var stream in ValidStreams)
                {
                    if (stream.Value.MainProperty != null)
                        stream.Value.MainProperty.Visible = false;
                }
            }
        }

        /// <summary>
        /// Searches each stream's slot set. When no slot holds the control, stream stays -1 and sc
        /// ends as Coder.
        /// </summary>
        private bool TryMap(IDynControl c, out StreamControls.StreamControl sc, out int stream)
        {
            stream = -1;
            sc = StreamControls.StreamControl.Coder;
            foreach (var kvp in m_streamControls)
            {
                if (kvp.Value.TryMap(c, out sc))
                {
                    stream = kvp.Key;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the stream's coder control through its "n.coder" key. Returns false when the
        /// control is missing, shows multiple values, is empty or is not numeric.
        /// </summary>
        private bool GetCoderControlValue(int stream, out int coder)
        {
            coder = 0;
            IDynControl val;
            if (m_registeredControlsByKey.TryGetValue(String.Format("{0}.{1}", stream, "coder"), out val) && val != null && !val.MultipleValue && !string.IsNullOrEmpty(val.ValueString) && int.TryParse(val.ValueString, out coder))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Profile-parameter roles are filled camera by camera. The control is reset, told to
        /// expect one value per camera, and given the container value for that camera's active
        /// descriptor, or an error when there is none. All other roles take their value and
        /// disabled state from GetValue.
        /// </summary>
        private void SetValueForRegistredControl(IDynControl dc, StreamControls.StreamControl sc, int stream)
        {
            OpCode opcode;
            Dictionary<Camera, Dictionary<ushort, uint>> l;

            if (profileOpCodes.TryGetValue(sc, out opcode) && ProfileContainers.TryGetValue(opcode, out l))
            {
                dc.Reset();
                dc.RequestCount = Target.Cameras.Count();
                foreach (Camera c in Target.Cameras)
                {
                    // A copy stream reads stream 1's descriptor and is always disabled, since its
                    // parameters follow stream 1.
                    bool copyOfStreamOne = IsCopyStream(stream, c);
                    ushort encoderProfile;
                    Dictionary<ushort, uint> x;
                    uint val;
                    if (TryGetEncoderPreset(c, copyOfStreamOne ? S1 : stream, out encoderProfile) && l.TryGetValue(c, out x) && x.TryGetValue(encoderProfile, out val))
                    {
                        dc.AddValue(dc.Info.ID, val, null);
                    }
                    else
                    {
                        dc.AddErrorMessage(EncoderProfileNotFoundMsg);
                    }

                    if (copyOfStreamOne)
                    {
                        dc.AlwaysDisabled = true;
                    }
                }
            }
            else
            {
                int myStreamID;
                string controlID;

                if (TryGetStreamID(GetKey(dc), out myStreamID, out controlID))
                {
                    bool isMultiple;
                    bool isDisabled;
                    string val = GetValue(controlID, stream, out isMultiple, out isDisabled);
                    // A multiple result marks the control rather than setting text.
                    if (isMultiple)
                    {
                        dc.MultipleValue = true;
                    }
                    else
                    {
                        dc.ValueString = val;
                    }
                    dc.AlwaysDisabled = isDisabled;

                    // A resolution of "0" hides the control; that is what CheckResolution yields
                    // when neither the profile nor a fixed mode applies.
                    if (controlID == "resolution")
                    {
                        dc.Visible = (val != "0");
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are detached while values are written, so these updates do not trigger the
        /// change handlers. They are reattached before the per-stream refresh at the end. Coder
        /// controls are set in a first pass because the second pass reads their values for bitrate
        /// visibility.
        /// </summary>
        protected void SetValuesForRegistredControls(IEnumerable<IDynControl> controlsToset)
        {
            RegisterEventsHandlers(false);

            foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey.Where(kvp => controlsToset == null || controlsToset.Contains(kvp.Value)))
            {
                IDynControl dc = kvp.Value;
                if (dc != null)
                {
                    StreamControls.StreamControl sc;
                    int stream;
                    // Only coder controls are set in this pass.
                    if (TryMap(dc, out sc, out stream))
                    {
                        if (GetKey(dc).Contains("coder")){
                            SetValueForRegistredControl(dc, sc, stream);
                        }
                    }
                    else if (GetKey(dc) == "StreamLimits")
                    {
                        // The stream-limit control combines each camera's whole mode buffer as one
                        // BigInteger string, which matches the keys GetH264Modes builds. Differing
                        // stream counts, or a camera without capabilities, make it multiple.
                        if (m_h264OperationModeCaps.All(x => x.Value.StreamCount == m_h264OperationModeCaps.First().Value.StreamCount))
                        {
                            dc.RequestCount = m_baseOperationMode.Count;
                            foreach (var kvp2 in m_baseOperationMode)
                            {
                                H264OperationModeCaps caps;
                                // The loop stops at the first camera without capabilities, leaving
                                // the control marked multiple.
                                if (!m_h264OperationModeCaps.TryGetValue(kvp2.Key, out caps))
                                {
                                    dc.MultipleValue = true;
                                    break;
                                }
                                dc.AddValue(dc.Info.ID, new System.Numerics.BigInteger(kvp2.Value).ToString(), null);
                            }
                        }
                        else
                        {
                            dc.MultipleValue = true;
                        }
                    }
                }
            }
            // Second pass: all roles except coder, now that the coder values are in place.
            foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey.Where(kvp => controlsToset == null || controlsToset.Contains(kvp.Value)))
            {
                IDynControl dc = kvp.Value;
                StreamControls.StreamControl sc;
                int stream;

                if (dc != null && TryMap(dc, out sc, out stream))
                {
                    if (!GetKey(dc).Contains("coder"))
                    {
                        // Coder 0, JPEG in CoderOperationMode, shows only the JPEG max bitrate;
                        // any other coder shows the target and max bitrate instead. Without a
                        // readable coder value, visibility stays as it was.
                        SetValueForRegistredControl(dc, sc, stream);
                        // handle target bitrate and max bitrate jpeg with max bitrate
                        if ((sc == StreamControls.StreamControl.TargetBitrate || sc == StreamControls.StreamControl.MaxBitrate || sc == StreamControls.StreamControl.MaxBitrateJPEG))
                        {
                            int coder;
                            if (GetCoderControlValue(stream, out coder))
                            {
                                if (sc == StreamControls.StreamControl.TargetBitrate) // target bitrate
                                {
                                    dc.Visible = (coder != 0);
                                }
                                else if (sc == StreamControls.StreamControl.MaxBitrate) // max bitrate
                                {
                                    dc.Visible = (coder != 0);
                                }
                                else // max bitrate for jpeg
                                {
                                    dc.Visible = (coder == 0);
                                }
                            }
                        }
                    }
                }
            }

            // Attributes such as value maps are applied after the values themselves.
            SetRegistredAttributes(controlsToset);

            RegisterEventsHandlers(true);

            // This refresh runs over all four indices regardless of controlsToset.
            foreach (var stream in validStreams)
            {
                UpdateMaxBitrate(m_streamControls[stream].MaxBitrate);
                UpdateMaxBitrate(m_streamControls[stream].MaxBitrateJPEG);
                UpdateFrameRateState(stream);
                SetIVAOverlay(stream);
            }
        }

        public override void FinishControlCreation()
        {
            base.FinishControlCreation();

            // The target set is taken from the parent view once the control is created; loads
            // before this point see no devices.
            Target = new IoTarget(Info.IDynParentControl.IResourceView.Targets);

            // Counted once here and used by every later load.
            m_fwVersionBe450 = Target.Devices.Where(dev => dev.IsDeviceFirmwareVersion(">=", 0x450)).Count();
        }

        /// <summary>
        /// Hooks the handlers that belong to this control's role in any stream. MaxBitrate and
        /// TargetBitrate get both UpdateMaxBitrate and OnProfileValueChanged.
        /// </summary>
        protected void RegisterEventsHandler(IDynControl target)
        {
            if (m_streamControls == null)
                return;
            

            foreach (StreamControls c in m_streamControls.Values)
            {
                if ((c.MaxBitrate != null) && (target == c.MaxBitrate))
                {
                    c.MaxBitrate.valueChanged += UpdateMaxBitrate;
                }

                if ((c.TargetBitrate != null) && (target == c.TargetBitrate))
                {
                    c.TargetBitrate.valueChanged += UpdateMaxBitrate;
                }

                if ((c.Coder != null) && (target == c.Coder))
                {
                    c.Coder.valueChanged += OnCoderChanged;
                }

                if ((c.MainProperty != null) && (target == c.MainProperty))
                {
                    c.MainProperty.valueChanged += OnMainPropertyChanged;
                }

                if ((c.Resolution != null) && (target == c.Resolution))
                {
                    c.Resolution.valueChanged += OnResolutionChanged;
                }

                if ((c.Profile != null) && (target == c.Profile))
                {
                    c.Profile.valueChanged += OnProfileChanged;
                }

                if ((c.FrameRate != null) && (target == c.FrameRate))
                {
                    c.FrameRate.valueChanged += OnProfileValueChanged;
                }

                if ((c.MaxBitrate != null) && (target == c.MaxBitrate))
                {
                    c.MaxBitrate.valueChanged += OnProfileValueChanged;
                }

                if ((c.TargetBitrate != null) && (target == c.TargetBitrate))
                {
                    c.TargetBitrate.valueChanged += OnProfileValueChanged;
                }

            }
        }
        /// <summary>
        /// Adds or removes every role's handlers. SetValuesForRegistredControls pairs a false call
        /// before writing with a true call after, so the removals mirror the additions one for one.
        /// </summary>
        protected void RegisterEventsHandlers(bool enabled)
        {
            if (m_streamControls == null)
                return;
            

            // The stream-limit handler is managed here only; RegisterEventsHandler does not hook
            // it.
            if (StreamLimits != null)
            {
                if (enabled)
                {
                    StreamLimits.valueChanged += OnStreamLimitChanged;
                }
                else
                {
                    StreamLimits.valueChanged -= OnStreamLimitChanged;
                }
            }

            foreach (StreamControls c in m_streamControls.Values)
            {
                if (enabled)
                {
                    if (c.MaxBitrate != null)
                    {
                        c.MaxBitrate.valueChanged += UpdateMaxBitrate;
                    }

                    if (c.TargetBitrate != null)
                    {
                        c.TargetBitrate.valueChanged += UpdateMaxBitrate;
                    }

                    if (c.Coder != null)
                    {
                        c.Coder.valueChanged += OnCoderChanged;
                    }

                    if (c.MainProperty != null)
                    {
                        c.MainProperty.valueChanged += OnMainPropertyChanged;
                    }

                    if (c.Resolution != null)
                    {
                        c.Resolution.valueChanged += OnResolutionChanged;
                    }

                    if (c.Profile != null)
                    {
                        c.Profile.valueChanged += OnProfileChanged;
                    }

                    if (c.FrameRate != null)
                    {
                        c.FrameRate.valueChanged += OnProfileValueChanged;
                    }

                    if (c.MaxBitrate != null)
                    {
                        c.MaxBitrate.valueChanged += OnProfileValueChanged;
                    }

                    if (c.TargetBitrate != null)
                    {
                        c.TargetBitrate.valueChanged += OnProfileValueChanged;
                    }
                }
                else
                {
                    if (c.MaxBitrate != null)
                    {
                        c.MaxBitrate.valueChanged -= UpdateMaxBitrate;
                    }

                    if (c.TargetBitrate != null)
                    {
                        c.TargetBitrate.valueChanged -= UpdateMaxBitrate;
                    }

                    if (c.Coder != null)
                    {
                        c.Coder.valueChanged -= OnCoderChanged;
                    }

                    if (c.MainProperty != null)
                    {
                        c.MainProperty.valueChanged -= OnMainPropertyChanged;
                    }

                    if (c.Resolution != null)
                    {
                        c.Resolution.valueChanged -= OnResolutionChanged;
                    }

                    if (c.Profile != null)
                    {
                        c.Profile.valueChanged -= OnProfileChanged;
                    }

                    if (c.FrameRate != null)
                    {
                        c.FrameRate.valueChanged -= OnProfileValueChanged;
                    }

                    if (c.MaxBitrate != null)
                    {
                        c.MaxBitrate.valueChanged -= OnProfileValueChanged;
                    }

                    if (c.TargetBitrate != null)
                    {
                        c.TargetBitrate.valueChanged -= OnProfileValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Copies an entered parameter into the cached container entry for each camera's active
        /// descriptor of the stream, so SaveValues and later refreshes see it. Cameras with no
        /// entry yet for this opcode are skipped. Multiple or non-numeric values change nothing.
        /// </summary>
        private void OnProfileValueChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            var stream = -1;
            if (!TryGetStreamID(idc, out stream))
                return;

            if (m_streamControls[stream] == null)
                return;

            uint val = 0;

            if (!uint.TryParse(idc.ValueString, out val))
                return;

            StreamControls.StreamControl sc;
            int s;
            OpCode oc;

            // Only roles listed in profileOpCodes have a container; other roles stop here.
            if (TryMap(idc, out sc, out s))
            {
                if (profileOpCodes.TryGetValue(sc, out oc))
                {
                    Dictionary<Camera, Dictionary<ushort, uint>> l;
                    if (!ProfileContainers.TryGetValue(oc, out l))
                        return;

                    foreach (Camera camera in Target.Cameras)
                    {
                        ushort encoderProfile;
                        Dictionary<ushort, uint> profileValues;
                        // IsValueChanged is raised only when at least one camera actually got the
                        // value.
                        if (TryGetEncoderPreset(camera, stream, out encoderProfile) && l.TryGetValue(camera, out profileValues))
                        {
                            profileValues[encoderProfile] = val;
                            IsValueChanged = true; 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The profile control whose change started the latest asynchronous reload; Reset clears
        /// it.
        /// </summary>
        private IDynControl m_lastSelectedProfileControl = null;

        /// <summary>
        /// Writes the new profile number into the profile buffers, locks the stream's parameter
        /// controls and fetches the parameters of the newly active descriptors. When every device
        /// has answered, the controls are unlocked and refilled from the containers.
        /// </summary>
        private void OnProfileChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            int streamID = -1;
            if (!TryGetStreamID(idc, out streamID))
                return;

            if (m_streamControls[streamID] == null)
                return;

            uint profile = 0;
            if (uint.TryParse(idc.ValueString, out profile))
            {
                SetEncoderProfile(streamID, profile);
            }

            foreach (var p in m_streamControls[streamID].EncoderProfileControls)
            {
                p.AlwaysDisabled = true;
            }

            // Resetting both counters starts a fresh tally for the forwarded loads.
            RequestCount = 0;
            ReceivedCount = 0;
            m_lastSelectedProfileControl = idc;

            // The continuation may run after other edits, so it works from the stored streamID and
            // control, not from current selection state.
            LoadEncoderSettingsAsync(() =>
                {
                    foreach (var p in m_streamControls[streamID].EncoderProfileControls)
                    {
                        p.AlwaysDisabled = false;
                    }

                    // Only the parameter controls are refilled, so other controls keep any edits
                    // made in the meantime.
                    SetValuesForRegistredControls(m_streamControls[streamID].EncoderProfileControls);
                    IsValueChanged = true;

                    if (m_lastSelectedProfileControl != null && !m_lastSelectedProfileControl.IsValueChanged)
                    {
                        // prevents silently setting other encoder settings
                        m_lastSelectedProfileControl.Set(kAttrNameSilentState, kAttrValChanged);
                    }
                });
        }

        /// <summary>
        /// Stores the chosen resolution into the containers of the stream's active profile via
        /// SetSDResolution; the change flag is raised even when the text does not parse.
        /// </summary>
        private void OnResolutionChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            int streamID = -1;
            if (!TryGetStreamID(idc, out streamID))
                return;

            if (m_streamControls[streamID] == null)
                return;

            uint res;
            if (uint.TryParse(idc.ValueString, out res))
            {
                SetSDResolution(streamID, res);
            }

            IsValueChanged = true;
        }

        /// <summary>
        /// Writes the chosen coder into each camera's read-coder container under its coder ID. Then
        /// it refreshes the stream's parameter, main-mode and profile controls, whose values and
        /// visibility depend on the coder.
        /// </summary>
        private void OnCoderChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            int streamID = -1;
            if (!TryGetStreamID(idc, out streamID))
                return;

            if (m_streamControls[streamID] == null)
                return;

            uint val;
            if (uint.TryParse(idc.ValueString, out val))
            {
                foreach (var x in Target.Cameras)
                {
                    Camera c = x as Camera;
                    var id = c.Device.GetVideoCoderId((ushort)c.ID, streamID);
                    ProfileContainers[OpCode.CMD_CODEROPERATIONMODEREAD][c][id] = val;

                }
            }

            // update controls in EncoderProfile strip
            var controlsToSet = new List<IDynControl>(m_streamControls[streamID].EncoderProfileControls);
            // Main mode and profile are added because their maps and disabled states also follow
            // the coder.
            controlsToSet.AddRange(new[] { m_streamControls[streamID].MainProperty, m_streamControls[streamID].Profile });

            SetValuesForRegistredControls(controlsToSet);

            IsValueChanged = true;
        }

        /// <summary>
        /// Guards OnMainPropertyChanged so propagation to other streams runs only for the user's
        /// change, not for the changes UpdateStream triggers.
        /// </summary>
        private bool m_updatingMainProperties;

        /// <summary>
        /// Stores the new mode in every camera's mode buffer and refreshes the stream's profile
        /// controls. For a user change it then updates the streams above, up to the highest stream
        /// count of any camera, and then those below, down to S1. Changing stream 2 on three-stream
        /// cameras updates stream 3, then stream 1.
        /// </summary>
        private void OnMainPropertyChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            int streamID = -1;
            if (!TryGetStreamID(idc, out streamID))
                return;

            if (m_streamControls[streamID] == null)
                return;

            uint val = 0;

            if (uint.TryParse(idc.ValueString, out val))
            {
                SetStreamValue(streamID, val);
            }

            var controlsToset = new List<IDynControl>(m_streamControls[streamID].EncoderProfileControls);
            controlsToset.Add(m_streamControls[streamID].Profile);

            SetValuesForRegistredControls(controlsToset);

            if (!m_updatingMainProperties)
            {

                m_updatingMainProperties = true;

                // With no capability tables the maximum is 0, so no stream above is updated.
                var maxStreamCount = m_h264OperationModeCaps.Select(x => x.Value.StreamCount).DefaultIfEmpty(0).Max();

                for (var i = streamID + 1; i <= maxStreamCount; i++)
                {
                    UpdateStream(streamID, i);
                }

                for (var i = streamID - 1; i >= S1; i--)
                {
                    UpdateStream(streamID, i);
                }


                m_updatingMainProperties = false;
            }

            IsValueChanged = true;
        }

        /// <summary>
        /// Gets the modes every camera can run on targetStream given the changed stream's value,
        /// and sets them as the target's value map when different. It keeps the target's current
        /// value if it is still listed, else picks the first entry. The target is then handled as
        /// changed, which writes its mode into the buffers.
        /// </summary>
        private void UpdateStream(int changedStream, int targetStream)
        {
            // Get a list of stream modes that can be outputted by all devices given the input from the changed stream
            bool multiple = false;
            // When no device passed the version check, the fixed map stands in for the computed
            // one.
            String newModes = m_fwVersionBe450 > 0 ? GetH264ModesFromUI(changedStream, targetStream, out multiple) : opModeFW450;

            // Set the value of the control representing the current stream to the new value of the control representing the changed stream
            if (m_streamControls[targetStream].MainProperty.Get("valuemap").ToString() != newModes)
            {
                m_streamControls[targetStream].MainProperty.SetAttribute("valuemap", newModes);
            }
            string targetStreamValue = m_streamControls[targetStream].MainProperty.ValueString;
            if (newModes.Length > 0)
            {
                // With no compatible modes the value is left alone and the stream is not marked
                // changed.
                var correspondingString = new ValueMap(newModes);
                // check if the current value is valid
                bool isValidValue = targetStreamValue.Length != 0 && correspondingString.Any(item => item.Value == targetStreamValue);
                // If not select the first value in the valuemap which is always the highest mode
                m_streamControls[targetStream].MainProperty.ValueString = isValidValue ? targetStreamValue : correspondingString.First().Value;

                m_streamControls[targetStream].MainProperty.IsValueChanged = true;

                // Because the guard is set, this call stores the mode and refreshes controls but
                // does not propagate further.
                OnMainPropertyChanged(m_streamControls[targetStream].MainProperty);
            }
        }

        /// <summary>
        /// The value is a BigInteger whose little-endian bytes hold the four-byte modes of all
        /// streams in order. Each stream's mode is copied into the mode buffers from the last
        /// stream to the first, and each stream's profile controls are refreshed.
        /// </summary>
        private void OnStreamLimitChanged(IDynControl idc)
        {
            if (idc.MultipleValue)
                return;

            System.Numerics.BigInteger val = System.Numerics.BigInteger.Parse(idc.ValueString);

            // The first camera's stream count sets how many modes are read; any camera with fewer
            // streams makes the change refuse with an error.
            var streams = m_h264OperationModeCaps.First().Value.StreamCount;

            if (!m_h264OperationModeCaps.All(x => x.Value.StreamCount >= streams))
            {
                idc.AddErrorMessage(tr("Multiple video stream count not supported."));
                return;
            }

            var encoderModes = val.ToByteArray();
            // ToByteArray leaves out trailing zero bytes, as those of a last stream mode of 0
            Array.Resize(ref encoderModes, Math.Max(encoderModes.Length, streams * 4));

            while (streams >= S1)
            {
                // With three streams the bytes are padded to 12, and streams 3, 2 and 1 read
                // offsets 8, 4 and 0.
                uint v = ConvertArray.ToUInt32(encoderModes, (streams - 1) * 4);
                SetStreamValue(streams, v);
                var controlsToset = new List<IDynControl>(m_streamControls[streams].EncoderProfileControls);
                controlsToset.Add(m_streamControls[streams].Profile);

                SetValuesForRegistredControls(controlsToset);

                streams--;
            }

            IsValueChanged = true;
        }

        /// <summary>
        /// True for devices below 0x580 that are not on the CPP6 platform. Only those need GOP
        /// reads, and their frame-rate control is enabled only when the GOP is 0.
        /// </summary>
        private bool FrameRateDependsOnGob(IDevice device)
        {
            return (device.SWVersionInt < 0x580 && !(device.TypeInfo.Platform == DTPlatform.CPP6));
        }

        /// <summary>
        /// Copy streams take stream 1's overlay value. The overlay controls are disabled exactly
        /// when the stream is a copy.
        /// </summary>
        private void SetIVAOverlay(int stream)
        {
            var attrs = new List<AttributeInfo>();
            if (m_registredAttibutesByKey.TryGetValue(String.Format("{0}.{1}", stream, "vcaoverlayValueMap"), out attrs))
            {
                if (IsCopyStream(stream))
                {
                    List<AttributeInfo> livestream_attrs = new List<AttributeInfo>();
                    if (m_registredAttibutesByKey.TryGetValue(String.Format("{0}.{1}", 1, "vcaoverlayValueMap"), out livestream_attrs) && livestream_attrs.Count > 0)
                    {
                        attrs.ForEach(ai => ai.TargetIDynControl.ValueString = livestream_attrs.FirstOrDefault().TargetIDynControl.ValueString);
                    }
                }

                attrs.ForEach(ai => ai.TargetIDynControl.AlwaysDisabled = IsCopyStream(stream));
            }
        }
        /// <summary>
        /// Enables frame rate only for a non-copy stream where every device either does not depend
        /// on GOP or has GOP 0 for the stream's active profile on all cameras. It is disabled and
        /// marked multiple when the cameras' base frame rates are not a single common value,
        /// including when none has been read.
        /// </summary>
        private void UpdateFrameRateState(int stream)
        {
            if (m_streamControls[stream].FrameRate == null)
                return;

            var enableControl = false;

            if (!IsCopyStream(stream))
            {
                var unique = new BoolValueContainer();
                foreach (IDevice dev in Target.Devices)
                {
                    if (!FrameRateDependsOnGob(dev))
                    {
                        unique.Value = true;
                        continue;
                    }
                    var gop = new UInt32ValueContainer();
                    foreach (var gops in ProfileContainers[OpCode.CMD_GOP_STRUCT])
                    {
                        ushort encoderProfile;
                        uint g;
                        if (TryGetEncoderPreset(gops.Key, stream, out encoderProfile) && gops.Value.TryGetValue(encoderProfile, out g))
                        {
                            gop.Value = g;
                        }
                    }
                    // A GOP counts only when every target camera contributed one value and they
                    // all agree.
                    unique.Value = ((!gop.MultipleValue && gop.ValueCount == Target.Cameras.Count()) && (gop.Value == 0));
                }

                enableControl = (!unique.MultipleValue && unique.Value);
            }

            // The frame-rate map needs one shared base rate, so disagreeing or missing rates
            // override the enable decision above.
            if (CameraContainers[EncoderStreamsControlManager.BaseFrameRate].Values.Distinct().Count() != 1)
            {

                enableControl = false;
                m_streamControls[stream].FrameRate.MultipleValue = true;
            }

            m_streamControls[stream].FrameRate.AlwaysDisabled = !enableControl;
        }

        /// <summary>
        /// Keeps max bitrate from going below target bitrate by raising its minval to the target
        /// while the target is under maxval. Target 4000 with maxval 10000 sets minval to "4000";
        /// target 12000 leaves minval as it was. The passed control only supplies the stream
        /// number.
        /// </summary>
        private void UpdateMaxBitrate(IDynControl idc)
        {
            int streamID = -1;
            if (!TryGetStreamID(idc, out streamID))
                return;

            if (m_streamControls[streamID] == null)
                return;

            // Needs a single-valued profile and both bitrate controls for the stream; otherwise
            // the bound is left as it was.
            if (m_streamControls[streamID].Profile == null || m_streamControls[streamID].Profile.MultipleValue)
                return;

            if (m_streamControls[streamID].MaxBitrate == null || m_streamControls[streamID].TargetBitrate == null)
                return;

            int targetBitrate = 0;
            if (Int32.TryParse(m_streamControls[streamID].TargetBitrate.ValueString, out targetBitrate))
            {
                int maxR = 0;
                object v = m_streamControls[streamID].MaxBitrate.Get("maxval");

                if (v != null && Int32.TryParse(v.ToString(), out maxR))
                {
                    if (targetBitrate < maxR)
                    {
                        m_streamControls[streamID].MaxBitrate.SetAttribute("minval", targetBitrate.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the control's registration key and parses it.
        /// </summary>
        private bool TryGetStreamID(IDynControl idc, out int streamID)
        {
            streamID = -1;
            if (idc != null)
            {
                string key = GetKey(idc);
                string controlID;
                return TryGetStreamID(key, out streamID, out controlID);
            }
            return false;
        }
        /// <summary>
        /// Parses "stream.control" keys. "2.resolution" gives 2 and "resolution". "StreamLimits",
        /// "a.b.c" and "5.coder" fail because of a wrong part count or an index outside S1..S4.
        /// controlID is still set when only the stream part is invalid.
        /// </summary>
        private bool TryGetStreamID(string key, out int streamID, out string controlID)
        {
            streamID = -1;
            controlID = "";
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }

            string[] split = key.Split(".".ToCharArray());
            if (split.Length != 2)
            {
                return false;
            }

            controlID = split[1];

            return int.TryParse(split[0], out streamID) && validStreams.Contains(streamID);
        }

        /// <summary>
        /// Reads entry stream-1 from every camera's list, skipping cameras with shorter lists. The
        /// control is always reported disabled, and "" is returned when no list arrived.
        /// </summary>
        internal string GetActiveProfileValue(int stream, out bool isMultiple, out bool isDisabled)
        {
            isMultiple = false;
            isDisabled = true;

            if (m_encCurrentProfile.Count == 0)
            {
                return "";
            }

            Int32ValueContainer container = new Int32ValueContainer();

            foreach (var kvp in m_encCurrentProfile)
            {
                if (kvp.Value.Count >= stream)
                {
                    container.Value = kvp.Value[stream - 1];
                }
            }

            isMultiple = container.MultipleValue;
            return container.Value.ToString();
        }

        /// <summary>
        /// Maps a control or attribute key to its text for one stream; stream -1 means the key is
        /// not bound to a stream. Unknown keys reach the default branch, which only answers profile
        /// keys and otherwise returns an empty string.
        /// </summary>
        private string GetValue(string key, int stream, out bool isMultiple, out bool isDisabled)
        {
            isMultiple = false;
            isDisabled = false;
            bool perEncoderProfile;
            bool independentFromEncoderProfile;
            int encoderProfile;
            // The priority map does not depend on the stream and is built before the stream check.
            if (key == "streamPrioritiesValueMap")
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("0={0}", tr("No prioritization"));
                foreach (var sp in ((ConfDeviceCapabilities.StreamPriorityStreamsEn[])Enum.GetValues(typeof(ConfDeviceCapabilities.StreamPriorityStreamsEn))).Cast<ConfDeviceCapabilities.StreamPriorityStreamsEn>())
                {
                    // A priority flag is listed only when every device's capabilities contain it;
                    // a device without capabilities rules it out.
                    if (Target.Devices.All(d =>
                                           {
                                               ConfDeviceCapabilities caps;
                                               if (!d.Capabilities.TryGetRcpp(out caps))
                                               {
                                                   return false;
                                               }
                                               return 0 != (caps.StreamPriorityStreams & sp);
                                           }))
                    {
                        var streamID = 1;
                        uint c = (uint)sp;
                        // The stream number comes from the flag's bit position. A flag of 4 shifts
                        // 4→2→1, so it is listed as "4=Stream 3". A zero flag never enters the
                        // loop and is skipped.
                        while (c != 1 && c > 0)
                        {
                            c >>= 1;
                            streamID++;
                        }
                        if (c != 0)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("|");
                            }
                            sb.AppendFormat("{0}={1}", (uint)sp, String.Format("Stream {0}", streamID));
                        }
                    }
                }
                return sb.ToString();
            }


            // Keys bound to streams outside S1..S4 come back empty and disabled.
            if (stream != -1 && !validStreams.Contains(stream))
            {
                isDisabled = true;
                return String.Empty;
            }

            switch (key)
            {
                case "StreamLimitsValueMap":
                    // The stream-limit map spans all streams, so it ignores the stream argument.
                    return GetH264Modes(out isMultiple);

                case "targetBitRate":
                case "maxBitRate":
                    // Both bitrate attributes resolve to the same per-device placeholder value.
                    return DynLayoutTools.GetPlaceholderValue(Target.Devices.ToArrayList(), targetBitRatePlaceholder);

                case "valueMap":
                    {
                        // There must be as many GetOperationMode responses as there are devices in the selection
                        if (m_fwVersionBe450 <= 0)
                        {
                            return opModeFW450;
                        }
                        // Lists the modes that are compatible with each camera's current stream 1
                        // mode.
                        return GetH264Modes(stream, out isMultiple);
                    }

                case "value":
                    {
                        return MainOperationMode(stream, out isMultiple, out isDisabled).ToString();
                    }

                case "coderValueMap":
                    {
                        return GetCoderModes(stream, out isMultiple);
                    }

                case "coder":
                    {
                        return GetCoderValue(stream, out isMultiple, out isDisabled).ToString();
                    }

                case "resolutionValueMap":
                    {
                        return GetResolutionValueMap(stream);
                    }

                case "frameRateValueMap":
                    {
                        return GetFrameRateValueMap(stream);
                    }

                case "resolution":
                    {
                        return GetResolution(stream, out isMultiple, out isDisabled);
                    }
                case "vcaoverlayValueMap":
                    {
                        var vm = new ValueMapCreator();
                        // Off is always offered first. Each other overlay mode is offered only
                        // when every device's capabilities include its flag.
                        vm.Add(m_valuemapPermanentMetadataDisplay[0], "0");

                        foreach (RcppTools.ConfDeviceCapabilities.VcaOverlayEn mode in Enum.GetValues(typeof(RcppTools.ConfDeviceCapabilities.VcaOverlayEn)))
                        {
                            if (mode == VcaOverlayModeOff)
                                continue;

                            var checkFunc =
                                (Func<IDevice, bool>)delegate(IDevice d)
                                                     {
                                                         ConfDeviceCapabilities tempCaps;
                                                         return d.Capabilities.TryGetRcpp(out tempCaps) && (tempCaps.VcaOverlay & mode) != 0;
                                                     };
                            int displayModeValue;
                            if (Target.Devices.All(checkFunc) && m_vcaOverlayToVMMD.TryGetValue(mode, out displayModeValue))
                            {
                                vm.Add(m_valuemapPermanentMetadataDisplay[displayModeValue], displayModeValue.ToString());
                            }
                        }

                        return vm.Create();
                    }
                case "vcaoverlayDisplayMap":
                    // A fixed display map that does not depend on device capabilities.
                    return tr("0=Off|1=On|2=Privacy mode (Pixel block)|3=Privacy mode (Blur)");
                case "activeProfile":
                    {
                        return GetActiveProfileValue(stream, out isMultiple, out isDisabled);
                    }
                default:
                    {
                        perEncoderProfile = false;
                        independentFromEncoderProfile = false;
                        // The profile number and its flags are computed for every profile key,
                        // including the value-map keys.
                        encoderProfile = GetEncoderProfile(stream, out perEncoderProfile, out independentFromEncoderProfile);
                        if (key == "profile")
                        {
                            if (perEncoderProfile)
                            {
                                isMultiple = true;
                            }
                            // Copy streams show -1, the entry GetProfiles labels with the copy
                            // text.
                            if ((stream != S1) && !perEncoderProfile && IsCopyStream(stream))
                            {
                                isDisabled = true;
                                encoderProfile = -1;
                            }
                            // if encoderprofile is 0 the UI shows -1='configured by onvif'
                            if (encoderProfile == 0) encoderProfile = -1;
                            // The profile control is also disabled when GetEncoderProfile marks
                            // the stream invalid.
                            if (independentFromEncoderProfile)
                            {
                                isDisabled = true;
                            }
                            return encoderProfile.ToString();
                        }
                        if ((key == "profileValueMap") || key == "activeProfileValueMap")
                        {
                            // Both profile and active-profile value maps share the same list.
                            return GetProfiles(stream, encoderProfile, perEncoderProfile);
                        }

                        return String.Empty;
                    }
            }
        }

        /// <summary>
        /// Returns the stream's coder value when every camera reported one and they agree. Invalid
        /// when some camera lacks a mode buffer. A copy stream reads stream 1's coder and is
        /// disabled.
        /// </summary>
        private uint GetCoderValue(int stream, out bool multiple, out bool invalid)
        {
            multiple = false;
            invalid = (m_baseOperationMode.Count != Target.Cameras.Count());

            bool modeInvalid;
            var value = MainOperationMode(stream, out multiple, out modeInvalid);
            if (invalid || multiple)
            {
                invalid = modeInvalid;
                return 0;
            }

            if (IsCopyStream(value, m_encModeDesc))
            {
                stream = S1;
                invalid = true;
            }

            var container = new UInt32ValueContainer();
            if (IndividualCoderMode)
            {
                // When some camera has no coder reads at all, the result is multiple and invalid.
                if (MixedCoderMode || ProfileContainers[OpCode.CMD_CODEROPERATIONMODEREAD].Count != Target.Cameras.Count())
                {
                    multiple = true;
                    invalid = true;
                    return 0;
                }

                foreach (var kvp in ProfileContainers[OpCode.CMD_CODEROPERATIONMODEREAD])
                {
                    // Each camera is looked up under its own coder ID for the stream; one missing
                    // ID marks the result invalid and ends the loop.
                    var coderId = kvp.Key.Device.GetVideoCoderId((ushort)kvp.Key.ID, stream);
                    uint temp;
                    if (kvp.Value.TryGetValue(coderId, out temp))
                    {
                        container.Value = temp;
                    }
                    else
                    {
                        invalid = true;
                        break;
                    }
                }
            }
            if (container.MultipleValue)
                multiple = true;
            return container.Value;
        }

        /// <summary>
        /// Reads the four-byte mode at the stream's offset from each camera's buffer; stream 3
        /// reads bytes 8..11. Invalid when not every camera sent a buffer or the stream has no
        /// offset. Buffers too short for the offset are skipped.
        /// </summary>
        private uint MainOperationMode(int stream, out bool multiple, out bool invalid)
        {
            multiple = false;
            invalid = (m_baseOperationMode.Count != Target.Cameras.Count());

            var container = new UInt32ValueContainer();

            int offset;

            if (!BaseOperationModeOffset.TryGetValue(stream, out offset))
            {
                invalid = true;
                return 0;
            }

            foreach (var c in m_baseOperationMode)
            {
                if ((offset + 4) <= c.Value.Length)
                {
                    container.Value = ConvertArray.ToUInt32(c.Value, offset);
                }
            }

            if (container.MultipleValue)
                multiple = true;

            return container.Value;
        }

        /// <summary>
        /// Writes value into every camera's buffer at the stream's offset. BitConverter's bytes are
        /// reversed, so on a little-endian host the value is stored most significant byte first.
        /// </summary>
        private void SetStreamValue(int stream, uint value)
        {
            foreach (var c in m_baseOperationMode)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(value).AsEnumerable().Reverse().ToArray(), 0, c.Value, BaseOperationModeOffset[stream], 4);
            }
        }

        /// <summary>
        /// Uses the changed stream's control value (-1 if unparsable) and each camera's capability
        /// table to list modes for the target stream. It then keeps only the modes offered by all
        /// cameras. Returns empty when capabilities and mode buffers are not present for every
        /// camera.
        /// </summary>
        protected string GetH264ModesFromUI(int changedStream, int targetStream, out bool multiple)
        {
            multiple = false;

            if (m_h264OperationModeCaps == null || m_baseOperationMode.Count != m_h264OperationModeCaps.Count || m_baseOperationMode.Count != Target.Cameras.Count())
            {
                return String.Empty;
            }

            var modes = new List<List<int>>();

            foreach (var cam in m_baseOperationMode.Keys)
            {
                H264OperationModeCaps caps;
                if (m_h264OperationModeCaps.TryGetValue(cam, out caps))
                {
                    int val = -1;
                    StreamControls s;
                    if (m_streamControls.TryGetValue(changedStream, out s))
                    {
                        int.TryParse(s.MainProperty.ValueString, out val);
                    }
                    // A camera that offers nothing contributes an empty list, which empties the
                    // intersection.
                    var mlist = caps.GetModes(changedStream, targetStream, val);
                    modes.Add(mlist);
                }
            }

            // Get a list of stream modes that can be outputted by all devices given the input from the changed stream
            return GetH264Modes(modes.Aggregate((l1, l2) => l1.Intersect(l2).ToList()), targetStream);
        }

        /// <summary>
        /// Like GetH264ModesFromUI, but takes stream 1's mode from each camera's buffer instead of
        /// the UI, and ignores cameras that return no modes. Marked multiple when some camera has
        /// fewer streams than requested.
        /// </summary>
        protected string GetH264Modes(int stream, out bool multiple)
        {
            multiple = false;

            if (m_h264OperationModeCaps == null || m_baseOperationMode.Count != m_h264OperationModeCaps.Count || m_baseOperationMode.Count != Target.Cameras.Count())
            {
                return String.Empty;
            }

            if (!m_h264OperationModeCaps.All(x => x.Value.StreamCount >= stream))
            {
                multiple = true;
                return String.Empty;
            }

            var modes = new List<List<int>>();
            foreach (var kvp in m_baseOperationMode)
            {
                H264OperationModeCaps caps;
                if (m_h264OperationModeCaps.TryGetValue(kvp.Key, out caps))
                {
                    // S1 - 1 is slot 0, so stream 1's mode is read from bytes 0..3.
                    int offset = S1 - 1;
                    int val = -1;
                    if ( ((kvp.Value.Length / 4) > offset))
                    {
                        val = (int) ConvertArray.ToUInt32(kvp.Value, offset*4);
                    }

                    var mlist = caps.GetModes(S1, stream, val);
                    if (mlist.Count > 0)
                    {
                        modes.Add(mlist);
                    }
                }


            }

            if (modes.Count > 0)
            {
                return GetH264Modes(modes.Aggregate((l1, l2) => l1.Intersect(l2).ToList()), stream);
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds the stream-limit value map. Each row of the capability table is one combination
        /// of per-stream modes, keyed by the BigInteger of its raw bytes, the same form the
        /// control's value uses. All cameras must produce the same map text, ignoring case, or the
        /// result is multiple.
        /// </summary>
        protected string GetH264Modes(out bool multiple)
        {
            multiple = false;

            // When no capabilities are present we can't output anything
            if (m_h264OperationModeCaps == null || m_baseOperationMode.Count != m_h264OperationModeCaps.Count || m_baseOperationMode.Count != Target.Cameras.Count())
            {
                return String.Empty;
            }
            // Cameras with differing stream counts cannot share rows, so the map is left empty and
            // marked multiple.
            if (!m_h264OperationModeCaps.All(x => x.Value.StreamCount == m_h264OperationModeCaps.First().Value.StreamCount))
            {
                multiple = true;
                return String.Empty;
            }
            String modes = null;
            // For each camera check if the active main modes are the same
            foreach (var kvp in m_baseOperationMode)
            {
                var modeline = new StringBuilder();
                var sortedModes = new SortedList<float, List<String>>();

                var encoderModes = new byte[0];
                H264OperationModeCaps caps;
                if (!m_h264OperationModeCaps.TryGetValue(kvp.Key, out caps))
                {
                    multiple = true;
                    return String.Empty;
                }
                //iterate all valid associations
                for (int a = 4; a < caps.ByteConfig.Length; a += caps.StreamCount * 4)
                {
                    // Rows start after a 4-byte header and are StreamCount*4 bytes long; each
                    // row's bytes are copied out to become its key.
                    encoderModes = new byte[caps.StreamCount * 4];

                    var values = new List<uint>();

                    //save all modes for specific encodermode-association
                    for (int b = 0; b < caps.StreamCount; b++)
                    {
                        uint res = ConvertArray.ToUInt32(caps.ByteConfig, a + (b * 4));

                        values.Add(res);
                        Array.Copy(caps.ByteConfig, a + (b * 4), encoderModes, b * 4, 4);

                    }

                    //sort associations decending by resolution
                    float highestRes = -1;
                    var nameLine = new StringBuilder();
                    int streamNumber = 1;
                    // Neighbouring streams with the same mode name are merged, so modes A, A, B
                    // give "Stream 1-2: A / Stream 3: B".
                    while (values.Count > 0)
                    {
                        uint first = values.First();
                        string firstName = GetModeName((int)first, streamNumber - 1, false);

                        var temp = values.TakeWhile(val => val == first || GetModeName((int)val, streamNumber - 1 + values.IndexOf(val), false) == firstName);
                        if (nameLine.Length > 0)
                        {
                            nameLine.Append(" / ");
                        }

                        if (temp.Count() == 1)
                        {
                            nameLine.AppendFormat("Stream {0}: {1}", streamNumber, GetModeName((int)first, streamNumber - 1, false));
                        }
                        else
                        {
                            nameLine.AppendFormat("Stream {0}-{1}: {2}", streamNumber, streamNumber + temp.Count() - 1, GetModeName((int)first, streamNumber, false));
                        }

                        EncModeDesc nuMode;
                        // A row's sort key is the value EncModeDesc.GetResolutionMP computes for
                        // the first of its modes that has a description. Rows without any
                        // described mode sort under -1.
                        if (highestRes < 0 && m_encModeDesc.TryGetValue(first, out nuMode))
                        {
                            highestRes = EncModeDesc.GetResolutionMP(nuMode.Width, nuMode.Height);
                        }

                        streamNumber += temp.Count();
                        values.RemoveRange(0, temp.Count());
                    }

                    // The key is built from the row's raw bytes, so OnStreamLimitChanged can
                    // recover every stream's mode from it.
                    System.Numerics.BigInteger bi = new System.Numerics.BigInteger(encoderModes);

                    if (!sortedModes.ContainsKey(highestRes))
                    {
                        sortedModes.Add(highestRes, new List<string>());
                    }
                    sortedModes[highestRes].Add(bi.ToString() + "=" + nameLine.ToString());
                }

                //builds string for all association types starting with the biggest
                foreach (var sm in sortedModes)
                {
                    foreach (var x in sm.Value)
                    {
                        var d = "";
                        if (modeline.Length > 0)
                        {
                            d = "|";
                        }
                        // sortedModes ascends by key and each entry is inserted at the front, so
                        // the highest keys end up first: keys 1.0 then 2.0 put the 2.0 rows before
                        // the 1.0 rows.
                        modeline.Insert(0, x + d);
                    }
                }

                // Modeline must be the same for all cameras
                if (modes == null)
                {
                    modes = modeline.ToString();
                }
                else if (!modes.Equals(modeline.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The first camera's map is kept as the result, with multiple raised, once
                    // another camera's map differs.
                    multiple = true;
                    break;
                }
            }
            return modes;
        }

        /// <summary>
        /// Joins modes into "id=name" pairs in list order; modes 5 and 6 give "5=720p (1
        /// MP)|6=1080p (2 MP)". An empty list gives an empty string.
        /// </summary>
        private string GetH264Modes(List<int> modes, int stream)
        {
            if (modes.Count == 0)
            {
                return String.Empty;
            }

            StringBuilder modeLine = new StringBuilder();
            foreach (int mode in modes)
            {
                if (modeLine.Length > 0)
                {
                    modeLine.Append("|");
                }
                modeLine.Append(mode);
                modeLine.Append("=");
                string modeName = GetModeName(mode, stream);
                modeLine.Append(modeName);
            }

            return modeLine.ToString();
        }

        /// <summary>
        /// Formats "value=label" pairs, so values 0 and 2 give "0=JPEG|2=H.264". A value with
        /// neither a label nor an enum name is left with an empty label.
        /// </summary>
        private string GetCoderModes(uint[] modes)
        {
            if (modes == null || modes.Length == 0)
            {
                return String.Empty;
            };
            var sb = new StringBuilder();
            foreach (var mode in modes)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(mode);
                sb.Append("=");
                var mod = (CoderOperationMode)mode;
                string s;
                if (CoderDiplayName.TryGetValue(mod, out s))
                {
                    sb.Append(s);
                }
                else
                {
                    sb.Append(Enum.GetName(typeof(CoderOperationMode), mode));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// True when the device's capabilities report individual encoder operation mode config as
        /// 1, or the device is on the CPP13 platform.
        /// </summary>
        public static bool GetIndividualCoderMode(IDevice d)
        {
            ConfDeviceCapabilities caps;
            return (d.Capabilities.TryGetRcpp(out caps) && caps.IndividualEncoderOperationModeConfig == 1) || d.TypeInfo.Platform == DTPlatform.CPP13;
        }
        /// <summary>
        /// True only when every device supports individual coder modes, and also when there are no
        /// devices.
        /// </summary>
        protected bool IndividualCoderMode
        {
            get
            {
                return Target.Devices.All(d => GetIndividualCoderMode(d));
            }
        }

        /// <summary>
        /// True when some but not all devices support individual coder modes.
        /// </summary>
        protected bool MixedCoderMode
        {
            get
            {
                if (Target.Devices.Any(d => GetIndividualCoderMode(d)))
                    return !Target.Devices.All(d => GetIndividualCoderMode(d));
                return false;
            }
        }
        /// <summary>
        /// Requires identical option lists for the stream's coder ID on every camera that reported
        /// options. Returns empty without individual coder mode.
        /// </summary>
        protected string GetCoderModes(int stream, out bool multiple)
        {
            multiple = false;
            if (IndividualCoderMode)
            {
                if (MixedCoderMode)
                {
                    multiple = true;
                    return string.Empty;
                }
                uint[] modes = null;
                foreach (var x in Target.Cameras)
                {
                    var y = x as Camera;
                    if (y != null)
                    {
                        ushort id = y.Device.GetVideoCoderId((ushort)y.ID, stream);
                        Dictionary<ushort, uint[]> coderId;
                        if (m_coderOperationModeOptions.TryGetValue(y, out coderId) && coderId != null)
                        {
                            uint[] mids;
                            if (coderId.TryGetValue(id, out mids))
                            {
                                if (modes == null)
                                {
                                    modes = mids;
                                }
                                else if (!mids.SequenceEqual(modes))
                                {
                                    // A differing list makes the map multiple and empty.
                                    multiple = true;
                                    break;
                                }
                            }
                            else if (modes != null)
                            {
                                // A camera without this coder ID, once another camera had it, also
                                // makes the map multiple.
                                multiple = true;
                                break;
                            }
                        }
                    }
                }

                if (multiple)
                {
                    return string.Empty;
                }
                return GetCoderModes(modes);
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns a mode ID into a label. IDs without a case here use the verbose mode description
        /// together with the stream-1 name from the capability tables, or else the decimal ID.
        /// </summary>
        private string GetModeName(int id, int stream, bool includeRes = true)
        {
            List<DeviceType> deviceTypes = null;

            string sFixed = tr("fixed");

            DeviceType currentPlatform = (deviceTypes == null || deviceTypes.Count == 0 || deviceTypes.Count > 1) ? DeviceType.Undefined : deviceTypes[0];
            // The top byte is masked off first, so only the low 24 bits select the case.
            switch (id & 0xFFFFFF)
            {
                // GetProfiles uses this case for the copy-stream entry of the profile map.
                case 0:
                    if (stream == 1)
                    {
                        tr("Configured by ONVIF");
                    }
                    return tr("Copy Stream 1");
                case 1:
                    return "H.264 BP+ " + tr("bit-rate-limited");
                case 2:
                    return "High Efficiency";
                case 3:
                    return "SD";

                case 4:
                    switch (currentPlatform)
                    {
                        case DeviceType.IM5_M5:
                        case DeviceType.IM5_M4:
                        case DeviceType.IM5_XRCLip:
                        case DeviceType.IM5_TCM_HD:
                        case DeviceType.IM5_TCM_M5:
                        case DeviceType.IM5_Eco:
                            return "720p30 " + sFixed;
                        case DeviceType.Undefined:
                            if (deviceTypes != null && deviceTypes.Count > 1)
                            {
                                bool okOnIm5 = true;
                                foreach (DeviceType dt in deviceTypes)
                                {
                                    switch (dt)
                                    {
                                        case DeviceType.IM5_M5:
                                        case DeviceType.IM5_M4:
                                        case DeviceType.IM5_XRCLip:
                                        case DeviceType.IM5_TCM_HD:
                                        case DeviceType.IM5_TCM_M5:
                                        case DeviceType.IM5_Eco:
                                            continue;

                                        default:
                                            okOnIm5 = false;
                                            break;
                                    }

                                    if (!okOnIm5)
                                    {
                                        break;
                                    }
                                }
                                if (okOnIm5)
                                {
                                    return "720p30 " + sFixed;
                                }
                                return "720p " + sFixed;
                            }
                            return "720p (1 MP)";

                        default:
                            return "720p (1 MP)";
                    }

                case 5:
                    return "720p (1 MP)";
                case 6:
                    return "1080p (2 MP)";
                case 7:
                    return "720p (1 MP), max. 1/3 fps";
                case 8:
                    return "720p (1 MP), max. 1/4 fps ";
                case 9:
                    return "1080p (2 MP), max. 1/7 fps";
                case 10:
                    return "SD ROI";
                case 11:
                    return "2592x1944 (5 MP)";
                case 12:
                    return "400x720 upright (cropped)";
                case 13:
                    return "D1 4:3 (cropped)";
                case 14:
                    return "SD dual ROI";

                case 15:
                    return "1280x960 (1.2 MP, cropped)";
                case 16:
                    return "1440x1080 (1.5 MP)";
                case 17:
                    return "1280x1024 (1.3 MP)";
                case 18:
                    return "576x1024 upright (cropped)";
                case 19:
                    return "720p (1 MP, cropped)";
                case 20:
                    return "2704x2032 (5.5 MP)";
                case 21:
                    return "2992x1680 (5 MP)";
                case 22:
                    return "3840x2160 (8.3 MP)";
                case 23:
                    return "4000x3000 (12 MP)";
                case 24:
                    return "3584x2016 (7.2 MP)";
                case 25:
                    return "800x600";
                case 26:
                    return "1024x768";
                case 27:
                    return "1280x960 (1.2 MP)";
                case 28:
                    return "1600x1200 (2 MP)";
                case 29:
                    return "3648x2160 (7.9 MP)";
                case 30:
                    return "2640x2640 (7 MP)";
                case 31:
                    return "1792x1792 (3.2 MP)";
                case 32:
                    return "1024x1024 (1 MP)";
                case 33:
                    return "800x800";
                case 34:
                    return "1536x864 (1.3 MP)";
                case 35:
                    return "2560x1440 (3.7 MP)";
                case 36:
                    return "2560x960 (2.5 MP)";
                case 37:
                    return "3648x1080 (3.9 MP)";
                case 38:
                    return "1824x1080 (2 MP)";
                case 39:
                    return "1824x540 (1 MP)";
                case 40:
                    return "1280x480";
                case 41:
                    return "1536x1536 (2.4 MP)";
                case 42:
                    return "800x800 ROI";
                case 43:
                    return "768x768";
                case 44:
                    return "768x288";
                case 45:
                    return "2048x1152 (2.4 MP)";
                case 46:
                    return "2688x800 (2.2 MP)";
                case 47:
                    return "672x200";
                case 48:
                    return "608x360";
                case 49:
                    return "640x240";
                case 50:
                    return "768x576";
                case 51:
                    return "3584x504 (1.9 MP)";
                case 52:
                    return "640x480";
                case 53:
                    return "2992x1680 (5 MP), max. 1/3 fps";
                case 54:
                    return "2704x2032 (5.5 MP), max. 1/3 fps";
                case 55:
                    return "2640x2640 (7 MP), max. 1/6 fps";
                case 56:
                    return "1792x1792 (3.2 MP), max. 1/2 fps";
                case 57:
                    return "1824x1080 (2 MP)";
                case 58:
                    return "1216x720";
                case 59:
                    return "1280x1024 (1.3 MP, cropped)";
                case 60:
                    return "2048x1536 (3.1 MP)";
                case 61:
                    return "1080p (2 MP), max. 1/2 fps";
                case 62:
                    return "1080p (2 MP, cropped)";
                case 63:
                    return "3072x1728 (5.3 MP)";
                case 64:
                    return "3072x1728 (5.3 MP), max. 1/3 fps";
                case 65:
                    return "2688x1512 (4.1 MP)";
                case 66:
                    return "2304x1296 (3 MP)";
                case 67:
                    return "2688x1512 (4.1 MP), max. 1/2 fps";
                case 68:
                    return "2304x1296 (3 MP), max. 1/2 fps";
                case 69:
                    return "Dual SD";
                case 70:
                    return "3264x1840 (6 MP)";
                case 71:
                    return "3264x1840 (6 MP), max. 1/3 fps";
                case 72:
                    return "Dual 480x480 + 1024x1024";
                case 73:
                    return "Dual 1280x720 + 640x360";
                case 74:
                    return "Dual 1920x1080 max 1/2 fps + 176x120";
                case 75:
                    return "3840x2160 (8.3 MP), max. 1/6 fps";
                case 76:
                    return "3840x2160 (8.3 MP), max. 1/3 fps";
                case 77:
                    return "3584x2016, max. 1/8 fps";
                case 78:
                    return "3264x1840, max. 1/3 fps";
                case 79:
                    return "3072x1728, max. 1/2 fps";
                case 80:
                    return "3584x2016, max. 1/6 fps";
                case 81:
                    return "3584x2016, max. 1/2 fps";
                case 82:
                    return "1920x1440 (cropped)";
                case 83:
                    return "2720x1528 (4.2 MP)";
                case 84:
                    return "2720x1528 (4.2 MP), max. 1/2 fps";
                case 85:
                    return "1440x1440 (2.1 MP)";
                case 86:
                    return "2688x1520 (4 MP)";
                case 87:
                    return "2688x1520 (4 MP), max. 1/2 fps";
                case 88:
                    return "1080p (2 MP), max. 1/4 fps";
                case 89:
                    return "1080p (2 MP), max. 1/3 fps";
                case 90:
                    return "720p (1 MP), max. 1/2 fps";

                case 96:
                    return "Dual 1280x720 ROI";

                case 97:
                    return "Dual 1536x864 ROI";

                case 98:
                    return "Dual 1920x1080 ROI";

                case 99:
                    return "Dual 1280x720 + 1280x720 ROI";

                case 100:
                    return "Dual 1536x864 + 1536x864 ROI";

                case 101:
                    return "Dual 1920x1080 + 1920x1080 ROI";

                case 102:
                    return "Dual 3072x1728 fps/4 + 1280x720 ROI";

                case 103:
                    return "Dual 3072x1728 fps/4 + 1536x864 ROI";

                case 104:
                    return "Dual 3072x1728 fps/4 + 1920x1080 ROI";

                case 105:
                    return "Dual 3072x1728 fps/6 + 1280x720 ROI";

                case 106:
                    return "Dual 3072x1728 fps/6 + 1536x864 ROI";

                case 107:
                    return "Dual 3072x1728 fps/6 + 1920x1080 ROI";

                case 123:
                    return "D1 (cropped)";
                default:
                    EncModeDesc mode;
                    // The description's text is preferred over the plain number whenever the
                    // verbose capabilities listed the ID.
                    if (m_encModeDesc.TryGetValue((uint)id, out mode))
                    {
                        return mode.ToString(ModeName((uint)id, stream), false);
                    }

                    return id.ToString();
            }
        }

        /// <summary>
        /// Applies only to stream 1. It returns the name that every camera's capability table gives
        /// the mode, the shared multiple text when they differ, or empty when none gives one.
        /// </summary>
        private string ModeName(uint modeId, int stream)
        {
            if (stream != S1)
                return string.Empty;

            var name = new StringValueContainer();
            foreach (var cam in m_baseOperationMode.Keys)
            {
                H264OperationModeCaps caps;
                if (m_h264OperationModeCaps.TryGetValue(cam, out caps))
                {
                    var valueName = caps.GetModeName(modeId, stream, m_encModeDesc);

                    if (!string.IsNullOrEmpty(valueName))
                    {
                        name.Value = valueName;
                    }
                }
            }

            if (name.ValueCount == 0)
                return string.Empty;

            if (name.MultipleValue)
                return DynLayoutTools.MultipleText_tr;

            return name.Value;

        }

        /// <summary>
        /// A stream is a copy when all cameras agree on its mode and that mode is 0 or described as
        /// a copy. Disagreement or missing buffers count as not a copy.
        /// </summary>
        private bool IsCopyStream(int stream)
        {
            bool multiple;
            bool invalid;

            uint baseOpMode = MainOperationMode(stream, out multiple, out invalid);

            EncModeDesc desc;

            return !multiple && !invalid && (baseOpMode == 0 || m_encModeDesc.TryGetValue(baseOpMode, out desc) && desc.Copy);
        }

        /// <summary>
        /// Per-camera check. Stream 1 is never a copy, and a camera without a long enough buffer
        /// reads as mode 0 and so counts as a copy.
        /// </summary>
        private bool IsCopyStream(int stream, Camera camera)
        {
            if (stream == S1)
                return false;

            int offset;

            if (!BaseOperationModeOffset.TryGetValue(stream, out offset))
            {
                return false;
            }

            uint baseOpMode = 0;
            byte[] bmo;
            if(m_baseOperationMode.TryGetValue(camera, out bmo)){
                if (offset + 4 <= bmo.Length)
                {
                    baseOpMode = ConvertArray.ToUInt32(bmo, offset);
                }
            }

            EncModeDesc desc;

            return (baseOpMode == 0 || m_encModeDesc.TryGetValue(baseOpMode, out desc) && desc.Copy);
        }

        /// <summary>
        /// Static form used by the resolution helpers, which take the descriptions as an argument.
        /// </summary>
        private static bool IsCopyStream(uint baseoperationMode, Dictionary<uint, EncModeDesc> desc)
        {

            EncModeDesc d;

            return (baseoperationMode == 0 || desc.TryGetValue(baseoperationMode, out d) && d.Copy);
        }

        /// <summary>
        /// Reads the four-byte profile number at the stream's offset in every camera's buffer and
        /// reports whether they differ; invalid also covers copy streams.
        /// </summary>
        private int GetEncoderProfile(int stream, out bool multiple, out bool invalid)
        {
            multiple = false;
            invalid = (m_encoderProfile.Count != Target.Cameras.Count());

            bool isMultiple;

            MainOperationMode(stream, out isMultiple, out invalid);

            invalid = invalid || IsCopyStream(stream);

            Int32ValueContainer container = new Int32ValueContainer();
            foreach (var kvp in m_encoderProfile)
            {
                int p = ConvertArray.ToInt32(kvp.Value, EncoderProfileOffset[stream]);
                container.Value = p;
            }

            if (container.MultipleValue)
                multiple = true;

            return container.Value;
        }

        /// <summary>
        /// Writes the profile into every buffer at the stream's offset, most significant byte first
        /// on a little-endian host, like SetStreamValue.
        /// </summary>
        private void SetEncoderProfile(int stream, uint profile)
        {
            foreach (var c in m_encoderProfile)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(profile).AsEnumerable().Reverse().ToArray(), 0, c.Value, EncoderProfileOffset[stream], 4);
            }
        }

        /// <summary>
        /// Builds the profile value map. An optional "-1=" entry comes first, then "p=p: name" for
        /// profiles 1..8. A profile no camera named shows "Profile p", e.g. "3=3: Profile 3".
        /// </summary>
        protected string GetProfiles(int stream, int encoderProfile, bool multipleProfile)
        {
            StringBuilder val = new StringBuilder();

            if (!multipleProfile)
            {
                string configByOnvif = null;
                // Copy streams get the copy label for -1; a stream whose profile number is 0 gets
                // the configByOnvif text instead.
                if (stream != S1 && IsCopyStream(stream))
                {
                    configByOnvif = GetModeName(0, stream);
                }
                else if (encoderProfile == 0)
                {
                    configByOnvif = EncoderStreamsControlManager.configByOnvif;
                }

                if (configByOnvif != null)
                {
                    val.Append(String.Format("{0}={1}", -1, configByOnvif));
                }
            }

            foreach (ushort p in encoderProfiles)
            {
                StringValueContainer ss = new StringValueContainer();

                foreach (var x in Target.Cameras)
                {
                    ushort profileDescriptor = p;
                    bool perCoder;
                    // Per-coder devices store names under the coder-qualified descriptor, so the
                    // lookup adds the coder ID the same way.
                    if (m_profilePerCoder.TryGetValue(x.Device, out perCoder) && perCoder)
                    {
                        profileDescriptor = (ushort)(profileDescriptor | (ushort)(x.Device.GetVideoCoderId((ushort)x.ID, stream) << 8));
                    }

                    Dictionary<ushort, String> temp;
                    String encoderProfileName;
                    if (m_mpeg4Names.TryGetValue(x as Camera, out temp) && temp.TryGetValue(profileDescriptor, out encoderProfileName))
                    {
                        ss.Value = encoderProfileName;
                    }
                }
                if (val.Length > 0)
                {
                    val.Append("|");
                }

                string name = ss.Value;
                // Cameras that name a profile differently show the shared multiple text.
                if (ss.MultipleValue)
                {
                    name = Translations.Multiple;
                }
                else if (String.IsNullOrEmpty(ss.Value))
                {
                    name = String.Format(profileN, p);
                }
                val.Append(String.Format("{0}={1}: {2}", p, p, name));
            }
            return val.ToString();
        }

        /// <summary>
        /// Reads the resolution stored for the profile from each target camera, coder-qualified on
        /// per-coder devices. Multiple when they differ, disabled when some camera has none. A
        /// negative profile gives 0, disabled.
        /// </summary>
        private static uint GetSDResolutionForProfile(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, IIoTarget target, Dictionary<IDevice, bool> profilePerCoder, out bool multiple, out bool disabled)
        {
            multiple = false;
            disabled = false;

            UInt32ValueContainer container = new UInt32ValueContainer();
            if (profile >= 0)
            {
                foreach (var kvp in from e in mpeg4Resolution where target.Cameras.Contains(e.Key) select e)
                {
                    var encoderProfile = profile;
                    bool perCoder;
                    if (profilePerCoder.TryGetValue(kvp.Key.Device, out perCoder) && perCoder)
                    {
                        encoderProfile = (ushort)(encoderProfile | (ushort)(kvp.Key.Device.GetVideoCoderId((ushort)kvp.Key.ID, stream) << 8));
                    }
                    uint val;
                    if (kvp.Value.TryGetValue((ushort)encoderProfile, out val))
                    {
                        container.Value = val;
                    }

                }
                if (container.MultipleValue)
                {
                    multiple = true;
                }
                if (container.ValueCount != target.Cameras.Count())
                {
                    disabled = true;
                }
                return container.Value;
            }

            disabled = true;
            return 0;
        }

        /// <summary>
        /// Decides whether the stream's resolution comes from the profile (mpeg4resolution) or from
        /// the fixed mode. The modes of all target cameras for the stream are collected, with copy
        /// streams using stream 1's, masked to 24 bits. Any SD mode allows the profile value, and
        /// any HD mode allows a fixed one. With the profile value it returns
        /// GetSDResolutionForProfile's result. Otherwise a single HD mode is returned as its ID,
        /// disabled, and anything else gives 0, disabled.
        /// </summary>
        protected static uint CheckResolution(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, Dictionary<Camera, byte[]> baseOperationMode, Dictionary<IDevice, BaseOperationModeType> baseOperationModeType, IIoTarget target, Dictionary<IDevice, bool> profilePerCoder, out bool mpeg4resolution, out bool multiple, out bool disabled, Dictionary<uint, EncModeDesc> modeDesc)
        {
            bool mpeg4IndependentFromModeSd = false;
            bool mpeg4IndependentFromModeHd = false;

            multiple = false;
            disabled = false;
            mpeg4resolution = false;
            var modes = new List<uint>();
            if (baseOperationMode != null)
            {
                foreach (KeyValuePair<Camera, byte[]> kvp in baseOperationMode.Where(x => target.Cameras.Contains(x.Key)))
                {
                    byte[] bomdata = kvp.Value;
                    int offset;
                    if (BaseOperationModeOffset.TryGetValue(stream, out offset) && offset + 4 <= bomdata.Length)
                    {
                        uint baseOpMode = ConvertArray.ToUInt32(bomdata, offset) & 0xFFFFFF;

                        if (IsCopyStream(baseOpMode, modeDesc))
                        {
                            baseOpMode = ConvertArray.ToUInt32(bomdata, BaseOperationModeOffset[S1]) & 0xFFFFFF;
                        }

                        if (!modes.Contains(baseOpMode))
                        {
                            modes.Add(baseOpMode);
                        }
                    }
                }

                // determine mpeg4 resolution possible when all camaras use SD modes
                mpeg4IndependentFromModeSd = (modes.Where(mode => SDModes.Contains(mode) || (modeDesc != null && modeDesc.ContainsKey(mode) && modeDesc[mode].SD)).Count() > 0);
                mpeg4IndependentFromModeHd = (modes.Where(mode => EncoderStreamsControlManager.HDModes.ContainsKey(mode) || (modeDesc != null && modeDesc.ContainsKey(mode) && !modeDesc[mode].SD)).Count() > 0);
            }
            else
            {
                // With no mode buffers at all, the profile resolution is used.
                mpeg4IndependentFromModeSd = true;
            }

            mpeg4resolution = mpeg4IndependentFromModeSd;

            IEnumerable<KeyValuePair<IDevice, BaseOperationModeType>> nuControls = baseOperationModeType.Where(kvp => target.Devices.Contains(kvp.Key));

            if (nuControls.Count() > 0)
            {
                // If only some devices reported a mode type, the result is multiple, disabled and
                // 0.
                if (nuControls.Count() != target.Devices.Count())
                {
                    multiple = true;
                    disabled = true;
                    return 0;
                }

                // if one camera uses upper limit, assign to upper limit
                if (nuControls.Any(kvp => kvp.Value == BaseOperationModeType.UpperLimit))
                {
                    // Any UpperLimit device switches to the profile value; the result is multiple
                    // unless all devices report UpperLimit.
                    mpeg4resolution = true;

                    // Check if all values are the same
                    multiple = multiple || !nuControls.All(v => v.Value == BaseOperationModeType.UpperLimit);
                }
            }

            if (mpeg4resolution)
            {
                return GetSDResolutionForProfile(stream, profile, mpeg4Resolution, target, profilePerCoder, out multiple, out disabled);
            }

            if (mpeg4IndependentFromModeHd)
            {
                // Cameras on different fixed modes are multiple and fall through to the disabled 0
                // result.
                if (modes.Count > 1)
                {
                    multiple = true;
                }
                else
                {
                    disabled = true;
                    return modes.First();
                }
            }

            disabled = true;

            return 0;
        }

        /// <summary>
        /// Writes the resolution only into existing entries for the stream's active profile,
        /// coder-qualified per device. Nothing happens when the profile control is multiple,
        /// unparsable or not positive.
        /// </summary>
        protected void SetSDResolution(int stream, uint value)
        {
            if (m_streamControls[stream].Profile != null && !m_streamControls[stream].Profile.MultipleValue)
            {
                int profile = -1;
                int.TryParse(m_streamControls[stream].Profile.ValueString, out profile);

                if (profile <= 0)
                    return;

                foreach (var kvp in ProfileContainers[OpCode.CMD_MPEG4RES])
                {


                    var encoderProfile = (ushort)profile;
                    bool perCoder;
                    if (m_profilePerCoder.TryGetValue(kvp.Key.Device, out perCoder) && perCoder)
                    {
                        encoderProfile = (ushort)(encoderProfile | (ushort)(kvp.Key.Device.GetVideoCoderId((ushort)kvp.Key.ID, stream) << 8));
                    }

                    if (kvp.Value.ContainsKey(encoderProfile))
                    {
                        kvp.Value[encoderProfile] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Checks each camera on its own through the static overload and merges the results. A copy
        /// stream uses stream 1's profile slot and is disabled.
        /// </summary>
        protected string GetResolution(int stream, out bool multiple, out bool disabled)
        {
            multiple = false;
            disabled = false;
            uint value;

            bool invalid;

            value = MainOperationMode(stream, out multiple, out invalid);

            if (invalid || multiple)
            {
                disabled = true;
                return string.Empty;
            }

            if (IsCopyStream(value, m_encModeDesc))
            {
                stream = S1;
                disabled = true;
            }

            // Without a profile buffer from every camera the result is empty, disabled and
            // multiple.
            if (m_encoderProfile.Count != Target.Cameras.Count())
            {
                disabled = true;
                multiple = true;
                return String.Empty;
            }

            StringValueContainer container = new StringValueContainer();
            int offset = EncoderProfileOffset[stream];

            // The mode type must have been reported by every device and be the same everywhere, or
            // the result is multiple.
            multiple = multiple || m_baseOperationModeType.Count != Target.Devices.Count() || !(m_baseOperationModeType.Values.Distinct().Count() == 1);

            foreach (var kvp in m_encoderProfile)
            {
                int profile = ConvertArray.ToInt32(kvp.Value, offset);

                // A profile of 0 disables the control.
                if (profile == 0)
                {
                    container.Value = String.Empty;
                    disabled = true;
                }

                bool nuMulti;
                bool nuDisabled;
                // A one-camera target keeps each camera's mode and profile from mixing with the
                // others.
                container.Value = GetResolution(stream, profile, ProfileContainers[OpCode.CMD_MPEG4RES], m_baseOperationMode, m_baseOperationModeType, new IoTarget(kvp.Key), out nuMulti, out nuDisabled, m_profilePerCoder, m_encModeDesc);
                disabled = disabled || nuDisabled;
                multiple = multiple || nuMulti;
            }

            multiple = multiple || container.MultipleValue;

            return container.Value;
        }

        /// <summary>
        /// When the profile value applies, cameras whose capabilities list a single resolution for
        /// the stream override it. All fixed and equal gives that value. Differing ones give
        /// multiple. A partial set is multiple only if it differs from the profile value.
        /// </summary>
        internal static string GetResolution(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, Dictionary<Camera, byte[]> baseOperationMode, Dictionary<IDevice, BaseOperationModeType> baseOperationModeType, IIoTarget target, out bool multiple, out bool disabled, Dictionary<IDevice, bool> profilePerCoder, Dictionary<uint, EncModeDesc> modes = null)
        {
            bool mpeg4;
            uint value = CheckResolution(stream, profile, mpeg4Resolution, baseOperationMode, baseOperationModeType, target, profilePerCoder, out mpeg4, out multiple, out disabled, modes);

            if (mpeg4)
            {
                // If all fixed resolutions are the same, return this resolution - else return multiple
                var fixedResolution = GetFixedResolutions(stream, target);
                if (fixedResolution.Count > 0)
                {
                    if (fixedResolution.Distinct().Count() > 1)
                    {
                        multiple = true;
                    }
                    else if (fixedResolution.Count() == target.Cameras.Count())
                    {
                        value = fixedResolution.FirstOrDefault();
                    }
                    else
                    {
                        multiple = (multiple || fixedResolution.FirstOrDefault() != value);
                    }
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Collects, per target camera, the resolution of capability sections that list exactly one
        /// resolution for the stream.
        /// </summary>
        private static List<uint> GetFixedResolutions(int stream, IIoTarget target)
        {
            List<uint> res = new List<uint>();
            foreach (var camera in target.Cameras)
            {
                ConfCapabilityList caps;
                if (camera.Device.Capabilities.TryGetCommon(out caps))
                {
                    SectionVideo video = caps.GetSectionVideo(camera.ID, stream);
                    uint convert;
                    string trash;
                    if (video != null && video.ResolutionsCount() == 1 && DynLayoutTools.TryGetResolution((SectionVideo.ResolutionEnum)video.Resolution, out convert, out trash, true, true))
                    {
                        res.Add(convert);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Copy streams show stream 1's list. The profile number comes from the stream's Profile
        /// control, or -1 when it is missing or multiple.
        /// </summary>
        protected string GetResolutionValueMap(int stream)
        {
            if (IsCopyStream(stream))
            {
                stream = S1;
            }
            int profile = -1;
            if (m_streamControls[stream].Profile != null && !m_streamControls[stream].Profile.MultipleValue)
            {
                int.TryParse(m_streamControls[stream].Profile.ValueString, out profile);
            }
            return GetResolutionValueMap(stream, profile, Target, ProfileContainers[OpCode.CMD_MPEG4RES], m_mpeg4Resolutions, CameraContainers[OpCode.CMD_VIDOINPUTFORMAT], m_baseOperationModeType, m_profilePerCoder, m_baseOperationMode, m_encModeDesc);
        }

        /// <summary>
        /// On the profile path with a resolution list from every camera, lists the resolutions all
        /// cameras share, ordered by the first camera's heights, tallest first. Otherwise it falls
        /// back to input-format or capability-based lists, or, for a fixed mode, a single
        /// "id=label" entry.
        /// </summary>
        internal static string GetResolutionValueMap(int stream, int profile, IIoTarget target, Dictionary<Camera, Dictionary<ushort, uint>> resolutionValue, Dictionary<Camera, Resolution[]> possibleResolutions, Dictionary<Camera, uint> videoInputFormat, Dictionary<IDevice, BaseOperationModeType> baseOperationModeType, Dictionary<IDevice, bool> profilePerCoder, Dictionary<Camera, byte[]> baseOperationMode = null, Dictionary<uint, EncModeDesc> modes = null)
        {
            bool mpeg4;
            bool multiple;
            bool disabled;
            uint value = CheckResolution(stream, profile, resolutionValue, baseOperationMode, baseOperationModeType, target, profilePerCoder, out mpeg4, out multiple, out disabled, modes);

            if (mpeg4)
            {
                if (possibleResolutions.Count == target.Cameras.Count())
                {
                    // If any camera has general entries, encoder-specific ones are skipped; if any
                    // has encoder-specific ones, only those for this stream are kept. With both
                    // kinds, or neither, the map is empty and marked multiple and disabled.
                    int specific = 0;
                    int general = 0;
                    foreach (var r in possibleResolutions.Values)
                    {
                        specific += r.Count(x => x.EncoderSpecific);
                        general += r.Count(x => !x.EncoderSpecific);
                    }

                    bool includeSpecific = general != 0;
                    bool includeGeneral = specific != 0;

                    var value_map = new StringBuilder();
                    bool proposedValueIncluded = false;

                    Resolution[] s = possibleResolutions.Values.FirstOrDefault();

                    var resolutions = new Resolution[0];

                    if (s != null)
                        resolutions = s.OrderByDescending(x => x.Height).ToArray();

                    if (includeSpecific == includeGeneral)
                    {
                        disabled = true;
                        multiple = true;
                    }
                    else
                    {
                        EncModeDesc modeDesc = null;
                        // The crop flag comes from the first camera whose mode for the stream has
                        // a description.
                        if (baseOperationMode != null && modes != null)
                        {
                            // find mode from resolution
                            foreach (var bos in baseOperationMode.Where(x => target.Cameras.Contains(x.Key)))
                            {
                                int offset;
                                byte[] baseOpModeData = bos.Value;
                                if (BaseOperationModeOffset.TryGetValue(stream, out offset) && offset + 4 <= baseOpModeData.Length)
                                {
                                    uint baseOpMode = ConvertArray.ToUInt32(baseOpModeData, offset) & 0xFFFFFF;
                                    if (modes.TryGetValue(baseOpMode, out modeDesc))
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        bool crop = modeDesc != null && modeDesc.Crop;


                        foreach (var res in resolutions)
                        {
                            if (includeSpecific && res.EncoderSpecific)
                            {
                                continue;
                            }

                            if (includeGeneral && (!res.EncoderSpecific || res.Stream != stream))
                            {
                                continue;
                            }

                            var uiName = res.ToString(crop);

                            // An entry is kept when every camera lists its ID, or else when every
                            // camera has an entry with the same uncropped label.
                            if (possibleResolutions.All(otherResolutions => otherResolutions.Value.Any(r => r.ID == res.ID)))
                            {
                                if (value_map.Length > 0)
                                {
                                    value_map.Append("|");
                                }
                                value_map.Append(uiName);
                                proposedValueIncluded |= (res.ID == value);
                            }
                            else if (possibleResolutions.All(otherResolutions => otherResolutions.Value.Any(r => r.ToString() == uiName)))
                            {
                                if (value_map.Length > 0)
                                {
                                    value_map.Append("|");
                                }
                                value_map.Append(uiName);
                                proposedValueIncluded |= (res.ID == value);
                            }
                        }


                        // When the current value is missing from the list, each camera contributes
                        // its first eligible entry. Only when no camera has one is a bare
                        // "value=value" entry added.
                        if (profile != -1 && !proposedValueIncluded && !multiple)
                        {
                            // some encoder profiles seems to support less resolution options then others
                            // => add at least all general resolutions, if there are no other shared general resolutions
                            foreach (var r in possibleResolutions)
                            {
                                foreach (var x in r.Value)
                                {
                                    if (includeSpecific && x.EncoderSpecific)
                                    {
                                        continue;
                                    }

                                    if (includeGeneral && (!x.EncoderSpecific || x.Stream != stream))
                                    {
                                        continue;
                                    }

                                    if (value_map.Length > 0)
                                    {
                                        value_map.Append("|");
                                    }

                                    value_map.Append(x);
                                    proposedValueIncluded = true;
                                    break;
                                }
                            }

                            if (!proposedValueIncluded)
                            {
                                if (value_map.Length > 0)
                                {
                                    value_map.Append("|");
                                }
                                value_map.AppendFormat("{0}={0}", value);
                            }
                        }
                    }

                    return value_map.ToString();
                }

                // Without a resolution list from every camera, but with input formats from all of
                // them, cameras lacking common capabilities get a map chosen by input format: 3
                // versus any other value. The rest get the capability-based list.
                if (videoInputFormat.Count == target.Cameras.Count())
                {
                    StringValueContainer container = new StringValueContainer();
                    foreach (var cam in target.Cameras)
                    {
                        ConfCapabilityList c;
                        if (!cam.Device.Capabilities.TryGetCommon(out c))
                        {
                            var deviceInputFormats = from kvp in videoInputFormat where kvp.Key.Device == cam.Device select kvp;
                            StringValueContainer temp = new StringValueContainer();
                            foreach (var v in from kvp in deviceInputFormats select kvp.Value)
                            {
                                if (v == 3)
                                {
                                    temp.Value = tr("7=VGA|6=QVGA");
                                }
                                else
                                {
                                    temp.Value = tr("1=CIF|3=4CIF/D1");
                                }
                            }
                            container.Value = temp.Value;
                        }
                        else
                        {
                            container.Value = DynLayoutTools.GetVideoResolutions(stream, true, new List<ISubDevice>() { cam });
                        }
                    }
                    return container.Value;
                }
                // Without input formats from every camera, the list comes from the capabilities of
                // all target cameras.
                return DynLayoutTools.GetVideoResolutions(stream, true, target.Cameras);
            }

            // A fixed mode is shown as its text from HDModes, else from its description, else the
            // raw ID; 6 becomes "6=1920 x 1080".
            if (!mpeg4 && !disabled)
            {
                string o = value.ToString();
                if (EncoderStreamsControlManager.HDModes.ContainsKey(value))
                {
                    o = EncoderStreamsControlManager.HDModes[value];
                }
                else if (modes != null)
                {
                    EncModeDesc m;
                    if (modes.TryGetValue(value, out m))
                    {
                        o = String.Format("{0} x {1}", m.Width, m.Height);
                    }
                }
                return String.Format("{0}={1}", value, o);
            }

            return String.Empty;
        }

        /// <summary>
        /// Counts the frame-rate sources: one per physical camera, and one per virtual line whose
        /// device has not been seen earlier in the loop. When base rates arrived for exactly that
        /// many, a single shared rate becomes the selected value, and the highest rate divided by
        /// 1000 sets the cap. Rates 30000 and 25000 give no preset and a cap of 30; otherwise the
        /// cap stays 60.
        /// </summary>
        protected string GetFrameRateValueMap(int stream)
        {
            uint frameRate = 0;
            int maxFPS = 60;
            int dev_count = 0;
            HashSet<IDevice> imagers = new HashSet<IDevice>();
            foreach (ISubDevice c in Target.Cameras)
            {
                if (c.VirtualLine)
                {
                    // virtual line controlled
                    if (!imagers.Contains(c.Device))
                    {
                        ++dev_count;
                    }
                }
                else
                {
                    ++dev_count;
                }

                imagers.Add(c.Device);
            }

            if (CameraContainers[EncoderStreamsControlManager.BaseFrameRate].Count == dev_count)
            {
                var fr = CameraContainers[EncoderStreamsControlManager.BaseFrameRate].Values.Distinct();
                // With no sources at all the map is empty.
                if (fr.Count() == 0)
                {
                    return String.Empty;
                }
                if (fr.Count() == 1)
                {
                    frameRate = fr.First();
                }

                maxFPS = (int)fr.Max() / 1000;
            }

            // A frame rate that does not fit an Int32 ends here with an empty map.
            try
            {
                int t = Convert.ToInt32(frameRate);
                return DynLayoutTools.GetFpsMap(Target.Devices, t, -1, -1, maxFPS);
            }
            catch
            {
                //Converting the framerate should never go wrong
            }



            return String.Empty;
        }
    }
}
