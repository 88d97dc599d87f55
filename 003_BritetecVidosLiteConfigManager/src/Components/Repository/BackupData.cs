using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Components.Network;


namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Represents the backup of all registered devices.
    /// </summary>
    public class BackupData : IReflectionAware
	{
		#region File Structure
		//
		// The folders in a configuration repository normally have names which conform to the pattern "yyyy_MM_dd_HH_mm_ss"
		// where the format placeholders have the following semantics.
		//
		// yyyy - year in 4 digits
		// MM - month in 2 digits
		// dd - day within the month in 2 digits
		// HH - hour in 2 digits in 24h format
		// mm - minute in 2 digits
		// ss - second in 2 digits
		//
		// Every folder may contain the file meta_data.info, an XML file which contains a serialized BackupData object.
		//
		// If a folder name does not conform to the naming convention, the LastWriteTimeUtc of the folder is used as its date.
		//
		// A repository entry may also be a single RTC image file; its backup data is then derived from the file name.
		//
		#endregion

		#region Properties
		/// <summary>
		/// Date of the backup.
		/// </summary>
		public DateTime DateTime;

		/// <summary>
		/// Author (user) of the backup.
		/// </summary>
		public string Author;

		/// <summary>
		/// Number of backuped devices.
		/// </summary>
		public int DeviceCount;

		/// <summary>
		/// Comment.
		/// </summary>
		public string Message;


		public string RtcPassword;

		/// <summary>
		/// Backup of device config informations.
		/// </summary>
		public ConfigDict<string, DeviceBackupData> Data = new ConfigDict<string, DeviceBackupData>();

		#endregion

		#region Methods
		/// <summary>
		/// Find device by <b>MAC</b> first, then by <b>URL.ID</b> and at last by comparing MAC, URL.ID and GUID of all entries.
		/// </summary>
		/// <param name="device">Device that should be found.</param>
		/// <param name="data">Device configuration data.</param>
		/// <returns>True, if device configuration is found; otherwise false.</returns>
		public bool TryGetByDevice (Resources.Devices.IDevice device, out DeviceBackupData data)
		{
			data = null;

			// try by MAC
			if (Data.TryGetValue(device.MacAddress, out data))
			{
				if (data != null)
					return true;
			}

			// try by URL.ID
			if (Data.TryGetValue(device.URL.ID, out data))
			{
				if (data != null)
					return true;
			}

			// try by Equals
			foreach (KeyValuePair<string, DeviceBackupData> kv in Data)
			{
				// MAC
				if (kv.Value.MAC == device.MacAddress)
				{
					data = kv.Value;
					return true;
				}
				// URL.ID
				if (kv.Value.UrlID == device.URL.ID)
				{
					data = kv.Value;
					return true;
				}
				// GUID
				if ( !string.IsNullOrEmpty( device.GUID ) && ( kv.Value.Guid == device.GUID ) )
				{
					data = kv.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Enumerator for all existing backups in the repository (Backups dir).
		/// </summary>
		public static IEnumerable<KeyValuePair<string, BackupData>> BackupsByFile
		{
			get
			{
				var dir = new DirectoryInfo(Config.ConfigurationRepositoryPath);
				foreach (var item in dir.GetFileSystemInfos().OrderByDescending(x=>x.Date()))
				{
					BackupData backup;
					if (BackupsCache.TryGetValue(item.FullName, out backup) && backup != null)
					{
						yield return new KeyValuePair<string, BackupData>(item.FullName, backup);
					}
					else
					if (item.Attributes.HasFlag(FileAttributes.Directory))
					{
						if (TryReadDir(item.FullName, out backup) && backup != null)
						{
							yield return new KeyValuePair<string, BackupData>(item.FullName, backup);
						}
					}
					else
					if (TryReadFile(item.FullName, out backup) && backup != null)
					{
						yield return new KeyValuePair<string, BackupData>(item.FullName, backup);
					}					
				}
			}
		}

		/// <summary>
		/// Backup data have been successfully loaded or saved.
		/// </summary>
		public bool Saved
		{
			get { return m_saved; }
		}

		/// <summary>
		/// Full path to directory that contains this backup.
		/// </summary>
		public string Directory
		{
			get
			{
				if (m_directoryPath == null)
					return null;

				string dir = m_directoryPath;
				if (m_directoryName != null)
				{
					dir += "/" + m_directoryName;
				}
				if (!System.IO.Directory.Exists(dir))
				{
					System.IO.Directory.CreateDirectory(dir);
				}
				return dir;
			}
		}

		/// <summary>
		/// Adds the device data or replaces the existing data with the same MAC.
		/// </summary>
		/// <param name="deviceInfo">Device backup data.</param>
		public void Add (DeviceBackupData deviceInfo)
		{
			if (Data.ContainsKey(deviceInfo.MAC))
			{
				Data[deviceInfo.MAC] = deviceInfo;
				return;
			}
			Data.Add(deviceInfo.MAC, deviceInfo);
		}
		#endregion

		#region Ctor
		[XmlIgnore]
		private string m_directoryName = null;
		[XmlIgnore]
		private string m_directoryPath = null;
		[XmlIgnore]
		private bool m_saved = false;

		public BackupData ()
		{
			DateTime = DateTime.Now;
			Author = GetCurrentUser();
			DeviceCount = 0;
			Message = string.Empty;
			RtcPassword = string.Empty;
			m_saved = false;
		}

		private string GetCurrentUser()
		{
			System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
			System.Security.Principal.SecurityIdentifier sid = id.User;
			System.Security.Principal.NTAccount acc = sid.Translate(typeof(System.Security.Principal.NTAccount)) as System.Security.Principal.NTAccount;
			string strAcc = acc.Value;
			int index = strAcc.IndexOf("\\");
			if (index > -1)
			{
				strAcc = strAcc.Substring(index + 1);
			}
			return strAcc;
		}

		private static string tr(string text)
		{
			return Translator.Translate("BackupData", text);
		}

		/// <summary>
		/// Creates a new backup from the given device backup data.
		/// </summary>
        ///
		/// <param name="backup">Previously readed backup.</param>
		public BackupData (IEnumerable<DeviceBackupData> backup) : this ()
		{
			foreach (DeviceBackupData data in backup)
				Add(data);
		}

		/// <summary>
		/// Creates a new backup in a folder named by its date below the given path.
		/// </summary>
		///
		/// <param name="path">File system path to the parent folder of the backup.</param>
		public BackupData (string path) : this ()
		{
			m_directoryPath = path;
			m_directoryName = DateTime.ToString (DateTimeFormat);
		}
		#endregion

		#region SaveBackup Routines
		/// <summary>
		/// Saves the meta data of this backup.
		/// </summary>
		public bool Save ()
		{
			string targetFile = Directory + "\\" + MetaDataFile;
			m_saved = MetaData.WriteXmlAes (targetFile, this);
			return m_saved;
		}
		#endregion

		#region Data Routines
		/// <summary>
		/// Checks whether the backup contains settings for the device.
		/// </summary>
        ///
		/// <param name="device">Device that should be found in backup.</param>
		public bool HasSettingsForDevice (IDevice device)
		{
			DeviceBackupData data = null;

			return TryGetByDevice (device, out data) && data.HasSettings;
		}

		/// <summary>
		/// Get information about backup loaded.
		/// </summary>
		public bool TryGetValue (string key, out string value)
		{
			value = string.Empty;
			switch (key)
			{
				case "Date":
					value = DateTime.ToString ();
					break;
				case "Author":
					value = Author;
					break;
				case "DeviceCount":
					value = Data.Count().ToString ();
					break;
				case "Message":
					value = Message;
					break;
				case "Directory":
					value = Directory;
					break;
				default:
					return false;
			}
			return true;
		}
		#endregion

		#region Backups Population

		#region Constants
		/// <summary>
		/// Date and Time format for folder name.
		/// </summary>
		public const string DateTimeFormat = "yyyy_MM_dd_HH_mm_ss";

		/// <summary>
		/// File name of the backup meta data.
		/// </summary>
		private const string MetaDataFile = "meta_data.info";

		#endregion

		/// <summary>
		/// Caching of backupdata
		/// NOTE: the key string is always a full path to the file or folder.
		/// </summary>
		[XmlIgnore]
		static ConcurrentDictionary<string, BackupData> BackupsCache = new ConcurrentDictionary<string, BackupData>();


		public static string OldFormatComment = tr("RTC image only");
		public static bool TryReadFile(string filePath, out BackupData result)
		{
			result = null;
			if (!System.IO.File.Exists(filePath)) { return false; }
			string devName;
			string hwVersion;
			string fwVersion;
			string devType;
			RtcImageType imgType;

			string filename = Path.GetFileName(filePath);
			string dir = Path.GetDirectoryName(filePath);
			if (!UploadDialog.RtcImage.TryParseFileName(filePath, filename, out devName, out hwVersion, out fwVersion, out devType, out imgType)) { return false; }

			result = new BackupData();
			var fs = new DirectoryInfo(dir);
			result.m_directoryName = fs.Name;
			result.m_directoryPath = fs.Parent.FullName;
			result.DateTime = System.IO.File.GetCreationTime(filePath);
			result.Author = string.Empty;
			result.Message = OldFormatComment;
			result.DeviceCount = 1;
			DeviceBackupData bkpData = new DeviceBackupData();

			// fill with all informations that are required to show the backup
			bkpData.FW = fwVersion;
			bkpData.Guid = bkpData.MAC = bkpData.SerialNumber = tr("Unknown");
			bkpData.HW = hwVersion;
			bkpData.Icon = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Camera, FirmwareUpdateStatus.None);
			bkpData.IconSet = Device.IconIndexSet.Camera;
			bkpData.Name = devName;
			bkpData.RTCImageFile = filename;
			bkpData.RTCImageType = imgType;
			bkpData.Directory = Path.GetDirectoryName(filePath);
			bkpData.Type = devType;
			bkpData.URL = devName;
			bkpData.UrlID = devName;

			result.Add(bkpData);

			BackupsCache.TryAdd(filePath, result);
			return true;
		}

		/// <summary>
		/// Try to fill directory info.
		/// If there is meta-data then it will also read it.
		/// </summary>
		public static bool TryReadDir(string dir, out BackupData result)
		{
			result = null;

			string metaDataFile = dir + "\\" + MetaDataFile;
			if (!System.IO.File.Exists(metaDataFile)) { return false; }

			bool success = MetaData.TryReadFromXml(metaDataFile, out result);
			if (success)
			{
				var fs = new DirectoryInfo(dir);
				result.m_directoryName = fs.Name;
				result.m_directoryPath = fs.Parent.FullName;

				foreach (var item in result.Data.Values)
				{
					item.Directory = dir;
				}
			}
			BackupsCache.TryAdd(dir, result);
			return success;
		}

		/// <summary>
		/// Try to get device backup data.
		/// </summary>
		private static bool TryGetBackupDataFromDir(string dirPath, out BackupData backup)
		{
			backup = null;
			if (!System.IO.Directory.Exists(dirPath)) { return false; }
			if (!TryReadDir(dirPath, out backup)) { return false; }
			return true;
		}

		private static bool TryGetBackupDataFromFile(string file, out BackupData backup)
		{
			backup = null;
			if (!System.IO.File.Exists(file)) { return false; }
			if (!TryReadFile(file, out backup)) { return false; }
			return true;
		}
		#endregion
	}
}
