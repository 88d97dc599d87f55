/*
 * Discovers the devices linked to an RCP+ device, parses the protocol values it reports into
 * per-device state, and checks its login rights and certificate trust. The sub-device builders
 * read cached values through GetDeviceValue. Each one reuses a device already registered in
 * DeviceManager and otherwise creates and registers a new one that stays registered while
 * unreachable. The parse methods fill the capabilities, storage report, record tables keyed by
 * descriptor number, the remote-device collection and the HTTP ports. CreateCameras, the
 * transcoder builder and the type detection later read that state. Static helpers classify opcodes
 * by their bit fields and classify device types by hardware ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DateTime2;
using static Britetec.VidosLite.ConfigManager.Utility.VersionTools;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Represents a device using RCP+ protocol
    /// </summary>
    public partial class RcppDevice : Device
    {
        #region Methods

        /// <summary>
        /// Builds the camera sub-devices behind a proxy device, keyed by camera ID. The list holds
        /// only cameras whose bit is set in the active sub-channel mask. It comes back empty when
        /// the address or name values are missing or the camera collection rejects the addresses.
        /// On success, the parsed collection is kept in m_vsgCameraCollection.
        /// </summary>
        private SortedList<int, IDevice> GetVRMProxySubDevices()
        {
            CameraItemCollection cameraItems = new CameraItemCollection();
            // Without a capability list, the camera collection keeps its default maximum count.
            if (m_deviceCapability != null)
            {
                cameraItems.MaxCameraCount = m_deviceCapability.HighestVideoInputNo;
            }

            var rcppSubDeviceAdr = GetDeviceValue((ushort) 0xB2C);
            var rcppNames = GetDeviceValue((ushort) 25);

            SortedList<int, IDevice> retVal = new SortedList<int, IDevice>();

            if (rcppSubDeviceAdr == null || rcppNames == null)
            {
                return retVal;
            }

            if (!cameraItems.updateCameras(rcppSubDeviceAdr))
            {
                return retVal;
            }

            cameraItems.updateCameraNames(rcppNames);

            // Stays zero when the mask value is absent, so no camera is then returned.
            uint activeSubChannels = 0;

            var rcppActvSubCh = GetDeviceValue((ushort) 0xD105);
            if (rcppActvSubCh != null)
            {
                activeSubChannels = rcppActvSubCh.GetUInt32(0);
            }

            foreach (KeyValuePair<ushort, CameraItem> kvp in cameraItems.CameraByID)
            {
                // Camera ID k tests bit k-1 of the mask, so a mask of 5 (binary 101) includes
                // cameras 1 and 3 and skips camera 2.
                if (((activeSubChannels >> (kvp.Key - 1)) & 0x01) != 0x00)
                {
                    IDevice camSubdevice = DeviceManager.GetDeviceByUrlID(kvp.Value.Url.ID);
                    bool doAdd = false;
                    if (camSubdevice == null)
                    {
                        bool useOnvif = false;

                        // A non-empty profile token means the camera is reached through ONVIF
                        // instead of RCP+.
                        if (!String.IsNullOrEmpty(kvp.Value.ProfileToken))
                        {
                            useOnvif = true;
                        }

                        // A copy is used so that clearing the suffix leaves the collection's own
                        // URL unchanged.
                        Url subDeviceUrl = kvp.Value.Url.Clone();
                        subDeviceUrl.Suffix = string.Empty;

                        if (useOnvif)
                        {
                            camSubdevice = new OnvifDevice(DeviceType.ONVIF, kvp.Value.DeviceTypeGUI,
                                subDeviceUrl);
                        }
                        else
                        {
                            camSubdevice = new RcppDevice(DeviceTypes.GetType(kvp.Value.DeviceType),
                                kvp.Value.CameraName, subDeviceUrl);
                        }

                        camSubdevice.KeepDeviceInDeviceManagerWhileUnreachable = true;
                        doAdd = true;
                    }

                    if (doAdd)
                    {
                        DeviceManager.Add(camSubdevice);
                    }

                    // Devices that already existed are returned too, but only newly created ones
                    // are added to DeviceManager.
                    retVal.Add(kvp.Key, camSubdevice);
                }
            }

            m_vsgCameraCollection = cameraItems;
            return retVal;
        }

        private SortedList<int, IDevice> GetDecoderSubDevices()
        {
            var subDevices = new SortedList<int, IDevice>();
            var rcppValue = GetDeviceValue((ushort) 0xE21D);
            if (rcppValue == null)
                return subDevices;

            var bytes = rcppValue.GetByteArray(0);
            if ((bytes == null) || (bytes.Length == 0))
                return subDevices;

            int cnt = 0;
            var decoderGroup = new ConfDecoderGroup(bytes);
            foreach (var groupItem in decoderGroup.Items)
            {
                // cnt counts every entry, empty ones included, so keys keep the group positions
                // (for example 2 and 4 when slot 3 is empty).
                cnt++;
                if (string.IsNullOrEmpty(groupItem.IP) || (groupItem.IP == "0.0.0.0"))
                {
                    if (cnt != 1)
                    {
                        continue;
                    }

                    break;
                }

                var add = false;
                var remDevice = DeviceManager.GetDeviceByUrlID(groupItem.IP);
                if (remDevice == null)
                {
                    add = true;
                    // A device not yet known is created from its bare IP as the type shown, but it
                    // is registered only if it passes the checks below.
                    remDevice = new RcppDevice(DeviceType.CPP13, groupItem.IP, new Url(groupItem.IP));
                    remDevice.KeepDeviceInDeviceManagerWhileUnreachable = true;
                }

                if (cnt == 1 && remDevice.URL.ID != URL.ID)
                    break;

                if (remDevice.URL.ID != URL.ID)
                {
                    if (add)
                        DeviceManager.Add(remDevice);

                    subDevices.Add(cnt, remDevice);
                }
            }

            return subDevices;
        }

        /// <summary>
        /// Builds the remote devices reached through this device's port forwarding, keyed by their
        /// 1-based entry position. Each device is addressed as this device's host plus the
        /// forwarder port that matches this device's protocol. Entries with no URL, no MAC or a
        /// zero port for that protocol are skipped. Devices that are new and not fully loaded get
        /// their initial values in a single batch after the loop.
        /// </summary>
        private SortedList<int, IDevice> GetTranscoderSubDevices()
        {
            ProtocolEn protocol = URL.Protocol == "https" ? ProtocolEn.HTTPS : ProtocolEn.HTTP;
            List<IDevice> devicesToLoadInitialValues = new List<IDevice>();
            int cnt = 0;
            var subDevices = new SortedList<int, IDevice>();

            if (ConfAddRemoteDeviceCollection != null)
            {
                foreach (KeyValuePair<ushort, ConfAddRemoteDevice> confAddRemoteDevice in ConfAddRemoteDeviceCollection
                    .Items)
                {
                    // Incremented before the skip checks, so keys always match the entry position
                    // in the collection.
                    cnt++;

                    if (confAddRemoteDevice.Value.URL.Length == 0)
                    {
                        continue;
                    }

                    if (confAddRemoteDevice.Value.MAC.Length == 0)
                    {
                        continue;
                    }

                    bool add = true;

                    string ipAddress = URL.Host;
                    if (protocol == ProtocolEn.HTTPS)
                    {
                        if (confAddRemoteDevice.Value.HttpsForwarderPort > 0)
                        {
                            // For example, a forwarder port of 8443 turns the lookup ID into the
                            // host followed by ":8443".
                            ipAddress += ":" + confAddRemoteDevice.Value.HttpsForwarderPort.ToString();
                        }
                        else
                        {
                            add = false;
                        }
                    }
                    else
                    {
                        if (confAddRemoteDevice.Value.HttpForwarderPort > 0)
                        {
                            ipAddress += ":" + confAddRemoteDevice.Value.HttpForwarderPort.ToString();
                        }
                        else
                        {
                            add = false;
                        }
                    }

                    if (add == false)
                    {
                        continue;
                    }

                    // Lookup order is forwarded address, then the entry's own URL as an IP, then
                    // its MAC, so a device already known by any of these is reused.
                    IDevice subDevice = DeviceManager.GetDeviceByUrlID(ipAddress);
                    if (subDevice == null)
                    {
                        subDevice = DeviceManager.GetDeviceByIpAddress(confAddRemoteDevice.Value.URL);
                    }

                    if (subDevice == null)
                    {
                        subDevice = DeviceManager.GetDeviceByMacAddress(confAddRemoteDevice.Value.MAC);
                    }

                    if (subDevice == null)
                    {
                        // The clone keeps this device's host, scheme and credentials, and only the
                        // port is switched to the forwarder port.
                        Url subDeviceURL = URL.Clone();
                        switch (subDeviceURL.Protocol)
                        {
                            case "http":
                                subDeviceURL.Port = confAddRemoteDevice.Value.HttpForwarderPort;
                                break;
                            case "https":
                                subDeviceURL.Port = confAddRemoteDevice.Value.HttpsForwarderPort;
                                break;
                        }

                        subDevice =
                            Create(DeviceType.CPPX, confAddRemoteDevice.Value.DeviceName, subDeviceURL);
                        subDevice.MacAddress = confAddRemoteDevice.Value.MAC;
                        subDevice.KeepDeviceInDeviceManagerWhileUnreachable = true;

                        if (subDevice.XmlDeviceDetails == null)
                        {
                            subDevice.XmlDeviceDetails = new XmlDeviceDetails();
                        }

                        subDevice.XmlDeviceDetails.HttpPort =
                            confAddRemoteDevice.Value.HttpForwarderPort;
                        subDevice.XmlDeviceDetails.HttpsPort =
                            confAddRemoteDevice.Value.HttpsForwarderPort;

                        // The local HTTP port is not loaded from the device, so the forwarder
                        // ports set above stay in effect.
                        subDevice.RcppDeviceClass.LoadLocalHttpPort = false;

                        // Every forwarded device gets exactly one camera with ID 1.
                        var temp = new SortedList<int, ISubDevice>();
                        temp.Add(1, new Camera(1, subDevice));
                        subDevice.UpdateCameras(temp);

                        DeviceManager.Add(subDevice);
                        if (subDevice.InitialValuesState != InitialValuesState.Complete)
                        {
                            devicesToLoadInitialValues.Add(subDevice);
                        }
                    }
                    else
                    {
                        // An existing device takes this device's password, and takes its username
                        // only when that username is non-empty.
                        if (URL.Username.Length > 0)
                        {
                            subDevice.URL.Username = URL.Username;
                        }

                        subDevice.URL.SecurePassword = URL.SecurePassword;
                    }

                    subDevices.Add(cnt, subDevice);
                }
            }

            if (devicesToLoadInitialValues.Count > 0)
            {
                DeviceManager.LoadInitialValues(devicesToLoadInitialValues, LoadInitialValuesMode.NewDevicesOlny);
            }

            return subDevices;
        }

        private SortedList<int, IDevice> GetLinkedSubDevice()
        {
            var subDevices = new SortedList<int, IDevice>();
            var rcppValue = GetDeviceValue((OpCode) 0x0D4A1030);
            if (rcppValue != null)
            {
                string frontDoorIP = rcppValue.GetString(0);
                if (!String.IsNullOrEmpty(frontDoorIP) && frontDoorIP != "0.0.0.0")
                {
                    IDevice subDevice = DeviceManager.GetDeviceByIpAddress(frontDoorIP);
                    if (subDevice != null)
                    {
                        subDevices.Add(0, subDevice);
                    }
                    else
                    {
                        subDevice = new RcppDevice(DeviceType.CPPX, frontDoorIP,
                            new Url("https://" + frontDoorIP));
                        subDevice.KeepDeviceInDeviceManagerWhileUnreachable = true;
                        subDevice.URL.Username = URL.Username;
                        subDevice.URL.SecurePassword = URL.SecurePassword;
                        DeviceManager.Add(subDevice);
                        subDevices.Add(0, subDevice);
                        subDevice.LoadInitialValues(LoadInitialValuesMode.All, null);
                    }
                }
            }

            return subDevices;
        }

        /// <summary>
        /// Sets the camera list to IDs 1 to N, where N is the video input count from the
        /// capabilities, or 0 when no capabilities are loaded. It does nothing when the count
        /// already matches or the device is a DLA or on the DEC platform.
        /// </summary>
        public override void CreateCameras()
        {
            int numCams = Capabilities != null ? Capabilities.VideoInputCount : 0;
            if (TypeInfo.IsCPPxCamera || TypeInfo.DeviceType == DeviceType.CPPX)
            {
                /*
                 * There is either a camera without reporting the number of cameras (Dinion and Flexidome IP Indoor before version 800),
                 * Or a CPPX device (SDR1002) which offers an additional internal network interface which has no cameras connected, but must be shown in LM list.
                 * Therefore, we will simulate that camera 1 exists.
                 */
                if (numCams == 0)
                {
                    numCams = 1;
                }
            }

            if (Camera.Count() == numCams)
            {
                return;
            }

            if (Type == DeviceType.DLA)
            {

                return;
            }

            if (TypeInfo.Platform == DTPlatform.DEC)
            {
                return;
            }

            // The whole list is replaced through UpdateCameras rather than cameras being added one
            // by one.
            var cams = new SortedList<int, ISubDevice>();
            for (int camID = 1; camID <= numCams; camID++)
            {
                cams.Add(camID, new Camera(camID, this));
            }

            UpdateCameras(cams);
        }

        /// <summary>
        /// Applies system-configuration cameras. When the given count equals the current camera
        /// count, only the names of cameras with matching IDs are updated. Otherwise the list is
        /// rebuilt with exactly the given IDs, and names are not copied in that case. A null
        /// sequence is ignored.
        /// </summary>
        public override void UpdateCameras(IEnumerable<SCCamera> cameras, int count)
        {
            if (cameras == null)
            {
                return;
            }

            if (Camera.Count() == count)
            {
                foreach (var scCamera in cameras)
                {
                    Camera cam = null;
                    if (TryGetCamera(scCamera.IDNum, out cam))
                    {
                        cam.Name = scCamera.Name;
                    }
                }
            }
            else
            {
                SortedList<int, ISubDevice> newCameras = new SortedList<int, ISubDevice>();
                foreach (var cam in cameras)
                {
                    Camera newCam = new Camera(cam.IDNum, this);
                    newCameras.Add(cam.IDNum, newCam);
                }

                UpdateCameras(newCameras);
            }
        }

        /// <summary>
        /// Forwards a name-related value change to the affected camera, and does nothing after
        /// shutdown or when no camera has the ID.
        /// </summary>
        private void SendCameraPropertyChangedEvent(RcpPlusValue rcppValue, ushort camId)
        {
            if (m_shutdown)
            {
                return;
            }

            // Camera ID 0 is treated as camera 1.
            if (camId == 0)
            {
                camId = 1;
            }

            Camera camera;
            if (TryGetCamera(camId, out camera))
            {
                camera.CheckAndSendRcpNamePropertyChange(rcppValue);
            }
        }

        /// <summary>
        /// Reads the device time from the cached values without a new request. Firmware 785 and
        /// above uses the first opcode and older firmware the second. The base implementation is
        /// used when the value is missing or cannot be parsed.
        /// </summary>
        protected override DateTime GetDateTime()
        {
            var opCode = RcpPlusValue.GetRcppTagCode(SWVersionInt >= 785 ? OpCode.WLANDateTimewRCP : OpCode._SimpleDateTimeWithonding);
            var rcppValue = (RcpPlusValue)m_rcpPlusValues[opCode];
            if (rcppValue != null && rcppValue.TryGetValue(0, out var val))
            {
                var result = DateTimeContainer.ParseDateTime(val.ToString());
                if (result != null)
                {
                    return result.DateTime;
                }
            }

            return base.GetDateTime();
        }

        /// <summary>
        /// Computes the SSL policy errors of a certificate against the device's IP address, host
        /// and domain name. A null certificate is replaced with the first remote certificate of the
        /// current client.
        /// </summary>
        internal SslPolicyErrors SslPolicyError(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                certificate = Client.GetRemoteCertificates().FirstOrDefault();
            }

            return CMSecurity.GetSslPolicyErrors(certificate, new string[] {URL.IpAddress, URL.Host, URL.DomainName});
        }

        /// <summary>
        /// A CBS device without an RCP client counts as passed. The client field is read under a
        /// lock on this instance.
        /// </summary>
        public override bool EncryptionPassed()
        {
            if (IsCBSDevice)
            {
                lock (this)
                {
                    if (m_rcpClient == null)
                        return true;
                }
            }

            return base.EncryptionPassed();
        }

        /// <summary>
        /// Reads the login privilege level and sets Status from it, then runs certificate
        /// validation once while the trust level is still unknown. It returns early with no client
        /// or while the ping timer is running, which leaves Status and LastAuthLevel unchanged.
        /// </summary>
        private void CheckRcppPrivilegeLevel()
        {
            var client = m_rcpClient;
            if (client == null)
                return;

            if (m_pingTimer != null && m_pingTimer.Enabled)
                return;


            LastAuthLevel = client.getPrivilegeLevel();

            // Only the command-specific-rights level and level 2 count as authorized, and every
            // other level marks authorization as failed.
            Status = LastAuthLevel == AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS || LastAuthLevel == 2
                ? DeviceStatus.AuthorizationOk
                : DeviceStatus.AuthorizationFailed;

            X509Certificate2 remoteCertificate = TLS.ServerCertificate.FirstOrDefault();

            if (TrustLevel == Utility.CMSecurity.TrustLevel.Unknown)
            {
                var valResult = CMSecurity.ValidationWithCmPolicies.Invoke(URL.URL, remoteCertificate, TLS.ServerCertificate, SslPolicyError(remoteCertificate), TLS);
                string errMessage = null;

                // A trusted result leaves errMessage null, and the result is still reported below.
                if (valResult.Trust != Utility.CMSecurity.TrustLevel.Trusted)
                {
                    // With no server certificate or a non-https URL, the connection is reported as
                    // not secure rather than as a certificate problem.
                    if (TLS.ServerCertificate.Count() == 0 || URL.Protocol != "https")
                    {
                        errMessage = Utility.CMSecurity.NotSecureConnection;
                    }
                    else
                    {
                        errMessage = CMSecurity.CertificateTrustIssue;
                        // When TrustException reports true, a certificate-changed warning is added
                        // to the trust message.
                        TLS.TrustException(out bool isTrust);
                        if (isTrust == true)
                        {
                            errMessage += "\r\n" + CMSecurity.CertificateChangedWarning;
                        }
                    }

                    // The validator's own message is appended on a new line and always ends with a
                    // period.
                    if (!String.IsNullOrEmpty(valResult.ErrorMessage))
                    {
                        errMessage += "\r\n" + valResult.ErrorMessage;
                        if (!errMessage.EndsWith("."))
                        {
                            errMessage += ".";
                        }
                    }
                }
                
                CertificateValidationFinished(new X509Certificate2Collection(TLS.ServerCertificate.ToArray()), valResult.Trust, errMessage);
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Determines the device type from its type IDs, the parsed hardware version, a type name,
        /// its platform and its feature flags. A newly detected non-zero type replaces the current
        /// one and queues the device for a database check. It also sets the mass-storage flag.
        /// </summary>
        public void ParseDeviceProperties()
        {
            uint typeId, subTypeId;
            GetDeviceTypeIDs(out typeId, out subTypeId);
            // HWVersion is parsed as ASCII hex.
            uint hwVersion = Ut.ParseAsciiHex(HWVersion, 0, 0);

            // The CTN name is used when the type is still unknown or generic CPPX, and the known
            // type's name otherwise.
            string typeName = CTN;
            if (Type != 0 && Type != DeviceType.CPPX)
            {
                typeName = TypeInfo.Name;
            }

            // The dynamic capabilities, when loaded, override the platform and supply every
            // feature flag, so without them features stay 0.
            DTPlatform platform = TypeInfo.Platform;
            if (ConfDeviceCapabilities != null)
            {
                platform = ConfDeviceCapabilities.PlatformType;
            }

            DeviceFeature features = 0;
            if (ConfDeviceCapabilities != null)
            {
                DeviceFeature typeFeature;
                if (FeaturesByDeviceType.TryGetValue(ConfDeviceCapabilities.DeviceType, out typeFeature))
                {
                    features |= typeFeature;
                }

                if (ConfDeviceCapabilities.WiFi != 0)
                {
                    features |= DeviceFeature.WLAN;
                }

                if (ConfDeviceCapabilities.PtzCamera || ConfDeviceCapabilities.E_PTZ)
                {
                    features |= DeviceFeature.PTZ;
                }
            }

            DeviceType newType = DeviceTypes.GetDeviceType(hwVersion, typeId, subTypeId, typeName, platform, features);
            if (newType != 0 && TypeInfo.DeviceType != newType)
            {
                Type = newType;
                DeviceManager.AddDeviceToCheckDatabase(this);
            }

            // Bit 1 of the hardware version marks mass storage, so a version ending in hex 6 gives
            // 6 & 2 = 2 and sets the flag.
            m_hasMassStorage = (hwVersion & 2) != 0;
        }

        /// <summary>
        /// Accepts only a 6-byte value, and keeps the previous MacAddress when formatting yields an
        /// empty string.
        /// </summary>
        private void ParseMacAddress(RcpPlusValue rcppValue)
        {
            byte[] val = rcppValue.GetByteArray(0);
            if (val == null || val.Length != 6)
                return;
            var mac = NetUtil.GetMacAddressString(val, 0);
            if (mac.Length != 0)
            {
                MacAddress = mac;
            }
        }

        private void ParseDeviceCapability(RcpPlusValue rcppValue)
        {
            ParseDeviceCapability(rcppValue.GetByteArray(0));
        }

        /// <summary>
        /// Replaces the capability list, and when the camera count differs from the number of first
        /// video encoder stream entries, rebuilds the cameras with those entries' keys and raises
        /// subDeviceListChanged. An equal count leaves the existing cameras and their names
        /// untouched.
        /// </summary>
        private void ParseDeviceCapability(byte[] arr)
        {
            m_deviceCapability = new ConfCapabilityList(arr);

            int cams = this.Camera.Count;
            if (cams != m_deviceCapability.SectionVideoEncoderStream1.Count)
            {
                var newCameras = new SortedList<int, ISubDevice>();
                foreach (var cap in m_deviceCapability.SectionVideoEncoderStream1)
                {
                    newCameras.Add(cap.Key, new Camera(cap.Key, this));
                }

                UpdateCameras(newCameras);
                subDeviceListChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// The capabilities object is created once and refilled on each later value.
        /// </summary>
        private void ParseDeviceCapabilities(RcpPlusValue rcppValue)
        {
            if (ConfDeviceCapabilities == null)
            {
                ConfDeviceCapabilities = new ConfDeviceCapabilities();
            }

            //Wait with load flags until bicom capabilities will be received
            ConfDeviceCapabilities.Set(rcppValue.GetByteArray(0), null, !LoadBicomCameraFeatures);

            // After Dynamic Capabilities are loaded, cameras can be created
            CreateCameras();
        }

        /// <summary>
        /// Stores the subcomponent list on the BiCom properties the capabilities already hold. When
        /// there are none, it creates new properties for the current type and keeps them in
        /// m_biComDeviceProperties. The subcomponent collection is replaced, not merged.
        /// </summary>
        private void ParseBiComSubcomponentsList(RcpPlusValue rcppValue, ushort numDesc)
        {
            BiComDeviceProperties biComDeviceProperties = null;
            if (!Capabilities.TryGetBiCom(out biComDeviceProperties))
            {
                biComDeviceProperties = new BiComDeviceProperties(Type);
                m_biComDeviceProperties = biComDeviceProperties;
            }

            biComDeviceProperties.SubcomponentCollection = new BiComSubcomponentCollection(rcppValue.GetByteArray(numDesc));
        }

        private void ParseStorageReport(RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
                return;

            // before version 250, the storage structure was shorter
            // this hack tries to determine busy firmwares which wait for re-sending
            byte[] arr = rcppValue.GetByteArray(numDesc);

            // The newer layout is assumed for the VIPX family above 592 and for MJPEG3, and every
            // other device gets the shorter layout.
            bool isNotBefore250 =
                RcppUtil.IsDeviceFamily(this, DeviceFamilyType.VIPX, ">", 592);
            // Allegro doesn't support Storage Report
            if (Type == DeviceType.MJPEG3)
            {
                isNotBefore250 = true;
            }

            // The report object is created once and refilled on later values.
            if (m_storageReport == null)
            {
                m_storageReport = new StorageReport();
            }

            if (m_storageReport != null)
            {
                m_storageReport.LowerV250 = !isNotBefore250;
                m_storageReport.Set(arr);
            }
        }

        /// <summary>
        /// Keeps one profile set per descriptor number. An empty or missing value removes that
        /// descriptor's entry. An existing entry is refilled in place, and a new one is added
        /// otherwise.
        /// </summary>
        private void ParseHDRecordProfiles(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordProfiles.ContainsKey(numDesc))
                {
                    m_HDRecordProfiles.Remove(numDesc);
                }

                return;
            }

            if (m_HDRecordProfiles.ContainsKey(numDesc))
            {
                ((HDRecordProfiles)m_HDRecordProfiles[numDesc]).Set(arr);
            }
            else
            {
                m_HDRecordProfiles.Add(numDesc, new HDRecordProfiles(arr));
            }
        }

        /// <summary>
        /// Same descriptor-keyed update as the primary profiles, applied to the secondary table.
        /// </summary>
        private void ParseHDRecordProfilesSecondary(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordProfilesSecondary.ContainsKey(numDesc))
                {
                    m_HDRecordProfilesSecondary.Remove(numDesc);
                }

                return;
            }

            if (m_HDRecordProfilesSecondary.ContainsKey(numDesc))
            {
                ((HDRecordProfiles)m_HDRecordProfilesSecondary[numDesc]).Set(arr);
            }
            else
            {
                m_HDRecordProfilesSecondary.Add(numDesc, new HDRecordProfiles(arr));
            }
        }

        /// <summary>
        /// Keeps one schedule per descriptor number. An empty value removes the entry, an existing
        /// schedule is refilled in place, and others are added.
        /// </summary>
        private void ParseHDRecordSchedule(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordSchedule.ContainsKey(numDesc))
                {
                    m_HDRecordSchedule.Remove(numDesc);
                }

                return;
            }

            if (m_HDRecordSchedule.ContainsKey(numDesc))
            {
                ((Britetec.VidosLite.ConfigManager.RcppTools.HDRecordSchedule)m_HDRecordSchedule[numDesc]).Set(arr);
            }
            else
            {
                m_HDRecordSchedule.Add(numDesc, new Britetec.VidosLite.ConfigManager.RcppTools.HDRecordSchedule(arr));
            }
        }

        /// <summary>
        /// Same descriptor-keyed update as the primary schedule, applied to the secondary table.
        /// </summary>
        private void ParseHDRecordScheduleSecondary(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordScheduleSecondary.ContainsKey(numDesc))
                {
                    m_HDRecordScheduleSecondary.Remove(numDesc);
                }

                return;
            }

            if (m_HDRecordScheduleSecondary.ContainsKey(numDesc))
            {
                ((Britetec.VidosLite.ConfigManager.RcppTools.HDRecordSchedule)m_HDRecordScheduleSecondary[numDesc]).Set(arr);
            }
            else
            {
                m_HDRecordScheduleSecondary.Add(numDesc, new Britetec.VidosLite.ConfigManager.RcppTools.HDRecordSchedule(arr));
            }
        }

        /// <summary>
        /// Keeps one holiday list per descriptor number. An empty value removes the entry, an
        /// existing list is refilled in place, and others are added.
        /// </summary>
        private void ParseHDRecordHolidays(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordHolidays.ContainsKey(numDesc))
                {
                    m_HDRecordHolidays.Remove(numDesc);
                }

                return;
            }

            if (m_HDRecordHolidays.ContainsKey(numDesc))
            {
                ((HDRecordHolidays)m_HDRecordHolidays[numDesc]).Set(arr);
            }
            else
            {
                m_HDRecordHolidays.Add(numDesc, new HDRecordHolidays(arr));
            }
        }


        /// <summary>
        /// Stores the remote device entry for the descriptor number and calls CreateDevices after
        /// every entry. GetTranscoderSubDevices reads these entries.
        /// </summary>
        private void ParseAddRemoteDevice(RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            byte[] arr = rcppValue.GetByteArray(numDesc);
            if (m_confAddRemoteDeviceCollection == null)
            {
                m_confAddRemoteDeviceCollection = new ConfAddRemoteDeviceCollection();
            }

            var remote = (ConfAddRemoteDevice)m_confAddRemoteDeviceCollection.GetByIndex(numDesc);
            if (remote == null)
            {
                m_confAddRemoteDeviceCollection.Add(numDesc, new ConfAddRemoteDevice(arr));
            }
            else
            {
                // Clearing before Set means no field of the previous data survives when the new
                // data is shorter.
                remote.Clear();
                remote.Set(arr);
            }

            CreateDevices();
        }

        /// <summary>
        /// The details object is created on first use, and the port is read as a 16-bit value at
        /// the descriptor number.
        /// </summary>
        private void ParseLocalHttpPort(RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            if (m_xmlDeviceDetails == null)
            {
                m_xmlDeviceDetails = new XmlDeviceDetails();
            }

            m_xmlDeviceDetails.HttpPort = rcppValue.GetUInt16(numDesc);
        }

        /// <summary>
        /// Same as the HTTP port, but fills HttpsPort.
        /// </summary>
        private void ParseLocalHttpsPort(RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            if (m_xmlDeviceDetails == null)
            {
                m_xmlDeviceDetails = new XmlDeviceDetails();
            }

            m_xmlDeviceDetails.HttpsPort = rcppValue.GetUInt16(numDesc);
        }
        #endregion
        #region Static methods

        /// <summary>
        /// Gets the value and object. Object format depends on data-type (type code)
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="tagCode">The tag code.</param>
        /// <param name="numDescr">The num descr.</param>
        /// <returns></returns>
        public static object GetValueObjectFromDevice(RcppDevice device, ushort tagCode, ushort numDescr)
        {
            // Stays null for a null device, a missing value or a descriptor number the value
            // doesn't hold.
            object ret = null;
            if (device != null)
            {
                RcpPlusValue rcppValue = device.GetDeviceValue(tagCode);
                if (rcppValue != null)
                {
                    if (rcppValue.TryGetValue(numDescr, out var val))
                    {
                        ret = val;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The data type comes from bits 8 to 15 of the opcode. For example, 0x0C12 gives (0x0C12
        /// &amp; 0xFF00) &gt;&gt; 8 = 0x0C, which is POctet. Codes not listed give None.
        /// </summary>
        public static RcppDataType GetDataType(OpCode opCode)
        {
            RcppDataType dType = RcppDataType.None;
            switch ((ushort)(((uint) opCode & 0xFF00) >> 8))
            {
                case 0:
                    dType = RcppDataType.Flag;
                    break;
                case 0x01:
                    dType = RcppDataType.TOctet;
                    break;
                case 0x02:
                    dType = RcppDataType.TWord;
                    break;
                case 0x04:
                    dType = RcppDataType.TInt;
                    break;
                case 0x08:
                    dType = RcppDataType.TDWord;
                    break;
                case 0x0C:
                    dType = RcppDataType.POctet;
                    break;
                case 0x10:
                    dType = RcppDataType.PString;
                    break;
                case 0x14:
                    dType = RcppDataType.PUnicode;
                    break;
            }

            return dType;
        }

        /// <summary>
        /// Setting bit 0 gives the write form of an opcode, for example 0x0A00 becomes 0x0A01, and
        /// an odd code is returned unchanged.
        /// </summary>
        public static OpCode ConvertOpCodeToWrite(uint opCode)
        {
            opCode = opCode | 0x0001;

            return (OpCode)opCode;
        }

        public static uint ConvertOpCodeToWriteRUint(uint opCode)
        {
            return (opCode = opCode | 0x0001);
        }

        /// <summary>
        /// Always false when MainStartup.m_library is set, so in that mode these types take part in
        /// the storage manager check below.
        /// </summary>
        private static bool isBVMSDevice(DeviceType type)
        {
            if (MainStartup.m_library)
            {
                return false;
            }

            switch (type)
            {
                case DeviceType.BVMSSDA:
                case DeviceType.BVMSSDAPro:
                case DeviceType.BVMSSDAPlus:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when bits 24 to 27 of the type equal 3, for example 0x0312_0000 &amp; 0x0F00_0000 =
        /// 0x0300_0000, and the type is not one of the types listed in isBVMSDevice.
        /// </summary>
        public static bool IsStorageManagerFamilyT(DeviceType type)
        {
            return ((uint) type & 0x0F00_0000) == 0x0300_0000 && !isBVMSDevice(type);
        }

        /// <summary>
        /// Only bits 8 to 15 count, so 0xF9AB gives 0xF900 and true.
        /// </summary>
        public static bool IsStorageManagerFamilyT(uint hwID)
        {
            switch (hwID & 0xFF00)
            {
                case 0xF800:
                case 0xF900:
                case 0xFC00:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the same three codes as the high byte of the uint overload.
        /// </summary>
        public static bool IsStorageManagerFamilyT(byte hwID)
        {
            if (hwID == 0xF8 ||
                hwID == 0xF9 ||
                hwID == 0xFC)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
