/*
 * Holds the scheduler state that several controls share for one set of devices: the target and
 * device list, feature-support flags, recording and VCA profile-name maps, scene-mode data and the
 * VCA operating mode of each camera. The Week*, *ByDay and holiday methods read schedule data off
 * each camera's device and return flat byte arrays, with one byte per schedule value. They fall
 * back to clones of the static zero-filled templates when data is absent, when the camera's
 * partition size is zero, or when the primary and secondary recording schedules differ. The
 * profile-name properties are rebuilt on every read from the public dictionaries, so callers fill
 * ViprocTaggedConfig, ViprocModeByVideoLine, SceneModeByDevice and EventScriptByDevice first.
 * Messages about unsupported features go out through SendMessage to the showMessage event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SharedSettingsRS
    {
        /// <summary>
        /// Raised by SendMessage with a translated text; with no handler attached the message is
        /// simply dropped.
        /// </summary>
        public event Action<string> showMessage;

        /// <summary>
        /// Zero-filled week template of BytesCount times 7 days times 2 bytes; every method clones
        /// it so the shared static array is never handed to callers or modified.
        /// </summary>
        private static readonly byte[] s_emptyScheduleWeek = Enumerable.Repeat((byte)0, RcppTools.HDRecordScheduleItem.BytesCount * 7 * 2).ToArray();
        /// <summary>
        /// Zero-filled template for a single day, sized the same way as the week template but
        /// without the factor 7.
        /// </summary>
        private static readonly byte[] s_emptyScheduleDay  = Enumerable.Repeat((byte)0, RcppTools.HDRecordScheduleItem.BytesCount * 2).ToArray();

        /// <summary>
        /// Translates a UI text within the "Scheduler" context; every user-visible string in this
        /// class goes through it.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("Scheduler", text);
        }

        /// <summary>
        /// Created lazily as an empty IoTarget on first read, so the getter never returns null.
        /// </summary>
        public IIoTarget Target
        {
            get
            {
                if (m_target == null)
                    m_target = new IoTarget();
                return m_target;
            }
        }
        private IIoTarget m_target;
        public ArrayList Devices
        {
            get { return m_devices; }
            // Builds a new target from the devices if none exists yet, otherwise updates the
            // existing one with TargetMode.Unknown; every element must be an IDevice or the Cast
            // throws, and a null value throws as well. The list is stored as a new ArrayList, so
            // later changes to the caller's collection are not seen here.
            set
            {
                if (m_target == null)
                {
                    m_target = new IoTarget(value.Cast<IDevice>().ToList());
                }
                else
                {
                    m_target.Set(value.Cast<IDevice>(), null, Controls.TargetMode.Unknown);
                }
                m_devices = new ArrayList(value);
            }
        }
        ArrayList m_devices = new ArrayList();

        public int VideoInputCount;

        public uint HDMaxNumberOfPartitions;

        /// <summary>
        /// Indexed by RecordingProfiles3.Mode and sized to Mode.Num in the default constructor.
        /// </summary>
        public bool[] RecordingRunning;
        /// <summary>
        /// True when either the high- or the normal-quality recording is running; the setter writes
        /// both flags together.
        /// </summary>
        public bool IsRecordingsRunning
        {
            get
            {
                if (RecordingRunning[(int)RecordingProfiles3.Mode.HighQuality] ||
                    RecordingRunning[(int)RecordingProfiles3.Mode.NormalQuality])
                    return true;
                return false;
            }
            set
            {
                RecordingRunning[(int)RecordingProfiles3.Mode.HighQuality] = value;
                RecordingRunning[(int)RecordingProfiles3.Mode.NormalQuality] = value;
            }
        }

        public bool IsVCASupported
        {
            get { return m_isVCASupported; }
            // The message is sent only when the value changes to false, so setting false twice
            // reports once; the initial value is true.
            set
            {
                if (value != m_isVCASupported)
                {
                    m_isVCASupported = value;
                    if (value == false)
                    {
                        SendMessage(tr("VCA scheduling is not supported."));
                    }
                }
            }
        }
        private bool m_isVCASupported = true;
        public bool IsRecordingSupported = true;

        public bool IsVipXFamilyV400;
        public bool IsVRMProxy;

        public ValueForwarderSaveTasks Tasks;
        public bool ValueForwarderSet;

        public bool IsSceneModeSupported
        {
            get { return m_isSceneModeSupported; }
            // Reports the loss of support only if ControlMode is already SceneMode at the moment
            // of the change; switching the mode afterwards sends nothing.
            set
            {
                if (value != m_isSceneModeSupported)
                {
                    m_isSceneModeSupported = value;
                    if (ControlMode == SchedulerControlMode.SceneMode && value == false)
                    {
                        SendMessage(tr("Scene mode scheduling is not supported."));
                    }
                }
            }
        }
        private bool m_isSceneModeSupported = true;

        public SchedulerControlMode ControlMode { get; set; }

        public List<uint> NumberOfViprocConfigs = new List<uint>();
        public string VCAOff
        {
            get
            {
                return tr("Off");
            }
        }
        public string VCASilent
        {
            // The "silent" label becomes "Fire" whenever DynLayoutTools.FireDetection reports fire
            // detection for these devices.
            get
            {
                if (DynLayoutTools.FireDetection(Devices, Target))
                    return tr("Fire");
                return tr("Silent");
            }
        }

        public Dictionary<IDevice, SceneModeSchedule> SceneModeSchedule = new Dictionary<IDevice, SceneModeSchedule>();

        public Dictionary<int, string> SceneModesList
        {
            // Builds a new dictionary on each read; ids whose container has MultipleValue get the
            // generic name from GetProfileName(id, true) instead of the stored string.
            get
            {
                Dictionary<int, string> result = new Dictionary<int, string>();
                foreach (KeyValuePair<int, ObjectValueContainer> kvp in SceneModesById)
                {
                    result.Add(kvp.Key, kvp.Value.MultipleValue
                        ? RecordingProfiles3.GetProfileName(kvp.Key, true)
                        : kvp.Value.String);
                }
                return result;
            }
        }

        public SortedDictionary<int, string> RecordingProfiles
        {
            // Merges the HD recording profile names of every camera that has HDRecordProfiles,
            // keyed by the 1-based profile index. For each index the name of every camera is
            // assigned to the same StringValueContainer, and that container's MultipleValue then
            // chooses a generic name over the stored one. Key 0 is the Off entry unless fire
            // detection applies, and empty names are left out.
            get
            {
                var profiles = new Dictionary<int, StringValueContainer>();
                foreach (Camera camera in Target.Cameras.Where((camera) => camera.Device.HDRecordProfiles != null))
                {
                    ushort id = Convert.ToUInt16(camera.ID);
                    if (camera.Device.HDRecordProfiles.ContainsKey(id))
                    {
                        // A camera is used unless its recording dump lists its partition with size
                        // zero; a missing dump or missing partition entry still counts.
                        if (camera.Device.RecordingSettingsDump == null ||
                            !camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(id) ||
                            ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[id]).Size != 0)
                        {
                            var hdProfiles = camera.Device.HDRecordProfiles[id] as HDRecordProfiles;
                            // Profile arrays shorter than ProfileCount cause the whole camera to
                            // be skipped, not just the missing indexes.
                            if (hdProfiles != null
                                && hdProfiles.Profile != null
                                && ProfileCount <= hdProfiles.Profile.Length)
                            {
                                for (int i = 0; i < ProfileCount; ++i)
                                {
                                    if (hdProfiles.Profile[i] != null)
                                    {
                                        // TrimEnd with an empty array removes trailing
                                        // white-space.
                                        string val = hdProfiles.Profile[i].ProfileName.TrimEnd(new char[] { });
                                        // Profile[0] becomes key 1, which leaves key 0 free for
                                        // the Off entry.
                                        int index = i + 1;
                                        if (!profiles.ContainsKey(index))
                                        {
                                            profiles.Add(index, new StringValueContainer());
                                        }
                                        profiles[index].Value = val;
                                    }
                                }
                            }
                        }
                    }
                }
                var result = new SortedDictionary<int, string>();
                if (!DynLayoutTools.FireDetection(Devices, Target))
                    result.Add(0, VCAOff);
                foreach (KeyValuePair<int, StringValueContainer> profile in profiles)
                {
                    if (profile.Value.MultipleValue)
                        result.Add(profile.Key, RecordingProfiles3.GetProfileName(profile.Key, true));
                    else if (profile.Value.Value != string.Empty)
                        result.Add(profile.Key, profile.Value.Value);
                }
                return result;
            }
        }

        /// <summary>
        /// With 10 profiles the recording profile keys run from 1 to 10.
        /// </summary>
        internal const int ProfileCount = 10;

        /// <summary>
        /// Special operating-mode bytes, used both as keys in VcaProfiles and as values in
        /// ViprocModeByVideoLine.
        /// </summary>
        private const byte NO_VCA_TRIGGER_FIRE = 0;
        private const byte NO_VCA_TRIGGERS = 253;
        private const byte NO_VCA_TRIGGER_ALARM = 255;

        /// <summary>
        /// Runs the default constructor first so RecordingRunning exists, then takes the target and
        /// a copy of its device list.
        /// </summary>
        public SharedSettingsRS(IIoTarget target)
            : this()
        {
            m_target = target;
            m_devices = m_target.Devices.ToArrayList();
        }

        public SharedSettingsRS()
        {
            RecordingRunning = new bool[(int)RecordingProfiles3.Mode.Num];
            RecordingRunning[(int)RecordingProfiles3.Mode.NormalQuality] = false;
            RecordingRunning[(int)RecordingProfiles3.Mode.HighQuality] = false;
        }
        /// <summary>
        /// Writes the values into the device's RCPP value for this opcode, creating the value when
        /// the device has none, and registers the control as a RecordingVCA save task. Tasks must
        /// be assigned before the call, since Tasks[device] is dereferenced.
        /// </summary>
        internal void SetValueForwarder(IDynControl ctrl, IDevice device, OpCode opcode, ushort numDesc, byte[] values)
        {
            ValueForwarderSet = true;
            RcpPlusValue value = device.GetDeviceValue(opcode);
            if (value == null)
            {
                value = device.RcppDeviceClass.AddRcppValue(opcode, numDesc, values, null, false);
            }
            else
            {
                value.SetValue(numDesc, values);
            }
            Tasks[device].Add(ScheduleType.RecordingVCA, opcode, numDesc, ctrl);
        }

        /// <summary>
        /// VRM2_1_VSG devices are counted by their HD record schedule entries, and all other
        /// devices by their cameras.
        /// </summary>
        internal int ScheduleCount(IDevice device)
        {
            if (device.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.VRM2_1_VSG)
                return device.HDRecordSchedule.Count;
            else
                return device.Camera.Count();
        }

        public void SendMessage(string message)
        {
            if (showMessage != null)
                showMessage(message);
        }

        public bool IsDome
        {
            // True as soon as any device of the target has the PTZ feature flag or reports itself
            // as a PTZ camera; the loop still visits all devices.
            get
            {
                bool ret = false;
                foreach (IDevice device in Target.Devices)
                    if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) || device.IsPTZCamera)
                        ret = true;
                return ret;
            }
        }

        /// <summary>
        /// A camera has a fixed VCA mode when it has an entry in ViprocModeByVideoLine whose value
        /// is anything other than 254; cameras without an entry return false.
        /// </summary>
        public bool IsFixedVCA(Camera camera)
        {
            byte vca = 0;
            return ViprocModeByVideoLine.TryGetValue(camera, out vca) && vca != 254;
        }

        public Dictionary<int, string> VcaProfiles
        {
            // Dome targets yield at most one entry describing the common mode of all cameras.
            // Other targets list the special modes in use, the silent mode and each tagged config
            // that carries a name.
            get
            {
                var profiles = new Dictionary<int, string>();
                if (IsDome)
                {
                    // An empty ViprocModeByVideoLine on a dome yields an empty dictionary.
                    if (ViprocModeByVideoLine.Count > 0)
                    {
                        byte vca = ViprocModeByVideoLine.Values.First();
                        // When the cameras disagree, the else branch adds a single key 0 with the
                        // generic multiple-value name of the first camera's mode.
                        bool value = ViprocModeByVideoLine.Values.All((b) => b == vca);
                        string profile = string.Empty;
                        if (value)
                        {
                            ViprocTaggedConfig config = null;
                            // The byte mode widens to the uint key. With no config the name stays
                            // empty, a null config or one without a name item gets the generic
                            // name, and otherwise the payload is decoded as Unicode.
                            if (ViprocTaggedConfig.TryGetValue(vca, out config))
                            {
                                if (config == null)
                                    profile = RecordingProfiles3.GetProfileName(vca, false);
                                else
                                {
                                    ViprocTaggedConfigItem item = config.GetItem((ushort)OpCode.vcaProfileName);
                                    if (item == null)
                                        profile = RecordingProfiles3.GetProfileName(vca, false);
                                    else
                                        profile = ConvertArray.ToStringFromUnicode(item.Payload);

                                }
                            }
                            // The special modes replace any looked-up name: fire gives the silent
                            // or fire label and NO_VCA_TRIGGERS gives the Off label.
                            if (vca == NO_VCA_TRIGGER_FIRE)
                                profile = VCASilent;
                            else if (vca == NO_VCA_TRIGGERS)
                                profile = VCAOff;
                            else
                            {
                                // With more than one device, or an empty name or one starting with
                                // NUL, the generic profile name is used instead of a
                                // device-specific text.
                                if (Target.Devices.Count() > 1 || string.IsNullOrEmpty(profile) || profile.StartsWith("\0"))
                                    profile = RecordingProfiles3.GetProfileName(vca, false);

                            }
                            profiles.Add(vca, profile);
                        }
                        else
                        {
                            profiles.Add(0, RecordingProfiles3.GetProfileName(vca, true));
                        }
                    }
                }
                else
                {
                    // The alarm and Off entries appear only when some camera is actually in that
                    // mode, while the silent entry is always added.
                    if (ViprocModeByVideoLine.Values.Any((vca) => vca == NO_VCA_TRIGGER_ALARM))
                        profiles.Add(NO_VCA_TRIGGER_ALARM, tr("Event triggered"));
                    if (ViprocModeByVideoLine.Values.Any((vca) => vca == NO_VCA_TRIGGERS))
                        profiles.Add(NO_VCA_TRIGGERS, VCAOff);
                    profiles.Add(NO_VCA_TRIGGER_FIRE, VCASilent);
                    string tmpTxt = "";
                    bool multipleDevices = Target.Devices.Count() > 1;
                    foreach (KeyValuePair<uint, ViprocTaggedConfig> config in ViprocTaggedConfig)
                    {
                        // Only configs that carry a profile-name item are listed. A ConfigID equal
                        // to 0 or to an already added special key makes Dictionary.Add throw
                        // ArgumentException.
                        ViprocTaggedConfigItem item = config.Value.GetItem((ushort)OpCode.vcaProfileName);
                        if (item != null)
                        {
                            tmpTxt = ConvertArray.ToStringFromUnicode(item.Payload);
                            if (multipleDevices || tmpTxt.Length == 0 || tmpTxt.StartsWith("\0"))
                                tmpTxt = RecordingProfiles3.GetProfileName((int)config.Value.ConfigID, false);
                            profiles.Add((int)config.Value.ConfigID, tmpTxt);
                        }
                    }
                }

                return profiles;
            }
        }

        public ScheduleIntSettings SelectedVCAProfile;

        /// <summary>
        /// Keyed by config id; VcaProfiles looks these up with the camera's mode byte.
        /// </summary>
        public Dictionary<uint, ViprocTaggedConfig> ViprocTaggedConfig = new Dictionary<uint, ViprocTaggedConfig>();
        public Dictionary<Camera, byte> ViprocModeByVideoLine = new Dictionary<Camera, byte>();
        public Dictionary<IDevice, ushort> SceneModeByDevice = new Dictionary<IDevice, ushort>();
        public Dictionary<IDevice, string> EventScriptByDevice = new Dictionary<IDevice, string>();
        public Int32ValueContainer SceneModesCount = new Int32ValueContainer();
        public Dictionary<int, ObjectValueContainer> SceneModesById = new Dictionary<int, ObjectValueContainer>();

        /// <summary>
        /// Returns one day of the camera's recording schedule, but only when the primary and
        /// secondary schedules hold identical bytes; otherwise, or for a zero-size partition, the
        /// result is an all-zero day.
        /// </summary>
        internal byte[] RecByDay(Camera camera, int weekDay, byte defaultProfile)
        {
            byte[] res = s_emptyScheduleDay.Clone() as byte[];
            ushort id = Convert.ToUInt16(camera.ID);
            if (camera.Device.RecordingSettingsDump != null && camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(id) &&
                ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[id]).Size == 0)
            {
                return res;
            }
            HDRecordSchedule schedule = camera.Device.HDRecordSchedule != null
                ? camera.Device.HDRecordSchedule[id] as HDRecordSchedule
                : null;
            HDRecordSchedule scheduleSecondary = camera.Device.HDRecordScheduleSecondary != null
                ? camera.Device.HDRecordScheduleSecondary[id] as HDRecordSchedule
                : null;
            if (schedule != null && scheduleSecondary != null && schedule.Get().SequenceEqual(scheduleSecondary.Get()))
            {
                // DayMapRcpp translates the caller's weekDay into the index used by the schedule's
                // day array.
                res = schedule.Schedule[HDRecordSchedule.DayMapRcpp[weekDay]].GetOneByteRepresentation();
            }
            return res;
        }

        /// <summary>
        /// Decodes the camera's slice of the cameraVcaSchedule value into one day; an absent value
        /// yields zeros, and disabled is always false here.
        /// </summary>
        internal byte[] VCAByDay(Camera camera, int weekDay, out bool disabled)
        {
            disabled = false;
            byte[] res = s_emptyScheduleDay.Clone() as byte[];
            RcpPlusValue vcasch = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.cameraVcaSchedule));
            ushort id = Convert.ToUInt16(camera.ID);
            HDRecordSchedule schedule = vcasch != null ? new HDRecordSchedule(vcasch.GetByteArray(id)) : null;
            if (schedule != null)
            {
                res = schedule.Schedule[HDRecordSchedule.DayMapRcpp[weekDay]].GetOneByteRepresentation();
            }
            return res;
        }

        /// <summary>
        /// Reads the recording and the VCA holiday lists for the camera, with all-zero raw data
        /// meaning no entries. It merges both lists so each holds the spans of the other, then
        /// chooses one list by the support flags. For each span it builds a day's data from the
        /// matching holiday or the supplied default, calls checkAddProfile on every byte and
        /// returns true on every path.
        /// </summary>
        public bool GetHolidaysPeriods(Camera camera, byte[] defaultRecording, byte[] defaultVCA, Func<bool> resetVCAonSpanConflict, Action<byte> checkAddProfile, out List<HolidaysPeriod> holidayPeriods, StringCollection problemList = null)
        {
            holidayPeriods = new List<HolidaysPeriod>();
            ushort id = Convert.ToUInt16(camera.ID);
            HDRecordHolidays recHolidays = null;
            List<HolidaysPeriod> recordingSpans;
            if (IsRecordingSupported)
            {
                if (camera.Device.HDRecordHolidays != null)
                {
                    recHolidays = camera.Device.HDRecordHolidays[id] as HDRecordHolidays;
                }
                if (recHolidays == null)
                    recHolidays = new HDRecordHolidays();
                recordingSpans = recHolidays.Get().All(b => b == 0)
                    ? new List<HolidaysPeriod>()
                    : recHolidays.HolidaySchedule.Select(holiday => new HolidaysPeriod(holiday)).ToList();
            }
            else
            {
                recordingSpans = new List<HolidaysPeriod>();
            }

            HDRecordHolidays vcaHolidays = null;
            List<HolidaysPeriod> vcaSpans;
            if (IsVCASupported)
            {
                RcpPlusValue vcaHolidaysvalue = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.vcaHolidaysSchedule));
                if (vcaHolidaysvalue != null)
                {
                    vcaHolidays = new HDRecordHolidays(vcaHolidaysvalue.GetByteArray(id));
                }
                if (vcaHolidays == null)
                    vcaHolidays = new HDRecordHolidays();

                vcaSpans = vcaHolidays.Get().All(b => b == 0)
                    ? new List<HolidaysPeriod>()
                    : vcaHolidays.HolidaySchedule.Select(holiday => new HolidaysPeriod(holiday)).ToList();
            }
            else
            {
                vcaSpans = new List<HolidaysPeriod>();
            }
            // Symmetric merge by Equals, for example recording {A, B} and VCA {B, C} end as VCA
            // {B, C, A} and recording {A, B, C}; added spans are copies made through the
            // HolidaysPeriod constructor.
            if (!recordingSpans.All(recSpan => vcaSpans.Any(vcaSpan => vcaSpan.Equals(recSpan))))
            {
                foreach (HolidaysPeriod recSpan in recordingSpans.Where(recSpan => !vcaSpans.Any(vcaSpan => vcaSpan.Equals(recSpan))))
                {
                    vcaSpans.Add(new HolidaysPeriod(recSpan));
                }
            }
            if (!vcaSpans.All(vcaSpan => recordingSpans.Any(recSpan => recSpan.Equals(vcaSpan))))
            {
                foreach (HolidaysPeriod vcaSpan in vcaSpans.Where(vcaSpan => !recordingSpans.Any(recSpan => recSpan.Equals(vcaSpan))))
                {
                    recordingSpans.Add(new HolidaysPeriod(vcaSpan));
                }
            }

            // Only the recording list is truncated, keeping its first MaxEntries spans in order;
            // the VCA list is used only when recording is unsupported.
            if (recordingSpans.Count > HDRecordHolidays.MaxEntries)
            {
                if(problemList!=null)
                {
                    problemList.Add(tr("Holidays entries list reduced to 25"));
                }
                recordingSpans = recordingSpans.Take(HDRecordHolidays.MaxEntries).ToList();
            }
            List<HolidaysPeriod> holidaySpans;
            if (IsRecordingSupported)
            {
                holidaySpans = recordingSpans;
            }
            else if (IsVCASupported)
            {
                holidaySpans = vcaSpans;
            }
            else
            {
                return true;
            }

            foreach (HolidaysPeriod period in holidaySpans)
            {
                byte[] data = s_emptyScheduleDay.Clone() as byte[];
                HDRecordHoliday schedule;
                if (IsRecordingSupported)
                {
                    // The holiday is matched by time range; with no match the defaults stay.
                    // Array.Copy throws if a default array is longer than one day.
                    schedule = recHolidays.HolidaySchedule.Where(rec => rec.TimeRangeEquals(period)).DefaultIfEmpty(null).First();
                    Array.Copy(defaultRecording, data, defaultRecording.Length);
                    if (schedule != null && schedule.HDRecordScheduleItem != null)
                    {
                        data = schedule.HDRecordScheduleItem.GetOneByteRepresentation();
                    }
                }
                else if (IsVCASupported)
                {
                    schedule = vcaHolidays.HolidaySchedule.Where(vca => vca.TimeRangeEquals(period)).DefaultIfEmpty(null).First();
                    Array.Copy(defaultVCA, data, defaultVCA.Length);
                    // For a camera with a fixed VCA mode the default VCA bytes are kept, even when
                    // a matching holiday exists.
                    if (schedule != null && schedule.HDRecordScheduleItem != null && !IsFixedVCA(camera))
                    {
                        data = schedule.HDRecordScheduleItem.GetOneByteRepresentation();
                    }
                }
                else
                {
                    return true;
                }

                holidayPeriods.Add(new HolidaysPeriod(period, data));
                // Every byte is reported so the caller can register each profile the holidays
                // refer to.
                for (int i = 0; i < data.Length; ++i)
                {
                    checkAddProfile(data[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the dictionary with one entry per target device, using an empty script and
        /// scene mode 0 when the device has no stored value.
        /// </summary>
        internal void CreateSceneModeSchedule()
        {
            SceneModeSchedule = new Dictionary<IDevice, SceneModeSchedule>();
            foreach (IDevice device in Target.Devices)
            {
                string script = string.Empty;
                ushort sceneMode = 0;
                if (EventScriptByDevice.ContainsKey(device))
                    script = EventScriptByDevice[device];
                if (SceneModeByDevice.ContainsKey(device))
                    sceneMode = SceneModeByDevice[device];

                SceneModeSchedule.Add(device, new SceneModeSchedule(script, sceneMode));
            }
        }

        internal byte[] WeekRec(Camera camera)
        {
            // Same rules as RecByDay, but for the whole week: primary and secondary must match,
            // and a zero-size partition gives zeros.
            byte[] res = s_emptyScheduleWeek.Clone() as byte[];
            ushort id = Convert.ToUInt16(camera.ID);
            if (camera.Device.RecordingSettingsDump != null && camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(id) &&
                ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[id]).Size == 0)
            {
                return res;
            }
            HDRecordSchedule schedule = camera.Device.HDRecordSchedule != null 
                ? camera.Device.HDRecordSchedule[id] as HDRecordSchedule 
                : null;
            HDRecordSchedule scheduleSecondary = camera.Device.HDRecordScheduleSecondary != null 
                ? camera.Device.HDRecordScheduleSecondary[id] as HDRecordSchedule 
                : null;
            if (schedule != null && scheduleSecondary != null && schedule.Get().SequenceEqual(scheduleSecondary.Get()))
            {
                res = schedule.GetOneBytePerValueRepresentation();
            }
            return res;
        }
        internal byte[] WeekRec(ushort id, IDevice device)
        {
            // Variant for a raw id and device without the partition-size check.
            byte[] res = s_emptyScheduleWeek.Clone() as byte[];
            HDRecordSchedule schedule = device.HDRecordSchedule != null
                ? device.HDRecordSchedule[id] as HDRecordSchedule
                : null;
            HDRecordSchedule scheduleSecondary = device.HDRecordScheduleSecondary != null
                ? device.HDRecordScheduleSecondary[id] as HDRecordSchedule
                : null;
            if (schedule != null && scheduleSecondary != null && schedule.Get().SequenceEqual(scheduleSecondary.Get()))
            {
                res = schedule.GetOneBytePerValueRepresentation();
            }
            return res;
        }
        public byte[] WeekScene(Camera camera)
        {
            // The scene schedule is rebuilt lazily when its count differs from the number of
            // target devices; unsupported scene mode, an unknown device or a null entry give an
            // all-zero week.
            byte[] res = s_emptyScheduleWeek.Clone() as byte[];

            if (!IsSceneModeSupported)
                return res;
            if (SceneModeSchedule == null || SceneModeSchedule.Count != Target.Devices.Count())
                CreateSceneModeSchedule();
            SceneModeSchedule dailySchedule;
            if (!SceneModeSchedule.TryGetValue(camera.Device, out dailySchedule))
                return res;
            if (dailySchedule == null)
                return res;
            return dailySchedule.GetOneBytePerValueRepresentation();
        }

        internal byte[] WeekVCA(Camera camera, out bool disabled)
        {
            // Disabled is set when VCA is unsupported, and also below for a fixed mode above 15.
            disabled = !IsVCASupported;
            byte[] res = s_emptyScheduleWeek.Clone() as byte[];
            if (!IsVCASupported)
                return res;
            ushort id = Convert.ToUInt16(camera.ID);
            byte vcaMode = 0;
            // A fixed mode fills the whole week with that mode byte instead of reading the
            // schedule. For example, NO_VCA_TRIGGERS (253) is above 15, so the week is marked
            // disabled, the message shows the Off label and every byte is 253.
            if (ViprocModeByVideoLine.TryGetValue(camera, out vcaMode) && vcaMode != 254)
            {
                if (vcaMode > 15)
                {
                    disabled = true;
                    string profile = RecordingProfiles3.GetProfileName(vcaMode, false);
                    // VcaProfiles is rebuilt on each access, so this lookup builds it twice.
                    if (this.VcaProfiles.ContainsKey(vcaMode))
                    {
                        profile = this.VcaProfiles[vcaMode];
                    }
                    if (vcaMode == NO_VCA_TRIGGERS)
                        profile = VCAOff;
                    SendMessage(string.Format(tr("VCA scheduling can not be configured if VCA operating mode is set to {0}."), profile));
                }
                res = Enumerable
                    .Repeat(vcaMode, RcppTools.HDRecordScheduleItem.BytesCount * 7 * 2)
                    .ToArray();
                return res;
            }
            // Without a fixed mode the week is decoded from the camera's slice of
            // cameraVcaSchedule, and zeros remain when the value is absent.
            RcpPlusValue vcasch = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.cameraVcaSchedule));
            if (vcasch != null)
            {
                var schedule = new HDRecordSchedule(vcasch.GetByteArray(id));
                if (schedule != null)
                {
                    res = schedule.GetOneBytePerValueRepresentation();
                }
            }
            return res;
        }

        /// <summary>
        /// Clears the tagged configs and scene-mode data; ViprocModeByVideoLine, the devices, the
        /// target and the support flags are left unchanged.
        /// </summary>
        public void Clear()
        {
            NumberOfViprocConfigs.Clear();
            ViprocTaggedConfig.Clear();
            SceneModesCount.Reset();
            SceneModesById.Clear();
            SceneModeByDevice.Clear();
            EventScriptByDevice.Clear();
            SceneModeSchedule.Clear();
        }
    }
}
