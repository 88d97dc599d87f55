/*
 * Loads a device's startup values in stages (levels 0, 1, 11 and 2). Each stage sends reads and
 * counts every answer, then decides from the totals whether to move to the next stage or finish.
 * Every read built through GetValueOption raises a request counter and routes its answer to the
 * four-argument ProcessReceivedInitialValues, which counts a success or a failure. The
 * parameterless ProcessReceivedInitialValues acts only once the answers equal the requests and no
 * stage is still sending. It then picks the next stage or sets the final state and raises the
 * loaded event. The same partial class also evaluates the software seal, requests /autodetect.xml
 * and /config.js, and starts, stops or cleans up firmware uploads.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;

using ValueOptions = Britetec.VidosLite.ConfigManager.Utility.ValueOptions;
using RcpPlusValue = Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue;
using SystemConfig_SCDevice = Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCDevice;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	/// <summary>
	/// Class handling special device behaviour for rcpp based devices.
	/// </summary>
	public partial class RcppDevice : Device
	{
		/// <summary>
		/// Level 1 reads the MAC address, the capability list (video inputs) and the device's capabilities, each only when the type and software
		/// version allow it. The wait flag stays set while reads are issued, so an answer that
		/// arrives early cannot end the stage before every request has been counted.
		/// </summary>
		private void LoadInitialValuesL1()
		{
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_loadInitialValuesLevel = 1;

			// n counts the reads issued at this level. Each one has already raised
			// m_initialValuesRequested through GetValueOption.
			int n = 0;
			uint swVersionInt = SWVersionInt;
			if (swVersionInt > 1376U && TypeInfo.IsFirmware || IsStorageManagerFamily && swVersionInt >= 1024U || TypeInfo.FeatureSet.HasFlag(DeviceFeature.Decoder) && swVersionInt >= 4368U)
			{
				ReadDeviceValue(OpCode.MACAddress, 0, GetValueOption());
				n++;
			}
			if (TypeInfo.IsFirmware || Type == (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_32_VSA && SWVersionInt >= 1024U || Type == (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_60_VSA && SWVersionInt >= 1024U ||
					Type == (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_48_VSA && SWVersionInt >= 1024U)
			{
				if (m_loadInitialValuesMode == LoadInitialValuesMode.All || m_deviceCapability == null)
				{
					ReadDeviceValue(RcppOpCodes.CONF_CAPABILITY_LIST, 0, GetValueOption());
					n++;
					ReadDeviceValue(RcppOpCodes.CONF_DEVICE_CAPABILITIES, 0, GetValueOption());
					n++;
				}
			}

			m_waitForAllInitialValuesSend = false;

			// With no read issued, no answer will ever call back, so the code moves straight on to
			// level 2.
			if (n == 0)
			{
				LoadInitialValuesL2();
			}
			else
			{
				// Answers that came in while the wait flag was set returned without acting. This
				// call runs the completion check again now that every request is counted.
				ProcessReceivedInitialValues();
			}
		}

		/// <summary>
		/// Level 11 issues one read. Its answer leads the level 11 case in
		/// ProcessReceivedInitialValues either to finish early in forced-password mode or to go on
		/// to level 2.
		/// </summary>
		private void LoadInitialValuesL11()
		{
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_loadInitialValuesLevel = 11;
			ReadDeviceValue(OpCode.UserSubStatus, 0, GetValueOption());
			m_waitForAllInitialValuesSend = false;
			ProcessReceivedInitialValues();
		}

		/// <summary>
		/// Level 2 issues the main set of reads, chosen by device family, type, software version
		/// and load mode. It finishes with the same completion check as level 1.
		/// </summary>
		private void LoadInitialValuesL2()
		{
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_loadInitialValuesLevel = 2;

			// A RecordingSettingsDump is created only below version 1024, and only for encoders,
			// unknown types or the SolutionApi type.
			if (SWVersionInt < 1024U && (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder) || Type == DeviceType.Unknown || Type == (DeviceType)OtherDevices.SolutionApi))
			{
				m_recordingSettingsDump = new RecordingSettingsDump();
			}

			if (SWVersionInt >= 1024U)
			{
				// Subscribe the recording manager to the recording state messages
				SubscribeMessage(m_recordingManager, new OpCode[] { OpCode.AlarmRdg, OpCode.AlarmRcrdg, OpCode.SaveRcrdgSttngs, OpCode.GetEmergencyRecordingStatus }, DeviceManager.SynchronizingObject);
			}

			if ((SWVersionInt >= 1792U) && TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
			{
				ReadDeviceValue(OpCode.VideoAnalogSystem, 0, GetValueOption());
			}

			// the video streams per input that version 7.00 and later report (DynLayoutTools.GetStreams)
			if (SWVersionInt >= 0x700)
			{
				ReadDeviceValue(Rcpp7RcppId.Dev_VideoStreamCount, 0, GetValueOption());
			}

			if (TypeInfo.IsFirmware)
			{
				// In MissingValuesOnly mode the MAC address with the serial number and the product name
				// are read only when empty. LoadInitialValuesMode.All always reads them again.
				if (m_loadInitialValuesMode == LoadInitialValuesMode.All || MacAddress.Length == 0)
				{
					ReadDeviceValue(OpCode.NwMACAddress, 0, GetValueOption());
					ReadDeviceValue(RcppOpCodes.CONF_SERIAL_NUMBER, 0, GetValueOption());
				}

				if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0)
				{
					ReadDeviceValue(OpCode.ProductName, 0, GetValueOption());
				}

				ReadDeviceValue(OpCode.VarIDVersion, 2, GetValueOption());

				if (SWVersionInt >= 1104)
				{
					ReadDeviceValue(OpCode.AuthLevel, 0, GetValueOption());
				}

				// The voltage read is made only when no device GUID is known from
				// XmlDeviceDetails.
				if (XmlDeviceDetails == null || XmlDeviceDetails != null && string.IsNullOrEmpty(XmlDeviceDetails.DeviceGuid))
				{
					if (SWVersionInt >= 1360)
					{
						ReadDeviceValue(OpCode.IntDeviceVoltage, 0, GetValueOption());
					}
				}

				// When Capabilities is null, the null-conditional comparison is false and no input
				// names are read. Otherwise inputs 1 to VideoInputCount are read, for example 1
				// and 2 for a count of 2.
				if (Capabilities?.VideoInputCount > 0)
				{
					// Read the names of all video inputs
					for (UInt16 videoInputId = 1; videoInputId <= Capabilities?.VideoInputCount; videoInputId++)
					{
						ReadDeviceValue(OpCode.VideoInputName, videoInputId, GetValueOption());
					}
				}

				if (SWVersionInt >= 1552)
				{
					ReadDeviceValue(OpCode.EncMode, 0, GetValueOption());
					ReadDeviceValue(OpCode.SessionIDMaxClient, 0, GetValueOption());
				}

				if (TypeInfo.PlatformVersionBeCPP14)
				{
					ReadDeviceValue(OpCode.ActSocketSettings, 0, GetValueOption());
				}

				ReadSealStatus();

				switch (Type)
				{
					case (DeviceType)BVIP.ClassicX_Decoder:
					case (DeviceType)BVIP.ClassicX_Decoder_LED:
						ReadDeviceValue(OpCode.Display, 0, GetValueOption());
						break;
					case (DeviceType)BVIP.XC40:
					case (DeviceType)BVIP.XC40_2:
					case (DeviceType)BVIP.XC40_3:
						if (SWVersionInt > 1024U)
						{
							ReadDeviceValue(OpCode.Display, 0, GetValueOption());
						}
						else
						{
							LoadConfigJS();
						}
						break;
					case (DeviceType)BVIP.VJC2_7000:
					case (DeviceType)BVIP.VJC2_8000:
						// Monitor numbers run from 1 to 4: the loop stops before 5, giving four
						// TileSettings reads.
						for (ushort monNum = 1; monNum < 5; monNum++)
						{
							ReadDeviceValue(OpCode.TileSettings, monNum, GetValueOption());
						}
						break;
				}

				// The flag tells level 2 to call ProcessLoadInitialValuesOld, which uses the
				// AmountRecordings value requested here.
				if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder) && SWVersionInt < 1040U)
				{
					m_loadInitialValuesOld = true;
					ReadDeviceValue(OpCode.AmountRecordings, 0, GetValueOption());
				}

				if (SWVersionInt > 1104 && m_loadLocalHttpPort)
				{
					ReadDeviceValue(RcppOpCodes.CONF_LOCAL_HTTPS_PORT_r, 0, GetValueOption());
					ReadDeviceValue(OpCode.LocalHttpPort, 0, GetValueOption());
				}

				// Only the vendor ID is used. The ServiceMode read depends on it equalling 111.
				GetDeviceTypeIDs(out var vendorID, out _);

				if (vendorID == 111U)
				{
					ReadDeviceValue(OpCode.ServiceMode, 0, GetValueOption());
				}
			}
			else
			{
				// These reads cover storage manager devices that are not firmware types. Product
				// name and software info are read together under the same mode-or-empty-name rule.
				if (IsStorageManagerFamily)
				{
					if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0)
					{
						ReadDeviceValue(OpCode.ProductName, 0, GetValueOption());
						ReadDeviceValue(OpCode.VMS_SW_Info, 0, GetValueOption());
					}

					if (SWVersionInt >= 544)
					{
						ReadDeviceValue(RcppOpCodes.CONF_LOCAL_HTTPS_PORT_r, 0, GetValueOption());
					}

					if (SWVersionInt >= 768)
					{
						// Device details are only read if they are not already known.
						bool readRCPPDeviceDetails = !(XmlDeviceDetails != null && XmlDeviceDetails.DeviceTypeGUI != null && XmlDeviceDetails.DeviceTypeGUI.Length > 0 && XmlDeviceDetails.VariantID >= 0);
						if (m_loadInitialValuesMode == LoadInitialValuesMode.All || readRCPPDeviceDetails)
						{
							ReadDeviceValue(OpCode.RCPPDeviceDetailsID, 0, GetValueOption());
							ReadDeviceValue(OpCode.RCPPDeviceDetailsType, 0, GetValueOption());
						}

						if (XmlDeviceDetails == null)
						{
							ReadDeviceValue(OpCode.SealStatus, 0, GetValueOption());
						}
					}
				}

				switch (Type)
				{
					case (DeviceType)BVIP.DivarXF_BVMS:
					case (DeviceType)BVIP.VidosArchiver:
						if (m_loadInitialValuesMode == LoadInitialValuesMode.All || Name.Length == 0)
						{
							ReadDeviceValue(OpCode.ProductName, 0, GetValueOption());
						}
						break;
				}
			}

			switch (Type)	// VSG
			{
				case (DeviceType)BVIP.VSG:
					ReadDeviceValue(OpCode.DeviceInfo, 0, GetValueOption());   // SB Gateway Info
					ReadDeviceValue(OpCode.VSGStatus, 0, GetValueOption());    // VSG Status
					LoadVSGConfig();
					break;
				case (DeviceType)BVIP.Divar_IP_2x_AN:
				case (DeviceType)BVIP.Divar_IP_3x_AN:
				case (DeviceType)BVIP.Divar_IP_5x_AN:
				case (DeviceType)BVIP.Divar_IP_7x_AN:
					ReadDeviceValue(OpCode.DeviceInfo, 0, GetValueOption());   // SB Gateway Info
					// Cluster group settings are read again in All mode, or when none are held
					// yet.
					if (m_loadInitialValuesMode == LoadInitialValuesMode.All || m_clusterGroupSettings == null)
					{
						ReadDeviceValue(OpCode.ClusterGroupSettings, 0, GetValueOption());   // ClusterGroupSettings
					}
					break;
				case (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_32_VSA:
				case (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_40_VSA:
				case (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_48_VSA:
				case (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_60_VSA:
					if (SWVersionInt >= 2384U)
					{
						ReadDeviceValue(OpCode.RaidArrayStatus, 0, GetValueOption());
					}
					if (SWVersionInt >= 256U && Type != (DeviceType)BVIP.DIVAR_IP_LIGHT_BASE_40_VSA) // Skip for D140/40vsA
					{
						ReadDeviceValue(OpCode.SystemIOInformation, 0, GetValueOption());
						ReadDeviceValue(OpCode.MainFWConfigurationCheck, 0, GetValueOption());
					}
					break;
			}

			if (SWVersionInt >= 1424U)
			{
				// These options come from ValueOptions.ReadValueOptions, not GetValueOption. The
				// read is therefore not counted, and its answer does not affect completion.
				ReadDeviceValue(OpCode.LinkQualitySupport, 0, ValueOptions.ReadValueOptions());
			}

			LoadInitialValuesBiCom();

			if (m_loadInitialValuesMode == LoadInitialValuesMode.All && TypeInfo.IsCPPxCamera)
			{
				ReadDeviceValue(OpCode.HostAssetTagActive, 0, GetValueOption());

				ReadDeviceValue(OpCode.FormatSD, 0, GetValueOption());
			}

			m_waitForAllInitialValuesSend = false;

			// The same completion check as in level 1. It proceeds only if every counted answer
			// has already arrived.
			ProcessReceivedInitialValues();
		}

		/// <summary>
		/// Builds the camera list from a 32-bit selection mask: bit i set means camera i+1 exists.
		/// Each camera found gets a descriptor read and an input-name read. With no stored value
		/// the mask stays 0 and an empty list is passed to UpdateCameras.
		/// </summary>
		private void LoadVSGConfig()
		{
			uint camSelection = 0;
			var options = GetDeviceValue((UInt16)0xD105);
			if (options != null)
			{
				camSelection = options.GetUInt32(0);
			}
			// check the best initialisation
			SortedList<int, ISubDevice> cams = new();
			for (ushort i = 0; i < 32; i++)
			{
				// Example: mask 5 (binary 101) sets bits 0 and 2, giving cameras 1 and 3.
				if (((camSelection >> i) & 1) != 0)
				{
					var camNum = i + 1;
					cams.Add(camNum, new Camera(camNum, this));
					// The camera number fills the first two bytes, high byte first, followed by
					// two zero bytes. For camera 3 this gives {0x00, 0x03, 0x00, 0x00}.
					var temp = new byte[4] { (byte)((camNum >> 8) & 0xFF), (byte)(camNum & 0xFF), 0x00, 0x00 };
					ReadDeviceValue(OpCode.VSGDescriptor, (ushort)camNum, temp, RcppDataType.POctet, GetValueOption());
					ReadDeviceValue(OpCode.VideoInputName, (ushort)camNum, GetValueOption());
				}
			}

			UpdateCameras(cams);
		}

		/// <summary>
		/// Adds the bidirectional-protocol reads to level 2. It returns without reading when the
		/// type lacks DTProtocol.BiCom or the address is still DefaultIP. Every read here is
		/// counted through GetValueOption.
		/// </summary>
		private void LoadInitialValuesBiCom()
		{
			if (!TypeInfo.Protocol.HasFlag(DTProtocol.BiCom))
			{
				return;
			}

			if (URL.IpAddress == DefaultIP)
			{
				return;
			}

			// om is only used to decide lbs. lbs controls the last request, which is made only
			// below version 1280.
			var om = LoadInitialValuesMode.All;
			var lbs = true;

			// Only missing values are loaded, if properties are not previously loaded.
			if (m_biComDeviceProperties == null || (int)m_biComDeviceProperties.Type != AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS)
			{
				om = LoadInitialValuesMode.MissingValuesOnly;
			}

			// Skip loading the transfer settings, if they are already known from autodetect.xml.
			if (om == LoadInitialValuesMode.MissingValuesOnly &&
				XmlDeviceDetails != null && XmlDeviceDetails.CameraFrontendId > 0)
			{
				lbs = false;
			}

			if (SWVersionInt >= 1632U)
			{
				ReadBiComValue("bicom:0002037001a", GetValueOption()); // Device Status request with response
			}

			if (LoadBicomCameraFeatures)
			{
				// Load only features for concerning camera, to have a homogen behaviour between single and dual channel devices.
				int videoInputCount = DeviceTools.RealVideoInputCount(this);
				// A device with zero or one video input gets a single feature request for camera
				// 1. With more inputs there is one request per camera, numbered from 1.
				if (videoInputCount > 1)
				{
					for (ushort camNumber = 1; camNumber <= videoInputCount; camNumber++)
					{
						var val = GetValueOption();
						val.ConfBicomCommandNumDescr = camNumber;
						ReadBiComValue("bicom:0004052001a", val);
					}
				}
				else
				{
					var val = GetValueOption();
					val.ConfBicomCommandNumDescr = 1;
					ReadBiComValue("bicom:0004052001a", val);
				}
			}

			if (SWVersionInt < 1280U && lbs)
			{
				ReadBiComValue("bicom:0002010001us", GetValueOption());
			}
		}

		// Receiver
		private ValueOptions GetValueOption()
		{
			// Every call counts one expected answer. It must therefore be made exactly once per
			// read that is really sent; otherwise the answer total never matches and loading never
			// completes.
			ValueOptions vo = new ValueOptions(ProcessReceivedInitialValues, m_sid);
			m_initialValuesRequested++;
			return vo;
		}

		/// <summary>
		/// Counts one answer for the current load. Each answer, success or failure, triggers the
		/// completion check.
		/// </summary>
		private void ProcessReceivedInitialValues(string id, object val, ValueOptions vo)
		{
			// Answers arriving after the state has left Loading are ignored, so the counters stop
			// changing once a final state is set.
			if (m_initialValuesState != InitialValuesState.Loading)
			{
				return;
			}

			// Only answers carrying this device's m_sid tag are counted.
			if (vo.Tag == m_sid)
			{
				if (vo.Error)
				{
					// An error on one of these listed ids counts as a success, so it never moves
					// the final state away from Complete. Errors on any other id count as
					// failures.
					switch (id)
					{
						case "bicom:0002037001a":   // DeviceStatus
						case "rcpp:0B070C30n0":
						case "rcpp:0BA81030n0":
						case "rcpp:E21D0C30n0":
							++m_initialValuesReceiveSucceeded;
							break;
						default:
							++m_initialValuesReceiveFailed;
							break;
					}
				}
				else
				{
					++m_initialValuesReceiveSucceeded;
				}

				ProcessReceivedInitialValues();
			}
		}

		/// <summary>
		/// Version 1616 and later only. The answer is counted like any other startup value.
		/// </summary>
		public void ReadSealStatus()
		{
			if (SWVersionInt >= 1616U)
			{
				ReadDeviceValue(OpCode.SoftwareSealStatus, 0, GetValueOption());
			}
		}

		/// <summary>
		/// Evaluates the seal status reported by the device.
		/// </summary>
		private void CheckSeal(RcpPlusValue rcppValue)
		{
			// The first byte of the value is read as the seal status. The integrity check is
			// handed to CMSecurity only when SealCheckEnabled is set; its result is applied in
			// OnSealIntegrityChecked.
			SealStatus fwSealStatus = (SealStatus)rcppValue.GetByte(0);
			if (fwSealStatus == SealStatus.Broken)
			{
				SetMessage(MessageType.WarningSeal, tr("Seal broken"));
			}
			// If the device delivered SealStatus = Enabled and SealCheckEnabled = True -> CM does the work, see OnSealIntegrityChecked.
			else if (fwSealStatus == SealStatus.Enabled && CMSecurity.SealCheckEnabled)
			{
				CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, true);
			}
			// If the device sends SealStatus = Unknown and SealCheckEnabled = True -> CM does the whole work. See OnSealIntegrityChecked.
			else if (fwSealStatus == SealStatus.Unknown && CMSecurity.SealCheckEnabled)
			{
				CMSecurity.CheckSealIntegrity(this, OnSealIntegrityChecked, false);
			}
			// Otherwise no alert from CM
			else
			{
				SetMessage(MessageType.WarningSeal, null);
			}

			// The icon and security message are refreshed on every path, including after the
			// warning is cleared.
			UpdateIconID();
			UpdateSecurityMessage();
		}

		/// <summary>
		/// Both CanNotCheck and Integral clear the seal warning. Any other result shows the message
		/// supplied with it.
		/// </summary>
		private void OnSealIntegrityChecked(CMSecurity.SealIntegrity seal, string message)
		{
			if (seal == CMSecurity.SealIntegrity.CanNotCheck || seal == CMSecurity.SealIntegrity.Integral)
			{
				SetMessage(MessageType.WarningSeal, null);
			}
			else
			{
				SetMessage(MessageType.WarningSeal, message);
			}

			UpdateIconID();
			UpdateSecurityMessage();
		}

		/// <summary>
		/// Test from Receiver: If all values requested are processed, parse them, initially for rcp parameters.
		/// </summary>
		private void ProcessReceivedInitialValues()
		{
			lock (this)
			{
				// The counters here only ever grow, so this compares running totals across all
				// levels. For example, after 3 requests at level 1 and 5 more at level 2, the
				// check waits for 8 answers.
				if (m_waitForAllInitialValuesSend || (m_initialValuesReceiveSucceeded + m_initialValuesReceiveFailed) != m_initialValuesRequested)
				{
					return;
				}
			}

			// Final state: no failures gives Complete; at least one success with some failures
			// gives PartialComplete; otherwise LoadFailed. For example, 4 successes and 1 failure
			// give PartialComplete.
			InitialValuesState finaleState = InitialValuesState.LoadFailed;

			if (m_initialValuesReceiveFailed == 0)
			{
				finaleState = InitialValuesState.Complete;
			}
			else if (m_initialValuesReceiveSucceeded > 0)
			{
				finaleState = InitialValuesState.PartialComplete;
			}

			// The level set by the last LoadInitialValues method decides the next step. Level 0 is
			// set outside the code shown here.
			switch (m_loadInitialValuesLevel)
			{
				// Level 0 -> Send Initial level 1 command
				case 0:
					// Level 0 advances only with zero failures. Any failure ends loading at once
					// with the computed state.
					if (m_initialValuesReceiveFailed == 0)
					{
						ParseDeviceProperties();
						LoadInitialValuesL1();
					}
					else
					{
						SendInitialValuesReceivedEvent(finaleState);
					}
					break;

				// Level 1 set from LoadInitialValuesL1 -> Send Initial level 2 command
				case 1:
					ParseDeviceProperties();
					if (m_checkAccessOption)
					{
						LoadInitialValuesL11();
					}
					else
					{
						LoadInitialValuesL2();
					}
					break;

				// Level 11
				case 11:
					// In forced-password mode loading ends at level 11 and skips the level 2
					// reads. In this case sub-devices are created after the event, whereas level 2
					// creates them before it.
					if (ConfDeviceCapabilities != null && ConfDeviceCapabilities.IsInForcePwdMode)
					{
						ParseDeviceProperties();
						if (Type == DeviceType.Unknown)
						{
							CreateNewDeviceType("unknown");
						}
						SendInitialValuesReceivedEvent(finaleState);
						if (SupportSubDevices)
						{
							CreateDevices();
						}
					}
					else
					{
						LoadInitialValuesL2();
					}
					break;

				// Level 2
				case 2:
					{
						if (m_loadInitialValuesOld)
						{
							ProcessLoadInitialValuesOld();
						}

						ParseDeviceProperties();

						// Devices described by the JSON type scheme whose project name is not in
						// SupportedProjects get a warning, but loading still finishes.
						if (TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson && !DeviceTypes.SupportedProjects.Contains(TypeInfo.ProjectCodeName))
						{
							SetMessage(MessageType.Warning, string.Format(tr("This program version has only preliminary support for configuration of device type {0}."), TypeInfo.Name));
						}

						if (!IsStorageManagerFamily)
						{
							RecordingManager.Init(this, false);
						}

						if (Type == DeviceType.Unknown)
						{
							CreateNewDeviceType("unknown");
						}
						if (SupportSubDevices)
						{
							CreateDevices();
						}
						SendInitialValuesReceivedEvent(finaleState);
						break;
					}
			}
		}

		/// <summary>
		/// Sets the final state and raises the loaded event. Around that it clears the booting
		/// warning, checks camera counts and, once, fires deferred device-tree updates.
		/// </summary>
		private void SendInitialValuesReceivedEvent(InitialValuesState finaleState)
		{
			m_initialValuesState = finaleState;
			// The booting warning is cleared only when more than one answer succeeded.
			if (m_initialValuesReceiveSucceeded > 1)
			{
				SetMessage(MessageType.WarningBooting, null);
			}

			// If NumberOfVideoInputs of DeviceCapabilities is different from the number of cameras in Devicetree, open popup to update system configuration
			int numberOfCamerasAccordingDeviceCap = -1;
			if (Capabilities != null)
			{
				numberOfCamerasAccordingDeviceCap = Capabilities.VideoInputCount;
			}
			// The camera count comes from Capabilities, or else from m_deviceCapability. If
			// neither is set it stays -1, which never equals the camera count, so the database
			// check below then runs.
			if (numberOfCamerasAccordingDeviceCap == -1 && m_deviceCapability != null)
			{
				numberOfCamerasAccordingDeviceCap = m_deviceCapability.VideoInputCount;
			}

			SystemConfig_SCDevice scDevice = SystemConfigCollection.GetSCDevice(URL.ID);
			// One excluded type, and loads with no successful answer, skip the check. Otherwise a
			// mismatch with the tree's camera count or the stored system configuration sends this
			// device to CheckDatabase.
			if (Type != (DeviceType)BVIP.EngPC && m_initialValuesReceiveSucceeded > 0)
			{
				if (numberOfCamerasAccordingDeviceCap != this.Camera.Count() || (scDevice != null && (scDevice.CameraCount != numberOfCamerasAccordingDeviceCap)))
				{
					List<IDevice> devicesToCheck = new List<IDevice>();
					devicesToCheck.Add(this);
					SystemConfigCollection.CheckDatabase(devicesToCheck);
				}
			}

			SendInitialValuesReceivedEvent(this);

			// The flag is cleared before the property events are sent, so the device-tree updates
			// fire once, and only after a Complete load.
			if (m_updateDeviceTreeOnInitialValuesLoaded == true && finaleState == InitialValuesState.Complete)
			{
				m_updateDeviceTreeOnInitialValuesLoaded = false;
				// In Device creation time, we have not read all device values, as this is done asynchronously.
				SendPropertyChangedEvent(DBProperty.Name);                      // Trigger Device Tree updated event
				SendPropertyChangedEvent(DBProperty.URL);                       // Trigger Device Tree updated event
				SendPropertyChangedEvent(DBProperty.HWVersion);                 // HWVersion SocInfo
				SendPropertyChangedEvent(DBProperty.SWVersion);                 // SW Version SocInfo
			}
		}

		/// <summary>
		/// Process in the level 2 test, if amount of recordings > 1 and recording version < 1040.
		/// </summary>
		private void ProcessLoadInitialValuesOld()
		{
			bool hasMassStorage = HasMassStorage;

			// Workaround for devices, not simply indicating mass storage by device name
			if (hasMassStorage == false)
			{
				// When HasMassStorage is false, the listed families can still report mass storage
				// through a stored value whose first byte is above zero.
				if (RcppUtil.AllDeviceFamilyMatch(this, "vipx", "nbc", "vrm_proxy"))
				{
					var temp = GetDeviceValue((UInt16)2550); // MassStorageAvailable
					if (temp != null && temp.GetByte(0) > 0)
					{
						hasMassStorage = true;
					}
				}
			}
			if (!hasMassStorage)
			{
				return;
			}

			var tmp = GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.AmountRecordings));
			if (tmp == null)
			{
				return;
			}

			// Reads are issued for recordings 1 to the stored count; a count of 0 issues none. For
			// example, 2 recordings with RecordingCount 1 give four reads.
			uint recordings = tmp.GetUInt32(0);
			for (UInt16 num = 1; num <= recordings; ++num)
			{
				ReadDeviceValue(OpCode.CurrentMaxBitrate, num, GetValueOption());
				ReadDeviceValue(OpCode.SaveRcrdgSttngs, num, GetValueOption());

				if (RecordingManager.RecordingCount > 1)
				{
					ReadDeviceValue(OpCode.GetEmergencyRecordingStatus, num, GetValueOption());
				}
			}
		}

		/// <summary>
		/// Load autodetect xml and parse result
		/// </summary>
		public void LoadAutodetectXml()
		{
			// The response reaches OnHttpValueResponse with the path as tag. The read timeout is
			// raised to 15000.
			var options = new ValueOptions(OnHttpValueResponse, "/autodetect.xml") { ReadTimeout = 15000 };
			HttpDownloadStringAsync(new DeviceValueRequest("/autodetect.xml", options));
		}

		private void SendLoadAutodetectXmlResponseEvent(bool successful, String errorMessage)
		{
			// Nothing is sent without a subscriber. The error flag is the inverse of successful,
			// and m_autodetectXmlCollection is attached only on success.
			if (loadAutodetectXmlResponse != null)
			{
				CMEventArgs args = new CMEventArgs(!successful, errorMessage);
				if (successful)
				{
					args.Result = m_autodetectXmlCollection;
				}
				loadAutodetectXmlResponse(this, args);
			}
		}
		/// <summary>
		/// Load config.js and parse result
		/// </summary>
		public void LoadConfigJS()
		{
			HttpDownloadStringAsync(new DeviceValueRequest("/config.js", new ValueOptions(OnHttpValueResponse, "/config.js")));
		}

		/// <summary>
		/// Prepares to start the firmware update.
		/// </summary>
		/// <param name="args">Firmware upload start arguments.</param>
		/// <returns>Return value of the preparation.</returns>
		public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
		{
			// The client is stored in args. StartFirmwareUpload depends on this call having been
			// made first.
			args.Client = new NetFirmwareUpload(this, SendFirmwareUploadStatusChangedEvent);
			return new CMMethodReturnValue();
		}

		/// <summary>
		/// Starts the firmware update process for the device.
		/// </summary>
		/// <param name="args">Firmware upload start arguments.</param>
		/// <returns>CMReturnValue with information if start was successful</returns>
		public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
		{
			// Without a prepared client the method returns an error result and starts nothing.
			if (args.Client == null)
			{
				return new CMMethodReturnValue(true, tr("Internal firmware update client not existing"), null);
			}

			int res = args.Client.StartFirmwareUpload(args);

			// A client result of 0 means success. Any other value is returned as an error,
			// together with that code.
			if (res == 0)
			{
				return new CMMethodReturnValue(res);
			}

			return new CMMethodReturnValue(true, tr("Internal firmware update client error"), res);
		}

		/// <summary>
		/// Tries to terminate the firmware update process for the device.
		/// </summary>
		public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload)
		{
			// A null upload is ignored.
			if (firmwareUpload != null)
			{
				firmwareUpload.TerminateFirmwareUpload();
			}
		}

		/// <summary>
		/// Actions after firmware update.
		/// </summary>
		public override void CleanupFirmwareUpload()
		{
		}

		private void LogNet(LoggingType logType, IRcpHeader hdr, object val = null, ValueOptions vo = null)
		{
			// With device I/O logging off, the method returns before reading the header. Otherwise
			// the opcode, number and status are passed on with the value.
			if (!CmLog.DeviceIoLoggingEnabled)
			{
				return;
			}
			LogNet(logType, hdr.opCode, hdr.num, val, vo, hdr.status);
		}
	}

}
