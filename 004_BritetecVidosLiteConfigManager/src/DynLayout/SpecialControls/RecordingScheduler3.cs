/*
 * Edits recording, video-analytics (VCA) and scene-mode schedules for the selected cameras, and
 * starts or stops recording on their devices. LoadValues resets shared state, works out from
 * firmware and device family which features apply, then issues single reads whose answers arrive
 * one by one in AddValue or RWError. CheckReceive counts those answers against the number of
 * requests. Once all have arrived, it checks storage and sends one forwarder load task per device;
 * ValueForwarderDoneRead then builds the schedule through InitSettings. SaveValues asks DControl
 * for the values to write and runs write tasks that report back through ValueForwarderDoneWrite.
 * All of these share SharedSettings and the received and requested counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class RecordingScheduler3<T> : DynControl<T> where T: class, ISchedulerControl
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so each T caches its own
		/// ClassInfo, built on first access.
		/// </summary>
		private static ClassInfo m_classInfo = null;
		public override ClassInfo ClassInfo
		{
			get
			{
				if (m_classInfo == null) m_classInfo = Scheduler.GetClassInfo();
				return m_classInfo;
			}
		}

		//RCPP 0A420C30
		protected static string ViprocTaggedConfig = "rcpp:0A420C30n0";
		//RCPP 0A3C0830
		protected static string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
		//RCPP 0A650130
		protected static string ViprocMode = "rcpp:0A650130n0";
		//RCPP 09F30C30
		private static string s_eventScript = "rcpp:09F30C30n0";
		//RCPP 09000830
		protected static string HDMaxNumberOfPartitions = "rcpp:09000830n0";
		//RCPP 09F60130
		protected static string RecordModeSpans = "rcpp:09F60130n0";
		//RCPP 090D0C30
		protected static string HDPartitionGeo = "rcpp:090D0C30n0";

		/// <summary>
		/// Stays false while LoadValues is still issuing reads, so CheckReceive cannot finish early
		/// when an answer comes back before every request has been counted.
		/// </summary>
		protected bool m_sendRequestDone = true;

		/// <summary>
		/// Answers counted by AddValue and RWError; CheckReceive compares this with
		/// m_valuesToReceive, which every Load*Value call raises once per device or camera it asks.
		/// </summary>
		protected int m_receivedCount;
		protected int m_valuesToReceive;

		internal SharedSettingsRS SharedSettings;

		/// <summary>
		/// Ids whose answers AddValue must count, compared in their n0 form; entries added after
		/// the first pass are only there so their answers are recognised.
		/// </summary>
		private readonly List<string> m_valuesToLoad = new List<string>();

		// RCP+ OpCodes for VCA
		private static OpCode[] VCAOpCodes = new OpCode[]
		{
			OpCode.LCA_LCOMMON_MODE,
			OpCode.LCA_LCOMMON_MODE_VF32
		};

		/// <summary>
		/// The creator receives this wrapper and returns the scheduler control, whose value-change
		/// and record-toggle events are then wired here; auto save is off, so changes are written
		/// only through SaveValues.
		/// </summary>
		public RecordingScheduler3(Func<IDynControl, ISchedulerControl> creator)
		{
			//Schedule three has IScheduleControl Instance not just UserControl Instance
			m_control = (T)creator(this);
			SupportAutoSave = false;
			DControl.valueChanged += OnDControlValueChanged;
			DControl.toggleRecording += OnDControlToggleRecording;
		}

		private RecordingScheduler3()
		{
		}

		/// <summary>The settings shared with the scheduler's tab pages are those of the page's targets.</summary>
		public override void FinishControlCreation()
		{
			base.FinishControlCreation();
			SharedSettings = new SharedSettingsRS(Targets);
		}

		/// <summary>
		/// Validation is only delegated to DControl when scene mode is active; otherwise the data
		/// always counts as valid.
		/// </summary>
		public override bool IsValidData()
		{
			return !SharedSettings.IsSceneModeSupported || DControl.IsValidData(SharedSettings);
		}

		/// <summary>
		/// With unsaved edits the toggle is deferred: SwitchRecordingAfterSave is set to 2, and the
		/// Reset before the next load lowers it to 1, which InitSettings takes as the signal to
		/// switch.
		/// </summary>
		private void OnDControlToggleRecording()
		{
			if (IsValueChanged)
			{
				//save first, then switch recording after save
				SwitchRecordingAfterSave = 2;
                SaveValues();
			}
			else
			{
				bool ok = true;
				// While recording runs on a dual-recording setup, DControl must approve the stop
				// before anything is switched.
				if (SharedSettings.IsRecordingsRunning && RecMgmtIsDualRec())
				{
					ok = DControl.CanToggleRecordingDualVRM();
				}
				if (ok)
					SwitchRecording(); //no save neccessary
			}
		}

		/// <summary>
		/// Changes fired while the control is being filled during loading are ignored, so only user
		/// edits mark it dirty and block starting recording until saved.
		/// </summary>
		private void OnDControlValueChanged()
		{
			if (State == ControlState.Loading) return;
			IsValueChanged = true;
			DControl.EnableStartRecording(false);
			//In REC TIMES != 0, DrGetWeekOverView will receive wrong values, do not call SetState(ControlState.ChangedLocal);
		}

		/// <summary>
		/// Reads the value already cached on each device and does not query it; any device whose
		/// first byte is 4 makes the result true, and devices without the value are skipped.
		/// </summary>
		private bool RecMgmtIsDualRec()
		{
			foreach (IDevice dev in SharedSettings.Target.Devices)
			{
				RcpPlusValue recordingModeValue = dev.GetDeviceValue((ushort)0x0A89);
				if (recordingModeValue != null)
				{
					if (recordingModeValue.GetByte(0) == 4)
						return true;
				}
			}
			return false;
		}

		#region Controlmode

		private SchedulerControlMode m_controlMode;

		/// <summary>
		/// The "mode" value is parsed case-insensitively; an empty or unknown value leaves the
		/// previous mode, which starts as the enum's default.
		/// </summary>
		public override void SetAttribute(string key, string val)
		{
			if (key == "mode")
			{
				if (string.IsNullOrEmpty(val)) return;
				if (Enum.TryParse(val, true, out SchedulerControlMode mode))
				{
					m_controlMode = mode;
				}
			}
			else base.SetAttribute(key, val);
		}

		#endregion

		private static string tr(string text)
		{
			return Britetec.Translator.Translate("Scheduler", text);
		}

		/// <summary>
		/// VRM proxies always count as 1; vipx_v4 and nbc families use their video input count;
		/// other devices use the first UInt32 of cached value 0x0900, or 0 when it has not been
		/// read.
		/// </summary>
		protected uint GetNumberOfPartitions(IDevice device)
		{
			if (device.TypeInfo.Platform == DTPlatform.VRM_Proxy)
				return 1;
			if (RcppUtil.AllDeviceFamilyMatch(device, new string[] { "vipx_v4", "nbc" }))
			{
				return Convert.ToUInt32(device.Capabilities.VideoInputCount);
			}
			RcpPlusValue partitionValue = device.GetDeviceValue((ushort)0x0900);
			return partitionValue == null ? 0 : partitionValue.GetUInt32(0);
		}

		/// <summary>
		/// The order matters: flags computed here decide both which reads are issued and which
		/// forwarder values CheckReceive asks for later.
		/// </summary>
		public override void LoadValues()
		{
			if (State == ControlState.Freeze)
				return;

			// Reset also lowers SwitchRecordingAfterSave, so a pending toggle fires at most once.
			Reset();

			DControl.Enable(SharedSettings, false, false);
            if (SharedSettings.Target.Cameras.Count() == 0)
            {
                LockControl(tr("No configured video line selected."));
                SendEventValueReceived();
                return;
            }

			bool outdated = RcppUtil.IsDeviceFamily(SharedSettings.Devices, VersionTools.DeviceFamilyType.VIPX, "<", 0x400u);
			SharedSettings.IsVipXFamilyV400 = RcppUtil.AllDeviceFamilyMatch(SharedSettings.Devices, new string[] { "vipx_v4", "nbc", "vrm_proxy" });
			SharedSettings.IsVCASupported = DynLayoutTools.IsVCAAvailable(SharedSettings.Devices);
			SharedSettings.IsSceneModeSupported = RcppUtil.IsDeviceFamily(SharedSettings.Devices, VersionTools.DeviceFamilyType.CPPxCamera, ">=", 0x580u);
			SharedSettings.ControlMode = m_controlMode;

			bool outdatedHd = RcppUtil.GetMinimalFirmwareVersion(SharedSettings.Devices) >= 0x600u;
			// Loading continues only if the devices are older VIPX models below 0x400 or all
			// belong to the vipx_v4, nbc or vrm_proxy families; any other mix locks the control.
			if (!outdated && !SharedSettings.IsVipXFamilyV400)
			{
				LockControl(tr("Not all of the selected devices have equal firmware version."));
				SendEventValueReceived();
				return;
			}
			DControl.Initialize(SharedSettings);

			// A fixed mode narrows the detected features, e.g. in Recording mode VCA and scene
			// mode are switched off even if the devices support them.
			switch (m_controlMode)
			{
				case SchedulerControlMode.Recording:
					SharedSettings.IsRecordingSupported = true;
					SharedSettings.IsVCASupported = false;
					SharedSettings.IsSceneModeSupported = false;
					break;
				case SchedulerControlMode.VCA:
					SharedSettings.IsRecordingSupported = false;
					SharedSettings.IsSceneModeSupported = false;
					break;
				case SchedulerControlMode.SceneMode:
					SharedSettings.IsRecordingSupported = false;
					SharedSettings.IsVCASupported = false;
					break;
				default:
					break;
			}

			if (SharedSettings.IsSceneModeSupported)
			{
				DControl.RemoveTabPageHolidays();
			}

			m_sendRequestDone = false;
			// All counters start from zero before any request goes out, because each Load call
			// below adds its expected answers to m_valuesToReceive.
			m_valuesToReceive = m_receivedCount = ReceivedCount = 0;
            if (!SharedSettings.IsVipXFamilyV400)
            {
                m_valuesToLoad.Add(HDMaxNumberOfPartitions);
            }
            else if (!outdatedHd)
            {
                m_valuesToLoad.Add(RecordModeSpans);
            }

            // List of L0's to be loaded
            if (outdated) m_valuesToLoad.Add(HDPartitionGeo);
			if (SharedSettings.IsVCASupported)
			{
				m_valuesToLoad.Add(NumberOfViprocConfigs);
			}
			// Only the ids collected so far are read once per device; ViprocMode is added
			// afterwards so that it is read per camera yet still recognised in AddValue.
			m_valuesToLoad.ForEach((cmd) => LoadDeviceValue(cmd));
			if (SharedSettings.IsVCASupported)
			{
				m_valuesToLoad.Add(ViprocMode);
				LoadVideoLineValue(ViprocMode);
			}
			if (SharedSettings.IsSceneModeSupported)
			{
				// The scene count, the current scene and the event script are read from every
				// device; scene names follow in AddValue once every device has reported its count.
				LoadDeviceBiComValue("bicom:000402030Bus");
				LoadDeviceBiComValue("bicom:0004020001us");
				LoadDeviceValue(s_eventScript);
			}
			m_sendRequestDone = true;
			// Requests may have been answered already, so completion is checked once here as well.
			CheckReceive();
		}

		/// <summary>
		/// If DControl marks no forwarder value as set, the save is reported as done at once
		/// without any device writes.
		/// </summary>
		public override void SaveValues()
		{
			DControl.Enable(SharedSettings, false, true);

			RequestCount = SharedSettings.Target.Devices.Count();
			SharedSettings.Tasks = new ValueForwarderSaveTasks(this, SharedSettings.Devices, ValueForwarderDoneWrite);
			SharedSettings.ValueForwarderSet = false;
			DControl.GetForwarderValues(SharedSettings);
			if (SharedSettings.ValueForwarderSet)
			{
				m_receivedCount = ReceivedCount = 0;
				SharedSettings.Tasks.Start();
			}
			else
				SendEventValueSaved();
		}

		/// <summary>
		/// A failed scene-mode read still counts as an answer and only turns scene mode off, so
		/// loading goes on; any other failure sets ReadWriteError, which keeps CheckReceive from
		/// completing.
		/// </summary>
		public override void RWError(string id, ValueOptions vo)
		{
			bool readOperation = vo.IsReadOperation;
			bool wasErrorOnSceneMode = readOperation && (id == "bicom:0004020001us" || id == "bicom:000402030Bus" || id.StartsWith("bicom:0004020301s"));

			if (wasErrorOnSceneMode)
			{
				m_receivedCount++;
				SharedSettings.IsSceneModeSupported = false;
				CheckReceive();
			}
			else
			{
				ReadWriteError = true;
				if (vo.IsReadOperation) CheckReceive();
			}
		}

		public override string GuiValue
		{
			get { return string.Empty; }
			set { }
		}

		/// <summary>
		/// Completes only on the callback that brings ReceivedCount up to RequestCount; a receive
		/// error in the values then sets ReadWriteError and leaves the control unloaded, otherwise
		/// InitSettings fills it.
		/// </summary>
		public void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze) return;
			++ReceivedCount;

			if (ReceivedCount == RequestCount)
			{
				bool readError = false;
				foreach (IDevice dev in SharedSettings.Devices)
				{
					if (readError) break;
					//loop over received values...
					foreach (KeyValuePair<ushort, ForwarderValue> val in args.Values)
					{
						if (val.Value.RcpPlusValueStatus.ReceiveError > 0)
						{
							ReadWriteError = true;
							readError = true;
						}
					}
				}
				if (readError)
				{
					return;
				}
				InitSettings();
			}
		}

		/// <summary>
		/// Builds the scene-mode schedule from the loaded data before SetValues hands it to
		/// DControl, then honours a toggle that was deferred until a save had finished.
		/// </summary>
		private void InitSettings()
		{
			SharedSettings.CreateSceneModeSchedule();
			SetValues();
			SetState(ControlState.Loaded);
			SetControlEnabled(true);
			if (SwitchRecordingAfterSave == 1)
			{
				SwitchRecordingAfterSave = 0;
				SwitchRecording();
			}
		}

		protected override void SetControlEnabled(bool enabled)
		{
			DControl.Enable(SharedSettings, enabled, false);
		}

		/// <summary>
		/// On the last callback a failed result sets ReadWriteError before the save is reported.
		/// </summary>
		public void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze) return;
			++ReceivedCount;

			if (ReceivedCount == RequestCount)
			{
				foreach (IDevice dev in SharedSettings.Target.Devices.Where((d) => d != null))
				{
					if (!args.Success)
					{
						ReadWriteError = true;
						break;
					}
				}
				SendEventValueSaved();
			}
		}

		public override void Reset()
		{
			DControl.Reset();
			SharedSettings.Clear();
			m_valuesToLoad.Clear();
			m_receivedCount = ReceivedCount = 0;
			// Each Reset lowers the value by one: 2 becomes 1 and a switch happens on the next
			// load, while further Resets push it below 1 so InitSettings never sees 1.
			SwitchRecordingAfterSave--; //prevent setting, if save fails
			base.Reset();
		}

		public override void Freeze(bool on)
		{
			base.Freeze(on);
			// Recording state may have changed while frozen, so it is refreshed when unfreezing.
			if (!on)
			{
				SetRecordingRunning();
				if (!SharedSettings.IsVipXFamilyV400)
					DControl.Enable(SharedSettings, true, false);
			}
			DControl.Freeze(on);
		}

		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			// Each branch counts its answer before checking completion; returning early without
			// CheckReceive leaves the count raised, and a later answer triggers the check.
			if (State == ControlState.Freeze) return;
			if (id == "bicom:0004020001us") // scene mode
			{
				m_receivedCount++;
				if (vo.Device == null) return;
				SharedSettings.SceneModeByDevice[vo.Device] = (ushort)val;
				CheckReceive();
			}
			if (id == "bicom:000402030Bus") // Number of scenes
			{
				m_receivedCount++;
				// Values collected per device; e.g. two devices reporting 4 and 6 give
				// MultipleValue with ValueMin 4, so names 1 to 4 are requested from each device,
				// adding 4 × 2 expected answers before CheckReceive runs.
				SharedSettings.SceneModesCount.Value = GuardedConvert.ToInt32(val.ToString());
				if (SharedSettings.SceneModesCount.ValueCount == SharedSettings.Target.Devices.Count())
				{
					// With fewer than 2 scenes on any device, scene mode is switched off for the
					// whole selection.
					if (SharedSettings.SceneModesCount.ValueMin < 2)
						SharedSettings.IsSceneModeSupported = false; // not supported by all
					int maxScenes = SharedSettings.SceneModesCount.MultipleValue ? SharedSettings.SceneModesCount.ValueMin : SharedSettings.SceneModesCount.Value;
					for (int i = 1; i < maxScenes + 1; ++i)
					{
						SharedSettings.SceneModesById[i] = new ObjectValueContainer();
						LoadDeviceBiComValue("bicom:0004020301s", i);
					}
				}
				CheckReceive();
			}
			else if (id.StartsWith("bicom:0004020301s")) // Scene name
			{
				m_receivedCount++;
				// vo.iTag carries the scene index set by LoadDeviceBiComValue, which picks the
				// container created above.
				SharedSettings.SceneModesById[vo.iTag].Value = val;
				CheckReceive();
			}
			else
			{
				// Ids may come back with a tag; converting to the n0 form lets them match the ids
				// kept in m_valuesToLoad.
				id = RcppUtil.ConvertValueIDTo0(id);
				if (id == s_eventScript) //Eventscript
				{
					m_receivedCount++;
					if (val.GetType() != typeof(byte[])) return;
					if (vo.Device == null) return;
					string eventscript = string.Empty;
					try
					{
						byte[] compressed = val as byte[];
						// The event script arrives compressed; if it cannot be decompressed, an
						// empty script is stored for that device.
						eventscript = ConvertArray.ToString((object)MSCompression.Decompress(compressed));
					}
					catch (CompressionException)
					{
						//ignore compression failures and try to preload anyway
					}
					SharedSettings.EventScriptByDevice[vo.Device] = eventscript;
					CheckReceive();
				}
				if (m_valuesToLoad.Contains(id))
				{
					m_receivedCount++;
					if (id == ViprocMode && vo.Tag != null && vo.Tag is Camera)
					{
						SharedSettings.ViprocModeByVideoLine[vo.Tag as Camera] = (byte)val;
					}
					if (id == NumberOfViprocConfigs)
					{
						// Profile counts gather until every device has answered; the smallest
						// count decides how many tagged configs are read, e.g. counts 4, 2 and 3
						// request configs 1 and 2 on every non-virtual camera.
						uint numberOfProfiles = Convert.ToUInt32(val);
						if (vo.Device.Camera.Count > 0)
						{
							(vo.Device.Camera.First().Value as Camera).NumberOfVcaProfiles = numberOfProfiles;
							SharedSettings.NumberOfViprocConfigs.Add(numberOfProfiles);

							if (SharedSettings.NumberOfViprocConfigs.Count == SharedSettings.Target.Devices.Count())
							{
								uint min = SharedSettings.NumberOfViprocConfigs.Min();
								for (int i = 1; i <= min; ++i)
								{
									ViprocTaggedConfig viprocTaggedConfig = new ViprocTaggedConfig((uint)i);
									viprocTaggedConfig.AddItem((ushort)0x0A40);
									m_valuesToLoad.Add(ViprocTaggedConfig);
									LoadVideoLineValue(ViprocTaggedConfig, viprocTaggedConfig.GetByteArray());
								}
							}
						}
					}
					if (id == ViprocTaggedConfig)
					{
						ViprocTaggedConfig viprocTaggedConfig = new ViprocTaggedConfig((byte[])val);
						if (viprocTaggedConfig != null)
						{
							SharedSettings.ViprocTaggedConfig[viprocTaggedConfig.ConfigID] = viprocTaggedConfig;
						}
					}
					CheckReceive();
				}
			}
		}

		private void CheckReceive()
		{
			// Two phases: first every single read must be answered without error, then the
			// forwarder loads per device are sent and answered through ValueForwarderDoneRead.
			if (m_receivedCount == m_valuesToReceive && m_sendRequestDone && !ReadWriteError)
			{
				m_receivedCount = 0;
				m_valuesToLoad.Clear();
				foreach (IDevice device in SharedSettings.Target.Devices)
				{
					byte noDisc = 0;
					RcpPlusValue discMissing = device.GetDeviceValue((ushort)0x09F6);
					if (discMissing != null)
					{
						noDisc = discMissing.GetByte(0);
					}
					// A device without mass storage passes only if its first byte of value 0x09F6
					// is nonzero; otherwise the check stops at the first failing device and locks
					// the control.
					if (!device.HasMassStorage && noDisc == 0)
					{
						LockControl(tr("Not all of the selected devices have a hard drive."));
						return;
					}
					else if (noDisc == 0 && device.RecordingSettingsDump != null && device.RecordingSettingsDump.HDPartitionGeo.GetCountOfPartitions() == 0)
					{
						LockControl(tr("Not all storage media of the selected devices are partitioned."));
						return;
					}
				}
				m_receivedCount = ReceivedCount = 0;
				// From here ReceivedCount and RequestCount count forwarder loads, one per device,
				// instead of single reads.
				RequestCount = SharedSettings.Target.Devices.Count();
				foreach (IDevice device in SharedSettings.Target.Devices)
				{
					uint numberOfPartitions = GetNumberOfPartitions(device);
					List<ForwarderValue> requestedValueList = new List<ForwarderValue>();
					if (SharedSettings.IsRecordingSupported)
					{
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_HD_RECORD_SCHEDULE_r, 1, numberOfPartitions));
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_HD_RECORD_HOLIDAYS_r, 1, numberOfPartitions));
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_HD_RECORD_PROFILES_r, 1, numberOfPartitions));
					}

					if (SharedSettings.IsVCASupported && !SharedSettings.IsDome)
					{
						// Without virtual line data every selected camera is used; otherwise
						// virtual lines are left out of the VCA request.
						List<int> supportsVCALines = new List<int>(device.ConfVirtualLines == null ? SharedSettings.Target.Cameras.Select((c) => c.ID) : SharedSettings.Target.Cameras.Where((c) => !device.ConfVirtualLines.IsVirtualLine(c.ID)).Select((c) => c.ID));

						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_VIPROC_WEEKLY_SCHEDULE_r, supportsVCALines)); //reqest viproc mode
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_VIPROC_HOLIDAYS_SCHEDULE_r, supportsVCALines));
					}
					if (SharedSettings.IsRecordingSupported && SharedSettings.IsVipXFamilyV400)
					{
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_REC_MGNT_r, 0, 1)); // wideRecordingMode
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_HD_RECORD_SCHEDULE_SECONDARY_r, 1, numberOfPartitions)); // failover timer list Primary
						requestedValueList.Add(new ForwarderValue(RcppOpCodes.CONF_HD_RECORD_PROFILES_SECONDARY_r, 1, numberOfPartitions)); // failover timer list Secondary
					}
					// Each device gets its own load task; a device with nothing to request skips
					// the round trip and goes straight to InitSettings.
					if (requestedValueList.Count > 0)
						new ValueForwarderLoadTask(this, device, requestedValueList, ValueForwarderDoneRead);
					else
					{
						ReceivedCount = RequestCount = 0;
						InitSettings();
					}
				}
			}
		}

		/// <summary>
		/// Recording status events only refresh the running flags and re-enable the control for
		/// non-V400 devices; the arguments are unused.
		/// </summary>
		private void HDRecordingChanged(IDevice device, int line, int recording, bool running)
		{
			if (State == ControlState.Freeze) return;
			SetRecordingRunning();
			if (!SharedSettings.IsVipXFamilyV400)
				DControl.Enable(SharedSettings, true, false);
		}

		protected void SetValues()
		{
			SetRecordingRunning();
			if (SharedSettings.SceneModesCount.MultipleValue)
				SharedSettings.SendMessage(tr("Scene modes vary considerably for selected devices."));
			if (SharedSettings.IsDome)
				SharedSettings.SendMessage(tr("VCA scheduling is not supported for PTZ cameras."));
			// DControl returns true when the values it was given need writing, and these are saved
			// at once unless the control is frozen.
			if (DControl.SetSchedulerValues(SharedSettings) && State != ControlState.Freeze)
				SaveValues();
		}

		// for hold to record button
		internal int SwitchRecordingAfterSave = 0;
		internal void SwitchRecording()
		{
			// The shared flag is flipped first, so the control and every device follow the same
			// new state.
			SharedSettings.IsRecordingsRunning = !SharedSettings.IsRecordingsRunning;
			DControl.Enable(SharedSettings, true, false);
			foreach (IDevice device in SharedSettings.Target.Devices)
			{
				if (SharedSettings.IsRecordingsRunning) device.RecordingManager.StartRecordings();
				else device.RecordingManager.StopRecordings();
			}
		}

		private void SetRecordingRunning()
		{
			// Outside Recording mode the flags stay untouched; each flag is true if any device
			// reports recording running on that index.
			if (m_controlMode == SchedulerControlMode.Recording)
			{
				SharedSettings.RecordingRunning[0] = SharedSettings.Target.Devices.Any((d) => d.RecordingManager != null && d.RecordingManager.RecordingRunning(0));
				SharedSettings.RecordingRunning[1] = SharedSettings.Target.Devices.Any((d) => d.RecordingManager != null && d.RecordingManager.RecordingRunning(1));
			}
		}

		/// <summary>
		/// These device types get the extended read timeout in LoadDeviceValue and
		/// LoadVideoLineValue.
		/// </summary>
		private DeviceType[] m_slowDevices = new DeviceType[]
		{
			DeviceType.VIPXMULTI1804,
			DeviceType.VIPXMULTI3608,
			DeviceType.VJ_DC120,
			DeviceType.BML030,
			DeviceType.BML130
		};
		private const int extendedTimeout = 30000;

		/// <summary>
		/// An id that does not parse is ignored without counting, so it never blocks completion;
		/// otherwise one read goes to each device.
		/// </summary>
		public void LoadDeviceValue(string id)
		{
			uint opCode = 0;
			ushort tag = 0;
			if (!RcpPlusValue.ParseControlId(id, ref opCode, ref tag))
			{
				//no L0 (invalid id)
				return;
			}
			foreach (IDevice device in SharedSettings.Target.Devices)
			{
				m_valuesToReceive++;
				ValueOptions vo = new ValueOptions(this);
				if (m_slowDevices.Contains(device.Type))
				{
					vo.ReadTimeout = extendedTimeout;
				}
				device.ReadDeviceValue((OpCode)opCode, 0, vo);
			}
		}

		/// <summary>
		/// With an index, the scene number rides along in vo.iTag so AddValue can file the answer
		/// under the right scene.
		/// </summary>
		public void LoadDeviceBiComValue(string id, int index = -1)
		{
			foreach (IDevice device in SharedSettings.Target.Devices)
			{
				m_valuesToReceive++;
				ValueOptions vo = new ValueOptions(this);
				if (index != -1)
				{
					vo.iTag = index;
					id = BiComValue.SetIndex(id, index);
				}
				device.ReadBiComValue(id, vo);
			}
		}

		public void LoadVideoLineValue(string id, object val = null)
		{
			uint opCode = 0;
			ushort tag = 0;
			if (!RcpPlusValue.ParseControlId(id, ref opCode, ref tag))
			{
				//no L0 (invalid id)
				return;
			}
			// One read per camera, using the camera ID as the line and val as the request payload;
			// virtual lines are skipped only for tagged configs and then are not counted.
			foreach (Camera cam in SharedSettings.Target.Cameras)
			{
				if (id == ViprocTaggedConfig && cam.VirtualLine) // test requirement
				{
					continue;
				}
				m_valuesToReceive++;
				ValueOptions vo = new ValueOptions(this, cam) { iTag = tag };
				if (m_slowDevices.Contains(cam.Device.Type))
				{
					vo.ReadTimeout = extendedTimeout;
				}

				cam.Device.ReadDeviceValue((OpCode)opCode, (ushort)cam.ID, val, RcpPlusValue.GetRcppDataType((OpCode)opCode), vo);
			}
		}

		private void SubscribeRecordingStatus(IDevice device)
		{
			if (device.RecordingManager != null)
				device.RecordingManager.statusChanged += new RecordingManager.RecordingStatusChangedEvent(HDRecordingChanged);
		}

		private void UnsubscribeRecordingStatus(IDevice device)
		{
			// Removing a new delegate works because delegates compare equal by target and method,
			// so this undoes SubscribeRecordingStatus.
			if (device.RecordingManager != null)
				device.RecordingManager.statusChanged -= new RecordingManager.RecordingStatusChangedEvent(HDRecordingChanged);
		}
	}
}
