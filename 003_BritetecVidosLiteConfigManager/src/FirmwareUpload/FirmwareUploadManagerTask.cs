/*
 * Runs one firmware upload session for a set of devices: it gathers the firmware files, optionally
 * lets the user pick subcomponents to update, and hands the files to the shared upload dialog. Run
 * is the only public entry and fixes the order. For devices matched by IsAutoDomeGen4 it first
 * shows a configuration-download dialog and builds the subcomponent table. It then suspends
 * network scanning and the device monitor, asks for files unless the constructor received them,
 * and afterwards restores both and saves the chosen folder. The table m_subComponents, keyed by
 * family ID, is filled by CreateSubComponents, given versions and check states by the component
 * dialog step, and read by IpPanelSelected and the component upload step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload;

public class FirmwareUploadManagerTask
{
    private IEnumerable<IDevice> m_devices;
    private string m_path = String.Empty;
    private System.Windows.Forms.DialogResult m_componentDialogResult;
    /// <summary>
    /// Start folder for the file picker, read from the app config with C:\ as default; Run writes
    /// it back at the end, so the next session opens in the folder picked last.
    /// </summary>
    private string m_firmwareDirectory = Config.GetValue(Config.ConfigFile.AppConfig, @"/config/ConfigManager/General/FirmwareUploadInitialDirectory", @"C:\");
    /// <summary>
    /// Files to upload; when the constructor fills it, Run skips the file picker.
    /// </summary>
    private List<string> m_firmwareFiles = [];
    /// <summary>
    /// FirmwareFile entries for the subcomponent step: the picked .bin, .32x or .fw file from
    /// SetPath plus every .G4i file in its folder from GetFirmwareFiles.
    /// </summary>
    private ArrayList m_componentFirmwareFiles = [];
    /// <summary>
    /// Maps an int family ID to a SubComponent, with one entry per distinct family across all
    /// devices.
    /// </summary>
    private Hashtable m_subComponents = [];
    private bool m_topMost;

    /// <summary>
    /// True only when the network interface module has an entry and is Checked; Indeterminate or
    /// Unchecked count as false, which makes Run drop the picked files.
    /// </summary>
    public bool IpPanelSelected
    {
        get
        {
            if (!m_subComponents.ContainsKey((int)BiComDeviceType.NETWORK_INTERFACE_MODULE))
            {
                return false;
            }
            var subComponent = (SubComponent)m_subComponents[(int)BiComDeviceType.NETWORK_INTERFACE_MODULE];
            if (subComponent.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public static string tr(string text)
    {
        return Translator.Translate("FirmwareUploadManagerTask", text);
    }

    public FirmwareUploadManagerTask(IEnumerable<IDevice> devices, List<string> files, bool topMost)
    {
        m_devices = devices;
        // Given files make the picker unnecessary; the start folder becomes the first file's
        // folder, and that is the folder Run saves back to the config.
        if (files != null && files.Count > 0)
        {
            m_firmwareDirectory = PathFileTools.GetPath(files.FirstOrDefault(), true, true);

            m_firmwareFiles = files;
        }
        m_topMost = topMost;
    }

    /// <summary>
    /// Returns true for the two outdoor PTZ device types, except when the device reports no BiCom
    /// data or its BiCom type is one of the four listed. Every other device type returns false.
    /// </summary>
    private bool IsAutoDomeGen4(IDevice device)
    {
        var id = device.Type;
        if (id == DeviceType.OUTDOOR_MINI_PTZ || id == DeviceType.OUTDOOR_HIGHSPEED_PTZ)
        {
            if (!device.Capabilities.TryGetBiCom(out var biCom))
            {
                return false;
            }
            switch (biCom.Type)
            {
                case BiComDeviceType.AUTODOME_GEN4_PTZ_MINI_DINION:
                case BiComDeviceType.AUTODOME_GEN4_PTZ_MINI_BLIZZARD:
                case BiComDeviceType.AUTODOME_GEN4_PTZ_BLIZZARD_650:
                case BiComDeviceType.AUTODOME_GEN4_PTZ_MINI_HAWKEYE:
                    return false;
            }
        }
        return id == DeviceType.OUTDOOR_MINI_PTZ || id == DeviceType.OUTDOOR_HIGHSPEED_PTZ;
    }

    /// <summary>
    /// DEC and VRM platforms count as PC software, which adds *.exe to the picker filter.
    /// </summary>
    private bool IsPCSoftware(IDevice device)
    {
        var platform = device.TypeInfo.Platform;
        return platform == DTPlatform.DEC || platform == DTPlatform.VRM;
    }

    public void Run()
    {
        // One matching device is enough to add *.g4i to the filter and to turn on the subcomponent
        // step for the whole selection.
        var showG4iFirmwareFiles = m_devices.Any(d => IsAutoDomeGen4(d));

        if (showG4iFirmwareFiles)
        {
            var downloadConfigJSDialog = new DownloadConfigJSDialog(m_devices);
            downloadConfigJSDialog.ShowDialog();
            // Cancelling here returns before scanning and monitoring are suspended, so nothing
            // needs restoring.
            if (downloadConfigJSDialog.DialogResult != System.Windows.Forms.DialogResult.OK)
            {
                downloadConfigJSDialog.Dispose();
                return;
            }
            downloadConfigJSDialog.Dispose();
            // The table must exist before ShowComponentDialog, whose version lookups expect an
            // entry for every nonzero-ID subcomponent family.
            CreateSubComponents();
        }

        // Background scanning and the monitor stay paused while the dialogs are open and are
        // restarted at the end of Run.
        NetworkScanRcpPlusDevices.Suspend();
        DevSysMonitorDialog.Instance?.Stop();

        // The view's previous Suspend value is kept so that the end of Run restores it rather than
        // forcing it off.
        var devSysSuspend = false;
        var currentView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
        if (currentView != null && currentView.IConfigView.DevSysMonitorControl != null)
        {
            devSysSuspend = currentView.IConfigView.DevSysMonitorControl.Suspend;
            if (!currentView.IConfigView.DevSysMonitorControl.Suspend)
            {
                currentView.IConfigView.DevSysMonitorControl.Suspend = true;
            }
        }

        // Stays true unless the subcomponent step is cancelled or leaves the network interface
        // module unchecked; when false, the picked files are dropped and no upload dialog opens.
        bool selectFilesDone = true;
        if (m_firmwareFiles.Count == 0)
        {
            var ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.InitialDirectory = m_firmwareDirectory;
            var fileTypeFilter = $@"Firmware file (*.bin;*.32x;*.fw;*.img{(showG4iFirmwareFiles ? ";*.g4i" : String.Empty)})|*.bin;*.32x;*.fw;*img{(showG4iFirmwareFiles ? ";*.g4i" : String.Empty)}|(All files) + (*.*) | *.*";
            if (m_devices.Any(d => IsPCSoftware(d)))
            {
                fileTypeFilter = $@"Firmware file (*.bin;*.32x;*.fw;*.img{(showG4iFirmwareFiles ? ";*.g4i" : String.Empty)};*.exe)|*.bin;*.32x;*.fw;*img{(showG4iFirmwareFiles ? ";*.g4i" : String.Empty)};*.exe|(All files) + (*.*) | *.*";
            }
            ofd.Filter = fileTypeFilter;
            ofd.Multiselect = true;
            ofd.RestoreDirectory = true;
            var deviceTypeChanged = false;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Remembered even when the subcomponent step later cancels, so the folder is saved
                // either way.
                m_firmwareDirectory = PathFileTools.GetPath(ofd.FileName, true, true);
                if (showG4iFirmwareFiles)
                {
                    // Only the first picked file sets the component folder, and the .G4i files in
                    // that folder are loaded from there.
                    SetPath(ofd.FileName);
                    ShowComponentDialog();
                    // A Cancel result blocks the file upload, and so does any other result while
                    // the network interface module is not Checked.
                    if (m_componentDialogResult == System.Windows.Forms.DialogResult.Cancel || !IpPanelSelected)
                    {
                        selectFilesDone = false;
                    }
                    // On OK, any Checked subcomponent other than the network interface module
                    // triggers the separate component upload, which runs before the file upload
                    // dialog opens.
                    if (m_componentDialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        var bNeedFirmwareComponent = false;
                        foreach (DictionaryEntry entry in m_subComponents)
                        {
                            var sc = (SubComponent)(entry.Value);
                            if (sc == null)
                            {
                                continue;
                            }
                            if (sc.FamilyID == (int)BiComDeviceType.NETWORK_INTERFACE_MODULE)
                            {
                                continue;
                            }
                            if (sc.CheckState == System.Windows.Forms.CheckState.Checked)
                            {
                                bNeedFirmwareComponent = true;
                                break;
                            }
                        }
                        if (bNeedFirmwareComponent)
                        {
                            ShowFirmwareComponentUploadDialog();
                        }
                    }
                }
                if (selectFilesDone)
                {
                    m_firmwareFiles = ofd.FileNames.ToList();
                }
            }
        }

        // Empty when no files were given and the picker was cancelled or its files were dropped;
        // the folder is still saved below.
        if (m_firmwareFiles.Count > 0)
        {
            DisplayDialog(m_firmwareFiles.ToArray());
        }
        Config.SetValue(Config.ConfigFile.AppConfig, @"/config/ConfigManager/General/FirmwareUploadInitialDirectory", m_firmwareDirectory);
        NetworkScanRcpPlusDevices.Resume();
        DevSysMonitorDialog.Instance?.Start();

        // Read again because the selected view may have changed during the dialogs; its Suspend
        // flag is set back only if it differs from the stored value.
        currentView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
        if (currentView is { IConfigView.DevSysMonitorControl: not null } 
            && currentView.IConfigView.DevSysMonitorControl.Suspend != devSysSuspend)
        {
            currentView.IConfigView.DevSysMonitorControl.Suspend = devSysSuspend;
        }
    }

    /// <summary>
    /// Reuses one upload dialog: the first call creates it, and later calls add targets to the open
    /// one. With m_topMost set, it is shown modally and disposed on close, unless it is already
    /// visible; otherwise it is shown modelessly and raised. Any exception is shown in an error box
    /// and not rethrown.
    /// </summary>
    private void DisplayDialog(params string[] fileNames)
    {
        try
        {
            if (FirmwareUploadDialog.Instance == null)
            {
                // The new instance is not kept here; the lines below reach it through
                // FirmwareUploadDialog.Instance.
                new FirmwareUploadDialog(m_devices, fileNames);
            }
            else
            {
                FirmwareUploadDialog.Instance.AddUploadTargets(m_devices, fileNames);
            }

            if (m_topMost)
            {
                var dialog = FirmwareUploadDialog.Instance;
                if (!dialog.Visible)
                {
                    dialog.ShowDialog();
                    dialog.Dispose();
                }
            }
            else
            {
                FirmwareUploadDialog.Instance.Show();
                FirmwareUploadDialog.Instance.BringToFront();
            }
        }
        catch (Exception e)
        {
            _ = TopMostMessageBox.Show(e.Message, tr("Error"), System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error, null);
        }
    }

    /// <summary>
    /// Fills the subcomponent table with device and file versions, shows the component selection
    /// dialog, and copies each row's check state and the dialog result back. Device versions come
    /// from every nonzero-ID subcomponent except the IVA module, so IVA entries made by
    /// CreateSubComponents keep empty versions and show as disabled rows.
    /// </summary>
    private void ShowComponentDialog()
    {
        if (m_devices == null)
        {
            return;
        }

        // Reads .G4i files from m_path, so SetPath must run before this.
        GetFirmwareFiles();

        foreach (IDevice device in m_devices)
        {
            if (device != null && device.Capabilities.TryGetBiCom(out var biCom))
            {
                foreach (BiComSubcomponent sc in biCom.SubcomponentCollection.Subcomponents)
                {
                    if (sc.ID != 0)
                    {
                        if (sc.FamilyID != (int)BiComDeviceType.IVA_MODULE)
                        {
                            SetSubComponentDevVersion(sc);
                            foreach (FirmwareFile o in m_componentFirmwareFiles)
                            {
                                if (o != null)
                                {
                                    if (o.Type == FirmwareFile.FFType.fw)
                                    {
                                        if (sc.FamilyID == (int)BiComDeviceType.NETWORK_INTERFACE_MODULE)
                                        {
                                            SetComponent(o, sc);
                                        }
                                    }
                                    else
                                    {
                                        // A .G4i file matches each subcomponent whose family ID
                                        // appears among its positive Devicetypes entries; zero or
                                        // negative entries are skipped.
                                        for (int i = 0; i < o.G4iSettings.Devicetypes.Length; i++)
                                        {
                                            if (o.G4iSettings.Devicetypes[i] > 0)
                                            {
                                                if (o.G4iSettings.Devicetypes[i] == sc.FamilyID)
                                                {
                                                    SetComponent(o, sc);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        var dlg = new FirmwareUploadComponentDialog();
        SetDialogComponents(ref dlg);
        dlg.ShowDialog();

        foreach (DictionaryEntry entry in m_subComponents)
        {
            var sc = (SubComponent)(entry.Value);
            if (sc != null)
            {
                sc.CheckState = dlg.GetCheckState((int)entry.Key);
            }
        }
        m_componentDialogResult = dlg.DialogResult;
        dlg.Dispose();
    }

    /// <summary>
    /// For each Checked subcomponent other than the network interface module, collects the family
    /// ID and every .G4i file listing that family, orders the files with GetUploadOrderG4i, and
    /// runs the component upload dialog. The break leaves only the Devicetypes loop, so a file is
    /// added once per family, and again for each further checked family it lists.
    /// </summary>
    private void ShowFirmwareComponentUploadDialog()
    {
        var firmwareFiles = new ArrayList();
        var subComponents = new ArrayList();

        foreach (DictionaryEntry entry in m_subComponents)
        {
            var sc = (SubComponent)(entry.Value);
            if (sc == null)
            {
                continue;
            }
            if (sc.FamilyID == (int)BiComDeviceType.NETWORK_INTERFACE_MODULE)
            {
                continue;
            }
            if (sc.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                foreach (FirmwareFile o in m_componentFirmwareFiles)
                {
                    if (o != null && o.Type == FirmwareFile.FFType.G4i)
                    {
                        for (int i = 0; i < o.G4iSettings.Devicetypes.Length; i++)
                        {
                            if (o.G4iSettings.Devicetypes[i] > 0)
                            {
                                if (o.G4iSettings.Devicetypes[i] == sc.FamilyID)
                                {
                                    firmwareFiles.Add(o);
                                    break;
                                }
                            }
                        }
                    }
                }
                subComponents.Add(sc.FamilyID);
            }
        }
        var firmwareFilesSorted = FirmwareFile.GetUploadOrderG4i(firmwareFiles);
        var dlg = new FirmwareComponentUploadDialog(m_devices, firmwareFilesSorted, subComponents);
        dlg.ShowDialog();
        m_componentDialogResult = dlg.DialogResult;
        dlg.Dispose();
    }

    /// <summary>
    /// A missing folder adds nothing, and so does the empty path before SetPath succeeds; found
    /// files are appended to the list, not replacing it.
    /// </summary>
    private void GetFirmwareFiles()
    {
        if (!Directory.Exists(m_path))
        {
            return;
        }
        var di = new DirectoryInfo(m_path);
        var fileInfos = di.GetFiles("*.G4i");

        foreach (var fi in fileInfos)
        {
            m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.G4i, fi));
        }
    }

    /// <summary>
    /// Records the picked file's folder for GetFirmwareFiles. For an existing file with a .bin,
    /// .32x or .fw extension in any letter case, it also adds a fw-type entry. The folder is set
    /// even if the file does not exist; if FileInfo throws, an error box is shown and m_path keeps
    /// its previous value.
    /// </summary>
    private void SetPath(string fwFile)
    {
        try
        {
            var fileInfo = new FileInfo(fwFile);
            if (fileInfo.Exists)
            {
                if (fileInfo.Extension.ToLowerInvariant() is ".bin" or ".32x" or ".fw")
                {
                    m_componentFirmwareFiles.Add(new FirmwareFile(FirmwareFile.FFType.fw, fileInfo));
                }
            }
            m_path = fileInfo.DirectoryName;
        }
        catch (Exception e)
        {
            _ = TopMostMessageBox.Show($"{string.Format(tr("Could not access the file {0} due to the following error: {1}"), fwFile, e.Message)}", tr("Error"), System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error, null);
        }
    }

    /// <summary>
    /// Merges the firmware file's version into the subcomponent's table entry as its file version.
    /// For the network interface module the version is built from the fw header as two-digit major,
    /// two-digit minor, a fixed 50, and two-digit build: major 6, minor 30, build 5 gives
    /// 06.30.50.05. Other families use the .G4i Softwareversion formatted by GetVersionString with
    /// 10.
    /// </summary>
    private void SetComponent(FirmwareFile firmwareFile, BiComSubcomponent biComSubcomponent)
    {
        var devVersion = string.Empty;
        var fileVersion = string.Empty;

        SubComponent subComponent = null;

        switch (biComSubcomponent.FamilyID)
        {
            case (int)BiComDeviceType.NETWORK_INTERFACE_MODULE:
                devVersion = BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16);
                fileVersion = $"{firmwareFile.FWSettings.VersionMajor:d2}.";
                fileVersion += $"{firmwareFile.FWSettings.VersionMinor:d2}.";
                fileVersion += "50.";
                fileVersion += $"{firmwareFile.FWSettings.Build:d2}";

                subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                SetSubComponentVersion(ref subComponent, fileVersion, VersionTypeEn.File);
                break;
            default:
                {
                    devVersion = BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10);
                fileVersion = BiComDeviceProperties.GetVersionString(firmwareFile.G4iSettings.Softwareversion, 10);

                subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                SetSubComponentVersion(ref subComponent, fileVersion, VersionTypeEn.File);
                break;
            }
        }
    }

    public enum VersionTypeEn
    {
        File = 0,
        Device
    }

    /// <summary>
    /// Merges one version into the chosen field. The first value is stored, and an equal later
    /// value changes nothing. A different value replaces it with Translations.Multiple, which then
    /// stays: 1.2, then 1.2, then 1.3 gives Multiple.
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
    /// Merges this subcomponent's device version into its table entry, formatted by
    /// GetVersionString with 16 for the network interface module and 10 for every other family.
    /// </summary>
    private void SetSubComponentDevVersion(BiComSubcomponent biComSubcomponent)
    {
        SubComponent subComponent = null;

        switch (biComSubcomponent.FamilyID)
        {
            case (int)BiComDeviceType.NETWORK_INTERFACE_MODULE:
                subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 16), VersionTypeEn.Device);
                break;
            default:
                subComponent = (SubComponent)m_subComponents[biComSubcomponent.FamilyID];
                SetSubComponentVersion(ref subComponent, BiComDeviceProperties.GetVersionString(biComSubcomponent.Version, 10), VersionTypeEn.Device);
                break;
        }

    }

    /// <summary>
    /// Sets each row's default check state before adding it. Differing device versions with a file
    /// available give Indeterminate. Otherwise, a device version lower than the file version gives
    /// Checked, and any other outcome keeps the current state, Unchecked by default. Rows without a
    /// file version are disabled, and the key is shown as four hex digits, so family 26 appears as
    /// 0x001A.
    /// </summary>
    private void SetDialogComponents(ref FirmwareUploadComponentDialog dlg)
    {
        foreach (DictionaryEntry entry in m_subComponents)
        {
            var sc = (SubComponent)(entry.Value);
            if (sc != null)
            {
                if (sc.DevVersion == Translations.Multiple && sc.FileVersion.Length > 0)
                {
                    sc.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                }

                if (sc.CheckState != System.Windows.Forms.CheckState.Indeterminate)
                {
                    var result = CompareVersion(sc.DevVersion, sc.FileVersion);
                    if (result == '<')
                    {
                        sc.CheckState = System.Windows.Forms.CheckState.Checked;
                    }
                }

                dlg.Add((int)entry.Key, sc.ModuleName, $@"0x{(int)entry.Key:X4}", sc.DevVersion, sc.FileVersion);
                dlg.SetCheckState((int)entry.Key, sc.CheckState);
                if (sc.FileVersion.Length > 0)
                {
                    dlg.SetEnabled((int)entry.Key, true);
                }
                else
                {
                    dlg.SetEnabled((int)entry.Key, false);
                }
            }
        }
    }

    /// <summary>
    /// Builds one table entry per distinct nonzero-ID family across all devices; the module name
    /// comes from the first device reporting that family, and devices without BiCom data add
    /// nothing.
    /// </summary>
    private void CreateSubComponents()
    {
        foreach (var device in m_devices)
        {
            if (device != null && device.Capabilities.TryGetBiCom(out var biCom))
            {
                foreach (BiComSubcomponent bsc in biCom.SubcomponentCollection.Subcomponents)
                {
                    if (bsc.ID != 0 && !m_subComponents.ContainsKey(bsc.FamilyID))
                    {
                        m_subComponents.Add(bsc.FamilyID, new SubComponent(bsc.IdString, bsc.FamilyID));
                    }
                }
            }
        }
    }

    private static char CompareVersion(string v1, string v2)
    {
        var split1 = v1.Split('.');
        var split2 = v2.Split('.');
        // both should have the same amount of token
        var num1 = 0;
        var num2 = 0;
        if (split1.Length != split2.Length)
        {
            return ' ';
        }

        for (int i = 0; i < split1.Length; i++)
        {
            try
            {
                num1 = Convert.ToByte(split1[i]);
                num2 = Convert.ToByte(split2[i]);
            }
            catch
            {
                return ' ';
            }

            if (num1 > num2)
            {
                return '>';
            }
            else if (num1 < num2)
            {
                return '<';
            }
        }

        // version match
        return '=';
    }

    /// <summary>
    /// One row of the component dialog: DevVersion and FileVersion start empty and are merged by
    /// SetSubComponentVersion, and CheckState starts as Unchecked.
    /// </summary>
    public class SubComponent
    {
        public string DevVersion = string.Empty;
        public string FileVersion = string.Empty;
        public System.Windows.Forms.CheckState CheckState;
        public string ModuleName = string.Empty;
        public int FamilyID;

        public SubComponent(string moduleName, int familyID)
        {
            ModuleName = moduleName;
            FamilyID = familyID;
        }
    }
}
