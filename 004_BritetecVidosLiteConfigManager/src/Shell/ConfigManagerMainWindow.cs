/*
 * The program's main
 * window. The constructor opens the configuration stores, starts the logs, warns of active logging (LogCheck), starts the database layer
 * and lays out the resource views (left) and their pages (right) with a tool bar (Save, CSV import
 * and export of the device list, snapshot list, communication log, firmware update queue, busy indicator) and a status line. On first show it adds the --device devices, connects the database root
 * and opens the --page page, starts the network scan, the web host,
 * telemetry and the update check. Closing asks about unsaved changes, warns of active logging again and shuts everything down.
 */
// The table (grid) view the callers of TryGetGridView reload is GridViewTree.
global using GridView = Britetec.VidosLite.ConfigManager.DynLayout.GridView.GridViewTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager
{
    public class ConfigManagerMainWindow : Form
    {
        /// <summary>Prefix of launch links and sign-in callbacks handed to the program (--url).</summary>
        public const string paramUrl = "configmanager://";

        private readonly MainViewConfig m_config;
        private readonly MainViewResource m_resource;
        private readonly ToolStripButton m_save;
        private readonly ToolStripButton m_firmwareUpdate;
        private readonly ToolStripProgressBar m_busy;
        private readonly ToolStripStatusLabel m_status;
        private readonly ToolStripButton m_tableView;
        private readonly SplitContainer m_split;
        private DynLayout.GridView.GridView m_gridView;
        private bool m_closing;
        private bool m_closed;
        private bool m_destroyed;

        public bool KilledInConstructor { get; private set; }

        public ConfigManagerMainWindow(string[] args)
        {
            // Parts created below call back through GlobalState.Instance.MainWindow.
            GlobalState.Instance.MainWindow = this;
            if (!Config.OpenConfigFile(Config.ConfigFile.AppConfig)
                && !(Settings.Settings.RepairAppConfig() && Config.OpenConfigFile(Config.ConfigFile.AppConfig)))
            {
                KilledInConstructor = true;
                return;
            }
            Config.OpenConfigFile(Config.ConfigFile.System);
            CmLog.Init();
            LogCheck.Check(LogCheck.CheckType.Startup);
            CommonDefs.Init();
            DeviceTypes.Init();
            NetUtil.Init();
            CMSecurity.Init();
            Settings.Settings.GuiThreadSynchronizingObject = this;
            DeviceTools.Init(this);
            SystemConfigCollection.Init(this);

            Text = Translator.Translate("ConfigManagerMainWindow", "Configuration Manager") + " " + Application.ProductVersion;
            Width = 1280;
            Height = 800;
            StartPosition = FormStartPosition.CenterScreen;

            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top };
            m_save = new ToolStripButton(tr("Save")) { Enabled = false };
            m_save.Click += (s, e) => Save();
            m_firmwareUpdate = new ToolStripButton(tr("Firmware update")) { Visible = false };
            m_firmwareUpdate.Click += (s, e) => AbortFirmwareUpdates();
            m_busy = new ToolStripProgressBar { Style = ProgressBarStyle.Marquee, Visible = false };
            // the device list into and out of the system database as CSV (the export takes the selected tab's tree)
            ToolStripButton importCsv = new ToolStripButton(tr("Import devices"));
            importCsv.Click += (s, e) => { using (var dialog = new ImportCsvToDatabaseDialog()) dialog.ShowDialog(this); };
            ToolStripButton exportCsv = new ToolStripButton(tr("Export devices"));
            exportCsv.Click += ExportCsv;
            // the selected tab's devices as a table of the values of one device page (TryGetGridView)
            m_tableView = new ToolStripButton(tr("Table view")) { CheckOnClick = true };
            m_tableView.CheckedChanged += (s, e) => ShowTableView(m_tableView.Checked);
            // the snapshots of the selected (or all) devices (closed with the window)
            ToolStripButton snapshots = new ToolStripButton(tr("Snapshots"));
            snapshots.Click += (s, e) => SnapshotListDialog.ShowSnapshotListDialog();
            // the device communication log (CmLog feeds it while it is open; closed with the window)
            ToolStripButton logViewer = new ToolStripButton(tr("Communication log"));
            logViewer.Click += (s, e) => LogViewer.Instance.Show();
            toolStrip.Items.AddRange(new ToolStripItem[] { m_save, importCsv, exportCsv, m_tableView, snapshots, logViewer, m_firmwareUpdate, m_busy });

            StatusStrip statusStrip = new StatusStrip { Dock = DockStyle.Bottom };
            m_status = new ToolStripStatusLabel();
            statusStrip.Items.Add(m_status);

            SplitContainer split = m_split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            GlobalState.Instance.MainViewConfig = m_config = new MainViewConfig { Dock = DockStyle.Fill };
            GlobalState.Instance.MainViewResource = m_resource = new MainViewResource(m_config) { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(m_resource);
            split.Panel2.Controls.Add(m_config);
            Controls.Add(split);
            split.SplitterDistance = 560; // once docked, so that the width it divides is the window's
            Controls.Add(toolStrip);
            Controls.Add(statusStrip);

            m_resource.SendStatusMsg += (i, msg) => UI(() => m_status.Text = msg);
            m_resource.LoadResource();
            MainStartup.Options.ConfigureWebAppHost();
        }

        private static string tr(string text)
        {
            return Translator.Translate("ConfigManagerMainWindow", text);
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TestProcessor.End(TPTestEn.StartApp);
            // first: the fixed root holds the --device devices and, when it opens, takes the device manager's ones
            var commandLineDevices = AddCommandLineDevices();
            SystemConfigCollection.ReplaceRootServerAndConnect();
            NetworkScanRcpPlusDevices.Init();
            if (Settings.Settings.ContinuousNetworkScan)
            {
                NetworkScanRcpPlusDevices.Scan();
            }
            m_resource.SetActiveView(CM_Resource.Devices, true);
            if (commandLineDevices.Count > 0)
            {
                m_resource.DeviceResourceView.Select(new IoTarget(commandLineDevices), string.Empty);
                // their rows selected too, as a click selects them, once the Devices tab lists them (the view's reload
                // takes its devices from the selected rows); the same targets again: the view selects nothing anew
                BeginInvoke(new Action(() => m_resource.DeviceResourceView.ShowSettings(commandLineDevices)));
            }
            if (!string.IsNullOrEmpty(MainStartup.Options.Page))
            {
                // after the pages' layout, which the config view sets two GUI-thread turns after the window exists
                BeginInvoke(new Action(() => BeginInvoke(new Action(() => m_config.SelectedConfigView?.TryNavigateToPage(MainStartup.Options.Page)))));
            }
            if (Settings.Settings.TelemetryEnabled)
            {
                TelemetryLogger.Instance.Open();
            }
            if (Settings.Settings.CheckAppUpdate)
            {
                CheckUpdate.Check(CheckUpdate.CheckTimeEn.DependOnSettings, CheckUpdate.ShowDialogEn.OnNewVersion);
            }
            await MainStartup.Options.WebAppHost.StartWebserver(m_config, m_config, m_resource, TelemetryLogger.Instance);
        }

        // --device / --url: these devices are opened and selected (the database root is fixed then and holds them).
        private List<IDevice> AddCommandLineDevices()
        {
            var devices = new List<IDevice>();
            foreach (string url in MainStartup.Options.Devices.Where(NetUtil.IsValidURL))
            {
                Url deviceUrl = new Url(url);
                // named by its address without the credentials the link may carry
                IDevice device = new RcppDevice(DeviceType.Unknown, deviceUrl.URL, deviceUrl);
                device.KeepDeviceInDeviceManagerWhileUnreachable = true;
                // seen, as the scan marks the devices it finds: the Devices tab lists it
                device.ZombieTTL = Device.ZombieTTL_Discovered;
                DeviceManager.Add(device);
                device.LoadInitialValues(LoadInitialValuesMode.All, null);
                devices.Add(device);
            }
            return devices;
        }

        // The button is shown while the firmware update queue runs (FirmwareUpdateQueue).
        private void AbortFirmwareUpdates()
        {
            if (TopMostMessageBox.Show(tr("Abort the running firmware updates?"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                GlobalState.Instance.ServiceProvider.GetService<IFirmwareUpdateQueue>()?.Abort();
            }
        }

        private void Save()
        {
            if (TryGetGridView(out GridView gridView))
            {
                gridView.Save();
                return;
            }
            m_resource.GetSelectedIResourceView()?.Save(false);
        }

        public void SetSaveButtonState(bool enabled)
        {
            UI(() => m_save.Enabled = enabled);
        }

        public void SetSaveButtonActive(bool active)
        {
            UI(() => m_busy.Visible = active);
        }

        public void ShowFWUpdateButton(bool show)
        {
            UI(() => m_firmwareUpdate.Visible = show);
        }

        /// <summary>The table view of the devices, while the tool bar's "Table view" shows it.</summary>
        public bool TryGetGridView(out GridView gridView)
        {
            gridView = m_gridView?.m_treeView;
            return gridView != null;
        }

        /// <summary>Turns the selected tab's device tree into the table (its pages hidden) or back.</summary>
        internal void ShowTableView(bool show)
        {
            if (m_gridView != null)
            {
                m_gridView.m_treeView.ReleaseTree();
                m_gridView.Dispose();
                m_gridView = null;
            }
            Controls.IFormsResourceView view = m_resource.GetFormsIResourceView();
            if (show && view?.Tree != null)
            {
                m_gridView = new DynLayout.GridView.GridView(view) { Dock = DockStyle.Top };
                m_split.Panel1.Controls.Add(m_gridView);
            }
            m_split.Panel2Collapsed = m_gridView != null;
        }

        // The table view exports the values of its page for the chosen devices, else the device list.
        private void ExportCsv(object sender, EventArgs e)
        {
            if (m_gridView == null)
            {
                DeviceTreeCSV.Export(sender, e);
                return;
            }
            using (var dlg = new Controls.DynLayout.GridView.ExportSettingsDialog(MainViewResource.PageNames[m_resource.GetSelectedResource()], Config.GetExportDatabasePath(), false))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    var csv = new GridViewCSV(m_gridView, m_resource.GetFormsIResourceView(), System.Threading.CancellationToken.None, dlg.Encoding, dlg.ColumnDelimiter, dlg.DecimalPointDelimiter);
                    csv.ExportData(dlg.DeviceSelection, dlg.FileName);
                }
            }
        }

        private void UI(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (m_closed || KilledInConstructor)
            {
                return;
            }
            // The databases close asynchronously: the window closes when they are done.
            e.Cancel = true;
            if (m_closing)
            {
                return;
            }
            if (m_config.SelectedConfigView != null && m_config.SelectedConfigView.CheckChangedValues()
                && TopMostMessageBox.Show(tr("There are unsaved changes. Close anyway?"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            m_closing = true;
            LogCheck.Check(LogCheck.CheckType.Shutdown);
            TestProcessor.Begin(TPTestEn.StopApp);
            GlobalState.Instance.IsShutdown = true;
            GlobalState.Instance.SendShutdownEvent(this, EventArgs.Empty);
            SnapshotListDialog.CloseSnapshotListDialog();
            LogViewer.Close();
            ConfigXmlLibBuilderDialog.CloseConfigXmlLibBuilderDialog();
            m_resource.SaveSettings();
            m_resource.Shutdown();
            NetworkScanRcpPlusDevices.Shutdown();
            (MainStartup.Options.WebAppHost?.WebServer as IDisposable)?.Dispose();
            SystemConfigCollection.Shutdown(() => BeginInvoke(new Action(FinishClosing)));
        }

        // A window destroyed from outside (X11 DestroyWindow, not the close box) gets no FormClosing, and the message
        // loop's quit message goes to the destroyed window: the window's handle is made again (unseen) for the
        // shutdown's calls and the quit message, the shutdown runs as on closing, and then the message loop ends.
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            if (!m_closed && !RecreatingHandle && !Disposing)
            {
                m_destroyed = true;
                Application.Idle += CloseDestroyedWindow;
            }
        }

        private void CloseDestroyedWindow(object sender, EventArgs e)
        {
            Application.Idle -= CloseDestroyedWindow;
            Visible = false;
            CreateHandle();
            OnFormClosing(new FormClosingEventArgs(CloseReason.UserClosing, false));
        }

        private void FinishClosing()
        {
            CmLog.Shutdown();
            Config.Shutdown();
            GlobalState.Instance.Dispose();
            m_closed = true;
            if (m_destroyed)
            {
                Application.ExitThread();
                return;
            }
            Close();
        }
    }
}
