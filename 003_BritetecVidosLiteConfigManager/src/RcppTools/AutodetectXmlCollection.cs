/*
 * Parses an XML autodetect reply into AutodetectItem records, one for each "Result" element under
 * the root, and turns those records into devices. Parse appends to the public AutodetectItems
 * list, and the copy, lookup and device methods then read that list. A later Parse adds to what is
 * already there. The Link setter of each item keeps its URL in step, and GetByUrlID and
 * GetCreateDevice both depend on that. GetCreateDevice either reuses a device that DeviceManager
 * already holds for the link's URL ID, or builds an RcppDevice, registers it and loads its initial
 * values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class AutodetectXmlCollection
    {
        #region Fields

        public List<AutodetectItem> AutodetectItems = new List<AutodetectItem>();

        #endregion

        #region Methods

        public void Parse(string xmlString)
        {
            // A null or empty reply returns at once and leaves the list unchanged.
            if (xmlString == null || xmlString.Length == 0)
                return;

            XmlNode firstNode = SCUtil.GetFirstChild(xmlString, true);
            // Only the direct children of the root node are scanned. A missing root, or one with
            // no children, adds nothing.
            if (firstNode == null || !firstNode.HasChildNodes)
                return;

            foreach (XmlNode node in firstNode.ChildNodes)
            {
                // The "Result" name is matched case-sensitively, and any other sibling element is
                // skipped.
                if (node.Name == "Result")
                {
                    var autodetectItem = new AutodetectItem();
                    // The item is added before its fields are filled. A Result with no recognised
                    // children still gives an item that holds only its default values.
                    AutodetectItems.Add(autodetectItem);
                    autodetectItem.XML = node.OuterXml;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Child tag names are lower-cased, so "MAC", "Mac" and "mac" all match.
                        // Unknown tags are ignored.
                        switch (child.Name.ToLower())
                        {
                            case "mac":
                                // The MAC is stored in upper case, so later comparisons see a
                                // single case.
                                autodetectItem.MAC = child.InnerText.ToUpper();
                                break;
                            case "ip":
                                autodetectItem.IP = child.InnerText;
                                break;
                            case "link":
                                // Assigning Link also updates the item's URL, which the URL-ID
                                // lookups use.
                                autodetectItem.Link = child.InnerText;
                                break;
                            case "ipv6":
                                autodetectItem.IPv6 = child.InnerText;
                                break;
                            case "linkipv6":
                                autodetectItem.LinkIPv6 = child.InnerText;
                                break;
                            case "name":
                                autodetectItem.Name = child.InnerText;
                                break;
                            case "unitname":
                                autodetectItem.UnitName = child.InnerText;
                                break;
                            case "httpport":
                                autodetectItem.HttpPort = child.InnerText;
                                break;
                            case "httpsport":
                                autodetectItem.HttpsPort = child.InnerText;
                                break;
                            case "serialnumber":
                                if (child.InnerText.Length > 0)
                                {
                                    // The text is split on ':' and is used only if there are
                                    // exactly two parts. For example, "1a2b:3c4d" gives HWVersion
                                    // "1A2B" and SWVersion "3C4D", while "a:b:c" leaves both
                                    // empty.
                                    string[] swHW = child.InnerText.Split(":".ToCharArray());
                                    if (swHW != null && swHW.Length == 2)
                                    {
                                        autodetectItem.HWVersion = swHW[0].ToUpper();
                                        autodetectItem.SWVersion = swHW[1].ToUpper();
                                    }
                                }
                                break;
                            case "lines":
                                // A value that is not numeric is swallowed and leaves Lines at its
                                // previous value, which is 0 by default.
                                try { autodetectItem.Lines = Convert.ToInt32(child.InnerText); } catch { }
                                break;
                        }
                    }
                }
            }
        }

        public List<AutodetectItem> GetListCopy()
        {
            // Builds a new list that holds the same item objects. Adding to or removing from it
            // does not touch AutodetectItems, but changes to an item are seen through both lists.
            var listCopy = new List<AutodetectItem>();
            foreach (var item in AutodetectItems)
                listCopy.Add(item);
            return listCopy;
        }

        /// <summary>
        /// adds all items to the given list
        /// </summary>
        /// <param name="items">output list</param>
        public void GetListCopy(ref List<AutodetectItem> items)
        {
            // Appends to the caller's list without clearing it first. The list must not be null.
            foreach (var item in AutodetectItems)
                items.Add(item);
        }

        public AutodetectItem GetByUrlID(string urlID)
        {
            // Returns the first item whose URL ID equals urlID, or null if none does.
            foreach (var item in AutodetectItems)
                if (item.URL.ID == urlID)
                    return item;
            return null;
        }

        /// <summary>
        /// for each Autodetect element gets the known device or creates a <see cref="RcppDevice" />;
        /// a newly created device is added to the DeviceManager and its initial values are loaded
        /// </summary>
        /// <returns>Device enumerator</returns>
        public IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> GetCreateDevices()
        {
            var ret = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>();
            // Items for which no device can be found or made are skipped, so the result can be
            // shorter than AutodetectItems.
            foreach (var item in AutodetectItems)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device = GetCreateDevice(item);
                if (device != null)
                    ret.Add(device);
            }

            return ret;
        }

        public static Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice GetCreateDevice(AutodetectItem autodetectItem)
        {
            // An item with no Link cannot be turned into a device.
            if (autodetectItem.Link.Length == 0)
                return null;

            var url = new Url(autodetectItem.Link);
            if (!url.IsValidHost)
                return null;

            // A device already known for this URL ID is returned as it is, without copying any
            // values from the item into it.
            IDevice device = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(url.ID);
            if (device == null)
            {
                uint id = 0;
                try
                {
                    // If HWVersion does not convert as a hexadecimal 32-bit value, the catch
                    // returns null and no device is created.
                    id = Convert.ToUInt32(autodetectItem.HWVersion, 16);
                }
                catch { return null; }

                device = new RcppDevice(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.NetworkCamera, autodetectItem.UnitName, url);
                ((IDeviceBase)device).SWVersion = autodetectItem.SWVersion;
                device.MacAddress = autodetectItem.MAC;
                // The device is registered before its initial values are loaded, so lookups by URL
                // ID find it from this point on.
                DeviceManager.Add(device);

                device.LoadInitialValues(LoadInitialValuesMode.All, null);
            }

            return device;
        }
        #endregion

    }

    /// <summary>
    /// One Result entry from the autodetect reply. Every string field starts as "", so a tag that
    /// is missing reads as empty rather than null.
    /// </summary>
    public class AutodetectItem
    {
        #region Fields

        public string MAC = "";
        public string IP = "";
        public int Lines = 0;
        private string m_link = "";
        public string Link
        {
            get { return m_link; }
            set
            {
                // The setter copies the value into URL.URL as well, so URL.ID always matches the
                // latest Link.
                m_link = value;
                URL.URL = m_link;
            }
        }
        public string IPv6 = "";
        public string LinkIPv6 = "";
        public string Name = "";
        public string UnitName = "";
        public string HttpPort = "";
        public string HttpsPort = "";
        public string HWVersion = "";
        public string SWVersion = "";
        public Url URL = new Url();
        /// <summary>
        /// Holds the complete outer XML of the Result element, exactly as it was received.
        /// </summary>
        public string XML = "";
        #endregion

    }
}
