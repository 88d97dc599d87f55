/*
 * Drives a multicast settings page for one or more devices. LoadValues works out the video lines,
 * streams, audio and metadata that all selected devices share. It then runs a chain of
 * asynchronous reads: coder lists for video, coder lists for audio when available, and then the
 * multicast address, port, stream mask, TTL and IGMP settings. Each stage is sent to every device,
 * and ValueForwarderDoneRead starts the next stage only when all devices have answered without a
 * receive error; the last stage, InitGUI, fills the controls. Controls use dotted IDs that IdTools
 * builds and IDStruct parses back, and the per-device coder numbers held in ValueCollection turn
 * those IDs into indices for the device reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.DynLayout;
using System.Runtime.CompilerServices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CmMulticast : DynControlManager<Object>
	{
        /// <summary>
        /// Looks up the translation of text under the context "CmMulticast". It is used for the
        /// stream labels and the general error message.
        /// </summary>
        private static string tr(string text) { return Britetec.Translator.Translate("CmMulticast", text); }

        #region DynControlManager impl

		/// <summary>
		/// Shared by all instances and created on the first GetClassInfo call.
		/// </summary>
		private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Tags passed to GetDeviceValue to fetch the values each device holds after the reads.
        /// InitGUI reads all of them. SaveValues reads TagMulticastStream so the stream bit field
        /// starts from the device's current bits.
        /// </summary>
        private const ushort TagCoderList = 65297;
        private const ushort TagMulticastAddress = 436;
        private const ushort TagMulticastPort = 646;
        private const ushort TagAudioMulticastAddress = 3282;
        private const ushort TagAudioMulticastPort = 434;
        private const ushort TagMulticastStream = 2458;
        private const ushort TagPacketTTL = 615;
        private const ushort TagIgmpVersion = 2533;

		public CmMulticast()
		{
            // The managed control is a plain placeholder object.
            m_control = new Object();
      		SupportAutoSave = false;
        }

        /// <summary>
        /// Reacts to a user edit. The control's target ID is parsed with IDStruct. Only an Enable
        /// control gets the extra handling below; an IgmpVersion edit also sets m_needReset, and
        /// any other edit only marks the page as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            string idStr = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            IDStruct idStruct = new IDStruct(idStr);
            switch (idStruct.Name)
            {
                case CIDs.Enable:
                    break;
                case CIDs.IgmpVersion:
                    m_needReset = true;
                    SetValueChanged();
                    return;
                default:
                    SetValueChanged();
                    return;
            }
            // For an Enable control, the sibling IDs come from swapping the name segment, e.g.
            // "Video.1.2.Enable" becomes "Video.1.2.Address". addressDisabled holds the Enable box
            // value. When it is true, the Address and Port controls, and for the Video group the
            // Streaming control, become editable; when it is false they are locked.
            SetValueChanged();
            bool addressDisabled = Britetec.VidosLite.ConfigManager.Utility.GuardedConvert.ToBoolean(iDynControl.ValueString);
            IDynControl idcAddress = GetSlave(idStr.Replace(CIDs.Enable, CIDs.Address));
            IDynControl idcStreaming = GetSlave(idStr.Replace(CIDs.Enable, CIDs.Streaming));
            idcAddress.Reset();
            idcAddress.AlwaysDisabled = !addressDisabled;
            GetSlave(idStr.Replace(CIDs.Enable, CIDs.Port)).AlwaysDisabled = !addressDisabled;
            if (idStruct.Group == GIDs.Video)
            {
                idcStreaming.AlwaysDisabled = !addressDisabled;
            }

            if (addressDisabled)
            {
                string oldValue = null;
                if (m_oldValues.TryGetValue(idcAddress, out oldValue))
                {
                    idcAddress.ValueString = oldValue;//previous value
                }
                else
                {
                    idcAddress.ValueString = "1.1.1.1";
                }
                idcAddress.IsValueChanged = true;
                if (idStruct.Group == GIDs.Video)
                {
                    if (m_oldValues.TryGetValue(idcStreaming, out oldValue))
                    {
                        idcStreaming.ValueString = oldValue;//previous value
                    }
                }
            }
            else
            {
                m_oldValues[idcAddress] = idcAddress.ValueString;
                idcAddress.ValueString = "0.0.0.0";
                idcAddress.IsValueChanged = true;
                if (idStruct.Group == GIDs.Video)
                {
                    m_oldValues[idcStreaming] = idcStreaming.ValueString;//store previous value
                    idcStreaming.ValueString = "False";
                    idcStreaming.IsValueChanged = true;
                }
            }
        }

		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmMulticast();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmMulticast();
		}

		/// <summary>
		/// Creates the shared ClassInfo once. Both the desktop and the web factory point to
		/// CreateDynControl, which ignores its attributes.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CmMulticast");
				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}
			return m_classInfo;
		}

		/// <summary>
		/// Starts a full reload and does nothing when the view has no device list. Otherwise it
		/// clears the per-device coder data, the remembered values and the reset flag, derives the
		/// common line and stream counts, hides unsupported group boxes and starts the first load
		/// stage.
		/// </summary>
		public override void LoadValues()
		{
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
			{
				return;
			}
            
			Reset();
            
			m_deviceValueCollection.Clear();
            m_loadStage = LoadStageEn.GetCoderListVideo;
            m_oldValues.Clear();
            m_needReset = false;

            // The device list is copied, so later stages iterate the same devices and can compare
            // ReceivedCount against its count.
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            m_loadStage = LoadStageEn.GetCoderListVideo;
            uint minFw = RcppUtil.GetMinimalFirmwareVersion(m_devices);
            List<int> onvifVideoLineCount = new List<int>();
            List<int> onvifNumAudioLines = new List<int>();
            List<uint> videoStreamCounts = new List<uint>();
            ArrayList deviceList = new ArrayList();
            // Each device is measured alone, with deviceList reused as a one-entry list, so
            // per-device stream counts can be reduced to a minimum. A device with no capabilities
            // or zero input counts adds nothing to the line lists.
            foreach (IDevice device in m_devices)
            {
                deviceList.Clear();
                deviceList.Add(device);
                videoStreamCounts.Add(DynLayoutTools.VideoStreamCount(deviceList));
                if (device.Capabilities != null)
                {
                    if (device.Capabilities.VideoInputCount > 0)
                    {
                        onvifVideoLineCount.Add(device.Capabilities.VideoInputCount);
                    }

                    if (device.Capabilities.AudioInputCount > 0)
                    {
                        onvifNumAudioLines.Add(device.Capabilities.AudioInputCount);
                    }
                }
            }
            // If no device reports video inputs, one video line is assumed.
            if (onvifVideoLineCount.Count == 0)
            {
                onvifVideoLineCount.Add(1);
            }
            
            // The page shows only what every reporting device supports: devices with 2 and 4 video
            // inputs give 2 lines, and stream counts 4 and 2 give 2 streams. Audio needs an audio
            // input count on every device, so the list length must equal the device count. It also
            // needs a minimal firmware of at least 1792, which alone gates metadata.
            m_videoLineCount = onvifVideoLineCount.Min();
            m_audioAvailable = onvifNumAudioLines.Count == m_devices.Count && (minFw >= 1792);
            m_metadataAvailable = (minFw >= 1792);
            m_streamCount = (int)videoStreamCounts.Min();
            if ((m_streamCount > 3) && (DeviceTypes.LinuxDeviceCount(m_devices) == 0))
            {
                //without Linux devices, limit to 3 streams
                m_streamCount = 3;
            }

            //disable some controls
            IDynControl groupbox = null;
            // Group boxes are looked up by group ID and hidden only if found; a missing box is
            // ignored.
            if (!m_metadataAvailable)
            {
                groupbox = GetControl(GIDs.Metadata, "groupbox");
                if (groupbox != null)
                {
                    groupbox.Visible = false;
                }
            }
            
            if (!m_audioAvailable)
            {
                groupbox = GetControl(GIDs.Audio, "groupbox");
                if (groupbox != null)
                {
                    groupbox.Visible = false;
                }
            }
            
            //no video lines: nothing to load
            if (m_videoLineCount == 0) 
            {
               SendEventValueReceived();
               return;
            }
            
            LoadValuesStage();
        }
        
        private List<IDevice> m_devices;
        /// <summary>
        /// Per-device coder lists and derived coder IDs. The coder list stages fill it;
        /// LoadMulticastValues, InitGUI and SaveValues read it.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        private int m_videoLineCount = 1;
        private int m_streamCount = 1;
        private bool m_metadataAvailable;
        private bool m_audioAvailable;
        /// <summary>
        /// Current step of the asynchronous load. SetNextStage advances it after all devices have
        /// answered.
        /// </summary>
        private LoadStageEn m_loadStage = LoadStageEn.GetCoderListVideo;
        /// <summary>
        /// Set when any answer in the current stage carries a receive error, and cleared when each
        /// stage starts.
        /// </summary>
        private bool m_receiveError;

        /// <summary>
        /// Load stages in execution order. SetNextStage relies on the consecutive numbering, moving
        /// by one and skipping GetCoderListAudio when audio is unavailable.
        /// </summary>
        public enum LoadStageEn
        {
            GetCoderListVideo = 1,
            GetCoderListAudio,
            GetMulticastValues,
            Done
        }

        /// <summary>
        /// Dispatches the current stage. Every stage except Done starts device reads, and their
        /// callback, ValueForwarderDoneRead, calls back in here for the next stage.
        /// </summary>
        private void LoadValuesStage()
        {
            switch (m_loadStage)
            {
                case LoadStageEn.GetCoderListVideo:
                case LoadStageEn.GetCoderListAudio:
                    LoadCoderValues();
                    break;

                case LoadStageEn.GetMulticastValues:
                    LoadMulticastValues();
                    break;

                case LoadStageEn.Done:
                    InitGUI();
                    break;
            }
        }

        /// <summary>
        /// Requests the coder list for every video line from each device, for video or audio
        /// depending on the stage. The payload is keyed by line number with a 3-byte entry: the
        /// media type, then 0, then 1. ValueForwarderDoneRead reads the media type back from that
        /// payload to know which list it received.
        /// </summary>
        private void LoadCoderValues()
        {
            // The counters restart so ValueForwarderDoneRead can tell when all devices have
            // answered this stage.
            ReceivedCount = 0;
            m_receiveError = false;
            Dictionary<int, object> payload = new Dictionary<int, object>();
            ForwarderValue forwarderVal = new ForwarderValue(OpCode.SC_CONF_RCP_CODER_LIST, 1, (uint)m_videoLineCount, 5000, 0);
            forwarderVal.Payload = payload;
            forwarderVal.PayloadDataType = RcppDataType.POctet;
            for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
            {
                byte[] mediaType = new byte[3];
                switch (m_loadStage)
                {
                    case LoadStageEn.GetCoderListVideo:
                        mediaType[0] = (byte)ConfRcpCoderList.MediaTypeEn.Video;
                        break;

                    case LoadStageEn.GetCoderListAudio:
                        mediaType[0] = (byte)ConfRcpCoderList.MediaTypeEn.Audio;
                        break;
                }
                mediaType[1] = 0;
                mediaType[2] = 1;
                payload.Add(videoLine, mediaType);
            }
            // The same ForwarderValue instance goes to each device's load task, and every task
            // reports to ValueForwarderDoneRead.
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, new List<ForwarderValue>{forwarderVal}, ValueForwarderDoneRead);
            }
        }

        private void LoadMulticastValues()
        {
            ReceivedCount = 0;
            m_receiveError = false;
            foreach (IDevice device in m_devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                List<ForwarderValue> forwarderValues = new List<ForwarderValue>();

                List<int> coderIDs = new List<int>();
                List<int> audioCoderIDs = new List<int>();

                for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
                {
                    MulticastCoderIDs multicastCoderIDs = valueCollection.GetMulticastCoderIDs(videoLine, m_streamCount, m_metadataAvailable);
                    if (multicastCoderIDs != null)
                    {
                        foreach (KeyValuePair<int, int> pair in multicastCoderIDs.VideoCoderIDs)
                        {
                            coderIDs.Add(pair.Value);
                        }

                        if (multicastCoderIDs.MetaDataID > 0)
                        {
                            coderIDs.Add(multicastCoderIDs.MetaDataID);
                        }

                        if (videoLine == 1 && m_audioAvailable)
                        {
                            foreach (KeyValuePair<MulticastCoderIDs.AudioCoderEn, int> pair in multicastCoderIDs.AudioCoderIDs)
                            {
                                audioCoderIDs.Add(pair.Value);
                            }
                        }
                    }
                }

                //read multicast address configuration
                forwarderValues.Add(new ForwarderValue(OpCode.SC_NET_MC_ADDR, coderIDs));
                forwarderValues.Add(new ForwarderValue(OpCode.SC_NET_MC_PORT, coderIDs));
                // The group mask, TTL and IGMP version are single values read at index 0,
                // independent of coder numbers.
                forwarderValues.Add(new ForwarderValue(OpCode.SC_NET_MC_GROUP_MASK, 0, 1, 5000, 0));
                if (m_audioAvailable && audioCoderIDs.Count > 0)
                {
                    forwarderValues.Add(new ForwarderValue(OpCode.SC_AUDIO_NET_MC_ADDR, audioCoderIDs));
                    forwarderValues.Add(new ForwarderValue(OpCode.SC_AUDIO_NET_MC_PORT, audioCoderIDs));
                }
                forwarderValues.Add(new ForwarderValue((OpCode.SC_NET_TTL), 0, 1, 5000, 0));
                forwarderValues.Add(new ForwarderValue((OpCode.SC_NET_MC_IGMP_VERSION), 0, 1, 5000, 0));

                new ValueForwarderLoadTask(this, device, forwarderValues, ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Writes every changed control to every device. Address and Port are written at that
        /// device's coder number for the control ID. Streaming changes are collected into a
        /// per-device bit field, and TTL and IGMP version are written at index 0. An ID that cannot
        /// be resolved to a coder number sets error, which is reported after EndSave.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            
            // If nothing changed, the save finishes at once without any device writes.
            List<KeyValuePair<string, IDynControl>> changedControls = m_registeredControlsByKey.Where(x => x.Value.IsValueChanged).ToList();
            if (changedControls.Count == 0)
            {
                SendEventValueSaved();
                return;
            }

            bool error = false;
            foreach (var item in m_deviceValueCollection)
            {
                ValueCollection valueCollection = item.Value;
                // The bit field starts from the device's current value, so streams without a
                // changed control keep their bits.
                RcpPlusValue multicastStreamValueArray = item.Key.GetDeviceValue(TagMulticastStream);
                BitArrayUInt32 streamingEnableBitArray = new BitArrayUInt32(multicastStreamValueArray.GetUInt32(0));
                
                foreach (KeyValuePair<string, IDynControl> pair in changedControls)
                {
                    IDStruct idStruct = new IDStruct(pair.Key);
                    int index = -1;
                    switch (idStruct.Name)
                    {
                        case CIDs.Address:
                        case CIDs.Port:
                            m_requestCount++;
                            index = GetNumDescr(valueCollection, idStruct);
                            if (index == -1)
                            {
                                error = true;
                                continue;
                            }
                            break;

	                    case CIDs.Streaming:
                            //collected into the stream enable bit field written below
                            index = GetNumDescr(valueCollection, idStruct);
                            if (index == -1)
                            {
                                error = true;
                                continue;
                            }
                            // The bit position is the coder number minus one, the same mapping
                            // InitGUI reads: coder 3 sets or clears bit 2, value 4.
                            streamingEnableBitArray.Set(index - 1, GuardedConvert.ToBoolean(pair.Value.ValueString));
                            continue;

                      case CIDs.PacketTTL:
                            m_requestCount++;
                            // TTL and IGMP version are written once per device at index 0, using
                            // the control's text value.
                            item.Key.WriteDeviceValue(WriteOpCode(OpCode.SC_NET_TTL), (ushort)0, pair.Value.ValueString, GetValueOptions(null));
                            continue;
                        
                      case CIDs.IgmpVersion:
                        m_requestCount++;
                        item.Key.WriteDeviceValue(WriteOpCode(OpCode.SC_NET_MC_IGMP_VERSION), (ushort)0, pair.Value.ValueString, GetValueOptions(null));
                        continue;
                            
                        default:
                            continue;
                    }
                    //write Address/Port commands
                    item.Key.WriteDeviceValue(GetRcpCmd(idStruct), (ushort)index, pair.Value.ValueString, GetValueOptions(null));
                }
                //bit field for coder enable/disable
                m_requestCount++;
                // Written once per device after all controls, even when no Streaming control
                // changed.
                item.Key.WriteDeviceValue(WriteOpCode(OpCode.SC_NET_MC_GROUP_MASK), (ushort)0, streamingEnableBitArray.Value, GetValueOptions(null));
            } 
            EndSave();
            if (error)
            {
                // One general error is raised after all writes have been issued, however many IDs
                // failed to resolve.
                RWError(String.Empty, new ValueOptions { ErrorMessage = GeneralError });
            }
        }
        
        /// <summary>
        /// Callback for each device's finished read, ignored while the page is frozen. Every answer
        /// is counted and checked for receive errors. In the coder list stages, the device's coder
        /// list is split by line and media type into its ValueCollection. The multicast stage
        /// stores nothing here; InitGUI later reads those values from the device by tag.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            AddErrorMessages(args);
            ReceivedCount++;
            foreach (var pair in args.Values)
            {
                if (pair.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_receiveError = true;
                }
            }
            bool error;
            switch (m_loadStage)
            {
                case LoadStageEn.GetCoderListVideo:
                case LoadStageEn.GetCoderListAudio:
                    // The coder list arrives as the TagCoderList device value. A device without it
                    // gets no collection in this stage.
                    RcpPlusValue deviceValue = device.GetDeviceValue(TagCoderList);
                    if (deviceValue != null)
                    {
                        ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                        for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
                        {
                            foreach (var pair in args.Values)
                            {
                                object val = null;
                                // Only lines present in the request payload with a 3-byte media
                                // type entry are stored. The coder list bytes for a line are taken
                                // from the index equal to the line number.
                                if (pair.Value.Payload.TryGetValue(videoLine, out val) && val != null)
                                {
                                    byte[] mediaTypePayload = (byte[])val;
                                    if ((mediaTypePayload != null) && (mediaTypePayload.Length == 3))
                                    {
                                        ConfRcpCoderList.MediaTypeEn mediaType = (ConfRcpCoderList.MediaTypeEn)mediaTypePayload[0];
                                        valueCollection.AddCoderList(videoLine, mediaType, deviceValue.GetByteArray((ushort)videoLine));
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            // Nothing more happens until the last device's answer arrives.
            if (ReceivedCount != m_devices.Count)
            {
                return;
            }
            
            // Once all devices have answered, a receive error in this stage stops the chain:
            // ReadWriteError is set, the group shows the error and no later stage starts.
            error = false;
            foreach (IDevice device2 in m_devices)
            {
                if (error)
                {
                    break;
                }

                if (m_receiveError)
                {
                    ReadWriteError = true;
                    error = true;
                    break;
                }
            }

            if (error)
            {
                SetErrorMessageInGroup(ParentControl);
                return;
            }
            
            // Otherwise the next stage starts. After GetMulticastValues this reaches Done and
            // builds the GUI.
            SetNextStage();
            LoadValuesStage();
        }

        /// <summary>
        /// Moves to the next stage by number. If that stage is GetCoderListAudio and audio is
        /// unavailable, it recurses once more, so the video coder list leads straight to
        /// GetMulticastValues.
        /// </summary>
        private void SetNextStage()
        {
            int nextStage = (int)m_loadStage;
            nextStage++;
            m_loadStage = (LoadStageEn)nextStage;
            if (m_loadStage == LoadStageEn.GetCoderListAudio && !m_audioAvailable)
            {
                SetNextStage();
            }
        }

        /// <summary>
        /// Returns the stream numbers that every device offers on the given line: device A with
        /// {1,2,3} and device B with {1,2} give {1,2}. A device with no coder list for the line
        /// empties the result, and later intersections with an empty list stay empty. With no
        /// devices the result is empty.
        /// </summary>
        private IEnumerable<int> GetCommonVideoStreams(int videoLine)
        {
            List<int> commonStreams = null;
            foreach (KeyValuePair<IDevice, ValueCollection> item in m_deviceValueCollection)
            {
                MulticastCoderIDs multicastCoderIDs = item.Value.GetMulticastCoderIDs(videoLine, m_streamCount, m_metadataAvailable);
                if (multicastCoderIDs == null)
                {
                    commonStreams = new List<int>();
                }
                else if (commonStreams == null)
                {
                    commonStreams = multicastCoderIDs.VideoCoderIDs.Keys.ToList();
                }
                else
                {
                    commonStreams = commonStreams.Intersect(multicastCoderIDs.VideoCoderIDs.Keys).ToList();
                }
            }
            if (commonStreams == null)
            {
                commonStreams = new List<int>();
            }
            return commonStreams;
        }

        /// <summary>
        /// Same intersection as GetCommonVideoStreams, but over audio codec kinds: {G711, AAC} and
        /// {G711} give {G711}.
        /// </summary>
        private IEnumerable<MulticastCoderIDs.AudioCoderEn> GetCommonAudioCodecs(int videoLine)
        {
            List<MulticastCoderIDs.AudioCoderEn> commonCodecs = null;
            foreach (KeyValuePair<IDevice, ValueCollection> item in m_deviceValueCollection)
            {
                MulticastCoderIDs multicastCoderIDs = item.Value.GetMulticastCoderIDs(videoLine, m_streamCount, m_metadataAvailable);
                if (multicastCoderIDs == null)
                {
                    commonCodecs = new List<MulticastCoderIDs.AudioCoderEn>();
                }
                else if (commonCodecs == null)
                {
                    commonCodecs = multicastCoderIDs.AudioCoderIDs.Keys.ToList();
                }
                else
                {
                    commonCodecs = commonCodecs.Intersect(multicastCoderIDs.AudioCoderIDs.Keys).ToList();
                }
            }
            if (commonCodecs == null)
            {
                commonCodecs = new List<MulticastCoderIDs.AudioCoderEn>();
            }
            return commonCodecs;
        }

        /// <summary>
        /// True only when every device has a metadata coder number above zero on the line. With no
        /// devices it returns true.
        /// </summary>
        private bool HasMetadataCoderID(int videoLine)
        {
            foreach (KeyValuePair<IDevice, ValueCollection> item in m_deviceValueCollection)
            {
                MulticastCoderIDs multicastCoderIDs = item.Value.GetMulticastCoderIDs(videoLine, m_streamCount, m_metadataAvailable);
                if (multicastCoderIDs == null)
                {
                    return false;
                }

                if (multicastCoderIDs.MetaDataID <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Final load stage. It fills the value maps, resets and labels the controls, feeds every
        /// device's values into them, derives each address group's enable state from the collected
        /// addresses and raises the value received event. Layout is suspended meanwhile.
        /// </summary>
        private void InitGUI()
        {
            SuspendLayout();

            //value maps for the video and metadata lines
            ValueMapCreator videoValueMap = new ValueMapCreator();
            ValueMapCreator metadataValueMap = new ValueMapCreator();
            // Video map entries are "line.stream": two lines with common streams {1,2} and {1}
            // give "1.1", "1.2" and "2.1". The metadata map holds one entry per line.
            for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
            {
                foreach (int stream in GetCommonVideoStreams(videoLine))
                {
                    videoValueMap.Add(string.Format("{0}.{1}", videoLine, stream));
                }
                metadataValueMap.Add(videoLine.ToString());
            }

            List<AttributeInfo> attributeInfos = null;
            // Only the first attribute named "valuemap" under each key receives a map, and the
            // metadata map is applied only when metadata is available.
            if (m_registredAttibutesByKey.TryGetValue("ValmapVideo", out attributeInfos))
            {
                foreach (AttributeInfo attributeInfo in attributeInfos)
                {
                    if (attributeInfo.AttributeName == "valuemap")
                    {
                        attributeInfo.TargetIDynControl.SetAttribute(attributeInfo.AttributeName, videoValueMap.Create(1));
                        break;
                    }
                }
            }

            if (m_registredAttibutesByKey.TryGetValue("ValmapMetadata", out attributeInfos) && m_metadataAvailable)
            {
                foreach (AttributeInfo attributeInfo in attributeInfos)
                {
                    if (attributeInfo.AttributeName == "valuemap")
                    {
                        attributeInfo.TargetIDynControl.SetAttribute(attributeInfo.AttributeName, metadataValueMap.Create(1));
                        break;
                    }
                }
            }

            foreach (IDynControl control in m_registeredControlsByKey.Values)
            {
                control.Reset();
            }

            //labels
            for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
            {
                // With a single video line the label names only the stream, e.g. "Stream 2". With
                // several lines it includes the line, e.g. "Video 2 Stream 1".
                string labelText = "";
                foreach (int stream in GetCommonVideoStreams(videoLine))
                {
                    if (m_videoLineCount == 1)
                    {
                        labelText = string.Format(tr("Stream {0}"), stream);
                    }
                    else
                    {
                        labelText = string.Format(tr("Video {0} Stream {1}"), videoLine, stream);
                    }
                    GetSlave(IdTools.ComposeVideoID(videoLine, stream, CIDs.Enable)).SetAttribute("labelText", labelText);
                }

                if (m_metadataAvailable)
                {
                    if (m_videoLineCount == 1)
                    {
                        labelText = tr("Metadata");
                    }
                    else
                    {
                        labelText = string.Format(tr("Video {0} Metadata"), videoLine);
                    }
                    GetSlave(IdTools.ComposeMetaID(videoLine, CIDs.Enable)).SetAttribute("labelText", labelText);
                }
            }

            //values of all devices
            Dictionary<string, List<string>> addressesByID = new Dictionary<string, List<string>>();
            // Values are added to the matching controls one device at a time, and addresses are
            // also collected per control ID so the enable state can be derived across devices
            // afterwards. The address and port values are indexed by the coder number of the
            // stream, the metadata coder or the audio codec.
            foreach (KeyValuePair<IDevice, ValueCollection> item in m_deviceValueCollection)
            {
                RcpPlusValue addressValue = item.Key.GetDeviceValue(TagMulticastAddress);
                RcpPlusValue portValue = item.Key.GetDeviceValue(TagMulticastPort);
                RcpPlusValue audioAddressValue = item.Key.GetDeviceValue(TagAudioMulticastAddress);
                RcpPlusValue audioPortValue = item.Key.GetDeviceValue(TagAudioMulticastPort);
                RcpPlusValue multicastStreamValue = item.Key.GetDeviceValue(TagMulticastStream);
                uint streamingEnableBits = multicastStreamValue.GetUInt32(0);

                for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
                {
                    MulticastCoderIDs multicastCoderIDs = item.Value.GetMulticastCoderIDs(videoLine, m_streamCount, m_metadataAvailable);
                    if (multicastCoderIDs == null)
                    {
                        continue;
                    }

                    string id = "";
                    foreach (KeyValuePair<int, int> pair in multicastCoderIDs.VideoCoderIDs)
                    {
                        id = IdTools.ComposeVideoID(videoLine, pair.Key, CIDs.Address);
                        string address = addressValue.GetString((ushort)pair.Value);
                        if (!addressesByID.ContainsKey(id))
                        {
                            addressesByID[id] = new List<string>();
                        }
                        addressesByID[id].Add(address);
                        GetSlave(id).AddValue("", address, null);

                        id = IdTools.ComposeVideoID(videoLine, pair.Key, CIDs.Port);
                        GetSlave(id).AddValue("", portValue.GetString((ushort)pair.Value), null);

                        // The stream enable bits are the first 32-bit value of the device's
                        // TagMulticastStream value. The bit is the coder number minus one, so
                        // coder 3 tests bit 2 (mask 4), the same mapping SaveValues writes.
                        int bit = pair.Value - 1;
                        bool streaming = (streamingEnableBits & (1u << bit)) != 0;
                        GetSlave(IdTools.ComposeVideoID(videoLine, pair.Key, CIDs.Streaming)).AddValue("", streaming, null);
                    }

                    if (multicastCoderIDs.MetaDataID > 0 && m_metadataAvailable)
                    {
                        id = IdTools.ComposeMetaID(videoLine, CIDs.Address);
                        string address = addressValue.GetString((ushort)multicastCoderIDs.MetaDataID);
                        if (!addressesByID.ContainsKey(id))
                        {
                            addressesByID[id] = new List<string>();
                        }
                        addressesByID[id].Add(address);
                        GetSlave(id).AddValue("", address, null);

                        id = IdTools.ComposeMetaID(videoLine, CIDs.Port);
                        GetSlave(id).AddValue("", portValue.GetString((ushort)multicastCoderIDs.MetaDataID), null);
                    }

                    if (videoLine == 1 && m_audioAvailable)
                    {
                        foreach (KeyValuePair<MulticastCoderIDs.AudioCoderEn, int> pair in multicastCoderIDs.AudioCoderIDs)
                        {
                            id = IdTools.ComposeAudioID(pair.Key.ToString(), CIDs.Address);
                            string address = audioAddressValue.GetString((ushort)pair.Value);
                            if (!addressesByID.ContainsKey(id))
                            {
                                addressesByID[id] = new List<string>();
                            }
                            addressesByID[id].Add(address);
                            GetSlave(id).AddValue("", address, null);

                            id = IdTools.ComposeAudioID(pair.Key.ToString(), CIDs.Port);
                            GetSlave(id).AddValue("", audioPortValue.GetString((ushort)pair.Value), null);
                        }
                    }
                }

                // TTL and IGMP version are device-wide values at index 0, added once per device.
                RcpPlusValue ttlValue = item.Key.GetDeviceValue(TagPacketTTL);
                GetSlave(CIDs.PacketTTL).AddValue("", ttlValue.GetString(0), null);
                RcpPlusValue igmpVersionValue = item.Key.GetDeviceValue(TagIgmpVersion);
                GetSlave(CIDs.IgmpVersion).AddValue("", igmpVersionValue.GetString(0), null);
            }

            //enable state derived from the addresses
            for (int videoLine = 1; videoLine <= m_videoLineCount; videoLine++)
            {
                IDynControl idcAddress = null;
                foreach (int stream in GetCommonVideoStreams(videoLine))
                {
                    string addressID = IdTools.ComposeVideoID(videoLine, stream, CIDs.Address);
                    idcAddress = GetSlave(addressID);
                    bool disabled = SetEnableFromAddresses(addressesByID[addressID], GetSlave(IdTools.ComposeVideoID(videoLine, stream, CIDs.Enable)));
                    idcAddress.AlwaysDisabled = disabled;
                    GetSlave(IdTools.ComposeVideoID(videoLine, stream, CIDs.Port)).AlwaysDisabled = disabled;
                    GetSlave(IdTools.ComposeVideoID(videoLine, stream, CIDs.Streaming)).AlwaysDisabled = disabled;
                }

                if (HasMetadataCoderID(videoLine) && m_metadataAvailable)
                {
                    string addressID = IdTools.ComposeMetaID(videoLine, CIDs.Address);
                    idcAddress = GetSlave(addressID);
                    bool disabled = SetEnableFromAddresses(addressesByID[addressID], GetSlave(IdTools.ComposeMetaID(videoLine, CIDs.Enable)));
                    idcAddress.AlwaysDisabled = disabled;
                    GetSlave(IdTools.ComposeMetaID(videoLine, CIDs.Port)).AlwaysDisabled = disabled;
                }

                if (videoLine == 1 && m_audioAvailable)
                {
                    foreach (MulticastCoderIDs.AudioCoderEn audioCoder in GetCommonAudioCodecs(videoLine))
                    {
                        string addressID = IdTools.ComposeAudioID(audioCoder.ToString(), CIDs.Address);
                        idcAddress = GetSlave(addressID);
                        bool disabled = SetEnableFromAddresses(addressesByID[addressID], GetSlave(IdTools.ComposeAudioID(audioCoder.ToString(), CIDs.Enable)));
                        idcAddress.AlwaysDisabled = disabled;
                        GetSlave(IdTools.ComposeAudioID(audioCoder.ToString(), CIDs.Port)).AlwaysDisabled = disabled;
                    }
                }
            }

            ResumeLayout();
            SendEventValueReceived();
        }

        //returns true if the address controls have to be disabled
        private static bool SetEnableFromAddresses(List<string> addresses, IDynControl idcEnable)
        {
            bool allEnabled = addresses.All(address => address != "0.0.0.0");
            bool allDisabled = addresses.All(address => address == "0.0.0.0");
            if (!allEnabled && !allDisabled)
            {
                idcEnable.MultipleValue = true;
                return false;
            }

            idcEnable.ValueString = allEnabled.ToString();
            return !allEnabled;
        }

        /// <summary>
        /// Name segment of a control ID, the last dotted part, as matched by OnValueChanged and
        /// SaveValues. PacketTTL and IgmpVersion are used as whole IDs.
        /// </summary>
        public class CIDs
        {
            public const string Enable = "Enable";
            public const string Address = "Address";
            public const string Port = "Port";
            public const string Streaming = "Streaming";
            public const string PacketTTL = "PacketTTL";
            public const string IgmpVersion = "IgmpVersion";
        }
        
        /// <summary>
        /// Group segment of a control ID, the first dotted part.
        /// </summary>
        public class GIDs
        {
            public const string Video = "Video";
            public const string Metadata = "Metadata";
            public const string Audio = "Audio";
        }
               
        /// <summary>
        /// Values remembered when an Enable box is cleared, keyed by control, so checking it again
        /// restores them. Cleared on each LoadValues.
        /// </summary>
        private Dictionary<IDynControl, string> m_oldValues = new Dictionary<IDynControl, string>();

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Returns the device's collection, creating and adding it on first use, so the coder
            /// list stages and the multicast stage share one collection per device.
            /// </summary>
            public CmMulticast.ValueCollection CreateAddValueCollection(IDevice device)
            {
                CmMulticast.ValueCollection valueCollection = null;
                if (!TryGetValue(device, out valueCollection))
                {
                    valueCollection = new CmMulticast.ValueCollection(device);
                    Add(device, valueCollection);
                }
                return valueCollection;
            }
        }

        /// <summary>
        /// Per-device coder data: one coder list per video line, plus a map from line to coder IDs.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            private IDevice m_device;
            private Dictionary<int, ConfRcpCoderList> m_confRcpCoderList = new Dictionary<int, ConfRcpCoderList>();
            /// <summary>
            /// Video and audio coder lists for the same line share one ConfRcpCoderList and are
            /// kept apart by media type through SetList.
            /// </summary>
            public void AddCoderList(int line, ConfRcpCoderList.MediaTypeEn mediaType, byte[] data)
            {
                ConfRcpCoderList confRcpCoderList = null;
                if (!m_confRcpCoderList.TryGetValue(line, out confRcpCoderList))
                {
                    confRcpCoderList = new ConfRcpCoderList();
                    m_confRcpCoderList.Add(line, confRcpCoderList);
                }

                confRcpCoderList.SetList(mediaType, data);
            }

            /// <summary>
            /// Consulted first by GetMulticastCoderIDs; an entry found here is returned as it is.
            /// </summary>
            public Dictionary<int, MulticastCoderIDs> m_coderIDs = new Dictionary<int, MulticastCoderIDs>();

            public ValueCollection()
            {
                
            }

            public ValueCollection(IDevice device)
            {
                m_device = device;
            }

            /// <summary>
            /// Derives the coder numbers a line offers. It returns an entry from m_coderIDs if
            /// there is one, null if the line has no coder list, and otherwise a new
            /// MulticastCoderIDs built from the list. The metadata, video and audio numbers it
            /// returns are the indices used for multicast reads and writes.
            /// </summary>
            public MulticastCoderIDs GetMulticastCoderIDs(int line, int maxStreams, bool metadatavailable)
            {
                MulticastCoderIDs coderIDs = null;
                if (m_coderIDs.TryGetValue(line, out coderIDs))
                {
                    return coderIDs;
                }

                ConfRcpCoderList confRcpCoderList = null;
                if (!m_confRcpCoderList.TryGetValue(line, out confRcpCoderList))
                {
                    return null;
                }

                coderIDs = new MulticastCoderIDs();

                // The metadata coder is a video-extended entry with flag value 16 set and flag
                // value 16384 clear. Capabilities 16 qualifies, 16400 does not, and if several
                // entries qualify the last one wins.
                if (metadatavailable)
                {
                    foreach (RCLVideoExtended videoCapabilities in confRcpCoderList.VideoExtended)
                    {
                        if ((((videoCapabilities.CodingCapabilities & 16384u) == 0) && ((videoCapabilities.CodingCapabilities & 16) != 0)))
                        {
                            coderIDs.MetaDataID = videoCapabilities.CodingNbr;
                        }
                    }
                }

                // Stream N maps to the coder number the device reports for that line and stream.
                // It is kept only when that number appears in the line's video coder list, so
                // streams can have gaps, e.g. {1,3}.
                for (int stream = 1; stream <= maxStreams; stream++)
                {
                    ushort coder = m_device.GetVideoCoderId((ushort)line, (int)stream);
                    if (confRcpCoderList.VideoExtended.Any(x => x.CodingNbr == coder))
                    {
                        coderIDs.VideoCoderIDs.Add(stream, (int)coder);
                    }
                }

                // Audio entries are scanned in order until one has capabilities above 255. Flags 1
                // or 4 map to G711; otherwise 16 or 8 map to L16; otherwise 2 maps to AAC.
                foreach (RCLAudioExtended audioCapabilities in confRcpCoderList.AudioExtended)
                {
                    if (audioCapabilities.CodingCapabilities > 255)
                    {
                        break;
                    }

                    if ((audioCapabilities.CodingCapabilities & 1) == 1 ||
                        (audioCapabilities.CodingCapabilities & 4) == 4)
                    {
                        coderIDs.AudioCoderIDs.Add(MulticastCoderIDs.AudioCoderEn.G711, (int)audioCapabilities.CodingNbr);
                    }
                    else
                    if ((audioCapabilities.CodingCapabilities & 16) == 16 ||
                        (audioCapabilities.CodingCapabilities & 8) == 8)
                    {
                        coderIDs.AudioCoderIDs.Add(MulticastCoderIDs.AudioCoderEn.L16, (int)audioCapabilities.CodingNbr);
                    }
                    else
                    if ((audioCapabilities.CodingCapabilities & 2) == 2)
                    {
                        coderIDs.AudioCoderIDs.Add(MulticastCoderIDs.AudioCoderEn.AAC, (int)audioCapabilities.CodingNbr);
                    }
                }

                return coderIDs;
            }
        }

        /// <summary>
        /// Coder numbers for one line of one device: stream number to coder number, codec kind to
        /// coder number, and the metadata coder number, which stays -1 when none was found.
        /// </summary>
        public class MulticastCoderIDs
        {
            public enum AudioCoderEn
            {
                G711,
                L16,
                AAC
            }

            public Dictionary<int, int> VideoCoderIDs = new Dictionary<int, int>();
            public Dictionary<AudioCoderEn, int> AudioCoderIDs = new Dictionary<AudioCoderEn, int>();
            public int MetaDataID = -1;
        }

        /// <summary>
        /// Builds the dotted control IDs that IDStruct parses, e.g. "Video.2.1.Port",
        /// "Metadata.1.Address" or "Audio.G711.Enable".
        /// </summary>
        public class IdTools
        {
            public static string ComposeVideoID(int line, int stream, string contolName)
            {
                return string.Format("{0}.{1}.{2}.{3}", GIDs.Video, line, stream, contolName);
            }

            public static string ComposeMetaID(int line, string contolName)
            {
                return string.Format("{0}.{1}.{2}", GIDs.Metadata, line, contolName);
            }

            public static string ComposeAudioID(string codec, string contolName)
            {
                return string.Format("{0}.{1}.{2}", GIDs.Audio, codec, contolName);
            }
        }

        /// <summary>
        /// Splits a dotted control ID into group, index and name. "Video.1.2.Address" gives group
        /// Video, index "1.2" and name Address; "Metadata.1.Port" gives index "1"; "PacketTTL"
        /// gives only a name. Null, empty, two-part or longer IDs leave all three empty.
        /// </summary>
        public class IDStruct
        {
            public string Group = "";
            public string Index = "";
            public string Name = "";

            public IDStruct(string id)
            {
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }

                string[] items = id.Split('.');
                switch (items.Length)
                {
                    case 1:
                        Name = items[0];
                        break;

                    case 3:
                        Group = items[0];
                        Index = items[1];
                        Name = items[2];
                        break;

                    case 4:
                        Group = items[0];
                        Index = items[1] + "." + items[2];
                        Name = items[3];
                        break;

                    default:
                        break;
                }
            }

            /// <summary>
            /// Returns the number at the given position in Index: position 1 of "1.2" gives 2, and
            /// a position past the end gives -1.
            /// </summary>
            public int GetIndex(int index)
            {
                string[] indices = Index.Split('.');
                if (index >= indices.Length)
                {
                    return -1;
                }
                return Britetec.VidosLite.ConfigManager.Utility.GuardedConvert.ToInt32(indices[index]);
            }
        }

        private static readonly string GeneralError = tr("Error while resolving multicast addresses");

        private int GetNumDescr(ValueCollection valueCollection, IDStruct idStruct)
	    {
		    MulticastCoderIDs multicastCoderIDs = null;
            int line;
            int index = -1;
            int stream;
		    switch (idStruct.Group)
		    {
		    case GIDs.Video:
			    line = idStruct.GetIndex(0);
			    stream = idStruct.GetIndex(1);

			    multicastCoderIDs = valueCollection.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                
			    if(multicastCoderIDs == null)
			    {
				    return -1;
			    }

			    if(!multicastCoderIDs.VideoCoderIDs.TryGetValue(stream, out index))
			    {
				    return -1;
			    }
			    break;

		    case GIDs.Metadata:
			    line = idStruct.GetIndex(0);
			    multicastCoderIDs = valueCollection.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                
			    if(multicastCoderIDs == null)
			    {
				    return -1;
			    }
			    index = multicastCoderIDs.MetaDataID; 
			    break;

		    case GIDs.Audio:
			    MulticastCoderIDs.AudioCoderEn audioCoder;
			    if(!Enum.TryParse<MulticastCoderIDs.AudioCoderEn>(idStruct.Index, out audioCoder))
			    {
				    return -1;
			    }

			    line = 1;
			    multicastCoderIDs = valueCollection.GetMulticastCoderIDs(line, m_streamCount, m_metadataAvailable);
                
			    if(multicastCoderIDs == null)
			    {
				    return -1;
			    }

			    if(!multicastCoderIDs.AudioCoderIDs.TryGetValue(audioCoder, out index))
			    {
				    return -1;
			    }
			    break;

		    default:
			    return -1;
		    }
		    return index;
	    }

	    /// <summary>
	    /// Chooses the write command for Address and Port. Video and metadata share the video
	    /// multicast commands and audio has its own; any other name or group gives NOT_A_COMMAND.
	    /// </summary>
	    private OpCode GetRcpCmd(IDStruct idStruct)
	    {
		    switch (idStruct.Name)
		    {
		    case CIDs.Address:
			    switch (idStruct.Group)
			    {
			    case GIDs.Video:
			    case GIDs.Metadata:
				    return WriteOpCode(OpCode.SC_NET_MC_ADDR);
			    case GIDs.Audio:
				    return WriteOpCode(OpCode.SC_AUDIO_NET_MC_ADDR);
			    }
			    break;
		    case CIDs.Port:
			    switch (idStruct.Group)
			    {
			    case GIDs.Video:
			    case GIDs.Metadata:
				    return WriteOpCode(OpCode.SC_NET_MC_PORT);
			    case GIDs.Audio:
				    return WriteOpCode(OpCode.SC_AUDIO_NET_MC_PORT);
			    }
			    break;
		    }
		    return OpCode.NOT_A_COMMAND;
	    }

        //the write op code differs from the read op code in the lowest bit
        private static OpCode WriteOpCode(OpCode readOpCode)
        {
            // A read code whose lowest bit is 0, such as 0x0100, becomes 0x0101; a code that
            // already has that bit set is unchanged.
            return (OpCode)((uint)readOpCode | 1u);
        }

        #endregion
    }
}
