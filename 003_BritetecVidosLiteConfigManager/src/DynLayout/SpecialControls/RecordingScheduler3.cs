/*
 * Drives a scheduler editor for a set of target devices in one of three modes (recording, VCA or
 * scene mode), reading its settings from the devices and writing them back. LoadValues checks
 * firmware and capabilities in SharedSettings, then sends device, video-line and BiCom reads,
 * counting each request in m_valuesToReceive. AddValue and RWError count each reply in
 * m_receivedCount and store it in SharedSettings. CheckReceive waits until the two counts match
 * and every request has gone out, then starts forwarder load tasks per device, whose completion
 * leads through InitSettings to SetValues. Saving goes the other way: DControl fills forwarder
 * write tasks, and ValueForwarderDoneWrite reports the save once every device has answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.SchedulerControl;
using Britetec.VidosLite.ConfigManager.Controls.SchedulerControl.Common;
using Britetec.VidosLite.ConfigManager.DynLayout.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  public class RecordingScheduler3<T> : DynControl<T> where T : class, ISchedulerControl
  {
    /// <summary>
    /// Read timeout given to ValueOptions for reads sent to the device types in m_slowDevices,
    /// instead of the default.
    /// </summary>
    private const int extendedTimeout = 30000;
    /// <summary>
    /// Static field of a generic class, so each closed type RecordingScheduler3&lt;T&gt; keeps and
    /// lazily fills its own cached ClassInfo.
    /// </summary>
    private static ClassInfo m_classInfo;
    public override ClassInfo ClassInfo
    {
      get
      {
        if (m_classInfo == null)
        {
          m_classInfo = Scheduler.GetClassInfo();
        }

        return m_classInfo;
      }
    }

    public override bool IsValidData()
    {
      // Data counts as valid unless scene mode is supported, in which case DControl must accept
      // the shared settings.
      return !SharedSettings.IsSceneModeSupported || DControl.IsValidData(SharedSettings);
    }

    protected static string ViprocTaggedConfig = "rcpp:0A420C30n0";
    protected static string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
    protected static string ViprocMode = "rcpp:0A650130n0";
    private static string s_eventScript = "rcpp:09F30C30n0";
    protected static string HDMaxNumberOfPartitions = "rcpp:09000830n0";
    protected static string RecordModeSpans = "rcpp:09F60130n0";
    protected static string HDPartitionGeo = "rcpp:090D0C30n0";

    private Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType[] m_slowDevices =
    {
      DCGen.VIPX600,
      DCGen.VIPX700,
      DCGen.VIPX1600,
      DCGen.VIPXDome,
      DCGen.VRM
    };

    private SchedulerControlMode m_controlMode = SchedulerControlMode.Recording;
    /// <summary>
    /// False while LoadValues is still sending reads, so that replies arriving early cannot make
    /// CheckReceive finish before every request has been counted.
    /// </summary>
    protected bool m_sendRequestDone = true;
    protected int m_receivedCount;
    protected int m_valuesToReceive;
    internal SharedSettingsRS SharedSettings;

    /// <summary>
    /// Deferred recording toggle: OnDControlToggleRecording sets it to 2, each Reset lowers it by
    /// one, and InitSettings toggles recording only when it is exactly 1, then sets it back to 0.
    /// </summary>
    internal int SwitchRecordingAfterSave = 0;

    private static RcpPlus.OpCode[] VCAOpCodes =
    {
      (RcpPlus.OpCode)0xA660C30,
      (RcpPlus.OpCode)0xA670C30
    };

    private readonly List<string> m_valuesToLoad = new List<string>();

    #region

    public RecordingScheduler3(Func<IDynControl, ISchedulerControl> creator)
    {
      // The creator gets this instance, so the scheduler control it builds can refer back to this
      // wrapper; DControl is only usable after this assignment.
      m_control = creator(this);
      SupportAutoSave = false;
      DControl.valueChanged += OnDControlValueChanged;
      DControl.toggleRecording += OnDControlToggleRecording;
    }

    #endregion

    private void OnDControlToggleRecording()
    {
      // Unsaved edits are saved first, and the toggle waits for the reload: 2 becomes 1 after one
      // Reset, and InitSettings then calls SwitchRecording.
      if (IsValueChanged)
      {
        SwitchRecordingAfterSave = 2;
        SaveValues();
      }
      else
      {
        var result = true;
        // When recordings run and a device reports dual recording, DControl must confirm the
        // toggle; without both conditions the toggle goes ahead directly.
        if (SharedSettings.IsRecordingsRunning &&
            RecMgmtIsDualRec())
        {
          result = DControl.CanToggleRecordingDualVRM();
        }
        if (result)
        {
          SwitchRecording();
        }
      }
    }

    private void OnDControlValueChanged()
    {
      // Changes raised while values are being loaded into the controls are not user edits and must
      // not mark the data as changed.
      if (State == ControlState.Loading)
      {
        return;
      }
      IsValueChanged = true;
      // Recording cannot be started while there are unsaved edits; the button is enabled again
      // through later DControl.Enable calls.
      DControl.EnableStartRecording(false);
    }

    private RecordingScheduler3()
    {
    }

    private void RegisterRecordingManager(IDevice device)
    {
      if (device.RecordingManager != null)
      {
        device.RecordingManager.statusChanged += HDRecordingChanged;
      }
    }

    private void UnregisterRecordingManager(IDevice device)
    {
      if (device.RecordingManager != null)
      {
        device.RecordingManager.statusChanged -= HDRecordingChanged;
      }
    }

    private bool RecMgmtIsDualRec()
    {
      // Reads only values already cached on each device and returns true as soon as any one device
      // reports state 4.
      foreach (var device in SharedSettings.Target.Devices)
      {
        var recordingState = device.GetDeviceValue(0xA89);
        if (recordingState != null)
        {
          var recMgmtState = recordingState.GetByte(0);
          if (recMgmtState == 4)
          {
            //Double Recording Mode
            return true;
          }
        }
      }
      return false;
    }


    public override void SetAttribute(string key, string val)
    {
      if (key == "mode")
      {
        if (string.IsNullOrEmpty(val))
        {
          return;
        }
        SchedulerControlMode controlMode;
        // Case-insensitive parse; an empty or unknown value leaves the default Recording mode
        // unchanged.
        if (Enum.TryParse(val, true, out controlMode))
        {
          m_controlMode = controlMode;
        }
      }
      else
      {
        base.SetAttribute(key, val);
      }
    }

    public void LoadDeviceValue(string id)
    {
      uint opcode = 0;
      ushort itag = 0;
      // Only the opcode is used; the read always goes to index 0 of each device, and an id that
      // cannot be parsed sends no request.
      var parsed = RcpPlusValue.ParseControlId(id, ref opcode, ref itag);
      if (!parsed)
      {
        return;
      }
      foreach (var device in SharedSettings.Target.Devices)
      {
        // Counted before the read is sent so that CheckReceive cannot treat the load as complete
        // while replies are still due.
        m_valuesToReceive++;
        var vo = new ValueOptions(this);
        if (m_slowDevices.Contains(device.Type))
        {
          vo.ReadTimeout = extendedTimeout;
        }
        device.ReadDeviceValue((RcpPlus.OpCode)opcode, 0, vo);
      }
    }

    public void LoadDeviceBiComValue(string id, int index = -1)
    {
      foreach (var device in SharedSettings.Target.Devices)
      {
        m_valuesToReceive++;
        var vo = new ValueOptions(this);
        // With an index, both iTag and the id carry it, so AddValue can tell from vo.iTag which
        // scene-mode slot the reply belongs to.
        if (index != -1)
        {
          vo.iTag = index;
          id = BiComTools.BiComValue.SetIndex(id, index);
        }
        device.ReadBiComValue(id, vo);
      }
    }

    public void LoadVideoLineValue(string id, object val = null)
    {
      uint opcode = 0;
      ushort itag = 0;
      var parsed = RcpPlusValue.ParseControlId(id, ref opcode, ref itag);
      if (!parsed)
      {
        return;
      }
      foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.Camera videoLine in SharedSettings.Target.Cameras)
      {
        // Tagged VCA configurations are not read for virtual lines, so no reply is expected from
        // them either.
        if ((id == ViprocTaggedConfig) && (videoLine.VirtualLine))
        {
          continue;
        }
        m_valuesToReceive++;
        // The video line is passed as tag so AddValue can map per-line replies such as ViprocMode
        // back to their camera; iTag comes from the parsed id.
        var vo = new ValueOptions(this, videoLine) {iTag = itag};
        if (m_slowDevices.Contains(videoLine.Device.Type))
        {
          vo.ReadTimeout = extendedTimeout;
        }
        // val is sent along with the read, for example the request bytes of one tagged
        // configuration built in AddValue.
        videoLine.Device.ReadDeviceValue((RcpPlus.OpCode)opcode, (ushort)videoLine.ID,
          val, RcpPlusValue.GetRcppDataType((RcpPlus.OpCode)opcode), vo);
      }
    }

    private static string tr(string text)
    {
      return Translator.Translate("Scheduler", text);
    }

    public override void LoadValues()
    {
      // A frozen control keeps its current state and sends no reads.
      if (State == ControlState.Freeze)
      {
        return;
      }
      Reset();
      //Controls Enabled
      DControl.Enable(SharedSettings, false, false);
      // With no video line selected the control is locked and the value-received event is still
      // raised, so callers waiting for the load are not left hanging.
      if (SharedSettings.Target.Cameras.Count() == 0)
      {
        LockControl(tr("No configured video line selected."));
        SendEventValueReceived();
        return;
      }
      // True only when RcppUtil reports the devices as VIPX family below threshold 0x400; together
      // with IsVipXFamilyV400 it decides whether the control can be used at all.
      var allDevicesEqual = RcppUtil.IsDeviceFamily(SharedSettings.Devices, VersionTools.DeviceFamilyType.VIPX, "<",
        0x400u);
      const uint taggedConfigMinFw = 0x600u;
      var taggedConfigSupported = RcppUtil.GetMinimalFirmwareVersion(SharedSettings.Devices) >= taggedConfigMinFw;
      SharedSettings.IsVipXFamilyV400 = RcppUtil.AllDeviceFamilyMatch(SharedSettings.Devices, "vipx_v4", "nbc",
        "vrm_proxy");
      SharedSettings.IsVCASupported = DynLayoutTools.IsVCAAvailable(SharedSettings.Devices, null, null);
      SharedSettings.IsSceneModeSupported = RcppUtil.IsDeviceFamily(SharedSettings.Devices,
        VersionTools.DeviceFamilyType.CPPxCamera, ">=", 0x580u);
      SharedSettings.ControlMode = m_controlMode;
      if (!allDevicesEqual && !SharedSettings.IsVipXFamilyV400)
      {
        LockControl(tr("Not all of the selected devices have equal firmware version."));
        SendEventValueReceived();
        return;
      }
      //Initial controls setup
      DControl.Initialize(SharedSettings);
      // Each mode switches off the features it does not edit, so only the VCA and scene-mode flags
      // detected above survive in their own mode; scene mode, for instance, stays on only in
      // SceneMode mode.
      switch (m_controlMode)
      {
        case SchedulerControlMode.Recording:
        {
          SharedSettings.IsRecordingSupported = true;
          SharedSettings.IsVCASupported = false;
          SharedSettings.IsSceneModeSupported = false;
          break;
        }
        case SchedulerControlMode.VCA:
        {
          SharedSettings.IsRecordingSupported = false;
          SharedSettings.IsSceneModeSupported = false;
          break;
        }
        case SchedulerControlMode.SceneMode:
        {
          SharedSettings.IsRecordingSupported = false;
          SharedSettings.IsVCASupported = false;
          break;
        }
      }

      if (SharedSettings.IsSceneModeSupported)
      {
        DControl.RemoveTabPageHolidays();
      }
      m_sendRequestDone = false;
      // Every counter starts from zero before any read is sent, because replies to this load are
      // counted against m_valuesToReceive.
      m_valuesToReceive = m_receivedCount = ReceivedCount = 0;
      // Each listed value is read once per device; with 2 devices and 3 listed values, 6 replies
      // are expected before CheckReceive can go on.
      if (!SharedSettings.IsVipXFamilyV400)
      {
        m_valuesToLoad.Add(HDMaxNumberOfPartitions);
      }
      else if (!taggedConfigSupported)
      {
        m_valuesToLoad.Add(RecordModeSpans);
      }
      if (allDevicesEqual)
      {
        m_valuesToLoad.Add(HDPartitionGeo);
      }
      if (SharedSettings.IsVCASupported)
      {
        m_valuesToLoad.Add(NumberOfViprocConfigs);
      }

      m_valuesToLoad.ForEach(cmd => LoadDeviceValue(cmd));

      if (SharedSettings.IsVCASupported)
      {
        // Added to the list only after the device-wide reads, because it is read per video line;
        // it must still be in the list so AddValue accepts its replies.
        m_valuesToLoad.Add(ViprocMode);
        LoadVideoLineValue(ViprocMode);
      }
      if (SharedSettings.IsSceneModeSupported)
      {
        LoadDeviceBiComValue("bicom:000402030Bus");
        LoadDeviceBiComValue("bicom:0004020001us");
        LoadDeviceValue(s_eventScript);
      }
      // All requests are now counted; this CheckReceive covers the case where every reply already
      // arrived, or none were sent.
      m_sendRequestDone = true;
      CheckReceive();
    }

    public override void SaveValues()
    {
      DControl.Enable(SharedSettings, false, true);
      // One write task per device is expected; ValueForwarderDoneWrite reports the save once
      // ReceivedCount reaches this count.
      RequestCount = SharedSettings.Target.Devices.Count();
      SharedSettings.Tasks = new ValueForwarderSaveTasks(this, SharedSettings.Devices, ValueForwarderDoneWrite);
      SharedSettings.ValueForwarderSet = false;
      DControl.GetForwarderValues(SharedSettings);
      // DControl sets ValueForwarderSet only when it added something to write; otherwise the save
      // is reported at once with no device traffic.
      if (SharedSettings.ValueForwarderSet)
      {
        m_receivedCount = ReceivedCount = 0;
        SharedSettings.Tasks.Start();
      }
      else
      {
        SendEventValueSaved();
      }
    }

    public override void RWError(string id, ValueOptions vo)
    {
      // A failed read of any scene-mode BiCom value is taken as the device lacking scene mode: the
      // reply is still counted and scene mode is switched off instead of flagging an error.
      var isSceneModeConfigured = vo.IsReadOperation &&
                                  (id == "bicom:0004020001us" ||
                                   id == "bicom:000402030Bus" ||
                                   id.StartsWith("bicom:0004020301s"));
      if (isSceneModeConfigured)
      {
        m_receivedCount++;
        SharedSettings.IsSceneModeSupported = false;
        CheckReceive();
      }
      else
      {
        // Any other failure sets ReadWriteError, which keeps CheckReceive from finishing the load;
        // write failures do not call CheckReceive.
        ReadWriteError = true;
        if (vo.IsReadOperation)
        {
          CheckReceive();
        }
      }
    }

    public override string GuiValue
    {
      get { return string.Empty; }
      set { }
    }

    public void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }
      // One callback is counted per device load task; settings are applied only after the last
      // one, and not at all if any returned value reports a receive error.
      ReceivedCount++;
      if (ReceivedCount == RequestCount)
      {
        var isError = false;
        foreach (var d in SharedSettings.Devices)
        {
          if (isError)
          {
            break;
          }
          foreach (var value in args.Values)
          {
            if (value.Value.RcpPlusValueStatus.ReceiveError > 0)
            {
              ReadWriteError = true;
              isError = true;
            }
          }
        }

        if (isError)
        {
          return;
        }
        InitSettings();
      }
    }

    private void InitSettings()
    {
      // Builds the scene-mode schedule from the collected replies before SetValues hands the
      // settings to DControl.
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

    public void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }
      ReceivedCount++;
      if (ReceivedCount == RequestCount)
      {
        // Once every write task has answered, a failed result sets ReadWriteError, and the saved
        // event is raised in either case.
        foreach (var d in SharedSettings.Target.Devices.Where(d => d != null))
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
      // Counts the pending deferred toggle down by one on every reset; see
      // SwitchRecordingAfterSave.
      SwitchRecordingAfterSave--;
      base.Reset();
    }

    public override void Freeze(bool on)
    {
      base.Freeze(on);
      // On unfreeze the recording state is read again, because HDRecordingChanged ignores status
      // changes while frozen.
      if (!on)
      {
        SetRecordingRunning();
        if (!SharedSettings.IsVipXFamilyV400)
        {
          DControl.Enable(SharedSettings, true, false);
        }
      }
      DControl.Freeze(on);
    }

    public override void AddValue(string id, object val, ValueOptions vo = null)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }
      // Current scene mode of one device, stored by device; a reply without a device is counted
      // but not stored.
      if (id == "bicom:0004020001us")
      {
        m_receivedCount++;
        if (vo.Device == null)
        {
          return;
        }
        SharedSettings.SceneModeByDevice[vo.Device] = (ushort)val;
        CheckReceive();
      }
      if (id == "bicom:000402030Bus")
      {
        m_receivedCount++;
        SharedSettings.SceneModesCount.Value = GuardedConvert.ToInt32(val.ToString());
        // SceneModesCount gathers one value per device; only when every device has answered are
        // the per-mode entries read.
        if (SharedSettings.SceneModesCount.ValueCount == SharedSettings.Target.Devices.Count())
        {
          if (SharedSettings.SceneModesCount.ValueMin < 2)
          {
            SharedSettings.IsSceneModeSupported = false;
          }
          // With differing counts the smallest is used: devices reporting 3 and 5 give
          // MultipleValue, count 3, and ids 1 to 3 are read from each device; a minimum below 2
          // switches scene mode off.
          int count = SharedSettings.SceneModesCount.MultipleValue ?
            SharedSettings.SceneModesCount.ValueMin : 
            SharedSettings.SceneModesCount.Value; 
          for (int i = 1; i < (1 + count); i++)
          {
            SharedSettings.SceneModesById[i] = new ObjectValueContainer();
            // These reads raise m_valuesToReceive before the CheckReceive below, so the load
            // cannot finish before their replies.
            LoadDeviceBiComValue("bicom:0004020301s", i);
          }
        }
        CheckReceive();
        return;
      }
      if (id.StartsWith("bicom:0004020301s"))
      {
        m_receivedCount++;
        SharedSettings.SceneModesById[vo.iTag].Value = val;
        CheckReceive();
        return;
      }
      // Later ids are compared in the normalized form produced by ConvertValueIDTo0, which the
      // constants in m_valuesToLoad must match.
      id = RcppUtil.ConvertValueIDTo0(id);
      if (id == s_eventScript)
      {
        m_receivedCount++;
        if (val.GetType() != typeof(byte[]))
        {
          return;
        }
        if (vo.Device == null)
        {
          return;
        }
        string content = string.Empty;
        try
        {
          // A script that fails to decompress is stored as an empty string, and the reply still
          // counts as received.
          content = ConvertArray.ToString(MSCompression.Decompress((byte[])val));
        }
        catch (CompressionException)
        { }
        SharedSettings.EventScriptByDevice[vo.Device] = content; 
        CheckReceive();
      }
      // Only ids requested by this load are counted, so replies to other requests do not disturb
      // the counts.
      if (m_valuesToLoad.Contains(id))
      {
        m_receivedCount++;
        if ((id == ViprocMode) && (vo.Tag != null) && (vo.Tag is Britetec.VidosLite.ConfigManager.Resources.Devices.Camera))
        {
          SharedSettings.ViprocModeByVideoLine[vo.Tag as Britetec.VidosLite.ConfigManager.Resources.Devices.Camera] = (byte)val;
        }
        if (id == NumberOfViprocConfigs)
        {
          var taggedConfigCount = Convert.ToUInt32(val);
          // The device's VCA profile count is stored on its first camera; devices without cameras
          // add nothing to NumberOfViprocConfigs.
          if (vo.Device.Camera.Count > 0)
          {
            ((vo.Device.Camera.First().Value) as Britetec.VidosLite.ConfigManager.Resources.Devices.Camera).NumberOfVcaProfiles = taggedConfigCount;

            SharedSettings.NumberOfViprocConfigs.Add(taggedConfigCount);
            if (SharedSettings.NumberOfViprocConfigs.Count == SharedSettings.Target.Devices.Count())
            {
              // Tagged configurations are read only up to the smallest count of all devices:
              // counts 4 and 2 give configurations 1 and 2, each read from every non-virtual video
              // line.
              var min = SharedSettings.NumberOfViprocConfigs.Min();
              for (int i = 1; i <= min; i++)
              {
                var tc = new RcppTools.ViprocTaggedConfig((uint)i);
                tc.AddItem(0xA40);
                var id2 = ViprocTaggedConfig;
                m_valuesToLoad.Add(id2);
                LoadVideoLineValue(id2, tc.GetByteArray());
              }
            }
          }
        }
        if (id == ViprocTaggedConfig)
        {
          // Stored by its own ConfigID, so replies arriving in any order fill the matching entry.
          var value = new RcppTools.ViprocTaggedConfig((byte[])val);
          if (value != null)
          {
            SharedSettings.ViprocTaggedConfig[value.ConfigID] = value;
          }
        }
        CheckReceive();
      }
    }

    private void CheckReceive()
    {
      // Goes on only when every counted reply is in, all requests have been sent and no read
      // failed.
      if ((m_receivedCount == m_valuesToReceive) && (m_sendRequestDone && !ReadWriteError))
      {
        m_receivedCount = 0;
        m_valuesToLoad.Clear();
        // Any device without mass storage, or with unpartitioned storage, locks the whole control
        // and stops the load before the forwarder reads.
        foreach (var device in SharedSettings.Target.Devices)
        {
          byte recordingHD = 0;
          var val = device.GetDeviceValue(0x9F6);
          if (val != null)
          {
            recordingHD = val.GetByte(0);
          }

          if (!device.HasMassStorage && recordingHD == 0)
          {
            LockControl(tr("Not all of the selected devices have a hard drive."));
            return;
          }
          if ((recordingHD == 0) && (device.RecordingSettingsDump != null) &&
              (device.RecordingSettingsDump.HDPartitionGeo.GetCountOfPartitions() == 0))
          {
            LockControl(tr("Not all storage media of the selected devices are partitioned."));
            return;
          }
        }
        // The counters are reused for the forwarder phase: one load task per device, each
        // reporting back to ValueForwarderDoneRead.
        m_receivedCount = ReceivedCount = 0;
        RequestCount = SharedSettings.Target.Devices.Count();
        foreach (var device in SharedSettings.Target.Devices)
        {
          var partitions = GetNumberOfPartitions(device);
          var opcodes = new List<ForwarderValue>();
          if (SharedSettings.IsRecordingSupported)
          {
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA0B0C30, 1, partitions, 5000));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA0C0C30, 1, partitions, 5000));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA0D0C30, 1, partitions, 5000));
          }
          // VCA values are read only for video lines that are not virtual on the device; when the
          // device has no virtual-line settings all target cameras are used.
          if (SharedSettings.IsVCASupported && !SharedSettings.IsDome)
          {
            var lines = new List<int>
              (device.ConfVirtualLines == null ? SharedSettings.Target.Cameras.Select(c => c.ID) :
               SharedSettings.Target.Cameras.Where(c => !device.ConfVirtualLines.IsVirtualLine(c.ID))
                .Select(c => c.ID));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA660C30, lines));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA670C30, lines));
          }

          if (SharedSettings.IsRecordingSupported && SharedSettings.IsVipXFamilyV400)
          {
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA890130, 0, 1, 5000));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA490C30, 1, partitions, 5000));
            opcodes.Add(new ForwarderValue((RcpPlus.OpCode)0xA910C30, 1, partitions, 5000));
          }
          if (opcodes.Count > 0)
          {
            new ValueForwarderLoadTask(this, device, opcodes, ValueForwarderDoneRead);
          }
          else
          {
            // With nothing to read, settings are applied at once and no forwarder callbacks are
            // expected.
            ReceivedCount = RequestCount = 0;
            InitSettings();
          }
        }
      }
    }

    private void HDRecordingChanged(IDevice device, int line, int recording, bool running)
    {
      if (State == ControlState.Freeze)
      {
        return;
      }
      // Keeps the shown recording state in line with status changes from the devices' recording
      // managers while the control is not frozen.
      SetRecordingRunning();
      if (!SharedSettings.IsVipXFamilyV400)
      {
        DControl.Enable(SharedSettings, true, false);
      }
    }

    protected uint GetNumberOfPartitions(IDevice device)
    {
      // The result falls back to 0 when no cached value is present; VRM proxies count as 1 and the
      // vipx_v4 and nbc families use their video input count.
      if (device.TypeInfo.Platform == DTPlatform.VRM_Proxy)
      {
        return 1;
      }
      if (RcppUtil.AllDeviceFamilyMatch(device, "vipx_v4", "nbc"))
      {
        return Convert.ToUInt32(device.Capabilities.VideoInputCount);
      }
      var count = device.GetDeviceValue(0x900);
      if (count != null)
      {
        return count.GetUInt32(0);
      }
      return 0;
    }

    protected void SetValues()
    {
      SetRecordingRunning();
      if (SharedSettings.SceneModesCount.MultipleValue)
      {
        SharedSettings.SendMessage(tr("Scene modes vary considerably for selected devices."));
      }
      if (SharedSettings.IsDome)
      {
        SharedSettings.SendMessage(tr("VCA scheduling is not supported for PTZ cameras."));
      }
      // DControl decides whether the values it applied require a save; a frozen control does not
      // save.
      var saveNeeded = DControl.SetSchedulerValues(SharedSettings);
      if (saveNeeded && State != ControlState.Freeze)
      {
        SaveValues();
      }
    }

    internal void SwitchRecording()
    {
      // The flag is flipped first so that DControl.Enable and the loop below act on the new state;
      // every target device is then started or stopped alike.
      SharedSettings.IsRecordingsRunning = !SharedSettings.IsRecordingsRunning;
      DControl.Enable(SharedSettings, true, false);
      foreach (var device in SharedSettings.Target.Devices)
      {
        if (SharedSettings.IsRecordingsRunning)
        {
          device.RecordingManager.StartRecordings();
        }
        else
        {
          device.RecordingManager.StopRecordings();
        }
      }
    }

    private void SetRecordingRunning()
    {
      if (m_controlMode == SchedulerControlMode.Recording)
      {
        // Only in Recording mode: slots 0 and 1 are true when at least one device reports that
        // recording as running.
        SharedSettings.RecordingRunning[0] = SharedSettings.Target.Devices.Any(d =>
          d.RecordingManager != null && d.RecordingManager.RecordingRunning(0));
        SharedSettings.RecordingRunning[1] = SharedSettings.Target.Devices.Any(d =>
            d.RecordingManager != null && d.RecordingManager.RecordingRunning(1));
      }
    }
  }
}
