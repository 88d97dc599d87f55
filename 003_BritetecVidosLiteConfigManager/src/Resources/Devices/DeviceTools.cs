/*
 * Static helpers that the configuration UI calls for device actions: creating devices and pools,
 * deleting devices and pools, session logins, opening browsers, consoles, log viewers and upload
 * dialogs, and yes/no checks that decide whether an action applies to a set of selected devices.
 * Creation and deletion are asynchronous: a helper builds a creator or destroyer object, keeps it
 * in a static list and finishes the work in a completion callback that unsubscribes itself and
 * drops the object. Init must run first so the one-shot reboot timer is wired to its handler;
 * ResetDevices then fills a locked queue that the handler drains. Session logins are tracked per
 * system-config ID in a static dictionary that IsSessionAuthenticationSet reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Callbacks;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Dialogs.UpdateAnalyze;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.Resources.Devices.Services;
using Britetec.VidosLite.ConfigManager.Resources.Devices.Services.FunctionalServices;
using Britetec.VidosLite.ConfigManager.Resources.Monitoring;
using Britetec.VidosLite.ConfigManager.Resources.NetworkScan;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Licenses;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.Shared.Utilities.Utility.Extensions;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    #region DeviceTools
    /// <summary>
    /// Every member is static, so the creator list, the pending removal list, the reboot queue and
    /// the session map are shared by every view that calls these helpers.
    /// </summary>
    public class DeviceTools
    {
        #region ============================================================ Variables ==============================================================
        private static ISynchronizeInvoke m_synchronizingObject;
        #endregion ============================================================ Variables ==============================================================

        #region ============================================================ Constants ==============================================================

        /// <summary>
        /// Public static fields rather than constants, so other code can reassign these default
        /// firmware folder paths at run time.
        /// </summary>
        public static string DefaultAmbarellaPath = @"\\10.30.20.30\Quantum\Produkte\Test\Ambarella\6.30";
        public static string DefaultOasisPath = @"\\10.30.20.30\Quantum\Produkte\Test\Oasis\5.92";
        public static string DefaultVIPXPath = @"\\10.30.20.30\Quantum\Produkte\Test\Vip_X\5.93";

        #endregion ============================================================ Constants ==============================================================

        #region ============================================================ tr() ===================================================================

        /// <summary>
        /// Passes the class name as the translation context, so every text in this class is looked
        /// up under one shared section.
        /// </summary>
        public static string tr(string text) 
        { 
            return Translator.Translate(nameof(DeviceTools),text);
        }
        /// <summary>
        /// Set once when the type is initialized, so it holds the translation that was active at
        /// first use of the class and does not follow a later language change.
        /// </summary>
        public static string s_Error = DeviceTools.tr("Error");

        #endregion ============================================================ tr() ===================================================================

        #region ============================================================ Methodes ===============================================================

        // Init
        public static void Init(ISynchronizeInvoke syncObject)
        {
            // The one-second interval is only a starting value; ResetDevices overwrites it with
            // the caller's delay before each start.
            m_synchronizingObject = syncObject;
            m_rebootTimer.Interval = 1000;
            // With AutoReset off the timer fires once per Start, so each delayed batch is reset
            // exactly one time. Subscribing here means Init must run before any delayed
            // ResetDevices call, or the queued devices are never reset.
            m_rebootTimer.AutoReset = false;
            m_rebootTimer.Elapsed += RebootTimer_Elapsed;
        }

        // BlinkPowerLed
        public static void BlinkPowerLed(IEnumerable<IDevice> devices)
        {
            // A null list is ignored without a message; the other bulk helpers below do the same.
            if (devices is null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Only authenticated devices get the write; devices that are offline or not logged
                // in are skipped without notice. The write sends the byte value 1 at index 0 with
                // default value options.
                if (device.Status == DeviceStatus.Authenticated)
                {
                    device.WriteDeviceValue(OpCodeMapping.msgRelElementResult, 0, (byte)1, new Utility.ValueOptions());
                }
            }
        }

        // ReloadInitialValues
        public static void ReloadInitialValues(IEnumerable<IDevice> devices)
        {
            if (devices is null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Unlike BlinkPowerLed there is no status filter, so a reload is requested for
                // every device in the list.
                device.LoadInitialValues();
            }
        }

        // ResetDevice
        public static void ResetDevice(IEnumerable<IDevice> devices)
        {
            if (devices is null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Each device in the list is reset in turn, with no confirmation and no status
                // check; ResetDevices below offers a delayed variant.
                device.ResetHardware();
            }
        }

        // SetHardwareToDefaults
        public static void SetHardwareToDefaults(IEnumerable<IDevice> devices)
        {
            if (devices is null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Applies the normal defaults to each device; the next helper calls the
                // factory-default variant instead.
                device.SetHardwareToDefaults();
            }
        }

        // SetHardwareToFactoryDefaults
        public static void SetHardwareToFactoryDefaults(IEnumerable<IDevice> devices)
        {
            if (devices is null)
            {
                return;
            }

            foreach (var device in devices)
            {
                // Same pattern as above, calling the factory-default reset on each device in
                // order.
                device.SetHardwareToFactoryDefaults();
            }
        }

        // NewDevice
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID)
        {
            // Dialog overload: showDialogs is true, so the DeviceEditor collects the URL, the type
            // and the recording flag. The returned creator is null when the editor is closed
            // without creating anything.
            return DeviceTools.NewDevice(systemConfigID, group, poolID, true, true, DeviceType.Unknown);
        }
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID,
                                              DeviceType deviceType, Url deviceURL, bool managedbyVRM, bool connectToDevice, DeviceCreator.CompletedEvent onCreated = null)
        {
            // Silent overload: showDialogs is false, so the creation handler runs once, at once,
            // with the given URL and type, and a duplicate ID throws an exception instead of
            // showing a message.
            return DeviceTools.NewDevice(systemConfigID, group, poolID, false, connectToDevice, deviceType, deviceURL, managedbyVRM, onCreated);
        }
        private static DeviceCreator NewDevice(string systemConfigID, string group, int poolID,
                                               bool showDialogs, bool connectToDevice = true, DeviceType deviceType = DeviceType.Unknown, Url deviceURL = null, bool managedbyVRM = false,
                                               DeviceCreator.CompletedEvent onCreated = null)
        {
            // An unknown config ID returns null before any dialog is shown.
            var systemConfig = SystemConfigCollection.Get(systemConfigID);
            if (systemConfig == null) { return null; }

            bool useMultipleDeviceAddition = false;
            bool forceVrmMode = false;

            // Server configs let the editor add several devices at once. When the config's own
            // device has ManagedRecordingInstance 2, single addition is used and the recording
            // flag is forced to 1 further down.
            if (systemConfig.Type == SCDBType.Server)
            {
                useMultipleDeviceAddition = true;
                if (systemConfig.Device != null && systemConfig.Device.ManagedRecordingInstance == 2)
                {
                    useMultipleDeviceAddition = false;
                    forceVrmMode = true;
                }
            }

            // Non-server configs create devices of unknown type, and their failures are shown by
            // OnCreateDeviceFinished. Server configs do not; they report outcomes back to the
            // editor instead.
            bool createUnknownDevice = true;
            if (systemConfig.Type == SCDBType.Server)
            {
                createUnknownDevice = false;
            }

            DeviceEditor deviceEditor = null;
            DeviceCreator deviceCreator = null;
            // The editor calls this handler through CreateAction, or it is called directly when no
            // dialog is used. It captures deviceURL, deviceType and managedbyVRM, so the values
            // read from the editor overwrite the parameters for the rest of the call.
            Action<object> CreateDeviceHandler = (val) =>
            {
                // The config is read again because the editor may have been open while the
                // collection changed; if the config is gone, nothing is created.
                systemConfig = SystemConfigCollection.Get(systemConfigID);
                if (systemConfig == null) { return; }

                if (showDialogs && deviceEditor != null)
                {
                    deviceURL = deviceEditor.URL;
                    deviceType = deviceEditor.DeviceType;
                }
                // Without a URL an empty Url is used, so the ID lookups below still have an object
                // to work on.
                if (deviceURL == null) { deviceURL = new Url(); }

                // A duplicate is found from three sources: a data-server entry keyed by the URL
                // ID, a system config matched by the URL, or a device with the same URL ID in this
                // config. Any one hit stops the creation.
                bool addressChecked = false;
                if (SystemConfigCollection.SystemDataServerDictionary.ContainsKey(deviceURL.ID))
                {
                    addressChecked = true;
                }
                if (SystemConfigCollection.GetByURL(deviceURL) != null)
                {
                    addressChecked = true;
                }

                SCDevice scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(deviceURL.ID);
                if (scDevice != null || addressChecked)
                {
                    string txt = DeviceTools.tr("Device with the following ID already exists:") + "\n" + deviceURL.ID;
                    // Error routing: a non-server config with the editor shows a modal box; a
                    // server config with the editor reports a failed result through the editor's
                    // finished handler; without a dialog the exception reaches the caller of
                    // NewDevice.
                    if (showDialogs && deviceEditor != null)
                    {
                        if (createUnknownDevice)
                        {
                            TopMostMessageBox.Show(txt, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            deviceEditor.OnCreateDeviceFinished(null, new DCEventArgs(false, txt));
                        }
                    }
                    else
                    {
                        throw new Exception(txt);
                    }
                    return;
                }

                deviceCreator = new DeviceCreator(systemConfig.ID, deviceType, deviceURL, group,
                                                  showDialogs, connectToDevice, createUnknownDevice);

                if (deviceCreator != null)
                {
                    deviceCreator.PoolID = poolID;

                    if (systemConfig.Type == SCDBType.Server)
                    {
                        if (showDialogs && deviceEditor != null)
                        {
                            managedbyVRM = deviceEditor.ManagedbyVRM;
                        }
                        // Worked example: forceVrmMode false and managedbyVRM true gives 1; both
                        // false gives 0. The flag is only set for server configs; other configs
                        // keep the creator's default.
                        deviceCreator.RecordingFlag = (byte)((forceVrmMode || managedbyVRM) ? 1 : 0);
                    }

                    // The static cleanup handler is attached first, then the caller's callback,
                    // then the editor's handler below; a multicast delegate runs them in that
                    // order.
                    deviceCreator.completed += OnCreateDeviceFinished;
                    if (onCreated != null)
                    {
                        deviceCreator.completed += onCreated;
                    }
                    deviceCreator.ShowLicenseErrorMsg = true;

                    // The list is created on first use and holds each running creator until
                    // OnCreateDeviceFinished removes it.
                    if (m_deviceCreator == null) m_deviceCreator = new List<DeviceCreator>();
                    m_deviceCreator.Add(deviceCreator);

                    if (deviceEditor != null && !createUnknownDevice)
                    {
                        deviceCreator.completed += deviceEditor.OnCreateDeviceFinished;
                    }

                    // Start comes after every handler is attached, so a creator that completes
                    // quickly still reaches all of them.
                    deviceCreator.Start();
                }
            };
            // ShowDialog blocks until the editor closes, and the handler runs from inside that
            // modal loop; the editor is disposed only after it returns.
            if (showDialogs)
            {
                deviceEditor = new DeviceEditor(useMultipleDeviceAddition, !createUnknownDevice);
                deviceEditor.CreateAction = CreateDeviceHandler;
                deviceEditor.ShowDialog();
                deviceEditor.Dispose();
            }
            else
            {
                CreateDeviceHandler(null);
            }

            // Returns the creator the handler built last, or null when none was built (duplicate,
            // cancel or missing config). In dialog mode that creator may already have completed.
            return deviceCreator;
        }
        /// <summary>
        /// Running creators are kept here so they stay referenced until their completed event
        /// removes them.
        /// </summary>
        private static List<DeviceCreator> m_deviceCreator = null;


        // NewPool
        public static void NewPool(string systemConfigID, string group, bool showDialog = true, string poolName = "")
        {
            // Pools exist only in server configs that have a pool collection. In dialog mode a
            // failed check returns silently; otherwise it throws with this text.
            string errorRemoteDBText = "Remote DB error";
            ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);
            if (systemConfig == null || systemConfig.Type != SCDBType.Server)
            {
                if (showDialog)
                {
                    return;
                }
                else
                {
                    throw new Exception(errorRemoteDBText);
                }
            }

            if (systemConfig.SCPoolCollection == null)
            {
                if (showDialog)
                {
                    return;
                }
                else
                {
                    throw new Exception(errorRemoteDBText);
                }
            }

            var scPool = new SCPool();

            // Builds a pools element holding one new pool element, created from the shared factory
            // document; the id attribute carries the proposed free ID.
            var xmlNode = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pools]);
            var xmlElement = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[scPool.NodeType] as string);
            xmlNode.AppendChild(xmlElement);

            // A negative free ID means no ID is left. It is checked after Create, so the pool
            // object is built but is never added.
            var freeID = systemConfig.SCPoolCollection.GetFreeID();
            xmlElement.SetAttribute("id", freeID.ToString());
            scPool.Create(xmlElement, systemConfig, true);

            if (freeID < 0)
            {
                var txt = DeviceTools.tr("Maximum number of pools has been reached.");
                if (showDialog)
                {
                    TopMostMessageBox.Show(txt, DeviceTools.tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    throw new Exception(txt);
                }
                return;
            }

            // The editor proposes a translated "Pool N" name from the new ID; closing the editor
            // with anything but OK disposes it and aborts.
            PoolEditor editor = null;
            if (showDialog)
            {
                editor = new PoolEditor();
                editor.PoolName = string.Format(DeviceTools.tr("Pool {0}"), scPool.ID);
                editor.ShowDialog();
                if (editor.DialogResult != DialogResult.OK)
                {
                    editor.Dispose();
                    return;
                }
            }
            // The name comes from the editor in dialog mode and from poolName otherwise. An empty
            // name falls back to "Pool " plus the ID, for example "Pool 3", which is not
            // translated, unlike the editor's proposal.
            scPool.Name = (showDialog && editor != null) ? editor.PoolName : poolName;
            if (scPool.Name.Length == 0)
            {
                scPool.Name = "Pool " + scPool.ID;
            }

            if (showDialog && editor != null)
            {
                editor.Dispose();
            }

            // Read again after the dialog, because the config may have been removed while the
            // editor was open; the same silent-or-throw rule applies.
            systemConfig = SystemConfigCollection.Get(systemConfigID);
            if (systemConfig == null)
            {
                if (showDialog)
                {
                    return;
                }
                else
                {
                    throw new Exception(errorRemoteDBText);
                }
            }

            if (systemConfig.SCPoolCollection == null)
            {
                if (showDialog)
                {
                    return;
                }
                else
                {
                    throw new Exception(errorRemoteDBText);
                }
            }


            // The free ID may have been taken while the editor was open. For example, if 4 was
            // proposed and 5 is now the free ID, the id attribute is rewritten to 5 and the pool
            // is updated before it is added.
            var freeIDCorrect = systemConfig.SCPoolCollection.GetFreeID();
            if (freeIDCorrect != freeID)
            {
                XmlElement clone = scPool.CurrentXML;
                clone.SetAttribute("id", freeIDCorrect.ToString());
                scPool.Update(clone, false);
            }

            // The pool is added first and Sync is called second, so the new pool is part of the
            // sync.
            systemConfig.SCPoolCollection.Add(scPool);
            systemConfig.SCPoolCollection.Sync();
        }

        // DeletePool
        public static void DeletePool(ISystemConfig systemConfig, int poolID)
        {
            // Unlike Delete, this always asks for confirmation, whatever the caller wants; any
            // answer other than Yes aborts before anything is touched.
            if (systemConfig == null)
            {
                return;
            }

            string txt = CommonDefs.DefaultWarningRemoveDevice;
            txt += "\n\n" + DeviceTools.tr("Do you want to continue?");
            DialogResult res = TopMostMessageBox.Show(txt, DeviceTools.tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (res != DialogResult.Yes)
            {
                return;
            }

            // Each pair links a live device object to its config entry. The device part is null
            // when neither lookup finds it, and Delete then removes only the config entry.
            var DevicesToRemove = new List<KeyValuePair<IDevice, SCDevice>>();

            foreach (var scDevice in systemConfig.SCDeviceCollection.Devices)
            {
                if (scDevice.PoolID == poolID)
                {
                    // Looks up by URL ID plus MAC first, then falls back to matching any of the
                    // URL's possible IDs.
                    IDevice device = DeviceManager.GetDeviceByUrlIDAndMacAddress(scDevice.URL.ID, scDevice.MAC);
                    if (device == null)
                    {
                        device = DeviceManager.GetDeviceByAllPossibleUrlID(scDevice.URL);
                    }
                    DevicesToRemove.Add(new KeyValuePair<IDevice, SCDevice>(device, scDevice));
                }
            }

            Action<DeviceDestroyerManager, bool> DestroyDevicesManagerHandler = null;
            // The handler is assigned after it is declared so that the lambda can refer to itself
            // and unsubscribe from the manager's finished event.
            DestroyDevicesManagerHandler = (dd, result) =>
            {
                if (dd != null)
                {
                    dd.finished -= DestroyDevicesManagerHandler;
                }

                //remove iscsi controllers
                List<SCAddRemoveItems> itemsToRemove = new List<SCAddRemoveItems>();

                // The pool's iSCSI controllers are queued before the pool itself. Each item
                // selects its element by XPath on the id attribute; pool 2, for example, becomes
                // /system/pools/pool[@id='2'].
                foreach (var iSCSI in systemConfig.SCStorageCollection.GetISCSIListByPoolID(poolID))
                {
                    itemsToRemove.Add(new SCAddRemoveItems(
                        scAddRemoveItems_reply,
                        systemConfig,
                        string.Format("/system/storage/iscsi[@id='{0}']", iSCSI.ID),
                        null));
                }

                //remove pool itself
                itemsToRemove.Add(new SCAddRemoveItems(
                       scAddRemoveItems_reply,
                       systemConfig,
                       string.Format("/system/pools/pool[@id='{0}']", poolID.ToString()),
                       null));

                // Items are registered under the lock before any of them starts, so
                // scAddRemoveItems_reply, which removes under the same lock, always finds its
                // item.
                lock (m_scAddRemoveItems)
                {
                    m_scAddRemoveItems.AddRange(itemsToRemove);
                }

                itemsToRemove.ForEach(item => item.Start());
            };

            // When the pool holds devices, the config entries are removed after the destroyer
            // manager finishes, whatever its success flag; an empty pool goes straight to removal.
            if (DevicesToRemove.Count > 0)
            {
                // Called without a warning, without dialogs and without a per-device callback, so
                // Delete starts the manager itself before the handler is attached.
                DeviceDestroyerManager deviceDestroyerManager = DeviceTools.Delete(
                    DevicesToRemove,
                    systemConfig,
                    false,
                    false);
                deviceDestroyerManager.finished += DestroyDevicesManagerHandler;
            }
            else
            {
                DestroyDevicesManagerHandler(null, true);
            }
        }

        /// <summary>
        /// Deletes devices from system configuration. 
        /// </summary>
        /// <param name="devices">List of devices, which will be removed fromSystem configuration and  dataservers list. 
        /// If the Device object is unknown the SCDevice will be removed from dataservers only.</param>
        /// <param name="systemConfig">Whole system configuration collection (local or remote) with the SCDevice to be removed.</param>
        /// <param name="onDestroyed">if not null, the callback will be assigned to each DeviceDestroyer, which will be responsible to remove the device</param>
        public static DeviceDestroyerManager Delete(List<KeyValuePair<IDevice, SCDevice>> devices, ISystemConfig systemConfig,
            bool showWarning = true, bool showDialogs = true, Action<DeviceDestroyer, bool> onDestroyed = null)
        {
            // A null or empty list or a null config returns null; callers must check before
            // subscribing to the result.
            if (devices == null || devices.Count == 0 || systemConfig == null)
            {
                return null;
            }

            // Server configs add an extended warning. With showWarning set but showDialogs off,
            // the text is built but nothing is asked and the deletion goes ahead.
            if (showWarning)
            {
                string txt = CommonDefs.DefaultWarningRemoveDevice;
                if (systemConfig.Type == SCDBType.Server)
                {
                    txt += "\n\n" + CommonDefs.EnhanceWarningRemoveDevice;
                }

                if (showDialogs)
                {
                    DialogResult res = TopMostMessageBox.Show(txt, DeviceTools.tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (res != DialogResult.Yes)
                    {
                        return null;
                    }
                }
            }

            // The manager gets DeviceDestroyerManagerFinished as its finish callback, which
            // reports partial failure only when the manager shows dialogs.
            var destroyer = new DeviceDestroyerManager(devices, systemConfig, DeviceDestroyerManagerFinished, showDialogs);
            if (destroyer != null)
            {
                var destroyers = destroyer.Destroyers;
                // With a callback, each destroyer gets it and the manager is returned without
                // being started, so the caller must call Start after its own wiring. Without a
                // callback the manager starts at once.
                if (onDestroyed != null)
                {
                    destroyers.ForEach(delegate (DeviceDestroyer deviceDestroyer)
                        {
                            deviceDestroyer.finished += onDestroyed;
                        });
                }
                else
                {
                    destroyer.Start();
                }
                return destroyer;
            }

            return null;
        }

        // IsSessionAuthenticationSet
        private static Dictionary<string, List<IDevice>> s_sessionAuthenticationSet = new Dictionary<string, List<IDevice>>();
        /// <summary>
        /// Sessions are keyed by system-config ID; callers that pass no ID share the empty-string
        /// key that SetSessionAuthentication also uses for null. Membership is tested with
        /// List.Contains.
        /// </summary>
        public static bool IsSessionAuthenticationSet(IDevice device, string systemConfigID = "")
        {
            List<IDevice> sessionList;
            return s_sessionAuthenticationSet.TryGetValue(systemConfigID, out sessionList) == true && sessionList != null &&
                   sessionList.Contains(device) == true;
        }

        // SetSessionAuthentication
        // Only UID/PWD is saved
        public static bool SetSessionAuthentication(ArrayList devicesArray, string systemConfigID = "", string label = "", string error = null)
        {
            // Asks once for a user and password, applies them to every selected device that
            // qualifies, reconnects those devices and records all of them as session-authenticated
            // for the config. Returns false on empty input, on forced-password devices or on
            // cancel.
            IDevice firstDevice;

            string user = "";
            string pwd = "";
            bool isOnlyUserAvailable = true;

            var devicesInForcePwdMode = new List<IDevice>();
            var devicesOnInput = new List<IDevice>();

            // Each ArrayList element is cast to IDevice by the foreach, so an element of another
            // type throws an InvalidCastException.
            foreach (IDevice device in devicesArray)
            {
                devicesOnInput.Add(device);
                if (device.Capabilities.IsInForcePwdMode)
                {
                    devicesInForcePwdMode.Add(device);
                }
            }

            // devicesOnInput is never null here; the check that matters is an empty selection,
            // which returns false.
            if (devicesOnInput == null || devicesOnInput.Count == 0)
            {
                return false;
            }

            // If any device is in forced-password mode, only a list of those devices with an OK
            // button is shown, and the method returns false without touching any credentials.
            if (devicesInForcePwdMode.Count > 0)
            {
                ListDialog listDlg = new ListDialog();
                listDlg.Width = 400;
                listDlg.LabelText = DeviceTools.tr("No initial password is set for following devices:");
                listDlg.ButtonOK.Enabled = true;
                listDlg.ButtonCancel.Visible = false;
                listDlg.SelectionMode = SelectionMode.None;

                foreach (IDevice device in devicesInForcePwdMode)
                {
                    listDlg.Add(device.URL.ID, device.URL.ID);
                }
                listDlg.ShowDialog();
                listDlg.Dispose();
                return false;
            }

            ///////////////////////// Ask user for new login and password ///////////////////////////////////

            firstDevice = devicesOnInput[0];

            // Set the last conneted username as default,
            if (firstDevice != null)
            {
                // The first device's last username is the default. iSCSI devices set
                // isOnlyUserAvailable to false for the dialog, and an empty name falls back to the
                // type's default admin user.
                user = firstDevice.URL.Username;
                isOnlyUserAvailable = firstDevice.DeviceClassType != DeviceClassType.Iscsi;
                if (String.IsNullOrEmpty(user))
                {
                    user = DeviceTools.GetDefaultDeviceAdminUser(firstDevice.Type);
                }
            }

            PasswordInputDialog dlg = new PasswordInputDialog(user, pwd, DeviceTools.tr("Session Authentication"), false,
                                                              isOnlyUserAvailable, GlobalState.Instance.MainViewResource as MainViewResource, true, false, label);
            dlg.CharsDenied = "@:";
            dlg.CheckBox.Text = DeviceTools.tr("Only for not authenticated");
            var textBox1 = dlg.PasswordControl.TextBoxPassword1;
            // A non-null error from an earlier attempt is shown on the first password box in error
            // state, so callers can loop until the login works.
            if(error != null)
            {
                textBox1?.SetDisplayStatus(Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Error, error);
            }

            DialogResult dialogResult = dlg.ShowDialog();
            pwd = dlg.Password;
            user = dlg.User;
            dlg.Dispose();

            if (dialogResult != DialogResult.OK)
            {
                return false;
            }

            // Now wait for all devices to have the correct software version so importent features get enabled
            IFormsResourceView view = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
            System.Threading.SemaphoreSlim ss = new System.Threading.SemaphoreSlim(0, 1);
            // Counts the RCP+ devices that the loop below reconnects, using the same filter, so
            // the counter matches the number of version reads that will be sent.
            int toBeLoaded = devicesOnInput.Where((d) => d.DeviceClassType == DeviceClassType.Rcpp && (!dlg.CheckBox.Checked || d.Status != DeviceStatus.Authenticated)).Count();
            // Each version response lowers the counter; at zero the semaphore is released once.
            // The CurrentCount check keeps a second release from exceeding its maximum of 1, which
            // would throw.
            Device.ValueResponseEvent received = (string cmd, object obj, Utility.ValueOptions v) =>
            {
                if (--toBeLoaded == 0 && ss.CurrentCount == 0)
                    ss.Release();
            };

            // With the checkbox ticked, devices that are already authenticated keep their
            // credentials. The credentials are written to the URL before Reconnect so that the
            // reconnect uses them.
            foreach (IDevice device in devicesOnInput)
            {
                if (!dlg.CheckBox.Checked || device.Status != DeviceStatus.Authenticated)
                {
                    device.URL.Password = dlg.Password;
                    device.URL.Username = dlg.User;
                    device.Reconnect();

                    if (device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        device.ReadDeviceValue(OpCode.msgIP30_SWVersion, (ushort)2, new Utility.ValueOptions(received));
                    }
                }
            }

            // Waits up to 5000 ms for every reply; on timeout it simply goes on. With three
            // devices of which two answer, the method continues after 5 seconds.
            if (toBeLoaded > 0)
            {
                ss.Wait(5 * 1000);
            }

            // add devices to session authrntication set
            List<IDevice> sessionList = null;
            // Null is mapped to the empty string so that it matches the default key of
            // IsSessionAuthenticationSet.
            if (systemConfigID == null)
            {
                systemConfigID = string.Empty;
            }
            if (!s_sessionAuthenticationSet.TryGetValue(systemConfigID, out sessionList))
            {
                sessionList = new List<IDevice>();
                s_sessionAuthenticationSet.Add(systemConfigID, sessionList);
            }

            // Every input device is recorded, including those the checkbox excluded from the
            // credential change; a device already in the list is not added twice.
            foreach (IDevice device in devicesOnInput)
            {
                if (device != null && !sessionList.Contains(device))
                {
                    sessionList.Add(device);
                }
            }

            // force reload of the device driver
            if (GlobalState.Instance.MainWindow.TryGetGridView(out var webView))
            {
                webView.Reload();
            }
            if (view != null)
            {
                view.Reload();
            }

            return true;
        }

        // FirmwareUpdateAvailable
        public static bool FirmwareUpdateAvailable(string path, string oldVersion, ref string newVersion)
        {
            // An empty path means no folder is configured, and the result is false without a
            // message.
            if (path.Length == 0)
            {
                return false;
            }

            bool update = false;
            DirectoryInfo dir;
            DirectoryInfo[] dirs;

            String updatePath;
            try
            {
                // A folder that cannot be opened shows an untranslated error box and yields false;
                // the subfolder list is then passed on to the overload below.
                dir = new DirectoryInfo(path);
                dirs = dir.GetDirectories();
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error open directory \"" + path + "\"\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            updatePath = "";
            update = DeviceTools.FirmwareUpdateAvailable(dirs, oldVersion, ref newVersion, ref updatePath);
            return update;
        }
        /// <summary>
        /// Compares a device firmware string against numbered subfolders and returns the newest
        /// folder that is above it, through updatePath and newVersion.
        /// </summary>
        public static bool FirmwareUpdateAvailable(DirectoryInfo[] dirs, string oldVersion, ref string newVersion, ref string updatePath)
        {
            if (oldVersion == null || oldVersion.Length == 0)
            {
                return false;
            }

            bool update = false;
            int oldInt = 0;
            int newInt = 0;
            int newIntMax = 0;

            try
            {
                // old firmware update string
                string v = oldVersion.Substring(3, 1);   // 1 Byte BCD format
                // Builds the comparable number from the fourth character followed by the first
                // two, dropping a leading "0". For "60300000", index 3 is '0', so the result is
                // "60", that is 60; for "05920000" it is "2" plus "05", that is 205. A string that
                // is too short or not numeric throws and gives false.
                if (v == "0")
                {
                    v = "";
                }

                v += oldVersion.Substring(0, 2);            // 2 Byte BCD format
                oldInt = Convert.ToInt32(v);


            }
            catch
            {
                return false;
            }

            try
            {
                // A folder is only considered when the first one or two characters of its name
                // contain a digit.
                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[0-9]{1,2}");
                foreach (DirectoryInfo dir in dirs)
                {
                    Match m = rgx.Match(dir.Name.Substring(0, Math.Min(2, dir.Name.Length)));
                    if (m.Success)
                    {
                        // build a decimal number from the path name, the single hex values gets mantissa -> BCD format
                        string nums = StringTools.GetPrefixNumber(dir.Name);
                        // The number comes from the leading digits the helper returns; an empty or
                        // unconvertible result skips the folder.
                        if (nums.Length == 0)
                        {
                            continue;
                        }
                        try
                        {
                            newInt = Convert.ToInt32(nums);
                        }
                        catch
                        {
                            continue;
                        }
                        // A folder only counts when it is newer and its full path contains neither
                        // "not" nor "use" anywhere, parent folders included; a folder named
                        // "61_not_released" is therefore skipped.
                        if (newInt > oldInt && dir.FullName.Contains("not") == false && dir.FullName.Contains("use") == false)
                        {
                            update = true;
                            // Worked example: with oldInt 60 and folders 59, 61 and 62, update is
                            // true and folder 62 wins. With >=, equal numbers pick the later
                            // folder; newVersion joins the parent's string form and the folder
                            // name with a dot.
                            if (newInt >= newIntMax)
                            {
                                newIntMax = newInt;
                                updatePath = dir.FullName;
                                newVersion = dir.Parent + "." + dir.Name;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return update;
        }

        // ShowNetworkSettingsDialog
        public static async void ShowNetworkSettingsDialog(ArrayList devices, string currentDatabaseID = null)
        {
            // async void: the caller regains control at the await, and the dialog appears later
            // only if the selection check returns true; it is disposed in both cases.
            if (devices is null)
            {
                return;
            }
            if (devices.Count == 0)
            {
                return;
            }

            var dlg = new DeviceNetworkSettingsDialog(devices);
            var isValidSelectionTask = dlg.IsValidSelection(currentDatabaseID);

            await isValidSelectionTask;

            if (isValidSelectionTask.Result == true)
            {
                dlg.ShowDialog();
            }

            dlg.Dispose();
        }

        // DeviceInfo
        public static void DeviceInfo(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // The null check is the only work here; the loader opens the info dialog.
            DeviceInfoDialogLoader.Load(device);
        }
        public static void DeviceInfo(IDevice device, ISystemConfig systemConfig)
        {
            if (device is null)
            {
                return;
            }

            // Same as above, but the system config is passed so the loader can use that config's
            // data.
            DeviceInfoDialogLoader.Load(device, systemConfig);
        }

        // ShowSettings
        public static void ShowSettings(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // The Devices view is made active before ShowSettings so that the settings open in the
            // visible view; a missing view does nothing.
            var view = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
            if (view != null)
            {
                GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices);
                view.ShowSettings(device);
            }
        }
        public static void ShowSettings(IEnumerable<IDevice> devices)
        {
            // Enumerates the sequence to count it; an empty selection does nothing.
            if (devices.Count() == 0)
            {
                return;
            }

            var view = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
            if (view != null)
            {
                GlobalState.Instance.MainViewResource.SetActiveView( CM_Resource.Devices );
                view.ShowSettings(devices);
            }
        }

        // ShowSettingsInWebBrowser
        public static void ShowSettingsInWebBrowser(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // Picks the start page per type: the listed camera types use "/settingsmain.htm",
            // unknown and scan-result types use the root, cameras flagged IsCPPxCamera from
            // software version 0x1070 use a single-page route, and all others use
            // "/Settings.html".
            switch (device.Type)
            {
                case DeviceType.DINION_IP_STARLIGHT_7000:
                case DeviceType.DINION_IP_STARLIGHT_7000HD:
                case DeviceType.DINION_IP_STARLIGHT_7000MP:
                case DeviceType.FLEXIDOME_7000VR:
                case DeviceType.FLEXIDOME_F4:
                case DeviceType.AUTODOME_4000_FLEXIDOME_PANORAMIC_3000_MP:
                case DeviceType.DINION_IPmicro_HD:
                case DeviceType.CAPTURE_UNIT_HD:
                case DeviceType.EXPLOSIONPROOF_CAMERA_HD:
                case DeviceType.EXPLOSIONPROOF_CAMERA_20X_HD:
                case DeviceType.EXPLOSIONPROOF_CAMERA_30X_HD:
                    ShowInWebBrowser(device, "/settingsmain.htm");
                    break;
                case DeviceType.RcppUnknown:
                case DeviceType.NetworkScan_Encoder:
                case DeviceType.NetworkScan_Decoder:
                    ShowInWebBrowser(device, "");
                    break;
                default:
                    if (device.TypeInfo.IsCPPxCamera && device.SWVersionInt >= 0x1070)
                    {
                        ShowInWebBrowser(device, "/main.html#/settings/");
                    }
                    else
                    {
                        ShowInWebBrowser(device, "/Settings.html");
                    }
                    break;
            }
        }

        // ShowLogExportInWebBrowser
        public static void ShowLogExportInWebBrowser(IDevice device)
        {
            // Only the storage-manager family has a log page; firmware from 0x310 on opens the
            // logbook page, older firmware the query page.
            if (device != null && device.IsStorageManagerFamily == true)
            {
                if(RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x310))
                {
                    ShowInWebBrowser(device, "/monitoringsite/index.html#/logbook");
                }
                else
                {
                    ShowInWebBrowser(device, "/query_logs.htm");
                }
            }
        }

        // ShowDebugInfoInWebBrowser
        public static void ShowDebugInfoInWebBrowser(IDevice device)
        {
            // Opens the "/dbg" page on the device's HTTP address; the null check is done by the
            // overload that is called.
            DeviceTools.ShowInWebBrowser(device, "/dbg");
        }

        // ShowInWebBrowser
        public static void ShowInWebBrowser(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // iSCSI devices open their controller's IP address over https instead of the device's
            // own HTTP URL.
            if (device is IscsiDevice)
            {
                DeviceTools.ShowInWebBrowser("https://" + (device as IscsiDevice).Controller.URL.IpAddress);
                return;
            }

            DeviceTools.ShowInWebBrowser(device, "");
        }
        public static void ShowInWebBrowser(IDevice device, string path)
        {
            if (device == null)
            {
                return;
            }

            // Avoids a double slash: a URL ending in "/" joined with "/dbg" drops one slash; any
            // other pair is simply concatenated.
            string url = device.HttpUrl;
            if (url.EndsWith("/") == true && path.StartsWith("/") == true)
            {
                url += path.Substring(1);
            }
            else
            {
                url += path;
            }
            DeviceTools.ShowInWebBrowser(url);
        }
        public static void ShowInWebBrowser(string url)
        {
            try
            {
                // The browser setting selects the launcher: 0 the shell default, 1 to 3 a named
                // executable, 4 the Edge protocol prefix. Any other value does nothing. Start
                // failures are logged and shown.
                switch (Settings.Settings.WebBrowser)
                {
                    case 0: // default browser
                        Process.Start(url);
                        break;
                    case 1:
                        Process.Start("IExplore.exe", url);
                        break;
                    case 2:
                        Process.Start("firefox.exe", url);
                        break;
                    case 3:
                        Process.Start("chrome.exe", url);
                        break;
                    case 4:
                        Process.Start("microsoft-edge:" + url);
                        break;
                    default:
                        // ignored
                        break;
                }
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "Error running Web browser: " + ex.Message + " URL: " + url);
                TopMostMessageBox.Show(DeviceTools.tr("Error running Web browser:") + " " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // StartTelnetSession
        public static void StartTelnetSession(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // The telnet client comes from the application config, with telnet.exe as fallback,
            // and gets the device IP as its only argument.
            var telenetExe = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/TelnetClient", "telnet.exe");
            try
            {
                Process.Start(telenetExe, device.URL.IpAddress);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running Telnet: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // StartDeviceConsole
        public static void StartDeviceConsole(IEnumerable<IDevice> devices, ISystemConfig systemConfig)
        {
            // The console is opened for the first device; with more than one device it targets the
            // whole group.
            if (devices.Count() == 0)
            {
                return;
            }

            var onePageDialog = new SystemConsole();
            onePageDialog.Device = devices.First();
            onePageDialog.SystemConfig = systemConfig;
            onePageDialog.DestDevices = (devices.Count() > 1) ? SystemConsole.DestDevicesEn.Group : SystemConsole.DestDevicesEn.One;
            onePageDialog.Show();
        }

        // StartTransparentDataServerDialog
        public static void StartTransparentDataServerDialog(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            var view = new TransparentDataServerDialog();
            view.Device = device;
            // The window title combines name, OEM type string and URL ID so that several open
            // windows can be told apart.
            view.Text = "Transparent data server " + device.Name + " [" + device.TypeStringOEM + ", " + device.URL.ID + "]";
            view.Show();
        }

        // ShowDeviceValueViewer
        public static void ShowDeviceValueViewer(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            // Opened modeless, so several viewers can stay open next to the main window.
            var dlg = new DeviceValueViewer(device);
            dlg.Show();
        }

        // WatchRcpPlusLogging
        public static void WatchRcpPlusLogging(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            try
            {
                // Follows the device's RCP+ log live with tail -f; the file name comes from the
                // URL ID, and a missing tail.exe only shows an error box.
                var path = Config.GetLogRcppPath(Config.App.ConfigManager);
                var file = device.URL.GetIdAsFileName() + ".log";
                Process.Start("tail.exe", "-f \"" + path + "\\" + file + "\"");
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running tail: " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // OpenRcpPlusLogFile
        public static void OpenRcpPlusLogFile(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            try
            {
                var path = Config.GetLogRcppPath(Config.App.ConfigManager);
                var file = device.URL.GetIdAsFileName() + ".log";
                // Opens the log file through the shell association, so the default program for
                // .log files is used.
                Process.Start(path + "\\" + file);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load log file: " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // OpenOnvifLogFile
        public static void OpenOnvifLogFile(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            try
            {
                // The ONVIF log folder comes from a different path setting than the RCP+ logs, but
                // the file naming is the same.
                var path = Config.GetLogPath(Britetec.VidosLite.ConfigManager.Logging.FileLogger.ONVIFWriteToFile);
                var file = device.URL.GetIdAsFileName() + ".log";
                Process.Start(path + "\\" + file);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load log file: " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // OpenRcpPlusLogFileConverted
        public static void OpenRcpPlusLogFileConverted(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            var path = Config.GetLogRcppPath(Config.App.ConfigManager);
            // Here the file name is built by replacing ':' with '_' rather than through
            // GetIdAsFileName, so both naming rules must give the same name for this to find the
            // log.
            var file = device.URL.ID.Replace(':', '_') + ".log";
            LogConverter.OpenRcppLog(path + "\\" + file);
        }

        // ShowLiveVideoDialog
        public static void ShowLiveVideoDialog(IIoTarget target)
        {
            if (target is null)
            {
                return;
            }

            // Passes the target's devices, cameras and selection mode on to the list overload
            // below.
            ShowLiveVideoDialog(target.Devices, target.Cameras, target.SelectionMode);
        }
        public static void ShowLiveVideoDialog(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras, Britetec.VidosLite.ConfigManager.Controls.TargetMode targetMode)
        {
            // Only expert mode asks for confirmation, and only when more than 10 devices are
            // selected.
            int cnt = devices.Count();
            if (Settings.Settings.ExpertMode == true && cnt > 10)
            {
                if (TopMostMessageBox.Show(String.Format("There are {0} selected devices. Do you really want to open so many dialogs?", cnt), "Show live video", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    return;
                }
            }

            switch (targetMode)
            {
                case Britetec.VidosLite.ConfigManager.Controls.TargetMode.Devices:
                    {
                        // The counter is checked after each dialog opens and breaks once it
                        // reaches 17, so at most 17 dialogs open even after the user has confirmed
                        // more.
                        int count = 0; // Limit the number of dialogs
                        foreach (IDevice device in devices)
                        {
                            ShowLiveVideoDialog(device);
                            ++count;
                            if (count > 16)
                            {
                                break;
                            }
                        }
                    }
                    break;
                case Britetec.VidosLite.ConfigManager.Controls.TargetMode.VideoInputs:
                    // In expert mode every camera whose device URL ID matches a selected device
                    // opens, with each camera cast to Camera. Otherwise only the first camera
                    // opens.
                    if (Settings.Settings.ExpertMode == true)
                    {
                        foreach (IDevice device in devices)
                        {
                            if (cameras == null)
                            {
                                break;
                            }
                            foreach (ISubDevice cam in cameras)
                            {
                                if (cam.Device.URL.ID == device.URL.ID)
                                {
                                    ShowLiveVideoDialog(device, ((Camera)cam).ID, false);
                                }
                            }
                        }
                    }
                    else if (cameras != null && cameras.Count() > 0)
                    {
                        ShowLiveVideoDialog(cameras.First().Device, cameras.First().ID, false);
                    }
                    break;
            }
        }

        // ShowLiveVideoDialog
        public static void ShowLiveVideoDialog(IDevice device)
        {
            ShowLiveVideoDialog(device, 0, false);
        }
        public static void ShowLiveVideoDialog(IDevice device, int videoInput, bool _1to1View)
        {
            // Without the media feature installed, no live video opens and no message is shown.
            if (!Settings.Settings.MediaFeatureInstaled())
            {
                return;
            }

            // Opens input 0 by default through the single-encoder loader mode.
            LiveVideoDialogLoader.Load(device, videoInput, LiveVideoDialog.EncoderType.One, _1to1View);
        }

        // ShowUploadCertificatesDialog
        public static void ShowUploadCertificatesDialog(ArrayList devices, Control owner, Certificates.Certificates.DeviceValueCollection valueCollection = null)
        {
            // One device below software version 0x640 lowers the chunk for the whole selection
            // from 4040 to 2040; the value is passed to the file dialog helper.
            int WriteMaxChunk = 4040;
            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt < 0x640)
                {
                    WriteMaxChunk = 2040;
                    break;
                }
            }

            string fileName = FileTools.ShowOpenFileDialog(owner, DeviceTools.tr("Choose a File to Upload"), DeviceTools.tr("SSL certificate") + " (*.pem)|*.pem", null, WriteMaxChunk);
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }

            NetworkDataTransferDialog transferDlg = new NetworkDataTransferDialog();
            transferDlg.Text = DeviceTools.tr("SSL Certificate Upload");

            transferDlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            transferDlg.TransferOptions.MimeInfo = new MimeInfo();
            transferDlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            transferDlg.TransferOptions.MimeInfo.AddContentDisposition("filename", PathFileTools.GetFileName(fileName, true));
            transferDlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            transferDlg.TransferOptions.UploadFile = new TargetFile(fileName);
            // Hook called per device during the upload: when that device's entry has certificate
            // options, an extra name disposition certUsageHttps is added to its request.
            transferDlg.TransferOptions.UpdateMimeInfo = (mime, dev) =>
            {
                Certificates.Certificates.ValueCollection value;
                if (valueCollection != null && valueCollection.TryGetValue(dev, out value) == true && value != null)
                {
                    if (value.CertificateOptions != null)
                    {
                        mime.AddContentDisposition("name", "certUsageHttps");
                    }
                }
            };

            transferDlg.SetDevices(devices);
            transferDlg.ShowDialog(owner);
            transferDlg.Dispose();
        }

        // ShowUploadImageDialog
        public static void ShowUploadImageDialog(IEnumerable<IDevice> devices, Control owner, string dlgText, string filename)
        {
            if (devices == null ||
                devices.Count() == 0 ||
                string.IsNullOrWhiteSpace(filename))
            {
                return;
            }

            // The sequence is turned into a list once; a single null entry aborts the whole
            // upload.
            var selectedDevices = devices.ToList();

            if (selectedDevices.Count == 0)
            {
                return;
            }
            if (selectedDevices.Any(device => device == null))
            {
                return;
            }

            //get all supported input file types
            string fileTypes = "*.jpg";
            // GIF is allowed only when the target name is exactly "logo" (ordinal comparison) and
            // every device has the matching type with software version 0x1110 or higher; otherwise
            // only JPEG can be picked.
            bool allowGif = (StringComparer.Ordinal.Compare(filename, "logo") == 0) && selectedDevices.All(
            (device) =>
            {
                return device.SWVersionInt >= 0x1110 && device.TypeInfo.DeviceType == DeviceType.NetworkScan_AkkuSwitch;
            });

            if (allowGif)
            {
                fileTypes += ";*.gif";
            }

            string fileName = FileTools.ShowOpenFileDialog(owner, DeviceTools.tr("Choose a File to Upload"), DeviceTools.tr("Image files") + "|" + fileTypes, null, -1);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            //for the destination name
            string filenameDest = filename + Path.GetExtension(fileName);

            // The destination keeps the picked file's extension: the name "logo" with a picked
            // .gif file becomes "logo.gif". The using block disposes the dialog after it closes.
            using (var transferDlg = new NetworkDataTransferDialog())
            {
                transferDlg.Text = dlgText;

                transferDlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
                transferDlg.TransferOptions.MimeInfo = new MimeInfo();
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("filename", filenameDest);
                transferDlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

                transferDlg.TransferOptions.UrlPath = "upload_ext.htm";
                transferDlg.TransferOptions.UploadFile = new TargetFile(fileName);
                transferDlg.SetDevices(selectedDevices);
                transferDlg.ShowDialog(owner);
            }
        }

        // ShowUploadLLM
        public static void ShowUploadLLM(ArrayList devices, Control owner)
        {
            // LLM packages (.swu) are sent to upload.htm through the net client option and keep
            // their own file name as the destination.
            string fileName = FileTools.ShowOpenFileDialog(owner, DeviceTools.tr("Choose a File to Upload"), DeviceTools.tr("LLM files") + "|*.swu", null);
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }

            NetworkDataTransferDialog transferDlg = new NetworkDataTransferDialog();
            transferDlg.Text = DeviceTools.tr("Upload of LLM");
            transferDlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;

            transferDlg.TransferOptions.UseNetClient = true;
            transferDlg.TransferOptions.MimeInfo = new MimeInfo();
            transferDlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            transferDlg.TransferOptions.MimeInfo.AddContentDisposition("filename", Path.GetFileName(fileName));
            transferDlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

            transferDlg.TransferOptions.UrlPath = "upload.htm";
            transferDlg.TransferOptions.UploadFile = new TargetFile(fileName);
            transferDlg.SetDevices(devices);
            transferDlg.ShowDialog(owner);
            transferDlg.Dispose();


        }
		
        // ShowUploadStampingBitmap
        public static void ShowUploadStampingBitmap(ArrayList devices, Control owner)
        {
            string fileName = FileTools.ShowOpenFileDialog(owner, DeviceTools.tr("Choose a File to Upload"), DeviceTools.tr("Image files") + "|*.bmp;*.jpg;*.png;*.gif", null);
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The bitmap is copied while the stream is open, so the file can be closed and is not
            // held locked during the upload.
            Bitmap displayStampingLogo = null;
            try
            {
                using (var imageFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var imageFromFile = new Bitmap(imageFileStream))
                {
                    displayStampingLogo = new Bitmap(imageFromFile);
                }
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load image file: " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                displayStampingLogo?.Dispose();
                return;
            }

            try
            {
                // A .bmp file is uploaded unchanged unless resizing or format conversion is
                // needed; other formats are always re-encoded to BMP.
                bool manipulate = !fileName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase);

                //resize logo if needed
                DynLayoutTools.DSImageResolutionEn resRequestMax = DynLayoutTools.GetDSImageResolution(devices);
                int maxResLength = 0;
                // The largest size the selection supports sets the limit: 300 or 1024 pixels for
                // the two listed resolutions, 128 otherwise.
                switch (resRequestMax)
                {
                    case DynLayoutTools.DSImageResolutionEn._300x300:
                    {
                        maxResLength = 300;
                        break;
                    }
                    case DynLayoutTools.DSImageResolutionEn._1024x1024:
                    {
                        maxResLength = 1024;
                        break;
                    }
                    default:
                    {
                        maxResLength = 128;
                        break;
                    }
                }

                // Resizes when either side is above the limit; a 500x200 image with a 300 limit is
                // passed to Resize with 300 for both dimensions.
                if (displayStampingLogo.Width > maxResLength ||
                    displayStampingLogo.Height > maxResLength)
                {
                    var resized = CMImageConverter.Resize(displayStampingLogo, maxResLength, maxResLength);
                    displayStampingLogo.Dispose();
                    displayStampingLogo = resized;
                    manipulate = true;
                }

                //encode logo in a supported color format
                PixelFormat outputColorFormat = PixelFormat.Format8bppIndexed;
                // 8-bit indexed is the default; 24-bit RGB is used only when the selection reports
                // 16M colors, and any other pixel format is converted.
                DynLayoutTools.DSImageColorsEn maxColors = DynLayoutTools.GetDSImageColors(devices);
                if (maxColors == DynLayoutTools.DSImageColorsEn._16M)
                {
                    //prefer higher color encoding
                    outputColorFormat = PixelFormat.Format24bppRgb;
                }

                if (displayStampingLogo.PixelFormat != outputColorFormat)
                {
                    var formatted = CMImageConverter.ConvertFormat(displayStampingLogo, outputColorFormat);
                    displayStampingLogo.Dispose();
                    displayStampingLogo = formatted;
                    manipulate = true;
                }

                // The destination name carries the limit, for example "logo_300x300.bmp" for the
                // 300 case.
                string filenameDest = string.Format("logo_{0}x{0}.bmp", maxResLength);

                //save file and use it on return
                if (manipulate == true)
                {
                    var path = Config.GetTmpPath();
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // A GUID prefix gives each temporary BMP a unique name in the temp folder, so
                    // repeated uploads do not overwrite each other.
                    fileName = Path.Combine(path, string.Format("{0}_{1}", Guid.NewGuid().ToString("N"), filenameDest));
                    displayStampingLogo.Save(fileName, ImageFormat.Bmp);
                }

                // display upload dialog
                NetworkDataTransferDialog transferDlg = new NetworkDataTransferDialog();
                transferDlg.Text = DeviceTools.tr("Display Stamping Logo File Upload");

                transferDlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
                transferDlg.TransferOptions.MimeInfo = new MimeInfo();
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("name", "stampingbitmap");
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("filename", filenameDest);
                transferDlg.TransferOptions.MimeInfo.AddContentType("image/bmp");

                transferDlg.TransferOptions.UrlPath = "upload.htm";
                transferDlg.TransferOptions.UploadFile = new TargetFile(fileName);
                transferDlg.SetDevices(devices);

                transferDlg.ShowDialog(owner);
                transferDlg.Dispose();
            }
            finally
            {
                // Every replaced bitmap was disposed when it was swapped out; this disposes the
                // last one on every exit path.
                displayStampingLogo?.Dispose();
            }
        }

        // StartDivarConfigTool
        public static void StartDivarConfigTool(IDevice device)
        {
            // && binds tighter than ||, so the method returns for null or for a device that is
            // neither of the two class types.
            if (device is null || !(device is Mivotra.Config.ConfigManager.Shared.Utilities.Devices.Divar.DivarDevice) && 
                                  !(device is Mivotra.Config.ConfigManager.Shared.Utilities.Devices.Divar.DivarAN3k5kDevice))
            {
                return;
            }

            switch (device.Type)
            {
                case DeviceType.DIVAR_600:
                case DeviceType.DIVAR_600_NVR:
                    // The first two types open the device URL with a config-start fragment
                    // appended directly, without a slash.
                    DeviceTools.ShowInWebBrowser(device, "&config_start=1");
                    break;
                case DeviceType.DIVAR_hybrid:
                case DeviceType.DIVAR_network:
                case DeviceType.DIVAR_AN3k5k:
                case DeviceType.DIVAR_AN5k:
                case DeviceType.DIVAR_IP_4x_hybrid:
                case DeviceType.DIVAR_IP_4x_network:
                case DeviceType.DIVAR_IP_5x_network:
                    // These types open the plain device web page.
                    DeviceTools.ShowInWebBrowser(device);
                    break;
                // The remaining types start an external tool with host, user and password on its
                // command line, with output redirected and no window.
                case DeviceType.DIVAR_700:
                case DeviceType.DIVAR_700_NVR:
                    var p = new Process();
                    p.StartInfo.FileName = Settings.Settings.DivarConfigToolExe;
                    string user = (device.URL.Username.Length > 0) ? "\"" + device.URL.Username + "\"" : "";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    if (device.URL.SecurePassword.Length > 0)
                    {
                        // The plain password exists only inside the Use callback; after the
                        // process has started, the local password copy and the argument string are
                        // overwritten.
                        device.URL.SecurePassword.Use((System.Action<string>)((string pass) =>
                        {
                            var pwd = "\"" + pass + "\"";
                            p.StartInfo.Arguments = $"/h{device.URL.ID} /u{user} /p{pwd}";
                            ProcessExecutorCollection.Add(p).Start();

                            pwd.Overwrite();
                            p.StartInfo.Arguments.Overwrite();
                        }));
                    }
                    else
                    {
                        // Without a stored password the tool still gets an empty /p argument.
                        p.StartInfo.Arguments = $"/h{device.URL.ID} /u{user} /p{string.Empty}";
                        ProcessExecutorCollection.Add(p).Start();
                    }
                    break;
            }
        }

        // PingDevice
        public static void PingDevice(IDevice device)
        {
            if (device is null)
            {
                return;
            }

            try
            {
                string ipAddress = "";
                // A valid domain name is preferred to the IP address; ping.exe sends 10 echo
                // requests.
                if (device.URL.IsValidDomainName)
                {
                    ipAddress = device.URL.DomainName;
                }
                else
                {
                    ipAddress = device.URL.IpAddress;
                }

                Process.Start("ping.exe", "-n 10 \"" + ipAddress + "\"");
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running ping: " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ConfirmReboot
        public static bool ConfirmReboot()
        {
            // Returns true only when the user answers Yes.
            DialogResult res = TopMostMessageBox.Show(DeviceTools.tr("Do you really want to reboot the device?"), DeviceTools.tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return (res == DialogResult.Yes);
        }

        // ResetDevices
        public static void ResetDevices(IResourceView resView, int delay = 0)
        {
            // The queue is cleared first, so devices queued by an earlier delayed call that has
            // not fired yet are dropped. A delay of 0 resets at once and queues nothing.
            lock (m_rebootDevices)
            {
                m_rebootDevices.Clear();
                foreach (IDevice device in resView.Targets.Devices)
                {
                    if (delay == 0)
                    {
                        device.ResetHardware();
                    }
                    else
                    {
                        m_rebootDevices.Add(device);
                    }
                }
            }

            // The delay is in milliseconds; the handler then resets every queued device once.
            if (delay > 0)
            {
                m_rebootTimer.Interval = delay;
                m_rebootTimer.Start();
            }

            // page specific operation if one has been registered
            var page = resView.SelectedPage;
            // The selected page may show its own message after a reset request.
            if(page != null)
                page.ShowResetDevicesMessage();
        }

        // GetMinVideoInputCount
        public static int GetMinVideoInputCount(IEnumerable<IDevice> devices)
        {
            // An empty selection returns 0 instead of the starting value below.
            if (devices.Count() == 0)
            {
                return 0;
            }

            // Starts high and keeps the smallest count: devices with 4, 1 and 2 inputs give 1.
            int minValue = 100000;
            foreach (IDevice device in devices)
            {
                if (minValue > device.Capabilities.VideoInputCount)
                {
                    minValue = device.Capabilities.VideoInputCount;
                }
            }
            return minValue;
        }

        // GetDefaultDeviceAdminUser
        public static string GetDefaultDeviceAdminUser(DeviceType deviceType, string manufacturer = "")
        {
            // Type-based variant: RCP+ types first get the storage-family or the general service
            // account name, and the switch below may overwrite it.
            String user = String.Empty;

            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Rcpp))
            {
                user = (RcppDevice.IsStorageManagerFamilyT(deviceType)) ? "srvadmin" : "service";
            }

            // iSCSI types return empty even though the RCP+ check above has already run.
            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Iscsi))
            {
                return String.Empty;
            }

            switch (deviceType)
            {
                // For IP cameras the manufacturer decides; any other manufacturer keeps the value
                // set earlier, which is empty unless the RCP+ branch set it.
                case DeviceType.NetworkScan_IpCamera:
                    switch (manufacturer)
                    {
                        case "AXIS":
                            user = "root";
                            break;
                        case "Sony":
                        case "Panasonic":
                            user = "admin";
                            break;
                    }
                    break;
                case DeviceType.DIVAR_700:
                case DeviceType.DIVAR_700_NVR:
                case DeviceType.DIVAR_MR1:
                    user = "Administrator";
                    break;
                case DeviceType.DIVAR_600:
                case DeviceType.DIVAR_600_NVR:
                case DeviceType.DIVAR_hybrid:
                case DeviceType.DIVAR_network:
                case DeviceType.DIVAR_AN3k5k:
                case DeviceType.DIVAR_AN5k:
                case DeviceType.DIVAR_IP_4x_hybrid:
                case DeviceType.DIVAR_IP_4x_network:
                case DeviceType.DIVAR_IP_5x_network:
                    user = "ADMINISTRATOR";
                    break;
            }

            return user;
        }

        // GetDefaultDeviceAdminUser
        public static string GetDefaultDeviceAdminUser(DeviceClassType deviceClassType, DeviceType deviceType, string manufacturer)
        {
            // Class-based variant: the class picks the branch first, so unlike the type-based
            // version an unknown class returns empty.
            String user = string.Empty;

            if (deviceClassType == DeviceClassType.Iscsi)
            {
                return string.Empty;
            }

            switch (deviceClassType)
            {
                case DeviceClassType.Rcpp:
                    user = (RcppDevice.IsStorageManagerFamilyT(deviceType)) ? "srvadmin" : "service";
                    break;
                case DeviceClassType.Onvif:
                    switch (manufacturer)
                    {
                        case "AXIS":
                            user = "root";
                            break;
                        case "Sony":
                        case "Panasonic":
                            user = "admin";
                            break;
                    }
                    break;
                case DeviceClassType.Divar:
                case DeviceClassType.DivarAN3k5k:
                case DeviceClassType.DiBos:
                    // Within these classes the type chooses among three spellings; the default
                    // branch covers every other type of these classes.
                    switch (deviceType)
                    {
                        case DeviceType.DIVAR_600:
                        case DeviceType.DIVAR_600_NVR:
                        case DeviceType.DIVAR_hybrid:
                        case DeviceType.DIVAR_network:
                        case DeviceType.DIVAR_AN3k5k:
                        case DeviceType.DIVAR_AN5k:
                        case DeviceType.DIVAR_IP_4x_hybrid:
                        case DeviceType.DIVAR_IP_4x_network:
                        case DeviceType.DIVAR_IP_5x_network:
                            user = "ADMINISTRATOR";
                            break;
                        case DeviceType.BICOM_SV7210_1C:
                            user = "Admin";
                            break;
                        default:
                            user = "Administrator";
                            break;
                    }
                    break;
                case DeviceClassType.Bvms:
                    user = "Admin";
                    break;
            }
            return user;
        }

        // GetProgID
        public static string GetProgID(DeviceType type)
        {
            // Maps recorder and camera types to fixed identifier strings; every other type gives
            // an empty string.
            switch (type)
            {
                case DeviceType.DIVAR_600:
                case DeviceType.DIVAR_600_NVR:
                    return "GCA.Divar600.DeviceProxy";
                case DeviceType.DIVAR_700:
                case DeviceType.DIVAR_700_NVR:
                    return "GCA.Divar700.DeviceProxy";
                case DeviceType.DIVAR_hybrid:
                case DeviceType.DIVAR_network:
                case DeviceType.DIVAR_AN3k5k:
                case DeviceType.DIVAR_AN5k:
                case DeviceType.DIVAR_IP_4x_hybrid:
                case DeviceType.DIVAR_IP_4x_network:
                case DeviceType.DIVAR_IP_5x_network:
                    return "GCA.DVR5000.DeviceProxy";
                case DeviceType.NetworkScan_IpCamera:
                    return "GCA.RTSP.DeviceProxy";
                default:
                    return "";
            }

        }

        // GetGUITypeString
        public static string GetGUITypeString(DeviceType type, BiComDeviceType biComType)
        {
            // For the four listed types a known subtype returns the subtype's own string; an
            // unknown subtype falls through to the general type string.
            switch (type)
            {
                case DeviceType.BICOM_FN1010:
                case DeviceType.BICOM_PTU450:
                case DeviceType.BICOM_PTU901:
                case DeviceType.BICOM_Philips_PTZ:
                    // biCom device types are returned directly. No need to disantiguate between type values.
                    if (biComType != BiComDeviceType.Unknown)
                    {
                        return BiComDeviceProperties.GetDeviceTypeString(biComType);
                    }
                    break;
            }

            return DeviceTypes.GetTypeString(type);
        }

        // GetManufacturerName
        public static string GetManufacturerName(string name)
        {
            if (name == null)
                return "";

            // Case-insensitive substring test against four keys in fixed order; the first match
            // returns its canonical spelling, no match returns the input unchanged, and null
            // returns empty.
            string lower = name.ToLower();

            if (lower.Contains("axis"))
            {
                return "AXIS";
            }
            else if (lower.Contains("ixdalin"))
            {
                return "Ixdalin";
            }
            else if (lower.Contains("panasonic"))
            {
                return "Panasonic";
            }
            else if (lower.Contains("sony"))
            {
                return "Sony";
            }
            return name;
        }

        // AddDevicesToDeviceManager
        public static void AddDevicesToDeviceManager()
        {
            // Several text files can be picked at once; the file names are read before the dialog
            // is disposed, and a cancel stops before the scan.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Text files (*.txt)|*.txt*";
            dlg.InitialDirectory = @"C:\";
            dlg.Multiselect = true;
            DialogResult res = dlg.ShowDialog();
            string[] fileNames = dlg.FileNames;
            dlg.Dispose();

            if (res != DialogResult.OK)
            {
                return;
            }

            // After the import a network scan for RCP+ devices is started.
            DeviceTools.AddDevicesToDeviceManager(fileNames);
            NetworkScanRcpPlusDevices.Scan();
        }
        private static void AddDevicesToDeviceManager(string[] fileNames)
        {
            // An empty file list returns before the event batching flag is set.
            if (fileNames.Length == 0)
            {
                return;
            }

            // While the flag is set, added-device events are collected; clearing it and calling
            // SendEventsDeviceAdded after the loop sends them all at once.
            DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;

            foreach (string file in fileNames)
            {
                if (File.Exists(file))
                {
                    long len = 0;
                    try
                    {
                        // Only a file whose info can be read is processed; an error here skips
                        // that file.
                        FileInfo info = new FileInfo(file);
                        len = info.Length;
                    }
                    catch
                    {
                        continue;
                    }

                    TextReader reader = new StreamReader(file);
                    string url = reader.ReadLine();
                    // One URL per line: each line is trimmed, and empty or invalid lines are
                    // skipped.
                    while (url != null)
                    {
                        url = url.Trim();
                        if (url.Length > 0 && NetUtil.IsValidURL(url))
                        {
                            // Each URL becomes an RCP+ device of unknown type that stays listed
                            // while unreachable, with its IPv4 address copied into the XML details
                            // before initial values are loaded.
                            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
                            device.KeepDeviceInDeviceManagerWhileUnreachable = true;
                            device.XmlDeviceDetails = new XmlDeviceDetails();
                            device.XmlDeviceDetails.UnitIpAddress = device.URL.IpAddressV4;
                            DeviceManager.Add(device);
                            device.LoadInitialValues();
                        }
                        url = reader.ReadLine();
                    }
                    reader.Close();
                }
            }

            DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
            DeviceManager.SendEventsDeviceAdded();
        }
        public static bool IsSender(IDevice device)
        {
            if (device is null)
            {
                return false;
            }

            // A device counts as a sender when its type's feature set has the Encoder flag; null
            // is not a sender.
            return device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder);
        }

        // IsCamera
        public static bool IsCamera(ArrayList devices)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // True only if every device is in the camera category; null or empty gives false.
                if (device.Capabilities.DeviceCategory != CommonDeviceCapabilities.DeviceCategoryEn.Camera)
                {
                    return false;
                }
            }
            return true;
        }

        // AndFeatures
        public static DeviceFeature AndFeatures(ArrayList devices)
        {
            // Starts from the mask 0xffffff and ANDs in each feature set, so only shared flags
            // remain: {A,B} and {B,C} give {B}. Null or empty gives Unknown.
            DeviceFeature feature = (DeviceFeature)0xffffff;

            if (devices is null)
            {
                return DeviceFeature.Unknown;
            }
            if (devices.Count == 0)
            {
                return DeviceFeature.Unknown;
            }

            foreach (IDevice device in devices)
            {
                feature &= device.TypeInfo.FeatureSet;
            }

            return feature;
        }

        // IsPossibleSettingsDistribute
        public static bool IsPossibleSettingsDistribute(IEnumerable<IDevice> devices, string hardwareID, string sv, bool showMessages = true)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count() == 0)
            {
                return false;
            }

            // A settings file without a hardware type always asks, even when showMessages is
            // false, and Yes allows the transfer.
            if (hardwareID.Length == 0)
            {
                var result = TopMostMessageBox.Show(DeviceTools.tr("The settings file does not contain the hardware type. Transferring settings from a different hardware type will cause inconsistent configuration.\nDo you want to continue?"),
                    DeviceTools.tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                return result == DialogResult.Yes;
            }

            bool found_rcp = false;
            bool found_onvif = false;

            string txt = "";
            string mixedDeviceTypes = DeviceTools.tr("Multiple device types. Transferring not possible.");

            foreach (var device in devices)
            {
                // Recorder and management classes are refused, and mixing ONVIF with RCP+ is
                // refused; the first problem found stops the loop.
                switch (device.DeviceClassType)
                {
                    case DeviceClassType.Divar:
                    case DeviceClassType.DivarAN3k5k:
                    case DeviceClassType.DiBos:
                    case DeviceClassType.Bvms:
                        txt = DeviceCreator.TranslatedMessages.DeviceNotSupported + " " + device.URL.ID;
                        break;
                    case DeviceClassType.Onvif:
                        found_onvif = true;
                        if (found_rcp) { txt = mixedDeviceTypes; }
                        break;
                    case DeviceClassType.Rcpp:
                        found_rcp = true;
                        // The device's hex HWVersion is parsed, reduced to a hardware ID and
                        // formatted as two upper-case hex digits, so an ID of 0x1F must match "1F"
                        // exactly.
                        if (found_onvif) { txt = mixedDeviceTypes; }

                        // check also hw id
                        if (hardwareID != String.Format("{0:X2}", DeviceTypes.GetRcppHwId(Convert.ToUInt32(device.HWVersion, 16))))
                        {
                            // hardware does not match -> error
                            txt = mixedDeviceTypes;
                        }

                        // if hardware IDs do match, check firmware version
                        if(txt.Length == 0)
                        {
                            // Only this one type gets the firmware check, against a fixed version
                            // string.
                            if(device.Type == DeviceType.TELEX_CMD_RAV && device.SWVersion.IsFirmwareVersion("<", "08000592"))
                            {
                                txt = DeviceTools.tr("Settings file has obsolete firmware version.");
                            }
                        }
                        break;
                }

                if (txt.Length > 0)
                {
                    break;
                }
            }

            if (txt.Length > 0)
            {
                if (showMessages)
                {
                    TopMostMessageBox.Show(txt, DeviceTools.tr("Transfer Settings"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }
            return true;
        }

        // IsPossibleAddDeviceToSystem
        public static bool IsPossibleAddDeviceToSystem(IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices == null");
                return false;
            }

            if (devices.Count() == 0)
            {
                CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices.Count == 0");
                return false;
            }

            List<DeviceClassType> types = new List<DeviceClassType>();
            foreach (IDevice device in devices)
            {
                // Devices of unknown type, or with any error set, block the whole selection.
                if (device.Type == DeviceType.Unknown || device.Error != null)
                {
                    CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.Type == DeviceType.Unknown || device.DuplicateAddress");
                    return false;
                }

                types.Add(device.DeviceClassType);
                // A device already in every system config cannot be added again.
                if (SystemConfigCollection.DeviceIncludedInAllConfigs(device) == true) // cannot use used because of license check
                {
                    CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - SystemConfigCollection.DeviceIncludedInAllConfigs(device)");
                    return false;
                }

                // A storage-manager device that is itself registered as a system config cannot be
                // added as a device.
                if (device.IsStorageManagerFamily == true && SystemConfigCollection.Get(device.URL.ID) != null)
                {
                    CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.IsStorageManagerFamily && SystemConfigCollection.Get(device.URL.ID) != null");
                    return false;
                }
            }

            // After duplicates are removed, iSCSI must be the only class in the selection.
            types = types.Distinct().ToList();
            if (types.Contains(DeviceClassType.Iscsi) == true && types.Count > 1)
            {
                CmLog.Log(LoggingType.Debug, "DeviceTools.IsPossibleAddDeviceToSystem: false - types.Contains(DeviceClassType.Iscsi) && types.Count > 1");
                return false;
            }

            return true;
        }

        // EnoughLicensedChannels
        public static bool EnoughLicensedChannels(IEnumerable<IDevice> devices, bool showMessages, Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig)
        {
            if (devices == null)
            {
                return true;
            }
            if (devices.Count() == 0)
            {
                return true;
            }

            VrmLicenseInformation licenses = null;
            // Only server configs with license information are checked; every other case returns
            // true.
            if (systemConfig is SystemConfigServer)
            {
                licenses = (systemConfig as SystemConfigServer).VrmLicenseInformation;
            }
            else
            {
                return true;
            }

            if (licenses is null)
            {
                return true;
            }

            List<bool> possibleLicense = null;
            // The needed count is cumulative: with 16 licensed and 10 used, 6 are free; two
            // devices needing 4 each reach 8 at the second device, which fails.
            int freeLicenses = licenses.LicensedChannels - licenses.UsedChannels;
            int overallNeededLicenses = 0;
            foreach (IDevice device in devices)
            {
                overallNeededLicenses += Britetec.VidosLite.ConfigManager.SystemConfig.DeviceCreator.GetLicensesNeeded(
                        device, device.Capabilities.VideoInputCount, out possibleLicense);

                if (overallNeededLicenses > freeLicenses)
                {
                    if (showMessages)
                    {
                        TopMostMessageBox.Show(DeviceTools.tr("Not enough licensed channels."), DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Without messages the first offline device returns false. With messages every offline
        /// device is collected and listed in one dialog before false is returned.
        /// </summary>
        public static bool AllDevicesOnline(ArrayList devices, bool showMessages)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            List<List<string>> texts = new List<List<string>>();

            List<string> header = new List<string>();
            header.Add(DeviceTools.tr("Device"));
            header.Add(DeviceTools.tr("Device Type"));

            foreach (IDevice device in devices)
            {
                if (device.StatusAvailable == false)
                {
                    if (showMessages == true)
                    {
                        List<string> key = new List<string>();
                        key.Add(device.URL.ID);
                        key.Add(device.TypeInfo.Name);
                        texts.Add(key);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (texts.Count > 0)
            {
                MsgListDialog dlg = new MsgListDialog(tr("The following devices are offline:"), "", header, texts,
                                                      tr("Error"), MessageBoxButtons.OK);
                dlg.Width = 600;
                dlg.ShowDialog();
                dlg.Dispose();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as AllDevicesOnline, testing the Locked flag instead of StatusAvailable.
        /// </summary>
        public static bool AllDevicesUnlocked(ArrayList devices, bool showMessages)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            List<List<string>> texts = new List<List<string>>();

            List<string> header = new List<string>();
            header.Add(DeviceTools.tr("Device"));
            header.Add(DeviceTools.tr("Device Type"));

            foreach (IDevice device in devices)
            {
                if (device.Locked == true)
                {
                    if (showMessages == true)
                    {
                        List<string> key = new List<string>();
                        key.Add(device.URL.ID);
                        key.Add(device.TypeInfo.Name);
                        texts.Add(key);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (texts.Count > 0)
            {
                MsgListDialog dlg = new MsgListDialog(DeviceTools.tr("The following devices are locked:"), "", header, texts,
                                                      DeviceTools.tr("Error"), MessageBoxButtons.OK);
                dlg.Width = 600;
                dlg.ShowDialog();
                dlg.Dispose();
                return false;
            }

            return true;
        }

        // DeviceIsInForcePwdMode
        public static bool DeviceIsInForcePwdMode(ArrayList devices)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // True as soon as one device is in forced-password mode; null or empty gives
                // false.
                if (device.Capabilities.IsInForcePwdMode == true)
                {
                    return true;
                }
            }
            return false;
        }

        // DeviceIsManagedByVRM
        public static bool DeviceIsManagedByVRM(ArrayList devices)
        {
            // True if the first or second recording entry of any device has a managing recorder;
            // later entries are not checked.
            foreach (IDevice device in devices)
            {
                if (device.RecordingManager.Recording != null && device.RecordingManager.Recording.Length > 0)
                {
                    if (device.RecordingManager.Recording[0] != null && device.RecordingManager.Recording[0].ManagingVRM != null)
                    {
                        return true;
                    }
                    else if (device.RecordingManager.Recording.Length >= 2 && device.RecordingManager.Recording[1] != null && device.RecordingManager.Recording[1].ManagingVRM != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // IsPossibleUploadCertificate
        public static bool IsPossibleUploadCertificate(ArrayList devices)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // Any device of these classes blocks the upload for the whole selection.
                if (device.DeviceClassType == DeviceClassType.Onvif ||
                    device.DeviceClassType == DeviceClassType.Divar ||
                    device.DeviceClassType == DeviceClassType.DivarAN3k5k ||
                    device.DeviceClassType == DeviceClassType.DiBos ||
                    device.DeviceClassType == DeviceClassType.Bvms)
                {
                    return false;
                }

                DeviceTypeInfo info = device.TypeInfo;

                // Cameras are excluded except the one listed type, which is also exempt from the
                // software version check against 592.
                if (info.FeatureSet.HasFlag(DeviceFeature.Camera) && device.Type != DeviceType.FLEXIDOME_MULTI_4000i)
                {
                    return false;
                }

                if (device.Type != DeviceType.FLEXIDOME_MULTI_4000i && device.SWVersionInt < 592)
                {
                    return false;
                }
            }
            return true;
        }

        // IsPossibleUploadStampingBitmap
        public static bool IsPossibleUploadStampingBitmap(ArrayList devices)
        {
            if (devices is null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }

            // the image must support display stamping
            foreach (IDevice device in devices)
            {
                // Same class exclusion as for certificates; the listed decoder and switch types
                // are also refused.
                if (device.DeviceClassType == DeviceClassType.Onvif ||
                    device.DeviceClassType == DeviceClassType.Divar ||
                    device.DeviceClassType == DeviceClassType.DivarAN3k5k ||
                    device.DeviceClassType == DeviceClassType.DiBos ||
                    device.DeviceClassType == DeviceClassType.Bvms)
                {
                    return false;
                }

                switch (device.Type)
                {
                    case DeviceType.VIP_XD:
                    case DeviceType.VIP_XD_HD:
                    case DeviceType.VIDEOJET_DECODER_7000:
                    case DeviceType.VIDEOJET_DECODER_3000:
                    case DeviceType.VIDEOJET_DECODER_8000:
                    case DeviceType.NetworkScan_AkkuSwitch:
                    case DeviceType.VIDEOJET_DECODER_5000:
                        return false;
                    default:
                        //do nothing
                        break;
                }

                // Devices below software version 1552 cannot take a stamping bitmap.
                if (device.SWVersionInt < 1552)
                {
                    return false;
                }
            }
            return true;
        }

        // IsPossibleDownloadMaintenanceLog
        public static bool IsPossibleDownloadMaintenanceLog(ArrayList devices)
        {
            if (devices is null || devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // Every device must be authenticated. For RCP+ devices the version checks run over
                // the whole selection, not only the current device.
                if (device.Status != DeviceStatus.Authenticated)
                {
                    return false;
                }
                switch (device.DeviceClassType)
                {
                    case DeviceClassType.Rcpp:
                        if (RcppUtil.ContainsDevice(devices, DeviceType.VIDEOJET_DECODER_7000) == true && device.SWVersionInt < 0x1001)
                        {
                            return false;
                        }
                        if (RcppUtil.IsDeviceFirmwareVersion(devices, "<", 0x592) == true)
                        {
                            return false;
                        }
                        break;
                    case DeviceClassType.Iscsi:
                        string typeStr = DeviceTypes.GetTypeString(device.Type);
                        // iSCSI devices qualify only when their type string starts with the given
                        // prefix.
                        if (!typeStr.StartsWith("DSA E2800"))
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        // IsKnownDevice
        public static bool IsKnownDevice(IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count() == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // Any device of unknown type makes the selection unknown; null or empty gives
                // false.
                if (device.Type == DeviceType.Unknown)
                {
                    return false;
                }
            }

            return true;
        }

        // HasFamily
        public static bool HasFamily(IEnumerable<IDevice> devices, DTPlatform family)
        {
            // True if any device is on the platform; an empty sequence gives false.
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.Platform == family)
                {
                    return true;
                }
            }

            return false;
        }

        // CommonPlatform
        public static DTPlatform CommonPlatform(IEnumerable<IDevice> devices)
        {
            // The first device sets the platform and any different one gives Unknown; an empty
            // sequence also gives Unknown.
            DTPlatform commonPlatform = DTPlatform.Unknown;
            bool first = true;

            foreach (IDevice device in devices)
            {
                if (first)
                {
                    commonPlatform = device.TypeInfo.Platform;
                }
                else if (commonPlatform != device.TypeInfo.Platform)
                {
                    return DTPlatform.Unknown;
                }

                first = false;
            }

            return commonPlatform;
        }

        // RealVideoInputCount
        public static int RealVideoInputCount(IDevice device)
        {
            // Devices without the camera feature count 0 cameras; single-sensor cameras count 1.
            if (!device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
            {
                // not a camera. Cannot translate video inputs to cameras
                return 0;
            }
            else if (device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
            {
                // Multi-sensor cameras use their loaded camera list; when it is empty, product
                // 0x59 falls back to 4 and others to 1.
                if (device.Camera.Count != 0)
                {
                    // use real hardware settings, if they are available
                    return device.Camera.Count;
                }

                switch (device.TypeInfo.ProductID)
                {
                    case 0x59: return 4;
                }

                return 1;
            }
            else
            {
                return 1;
            }
        }

        // HasImagePipeFeatures
        public static bool HasImagePipeFeatures(IDevice device)
        {
            // true if image pipe features are allowed for this device
            if (device.TypeInfo.Platform == DTPlatform.CPP13)
            {
                // The CPP13 platform and the three listed product IDs return false; every other
                // device returns true.
                return false;
            }

            switch (device.TypeInfo.ProductID)
            {
                case 0x5c: case 0x63:
                case 0x6b:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Reloads the current view, saving pending page edits first. An open grid view takes
        /// priority and is simply reloaded.
        /// </summary>
        public static void ReloadAll(bool reconnect = true, bool enforceLoadInitialValues = false)
        {
            if (GlobalState.Instance != null)
            {
                if(GlobalState.Instance.MainWindow.TryGetGridView(out var gridView))
                {
                    gridView.Reload();
                    return;
                }

                bool resViewReload = true;

                var resView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
                if (resView != null)
                {
                    string refreshActionTagName;
                    // The attribute key is spelled "refreshAcion" here, so page XML must use that
                    // spelling. The value "reload_values" turns off reconnect and full reload, so
                    // only the page reloads its values.
                    if (resView.IConfigView.DynTabControl.SelectedPage != null &&
                        resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage != null &&
                        resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes != null &&
                        resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes.TryGetValue("refreshAcion", out refreshActionTagName) == true &&
                        refreshActionTagName == "reload_values")
                    {
                        // do not save with reconnect
                        reconnect = false;
                        resViewReload = false;
                    }

                    // The handler unsubscribes itself first, so a later save on the same view does
                    // not run it again.
                    Action<IConfigView, LogicDynTabPage, bool, string> IConfigView_pageValuesSavedHandler = null;
                    IConfigView_pageValuesSavedHandler = (v, x, y, z) =>
                    {
                        resView.IConfigView.pageValuesSaved -= IConfigView_pageValuesSavedHandler;

                        // Reconnect happens before the reload, so the reloaded values come from
                        // the fresh connections.
                        if (reconnect == true)
                        {
                            resView.Targets.Devices.ForEach(d => d.Reconnect());
                            RcpSystem.setOption(5, new byte[32]);   // reset system seq number
                        }
                        if (resViewReload == true || enforceLoadInitialValues == true)
                        {
                            resView.Reload();
                        }
                        else
                        {
                            resView.IConfigView.DynTabControl.SelectedPage?.LoadValues();
                        }
                    };

                    // Unsaved changes are saved first and the reload runs from the saved event.
                    // Without changes the handler is called directly with empty arguments.
                    if (resView.IConfigView.DynTabControl.CheckChangedValues() == true)
                    {
                        resView.IConfigView.pageValuesSaved += IConfigView_pageValuesSavedHandler;
                        resView.IConfigView.DynTabControl.SaveDeviceSettings(true);
                    }
                    else
                    {
                        IConfigView_pageValuesSavedHandler(null, null, false, string.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Loads all initial values for the devices of the selected resource view, passing the
        /// optional callback for when they are received.
        /// </summary>
        private static void CompleteReloadInitialValuesFromSelectedResourceViewS1(DeviceManager.InitialValuesReceivedEvent onTaskFinished = null)
        {
            if (GlobalState.Instance == null || GlobalState.Instance.MainViewResource == null)
            {
                return;
            }
            DeviceManager.LoadInitialValues(GlobalState.Instance.MainViewResource.GetSelectedIResourceView().Targets.Devices, LoadInitialValuesMode.All, onTaskFinished, null);
        }

        /// <summary>
        /// Clears a device's stored password when it is about to leave systemConfig and no other
        /// config still holds it. An empty ID, a null config or an unknown device does nothing.
        /// </summary>
        public static void CheckClearDevicePassword(string deviceUrlID, Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig, bool setDefaultUser = true)
        {
            if (deviceUrlID.Length == 0 || systemConfig == null)
            {
                return;
            }

            var dev = DeviceManager.GetDeviceByUrlID(deviceUrlID);
            if (dev is null)
            {
                return;
            }

            bool passwordIsSave = false;
            List<GenericContainer2<ISystemConfig, SCDevice>> sc = SystemConfigCollection.GetSystemConfigAndSCDevice(deviceUrlID);
            foreach (GenericContainer2<ISystemConfig, SCDevice> sys in sc)
            {
                // One entry from any other config is enough to keep the password.
                if (sys.Value1 != null && sys.Value1.ID != systemConfig.ID)
                {
                    passwordIsSave = true;
                    break;
                }
            }

            if (passwordIsSave is false)
            {
                dev.URL.Password = "";

                if (setDefaultUser is true)
                {
                    // Only RCP+ devices get their user reset; one rack type gets the storage admin
                    // name, and all other RCP+ types get the service name.
                    switch (dev.DeviceClassType)
                    {
                        case DeviceClassType.Rcpp:
                            switch (dev.Type)
                            {
                                case DeviceType.RX2530_Mk_II:
                                    if (dev.URL.Username != "srvadmin")
                                    {
                                        dev.URL.Username = "srvadmin";
                                    }
                                    break;
                                default:
                                    if (dev.URL.Username != "service")
                                    {
                                        dev.URL.Username = "service";
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        public static void WriteURLsToFile(IEnumerable<IDevice> devices)
        {
            if (devices.Count() == 0)
            {
                return;
            }

            // The default name is urls.txt. With CheckFileExists off, a new file can be named, and
            // an existing one is overwritten because the writer does not append.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = DeviceTools.tr("Choose the file Destination");
            dlg.FileName = "urls" + ".txt";
            dlg.Filter = "txt files (*.txt)|*.txt";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = false;

            DialogResult res = dlg.ShowDialog();
            if (res != DialogResult.OK)
            {
                return;
            }

            try
            {
                using (TextWriter writerToFile = new StreamWriter(dlg.FileName, false))
                {
                    foreach (var device in devices)
                    {
                        // Each URL is written as one line through the Use callback.
                        device.URL.Use((url) => { writerToFile.WriteLine(url); });
                    }
                }
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(DeviceTools.tr("Error writing file:") + " " + ex.Message, DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            } 
        }

        // RemoveDecoderLogo
        public static void RemoveDecoderLogo(IEnumerable<IDevice> devices, params object[] _params)
        {
            // Uploads a zero-length body named after the first parameter plus ".jpg", so "logo"
            // becomes "logo.jpg". A first parameter that is not a string turns into null, and the
            // name is then just ".jpg".
            if (devices.Count() == 0)
            {
                return;
            }
            if (_params.Length == 0)
            {
                return;
            }

            string filename = (_params[0] as string) + ".jpg";
            using (NetworkDataTransferDialog transferDlg = new NetworkDataTransferDialog())
            {
                transferDlg.Text = DeviceTools.tr("Remove logo");

                transferDlg.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
                transferDlg.TransferOptions.MimeInfo = new MimeInfo();
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
                transferDlg.TransferOptions.MimeInfo.AddContentDisposition("filename", filename);
                transferDlg.TransferOptions.MimeInfo.AddContentType("application/octet-stream");

                transferDlg.TransferOptions.UrlPath = "upload_ext.htm";
                transferDlg.TransferOptions.UploadContent = new byte[] { };

                transferDlg.SetDevices(devices);
                // The main window is the owner when one exists; otherwise the dialog opens without
                // an owner.
                transferDlg.ShowDialog(GlobalState.Instance != null && GlobalState.Instance.MainWindow != null ? GlobalState.Instance.MainWindow : null);
            }
        }
        #endregion ============================================================ Methods ================================================================

        #region ============================================================ Private =============================================================
        /// <summary>
        /// Finish callback for every manager made by Delete: it unsubscribes and reports partial
        /// failure only when the manager shows dialogs.
        /// </summary>
        private static void DeviceDestroyerManagerFinished(DeviceDestroyerManager instance, bool success)
        {
            if (instance != null)
            {
                instance.finished -= DeviceDestroyerManagerFinished;
            }

            if (!success && instance.ShowDialogs)
            {
                DialogResult res = TopMostMessageBox.Show(DeviceTools.tr("Not all devices could be removed."),
                                        DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Runs first on each creator's completion: it disconnects events, unsubscribes and drops
        /// the creator from the list. The message is shown only for unknown-device creation,
        /// because server flows report through the editor.
        /// </summary>
        private static void OnCreateDeviceFinished(DeviceCreator dc, DCEventArgs e)
        {
            dc.DisconnectEvents();
            dc.completed -= OnCreateDeviceFinished;
            m_deviceCreator.Remove(dc);
            if (!e.Success && dc.CreateUnknownDevice)
            {
                DialogResult res = TopMostMessageBox.Show(DeviceTools.tr("Creating device failed."),
                                        DeviceTools.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Config-tree removals still running; DeletePool adds them under the lock and the reply
        /// callback removes them.
        /// </summary>
        private static List<SCAddRemoveItems> m_scAddRemoveItems = new List<SCAddRemoveItems>();
        /// <summary>
        /// Reply for each queued removal: ignores other senders, drops the item from the list under
        /// the lock and disposes it outside the lock.
        /// </summary>
        private static void scAddRemoveItems_reply(object instance, bool success)
        {
            var itemToBeRemoved = instance as SCAddRemoveItems;
            if (itemToBeRemoved == null)
                return;
            lock (m_scAddRemoveItems)
            {
                m_scAddRemoveItems.Remove(itemToBeRemoved); //this call may block until the lock has been acquired
            }
            itemToBeRemoved.Dispose();
        }
        /// <summary>
        /// Self-unsubscribing save handler that reloads the page's resource view once.
        /// </summary>
        private static void IConfigView_pageValuesSaved(IConfigView arg1, LogicDynTabPage arg2, bool arg3, string arg4)
        {
            if (arg1 != null)
            {
                arg1.pageValuesSaved -= IConfigView_pageValuesSaved;
            }
            arg1.DynTabControl.ResourceView.Reload();
        }
        /// <summary>
        /// Self-unsubscribing save handler that reloads all initial values for the selected view.
        /// </summary>
        private static void IConfigView_pageValuesSaved1(IConfigView arg1, LogicDynTabPage arg2, bool arg3, string arg4)
        {
            if (arg1 != null)
            {
                arg1.pageValuesSaved -= IConfigView_pageValuesSaved1;
            }
            CompleteReloadInitialValuesFromSelectedResourceViewS1();
        }

        // RebootTimer_Elapsed
        private static System.Timers.Timer m_rebootTimer = new System.Timers.Timer();
        /// <summary>
        /// Devices waiting for the delayed reset; always accessed under a lock on the list itself.
        /// </summary>
        private static List<IDevice> m_rebootDevices = new List<IDevice>();
        /// <summary>
        /// Copies and clears the queue under the lock, then resets outside it, so ResetDevices can
        /// queue a new batch without waiting for hardware calls.
        /// </summary>
        private static void RebootTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<IDevice> devices;
            lock (m_rebootDevices)
            {
                devices = new List<IDevice>(m_rebootDevices);
                m_rebootDevices.Clear();
            }
            foreach (IDevice device in devices)
            {
                device.ResetHardware();
            }
        }
        #endregion ============================================================ Private ==============================================================
    }
    #endregion DeviceTools
}
