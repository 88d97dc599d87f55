/*
 * Writes edits from the scheduler grid (one DayTimeUnits row per day or holiday) back to devices.
 * SaveWorkDays and SaveHolidays are the entry points; both apply the grid to schedule objects in
 * place and send the resulting byte arrays through SetValueForwarder. Weekday schedules are sent
 * only when the bytes differ from a snapshot taken before editing, while holiday lists are always
 * sent. GetProfile is the extractor that turns grid colour ids into schedule bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout.Extensions;
using Britetec.VidosLite.ConfigManager.Extensions;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SchedulerSaveValues
    {
        /// <summary>
        /// Clamps negative ids to 0, so -1 gives 0; ids above 255 are truncated by the byte cast in
        /// an unchecked context, so 256 also gives 0.
        /// </summary>
        public static byte GetProfile(int profile)
        {
            if (profile < 0) profile = 0;
            return (byte)profile;
        }

        /// <summary>
        /// Mutates the schedule in place. Grid row i is written to the device day DayMapRcpp[i], so
        /// the grid's day order can differ from the device's.
        /// </summary>
        public static void SetScheduleWeekDays(HDRecordSchedule schedule, DayTimeUnits[] dayTimeUnits, Func<int, byte> extractor = null )
        {
            // If the day counts differ, nothing is changed, so the callers' before/after
            // comparison finds no difference and writes nothing.
            if (schedule.Schedule.Length != dayTimeUnits.Length) return;

            for (int i = 0; i < schedule.Schedule.Length; i++)
            {
                var daySchedule = schedule.Schedule[HDRecordSchedule.DayMapRcpp[i]];
                var dayTime = dayTimeUnits[i];
                // Days that are null or whose unit counts differ keep their previous values while
                // the other days are still updated.
                if (daySchedule == null || dayTime == null) continue;
                if (daySchedule.Count != dayTime.Count) continue;
                daySchedule.SetFromDay(dayTime, extractor);
            }
        }

        /// <summary>
        /// Per device: applies the grid to that device's scene mode schedule, sends the regenerated
        /// event script if it changed, and writes the single scheduled mode over BiCom when it
        /// differs from before.
        /// </summary>
        public static void SaveWorkDaysSceneMode(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits)
        {
            foreach (var device in sharedSettings.Target.Devices)
            {
                // This placeholder is overwritten by TryGetValue; devices with no entry or a null
                // entry are skipped.
                var schedule = new SceneModeSchedule("",  0);
                if (!sharedSettings.SceneModeSchedule.TryGetValue(device, out schedule) || schedule == null)
                    continue;
                // The modes and script are read before SetScheduleWeekDays so they can be compared
                // with the values read afterwards.
                var schduledModes = schedule.UsedModes;
                var inputEventScript = schedule.OrginalEventScript;
                SetScheduleWeekDays(schedule, dayTimeUnits, SchedulerSaveValues.GetProfile);
                var outputEventScript = schedule.EventScript;
                var outputScheduleModes = schedule.UsedModes;
                // The script is sent only when its text changed and it is shorter than 6054
                // characters; longer scripts are not written.
                if((outputEventScript != inputEventScript)
                    && (outputEventScript.Length < 6054))
                {
                    // The script is encoded without a BOM and compressed before being sent as
                    // MOT_EVENT_SCRIPT.
                    byte[] eventScriptBinary = MSCompression.Compress(ConvertArray.FromString(outputEventScript, addBOM: false));
                    sharedSettings.SetValueForwarder(ctrl, device, RcpPlus.OpCode.MOT_EVENT_SCRIPT, 0, eventScriptBinary);
                }

                // The mode is written only when exactly one mode is in use. When the counts
                // differ, the check stops before indexing the original list, so an empty list is
                // never indexed.
                if (outputScheduleModes.Count == 1)
                {
                    if (schduledModes.Count != outputScheduleModes.Count || schduledModes[0] != outputScheduleModes[0])
                    {
                        device.WriteBiComValue(BiComValue.SetOperation("bicom:0004020001us", 2), outputScheduleModes[0], new ValueOptions());
                    }
                }
            }
        }

        /// <summary>
        /// The scene mode path runs first, only when the scene mode count is a single value.
        /// Afterwards, every device that has recording schedules gets its recording profiles
        /// updated, and unless VCA is disabled, a VCA schedule for each non-virtual camera.
        /// </summary>
        public static void SaveWorkDays(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits, bool vcaDisabled, Func<Camera, List<byte>> vcaProfiles)
        {
            if(sharedSettings.IsSceneModeSupported && !sharedSettings.SceneModesCount.MultipleValue)
                SchedulerSaveValues.SaveWorkDaysSceneMode(ctrl, sharedSettings, dayTimeUnits);

            foreach (var device in sharedSettings.Target.Devices.Where(d => d.HDRecordSchedule != null))
            {
                //Save Recording Schedule
                if (sharedSettings.IsRecordingSupported)
                {
                    // Recording profiles are numbered from 1 up to and including
                    // ScheduleCount(device).
                    for (UInt16 profile = 1; profile <= sharedSettings.ScheduleCount(device); profile++)
                    {
                        // A profile missing from the dictionary is edited as a schedule built from
                        // null, and it is written if the grid changes it.
                        HDRecordSchedule schedule = new HDRecordSchedule(null);

                        if (device.HDRecordSchedule.ContainsKey(profile))
                            schedule = (HDRecordSchedule)device.HDRecordSchedule[profile];

                        var origValues = schedule.Get();

                        SetScheduleWeekDays(schedule, dayTimeUnits, SchedulerSaveValues.GetProfile);                        
                        var newValues = schedule.Get();

                        if (!newValues.SequenceEqual(origValues))
                        {
                            // The same bytes go to the X8 opcode and, on VipX family V4.00
                            // devices, also to the V40 opcode.
                            sharedSettings.SetValueForwarder(ctrl, device, RcpPlus.OpCode.VIP_RECSCHEDULE_X8, profile, newValues);

                            // Also set V4.0 OpCode, if available
                            if (sharedSettings.IsRecordingSupported && sharedSettings.IsVipXFamilyV400)
                            {
                                sharedSettings.SetValueForwarder(ctrl, device, RcpPlus.OpCode.VIP_RECSCHEDULE_V40, profile, newValues);
                            }
                        }
                    }
                }

                //Save VCA Schedule
                if (!vcaDisabled)
                {
                    // The device's VCA schedule value is read once and then sliced per camera,
                    // using the camera ID as the profile index.
                    var vcaSched = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcpPlus.OpCode.VCA_SCHEDULE));
                    foreach (var cam in sharedSettings.Target.Cameras.Where(c => c.Device == device))
                    {
                        if (cam.VirtualLine)
                            continue;

                        UInt16 profile = Convert.ToUInt16(cam.ID);
                        // If the device has no VCA schedule value, the schedule is built from
                        // null.
                        HDRecordSchedule schedule = new HDRecordSchedule(vcaSched?.GetByteArray(profile));

                        var origValues = schedule.Get();
                        SetScheduleWeekDays(schedule, dayTimeUnits, SchedulerSaveValues.GetProfile);
                        var newValues = schedule.Get();

                        //has VCA profile selection changed?
                        var profiles = vcaProfiles(cam).Distinct();
                        // Example: grid profiles {2,2,2} reduce to {2}, giving 2, while {1,3}
                        // gives SPLIT.
                        byte vcaProfile = profiles.Count() == 1 ? profiles.First() : (byte)VCAProfile.SPLIT;
                        byte prevVCAProfile = 0;
                        // A camera missing from the dictionary leaves prevVCAProfile at 0, so any
                        // nonzero profile is written.
                        sharedSettings.ViprocModeByVideoLine.TryGetValue(cam, out prevVCAProfile);
                        if (prevVCAProfile != vcaProfile)
                        {
                            device.WriteDeviceValue(RcpPlus.OpCode.VCAPRFL_W, profile, vcaProfile, new ValueOptions(ctrl));
                        }

                        // With a single whole-day profile, the weekly schedule is replaced by
                        // seven days of zero bytes. This can turn an unchanged grid into a write.
                        if (profiles.Count() == 1)
                        {
                            // if the vca profile is the whole day, set the schedule to 0 so its not triggered during the day
                            newValues = Enumerable.Repeat((byte)0, HDRecordScheduleItem.BytesCount * 7).ToArray();
                        }

                        if (!origValues.SequenceEqual(newValues))
                        {
                            sharedSettings.SetValueForwarder(ctrl, device, RcpPlus.OpCode.VCA_SCHEDULE, profile, newValues);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the holiday list from the grid rows and replaces the old list with it. Each
        /// row's period is matched against an existing holiday by time range.
        /// </summary>
        public static void UpdateHolidays(HDRecordHolidays holidays, DayTimeUnits[] dayTimeUnits, Camera cam, Func<Camera, int, byte[]> getDefultHoliday, Func<int, byte> extractor)
        {
            var newHolidays = new List<HDRecordHoliday>();

            foreach (var dayTimeUnit in dayTimeUnits)
            {
                var newHoliday = dayTimeUnit.HolidaysPeriod.GetHDRecordHoliday();
                // Takes the first existing holiday with the same time range, or null if there is
                // none.
                var oldHoliday = holidays.HolidaySchedule.Where(hd => hd.TimeRangeEquals(newHoliday)).DefaultIfEmpty(null).First();

                // Fallback entries come from the caller's callback; when a matching holiday
                // exists, its own entries are used instead.
                var defaultRepresentation = getDefultHoliday.Invoke(cam, 6);
                if(oldHoliday != null)
                    defaultRepresentation = oldHoliday.HDRecordScheduleItem.GetOneByteRepresentation();

                // A checked row takes values from the grid, except for cells showing multiple
                // values, which keep the fallback entry.
                if (dayTimeUnit.State == System.Windows.Forms.CheckState.Checked)
                {
                    for (int i = 0; i < dayTimeUnit.Count; i++)
                    {
                        //only update if the value shown is not representing multiple views
                        if (dayTimeUnit.IsMultiple(i))
                            newHoliday.HDRecordScheduleItem.SetEntry(i, defaultRepresentation[i]);
                        else
                            newHoliday.HDRecordScheduleItem.SetEntry(i, extractor(dayTimeUnit.UnitColorId[i]));
                    }
                    newHolidays.Add(newHoliday);
                }
                else if(dayTimeUnit.State == System.Windows.Forms.CheckState.Indeterminate)
                {
                    // An indeterminate row keeps the matching old holiday unchanged, or is dropped
                    // if there is none; unchecked rows are always dropped.
                    if(oldHoliday!=null)
                        newHolidays.Add(oldHoliday);
                }
            }

            //keep holidays from other cameras/profiles, remove use created holidays for other views
            holidays.Set(newHolidays);
        }

        /// <summary>
        /// Does nothing when scene modes are supported. Otherwise, for each non-virtual camera
        /// (profile = camera ID), it updates and writes the VCA holidays unless VCA is disabled,
        /// then the recording holidays if recording is supported.
        /// </summary>
        public static void SaveHolidays(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits,
            bool vcaDisabled, Func<Camera, List<byte>> vcaProfiles, Func<Camera, int, byte[]> VCAByDay, Func<Camera, int, byte[]> RecByDay)
        {
            if (sharedSettings.IsSceneModeSupported) return;

            foreach (var cam in sharedSettings.Target.Cameras)
            {
                if (cam.VirtualLine)
                    continue;

                UInt16 profile = Convert.ToUInt16(cam.ID);

                RcpPlusValue holidayVCASchedules = cam.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcpPlus.OpCode.VCA_HOLIDAYS));
                HDRecordHolidays holidays = new HDRecordHolidays();
                byte[] holidayVCA = holidayVCASchedules == null ? null : holidayVCASchedules.GetByteArray(profile);
                // When the device has no VCA holiday value for this profile, editing starts from
                // an empty list.
                if (holidayVCA != null)
                    holidays = new HDRecordHolidays(holidayVCA);
                
                if (!vcaDisabled)
                {
                    SchedulerSaveValues.UpdateHolidays(holidays, dayTimeUnits, cam, VCAByDay, SchedulerSaveValues.GetProfile);
                    var vcaHolidays = holidays.Get();

                    //has VCA profile selection changed?
                    var profiles = vcaProfiles(cam).Distinct();
                    // Same profile rule as in SaveWorkDays; for example, {4} gives 4 and {0,4}
                    // gives SPLIT.
                    byte vcaProfile = profiles.Count() == 1 ? profiles.First() : (byte)VCAProfile.SPLIT;
                    byte prevVCAProfile = 0;
                    sharedSettings.ViprocModeByVideoLine.TryGetValue(cam, out prevVCAProfile);
                    if (prevVCAProfile != vcaProfile)
                    {
                        cam.Device.WriteDeviceValue(RcpPlus.OpCode.VCAPRFL_W, profile, vcaProfile, new ValueOptions(ctrl));
                    }

                    if (profiles.Count() == 1)
                    {
                        // if the vca profile is the whole day, set the schedule to 0 so its not triggered during the day
                        vcaHolidays = new HDRecordHolidays().Get();
                    }

                    // The VCA holidays are sent without comparing them to the previous value.
                    sharedSettings.SetValueForwarder(ctrl, cam.Device, RcpPlus.OpCode.VCA_HOLIDAYS, profile, vcaHolidays);
                }

                if (sharedSettings.IsRecordingSupported)
                {
                    var recHolidays = new HDRecordHolidays();
                    // When the device has no holidays for this profile, editing starts from an
                    // empty list.
                    if (cam.Device.HDRecordHolidays[profile] != null)
                        recHolidays = (HDRecordHolidays)cam.Device.HDRecordHolidays[profile];
                    
                    UpdateHolidays(recHolidays, dayTimeUnits, cam, RecByDay, GetProfile);

                    // Recording holidays are also always sent, under the X8 holiday opcode.
                    sharedSettings.SetValueForwarder(ctrl, cam.Device, RcpPlus.OpCode.VIP_RECSCHEDULE_HOLIDAYS_X8, profile, recHolidays.Get());
                }
            }
        }
    }
}
