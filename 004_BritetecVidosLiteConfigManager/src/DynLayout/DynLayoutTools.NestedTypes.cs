/*
 * Evaluates layout conditions against the selected devices and holds the lookup tables those
 * layouts use. FastExpressionProvider is created per evaluation with a device list, a resource
 * view and an optional parent control. Constants are resolved in a fixed order: "cm:" references
 * to sibling control values first, then the registered placeholder delegates, then a reflection
 * lookup. Functions are dispatched by exact name to device predicates. Booleans are reduced to "1"
 * or "0" so the expression evaluator compares numbers. TLP parses table positions, and ResKey
 * gives width and height pairs value equality for dictionary lookups.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        public enum DSImageResolutionEn
        {
            Multiple,
            _128x128,
            _300x300,
            _1024x1024
        }

        public enum DSImageColorsEn
        {
            Multiple,
            _256,
            _16M
        }

        public enum PermmitedLevels
        {
            Page,
            Other
        }

        /// <summary>
        /// Keyed by ResKey, which compares by W and H, so a newly built ResKey with the same pair
        /// finds its label.
        /// </summary>
        private static readonly Dictionary<ResKey, string> m_resolutions = new Dictionary<ResKey, string>
        {
            {new ResKey(176, 120), "176 x 120"},           //   QCIF (MC Definition)
            {new ResKey(352, 240), "352 x 240"},           //   CIF  (MC Definition)
            {new ResKey(704, 240), "704 x 240"},           //   2CIF (MC Definition)
            {new ResKey(704, 480), "704 x 480"},           //   4CIF (MC Definition)
            {new ResKey(720, 480), "720 x 480"},
            {new ResKey(1280, 720), "1280 x 720"},         //720p (16:9 MC Definition)
            {new ResKey(1920, 1080), "1920 x 1080"},       //1080p (16:9 MC Definition)
            {new ResKey(1280, 1024), "1280 x 1024"},       //SXGA
            {new ResKey(1600, 1200), "1600 x 1200"},       //UXGA
            {new ResKey(2048, 1536), "2048 x 1536"},       //QXGA
            {new ResKey(2592, 1944), "2592 x 1944"},

            {new ResKey(320, 240), "320 x 240"},           // QVGA
            {new ResKey(360, 240), "360 x 240"},           // RES360x240
            {new ResKey(384, 240), "384 x 240"},
            {new ResKey(640, 480), "640 x 480"},           // VGA

            {new ResKey(256, 144), "256 x 144"},           // RES256x144
            {new ResKey(512, 288), "512 x 288"},           // RES512x288
            {new ResKey(768, 432), "768 x 432"}            // RES768x432
        };

        public static Dictionary<uint, string> ResolutionByKey = new Dictionary<uint, string>
        {
                {0x00, "QCIF"},
                {0x01, "CIF"},
                {0x02, "2CIF"},
                {0x03, "4CIF"},
                {0x04, "(1/2 D1)"},
                {0x05, "(2/3 D1)"},
                {0x06, "QVGA"},
                {0x07, "VGA"},
                {0x08, "256 x 144"},
                {0x09, "512 x 288"},
                {0x0A, "768 x 432"},
                {0x12, "960 x 480"}
        };

        public delegate string GetPlaceholderValueDelegate(ArrayList devices, IResourceView iResourceView, string key);
        public static string MultipleTextTranslatedWithoutBrackets = tr("Multiple");
        public static string MultipleText_tr = tr("<multiple>");
        /// <summary>
        /// Consulted before the reflection lookup, so a name registered here takes precedence over
        /// any property or function of the same name.
        /// </summary>
        private static readonly Dictionary<string, GetPlaceholderValueDelegate> m_getPlaceholderValue = new Dictionary<string, GetPlaceholderValueDelegate>();
        private static readonly Regex m_regexAZaz = new Regex("[A-Za-z]");
        private static readonly Dictionary<string, string> m_screenExpressionDict = new Dictionary<string, string>();
        private static Dictionary<string, bool> m_trueDictionary = null;


        private static readonly HashSet<int> m_43types = new HashSet<int>()
        {
        };

        private static readonly DeviceType[] m_fps30Devs = new[]
        {
            DeviceType.TEND7215,
            DeviceType.TDSP7215,
            DeviceType.TMV7542,
        };

        /// <summary>
        /// Holds its three inputs for the lifetime of one evaluation. Without a parent control,
        /// every "cm:" reference evaluates to "0".
        /// </summary>
        public class FastExpressionProvider : IFastExpressionProvider, RcppTools.IReflectionAware
        {
            private readonly ArrayList m_devices;
            private readonly IResourceView m_resourceView;
            private readonly IDynControl m_parentControl;

            public FastExpressionProvider(ArrayList devices, IResourceView iResourceView, IDynControl parentControl = null)
            {
                this.m_devices = devices;
                this.m_resourceView = iResourceView;
                this.m_parentControl = parentControl;
            }

            /// <summary>
            /// Unresolvable names never throw here; they become "0". Only the "cm:" path maps
            /// "true" to "1". The other paths map only "false" and "False" to "0" and pass
            /// everything else through unchanged.
            /// </summary>
            public string EvaluateConstant(string name)
            {
                GetPlaceholderValueDelegate getValueDelegate;

                if (name.Length > 3 && name[0]=='c' && name[1]=='m' && name[2]==':')                  //cm:: - extended expression, referencing to fields from other controls (Control Module)
                {
                    // With empty entries removed, "cm::speed::Value" splits into
                    // ["cm","speed","Value"], so double and single colons are both accepted.
                    var p=name.Split(new char[] {':'},StringSplitOptions.RemoveEmptyEntries);              //cm::control_cid::property_name
                    if (p.Length == 3 && m_parentControl != null)
                    {
                        // The relative CID is resolved against the parent before lookup, so the
                        // same layout text works wherever the control sits.
                        var absCID = m_parentControl.Info.ToAbsoluteCID(p[1]);
                        var val = GetValueByAbsCID(absCID, p[2]);
                        if (String.IsNullOrEmpty(val) == false)
                        {
                            if (val.ToLower() == "true") return "1";
                            if (val.ToLower() == "false") return "0";
                            return val;
                        }
                    }
                    // Reached for a wrong part count, a missing parent, a missing control, or a
                    // null or empty value.
                    return "0";
                }

                // first search dyn functions
                if (m_getPlaceholderValue.TryGetValue(name, out getValueDelegate))
                {
                    // The key is passed in so that one delegate can serve several names.
                    var resStr = getValueDelegate(this.m_devices,this.m_resourceView,name);
                    if (resStr == "false" || resStr == "False")
                        return "0";
                    return resStr;
                }

                // search backend for property or function
                string val2 = null;
                // Both a successful lookup and a non-null value are required; otherwise evaluation
                // falls through to "0".
                if (GetPlaceholderValueByReflection(this.m_devices, this.m_resourceView, name, ref val2) && val2 != null)
                {
                    if (val2.ToString() == "false" || val2.ToString() == "False")
                        return "0";
                    return val2.ToString();
                }

                // we cannot evaluate the results!
                return "0";
            }

            /// <summary>
            /// A string placed in val wins over the Boolean result. For example, getCaps sets val
            /// and returns false, so the caller receives the capability text rather than "0".
            /// Otherwise true gives "1" and false gives "0".
            /// </summary>
            public string EvaluateFunction(string name, string body)
            {
                string val;
                bool res = EvaluateFunctionPriv(name,body, out val);
                if (val != null) return val;
                if (!res) return "0";
                return "1";
            }

            /// <summary>
            /// Names are compared case-sensitively in this order, and the first match returns. Any
            /// name not listed returns false. Most bodies are comma-separated lists, trimmed by
            /// SplitAndTrim before the RcppUtil checks.
            /// </summary>
            private bool EvaluateFunctionPriv(string name, string body, out string val) 
            {
                val = null;

                if (name == "alldevicetypesmatch")
                    return RcppUtil.AllDeviceTypesMatch(m_devices, body.SplitAndTrim(splitter));

                if (name == "alldevicetypeidsmatch")
                    return RcppUtil.AllDeviceTypeIDsMatch(m_devices, body.SplitAndTrim(splitter));

                if (name == "allbicomdevicetypesmatch")
                    return RcppUtil.AllBicomDeviceTypesMatch(m_devices,body.SplitAndTrim(splitter));

                if (name == "alldevicefamilymatch")
                    return RcppUtil.AllDeviceFamilyMatch(m_devices, body.SplitAndTrim(splitter));

                if (name == "alldevicevariantidsmatch")
                    return RcppUtil.AllDeviceVariantIDsMatch(m_devices,body.SplitAndTrim(splitter));

                if (name == "containsdevicehwid")
                    return RcppUtil.ContainsDeviceHwID(m_devices, body.SplitAndTrim(splitter));

                if (name == "alldevicesubmodeltypeidsmatch")
                    return RcppUtil.AllDeviceSubmodelTypeIDsMatch(m_devices, body.SplitAndTrim(splitter));

                if (name == "containsdevice")
                    return RcppUtil.ContainsDevice(m_devices, body.SplitAndTrim(splitter));

                if (name == "containsdevicetypeid")
                    return RcppUtil.ContainsDeviceTypeID(m_devices, body.SplitAndTrim(splitter));
                
                if (name == "ContainsProductID")
                    return RcppUtil.ContainsProductID(m_devices, body.SplitAndTrimInt(splitter));

                if (name == "IsCapabilityFlagSet")
                    return RcppUtil.IsCapabilityFlagSet(m_devices, body.SplitAndTrim(splitter));

                if (name == "devicemodelregexmatch")
                    return RcppUtil.DeviceModelRegexMatch(this.m_devices, body);

                if (name == "isfirmwareversion")
                    return ReplaceFunctionIsFirmwareVersion(this.m_devices, body);

                if (name == "has_perimeter") {
                    return false;
                }
                if (name == "checkWebApp")
                {
                    return CheckWebApp(body, m_resourceView);
                } else if (name == "getCaps")
                {
                    val = CommonDeviceCapabilities.Get(this.m_devices, body);
                    return false;
                } else if (name == "onvifCaps")
                {
                    // This branch reads the devices from the resource view's targets rather than
                    // the provider's device list. An empty or "false" answer is normalised to "0".
                    val = OnvifServiceCapabilities.Get(body, m_resourceView.Targets.Devices);
                    if (val == "" || val == "false")
                        val = "0";
                    return false;
                } else if (name == "GetImagePipeFeature")
                {
                    return DynLayoutTools.GetImagePipeFeature(this.m_devices, this.m_resourceView, body);
                }

                // Fw version functions
                if (name == "fw_version_be")
                {
                    uint hexVersion = 0;
                    // The body is read as hexadecimal, so "10A" becomes 266. A parse failure is
                    // logged and counts as false rather than throwing.
                    try { hexVersion = Convert.ToUInt32(body, 16); }
                    catch
                    {
                        CmLog.Log(LoggingType.DevConfigEvent, $"{nameof(DynLayoutTools)}.{nameof(EvaluateFunctionPriv)}: Error parsing {name} \"{body}\"");
                        return false;
                    }
                    // True when GetMinimalFirmwareVersion's result is at or above the given
                    // version. fw_version_lo below tests strictly below it, and fw_version tests
                    // exact equality.
                    return RcppUtil.GetMinimalFirmwareVersion(m_devices) >= hexVersion;
                }

                if (name == "fw_version_lo")
                {
                    uint hexVersion = 0;
                    try { hexVersion = Convert.ToUInt32(body, 16); }
                    catch
                    {
                        CmLog.Log(LoggingType.DevConfigEvent, $"{nameof(DynLayoutTools)}.{nameof(EvaluateFunctionPriv)}: Error parsing {name} \"{body}\"");
                        return false;
                    }
                    return RcppUtil.GetMinimalFirmwareVersion(m_devices) < hexVersion;
                }

                if (name == "fw_version")
                {
                    uint hexVersion = 0;
                    try { hexVersion = Convert.ToUInt32(body, 16); }
                    catch
                    {
                        CmLog.Log(LoggingType.DevConfigEvent, $"{nameof(DynLayoutTools)}.{nameof(EvaluateFunctionPriv)}: Error parsing {name} \"{body}\"");
                        return false;
                    }
                    return RcppUtil.GetMinimalFirmwareVersion(m_devices) == hexVersion;
                }
                if (name == "hasH26xStream")
                {
                    int reqStrs;
                    // With body "2" and three streams reported, the result is true. A non-numeric
                    // body gives false.
                    var curStrs = GetStreams(m_devices, m_resourceView, null);
                    return (int.TryParse(body,out reqStrs) && curStrs >= reqStrs);
                }
                if (name == "platform")
                {
                    // Every IDevice must match some entry by platform name or platform subtype.
                    // Entries are compared exactly, including any spaces after commas. Items that
                    // are not IDevice are skipped, so an empty list yields true.
                    var req = body.Split(new[] { ',' });
                    foreach (object item in m_devices)
                    {
                        IDevice dev = item as IDevice;
                        if (dev == null) continue;
                        String cur = dev.TypeInfo.Platform.ToString();
                        bool f = false;
                        foreach (string r in req)
                            if (r == cur ||r == dev.TypeInfo.PlatformSubType)
                            { f = true; break;}
                        if (!f) return false;
                    }
                    return true;
                }

                if (name == "containsplatform")
                {
                    var req = body.Split(new[] { ',' });
                    return RcppUtil.ContainsDevicePlatform(m_devices,req);
                }

                
                if (name == "ValBigger")
                {
                    return DynLayoutTools.ValBigger(this.m_devices,body);
                }

                if (name == "LicenseInstalled")
                {
                    return RcppUtil.LicenseInstalled(this.m_devices, body);
                }
                if (name == "supportBlurringColor")
                {
                    // The delegate's string result is converted to a Boolean.
                    return Convert.ToBoolean(GPV_supportBlurringColor(this.m_devices, this.m_resourceView, null));
                }
                return false;
            }

            /// <summary>
            /// Returns null when no control has that absolute CID or its property value is null,
            /// which the caller turns into "0".
            /// </summary>
            private string GetValueByAbsCID(string absoluteCID, string key)
            {
                string ret = null;
                IDynControl  c = m_parentControl.Info.IDynParentControl.GetControlByCID(absoluteCID);
                if (c != null)
                {
                    object v = c.Get(key);
                    if (v != null)
                    {
                        ret = v.ToString();
                    }
                }
                return ret;
            }

            private static readonly char[] splitter = new[] { ',' };
        }

        /// <summary>
        /// Parses "cid,column,row". For "ctl1,2,r3", Column is 2, Row stays -1, and RowString keeps
        /// "r3". Any count other than three parts leaves CID null.
        /// </summary>
        public struct TLP
        {
            public string CID;
            public int Column, Row;
            public string ColumnString, RowString;

            public TLP(string val)
            {
                CID = null;
                Column = Row = -1;
                ColumnString = string.Empty;
                RowString = string.Empty;
                var p = val.Split(new[] {','});
                if (p.Length == 3)
                {
                    CID = p[0];
                    ColumnString = p[1];
                    RowString = p[2];
                    // A number is parsed only when the field starts with a digit. A value that
                    // fails or overflows, such as "99999999999", leaves -1 while the original text
                    // is still kept.
                    if (p[1].Length > 0 && Char.IsDigit(p[1][0]))
                    {
                        try
                        {
                            Column = Convert.ToInt32(p[1]);
                        }
                        catch
                        {
                            
                        }
                    }
                    if (p[2].Length > 0 && Char.IsDigit(p[2][0]))
                    {
                        try
                        {
                            Row = Convert.ToInt32(p[2]);
                        }
                        catch
                        {
                            
                        }
                    }
                }
                else CID = null;
            }

            /// <summary>
            /// Rebuilds the attribute from the original strings, not the parsed numbers, so
            /// non-numeric positions survive a round trip. Returns empty when parsing failed.
            /// </summary>
            public string ToAttr()
            {
                if (CID == null)
                    return String.Empty;
                return $"{CID},{ColumnString},{RowString}";
            }
        }

        private class ResKey
        {
            public uint W;
            public uint H;

            public ResKey(uint w, uint h)
            {
                W = w;
                H = h;
            }

            public override bool Equals(object obj)
            {
                return ((obj is ResKey) && ((obj as ResKey).W == W) && ((obj as ResKey).H == H));
            }

            /// <summary>
            /// Equal pairs hash equally. Swapped pairs such as 176x120 and 120x176 share a hash but
            /// are still told apart by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return W.GetHashCode() + H.GetHashCode();
            }
        }
        /// <summary>
        /// Its "True" result passes through EvaluateConstant unchanged, because only false values
        /// are rewritten there.
        /// </summary>
        private static readonly GetPlaceholderValueDelegate GPV_True = (devices, res, key) =>
        {
            return "True";
        };
        private static readonly Dictionary<string, DynLayoutTools.GetPlaceholderValueDelegate> delegatesBackup = new Dictionary<string, DynLayoutTools.GetPlaceholderValueDelegate>()
        {
        };
    }
}
