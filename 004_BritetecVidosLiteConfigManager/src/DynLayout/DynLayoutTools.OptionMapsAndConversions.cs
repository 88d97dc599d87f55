/*
 * Filters a device configuration tree down to the pages, groups and nodes that the selected
 * devices permit, and builds the pipe-separated "key=text" option strings that configuration
 * controls display for video resolutions, frame rates, image formats and white balance modes. Most
 * builders read device type, firmware, platform or capability data and add or drop entries by
 * fixed rules. GetCleanHeadText turns such "index=text" strings back into an array addressed by
 * index. The remaining helpers turn setting strings into numbers, characters and flags, returning
 * zero, false or a caller default instead of throwing on bad text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public partial class DynLayoutTools
    {
        /// <summary>
        /// Builds a filtered copy of the tree and leaves the source untouched. Each page, group and
        /// nested node is copied without children and kept only if Permitted accepts it for the
        /// given devices. Pages are checked at page level and everything below at the other level.
        /// A rejected node drops its whole subtree because its children are never visited. A null
        /// tree returns null.
        /// </summary>
        public static ConfigXmlCollections.ConfigXml GetPermittedItems(ConfigXmlCollections.ConfigXml configXml, ArrayList devices, Controls.IResourceView iResourceView)
        {
            if (configXml == null)
            {
                return null;
            }

            // The copy starts with no pages; only permitted pages are added to it below.
            ConfigXmlCollections.ConfigXml configXml2 = new ConfigXmlCollections.ConfigXml(configXml, cloneChilds: false);
            foreach (ConfigXmlCollections.ConfigXmlPage configXmlPage in configXml.ConfigXmlPages)
            {
                if (!Permitted(configXmlPage.Attributes, devices, iResourceView, PermmitedLevels.Page))
                {
                    continue;
                }

                ConfigXmlCollections.ConfigXmlPage page = new ConfigXmlCollections.ConfigXmlPage(configXml, configXmlPage, cloneChilds: false);
                configXml2.ConfigXmlPages.Add(page);
                foreach (ConfigXmlCollections.ConfigXmlGroup configXmlGroup in configXmlPage.ConfigXmlGroups)
                {
                    if (!Permitted(configXmlGroup.Attributes, devices, iResourceView, PermmitedLevels.Other))
                    {
                        continue;
                    }

                    ConfigXmlCollections.ConfigXmlGroup cxGroup = new ConfigXmlCollections.ConfigXmlGroup(configXmlGroup, cloneChilds: false);
                    page.ConfigXmlGroups.Add(cxGroup);
                    cxGroup.Page = page;
                    // The delegate is declared as null first so that the lambda can call itself
                    // recursively through checkChilds.
                    Func<ConfigXmlCollections.ConfigXmlNode, ConfigXmlCollections.ConfigXmlNode, bool> checkChilds = null;
                    // Walks configNode's children and attaches permitted copies under parentNode,
                    // the matching node in the new tree, then descends into each one. The true it
                    // returns is not used by the caller.
                    checkChilds = (ConfigXmlCollections.ConfigXmlNode configNode, ConfigXmlCollections.ConfigXmlNode parentNode) =>
                    {
                        foreach (ConfigXmlCollections.ConfigXmlNode configXmlChildNode in configNode.ConfigXmlChildNodes)
                        {
                            if (Permitted(configXmlChildNode.Attributes, devices, iResourceView, PermmitedLevels.Other))
                            {
                                ConfigXmlCollections.ConfigXmlNode configXmlNode2 = null;
                                if (configXmlChildNode is ConfigXmlCollections.ConfigXmlElement)
                                {
                                    configXmlNode2 = ConfigXmlCollections.ConfigXmlNode.Construct(configXmlChildNode as ConfigXmlCollections.ConfigXmlElement, cloneChilds: false);
                                }

                                if (configXmlChildNode is ConfigXmlCollections.ConfigXmlGroup)
                                {
                                    configXmlNode2 = ConfigXmlCollections.ConfigXmlNode.Construct(configXmlChildNode as ConfigXmlCollections.ConfigXmlGroup, cloneChilds: false);
                                }

                                if (configXmlChildNode != null)
                                {
                                    configXmlNode2.Parent = parentNode;
                                    // Nested groups are pointed at the new page, so groups in the
                                    // copy never reference pages of the source tree.
                                    if (configXmlNode2 is ConfigXmlCollections.ConfigXmlGroup)
                                    {
                                        (configXmlNode2 as ConfigXmlCollections.ConfigXmlGroup).Page = page;
                                    }

                                    parentNode.ConfigXmlChildNodes.Add(configXmlNode2);
                                    checkChilds(configXmlChildNode, configXmlNode2);
                                }
                            }
                        }

                        return true;
                    };
                    checkChilds(configXmlGroup, cxGroup);
                }
            }

            return configXml2;
        }

        /// <summary>
        /// Single-device form: wraps the device in a one-element list and applies the same
        /// filtering.
        /// </summary>
        public static ConfigXmlCollections.ConfigXml GetPermittedItems(ConfigXmlCollections.ConfigXml configXml, Resources.Devices.IDevice device, Controls.IResourceView iResourceView)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(device);
            return GetPermittedItems(configXml, arrayList, iResourceView);
        }

        /// <summary>
        /// Returns 0 when the control, its parent or its resource view is missing, or when no
        /// device is selected outside the system devices view. Otherwise it returns the device's
        /// ManagedRecordingInstance from the matching system config, or 1 when no config or config
        /// device is found. Callers can therefore tell missing context (0) from the fallback (1).
        /// </summary>
        public static int GetManagedRecordingInstance(DynControlInstanceInfo dci, Resources.Devices.IDevice selDevice)
        {
            if (dci == null)
            {
                return 0;
            }

            if (dci.IDynParentControl == null)
            {
                return 0;
            }

            if (dci.IDynParentControl.IResourceView == null)
            {
                return 0;
            }

            SystemConfig.ISystemConfig systemConfig = null;
            // The system devices view carries its own current config; other views look the config
            // up by the selected device's URL ID.
            if (dci.IDynParentControl.IResourceView.Resource == Resources.CM_Resource.SystemDevices)
            {
                systemConfig = dci.IDynParentControl.IResourceView.CurrentISystemConfig;
            }
            else
            {
                if (selDevice == null)
                {
                    return 0;
                }

                systemConfig = SystemConfig.SystemConfigCollection.GetSystemConfigBySCDeviceUrlID(selDevice.URL.ID);
            }

            if (systemConfig != null && systemConfig.Device != null)
            {
                return systemConfig.Device.ManagedRecordingInstance;
            }

            return 1;
        }

        /// <summary>
        /// Looks up the resolution name for a width and height pair in m_resolutions; the returned
        /// bool reports whether the pair was found.
        /// </summary>
        public static bool GetVideoResolution(uint w, uint h, out string res)
        {
            res = string.Empty;
            return m_resolutions.TryGetValue(new ResKey(w, h), out res);
        }

        /// <summary>
        /// Builds an "index=text" list of the resolutions that every camera supports for the given
        /// stream, such as "0=QCIF|1=CIF|3=4CIF/D1". The indices come from TryGetResolution. When
        /// wd is set, three wide formats are also tested. If cameras is empty, every candidate
        /// passes the support check.
        /// </summary>
        public static string GetVideoResolutions(int stream, bool wd, IEnumerable<Resources.Devices.ISubDevice> cameras)
        {
            List<RcppTools.SectionVideo.ResolutionEnum> list = new List<RcppTools.SectionVideo.ResolutionEnum>
            {
                RcppTools.SectionVideo.ResolutionEnum.QCIF,
                RcppTools.SectionVideo.ResolutionEnum.CIF,
                RcppTools.SectionVideo.ResolutionEnum._2CIF,
                RcppTools.SectionVideo.ResolutionEnum._4CIF,
                RcppTools.SectionVideo.ResolutionEnum.QVGA,
                RcppTools.SectionVideo.ResolutionEnum.VGA
            };
            if (wd)
            {
                list.Add(RcppTools.SectionVideo.ResolutionEnum.WD144);
                list.Add(RcppTools.SectionVideo.ResolutionEnum.WD288);
                list.Add(RcppTools.SectionVideo.ResolutionEnum.WD432);
            }

            StringBuilder stringBuilder = new StringBuilder();
            // flag stays true only if every non-null device reports IsHD, which is also the case
            // for an empty list. flag2 becomes true if any device has one of the listed types.
            // Either one makes TryGetResolution name CIF and 4CIF as "240p" and "480p".
            bool flag = true;
            bool flag2 = false;
            IEnumerable<Resources.Devices.IDevice> source = from d in cameras.Select((Resources.Devices.ISubDevice c) => c.Device)
                                                            where d != null
                                                            select d;
            foreach (Resources.Devices.Device item in source)
            {
                switch (item.Type)
                {
                    case DeviceType.VJ_8591:
                    case DeviceType.UVJ_8593:
                    case DeviceType.VJ_8594:
						case DeviceType.UDLSK8523:
						case DeviceType.UDLSK8525:
							flag2 = true;
                        break;
                }
            }

            foreach (Resources.Devices.IDevice item2 in source)
            {
                if (flag && !item2.Capabilities.IsHD)
                {
                    flag = false;
                }
            }

            foreach (RcppTools.SectionVideo.ResolutionEnum item3 in list)
            {
                // A resolution is kept only if all cameras accept it. A camera without common
                // capabilities or with no video sections rejects every resolution, and a null
                // stream section also rejects.
                bool flag3 = true;
                foreach (Resources.Devices.ISubDevice camera in cameras)
                {
                    if (!flag3)
                    {
                        break;
                    }

                    RcppTools.ConfCapabilityList capabilities;
                    RcppTools.SectionVideo sectionVideo;
                    if (!camera.Device.Capabilities.TryGetCommon(out capabilities) || capabilities.sectionVideo.Count == 0)
                    {
                        flag3 = false;
                        continue;
                    }

                    sectionVideo = capabilities.GetSectionVideo(camera.ID, stream);
                    flag3 = sectionVideo != null && sectionVideo.IsResolution(item3);
                }

                if (flag3 && TryGetResolution(item3, out var index, out var text, flag, flag2))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("|");
                    }

                    stringBuilder.AppendFormat("{0}={1}", index, text);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Maps a resolution to its option index and label and returns false for any other value.
        /// The indices are not continuous: QVGA and VGA use 6 and 7 so that they match the fixed
        /// strings in GetVideoResolutionsFromVideoFormat. For example, CIF with isHD set gives
        /// index 1 and the text "240p".
        /// </summary>
        public static bool TryGetResolution(RcppTools.SectionVideo.ResolutionEnum res, out uint index, out string text, bool isHD, bool mapCifToXp)
        {
            index = 0u;
            text = null;
            switch (res)
            {
                case RcppTools.SectionVideo.ResolutionEnum.QCIF:
                    index = 0u;
                    text = "QCIF";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.CIF:
                    index = 1u;
                    text = ((isHD || mapCifToXp) ? "240p" : "CIF");
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum._2CIF:
                    index = 2u;
                    text = "2CIF";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum._4CIF:
                    index = 3u;
                    text = ((isHD || mapCifToXp) ? "480p" : "4CIF/D1");
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.QVGA:
                    index = 6u;
                    text = "QVGA";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.VGA:
                    index = 7u;
                    text = "VGA";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.WD144:
                    index = 8u;
                    text = "256x144";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.WD288:
                    index = 9u;
                    text = "512x288";
                    return true;
                case RcppTools.SectionVideo.ResolutionEnum.WD432:
                    index = 10u;
                    text = "768x432";
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the fixed resolution choices for a video format byte. The branches are tested in
        /// order and the first match wins, so the m_43types branch only sees formats that no
        /// earlier branch took. In the final branch, entries add up: for example, format 11 gives
        /// the four wide and 720p entries, then "14=1080p". A format that matches none of the
        /// conditions in the final branch gives an empty string.
        /// </summary>
        public static string GetVideoResolutionsFromVideoFormat(ArrayList devices, byte format)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (format == 3 || format == 16)
            {
                stringBuilder.Append("6=QVGA|7=VGA");
            }
            else if (format == 1 || format == 2 || format == 0)
            {
                // With firmware at or above 1424 on the devices, only CIF and 4CIF are offered;
                // otherwise all four CIF sizes are.
                if (RcppTools.RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1424u))
                {
                    stringBuilder.Append("1=CIF|3=4CIF/D1");
                }
                else
                {
                    stringBuilder.Append("0=QCIF|1=CIF|2=2CIF|3=4CIF/D1");
                }
            }
            else if (format == 13)
            {
                stringBuilder.Append("7=VGA|15=5MP");
            }
            else if (format == 14 || format == 15)
            {
                stringBuilder.Append("7=VGA|12=720p|14=1080p");
            }
            else if (format == 17 || format == 18)
            {
                stringBuilder.Append("7=VGA|11=1280x1024");
            }
            else if (m_43types.Contains(format))
            {
                stringBuilder.Append("7=VGA");
                if (format == 13)
                {
                    stringBuilder.Append("|15=5MP");
                }
                else if (format == 19 || format == 20 || format == 26 || format == 27)
                {
                    stringBuilder.Append('|');
                    stringBuilder.Append(tr("-1=Max."));
                }
            }
            else
            {
                if (format == 4 || format == 5 || format >= 7)
                {
                    stringBuilder.Append("8=256x144|9=512x288|10=768x432|12=720p");
                }

                if (format == 5 || format >= 11)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("|");
                    }

                    stringBuilder.Append("14=1080p");
                }

                if (format == 21 || format == 22 || format == 23 || format == 24 || format == 25 || format > 29)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("|");
                    }

                    stringBuilder.Append(tr("-1=Max."));
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Starts from the full set of format names and removes entries by format byte and device
        /// type. The survivors are joined as "key=text", and the Max entry gets a trailing period.
        /// For example, format 12 drops 5MP (below 13) and Max (below 19) but keeps 720P and 1080P,
        /// giving Small, Medium, Large, 720P and 1080P unless a listed device type also removes
        /// Small. Small, Medium, Large and Max are translated through tr; the other texts are
        /// fixed.
        /// </summary>
        public static string GetValueMapFormatFromVideoFormat(ArrayList devices, byte format)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("Small", tr("Small"));
            dictionary.Add("Medium", tr("Medium"));
            dictionary.Add("Large", tr("Large"));
            dictionary.Add("720P", "720P");
            dictionary.Add("1080P", "1080P");
            dictionary.Add("5MP", "5MP");
            dictionary.Add("Max", tr("Max"));
            if (format == 13)
            {
                dictionary.Remove("Small");
                dictionary.Remove("Medium");
                dictionary.Remove("720P");
                dictionary.Remove("1080P");
            }
            else if (format < 13)
            {
                dictionary.Remove("5MP");
            }

            // Format 5 is the only value below 11 that keeps 1080P.
            if (format < 11 && format != 5)
            {
                dictionary.Remove("1080P");
            }

            if (format < 4 || format == 6)
            {
                dictionary.Remove("720P");
            }

            DeviceType[] deviceTypes = new DeviceType[4]
            {
                DeviceType.VG4_5228,
                DeviceType.VG4_7230,
                DeviceType.VG4_7230EU,
                DeviceType.VJR_16_PLUS
            };
            if (RcppTools.RcppUtil.ContainsDevice(devices, deviceTypes))
            {
                dictionary.Remove("Small");
            }

            // Max survives only for formats 19 to 27, 30 and above, except 36 and 40.
            if (format < 19 || (format > 27 && format < 30) || format == 36 || format == 40)
            {
                dictionary.Remove("Max");
            }

            if (format == 16 || format == 40)
            {
                dictionary.Remove("720P");
                dictionary.Remove("1080P");
                dictionary.Remove("5MP");
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> item in dictionary)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append("|");
                }

                stringBuilder.Append(item.Key + "=" + item.Value);
                if (item.Key == "Max")
                {
                    stringBuilder.Append(".");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Works out the base frame rate in whole frames per second. Input format 1 gives 25 and 2
        /// gives 30 at once. Input format 3 uses the sampling mode divided by 1000, so 25000 gives
        /// 25. If that leaves 0, baseFrameRate, which is in thousandths, is rounded: (29970 + 500)
        /// / 1000 = 30. Any device listed in m_fps30Devs then forces 30, overriding that value, and
        /// defaultRate is used only when the result is still 0.
        /// </summary>
        public static int GetBaseRate(IEnumerable<Resources.Devices.IDevice> devices, int baseFrameRate = 0, int optionalInputFormat = -1, int optionalSamplingMode = -1, int defaultRate = 60)
        {
            int num = 0;
            if (optionalInputFormat > 0)
            {
                switch (optionalInputFormat)
                {
                    case 1:
                        return 25;
                    case 2:
                        return 30;
                    case 3:
                        if (optionalSamplingMode > 0)
	                    {
                            num = optionalSamplingMode / 1000;
	                    }
                        // A sampling mode below 1000 divides to 0 and falls through to the later
                        // rules, the same as an unlisted input format.
                        break;
                }
            }

            if (num == 0)
            {
                if (baseFrameRate > 0)
                {
                    num = (baseFrameRate + 500) / 1000;
                }

                if (devices.Where((Resources.Devices.IDevice d) => m_fps30Devs.Contains(d.Type)).Count() > 0)
                {
                    num = 30;
                }

                if (num == 0)
                {
                    num = defaultRate;
                }
            }

            return num;
        }

        /// <summary>
        /// Picks the "divisor=rate" table for the base rate, where each rate is the base rate
        /// divided by the key; for example, at base 30 the key 4 means 7.5. Unlisted base rates,
        /// including 60, use the default 60-based table. The entries are then reversed so that the
        /// slowest rate comes first: base 30 yields "30=1|15=2|...|1=30".
        /// </summary>
        public static string GetFpsMap(IEnumerable<Resources.Devices.IDevice> devices, int baseFrameRate = 0, int optionalInputFormat = -1, int optionalSamplingMode = -1, int defaultRate = 60)
        {
            int baseRate = GetBaseRate(devices, baseFrameRate, optionalInputFormat, optionalSamplingMode, defaultRate);
            string text = "1=60|2=30|3=20|4=15|5=12|6=10|8=7.5|10=6|12=5|15=4|20=3|30=2|60=1";
            switch (baseRate)
            {
                case 9:
                    text = "1=9|2=4.5|3=3|4=2.25|6=1.5|9=1";
                    break;
                case 12:
                    text = "1=12|2=6|3=4|4=3|6=2|8=1.5|12=1|24=0.5";
                    break;
                case 13:
                    text = "1=12.50|2=6.25|3=4.17|4=3.13|5=2.50|6=2.08|8=1.56|10=1.25|12=1.04|15=0.83|20=0.63|30=0.42|60=0.21";
                    break;
                case 15:
                    text = "1=15.00|2=7.50|3=5.00|4=3.75|5=3.00|6=2.50|8=1.88|10=1.50|12=1.25|15=1.00|20=0.75|30=0.50";
                    break;
                case 20:
                    text = "1=20.00|2=10.00|3=6.67|4=5.00|5=4.00|6=3.33|8=2.50|12=1.67|25=0.80";
                    break;
                case 24:
                    text = "1=24|2=12|3=8|5=5|6=4|7=3|12=2|24=1";
                    break;
                case 25:
                    text = "1=25|2=12.5|3=8.33|4=6.25|5=5|6=4.17|8=3.13|12=2.08|25=1";
                    break;
                case 30:
                    text = "1=30|2=15|3=10|4=7.5|5=6|6=5|8=3.75|10=3|15=2|30=1";
                    break;
                case 50:
                    text = "1=50|2=25|3=16|4=12.5|5=10|7=7|10=5|12=4|14=3.6|15=3.3|17=3|25=2|50=1";
                    break;
            }

            return string.Join("|", Enumerable.Reverse(text.Split('|')));
        }

        /// <summary>
        /// Chooses the white balance options. A positive WhiteBalanceMode capability selects one of
        /// five fixed lists, and any other positive value gives an empty string. Zero, or data that
        /// converts to zero, instead builds the list from image pipe features. With every feature
        /// present that list is "9=Basic auto|0=Standard auto|2=Sodium lamp auto|10=Dominant color
        /// auto|5=Manual" before translation.
        /// </summary>
        public static string GetWhiteBalanceModesMap(ArrayList DeviceArrayList, Controls.IResourceView iResourceView)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string data = null;
            string text = tr("0=ATW");
            string text2 = tr("1=Indoor");
            string text3 = tr("2=Outdoor");
            string text4 = tr("3=AWB hold");
            string text5 = tr("4=Extended ATW");
            string text6 = tr("5=Manual");
            string text7 = tr("6=Outdoor auto");
            string text8 = tr("7=Sodium lamp auto");
            string text9 = tr("8=Sodium lamp");
            string text10 = tr("9=Basic auto");
            string text11 = tr("10=Dominant color auto");
            tr("12=Manual color temperature");
            GPV_ConfDeviceCapabilities(DeviceArrayList, null, "DevCap.BiComDeviceCapabilities.WhiteBalanceMode", ref data);
            // data stays null if the capability lookup fills nothing, and that case is handled the
            // same as a zero value.
            int num = GuardedConvert.ToInt32(data);
            if (num > 0)
            {
                switch (num)
                {
                    case 1:
                        return $"{text}|{text2}|{text3}|{text4}|{text5}|{text6}|{text7}";
                    case 2:
                        return $"{text}|{text2}|{text3}|{text4}|{text5}|{text6}";
                    case 3:
                        return $"{text}|{text4}|{text5}|{text6}|{text8}|{text9}";
                    case 4:
                        return $"{text}|{text4}|{text5}|{text6}|{text8}";
                    case 5:
                        return $"{text}|{text4}|{text5}|{text6}|{text8}|{text9}";
                    default:
                        return "";
                }
            }

            if (GetImagePipeFeature(DeviceArrayList, iResourceView, "BasicATWMode"))
            {
                stringBuilder.Append(text10);
            }

            // The separator goes in only when Basic auto was added, so the list never starts with
            // "|".
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Append('|');
            }

            stringBuilder.Append(tr("0=Standard auto"));
            if (GetImagePipeFeature(DeviceArrayList, iResourceView, "SonSoxATWMode"))
            {
                stringBuilder.Append('|');
                stringBuilder.Append(tr("2=Sodium lamp auto"));
            }

            if (GetImagePipeFeature(DeviceArrayList, iResourceView, "IntelligentATWMode"))
            {
                stringBuilder.Append('|');
                stringBuilder.Append(text11);
            }

            stringBuilder.Append('|');
            stringBuilder.Append(text6);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Turns an "index=text|index=text" string into an array where each text sits at its index,
        /// and fills gaps with empty strings: "0=A|2=B" gives ["A", "", "B"]. Null or empty input
        /// gives a single empty string. Parts with more than one "=" are dropped. Parts without "="
        /// are appended as they are, without moving the next expected index. An index that is not
        /// above the previous one adds no padding, and its text is simply appended.
        /// </summary>
        public static string[] GetCleanHeadText(string headtext)
        {
            if (string.IsNullOrEmpty(headtext))
            {
                return new string[1] { "" };
            }

            List<string> list = new List<string>();
            string[] array = headtext.Split("|".ToCharArray());
            int num = 0;
            string[] array2 = array;
            foreach (string text in array2)
            {
                string[] array3 = text.Split("=".ToCharArray());
                if (array3.Length != 2)
                {
                    if (array3.Length == 1)
                    {
                        list.Add(array3[0]);
                    }

                    continue;
                }

                int num2 = GuardedConvert.ToInt32(array3[0]);
                for (int j = num; j < num2; j++)
                {
                    list.Add("");
                }

                // num tracks the next expected index, one past the last indexed entry, so padding
                // fills only the gap since that entry.
                num = num2;
                num++;
                list.Add(array3[1]);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Collects one resolution code per device into a value container. The code is byte 14 of
        /// the DSImageResolution reply when that reply is at least 20 bytes long; otherwise it
        /// comes from the platform, and for CPP7_3 also from the firmware version. If the container
        /// reports multiple values, the result is Multiple; otherwise the single code is cast to
        /// the enum.
        /// </summary>
        public static DSImageResolutionEn GetDSImageResolution(ArrayList devices)
        {
            ValueContainer.Int32ValueContainer int32ValueContainer = new ValueContainer.Int32ValueContainer();
            foreach (Resources.Devices.IDevice device in devices)
            {
                bool flag = false;
                RcppTools.RcpPlusValue deviceValue = device.GetDeviceValue(OpCode.DSImageResolution);
                if (deviceValue != null)
                {
                    byte[] byteArray = deviceValue.GetByteArray(0);
                    if (byteArray != null && byteArray.Length >= 20)
                    {
                        int32ValueContainer.Value = byteArray[14];
                        flag = true;
                    }
                }

                if (!flag)
                {
                    switch (device.TypeInfo.Platform)
                    {
                        case Resources.Devices.DTPlatform.CPP7_3:
                            if (device.SWVersionInt >= 1808)
                            {
                                int32ValueContainer.Value = 2;
                            }
                            else
                            {
                                int32ValueContainer.Value = 1;
                            }

                            break;
                        case Resources.Devices.DTPlatform.MAYA:
                        case Resources.Devices.DTPlatform.Apollo:
                        case Resources.Devices.DTPlatform.MAYA10W:
                        case Resources.Devices.DTPlatform.CPP13:
                            int32ValueContainer.Value = 3;
                            break;
                        default:
                            int32ValueContainer.Value = 1;
                            break;
                    }
                }
            }

            if (!int32ValueContainer.MultipleValue)
            {
                return (DSImageResolutionEn)int32ValueContainer.Value;
            }

            return DSImageResolutionEn.Multiple;
        }

        /// <summary>
        /// Same pattern as GetDSImageResolution, keyed on platform only: CPP13 devices give 2, all
        /// others give 1, and mixed results give Multiple.
        /// </summary>
        public static DSImageColorsEn GetDSImageColors(ArrayList devices)
        {
            ValueContainer.Int32ValueContainer int32ValueContainer = new ValueContainer.Int32ValueContainer();
            foreach (Resources.Devices.IDevice device in devices)
            {
                if (device.TypeInfo.Platform == Resources.Devices.DTPlatform.CPP13)
                {
                    int32ValueContainer.Value = 2;
                }
                else
                {
                    int32ValueContainer.Value = 1;
                }
            }

            if (!int32ValueContainer.MultipleValue)
            {
                return (DSImageColorsEn)int32ValueContainer.Value;
            }

            return DSImageColorsEn.Multiple;
        }

        /// <summary>
        /// Lazily yields the view's target cameras that are Camera instances; the yield runs only
        /// when the sequence is enumerated.
        /// </summary>
        private static IEnumerable<Resources.Devices.Camera> Cameras(Controls.IResourceView resView)
        {
            foreach (Resources.Devices.ISubDevice item in resView.Targets.Cameras.Where((Resources.Devices.ISubDevice c) => c is Resources.Devices.Camera))
            {
                yield return item as Resources.Devices.Camera;
            }
        }

        public static IEnumerable<Resources.Devices.Camera> VCACameras(Controls.IResourceView resView)
        {
            return VCACameras(resView.Targets);
        }

        /// <summary>
        /// Like Cameras, but also skips virtual-line cameras and returns a deferred query over
        /// target.Cameras.
        /// </summary>
        public static IEnumerable<Resources.Devices.Camera> VCACameras(IIoTarget target)
        {
            return target.Cameras.Where((Resources.Devices.ISubDevice camera) => camera is Resources.Devices.Camera && !camera.VirtualLine).Cast<Resources.Devices.Camera>();
        }

        /// <summary>
        /// Parses using the current culture and returns 0 for null, empty or invalid text or an
        /// out-of-range value, so a real 0 cannot be told apart from failure.
        /// </summary>
        public static int ToInt(string val)
        {
            if (int.TryParse(val, out var result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Parses as double and narrows to float, so large values can lose precision. Failure gives
        /// 0.
        /// </summary>
        public static float ToFloat(string val)
        {
            if (double.TryParse(val, out var result))
            {
                return (float)result;
            }

            return 0f;
        }

        /// <summary>
        /// A leading "0x" or "#" sets the second argument passed to Ut.ParseAsciiHex to 2 or 1;
        /// otherwise it is 0. val must not be null, because StartsWith is called before anything
        /// else.
        /// </summary>
        public static int ToIntFromHex(string val)
        {
            if (val.StartsWith("0x"))
            {
                return (int)Ut.ParseAsciiHex(val, 2, 0);
            }

            if (val.StartsWith("#"))
            {
                return (int)Ut.ParseAsciiHex(val, 1, 0);
            }

            return (int)Ut.ParseAsciiHex(val, 0, 0);
        }

        /// <summary>
        /// Text longer than three characters that starts with "cm:" returns defVal without parsing.
        /// Other text goes through Convert.ToInt32, and any exception, whether from format or
        /// overflow, also yields defVal. val must not be null, since Length is read outside the
        /// try.
        /// </summary>
        public static int ToInt(string val, int defVal)
        {
            if (val.Length > 3 && val[0] == 'c' && val[1] == 'm' && val[2] == ':')
            {
                return defVal;
            }

            try
            {
                return Convert.ToInt32(val);
            }
            catch
            {
            }

            return defVal;
        }

        /// <summary>
        /// Uses the same "cm:" rule as ToInt(val, defVal) but always falls back to 0. val must not
        /// be null.
        /// </summary>
        public static decimal ToDecimal(string val)
        {
            if (val.Length > 3 && val[0] == 'c' && val[1] == 'm' && val[2] == ':')
            {
                return 0m;
            }

            try
            {
                return Convert.ToDecimal(val);
            }
            catch
            {
            }

            return 0m;
        }

        /// <summary>
        /// Convert.ToChar accepts only a one-character string; null, empty or longer text yields
        /// defVal.
        /// </summary>
        public static char ToChar(string val, char defVal)
        {
            try
            {
                return Convert.ToChar(val);
            }
            catch
            {
            }

            return defVal;
        }

        /// <summary>
        /// Matches "0", "1" and the two common spellings of true and false directly. Anything else
        /// goes to Convert.ToBoolean, which ignores case and surrounding whitespace. Unparseable
        /// text gives false.
        /// </summary>
        public static bool GetBoolFromString(string val)
        {
            bool result = false;
            switch (val)
            {
                case "0":
                case "false":
                case "False":
                    return false;
                case "1":
                case "true":
                case "True":
                    return true;
                default:
                    try
                    {
                        result = Convert.ToBoolean(val);
                    }
                    catch
                    {
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert.ToBoolean returns false for null and throws on other invalid text, which is
        /// caught here and also gives false.
        /// </summary>
        public static bool ToBool(string val)
        {
            try
            {
                return Convert.ToBoolean(val);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Same as ToBool(val), but unparseable text gives defVal; null still gives false because
        /// Convert.ToBoolean returns false for it without throwing.
        /// </summary>
        public static bool ToBool(string val, bool defVal)
        {
            try
            {
                return Convert.ToBoolean(val);
            }
            catch
            {
            }

            return defVal;
        }
    }
}
