/*
 * Backs a system configuration with a local XML file. Connect opens a SystemDataFileClient on the
 * path held in ID, wires its change events, and asks for the administrator password when the
 * stored one does not match. Reads, writes and removals are forwarded to that client, and they
 * fall back to defaults or false while no file is open. Consistency checks run through SCCheck
 * after each reload; a full check suspends change events until its callback raises
 * scCheckRestoreDone, and DBOpenReload also waits on that event before checking child servers.
 * Backups rotate the file into two copies beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SystemConfigFile : SystemConfig
	{
		#region Fields

		/// <summary>
		/// Guards Connect against re-entry while an attempt is in progress; every exit path of
		/// Connect after it is set clears it again.
		/// </summary>
		bool m_connectRunning;
		private SystemDataXML m_file;
		/// <summary>
		/// Null whenever no file is open or m_file holds some other SystemDataXML type, and the
		/// members below treat both cases as having no client.
		/// </summary>
		private SystemDataFileClient SystemDataFileClient => m_file as SystemDataFileClient;

		protected SCCheck m_scCheck;
		/// <summary>
		/// Static counter shared by all instances and incremented by every full-range check in
		/// CheckDatabase.
		/// </summary>
		private static int s_checkID;

		public delegate void SCCheckRestoreDoneEvent(string srvID);

		/// <summary>
		/// Raised with this configuration's ID when a full-range check finishes; DBOpenReload
		/// subscribes a one-shot handler to it.
		/// </summary>
		public event SCCheckRestoreDoneEvent scCheckRestoreDone;

		#endregion

		#region Properties

		/// <summary>The store's devices that the last full consistency check did not find on the network.</summary>
		public IEnumerable<SCDevice> NotFound => m_scCheck.NotFound;

		/// <summary>
		/// Returns a detached copy of the document, taken between UrlsToPlainText and
		/// OverwriteUrls. The finally block runs OverwriteUrls even when UrlsToPlainText returns
		/// false (the getter then throws InvalidOperationException) or when LoadXml fails. Returns
		/// null when no file client is open.
		/// </summary>
		internal XmlDocument UnencryptedContent
		{
			get
			{
				if (SystemDataFileClient == null)
					return null;

				try
				{
					if (!UrlsToPlainText())
						throw new InvalidOperationException();

					XmlDocument doc = new XmlDocument();
					doc.LoadXml(SystemDataFileClient.XmlDocument.OuterXml);
					return doc;
				}
				finally
				{
					OverwriteUrls();
				}
			}
		}

		public override bool IsDBOpen
		{
			get
			{
				return m_dbIsOpen && m_file != null;
			}
		}

		public override SCDBEncryption Encryption
		{
			get
			{
				if (SystemDataFileClient != null)
				{
					if (!SystemDataFileClient.IsEncrypted)
						return SCDBEncryption.None;
					return SCDBEncryption.AES;
				}
				return base.Encryption;
			}
		}

		public override bool IsPasswordProtected
		{
			get
			{
				// Password protection counts only for AES-encrypted files, so an unencrypted file
				// never reports it.
				return Encryption == SCDBEncryption.AES && SystemDataFileClient != null && SystemDataFileClient.IsPasswordProtected;
			}
		}

		public override bool ReadOnly
		{
			get
			{
				return ConnectionStatus != SCDBConnectionStatus.Connected || !IsDBOpen || m_shutdown || Encryption == SCDBEncryption.Default;
			}
		}

		public override bool SupportDeviceGroups
		{
			get
			{
				return true;
			}
		}

		private static string tr(string text)
		{
			return Britetec.Translator.Translate("SystemConfigFile", text);
		}

		#endregion

		#region Construction

		/// <summary>
		/// The url becomes ID, which later serves as the file path for Connect, MakeBackup and the
		/// backup names; no file is opened here.
		/// </summary>
		public SystemConfigFile(string url, bool isRootConfig)
			: base(null)
		{
			m_type = SCDBType.File;
			m_scCheck = new SCCheck(this);

			ID = url;
			m_isRootConfig = isRootConfig;
		}

		public override void Dispose()
		{
			if (m_disposed) return;

			m_scCheck.Dispose();

			base.Dispose();

			m_file = null;
		}

		#endregion

		#region Methods

		protected override void DBOpenReload(bool fetchConfig = true, bool isOpen = true)
		{
			// Check results are reset before the reload, so the reload starts from an empty check
			// state.
			m_scCheck.Reset();

			base.DBOpenReload(fetchConfig, isOpen);

			// If a check is still running, the child-server check waits for scCheckRestoreDone;
			// otherwise it runs at once.
			if (m_scCheck.CheckRunning.Any(active => active))
			{
				SCCheckRestoreDoneEvent onCheck = null;

				// onCheck is declared before it is assigned so the lambda can refer to itself; it
				// unsubscribes first, so it fires only once.
				onCheck = (dbid) =>
				{
					scCheckRestoreDone -= onCheck;
					CheckOpenChildServer();
				};

				scCheckRestoreDone += onCheck;
			}
			else CheckOpenChildServer();
		}


		public override void CheckDatabase(IEnumerable<IDevice> devices = null)
		{
			// Nothing happens while the database is closed, when IP-address updates are disabled
			// in settings, while change events are suspended, or while any check is running.
			if (!IsDBOpen)
			{
				return;
			}

			if (!Settings.Settings.DBUpdateIpAddress)
				return;

			if (m_dbChanged.Suspend)
				return;

			if (m_scCheck.CheckRunning.Any(active => active))
				return;

			var range = SCCheck.CheckRange.All;

			// Once CheckExecuted[0] is set, a call without devices checks only the Base range; a
			// call with a device list, or the first call, checks All. Example: the first call with
			// null runs All, and the next call with null runs Base.
			if (m_scCheck.CheckExecuted[0] && devices == null)
				range = SCCheck.CheckRange.Base;

			var callback = range == SCCheck.CheckRange.All;

			Action onDone = null;

			// Only full-range checks suspend DbChanged events. onDone sets the SCCheck flag, lifts
			// the suspension and raises scCheckRestoreDone, so Base checks never raise that event.
			if (callback)
			{
				var id = s_checkID++;
				SuspendDbChangedEvent(true);

				onDone = () =>
				{
					m_dbChanged.SCCheck = true;
					SuspendDbChangedEvent(false);

					scCheckRestoreDone?.Invoke(ID);
				};
			}

			m_scCheck.Check(range, devices, onDone);
		}

		public void ConnectEvents()
		{
			if (m_file == null) return;
			m_file.DatabaseChanged += OnDBChanged;
			m_file.ExternalDatabaseChanged += OnSystemChangedByExternal;
		}

		public override void Connect()
		{
			if (ConnectionStatus == SCDBConnectionStatus.Connected)
			{
				HandleAlreadyConnected();
				return;
			}

			if (m_connectRunning)
				return;

			m_connectRunning = true;
			m_connectionStatus = SCDBConnectionStatus.ConnectPending;
			try
			{
				// The client is created, its events wired and OnDBOpened called only when no
				// client exists yet; otherwise the status just becomes Connected.
				if (m_file == null)
				{
					m_file = new SystemDataFileClient(ID, m_safetyLock, false, OnDbSave);
					ConnectEvents();
					OnDBOpened();
				}
				m_connectionStatus = SCDBConnectionStatus.Connected;
			}
			catch (IOException ex)
			{
				// An IOException is reported as OpenError and any other exception as UnknownError;
				// the status is left to OnDBClosed.
				OnDBClosed(Config.DbStatus.OpenError, ex.Message);
				m_connectRunning = false;
				return;
			}
			catch (Exception ex)
			{
				OnDBClosed(Config.DbStatus.UnknownError, ex.Message);
				m_connectRunning = false;
				return;
			}

			// The password check runs after the status is already Connected. On refusal the client
			// is disconnected and dropped, and NoPrivilege is reported.
			if (!CheckPermission())
			{
				m_file.Disconnect();
				DisconnectEvents();
				m_file = null;
				m_connectionStatus = SCDBConnectionStatus.Disconnected;
				OnDBClosed(Config.DbStatus.NoPrivilege, "Invalid password");
				m_connectRunning = false;
				return;
			}

			m_connectRunning = false;
		}


		/// <summary>
		/// Access is granted without prompting when there is no administrator user, when that
		/// user's password is empty, or when the static client password already matches it.
		/// Otherwise a password dialog is shown and the entered text must match. Cancelling the
		/// dialog or entering a wrong password denies access.
		/// </summary>
		private bool CheckPermission()
		{
			SCFetchUser scfu = new SCFetchUser();
			scfu.Fetch(this);
			SCUser user = scfu.GetUser("administrator");
			if (user == null) return true;
			if (user.SecurePassword.Length == 0) return true;	// empty password
			if (SecureStringTools.IsEqual(Britetec.SystemData.SystemDataFileClient.Password, user.SecurePassword)) return true;

			StringInputDialog sid = new StringInputDialog("", tr("Enter password for the database:"), tr("Authentication"), null);
			sid.PasswordChar = '*';
			sid.TopMost = true;
			if (sid.ShowDialog() != DialogResult.OK)
			{
				sid.Dispose();
				return false;
			}

			if (!SecureStringTools.IsEqual(user.SecurePassword, SecureStringTools.SecureString(sid.Value, true)))
			{
				sid.Dispose();
				return false;
			}

			sid.Dispose();
			return true;
		}

		public void DisconnectEvents()
		{
			if (m_file == null)
				return;

			m_file.DatabaseChanged -= OnDBChanged;
			m_file.ExternalDatabaseChanged -= OnSystemChangedByExternal;
		}

		public override void Disconnect()
		{
			base.Disconnect();

			if (m_file != null)
			{
				m_file.Disconnect();
				DisconnectEvents();
				m_file = null;
			}

			OnDBClosed(Config.DbStatus.Closed, null);
			// Removal from SystemConfigCollection happens on every Disconnect, including the one
			// reached through Disconnect(bool).
			SystemConfigCollection.Remove(this, true);
		}

		public override void Disconnect(bool silent)
		{
			base.Disconnect(silent);
			Disconnect();
		}

		public override void Flush(bool force = false)
		{
			// Writing under m_scFetchLock stops a flush from running at the same time as other
			// code holding that lock; force is passed straight to WriteSync.
			lock (m_scFetchLock)
			{
				if (m_file == null)
				{
					return;
				}
				m_file.WriteSync(force);
			}
		}

		/// <summary>
		/// found starts true and is cleared by GetElement when the path is missing; a missing path
		/// and any exception both yield defVal. Unlike the ref overload, this one does not require
		/// m_dbIsOpen.
		/// </summary>
		public override string GetValue(string path, string defVal)
		{
			if (m_file == null) return defVal;

			try
			{
				bool found = true;

				string sRtn = m_file.GetElement(path, ref found);

				if (!found) sRtn = defVal;
				return sRtn;
			}
			catch { }
			return defVal;
		}


		protected override XmlElement GetValueAsNode(string path)
		{
			if (m_file == null)
			{
				return null;
			}
			if (!m_dbIsOpen)
			{
				return null;
			}

			XmlElement xmlNode = null;
			try
			{
				xmlNode = m_file.GetElementAsNode(path);
			}
			catch { }
			return xmlNode;
		}

		/// <summary>
		/// Returns an empty string with ok set to false when the file is closed, the path is
		/// missing, or an exception occurs.
		/// </summary>
		public override string GetValue(string path, ref bool ok)
		{
			if (m_file == null || !m_dbIsOpen)
			{
				ok = false;
				return "";
			}

			try
			{
				string result = m_file.GetElement(path, ref ok);
				if (!ok) result = "";
				return result;
			}
			catch { }

			ok = false;
			return "";
		}

		public override ISystemData GetConfigFileRef()
		{
			return m_file;
		}

		public override bool SetValue(string path, string val)
		{
			return SetValue(path, val, null);
		}

		public override bool SetValue(string path, string val, object oTag)
		{
			if (m_file == null)
			{
				return false;
			}

			return m_file.SetElement(path, val, oTag);
		}

		public override bool RemoveValue(string path)
		{
			if (m_file == null)
				return false;

			return m_file.RemoveElement(path);
		}

		public override bool RemoveValue(string path, object oTag)
		{
			if (m_file == null)
				return false;

			return m_file.RemoveElement(path, oTag);
		}

		public static bool ExistsConfigFile(string file)
		{
			return File.Exists(file);
		}

		/// <summary>
		/// Keeps two generations. When backup1 is missing or its write time differs from the
		/// file's, the old backup1 is first copied over backup2 and then the file is copied over
		/// backup1. File.Copy keeps the source's last write time, so an unchanged file is not
		/// backed up again. Example: for an edited config.xml, config.xml.backup1 becomes
		/// config.xml.backup2 and config.xml becomes the new backup1.
		/// </summary>
		public override bool MakeBackup()
		{
			string filePath = ID;
			string backupFile1 = filePath + ".backup1";
			string backupFile2 = filePath + ".backup2";

			FileInfo fiSrc = new FileInfo(filePath);
			if (!fiSrc.Exists)
			{
				return false;
			}

			FileInfo fiBak1 = new FileInfo(backupFile1);
			FileInfo fiBak2 = new FileInfo(backupFile2);

			bool needBackup = false;
			if (!fiBak1.Exists)
			{
				needBackup = true;
			}
			else if (fiSrc.LastWriteTime != fiBak1.LastWriteTime)
			{
				needBackup = true;
			}

			if (needBackup)
			{
				try
				{
					if (fiBak1.Exists)
						File.Copy(backupFile1, backupFile2, true);
					File.Copy(filePath, backupFile1, true);
				}
				catch (Exception ex)
				{
					TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Static; it copies the given file over Config.SCPath rather than over an instance's ID,
		/// and returns false when the source is missing or the copy fails.
		/// </summary>
		public static bool RestoreBackup(string file)
		{
			string filePath = Config.SCPath;

			if (!File.Exists(file))
				return false;

			try
			{
				File.Copy(file, filePath, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Handles changes made outside this program: the configuration is re-fetched with
		/// FetchConfig(false), devices are re-added to the device manager, and then the
		/// external-change event is passed on.
		/// </summary>
		private void OnSystemChangedByExternal(string filename)
		{
			CmLog.Log(LoggingCategory.Database, "SystemConfigFile.OnSystemChangedByExternal: " + ID);

			FetchConfig(false);
			AddDevicesToDeviceManager();

			SendDBChangedByExternalEvent();
		}
		#endregion
	}
}
