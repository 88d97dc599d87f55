/*
 * Models a configuration backup: a dated set of per-device DeviceBackupData entries keyed by MAC
 * address, with author and message, kept in the configuration repository folder. Each backup is
 * either a subdirectory named from its creation time holding an encrypted meta_data.info file, or
 * a single RTC image file whose name alone describes one device. BackupsByFile walks the
 * repository newest first and reads each entry through TryReadDir or TryReadFile, which record
 * results in a static cache keyed by full path so later walks reuse them. TryGetByDevice and
 * HasSettingsForDevice then find the entry belonging to a given device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec;
using System.Security.Principal;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;

using Britetec.VidosLite.ConfigManager.Components.UploadDialog;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
	public class BackupData : IReflectionAware
	{
		#region Fields

		[XmlIgnore]
		private string m_directoryName;

		[XmlIgnore]
		private string m_directoryPath;

		[XmlIgnore]
		private bool m_saved = false;

		[XmlIgnore]
		private static ConcurrentDictionary<string, BackupData> BackupsCache = new ConcurrentDictionary<string, BackupData>();
		#endregion
		#region Methods

		/// <summary>
		/// Tries the MAC and URL ID as dictionary keys first, then scans every entry, checking its
		/// MAC, its URL ID and, when the device has a non-empty GUID, its GUID; the first entry
		/// matching any of these wins, so scan order decides between entries matching different
		/// identifiers.
		/// </summary>
		public bool TryGetByDevice(IDevice device, out DeviceBackupData data)
		{
			data = null;
			if (Data.TryGetValue(device.MacAddress, out data) && data != null) return true;
			if (Data.TryGetValue(((IDeviceBase)device).URL.ID, out data) && data != null) return true;
			foreach (KeyValuePair<string, DeviceBackupData> pair in Data)
			{
				if (pair.Value.MAC == device.MacAddress)
				{
					data = pair.Value;
					return true;
				}
				else if (pair.Value.UrlID == ((IDeviceBase)device).URL.ID)
				{
					data = pair.Value;
					return true;
				}
				else if (!string.IsNullOrEmpty(((IDeviceIdentifiers)device).GUID) &&
					pair.Value.Guid == ((IDeviceIdentifiers)device).GUID)
				{
					data = pair.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A lazy iterator: the repository is listed only when enumeration starts, sorted by
		/// ExtensionMethods.Date so the newest backups come first, and entries that cannot be read
		/// as backups are skipped.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, BackupData>>
				   BackupsByFile
		{
			get
			{
				var backupDir = new DirectoryInfo(Config.ConfigurationRepositoryPath);
				var filesAndDirs = backupDir.GetFileSystemInfos();
				BackupData backup = null;

				foreach (var fileSystemInfo in filesAndDirs.OrderByDescending(x => x.Date()))
				{
					// A cached entry is yielded without checking whether the file or directory
					// changed since it was read.
					if (BackupsCache.TryGetValue(fileSystemInfo.FullName, out backup) && backup != null)
					{
						yield return new KeyValuePair<string, BackupData>(fileSystemInfo.FullName, backup);
					}
					else
					if (fileSystemInfo.Attributes.HasFlag(FileAttributes.Directory))
					{
						if (TryReadDir(fileSystemInfo.FullName, out backup) && backup != null)
						{
							yield return new KeyValuePair<string, BackupData>(fileSystemInfo.FullName, backup);
						}
					}
					else
					{
						if (TryReadFile(fileSystemInfo.FullName, out backup) && backup != null)
						{
							yield return new KeyValuePair<string, BackupData>(fileSystemInfo.FullName, backup);
						}
					}
				}
			}
		}
		#endregion
		#region Properties
		public bool Saved
		{
			get { return m_saved; }
		}

		/// <summary>
		/// Combines the parent path with the backup's own folder name and creates the folder if it
		/// is missing, so even reading this property can write to disk; returns null until a path
		/// is set.
		/// </summary>
		public string Directory
		{
			get
			{
				if (m_directoryPath == null) return null;

				string directory = m_directoryPath;
				if (m_directoryName != null) directory += "/" + m_directoryName;
				if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
				return directory;
			}
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Entries are keyed by MAC, so a second device with the same MAC replaces the first.
		/// </summary>
		public void Add(DeviceBackupData deviceInfo)
		{
			if (Data.ContainsKey(deviceInfo.MAC))
			{
				Data[deviceInfo.MAC] = deviceInfo;
				return;
			}
			Data.Add(deviceInfo.MAC, deviceInfo);
		}

		public BackupData(IEnumerable<DeviceBackupData> backup) : this()
		{
			foreach (var x in backup) Add(x);
		}

		/// <summary>
		/// The folder name comes from the creation time in DateTimeFormat, the same form
		/// ExtensionMethods.Date parses back to order backups.
		/// </summary>
		public BackupData(string path) : this()
		{
			m_directoryPath = path;
			m_directoryName = DateTime.ToString(DateTimeFormat);
		}

		public ConfigDict<string, DeviceBackupData> Data = new ConfigDict<string, DeviceBackupData>();
		#endregion

		/// <summary>
		/// Gives 19 characters of digits and underscores, which ExtensionMethods.Date relies on to
		/// recognise backup folders.
		/// </summary>
		public const string DateTimeFormat = "yyyy_MM_dd_HH_mm_ss";

		private string GetCurrentUser()
		{
			// WindowsIdentity.GetCurrent().Name doesn't necessarily equal the
			// actual user name since the application might be running under a
			// different identity, therefore we need the explicit user!
			string userName;
			try
			{
				userName = (WindowsIdentity.GetCurrent().User.Translate(typeof(NTAccount)) as NTAccount).Value;
			}
			catch (NotImplementedException)
			{
				return Environment.UserName; // Mono: no Windows account of the process
			}
			int pos = userName.IndexOf("\\");
			if (pos > -1)
			{
				userName = userName.Substring(pos + 1);
			}
			return userName;
		}

		private static string tr(string text)
		{
			return Translator.Translate("BackupData", text);
		}

		public BackupData()
		{
			DateTime = System.DateTime.Now;
			Author = GetCurrentUser();
			DeviceCount = 0;
			Message = string.Empty;
			RtcPassword = string.Empty;
			m_saved = false;
		}

		/// <summary>
		/// Translated once when the type is first used; marks backups read from plain RTC image
		/// files.
		/// </summary>
		public static string OldFormatComment = tr("RTC image only");

		public DateTime DateTime;
		public string Author;
		public int DeviceCount;
		public string Message;
		public string RtcPassword;

		private const string targetFile = "meta_data.info";

		/// <summary>
		/// Writes the metadata into Directory, creating the folder if needed; Saved then reports
		/// whether this last write succeeded.
		/// </summary>
		public bool Save()
		{

			string metaDataPath = Path.Combine(Directory, targetFile);

			m_saved = MetaData.WriteXmlAes(metaDataPath, this);
			return m_saved;
		}

		public bool HasSettingsForDevice(IDevice device)
		{
			DeviceBackupData value = null;
			// The short-circuit keeps value from being read when no entry is found.
			return TryGetByDevice(device, out value) && value.HasSettings;
		}

		public bool TryGetValue(string key, out string value)
		{
			value = string.Empty;
			switch (key)
			{
				case "Date":
					value = DateTime.ToString();
					break;
				case "Author":
					value = Author;
					break;
				case "DeviceCount":
					// Counts the entries in Data rather than using the DeviceCount field.
					value = Data.Count().ToString();
					break;
				case "Message":
					value = Message;
					break;
				case "Directory":
					// Reading Directory here may create the backup folder.
					value = Directory;
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds a one-device backup from the RTC image file name alone; a name that RtcImage
		/// cannot parse gives false. The containing folder becomes the backup folder and the file's
		/// creation time becomes its date. The device's MAC, GUID and serial number are the
		/// translated word Unknown, which is therefore also its key in Data.
		/// </summary>
		public static bool TryReadFile(string filePath, out BackupData result)
		{
			result = null;
			if (!File.Exists(filePath)) return false;

			String url = null;
			String hw = null;
			String fw = null;
			String type = null;
			RtcImageType rtctype = RtcImageType.Plain;

			var fileName = Path.GetFileName(filePath);
			var dataDir = Path.GetDirectoryName(filePath);

			if (!RtcImage.TryParseFileName(filePath, fileName, out url, out hw, out fw, out type, out rtctype)) return false;
			result = new BackupData();

			DirectoryInfo parentDir = new DirectoryInfo(dataDir);
			result.m_directoryName = parentDir.Name;
			result.m_directoryPath = parentDir.Parent.FullName;

			result.DateTime = File.GetCreationTime(filePath);
			result.Author = string.Empty;
			result.Message = OldFormatComment;
			result.DeviceCount = 1;

			DeviceBackupData backup = new DeviceBackupData();
			backup.FW = fw;
			backup.Guid = backup.MAC = backup.SerialNumber = tr("Unknown");
			backup.HW = hw;
			backup.Icon = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Camera, FirmwareUpdateStatus.None);
			backup.IconSet = Device.IconIndexSet.Camera;
			backup.Name = url;
			backup.RTCImageFile = fileName;
			backup.RTCImageType = rtctype;
			backup.Directory = Path.GetDirectoryName(filePath);
			backup.Type = type;
			backup.URL = url;
			backup.UrlID = url;
			result.Add(backup);
			BackupsCache.TryAdd(filePath, result);

			return true;
		}

		/// <summary>
		/// The location fields are not serialized, so they and each device's Directory are set from
		/// the folder after reading; the result is cached even when the read fails.
		/// </summary>
		public static bool TryReadDir(string dir, out BackupData result)
		{
			result = null;

			String metaDataPath = Path.Combine(dir, targetFile);
			if (!File.Exists(metaDataPath)) return false;

			bool ret = MetaData.TryReadFromXml(metaDataPath, out result);
			if (ret)
			{
				DirectoryInfo parentDir = new DirectoryInfo(dir);
				result.m_directoryName = parentDir.Name;
				result.m_directoryPath = parentDir.Parent.FullName;

				foreach (DeviceBackupData data in result.Data.Values) data.Directory = dir;
			}
			BackupsCache.TryAdd(dir, result);
			return ret;
		}

		/// <summary>
		/// Adds a directory existence check in front of TryReadDir.
		/// </summary>
		static bool TryGetBackupDataFromDir(string dirPath, out BackupData backup)
		{
			backup = null;
			if (!System.IO.Directory.Exists(dirPath))
				return false;
			if (!TryReadDir(dirPath, out backup))
				return false;
			return true;
		}


		/// <summary>
		/// Adds a file existence check in front of TryReadFile, which repeats it.
		/// </summary>
		static bool TryGetBackupDataFromFile(string file, out BackupData backup)
		{
			backup = null;
			if (!File.Exists(file))
				return false;
			if (!TryReadFile(file, out backup))
				return false;
			return true;
		}
	}

    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the directory name as date, if it does not fit to any known pattern, it returns the last write time as datetime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime Date(this FileSystemInfo value)
        {
            if (value.Attributes.HasFlag(FileAttributes.Directory))
            {
                var name = value.Name;
                if (name.Length >= BackupData.DateTimeFormat.Length)
                {
                    var toParse = name.Substring(0, BackupData.DateTimeFormat.Length);
                    if (value.Name.All(x => char.IsDigit(x) || x == '_') && DateTime.TryParseExact(toParse, BackupData.DateTimeFormat, null, DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out DateTime toReturn))
                        return toReturn;
                }
            }
            return value.LastWriteTimeUtc;
        }
    }


}
