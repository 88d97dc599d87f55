/*
 * Handles one device spoken to over the binary RCP+ protocol. Parse methods take raw tag values
 * (byte arrays, strings or words picked by a descriptor number) and turn them into cached state on
 * the device: capabilities, camera lists, storage reports, recording profiles, schedules and
 * holidays, remote-device entries and local ports. The discovery methods then read that cached
 * state to find or create linked and transcoding devices in DeviceManager, and they copy this
 * device's credentials to them. Connection code reads the client's privilege level and certificate
 * to set Status and the trust message. Timer and response handlers run on worker threads, and
 * recording events are passed to the GUI thread.
 */
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using Enumerators = Mivotra.Config.ConfigManager.Shared.Enumerators;

    /// <summary>
    /// A device that uses the RCP+ protocol.
    /// </summary>
    public partial class RcppDevice : Device
    {
        #region private functions

        /// <summary>
        /// Gets the linked transcoder devices and creates the ones that are not known yet.
        /// </summary>
        private System.Collections.Generic.SortedList<int, IDevice> GetTranscoderSubDevices()
        {
            // The forwarder port is chosen by this device's own scheme: only the exact string
            // "https" selects HTTPS, and any other scheme is treated as HTTP.
            Net.ProtocolEn uiProtocol = URL.Protocol == "https" ? Net.ProtocolEn.HTTPS : Net.ProtocolEn.HTTP;
            System.Collections.Generic.List<IDevice> newlyCreated = new System.Collections.Generic.List<IDevice>();
            // Counts every remote-device entry, including skipped ones, so that the keys in the
            // result match each entry's position in the collection. For example, if entry 3 has no
            // URL, the result keys are 1, 2, 4.
            int count = 0;
            System.Collections.Generic.SortedList<int, IDevice> list = new System.Collections.Generic.SortedList<int, IDevice>();

            if (ConfAddRemoteDeviceCollection != null)
            {
                foreach (var remoteDevice in ConfAddRemoteDeviceCollection.Items)
                {
                    count++;
                    // An entry needs both an address and a MAC to be looked up or created. Without
                    // them it is skipped, but it still uses up its count.
                    if (remoteDevice.Value.URL.Length == 0 || remoteDevice.Value.MAC.Length == 0)
                    {
                        continue;
                    }

                    bool portOk = true;
                    string urlid = URL.Host;
                    if (uiProtocol == Net.ProtocolEn.HTTPS)
                    {
                        if (remoteDevice.Value.HttpsForwarderPort > 0)
                        {
                            urlid = urlid + ":" + remoteDevice.Value.HttpsForwarderPort;
                        }
                        else
                        {
                            // A forwarder port of zero for the active scheme means the entry
                            // cannot be reached, so it is left out of the result entirely.
                            portOk = false;
                        }
                    }
                    else
                    {
                        if (remoteDevice.Value.HttpForwarderPort > 0)
                        {
                            urlid = urlid + ":" + remoteDevice.Value.HttpForwarderPort;
                        }
                        else
                        {
                            portOk = false;
                        }
                    }

                    if (portOk)
                    {
                        // Lookup order is forwarder urlid, then the entry's own address, then its
                        // MAC. The first match wins, so a device already known under any of these
                        // is reused and not duplicated.
                        var device = DeviceManager.GetDeviceByUrlID(urlid);
                        if (device == null)
                        {
                            device = DeviceManager.GetDeviceByIpAddress(remoteDevice.Value.URL);
                        }

                        if (device == null)
                        {
                            device = DeviceManager.GetDeviceByMacAddress(remoteDevice.Value.MAC);
                        }

                        if (device == null)
                        {
                            // The new device copies this device's URL, so host and credentials
                            // match. Only the port is swapped for the forwarder port. Any scheme
                            // other than "http" or "https" keeps the cloned port.
                            RcppTools.Url url = URL.Clone();
                            switch (url.Protocol)
                            {
                                case "http":
                                    url.Port = remoteDevice.Value.HttpForwarderPort; break;
                                case "https":
                                    url.Port = remoteDevice.Value.HttpsForwarderPort; break;
                            }

                            device = Device.Create(Enumerators.Devices.DeviceType.TransCoder, remoteDevice.Value.DeviceName, url);
                            device.MacAddress = remoteDevice.Value.MAC;
                            // Keeps the created device registered even if it cannot be reached
                            // yet. Without this, a forwarded device that does not answer right
                            // away could be dropped from the manager.
                            device.KeepDeviceInDeviceManagerWhileUnreachable = true;
                            if (device.XmlDeviceDetails == null)
                            {
                                device.XmlDeviceDetails = new RcppTools.XmlDeviceDetails();
                            }
                            // Both forwarder ports are stored, whichever scheme is in use, so
                            // either scheme can later reach the device.
                            device.XmlDeviceDetails.HttpPort = remoteDevice.Value.HttpForwarderPort;
                            device.XmlDeviceDetails.HttpsPort = remoteDevice.Value.HttpsForwarderPort;

                            device.RcppDeviceClass.LoadLocalHttpPort = false;

                            // Gives the new device one camera, ID 1, before its values load, so it
                            // has a camera from the start.
                            System.Collections.Generic.SortedList<int, ISubDevice> cameras = new System.Collections.Generic.SortedList<int, ISubDevice>();
                            cameras.Add(1, new Camera(1, device));
                            device.UpdateCameras(cameras);

                            // The device is registered before its values load, so the lookups
                            // above find it on later calls and no second copy is created.
                            DeviceManager.Add(device);
                            if (device.InitialValuesState != InitialValuesState.Complete)  // will be updated after the load
                            {
                                newlyCreated.Add(device);
                            }
                        }
                        else
                        {
                            // For a device that already exists, the user name is only overwritten
                            // when this device has one, but the password is always copied, even if
                            // it is empty.
                            if(URL.Username.Length > 0)
                            {
                                device.URL.Username = URL.Username;
                            }
                            device.URL.SecurePassword = URL.SecurePassword;
                        }
                        // If two entries resolve to the same existing device, that device appears
                        // under both keys.
                        list.Add(count, device);
                    }
                }
            }

            if (newlyCreated.Count > 0)
            {
                // New devices are loaded in one batch after the loop, not one at a time inside it.
                DeviceManager.LoadInitialValues(newlyCreated, LoadInitialValuesMode.NewDevicesOlny);
            }

            return list;
        }

        /// <summary>
        /// Updates the collection of linked DIPlus devices.
        /// </summary>
        private System.Collections.Generic.SortedList<int, IDevice> GetLinkedSubDevice()
        {
            System.Collections.Generic.SortedList<int, IDevice> list = new System.Collections.Generic.SortedList<int, IDevice>();

            // The result has at most one entry, key 0, holding the device at the address this tag
            // reports.
            RcppTools.RcpPlusValue slave = GetDeviceValue((RcpPlus.OpCode)222957616);  // DITCP_TAG_CODE_MS_IP_ADR

            // A null value means the device does not support the tag, and an empty list is
            // returned.
            if (slave != null)  // if tag is not supported...
            {
                string address = slave.GetString(0);

                if (!string.IsNullOrEmpty(address) && address != "0.0.0.0")
                {
                    IDevice masterDevice = DeviceManager.GetDeviceByIpAddress(address);
                    if (masterDevice != null)
                    {
                        list.Add(0, masterDevice);
                    }
                    else
                    {
                        // A device not known yet is created as a transcoder named after its
                        // address, always with an https URL. It gets this device's user name and
                        // password.
                        masterDevice = new RcppDevice(Enumerators.Devices.DeviceType.TransCoder, address, new RcppTools.Url("https://" + address));
                        masterDevice.KeepDeviceInDeviceManagerWhileUnreachable = true;
                        masterDevice.URL.Username = URL.Username;
                        masterDevice.URL.SecurePassword = URL.SecurePassword;
                        // It is added to the manager and the list before its load starts, so other
                        // code can already see it while LoadInitialValues runs.
                        DeviceManager.Add(masterDevice);
                        list.Add(0, masterDevice);
                        masterDevice.LoadInitialValues(LoadInitialValuesMode.All);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Creates the cameras.
        /// </summary>
        public override void CreateCameras()
        {
            // The input count comes from the capabilities, or 0 when they are not known yet.
            int videoIn = Capabilities != null ? Capabilities.VideoInputCount : 0;

            // CPPx cameras and transcoders always get at least one camera, even when the
            // capabilities report none.
            if (TypeInfo.IsCPPxCamera || TypeInfo.DeviceType == Enumerators.Devices.DeviceType.TransCoder)
            {
                if (videoIn == 0)
                {
                    videoIn = 1;
                }
            }

            // The count check runs before the type exclusions, so a matching count returns early
            // for every device type.
            if (Camera.Count == videoIn)
            {
                return;
            }

            // VRN20_xx devices and devices on the DEC platform never get cameras built here; their
            // camera list is left as it is.
            if (Type == Enumerators.Devices.DeviceType.VRN20_xx)
            {
                return;
            }

            if (TypeInfo.Platform == DTPlatform.DEC)
            {
                return;
            }

            System.Collections.Generic.SortedList<int, ISubDevice> cameras = new System.Collections.Generic.SortedList<int, ISubDevice>();

            // Camera IDs start at 1, so 4 inputs give cameras 1 to 4. For a type not covered above
            // with 0 inputs, an empty list is passed on.
            for (int i = 1; i <= videoIn; i++)
            {
                cameras.Add(i, new Camera(i, this));
            }

            UpdateCameras(cameras);
        }

        /// <summary>
        /// Updates the specified cameras.
        /// </summary>
        /// <param name="cameras">The cameras.</param>
        /// <param name="count">The count.</param>
        public override void UpdateCameras(System.Collections.Generic.IEnumerable<Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCCamera> cameras, int count)
        {
            if (cameras == null)
            {
                return;
            }

            // When the count matches, the existing Camera objects are kept and only renamed by
            // IDNum. An IDNum with no camera is ignored.
            if (Camera.Count == count)
            {
                foreach (var scCamera in cameras)
                {
                    Camera c;
                    if (TryGetCamera(scCamera.IDNum, out c))  // IDNum base 1
                    {
                        c.Name = scCamera.Name;
                    }
                }
                return;
            }

            // When the count differs, the list is rebuilt from each IDNum, but names are not
            // copied in this branch. A repeated IDNum makes SortedList.Add throw
            // ArgumentException.
            System.Collections.Generic.SortedList<int, ISubDevice> list = new System.Collections.Generic.SortedList<int, ISubDevice>();

            foreach (var scCamera in cameras)
            {
                Camera c = new Camera(scCamera.IDNum, this);  // IDNum base 1
                list.Add(scCamera.IDNum, c);
            }

            UpdateCameras(list);
        }
        #endregion

        #region private protected functions

        /// <summary>
        /// Sends the camera property changed event.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        /// <param name="camId">Camera id</param>
        private void SendCameraPropertyChangedEvent(RcppTools.RcpPlusValue rcppValue, ushort camId)
        {
            if (m_shutdown)
            {
                return;
            }

            // Camera ID 0 refers to the device as a whole, and it is sent to camera 1.
            if (camId == 0) camId = 1;

            Camera camera;
            if (TryGetCamera(camId, out camera))
            {
                camera.CheckAndSendRcpNamePropertyChange(rcppValue);
            }
        }

        /// <summary>
        /// Gets the GetDateTime. overwrite for rcpp devices
        /// </summary>
        protected override System.DateTime GetDateTime()
        {
            System.DateTime time;
            // A software version number of 785 or higher selects the first opcode, and a lower one
            // selects the second. The tag code taken from the opcode is then the key into the
            // cached values.
            ushort tagCode = RcppTools.RcpPlusValue.GetRcppTagCode((RcpPlus.OpCode)(SWVersionInt >= 785 ? 0x0BA81030 : 0x0AFD1030));
            RcppTools.RcpPlusValue rcppValue = (RcppTools.RcpPlusValue)m_rcpPlusValues[tagCode];

            object oTime;
            if (rcppValue != null && rcppValue.TryGetValue(0, out oTime))
            {
                // The first value is read as a string. If the tag is missing or the text cannot be
                // parsed, the base class's time is used.
                var dateTimeContainer = DynLayout.SpecialControls.DateTime2.DateTimeContainer.ParseDateTime(oTime.ToString());
                if (dateTimeContainer != null)
                {
                    return dateTimeContainer.DateTime;
                }
            }

            return base.GetDateTime();
        }

        /// <summary>
        /// Checks for SSL Policy errors.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>SSL Policy errors</returns>
        internal System.Net.Security.SslPolicyErrors SslPolicyError(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                // With no certificate passed in, the first certificate the client received is
                // used. This can still be null if none was received.
                certificate = Client.GetRemoteCertificates().FirstOrDefault();
            }

            // The certificate is checked against the IP address, host and domain name, so a match
            // on any of these names can satisfy the name check.
            return Utility.CMSecurity.GetSslPolicyErrors(certificate, new string[] { URL.IpAddress, URL.Host, URL.DomainName });
        }

        /// <summary>
        /// Determines whether the encryption has passed the server.
        /// </summary>
        public override bool EncryptionPassed()
        {
            // When IsCBSDevice is true and there is no RCP client, this counts as passed without
            // asking the base class. The client is read under the lock on this instance.
            if (IsCBSDevice)
            {
                lock (this)
                {
                    if (m_rcpClient == null)
                    {
                        return true;
                    }
                }
            }

            return base.EncryptionPassed();
        }

        private void CheckRcppPrivilegeLevel()
        {
            // The field is copied into a local once, so a client set to null by another thread
            // after the check does not affect this run.
            RcpPlus.RcpClient rcpClient = m_rcpClient;
            if (rcpClient == null)
            {
                return;
            }

            // While the ping timer is running the connection is in doubt, so status and trust are
            // left alone. PingTimerEvent turns the timer off, which lets the next call go through.
            if (m_pingTimer != null && m_pingTimer.Enabled)
            {
                return;
            }

            LastAuthLevel = rcpClient.getPrivilegeLevel();
            // A level of AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS or 2 gives Authenticated, and any
            // other level gives Authorized.
            Status = LastAuthLevel == AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS || LastAuthLevel == 2 ? DeviceStatus.Authenticated : DeviceStatus.Authorized;

            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = TLS.ServerCertificate.FirstOrDefault();

            // Certificate validation and the warning text are only worked out while the trust
            // level is still Untrusted. Once it has changed, later calls only refresh the status.
            if (TrustLevel == Utility.CMSecurity.TrustLevel.Untrusted)
            {
                var result = Utility.CMSecurity.ValidationWithCmPolicies(URL.URL, cert, TLS.ServerCertificate, SslPolicyError(cert), TLS);
                string notSecureConnection = null;
                if (result.Trust != Utility.CMSecurity.TrustLevel.Trusted)
                {
                    // With no certificate, or with a scheme other than https, the connection is
                    // reported as not secure. Otherwise it is reported as a certificate trust
                    // problem.
                    if (TLS.ServerCertificate.Count() == 0 || URL.Protocol != "https")
                    {
                        notSecureConnection = Utility.CMSecurity.NotSecureConnection;
                    }
                    else
                    {
                        notSecureConnection = Utility.CMSecurity.CertificateTrustIssue;
                        // When TrustException reports the certificate as trusted even though
                        // validation did not trust it, the text adds the certificate-changed
                        // warning.
                        TLS.TrustException(out bool IsTrusted);
                        if (IsTrusted)
                        {
                            notSecureConnection += "\r\n" + Utility.CMSecurity.CertificateChangedWarning;
                        }
                    }

                    
                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        notSecureConnection += "\r\n" + result.ErrorMessage;
                        // The validation error is added on a new line and always ends with a
                        // period. For example, "Name mismatch" becomes "\r\nName mismatch.".
                        if (!notSecureConnection.EndsWith(".")) notSecureConnection += ".";
                    }
                }

                // When the result is Trusted, the message passed here stays null.
                CertificateValidationFinished(new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(TLS.ServerCertificate.ToArray()), result.Trust, notSecureConnection);
            }
        }

        /// <summary>
        /// Sets device properties.
        /// </summary>
        public void ParseDeviceProperties()
        {
            uint typeClass;
            uint deviceClass;

            GetDeviceTypeIDs(out typeClass, out deviceClass);

            // The hardware version string is parsed as ASCII hex. The result is used both to find
            // the device type and for the mass-storage bit below.
            uint majorMinor = Utility.Ut.ParseAsciiHex(HWVersion, 0, 0);
            string deviceName = CTN;

            if (Type != 0 && Type != Enumerators.Devices.DeviceType.TransCoder)
            {
                // For known types other than transcoders, the type's catalogue name is used for
                // matching instead of CTN.
                deviceName = TypeInfo.Name; // just set because set in GetDeviceTypeIDs, do not need send event
            }

            DTPlatform platform = TypeInfo.Platform;
            // Capabilities reported by the device take priority over the platform stored in
            // TypeInfo.
            if (ConfDeviceCapabilities != null)
            {
                platform = ConfDeviceCapabilities.PlatformType;
            }

            // Features are collected as OR'd flags: base flags for the reported capability device
            // type, plus WLAN when WiFi is nonzero, plus PTZ for a mechanical or electronic PTZ.
            DeviceFeature features = 0;
            if (ConfDeviceCapabilities != null)
            {
                DeviceFeature tmp;
                if (FeaturesByDeviceType.TryGetValue(ConfDeviceCapabilities.DeviceType, out tmp))
                {
                    features |= tmp;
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

            Enumerators.Devices.DeviceType dt = DeviceTypes.GetDeviceType(majorMinor, typeClass, deviceClass, deviceName, platform, features);
            // The type only changes when a nonzero type is found that differs from the current
            // one. Each change also queues the device for an identification check.
            if (dt != 0 && TypeInfo.DeviceType != dt)
            {
                Type = dt;
                DeviceManager.AddDeviceToCheckDatabase(this); //check identification xml
            }

            // Bit 1 of the parsed hardware version marks mass storage. For example, a value ending
            // in 0x03 sets it, and one ending in 0x04 clears it.
            m_hasMassStorage = (majorMinor & 2) > 0;
        }

        /// <summary>
        /// Parses the mac address.
        /// </summary>
        private void ParseMacAddress(RcppTools.RcpPlusValue rcppValue)
        {
            byte[] result = rcppValue.GetByteArray(0);

            // Only 6-byte values are accepted. Anything else leaves MacAddress unchanged.
            if (result == null || result.Length != 6)
            {
                return;
            }

            string mac = Net.NetUtil.GetMacAddressString(result);
            // An empty formatted string also keeps the previous MacAddress.
            if (mac.Length != 0)
            {
                MacAddress = mac;
            }
        }

        /// <summary>
        /// Parses the device capabilities.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseDeviceCapability(RcppTools.RcpPlusValue rcppValue)
        {
            ParseDeviceCapability(rcppValue.GetByteArray(0));
        }

        /// <summary>
        /// Parses the device capabilities.
        /// </summary>
        /// <param name="arr">Byte array</param>
        private void ParseDeviceCapability(byte[] arr)
        {
            // The capability list is always replaced by a new one. Cameras are only rebuilt when
            // the count of stream-1 encoder sections no longer matches.
            m_deviceCapability = new RcppTools.ConfCapabilityList(arr);

            if (Camera.Count != m_deviceCapability.SectionVideoEncoderStream1.Count)
            {
                System.Collections.Generic.SortedList<int, ISubDevice> cameras = new System.Collections.Generic.SortedList<int, ISubDevice>();
                foreach (var section in m_deviceCapability.SectionVideoEncoderStream1)
                {
                    // Camera IDs are the section keys, not a 1-to-N count, so gaps in the sections
                    // become gaps in the camera IDs.
                    cameras.Add(section.Key, new Camera(section.Key, this));
                }

                UpdateCameras(cameras);
                // Listeners are only told when the camera list was actually rebuilt. The ?. skips
                // this when nobody is subscribed.
                subDeviceListChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Parses the device capabilities.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseDeviceCapabilities(RcppTools.RcpPlusValue rcppValue)
        {
            if (ConfDeviceCapabilities == null)
            {
                // The capabilities object is created once and then updated in place, so references
                // held elsewhere stay current.
                ConfDeviceCapabilities = new RcppTools.ConfDeviceCapabilities();
            }
            // When LoadBicomCameraFeatures is true, features that are already set are not
            // overwritten by this data.
            ConfDeviceCapabilities.Set(rcppValue.GetByteArray(0), type: null, overwriteFeatures: !LoadBicomCameraFeatures);
            // The camera count is checked again, because the input count may have changed with the
            // new capabilities.
            CreateCameras();
        }

        /// <summary>
        /// Parses the bi com subcomponents.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseBiComSubcomponentsList(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            BiComTools.BiComDeviceProperties bcProp = null;
            // BiCom properties already held by the capabilities are reused. Otherwise a new set is
            // made for the current Type and kept in m_biComDeviceProperties.
            if (!Capabilities.TryGetBiCom(out bcProp))
            {
                bcProp = new BiComTools.BiComDeviceProperties(Type);
                m_biComDeviceProperties = bcProp;
            }
            bcProp.SubcomponentCollection = new Collections.BiComSubcomponentCollection(rcppValue.GetByteArray(numDesc));
        }

        /// <summary>
        /// Parses the storage report.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseStorageReport(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            byte[] arr = rcppValue.GetByteArray(numDesc);
            // isVipX selects the storage-report layout. It is true for VIPX-family devices that
            // pass the version comparison against 592, and always true for VIPD_1XS.
            bool isVipX = RcppTools.RcppUtil.IsDeviceFamily(this, Utility.VersionTools.DeviceFamilyType.VIPX, ">", 592);

            if (Type == Enumerators.Devices.DeviceType.VIPD_1XS)
            {
                isVipX = true;
            }


            if (m_storageReport == null)
            {
                m_storageReport = new RcppTools.StorageReport();
            }

            if (m_storageReport != null)
            {
                // LowerV250 is set before Set(arr), so it is in place when the bytes are parsed.
                m_storageReport.LowerV250 = !isVipX;
                m_storageReport.Set(arr);
            }

        }

        /// <summary>
        /// Parses the HD record profiles.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseHDRecordProfiles(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            // Each numDesc has its own entry in the profile map.
            byte[] arr = rcppValue.GetByteArray(numDesc);

            // A null or empty value removes the entry for that descriptor.
            if (arr == null || arr.Length == 0)
            {
                if (m_HDRecordProfiles.ContainsKey(numDesc))
                {
                    m_HDRecordProfiles.Remove(numDesc);
                }
                return;
            }

            // An existing entry is updated in place, so any reference to that object sees the new
            // data. A new descriptor gets a new object.
            if (m_HDRecordProfiles.ContainsKey(numDesc))
            {
                ((RcppTools.HDRecordProfiles)(m_HDRecordProfiles[numDesc])).Set(arr);
            }
            else
            {
                m_HDRecordProfiles.Add(numDesc, new RcppTools.HDRecordProfiles(arr));
            }
        }

        /// <summary>
        /// Parses the HD record profiles secondary.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseHDRecordProfilesSecondary(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            // Same rules as ParseHDRecordProfiles, applied to the secondary profile map. An empty
            // value removes the descriptor's entry, and other values update it or add it.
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
                ((RcppTools.HDRecordProfiles)(m_HDRecordProfilesSecondary[numDesc])).Set(arr);
            }
            else
            {
                m_HDRecordProfilesSecondary.Add(numDesc, new RcppTools.HDRecordProfiles(arr));
            }
        }

        /// <summary>
        /// Parses the HD record schedule.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseHDRecordSchedule(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            // Same remove, update or add rules per descriptor, applied to the record schedule map.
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
                ((RcppTools.HDRecordSchedule)(m_HDRecordSchedule[numDesc])).Set(arr);
            }
            else
            {
                m_HDRecordSchedule.Add(numDesc, new RcppTools.HDRecordSchedule(arr));
            }
        }

        /// <summary>
        /// Parses the HD record schedule secondary.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseHDRecordScheduleSecondary(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            // Same remove, update or add rules per descriptor, applied to the secondary record
            // schedule map.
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
                ((RcppTools.HDRecordSchedule)(m_HDRecordScheduleSecondary[numDesc])).Set(arr);
            }
            else
            {
                m_HDRecordScheduleSecondary.Add(numDesc, new RcppTools.HDRecordSchedule(arr));
            }
        }

        /// <summary>
        /// Parses the HD record holidays.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseHDRecordHolidays(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            // Same remove, update or add rules per descriptor, applied to the record holiday map.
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
                ((RcppTools.HDRecordHolidays)(m_HDRecordHolidays[numDesc])).Set(arr);
            }
            else
            {
                m_HDRecordHolidays.Add(numDesc, new RcppTools.HDRecordHolidays(arr));
            }
        }

        /// <summary>
        /// Parses the add remote device.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseAddRemoteDevice(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }
            byte[] arr = rcppValue.GetByteArray(numDesc);

            if (m_confAddRemoteDeviceCollection == null)
            {
                m_confAddRemoteDeviceCollection = new RcppTools.ConfAddRemoteDeviceCollection();
            }

            // Entries are keyed by descriptor number. An existing entry is cleared before Set, so
            // no fields from the old value remain.
            var confAddRemoteDevice = m_confAddRemoteDeviceCollection.GetByIndex(numDesc);

            if(confAddRemoteDevice == null)
            {
                m_confAddRemoteDeviceCollection.Add(numDesc, new RcppTools.ConfAddRemoteDevice(arr));
            } 
            else
            {
                confAddRemoteDevice.Clear();
                confAddRemoteDevice.Set(arr);
            }

            // Devices are looked up or created again after every entry change, so each descriptor
            // that arrives can add or update sub-devices.
            CreateDevices();
        }

        /// <summary>
        /// Parses the local HTTP port.
        /// </summary>
        private void ParseLocalHttpPort(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            if (m_xmlDeviceDetails == null)
            {
                // The details object is created on first use, and it is shared by the HTTP and
                // HTTPS port parsers.
                m_xmlDeviceDetails = new RcppTools.XmlDeviceDetails();
            }
            // The port is read as a 16-bit word from the given descriptor.
            m_xmlDeviceDetails.HttpPort = rcppValue.GetUInt16(numDesc);
        }

        /// <summary>
        /// Parses the local HTTPS port.
        /// </summary>
        /// <param name="rcppValue">The RCPP value.</param>
        private void ParseLocalHttpsPort(RcppTools.RcpPlusValue rcppValue, ushort numDesc)
        {
            if (rcppValue == null)
            {
                return;
            }

            if (m_xmlDeviceDetails == null)
            {
                m_xmlDeviceDetails = new RcppTools.XmlDeviceDetails();
            }
            // Only HttpsPort is written, so an HttpPort stored earlier is kept.
            m_xmlDeviceDetails.HttpsPort = rcppValue.GetUInt16(numDesc);
        }
        #endregion

        /// <summary>
        /// Return the value of the opcode according to Description
        /// </summary>
        public static object GetValueObjectFromDevice(RcppDevice device, ushort tagCode, ushort numDescr)
        {
            // Returns null when the device is null, when the tag has no cached value, or when the
            // descriptor holds no value.
            object oValue = null;
            if (device != null)
            {
                Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue value = device.GetDeviceValue(tagCode);
                object o;
                if (value != null && value.TryGetValue(numDescr, out o))
                {
                    oValue = o;
                }
            }
            return oValue;
        }

        /// <summary>
		/// Check type of value from device
		/// </summary>
		public static RcppTools.RcppDataType GetDataType(RcpPlus.OpCode opCode)
        {
            // The data type sits in bits 8 to 15 of the opcode. For example, 0x12340C01 masks to
            // 0x0C00, shifts to 0x0C and gives POctet.
            uint mask = (uint)opCode;
            mask &= 0xff00;
            ushort dataType = (ushort)(mask >> 8);

            switch (dataType)
            {
                case 0x00: return RcppTools.RcppDataType.Flag;    // No value
                case 0x01: return RcppTools.RcppDataType.TOctet;  // Data type octet
                case 0x02: return RcppTools.RcppDataType.TWord;   // Data type word
                case 0x04: return RcppTools.RcppDataType.TInt;    // Data type integer
                case 0x08: return RcppTools.RcppDataType.TDWord;  // Data type double
                case 0x0C: return RcppTools.RcppDataType.POctet;  // Data type octet pointer
                case 0x10: return RcppTools.RcppDataType.PString; // Data type character pointer
                case 0x14: return RcppTools.RcppDataType.PUnicode;// Data type unicode string
                default: return RcppTools.RcppDataType.None;
            }
        }

        /// <summary>
        /// Sets the last opcode bit to write
        /// </summary>
        /// <param name="opCode">The op code list.</param>
        /// <returns>Updated opcode</returns>
        public static RcpPlus.OpCode ConvertOpCodeToWrite(uint opCode)
        {
            // Setting bit 0 marks the opcode for writing. For example, 0x1234 becomes 0x1235, and
            // an opcode that already ends in 1 is unchanged.
            opCode |= 0x1;
            return (RcpPlus.OpCode)opCode;
        }

        public static uint ConvertOpCodeToWriteRUint(uint opCode)
        {
            // Same bit as ConvertOpCodeToWrite, but returned as a uint. Only the local parameter
            // is changed.
            return opCode |= 0x1;
        }

        /// <summary>
        /// Checks the device type is defined as Vidos or BVMS
        /// </summary>
        private static bool isBVMSDevice(Enumerators.Devices.DeviceType type)
        {
            // When MainStartup.m_library is set, no type is excluded from the storage family.
            if (MainStartup.m_library) return false;

            switch (type)
            {
                case Enumerators.Devices.DeviceType.StorageManagementStation_DPM4000:
                case Enumerators.Devices.DeviceType.StorageManagementStation_DPM7100:
                case Enumerators.Devices.DeviceType.StorageManagementStation_DIBM575:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the device type is member of Storage Management Family
        /// </summary>
        public static bool IsStorageManagerFamilyT(Enumerators.Devices.DeviceType type)
        {
            // Bits 24 to 27 must equal 3. For example, 0x13000005 masks to 0x03000000 and matches,
            // unless isBVMSDevice excludes the type.
            return ((uint)type & 0x0F000000) == 0x03000000 && !isBVMSDevice(type);
        }

        /// <summary>
        /// Checks the device type is member of Storage Management Family
        /// </summary>
        public static bool IsStorageManagerFamilyT(uint hwID)
        {
            // Only the second-lowest byte counts. For example, 0xF812 masks to 0xF800 and is
            // accepted, while 0xF712 is rejected.
            switch (hwID & 0xFF00)
            {
                case 0xF800: // DEC/DIVAR and iSCSI
                case 0xF900: // iSCSI
                case 0xFC00: // DIVAR IP 3/5/7000
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Checks the device type is member of Storage Management Family
        /// </summary>
        public static bool IsStorageManagerFamilyT(byte hwID)
        {
            // The byte overload accepts the same three values as the high byte checked by the uint
            // overload.
            if (hwID == 0xF8 || hwID == 0xF9 || hwID == 0xFC)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Called when URL changes.
        /// </summary>
        protected override void OnUrlChanged(Britetec.VidosLite.ConfigManager.DBControls.DBProperty name, object oldVal, object newVal)
        {
            System.Net.NetworkCredential newCred = m_url.Credential;
            // Returns early only when old and new are equal and both the user name and the
            // password match the stored credential. A change to the password alone still goes on.
            if (object.Equals(oldVal, newVal) && m_credential != null &&
                m_credential.UserName == newCred.UserName &&
                Utility.SecureStringTools.IsEqual(m_credential.SecurePassword, newCred.SecurePassword))
            {
                return;
            }

            // The reconnect flag is set before the base class handles the change.
            m_reconnect = true;
            base.OnUrlChanged(name, oldVal, newVal);

            if (name == DBControls.DBProperty.URL || name == DBControls.DBProperty.UrlID)
            {
                string oldUrl = (oldVal != null ? oldVal.ToString() : string.Empty);
                string newUrl = (newVal != null ? newVal.ToString() : string.Empty);

                if (oldUrl != newUrl)
                {
                    // NotConfiguredIP, not followed by a further digit, marks an address that is not
                    // set up. Leaving or entering that state forces a name refresh, and so does
                    // having no name yet.
                    bool wasNotConfigIP = ContainsNotConfiguredIP(oldUrl);
                    bool isNotConfigIP = ContainsNotConfiguredIP(newUrl);

                    if (isNotConfigIP)
                    {
                        AddRcppValue((RcpPlus.OpCode)0x00241430, 0, null, null, true);  // force load because default ON currently
                    }

                    TrySetName(wasNotConfigIP || isNotConfigIP || m_deviceName == null);
                }
            }

            // An HTTP client that already exists is rebuilt so it uses the new URL and
            // credentials. If none exists, none is created here.
            if(m_httpClient != null)
            {
                InitHttpClient();
            }
        }

        private static bool ContainsNotConfiguredIP(string url)
        {
            int i = url.IndexOf(NotConfiguredIP, System.StringComparison.Ordinal);
            while (i >= 0)
            {
                int end = i + NotConfiguredIP.Length;
                if (end >= url.Length || !char.IsDigit(url[end]))
                {
                    return true;
                }
                i = url.IndexOf(NotConfiguredIP, i + 1, System.StringComparison.Ordinal);
            }
            return false;
        }

        void LoadInitialValuesTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer is turned off first, so it fires once and the full load is not started
            // again.
            m_loadInitialValuesTimer.Enabled = false;
            LoadInitialValues(LoadInitialValuesMode.All);
        }

        /// <summary>
        /// Pings the device.
        /// </summary>
        void PingTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (m_shutdown)
            {
                return;
            }

            // The timer is stopped and the device marked Unreachable before the ping. This also
            // lets CheckRcppPrivilegeLevel run again.
            m_pingTimer.Enabled = false;
            Status = DeviceStatus.Unreachable;

            // The ping uses a read timeout of 1000 ms.
            Ping(PingProtocolEn.Default, new Utility.ValueOptions() { ReadTimeout = 1000 });
        }

        /// <summary>
        /// Recording status changed.
        /// </summary>
        private void OnRecordingManagerStatusChanged(RcppTools.RMAction action, int recording, bool succeeded, IDeviceBase device)
        {
            if (recordingManagerStatusChanged != null)
            {
                // The event is posted to the GUI thread without waiting. The subscriber check is
                // repeated there, because listeners can change before the post runs.
                DeviceManager.SynchronizingObject.BeginInvoke(new System.Action<IDevice, RcppTools.RMAction, int, bool>(RecordingManagerStatusChangedSync), new object[] { this, action, recording, succeeded });
            }

            // Only a successful StartRecording starts a status check. The check is keyed by this
            // device's URL ID.
            if (action == RcppTools.RMAction.StartRecording && succeeded)
            {
                RcppTools.RecordingStatusMonitor.CheckStatus(URL.ID);
            }
        }

        /// <summary>
        /// Send on GUI Thread
        /// </summary>
        private void RecordingManagerStatusChangedSync(IDevice device, RcppTools.RMAction action, int recording, bool succeeded)
        {
            if (recordingManagerStatusChanged != null)
            {
                recordingManagerStatusChanged(device, action, recording, succeeded);
            }
        }

        /// <summary>
        /// Called when http value response is received.
        /// </summary>
        private void OnHttpValueResponse(string id, object val, Utility.ValueOptions vo)
        {
            if (m_shutdown)
            {
                return;
            }

            if (vo == null || vo.Tag == null)
            {
                return;
            }

            // The request's Tag holds the resource path, and it decides how the response is
            // handled. Responses with no options or no tag are ignored.
            string resource = vo.Tag.ToString();
            string response = val != null ? val.ToString() : null;

            if (resource == "/config.js")
            {
                if (!vo.Error)
                {
                    BiComTools.BiComDeviceProperties bcProp = null;
                    if (!Capabilities.TryGetBiCom(out bcProp))
                    {
                        bcProp = new BiComTools.BiComDeviceProperties(Type);
                        m_biComDeviceProperties = bcProp;
                    }
                    // The parsed config.js replaces the BiCom subcomponent collection, using the
                    // same get-or-create rule as ParseBiComSubcomponentsList.
                    bcProp.SubcomponentCollection = RcppTools.ConfigJS.Parse(response);
                    SendPropertyChangedEvent(DBControls.DBProperty.ConfigJS);
                }
                else
                {
                    // The property event is raised on error too, so listeners waiting for
                    // config.js are not left waiting.
                    SendPropertyChangedEvent(DBControls.DBProperty.ConfigJS);
                }
            }
            else if (resource == "/autodetect.xml")
            {
                if (!vo.Error)
                {
                    if (m_autodetectXmlCollection == null)
                    {
                        m_autodetectXmlCollection = new RcppTools.AutodetectXmlCollection();
                    }
                    // Old items are cleared before parsing, so the collection only holds the
                    // latest response.
                    m_autodetectXmlCollection.AutodetectItems.Clear();
                    m_autodetectXmlCollection.Parse(response);
                    SendLoadAutodetectXmlResponseEvent(true, "");
                }
                else
                {
                    // On error, the response handler reports failure along with the request's
                    // error message.
                    SendLoadAutodetectXmlResponseEvent(false, vo.ErrorMessage);
                }
            }
        }
    }
}
