/*
 * One device read from a row of a
 * CSV import file. The columns named by the header give its name, type, address (a whole
 * ConnectionString, or Protocol, IpAddress, User and Password), its folder path from the Site and
 * Level columns ("Site|Level 1|Level 2", the group path CsvDeviceGroupConverter turns into a group
 * ID) and further attributes. InitDeviceCreator prepares the DeviceCreator that adds it to the root
 * system configuration; deviceCreatorFinished reports its result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class CsvDevice
    {
        private static string tr(string text)
        {
            return Translator.Translate("CsvDevice", text);
        }

        public event Action<bool> deviceCreatorFinished;

        public string Name { get; private set; } = string.Empty;
        public string Type { get; private set; } = string.Empty;
        public Url URL { get; private set; }
        /// <summary>Folder path "Site|Level" while read, the group ID once CsvDeviceGroupConverter has run.</summary>
        public string Group { get; set; } = string.Empty;
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public int LineNumber { get; private set; }
        public DeviceCreator DeviceCreator { get; private set; }

        /// <summary>
        /// The device of one row, or null (after telling the user) when the row gives no address.
        /// deviceProtocol is used when the row has no Protocol column.
        /// </summary>
        public static CsvDevice Create(CsvHeader header, CsvItem item, string deviceProtocol)
        {
            var device = new CsvDevice { LineNumber = item.LineNumber };
            string connection = null, protocol = deviceProtocol, ip = null, user = null, password = null;
            var folders = new List<string>();
            for (int i = 0; i < header.HeaderItems.Count && i < item.Items.Count; i++)
            {
                string value = item.Items[i].Trim();
                CsvHeaderItem column = header.HeaderItems[i];
                switch (column.Type)
                {
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Site:
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Level:
                        if (value.Length > 0)
                            folders.Add(value);
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.DeviceName:
                        device.Name = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.DeviceType:
                        device.Type = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString:
                        connection = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Protocol:
                        if (value.Length > 0)
                            protocol = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.IpAddress:
                        ip = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.User:
                        user = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Password:
                        password = value;
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Attribute:
                    case CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined:
                        device.Attributes[column.Value] = value;
                        break;
                }
            }

            if (string.IsNullOrEmpty(connection) && !string.IsNullOrEmpty(ip))
            {
                string credentials = string.IsNullOrEmpty(user) ? string.Empty : user + (string.IsNullOrEmpty(password) ? string.Empty : ":" + password) + "@";
                connection = (string.IsNullOrEmpty(protocol) ? string.Empty : protocol.TrimEnd(':', '/') + "://") + credentials + ip;
            }
            if (string.IsNullOrEmpty(connection))
            {
                TopMostMessageBox.Show(string.Format(tr("Line {0}: the device has no address."), item.LineNumber), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            device.URL = new Url(connection);
            device.Group = string.Join("|", folders);
            return device;
        }

        /// <summary>
        /// Prepares the creator that adds the device to the root system configuration (started by the import). A
        /// server's store takes a device only once connected, as DeviceTools.NewDevice adds one there: its licensed
        /// channels count the device's video inputs; a refusal of the licence check is shown.
        /// </summary>
        public void InitDeviceCreator(bool connectToDevice)
        {
            ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            bool server = systemConfig.Type == SCDBType.Server;
            DeviceCreator = new DeviceCreator(systemConfig.ID, DeviceTypes.GetType(Type), URL, Group, false, connectToDevice || server, !server) { Name = Name, ShowLicenseErrorMsg = true };
            DeviceCreator.completed += OnCompleted;
        }

        private void OnCompleted(DeviceCreator creator, DCEventArgs e)
        {
            creator.completed -= OnCompleted;
            deviceCreatorFinished?.Invoke(e.Success);
        }
    }
}
