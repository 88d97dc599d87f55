/*
 * Loads a device's initial values in two stages. A TCP connect to the URL host and port runs
 * first, and the socket is force-closed after 2000 ms. Only if that connect succeeds does a VSDK
 * discovery start on DeviceDiscoveryURL. The discovery's done callback turns the connect result
 * into Status and the lock flag, copies MAC address, type, name, capability, ProgID, software
 * version and cameras into the device, sets the initial-values state and raises the initial-values
 * event. A dedicated lock object guards the single discovery instance, which is shared by the
 * load, the callback and Dispose. Firmware upload is always refused.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class PhotonFlowDevice : Device
    {
        /// <summary>
        /// Empty type, instantiated only to serve as a lock target.
        /// </summary>
        public class CLock
        {

        }

        private string m_swVersion = "";

        protected CLock m_deviceDiscoveryVSDKLock = new CLock();

        /// <summary>
        /// The current VSDK discovery, at most one at a time; it is created, replaced and cleared
        /// only under m_deviceDiscoveryVSDKLock.
        /// </summary>
        protected IDeviceDiscovery m_deviceDiscoveryVSDK;

        public override ConfCapabilityList DeviceCapability
        {
            get
            {
                // Built lazily, and only once the device has at least one camera; otherwise it
                // stays null unless discovery supplied one.
                if (m_deviceCapability == null && Camera.Count() > 0)
                {
                    m_deviceCapability = new ConfCapabilityList(this);
                }
                return m_deviceCapability;
            }
        }

        /// <summary>
        /// Address the VSDK discovery probes; it defaults to URL, and derived classes may override
        /// it.
        /// </summary>
        public virtual Url DeviceDiscoveryURL => URL;

        public override string SWVersion
        {
            get
            {
                return m_swVersion;
            }
            set
            {
                // Change events fire only when the value actually differs, so setting the same
                // version again is silent.
                string swVersion = m_swVersion;
                m_swVersion = value;
                if (swVersion != m_swVersion)
                {
                    SendPropertyChangedEvent(DBProperty.SWVersion);
                }
            }
        }

        public PhotonFlowDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
        }

        public override void Dispose()
        {
            lock (m_deviceDiscoveryVSDKLock)
            {
                // Detaching before disposing keeps a late done event from this discovery from
                // reaching the device.
                if (m_deviceDiscoveryVSDK != null)
                {
                    m_deviceDiscoveryVSDK.done -= OnDeviceDiscoveryVSDKDone;
                    m_deviceDiscoveryVSDK.Dispose();
                    m_deviceDiscoveryVSDK = null;
                }
            }
            base.Dispose();
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            // For this one fixed address, no probe is made, no state changes, and the event fires
            // immediately.
            if (URL.IpAddress == "192.168.0.1")
            {
                SendInitialValuesReceivedEvent(null);
            }
            else if (mode == LoadInitialValuesMode.MissingValuesOnly && InitialValuesState == InitialValuesState.Complete && m_deviceCapability != null)
            {
                SendInitialValuesReceivedEvent(null);
            }
            else
            {
                Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Closes the socket after 2000 ms whatever happens; a connect still pending then
                // completes unconnected and takes the failure path.
                Task.Delay(2000).ContinueWith(delegate
                {
                    sock.Close();
                });
                try
                {
                    sock.BeginConnect(URL.Host, (int)URL.Port, delegate (IAsyncResult o)
                    {
                        // The connect callback runs off the caller's thread, hence the lock around
                        // replacing the discovery. A previous discovery is detached and disposed
                        // before the new one starts.
                        if (o.AsyncState is Socket && sock.Connected)
                        {
                            lock (m_deviceDiscoveryVSDKLock)
                            {
                                if (m_deviceDiscoveryVSDK != null)
                                {
                                    m_deviceDiscoveryVSDK.done -= OnDeviceDiscoveryVSDKDone;
                                    m_deviceDiscoveryVSDK.Dispose();
                                    m_deviceDiscoveryVSDK = null;
                                }
                                m_deviceDiscoveryVSDK = new DeviceDiscoveryVSDK(DeviceDiscoveryURL, m_progID);
                                m_deviceDiscoveryVSDK.done += OnDeviceDiscoveryVSDKDone;
                                m_deviceDiscoveryVSDK.Start();
                            }
                        }
                        else
                        {
                            OnDeviceDiscoveryVSDKDone(URL.ToString(), success: false);
                        }
                    }, sock);
                }
                catch
                {
                    // A synchronous exception from BeginConnect is reported like a failed probe.
                    OnDeviceDiscoveryVSDKDone(URL.ToString(), success: false);
                }
            }
        }

        private void OnDeviceDiscoveryVSDKDone(string url, bool success)
        {
            lock (m_deviceDiscoveryVSDKLock)
            {
                if (m_deviceDiscoveryVSDK != null)
                {
                    // SUCCESS and INVALID_VERSION both count as authenticated and unlocked.
                    // INTERNAL means online but locked. Any other result, or having no discovery,
                    // means unreachable.
                    switch ((m_deviceDiscoveryVSDK as DeviceDiscoveryVSDK).ResultVSDK)
                    {
                        case PhotonFlowLib.ConnectResultEnum.SUCCESS:
                        case PhotonFlowLib.ConnectResultEnum.INVALID_VERSION:
                            m_locked = false;
                            Status = DeviceStatus.Authenticated;
                            break;
                        case PhotonFlowLib.ConnectResultEnum.INTERNAL:
                            Status = DeviceStatus.Online;
                            m_locked = true;
                            break;
                        default:
                            Status = DeviceStatus.Unreachable;
                            break;
                    }
                }
                else
                {
                    Status = DeviceStatus.Unreachable;
                }
                UpdateIconID();
                if (success)
                {
                    // The MAC address is taken only when none is known yet; the type only when
                    // discovery reports a non-zero type that differs from the current one.
                    if (MacAddress.Length == 0)
                    {
                        MacAddress = m_deviceDiscoveryVSDK.MacAddress;
                    }
                    if (m_deviceDiscoveryVSDK.Type != 0 && Type != m_deviceDiscoveryVSDK.Type)
                    {
                        Type = m_deviceDiscoveryVSDK.Type;
                    }
                    // The name is always overwritten from the unit and then synchronized with the
                    // VDB.
                    Name = m_deviceDiscoveryVSDK.UnitName;
                    SCUtil.SynchronizeVDBDeviceName(this);
                    if (m_deviceDiscoveryVSDK.DeviceCapability != null)
                    {
                        m_deviceCapability = m_deviceDiscoveryVSDK.DeviceCapability;
                    }
                    string progID = (m_deviceDiscoveryVSDK as DeviceDiscoveryVSDK).ProgID;
                    // Capability, ProgID and software version are kept unless discovery returned a
                    // non-null or non-empty value.
                    if (progID != null && progID.Length > 0)
                    {
                        ProgID = progID;
                    }
                    if (m_deviceDiscoveryVSDK.SwVersion.Length > 0)
                    {
                        SWVersion = m_deviceDiscoveryVSDK.SwVersion;
                    }
                    CheckSyncCameras(m_deviceDiscoveryVSDK.CameraName);
                    m_initialValuesState = InitialValuesState.Complete;
                }
                else
                {
                    m_initialValuesState = InitialValuesState.LoadFailed;
                }
            }
            // Raised after the lock is released, so handlers such as UnknownDevice's, which may
            // replace the device, run without holding it.
            SendInitialValuesReceivedEvent(null);
        }

        protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal)
        {
            base.OnUrlChanged(name, oldVal, newVal);
            // Reloads only when URL-change handling is enabled and the initial-values state is not
            // its zero value.
            if (m_onUrlChangedEventHandlerEnabled && InitialValuesState != 0)
            {
                LoadInitialValues();
            }
        }

        public override CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue(true, tr("Firmware update is not supported for this device type."));
        }

        public override CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return new CMMethodReturnValue(true, tr("Firmware update is not supported for this device type."));
        }

        public override void TerminateFirmwareUpload(IFirmwareUpload firmwareUpload)
        {
        }

        public override void CleanupFirmwareUpload()
        {
        }
    }
}
