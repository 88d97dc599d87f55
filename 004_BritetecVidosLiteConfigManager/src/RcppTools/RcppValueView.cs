/*
 * Decodes raw parameter values, each identified by a tag code, into trees of ValueViewItem
 * name/value nodes, and writes such trees to the trace log. Init fills a static table that maps
 * each tag code to a decoder, and both SupportTagCode and the byte-based Get read that table, so
 * Init must run first; until then every tag is unsupported and Get returns null. A second Get
 * builds items from an object by reflection, using the member names the object lists in VVItems.
 * Print walks any item tree depth first and logs one line per node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Rcpp value view delegate
    /// </summary>
    /// <param name="value">Byte array of value data</param>
    /// <returns>Value view items</returns>
    public delegate List<ValueViewItem> GetValueViewItemsDelegate(byte[] value);

    /// <summary>
    /// Decoding Rcp+ values to value view items
    /// </summary>
    public class RcppValueView
    {
        /// <summary>
        /// Value view decoder methods
        /// </summary>
        private static Dictionary<ushort, GetValueViewItemsDelegate> m_getValueViewItems =
            new Dictionary<ushort, GetValueViewItemsDelegate>();
        /// <summary>
        /// Initialize <see cref="RcppValueView"/> decodher for Rcp+/SP Tags<br/>
        /// note: should be done once</br>
        /// </summary>
        public static void Init()
        {
            #region // add ConfTagCode delegates

            // Each tag code is cast to ushort and used as the key, so codes from ConfTagCode,
            // RcppTagCode and TrsTagCode share one key space. Dictionary.Add throws
            // ArgumentException on a duplicate key, so a second call to Init, or two enum members
            // with the same number, would throw here.
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfAccountSettings),
                ConfAccountSettings.GetValueViewItems);

            // The lambda wraps the raw bytes in a ConfAccountSettings2 object and hands that to
            // TaggedConfig.GetValueViewItems, which lets an object-based decoder fit the byte[]
            // delegate shape.
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfigTaggedAccountSettings2),
                (byte[] x) => { return TaggedConfig.GetValueViewItems(new ConfAccountSettings2(x)); });

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfStorageList),
                Controls.DynLayout.SpecialControls.StorageManagement.StorageList.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfVideoH264EncConfigBulk),
                ConfVideoH264EncConfigBulk.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)TrsTagCode.RcppDeviceIpAddress),
                RcppDeviceIpAddress.GetValueViewItems);

            // The three stamp tags registered here and below all use the same ConfStampAttr
            // decoder.
            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfStampAttr),
                ConfStampAttr.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfStampSize),
                ConfStampAttr.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfStampDateTime),
                ConfStampAttr.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfNetworkServices),
                ConfNetworkServices.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfSnmpUserProfile),
                ConfSnmpUserProfile.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfSDCardLifeSpanStatus),
                ConfSDCardLifeSpanStatus.GetValueViewItems);

            // Uses the same wrapping pattern as the tagged account settings: bytes become a
            // ConfCloudWatchSettings object before TaggedConfig decodes it.
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfigAwsCloudWatch),
                (byte[] x) => { return TaggedConfig.GetValueViewItems(new ConfCloudWatchSettings(x)); } );

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.PeerMultipathState),
                ConfIscsiMultipathState.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfDecoderGroup),
                ConfDecoderGroup.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfKbdConnectParams),
                ConfKbdConnectParams.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfKbdConfig),
                ConfKbdConfig.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfKbdConfigCameraStr),
                 ConfKbdConfigCameraStr.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfKbdConfigMonitorStr),
                 ConfKbdConfigMonitorStr.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfKbdConfgSalvo2),
                ConfKbdConfigSalvo2.GetValueViewItems);
            
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfJpegStreamSetupOptionsVerbose),
                ConfJpegStreamSetupOptionsVerbose.GetValueViewItems);
            
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfJpegStreamFrameRates),
                ConfJpegStreamFrameRates.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.HDRecordHolidays),
                HDRecordHolidays.GetValueViewItems);

            // The single and bulk recording profile tags share the HDRecordProfiles decoder.
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfRecordingProfile),
                HDRecordProfiles.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfRecordingProfileBulk),
                HDRecordProfiles.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfCameraPosition),
                ConfCameraPosition.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfCameraOrientation),
                ConfCameraOrientation.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfCameraSurrounding),
                ConfCameraSurrounding.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfCameraPositionOptions),
                ConfCameraPositionOptions.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificate),
                ConfCertificate.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateOptions),
                ConfCertificateOptions.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateList),
                ConfCertificateList.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateUsageOptions),
                ConfCertificateUsageOptions.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateUsage),
                ConfCertificateUsage.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfTagCollection),
                ConfTagCollection.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateRequestOptions),
                ConfCertificateRequestOptions.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfCertificateRequestProgress),
                ConfCertificateRequestProgress.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfAdvUserSettings),
                ConfAdvUserSettings.GetValueViewItems
                );

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfAdvUserSettingsList),
                ConfAdvUserSettingsList.GetValueViewItems
                );

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfAdvUserOptions),
                ConfAdvUserOptions.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfUserAuthMode),
                ConfUserAuthMode.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfConfigSealingStatus),
                ConfConfigSealingStatus.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfBitrateStatistics),
                ConfBitrateStatistics.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfSocketKnockerStatus),
                ConfSocketKnockerStatus.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfStamp),
                ConfStamp.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)RcppTagCode.ConfGetEncDynSceneCtrlInfo),
                ConfGetEncDynSceneCtrlInfo.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)TrsTagCode.ConfStreamingGatewayDevices),
                 ConfStreamingGatewayDevices.GetValueViewItems);

            // The discovered and not-discovered linked device tags both decode through
            // ConfLinkedDeviceDiscover.
            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfLinkedDeviceDiscovered),
                ConfLinkedDeviceDiscover.GetValueViewItems);

            m_getValueViewItems.Add(
                ((ushort)ConfTagCode.ConfLinkedDeviceNotDiscovered),
                ConfLinkedDeviceDiscover.GetValueViewItems);

            #endregion
        }

        /// <summary>
        /// Supported OpCodes by this <see cref="RcppValueView"/> class
        /// </summary>
        /// <param name="tagCode">Tag code</param>
        /// <returns>True if tag code supported by this class</returns>
        public static bool SupportTagCode(ushort tagCode)
        {
            // Returns true only for codes that Init added, so every call before Init returns
            // false.
            return m_getValueViewItems.ContainsKey(tagCode);
        }

        /// <summary>
        /// Decoding Rcp+ value view <see cref="ValueViewItem"/> items from byte array values
        /// </summary>
        /// <param name="tagCode">Function tag code</param>
        /// <param name="value">Raw data as byte array</param>
        /// <returns>List of ValueViewItem decoded from given data<br/>
        /// null if byte-array not contains (valid) data</br>
        /// </returns>
        public static List<ValueViewItem> Get(ushort tagCode, byte[] value)
        {
            // A null value short-circuits before the table is consulted, even for a supported tag.
            if (value == null)
                return null;

            GetValueViewItemsDelegate gvvid = null;
            // An unregistered tag also yields null, so a null result means either no data or an
            // unsupported tag; use SupportTagCode to tell the two apart.
            if (!m_getValueViewItems.TryGetValue(tagCode, out gvvid))
                return null;

            // The decoder's result is returned unchanged, including a null result or any exception
            // it throws.
            return gvvid(value);
        }

        /// <summary>
        /// Decoding Rcp+ value view <see cref="ValueViewItem"/> items from object
        /// </summary>
        /// <param name="type">Object type</param>
        /// <param name="o">Object instance that inherit from <see cref="IValueView"/></param>
        /// <returns>List of ValueViewItem decoded from given object</returns>
        public static List<ValueViewItem> Get(Type type, object o)
        {
            // Type is a separate argument, so member lookup uses the type the caller passes, not
            // necessarily o.GetType().
            if (type == null || o == null)
                return null;

            // The cast throws InvalidCastException if o does not implement IValueView. VVItems is
            // a two-column table: column 0 holds the display name and column 1 holds the member
            // name to read.
            string[,] vvItems = ((IValueView)o).VVItems;
            if (vvItems == null)
                return null;

            List<ValueViewItem> list = new List<ValueViewItem>();

            // Each row becomes at most one item. For example, the row {"Port", "PortNumber"}
            // becomes ValueViewItem("Port", <value of PortNumber>).
            for (int i = 0; i < vvItems.GetLength(0); i++)
            {
                // look for property named as in VVItems
                PropertyInfo pi = type.GetProperty(vvItems[i, 1]);
                // A property takes precedence over a field with the same name. Single-argument
                // GetProperty and GetField find only public members.
                if (pi != null)
                    list.Add(new ValueViewItem(vvItems[i, 0], pi.GetValue(o, null)));
                else
                {
                    // look for field named as in VVItems
                    FieldInfo fi = type.GetField(vvItems[i, 1]);
                    // A row whose name matches neither a property nor a field is skipped silently,
                    // so the list can be shorter than VVItems.
                    if (fi != null)
                        list.Add(new ValueViewItem(vvItems[i, 0], fi.GetValue(o)));
                }
            }

            // If no names matched, the list is empty rather than null.
            return list;
        }

        /// <summary>
        /// Print all items to log
        /// </summary>
        /// <param name="list">List of items</param>
        /// <param name="tab">tab used for indentation</param>
        public static void Print(List<ValueViewItem> list, string tab)
        {
            // A null list, including a null Nodes list reached through recursion, logs nothing.
            if (list == null)
                return;

            foreach (ValueViewItem item in list)
            {
                // The tab prefix grows by one tab per level. For example, a grandchild item starts
                // with two tabs: "\t\tName\tValue".
                string s = tab + item.Name;

                // When Value is null, the separator is left out. Value defaults to "", so an item
                // built with only a name still gets a trailing tab.
                if (item.Value != null)
                    s += "\t" + item.Value.ToString();

                // Every item is logged at EnableTrace level, one log line per item.
                CmLog.Log(LoggingType.EnableTrace, s);

                // Child items are logged right after their parent, one tab deeper.
                if(item.Nodes != null)
                    Print(item.Nodes, tab + "\t");
            }

        }
    }
    /// <summary>
    /// Value view item
    /// </summary>
    public class ValueViewItem
    {
        /// <summary>
        /// Name of value view item
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Value
        /// </summary>
        public object Value = "";
        /// <summary>
        /// sub items of value
        /// </summary>
        public List<ValueViewItem> Nodes;
        /// <summary>
        /// Flag indicating if this item should be expanded
        /// </summary>
        public bool Expand;

        /// <summary>
        /// Create value item
        /// </summary>
        public ValueViewItem() { }
        /// <summary>
        /// Create value view item with name
        /// </summary>
        /// <param name="name">Name of value view</param>
        public ValueViewItem(string name) { Name = name; }
        /// <summary>
        /// Create value view item with name and value
        /// </summary>
        /// <param name="name">Name of value view</param>
        /// <param name="value">value</param>
        public ValueViewItem(string name, object value) { Name = name; Value = value; }
    }
}
