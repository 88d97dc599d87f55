/*
 * The context menu of the device trees (the Devices tab's and the System tab's): the device commands of
 * DeviceTools, FirmwareUploadManager and MaintenanceLog on the tree's selected devices. When the menu opens it
 * takes the selection and enables each command by the program's own check for it (AllDevicesOnline,
 * IsPossibleUploadCertificate, IsPossibleUploadStampingBitmap, IsPossibleDownloadMaintenanceLog); the commands of
 * one device take the first selected one.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class DeviceTreeContextMenu
    {
        /// <summary>
        /// Looks up each text under the "DeviceTreeContextMenu" translation context. Every item
        /// caption and the logo dialog title pass through it.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("DeviceTreeContextMenu", text);
        }

        /// <summary>Builds the menu of device commands and gives it to the tree.</summary>
        public static ContextMenuStrip Attach(DBTreeListView tree)
        {
            // The selection lives in these two captured locals. The Opening handler replaces them,
            // and every click lambda reads them when it runs, so a command acts on the selection
            // taken when the menu last opened, not on the state when the menu was built.
            ArrayList devices = new ArrayList();
            string databaseID = string.Empty;
            // This throws on an empty list. Every item that calls it (device info, live video and
            // the Tools, Logging and Web browser submenus) is enabled only when at least one
            // device is selected.
            IDevice First() => (IDevice)devices[0];
            IDevice[] All() => devices.Cast<IDevice>().ToArray();
            // Creates an item with a translated caption whose click runs the given action. Menu
            // below does the same for a submenu that holds the given items.
            ToolStripMenuItem Item(string text, Action action)
            {
                var item = new ToolStripMenuItem(tr(text));
                item.Click += (s, e) => action();
                return item;
            }
            ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
            {
                var menu = new ToolStripMenuItem(tr(text));
                menu.DropDownItems.AddRange(items);
                return menu;
            }

            var login = Item("Log in...", () => LogIn(devices, databaseID));
            var ping = Item("Ping", () => Array.ForEach(All(), DeviceTools.PingDevice));
            // Restart goes through the reboot confirmation first; when ConfirmReboot returns
            // false, nothing is sent.
            var restart = Item("Restart", () => { if (DeviceTools.ConfirmReboot()) DeviceTools.ResetDevice(All()); });
            var defaults = Item("Defaults", () => DeviceTools.SetHardwareToDefaults(All()));
            var factoryDefaults = Item("Factory defaults", () => DeviceTools.SetHardwareToFactoryDefaults(All()));
            var blink = Item("Blink LED", () => DeviceTools.BlinkPowerLed(All()));
            var reload = Item("Reload values", () => DeviceTools.ReloadInitialValues(All()));
            var info = Item("Device info...", () => DeviceTools.DeviceInfo(First()));
            var network = Item("Network settings...", () => DeviceTools.ShowNetworkSettingsDialog(devices, databaseID));
            var liveVideo = Item("Live video...", () => DeviceTools.ShowLiveVideoDialog(First()));
            var tools = Menu("Tools",
                Item("Console...", () => DeviceTools.StartDeviceConsole(All(), null)),
                Item("Telnet", () => DeviceTools.StartTelnetSession(First())),
                Item("Transparent data...", () => DeviceTools.StartTransparentDataServerDialog(First())),
                Item("Value viewer...", () => DeviceTools.ShowDeviceValueViewer(First())),
                Item("Write URLs to file...", () => DeviceTools.WriteURLsToFile(All())));
            // Kept in its own variable so the Opening handler can set its enabled state apart from
            // the rest of the Logging submenu.
            var maintenanceLog = Item("Download maintenance log...", () => MaintenanceLog.Download(devices, tree));
            var logging = Menu("Logging",
                Item("Watch RCP+ logging", () => DeviceTools.WatchRcpPlusLogging(First())),
                Item("Open RCP+ log file", () => DeviceTools.OpenRcpPlusLogFile(First())),
                Item("Open RCP+ log file converted", () => DeviceTools.OpenRcpPlusLogFileConverted(First())),
                Item("Open ONVIF log file", () => DeviceTools.OpenOnvifLogFile(First())),
                maintenanceLog);
            var web = Menu("Web browser",
                Item("Settings", () => DeviceTools.ShowSettingsInWebBrowser(First())),
                Item("Log export", () => DeviceTools.ShowLogExportInWebBrowser(First())),
                Item("Debug info", () => DeviceTools.ShowDebugInfoInWebBrowser(First())));
            // The Upload items are held separately because each gets its own enabled state, on top
            // of the state of the Upload submenu.
            var firmware = Item("Firmware...", () => FirmwareUpload.FirmwareUploadManager.ShowFirmwareUploadDialog(All()));
            var certificate = Item("Certificate...", () => DeviceTools.ShowUploadCertificatesDialog(devices, tree));
            var image = Item("Logo image...", () => DeviceTools.ShowUploadImageDialog(All(), tree, tr("Decoder Logo File Upload"), "logo"));
            var llm = Item("LLM...", () => DeviceTools.ShowUploadLLM(devices, tree));
            var stamping = Item("Stamping bitmap...", () => DeviceTools.ShowUploadStampingBitmap(devices, tree));
            var upload = Menu("Upload", firmware, certificate, image, llm, stamping);

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.AddRange(new ToolStripItem[] { login, ping, restart, defaults, factoryDefaults, blink, reload, new ToolStripSeparator(),
                info, network, liveVideo, tools, logging, web, upload });
            contextMenu.Opening += (s, e) =>
            {
                // Sorts the selected nodes, resolves them to target devices and fills databaseID
                // through the out parameter. A fresh ArrayList is built each time rather than the
                // old one being changed.
                devices = new ArrayList(tree.GetTargets(SystemConfig.SCUtil.Sort(tree.SelectedNodes), out databaseID).Devices.ToList());
                // Read and view commands need only a selection (any). Restart, defaults, blink,
                // network settings and the uploads need the AllDevicesOnline result for the whole
                // list (online).
                bool any = devices.Count > 0, online = DeviceTools.AllDevicesOnline(devices, false);
                foreach (ToolStripItem item in new ToolStripItem[] { login, ping, reload, info, liveVideo, tools, logging, web })
                    item.Enabled = any;
                foreach (ToolStripItem item in new ToolStripItem[] { restart, defaults, factoryDefaults, blink, network, upload, firmware, image, llm })
                    item.Enabled = online;
                // Certificate and stamping bitmap need online and also their own check on the
                // list.
                certificate.Enabled = online && DeviceTools.IsPossibleUploadCertificate(devices);
                stamping.Enabled = online && DeviceTools.IsPossibleUploadStampingBitmap(devices);
                // Maintenance log download ignores online and uses only its own check. It sits
                // inside Logging, so with no selection it cannot be reached anyway.
                maintenanceLog.Enabled = DeviceTools.IsPossibleDownloadMaintenanceLog(devices);
            };
            // Setting ContextMenuStrip makes the tree show this menu on right-click; the strip is
            // also returned to the caller.
            tree.ContextMenuStrip = contextMenu;
            return contextMenu;
        }

        // A refused login opens the dialog again with the reason, until every device logs in or the user cancels.
        private static void LogIn(ArrayList devices, string databaseID)
        {
            // error starts null, so the first dialog gets an empty message and a null error. Later
            // passes get the refusal text as both arguments.
            string error = null;
            while (DeviceTools.SetSessionAuthentication(devices, databaseID, error ?? string.Empty, error))
            {
                // Any device that is not Authenticated after the dialog counts as refused. For
                // example, if A and B are selected and only A logs in, refused is ["B"] and the
                // dialog reopens naming B.
                string[] refused = devices.Cast<IDevice>().Where(d => d.Status != DeviceStatus.Authenticated).Select(d => d.Name).ToArray();
                if (refused.Length == 0)
                    return;
                error = tr("Login refused (wrong user name or password):") + " " + string.Join(", ", refused);
            }
        }
    }
}
