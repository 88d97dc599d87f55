/*
 * Writes weekly schedules and holiday schedules that the user edited into every device of the
 * shared settings, and sends a device only the values that have changed. Each entry point takes
 * per-day unit arrays from the editor and maps them onto device schedule objects through
 * SetScheduleWeekDays or UpdateHolidays. The compared or rebuilt bytes then go out through
 * SetValueForwarder or direct device writes. GetProfile is the extractor that turns editor colour
 * ids into device bytes. Scene mode, recording and video analytics each have their own path, and
 * SaveHolidays does nothing when scene modes are supported.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Holds all stuff that is needed to Save Schedule and Holidays.
    /// </summary>
    public class SchedulerSaveValues
    {
        /// <summary>
        /// If <paramref name="profile"/> is -1 then Set it to 0.
        /// </summary>
        /// <param name="profile">Profile number</param>
        /// <returns>0 if profile param is -1 else return profile param.</returns>
        public static byte GetProfile(int profile)
        {
            // Any negative profile is clamped to zero, so -1 and -5 both give 0. Values from 0 to
            // 255 are returned unchanged as a byte.
            if (profile < 0)
            {
                profile = 0;
            }

            return (byte)profile;
        }

        /// <summary>
        /// Mapps all DayTimeUnits objects to the HDRecordSchedule,
        /// converts the values and sets the converted values.
        /// </summary>
        /// <param name="schedule">Schedule to be set</param>
        /// <param name="dayTimeUnits">The day time to be set.</param>
        /// <param name="extractor">Extracts the proper Value from the dayTimeUnits toreturn the value by index.</param>
        public static void SetScheduleWeekDays(HDRecordSchedule schedule, DayTimeUnits[] dayTimeUnits, Func<int, byte> extractor = null)
        {
            // Both arrays must hold one entry per day. On a mismatch the schedule is left
            // untouched and nothing is reported.
            if (schedule.Schedule.Length != dayTimeUnits.Length)
            {
                return;
            }

            for (int i = 0; i < schedule.Schedule.Length; i++)
            {
                // The index i is in editor day order, and DayMapRcpp[i] picks the matching device
                // day slot, so dayTimeUnits[i] may land in a different schedule position.
                HDRecordScheduleItem item = schedule.Schedule[HDRecordSchedule.DayMapRcpp[i]];
                DayTimeUnits dayTimeUnit = dayTimeUnits[i];
                // A day is skipped, and keeps its previous device values, when either side is null
                // or their unit counts differ.
                if (item != null && dayTimeUnit != null && item.Count == dayTimeUnit.Count)
                {
                    item.SetFromDay(dayTimeUnit, extractor);
                }
            }
        }

        /// <summary>
        /// Gets the scene mode schedule of every device of <paramref name="sharedSettings"/>
        /// and maps the day time units that were calculated by the unit container onto it.
        /// Finally it sets the values in the device if something has changed.
        /// </summary>
        /// <param name="ctrl">The control that called the method to be passed as subscriber.</param>
        /// <param name="sharedSettings">The shared settings contains the device.</param>
        /// <param name="dayTimeUnits">Day time units contains the calculated dom values by the unit container</param>
        public static void SaveWorkDaysSceneMode(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits)
        {
            foreach (IDevice device in sharedSettings.Target.Devices)
            {
                SceneModeSchedule schedule = new SceneModeSchedule("", 0);
                if (!sharedSettings.SceneModeSchedule.TryGetValue(device, out schedule) || schedule == null)
                {
                    continue;
                }

                // The used modes and the original event script are captured before the mapping so
                // that the values after the mapping can be compared with them.
                List<byte> originalSchedule = schedule.UsedModes;
                string orginalEventScrip = schedule.OrginalEventScript;
                SetScheduleWeekDays(schedule, dayTimeUnits, GetProfile);
                string newEventScript = schedule.EventScript;
                List<byte> usedModesAfter = schedule.UsedModes;

                // The script is compressed and sent only when it differs from the original and is
                // shorter than 6054 characters. Otherwise no script is written.
                if (newEventScript != orginalEventScrip && newEventScript.Length < 6054)
                {
                    byte[] bytes = MSCompression.Compress(ConvertArray.FromString(newEventScript, false));
                    sharedSettings.SetValueForwarder(ctrl, device, OpCode.SceneModeSrceipt, 0, bytes);
                }

                // The single-mode write happens only when exactly one mode is used after the
                // mapping. Index 0 is read only after the count check, so a list with a different
                // count writes without being indexed.
                if (usedModesAfter.Count == 1)
                {
                    if (originalSchedule.Count != usedModesAfter.Count || originalSchedule[0] != usedModesAfter[0])
                    {
                        device.WriteBiComValue(BiComValue
                            .SetOperation(
                                "bicom:0004020001us",
                                2),
                            usedModesAfter[0],
                            new ValueOptions());
                    }
                }
            }
        }

        /// <summary>
        /// Saves all work days parameters into the devices.
        /// </summary>
        /// <param name="ctrl">The control that called the method to be passed as subscriber.</param>
        /// <param name="sharedSettings">Shared Settings that contains all information of the device like which CameraModel is available(VIPX-PTZ)or if it is a DomeCamera.</param>
        /// <param name="dayTimeUnits">The Controls that calculated all values for every hour and day.</param>
        /// <param name="vcaDisabled">Check if VCA is disabled otherwise skip the scharduler for VCA.</param>
        /// <param name="vcaProfiles">Profile for VCA scheduler.</param>
        public static void SaveWorkDays(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits, bool vcaDisabled, Func<Camera, List<byte>> vcaProfiles)
        {
            // The scene mode path is taken only when the shared scene mode count is one common
            // value across the devices. Recording and analytics schedules are still processed
            // afterwards.
            if (sharedSettings.IsSceneModeSupported && !sharedSettings.SceneModesCount.MultipleValue)
            {
                SaveWorkDaysSceneMode(ctrl, sharedSettings, dayTimeUnits);
            }

            // Devices without a recording schedule collection are skipped entirely, including
            // their analytics schedules.
            foreach (IDevice device in sharedSettings.Target.Devices.Where(d => d.HDRecordSchedule != null))
            {
                if (sharedSettings.IsRecordingSupported)
                {
                    // Schedule numbers run from 1 up to and including ScheduleCount. For example,
                    // a count of 2 visits schedules 1 and 2.
                    for (ushort i = 1; i <= sharedSettings.ScheduleCount(device); i++)
                    {
                        // A schedule number missing from the device starts from a schedule built
                        // from null, so its mapped bytes are compared against that empty state.
                        HDRecordSchedule orginal = new HDRecordSchedule(null);
                        if (device.HDRecordSchedule.ContainsKey(i))
                        {
                            orginal = (HDRecordSchedule)device.HDRecordSchedule[i];
                        }

                        byte[] orginalBytes = orginal.Get();
                        SetScheduleWeekDays(orginal, dayTimeUnits, GetProfile);
                        byte[] afterBytes = orginal.Get();

                        // The serialized bytes before and after the mapping are compared, so a
                        // device only receives schedules whose content actually changed.
                        if (!orginalBytes.SequenceEqual(afterBytes))
                        {
                            sharedSettings.SetValueForwarder(ctrl, device, OpCode.HDRecordArchiveSchedule, i, afterBytes);
                            if (sharedSettings.IsRecordingSupported && sharedSettings.IsVipXFamilyV400)
                            {
                                // For this device family the same bytes are also written as the
                                // alarm archive schedule, under the same schedule number.
                                sharedSettings.SetValueForwarder(ctrl, device, OpCode.HDRecordAlarmArchiveSchedule, i, afterBytes);
                            }
                        }
                    }
                }

                if (!vcaDisabled)
                {
                    // The analytics schedule value is read once per device. If it is absent, sch
                    // is null and each camera's schedule is built from null.
                    RcpPlusValue sch = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.VCASchedule));
                    // The cameras of the current device in the target; virtual lines are skipped.
                    foreach (Camera cam in sharedSettings.Target.Cameras.Where(c => c.Device == device))
                    {
                        if (!cam.VirtualLine)
                        {
                            ushort id = Convert.ToUInt16(cam.ID);
                            HDRecordSchedule orginal = new HDRecordSchedule(sch?.GetByteArray(id));

                            byte[] orginalBytes = orginal.Get();
                            SetScheduleWeekDays(orginal, dayTimeUnits, GetProfile);
                            byte[] afterBytes = orginal.Get();

                            // The distinct profiles decide the mode. For example, {2,2,2} gives 2,
                            // while {1,3} gives 254.
                            var profileIndex = vcaProfiles(cam).Distinct();

                            var currentProfiles = profileIndex.Count() == 1 ? profileIndex.First() : (byte)254;

                            byte curVcaProfile = 0;
                            // If the camera has no stored mode, TryGetValue leaves 0, so any
                            // nonzero profile causes a write.
                            sharedSettings.ViprocModeByVideoLine.TryGetValue(cam, out curVcaProfile);

                            if (curVcaProfile != currentProfiles)
                            {
                                device.WriteDeviceValue(OpCode.ViProcMode, id, currentProfiles, new ValueOptions(ctrl));
                            }

                            // With a single profile the schedule itself is replaced by zeros,
                            // BytesCount bytes for each of the seven days, because the mode alone
                            // selects the profile. The zero array is still compared with the
                            // original, so it is sent only if it differs.
                            if (profileIndex.Count() == 1)
                            {
                                afterBytes = Enumerable.Repeat((byte)0, (HDRecordScheduleItem.BytesCount * 7))
                                .ToArray<byte>();
                            }

                            if (!orginalBytes.SequenceEqual(afterBytes))
                            {
                                sharedSettings.SetValueForwarder(ctrl, device, OpCode.VCAArchiveSchedule, id, afterBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds new holiday and adds them to the holidays object.
        /// </summary>
        /// <param name="holidays">The orginal that were readed from the device.</param>
        /// <param name="dayTimeUnits">The values that were calculated by the UnitContainer.</param>
        /// <param name="cam">The current active camera.</param>
        /// <param name="getDefultHoliday">Functuion that gets the default holidays by scene mode index.</param>
        /// <param name="extractor">Map the selected dom element value to a value that the device can understand.</param>
        public static void UpdateHolidays(HDRecordHolidays holidays, DayTimeUnits[] dayTimeUnits, Camera cam, Func<Camera, int, byte[]> getDefultHoliday, Func<int, byte> extractor)
        {
            // The result is rebuilt from scratch. Holidays whose editor unit is unchecked, or
            // indeterminate without a stored match, are dropped when Set replaces the list.
            List<HDRecordHoliday> holidaySch = new List<HDRecordHoliday>();
            foreach (DayTimeUnits dayTimeUnit in dayTimeUnits)
            {
                HDRecordHoliday newHoliday = dayTimeUnit.HolidaysPeriod.GetHDRecordHoliday();
                // A stored holiday matches only when its time range equals the new period.
                // Otherwise original is null.
                HDRecordHoliday orginal = holidays.HolidaySchedule.Where(hd => hd.TimeRangeEquals(newHoliday)).DefaultIfEmpty(null).First();

                // Default is by vidos control the 6th scene mode is chosen. But should use the last selected value in case they
                // are not changed.
                byte[] mode6Def = getDefultHoliday(cam, 6);
                if (orginal != null)
                {
                    // Set the day time value, but preserve the data from the last time.
                    mode6Def = orginal.HDRecordScheduleItem.GetOneByteRepresentation();
                }

                if (dayTimeUnit.State == CheckState.Checked)
                {
                    for (int i = 0; i < dayTimeUnit.Count; i++)
                    {
                        // Units with a mixed selection keep the fallback byte. Every other unit is
                        // converted from its colour id by the extractor.
                        if (dayTimeUnit.IsMultiple(i))
                        {
                            newHoliday.HDRecordScheduleItem.SetEntry(i, mode6Def[i]);
                        }
                        else
                        {
                            newHoliday.HDRecordScheduleItem.SetEntry(i, extractor(dayTimeUnit.UnitColorId[i]));
                        }
                    }

                    holidaySch.Add(newHoliday);
                }
                else if (dayTimeUnit.State == CheckState.Indeterminate && orginal != null)
                {
                    // Preserve the orginal date.
                    holidaySch.Add(orginal);
                }
            }

            // The holidays object is modified in place, so the caller serializes the same instance
            // with Get afterwards.
            holidays.Set(holidaySch);
        }

        /// <summary>
        /// Saves the holidays from the DomContainer into the devices.
        /// </summary>
        /// <param name="ctrl">The control that called the method to be passed as subscriber.</param>
        /// <param name="sharedSettings">Shared Settings that contains all information of the device like which CameraModel is available(VIPX-PTZ)or if it is a DomeCamera.</param>
        /// <param name="dayTimeUnits">The Controls that calculated all values for every hour and day.</param>
        /// <param name="vcaDisabled">Check if VCA is disabled otherwise skip the scharduler for VCA.</param>
        /// <param name="vcaProfiles">Profile for VCA scheduler.</param>
        /// <param name="VCAByDay">Loads the default holidays for VCA by index.</param>
        /// <param name="RecByDay">Loads the default holidays for recording by index.</param>
        public static void SaveHolidays(
            IDynControl ctrl,
            SharedSettingsRS sharedSettings,
            DayTimeUnits[] dayTimeUnits,
            bool vcaDisabled,
            Func<Camera, List<byte>> vcaProfiles,
            Func<Camera, int, byte[]> VCAByDay,
            Func<Camera, int, byte[]> RecByDay)
        {
            // With scene modes supported, no holiday schedule is written at all by this method.
            if (sharedSettings.IsSceneModeSupported)
            {
                return;
            }

            foreach (Camera camera in sharedSettings.Target.Cameras)
            {
                if (!camera.VirtualLine)
                {
                    ushort id = Convert.ToUInt16(camera.ID);
                    RcpPlusValue vcaHold = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.VCAHolidaySchedule));
                    // If the device has no analytics holiday value for this camera id, the update
                    // starts from an empty holiday set.
                    HDRecordHolidays vcaHolidays = new HDRecordHolidays();
                    byte[] vcaHoldBytes = vcaHold?.GetByteArray(id);
                    if (vcaHoldBytes != null)
                    {
                        vcaHolidays = new HDRecordHolidays(vcaHoldBytes);
                    }

                    if (!vcaDisabled)
                    {
                        // The stored holidays are passed to UpdateHolidays, which rebuilds them
                        // before they are serialized.
                        UpdateHolidays(
                            vcaHolidays,
                            dayTimeUnits,
                            camera,
                            VCAByDay,
                            GetProfile);

                        // The holiday schedule is serialized before the profile check because a
                        // single profile replaces it with an empty set.
                        byte[] setVcaHoliday = vcaHolidays.Get();
                        var profileIndex = vcaProfiles(camera).Distinct();
                        var currentProfiles = profileIndex.Count() == 1 ? profileIndex.First() : (byte)254;

                        byte curVcaProfile = 0;
                        // As with work days, a missing mode reads as 0, and a mix of several
                        // profiles is written as 254.
                        sharedSettings.ViprocModeByVideoLine.TryGetValue(camera, out curVcaProfile);

                        if (curVcaProfile != currentProfiles)
                        {
                            camera.Device.WriteDeviceValue(OpCode.ViProcMode, id, currentProfiles, new ValueOptions(ctrl));
                        }

                        if (profileIndex.Count() == 1)
                        {
                            setVcaHoliday = new HDRecordHolidays().Get();
                        }

                        // Unlike the work day path there is no before and after comparison here,
                        // so the analytics holidays are sent on every save.
                        sharedSettings.SetValueForwarder(
                            ctrl,
                            camera.Device,
                            OpCode.VCAArchiveHolidaySchedule,
                            id,
                            setVcaHoliday);
                    }

                    if (sharedSettings.IsRecordingSupported)
                    {
                        HDRecordHolidays orginalRecHoldDPlus = new HDRecordHolidays();
                        // A null entry for this camera id starts from an empty holiday set, so the
                        // saved list holds only the checked periods.
                        if (camera.Device.HDRecordHolidays[id] != null)
                        {
                            orginalRecHoldDPlus = (HDRecordHolidays)camera.Device.HDRecordHolidays[id];
                        }

                        UpdateHolidays(
                            orginalRecHoldDPlus,
                            dayTimeUnits,
                            camera,
                            RecByDay,
                            GetProfile);

                        // The recording holidays are always written to the alarm holidays schedule
                        // opcode for the camera id, whether or not anything changed.
                        sharedSettings.SetValueForwarder(
                            ctrl,
                            camera.Device,
                            OpCode.HDRecordAlarmHolidaysSchedule,
                            id,
                            orginalRecHoldDPlus.Get());
                    }
                }
            }
        }
    }
}
