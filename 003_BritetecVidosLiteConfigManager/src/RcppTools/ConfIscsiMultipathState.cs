using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfIscsiMultipathState : IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                string[,] ret = new string[0, 0];
                return ret;
            }
        }

        /// <summary>
        /// Returned byte array
        /// |offset | len | description
        /// |---------------------------
        /// |    0 |  2 | Total length incl. this length field
        /// |    2 |  2 | Element type 0x8000 for snapshots
        /// |    4 |  n | n * (Total length indicates length of trailing data)
        /// 
        /// element data type (snapshot)
        /// |offset | len | description
        /// |---------------------------
        /// |    0 |  2 | Element length Accumulated  inner as well as outer bytes
        /// |    2 |  2 | Element type in UInt16 6Look below
        /// |    4 |  n | Element data
        /// 
        /// Element type 00 - GroupData
        /// |ofs | data type | fmt | description
        /// |-----------------------------------
        /// | 0 | uint16    | 4   | Element total length incl. this and 4 bytes TagNr
        /// | 2 | uint16    | 0   | Element type in UInt16
        /// | 4 | uint32    | 1   | Element data fixed size 4 bytes or n bytes
        /// 
        /// Subelements
        /// |Bytes | Subtag           | Data type | Description
        /// |--------------------------------------------------------------------------------
        /// | 4    | Main Path IP     | uint32    | IP address of main path
        /// | 4    | Connected IP     | uint32    | Connected IP address currently = Main IP or Alternate IP
        /// | 4    | Connection State | uint32    | Enum "Connection State" Bit mask of the connection state (Alternate path)
        /// | 4    | Target Index     | uint32    | Target index
        /// | 4    | Multipath        | uint32    | 1 If multipath is supported on an alternate path, otherwise 0 (PT doc disagree)
        /// 
        /// // Terrible source for "Connection State" Bit mask of the connection state (alternate path) Had to invent.
        /// |Value Type | Description
        /// |--------------------------------------------------------------------------------
        /// |MAIN_IP    | The IP is part of the main path
        /// |OFFLINE    | The IP is part of the main path
        /// + - - - - - + - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        /// | CHECKFAIL | Login not completed (please await alowed mask)
        /// | CLOSING   | Logout in progress
        /// + - - - - - + - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        /// | x         | Other bit must be access state active
        /// | ACCOPT_I  | ActiveOptimized
        /// | ACCNONOPT | ActiveNonOptimized
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {

            ConfIscsiMultipathState item = new ConfIscsiMultipathState(value);
            List<ValueViewItem> res = new List<ValueViewItem>();
            if(item.NoActiveConnection)
            {
                ValueViewItem v = new ValueViewItem("No active connection", "");
                res.Add(v);
            }
            else
            {
                int targets = 0;
                foreach (var iGroup in item.Groups)
                {
                    ValueViewItem g = new ValueViewItem($" [{targets}]", "");
                    g.Expand = true;
                    g.Nodes = new List<ValueViewItem>();
                    g.Nodes.Add(new ValueViewItem("MainPathIP", iGroup.MainPathIP));
                    g.Nodes.Add(new ValueViewItem("ConnectedIP", iGroup.ConnectedIP));
                    g.Nodes.Add(new ValueViewItem("ConnectionStateted", iGroup.ConnectionStatete));
                    g.Nodes.Add(new ValueViewItem("TargetIndex", iGroup.TargetIndex));
                    g.Nodes.Add(new ValueViewItem("MultipathSupport", iGroup.MultipathSupport));
                    res.Add(g);
                    ++targets;
                }
            }
            return res;
        }

        public bool NoActiveConnection { get; private set; }

        public List<ConfIscsiMultipathStateGroup> Groups { get; private set; } = new List<ConfIscsiMultipathStateGroup>();

        public ConfIscsiMultipathState(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            if(ConvertArray.ToUInt16(arr, 2) == 4)
            {
                NoActiveConnection = true;
                return;
            }

            int index = 0;
            while(index + 4 <= arr.Length)
            {
                int chunkLen = ConvertArray.ToInt16(arr, index);               
                if (chunkLen < 4 || chunkLen > arr.Length - index)
                {
                    break;
                }
                UInt16 type = ConvertArray.ToUInt16(arr, index + 2);
                if(type == 0x8000)
                {
                    Groups.Add(new ConfIscsiMultipathStateGroup(arr, index + 4, chunkLen - 4));
                }
                index += chunkLen;
            }
        }
    }

    public class ConfIscsiMultipathStateGroup
    {
        public string MainPathIP { get; private set; } = "";
        public string ConnectedIP { get; private set; } = "";
        public ConfIscsiMultipathStateConnectionStateEn ConnectionStatete { get; private set; } = ConfIscsiMultipathStateConnectionStateEn.Offline;
        public uint TargetIndex { get; private set; }
        public bool MultipathSupport { get; private set; }

        public ConfIscsiMultipathStateGroup(byte[] arr, int startIndex, int len)
        {
            Parse(arr, startIndex, len);
        }

        private void Parse(byte[] arr, int startIndex, int len)
        {
            for(int index = startIndex; index + 4 <= startIndex + len;)
            {
                IPAddress ip = null;
                int chunkLen = ConvertArray.ToInt16(arr, index);
                if(chunkLen < 4 || chunkLen > startIndex + len - index)
                {
                    break;
                }
                if(chunkLen < 8)
                {
                    index += chunkLen;
                    continue;
                }

                ConfIscsiMultipathStateTagsEn type = (ConfIscsiMultipathStateTagsEn)ConvertArray.ToUInt16(arr, index + 2);
                switch(type)
                {
                    case ConfIscsiMultipathStateTagsEn.MainPathIP:
                        try
                        {
                            ip = new IPAddress(ConvertArray.GetSub(arr, index + 4, chunkLen - 4));
                            MainPathIP = ip.ToString();
                        }
                        catch { }
                        break;
                    case ConfIscsiMultipathStateTagsEn.ConnectedIP:
                        try
                        { 
                            ip = new IPAddress(ConvertArray.GetSub(arr, index + 4, chunkLen - 4));
                            ConnectedIP = ip.ToString();
                        }
                        catch { }
                        break;
                    case ConfIscsiMultipathStateTagsEn.ConnectionState:
                        ConnectionStatete = (ConfIscsiMultipathStateConnectionStateEn)ConvertArray.ToUInt32(arr, index + 4);
                        break;
                    case ConfIscsiMultipathStateTagsEn.TargetIndex:
                        TargetIndex = ConvertArray.ToUInt32(arr, index + 4);
                        break;
                    case ConfIscsiMultipathStateTagsEn.MultipathSupport:
                        MultipathSupport = ConvertArray.ToUInt32(arr, index + 4) == 1;
                        break;
                }
                index += chunkLen;
            }

        }

        public string ConnectionStateString()
        {
            switch (ConnectionStatete)
            {
                case ConfIscsiMultipathStateConnectionStateEn.CheckFailed: return tr("Check Failed");
                case ConfIscsiMultipathStateConnectionStateEn.Closing: return tr("Closing");
                case ConfIscsiMultipathStateConnectionStateEn.NonOptimized: return tr("Non optimized");
                case ConfIscsiMultipathStateConnectionStateEn.AlternatePathUnoptimized: return tr("Alternate path unoptimized");
                case ConfIscsiMultipathStateConnectionStateEn.AlternatePathOptimized: return tr("Alternate path optimized");
                case ConfIscsiMultipathStateConnectionStateEn.MainIP: return tr("Main IP address");
                case ConfIscsiMultipathStateConnectionStateEn.Offline: return tr("Offline");
                default: return "";
            }
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("ConfIscsiMultipathStateGroup", text);
        }
    }
}
