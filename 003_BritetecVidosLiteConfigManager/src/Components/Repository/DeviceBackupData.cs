/*
 * Records one device's backup: identity fields copied from a live device, names of its RTC image
 * and settings files, and seal status. Public fields form the XML content, while the settings
 * objects and Directory live only in memory. After deserializing, Directory must therefore be set
 * before file checks or settings loading. TryGetValue turns the record into display text by column
 * key, and TryGetSettings hands out a settings snapshot from memory or disk and caches it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    [Serializable]
    public class DeviceBackupData : IReflectionAware
    {
        public string UrlID;

        public Resources.Devices.Device.IconIndexSet IconSet = Resources.Devices.Device.IconIndexSet.Device;
        public string Name;
        public string URL;
        public string Guid;
        public string SerialNumber;
        public string MAC;
        public string Type;
        public int   Icon;
        public string FW;
        public string HW;
        public string RTCImageFile;
        public string SettingsFile;
        public RtcImageType RTCImageType;
        [XmlIgnore]
        private SettingsBackup m_settingsBackup;
        [XmlIgnore]
        private SettingsSnap m_settingsSnap;
        public uint     SealStatus;
        public DateTime SealSetTimestamp;
        public uint     SealRandom;
        public DateTime SealSystemTimestamp;

        /// <summary>
        /// Folder the file names are relative to; left empty, a name like a.xml resolves to /a.xml.
        /// </summary>
        [XmlIgnore]
        internal string Directory = string.Empty;

        public bool     HasRCT => FileExists(RTCImageFile);
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the settings file exists, a
        /// snapshot is cached, or the in-memory backup has settings.
        /// </summary>
        public bool     HasSettings => FileExists(SettingsFile) || m_settingsSnap != null || m_settingsBackup != null && m_settingsBackup.Settings != null;
        public bool     HasSeal => SealStatus == 1;
        /// <summary>
        /// True only for a non-empty name whose file exists and holds at least one byte; Directory
        /// backup with file a.xml checks backup/a.xml.
        /// </summary>
        private bool    FileExists(string file) {
            if (string.IsNullOrEmpty(file)) { return false; }

            var filePath = Directory + "/" + file;
            return File.Exists(filePath) && new FileInfo(filePath).Length > 0;
        }

        /// <summary>
        /// Builds the record from a live device; dev, dev.URL and settings must be non-null, and
        /// seal fields stay zero until UpdateSealData.
        /// </summary>
        public DeviceBackupData(string directory, Resources.Devices.IDevice dev, string rtcFile, RtcImageType rtcImageType, SettingsBackup settings)
        {
            Name            = dev.Name;
            UrlID           = dev.URL.ID;
            Icon            = dev.IconID;
            IconSet         = dev.IconSet;
            URL             = dev.URL.URL;
            Guid            = dev.GUID;
            SerialNumber    = dev.SerialNumber;
            Type            = dev.TypeStringOEM;
            FW              = dev.SWVersion;
            HW              = dev.HWVersion;
            MAC             = dev.MacAddress;
            RTCImageFile    = rtcFile;
            SettingsFile    = settings.FileName;
            RTCImageType    = rtcImageType;
            m_settingsBackup= settings;
        }


        /// <summary>
        /// Strings start empty so absent XML elements read as empty; Icon uses IconSet, which its
        /// field initializer has already set.
        /// </summary>
        public DeviceBackupData() {
            UrlID        = string.Empty;
            Guid         = string.Empty;
            SerialNumber = string.Empty;
            Name         = string.Empty;
            URL          = string.Empty;
            Type         = string.Empty;
            FW           = string.Empty;
            HW           = string.Empty;
            MAC          = string.Empty;
            Icon         = Resources.Controls.IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, IconSet, FirmwareUpdateStatus.None);
            RTCImageFile = string.Empty;
            SettingsFile = string.Empty;
        }

        /// <summary>
        /// Maps a column key to display text, returning false with an empty value for unknown keys.
        /// RtcImage and Settings show the first DynCheckBoxMap.map entry for their flag; Seal shows
        /// the set timestamp when sealed.
        /// </summary>
        public bool TryGetValue(string key, out string value) {
            value = String.Empty;
            switch (key)
            {
                case "Name": value      = Name; break;
                case "URL" : value      = UrlID; break;
                case "FW": value        = FW; break;
                case "HW": value        = HW; break;
                case "Type": value      = Type; break;
                case "RtcImage": value  = DynCheckBoxMap.map[HasRCT][0]; break;
                case "Settings": value  = DynCheckBoxMap.map[HasSettings][0]; break;
                case "Seal": value      = HasSeal ? SealSetTimestamp.ToString() : DynCheckBoxMap.map[HasSeal][0]; break;
                default: return false;
            }
            return true;
        }

        public void UpdateSealData(ConfConfigSealingStatus data) {
            if (data == null) { return; }
            SealStatus = (uint)data.Status;
            SealSetTimestamp = GetSealTime(data.SealSetTimestamp);
            SealSystemTimestamp = GetSealTime(data.SystemTimestamp);
            SealRandom = data.SealRandom;
        }

        /// <summary>
        /// Adds the count to the fixed epoch in the code, so 3600 gives one hour after it; the
        /// result has unspecified DateTimeKind.
        /// </summary>
        public static DateTime GetSealTime(uint secondsSince2000) {
            return (new DateTime(2000, 1, 1)).AddSeconds(secondsSince2000);
        }

        /// <summary>
        /// Tries the cached snapshot, then the in-memory backup's settings (then cached), then the
        /// file under Directory, whose result is cached even when reading fails.
        /// </summary>
        public bool TryGetSettings(out SettingsSnap result) {
            result = null;
            if (!HasSettings) { return false; }
            if (m_settingsSnap != null) { result = m_settingsSnap; return true; }
            if (m_settingsBackup != null && m_settingsBackup.Settings != null) { 
                result = m_settingsSnap = m_settingsBackup.Settings;
                return true;
            }
            if (result != null) { return true; }
            var success = MetaData.TryReadFromXml(Directory + "/" + SettingsFile, out result);
            m_settingsSnap = result;
            return success;
        }
    }
}
