/*
 * Holds a list of cluster group entries, each made of an IP address, a MAC address and flags. The
 * list can be decoded from a byte array of fixed 16-byte records, built up by hand, or copied from
 * another instance. The entries are ClusterGroupSettingsItem objects kept in an untyped ArrayList,
 * so each reader casts them. SetClusterGroupSettings rebuilds the list when the entry counts
 * differ, and otherwise overwrites the existing entries field by field.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.RcppTools  
{
    public class ClusterGroupSettings
    {
        #region Fields

        private ArrayList m_items = new ArrayList();

        #endregion

        #region Methods

        public ClusterGroupSettings()
        {
        }

        /// <param name="arr">byte array with the parameters of the cluster group settings</param>
        public ClusterGroupSettings(byte[] arr)
        {
            // Each record is 16 bytes: 4 for the IP, 4 for the flags, 6 for the MAC and 2
            // reserved. For example, 32 bytes give 2 entries, while 33 bytes fail the check and
            // leave the list empty.
            int itemCount = arr.Length / 16;
            if (itemCount * 16 != arr.Length)
                return;
 
            int i = 0;
            for (int x = 0; x < itemCount; x++)
            {
                uint ip =  ConvertArray.ToUInt32(arr, i); 
                i += 4;
                uint flags =  ConvertArray.ToUInt32(arr, i); 
                i += 4;
                // The MAC is read from the current offset before i moves past its 6 bytes.
                m_items.Add(new ClusterGroupSettingsItem(NetUtil.GetIpAddressString(ip), NetUtil.GetMacAddressString(arr, i), flags));
                i += 6;//mac address
                // Skipping the 2 reserved bytes makes the next record start on a 16-byte boundary.
                i += 2;//reserved
            }
        }

        /// <summary>
        /// the items of the settings
        /// </summary>
        public ArrayList Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// ClusterGroupSettings copy constructor
        /// </summary>
        /// <param name="cgs">source ClusterGroupSettings</param>
        public ClusterGroupSettings(ClusterGroupSettings cgs)
        {
            if(cgs == null)
                return;

            // Makes new item objects, so editing the copy does not change the source. Null entries
            // are dropped.
            IEnumerator ie = cgs.Items.GetEnumerator();
            while (ie.MoveNext())
            {
                ClusterGroupSettingsItem item = (ClusterGroupSettingsItem) ie.Current;
                if(item != null)
                    m_items.Add(new ClusterGroupSettingsItem(item.IpAddress, item.MacAddress, item.Flags));
            }

        }

        /// <summary>
        /// adds the address to the end of the cluster group settings
        /// </summary>
        /// <param name="ipAddress">an element to add</param>
        public void AddItem(string ipAddress)
        {
            // The MAC is left empty and the flags are 0 until they are set later.
            m_items.Add(new ClusterGroupSettingsItem(ipAddress, "", 0));
        }
         
        /// <summary>
        /// adds the address to the end of the cluster group settings
        /// </summary>
        /// <param name="ipAddress">an element to add</param>
        /// <param name="macAddress">the MacAddress of ipAddress</param>
        public void AddItem(string ipAddress, string macAddress)
        {
            m_items.Add(new ClusterGroupSettingsItem(ipAddress, macAddress, 0));
        }

        public void SetMacAddress(int index, string macAddress)
        {
            // An index outside the list is ignored without any error.
            if(index >= 0 && index < m_items.Count)
            {
                ((ClusterGroupSettingsItem)m_items[index]).MacAddress = macAddress;
            }
        }      

        /// <summary>
        /// sets the data (ClusterGroupSettings) in this instance
        /// </summary>
        /// <param name="cgs">contains elements of type ClusterGroupSettingsItem</param>
        public void SetClusterGroupSettings(ClusterGroupSettings cgs)
        {
            if (cgs == null)
                return;
            
            // When the counts differ, the list is rebuilt from fresh copies. Null source entries
            // are skipped, so the counts can still differ afterwards.
            if(m_items.Count != cgs.Items.Count)
            {
                m_items.Clear();

                IEnumerator ie = cgs.Items.GetEnumerator();
                while (ie.MoveNext())
                {
                    ClusterGroupSettingsItem item = (ClusterGroupSettingsItem) ie.Current;
                    if(item != null)
                        m_items.Add(new ClusterGroupSettingsItem(item.IpAddress, item.MacAddress, item.Flags));
                }
                return;
            }

            // When the counts are equal, fields are copied into the existing item objects, so
            // references held elsewhere stay valid. A null item on either side leaves that slot
            // unchanged.
            for (int i = 0; i < cgs.Items.Count; i++)
            {
                ClusterGroupSettingsItem dst = (ClusterGroupSettingsItem) m_items[i];
                if (dst != null) 
                {
                    ClusterGroupSettingsItem src = (ClusterGroupSettingsItem) cgs.Items[i];
                    if(src != null)
                    {
                        if (dst.IpAddress != src.IpAddress)
                            dst.IpAddress = src.IpAddress;
                        if (dst.MacAddress != src.MacAddress) 
                            dst.MacAddress = src.MacAddress;
                        if (dst.Flags != src.Flags)
                            dst.Flags = src.Flags;              
                    }
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// A plain record for one entry. The string fields start as "" and the flags start at 0.
    /// </summary>
    public class ClusterGroupSettingsItem
    {
        #region Fields

        public string IpAddress = "";
        public string MacAddress = "";
        public uint Flags = 0;

        #endregion       
        
        #region Methods

        public ClusterGroupSettingsItem()
        {
        }

        public ClusterGroupSettingsItem(string ipAddress, string macAddress, uint flags)
        {
            this.IpAddress = ipAddress;
            this.MacAddress = macAddress;
            this.Flags = flags;
        }
        #endregion

    }
}
