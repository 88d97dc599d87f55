/*
 * Shows the cameras of a decoder's keyboard configuration as rows of controls and keeps those rows
 * in step with an in-memory value collection. LoadValues and SaveValues read and write the
 * keyboard configuration string and, when the device supports it, a camera-to-key mapping table.
 * InitGUI builds one row per camera from the collection, and OnValueChanged writes each user edit
 * back into the camera entry at that row. The Edit action opens a two-tree dialog. Scanned devices
 * on the left are dropped, double-clicked or deleted into numbered key slots on the right, and on
 * OK those slots replace the camera list and the rows are rebuilt. Device IDs that are not cached
 * yet are read asynchronously and filled into the rows once every reply has arrived.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs;

using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Control for Camera assignment.
    /// </summary>
    public class CmIpMatrixCamera : CmIpMatrixBase
    {
        /// <summary>
        /// Shared by every instance and built on first use by GetClassInfo.
        /// </summary>
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Created by Edit only while no network scan has finished yet. It ticks every second and
        /// is set back to null after it sees the first finished scan or when the dialog closes, so
        /// a later Edit can create a new one.
        /// </summary>
        private System.Timers.Timer m_updateNsListTimer;
        /// <summary>
        /// Devices whose cluster ID was not cached when InitGUI ran, mapped to the ID string once
        /// the read reply arrives. InitGUI clears it, so it only ever refers to the current rows.
        /// </summary>
        private Dictionary<IDevice, string> m_missingValues = new Dictionary<IDevice, string>();
        /// <summary>
        /// True only while the Edit dialog is showing. The timer callback checks it so that a tick
        /// after the dialog closed does not touch its trees.
        /// </summary>
        private bool m_editDialogLoaded = false;
        /// <summary>
        /// Number of outstanding cluster ID reads. LoadMissingValues adds one per request and each
        /// reply for a tracked device takes one away. Reaching zero triggers the refresh of the
        /// DeviceID cells.
        /// </summary>
        private int m_missingValuesRequestCount = 0;

        /// <summary>
        /// The target of the changed control is parsed into a row index and a field name, and the
        /// new value is written into the camera at that row. Changes are ignored until InitGUI has
        /// finished at least once, so values InitGUI assigns while building the rows are not taken
        /// as user edits.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (!m_guiInitialized)
            {
                return;
            }
            base.OnValueChanged(iDynControl);

            CmTarget t = ControlManagerTools.Parse(iDynControl);

            // Edit is a button, not a value. Its changed flag is reset and the dialog is opened,
            // so pressing it alone never marks the page as changed.
            if (t.Name == "Edit")
            {
                iDynControl.IsValueChanged = false;
                Edit();
                return;
            }

            // The page is marked changed before the camera lookup, so it is marked even when the
            // index has no camera.
            SetValueChanged();
            // t.Index is the row position. It matches because InitGUI numbers rows in the
            // enumeration order of Cameras.
            ConfKbdConfigCameraStr camera = m_valueCollection.KbdConfig.GetCameraByIndex(t.Index);
            if (camera == null)
            {
                return;
            }

            switch (t.Name)
            {
                // The map key is stored under the camera's Key, not its row index, and is parsed
                // as base 10. An entry is added when the key has none yet. Without a mapping table
                // the edit is dropped; InitGUI keeps this control disabled in that case anyway.
                case "MapKey":
                    if (m_valueCollection.KbdConfigCameraMapping == null)
                    {
                        return;
                    }
                    if (m_valueCollection.KbdConfigCameraMapping.Items.ContainsKey(camera.Key))
                        m_valueCollection.KbdConfigCameraMapping.Items[camera.Key] = iDynControl.ValueString.ToUInt16(10);
                    else
                        m_valueCollection.KbdConfigCameraMapping.Items.Add(camera.Key, iDynControl.ValueString.ToUInt16(10));
                    break;
                case "URL":
                    camera.URL = iDynControl.ValueString;
                    break;

                case "Line":
                    camera.Line = iDynControl.ValueString.ToByte();
                    break;

                case "Coder":
                    camera.Coder = iDynControl.ValueString.ToByte();
                    break;

                case "Preset":
                    camera.Preset = iDynControl.ValueString.ToByte();
                    break;

                // URL options are read as a dictionary, changed, and written back as a whole. tcp
                // hides Multicast and deletes its option. udp shows Multicast and forces both the
                // control and the option to "true". Any other value only updates the protocol
                // option.
                case "Protocol":
                    {
                        Dictionary<string, string> uo = camera.GetUrlOptions();
                        SetUrlOption(uo, "protocol", iDynControl.ValueString);
                        switch (iDynControl.ValueString)
                        {
                            case "tcp":
                                GetSlave(ControlManagerTools.ComposeTarget(t.Index, "Multicast")).Visible = false;
                                if (uo.ContainsKey("multicast"))
                                {
                                    uo.Remove("multicast");
                                }
                                break;
                            case "udp":
                                GetSlave(ControlManagerTools.ComposeTarget(t.Index, "Multicast")).Visible = true;
                                GetSlave(ControlManagerTools.ComposeTarget(t.Index, "Multicast")).ValueString = "true"; //set defaullt to "true"
                                SetUrlOption(uo, "multicast", "true");
                                break;
                        }
                        camera.SetUrlOptions(uo);
                        break;
                    }

                // The control's string is stored unchanged as the multicast option. The Protocol
                // branch keeps this control hidden under tcp.
                case "Multicast":
                    {
                        Dictionary<string, string> uo = camera.GetUrlOptions();
                        SetUrlOption(uo, "multicast", iDynControl.ValueString);
                        camera.SetUrlOptions(uo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the same static description for every instance.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// The attributes are not used; every call gives a fresh control.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmIpMatrixCamera();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmIpMatrixCamera();
        }

        /// <summary>
        /// Lazily builds the shared description. The same factory is registered under the name
        /// "cmipmatrixcamera" for both the desktop and the web control.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixcamera");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Always requests the keyboard configuration string (parameter 1) and the camera device
        /// count. The mapping table is requested only when the first target device reports a
        /// software version of at least 0x1060.
        /// </summary>
        public override void LoadValues()
        {
            List<KeyValuePair<OpCode, ushort>> ids = new List<KeyValuePair<OpCode, ushort>>();
            ids.Add(new KeyValuePair<OpCode, ushort>(OpCode.KeyboardConfigurationNSStr, 1));
            ids.Add(new KeyValuePair<OpCode, ushort>(OpCode.CountOfKeyboardCameraDevices, 0));
            if (IDynParentControl.IResourceView.Targets.Devices.Count() > 0)
            {
                var device = IDynParentControl.IResourceView.Targets.Devices.First();
                if (device != null && device.SWVersionInt >= 0x1060)
            {
                    ids.Add(new KeyValuePair<OpCode, ushort>(OpCode.CameraMapping, 0));
                }
            }
            LoadValues(ids);
        }

        /// <summary>
        /// Always writes the camera section of the keyboard configuration. The mapping table is
        /// written back only when one was loaded.
        /// </summary>
        public override void SaveValues()
        {
            List<RWValueContainer> ids = new List<RWValueContainer>();
            ids.Add(new RWValueContainer(OpCode.KeyboardConfigurationNSStrWrite, 1, m_valueCollection.KbdConfig.GetByteArray(ConfKbdConfig.TypeEn.Camera)));
            if (m_valueCollection.KbdConfigCameraMapping != null)
            {
                ids.Add(new RWValueContainer(OpCode.CameraMappingWrite, 0, m_valueCollection.KbdConfigCameraMapping.GetByteArray()));
            }
            SaveValues(ids);
        }

        /// <summary>
        /// Counts how often each non-zero map key occurs, and any count above one makes the data
        /// invalid. Example: mapped keys {3, 0, 3, 0, 5} give counts 3→2 and 5→1, so the result is
        /// false. Zeros are skipped, so any number of unmapped cameras is allowed.
        /// </summary>
        public override bool IsValidData()
        {
            bool valid = true;

            if (m_valueCollection.KbdConfigCameraMapping != null)
            {
                Dictionary<ushort, int> keyCount = new Dictionary<ushort, int>();
                foreach (ushort val in m_valueCollection.KbdConfigCameraMapping.Items.Values)
                {
                    if (val != 0)
                    {
                        int cnt;
                        if (keyCount.TryGetValue(val, out cnt))
                        {
                            keyCount[val] = cnt + 1;
                        }
                        else
                        {
                            keyCount.Add(val, 1);
                        }
                    }
                }
                foreach (KeyValuePair<ushort, int> p in keyCount)
                {
                    if (p.Value > 1)
                    {
                        valid = false;
                        break;
                    }
                }
            }

            string str = null;
            string tip = null;
            if (!valid)
            {
                tip = tr("Duplicate map keys are found. Keys need to be unique.");
            }
            SetStatus(ControlStatus.Error, tip, str);
            return valid;
        }

        /// <summary>
        /// Passed to GetStreamUriDialog and, through it, to CreateStreamURL. It is false when no
        /// device is set and true from software version 0x1101 of the configured device.
        /// </summary>
        private bool UseOnvifUrl
        {
            get
            {
                if (m_device == null)
                {
                    return false;
                }
                return m_device.SWVersionInt >= 0x1101;
            }
        }

        /// <summary>
        /// Builds the rows in two passes. First a value map with one entry per camera ("0", "1", …)
        /// is handed to SetValmapControls, which creates the row controls. Then each row is filled
        /// from its camera. Nothing is built when no device is set. Edit calls this again after
        /// every confirmed edit.
        /// </summary>
        protected override void InitGUI()
        {
            if (m_device == null)
            {
                return;
            }
            SuspendLayout();

            // Resets the pending-read tracking so that a rebuild never waits for replies that
            // belong to the previous rows.
            m_missingValues.Clear();
            m_missingValuesRequestCount = 0;

            // create value map
            ValueMapCreator vmc = new ValueMapCreator();
            int keyIndex = 0;
            foreach (ConfKbdConfigCameraStr camera in m_valueCollection.KbdConfig.Cameras)
            {
                vmc.Add(keyIndex.ToString());
                keyIndex++;
            }
            SetValmapControls(vmc.Create(1));

            keyIndex = 0;
            // set  values 
            foreach (ConfKbdConfigCameraStr camera in m_valueCollection.KbdConfig.Cameras)
            {
                // Key is display only. The slot number of the camera comes from its Key, not from
                // the row position.
                GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Key")).ValueString = camera.Key.ToString();
                IDynControl cmc = GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "MapKey"));
                if (m_valueCollection.KbdConfigCameraMapping != null)
                {
                    ushort v;
                    if (m_valueCollection.KbdConfigCameraMapping.Items.TryGetValue(camera.Key, out v))
                    {
                        cmc.ValueString = v.ToString();
                    }
                    else
                    {
                        cmc.ValueString = "0";
                    }
                }
                else
                {
                    // Without a mapping table the map key shows 0 and stays disabled, which
                    // matches OnValueChanged dropping MapKey edits in that case.
                    cmc.ValueString = "0";
                    cmc.AlwaysDisabled = true;
                }
                Url url = camera.GetUrl();
                GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "URL")).ValueString = url.URL;
                // The suffix is cleared so that the lookup by ID finds the device itself rather
                // than failing on the stream-specific part.
                Url bUrl = new Url(url.URL) {Suffix = null};
                IDevice device = DeviceManager.GetDeviceByUrlID(bUrl.ID);
                if (device != null)
                {
                    string camName = "";
                    // A device with several cameras is shown as "device / sub-device", with the
                    // sub-device picked by the camera's Line. If that line is not found, or the
                    // device has one camera, the plain device name is used.
                    if(device.Camera.Count > 1)
                    {
                        ISubDevice subDevice = null;
                        if(device.Camera.TryGetValue(camera.Line, out subDevice) && subDevice != null)
                        {
                            camName = device.Name + " / " + subDevice.Name;
                        }
                    }
                    if(string.IsNullOrEmpty(camName))
                    {
                        camName = device.Name;
                    }
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Name")).ValueString = camName;
                    string deviceID = "";
                    // For Rcpp devices the cluster ID comes from the cached device value. When it
                    // is not cached, the cell stays empty and the device is queued once for
                    // LoadMissingValues.
                    if(device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        RcpPlusValue rcpval = device.GetDeviceValue(RcpPlusCommand.HwClusterId);
                        if (rcpval != null)
                        {
                            deviceID = rcpval.GetString(0);
                            if (deviceID == null) deviceID = "";
                        }
                        else if (!m_missingValues.ContainsKey(device))
                        {
                            m_missingValues.Add(device, "");
                        }
                    }
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "DeviceID")).ValueString = deviceID;
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Type")).ValueString = device.TypeInfo.Name;
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "CTN")).ValueString = device.CTN;

                }
                GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Line")).ValueString = camera.Line.ToString();
                GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Coder")).ValueString = camera.Coder.ToString();
                // The coder cannot be edited for cameras whose option string contains "ONVIF".
                if (camera.URLOptions.Contains("ONVIF"))
                {
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Coder")).AlwaysDisabled = true;
                }
                GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Preset")).ValueString = camera.Preset.ToString();

                Dictionary<string, string> uo = camera.GetUrlOptions();
                string str;
                // ONVIF cameras have no protocol or multicast choice, so both controls are hidden.
                if (uo.TryGetValue("type", out str) && str == "ONVIF")
                {
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Protocol")).Visible = false;
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Multicast")).Visible = false;
                }
                else
                {
                    string scheme = camera.GetUrl().Protocol;
                    string protocol;
                    uo.TryGetValue("protocol", out protocol);
                    // With no stored protocol option, the URL scheme decides: http and https give
                    // tcp and rcpp gives udp. Any other scheme leaves the protocol null.
                    if (string.IsNullOrEmpty(protocol))
                    {
                        if (scheme == "http" || scheme == "https") protocol = "tcp";
                        else if (scheme == "rcpp") protocol = "udp";
                    }
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Protocol")).ValueString = protocol;
                    // Multicast stays empty under tcp. Otherwise a missing option defaults to
                    // "true", which is the same default the udp branch in OnValueChanged applies.
                    string multicast = "";
                    if (protocol == "tcp")
                    {
                        GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Multicast")).Visible = false;
                    }
                    else
                    {
                        uo.TryGetValue("multicast", out multicast);
                        if (string.IsNullOrEmpty(multicast)) multicast = "true"; //Default = true;
                    }
                    GetSlave(ControlManagerTools.ComposeTarget(keyIndex, "Multicast")).ValueString = multicast;
                }

                keyIndex++;
            }
            // The initialized flag is set only after every row is filled. The missing IDs are
            // requested last, so their replies always find the rows in place.
            ResumeLayout();
            m_guiInitialized = true;
            if (m_missingValues.Count > 0)
            {
                LoadMissingValues();
            }
        }

        /// <summary>
        /// Builds a left-tree entry whose tag is a new camera entry with key 0 and the device's
        /// URL. ONVIF devices get one node per device, with the URL ID as node ID and an empty CTN
        /// column. Other devices get one node per line, with ID "urlID|line", for example "abc|2",
        /// and a fifth column holding the line. Returns null for a null device.
        /// </summary>
        private CNode CreateNodeDevice(IDevice device, int line = 1)
        {
            if (device == null)
            {
                return null;
            }

            ConfKbdConfigCameraStr camera = new ConfKbdConfigCameraStr((byte)line, 1, 0, device.URL.URL, 0);
            if (device.OnvifDeviceClass != null)
            {
                camera.IsONVIF = true;
            }
            CNode node = null;

            if (device.OnvifDeviceClass != null)
            {
                node = new CNode(device.Name, device.URL.ID, camera)
                {
                    ColText = new SortedList<int, string>() 
                    { { 0, device.Name }, 
                      { 1, device.URL.ID }, 
                      { 2, device.TypeStringOEM },
                      { 3, "" }
                    },
                };
            }
            else
            {
                node = new CNode(GetCameraName(device, line), device.URL.ID + "|" + line.ToString(), camera)
                {
                    ColText = new SortedList<int, string>() 
                    { { 0, GetCameraName(device, line) }, 
                      { 1, device.URL.ID }, 
                      { 2, device.TypeStringOEM },
                      { 3, device.CTN },
                      { 4, line.ToString() }
                    },
                };
            }

            return node;
        }

        /// <summary>
        /// Builds a right-tree slot. The node text and column 0 are the slot number, column 1 is
        /// the camera name, and the tag holds the slot's camera entry.
        /// </summary>
        private CNode CreateNodeCamera(string id, ushort index, string name, object tag)
        {
            return new CNode(index.ToString(), id, tag)
            {
                ColText = new SortedList<int, string>() 
                    { { 0, index.ToString() }, 
                      { 1, name }
                    },
            };
        }

        /// <summary>
        /// An empty URL marks the slot as free. Double-click looks for such slots, and Edit drops
        /// them when saving.
        /// </summary>
        private ConfKbdConfigCameraStr CreateDefaultKbdConfigCamera(ushort key)
        {
            return new ConfKbdConfigCameraStr(1, 1, 0, "", key);
        }

        /// <summary>
        /// Fills TargetUrl and UrlOptions of the chosen stream. Without ONVIF URL support the
        /// target is the RTSP URL itself and the options are only "type=ONVIF". With support the
        /// target becomes the device's HTTP URI, preferring rtspInfo.Secure and falling back to the
        /// other scheme when empty. The options gain the transport protocol and profile token, for
        /// example "type=ONVIF onvifTransportProtocol=UDP onvifProfileToken=p1". The credentials
        /// always come from the device URL.
        /// </summary>
        public static void CreateStreamURL(IDevice device, RtspStreamInfo rtspInfo, bool useOnvifUrl)
        {
            Url url = new Url(rtspInfo.RtspUrl);
            string urlOptions = "type=ONVIF";
            if (useOnvifUrl)
            {
                urlOptions += " " + string.Format("onvifTransportProtocol={0} onvifProfileToken={1}", rtspInfo.Protocol, rtspInfo.ProfileToken);
            }
            if(useOnvifUrl)
            {
                string deviceUrl = device.OnvifDeviceClass.GetDeviceHttpURI(rtspInfo.Secure);
                    if (string.IsNullOrEmpty(deviceUrl))
                    {
                        deviceUrl = device.OnvifDeviceClass.GetDeviceHttpURI(!rtspInfo.Secure);
                    }
                url = new Url(deviceUrl);
            }
            if (device != null)
            {
                url.Username = device.URL.Username;
                url.SecurePassword = device.URL.SecurePassword;
            }

            rtspInfo.TargetUrl = url;
            rtspInfo.UrlOptions = urlOptions;
        }

        /// <summary>
        /// Works on a copy built from ValueArray with the same Key, so changes made in the dialog
        /// never touch the configuration until Edit saves on OK. When a stream target is given, the
        /// copy becomes ONVIF and gets that URL and its options. The URL string reaches SetUrl only
        /// inside the UseUnsafe callback.
        /// </summary>
        private ConfKbdConfigCameraStr CopyKbdConfigCamera(IDevice device, ConfKbdConfigCameraStr camera, RtspStreamInfo rtspInfo = null)
        {
            ConfKbdConfigCameraStr kbdc = new ConfKbdConfigCameraStr(camera.ValueArray, camera.Key);
            if (rtspInfo != null && rtspInfo.TargetUrl != null)
            {
                kbdc.IsONVIF = true;
                rtspInfo.TargetUrl.UseUnsafe(delegate(string u)
                {
                    kbdc.SetUrl(u, rtspInfo.UrlOptions);
                });
            }
            return kbdc;
        }

        /// <summary>
        /// Splits a "urlID|line" tag as built by CreateNodeDevice. It returns false for a null or
        /// empty tag or any tag without exactly two parts, and leaves both ref arguments unchanged
        /// in those cases.
        /// </summary>
        private bool ParseNodeTag(object oTag, ref string urlID, ref string line)
        {
            if (oTag == null)
            {
                return false;
            }
            string tag = oTag.ToString();
            if (string.IsNullOrEmpty(tag))
            {
                return false;
            }
            string[] sa = tag.Split("|".ToCharArray());
            if (sa.Length != 2)
            {
                return false;
            }
            urlID = sa[0];
            line = sa[1];
            return true;
        }

        /// <summary>
        /// Shows the stream selection dialog modally. It returns null for non-ONVIF devices or when
        /// the dialog is not confirmed with OK, and callers then ignore the drop or double-click.
        /// </summary>
        private RtspStreamInfo GetRtspStream(IDevice device)
        {
            if (device == null || device.OnvifDeviceClass == null)
            {
                return null;
            }
            using (GetStreamUriDialog getStreamUriDialog = new GetStreamUriDialog(device, m_device, UseOnvifUrl))
            {
                IxdalinDialog.SetStartPosition(getStreamUriDialog);
                if (getStreamUriDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return null;
                }

                return getStreamUriDialog.RtspInfo;
            }
        }

        /// <summary>
        /// Sets or adds the option, so callers need not check whether the key already exists.
        /// </summary>
        private void SetUrlOption(Dictionary<string, string> urlOptions, string key, string val)
        {
            if (urlOptions.ContainsKey(key))
            {
                urlOptions[key] = val;
            }
            else
            {
                urlOptions.Add(key, val);
            }
        }

        /// <summary>
        /// Runs the camera assignment dialog. Nodes are copied from the configuration into the two
        /// trees, the user rearranges them through the three editor handlers, and on OK the right
        /// tree's slots become the new camera list. Cancel leaves the configuration untouched.
        /// </summary>
        private void Edit()
        {
            DoubleTreeEditorDialog dlg =
                new DoubleTreeEditorDialog(
                    new InitialParams(ControlCapabilitiesEn.CommitMoves | ControlCapabilitiesEn.CommitCopies, null),
                    new InitialParams(ControlCapabilitiesEn.CreateLabel, null))
                {
                    Width = 1050,
                    Text = tr("Edit camera list")
                };
            dlg.Editor.SplitContainer.SplitterDistance = 750;
            dlg.Editor.LabelLeft.Text = tr("Available devices");
            dlg.Editor.LabelRight.Text = tr("Allocated devices");

            dlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
            dlg.Editor.treeKeyUp += Editor_treeKeyUp;
            dlg.Editor.treeMouseDoubleClick += Editor_treeMouseDoubleClick;

            // configure left tree
            dlg.Editor.TreeControlLeft.TreeView.MultiSelect = true;
            dlg.Editor.TreeControlLeft.AllowDrop = true;
            dlg.Editor.TreeControlLeft.DragDropEnabled = false;
            dlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            dlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
            List<KeyValuePair<string, int>> cH = new List<KeyValuePair<string, int>>();
            cH.Add(new KeyValuePair<string, int>(tr("Name"), -35));
            cH.Add(new KeyValuePair<string, int>(tr("URL"), -20));
            cH.Add(new KeyValuePair<string, int>(tr("Type"), -35));
            cH.Add(new KeyValuePair<string, int>(tr("CTN"), -10));
            cH.Add(new KeyValuePair<string, int>(tr("Line"), -9));
            dlg.Editor.TreeControlLeft.AddColumnHeads(cH);
            dlg.Editor.TreeControlLeft.AddSortComparer("IpAddressAdvTreeComparer", 1);

            // configure right tree
            dlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
            dlg.Editor.TreeControlRight.AllowDrop = true;
            dlg.Editor.TreeControlRight.DragDropEnabled = false;
            dlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            cH.Clear();
            cH.Add(new KeyValuePair<string, int>(tr("No"), -20));
            cH.Add(new KeyValuePair<string, int>(tr("Name"), -80));
            dlg.Editor.TreeControlRight.AddColumnHeads(cH);

            List<CNode> nodes = new List<CNode>();

            // load camera list
            for (ushort keyIndex = 1; keyIndex <= 128; keyIndex++)
            {
                ConfKbdConfigCameraStr camera = m_valueCollection.KbdConfig.GetCameraByKey(keyIndex);
                if (camera != null)
                {
                    string camName = GetCameraName(camera);
                    if (keyIndex > m_valueCollection.LicensedChannelsInDecoderGroup)
                    {
                        camName += " " + tr("<Out of range>");
                    }
                    nodes.Add(CreateNodeCamera(keyIndex.ToString(), keyIndex, camName, CopyKbdConfigCamera(null, camera)));
                }
                else
                {
                    if (keyIndex <= m_valueCollection.LicensedChannelsInDecoderGroup)
                    {
                        nodes.Add(CreateNodeCamera(keyIndex.ToString(), keyIndex, "", CreateDefaultKbdConfigCamera(keyIndex)));
                    }
                }
            }
            dlg.Editor.TreeControlRight.AddNodes(nodes, true);

            AddNodesToNsTree(dlg.Editor.TreeControlLeft);
            m_editDialogLoaded = true;
            // When no network scan has finished yet, a timer waits for the first one and then
            // rebuilds the left tree. The timer is stopped and cleared before the rebuild, so the
            // rebuild happens once. The rebuild is marshalled to the UI thread with Invoke because
            // Elapsed runs on a worker thread.
            if(NetworkScanRcpPlusDevices.DateTimeOfLastScan == DateTime.MinValue && m_updateNsListTimer == null)
            {
                m_updateNsListTimer = new System.Timers.Timer(1000);
                m_updateNsListTimer.Elapsed += (s, e) => 
                {
                    if (!m_editDialogLoaded) return;
                    if(NetworkScanRcpPlusDevices.DateTimeOfLastScan != DateTime.MinValue)
                    {
                        m_updateNsListTimer.Stop();
                        m_updateNsListTimer.Dispose();
                        m_updateNsListTimer = null;
                        dlg.Editor.Invoke((MethodInvoker)delegate
                        {
                            dlg.Editor.TreeControlLeft.RemoveNodes();
                            AddNodesToNsTree(dlg.Editor.TreeControlLeft);
                        });
                    }
                };
                m_updateNsListTimer.Start();
            }

            // show dialog
            List<CNode> l = null;
            // ShowDialog blocks until the dialog closes. The slots are taken only on OK, so Cancel
            // leaves l null and returns below.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                l = dlg.Editor.TreeControlRight.GetNodes();
            }

            // Cleared before disposal so that a timer tick still pending does not touch the
            // disposed trees.
            m_editDialogLoaded = false;
            System.Timers.Timer pendingTimer = m_updateNsListTimer;
            m_updateNsListTimer = null;
            if (pendingTimer != null)
            {
                pendingTimer.Stop();
                pendingTimer.Dispose();
            }
            dlg.Dispose();
            if (l == null)
            {
                return;
            }

            // save list back to keyboard camera config
            m_valueCollection.KbdConfig.Cameras.Clear();
            foreach (CNode n in l)
            {
                ConfKbdConfigCameraStr camera = (ConfKbdConfigCameraStr)n.Tag;
                if (!string.IsNullOrEmpty(camera.URL))
                {
                    m_valueCollection.KbdConfig.Cameras.Add(new ConfKbdConfigCameraStr(camera.ValueArray, n.ID.ToUInt16(10)));
                }
            }

            // remap keyboard camera mapping
            if (m_valueCollection.KbdConfigCameraMapping != null)
            {
                List<ushort> oldKeyList = new List<ushort>();
                foreach (ConfKbdConfigCameraStr camera in m_valueCollection.KbdConfig.Cameras)
                {
                    oldKeyList.Add(camera.Key);
                }
                m_valueCollection.KbdConfigCameraMapping.Remap(oldKeyList);
            }
            // The rows are rebuilt from the new list before the page is marked changed.
            InitGUI();
            SetValueChanged();
        }

        /// <summary>
        /// Lists every known device except IpMatrix devices that have cameras. ONVIF devices get
        /// one node each, and only when this decoder's software version is at least 0x1100. Other
        /// devices get one node per sub-camera, using its ID as the line, so a non-ONVIF device
        /// with no cameras adds nothing. The nodes are sorted descending by column 1, the URL.
        /// </summary>
        private void AddNodesToNsTree(DynTreeControl tree)
        {
            // setup network scan pattern
            List<CNode> nodes = new List<CNode>();

            foreach (IDevice d in DeviceManager.GetDevicesArr())
            {
                if (d.Type != DeviceType.IpMatrix || d.Camera.Count == 0)
                {
                    if(d.OnvifDeviceClass != null)
                    {
                        if (m_device.SWVersionInt >= 0x1100)
                        {
                            nodes.Add(CreateNodeDevice(d));
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<int, ISubDevice> kp in d.Camera)
                        {
                            nodes.Add(CreateNodeDevice(d, kp.Value.ID));
                        }
                    }
                }
            }
            tree.AddNodes(nodes, true);
            tree.Sort(1, DevComponents.AdvTree.eSortDirection.Descending);
        }

        /// <summary>
        /// Decides the outcome for each dragged node. The destination node's ID gives the first
        /// slot, and each further node takes the next one. Example: three nodes dropped on slot 5
        /// fill slots 5, 6 and 7. With no destination node, i stays -1 and every drop into the
        /// right tree is ignored.
        /// </summary>
        List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            List<DragDropHandleNodesResult> resultList = new List<DragDropHandleNodesResult>();

            int i = -1;
            if (e.DestinationNode != null)
            {
                i = e.DestinationNode.ID.ToUInt16(10);
            }

            foreach (CNode movedNode in e.SourceNodes)
            {
                // create default result
                DragDropHandleNodesResult resultEntry = new DragDropHandleNodesResult(movedNode);
                resultList.Add(resultEntry);

                ConfKbdConfigCameraStr camera = (ConfKbdConfigCameraStr)movedNode.Tag;

                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    IDevice device = null;
                    RtspStreamInfo rtspInfo = null;
                    // An ONVIF drop needs a stream choice, and the dialog can ask for only one at
                    // a time, so a multi-node ONVIF drag is ignored. Cancelling the dialog ignores
                    // the node.
                    if (camera.IsONVIF)
                    {                        
                        if (e.SourceNodes.Count != 1)
                        {
                            resultEntry.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                            continue;
                        }

                        device = DeviceManager.GetDeviceByUrlID(camera.GetUrl().ID);
                        if (device != null && device.OnvifDeviceClass != null && camera.IsONVIF)
                        {
                            rtspInfo = GetRtspStream(device);
                            if (rtspInfo == null)
                            {
                                resultEntry.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                                continue;
                            }
                        }
                    }

                    if (i < 0)
                    {
                        resultEntry.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }

                    // No node with this ID exists when consecutive drops run past the last slot,
                    // for example beyond the licensed count, and the extra nodes are ignored.
                    CNode destinationNode = e.DestinationTree.GetNode(i.ToString());
                    if (destinationNode == null)
                    {
                        resultEntry.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }

                    if(device == null) device = DeviceManager.GetDeviceByUrlID(camera.GetUrl().ID);
                    string camName = camera.GetUrl().ID;

                    if (device != null)
                    {
                        if(rtspInfo != null)
                        {
                            camName = rtspInfo.ProfileName + ", " + rtspInfo.ProtocolName;
                        }
                        else
                        {
                            camName = GetCameraName(device, Convert.ToInt32(camera.Line));
                        }
                        // An empty name or the generic "Camera 1" is replaced by the URL ID, which
                        // tells cameras apart.
                        if (string.IsNullOrEmpty(camName) || camName == "Camera 1") camName = camera.GetUrl().ID;
                    }
                    resultEntry.NewDestinationNode = CreateNodeCamera(destinationNode.ID, (ushort)i, camName, CopyKbdConfigCamera(device, camera, rtspInfo));
                    resultEntry.ReplaceDestinationNode = destinationNode;

                    // A move within the right tree leaves a free slot behind with the old key. A
                    // drop from the left keeps the device available for further assignments.
                    if (e.SourceTree.Name == "TreeControlRight")
                    {
                        // moved from right tree into right tree -> remove old node
                        ushort idIndex = movedNode.ID.ToUInt16(10);
                        resultEntry.NewSourceNode = CreateNodeCamera(idIndex.ToString(), idIndex, "", CreateDefaultKbdConfigCamera(camera.Key));
                        resultEntry.ReplaceSourceNode = movedNode;
                    }
                    else
                    {
                        // moved from left tree into right tree -> keep old node
                        resultEntry.RemoveSourceNode = false;
                    }

                    // Only nodes dropped into the right tree advance the slot.
                    i++;
                }
                else
                {
                    // A node dragged back to the left tree is not added there. Its right-tree slot
                    // is replaced by a free slot with the same key, which removes the camera from
                    // the list.
                    ushort idIndex = movedNode.ID.ToUInt16(10);
                    resultEntry.NewSourceNode = CreateNodeCamera(idIndex.ToString(), idIndex, "", CreateDefaultKbdConfigCamera(camera.Key));
                    resultEntry.ReplaceSourceNode = movedNode;
                }
            }
            return resultList;
        }

        /// <summary>
        /// Delete on the right tree turns each selected slot into a free slot with the same key. It
        /// does nothing on the left tree or for other keys.
        /// </summary>
        private void Editor_treeKeyUp(DoubleTreeEditor editor, DynTreeControl tree, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete || tree.Name != "TreeControlRight")
            {
                return;
            }
            
            foreach (CNode node in tree.GetSelectedNodes())
            {
                if (node.Tag != null && !String.IsNullOrEmpty(node.Tag.ToString()))
                {
                    ConfKbdConfigCameraStr camera = (ConfKbdConfigCameraStr)node.Tag;
                    CNode newNode = CreateNodeCamera(node.ID, node.ID.ToUInt16(10), "", CreateDefaultKbdConfigCamera(camera.Key));
                    tree.ReplaceNode(node, newNode);
                }
            }
        }

        /// <summary>
        /// Double-clicking on the left assigns the first selected device to the first free slot in
        /// right-tree order. When no slot is free, nothing happens. ONVIF devices first need a
        /// stream choice, and cancelling that dialog aborts the assignment.
        /// </summary>
        private void Editor_treeMouseDoubleClick(DoubleTreeEditor editor, DynTreeControl tree, MouseEventArgs e)
        {
            if (tree.Name != "TreeControlLeft")
            {
                return;
            }

            List<CNode> selectedNodes = tree.GetSelectedNodes();
            if (selectedNodes.Count == 0)
            {
                return;
            }

            ConfKbdConfigCameraStr camera = (ConfKbdConfigCameraStr)selectedNodes[0].Tag;
            IDevice device = DeviceManager.GetDeviceByUrlID(camera.GetUrl().ID);
            RtspStreamInfo rtspInfo = null;
            if(device != null && device.OnvifDeviceClass != null && camera.IsONVIF)
            {
                rtspInfo = GetRtspStream(device);
                if (rtspInfo == null)
                {
                    return;
                }
            }

            foreach (CNode rootNode in editor.TreeControlRight.GetNodes())
            {
                if (String.IsNullOrEmpty(((ConfKbdConfigCameraStr)rootNode.Tag).URL))
                {
                    int i = rootNode.ID.ToUInt16(10);
                    string camName = camera.GetUrl().ID;
                    if (device != null)
                    {
                        if(rtspInfo != null)
                        {
                            camName = rtspInfo.ProfileName + ", " + rtspInfo.ProtocolName;
                        }
                        else
                        {
                            camName = GetCameraName(device, Convert.ToInt32(camera.Line));
                        }

                        if (string.IsNullOrEmpty(camName) || camName == "Camera 1") camName = camera.GetUrl().ID;
                    }
                    CNode newNode = CreateNodeCamera(rootNode.ID, (ushort)i, camName, CopyKbdConfigCamera(device, camera, rtspInfo));
                    editor.TreeControlRight.ReplaceNode(rootNode, newNode);
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one read per queued device. The counter is raised before each request, so the
        /// refresh waits for all of them.
        /// </summary>
        private void LoadMissingValues()
        {
            foreach (var kvp in m_missingValues)
            {
                m_missingValuesRequestCount++;
                kvp.Key.ReadDeviceValue("rcpp:00251430n0",
                    GetValueOptions(ValueResponseMissingValues));
            }
        }

        /// <summary>
        /// Handles one read reply. Replies are dropped while the control is frozen, when they carry
        /// another non-zero session ID, or when no Sync object exists. A session ID of 0 is
        /// accepted. Only replies for queued devices lower the counter, and a null value is stored
        /// as "".
        /// </summary>
        public void ValueResponseMissingValues(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (vo.SessionID != 0 && vo.SessionID != IDynParentControl.SessionID)
            {
                return;
            }

            if (IDynParentControl.Sync == null)
            {
                return;
            }

            if (m_missingValues.ContainsKey(vo.Device))
            {
                m_missingValuesRequestCount--;
                m_missingValues[vo.Device] = val != null ? val.ToString() : "";
            }

            // Once no read is pending, the DeviceID cells are updated on the UI thread through
            // Sync.BeginInvoke. Rows are matched by position in Cameras, the same order InitGUI
            // used, and each row's device is looked up by its URL ID without the suffix.
            if (m_missingValuesRequestCount == 0)
            {
                MethodInvoker del = () =>
                {
                    SuspendLayout();
                    int i = 0;
                    foreach (ConfKbdConfigCameraStr camera in m_valueCollection.KbdConfig.Cameras)
                    {
                        Url url = new Url(camera.GetUrl().URL) { Suffix = null };
                        IDevice device = DeviceManager.GetDeviceByUrlID(url.ID);
                        string deviceID;
                        if (device != null && m_missingValues.TryGetValue(device, out deviceID))
                        {
                            GetSlave(ControlManagerTools.ComposeTarget(i, "DeviceID")).ValueString = deviceID;
                        }
                        i++;
                    }
                    ResumeLayout();
                };
                IDynParentControl.Sync.BeginInvoke(del, null);
            }
        }
        
        /// <summary>
        /// Carries the stream chosen in GetStreamUriDialog to CreateStreamURL and
        /// CopyKbdConfigCamera, which turn it into the URL and options of a camera entry.
        /// </summary>
        public class RtspStreamInfo
        {
            public bool IsValid
            {
                get
                {
                    // Valid only when the RTSP URL, the profile token and the transport protocol
                    // are all non-empty.
                    return !String.IsNullOrEmpty(RtspUrl) && !String.IsNullOrEmpty(ProfileToken) && !String.IsNullOrEmpty(Protocol);
                }
            }

            public string RtspUrl = "";
            public string UrlOptions = "";
            public string ProfileName = "";
            public string ProfileToken = "";
            public string ProtocolName = "";
            public string Protocol = "";
            /// <summary>
            /// Stays null until CreateStreamURL sets it. CopyKbdConfigCamera applies the ONVIF URL
            /// only when it is set.
            /// </summary>
            public Url TargetUrl;
            /// <summary>
            /// Selects which device HTTP URI CreateStreamURL tries first; the other scheme is the
            /// fallback.
            /// </summary>
            public bool Secure;
        }
    }       
    
}
