/*
 * Holds the details a device reports during network discovery, filled from a discovery record or
 * from the device's XML description. ParseXmlDeviceDetails loads the XML. When the text looks cut
 * off or fails to load, TryParseBrokenXML rebuilds a minimal "<root><device>…</device></root>"
 * document from the names in NodeName. The parser then takes the first child of the root element
 * and copies each recognized child node into a new instance. Number conversions fall back to
 * earlier or default values, so property defaults such as ports and flags stand whenever a node is
 * missing or unparsable.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class XmlDeviceDetails : INetworkScanDevice, IDisposable
    {
        #region Delegates

        #endregion

        #region Constants

        /// <summary>
        /// Default for RcpPort until an RCPPort node parses.
        /// </summary>
        private const UInt16 RCPP_DEFAULT_PORT = 1756;
        /// <summary>
        /// Defaults for HttpPort and HttpsPort when neither the XML nor the discovery record
        /// supplies a usable value.
        /// </summary>
        private const UInt16 RCPP_DEVICE_HTTP_PORT = 80;
        private const UInt16 RCPP_DEVICE_HTTPS_PORT = 443;
        /// <summary>
        /// Bit 0 of Flags; FlagConfigured is true only while this bit is clear.
        /// </summary>
        private const UInt32 FLAG_GLOBAL_CONFIG = 1;
        /// <summary>
        /// Prepended to the text rebuilt by TryParseBrokenXML.
        /// </summary>
        private const string XML_DOCUMENT_HEAD = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        #endregion

        #region Constructors & Destructor
        
        public XmlDeviceDetails()
        {
            
        }
        
        /// <summary>
        /// Keeps the text without parsing it; all other members keep their defaults.
        /// </summary>
        public XmlDeviceDetails(string rawXmlString)
        {
            this.RawXmlString = rawXmlString;
        }
        
        /// <summary>
        /// Copies the discovery record's fields. A null record leaves every default in place.
        /// </summary>
        public XmlDeviceDetails(AutodetectItem autodetectItem)
        {
            if (autodetectItem == null) 
                return;

            this.RawXmlString = autodetectItem.XML;
            this.PhysAddress = autodetectItem.MAC;
            this.UnitIpAddress = autodetectItem.IP;
            this.UnitIpv6Address = autodetectItem.IPv6;
            this.UnitName = autodetectItem.UnitName;
            this.DeviceTypeGUI = autodetectItem.Name;
            this.HWVersion = autodetectItem.HWVersion;
            this.SWVersion = autodetectItem.SWVersion;
            // If the conversion throws, the default port is kept: 80 here and 443 for HttpsPort
            // below. HTTPPortEnabled and HTTPSPortEnabled are not touched by this constructor.
            try
            {
                this.HttpPort = Convert.ToUInt16(autodetectItem.HttpPort);
            }
            catch
            {
            }
            
            try
            {
                this.HttpsPort = Convert.ToUInt16(autodetectItem.HttpsPort);
            }
            catch
            {
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Parses the XML description delivered from the device within an autodetect response.
        /// Returns null if parsing was not successful
        /// </summary>
        /// <param name="xmlText">raw XML response</param>
        public static XmlDeviceDetails ParseXmlDeviceDetails(string xmlText)
        {
			// Null or empty input gives null.
			if (xmlText == null || xmlText.Length == 0)
				return null;

            // Working copy that may be replaced by rebuilt XML. reChecked records whether that
            // happened and only affects the closing log line.
            var xmlTextOptimized = xmlText;
            bool reChecked = false;

            /*
                Notes:
                - No XML is sent from CPP devices (e.g. legacy VideojetX20/X40/VJD-X1/2000/4000, Di(AN) 4K-96)
                - CPP devices with incomplete <root> tag (no closing root tag)
                  e.g. Dinion IP 5000/6000 HD external / Dinion IP 2000 HD external / Dinion IP 2000/5000 HD internal / Dinion IP 7000 HD / MiC IP 7000
                  WA: original XML need to attached a closing root tag.

                - CPP devices with broken XML where ':' is replaced by '_', therefore cannot be read by .NET XmlDocument type
                  e.g. Dinion IP 3000 HD / Dinion IP 8000 MP / Dinion IP 5000 HD internal/ MiC IP 3000 HD / MiC IP 7000 MegaPixel / MiC IP Starlight 7000 HD / MiC IP 5000 MegaPixel
            */

            // since we didn't have any information regarding payload length
            // check 2 bytes of whitespace encoding before root end tag
            if (xmlTextOptimized.Length >= 1456 + 16 &&
                !xmlTextOptimized.EndsWith("</root>"))
            {
                // Reached only when the text is at least 1472 characters long and does not end
                // exactly with "</root>". This finds the last non-whitespace character. If it is
                // not '>', the text is treated as cut off and rebuilt before loading. Example:
                // "...</root>\r\n" still ends in '>' and is loaded as is, while "...<unitName>Cam"
                // is rebuilt.
                var lastCharIndex = xmlTextOptimized.Length - (xmlTextOptimized.Reverse().TakeWhile(c => char.IsWhiteSpace(c)).Count() + 1);
                
                if (xmlTextOptimized[lastCharIndex] != '>')
                {
                    xmlTextOptimized = TryParseBrokenXML(xmlTextOptimized);
                    reChecked = true;
                }
            }

            XmlDocument myXml = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // device's text.
            myXml.XmlResolver = null;

            try // try parsing what we got
            {
                // Saves and restores the flag around the load, so a successful load leaves it as
                // the length check set it.
                var doReCheck = reChecked;
                myXml.LoadXml(xmlTextOptimized);
                reChecked = doReCheck; // should not change here
            }
            catch (Exception ex)
            {
                // A failed load of either the original or the already rebuilt text lands here. The
                // text is rebuilt again and loaded once more, and null is returned if that also
                // fails.
                reChecked = false;
                if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP))
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: " + ex.Message);
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: Try parse broken XML.");
                }

                // just in case we failed, try to restore broken xml
                xmlTextOptimized = TryParseBrokenXML(xmlTextOptimized);
                // Empty means none of the known node names yielded anything.
                if (xmlTextOptimized.Length == 0)
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: Parsing broken XML failed");
                    // give up
                    return null;
                }

                myXml = new XmlDocument();

                try // then parse the fixed XML again
                {
                    // A fresh document needs its resolver cleared again, since the setting belongs
                    // to the instance.
                    myXml = new XmlDocument();
                    myXml.XmlResolver = null;
                    myXml.LoadXml(xmlTextOptimized);
                }
                catch (Exception e)
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: Parsing broken XML failed: " + e.Message);
                    // shouldnt happen, give up if it still does
                    return null;
                }
                
                if (myXml == null)
                {
                    CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: Restoring broken XML failed.");
                }

                // Marks the result as rebuilt so the closing log line is written.
                reChecked = true;
            }

            if (myXml == null) 
                return null;

            // The device record is the first child of the top-level node named exactly "root",
            // e.g. <device> in <root><device>…</device></root>. A root with no children, or no
            // root at all, ends in null.
            XmlNode root = null;
            for (int i = 0; i < myXml.ChildNodes.Count; ++i)
            {
                if (myXml.ChildNodes[i].Name != @"root")
                    continue;

                if (!myXml.ChildNodes[i].HasChildNodes)
                    break;

                root = myXml.ChildNodes[i].ChildNodes[0];
                break;
            }
            
            if (root == null)
            {
                CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: XML root node not found.");
                return null;
            }

            // RawXmlString keeps the text that was actually loaded, which may be the rebuilt
            // version rather than the input.
            XmlDeviceDetails result = new XmlDeviceDetails();
            result.RawXmlString = xmlTextOptimized;
            result.ClusterGroupSettings = new ClusterGroupSettings();

            // Slot for the next ClusterMemberMAC, so MACs are numbered in document order starting
            // at 0.
            int macCount = 0;
            string tmpString = "";

            if (root.HasChildNodes)
            {
                // Each recognized child sets its member; unknown names are skipped. A repeated
                // name overwrites the earlier value, while ClusterMember and ClusterMemberMAC are
                // passed on once per occurrence. Conversions that throw leave the previous value.
                foreach (XmlNode node in root.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "deviceGUID":
                            result.DeviceGuid = node.InnerText;
                            break;
                        case "unitIPAddress":
                            result.UnitIpAddress = node.InnerText;
                            break;
                        case "unitIPv6Address":
                            // The unspecified address "::" is treated as absent.
                            if (node.InnerText == "::")
                                break;
                            result.UnitIpv6Address = node.InnerText;
                            break;
                        case "sntp":
                            tmpString = node.InnerText;
                            try
                            {
                                // Convert.ToBoolean accepts only "True" or "False" in any letter
                                // case. "1" or "0" is therefore logged as invalid and leaves the
                                // value false.
                                result.SntpTimeServer = Convert.ToBoolean(tmpString);
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: sntp");
                            }
                            break;
                        case "availableGB":
                            tmpString = node.InnerText;
                            try
                            {
                                result.StorageAvailableGB = Convert.ToUInt32(tmpString);
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: availableGB");
                            }
                            break;
                        case "totalGB":
                            tmpString = node.InnerText;
                            try
                            {
                                result.StorageTotalGB = Convert.ToUInt32(tmpString);
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: totalGB");
                            }
                            break;
                        case "usableGB":
                            tmpString = node.InnerText;
                            try
                            {
                                result.StorageUsableGB = Convert.ToUInt32(tmpString);
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: usableGB");
                            }
                            break;
                        case "totalLicenses":
                            tmpString = node.InnerText;
                            try
                            {
                                // IsSetLicenses becomes true as soon as either license count
                                // parses.
                                result.LicensesTotal = Convert.ToUInt32(tmpString);
                                result.IsSetLicenses = true;
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: totalLicenses");
                            }
                            break;
                        case "usedLicenses":
                            tmpString = node.InnerText;
                            try
                            {
                                result.LicensesUsed = Convert.ToUInt32(tmpString);
                                result.IsSetLicenses = true;
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: usedLicenses");
                            }
                            break;
                        case "deviceType":
                            result.DeviceType = node.InnerText;
                            break;
                        case "deviceTypeGUI":
                            result.DeviceTypeGUI = node.InnerText;
                            break;
                        case "submodelType":
                            tmpString = node.InnerText;
                            try
                            {
                                result.VariantID = Convert.ToUInt32(tmpString);
                            }
                            catch (Exception)
                            {
                                Britetec.Util.Logger.Log(nameof(XmlDeviceDetails), "Invalid value: submodelType");
                            }
                            break;
                        case "friendlyName":
                            result.FriendlyName = node.InnerText;
                            break;
                        case "unitName":
                            result.UnitName = node.InnerText;
                            break;
                        case "serialNumber":
                            result.SerialNumber = node.InnerText;
                            // Serial numbers longer than 9 characters are split around the
                            // character at index 8. Example: "ABCD1234-5678" gives HWVersion
                            // "ABCD1234" and SWVersion "5678". Nine characters or fewer give
                            // "00000000" for both.
                            if (result.SerialNumber.Length > 9)
                            {
                                result.HWVersion = result.SerialNumber.Substring(0, 8).ToUpper();
                                result.SWVersion = result.SerialNumber.Substring(9).ToUpper();
                            }
                            else
                            {
                                result.HWVersion = "00000000";
                                result.SWVersion = "00000000";
                            }
                            break;
                        case "ClusterMember":
                            result.ClusterGroupSettings.AddItem(node.InnerText);
                            break;
                        case "unitSubnetMask":
                            result.UnitSubnetMask = node.InnerText;
                            break;
                        case "unitGatewayIp":
                            result.UnitGatewayIp = node.InnerText;
                            break;
                        case "ClusterMemberMAC":
                            // The MAC is stored upper-cased at slot macCount.
                            result.ClusterGroupSettings.SetMacAddress(macCount, node.InnerText.ToUpper());
                            ++macCount;
                            break;
                        case "physAddress":
                            result.PhysAddress = node.InnerText.ToUpper();
                            break;
                        case "ClusterID":
                            try
                            {
                                result.ClusterId = Convert.ToUInt32(node.InnerText);
                            }
                            catch
                            {
                            }
                            break;
                        case "cameraFrontendID":
                            try
                            {
                                var cameraFrontIdUtmp = Convert.ToUInt16(node.InnerText);
                                // A value of 65535 is ignored, leaving CameraFrontendId at 0 or at
                                // an earlier value.
                                if(cameraFrontIdUtmp != UInt16.MaxValue)
                                    result.CameraFrontendId = cameraFrontIdUtmp;
                            }
                            catch
                            {
                            }
                            break;
                        case "managedRecordingInstance":
                            try
                            {
                                result.ManagedRecordingInstance = Convert.ToInt32(node.InnerText);
                            }
                            catch
                            {
                            }
                            break;
                        case "masterServer":
                            result.MasterServer = node.InnerText;
                            break;
                        case "RCPPort":
                            try
                            {
                                result.RcpPort = Convert.ToUInt16(node.InnerText);
                            }
                            catch
                            {
                            }
                            break;
                        case "HTTPPort":
                            try
                            {
                                result.HttpPort = Convert.ToUInt16(node.InnerText);
                                // A port of 0 marks the protocol as disabled, and any other value
                                // enables it. Unparsable text leaves both the port and the flag
                                // unchanged.
                                result.HTTPPortEnabled = result.HttpPort > 0;
                            }
                            catch
                            {
                            }
                            break;
                        case "HTTPSPort":
                            try
                            {
                                result.HttpsPort = Convert.ToUInt16(node.InnerText);
                                result.HTTPSPortEnabled = result.HttpsPort > 0;
                            }
                            catch
                            {
                            }
                            break;
                        case "Flags":
                            try
                            {
                                result.Flags = Convert.ToUInt32(node.InnerText);
                                // True when bit 0 is clear. Example: Flags 2 gives true and Flags
                                // 3 gives false; with no Flags node the default true stays.
                                result.FlagConfigured = (result.Flags & FLAG_GLOBAL_CONFIG) != FLAG_GLOBAL_CONFIG;
                            }
                            catch
                            {
                            }
                            break;
                        case "dhcp":
                            try
                            {
                                result.Dhcp = Convert.ToUInt16(node.InnerText);
                            }
                            catch
                            {
                            }
                            break;
                        case "deviceCapabilities":
                            result.DeviceCapabilities = node.InnerText;
                            break;
                        case "deviceTypeIDs":
                            result.DeviceTypeIDs = node.InnerText;
                            // For a 24-character value, characters 8-15 are parsed as hex into
                            // VariantID. This replaces a submodelType value read earlier, while a
                            // submodelType node that comes later wins instead. TryParse sets
                            // VariantID to 0 when those characters are not hex.
                            if (result.DeviceTypeIDs.Length == 24)
                                uint.TryParse(result.DeviceTypeIDs.Substring(8, 8), NumberStyles.HexNumber, null, out result.VariantID);
                            break;
                    }
                }
            }

            // Logged only for a rebuilt document, and only when the discovery logging category is
            // active.
            if (reChecked && CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP))
            {
                CmLog.Log(LoggingCategory.DiscoveryRCPP, "XmlDeviceDetails.ParseXmlDeviceDetails: XML restored. IP-Address: " + result.UnitIpAddress + ", MAC: " + result.PhysAddress);
            }

            return result;
        }

        /// <summary>
        /// Only drops the raw XML text; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            this.RawXmlString = null;
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Rebuilds a broken XML description from the known nodes found in the text
        /// </summary>
        /// <returns></returns>
        private static string TryParseBrokenXML(string xmlText)
        {
            // Asks GetNodeFromText for each name in NodeName in turn and appends every non-empty
            // result. The rebuilt document therefore lists nodes in NodeName order, whatever their
            // order in the input.
            string restoreXmlText = "";
            string restoredNodeResult = "";

            // Try to parse the xml node
            for (int i = 0; i < NodeName.Length; ++i)
            {
                restoredNodeResult = XmlStringValueController.GetNodeFromText(xmlText, NodeName[i]);

                if (restoredNodeResult.Length <= 0)
                    continue;

                // After restore, put them into string function back
                restoreXmlText = restoreXmlText + restoredNodeResult;
            }

            // Check all the node, if all missing , then it means the xml is totally broken and cannot be fix.
            if (restoreXmlText.Length <= 0)
                return "";

            // add root back into xmlDocument or it wont parse it in XmlDocument.LoadXml(xmlText)
            return XML_DOCUMENT_HEAD + "<root><device>" + restoreXmlText + "</device></root>";
        }
        #endregion

        #region Protected Functions

        #endregion

        #region Public Properties

        /// <summary>
        /// Names tried when rebuilding; they match the cases of the parse switch. A name handled in
        /// the switch but missing here is lost whenever the XML has to be rebuilt.
        /// </summary>
        private static string[] NodeName = new string[] {
                @"deviceGUID", @"unitIPAddress", @"unitIPv6Address", @"sntp", @"availableGB", @"totalGB", @"usableGB",
                @"totalLicenses",@"usedLicenses", @"deviceType", @"deviceTypeGUI", @"submodelType", @"friendlyName", @"unitName",
                @"serialNumber", @"ClusterMember", @"unitSubnetMask", @"unitGatewayIp", @"ClusterMemberMAC",
                @"physAddress", @"ClusterID", @"cameraFrontendID",  @"managedRecordingInstance", @"masterServer", @"RCPPort", @"HTTPPort",
                @"HTTPSPort", @"Flags", @"dhcp", @"deviceCapabilities", @"deviceTypeIDs"};

        public string DeviceGuid { get; set; }
        public string FriendlyName { get; set; }
        public string SerialNumber { get; set; }
        public string UnitIpAddress { get; set; }
        public string UnitIpv6Address { get; set; }
        /// <summary>
        /// Derived from serialNumber when parsed from XML, or copied from the discovery record.
        /// </summary>
        public string HWVersion { get; set; }
        public string SWVersion { get; set; }
        public string UnitName { get; set; }
        public string DeviceType { get; set; }
        public string DeviceTypeGUI { get; set; }
        public string UnitSubnetMask { get; set; }
        public string UnitGatewayIp { get; set; }
        public string PhysAddress { get; set; }
        public UInt16 Dhcp { get; set; }
        public UInt16 CameraFrontendId { get; set; }
        public UInt32 Flags { get; set; }
        public UInt32 ClusterId { get; set; }
        public string ClusterMember { get; set; }
        public string ClusterMemberMac { get; set; }
        public ClusterGroupSettings ClusterGroupSettings { get; set; }
        public string DeviceCapabilities { get; set; }

        /// <summary>
        /// False only when RcpPort is 0.
        /// </summary>
        public bool RCPPortEnabled
        {
            get { return this.RcpPort != 0; }
        }
        /// <summary>
        /// DeviceTypeIDs: Big Endian 24-Bytes HexString:
        /// Byte-0 to 3:  ProductID (CRC32 checksum of the Product Name)
        /// Byte-4 to 7:  ProductSubType/VariantID (optional)
        /// Byte-8 to 11: BicomID / Bic Model Number
        /// Byte-12 to 15:  ProfileID
        /// Byte-16 to 19:  Production Ident
        /// Byte-20 to 23:  Hardware Version
        /// </summary>
        public uint ProductID => !string.IsNullOrWhiteSpace(DeviceTypeIDs) && DeviceTypeIDs.Length == 24
            ? uint.TryParse(DeviceTypeIDs.Substring(0, 8), NumberStyles.HexNumber, null, out var returnValue) ? returnValue : 0
            : 0;
        /// <summary>
        /// Both ProductID and BicomID return 0 unless DeviceTypeIDs is exactly 24 characters and
        /// the chosen 8 characters are valid hex. Example: characters 16-23 "0000002A" give a
        /// BicomID of 42.
        /// </summary>
        public uint BicomID => !string.IsNullOrWhiteSpace(DeviceTypeIDs) && DeviceTypeIDs.Length == 24
            ? uint.TryParse(DeviceTypeIDs.Substring(16, 8), NumberStyles.HexNumber, null, out var returnValue) ? returnValue : 0
            : 0;
        public uint StorageAvailableGB;
        public uint StorageTotalGB;
        public uint StorageUsableGB;
        public uint LicensesTotal;
        public uint LicensesUsed;
        public bool SntpTimeServer;
        public string MasterServer;
        /// <summary>
        /// A field, which lets uint.TryParse write it through out in the deviceTypeIDs case.
        /// </summary>
        public uint VariantID;
        /// <summary>
        /// Stays false when neither license node parses, so zero counts then mean no data was read.
        /// </summary>
        public bool IsSetLicenses;
        public string OnvifProfiles;
        /// <summary>
        /// These defaults stand until the matching XML node parses.
        /// </summary>
        public UInt16 RcpPort { get; set; } = RCPP_DEFAULT_PORT;
        /// <summary>
        /// True by default even with no port node; only an HTTPPort value of 0 clears it.
        /// </summary>
        public bool HTTPPortEnabled = true;
        public bool HTTPSPortEnabled = true;
        public UInt16 HttpPort { get; set; } = RCPP_DEVICE_HTTP_PORT;
        public UInt16 HttpsPort { get; set; } = RCPP_DEVICE_HTTPS_PORT;
        /// <summary>
        /// Stays 1 when the managedRecordingInstance node is absent or unparsable.
        /// </summary>
        public int ManagedRecordingInstance = 1;
        public bool FlagConfigured = true;
        /// <summary>
        /// Holds the input or rebuilt text; Dispose sets it to null.
        /// </summary>
        public string RawXmlString;
        public string DeviceTypeIDs;
        /// <summary>
        /// The parser never changes this, so XML-built instances report RCPP.
        /// </summary>
        public ScanTypes ScanType = ScanTypes.RCPP;
        public enum ScanTypes
        {
            Unknown = 0,
            RCPP = 1,
            ONVIF = 2,
            WS_DISCOVERY = 3,
            DivarAN3k5k = 4
        }
        #endregion
    }
}
