/*
 * Drives one firmware upload run: it collects firmware files, through a file dialog if none were
 * passed in, and hands them with the devices to the shared FirmwareUploadDialog. If any device is
 * an Autodome Gen4 that isn't a panoramic model, the user must first confirm
 * DownloadConfigJSDialog. The run then builds a table of subcomponents keyed by family ID, fills
 * it with device and file versions, lets the user pick components and may start a separate
 * component upload. Network scanning and device monitoring are paused for the whole of Run and
 * restored at its end, including the monitor control's earlier suspend state. The subcomponent
 * table and the component file list are only ever added to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class FirmwareUploadManagerTask
	{
		/// <summary>
		/// One row of the component dialog, shared by all devices that have the same family ID.
		/// DevVersion and FileVersion start empty and become the Multiple text when devices or
		/// files disagree.
		/// </summary>
		public class SubComponent
		{
			public CheckState CheckState;

			public int FamilyID;

			public string DevVersion = "";

			public string FileVersion = "";

			public string ModuleName = "";

			public SubComponent(string moduleName, int familyID)
			{
				ModuleName = moduleName;
				FamilyID = familyID;
			}
		}

		public enum VersionTypeEn
		{
			File,
			Device
		}

		private string m_path = "";

		/// <summary>
		/// Start folder for the file dialog, read from the app config with C:\ as fallback; Run
		/// writes it back at the end.
		/// </summary>
		private string m_firmwareDirectory = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwareUploadInitialDirectory", "C:\\");

		private IEnumerable<IDevice> m_devices;

		private List<string> m_firmwareFiles = new List<string>();

		/// <summary>
		/// FirmwareFile entries for the component step: the chosen .bin, .32x or .fw file, plus
		/// every .G4i file in its folder.
		/// </summary>
		private ArrayList m_componentFirmwareFiles = new ArrayList();

		/// <summary>
		/// Maps each family ID (int) to a SubComponent; CreateSubComponents fills it with one entry
		/// per family, even when several devices share it.
		/// </summary>
		private Hashtable m_subComponents = new Hashtable();

		private DialogResult m_componentDialogResult;

		private bool m_topMost;

		/// <summary>
		/// True only when family 888 is in the table and is checked; without it, Run drops the
		/// selected files from the main upload.
		/// </summary>
		public bool IpPanelSelected
		{
			get
			{
				if (!m_subComponents.ContainsKey(888))
				{
					return false;
				}
				if (((SubComponent)m_subComponents[888]).CheckState == CheckState.Checked)
				{
					return true;
				}
				return false;
			}
		}

		public static string tr(string text)
		{
			return Translator.Translate("FirmwareUploadManagerTask", text);
		}

		/// <summary>
		/// Constructor for <see cref="T:Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadManagerTask" />
		/// </summary>
		/// <param name="devices">The unique devices to refresh</param>
		public FirmwareUploadManagerTask(IEnumerable<IDevice> devices, List<string> files, bool topMost)
		{
			m_devices = devices;
			if (files != null && files.Count > 0)
			{
				m_firmwareDirectory = PathFileTools.GetPath(files.FirstOrDefault(), true, true);
				m_firmwareFiles = files;
			}
			m_topMost = topMost;
		}

		/// <summary>
		/// True for the two Gen4 Autodome device types, except when the BiCom type is one of the
		/// four Pano models. A Gen4 device without BiCom capability returns false in the first
		/// branch.
		/// </summary>
		private bool IsAutoDomeGen4(IDevice device)
		{
			if (device.Type == DeviceType.AUTODOME_IP_Gen4 || device.Type == DeviceType.AUTODOME_PRO_IP_Gen4)
			{
				if (!device.Capabilities.TryGetBiCom(out var biCom))
				{
					return false;
				}
				switch (biCom.Type)
				{
				case BiComDeviceType.AUTODOME_IP_Gen4_Pano_7000:
				case BiComDeviceType.AUTODOME_IP_Gen4_Pano_7000_IR:
				case BiComDeviceType.AUTODOME_IP_Gen4_Pano_8000:
				case BiComDeviceType.AUTODOME_IP_Gen4_Pano_8000_IR:
					return false;
				}
			}
			// Reached by non-Gen4 devices, which give false, and by Gen4 devices with a non-Pano
			// BiCom type, which give true.
			if (device.Type != DeviceType.AUTODOME_IP_Gen4)
			{
				return device.Type == DeviceType.AUTODOME_PRO_IP_Gen4;
			}
			return true;
		}

		/// <summary>
		/// Devices on the DEC or VRM platform; if any is present, *.exe is added to the file
		/// filter.
		/// </summary>
		private bool IsPCSoftware(IDevice device)
		{
			DTPlatform platform = device.TypeInfo.Platform;
			if (platform == DTPlatform.DEC || platform == DTPlatform.VRM)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Run the task
		/// </summary>
		public void Run()
		{
			// anyGen4Device marks that at least one device needs the Gen4 component path; it also adds
			// *.g4i to the file filter.
			bool anyGen4Device = m_devices.Any((IDevice d) => IsAutoDomeGen4(d));
			if (anyGen4Device)
			{
				DownloadConfigJSDialog downloadConfigJSDialog = new DownloadConfigJSDialog(m_devices);
				downloadConfigJSDialog.ShowDialog();
				// Cancelling here ends Run before scanning or monitoring is touched, so nothing
				// needs restoring.
				if (downloadConfigJSDialog.DialogResult != DialogResult.OK)
				{
					downloadConfigJSDialog.Dispose();
					return;
				}
				downloadConfigJSDialog.Dispose();
				// The subcomponent table is built only after the user has confirmed the dialog.
				CreateSubComponents();
			}
			NetworkScanRcpPlusDevices.Suspend();
			Dialogs.DevSysMonitorDialog instance = Dialogs.DevSysMonitorDialog.Instance;
			if (instance != null)
			{
				instance.Stop();
			}
			// monitorWasSuspended keeps the monitor control's suspend state from before the run, so the end of
			// Run restores that state instead of forcing it off.
			bool monitorWasSuspended = false;
			IResourceView selectedIResourceView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
			if (selectedIResourceView != null && selectedIResourceView.IConfigView.DevSysMonitorControl != null)
			{
				monitorWasSuspended = selectedIResourceView.IConfigView.DevSysMonitorControl.Suspend;
				if (!selectedIResourceView.IConfigView.DevSysMonitorControl.Suspend)
				{
					selectedIResourceView.IConfigView.DevSysMonitorControl.Suspend = true;
				}
			}
			// takeSelectedFiles decides whether the picked files are taken for upload; the component path
			// clears it on cancel or when family 888 isn't checked.
			bool takeSelectedFiles = true;
			// Files passed to the constructor skip both the file dialog and the component step.
			if (m_firmwareFiles.Count == 0)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.InitialDirectory = m_firmwareDirectory;
				string filter = $"Firmware file (*.bin;*.32x;*.fw;*.img{(anyGen4Device ? ";*.g4i" : string.Empty)}{(m_devices.Any((IDevice d) => IsPCSoftware(d)) ? ";*.exe" : string.Empty)})|*.bin;*.32x;*.fw;*img{(anyGen4Device ? ";*.g4i" : string.Empty)}{(m_devices.Any((IDevice d) => IsPCSoftware(d)) ? ";*.exe" : string.Empty)}|(All files) + (*.*) | *.*";
				openFileDialog.Filter = filter;
				openFileDialog.Multiselect = true;
				openFileDialog.RestoreDirectory = true;
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					// Keeps the folder of the first selected file for the next run.
					m_firmwareDirectory = PathFileTools.GetPath(openFileDialog.FileName, true, true);
					if (anyGen4Device)
					{
						// Only the first selected file drives the component step, and its folder
						// is the one scanned for .G4i files.
						SetPath(openFileDialog.FileName);
						ShowComponentDialog();
						if (m_componentDialogResult == DialogResult.Cancel || !IpPanelSelected)
						{
							takeSelectedFiles = false;
						}
						if (m_componentDialogResult == DialogResult.OK)
						{
							// otherComponentChecked is set if any checked component other than family 888 exists;
							// only then does the separate component upload dialog open.
							bool otherComponentChecked = false;
							foreach (DictionaryEntry entry in m_subComponents)
							{
								SubComponent subComponent = (SubComponent)entry.Value;
								if (subComponent != null && subComponent.FamilyID != 888 && subComponent.CheckState == CheckState.Checked)
								{
									otherComponentChecked = true;
									break;
								}
							}
							if (otherComponentChecked)
							{
								ShowFirmwareComponentUploadDialog();
							}
						}
					}
					if (takeSelectedFiles)
					{
						// FileNames takes every selected file, although only the first one took
						// part in the component step.
						m_firmwareFiles = openFileDialog.FileNames.ToList();
					}
				}
			}
			// An empty list, from a cancelled dialog or a cleared takeSelectedFiles, skips the upload dialog
			// but still runs the restore steps below.
			if (m_firmwareFiles.Count > 0)
			{
				DisplayDialog(m_firmwareFiles.ToArray());
			}
			Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/FirmwareUploadInitialDirectory", m_firmwareDirectory);
			NetworkScanRcpPlusDevices.Resume();
			Dialogs.DevSysMonitorDialog instance2 = Dialogs.DevSysMonitorDialog.Instance;
			if (instance2 != null)
			{
				instance2.Start();
			}
			// The selected view is read again so that the suspend state is restored on whichever
			// view is selected now.
			selectedIResourceView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
			if (selectedIResourceView != null && selectedIResourceView.IConfigView.DevSysMonitorControl != null && selectedIResourceView.IConfigView.DevSysMonitorControl.Suspend != monitorWasSuspended)
			{
				selectedIResourceView.IConfigView.DevSysMonitorControl.Suspend = monitorWasSuspended;
			}
		}

		/// <summary>
		/// Uses one shared FirmwareUploadDialog: it creates the dialog when none exists, and
		/// otherwise adds these devices and files to the existing one. With m_topMost set, the
		/// dialog is shown modally unless it is already visible; otherwise it is shown modeless and
		/// brought to the front. Any exception is shown in a message box instead of propagating.
		/// </summary>
		private void DisplayDialog(params string[] fileNames)
		{
			try
			{
				if (FirmwareUploadDialog.Instance == null)
				{
					new FirmwareUploadDialog(m_devices, fileNames);
				}
				else
				{
					FirmwareUploadDialog.Instance.AddUploadTargets(m_devices, fileNames);
				}
				if (m_topMost)
				{
					FirmwareUploadDialog instance = FirmwareUploadDialog.Instance;
					if (!instance.Visible)
					{
						instance.ShowDialog();
						instance.Dispose();
					}
				}
				else
				{
					FirmwareUploadDialog.Instance.Show();
					FirmwareUploadDialog.Instance.BringToFront();
				}
			}
			catch (Exception ex)
			{
				TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Fills the subcomponent table with versions, then shows the selection dialog and copies
		/// its check states back. For each device, every collected file is matched against each
		/// subcomponent: a fw-type file sets the file version only for family 888, and a G4i file
		/// sets it for every family listed in its Devicetypes. The dialog result is kept in
		/// m_componentDialogResult for Run.
		/// </summary>
		private void ShowComponentDialog()
		{
			if (m_devices == null)
			{
				return;
			}
			GetFirmwareFiles();
			IEnumerator enumerator = m_devices.GetEnumerator();
			while (enumerator.MoveNext())
			{
				IDevice device = (IDevice)enumerator.Current;
				if (device == null || !device.Capabilities.TryGetBiCom(out var biCom))
				{
					continue;
				}
				foreach (BiComSubcomponent subcomponent in biCom.SubcomponentCollection.Subcomponents)
				{
					// Entries with ID 0 and family 787 are left out of version collection; family
					// 787 still has a table row from CreateSubComponents, so it appears in the
					// dialog with empty versions.
					if (subcomponent.ID != 0 && subcomponent.FamilyID != 787)
					{
						// The table entry exists because CreateSubComponents already added every
						// family that has a nonzero ID.
						SetSubComponentDevVersion(subcomponent);
						IEnumerator enumerator2 = m_componentFirmwareFiles.GetEnumerator();
						while (enumerator2.MoveNext())
						{
							FirmwareFile firmwareFile = (FirmwareFile)enumerator2.Current;
							if (firmwareFile == null)
							{
								continue;
							}
							if (firmwareFile.Type == FirmwareFile.FFType.fw)
							{
								if (subcomponent.FamilyID == 888)
								{
									SetComponent(firmwareFile, subcomponent);
								}
								continue;
							}
							for (int i = 0; i < firmwareFile.G4iSettings.Devicetypes.Length; i++)
							{
								// Zero entries in Devicetypes are ignored.
								if (firmwareFile.G4iSettings.Devicetypes[i] > 0 && firmwareFile.G4iSettings.Devicetypes[i] == subcomponent.FamilyID)
								{
									SetComponent(firmwareFile, subcomponent);
								}
							}
						}
					}
				}
			}
			FirmwareUploadComponentDialog firmwareUploadComponentDialog = new FirmwareUploadComponentDialog();
			SetDialogComponents(ref firmwareUploadComponentDialog);
			firmwareUploadComponentDialog.ShowDialog();
			foreach (DictionaryEntry entry in m_subComponents)
			{
				SubComponent subComponent = (SubComponent)entry.Value;
				if (subComponent != null)
				{
					// Check states from the dialog replace the ones set in SetDialogComponents,
					// matched by family ID.
					subComponent.CheckState = firmwareUploadComponentDialog.GetCheckState((int)entry.Key);
				}
			}
			m_componentDialogResult = firmwareUploadComponentDialog.DialogResult;
			firmwareUploadComponentDialog.Dispose();
		}

		/// <summary>
		/// For each checked family other than 888, adds every G4i file whose Devicetypes lists that
		/// family, plus the family ID. A file that serves two checked families is added twice. The
		/// files go through FirmwareFile.GetUploadOrderG4i before the dialog receives them, and
		/// that dialog's result overwrites m_componentDialogResult.
		/// </summary>
		private void ShowFirmwareComponentUploadDialog()
		{
			ArrayList g4iFiles = new ArrayList();
			ArrayList familyIDs = new ArrayList();
			foreach (DictionaryEntry entry in m_subComponents)
			{
				SubComponent subComponent = (SubComponent)entry.Value;
				if (subComponent == null || subComponent.FamilyID == 888 || subComponent.CheckState != CheckState.Checked)
				{
					continue;
				}
				IEnumerator enumerator = m_componentFirmwareFiles.GetEnumerator();
				while (enumerator.MoveNext())
				{
					FirmwareFile firmwareFile = (FirmwareFile)enumerator.Current;
					if (firmwareFile != null && firmwareFile.Type == FirmwareFile.FFType.G4i)
					{
						for (int i = 0; i < firmwareFile.G4iSettings.Devicetypes.Length; i++)
						{
							if (firmwareFile.G4iSettings.Devicetypes[i] > 0 && firmwareFile.G4iSettings.Devicetypes[i] == subComponent.FamilyID)
							{
								g4iFiles.Add(firmwareFile);
								break;
							}
						}
					}
				}
				familyIDs.Add(subComponent.FamilyID);
			}
			FirmwareComponentUploadDialog firmwareComponentUploadDialog = new FirmwareComponentUploadDialog(m_devices, FirmwareFile.GetUploadOrderG4i(g4iFiles), familyIDs);
			firmwareComponentUploadDialog.ShowDialog();
			m_componentDialogResult = firmwareComponentUploadDialog.DialogResult;
			firmwareComponentUploadDialog.Dispose();
		}

		/// <summary>
		/// Adds every .G4i file in m_path; it does nothing if m_path was never set or the folder
		/// doesn't exist.
		/// </summary>
		private void GetFirmwareFiles()
		{
			if (!Directory.Exists(m_path))
			{
				return;
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(m_path);
			FileInfo[] files = directoryInfo.GetFiles("*.G4i");
			foreach (FileInfo firmwareFile in files)
			{
				m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.G4i, firmwareFile));
			}
		}

		/// <summary>
		/// Records the chosen file as a fw-type entry only if it exists and its extension is .bin,
		/// .32x or .fw in any letter case. The file's folder becomes
		/// m_path either way. Errors from FileInfo are shown in a message box and leave m_path
		/// unchanged.
		/// </summary>
		private void SetPath(string fwFile)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(fwFile);
				if (fileInfo.Exists && fileInfo.Extension.ToLowerInvariant() is ".bin" or ".32x" or ".fw")
				{
					m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.fw, fileInfo));
				}
				m_path = fileInfo.DirectoryName;
			}
			catch (Exception ex)
			{
				TopMostMessageBox.Show(string.Format(tr("Could not access the file {0} due to the following error: {1}"), fwFile, ex.Message), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Merges the version that a file provides into the matching subcomponent's FileVersion.
		/// </summary>
		private void SetComponent(FirmwareFile firmwareFile, BiComSubcomponent biComSubcomponent)
		{
			string text = "";
			SubComponent subComponent = null;
			if (biComSubcomponent.FamilyID == 888)
			{
				BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16);
				// For family 888 the version is two-digit major, two-digit minor, a literal 50,
				// then build: major 3, minor 1, build 7 gives 03.01.50.07.
				text = $"{firmwareFile.FWSettings.VersionMajor:d2}.";
				text = $"{text}{firmwareFile.FWSettings.VersionMinor:d2}.";
				text += "50.";
				text = $"{text}{firmwareFile.FWSettings.Build:d2}";
				subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
				SetSubComponentVersion(ref subComponent, text, VersionTypeEn.File);
			}
			else
			{
				BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10);
				// Other families take the G4i software version, formatted by GetVersionString with
				// argument 10.
				text = BiComDeviceProperties.GetVersionString(firmwareFile.G4iSettings.Softwareversion, 10);
				subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
				SetSubComponentVersion(ref subComponent, text, VersionTypeEn.File);
			}
		}

		/// <summary>
		/// Merges one version into DevVersion or FileVersion: the first value is stored, a later
		/// different value turns the field into Translations.Multiple, and after that it stays
		/// Multiple. Example: devices reporting 1.2 and then 1.3 leave DevVersion as Multiple.
		/// </summary>
		private void SetSubComponentVersion(ref SubComponent subComponent, string version, VersionTypeEn verType)
		{
			if (verType == VersionTypeEn.Device)
			{
				if (subComponent.DevVersion.Length == 0)
				{
					subComponent.DevVersion = version;
				}
				else if (subComponent.DevVersion != Translations.Multiple && subComponent.DevVersion != version)
				{
					subComponent.DevVersion = Translations.Multiple;
				}
			}
			else if (verType == VersionTypeEn.File)
			{
				if (subComponent.FileVersion.Length == 0)
				{
					subComponent.FileVersion = version;
				}
				else if (subComponent.FileVersion != Translations.Multiple && subComponent.FileVersion != version)
				{
					subComponent.FileVersion = Translations.Multiple;
				}
			}
		}

		/// <summary>
		/// Device versions of family 888 are formatted with GetVersionString argument 16 and all
		/// others with 10, matching the file side in SetComponent.
		/// </summary>
		private void SetSubComponentDevVersion(BiComSubcomponent biComSubcomponent)
		{
			SubComponent subComponent = null;
			if (biComSubcomponent.FamilyID == 888)
			{
				subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
				SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16), VersionTypeEn.Device);
			}
			else
			{
				subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
				SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10), VersionTypeEn.Device);
			}
		}

		/// <summary>
		/// Sets each row's initial check state and enables a row only when a file version exists.
		/// Mixed device versions together with an available file give Indeterminate; otherwise the
		/// row is checked when CompareVersion finds the device version lower than the file version.
		/// Rows are labelled with the family ID in hex, so 888 shows as 0x0378.
		/// </summary>
		private void SetDialogComponents(ref FirmwareUploadComponentDialog dlg)
		{
			foreach (DictionaryEntry entry in m_subComponents)
			{
				SubComponent subComponent = (SubComponent)entry.Value;
				if (subComponent != null)
				{
					if (subComponent.DevVersion == Translations.Multiple && subComponent.FileVersion.Length > 0)
					{
						subComponent.CheckState = CheckState.Indeterminate;
					}
					if (subComponent.CheckState != CheckState.Indeterminate && CompareVersion(subComponent.DevVersion, subComponent.FileVersion) == '<')
					{
						subComponent.CheckState = CheckState.Checked;
					}
					dlg.Add((int)entry.Key, subComponent.ModuleName, $"0x{(int)entry.Key:X4}", subComponent.DevVersion, subComponent.FileVersion);
					dlg.SetCheckState((int)entry.Key, subComponent.CheckState);
					if (subComponent.FileVersion.Length > 0)
					{
						dlg.SetEnabled((int)entry.Key, enabled: true);
					}
					else
					{
						dlg.SetEnabled((int)entry.Key, enabled: false);
					}
				}
			}
		}

		/// <summary>
		/// Adds one SubComponent for each distinct family ID across all devices with BiCom
		/// capability, named after the first IdString seen for that family; subcomponents with ID 0
		/// are skipped.
		/// </summary>
		private void CreateSubComponents()
		{
			IEnumerator enumerator = m_devices.GetEnumerator();
			while (enumerator.MoveNext())
			{
				IDevice device = (IDevice)enumerator.Current;
				if (device == null || !device.Capabilities.TryGetBiCom(out var biCom))
				{
					continue;
				}
				foreach (BiComSubcomponent subcomponent in biCom.SubcomponentCollection.Subcomponents)
				{
					if (subcomponent.ID != 0 && !m_subComponents.ContainsKey(subcomponent.FamilyID))
					{
						m_subComponents.Add(subcomponent.FamilyID, new SubComponent(subcomponent.IdString, subcomponent.FamilyID));
					}
				}
			}
		}

		/// <summary>
		/// Compares dotted versions part by part and returns '&lt;', '&gt;' or '='. It returns ' '
		/// when the part counts differ or when any part isn't a number from 0 to 255. Example:
		/// 1.2.3 against 1.10.0 gives '&lt;' at the second part, and 1.2 against 1.2.3 gives ' '.
		/// </summary>
		private static char CompareVersion(string v1, string v2)
		{
			string[] parts1 = v1.Split('.');
			string[] parts2 = v2.Split('.');
			int part1 = 0;
			int part2 = 0;
			if (parts1.Length != parts2.Length)
			{
				return ' ';
			}
			for (int i = 0; i < parts1.Length; i++)
			{
				try
				{
					part1 = Convert.ToByte(parts1[i]);
					part2 = Convert.ToByte(parts2[i]);
				}
				catch
				{
					return ' ';
				}
				if (part1 > part2)
				{
					return '>';
				}
				if (part1 < part2)
				{
					return '<';
				}
			}
			return '=';
		}
	}
}
