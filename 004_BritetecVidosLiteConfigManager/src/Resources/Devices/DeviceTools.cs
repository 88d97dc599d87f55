/*
 * Static helpers that a configuration UI calls to act on devices and on the server configurations
 * that hold them. Device creation and pool or device removal go through creator and destroyer
 * objects, which are held in static lists until their completion callbacks run. Session
 * credentials are pushed to the selected devices, and the devices that received them are recorded
 * per system configuration ID. A one-shot timer, which Init wires up, runs delayed reboots from a
 * shared queue. The remaining methods open dialogs, browsers, external tools and uploads, or
 * answer capability checks that gate those operations.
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
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Has only static members, so every field below is shared state for the whole process, not for
    /// one caller.
    /// </summary>
    public class DeviceTools
    {
        /// <summary>
        /// Holds each started DeviceCreator until OnCreateDeviceFinished removes it. The list is
        /// created lazily on the first creation, with capacity 16.
        /// </summary>
        private static System.Collections.Generic.List<DeviceCreator> m_deviceCreator = null;
        /// <summary>
        /// Tracks pending pool and iSCSI removal requests until scAddRemoveItems_reply disposes
        /// them. Every access locks on the list itself, because replies may come back while new
        /// requests are added.
        /// </summary>
        private static System.Collections.Generic.List<SCAddRemoveItems> m_scAddRemoveItems = new System.Collections.Generic.List<SCAddRemoveItems>();
        public static string DefaultAmbarellaPath = "\\\\10.30.20.30\\Quantum\\Produkte\\Test\\Ambarella\\6.30";
        public static string DefaultOasisPath = "\\\\10.30.20.30\\Quantum\\Produkte\\Test\\Oasis\\5.92";
        public static string DefaultVIPXPath = "\\\\10.30.20.30\\Quantum\\Produkte\\Test\\Vip_X\\5.93";
        /// <summary>
        /// Translated once, when the type is first initialised, so a later change of language does
        /// not reach this value.
        /// </summary>
        public static string s_Error = tr("Error");
        /// <summary>
        /// Single-shot timer for delayed reboots. Init sets AutoReset to false and attaches the
        /// Elapsed handler, so ResetDevices with a delay only reboots anything after Init has run.
        /// </summary>
        private static System.Timers.Timer m_rebootTimer = new System.Timers.Timer();
        /// <summary>
        /// Queue of devices that are waiting for the reboot timer. ResetDevices replaces its
        /// contents and RebootTimer_Elapsed empties it.
        /// </summary>
        private static System.Collections.Generic.List<IDevice> m_rebootDevices = new System.Collections.Generic.List<IDevice>();
        private static System.ComponentModel.ISynchronizeInvoke m_synchronizingObject = default;
        /// <summary>
        /// Maps a system configuration ID to the devices that got session credentials through
        /// SetSessionAuthentication. The empty string is the key used when no configuration ID is
        /// given.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IDevice>> s_sessionAuthenticationSet = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IDevice>>();

        /// <summary>
        /// Looks up every user-facing string of this class under the "DeviceTools" context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("DeviceTools", text);
        }

        /// <summary>
        /// Must run once before any delayed reboot. It stores the synchronising object, sets a
        /// default one-second single-shot interval and hooks RebootTimer_Elapsed; ResetDevices
        /// overwrites the interval with its own delay.
        /// </summary>
        public static void Init(System.ComponentModel.ISynchronizeInvoke syncObject)
        {
            m_synchronizingObject = syncObject;
            m_rebootTimer.Interval = 1000.0;
            m_rebootTimer.AutoReset = false;
            m_rebootTimer.Elapsed += RebootTimer_Elapsed;
        }

        public static void BlinkPowerLed(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return;
            }

            foreach (IDevice item in devices)
            {
                // Only authenticated devices receive the write. For any other device nothing is
                // sent.
                if (item.Status == DeviceStatus.Authenticated)
                {
                    // Writes the byte value 1 to the opcode shown, fire-and-forget, using default
                    // ValueOptions with no response handler.
                    item.WriteDeviceValue((OpCode)20774961u, 0, (byte)1, new ValueOptions());
                    continue;
                }

                if (item is RcppDevice)
                {
                    byte[] buffer = new byte[4];
                    buffer[3] = 7;
                }
            }
        }

        public static void ReloadInitialValues(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return;
            }

            foreach (IDevice item in devices)
            {
                // Requests a full reload of initial values with no completion callback, so the
                // caller cannot tell when the values have arrived.
                item.LoadInitialValues(LoadInitialValuesMode.All, null);
            }
        }

        public static void ResetDevice(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return;
            }

            foreach (IDevice item in devices)
            {
                // Passes true to ResetHardware, as ResetDevices and RebootTimer_Elapsed also do,
                // so each device is rebooted straight away without a confirmation.
                item.ResetHardware(true);
            }
        }

        public static void SetHardwareToDefaults(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return;
            }

            foreach (IDevice item in devices)
            {
                item.SetHardwareToDefaults();
            }
        }

        public static void SetHardwareToFactoryDefaults(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                return;
            }

            foreach (IDevice item in devices)
            {
                item.SetHardwareToFactoryDefaults();
            }
        }

        /// <summary>
        /// Interactive overload: it delegates with showDialogs set to true, so the DeviceEditor
        /// dialog supplies the URL, the type and the VRM option.
        /// </summary>
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID)
        {
            return NewDevice(systemConfigID, group, poolID, true);
        }

        /// <summary>
        /// Non-interactive overload: the caller supplies the type and the URL. A duplicate URL ID
        /// throws instead of showing a message.
        /// </summary>
        public static DeviceCreator NewDevice(string systemConfigID, string group, int poolID, DeviceType deviceType, Url deviceURL, bool managedbyVRM, bool connectToDevice, DeviceCreator.CompletedEvent onCreated = null)
        {
            return NewDevice(systemConfigID, group, poolID, false, connectToDevice, deviceType, deviceURL, managedbyVRM, onCreated);
        }

        /// <summary>
        /// The core of creation. runCreateDevice does the duplicate check and starts a
        /// DeviceCreator. In dialog mode the editor calls it through CreateAction, and it may call
        /// it several times while it is open; otherwise it runs once at once. The value returned is
        /// whichever creator was started last, or null if none was.
        /// </summary>
        private static DeviceCreator NewDevice(string systemConfigID, string group, int poolID, bool showDialogs, bool connectToDevice = true, DeviceType deviceType = DeviceType.Unknown, Url deviceURL = null, bool managedbyVRM = false, DeviceCreator.CompletedEvent onCreated = null)
        {
            ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);
            if (systemConfig == null)
            {
                return null;
            }

            bool showServerOption = false;
            bool forceVrmMode = false;
            // In a server configuration the editor offers a server option, unless the server's own
            // device reports ManagedRecordingInstance equal to 2. In that case the option is
            // hidden and VRM recording is forced for every new device.
            if (systemConfig.Type == SCDBType.Server)
            {
                showServerOption = true;
                if (systemConfig.Device != null && systemConfig.Device.ManagedRecordingInstance == 2)
                {
                    showServerOption = false;
                    forceVrmMode = true;
                }
            }

            // Only non-server configurations create the device even when it is unknown. Server
            // configurations route their results to the editor's OnCreateDeviceFinished instead of
            // a message box.
            bool createUnknownDevice = true;
            if (systemConfig.Type == SCDBType.Server)
            {
                createUnknownDevice = false;
            }

            DeviceEditor deviceEditor = null;
            DeviceCreator deviceCreator = null;
            System.Action<object> runCreateDevice = delegate
            {
                // Fetched again inside the action because the modal editor can stay open a long
                // time. If the configuration disappears meanwhile, nothing is created.
                systemConfig = SystemConfigCollection.Get(systemConfigID);
                if (systemConfig == null)
                {
                    return;
                }

                // In dialog mode the editor's current URL and type override the parameters that
                // were captured, so each press of the create button uses what the user entered.
                if (showDialogs && deviceEditor != null)
                {
                    deviceURL = deviceEditor.URL;
                    deviceType = deviceEditor.DeviceType;
                }

                // A missing URL becomes an empty Url so that the ID lookups below never get null.
                if (deviceURL == null)
                {
                    deviceURL = new Url();
                }

                bool existsURLinDataServer = false;
                // A URL counts as taken if it is the ID of a system data server, or the URL of any
                // configuration, as well as when the current configuration already has a device
                // with that URL ID.
                if (SystemConfigCollection.SystemDataServerDictionary.ContainsKey(deviceURL.ID))
                {
                    existsURLinDataServer = true;
                }

                if (SystemConfigCollection.GetByURL(deviceURL) != null)
                {
                    existsURLinDataServer = true;
                }

                if (systemConfig.SCDeviceCollection.GetDeviceByUrlID(deviceURL.ID) != null || existsURLinDataServer)
                {
                    // The duplicate message ends with the conflicting ID on its own line.
                    string duplicateMessage = tr("Device with the following ID already exists:") + "\n" + deviceURL.ID;
                    if (showDialogs && deviceEditor != null)
                    {
                        // Non-server editors show a modal error. Server editors get a failed
                        // DCEventArgs so that they can show the error themselves and stay open.
                        if (createUnknownDevice)
                        {
                            TopMostMessageBox.Show(duplicateMessage, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
                        }
                        else
                        {
                            deviceEditor.OnCreateDeviceFinished(null, new DCEventArgs(false, duplicateMessage));
                        }
                    }
                    else
                    {
                        // Without dialogs the duplicate is reported by throwing an exception,
                        // which reaches the caller of the public overload.
                        Exception ex = new Exception(duplicateMessage);
                        throw ex;
                    }
                }
                else
                {
                    deviceCreator = new DeviceCreator(systemConfig.ID, deviceType, deviceURL, group, showDialogs, connectToDevice, createUnknownDevice);
                    if (deviceCreator == null)
                    {
                        return;
                    }

                    deviceCreator.PoolID = poolID;
                    // RecordingFlag is set only for server configurations. It is 1 when VRM mode
                    // is forced or chosen, so forceVrmMode overrides an unticked editor checkbox;
                    // otherwise it is 0.
                    if (systemConfig.Type == SCDBType.Server)
                    {
                        if (showDialogs && deviceEditor != null)
                        {
                            managedbyVRM = deviceEditor.ManagedbyVRM;
                        }

                        deviceCreator.RecordingFlag = (byte)(forceVrmMode || managedbyVRM ? 1 : 0);
                    }

                    // OnCreateDeviceFinished is subscribed first, so it detaches events and
                    // removes the creator from m_deviceCreator before the caller's onCreated and
                    // the editor's handler run.
                    deviceCreator.completed += OnCreateDeviceFinished;
                    if (onCreated != null)
                    {
                        deviceCreator.completed += onCreated;
                    }

                    deviceCreator.ShowLicenseErrorMsg = true;
                    if (m_deviceCreator == null)
                    {
                        m_deviceCreator = new System.Collections.Generic.List<DeviceCreator>(16);
                    }

                    // Storing the creator keeps a reference to it while it works.
                    // OnCreateDeviceFinished removes it again.
                    m_deviceCreator.Add(deviceCreator);
                    if (deviceEditor != null && !createUnknownDevice)
                    {
                        deviceCreator.completed += deviceEditor.OnCreateDeviceFinished;
                    }

                    deviceCreator.Start();
                }
            };
            if (showDialogs)
            {
                // The second argument asks the editor to handle completion itself, which is true
                // only for server configurations. ShowDialog blocks until the user closes the
                // editor, and the editor is disposed straight after.
                deviceEditor = new DeviceEditor(showServerOption, !createUnknownDevice);
                deviceEditor.CreateAction = runCreateDevice;
                deviceEditor.ShowDialog();
                deviceEditor.Dispose();
            }
            else
            {
                runCreateDevice(null);
            }

            return deviceCreator;
        }

        /// <summary>
        /// Adds a storage pool to a server configuration. With showDialog, failures return silently
        /// or show a warning; without it, they throw with a message. The free ID is taken before
        /// the name dialog and checked again after it, because the collection can change while the
        /// dialog is open.
        /// </summary>
        public static void NewPool(string systemConfigID, string group, bool showDialog = true, string poolName = "")
        {
            string remoteDbError = "Remote DB error";
            ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);
            // Pools exist only in server configurations; any other type, or a missing
            // configuration, is treated as a remote database error.
            if (systemConfig == null || systemConfig.Type != SCDBType.Server)
            {
                if (showDialog)
                {
                    return;
                }

                Exception ex = new Exception(remoteDbError);
                throw ex;
            }

            if (systemConfig.SCPoolCollection == null)
            {
                if (showDialog)
                {
                    return;
                }

                Exception ex = new Exception(remoteDbError);
                throw ex;
            }

            SCPool sCPool = new SCPool();
            // Builds a pools element with one pool child, so the SCPool is created from XML shaped
            // like the stored configuration.
            XmlElement poolsElement = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pools]);
            XmlElement poolElement = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[sCPool.NodeType]);
            poolsElement.AppendChild(poolElement);
            // GetFreeID returns a negative value when no ID is left. The pool is built before that
            // check, so the negative ID is written into the XML of a pool that is then thrown
            // away.
            int reservedID = systemConfig.SCPoolCollection.GetFreeID();
            poolElement.SetAttribute("id", reservedID.ToString());
            sCPool.Create(poolElement, systemConfig, true);
            if (reservedID < 0)
            {
                string maxPoolsMessage = tr("Maximum number of pools has been reached.");
                if (showDialog)
                {
                    TopMostMessageBox.Show(maxPoolsMessage, tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null);
                    return;
                }

                Exception ex = new Exception(maxPoolsMessage);
                throw ex;
            }

            PoolEditor poolEditor = null;
            if (showDialog)
            {
                poolEditor = new PoolEditor();
                poolEditor.PoolName = string.Format(tr("Pool {0}"), sCPool.ID);
                poolEditor.ShowDialog();
                // Cancelling the name dialog abandons the pool. Nothing has been added to the
                // collection at that point.
                if (poolEditor.DialogResult != DialogResult.OK)
                {
                    poolEditor.Dispose();
                    return;
                }
            }

            // An empty name from the dialog or from the caller falls back to "Pool " plus the ID.
            // For example, ID 3 gives "Pool 3", which is not passed through the translator as the
            // dialog default is.
            sCPool.Name = (showDialog && poolEditor != null) ? poolEditor.PoolName : poolName;
            if (sCPool.Name.Length == 0)
            {
                sCPool.Name = "Pool " + sCPool.ID;
            }

            if (showDialog && poolEditor != null)
            {
                poolEditor.Dispose();
            }

            systemConfig = SystemConfigCollection.Get(systemConfigID);
            if (systemConfig == null)
            {
                if (showDialog)
                {
                    return;
                }

                Exception ex = new Exception(remoteDbError);
                throw ex;
            }

            if (systemConfig.SCPoolCollection == null)
            {
                if (showDialog)
                {
                    return;
                }

                Exception ex = new Exception(remoteDbError);
                throw ex;
            }

            // If another pool took the reserved ID while the dialog was open, the new free ID is
            // written into the pool's XML. For example, reserved 2, now taken, next free 4: the
            // pool is stored as 4 and its name keeps whatever was chosen.
            int freeID = systemConfig.SCPoolCollection.GetFreeID();
            if (freeID != reservedID)
            {
                XmlElement currentXML = sCPool.CurrentXML;
                currentXML.SetAttribute("id", freeID.ToString());
                sCPool.Update(currentXML, false);
            }

            systemConfig.SCPoolCollection.Add(sCPool);
            // Add only changes the local collection; Sync sends the change on.
            systemConfig.SCPoolCollection.Sync();
        }

        /// <summary>
        /// Removes a pool after the user confirms. Its devices are deleted first, without further
        /// prompts; only when that has finished are the pool's iSCSI entries and the pool node
        /// itself removed from the configuration.
        /// </summary>
        public static void DeletePool(ISystemConfig systemConfig, int poolID)
        {
            if (systemConfig != null && TopMostMessageBox.Show(CommonDefs.DefaultWarningRemoveDevice + "\n\n" + tr("Do you want to continue?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null) == DialogResult.Yes)
            {
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IDevice, SCDevice>> poolDevices = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IDevice, SCDevice>>();
                foreach (SCDevice device in systemConfig.SCDeviceCollection.Devices)
                {
                    if (device.PoolID == poolID)
                    {
                        // Each configured device in the pool is matched to a live IDevice by URL
                        // ID and MAC, then by any of its URL IDs. The pair is kept even when the
                        // lookup finds nothing, so that the destroyer can still remove the
                        // configuration entry.
                        IDevice deviceByUrlIDAndMacAddress = DeviceManager.GetDeviceByUrlIDAndMacAddress(device.URL.ID, device.MAC);
                        if (deviceByUrlIDAndMacAddress == null)
                        {
                            deviceByUrlIDAndMacAddress = DeviceManager.GetDeviceByAllPossibleUrlID(device.URL);
                        }

                        poolDevices.Add(new System.Collections.Generic.KeyValuePair<IDevice, SCDevice>(deviceByUrlIDAndMacAddress, device));
                    }
                }

                System.Action<DeviceDestroyerManager, bool> finishedDeviceDestroyers = null;
                // Declared first and assigned afterwards so that the delegate can unsubscribe
                // itself from the manager's finished event when it runs.
                finishedDeviceDestroyers = delegate (DeviceDestroyerManager dd, bool result)
                {
                    if (dd != null)
                    {
                        dd.finished -= finishedDeviceDestroyers;
                    }

                    List<SCAddRemoveItems> removeRequests = new System.Collections.Generic.List<SCAddRemoveItems>();
                    // Builds one removal request per iSCSI entry assigned to the pool, addressed
                    // by an XPath with its ID, and one more for the pool node. For example, pool 5
                    // with iSCSI 1 and 2 gives three requests, the last for
                    // /system/pools/pool[@id='5'].
                    foreach (SCiSCSI iSCSIByPoolID in systemConfig.SCStorageCollection.GetISCSIListByPoolID(poolID))
                    {
                        removeRequests.Add(new SCAddRemoveItems(scAddRemoveItems_reply, systemConfig, string.Format("/system/storage/iscsi[@id='{0}']", iSCSIByPoolID.ID)));
                    }

                    removeRequests.Add(new SCAddRemoveItems(scAddRemoveItems_reply, systemConfig, string.Format("/system/pools/pool[@id='{0}']", poolID.ToString())));
                    // Requests are registered under the lock before any of them starts, so that a
                    // fast reply always finds its entry to remove.
                    lock (m_scAddRemoveItems)
                    {
                        m_scAddRemoveItems.AddRange(removeRequests);
                    }

                    removeRequests.ForEach(delegate (SCAddRemoveItems item)
                    {
                        item.Start();
                    });
                };
                if (poolDevices.Count > 0)
                {
                    // Delete with no onDestroyed callback starts the manager itself. The finished
                    // handler is attached to the returned manager.
                    Delete(poolDevices, systemConfig, false, false).finished += finishedDeviceDestroyers;
                }
                else
                {
                    // With no devices in the pool there is nothing to wait for, so the cleanup
                    // runs at once with a null manager and a success flag.
                    finishedDeviceDestroyers(null, true);
                }
            }
        }

        /// <summary>
        /// Completion handler for each removal request. It unregisters and disposes the request
        /// whether it succeeded or not, so a failure is not reported anywhere.
        /// </summary>
        private static void scAddRemoveItems_reply(object instance, bool success)
        {
            if (instance is SCAddRemoveItems sCAddRemoveItems)
            {
                lock (m_scAddRemoveItems)
                {
                    m_scAddRemoveItems.Remove(sCAddRemoveItems);
                }

                sCAddRemoveItems.Dispose();
            }
        }

        /// <summary>
        /// Builds a DeviceDestroyerManager for the given device and configuration pairs. A null or
        /// empty list, or a null configuration, returns null without any prompt.
        /// </summary>
        public static DeviceDestroyerManager Delete(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IDevice, SCDevice>> devices, ISystemConfig systemConfig, bool showWarning = true, bool showDialogs = true, System.Action<DeviceDestroyer, bool> onDestroyed = null)
        {
            if (devices == null)
            {
                return null;
            }

            if (devices.Count == 0)
            {
                return null;
            }

            if (systemConfig == null)
            {
                return null;
            }

            if (showWarning)
            {
                // Server configurations add the enhanced warning text below the default one.
                string text = CommonDefs.DefaultWarningRemoveDevice;
                if (systemConfig.Type == SCDBType.Server)
                {
                    text = text + "\n\n" + CommonDefs.EnhanceWarningRemoveDevice;
                }

                // The confirmation appears only when both showWarning and showDialogs are true. If
                // the user declines, null is returned and nothing is removed.
                if (showDialogs && TopMostMessageBox.Show(text, tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null) != DialogResult.Yes)
                {
                    return null;
                }
            }

            DeviceDestroyerManager deviceDestroyerManager = new DeviceDestroyerManager(devices, systemConfig, DeviceDestroyerManagerFinished, showDialogs);
            if (deviceDestroyerManager != null)
            {
                List<DeviceDestroyer> destroyers = deviceDestroyerManager.Destroyers;
                // When the caller passes onDestroyed, it is attached to every destroyer and the
                // manager is returned without starting; the caller must call Start. Without
                // onDestroyed the manager is started here.
                if (onDestroyed != null)
                {
                    destroyers.ForEach(delegate (DeviceDestroyer destroyer)
                    {
                        destroyer.finished += onDestroyed;
                    });
                }
                else
                {
                    deviceDestroyerManager.Start();
                }

                return deviceDestroyerManager;
            }

            return null;
        }

        /// <summary>
        /// Called once per manager when it ends. If any removal failed and the manager shows
        /// dialogs, a single summary error is shown.
        /// </summary>
        private static void DeviceDestroyerManagerFinished(DeviceDestroyerManager instance, bool success)
        {
            if (instance != null)
            {
                instance.finished -= DeviceDestroyerManagerFinished;
            }

            if (!success && instance.ShowDialogs)
            {
                TopMostMessageBox.Show(tr("Not all devices could be removed."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        /// <summary>
        /// Common completion step for every creator started by NewDevice. It detaches the creator's
        /// events and its own handler, then drops it from m_deviceCreator.
        /// </summary>
        private static void OnCreateDeviceFinished(DeviceCreator dc, DCEventArgs e)
        {
            dc.DisconnectEvents();
            dc.completed -= OnCreateDeviceFinished;
            m_deviceCreator.Remove(dc);
            // The generic failure message appears only for creators that create unknown devices,
            // that is in non-server configurations. In server mode the editor reports the result.
            if (!e.Success && dc.CreateUnknownDevice)
            {
                TopMostMessageBox.Show(tr("Creating device failed."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        /// <summary>
        /// Reports whether this device received session credentials under the given configuration
        /// key. The default key is the empty string, which is also the key that
        /// SetSessionAuthentication uses for a null ID.
        /// </summary>
        public static bool IsSessionAuthenticationSet(IDevice device, string systemConfigID = "")
        {
            if (s_sessionAuthenticationSet.TryGetValue(systemConfigID, out List<IDevice> value))
            {
                if (value != null)
                {
                    return value.Contains(device);
                }
            }

            return false;
        }

        /// <summary>
        /// Asks for one user name and password, applies them to the selected devices and reconnects
        /// them. It waits up to five seconds for a reply from the reconnected Rcpp devices, then
        /// records them under the configuration key and reloads the views. It returns true only
        /// when the dialog was confirmed.
        /// </summary>
        public static bool SetSessionAuthentication(ArrayList devicesArray, string systemConfigID = "", string label = "", string error = null)
        {
            string user = "";
            string password = "";
            bool checkChars = true;
            List<IDevice> forcePwdDevices = new System.Collections.Generic.List<IDevice>();
            List<IDevice> selectedDevices = new System.Collections.Generic.List<IDevice>();
            // Every item is cast to IDevice, so the ArrayList must hold only devices. Devices in
            // forced-password mode are also collected separately.
            foreach (IDevice device in devicesArray)
            {
                selectedDevices.Add(device);
                if (device.Capabilities.IsInForcePwdMode)
                {
                    forcePwdDevices.Add(device);
                }
            }

            if (selectedDevices == null || selectedDevices.Count == 0)
            {
                return false;
            }

            // If any selected device still needs an initial password, only a list of those devices
            // is shown and the method returns false, even for devices that could be authenticated.
            if (forcePwdDevices.Count > 0)
            {
                ListDialog listDialog = new ListDialog();
                listDialog.Width = 400;
                listDialog.LabelText = tr("No initial password is set for following devices:");
                listDialog.ButtonOK.Enabled = true;
                listDialog.ButtonCancel.Visible = false;
                listDialog.SelectionMode = SelectionMode.None;
                foreach (IDevice item in forcePwdDevices)
                {
                    listDialog.Add(item.URL.ID, item.URL.ID);
                }

                listDialog.ShowDialog();
                listDialog.Dispose();
                return false;
            }

            IDevice firstDevice = selectedDevices[0];
            if (firstDevice != null)
            {
                // The dialog is pre-filled from the first device. Its URL user name is used, or
                // the default admin user for its type when that name is empty; character checks
                // are off for iSCSI devices.
                user = firstDevice.URL.Username;
                checkChars = firstDevice.DeviceClassType != DeviceClassType.Iscsi;
                if (string.IsNullOrEmpty(user))
                {
                    user = GetDefaultDeviceAdminUser(firstDevice.Type);
                }
            }

            PasswordInputDialog dlg = new PasswordInputDialog(user, password, tr("Session Authentication"), false, checkChars, GlobalState.Instance.MainViewResource as MainViewResource, true, false, label);
            // The user name and password may not contain '@' or ':'.
            dlg.CharsDenied = "@:";
            // When this box is ticked, devices that are already authenticated keep their current
            // credentials. The count and the loop below both apply that filter.
            dlg.CheckBox.Text = tr("Only for not authenticated");
            Design.GalvoBex.TextBox textBoxPassword = dlg.PasswordControl.TextBoxPassword1;
            if (error != null)
            {
                textBoxPassword?.SetDisplayStatus(ControlStatus.Error, error);
            }

            DialogResult dialogResult = dlg.ShowDialog();
            dlg.Dispose();
            if (dialogResult != DialogResult.OK)
            {
                return false;
            }

            IFormsResourceView formsResourceView = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
            SemaphoreSlim ss = new SemaphoreSlim(0, 1);
            // Counts the Rcpp devices that will be reconnected, using the same condition as the
            // loop below, so that the counter reaches zero only after each of them has replied
            // once.
            int toBeLoaded = (from d in selectedDevices
                              where d.DeviceClassType == DeviceClassType.Rcpp && (!dlg.CheckBox.Checked || !(d.Status == DeviceStatus.Authenticated))
                              select d).Count();
            // Response handler for the value read after reconnecting. Each reply lowers the
            // counter, and the last one releases the semaphore unless it has already been
            // released.
            Device.ValueResponseEvent DateTimeReceived = delegate (string cmd, object obj, ValueOptions v)
            {
                int remaining = toBeLoaded - 1;
                toBeLoaded = remaining;
                if (remaining == 0 && ss.CurrentCount == 0)
                {
                    ss.Release();
                }
            };
            foreach (IDevice device in selectedDevices)
            {
                if (!dlg.CheckBox.Checked || device.Status != DeviceStatus.Authenticated)
                {
                    device.URL.Password = dlg.Password;
                    device.URL.Username = dlg.User;
                    device.Reconnect();
                    if (device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        // Reads a value with the opcode shown only to get a response from the
                        // reconnected device. The reply is not used; it just counts down
                        // toBeLoaded.
                        device.ReadDeviceValue((OpCode)42668080u, 2, new ValueOptions(DateTimeReceived));
                    }
                }
            }

            if (toBeLoaded > 0)
            {
                // Blocks the calling thread for up to 5000 ms. If some devices never reply, the
                // method goes on after the timeout as if they had.
                ss.Wait(5000);
            }

            System.Collections.Generic.List<IDevice> authenticatedDevices = null;
            if (systemConfigID == null)
            {
                systemConfigID = string.Empty;
            }

            // The first call for a configuration key creates its list. Devices are added only
            // once, and they are added even if the reconnect failed.
            if (!s_sessionAuthenticationSet.TryGetValue(systemConfigID, out authenticatedDevices))
            {
                authenticatedDevices = new System.Collections.Generic.List<IDevice>();
                s_sessionAuthenticationSet.Add(systemConfigID, authenticatedDevices);
            }

            foreach (IDevice device in selectedDevices)
            {
                if (device != null && !authenticatedDevices.Contains(device))
                {
                    authenticatedDevices.Add(device);
                }
            }

            // A grid view takes precedence; the forms resource view, fetched before the dialog, is
            // reloaded as well.
            if (GlobalState.Instance.MainWindow.TryGetGridView(out GridView gridView))
            {
                gridView.Reload();
            }

            if (formsResourceView != null)
            {
                formsResourceView.Reload();
            }

            return true;
        }

        /// <summary>
        /// Lists the subdirectories of path and forwards to the overload below, discarding its
        /// update path. An empty path, or a directory that cannot be read, gives false; the read
        /// error is shown in a message box.
        /// </summary>
        public static bool FirmwareUpdateAvailable(string path, string oldVersion, ref string newVersion)
        {
            if (path.Length == 0)
            {
                return false;
            }

            System.IO.DirectoryInfo[] dirs;
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                dirs = directoryInfo.GetDirectories();
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error open directory \"" + path + "\"\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
                return false;
            }

            string updatePath = "";
            return FirmwareUpdateAvailable(dirs, oldVersion, ref newVersion, ref updatePath);
        }

        /// <summary>
        /// Compares a number built from oldVersion with the leading number of each directory name.
        /// It returns true if some directory is higher and sets updatePath and newVersion from the
        /// highest such directory. Any parse or lookup exception
        /// gives false.
        /// </summary>
        public static bool FirmwareUpdateAvailable(System.IO.DirectoryInfo[] dirs, string oldVersion, ref string newVersion, ref string updatePath)
        {
            if (oldVersion == null || oldVersion.Length == 0)
            {
                return false;
            }

            bool result = false;
            int oldNumber = 0;
            int dirNumber = 0;
            int highestNumber = 0;
            try
            {
                // The comparable number is the character at index 3 followed by the first two
                // characters, with a "0" at index 3 dropped. For example, "12.3x" gives "312",
                // that is 312, and "12.0x" gives "12", that is 12. Strings shorter than four
                // characters throw and return false.
                string s = oldVersion.Substring(3, 1);
                if (s == "0")
                {
                    s = "";
                }

                s += oldVersion.Substring(0, 2);
                oldNumber = Convert.ToInt32(s);
            }
            catch
            {
                return false;
            }

            try
            {
                Regex regex = new Regex("[0-9]{1,2}");
                foreach (DirectoryInfo directoryInfo in dirs)
                {
                    // A directory is considered only if its first two characters contain a digit;
                    // its leading number then comes from StringTools.GetPrefixNumber.
                    if (!regex.Match(directoryInfo.Name.Substring(0, Math.Min(2, directoryInfo.Name.Length))).Success)
                    {
                        continue;
                    }

                    string prefixNumber = StringTools.GetPrefixNumber(directoryInfo.Name);
                    if (prefixNumber.Length == 0)
                    {
                        continue;
                    }

                    try
                    {
                        dirNumber = Convert.ToInt32(prefixNumber);
                    }
                    catch
                    {
                        continue;
                    }

                    // Paths that contain "not" or "use" anywhere, the parent directories included,
                    // are never taken as update candidates.
                    if (dirNumber > oldNumber && !directoryInfo.FullName.Contains("not") && !directoryInfo.FullName.Contains("use"))
                    {
                        result = true;
                        // newVersion and updatePath follow the highest number seen, with ties
                        // going to the later directory.
                        if (dirNumber >= highestNumber)
                        {
                            highestNumber = dirNumber;
                            updatePath = directoryInfo.FullName;
                            newVersion = directoryInfo.Parent?.ToString() + "." + directoryInfo.Name;
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// async void, so the caller returns at the first await and gets no result or exception
        /// back. The dialog appears only if the asynchronous selection check for the given database
        /// ID passes, and it is disposed either way.
        /// </summary>
        public static async void ShowNetworkSettingsDialog(ArrayList devices, string currentDatabaseID = null)
        {
            if (devices != null && devices.Count != 0)
            {
                DeviceNetworkSettingsDialog dlg = new DeviceNetworkSettingsDialog(devices);

                Task<bool> isValidSelection = dlg.IsValidSelection(currentDatabaseID);
                await isValidSelection;

                if (isValidSelection.Result)
                {
                    dlg.ShowDialog();
                }

                dlg.Dispose();
            }
        }

        public static void DeviceInfo(IDevice device)
        {
            if (device != null)
            {
                DeviceInfoDialogLoader.Load(device);
            }
        }

        public static void DeviceInfo(IDevice device, ISystemConfig systemConfig)
        {
            if (device != null)
            {

                DeviceInfoDialogLoader.Load(device, systemConfig);
            }
        }

        public static void ShowSettings(IDevice device)
        {
            if (device != null)
            {

                // Switches the main view to the devices resource before asking that view to show
                // the device, so the settings become visible. If the devices view is missing,
                // nothing happens.
                FormsDeviceResourceView formsDeviceResourceView = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
                if (formsDeviceResourceView != null)
                {
                    GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, false);
                    formsDeviceResourceView.ShowSettings(device);
                }
            }
        }

        /// <summary>
        /// Enumerates devices once to count them, so a lazy sequence is enumerated again when the
        /// view shows its settings; a null sequence throws here.
        /// </summary>
        public static void ShowSettings(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices.Count() == 0)
            {
                return;
            }

            FormsDeviceResourceView formsDeviceResourceView = (FormsDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices);
            if (formsDeviceResourceView != null)
            {
                GlobalState.Instance.MainViewResource.SetActiveView(CM_Resource.Devices, false);
                formsDeviceResourceView.ShowSettings(devices);
            }
        }

        public static void ShowSettingsInWebBrowser(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            // These device types open their own settings pages; the DIBOS types open the root
            // page. Any other type falls through to the camera check.
            switch (device.Type)
            {
                case DeviceType.RBG_CPP3:
                case DeviceType.RBG_CPP34:
                case DeviceType.RBG_CPP36:
                case DeviceType.RBG_CPP34_V6:
                case DeviceType.RBG_CPP36_V6:
                case DeviceType.RBG_DS:
                case DeviceType.RBG_CPP34_FlexMTP:
                case DeviceType.RBG_CPP36_FlexMTP:
                case DeviceType.RBG_CPP34_V7:
                case DeviceType.RBG_CPP34_V7_FlexMTP:
                case DeviceType.RBG_CPP7_BznVip_V7:
                    ShowInWebBrowser(device, "/settingsmain.htm");
                    return;
                case DeviceType.DIBOS:
                case DeviceType.DIBOS_H264_PercException:
                case DeviceType.DIBOS_H264:
                    ShowInWebBrowser(device, "");
                    return;
            }

            // CPPx cameras with SWVersionInt of 4208 or higher use the hash-routed settings page;
            // everything else uses /Settings.html.
            if (device.TypeInfo.IsCPPxCamera && device.SWVersionInt >= 4208)
            {
                ShowInWebBrowser(device, "/main.html#/settings/");
            }
            else
            {
                ShowInWebBrowser(device, "/Settings.html");
            }
        }

        public static void ShowLogExportInWebBrowser(IDevice device)
        {
            if (device != null && device.IsStorageManagerFamily)
            {
                // Only storage-manager devices have a log export. Firmware version 784 or later
                // opens the logbook of the monitoring site; older firmware opens the query_logs
                // page.
                ShowInWebBrowser(device, RcppUtil.IsDeviceFirmwareVersion(device, ">=", 784u) ? "/monitoringsite/index.html#/logbook" : "/query_logs.htm");
            }
        }

        public static void ShowDebugInfoInWebBrowser(IDevice device)
        {
            ShowInWebBrowser(device, "/dbg");
        }

        public static void ShowInWebBrowser(IDevice device)
        {
            if (device != null)
            {
                // For iSCSI devices the page of the controller's IP address is opened rather than
                // the device's own URL.
                if (device is IscsiDevice)
                {
                    ShowInWebBrowser("https://" + ((IscsiDevice)device).Controller.URL.IpAddress);
                }
                else
                {
                    ShowInWebBrowser(device, "");
                }
            }
        }

        public static void ShowInWebBrowser(IDevice device, string path)
        {
            if (device == null)
            {
                return;
            }

            // Joins the base URL and the path with one slash: a base ending in "/" and a path
            // starting with "/" gives a single slash. Any other pair is simply concatenated, and a
            // path that starts with "&" is appended as query text.
            string text = device.HttpUrl;
            if (text.EndsWith("/") && path.StartsWith("/"))
            {
                text += path.Substring(1);
            }
            else
            {
                text += path;
            }

            ShowInWebBrowser(text);
            bool expertMode = Settings.Settings.ExpertMode;
        }

        /// <summary>
        /// The WebBrowser setting selects how the URL is opened: 0 uses the shell's default
        /// handler, 1 to 3 start a named browser executable with the URL as argument, and 4 uses a
        /// protocol prefix. A null or other value opens nothing and shows no error.
        /// </summary>
        public static void ShowInWebBrowser(string url)
        {
            
            int? value = null;
            try
            {
                value = Settings.Settings.WebBrowser;
                if (value.HasValue)
                {
                    switch (value.GetValueOrDefault())
                    {
                        case 0:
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
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text always carries the HRESULT in eight hex digits. The browser
                // setting is put in front of it when there is one, and a Win32Exception adds its
                // native error code in decimal and in hex.
                string text = $"HRESULT=0x{ex.HResult:X8}";
                if (value.HasValue)
                {
                    text = $"WebBrowser={value.Value}, {text}";
                }

                if (ex is Win32Exception ex2)
                {
                    text += $", NativeErrorCode={ex2.NativeErrorCode} (0x{ex2.NativeErrorCode:X8})";
                }

                CmLog.Log(LoggingType.EXCEPTION, $"Error running Web browser: {text}, URL: {url}{Environment.NewLine}{ex}");
                TopMostMessageBox.Show(tr("Error running Web browser:") + " " + ex.Message + Environment.NewLine + tr("URL:") + " " + url + Environment.NewLine + text, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void StartTelnetSession(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            // The telnet client comes from the application configuration, with telnet.exe as the
            // default. The device's IP address is its only argument.
            string value = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/TelnetClient", "telnet.exe");
            try
            {
                Process.Start(value, device.URL.IpAddress);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running Telnet: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void StartDeviceConsole(System.Collections.Generic.IEnumerable<IDevice> devices, ISystemConfig systemConfig)
        {
            if (devices.Count() != 0)
            {
                // The first device becomes the console's current device. With more than one
                // selected, commands are aimed at all devices. The console is shown without a
                // modal loop, so it stays open after this method returns.
                SystemConsole systemConsole = new SystemConsole();
                systemConsole.Device = devices.First();
                systemConsole.SystemConfig = systemConfig;
                systemConsole.DestDevices = ((devices.Count() > 1) ? SystemConsole.DestDevicesEn.AllDevices : SystemConsole.DestDevicesEn.CurrentDevice);
                systemConsole.Show();
            }
        }

        public static void StartTransparentDataServerDialog(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            TransparentDataServerDialog transparentDataServerDialog = new TransparentDataServerDialog();
            transparentDataServerDialog.Device = device;
            transparentDataServerDialog.Text = "Transparent data server " + device.Name + " [" + device.TypeStringOEM + ", " + device.URL.ID + "]";
            transparentDataServerDialog.Show();
        }

        public static void ShowDeviceValueViewer(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            DeviceValueViewer deviceValueViewer = new DeviceValueViewer(device);
            deviceValueViewer.Show();
        }

        public static void WatchRcpPlusLogging(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            try
            {
                // Follows the device's Rcpp log with tail -f. The file name is the URL ID in
                // file-name form plus ".log" inside the configured Rcpp log directory, quoted so
                // that the path may contain spaces.
                string logRcppPath = Config.GetLogRcppPath(Config.App.ConfigManager);
                string fileName = device.URL.GetIdAsFileName() + ".log";
                Process.Start("tail.exe", "-f \"" + logRcppPath + "\\" + fileName + "\"");
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running tail: " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void OpenRcpPlusLogFile(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            try
            {
                string fileName = device.URL.GetIdAsFileName() + ".log";
                // Passes the log file path to the shell, so the application associated with .log
                // files opens it.
                Process.Start(Config.GetLogRcppPath(Config.App.ConfigManager) + "\\" + fileName);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load log file: " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void OpenOnvifLogFile(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            try
            {
                string fileName = device.URL.GetIdAsFileName() + ".log";
                // Uses the same file naming as the Rcpp log, but in the directory configured for
                // the ONVIF file logger.
                Process.Start(Config.GetLogPath(Logging.FileLogger.ONVIFWriteToFile) + "\\" + fileName);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load log file: " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void OpenRcpPlusLogFileConverted(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            string logRcppPath = Config.GetLogRcppPath(Config.App.ConfigManager);
            string fileName = device.URL.GetIdAsFileName() + ".log";
            LogConverter.OpenRcppLog(logRcppPath + "\\" + fileName);
        }

        public static void ShowLiveVideoDialog(IIoTarget target)
        {
            if (target != null)
            {
                ShowLiveVideoDialog(target.Devices, target.Cameras, target.SelectionMode);
            }
        }

        public static void ShowLiveVideoDialog(System.Collections.Generic.IEnumerable<IDevice> devices, System.Collections.Generic.IEnumerable<ISubDevice> cameras, TargetMode targetMode)
        {
            int deviceCount = devices.Count();
            // In expert mode, selecting more than 10 devices asks before opening; cancelling opens
            // nothing. Without expert mode there is no prompt.
            if (Settings.Settings.ExpertMode && deviceCount > 10 && TopMostMessageBox.Show($"There are {deviceCount} selected devices. Do you really want to open so many dialogs?", "Show live video", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, null) != DialogResult.OK)
            {
                return;
            }

            switch (targetMode)
            {
                case TargetMode.Devices:
                {
                    // The counter is checked after each dialog opens, so at most 17 dialogs open:
                    // after the 17th the counter is 17, which is above 16.
                    int opened = 0;
                    foreach (IDevice device in devices)
                    {
                        ShowLiveVideoDialog(device);
                        opened++;
                        if (opened > 16)
                        {
                            break;
                        }
                    }

                    break;
                }

                case TargetMode.VideoInputs:
                    // Expert mode opens one dialog for every selected camera whose device URL ID
                    // matches a selected device. Each item of cameras is cast to Camera, so the
                    // sequence must hold only Camera objects.
                    if (Settings.Settings.ExpertMode)
                    {
                        foreach (IDevice device2 in devices)
                        {
                            if (cameras == null)
                            {
                                break;
                            }

                            foreach (Camera camera in cameras)
                            {
                                if (camera.Device.URL.ID == device2.URL.ID)
                                {
                                    ShowLiveVideoDialog(device2, camera.ID, false);
                                }
                            }
                        }

                        break;
                    }

                    // Outside expert mode only the first selected camera is opened, whatever else
                    // is selected.
                    if (cameras != null && cameras.Count() > 0)
                    {
                        ShowLiveVideoDialog(cameras.First().Device, cameras.First().ID, false);
                    }

                    break;
            }
        }

        public static void ShowLiveVideoDialog(IDevice device)
        {
            // Opens video input 0 without the 1:1 view.
            ShowLiveVideoDialog(device, 0, false);
        }

        public static void ShowLiveVideoDialog(IDevice device, int videoInput, bool _1to1View)
        {
            // Does nothing when the media feature is not installed, so the caller gets no message.
            if (Settings.Settings.MediaFeatureInstaled())
            {
                LiveVideoDialogLoader.Load(device, videoInput, LiveVideoDialog.EncoderType.One, _1to1View);
            }
        }

        public static void ShowUploadCertificatesDialog(ArrayList devices, Control owner, Certificates.Certificates.DeviceValueCollection valueCollection = null)
        {
            // The largest certificate file accepted is 4040 bytes, or 2040 as soon as
            // any device has SWVersionInt below 1600.
            int initialDirectory = 4040;
            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt < 1600)
                {
                    initialDirectory = 2040;
                    break;
                }
            }

            // Only .pem files are offered. The upload stops silently if no file is chosen.
            string text = FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("SSL certificate") + " (*.pem)|*.pem", null, initialDirectory);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            NetworkDataTransferDialog networkDataTransferDialog = new NetworkDataTransferDialog();
            networkDataTransferDialog.Text = tr("SSL Certificate Upload");
            networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename", PathFileTools.GetFileName(text, true));
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            networkDataTransferDialog.TransferOptions.UploadFile = new TargetFile(text);
            // Runs for each target device. When the value collection holds certificate options for
            // that device, an extra content-disposition entry named certUsageHttps is added to its
            // upload.
            networkDataTransferDialog.TransferOptions.UpdateMimeInfo = delegate (MimeInfo mime, IDevice dev)
            {
                if (valueCollection != null && valueCollection.TryGetValue(dev, out var value) && value != null && value.CertificateOptions != null && value != null && value.CertificateOptions != null)
                {
                    mime.AddContentDisposition("name", "certUsageHttps");
                }
            };
            networkDataTransferDialog.SetDevices(devices);
            networkDataTransferDialog.ShowDialog(owner);
            networkDataTransferDialog.Dispose();
        }

        public static void ShowUploadImageDialog(System.Collections.Generic.IEnumerable<IDevice> devices, Control owner, string dlgText, string filename)
        {
            if (devices == null || devices.Count() == 0 || string.IsNullOrWhiteSpace(filename))
            {
                return;
            }

            System.Collections.Generic.List<IDevice> list = devices.ToList();
            if (list.Count == 0)
            {
                return;
            }

            // A single null entry cancels the whole upload, so the extension check below never
            // meets a null device.
            if (list.Any((IDevice device) => device == null))
            {
                return;
            }

            string filter = "*.jpg";
            // GIF is offered only for the "logo" target, compared case-sensitively, and only if
            // every device is an HW_EVA128 with SWVersionInt of 4368 or higher. Otherwise only
            // JPEG is offered.
            if (string.Equals(filename, "logo", StringComparison.Ordinal) && list.All((IDevice device) => device.SWVersionInt >= 4368 && device.TypeInfo.DeviceType == DeviceType.HW_EVA128))
            {
                filter += ";*.gif";
            }

            string fileName = FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("Image files") + "|" + filter);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The upload name is the target name plus the extension of the chosen file; for
            // example "logo" and "x.gif" give "logo.gif". The using declaration disposes the
            // dialog when the method returns.
            string uploadName = filename + Path.GetExtension(fileName);
            using NetworkDataTransferDialog networkDataTransferDialog = new NetworkDataTransferDialog();
            networkDataTransferDialog.Text = dlgText;
            networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename", uploadName);
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            networkDataTransferDialog.TransferOptions.UrlPath = "upload_ext.htm";
            networkDataTransferDialog.TransferOptions.UploadFile = new TargetFile(fileName);
            networkDataTransferDialog.SetDevices(list);
            networkDataTransferDialog.ShowDialog(owner);
        }

        public static void ShowUploadLLM(ArrayList devices, Control owner)
        {
            string text = FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("LLM files") + "|*.swu");
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            NetworkDataTransferDialog networkDataTransferDialog = new NetworkDataTransferDialog();
            networkDataTransferDialog.Text = tr("Upload of LLM");
            networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            // Unlike the other uploads, this one sets UseNetClient, and it keeps the original file
            // name of the chosen .swu file.
            networkDataTransferDialog.TransferOptions.UseNetClient = true;
            networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename", Path.GetFileName(text));
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            networkDataTransferDialog.TransferOptions.UrlPath = "upload.htm";
            networkDataTransferDialog.TransferOptions.UploadFile = new TargetFile(text);
            networkDataTransferDialog.SetDevices(devices);
            networkDataTransferDialog.ShowDialog(owner);
            networkDataTransferDialog.Dispose();
        }

        public static void ShowUploadStampingBitmap(ArrayList devices, Control owner)
        {
            string fileName = FileTools.ShowOpenFileDialog(owner, tr("Choose a File to Upload"), tr("Image files") + "|*.bmp;*.jpg;*.png;*.gif");
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The image is copied into a new Bitmap while the stream is still open. A Bitmap made
            // from a stream depends on that stream, so the copy can outlive the file handle that
            // the using declarations close.
            Bitmap bitmap = null;
            try
            {
                using FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                using Bitmap loaded = new Bitmap(stream);
                bitmap = new Bitmap(loaded);
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error load image file: " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
                bitmap?.Dispose();
                return;
            }

            try
            {
                // needsConversion records that the file on disk cannot be uploaded as it is and a converted
                // BMP must be written. That is true for any input that is not .bmp, and also after
                // resizing or a change of pixel format.
                bool needsConversion = !fileName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase);
                DynLayoutTools.DSImageResolutionEn dSImageResolution = DynLayoutTools.GetDSImageResolution(devices);
                // The devices' display resolution sets the largest edge: 300 or 1024 for the two
                // named resolutions, 128 for anything else.
                int maxEdge = dSImageResolution switch
                {
                    DynLayoutTools.DSImageResolutionEn._300x300 => 300,
                    DynLayoutTools.DSImageResolutionEn._1024x1024 => 1024,
                    _ => 128,
                };
                // Resizes only when one side exceeds the limit. For example, a 640x480 image with
                // limit 300 is resized with 300 and 300, while a 100x80 image keeps its size.
                if (bitmap.Width > maxEdge || bitmap.Height > maxEdge)
                {
                    Bitmap resized = CMImageConverter.Resize(bitmap, maxEdge, maxEdge);
                    bitmap.Dispose();
                    bitmap = resized;
                    needsConversion = true;
                }

                // Colour depth follows the devices: 24-bit RGB when they support the 16M colour
                // setting, otherwise 8-bit indexed. A bitmap with any other format is converted.
                PixelFormat pixelFormat = PixelFormat.Format8bppIndexed;
                if (DynLayoutTools.GetDSImageColors(devices) == DynLayoutTools.DSImageColorsEn._16M)
                {
                    pixelFormat = PixelFormat.Format24bppRgb;
                }

                if (bitmap.PixelFormat != pixelFormat)
                {
                    Bitmap converted = CMImageConverter.ConvertFormat(bitmap, pixelFormat);
                    bitmap.Dispose();
                    bitmap = converted;
                    needsConversion = true;
                }

                // The upload always uses the name logo_NxN.bmp for the chosen limit, for example
                // logo_300x300.bmp, whatever the source was called.
                string uploadName = $"logo_{maxEdge}x{maxEdge}.bmp";
                if (needsConversion)
                {
                    string tmpPath = Config.GetTmpPath();
                    if (!Directory.Exists(tmpPath))
                    {
                        Directory.CreateDirectory(tmpPath);
                    }

                    // A new GUID prefix keeps the converted temporary file from overwriting an
                    // earlier one in the temporary directory.
                    fileName = Path.Combine(tmpPath, $"{Guid.NewGuid().ToString("N")}_{uploadName}");
                    bitmap.Save(fileName, ImageFormat.Bmp);
                }

                NetworkDataTransferDialog networkDataTransferDialog = new NetworkDataTransferDialog();
                networkDataTransferDialog.Text = tr("Display Stamping Logo File Upload");
                networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
                networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
                networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "stampingbitmap");
                networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename", uploadName);
                networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("image/bmp");
                networkDataTransferDialog.TransferOptions.UrlPath = "upload.htm";
                networkDataTransferDialog.TransferOptions.UploadFile = new TargetFile(fileName);
                networkDataTransferDialog.SetDevices(devices);
                networkDataTransferDialog.ShowDialog(owner);
                networkDataTransferDialog.Dispose();
            }
            finally
            {
                // Disposes whichever bitmap is current, including a resized or converted
                // replacement, on every path out of the method.
                bitmap?.Dispose();
            }
        }

        public static void StartDivarConfigTool(IDevice device)
        {
            // Only the two DIVAR device classes are handled; any other device returns without
            // action.
            if (device == null || (!(device is DivarDevice) && !(device is DivarAN3k5kDevice)))
            {
                return;
            }

            switch (device.Type)
            {
                case DeviceType.DIVAR_NVR_x600:
                case DeviceType.DIVAR_NVR_r600:
                    // For these types the fragment is appended to the device's HTTP URL as it is,
                    // and the web page then opens the configuration tool.
                    ShowInWebBrowser(device, "&config_start=1");
                    break;
                case DeviceType.DIVAR_NVR_5000:
                case DeviceType.DIVAR_NVR_5000_H264:
                case DeviceType.DIVAR_AN_3000:
                case DeviceType.DIVAR_AN_5000:
                case DeviceType.DIVAR_AN_3000_FIPS:
                case DeviceType.DIVAR_AN_5000_FIPS:
                case DeviceType.DIVAR_IP_4000:
                    ShowInWebBrowser(device);
                    break;
                case DeviceType.DIVAR_NVR_700:
                case DeviceType.DIVAR_NVR_r700:
                {
                    // The 700 types start the configured external tool with no window and with its
                    // output redirected. Each process is registered with
                    // ProcessExecutorCollection, which starts it.
                    Process process = new Process();
                    process.StartInfo.FileName = Settings.Settings.DivarConfigToolExe;
                    // The user name is quoted only when it is not empty; otherwise /u gets nothing
                    // after it.
                    string user = ((device.URL.Username.Length > 0) ? ("\"" + device.URL.Username + "\"") : "");
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    if (device.URL.SecurePassword.Length > 0)
                    {
                        // The clear-text password exists only inside the Use callback. The quoted
                        // copy and the argument string are passed to SecureStringTools.Overwrite
                        // after the process has started.
                        SecureStringTools.Use(device.URL.SecurePassword, delegate (string pass)
                        {
                            string text = "\"" + pass + "\"";
                            process.StartInfo.Arguments = $"/h{device.URL.ID} /u{user} /p{text}";
                            ProcessExecutorCollection.Add(process).Start();
                            SecureStringTools.Overwrite(text);
                            SecureStringTools.Overwrite(process.StartInfo.Arguments);
                        });
                    }
                    else
                    {
                        process.StartInfo.Arguments = $"/h{device.URL.ID} /u{user} /p{string.Empty}";
                        ProcessExecutorCollection.Add(process).Start();
                    }

                    break;
                }
            }
        }

        public static void PingDevice(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            try
            {
                string text = "";
                // Pings the domain name when the URL has a valid one, otherwise the IP address.
                // Ten echo requests: ping.exe -n 10 on Windows, ping -c 10 elsewhere (Mono on Linux).
                text = (device.URL.IsValidDomainName ? device.URL.DomainName : device.URL.IpAddress);
                bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
                Process.Start(unix ? "ping" : "ping.exe", (unix ? "-c 10 \"" : "-n 10 \"") + text + "\"");
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show("Error running ping: " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static bool ConfirmReboot()
        {
            if (TopMostMessageBox.Show(tr("Do you really want to reboot the device?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null) == DialogResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A delay of 0 reboots every target device at once. A positive delay, in milliseconds,
        /// queues the devices and starts the one-shot timer, which replaces any queue left from an
        /// earlier call that had not yet fired.
        /// </summary>
        public static void ResetDevices(IResourceView resView, int delay = 0)
        {
            lock (m_rebootDevices)
            {
                m_rebootDevices.Clear();
                foreach (IDevice device in resView.Targets.Devices)
                {
                    if (delay == 0)
                    {
                        device.ResetHardware(true);
                    }
                    else
                    {
                        m_rebootDevices.Add(device);
                    }
                }
            }

            if (delay > 0)
            {
                m_rebootTimer.Interval = delay;
                m_rebootTimer.Start();
            }

            // Each call reports the reset to the selected page, even when the reboot is only
            // queued.
            resView.SelectedPage?.ShowResetDevicesMessage(null);
        }

        public static void ResetDecoders(IResourceView resView, byte param = 0)
        {
            foreach (IDevice device in resView.Targets.Devices)
            {
                // Writes the reset parameter byte only to devices whose type has the Decoder
                // feature flag. Other devices in the selection are skipped.
                if ((device.TypeInfo.FeatureSet & DeviceFeature.Decoder) == DeviceFeature.Decoder)
                {
                    device.WriteDeviceValue((OpCode)135332145u, 0, param, new ValueOptions());
                }
            }

            resView.SelectedPage?.ShowResetDevicesMessage(null);
        }

        public static int GetMinVideoInputCount(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices.Count() == 0)
            {
                return 0;
            }

            // 100000 serves as the starting minimum. For counts 4, 1 and 2 the result is 1; for an
            // empty sequence it is 0, returned before the loop.
            int minCount = 100000;
            foreach (IDevice device in devices)
            {
                if (minCount > device.Capabilities.VideoInputCount)
                {
                    minCount = device.Capabilities.VideoInputCount;
                }
            }

            return minCount;
        }

        public static string GetDefaultDeviceAdminUser(DeviceType deviceType, string manufacturer = "")
        {
            string result = string.Empty;
            // Rcpp devices start with "srvadmin" for the storage-manager family and "service"
            // otherwise. The switch below can replace that result for specific device types.
            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Rcpp))
            {
                result = (RcppDevice.IsStorageManagerFamilyT(deviceType) ? "srvadmin" : "service");
            }

            if (Device.IsDeviceClassType(deviceType, DeviceClassType.Iscsi))
            {
                return string.Empty;
            }

            switch (deviceType)
            {
                case DeviceType.NETCAM:
                    // For NETCAM only three known manufacturer strings give a user name, compared
                    // case-sensitively. Any other manufacturer keeps the earlier result.
                    switch (manufacturer)
                    {
                        case "AXIS":
                            result = "root";
                            break;
                        case "Sony":
                        case "Panasonic":
                            result = "admin";
                            break;
                    }

                    break;
                case DeviceType.DIVAR_NVR_x600:
                case DeviceType.DIVAR_NVR_r600:
                case DeviceType.DIVAR_NVR_5000:
                case DeviceType.DIVAR_NVR_5000_H264:
                case DeviceType.DIVAR_AN_5000:
                case DeviceType.DIVAR_AN_3000:
                case DeviceType.DIVAR_AN_3000_FIPS:
                case DeviceType.DIVAR_AN_5000_FIPS:
                case DeviceType.DIVAR_IP_4000:
                    result = "ADMINISTRATOR";
                    break;
                case DeviceType.DIVAR_NVR_700:
                case DeviceType.DIVAR_NVR_r700:
                    result = "Administrator";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Chooses by device class first. Unlike the other overload, every Divar, DivarAN3k5k or
        /// DiBos type not listed falls back to "Administrator", and Bvms gives "Admin".
        /// </summary>
        public static string GetDefaultDeviceAdminUser(DeviceClassType deviceClassType, DeviceType deviceType, string manufacturer)
        {
            string result = string.Empty;
            if (deviceClassType == DeviceClassType.Iscsi)
            {
                return string.Empty;
            }

            switch (deviceClassType)
            {
                // Same storage-manager rule as in the other overload: "srvadmin" for that family,
                // otherwise "service".
                case DeviceClassType.Rcpp:
                    result = (RcppDevice.IsStorageManagerFamilyT(deviceType) ? "srvadmin" : "service");
                    break;
                case DeviceClassType.Onvif:
                    switch (manufacturer)
                    {
                        case "AXIS":
                            result = "root";
                            break;
                        case "Sony":
                        case "Panasonic":
                            result = "admin";
                            break;
                    }

                    break;
                case DeviceClassType.Divar:
                case DeviceClassType.DivarAN3k5k:
                case DeviceClassType.DiBos:
                    switch (deviceType)
                    {
                        case DeviceType.DIVAR_NVR_x600:
                        case DeviceType.DIVAR_NVR_r600:
                        case DeviceType.DIVAR_NVR_5000:
                        case DeviceType.DIVAR_NVR_5000_H264:
                        case DeviceType.DIVAR_AN_5000:
                        case DeviceType.DIVAR_AN_3000:
                        case DeviceType.DIVAR_AN_3000_FIPS:
                        case DeviceType.DIVAR_AN_5000_FIPS:
                        case DeviceType.DIVAR_IP_4000:
                            result = "ADMINISTRATOR";
                            break;
                        case DeviceType.DIVAR_XF_5000:
                            result = "Admin";
                            break;
                        default:
                            result = "Administrator";
                            break;
                    }

                    break;
                case DeviceClassType.Bvms:
                    result = "Admin";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps the DIVAR and NETCAM types to fixed proxy identifier strings; every other type
        /// gives an empty string.
        /// </summary>
        public static string GetProgID(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.DIVAR_NVR_x600:
                case DeviceType.DIVAR_NVR_r600:
                    return "GCA.Divar600.DeviceProxy";
                case DeviceType.DIVAR_NVR_700:
                case DeviceType.DIVAR_NVR_r700:
                    return "GCA.Divar700.DeviceProxy";
                case DeviceType.DIVAR_NVR_5000:
                case DeviceType.DIVAR_NVR_5000_H264:
                case DeviceType.DIVAR_AN_5000:
                case DeviceType.DIVAR_AN_3000:
                case DeviceType.DIVAR_AN_3000_FIPS:
                case DeviceType.DIVAR_AN_5000_FIPS:
                case DeviceType.DIVAR_IP_4000:
                    return "GCA.DVR5000.DeviceProxy";
                case DeviceType.NETCAM:
                    return "GCA.RTSP.DeviceProxy";
                default:
                    return "";
            }
        }

        public static string GetGUITypeString(DeviceType type, BiComDeviceType biComType)
        {
            switch (type)
            {
                case DeviceType.BIKON_F3_SERVER:
                case DeviceType.BIKON_F3_SENDER:
                case DeviceType.BIKON_F3_RECEIVER:
                case DeviceType.BIKON_F3_UNKNOWN:
                    // For the BIKON types a known BiCom type gives the BiCom name. With an unknown
                    // BiCom type, or any other device type, the generic type string is returned.
                    if (biComType != BiComDeviceType.UNKNOWN)
                    {
                        return BiComDeviceProperties.GetDeviceTypeString(biComType);
                    }

                    break;
            }

            return DeviceTypes.GetTypeString(type);
        }

        public static string GetManufacturerName(string name)
        {
            if (name == null)
            {
                return "";
            }

            // Matching ignores case and looks for a substring, so any name containing one of the
            // four known words maps to that word's fixed spelling. The checks run in order and the
            // first match wins; an unmatched name comes back unchanged, and null gives "".
            string value = name.ToLower();
            if (value.Contains("axis"))
            {
                return "AXIS";
            }

            if (value.Contains("ixdalin"))
            {
                return "Ixdalin";
            }

            if (value.Contains("panasonic"))
            {
                return "Panasonic";
            }

            if (value.Contains("sony"))
            {
                return "Sony";
            }

            return name;
        }

        public static void AddDevicesToDeviceManager()
        {
            // Lets the user choose one or more text files, each line holding one device URL. After
            // the import a network scan of Rcpp devices starts.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Text files (*.txt)|*.txt*";
            openFileDialog.InitialDirectory = "C:\\";
            openFileDialog.Multiselect = true;
            DialogResult dialogResult = openFileDialog.ShowDialog();
            string[] fileNames = openFileDialog.FileNames;
            openFileDialog.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                AddDevicesToDeviceManager(fileNames);
                NetworkScanRcpPlusDevices.Scan();
            }
        }

        private static void AddDevicesToDeviceManager(string[] fileNames)
        {
            if (fileNames.Length != 0)
            {
                // While this flag is set, DeviceManager collects device-added events. Clearing it
                // and calling SendEventsDeviceAdded afterwards raises them together for the whole
                // import.
                DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = true;
                foreach (string fileName in fileNames)
                {
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            // Reading Length skips files whose details cannot be read; any
                            // exception moves on to the next file.
                            _ = fileInfo.Length;
                        }
                        catch
                        {
                            continue;
                        }

                        TextReader textReader = new StreamReader(fileName);
                        for (string line = textReader.ReadLine(); line != null; line = textReader.ReadLine())
                        {
                            string url = line.Trim();
                            // Blank lines and text that is not a valid URL are ignored. Each
                            // remaining line becomes an Rcpp device of unknown type that stays in
                            // the device manager even while it cannot be reached.
                            if (url.Length > 0 && NetUtil.IsValidURL(url))
                            {
                                IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
                                device.KeepDeviceInDeviceManagerWhileUnreachable = true;
                                device.XmlDeviceDetails = new XmlDeviceDetails();
                                device.XmlDeviceDetails.UnitIpAddress = device.URL.IpAddressV4;
                                DeviceManager.Add(device);
                                // Initial values are requested straight after the device is added,
                                // so its real type can be found later.
                                device.LoadInitialValues(LoadInitialValuesMode.All, null);
                            }
                        }

                        textReader.Close();
                    }
                }

                DeviceManager.CollectDevicesInsteadOfSendDeviceAddedEvent = false;
                DeviceManager.SendEventsDeviceAdded();
            }
        }

        public static bool IsSender(IDevice device)
        {
            if (device == null)
            {
                return false;
            }

            // A device counts as a sender when its type has the Encoder feature flag; null gives
            // false.
            return (device.TypeInfo.FeatureSet & DeviceFeature.Encoder) == DeviceFeature.Encoder;
        }

        public static bool IsCamera(ArrayList devices)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // All listed devices must be in the Camera category. One device that is not, or an
                // empty or null list, gives false.
                if (device.Capabilities.DeviceCategory != CommonDeviceCapabilities.DeviceCategoryEn.Camera)
                {
                    return false;
                }
            }

            return true;
        }

        public static DeviceFeature AndFeatures(ArrayList devices)
        {
            // Starts with all low 24 bits set and ANDs in every device's feature set, leaving only
            // the features all devices share. For example, A|B and B|C give B.
            DeviceFeature deviceFeature = (DeviceFeature)16777215u;
            if (devices == null)
            {
                return (DeviceFeature)0;
            }

            if (devices.Count == 0)
            {
                return (DeviceFeature)0;
            }

            foreach (IDevice device in devices)
            {
                deviceFeature &= device.TypeInfo.FeatureSet;
            }

            return deviceFeature;
        }

        public static bool IsPossibleSettingsDistribute(System.Collections.Generic.IEnumerable<IDevice> devices, string hardwareID, string sv, bool showMessages = true)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count() == 0)
            {
                return false;
            }

            // An empty hardware ID cannot be checked, so the user decides. Yes returns true
            // whatever devices are selected.
            if (hardwareID.Length == 0)
            {
                return TopMostMessageBox.Show(tr("The settings file does not contain the hardware type. Transferring settings from a different hardware type will cause inconsistent configuration.\nDo you want to continue?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null) == DialogResult.Yes;
            }

            bool hasOnvif = false;
            bool hasRcpp = false;
            string error = "";
            string multipleTypesError = tr("Multiple device types. Transferring not possible.");
            foreach (IDevice device in devices)
            {
                // The first problem found stops the loop. Bvms, DiBos and the DIVAR classes are
                // not supported, and Rcpp and Onvif devices may not be mixed, in either order.
                switch (device.DeviceClassType)
                {
                    case DeviceClassType.Bvms:
                    case DeviceClassType.DiBos:
                    case DeviceClassType.DivarAN3k5k:
                    case DeviceClassType.Divar:
                        error = DeviceCreator.TranslatedMessages.DeviceNotSupported + " " + device.URL.ID;
                        break;
                    case DeviceClassType.Rcpp:
                        hasRcpp = true;
                        if (hasOnvif)
                        {
                            error = multipleTypesError;
                        }

                        // HWVersion is parsed as hex, mapped to an Rcpp hardware ID and formatted
                        // as at least two uppercase hex digits before it is compared with
                        // hardwareID. For example, an ID of 10 must appear as "0A".
                        if (hardwareID != $"{DeviceTypes.GetRcppHwId(Convert.ToUInt32(device.HWVersion, 16)):X2}")
                        {
                            error = multipleTypesError;
                        }

                        // CAM_TESTBED devices with firmware below the version string shown are
                        // refused, but only when no other problem was found for them.
                        if (error.Length == 0 && device.Type == DeviceType.CAM_TESTBED && VersionTools.IsFirmwareVersion(device.SWVersion, "<", "08000592"))
                        {
                            error = tr("Settings file has obsolete firmware version.");
                        }

                        break;
                    case DeviceClassType.Onvif:
                        hasOnvif = true;
                        if (hasRcpp)
                        {
                            error = multipleTypesError;
                        }

                        break;
                }

                if (error.Length > 0)
                {
                    break;
                }
            }

            if (error.Length > 0)
            {
                if (showMessages)
                {
                    TopMostMessageBox.Show(error, tr("Transfer Settings"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null);
                }
                return false;
            }

            return true;
        }

        public static bool IsPossibleAddDeviceToSystem(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices == null)
            {
                CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices == null");
                return false;
            }

            if (devices.Count() == 0)
            {
                CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - devices.Count == 0");
                return false;
            }

            System.Collections.Generic.List<DeviceClassType> list = new System.Collections.Generic.List<DeviceClassType>();
            foreach (IDevice device in devices)
            {
                // Unknown devices and devices with an error refuse the whole selection, and the
                // reason is written to the license log.
                if (device.Type == DeviceType.Unknown || device.Error != null)
                {
                    CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.Type == DeviceType.Unknown || device.DuplicateAddress");
                    return false;
                }

                list.Add(device.DeviceClassType);
                // A device that every configuration already includes cannot be added. A
                // storage-manager device that is itself the ID of a configuration cannot be added
                // either.
                if (SystemConfigCollection.DeviceIncludedInAllConfigs(device))
                {
                    CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - SystemConfigCollection.DeviceIncludedInAllConfigs(device)");
                    return false;
                }

                if (device.IsStorageManagerFamily && SystemConfigCollection.Get(device.URL.ID) != null)
                {
                    CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - device.IsStorageManagerFamily && SystemConfigCollection.Get(device.URL.ID) != null");
                    return false;
                }
            }

            // iSCSI devices can only be added alone: the distinct classes may not include Iscsi
            // together with any other class.
            list = list.Distinct().ToList();
            if (list.Contains(DeviceClassType.Iscsi) && list.Count > 1)
            {
                CmLog.Log(LoggingType.LICENSE, "DeviceTools.IsPossibleAddDeviceToSystem: false - types.Contains(DeviceClassType.Iscsi) && types.Count > 1");
                return false;
            }

            return true;
        }

        public static bool EnoughLicensedChannels(System.Collections.Generic.IEnumerable<IDevice> devices, bool showMessages, ISystemConfig systemConfig)
        {
            if (devices == null)
            {
                return true;
            }

            if (devices.Count() == 0)
            {
                return true;
            }

            VrmLicenseInformation vrmLicenseInformation = null;
            // Only server configurations with license information are checked. Every other case
            // returns true, so nothing is blocked.
            if (!(systemConfig is SystemConfigServer systemConfigServer))
            {
                return true;
            }

            vrmLicenseInformation = systemConfigServer.VrmLicenseInformation;
            if (vrmLicenseInformation == null)
            {
                return true;
            }

            System.Collections.Generic.List<bool> licensedArray = null;
            // Subtracts used from licensed channels and adds up what each device needs until the
            // total exceeds that. For example, 10 licensed and 7 used leave 3; devices needing 2
            // and 2 fail at the second, because 4 is more than 3.
            int num = vrmLicenseInformation.LicensedChannels - vrmLicenseInformation.UsedChannels;
            int licensesNeeded = 0;
            foreach (IDevice device in devices)
            {
                licensesNeeded += DeviceCreator.GetLicensesNeeded(device, device.Capabilities.VideoInputCount, out licensedArray);
                if (licensesNeeded > num)
                {
                    if (showMessages)
                    {
                        TopMostMessageBox.Show(tr("Not enough licensed channels."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
                    }

                    return false;
                }
            }

            return true;
        }

        public static bool AllDevicesOnline(ArrayList devices, bool showMessages)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            System.Collections.Generic.List<System.Collections.Generic.List<string>> rows = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            System.Collections.Generic.List<string> columns = new System.Collections.Generic.List<string>();
            columns.Add(tr("Device"));
            columns.Add(tr("Device Type"));
            foreach (IDevice device in devices)
            {
                // StatusAvailable decides whether a device counts as online. Without showMessages
                // the first offline device returns false at once; with it, all offline devices are
                // gathered into one dialog.
                if (device.StatusAvailable)
                {
                    continue;
                }

                if (showMessages)
                {
                    System.Collections.Generic.List<string> row = new System.Collections.Generic.List<string>();
                    row.Add(device.URL.ID);
                    row.Add(device.TypeInfo.Name);
                    rows.Add(row);
                    continue;
                }

                return false;
            }

            if (rows.Count > 0)
            {
                // A dialog whose two columns list each offline device by URL ID and type name.
                // Showing it always ends in false.
                MsgListDialog msgListDialog = new MsgListDialog(tr("The following devices are offline:"), "", columns, rows, tr("Error"), MessageBoxButtons.OK);
                msgListDialog.Width = 600;
                msgListDialog.ShowDialog();
                msgListDialog.Dispose();
                return false;
            }

            return true;
        }

        public static bool AllDevicesUnlocked(ArrayList devices, bool showMessages)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            System.Collections.Generic.List<System.Collections.Generic.List<string>> rows = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            System.Collections.Generic.List<string> columns = new System.Collections.Generic.List<string>();
            columns.Add(tr("Device"));
            columns.Add(tr("Device Type"));
            foreach (IDevice device in devices)
            {
                // Mirrors AllDevicesOnline for the Locked flag, with the same choice between
                // returning at once and listing all locked devices.
                if (device.Locked)
                {
                    if (showMessages)
                    {
                        System.Collections.Generic.List<string> row = new System.Collections.Generic.List<string>();
                        row.Add(device.URL.ID);
                        row.Add(device.TypeInfo.Name);
                        rows.Add(row);
                        continue;
                    }

                    return false;
                }
            }

            if (rows.Count > 0)
            {
                MsgListDialog msgListDialog = new MsgListDialog(tr("The following devices are locked:"), "", columns, rows, tr("Error"), MessageBoxButtons.OK);
                msgListDialog.Width = 600;
                msgListDialog.ShowDialog();
                msgListDialog.Dispose();
                return false;
            }

            return true;
        }

        public static bool DeviceIsInForcePwdMode(ArrayList devices)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // True as soon as one device is in forced-password mode; a null or empty list
                // gives false.
                if (device.Capabilities.IsInForcePwdMode)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool DeviceIsManagedByVRM(ArrayList devices)
        {
            foreach (IDevice device in devices)
            {
                // A device counts as managed by VRM when one of its first two recording entries
                // exists and has a managing VRM. Entries after the second are not looked at.
                if (device.RecordingManager.Recording != null && device.RecordingManager.Recording.Length != 0)
                {
                    if (device.RecordingManager.Recording[0] != null && device.RecordingManager.Recording[0].ManagingVRM != null)
                    {
                        return true;
                    }

                    if (device.RecordingManager.Recording.Length >= 2 && device.RecordingManager.Recording[1] != null && device.RecordingManager.Recording[1].ManagingVRM != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsPossibleUploadCertificate(ArrayList devices)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                DeviceClassType deviceClassType = device.DeviceClassType;
                // Certificates cannot be uploaded to iSCSI, DIVAR, DiBos or Bvms devices; one such
                // device refuses the whole selection.
                if (deviceClassType == DeviceClassType.Iscsi || deviceClassType == DeviceClassType.Divar || deviceClassType == DeviceClassType.DivarAN3k5k || deviceClassType == DeviceClassType.DiBos || deviceClassType == DeviceClassType.Bvms)
                {
                    return false;
                }

                // Camera-type devices are refused unless they are BIS, and BIS is also exempt from
                // the firmware minimum of 592 below.
                if ((device.TypeInfo.FeatureSet & DeviceFeature.Camera) == DeviceFeature.Camera && device.Type != DeviceType.BIS)
                {
                    return false;
                }

                if (device.Type != DeviceType.BIS && device.SWVersionInt < 592)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsPossibleUploadStampingBitmap(ArrayList devices)
        {
            if (devices == null)
            {
                return false;
            }

            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                DeviceClassType deviceClassType = device.DeviceClassType;
                if (deviceClassType == DeviceClassType.Iscsi || deviceClassType == DeviceClassType.Divar || deviceClassType == DeviceClassType.DivarAN3k5k || deviceClassType == DeviceClassType.DiBos || deviceClassType == DeviceClassType.Bvms)
                {
                    return false;
                }

                // These decoder and storage types never accept a stamping bitmap, nor does any
                // device with SWVersionInt below 1552.
                switch (device.Type)
                {
                    case DeviceType.FUB_8:
                    case DeviceType.FUB_16:
                    case DeviceType.FUB_16_XT:
                    case DeviceType.FUN_16_XT:
                    case DeviceType.FLB_16:
                    case DeviceType.HW_EVA128:
                    case DeviceType.NWA_16:
                        return false;
                }

                if (device.SWVersionInt < 1552)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsPossibleDownloadMaintenanceLog(ArrayList devices)
        {
            if (devices == null || devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                // Every device must be authenticated. Rcpp devices then go through firmware
                // checks, and iSCSI devices must have a type string that starts with "DSA E2800";
                // other classes need nothing more.
                if (device.Status != DeviceStatus.Authenticated)
                {
                    return false;
                }

                switch (device.DeviceClassType)
                {
                    case DeviceClassType.Rcpp:
                        // Both checks look at the whole list, not only at the current device. Any
                        // FUB_16_XT in the list combined with a current Rcpp device below 4097, or
                        // any device below firmware 1426, refuses the download.
                        if (RcppUtil.ContainsDevice(devices, new DeviceType[] { DeviceType.FUB_16_XT }) && device.SWVersionInt < 4097)
                        {
                            return false;
                        }

                        if (RcppUtil.IsDeviceFirmwareVersion(devices, "<", 1426u))
                        {
                            return false;
                        }

                        break;
                    case DeviceClassType.Iscsi:
                        if (!DeviceTypes.GetTypeString(device.Type).StartsWith("DSA E2800"))
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
        }

        public static bool IsKnownDevice(System.Collections.Generic.IEnumerable<IDevice> devices)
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
                // True only when the list has at least one device and none of them is of unknown
                // type.
                if (device.Type == DeviceType.Unknown)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool HasFamily(System.Collections.Generic.IEnumerable<IDevice> devices, DTPlatform family)
        {
            // True if any device belongs to the given platform; an empty sequence gives false.
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.Platform == family)
                {
                    return true;
                }
            }

            return false;
        }

        public static DTPlatform CommonPlatform(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            DTPlatform dTPlatform = DTPlatform.Unknown;
            bool isFirst = true;
            // The first device sets the platform and every later one must match it; a mismatch
            // returns Unknown at once. An empty sequence also gives Unknown.
            foreach (IDevice device in devices)
            {
                if (isFirst)
                {
                    dTPlatform = device.TypeInfo.Platform;
                }
                else if (dTPlatform != device.TypeInfo.Platform)
                {
                    return DTPlatform.Unknown;
                }

                isFirst = false;
            }

            return dTPlatform;
        }

        public static int RealVideoInputCount(IDevice device)
        {
            // Devices without the Camera feature count 0 inputs and single-sensor cameras count 1.
            // A multi-sensor camera counts its known Camera entries, or 4 for product ID 89 when
            // there are none yet, else 1.
            if ((device.TypeInfo.FeatureSet & DeviceFeature.Camera) == 0)
            {
                return 0;
            }

            if (device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
            {
                if (device.Camera.Count != 0)
                {
                    return device.Camera.Count;
                }

                if (device.TypeInfo.ProductID == 89)
                {
                    return 4;
                }

                return 1;
            }

            return 1;
        }

        public static bool HasImagePipeFeatures(IDevice device)
        {
            // CPP13-platform devices and product IDs 92, 99 and 107 report no image-pipe features;
            // every other device does.
            if (device.TypeInfo.Platform == DTPlatform.CPP13)
            {
                return false;
            }

            switch (device.TypeInfo.ProductID)
            {
                case 92:
                case 99:
                case 107:
                    return false;
                default:
                    return true;
            }
        }

        public static void ReloadAll(bool reconnect = true, bool enforceLoadInitialValues = false)
        {
            if (GlobalState.Instance == null)
            {
                return;
            }

            // When a grid view exists, only it is reloaded and the resource-view logic below is
            // skipped.
            if (GlobalState.Instance.MainWindow.TryGetGridView(out GridView gridView))
            {
                gridView.Reload();
                return;
            }

            bool resViewReload = true;
            IResourceView resView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            if (resView == null)
            {
                return;
            }

            // A page whose refreshAcion attribute is "reload_values" reloads only its own values,
            // with no reconnect and no full reload of the resource view.
            if (resView.IConfigView.DynTabControl.SelectedPage != null && resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage != null && resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes != null && resView.IConfigView.DynTabControl.SelectedPage.ConfigXmlPage.Attributes.TryGetValue("refreshAcion", out var value) && value == "reload_values")
            {
                reconnect = false;
                resViewReload = false;
            }

            System.Action<IConfigView, LogicDynTabPage, bool, string> action = null;
            // The step that does the reload. It unsubscribes itself first, because it is attached
            // to pageValuesSaved only when unsaved changes must be saved before it runs.
            action = delegate (IConfigView v, LogicDynTabPage x, bool y, string z)
            {
                resView.IConfigView.pageValuesSaved -= action;
                if (reconnect)
                {
                    resView.Targets.Devices.ForEach(delegate (IDevice d)
                    {
                        d.Reconnect();
                    });
                    RcpSystem.setOption(5, new byte[32]);
                }

                // enforceLoadInitialValues forces a full reload even on a page that asked for
                // values only.
                if (resViewReload || enforceLoadInitialValues)
                {
                    resView.Reload();
                }
                else
                {
                    resView.IConfigView.DynTabControl.SelectedPage?.LoadValues();
                }
            };
            // Unsaved changes are saved first and the reload runs from the save-completed event;
            // otherwise it runs at once with placeholder arguments.
            if (resView.IConfigView.DynTabControl.CheckChangedValues())
            {
                resView.IConfigView.pageValuesSaved += action;
                resView.IConfigView.DynTabControl.SaveDeviceSettings(true);
            }
            else
            {
                action(null, null, false, string.Empty);
            }
        }

        /// <summary>
        /// One-shot handler: it detaches itself and then reloads the resource view that owns the
        /// page that was saved.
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
        /// One-shot handler that detaches itself and then reloads all initial values of the devices
        /// targeted by the selected resource view.
        /// </summary>
        private static void IConfigView_pageValuesSaved1(IConfigView arg1, LogicDynTabPage arg2, bool arg3, string arg4)
        {
            if (arg1 != null)
            {
                arg1.pageValuesSaved -= IConfigView_pageValuesSaved1;
            }

            CompleteReloadInitialValuesFromSelectedResourceViewS1();
        }

        private static void CompleteReloadInitialValuesFromSelectedResourceViewS1(DeviceManager.InitialValuesReceivedEvent onTaskFinished = null)
        {
            if (GlobalState.Instance != null && GlobalState.Instance.MainViewResource != null)
            {
                // Loads all initial values of the selected view's target devices and reports
                // completion through onTaskFinished when one is given.
                DeviceManager.LoadInitialValues(GlobalState.Instance.MainViewResource.GetSelectedIResourceView().Targets.Devices, LoadInitialValuesMode.All, onTaskFinished);
            }
        }

        public static void CheckClearDevicePassword(string deviceUrlID, ISystemConfig systemConfig, bool setDefaultUser = true)
        {
            if (deviceUrlID.Length == 0 || systemConfig == null)
            {
                return;
            }

            IDevice deviceByUrlID = DeviceManager.GetDeviceByUrlID(deviceUrlID);
            if (deviceByUrlID == null)
            {
                return;
            }

            bool usedElsewhere = false;
            // The password is kept when any other configuration also references this device, so
            // removing the device from one configuration does not clear credentials another still
            // uses.
            foreach (GenericContainer2<ISystemConfig, SCDevice> item in SystemConfigCollection.GetSystemConfigAndSCDevice(deviceUrlID))
            {
                if (item.Value1 != null && item.Value1.ID != systemConfig.ID)
                {
                    usedElsewhere = true;
                    break;
                }
            }

            if (!usedElsewhere)
            {
                // Clears the password. For Rcpp devices, setDefaultUser also resets the user name:
                // "srvadmin" for DSAE_2800, "service" for every other Rcpp type.
                deviceByUrlID.URL.Password = "";
                if (setDefaultUser && deviceByUrlID.DeviceClassType == DeviceClassType.Rcpp)
                {
                    if (deviceByUrlID.Type == DeviceType.DSAE_2800)
                    {
                        if (deviceByUrlID.URL.Username != "srvadmin")
                        {
                            deviceByUrlID.URL.Username = "srvadmin";
                        }
                    }
                    else if (deviceByUrlID.URL.Username != "service")
                    {
                        deviceByUrlID.URL.Username = "service";
                    }
                }
            }
        }

        public static void WriteURLsToFile(System.Collections.Generic.IEnumerable<IDevice> devices)
        {
            if (devices.Count() == 0)
            {
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = tr("Choose the file Destination");
            saveFileDialog.FileName = "urls.txt";
            saveFileDialog.Filter = "txt files (*.txt)|*.txt";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.CheckFileExists = false;
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                // Writes one URL string per device, replacing any existing file. Each element is
                // cast to Device. Any exception, including a failed cast or a write error, is
                // shown to the user in a message box.
                using (TextWriter textWriter = new StreamWriter(saveFileDialog.FileName, false))
                {
                    foreach (Device device in devices)
                    {
                        // The URL string is only available inside the Use callback, which writes
                        // it straight to the file.
                        device.URL.Use(delegate (string url)
                        {
                            textWriter.WriteLine(url);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(tr("Error writing file:") + " " + ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, null);
            }
        }

        public static void RemoveDecoderLogo(System.Collections.Generic.IEnumerable<IDevice> devices, params object[] _params)
        {
            if (devices.Count() == 0)
            {
                return;
            }

            if (_params.Length == 0)
            {
                return;
            }

            // Removes a logo by uploading empty content under the logo's name with ".jpg". For
            // example "logo" gives "logo.jpg"; a first parameter that is not a string gives
            // ".jpg".
            string filename = (_params[0] as string) + ".jpg";
            using NetworkDataTransferDialog networkDataTransferDialog = new NetworkDataTransferDialog();
            networkDataTransferDialog.Text = tr("Remove logo");
            networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename", filename);
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            networkDataTransferDialog.TransferOptions.UrlPath = "upload_ext.htm";
            networkDataTransferDialog.TransferOptions.UploadContent = Array.Empty<byte>();
            networkDataTransferDialog.SetDevices(devices);
            // The main window owns the dialog when it exists. The using declaration disposes the
            // dialog when the method returns.
            networkDataTransferDialog.ShowDialog((GlobalState.Instance != null && GlobalState.Instance.MainWindow != null) ? GlobalState.Instance.MainWindow : null);
        }

        /// <summary>
        /// Runs when the one-shot reboot timer fires. It reboots every queued device and empties
        /// the queue, so each queued device is rebooted once.
        /// </summary>
        private static void RebootTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Collections.Generic.List<IDevice> devices;
            lock (m_rebootDevices)
            {
                devices = new System.Collections.Generic.List<IDevice>(m_rebootDevices);
                m_rebootDevices.Clear();
            }

            foreach (IDevice item in devices)
            {
                item.ResetHardware(true);
            }
        }
    }
}
