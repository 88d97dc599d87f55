/*
 * Base for settings pages that configure an IP video-matrix decoder device over the remote device
 * protocol. A load resets the page state and sends one read request per operation code and numeric
 * descriptor. AddValue decodes each answer into the shared ValueCollection and counts it before
 * CheckReceiveStatus runs. When loading completes, OnValuesLoaded hands over to InitGUI or
 * OnValuesReceived, which subclasses override to build or refresh their controls. SaveValues
 * writes prepared containers back to the same device, and OnValuesSaved can then reload the
 * resource view. The first LoadValues overload picks the device, so it must run before the
 * container-based load and save calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmIpMatrixBase : DynControlManager<object>
    {
        /// <summary>
        /// Identifiers for the page's controls, grouped into general settings and list-view
        /// actions.
        /// </summary>
        public class CIDs
        {
            // Allgemein
            public const string IP = "IP";
            public const string Screens = "Screens";
            public const string MonitorStartkey = "MonitorStartkey";
            public const string MonitorMaxNumber = "MonitorMaxNumber";
            public const string MapKey = "MapKey";
            public const string URL = "URL";
            public const string Name = "Name";
            public const string DeviceID = "DeviceID";
            public const string Type = "Type";
            public const string CTN = "CTN";
            public const string Line = "Line";
            public const string Coder = "Coder";
            public const string Preset = "Preset";
            public const string Protocol = "Protocol";
            public const string Multicast = "Multicast";
            public const string Cameras = "Cameras";
            public const string Duration = "Duration";
            public const string Info = "Info";
            public const string Display = "Display";
            public const string Layout = "Layout";
            public const string Monitor = "Monitor";
            public const string MonSrcIsSequence = "MonSrcIsSequence";
            public const string CameraOrSequence = "CameraOrSequence";
            public const string Key = "Key";

            // ListView
            public const string Add = "Add";
            public const string Remove = "Remove";
            public const string Edit = "Edit";
            public const string EditCameras = "EditCameras";
            public const string ShowTextOverlays = "ShowTextOverlays";
            public const string SetMaster = "SetMaster";
        }

        /// <summary>
        /// Number of decoder video outputs. It is 2 by default and for MCP200/MCP300, and 4 for
        /// MCP400/MCP500. Other device types keep the previous value.
        /// </summary>
        public int MaxVideoOutputCount { get; private set; } = 2;
        /// <summary>
        /// Set by the first LoadValues overload from the single selected target. While it is null,
        /// the container-based LoadValues and SaveValues return without sending anything.
        /// </summary>
        protected IDevice m_device;
        protected ValueCollection m_valueCollection = new ValueCollection();
        /// <summary>
        /// When true, the next completed save reloads the resource view once, and OnValuesSaved
        /// then clears it.
        /// </summary>
        protected bool m_reloadResourceView = false;
        /// <summary>
        /// Chooses the path in OnValuesLoaded: true runs InitGUI, false runs OnValuesReceived.
        /// </summary>
        protected bool m_receiveValuesDone = true;
        protected bool m_guiInitialized = false;
        protected ChangedControlsCollection m_changedControls = new ChangedControlsCollection();

        public CmIpMatrixBase()
        {
            m_control = new object();
        }

        static protected string tr(string text)
        {
            return Translator.Translate("CmIpMatrixBase", text);
        }
        /// <summary>
        /// Decoded device values for one load. Clear restores the same empty defaults that the
        /// field initialisers give.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public int NumberOfDecoders = 0;
            public int LicensedChannelsInDecoderGroup = 0;
            public RcppDeviceIpAddress DeviceIpAddress = null;
            public ConfKbdConfigCameraMapping KbdConfigCameraMapping = null;
            public bool Reconnect = false;
            public byte DHCP = 0;

            public void Clear()
            {
                DecoderGroup = new ConfDecoderGroup(null);
                PasswordCamera = "";
                PasswordKbd = "";
                KbdConnectParams = new ConfKbdConnectParams(null);
                KbdConfig = new ConfKbdConfig(null);
                NumberOfDecoders = 0;
                LicensedChannelsInDecoderGroup = 0;
                DecoderLayoutList.Clear();
                DecoderLayout.Clear();
                KbdConnectCamera.Clear();
                KbdConnectSalvo.Clear();
                Reconnect = false;
                DeviceIpAddress = null;
                KbdConfigCameraMapping = null;
                DHCP = 0;
            }

            /// <summary>
            /// Looks up the decoder at decoderIndex. When the index is past the end of the group,
            /// it falls back to a null decoder, which counts as one screen.
            /// </summary>
            public int GetCoderCountPerScreen(int decoderIndex)
            {
                ConfDecoderGroupItem decoder = null;
                if (DecoderGroup.Items.Count > decoderIndex)
                {
                    decoder = DecoderGroup.Items[decoderIndex];
                }
                return GetCoderCountPerScreen(decoder);
            }

            /// <summary>
            /// Spreads the decoder count evenly over the decoder's screens using integer division.
            /// For example, 8 decoders on 2 screens give 4, and 9 on 2 also give 4. A null decoder,
            /// or a screen count of 0 or less, counts as 1 screen, so 8 decoders give 8.
            /// </summary>
            public int GetCoderCountPerScreen(ConfDecoderGroupItem decoder)
            {
                int numberOfScreens = (decoder == null ? 1 : decoder.Screens);
                if (numberOfScreens <= 0)
                {
                    numberOfScreens = 1;
                }
                return NumberOfDecoders / numberOfScreens;
            }

            public ConfDecoderGroup DecoderGroup = new ConfDecoderGroup(null);
            public string PasswordCamera = "";
            public string PasswordKbd = "";
            public ConfKbdConnectParams KbdConnectParams = new ConfKbdConnectParams(null);
            public ConfKbdConfig KbdConfig = new ConfKbdConfig(null);
            /// <summary>
            /// These four dictionaries are keyed by the numeric descriptor the value arrived with.
            /// The layout-list and layout entries hold one value per descriptor, while the keyboard
            /// connect entries collect every item received for a descriptor.
            /// </summary>
            public Dictionary<int, ConfDecoderLayoutList> DecoderLayoutList = new Dictionary<int, ConfDecoderLayoutList>();
            public Dictionary<int, UInt16> DecoderLayout = new Dictionary<int, UInt16>();
            public Dictionary<int, List<KdbConnectItem>> KbdConnectCamera = new Dictionary<int, List<KdbConnectItem>>();
            public Dictionary<int, List<KdbConnectItem>> KbdConnectSalvo = new Dictionary<int, List<KdbConnectItem>>();
        }

        /// <summary>
        /// One read or write request: an operation code and numeric descriptor, plus the value to
        /// send and its protocol data type. The data type stays None unless it is given.
        /// </summary>
        public class RWValueContainer
        {
            public OpCode OpCode;
            public ushort NumDesc;
            public object Value;
            public RcppDataType DataType = RcppDataType.None;

            public RWValueContainer(OpCode opCode, ushort numDesc)
            {
                OpCode = opCode;
                NumDesc = numDesc;
            }

            public RWValueContainer(OpCode opCode, ushort numDesc, object value, RcppDataType dataType = RcppDataType.None)
            {
                OpCode = opCode;
                NumDesc = numDesc;
                Value = value;
                DataType = dataType;
            }
        }

        public class KdbConnectItem
        {
            public ushort MonitorKey { get; private set; }
            public ushort CameraSalvoKey { get; private set; }

            /// <summary>
            /// Reads two 16-bit keys from a 4-byte record: the monitor key from bytes 0-1 and the
            /// camera or salvo key from bytes 2-3. A null array, or any other length, leaves both
            /// keys at 0.
            /// </summary>
            public KdbConnectItem(byte[] arr)
            {
                if (arr == null || arr.Length != 4)
                {
                    return;
                }

                MonitorKey = ConvertArray.ToUInt16(arr, 0);
                CameraSalvoKey = ConvertArray.ToUInt16(arr, 2);
            }
        }

        /// <summary>
        /// Reads the given operation code and numeric descriptor pairs from the device. Nothing
        /// happens unless exactly one target device is selected.
        /// </summary>
        protected void LoadValues(List<KeyValuePair<OpCode, ushort>> commands)
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1)
            {
                return;
            }

            // Reset runs before any request, so values from a previous load and the
            // GUI-initialised flag are cleared before new answers arrive.
            Reset();

            BeginLoad();
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();

            if (m_device == null)
            {
                return;
            }

            switch (m_device.Type)
            {
                case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MCP200:
                case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MCP300:
                    MaxVideoOutputCount = 2;
                    break;
                case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MCP400:
                case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MCP500:
                    MaxVideoOutputCount = 4;
                    break;
            }

            foreach (KeyValuePair<OpCode, ushort> pair in commands)
            {
                m_requestCount++;
                m_device.ReadDeviceValue(pair.Key, pair.Value, GetValueOptions());
            }

            EndLoad();
        }

        /// <summary>
        /// Reads requests that carry a value and a data type. This overload skips the device-type
        /// check and Reset, so it adds to values already collected and needs m_device set by an
        /// earlier load.
        /// </summary>
        protected void LoadValues(List<RWValueContainer> values)
        {
            if (m_device == null)
            {
                return;
            }

            BeginLoad();

            foreach (RWValueContainer value in values)
            {
                m_requestCount++;
                m_device.ReadDeviceValue(value.OpCode, value.NumDesc, value.Value, value.DataType, GetValueOptions());
            }

            EndLoad();
        }

        /// <summary>
        /// Writes each container's value under its operation code and numeric descriptor. The
        /// container's data type is not used here.
        /// </summary>
        protected void SaveValues(List<RWValueContainer> values)
        {
            if (m_device == null)
            {
                return;
            }

            BeginSave();
            foreach (RWValueContainer value in values)
            {
                m_requestCount++;
                m_device.WriteDeviceValue(value.OpCode, value.NumDesc, value.Value, GetValueOptions());
            }

            EndSave();
        }

        /// <summary>
        /// Besides the base reset, empties the value collection and marks the GUI as not yet
        /// initialised.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_valueCollection.Clear();
            m_guiInitialized = false;
        }

        /// <summary>
        /// Decodes one answer from the device into the value collection, choosing the field by the
        /// operation code encoded in id. Answers without value options are ignored entirely.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (vo == null)
            {
                return;
            }

            int rcppNumDescr = RcpPlusValue.GetRcppNumDescr(id);
            List<KdbConnectItem> list = null;

            // Each recognised operation code raises ReceivedCount by one. Unknown codes change
            // nothing but still reach CheckReceiveStatus below.
            switch (RcpPlusValue.GetOpCode(id))
            {
                case OpCode.ConfDecoderGroup:
                    m_valueCollection.DecoderGroup = new ConfDecoderGroup((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfPasswordCamera:
                    m_valueCollection.PasswordCamera = (val == null ? "" : val.ToString());
                    ReceivedCount++;
                    break;
                case OpCode.ConfPasswordKbd:
                    m_valueCollection.PasswordKbd = (val == null ? "" : val.ToString());
                    ReceivedCount++;
                    break;
                case OpCode.ConfKbdConnectParams:
                    m_valueCollection.KbdConnectParams = new ConfKbdConnectParams((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfKbdConfig:
                    m_valueCollection.KbdConfig = new ConfKbdConfig((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfNumberOfDecoders:
                    m_valueCollection.NumberOfDecoders = GuardedConvert.ToInt32(val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfLicensedChannelsInDecoderGroup:
                    m_valueCollection.LicensedChannelsInDecoderGroup = GuardedConvert.ToInt32(val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfDecoderLayoutList:
                    // Dictionary.Add throws if the same numeric descriptor arrives twice in one
                    // load. Reset empties these dictionaries between loads.
                    m_valueCollection.DecoderLayoutList.Add(rcppNumDescr, new ConfDecoderLayoutList((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCode.ConfDecoderLayout:
                    m_valueCollection.DecoderLayout.Add(rcppNumDescr, ConvertArray.ToUInt16((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCode.ConfKbdConnectCamera:
                    list = null;
                    // Several answers can share a numeric descriptor. The first one creates the
                    // list, and later ones are appended in arrival order.
                    if (!m_valueCollection.KbdConnectCamera.TryGetValue(rcppNumDescr, out list))
                    {
                        list = new List<KdbConnectItem>();
                        m_valueCollection.KbdConnectCamera.Add(rcppNumDescr, list);
                    }
                    list.Add(new KdbConnectItem((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCode.ConfKbdConnectSalvo:
                    list = null;
                    if (!m_valueCollection.KbdConnectSalvo.TryGetValue(rcppNumDescr, out list))
                    {
                        list = new List<KdbConnectItem>();
                        m_valueCollection.KbdConnectSalvo.Add(rcppNumDescr, list);
                    }
                    list.Add(new KdbConnectItem((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCode.ConfReconnect:
                    // Any value above 0 turns reconnect on; 0 or less turns it off.
                    m_valueCollection.Reconnect = (GuardedConvert.ToInt32(val) > 0);
                    ReceivedCount++;
                    break;
                case OpCode.ConfDeviceIpAddress:
                    m_valueCollection.DeviceIpAddress = new RcppDeviceIpAddress((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfKbdConfigCameraMapping:
                    m_valueCollection.KbdConfigCameraMapping = new ConfKbdConfigCameraMapping((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCode.ConfDHCP:
                    m_valueCollection.DHCP = (byte)val;
                    ReceivedCount++;
                    break;
                default:
                    break;
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Passes valueMap to the first control registered under "ValmapControls" whose attribute
        /// name is "valuemap", then stops. Without such a registration, nothing happens.
        /// </summary>
        protected void SetValmapControls(string valueMap)
        {
            List<AttributeInfo> tmpAI = null;
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out tmpAI))
            {
                foreach (AttributeInfo ai in tmpAI)
                {
                    if (ai.AttributeName == "valuemap")
                    {
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, valueMap);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Names a camera using the device found through the camera's URL ID and the camera's line.
        /// When that name is empty or exactly "Camera 1", the URL ID is shown instead.
        /// </summary>
        protected string GetCameraName(ConfKbdConfigCameraStr camera)
        {
            if (camera == null)
            {
                return "";
            }
            Url url = camera.GetUrl();
            IDevice device = DeviceManager.GetDeviceByUrlID(url.ID);
            string text = this.GetCameraName(device, camera.Line);
            if (string.IsNullOrEmpty(text) || text == "Camera 1")
            {
                text = url.ID;
            }
            return text;
        }

        protected string GetCameraName(IDevice device, int line = 1)
        {
            if (device == null)
            {
                return "";
            }
            if (device.Camera.Count > 1)
            {
                Camera camera;
                if (device.TryGetCamera(line, out camera))
                {
                    return device.Name + " / " + camera.Name;
                }
            }
            return device.Name;
        }

        protected virtual void OnValuesReceived()
        {
        }

        /// <summary>
        /// Resets ReceivedCount for the next load, then either builds the GUI or reports the
        /// received values, depending on m_receiveValuesDone.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            ReceivedCount = 0;
            if (m_receiveValuesDone)
            {
                InitGUI();
            }
            else
            {
                OnValuesReceived();
            }
        }

        protected virtual void InitGUI()
        {
        }

        /// <summary>
        /// The flag is cleared before reloading, so a later save does not reload again unless the
        /// flag is set anew.
        /// </summary>
        protected override void OnValuesSaved()
        {
            if (m_reloadResourceView)
            {
                m_reloadResourceView = false;
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }

    }
}
