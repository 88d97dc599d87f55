/*
 * Presents one set of audio settings for all selected devices and writes changes back to them.
 * LoadValues resets the manager, takes a snapshot of the target devices and queues reads. These
 * are the registered commands plus the gain and maximum-gain values for each audio channel that a
 * device's capabilities report. OnValuesLoaded then runs InitGUI, which fills the child controls
 * from each device's cached values. The Source selection decides which input channel (AUD1, AUD3,
 * AUD4 or AUD5) InputLevel shows and writes. A Source change therefore rebuilds InputLevel, and
 * SaveValues maps the selection back to the same channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  public class CmAudio : DynControlManager<object>
  {
    /// <summary>
    /// Keys of the child (slave) controls; SaveValues and InitGUI compare control targets against
    /// these strings.
    /// </summary>
    public class CIDs
    { // CIDs = Control-IDs
      public const string 
        Enabled = "Enabled", 
        Source = "Source", 
        InputLevel = "InputLevel", 
        OutputLevel = "OutputLevel",
        RecordingFormat = "RecordingFormat";
    };

    public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection> { };
    public class ValueCollection : ValueCollectionBase { };

    /// <summary>
    /// Built once by GetClassInfo and shared by every instance.
    /// </summary>
    static private ClassInfo m_classInfo = null;

    /// <summary>
    /// Emptied together with the base state in Reset.
    /// </summary>
    private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

    /// <summary>
    /// Device snapshot taken in LoadValues; InitGUI, InitGUIInputLevel and SaveValues all iterate
    /// it, so they depend on a prior load.
    /// </summary>
    private List<IDevice> m_devices;

    public CmAudio() 
      : base() 
    {
      m_control = new object();
    }

    protected override void OnValueChanged(IDynControl iDynControl)
    {
      base.OnValueChanged(iDynControl);
      SetValueChanged();
      // user specific actions...
      var controlKey = this.GetKey(iDynControl);
      // Only a Source change affects another control. The input level's label, maximum and values
      // depend on the chosen channel and are rebuilt from already cached device values, with no
      // new reads.
      if (controlKey == CIDs.Source)
      {
        this.InitGUIInputLevel();  
      }
    }

    public override ClassInfo ClassInfo
    {
      get { return GetClassInfo(); }
    }

    public static new IDynControl CreateDynControl(Attributes a)
    {
      return new CmAudio();
    }

    public static new IDynControl CreateDynControlParams()
    {
      return new CmAudio();
    }

    public static new ClassInfo GetClassInfo()
    {
      // Lazily created on first request; later calls return the same instance.
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("CmAudio");
        m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
        m_classInfo.createControl = CreateDynControl;
        // Desktop and web creation use the same factory, which ignores its attributes.
        m_classInfo.createWebControl = CreateDynControl;
      }
      return m_classInfo;
    }

    /// <summary>
    /// Load values from the camera
    /// </summary>
    public override void LoadValues()
    {
			// With no targets the method returns before Reset, so the previous values and device
			// list stay as they were.
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;

			Reset();

			m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

			BeginLoad();

      ConfDeviceCapabilities caps;

			foreach (var device in m_devices)
      {
			  // Reads every registered control that has its own device command; InputLevel and
			  // OutputLevel have none and are read through the channel tags below.
			  foreach (var control in m_registeredControlsByKey.Values)
				{
          if (!string.IsNullOrEmpty(control.CmCMD))
          {
            // Every read is preceded by an increment, so m_requestCount always equals the number
            // of reads issued.
            ++m_requestCount;
						device.ReadDeviceValue(control.CmCMD, new ValueOptions(this));
          }
				}
        // Channel reads depend on capabilities, so a device never gets requests for audio hardware
        // it does not report.
        if (device.Capabilities.TryGetRcpp(out caps))
        {
          if (caps.AudioOptions.LineIn)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud1InputGainMaxValue.ToOpCode(), 1, new ValueOptions(this));
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud1InputGainValue.ToOpCode(), 1, new ValueOptions(this));
          }
          if (caps.AudioOptions.LineOut)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud2OutputGainMaxValue.ToOpCode(), 1, new ValueOptions(this)); 
          }
          // The output gain is read for line out or loudspeaker, but its maximum is read only for
          // line out, so loudspeaker-only devices contribute no maximum in InitGUI.
          if (caps.AudioOptions.LineOut || caps.AudioOptions.Loudspeaker)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud2OutputGainValue.ToOpCode(), 1, new ValueOptions(this));
          }
          if (caps.AudioOptions.Microphone)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud3InputGainValue.ToOpCode(), 1, new ValueOptions(this));
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud3InputGainMaxValue.ToOpCode(), 1, new ValueOptions(this));
          }
          if (caps.AudioOptions.MicrophoneInternal)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud4InputGainValue.ToOpCode(), 1, new ValueOptions(this));
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud4InputGainMaxValue.ToOpCode(), 1, new ValueOptions(this));
          }
          if (caps.AudioOptions.MicrophoneExternal)
          {
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud5InputGainValue.ToOpCode(), 1, new ValueOptions(this));
            ++m_requestCount;
            device.ReadDeviceValue(RcppTagCode.AudioAud5InputGainMaxValue.ToOpCode(), 1, new ValueOptions(this));
          }
        }
			}

			EndLoad();
		}

		/// <summary>
		/// Set values to the camera.
		/// </summary>
		public override void SaveValues()
    {
      // always switch control to saving state to avoid value changing while saving on all controls
      if (State != ControlState.Saving) SetState(ControlState.Saving);

			BeginSave();

      // Stays -1 when there is no Source control or the devices disagree on it; InputLevel writes
      // are then skipped.
      int sourceIndex = -1;
      if (SlaveExists(CIDs.Source) && !GetSlave(CIDs.Source).MultipleValue)
      {
        sourceIndex = GuardedConvert.ToInt32(GetSlave(CIDs.Source).ValueString);
      }

      foreach (var device in m_devices)
      {
        foreach (var control in m_registeredControlsByKey.Values)
        {
          // Maps the registered control's ID to the slave key used by GetSlave and the CIDs
          // constants.
          string target = ControlManagerTools.GetTarget(control.Info.ID);
          if (this.SlaveExists(target))
          {
            var slave = GetSlave(target);
            // Only values the user changed are written; unchanged slaves produce no request.
            if (slave.IsValueChanged)
            {
              if (string.IsNullOrEmpty(control.CmCMD))
              {
                switch (target)
                {
                  case CIDs.InputLevel:
                  {
                    // This continue leaves the switch and moves on to the next registered control
                    // for the same device.
                    if (sourceIndex < 0) continue;
                    uint level = GuardedConvert.ToUInt32(slave.ValueString, 10);
                    // Uses the same numbering as the Source menu built in InitGUI: 0 AUD1, 1 AUD3,
                    // 3 AUD4, 4 AUD5. Any other index writes nothing.
                    switch (sourceIndex)
                    {
                      case 0: // AUD1
                      {
                        ++this.m_requestCount;
                        device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud1InputGainValue.ToOpCode()), 1, level, GetValueOptions());
                        break;
                      }
                      case 1: // AUD3
                      {
                        ++this.m_requestCount;
                        device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud3InputGainValue.ToOpCode()), 1, level,  GetValueOptions());
                        break;
                      }
                      case 3: // AUD4
                      {
                        ++this.m_requestCount;
                        device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud4InputGainValue.ToOpCode()), 1, level, GetValueOptions());
                        break;
                      }
                      case 4: // AUD5
                      {
                        ++this.m_requestCount;
                        device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud5InputGainValue.ToOpCode()), 1, level, GetValueOptions());
                        break;
                      }
                    }
                    break;
                  }
                  // Output level always goes to AUD2, whether the device has line out or a
                  // loudspeaker.
                  case CIDs.OutputLevel:
                  { // AUD2
                    ++this.m_requestCount;
                    device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)RcppTagCode.AudioAud2OutputGainValue.ToOpCode()), 1, GuardedConvert.ToUInt32(slave.ValueString, 10), GetValueOptions());
                    break;
                  }
                }
              }
              else
              {
                // e.g., ASC.0nAUD1AultraVoxEnabled.SP
                // -> ASC.1nAUD1AultraVoxEnabled.SP
                ++this.m_requestCount;
                // string.Replace swaps every occurrence of "0n" in the command, not just the
                // first.
                device.WriteDeviceValue(control.CmCMD.Replace("0n", "1n"), slave.ValueString, GetValueOptions());
              }
            }
          }
        }
      }

			EndSave();
		}

    /// <summary>
    /// Overrides Control.Reset() which calls the controlManager reset function
    /// Resets all variables that are used for synchronisation during receiving a task
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      m_deviceValueCollection.Clear();
    }

    protected override void OnValuesLoaded()
    {
      // A frozen control keeps its current display and ignores newly arrived values.
      if (State == ControlState.Freeze) return;
      ProcessReceivedValues();
    }

    /// <summary>
    /// Input kinds selected by the Source value strings "0", "1", "3" and "4"; None covers any
    /// other value.
    /// </summary>
    public enum InputTypeEn
    {
      LineIn,
      Microphone,
      MicrophoneInternal,
      MicrophoneExternal,

      None,
    }
    /// <summary>
    /// Multiple marks a selection mixing line-out and loudspeaker devices.
    /// </summary>
    public enum LineOutTypeEn
    {
      LineOut,
      Loudspeaker,

      None,
      Multiple,
    }

    private void ProcessReceivedValues()
    {
      InitGUI();
    }

    private void InitGUI()
    {
      RcpPlusValue value;
      ConfDeviceCapabilities caps;
      LineOutTypeEn lineouttype = LineOutTypeEn.None;
      // Records each device's output type; Items holds a count per type, which is compared with
      // the device count below.
      ArrayValueContainer<LineOutTypeEn> lineout = new ArrayValueContainer<LineOutTypeEn>();
      // Collects every device's output maximum so it is applied only when all reported values
      // agree.
      Int32ValueContainer outputmaxlevel = new Int32ValueContainer();

      foreach (var device in m_devices)
      {
        foreach (var control in m_registeredControlsByKey.Values)
        {
          // Source is skipped here because its value needs the remapping done below.
          if (!string.IsNullOrEmpty(control.CmCMD) && !control.Info.ID.EndsWith("Source"))
          {
            value = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(control.CmCMD));
            if (value != null)
            {
              var id = ControlManagerTools.GetTarget(control.Info.ID);
              // The numeric descriptor of the command selects which element of the device value
              // becomes the displayed string.
              GetSlave(id).AddValue(null, value.GetString(RcpPlusValue.GetRcppNumDescr(control.CmCMD)));
            }
          }
        }
      }

      if (SlaveExists(CIDs.Source))
      {
        var source = GetSlave(CIDs.Source);
        // The Source command's descriptor picks the element of the AUD3 input-source value read
        // for each device.
        ushort index = RcpPlusValue.GetRcppNumDescr(source.CmCMD);
        ValueMapCreator vmc = new ValueMapCreator();
        foreach (var device in m_devices)
        {
          //source
          string io = string.Empty;
          value = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcppTagCode.AudioAud3InputSource.ToOpCode()));
          if (value != null)
          {
            io = value.GetString(index);
          }
          if (device.Capabilities.TryGetRcpp(out caps))
          {
            if (caps.AudioOptions.LineIn) vmc.Add(tr("Line In"), "0");
            if (caps.AudioOptions.MicrophoneInternal) vmc.Add(tr("Microphone (internal)"), "3");
            if (caps.AudioOptions.MicrophoneExternal) vmc.Add(tr("Microphone (external)"), "4");
            // The generic microphone entry is offered only when the device reports neither an
            // internal nor an external microphone.
            if (caps.AudioOptions.Microphone 
              && !caps.AudioOptions.MicrophoneInternal 
              && !caps.AudioOptions.MicrophoneExternal) 
                vmc.Add(tr("Microphone"), "1");
            // Example: a device with an internal microphone reports "1"; io becomes "3", so the
            // entry "Microphone (internal)" is selected and the input level uses AUD4.
            if (!string.IsNullOrEmpty(io) && io == "1")
            {
              if (caps.AudioOptions.MicrophoneInternal) io = "3";
              else if (caps.AudioOptions.MicrophoneExternal) io = "4"; 
            }
          }
          if (!string.IsNullOrEmpty(io))
          {
            source.AddValue(null, io);
          }
        }
        // The menu is built from the entries added for every device together with the device
        // count.
        source.SetAttribute("valuemap", vmc.Create(m_devices.Count));
      }
      // Runs after the Source values are added, because the input level follows the selected
      // source.
      if (SlaveExists(CIDs.Source))
      {
        this.InitGUIInputLevel();  
      }
      foreach (var device in m_devices)
      {
        if (device.Capabilities.TryGetRcpp(out caps))
        {
          // A device with both line out and a loudspeaker counts as line out only.
          if (caps.AudioOptions.LineOut) lineout.Add(LineOutTypeEn.LineOut);
          else if (caps.AudioOptions.Loudspeaker) lineout.Add(LineOutTypeEn.Loudspeaker);

          value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud2OutputGainMaxValue);
          if (value != null)
          {
            // Assigning Value repeatedly lets the container detect devices that disagree.
            outputmaxlevel.Value = (int)value.GetUInt32(1);
          }
        }
      }
      // Example: three devices, two line out and one loudspeaker. The counts 2 and 1 match neither
      // the device count of 3, and since they differ the result is Multiple, which leaves the
      // label unchanged.
      if (lineout.Items.TryGetValue(LineOutTypeEn.LineOut, out var lineoutCount) && lineoutCount == m_devices.Count)
      {
        lineouttype = LineOutTypeEn.LineOut;
      }
      else if (lineout.Items.TryGetValue(LineOutTypeEn.Loudspeaker, out var loudspeakerCount) && loudspeakerCount == m_devices.Count)
      {
        lineouttype = LineOutTypeEn.Loudspeaker;
      }
      else if (lineoutCount != 0 && loudspeakerCount != 0 && lineoutCount != loudspeakerCount)
      {
        lineouttype = LineOutTypeEn.Multiple;
      }
      if (SlaveExists(CIDs.OutputLevel))
      {
        var outputLevel = GetSlave(CIDs.OutputLevel);
        outputLevel.Reset();
        switch (lineouttype)
        { // label
          case LineOutTypeEn.LineOut: outputLevel.SetAttribute("labelText", tr("Line Out")); break;
          case LineOutTypeEn.Loudspeaker: outputLevel.SetAttribute("labelText", tr("Loudspeaker")); break;
        }
        // The maximum is set only when at least one device reported it and all reported values
        // agree.
        if (!outputmaxlevel.MultipleValue && outputmaxlevel.ValueCount > 0)
        { // max
          outputLevel.SetAttribute("maxval", outputmaxlevel.Value.ToString());
        }
        foreach (var device in m_devices)
        { // value
          value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud2OutputGainValue);
          if (value != null)
          {
            // Adds one value per device, so the control itself can show whether the devices
            // differ.
            outputLevel.AddValue("", (int)value.GetUInt32(1));
          }
        }
      }
    }

    /// <summary>
    /// Shows the gain of the channel selected by Source. It assumes an InputLevel slave exists
    /// whenever Source does.
    /// </summary>
    private void InitGUIInputLevel()
    {
      var source = GetSlave(CIDs.Source);
      var inputLevel = GetSlave(CIDs.InputLevel);
      // Cleared first so values from the previously selected channel never mix with the new ones.
      inputLevel.Reset();

      // When the devices disagree on the source there is no single channel to show, so the control
      // is disabled.
      if (source.MultipleValue)
      {
        inputLevel.MultipleValue = true;
        inputLevel.AlwaysDisabled = true;
        return;
      }
      InputTypeEn inputtype = InputTypeEn.None;
      RcpPlusValue value;
      string sourceValue = source.ValueString;
      // Unlisted values such as "2" or an empty string leave the type at None; the label is then
      // unchanged and no maximum or value is added.
      switch (sourceValue)
      {
        case "0":
          inputtype = InputTypeEn.LineIn;
          break;
        case "1":
          inputtype = InputTypeEn.Microphone;
          break;
        case "3":
          inputtype = InputTypeEn.MicrophoneInternal;
          break;
        case "4":
          inputtype = InputTypeEn.MicrophoneExternal;
          break;
      }
      switch (inputtype)
      {
        case InputTypeEn.LineIn:
          inputLevel.SetAttribute("labelText", tr("Input volume"));
          break;
        case InputTypeEn.Microphone:
        case InputTypeEn.MicrophoneInternal:
        case InputTypeEn.MicrophoneExternal:
          inputLevel.SetAttribute("labelText", tr("Microphone volume"));
          break;
      }
      // Gathers the selected channel's maximum per device; it is applied only when all reported
      // maxima agree.
      Int32ValueContainer inputmaxlevel = new Int32ValueContainer();
      foreach (var device in m_devices)
      {
        switch (inputtype)
        {
          case InputTypeEn.LineIn: 
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud1InputGainMaxValue); 
            break;
          case InputTypeEn.Microphone: 
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud3InputGainMaxValue); 
            break;
          case InputTypeEn.MicrophoneInternal:
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud4InputGainMaxValue);
            break;
          case InputTypeEn.MicrophoneExternal:
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud5InputGainMaxValue);
            break;
          default: value = null; break;
        }
        if (value != null)
        {
          // Assigning Value repeatedly lets the container detect devices whose maxima differ.
          inputmaxlevel.Value = (int)value.GetUInt32(1);
        }
      }
      if (!inputmaxlevel.MultipleValue && inputmaxlevel.ValueCount > 0)
      { // max
        inputLevel.SetAttribute("maxval", inputmaxlevel.Value.ToString());
      }
      foreach (var device in m_devices)
      { // value
        switch (inputtype)
        {
          case InputTypeEn.LineIn: 
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud1InputGainValue); 
            break;
          case InputTypeEn.Microphone: 
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud3InputGainValue); 
            break;
          case InputTypeEn.MicrophoneInternal:
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud4InputGainValue);
            break;
          case InputTypeEn.MicrophoneExternal:
            value = device.GetDeviceValue((ushort)RcppTagCode.AudioAud5InputGainValue);
            break;
          default: value = null; break;
        }
        if (value != null)
        {
          inputLevel.AddValue("", (int)value.GetUInt32(1));
        }
      }
    }

    /// <summary>
    /// Looks up display text in the translation section named "CmAudio".
    /// </summary>
    private static string tr(string text)
    {
      return Translator.Translate("CmAudio", text);
    }
  }
}
