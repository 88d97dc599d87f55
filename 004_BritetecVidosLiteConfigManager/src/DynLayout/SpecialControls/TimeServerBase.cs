/*
 * Provides the time-settings panel that drives several slave controls (time zone, daylight saving
 * checkbox, time server address, sync mode, DHCP override and the daylight saving table button)
 * for every selected device at once. LoadValues sorts the devices by platform and firmware,
 * decides which slaves are shown or locked, and then starts either a summer-time read round or the
 * settings read round. AddValue routes each reply to a slave, counts replies, and chains the
 * summer-time round into LoadSettings. SaveValues writes only the changed, non-conflicting values
 * back to each device. The daylight saving table is edited in a dialog, staged in each device's
 * cached value, and written on save.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using OpCode = MivoTra.VideoSystems.RcppNet.Abstractions.OpCode;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class TimeServerBase : DynControlManager<object>
    {
        /// <summary>
        /// Uses a plain object as the control placeholder and adds HdRecordingActive to the panel's
        /// disable conditions.
        /// </summary>
        public TimeServerBase() : base()
        {
            m_control = new Object();

            DisableCondition |= DisableConditionEnum.HdRecordingActive;
        }


        /// <summary>
        /// Last registered control per key; DeregisterControl sets the entry to null rather than
        /// removing the key.
        /// </summary>
        internal Dictionary<string, IDynControl> m_clientControls = new Dictionary<string, IDynControl>();
        /// <summary>
        /// Shared across all instances and built lazily by GetClassInfo.
        /// </summary>
        static ClassInfo m_classInfo = null;
        public string TimeZoneValueMap { get { return m_timeZoneValueMap; } }
        /// <summary>
        /// True when every device is a VIPX above 592, an NBC at 256 or more, an Autodome in the
        /// 100–250 range, or a VRM proxy; selects the zone write path and which slaves are shown.
        /// </summary>
        private bool m_isVipXFamilyV250 = false;
        public bool IsVipXFamilyV250 { get { return m_isVipXFamilyV250; } }
        /// <summary>
        /// True when newer VIPX/NBC devices are combined with older VIPX or non-VideoJet devices;
        /// the time zone is then neither edited nor written.
        /// </summary>
        private bool m_mixedDevices = false;
        private ArrayList m_devices = new ArrayList();
        /// <summary>
        /// Set once the table dialog has staged a new table, so SaveValues sends the cached table
        /// to every device.
        /// </summary>
        private bool m_dayLightSaveTimeTableChanged = false;
        /// <summary>
        /// Comes from the "usesummertime" layout attribute; LoadValues forces it to false for
        /// VIPX-family and AccessPointEnterprise selections.
        /// </summary>
        private bool m_useSummertime = true;
        private string m_timeZoneValueMap = null;
        public string NtpSyncModeValueMap { get { return m_ntpSyncModeValueMap; } }
        private string m_ntpSyncModeValueMap = "";
        /// <summary>
        /// Number of devices at firmware 1568 or higher; the extra sync modes are offered only when
        /// this equals the device count.
        /// </summary>
        int m_fwVersionCountBe620 = 0;
        /// <summary>
        /// Number of devices at firmware 1584 or higher; the DHCP override is shown, read and
        /// written only when this equals the device count.
        /// </summary>
        int m_fwVersionCountBe630 = 0;


        #region IDynControlManager

        private void InitGui()
        {
            // The null check makes the value map and label setup run only once per instance, on
            // the first load.
            if (m_timeZoneValueMap == null)
            {
                // Keys are UTC offsets in seconds and must match what the device stores, e.g.
                // "-12600" is -3.5 × 3600 for UTC -03:30.
                m_timeZoneValueMap =
                        tr("-43200=(UTC -12:00) Dateline Std. Time|" +
                        "-39600=(UTC -11:00) Samoa Std. Time|" +
                        "-36000=(UTC -10:00) Hawaii Std. Time|" +
                        "-32400=(UTC -9:00)  Alaska Std. Time|" +
                        "-28800=(UTC -8:00)  Pacific Time|" +
                        "-25200=(UTC -7:00)  Mountain Time|" +
                        "-21600=(UTC -6:00)  Central Time|" +
                        "-18000=(UTC -5:00)  Eastern Time|" +
                        "-14400=(UTC -4:00)  Atlantic Time|" +
                        "-12600=(UTC -03:30) Newfoundland|" +
                        "-10800=(UTC -3:00)  Brasilia|" +
                        "-7200=(UTC -2:00)  Mid-Atlantic Std. Time|" +
                        "-3600=(UTC -1:00)  Azores Std. Time|" +
                        "0=(UTC +0:00)  Greenwich Mean Time|" +
                        "3600=(UTC +1:00)  Western and Central Europe|" +
                        "7200=(UTC +2:00)  Eastern Europe Std. Time|" +
                        "10800=(UTC +3:00)  Moscow|" +
                        "12600=(UTC +3:30)  Iran Std. Time|" +
                        "14400=(UTC +4:00)  Abu Dhabi, Muscat, Tbilisi|" +
                        "16200=(UTC +4:30)  Afghanistan Std. Time|" +
                        "18000=(UTC +5:00)  Islamabad, Karachi|" +
                        "19800=(UTC +5:30)  Bombay, Calcutta, Madras|" +
                        "20700=(UTC +5:45)  Kathmandu|" +
                        "21600=(UTC +6:00)  Almaty, Dhaka|" +
                        "23400=(UTC +6:30)  Yangon|" +
                        "25200=(UTC +7:00)  Bangkok Std. Time|" +
                        "28800=(UTC +8:00)  Beijing, Perth, Singapore, Taipei|" +
                        "32400=(UTC +9:00)  Tokyo, Osaka, Sapporo, Seoul|" +
                        "34200=(UTC +9:30)  Darwin, Adelaide|" +
                        "36000=(UTC +10:00)  Melbourne, Sydney|" +
                        "39600=(UTC +11:00) Magadan, New Caledonia|" +
                        "43200=(UTC +12:00)  Wellington, Auckland, Fiji|" +
                        "46800=(UTC +13:00)  Samoa|" +
                        "50400=(UTC +14:00)  Kiritimati Island");
                // The real sync mode map is built in LoadValues once the device firmware is known.
                m_ntpSyncModeValueMap = "";
                var timeZone = GetSlave("TimeZone") as DynComboBox;
                if (timeZone != null)
                    timeZone.SetValueMap(TimeZoneValueMap);

                var timeSettingsSummerTime = GetSlave("TimeSettings") as DynCheckBox;
                if (timeSettingsSummerTime != null)
                    timeSettingsSummerTime.DControl.Text = tr("Use daylight saving time");
                var overwriteByDHCP = GetSlave("OverwriteTimesrvipByDHCP") as DynCheckBox;
                if (overwriteByDHCP != null)
                {
                    var text = tr("Overwrite by DHCP");
                    // Splits the label at its first space onto two lines, so "Overwrite by DHCP"
                    // shows as "Overwrite" above "by DHCP"; a label with no space stays unchanged.
                    var index = text.IndexOf(' ');
                    if (index != -1)
                        text = text.Substring(0, index) + "\r\n" + text.Substring(index + 1);
                    overwriteByDHCP.DControl.Text = text;
                }
                // Sets the map through the attribute as well, whether or not the slave is a
                // DynComboBox.
                GetSlave("TimeZone").SetAttribute("valuemap", TimeZoneValueMap);
            }
        }

        private string tr(string text)
        {
            return Britetec.Translator.Translate("TimeServer", text);
        }


        /// <summary>
        /// Besides the base registration, remembers the control by key and hooks the table button's
        /// click to open the dialog.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            m_clientControls[key] = iDynControl;
            if (key == "DayLightSaveTimeTable")
            {
                var button = iDynControl as DynButton;
                if (button != null)
                    button.DControl.Click += DControl_Click;
            }
        }

        /// <summary>
        /// Must mirror RegisterControl so the click handler is removed from the button.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            m_clientControls[key] = null;
            if (key == "DayLightSaveTimeTable")
            {
                var button = iDynControl as DynButton;
                if (button != null)
                    button.DControl.Click -= DControl_Click;
            }
        }

        private void DControl_Click(object sender, EventArgs e)
        {
            ShowDaylightSaveTimeTableDialog(true);
        }


        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>Kommt in Layout mehrfach vor?</summary>
        public override bool MultipleValue
        {
            // True when any of the four main slaves holds differing values across the selected
            // devices; the setter ignores assignments.
            get
            {
                return GetSlave("TimeZone").MultipleValue ||
                    GetSlave("TimeSettings").MultipleValue ||
                    GetSlave("IpAddress").MultipleValue ||
                    GetSlave("NtpSyncMode").MultipleValue;
            }
            set
            {
                // do nothing
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new TimeServerBase();
        }

        /// <summary>
        /// The same factory is used for both desktop and web control creation.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("timeserver");
                m_classInfo.createControl = m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            if (key == "usesummertime")
                m_useSummertime = DynLayoutTools.ToBool(val);
        }

        private U GetSlave<U>(string key) where U : class, IDynControl
        {
            return GetSlave(key) as U;
        }

        /// <summary>
        /// Adjusts the displayed time zone after loading: when summer time is checked and all
        /// devices agree, 3600 seconds are subtracted, so a device value of 7200 shows as 3600 (UTC
        /// +1). SaveValues adds the hour back.
        /// </summary>
        private void InitGUI()
        {
            if (m_useSummertime && !m_mixedDevices)
            {
                IDynCheckBox dcbUseSummertime = GetSlave<IDynCheckBox>("TimeSettings");
                if (!GetSlave("TimeSettings").MultipleValue && dcbUseSummertime != null && dcbUseSummertime.Checked)
                {
                    if (!GetSlave("TimeZone").MultipleValue)
                    {
                        int val = 0;
                        try
                        {
                            // A value that cannot be parsed is treated as 0, so the display
                            // becomes -3600.
                            val = Convert.ToInt32(GetSlave("TimeZone").ValueString);
                        }
                        catch { }

                        GetSlave("TimeZone").ValueString = (val - 3600).ToString();
                    }
                }
            }
        }

        public override void LoadValues()
        {
            // InitGui must run before Reset and the visibility logic because it fills the time
            // zone value map the combo box needs.
            InitGui();
            Reset();

             //set StatusMessage
            foreach (IDynControl dynCtrl in m_registeredControlsByKey.Values)
            {
                dynCtrl.SetStatus(StatusMessages);
            }


            // The per-device counters and flags below are rebuilt on every load from the current
            // target list.
            ArrayList arr = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            if (arr == null)
                return;
            m_isVipXFamilyV250 = false;
            m_mixedDevices = false;
            m_devices.Clear();
            int vrmProxyCount = 0;
            int noVideojetCount = 0;
            foreach (IDevice dev in arr)
            {
                m_devices.Add(dev);
                if (dev.TypeInfo.Platform == DTPlatform.VRM_Proxy)
                    vrmProxyCount++;
                if (dev.TypeInfo.Platform != DTPlatform.VideoJet)
                    noVideojetCount++;
            }

            //BVIP, FW > 592
            int vipXFw592 = RcppUtil.DeviceFamilyCount(m_devices, VersionTools.DeviceFamilyType.VIPX, ">", 592);
            //NBC, FW >= 256
            vipXFw592 += RcppUtil.DeviceFamilyCount(m_devices, VersionTools.DeviceFamilyType.NBC, ">=", 256);
            //Autodome, FW between 00000100 and 00000250
            int autodomeFw256To337 =
                RcppUtil.DeviceAutodomeBetweenVersionCount(m_devices, "00000100", "00000250");

            //BVIP, FW < 592
            int vipXFwLess593 = RcppUtil.DeviceFamilyCount(m_devices, VersionTools.DeviceFamilyType.VIPX, "<", 592);

            m_fwVersionCountBe620 = 0;
            m_fwVersionCountBe630 = 0;
            foreach (IDevice device in m_devices)
            {
                //BVIP, FW >= 1568
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1568))
                    m_fwVersionCountBe620++;
                //BVIP, FW >= 1584
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1584))
                    m_fwVersionCountBe630++;
            }

            //Show OverwriteByDHCP control only if all devices support FW >= RCP+ 630 (BT version 6.30 )
            GetSlave("OverwriteTimesrvipByDHCP").Visible = m_fwVersionCountBe630 == m_devices.Count;

            m_ntpSyncModeValueMap = tr("0=Time server|1=SNTP server");
            //BVIP, FW >= 1568
            if (m_fwVersionCountBe620 == m_devices.Count)
                m_ntpSyncModeValueMap += "|" + tr("2=Off|3=TLS date");

            GetSlave("NtpSyncMode").SetAttribute("valuemap", m_ntpSyncModeValueMap);

            // A selection that mixes VideoJet and non-VideoJet devices locks the panel, and
            // value-received is signalled so the load completes without any reads.
            if (noVideojetCount > 0 && noVideojetCount != m_devices.Count)
            {
                LockControl(tr("Not all of the selected devices can be configured at the same time."));
                SendEventValueReceived();
                return;
            }

            // Example: two VIPX devices above 592 and one VRM proxy out of three gives 2 + 0 + 1 =
            // 3, so the VIPX-family path applies; one VIPX above 592 with one below it sets mixed
            // instead.
            if (vipXFw592 + autodomeFw256To337 + vrmProxyCount == m_devices.Count)
                m_isVipXFamilyV250 = true;
            else if (vipXFw592 > 0 && (vipXFwLess593 > 0 || noVideojetCount > 0))
                m_mixedDevices = true;

            // One AccessPointEnterprise device disables the summer-time handling for the whole
            // selection.
            foreach (IDevice dev in m_devices)
            {
                if (dev.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.AccessPointEnterprise)
                {
                    m_useSummertime = false;
                    break;
                }
            }
  
            if (m_isVipXFamilyV250)
            {
                m_useSummertime = false;
                GetSlave("TimeZone").AlwaysDisabled = false;
                GetSlave("TimeSettings").Visible = false;
                GetSlave("DayLightSaveTimeTable").Visible = true;
                GetSlave("NtpSyncMode").Visible = true;
            }
            else if (m_mixedDevices)
            {
                GetSlave("TimeZone").AlwaysDisabled = true;
                GetSlave("TimeSettings").Visible = false;
                GetSlave("DayLightSaveTimeTable").Visible = false;
                GetSlave("NtpSyncMode").Visible = false;
            }
            else
            {
                GetSlave("TimeZone").AlwaysDisabled = false;
                GetSlave("TimeSettings").Visible = true;
                GetSlave("DayLightSaveTimeTable").Visible = false;
                GetSlave("NtpSyncMode").Visible = false;
            }


            // VRM proxies override the earlier visibility: the table stays only if every device
            // belongs to the VIPX-family group, and sync mode and the server address are always
            // hidden.
            if (vrmProxyCount > 0)
            {
                if (vrmProxyCount + vipXFw592 + autodomeFw256To337 == m_devices.Count)
                {
                    GetSlave("DayLightSaveTimeTable").Visible = true;
                }
                else
                {
                    GetSlave("DayLightSaveTimeTable").Visible = false;
                    GetSlave("TimeSettings").Visible = false;
                }
                GetSlave("NtpSyncMode").Visible = false;
                GetSlave("IpAddress").Visible = false;
            }


            // With summer time the load runs in two rounds; AddValue starts LoadSettings once
            // every summer-time reply has been counted.
            if (m_useSummertime)
            {
                GetSlave("TimeSettings").AlwaysDisabled = m_isVipXFamilyV250 || m_mixedDevices;
                LoadSummertime();
            }
            else
            {
                GetSlave("TimeSettings").AlwaysDisabled = true;
                LoadSettings();
            }
        }


        /// <summary>
        /// Each read increments m_requestCount before it is sent, so AddValue can tell when all
        /// replies have arrived.
        /// </summary>
        private void LoadSummertime()
        {
            BeginLoad();
            foreach (IDevice dev in m_devices)
            {
                m_requestCount++;
                dev.ReadDeviceValue((OpCode)0x094D0030, 0, GetValueOptions());
            }
            EndLoad();
        }

        /// <summary>
        /// Reads a different set of values per device type: the plain zone id only outside the VIPX
        /// family, the server address always, the family's zone, sync mode and table only for the
        /// VIPX family, and the DHCP flag only when all devices are at 1584 or higher.
        /// </summary>
        private void LoadSettings()
        {
            BeginLoad();
            foreach (IDevice dev in m_devices)
            {
                if (!m_isVipXFamilyV250 && !m_mixedDevices)
                {
                    m_requestCount++;
                    dev.ReadDeviceValue((OpCode)0x024E0430, 0, GetValueOptions());
                }

                m_requestCount++;
                dev.ReadDeviceValue(RcppOpCodes.CONF_NTP_SERVER_IP_STR_r, 0, GetValueOptions());
                if (m_isVipXFamilyV250 && !m_mixedDevices)
                {
                    m_requestCount++;
                    dev.ReadDeviceValue(RcppOpCodes.CONF_UTC_ZONEOFFSET_r, 0, GetValueOptions());
                    m_requestCount++;
                    dev.ReadDeviceValue(RcppOpCodes.CONF_NTP_SYNC_MODE_r, 0, GetValueOptions());
                    m_requestCount++;
                    dev.ReadDeviceValue(RcppOpCodes.CONF_DAY_LIGHT_SAVE_TIME_TABLE_r, 0, GetValueOptions());
                }
                //BVIP, FW >= 1584
                if (m_fwVersionCountBe630 == m_devices.Count)
                {
                    m_requestCount++;
                    dev.ReadDeviceValue((OpCode)0x0C0E0130, 0, GetValueOptions());
                }
            }
            EndLoad();
        }


        public override void SaveValues()
        {
            int timeValue = 0;
            // Nothing changed, so saving is reported as done without sending any writes.
            if (!IsValueChanged)
            {
                SendEventValueSaved();
                return;
            }

            BeginSave();

            // The offset is computed once for all devices and is skipped when devices disagree or
            // are mixed, leaving timeValue at 0 and unused.
            if (!GetSlave("TimeZone").MultipleValue && !m_mixedDevices)
            {
                try
                {
                    timeValue = Convert.ToInt32(GetSlave("TimeZone").ValueString);
                }
                catch { }
                IDynCheckBox dcbTimeSetting = GetSlave<IDynCheckBox>("TimeSettings");
                // Adds back the hour that InitGUI subtracted for display, so the device receives
                // the same value it reported.
                if (m_useSummertime && !GetSlave("TimeSettings").MultipleValue && dcbTimeSetting != null && dcbTimeSetting.Checked)
                {
                    timeValue += 3600;
                }
            }

            foreach (IDevice dev in m_devices)
            {
                if (!GetSlave("TimeZone").MultipleValue && !m_mixedDevices)
                {
                    // The VIPX family stores the zone under a different id than the other devices.
                    if (m_isVipXFamilyV250)
                    {
                        m_requestCount++;
                        dev.WriteDeviceValue(RcppOpCodes.CONF_UTC_ZONEOFFSET_w, 0, timeValue, GetValueOptions());
                    }
                    else
                    {
                        m_requestCount++;
                        dev.WriteDeviceValue((OpCode)0x024E0431, 0, timeValue, GetValueOptions());
                    }
                }

                if (m_useSummertime && !GetSlave("TimeSettings").MultipleValue &&
                    GetSlave("TimeSettings").IsValueChanged)
                {
                    m_requestCount++;
                    bool dlsTime = GuardedConvert.ToBoolean(GetSlave("TimeSettings").ValueString);
                    dev.WriteDeviceValue((OpCode)0x094D0031, 0, dlsTime, GetValueOptions());
                }

                if (!GetSlave("IpAddress").MultipleValue &&
                    GetSlave("IpAddress").IsValueChanged)
                {
                    m_requestCount++;
                    dev.WriteDeviceValue(RcppOpCodes.CONF_NTP_SERVER_IP_STR_w, 0, GetSlave("IpAddress").ValueString, GetValueOptions());
                }

                if (!GetSlave("NtpSyncMode").MultipleValue &&
                    GetSlave("NtpSyncMode").IsValueChanged)
                {
                    m_requestCount++;
                    dev.WriteDeviceValue(RcppOpCodes.CONF_NTP_SYNC_MODE_w, 0, Convert.ToUInt32(GetSlave("NtpSyncMode").ValueString), GetValueOptions());
                }

                // Sends the table staged by WriteDayLightSaveTimeTable from each device's cached
                // value; a device without a cached value is skipped, although the request count
                // was already raised.
                if (m_dayLightSaveTimeTableChanged)
                {
                    m_requestCount++;
                    RcpPlusValue rv = dev.GetDeviceValue(RcppOpCodes.CONF_DAY_LIGHT_SAVE_TIME_TABLE_w);
                    if (rv != null)
                    {
                        Object obj = null;
                        if (rv.TryGetValue(0, out obj))
                            dev.WriteDeviceValue(RcppOpCodes.CONF_DAY_LIGHT_SAVE_TIME_TABLE_w, 0, obj, GetValueOptions());
                    }
                }
                //BVIP, FW >= 1584
                if (m_fwVersionCountBe630 == m_devices.Count && !GetSlave("OverwriteTimesrvipByDHCP").MultipleValue&&
                    GetSlave("OverwriteTimesrvipByDHCP").IsValueChanged)
                {
                    m_requestCount++;
                    // The device expects the flag as 1 or 0, not as a boolean.
                    dev.WriteDeviceValue((OpCode)0x0C0E0131, 0, GuardedConvert.ToBoolean(GetSlave("OverwriteTimesrvipByDHCP").ValueString) ? 1 : 0, GetValueOptions());
                }
            }


            EndSave();
        }

        /// <summary>
        /// Also clears the staged-table flag, so a reload discards table edits that were not saved.
        /// </summary>
        public override void Reset()
        {
            m_mixedDevices = false;
            m_dayLightSaveTimeTableChanged = false;
            GetSlave("TimeZone").Reset();
            GetSlave("TimeSettings").Reset();
            GetSlave("IpAddress").Reset();
            GetSlave("OverwriteTimesrvipByDHCP").Reset();
            GetSlave("NtpSyncMode").Reset();
            base.Reset();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // A summer-time reply goes to the checkbox, re-enables it and counts; once the count
            // reaches RequestCount it is cleared and the second read round starts, and this reply
            // never reaches CheckReceiveStatus.
            if (id.CompareTo("rcpp:094D0030n0") == 0) // Summer Time
            {
                GetSlave("TimeSettings").AddValue(id, val, vo);
                GetSlave("TimeSettings").AlwaysDisabled = false;
                ++ReceivedCount;
                if (ReceivedCount == RequestCount)
                {
                    ReceivedCount = 0;
                    LoadSettings();
                }

                return;
            }

            if (id.CompareTo("rcpp:024E0430n0") == 0) 
            {
                // The zone of devices outside the VIP X family; SaveValues writes it back from the
                // TimeZone slave.
                GetSlave("TimeZone").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:031F0430n0") == 0)   // Time Zone
            {
                GetSlave("TimeZone").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:024F1030n0") == 0)   // Time server address
            {
                GetSlave("IpAddress").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:031E0830n0") == 0)   // System/NTP server
            {
                GetSlave("NtpSyncMode").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:09870C30n0") == 0)   // Summer time (daylight savings time) table
            {
                // do nothing
            }
            else if (id.CompareTo("rcpp:0C0E0130n0") == 0)   // Overwrite time server address
            {
                GetSlave("OverwriteTimesrvipByDHCP").AddValue(id, val, vo);
            }            

            // Every reply except a summer-time reply is counted, including the table reply, which
            // is otherwise ignored.
            ReceivedCount++;
            CheckReceiveStatus();
        }


        public override void  RWError(string id, ValueOptions vo)
        {
            // A failed write of the time server address shows a specific message and only rechecks
            // the save status; other errors go to the base handling.
            if (!vo.IsReadOperation && id == "rcpp:024F1031n0")
            {
                SetStatus(ControlStatus.Error, DisableConditionManager.s_ioError, tr("The entered time server address is not valid"));
                CheckSaveStatus();
                return;
            }
            base.RWError(id, vo);
        }

        protected override void OnValuesLoaded()
        {
            // Runs after all replies so the displayed zone can be shifted by the summer-time hour,
            // then enables the checkbox.
            InitGUI();
            GetSlave("TimeSettings").AlwaysDisabled = false;
        }
        #endregion IDynControlManager

        #region IDynControl Members

        public void ShowDaylightSaveTimeTableDialog(bool interactive)
        {
            // The table has 20 entries, each a time and an offset.
            Int32ValueContainer[] ds_time = new Int32ValueContainer[20];
            Int32ValueContainer[] ds_offset = new Int32ValueContainer[20];
            for (int i = 0; i < 20; i++)
            {
                ds_time[i] = new Int32ValueContainer();
                ds_offset[i] = new Int32ValueContainer();
            }
            // Every device's cached table is read into the same containers before the dialog is
            // shown.
            foreach (IDevice dev in m_devices)
                ReadDayLightSaveTimeTable(dev, ref ds_time, ref ds_offset);
            DaylightSaveTimeTableDialog dlg = new DaylightSaveTimeTableDialog();
            dlg.SetTime(ds_time, ds_offset);

            if (interactive)
            {
                // Cancelling leaves the device tables and the changed flag untouched.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    dlg.Dispose();
                    return;
                }
            }
            else
            {
                // In non-interactive mode the dialog generates the table itself instead of showing
                // it to the user.
                dlg.GenerateTable();
            }
            ds_time = dlg.GetTime();
            ds_offset = dlg.GetOffset();
            // Only the cached device values are updated here; the devices are written in
            // SaveValues.
            foreach (IDevice dev in m_devices)
                WriteDayLightSaveTimeTable(dev, ref ds_time, ref ds_offset);
            dlg.Dispose();
            m_dayLightSaveTimeTableChanged = true;
            SetValueChanged();
        }


        private void ReadDayLightSaveTimeTable(IDevice device, ref Int32ValueContainer[] ivcTime, ref Int32ValueContainer[] ivcOffset)
        {
            // The cached table must hold at least 160 bytes (20 entries × 8); shorter or missing
            // data leaves the containers unchanged.
            RcpPlusValue rv = device.GetDeviceValue((ushort)0x0987);
            if (rv == null)
                return;
            byte[] table = rv.GetByteArray(0);
            if (table == null || table.Length < 160)
                return;
            int index = 0;
            // Entries are interleaved: entry 3 has its time at bytes 24–27 and its offset at
            // 28–31.
            for (int i = 0; i < 20; i++)
            {
                ivcTime[i].Value = ConvertArray.ToInt32(table, index);
                index += 4;
                ivcOffset[i].Value = ConvertArray.ToInt32(table, index);
                index += 4;
            }
        }

        private void WriteDayLightSaveTimeTable(IDevice device, ref Int32ValueContainer[] ivcTime, ref Int32ValueContainer[] ivcOffset)
        {
            byte[] buffer = new byte[4];
            RcpPlusValue rv = device.GetDeviceValue((ushort)0x0987);
            if (rv == null)
                return;
            byte[] table = rv.GetByteArray(0);
            if (table == null || table.Length < 160)
                return;
            int index = 0;
            for (int i = 0; i < 20; i++)
            {
                // Entries whose values differ across devices are not overwritten, so each device
                // keeps its own value there.
                if (!ivcTime[i].MultipleValue)
                {
                    // A time whose Tag is true is written as zero.
                    if ((bool)ivcTime[i].Tag)
                        buffer = ConvertArray.ToInt32Arr(0);
                    else
                        buffer = ConvertArray.ToInt32Arr(ivcTime[i].Value);
                    ConvertArray.Copy(ref table, index, 4, buffer);
                }
                index += 4;
                if (!ivcOffset[i].MultipleValue)
                {
                    buffer = ConvertArray.ToInt32Arr(ivcOffset[i].Value);
                    ConvertArray.Copy(ref table, index, 4, buffer);
                }
                index += 4;
            }
            // Stores the edited table back into the cached value; nothing is sent to the device at
            // this point.
            rv.SetValue(0, table);
        }

        public void SynchronizeToPc()
        {
            int value = 0;

            TimeZoneInformation timeZoneInfo = TimeZoneInformation.CurrentTimeZone;
            if (timeZoneInfo != null)
            {
                // Bias is multiplied by 60 to get the seconds that the time zone value map uses.
                value = timeZoneInfo.Bias * 60;
            }
            else
            {
                // Fallback without daylight saving, e.g. UTC+1 gives 3600, which matches the
                // "3600" key in the map.
                value = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds;
            }

            GetSlave("TimeZone").ValueString = value.ToString();

            // Generates and stages a daylight saving table without showing the dialog.
            ShowDaylightSaveTimeTableDialog(false);

            SetValueChanged();
        }

        protected override void OnValueChanged(IDynControl idc)
        {
            // Changes from the table button are tracked by m_dayLightSaveTimeTableChanged and are
            // not passed to the base handling.
            if (idc.Info.ControlID == "DayLightSaveTimeTable")
                return;

            base.OnValueChanged(idc);
            SetValueChanged();
        }

        #endregion
    }
}
