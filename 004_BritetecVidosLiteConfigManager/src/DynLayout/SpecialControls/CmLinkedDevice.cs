/*
 * Configures, for each selected video device, the link to a second device. The control can show,
 * scan for, connect or disconnect that linked device. LoadValues reads the link values of every
 * device through value forwarder tasks. Once all replies are in,
 * ProcessReceivedValuesFromValueForwarder fills one ValueCollection per device and InitGUI shows
 * them. Connect and Disconnect store the target values in that collection and start a two-stage
 * save: SaveValues writes the network settings, then SaveValuesS2 writes a bind record.
 * CheckSavedValues reads each entry's SaveStage to decide whether to report an error, start stage
 * two, or reload everything. Discover runs one HTTP download task per device and fills the edit
 * dialog from the discovery data it receives.
 */
using CommandLine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.DynLayout.Attributes;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using static Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferTask;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using static Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The control's value type is plain object, because the real state lives in
    /// m_deviceValueCollection and not in a single control value.
    /// </summary>
    public class CmLinkedDevice : DynControlManager<object>
    {
        #region --------------- Class management, ClassInfo --------------------------

        /// <summary>
        /// Built once by GetClassInfo and shared by every instance.
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// Device classes
        /// </summary>
        private List<IDevice> m_devices;

        /// <summary>
        /// Id's of the controls
        /// </summary>
        public class CIDs
        {
            /// <summary>
            /// Keys of the slave controls that GetSlave looks up. LinkInfo is the clickable info
            /// line, and the next five show the linked device's details.
            /// </summary>
            public const string LinkInfo = "LinkInfo";

            public const string DeviceType = "DeviceType";
            public const string DeviceName = "DeviceName";
            public const string Firmware = "Firmware";
            public const string IpAddress = "IpAddress";
            public const string MACAddress = "MACAddress";

            public const string Connect = "Connect";
            public const string Disconnect = "Disconnect";

            /// <summary>
            /// These keys belong to the connect dialog and its fields. EditDialog is matched in
            /// RegisterControl and DeregisterControl to attach or detach the dialog's event
            /// handlers.
            /// </summary>
            internal const string EditDialog = "EditDialog";

            internal const string EditIpAddress = "EditIpAddress";
            internal const string EditPort = "EditPort";
            internal const string EditUserName = "EditUserName";
            internal const string EditPassword = "EditPassword";

            internal const string EditScan = "EditScan";
            internal const string EditConnect = "EditConnect";
            internal const string EditCancel = "EditCancel";
        }

        /// <summary>
        /// Deregisters the parent control.
        /// </summary>
        /// <param name="iDynControl">The control</param>
        /// <param name="attibuteName">The name of the attribute</param>
        /// <param name="key">The key for the control to register from the platform dictionary.</param>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            // The handlers are detached only when the dialog being removed is the one stored, so
            // removing another dialog under the same key leaves the current handlers in place.
            if (key == CIDs.EditDialog && m_editDialog == (iDynControl as DynDialog))
            {
                m_editDialog.DControl.Shown -= EditDialogShown;
                m_editDialog.DControl.FormClosed -= EditDialogClosed;
                m_editDialog = null;
            }
        }


        /// <summary>
        /// Registers the control as parent control.
        /// </summary>
        /// <param name="iDynControl">The parent control.</param>
        /// <param name="attibuteName">The name of the attribute</param>
        /// <param name="key">The key for the control to register from the platform dictionary.</param>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            
            if (key == CIDs.EditDialog)
            {
                m_editDialog = iDynControl as DynDialog;

                // Removing the handlers before adding them means a repeated registration of the
                // same dialog still leaves exactly one Shown handler and one FormClosed handler.
                m_editDialog.DControl.Shown -= EditDialogShown;
                m_editDialog.DControl.FormClosed -= EditDialogClosed;

                m_editDialog.DControl.Shown += EditDialogShown;
                m_editDialog.DControl.FormClosed += EditDialogClosed;
            }
        }

        /// <summary>
        /// Executes when the value has been changed.
        /// </summary>
        /// <param name="iDynControl">The control.</param>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // All the slaves act as buttons or inputs of this one manager. Their key decides which
            // action runs.
            switch (GetKey(iDynControl))
            {
                case CIDs.LinkInfo:
                    // The info line opens the error table when any device's save ended in
                    // StageError, and the overview table otherwise.
                    if (m_deviceValueCollection.ReadWriteError)
                    {
                        ShowErrorDialog();
                    }
                    else
                    {
                        ShowInfoDialog();
                    }
                    break;

                case CIDs.Connect:
                    ShowEditDialog();
                    break;

                case CIDs.Disconnect:
                    Disconnect();
                    break;

                case CIDs.EditIpAddress:
                    CheckEditConnectControl();
                    break;

                case CIDs.EditScan:
                    Discover();
                    break;

                case CIDs.EditConnect:
                    // Connect closes the dialog with OK, and ShowEditDialog then saves its address and account.
                    m_editDialog.DControl.DialogResult = DialogResult.OK;
                    break;
            }

            // Cleared for every key, so none of these actions leaves the control marked as
            // changed.
            IsValueChanged = false;
        }

        /// <summary>
        /// Gets the class information.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Create control
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmLinkedDevice();
        }

        /// <summary>
        /// Create dialog control
        /// </summary>
        public static IDynControl CreateDynControlParams()
        {
            return new CmLinkedDevice();
        }

        /// <summary>
        /// Gets the class info
        /// </summary>
        /// <returns>The class info</returns>
        public static ClassInfo GetClassInfo()
        {
            // Lazy creation: the first call builds the info, and every later call returns the same
            // static object.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmLinkedDevice");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);

                // The desktop factory and the web factory both point to CreateDynControl, so both
                // create the same control class.
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #endregion

        /// <summary>
        /// Loads the values.
        /// </summary>
        public override void LoadValues()
        {
            // Without a device list nothing is loaded, and the current state and GUI stay as they
            // are.
            if ((Info.IDynParentControl.IResourceView.Targets.Devices) == null ) { return; }
            // Reset empties the per-device collection and the linked count before the new read, so
            // no entry from an earlier load survives.
            Reset();

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            // While loading, only the placeholder text is shown. The detail fields and both
            // buttons are hidden until InitGUI decides which ones to show.
            SetInfoLineContent(tr("Loading..."), "");
            SetConnectedDevicesControlsVisible(false);

            GetSlave(CIDs.Connect).Visible = false;
            GetSlave(CIDs.Disconnect).Visible = false;

            BeginLoad(1);
            // Every device gets the same four read requests. The first has a last argument of
            // 10000 and the others 5000.
            var L_valueList = new List<ForwarderValue>()
            {
                new ForwarderValue((OpCode)223480880, 0, 1, 1000 * 10),
                new ForwarderValue((OpCode)222957616, 0, 1, 1000 * 5),
                new ForwarderValue((OpCode)223019568, 0, 1, 1000 * 5),
                new ForwarderValue((OpCode)223216176, 0, 1, 1000 * 5),
            };

            // Each task is created and then left to itself. Its result comes back through
            // ValueForwarderDoneRead, once per device.
            foreach (var idevice in m_devices)
            {
                new ValueForwarderLoadTask(this, idevice, L_valueList, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        /// <summary>
        /// Saves the values.
        /// </summary>
        public override void SaveValues()
        {
            // Stage one of the save. Every entry is set to Stage_Settings before its writes go
            // out, so CheckSavedValues can tell when all devices have reached this stage.
            BeginSave();

            foreach (var kv in m_deviceValueCollection)
            {
                kv.Value.SaveStage = SaveStageEn.Stage_Settings;

                // 1. RTSP reset
                m_requestCount++;
                // Each write increments m_requestCount. The options from GetValueOptions carry the
                // device, which RWError uses to send a failure to the matching entry.
                kv.Key.WriteDeviceValue((OpCode)223216177, 0, 1, GetValueOptions());

                // 2. IP Address
                m_requestCount++;
                // The address is per device: it is a discovered address or one typed address, and
                // it is empty after Disconnect.
                kv.Key.WriteDeviceValue((OpCode)222957617, 0, kv.Value.SaveIpAddress, GetValueOptions());

                // 4. Port
                m_requestCount++;
                // The port, unlike the address, is a single value shared by all devices in the
                // collection.
                kv.Key.WriteDeviceValue((OpCode)223019569, 0, m_deviceValueCollection.SavePort, GetValueOptions());
            }
            EndSave();
        }

        /// <summary>
        /// SaveStage-Step 2.
        /// </summary>
        public void SaveValuesS2()
        {
            // Stage two writes the bind record only for devices that have one. The others go
            // straight to Stage_Finished, for example all devices after Disconnect.
            BeginSave();

            foreach (var kv in m_deviceValueCollection)
            {
                if(kv.Value.SaveLinkedDeviceBind != null)
                {
                    kv.Value.SaveStage = SaveStageEn.Stage_Bind;

                    // 5. Secure connection
                    m_requestCount++;
                    // The bind object is sent as a byte array built from the user name and
                    // password entered in the dialog.
                    kv.Key.WriteDeviceValue((OpCode)223415345, 0, kv.Value.SaveLinkedDeviceBind.ToByteArray(), GetValueOptions());
                }
                else
                {
                    kv.Value.SaveStage = SaveStageEn.Stage_Finished;
                }
            }
            // EndSave reports the save once the bind records are written (at once when none is),
            // and OnValuesSaved then starts the reload.
            EndSave();
        }

        /// <summary>
        /// Executes if values have been saved.
        /// </summary>
        protected override void OnValuesSaved()
        {
            // A frozen control ignores save notifications.
            if(State == ControlState.Freeze)
            {
                return;
            }

            CheckSavedValues();
        }

        /// <summary>
        /// Executes if read/write error has occurred.
        /// </summary>
        /// <param name="id">The id of the written value.</param>
        /// <param name="vo">The Value-Options will help to dispatch the error to its corresponding device.</param>
        public override void RWError(string id, ValueOptions vo)
        {
            // A frozen control ignores errors, and so does an error for a device that is not in
            // the collection.
            if (State == ControlState.Freeze) { return; }
            if (!m_deviceValueCollection.TryGetValue(vo.Device, out ValueCollection value)) { return; }

            // Marking the entry StageError takes it out of the normal progress counts in
            // CheckSavedValues and makes DeviceValueCollection.ReadWriteError true.
            value.SaveStage = SaveStageEn.StageError;
            value.SaveErrorMessage = vo.ErrorMessage;

            CheckSavedValues();
        }

        public override void Reset()
        {
            // Also sets SavePort back to 0 through DeviceValueCollection.Clear, and sets the
            // linked count to zero.
            base.Reset();

            m_deviceValueCollection.Clear();
            m_linkedItemCount = 0;
            m_loadError = false;
        }

        /// <summary>
        /// Called from the value forwarder when the values of a device have been read.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="args">The received values</param>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Called once per device task. Nothing is checked until the count of replies equals
            // the number of devices.
            if (State == ControlState.Freeze) { return; }

            foreach (var kv in args.Values)
            {
                if (kv.Value.RcpPlusValueStatus.ReceiveError > 0 && kv.Key != 3410)
                {
                    m_loadError = true;
                }
            }

            ReceivedCount++;
            if (ReceivedCount == m_devices.Count)
            {
                bool error = m_loadError;
                if (error) { ReadWriteError = true; }

                foreach (var idevice in m_devices)
                {
                    if (error) { continue; }

                    foreach (var kv in args.Values)
                    {
                        // A receive error on any key except 3410 counts as a failure. A failure on
                        // 3410 alone still lets processing go on, and that device's
                        // LinkedDeviceInfo then stays null if no value was read.
                        if (kv.Value.RcpPlusValueStatus.ReceiveError > 0 && kv.Key != 3410)
                        {
                            ReadWriteError = true;
                            error = true;
                        }
                    }
                }

                // On error, the group shows an error and InitGUI never runs, so the buttons stay
                // hidden as LoadValues left them.
                if (error)
                {
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }

                ProcessReceivedValuesFromValueForwarder();
            }
        }

        /// <summary>
        /// Progress of one device through the two-stage save, stored per entry in SaveStage.
        /// StageError is -1, outside the normal sequence.
        /// </summary>
        public enum SaveStageEn
        {
            None,
            Stage_Settings,
            Stage_Bind,
            Stage_Finished,

            StageError = -1
        }
        #region --------------- Logic ------------------------------------------------

        /// <summary>
        /// Maps each device to its ValueCollection. It holds the read values, the discovery result
        /// and the values waiting to be saved.
        /// </summary>
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        /// <summary>
        /// Device values class.
        /// Extended ValueCollectionBase class.
        /// </summary>
        private class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// LinkedDeviceInfo comes from the loaded link value. LinkedDeviceDiscoverInfo comes
            /// from a scan. SaveLinkedDeviceBind is null when no bind should be written in stage
            /// two.
            /// </summary>
            public ConfLinkedDeviceDiscover LinkedDeviceInfo;
            public ConfLinkedDeviceDiscover LinkedDeviceDiscoverInfo;
            public ConfLinkedDeviceBind SaveLinkedDeviceBind;

            public string IpAddress { get; set; } = "";
            public ushort Port { get; set; }
            /// <summary>
            /// Protocol defaults to 1 and is replaced only if the device returns value 3406.
            /// </summary>
            public ushort Protocol { get; set; } = 1;
            public string User { get; set; } = "";

            /// <summary>
            /// Starts as None and is moved on by SaveValues, SaveValuesS2 and RWError.
            /// </summary>
            public SaveStageEn SaveStage { get; set; }
            public string SaveIpAddress { get; set; } = "";
            public string SaveErrorMessage { get; set; } = "";
        }

        private class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// One port for all devices. It is set by the edit dialog or to 443 by Disconnect.
            /// </summary>
            public ushort SavePort { get; set; }

            /// <summary>
            /// True as soon as any entry is in StageError. Unlike the control's own ReadWriteError
            /// flag, it reflects only save results.
            /// </summary>
            public bool ReadWriteError
            {
                get
                {
                    foreach (var kv in this)
                    {
                        if (kv.Value.SaveStage == SaveStageEn.StageError)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Also sets the shared port back to 0, so a new load starts with no port left over.
            /// </summary>
            public override void Clear()
            {
                base.Clear();
                SavePort = 0;
            }
        }

        /// <summary>
        /// Dictionary for tasks to handle the HTTP discover process
        /// </summary>
        private Dictionary<IDevice, HttpNetworkDataTransferTask> m_tasks = new Dictionary<IDevice, HttpNetworkDataTransferTask>();

        /// <summary>
        /// Constructor
        /// </summary>
        public CmLinkedDevice()
        {
            // The generic value of the base class is only a placeholder object.
            m_control = new object();
        }


        /// <summary>
        /// Reads the device values directly from each device rather than from the callback
        /// arguments. A missing value leaves the default of that field in place.
        /// </summary>
        private void ProcessReceivedValuesFromValueForwarder()
        {
            foreach (var device in m_devices)
            {
                // CreateAddValueCollection gives each device its entry in the collection, which
                // the later save and dialog code iterate.
                var value = m_deviceValueCollection.CreateAddValueCollection(device);

                // Value 3410 is parsed as a ConfLinkedDeviceDiscover, 3402 and 3405 as strings,
                // and 3403 and 3406 as UInt16.
                var lv = device.GetDeviceValue(3410);
                if (lv != null)
                {
                    value.LinkedDeviceInfo = new ConfLinkedDeviceDiscover(lv.GetByteArray());
                }

                lv = device.GetDeviceValue(3402);
                if (lv != null)
                {
                    value.IpAddress = lv.GetString();
                }

                lv = device.GetDeviceValue(3403);
                if (lv != null)
                {
                    value.Port = lv.GetUInt16();
                }

                lv = device.GetDeviceValue(3406);
                if (lv != null)
                {
                    value.Protocol = lv.GetUInt16();
                }

                lv = device.GetDeviceValue(3405);
                if (lv != null)
                {
                    value.User = lv.GetString();
                }
            }
            // The GUI is filled only after every device's values are stored, because InitGUI
            // counts linked devices across the whole collection.
            InitGUI();
        }

        int m_linkedItemCount = 0;

        /// <summary>
        /// Set when any device reply of the current load carries a receive error.
        /// </summary>
        bool m_loadError = false;

        /// <summary>
        /// Serializer for discovery responses, created once and reused.
        /// </summary>
        private static XmlSerializer s_cgiResponseSerializer;

        /// <summary>
        /// Adds one value per device to each detail control. A device without a valid link adds
        /// empty strings, so every control keeps one entry per device.
        /// </summary>
        private void InitGUI()
        {
            m_linkedItemCount = 0;

            var idcType = GetSlave(CIDs.DeviceType);
            var idcName = GetSlave(CIDs.DeviceName);
            var idcFirmware = GetSlave(CIDs.Firmware);
            var idcIpAddress = GetSlave(CIDs.IpAddress);
            var idcMac = GetSlave(CIDs.MACAddress);

            var idcConnect = GetSlave(CIDs.Connect);
            var idcDisconnect = GetSlave(CIDs.Disconnect);

            foreach (var value in m_deviceValueCollection.Values)
            {
                // A link counts only when LinkedDeviceInfo exists and reports IsValid.
                bool valid = false;

                if (value.LinkedDeviceInfo != null &&
                    value.LinkedDeviceInfo.IsValid)
                {
                    idcType.AddValue("", value.LinkedDeviceInfo.FriendlyName);
                    idcName.AddValue("", value.LinkedDeviceInfo.UnitName);
                    idcFirmware.AddValue("", VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable,
                        ConvertArray.ToBinAscii(value.LinkedDeviceInfo.SwVersion), true, true));
                    idcIpAddress.AddValue("", value.LinkedDeviceInfo.IPAddressV4);
                    idcMac.AddValue("", value.LinkedDeviceInfo.MacAddress);

                    valid = true;
                    m_linkedItemCount++;
                }

                if (!valid)
                {
                    idcType.AddValue("", "");
                    idcName.AddValue("", "");
                    idcFirmware.AddValue("", "");
                    idcIpAddress.AddValue("", "");
                    idcMac.AddValue("", "");
                }
            }

            // The buttons depend on how many devices are linked. With 0, only Connect shows. With
            // 1, only Disconnect. With 2 or more, both show and the info line opens the overview
            // table.
            switch (m_linkedItemCount)
            {
                case 0:
                    SetInfoLineContent(tr("Currently no device connected"), "");

                    idcConnect.Visible = true;
                    idcConnect.SetAttribute("name", tr("Connect"));
                    idcDisconnect.Visible = false;
                    break;

                // This case is chosen by the number of linked devices, not by the number of
                // selected devices: 3 devices with one valid link also land here.
                case 1:
                    SetInfoLineContent(tr("Connected device"), "information", true);

                    idcConnect.Visible = false;
                    idcDisconnect.Visible = true;
                    break;

                default:
                    SetInfoLineContent(tr("Multiple devices connected. Click for details."), "information", true);

                    idcConnect.Visible = true;
                    idcDisconnect.Visible = true;
                    break;
            }

            // The detail fields are shown only when at least one device has a valid link.
            SetConnectedDevicesControlsVisible(m_linkedItemCount > 0);

            // The value-received event is sent only after the GUI is filled.
            SendEventValueReceived();
        }

        /// <summary>
        /// Counts entries per SaveStage and decides what happens next. Example with 3 devices: all
        /// in Stage_Settings gives sS1C = 3 and starts stage two. One error and two in Settings
        /// gives 1 + 0 + 2 = 3 and shows the error.
        /// </summary>
        private void CheckSavedValues()
        {
            var saveStageCount = new Dictionary<SaveStageEn, int>();

            foreach (var kv in m_deviceValueCollection)
            {
                if (saveStageCount.ContainsKey(kv.Value.SaveStage))
                {
                    saveStageCount[kv.Value.SaveStage] = saveStageCount[kv.Value.SaveStage] + 1;
                }
                else
                {
                    saveStageCount[kv.Value.SaveStage] = 1;
                }
            }

            // Stages that never occur count as 0, so the sums below need no null checks.
            if(!saveStageCount.TryGetValue(SaveStageEn.StageError, out var sEC)) { sEC = 0;}
            if (!saveStageCount.TryGetValue(SaveStageEn.Stage_Settings, out var sS1C)) { sS1C = 0; }
            if (!saveStageCount.TryGetValue(SaveStageEn.Stage_Bind, out var sS2C)) { sS2C = 0; }
            if (!saveStageCount.TryGetValue(SaveStageEn.Stage_Finished, out var sFC)) { sFC = 0; }

            // An empty collection leaves the method without any action.
            if (saveStageCount.Count == 0) { return; }

            // An error is reported only once no entry is still in Stage_Bind. With 3 devices, one
            // error and one in Bind, the sum is 2 and nothing is shown yet.
            if(sEC > 0 && ((sEC + sS1C + sFC) == m_deviceValueCollection.Count))
            {// Error
                SetErrorMessage();
            }
            else if(sS1C == m_deviceValueCollection.Count)
            {// Init step 2
                // Stage two starts only when every entry has reached Stage_Settings. A single
                // error therefore stops the whole second stage.
                SaveValuesS2();
            }
            else if((sS2C + sFC) == m_deviceValueCollection.Count)
            {// Finished
                // When every entry is Bind or Finished, the initial values are reloaded for all
                // devices. InitialValuesReceivedTask then calls LoadValues again.
                DeviceManager.LoadInitialValues(m_devices, LoadInitialValuesMode.All, InitialValuesReceivedTask);
            }
        }

        /// <summary>
        /// Disconnects all devices from their linked devices
        /// </summary>
        private void Disconnect()
        {
            // Disconnect writes an empty address, a port of 443 and no bind record for every
            // device, and then uses the normal two-stage save.
            m_deviceValueCollection.SavePort = 443;

            foreach (var kv in m_deviceValueCollection)
            {
                // A null bind makes SaveValuesS2 mark the entry Stage_Finished without a second
                // write.
                kv.Value.SaveIpAddress = "";
                kv.Value.SaveLinkedDeviceBind = null;
            }

            SaveValues();
        }

        /// <summary>
        /// Scans a device with given ip address.
        /// </summary>
        private void Discover()
        {
            // Scan and Connect stay disabled until EditDialogScanFinished turns Scan back on and
            // recalculates Connect.
            SetEditInfo(tr("Scanning for device..."), ControlStatus.Disabled);
            GetSlave(CIDs.EditScan).AlwaysDisabled = true;
            GetSlave(CIDs.EditConnect).AlwaysDisabled = true;

            foreach (var device in m_devices)
            {
                // The device's live check is turned off with -1 during the download.
                // OnDiscoverTaskDone sets it to 10 when the task ends.
                device?.RcppDeviceClass?.Client?.setLiveCheckInterval(-1);

                // Each download has a two-minute limit and reads the discovery value through the
                // HTTP interface.
                var options = new NetworkDataTransferOptions(TimeSpan.FromMinutes(2))
                {
                    Mode = NetworkDataTransferOptions.ModeEn.Download,
                    UseNetClient = true,
                    UrlPath = "rcp.xml?command=0x0d50&type=P_OCTET&direction=READ" //CONF_LINKED_DEVICE_DISCOVER
                };

                // One task per device goes into m_tasks keyed by that device. The dictionary
                // throws if a device already has a task in it.
                var task = new HttpNetworkDataTransferTask(options, device, "CONF_LINKED_DEVICE_DISCOVER via HTTP " + device.URL.ID, true);
                m_tasks.Add(device, task);

                // The device is stored in the Tag so that the callback can find its entry.
                task.Tag = device;
                task.operationFinished += OnDiscoverTaskDone;
            }

            // All tasks are created before any of them starts, so m_tasks holds every task before
            // the first reply can remove one.
            m_tasks.Values.ToList().ForEach((task) => task.Start());
        }

        /// <summary>
        /// Called from tasks if task is done.
        /// </summary>
        /// <param name="urlID">URl of device</param>
        /// <param name="state">The state of the task</param>
        /// <param name="Tag">Tag of device</param>
        /// <param name="error">Error message if state is error</param>
        /// <param name="stream">The received data from the device on state done</param>
        private void OnDiscoverTaskDone(string urlID, StateEn state, object Tag, string error, MemoryStream stream)
        {
            // Callbacks whose Tag is not a device are ignored.
            if (!(Tag is IDevice device)) { return; }
            // The live check is set back for every completed task, also for errors and for tasks
            // no longer in the list.
            device.RcppDeviceClass?.Client?.setLiveCheckInterval(10);

            // Removing the task and detaching the handler means each task is handled only once.
            // When m_tasks is empty, all scans have finished.
            if (m_tasks.TryGetValue(device, out var task))
            {
                task.operationFinished -= this.OnDiscoverTaskDone;
                m_tasks.Remove(device);
            }
            else
            {// TASK DELETED FROM LIST BEFORE ANSWER RECEIVED
                return;
            }

            // A failed download sets ReadWriteError and shows the message on the address field.
            // The scan-finished step is then skipped, so Scan stays disabled.
            if (state == StateEn.Error)
            {
                ReadWriteError = true;
                SetEditInfo(tr("Error detecting devices"), ControlStatus.Error);
            }
            else if (state == StateEn.Done)
            {
                try
                {
                    // DTD processing is prohibited and no XmlResolver is set, so a response that
                    // contains a DTD throws and ends up in the catch block.
                    var settings = new XmlReaderSettings()
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };

                    {
                        using (XmlReader XR = XmlReader.Create(stream, settings))
                        {
                            // The response is read as an RcppCgiResponse, and its content bytes
                            // are parsed as ConfLinkedDeviceDiscover.
                            var xs = s_cgiResponseSerializer ?? (s_cgiResponseSerializer = new XmlSerializer(typeof(RcppCgiResponse), new XmlAttributeOverrides()));
                            RcppCgiResponse resp = (RcppCgiResponse)xs.Deserialize(XR);

                            var data = resp.GetContentAsBytes();

                            // The scan result is stored separately from LinkedDeviceInfo, so the
                            // loaded link data stays unchanged.
                            var value = m_deviceValueCollection.CreateAddValueCollection(device);
                            value.LinkedDeviceDiscoverInfo = new ConfLinkedDeviceDiscover(data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error while parsing or reading the data is shown with its exception
                    // message in the edit dialog.
                    ReadWriteError = true;
                    SetEditInfo(tr("Error processing device information: ") + ex.Message, ControlStatus.Error);
                }
            }
            // The dialog fields are filled only after the last task has finished and no error has
            // been seen.
            if (m_tasks.Count == 0 && !ReadWriteError)
            {
                EditDialogScanFinished();
            }
        }
        #endregion

        #region --------------- Helper Methods ---------------------------------------

        /// <summary>
        /// All texts are translated under the "CmLinkedDevice" context.
        /// </summary>
        private static string tr(string text)
        { return Translator.Translate("CmLinkedDevice", text); }

        /// <summary>
        /// Sets the text, icon and allows the info control to send an event on left click.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="icon">Icon</param>
        /// <param name="sendeventonclick">Event on left click</param>
        private void SetInfoLineContent(string text, string icon, bool sendeventonclick = false)
        {
            // Changes only the LinkInfo control and makes it visible every time.
            var idc = GetSlave(CIDs.LinkInfo);

            idc.SetAttribute("icon", icon);
            idc.Visible = true;
            idc.ValueString = text;

            // Only a clickable info line sends an event. OnValueChanged turns that event into the
            // overview or the error table.
            idc.SetAttribute("sendeventonclick", sendeventonclick.ToString());

            // With empty text the colour and cursor attributes stay as they were.
            if (!string.IsNullOrEmpty(text))
            {
                idc.SetAttribute("textforecolor", sendeventonclick ? "FF0000FF" : "FF000000");
                idc.SetAttribute("cursor", sendeventonclick ? "hand" : "default");
            }
        }

        /// <summary>
        /// Sets all controls, related to info about the linked device values, visible.
        /// </summary>
        /// <param name="visible">Flag if the device device values controls are visible.</param>
        private void SetConnectedDevicesControlsVisible(bool visible)
        {
            // Toggles the five detail controls together.
            GetSlave(CIDs.DeviceType).Visible = visible;
            GetSlave(CIDs.DeviceName).Visible = visible;
            GetSlave(CIDs.Firmware).Visible = visible;
            GetSlave(CIDs.IpAddress).Visible = visible;
            GetSlave(CIDs.MACAddress).Visible = visible;
        }

        /// <summary>
        /// Sets a device specific error message.
        /// </summary>
        private void SetErrorMessage()
        {
            // Only the first entry in StageError is shown on the info line. The line is clickable
            // and, through ReadWriteError, opens the table with all device errors.
            foreach (var kv in m_deviceValueCollection)
            {
                if (kv.Value.SaveStage == SaveStageEn.StageError)
                {
                    SetInfoLineContent(tr("Error:") + " " + kv.Value.SaveErrorMessage, "exclamation", true);

                    return;
                }
            }
        }

        /// <summary>
        /// Callback from DeviceManager for received initial values
        /// </summary>
        /// <param name="succeeded">Flag is succeeded or not</param>
        protected virtual void InitialValuesReceivedTask(bool succeeded)
        {
            // Reloads whether or not the initial values arrived, because the succeeded flag is not
            // checked.
            LoadValues();
        }

        /// <summary>
        /// Just shows a dialog to show the table info about the devices
        /// </summary>
        private void ShowInfoDialog()
        {
            // Builds a modal table with one row per device in the collection, and disposes it
            // after it closes.
            var dialog = new TreeViewDialog(false);
            dialog.Width = 1000;
            dialog.Text = tr("Connected devices overview");
            dialog.TreeListView.AddColumnHead("Host device", 25, false, true);
            dialog.TreeListView.AddColumnHead("Device type", 20, false, false);
            dialog.TreeListView.AddColumnHead("Device name", 22, false, false);
            dialog.TreeListView.AddColumnHead("Version", 8, false, false);
            dialog.TreeListView.AddColumnHead("IP address", 10, false, false);
            dialog.TreeListView.AddColumnHead("MAC address", 12, false, false);

            foreach (var kv in m_deviceValueCollection)
            {
                // The row title is the device name followed by its address in brackets.
                var node = new DBTreeListViewNode(kv.Key.Name + " (" + kv.Key.URL.IpAddress + ")");

                if (kv.Value.LinkedDeviceInfo != null &&
                    kv.Value.LinkedDeviceInfo.IsValid)
                {
                    node.AddCell(kv.Value.LinkedDeviceInfo.FriendlyName);
                    node.AddCell(kv.Value.LinkedDeviceInfo.UnitName);
                    node.AddCell(VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable,
                        ConvertArray.ToBinAscii(kv.Value.LinkedDeviceInfo.SwVersion), true, true));
                    node.AddCell(kv.Value.LinkedDeviceInfo.IPAddressV4);
                    node.AddCell(kv.Value.LinkedDeviceInfo.MacAddress);
                }
                else
                {
                    // Devices without a valid link get a dash in each of the five columns, so
                    // every row has the same number of cells.
                    node.AddCell("-");
                    node.AddCell("-");
                    node.AddCell("-");
                    node.AddCell("-");
                    node.AddCell("-");
                }

                dialog.TreeListView.AddNode(null, node);
            }

            // ShowDialog blocks until the user closes the table.
            dialog.ShowDialog();
            dialog.Dispose();
        }

        /// <summary>
        /// Shows error details
        /// </summary>
        private void ShowErrorDialog()
        {
            // Lists every device with its URL and its save result: the stored error message for
            // StageError and "Ok" otherwise.
            var dialog = new TreeViewDialog(false);
            dialog.Width = 1000;
            dialog.Text = tr("Error overview");
            dialog.TreeListView.AddColumnHead("Device name", 30, false, true);
            dialog.TreeListView.AddColumnHead("URL", 20, false, false);
            dialog.TreeListView.AddColumnHead("Status", 45, false, false);

            foreach (var kv in m_deviceValueCollection)
            {
                var node = new DBTreeListViewNode(kv.Key.Name);
                node.AddCell(kv.Key.URL.URL);

                if (kv.Value.SaveStage == SaveStageEn.StageError)
                {
                    node.AddCell(tr("Error: ") + kv.Value.SaveErrorMessage);
                }
                else
                {
                    node.AddCell(tr("Ok"));
                }

                dialog.TreeListView.AddNode(null, node);
            }

            dialog.ShowDialog();
            dialog.Dispose();
        }

        #endregion

        #region --------------- EditDialog -------------------------------------------

        /// <summary>
        /// Handle of the dialog to connect a device with its linked device.
        /// </summary>
        private DynDialog m_editDialog;

        /// <summary>
        /// Shows the dialog to connect a device with its linked device.
        /// </summary>
        private void ShowEditDialog()
        {
            // Does nothing while no dialog is registered under CIDs.EditDialog.
            if (m_editDialog != null)
            {
                m_editDialog.DControl.StartPosition = FormStartPosition.CenterParent;
                // The values are stored and saved only when the dialog returns OK.
                if (m_editDialog.Show() == DialogResult.OK)
                {
                    GetEditDialogControls(out var idcIpAddress, out var idcPort, out var idcUserName, out var idcPassword);

                    foreach (var kv in m_deviceValueCollection)
                    {
                        ValueCollection value = kv.Value;

                        // If the address field holds different values per device, each device
                        // keeps its own discovered address. Otherwise all of them get the single
                        // address typed in.
                        if (idcIpAddress.MultipleValue &&
                            value.LinkedDeviceDiscoverInfo != null)
                        {
                            value.SaveIpAddress = value.LinkedDeviceDiscoverInfo.IPAddressV4;
                        }
                        else
                        {
                            value.SaveIpAddress = idcIpAddress.ValueString;
                        }

                        if (!string.IsNullOrEmpty(value.SaveIpAddress) &&
                            value.SaveIpAddress != "0.0.0.0")
                        {
                            value.SaveLinkedDeviceBind = new ConfLinkedDeviceBind(idcUserName.ValueString, idcPassword.ValueString);
                        }
                        else
                        {
                            value.SaveLinkedDeviceBind = null;
                        }
                    }

                    // The port text is converted with GuardedConvert.ToUInt16 and shared by all
                    // devices in stage one.
                    m_deviceValueCollection.SavePort = GuardedConvert.ToUInt16(idcPort.ValueString, 10);

                    SaveValues();
                }
            }
        }

        /// <summary>
        /// Handle event for shown event of the dialog
        /// </summary>
        /// <param name="sender">Ths source</param>
        /// <param name="e">The event arguments</param>
        private void EditDialogShown(object sender, EventArgs e)
        {
            // Resets the fields with one slot per device and then adds one value per device for
            // the address, port, user name and an empty password.
            GetEditDialogControls(out var idcIpAddress, out var idcPort, out var idcUserName, out var idcPassword, true);

            foreach (var kv in m_deviceValueCollection)
            {
                var value = kv.Value;

                idcIpAddress.AddValue("", value.IpAddress);

                // A port of 0, meaning none was read, is shown as 443.
                if (value.Port != 0)
                {
                    idcPort.AddValue("", value.Port.ToString());
                }
                else
                {
                    idcPort.AddValue("", "443");
                }
                idcUserName.AddValue("", kv.Key.URL.Username);
                idcPassword.AddValue("", "");
            }

            // When the devices show different addresses, the address field is locked so that one
            // typed address cannot replace them all.
            if (idcIpAddress.MultipleValue)
            {
                idcIpAddress.AlwaysDisabled = true;
            }

            // Sets whether Connect is enabled based on the values just added.
            CheckEditConnectControl();
        }

        /// <summary>
        /// Handle event if discover process is done
        /// </summary>
        private void EditDialogScanFinished()
        {
            // Refills the fields from the scan results, with one entry per device in collection
            // order.
            GetEditDialogControls(out var idcIpAddress, out var idcPort, out var idcUserName, out var idcPassword, true);

            int discoverCount = 0;

            foreach (var kv in m_deviceValueCollection)
            {
                var value = kv.Value;

                if (value.LinkedDeviceDiscoverInfo != null &&
                   value.LinkedDeviceDiscoverInfo.IsValid)
                {
                    idcIpAddress.AddValue("", value.LinkedDeviceDiscoverInfo.IPAddressV4);
                    idcPort.AddValue("", value.LinkedDeviceDiscoverInfo.HttpsPort.ToString());
                    idcUserName.AddValue("", kv.Key.URL.Username);
                    idcPassword.AddValue("", "");

                    discoverCount++;
                }
                else
                {
                    idcIpAddress.AddValue("", "0.0.0.0");
                    idcPort.AddValue("", "443");
                    idcUserName.AddValue("", "");
                    idcPassword.AddValue("", "");
                }
            }

            // The warning appears as soon as one device was not found. With 3 devices and 2 found,
            // discoverCount is 2 and the warning still shows.
            if (discoverCount != m_deviceValueCollection.Count)
            {
                SetEditInfo(tr("Scan finished. No device found."), ControlStatus.Warning);
            }
            else
            {
                SetEditInfo(tr("Scan finished"), ControlStatus.Disabled);
            }
            // Scan is enabled again. Connect depends on the refilled address field.
            GetSlave(CIDs.EditScan).AlwaysDisabled = false;
            CheckEditConnectControl();
        }

        /// <summary>
        /// Handles dialog event on closed
        /// </summary>
        /// <param name="sender">Thie source</param>
        /// <param name="e">The event arguments</param>
        private void EditDialogClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shortcut to the controls of the dialog
        /// </summary>
        /// <param name="idcIpAddress"></param>
        /// <param name="idcPort"></param>
        /// <param name="idcUserName"></param>
        /// <param name="idcPassword"></param>
        /// <param name="reset"></param>
        private void GetEditDialogControls(out IDynControl idcIpAddress, out IDynControl idcPort, out IDynControl idcUserName, out IDynControl idcPassword, bool reset = false)
        {
            // Returns the four dialog fields by their keys.
            idcIpAddress = GetSlave(CIDs.EditIpAddress);
            idcPort = GetSlave(CIDs.EditPort);
            idcUserName = GetSlave(CIDs.EditUserName);
            idcPassword = GetSlave(CIDs.EditPassword);

            // With reset, each field is cleared and expects as many values as the collection has
            // devices, matching the one AddValue call per device made afterwards.
            if (reset)
            {
                idcIpAddress.Reset();
                idcPort.Reset();
                idcUserName.Reset();
                idcPassword.Reset();

                idcIpAddress.RequestCount = m_deviceValueCollection.Count;
                idcPort.RequestCount = m_deviceValueCollection.Count;
                idcUserName.RequestCount = m_deviceValueCollection.Count;
                idcPassword.RequestCount = m_deviceValueCollection.Count;
            }
        }

        /// <summary>
        /// Sets information status colors for the dialog.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="status"></param>
        private void SetEditInfo(string text, ControlStatus status)
        {
            // Dialog status messages are shown on the address field, with the same text used for
            // both text arguments.
            GetSlave(CIDs.EditIpAddress).SetStatus(status, text, text);
        }

        /// <summary>
        /// Enables/disables the connection button.
        /// Button must be enabled if: 
        /// - If the ip address control is disabled due a multi control selection (device index changed)
        /// - if valid ip address is given
        /// </summary>
        private void CheckEditConnectControl()
        {
            // The variable idcScan holds the Connect button, not the Scan button.
            var idcIpAddress = GetSlave(CIDs.EditIpAddress);
            var idcScan = GetSlave(CIDs.EditConnect);

            if (idcIpAddress.MultipleValue ||
                !string.IsNullOrEmpty(idcIpAddress.ValueString) && idcIpAddress.ValueString != "0.0.0.0")
            {
                idcScan.AlwaysDisabled = false;
            }
            else
            {
                idcScan.AlwaysDisabled = true;
            }
        }

        #endregion
    }
}
