/*
 * Loads, shows and writes back the per-band audio alarm settings and the audio line name for the
 * devices the parent view targets. LoadValues sends a config read and a name read to each device,
 * and the replies arrive in AddValue. AddValue caches each config per device and line, and once
 * every expected reply has been counted, InitGuiValues merges them into the two equalizer
 * controls. SaveValues copies the equalizer values into those cached configs and writes them back,
 * so a load must finish before a save has anything to send. With exactly one device, a 100 ms
 * timer polls live levels, alarm-subscription messages set the trigger flags, and Freeze pauses or
 * resumes both along with the audio receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;      // For GuardedConvert
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;      
using Britetec.VidosLite.ConfigManager.Collections;      
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class AudioAlarm : DynControlManager<GuiControl>, IMessageConsumer
    {
        /// <summary>
        /// Created once by GetClassInfo and shared by every instance.
        /// </summary>
        private static ClassInfo m_classInfo;
        /// <summary>
        /// The same array is passed to both SubscribeMessage and UnSubscribeMessage, so both calls
        /// always cover the same op codes.
        /// </summary>
        public OpCode[] CONF_AUPROC_ALARM_SUBSCRIPTION = { OpCode.CONF_AUPROC_ALARM_SUBSCRIPTION };
        /// <summary>
        /// Holds the cached configs of every targeted device between a load and a save; Reset
        /// empties it.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        private AudioReceiver m_audioReceiver;
        private Timer m_timer;
        /// <summary>
        /// Stays false until InitGuiValues has run for a single device, so OnUpdate does not poll
        /// levels before the config is loaded or when several devices are selected.
        /// </summary>
        private bool m_running;
        /// <summary>
        /// Number of equalizer bands; each band index from 0 to 13 is used in TriggerLevels,
        /// Sensitivities and the equalizer Items.
        /// </summary>
        public const int BandsCount = 14;

        public class CIDs
        {
            public const String Name = "name";
            public const String Active = "active";
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection> { }

        /// <summary>
        /// Per-device values, with each audio processor config keyed by audio line number.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public Dictionary<UInt16, ConfAuprocConfig> AuprocConfig = new Dictionary<ushort, ConfAuprocConfig>();

            public void AddConfAuprocConfig(UInt16 line, ConfAuprocConfig config)
            {
                // A second reply for the same line replaces the cached config instead of throwing
                // on a duplicate key.
                if (AuprocConfig.ContainsKey(line))
                    AuprocConfig[line] = config;
                else
                    AuprocConfig.Add(line, config);
            }

            public ConfAuprocConfig GetAuprocConfig(ushort line)
            {
                ConfAuprocConfig ret;
                // Returns null when no config for that line has been received yet.
                return AuprocConfig.TryGetValue(line, out ret) ? ret : null;
            }
        }

        public AudioAlarm(Attributes attributes)
        {
            m_control = new GuiControl();
            // Changes are only written by an explicit SaveValues call.
            SupportAutoSave = false;

            // Any trigger toggle, trigger level or sensitivity edit marks the control as changed
            // so that a save picks it up.
            DControl.EqualizerTrigger.OnCheckChanged += EqualizerTrigger_OnCheckChanged;
            DControl.EqualizerTrigger.OnValueChanged += OnValueChanged;
            DControl.EqualizerSensitivity.OnValueChanged += OnValueChanged;

            m_timer = new Timer();
            m_timer.Interval = 100;
            m_timer.Tick += OnUpdate;

            m_audioReceiver = new AudioReceiver();
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            // Level replies come back through AddValue and replace EqualizerTrigger.Levels; errors
            // on this op code are not reported by RWError.
            if (m_running)
                Device.ReadDeviceValue(OpCode.CONF_AUPROC_LEVELS, Line, GetValueOptions(null));
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            SetValueChanged(); 
        }

        /// <summary>
        /// Matches the equalizer value-change signature; threshold and band are not needed, because
        /// any change only marks the control dirty.
        /// </summary>
        private void OnValueChanged(int threshold, int band)
        {
            SetValueChanged();
        }

        private void EqualizerTrigger_OnCheckChanged(object sender, EventArgs e)
        {
            SetValueChanged();
        }

        private ushort Line
        {
            get
            {
                ushort ret = 1;
                if (IndexCtrl != null)
                    ret = (ushort)IndexCtrl.IdIndex;
                return ret;
            }
        }

        public bool SingleDevice
        {
            get { return (Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 1); }
        }

        public IDevice Device
        {
            get { return Info.IDynParentControl.IResourceView.Targets.Devices.First(); }
        }

        public static string tr(string text)
        {
            return Translator.Translate("AudioAlarm", text);
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            string master;
            // A "master" attribute equal to "true", in any letter case, creates an
            // AudioAlarmValueMap instead of this panel.
            if (a.TryGetValue("master", out master) && master.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
                return new AudioAlarmValueMap();
            return new AudioAlarm(a);
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo(); // rueckgabe muss static sein
            }
        }

        public static ClassInfo GetClassInfo()
        {
            // Builds the class info lazily on first request and then returns the same object for
            // all later calls.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("audioalarm");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void Dispose()
        {
            // Freezing first unsubscribes the single device, stops the timer and disconnects the
            // audio receiver before the receiver is disposed.
            Freeze(true);
            m_timer.Stop();
            m_timer.Dispose();
            if (m_audioReceiver != null)
                m_audioReceiver.Dispose();
            base.Dispose();
        }

        public override void LoadValues()
        {
            SetState(ControlState.Loading);
            GetSlave(CIDs.Active).Reset();
            GetSlave(CIDs.Name).Reset();
            // Each device answers two reads, config and name; for example, 3 devices give 6
            // replies before InitGuiValues runs.
            m_requestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count() * 2;
            ReceivedCount = 0;

            foreach (IDevice irs in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                irs.ReadDeviceValue(OpCode.CONF_AUPROC_CONFIG, Line, new ValueOptions(this));
                irs.ReadDeviceValue(OpCode.CONF_AUDIO_NAME, Line, new ValueOptions(this));
            }

            // Live alarm messages and the level timer run only when exactly one device is
            // targeted.
            if (SingleDevice)
            {
                Device.SubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION, Info.IDynParentControl.Sync);
                m_timer.Start();
            }

            if (SingleDevice)
            {
                // Disconnects any earlier connection before connecting to the current device URL
                // and line.
                m_audioReceiver.Disconnect();
                m_audioReceiver.Connect(Device.URL, Line);
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Clears the cached configs so values from a previous load do not mix into the next
            // one.
            m_deviceValueCollection.Clear();
        }

        private void InitGuiValues()
        {
            // One container per band gathers each value over all devices, so bands that differ
            // between devices can be shown as mixed.
            ByteValueContainer[] levels = new ByteValueContainer[BandsCount];
            BoolValueContainer[] activations = new BoolValueContainer[BandsCount];
            ByteValueContainer[] sensitivities = new ByteValueContainer[BandsCount];

            for (int i = 0; i < BandsCount; i++)
            {
                levels[i] = new ByteValueContainer();
                activations[i] = new BoolValueContainer();
                sensitivities[i] = new ByteValueContainer();
            }

            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // Uses the config that AddValue cached for this device and the current line.
                ConfAuprocConfig config = m_deviceValueCollection.CreateAddValueCollection(device).AuprocConfig[Line];
                for (int i = 0; i < BandsCount; i++)
                {
                    levels[i].Value = config.TriggerLevels[i];
                    // A band counts as active when its trigger level is above zero.
                    activations[i].Value = config.TriggerLevels[i] > 0;
                    sensitivities[i].Value = config.Sensitivities[i];
                }
            }

            CheckState[] activation = new CheckState[BandsCount];
            for (int i = 0; i < BandsCount; i++)
            {
                DControl.EqualizerTrigger.Items[i].Multiple = levels[i].MultipleValue;
                // A band whose value is mixed across devices is marked Multiple and shows 0 in
                // place of a single value.
                DControl.EqualizerTrigger.Items[i].Value = levels[i].MultipleValue ? (byte)0 : levels[i].Value;

                // Mixed activation shows an indeterminate check box.
                if (activations[i].MultipleValue)
                    activation[i] = CheckState.Indeterminate;
                else
                    activation[i] = activations[i].Value ? CheckState.Checked : CheckState.Unchecked;

                DControl.EqualizerSensitivity.Items[i].Multiple = sensitivities[i].MultipleValue;
                DControl.EqualizerSensitivity.Items[i].Value = sensitivities[i].MultipleValue ? (byte)0 : sensitivities[i].Value;
            }

            DControl.EqualizerTrigger.CalcAverageTriggerLevel();
            DControl.EqualizerTrigger.CheckState = activation;
            // Clears any shown alarm flags; MessageReceived sets them again when a subscription
            // message arrives.
            DControl.EqualizerTrigger.Flags = 0;
            DControl.EqualizerSensitivity.CalcAverageTriggerLevel();

            // Starts level polling in OnUpdate only when a single device is targeted.
            m_running = SingleDevice;
        }

        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            SavedCount = 0;
            // An empty name means the name was not changed, so no name write is sent.
            string name = GetSlave(CIDs.Name).IsValueChanged ? GetSlave(CIDs.Name).ValueString : String.Empty;
            // -1 marks the alarm switch as unchanged, which leaves each device's AlarmOn as it was
            // read.
            int active = GetSlave(CIDs.Active).IsValueChanged ? GuardedConvert.ToInt32(GetSlave(CIDs.Active).ValueString) : -1;
            // With 3 devices and a changed name this gives 6 writes; without a name change it
            // gives 3.
            m_requestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count() * (String.IsNullOrEmpty(name) ? 1 : 2);

            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ConfAuprocConfig auprocConfig;
                // Devices without a cached config for the current line are skipped.
                if (m_deviceValueCollection.CreateAddValueCollection(device).AuprocConfig.TryGetValue(Line, out auprocConfig))
                {
                    // The equalizers apply the edited levels and sensitivities to each device's
                    // cached config before it is serialized with CreateConfig.
                    DControl.EqualizerTrigger.UpdateConfig(auprocConfig);
                    DControl.EqualizerSensitivity.UpdateConfig(auprocConfig);

                    if (active >= 0)
                        auprocConfig.AlarmOn = (active != 0);

                    device.WriteDeviceValue(OpCode.CONF_AUPROC_CONFIG_WRITE, Line, auprocConfig.CreateConfig(), new ValueOptions(this));

                    if (!String.IsNullOrEmpty(name))
                        device.WriteDeviceValue(OpCode.CONF_AUDIO_NAME_WRITE, Line, name, new ValueOptions(this));
                }
            }
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Replies that arrive while the control is frozen are dropped.
            if (State == ControlState.Freeze)
                return;
            // vo is expected to carry the replying device, which selects that device's value
            // collection.
            ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(vo.Device);

            if (RcppUtil.IsEqualTag(id, OpCode.CONF_AUPROC_LEVELS))
            {
                byte[] bytes = (byte[])val;
                if (bytes != null)
                {
                    DControl.EqualizerTrigger.Levels = bytes;
                    return;
                }
                else
                    ReadWriteError = true;
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.CONF_AUPROC_CONFIG))
            {
                byte[] bytes = (byte[])val;
                if (bytes != null)
                {
                    valueCollection.AddConfAuprocConfig(Line, new ConfAuprocConfig(bytes));
                    // Each device's AlarmOn is fed to the Active slave as "1" or "0".
                    GetSlave(CIDs.Active).AddValue("", valueCollection.GetAuprocConfig(Line).AlarmOn ? "1" : "0");
                    ReceivedCount++;
                }
                else
                    ReadWriteError = true;
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.CONF_AUDIO_NAME))
            {
                if (val != null)
                {
                    GetSlave(CIDs.Name).AddValue("", val.ToString());
                    ReceivedCount++;
                }
                else
                    ReadWriteError = true;
            }

            // The GUI is filled only once every expected reply has been counted and none failed.
            if ((ReceivedCount == m_requestCount) && !ReadWriteError)
            {
                InitGuiValues();
                SetState(ControlState.Loaded);
            }
        }

        public override string GuiValue
        {
            get
            {
                StringBuilder value = new StringBuilder();
                // Produces text of the form "TriggerName: values, SensitivityName: values"; the
                // setter ignores assigned values.
                value.AppendFormat("{0}: {1}, ", DControl.EqualizerTrigger.Name, DControl.EqualizerTrigger.ToString());
                value.AppendFormat("{0}: {1}", DControl.EqualizerSensitivity.Name, DControl.EqualizerSensitivity.ToString());
                return value.ToString();
            }
            set
            {
            }
        }

        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
                return;
            // Failed level polls are not reported, because the timer repeats them every 100 ms;
            // all other read and write errors are reported.
            if (!RcppUtil.IsEqualTag(id, OpCode.CONF_AUPROC_LEVELS))
                AddErrorMessage(vo.ErrorMessage);
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);

            // Subscription and timer exist only for a single device, but the audio receiver is
            // disconnected or reconnected in either case.
            if (SingleDevice)
            {
                if (on)
                {
                    Device.UnSubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION);
                    m_timer.Stop();
                }
                else
                {
                    Device.SubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION, Info.IDynParentControl.Sync);
                    m_timer.Start();
                }
            }
            if (on)
                m_audioReceiver.Disconnect();
            else
                m_audioReceiver.Connect();
        }

        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            // Only alarm messages for the current audio line change the flags.
            if ((opCode == OpCode.CONF_AUPROC_ALARM_SUBSCRIPTION) && (num == Line))
            {
                byte[] data = (byte[])val;

                // Bytes 2 and 3 form a big-endian 16-bit flag word; for example, 0x01 and 0x02
                // give 0x0102, which is 258.
                DControl.EqualizerTrigger.Flags = (data[2] << 8) + data[3];
            }
        }
    }
}
